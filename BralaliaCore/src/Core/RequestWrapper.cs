using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace Bralalia.Core
{
    /// <summary>The request's name/value pairs plus one settings XML that describes a query or a table edit.</summary>
    public class RequestWrapper
    {
        // The values in the order their names first came (INSERT column order).
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> names = new List<string>();
        private XElement settings = new XElement("settings");

        public static RequestWrapper Instance() { return new RequestWrapper(); }

        /// <summary>Case-insensitive; null when absent; "table.col" reads key "col".</summary>
        public string this[string name]
        {
            get
            {
                string value;
                if (name == null) return null;
                if (values.TryGetValue(name, out value)) return value;
                return values.TryGetValue(Bare(name), out value) ? value : null;
            }
            set
            {
                if (!values.ContainsKey(name)) names.Add(name);
                values[name] = value;
            }
        }

        /// <summary>Copies every property of a JSON object as a string (JSON null stays null); null = no-op.</summary>
        public RequestWrapper SetRequestData(JToken values)
        {
            var obj = values as JObject;
            if (obj == null) return this;
            foreach (var property in obj.Properties())
                this[property.Name] = ToText(property.Value);
            return this;
        }

        public RequestWrapper SetRequestData(string name, string value) { this[name] = value; return this; }

        /// <summary>Replaces the settings; the request values stay.</summary>
        public RequestWrapper LoadSettingXmlString(string xml)
        {
            settings = XElement.Parse(xml);
            return this;
        }

        public ParamQuery ToParamQuery()
        {
            var query = ParamQuery.Instance().Select(Text("select"));
            var from = Text("from");
            query.From(string.IsNullOrWhiteSpace(from) ? Text("table") : from);
            foreach (var condition in WhereConditions()) query.GetData().Conditions.Add(condition);

            var data = query.GetData();
            data.OrderBy = RequestSort() ?? (string)settings.Attribute("defaultOrderBy");
            int size, index;
            if (int.TryParse(this["pagesize"], out size) && size > 0)
            {
                data.PageSize = size;
                data.PageIndex = int.TryParse(this["pageindex"], out index) && index > 0 ? index : 0;
            }
            return query;
        }

        public ParamInsert ToParamInsert()
        {
            var insert = ParamInsert.Instance().Insert(Text("table").Trim());
            foreach (var name in ColumnNames(false)) insert.Column(name, values[name]);
            return insert;
        }

        public ParamUpdate ToParamUpdate()
        {
            var update = ParamUpdate.Instance().Update(Text("table").Trim());
            foreach (var name in ColumnNames(true)) update.Column(name, values[name]);
            update.Conditions.AddRange(WhereConditions());
            return update;
        }

        public ParamDelete ToParamDelete()
        {
            var delete = ParamDelete.Instance().From(Text("table").Trim());
            delete.Conditions.AddRange(WhereConditions());
            return delete;
        }

        private string Text(string element)
        {
            var e = settings.Element(element);
            return e == null ? "" : e.Value.Trim();
        }

        private IEnumerable<XElement> Fields()
        {
            var where = settings.Element("where");
            return where == null ? Enumerable.Empty<XElement>() : where.Elements("field");
        }

        // The request key a where field reads: variable, else its name (the indexer drops a "table." prefix).
        private static string KeyOf(XElement field)
        {
            var variable = ((string)field.Attribute("variable") ?? "").Trim();
            return variable.Length > 0 ? variable : ((string)field.Attribute("name") ?? "").Trim();
        }

        private static string Bare(string name)
        {
            var dot = name.LastIndexOf('.');
            return dot >= 0 ? name.Substring(dot + 1).Trim() : name;
        }

        /// <summary>The conditions of the where fields; an empty value adds none when defaultIgnoreEmpty='true'.</summary>
        private List<string> WhereConditions()
        {
            var conditions = new List<string>();
            var where = settings.Element("where");
            if (where == null) return conditions;
            bool ignoreEmpty = string.Equals(((string)where.Attribute("defaultIgnoreEmpty") ?? "").Trim(), "true", StringComparison.OrdinalIgnoreCase);
            var defaultCp = Cp.ByName((string)where.Attribute("defaultCp")) ?? Cp.Equal;
            foreach (var field in Fields())
            {
                var value = this[KeyOf(field)];
                if (ignoreEmpty && string.IsNullOrWhiteSpace(value)) continue;
                var extend = ((string)field.Attribute("extend") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => (object)s.Trim()).ToArray();
                Cp.Add(conditions, ((string)field.Attribute("name") ?? "").Trim(), value ?? "",
                    Cp.ByName((string)field.Attribute("cp")) ?? defaultCp, extend);
            }
            return conditions;
        }

        // The request keys written as columns: not in <columns ignore>, and for an UPDATE not a where field.
        private IEnumerable<string> ColumnNames(bool skipWhereFields)
        {
            var columns = settings.Element("columns");
            var skip = new HashSet<string>(((columns == null ? null : (string)columns.Attribute("ignore")) ?? "")
                .Split(',').Select(s => s.Trim()).Where(s => s.Length > 0), StringComparer.OrdinalIgnoreCase);
            if (skipWhereFields)
                foreach (var field in Fields()) skip.Add(Bare(KeyOf(field)));
            return names.Where(n => n.Trim().Length > 0 && !skip.Contains(n));
        }

        private static readonly Regex sortNames = new Regex(@"^\s*[\w\.\[\]]+(\s*,\s*[\w\.\[\]]+)*\s*$");

        // sortname (names only) with sortorder (asc/desc) of the request; null when none is sent.
        private string RequestSort()
        {
            var sortName = this["sortname"];
            if (string.IsNullOrWhiteSpace(sortName) || !sortNames.IsMatch(sortName)) return null;
            var sortOrder = (this["sortorder"] ?? "").Trim().ToLowerInvariant();
            var suffix = sortOrder == "asc" || sortOrder == "desc" ? " " + sortOrder : "";
            return string.Join(",", sortName.Split(',').Select(n => n.Trim() + suffix));
        }

        // A JSON value as request text: dates as yyyy-MM-dd HH:mm:ss, numbers invariant, true/false as 1/0, an array of values as a
        // comma list, objects as JSON.
        private static string ToText(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined) return null;
            var value = token as JValue;
            if (value != null)
            {
                if (value.Value is bool) return (bool)value.Value ? "1" : "0";
                return Cp.Text(value.Value);
            }
            var array = token as JArray;
            if (array != null && array.All(t => t is JValue)) return string.Join(",", array.Select(ToText));
            return token.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
