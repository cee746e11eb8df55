using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Bralalia.Core
{
    /// <summary>Reading of select lists and order lists for the query rendering (names of the output columns,
    /// the expression behind an alias).</summary>
    internal static class SqlText
    {
        internal class SelectHead
        {
            public bool Distinct;
            /// <summary>"TOP n " or "".</summary>
            public string Top = "";
            public string Rest;
        }

        private static readonly Regex headRegex = new Regex(
            @"^\s*(?<d>distinct\s+)?(?<t>top\s*(\(\s*\d+\s*\)|\d+)(\s+percent)?(\s+with\s+ties)?\s+)?", RegexOptions.IgnoreCase);

        /// <summary>The DISTINCT / TOP n in front of a select list.</summary>
        internal static SelectHead Head(string select)
        {
            var m = headRegex.Match(select);
            return new SelectHead
            {
                Distinct = m.Groups["d"].Success,
                Top = m.Groups["t"].Success ? m.Groups["t"].Value.Trim() + " " : "",
                Rest = select.Substring(m.Length)
            };
        }

        /// <summary>For each character: true when it is outside parentheses, brackets and quotes.</summary>
        private static bool[] TopLevel(string text)
        {
            var top = new bool[text.Length];
            int depth = 0;
            char quote = '\0';
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quote != '\0') { if (c == quote) quote = '\0'; continue; }
                if (c == '(') { depth++; continue; }
                if (c == ')') { depth--; continue; }
                top[i] = depth == 0;
                if (c == '\'' || c == '"') quote = c;
                else if (c == '[') quote = ']';
            }
            return top;
        }

        /// <summary>Splits at the commas outside brackets, parentheses and quotes.</summary>
        internal static List<string> SplitTopLevel(string text)
        {
            var items = new List<string>();
            var top = TopLevel(text);
            int start = 0;
            for (int i = 0; i < text.Length; i++)
                if (top[i] && text[i] == ',') { items.Add(text.Substring(start, i - start).Trim()); start = i + 1; }
            items.Add(text.Substring(start).Trim());
            return items;
        }

        private static readonly Regex identifier = new Regex(@"^(\[[^\]]+\]|""[^""]+""|'[^']+'|[\w#@$]+)$");
        private static readonly Regex columnChain = new Regex(@"^((\[[^\]]+\]|[\w#@$]+)\s*\.\s*)*(\[[^\]]+\]|[\w#@$]+)$");
        private static readonly Regex trailingAlias = new Regex(@"^(?<e>.*[\w\)\]'])\s+(?<a>\[[^\]]+\]|""[^""]+""|[\w#@$]+)$", RegexOptions.Singleline);
        private static readonly Regex equalsAlias = new Regex(@"^(?<a>\[[^\]]+\]|'[^']+'|[\w#@$]+)\s*=(?!=)(?<e>.+)$", RegexOptions.Singleline);
        private static readonly HashSet<string> keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "end", "null", "and", "or", "not", "else", "then", "when", "case", "is", "in", "like", "between", "asc", "desc" };

        /// <summary>Output name and expression of one select item; null when the name cannot be known (*, t.*).</summary>
        internal static KeyValuePair<string, string>? NameOf(string item)
        {
            item = item.Trim();
            if (item.EndsWith("*")) return null;
            var asAt = LastTopLevelAs(item);
            if (asAt >= 0)
            {
                var alias = item.Substring(asAt + 2).Trim();
                if (identifier.IsMatch(alias)) return Pair(alias, item.Substring(0, asAt).Trim());
            }
            if (columnChain.IsMatch(item))
                return Pair(item.Split('.').Last(), item);
            var eq = equalsAlias.Match(item);
            if (eq.Success) return Pair(eq.Groups["a"].Value, eq.Groups["e"].Value.Trim());
            var tr = trailingAlias.Match(item);
            if (tr.Success && !keywords.Contains(tr.Groups["a"].Value) && TopLevel(item)[tr.Groups["a"].Index])
                return Pair(tr.Groups["a"].Value, tr.Groups["e"].Value.Trim());
            return null;
        }

        private static KeyValuePair<string, string> Pair(string name, string expression)
        {
            name = name.Trim();
            if (name.Length > 1 && (name[0] == '[' || name[0] == '"' || name[0] == '\'')) name = name.Substring(1, name.Length - 2);
            return new KeyValuePair<string, string>(name, expression);
        }

        // Position of the last " AS " outside parentheses and quotes; -1 when none.
        private static int LastTopLevelAs(string item)
        {
            var top = TopLevel(item);
            for (int i = item.Length - 3; i > 0; i--)
                if (top[i] && char.IsWhiteSpace(item[i - 1]) && char.IsWhiteSpace(item[i + 2]) &&
                    string.Compare(item, i, "as", 0, 2, StringComparison.OrdinalIgnoreCase) == 0)
                    return i;
            return -1;
        }

        /// <summary>The output column names of a select list; null when one of them cannot be known.</summary>
        internal static List<string> OutputNames(string select)
        {
            var names = new List<string>();
            foreach (var item in SplitTopLevel(Head(select).Rest))
            {
                var pair = NameOf(item);
                if (pair == null) return null;
                names.Add(pair.Value.Key);
            }
            return names;
        }

        internal static string Bracket(string name) { return "[" + name.Replace("]", "]]") + "]"; }

        private static readonly Regex orderItem = new Regex(@"^(?<n>\[[^\]]+\]|[\w#@$]+)(?<d>\s+(asc|desc))?$", RegexOptions.IgnoreCase);

        /// <summary>The order list with each bare name of an output alias replaced by that column's expression
        /// (as SQL Server resolves ORDER BY names, but also valid inside OVER(...)); null when empty.</summary>
        internal static string MapOrder(string order, string select)
        {
            if (string.IsNullOrWhiteSpace(order)) return null;
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in SplitTopLevel(Head(select).Rest))
            {
                var pair = NameOf(item);
                if (pair != null && !map.ContainsKey(pair.Value.Key)) map[pair.Value.Key] = pair.Value.Value;
            }
            return string.Join(",", SplitTopLevel(order.Trim()).Where(i => i.Length > 0).Select(i =>
            {
                var m = orderItem.Match(i);
                string expression;
                if (!m.Success || !map.TryGetValue(Pair(m.Groups["n"].Value, "").Key, out expression)) return i;
                return expression + m.Groups["d"].Value;
            }));
        }
    }
}
