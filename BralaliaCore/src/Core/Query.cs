using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Bralalia.Core
{
    /// <summary>The argument of a comparer (<see cref="Cp"/> or a caller's lambda).</summary>
    public class WhereData
    {
        public string Column { get; set; }
        public object Value { get; set; }
        public object[] Extend { get; set; }
    }

    /// <summary>The comparers: each turns a <see cref="WhereData"/> into a condition; their names (case-insensitive)
    /// are the cp values of the settings XML. Values are escaped into the text; "" means no condition.</summary>
    public static class Cp
    {
        public static string Equal(WhereData data) { return data.Column + " = " + Quote(data.Value); }
        public static string Like(WhereData data) { return data.Column + " like " + Quote("%" + Text(data.Value) + "%"); }

        /// <summary>"start到end" (also "~" or ","), one date = both bounds, whole days; an empty half is skipped.</summary>
        public static string DateRange(WhereData data)
        {
            var parts = Text(data.Value).Split(new[] { '到', '~', ',' });
            string start = parts[0].Trim(), end = (parts.Length > 1 ? parts[1] : parts[0]).Trim();
            var conditions = new List<string>();
            if (start.Length > 0) conditions.Add("datediff(day," + Quote(start) + "," + data.Column + ")>=0");
            if (end.Length > 0) conditions.Add("datediff(day," + Quote(end) + "," + data.Column + ")<=0");
            return string.Join(" and ", conditions);
        }

        public static string NumberEqual(WhereData data) { return data.Column + " = " + Number(data.Value); }
        public static string GreaterEqual(WhereData data) { return data.Column + " >= " + Number(data.Value); }
        public static string GreaterOfNumber(WhereData data) { return data.Column + " > " + Number(data.Value); }
        public static string LessEqual(WhereData data) { return data.Column + " <= " + Quote(data.Value); }

        /// <summary>Each comma-separated item quoted (surrounding quotes the client sent are dropped first).</summary>
        public static string In(WhereData data)
        {
            var items = Text(data.Value).Split(',').Select(i => i.Trim());
            return data.Column + " in (" + string.Join(",", items.Select(i => Quote(i.Length > 1 && i[0] == '\'' && i[i.Length - 1] == '\'' ? i.Substring(1, i.Length - 2) : i))) + ")";
        }

        /// <summary>The value matched (like) against every column of Extend.</summary>
        public static string MulLike(WhereData data)
        {
            return AnyLike(data.Extend, Text(data.Value));
        }

        /// <summary>The value split into words; every word must match one of the Extend columns.</summary>
        public static string ExtendMulLike(WhereData data)
        {
            var words = Text(data.Value).Split(new[] { ' ', '\t', '　' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return AnyLike(data.Extend, "");
            return string.Join(" and ", words.Select(w => AnyLike(data.Extend, w)));
        }

        private static string AnyLike(object[] columns, string value)
        {
            var cols = (columns ?? new object[0]).Select(c => Convert.ToString(c)).Where(c => !string.IsNullOrWhiteSpace(c)).ToList();
            if (cols.Count == 0) return "";
            return "(" + string.Join(" or ", cols.Select(c => c.Trim() + " like " + Quote("%" + value + "%"))) + ")";
        }

        internal static string Text(object value)
        {
            if (value == null || value is DBNull) return "";
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.FFF", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal static string Quote(object value) { return "'" + Text(value).Replace("'", "''") + "'"; }

        // A number as text; what is not a number matches nothing.
        private static string Number(object value)
        {
            var text = Text(value).Trim();
            return Regex.IsMatch(text, @"^[+-]?(\d+(\.\d*)?|\.\d+)$") ? text : "NULL";
        }

        private static readonly Dictionary<string, Func<WhereData, string>> byName =
            new Dictionary<string, Func<WhereData, string>>(StringComparer.OrdinalIgnoreCase)
            {
                { "equal", Equal }, { "like", Like }, { "daterange", DateRange }, { "numberequal", NumberEqual },
                { "greaterequal", GreaterEqual }, { "greaterofnumber", GreaterOfNumber }, { "lessequal", LessEqual },
                { "in", In }, { "mullike", MulLike }, { "extendmullike", ExtendMulLike }
            };

        /// <summary>The comparer of a cp name; null when unknown.</summary>
        internal static Func<WhereData, string> ByName(string name)
        {
            Func<WhereData, string> cp;
            return name != null && byName.TryGetValue(name.Trim(), out cp) ? cp : null;
        }

        /// <summary>Runs a comparer (Equal when null) and appends its condition, when it gives one.</summary>
        internal static void Add(List<string> conditions, string column, object value, Func<WhereData, string> cp, object[] extend)
        {
            var text = (cp ?? Equal)(new WhereData { Column = column, Value = value, Extend = extend });
            if (!string.IsNullOrWhiteSpace(text)) conditions.Add(text.Trim());
        }

        internal static string Join(List<string> conditions)
        {
            return conditions.Count == 0 ? "" : string.Join(" and ", conditions.Select(c => "(" + c + ")"));
        }
    }

    /// <summary>The live parts of a query (GetData()).</summary>
    public class ParamQueryData
    {
        internal readonly List<string> Conditions = new List<string>();

        public string Select { get; set; }
        public string From { get; set; }
        /// <summary>The conditions joined by " and ", without WHERE; "1=1" when there are none.</summary>
        public string WhereSql { get { return Conditions.Count == 0 ? "1=1" : Cp.Join(Conditions); } }
        public string GroupBy { get; set; }
        public string Having { get; set; }
        public string OrderBy { get; set; }
        public string Summary { get; set; }
        /// <summary>0-based page; used only when PageSize &gt; 0.</summary>
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }

    /// <summary>A SELECT description built by RequestWrapper.ToParamQuery() or by hand.</summary>
    public class ParamQuery
    {
        private readonly ParamQueryData data = new ParamQueryData();

        public static ParamQuery Instance() { return new ParamQuery(); }
        public ParamQuery Select(string columns) { data.Select = columns; return this; }
        public ParamQuery From(string from) { data.From = from; return this; }

        /// <summary>Appends "column = 'value'" (cp null) or what cp gives; never dropped for an empty value.</summary>
        public ParamQuery AndWhere(string column, object value, Func<WhereData, string> cp = null, params object[] extend)
        {
            Cp.Add(data.Conditions, column, value, cp, extend);
            return this;
        }

        /// <summary>Appends the raw condition the lambda gives.</summary>
        public ParamQuery AndWhere(Func<WhereData, string> cp) { return AndWhere("", "", cp); }

        /// <summary>Replaces the order (the default one and the request's sort).</summary>
        public ParamQuery OrderBy(string orderBy) { data.OrderBy = orderBy; return this; }
        public ParamQuery GroupBy(string groupBy) { data.GroupBy = groupBy; return this; }
        public ParamQuery Having(string having) { data.Having = having; return this; }
        public ParamQuery Summary(string aggregateSelect) { data.Summary = aggregateSelect; return this; }
        public ParamQueryData GetData() { return data; }

        // SQL rendering for ServiceBase (values are already escaped into the text).
        /// <summary>SELECT … FROM (From, else defaultTable) WHERE … GROUP BY … HAVING … ORDER BY …, one page of it
        /// when <paramref name="paging"/> and PageSize &gt; 0.</summary>
        public string ToSelectSql(string defaultTable, bool paging)
        {
            var select = SelectList();
            var order = SqlText.MapOrder(data.OrderBy, select);
            if (!paging || data.PageSize <= 0)
                return "SELECT " + select + Body(defaultTable) + (order == null ? "" : " ORDER BY " + order);

            // The row number is counted in a derived table; the outer list names the query's own columns so the
            // number does not come back (a list with * keeps it as column __rn, which GetDynamicList drops).
            var names = SqlText.OutputNames(select);
            long start = (long)Math.Max(data.PageIndex, 0) * data.PageSize;
            return "SELECT " + (names == null ? "*" : string.Join(",", names.Select(SqlText.Bracket))) +
                " FROM (SELECT " + select + ",ROW_NUMBER() OVER (ORDER BY " + (order ?? "(SELECT 0)") + ") AS __rn" +
                Body(defaultTable) + ") __t WHERE __rn > " + start + " AND __rn <= " + (start + data.PageSize) + " ORDER BY __rn";
        }

        /// <summary>The count of all rows the query matches (before paging).</summary>
        public string ToCountSql(string defaultTable)
        {
            var select = SelectList();
            var head = SqlText.Head(select);
            if (head.Distinct)
                return "SELECT COUNT(1) FROM (SELECT " + select + Body(defaultTable) + ") __t";
            if (head.Top.Length > 0 || !string.IsNullOrWhiteSpace(data.GroupBy) || !string.IsNullOrWhiteSpace(data.Having))
                return "SELECT COUNT(1) FROM (SELECT " + head.Top + "1 AS __c" + Body(defaultTable) + ") __t";
            return "SELECT COUNT(1)" + Body(defaultTable);
        }

        /// <summary>SELECT Summary FROM (the filtered/grouped query) t; null when no Summary was set.</summary>
        public string ToSummarySql(string defaultTable)
        {
            if (string.IsNullOrWhiteSpace(data.Summary)) return null;
            return "SELECT " + data.Summary.Trim() + " FROM (SELECT " + SelectList() + Body(defaultTable) + ") __t";
        }

        private string SelectList() { return string.IsNullOrWhiteSpace(data.Select) ? "*" : data.Select.Trim(); }

        private string Body(string defaultTable)
        {
            var from = string.IsNullOrWhiteSpace(data.From) ? defaultTable : data.From.Trim();
            return " FROM " + from + " WHERE " + data.WhereSql +
                (string.IsNullOrWhiteSpace(data.GroupBy) ? "" : " GROUP BY " + data.GroupBy.Trim()) +
                (string.IsNullOrWhiteSpace(data.Having) ? "" : " HAVING " + data.Having.Trim());
        }
    }

    /// <summary>An INSERT description.</summary>
    public class ParamInsert
    {
        public static ParamInsert Instance() { return new ParamInsert(); }
        public ParamInsert Insert(string table) { Table = table; return this; }
        public ParamInsert Column(string column, object value) { Columns.Add(new KeyValuePair<string, object>(column, value)); return this; }
        public string Table { get; set; }
        public List<KeyValuePair<string, object>> Columns { get; } = new List<KeyValuePair<string, object>>();
    }

    /// <summary>An UPDATE description.</summary>
    public class ParamUpdate
    {
        internal readonly List<string> Conditions = new List<string>();

        public static ParamUpdate Instance() { return new ParamUpdate(); }
        public ParamUpdate Update(string table) { Table = table; return this; }
        public ParamUpdate Column(string column, object value) { Columns.Add(new KeyValuePair<string, object>(column, value)); return this; }
        public ParamUpdate AndWhere(string column, object value, Func<WhereData, string> cp = null, params object[] extend)
        {
            Cp.Add(Conditions, column, value, cp, extend);
            return this;
        }
        public string Table { get; set; }
        public List<KeyValuePair<string, object>> Columns { get; } = new List<KeyValuePair<string, object>>();
        /// <summary>The rendered conditions joined by " and " (escaped text).</summary>
        public string WhereSql { get { return Cp.Join(Conditions); } }
    }

    /// <summary>A DELETE description.</summary>
    public class ParamDelete
    {
        internal readonly List<string> Conditions = new List<string>();

        public static ParamDelete Instance() { return new ParamDelete(); }
        public ParamDelete From(string table) { Table = table; return this; }
        public ParamDelete AndWhere(string column, object value, Func<WhereData, string> cp = null, params object[] extend)
        {
            Cp.Add(Conditions, column, value, cp, extend);
            return this;
        }
        public string Table { get; set; }
        /// <summary>The rendered conditions joined by " and " (escaped text).</summary>
        public string WhereSql { get { return Cp.Join(Conditions); } }
    }
}
