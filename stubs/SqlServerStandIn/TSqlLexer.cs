// SQL Server stand-in for this machine: the T-SQL tokenizer and the token tree (parenthesised groups) the rewriter works on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SqlServerStandIn
{
    enum TokKind { Word, Ident, Str, Num, Param, Op, Raw, Group }

    /// <summary>A token, or a parenthesised group of nodes (Kind == Group).</summary>
    sealed class Node
    {
        public TokKind Kind;
        public string Text;         // Word: as written; Ident: the name; Str: the value; Num/Param/Op/Raw: the text
        public List<Node> Kids;     // Group only
        public bool IsText;         // Raw: the expression gives text
        public bool IsNumber;       // Raw: the expression gives a number

        public static Node Word(string w) { return new Node { Kind = TokKind.Word, Text = w }; }
        public static Node Op(string o) { return new Node { Kind = TokKind.Op, Text = o }; }
        public static Node Raw(string r, bool isText = false) { return new Node { Kind = TokKind.Raw, Text = r, IsText = isText, IsNumber = !isText && r.StartsWith("CAST(") && !r.EndsWith(" AS TEXT)") }; }
        public static Node Str(string s) { return new Node { Kind = TokKind.Str, Text = s }; }
        public static Node Ident(string s) { return new Node { Kind = TokKind.Ident, Text = s }; }
        public static Node Group(List<Node> kids) { return new Node { Kind = TokKind.Group, Kids = kids }; }

        public bool Is(string word)
        {
            return Kind == TokKind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        }
        public bool IsOp(string op) { return Kind == TokKind.Op && Text == op; }
        public bool IsName { get { return Kind == TokKind.Word || Kind == TokKind.Ident; } }
        public string Upper { get { return Text == null ? "" : Text.ToUpperInvariant(); } }

        public override string ToString() { return Emit(new List<Node> { this }); }

        public static string Emit(IList<Node> nodes)
        {
            var sb = new StringBuilder();
            Emit(nodes, sb);
            return sb.ToString();
        }

        static void Emit(IList<Node> nodes, StringBuilder sb)
        {
            Node prev = null;
            foreach (var n in nodes)
            {
                if (prev != null && !(n.IsOp(".") || prev.IsOp(".") || n.IsOp(",") || prev.IsOp("@"))) sb.Append(' ');
                switch (n.Kind)
                {
                    case TokKind.Ident: sb.Append('"').Append(n.Text.Replace("\"", "\"\"")).Append('"'); break;
                    case TokKind.Str: sb.Append('\'').Append(n.Text.Replace("'", "''")).Append('\''); break;
                    case TokKind.Group: sb.Append('('); Emit(n.Kids, sb); sb.Append(')'); break;
                    default: sb.Append(n.Text); break;
                }
                prev = n;
            }
        }
    }

    static class TSqlLexer
    {
        /// <summary>Tokens of a T-SQL text, comments and white space dropped, parentheses made into groups.</summary>
        public static List<Node> Parse(string sql)
        {
            var flat = Tokenize(sql);
            int pos = 0;
            var top = Build(flat, ref pos);
            // SQL Server rejects such a batch with a syntax error; here parsing goes on as if the
            // stray parenthesis were not there.
            while (pos < flat.Count) { pos++; top.AddRange(Build(flat, ref pos)); } // unbalanced ')': ignore
            return top;
        }

        static List<Node> Build(List<Node> flat, ref int pos)
        {
            var list = new List<Node>();
            while (pos < flat.Count)
            {
                var t = flat[pos];
                if (t.IsOp("(")) { pos++; list.Add(Node.Group(Build(flat, ref pos))); if (pos < flat.Count) pos++; continue; }
                if (t.IsOp(")")) return list;
                list.Add(t);
                pos++;
            }
            return list;
        }

        static List<Node> Tokenize(string s)
        {
            var list = new List<Node>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
                // A block comment that is never closed swallows the rest of the text, where SQL
                // Server reports a missing end comment mark.
                if (c == '/' && i + 1 < n && s[i + 1] == '*')
                {
                    int depth = 0;
                    while (i < n)
                    {
                        if (i + 1 < n && s[i] == '/' && s[i + 1] == '*') { depth++; i += 2; }
                        else if (i + 1 < n && s[i] == '*' && s[i + 1] == '/') { depth--; i += 2; if (depth == 0) break; }
                        else i++;
                    }
                    continue;
                }
                if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
                // A string with no closing quote runs to the end of the text, where SQL Server
                // reports an unclosed quotation mark.
                if (c == '\'')
                {
                    var sb = new StringBuilder();
                    i++;
                    while (i < n)
                    {
                        if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; }
                        sb.Append(s[i++]);
                    }
                    list.Add(Node.Str(sb.ToString()));
                    continue;
                }
                if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    var sb = new StringBuilder();
                    i++;
                    while (i < n)
                    {
                        if (s[i] == close) { if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; }
                        sb.Append(s[i++]);
                    }
                    list.Add(Node.Ident(sb.ToString()));
                    continue;
                }
                if (c == '#' || char.IsLetter(c) || c == '_')
                {
                    int st = i;
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '$' || s[i] == '@')) i++;
                    var w = s.Substring(st, i - st);
                    list.Add(w[0] == '#' ? Node.Ident(w) : Node.Word(w));
                    continue;
                }
                if (c == '@')
                {
                    int st = i;
                    i++;
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#')) i++;
                    list.Add(new Node { Kind = TokKind.Param, Text = s.Substring(st, i - st) });
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    int st = i;
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
                    {
                        i += 2;
                        while (i < n && char.IsDigit(s[i])) i++;
                    }
                    list.Add(new Node { Kind = TokKind.Num, Text = s.Substring(st, i - st) });
                    continue;
                }
                if (i + 1 < n)
                {
                    var two = s.Substring(i, 2);
                    if (two == "<>" || two == "!=" || two == "<=" || two == ">=" || two == "||" || two == "!<" || two == "!>")
                    {
                        list.Add(Node.Op(two == "!<" ? ">=" : two == "!>" ? "<=" : two));
                        i += 2;
                        continue;
                    }
                }
                list.Add(Node.Op(c.ToString()));
                i++;
            }
            return list;
        }

        public static string Literal(object value)
        {
            if (value == null || value is DBNull) return "NULL";
            if (value is string) return "'" + ((string)value).Replace("'", "''") + "'";
            if (value is bool) return (bool)value ? "1" : "0";
            if (value is DateTime) return "'" + StandInParameter.DateText((DateTime)value) + "'";
            if (value is IFormattable) return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            return "'" + value.ToString().Replace("'", "''") + "'";
        }
    }
}
