// SQL Server stand-in for this machine: rewrites one T-SQL statement (as a token tree) into SQLite statements:
// TOP, WITH (NOLOCK), ISNULL, GETDATE, CONVERT/CAST, DATEPART/DATEDIFF/STR/SUBSTRING,
// string +, [brackets], dbo., three-part names, UPDATE … FROM and DELETE … FROM with SQL Server's meaning,
// ## temp tables, SELECT … INTO, catalog views, and the T-SQL DDL dialect (identity, timestamp, constraints, ON [PRIMARY]).
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
    sealed class Rewritten
    {
        public string Sql;
        public bool IsQuery;
        public Rewritten(string sql, bool isQuery) { Sql = sql; IsQuery = isQuery; }
    }

    sealed class TSqlRewriter
    {
        readonly string ownDatabase;
        readonly ICollection<string> attached;

        public TSqlRewriter(string ownDatabase, ICollection<string> attached)
        {
            this.ownDatabase = ownDatabase ?? "";
            this.attached = attached ?? new string[0];
        }

        static readonly HashSet<string> TextFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "SUBSTR", "SUBSTRING", "TRIM", "REPLACE", "LOWER", "STR" };

        static readonly HashSet<string> CompareOps = new HashSet<string> { "=", "<>", "!=", "<", ">", "<=", ">=" };

        // ---------------------------------------------------------------- expressions (one level of parentheses)

        /// <summary>Rewrites a list of nodes of one parenthesis level, after rewriting the levels inside it.</summary>
        public List<Node> Segment(List<Node> input)
        {
            var L = new List<Node>(input.Count);
            foreach (var n in input)
                L.Add(n.Kind == TokKind.Group ? Node.Group(Segment(n.Kids)) : n);

            // dbo. prefixes, db..table, three-part names, table hints
            for (int j = 0; j < L.Count; j++)
            {
                var n = L[j];
                if (n.IsName && n.Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && j + 1 < L.Count && L[j + 1].IsOp("."))
                {
                    L.RemoveRange(j, 2); j--; continue;
                }
                if (n.IsOp(".") && j + 1 < L.Count && L[j + 1].IsOp(".")) { L.RemoveAt(j + 1); j--; continue; }
                if (n.IsName && j + 2 < L.Count && L[j + 1].IsOp(".") && L[j + 2].IsName && (j == 0 || !L[j - 1].IsOp(".")))
                {
                    if (n.Text.Equals(ownDatabase, StringComparison.OrdinalIgnoreCase) && !attached.Contains(n.Text)) L[j] = Node.Word("main");
                    else if (attached.Contains(n.Text)) L[j] = Node.Ident(n.Text);
                }
                // WITH (NOLOCK) and a bare (NOLOCK) are dropped, so reads see only committed data,
                // where SQL Server's NOLOCK hint can read uncommitted rows.
                if (n.Is("WITH") && j + 1 < L.Count && L[j + 1].Kind == TokKind.Group && L[j + 1].Kids.Count > 0
                    && L[j + 1].Kids[0].Is("NOLOCK"))
                {
                    L.RemoveRange(j, 2); j--; continue;
                }
                if (n.Kind == TokKind.Group && n.Kids.Count == 1 && n.Kids[0].Is("NOLOCK"))
                {
                    L.RemoveAt(j); j--; continue;
                }
                // Any collation name becomes NOCASE, so a case-sensitive SQL Server collation
                // compares here without regard to ASCII case.
                if (n.Is("COLLATE") && j + 1 < L.Count && L[j + 1].IsName) L[j + 1] = Node.Word("NOCASE");
            }

            // function calls
            for (int j = 0; j + 1 < L.Count; j++)
            {
                if (L[j].Kind != TokKind.Word || L[j + 1].Kind != TokKind.Group) continue;
                if (j > 0 && L[j - 1].IsOp(".")) continue;
                var repl = Function(L[j], L[j + 1]);
                if (repl == null) continue;
                L.RemoveRange(j, 2);
                L.InsertRange(j, repl);
            }

            TopToLimit(L);
            Concatenation(L);
            NullCompare(L);
            return L;
        }

        static List<List<Node>> Args(Node group)
        {
            var args = new List<List<Node>>();
            var cur = new List<Node>();
            foreach (var k in group.Kids)
            {
                if (k.IsOp(",")) { args.Add(cur); cur = new List<Node>(); }
                else cur.Add(k);
            }
            if (cur.Count > 0 || args.Count > 0) args.Add(cur);
            return args;
        }

        static string E(List<Node> nodes) { return Node.Emit(nodes); }

        static List<Node> One(Node n) { return new List<Node> { n }; }

        List<Node> Function(Node name, Node group)
        {
            var a = Args(group);
            switch (name.Upper)
            {
                case "ISNULL": // the type of its first argument: ISNULL(text, 0) gives '0'
                    if (a.Count == 2 && a[1].Count == 1 && a[1][0].Kind == TokKind.Num && ExprIsText(a[0])) a[1][0].Kind = TokKind.Str;
                    return new List<Node> { Node.Word("IFNULL"), group };
                // SQLite gives local time as text to whole seconds, while SQL Server's GETDATE
                // returns a datetime with fractions of a second.
                case "GETDATE":
                    return One(Node.Raw("datetime('now','localtime')", true));
                // For a negative start SQLite's substr counts from the end of the string, while
                // SQL Server counts positions before the first: SUBSTRING('abc', -1, 3) gives 'a'
                // there but 'c' here.
                case "SUBSTRING":
                    return new List<Node> { Node.Word("substr"), group };
                // printf widens the field when the number does not fit, where SQL Server's STR
                // returns asterisks: STR(12345, 3) gives '***' there but '12345' here.
                case "STR":
                    {
                        if (a.Count == 0) return null;
                        var len = a.Count > 1 ? E(a[1]) : "10";
                        var dec = a.Count > 2 ? E(a[2]) : "0";
                        return One(Node.Raw("printf('%*.*f', " + len + ", " + dec + ", " + E(a[0]) + ")", true));
                    }
                case "DATEPART":
                    return a.Count == 2 ? One(Node.Raw(DatePart(E(a[0]), E(a[1])))) : null;
                case "DATEDIFF":
                    return a.Count == 3 ? One(Node.Raw(DateDiff(E(a[0]), E(a[1]), E(a[2])))) : null;
                case "CONVERT":
                    if (a.Count < 2) return null;
                    return One(Convert(a[0], E(a[1]), a.Count > 2 ? E(a[2]) : null));
                case "CAST":
                    {
                        int asAt = group.Kids.FindLastIndex(k => k.Is("AS"));
                        if (asAt <= 0) return null;
                        return One(Convert(group.Kids.Skip(asAt + 1).ToList(), E(group.Kids.Take(asAt).ToList()), null));
                    }
                case "OBJECT_ID":
                    {
                        // Only the last part of the name is matched and any second, object-type
                        // argument is ignored, so OBJECT_ID('a.t', 'P') finds any object named t,
                        // where SQL Server checks schema and type.
                        if (a.Count < 1 || a[0].Count != 1 || a[0][0].Kind != TokKind.Str) return null;
                        return One(Node.Raw("(SELECT id FROM sysobjects WHERE name = " + TSqlLexer.Literal(ObjectName(a[0][0].Text)) + ")"));
                    }
                case "OBJECTPROPERTY":
                    {
                        if (a.Count != 2 || a[1].Count != 1 || a[1][0].Kind != TokKind.Str) return null;
                        // Every property but IsUserTable gives 0, where SQL Server also answers
                        // others such as IsProcedure.
                        if (!a[1][0].Text.Equals("IsUserTable", StringComparison.OrdinalIgnoreCase)) return One(Node.Raw("0"));
                        return One(Node.Raw("((" + E(a[0]) + ") IN (SELECT id FROM sysobjects WHERE xtype = 'U'))"));
                    }
                default:
                    return null;
            }
        }

        /// <summary>Name of an object in an OBJECT_ID text: last part, brackets removed.</summary>
        internal static string ObjectName(string text)
        {
            var parts = text.Split('.');
            return parts[parts.Length - 1].Trim().Trim('[', ']', '"');
        }

        /// <summary>
        /// Only the full names year, quarter, month and week are handled; day, hour, abbreviations
        /// such as yy and every other part throw NotSupportedException, though SQL Server accepts
        /// them.
        /// </summary>
        static string DatePart(string part, string x)
        {
            switch (part.Trim().ToLowerInvariant())
            {
                case "year": return "CAST(strftime('%Y', " + x + ") AS INTEGER)";
                case "quarter": return "((CAST(strftime('%m', " + x + ") AS INTEGER) + 2) / 3)";
                case "month": return "CAST(strftime('%m', " + x + ") AS INTEGER)";
                // Weeks start on Sunday, matching SQL Server only under DATEFIRST 7: a Wednesday 1
                // January (%w 3) puts 5 January (%j 5) in week (5 + 3 - 1) / 7 + 1 = 2.
                case "week": return "((CAST(strftime('%j', " + x + ") AS INTEGER) + CAST(strftime('%w', strftime('%Y-01-01', " + x + ")) AS INTEGER) - 1) / 7 + 1)";
                default: throw new NotSupportedException("SQL Server stand-in: DATEPART " + part);
            }
        }

        static string DateDiff(string part, string a, string b)
        {
            // Only day is handled; other parts such as month or hour, which SQL Server accepts,
            // throw NotSupportedException.
            if (!part.Trim().Equals("day", StringComparison.OrdinalIgnoreCase)) throw new NotSupportedException("SQL Server stand-in: DATEDIFF " + part);
            return "CAST(julianday(date(" + b + ")) - julianday(date(" + a + ")) AS INTEGER)";
        }

        /// <summary>CONVERT(type, x, style) and CAST(x AS type).</summary>
        static Node Convert(List<Node> type, string x, string style)
        {
            if (type.Count == 0) return Node.Raw(x);
            var name = type[0].Text.ToUpperInvariant();
            string len = type.Count > 1 && type[1].Kind == TokKind.Group ? E(type[1].Kids) : null;
            switch (name)
            {
                case "CHAR": case "VARCHAR":
                    {
                        // Only style 120 is honoured; any other style, such as 103, gives SQLite's
                        // plain text form. Without a length nothing is cut, where SQL Server's
                        // CONVERT and CAST to varchar default to 30 characters.
                        var s = (style ?? "").Trim() == "120" ? "strftime('%Y-%m-%d %H:%M:%S', " + x + ")" : "CAST(" + x + " AS TEXT)";
                        if (len != null) s = "substr(" + s + ", 1, " + len + ")";
                        return Node.Raw(s, true);
                    }
                // SQLite's CAST turns text that is no number into 0, or into its leading digits,
                // where SQL Server raises a conversion error.
                case "BIGINT":
                    return Node.Raw("CAST(" + x + " AS INTEGER)");
                default:
                    return Node.Raw("CAST(" + x + " AS " + E(type) + ")");
            }
        }

        // ---------------------------------------------------------------- TOP n -> LIMIT n

        static void TopToLimit(List<Node> L)
        {
            for (int s = 0; s < L.Count; s++)
            {
                if (!L[s].Is("SELECT")) continue;
                int t = s + 1;
                if (t < L.Count && (L[t].Is("DISTINCT") || L[t].Is("ALL"))) t++;
                if (t + 1 >= L.Count || !L[t].Is("TOP")) continue;
                var count = L[t + 1];
                int remove = 2;
                // PERCENT is dropped, so TOP 10 PERCENT returns at most 10 rows rather than a
                // tenth of them.
                if (t + 2 < L.Count && L[t + 2].Is("PERCENT")) remove++;
                L.RemoveRange(t, remove);
                int end = s + 1;
                while (end < L.Count && !(L[end].Is("UNION") || L[end].Is("EXCEPT") || L[end].Is("INTERSECT"))) end++;
                var limit = new List<Node> { Node.Word("LIMIT"), count.Kind == TokKind.Group ? Node.Raw(E(count.Kids)) : count };
                if (end == L.Count)
                {
                    L.AddRange(limit);
                }
                else
                {
                    var branch = L.GetRange(s, end - s);
                    branch.AddRange(limit);
                    L.RemoveRange(s, end - s);
                    L.InsertRange(s, new List<Node> { Node.Word("SELECT"), Node.Op("*"), Node.Word("FROM"), Node.Group(branch) });
                }
            }
        }

        // ---------------------------------------------------------------- string + -> ||

        void Concatenation(List<Node> L)
        {
            for (int j = 1; j + 1 < L.Count; j++)
            {
                if (!L[j].IsOp("+")) continue;
                // SQLite's + turns text into numbers, so two text operands neither of which is
                // recognised as text are added as numbers, where SQL Server concatenates them.
                if (LeftIsText(L, j - 1) || RightIsText(L, j + 1)) L[j] = Node.Op("||");
            }
        }

        bool LeftIsText(List<Node> L, int k)
        {
            var n = L[k];
            if (n.Kind == TokKind.Group)
            {
                if (k > 0 && L[k - 1].Kind == TokKind.Word && !IsKeyword(L[k - 1])) return CallIsText(L[k - 1], n);
                return GroupIsText(n);
            }
            return PrimaryIsText(n);
        }

        bool RightIsText(List<Node> L, int k)
        {
            var n = L[k];
            if (n.Kind == TokKind.Word && k + 1 < L.Count && L[k + 1].Kind == TokKind.Group) return CallIsText(n, L[k + 1]);
            if (n.IsName)
            {
                while (k + 2 < L.Count && L[k + 1].IsOp(".") && L[k + 2].IsName) k += 2;
                return PrimaryIsText(L[k]);
            }
            if (n.Kind == TokKind.Group) return GroupIsText(n);
            return PrimaryIsText(n);
        }

        static bool IsKeyword(Node n)
        {
            return n.Is("IN") || n.Is("EXISTS") || n.Is("AS") || n.Is("AND") || n.Is("OR") || n.Is("NOT") || n.Is("THEN") || n.Is("ELSE") || n.Is("WHEN") || n.Is("SELECT");
        }

        bool PrimaryIsText(Node n)
        {
            switch (n.Kind)
            {
                case TokKind.Str: return true;
                case TokKind.Raw: return n.IsText;
                case TokKind.Word: case TokKind.Ident: return Catalog.TextColumns.Contains(n.Text);
                default: return false;
            }
        }

        bool GroupIsText(Node g)
        {
            var k = g.Kids;
            if (k.Count > 0 && k[0].Is("SELECT"))
            {
                int from = k.FindIndex(x => x.Is("FROM"));
                var cols = k.GetRange(1, (from < 0 ? k.Count : from) - 1);
                return cols.Count > 0 && ExprIsText(cols);
            }
            return ExprIsText(k);
        }

        bool ExprIsText(List<Node> k)
        {
            if (k.Any(x => x.IsOp("||"))) return true;
            if (k.Count == 1) return PrimaryIsText(k[0]) || (k[0].Kind == TokKind.Group && GroupIsText(k[0]));
            if (k.Count == 2 && k[0].Kind == TokKind.Word && k[1].Kind == TokKind.Group) return CallIsText(k[0], k[1]);
            if (k.Count == 3 && k[0].IsName && k[1].IsOp(".") && k[2].IsName) return PrimaryIsText(k[2]) || Catalog.TextColumns.Contains(k[0].Text + "." + k[2].Text);
            return false;
        }

        bool CallIsText(Node name, Node group)
        {
            if (TextFunctions.Contains(name.Text)) return true;
            if (name.Is("IFNULL")) return ExprIsText(Args(group)[0]); // ISNULL takes the type of its first argument
            if (name.Is("COALESCE") || name.Is("NULLIF") || name.Is("MAX") || name.Is("MIN"))
                return Args(group).Any(a => ExprIsText(a));
            return false;
        }

        // ---------------------------------------------------------------- ISNULL(x, 0) = 1 / ISNULL(x, '0') = '1'

        /// <summary>SQL Server compares ISNULL(x, d) with a value after converting both to the type of higher precedence
        /// (a number over text); SQLite would compare an expression without any conversion.</summary>
        static void NullCompare(List<Node> L)
        {
            for (int j = 0; j + 1 < L.Count; j++)
            {
                if (!L[j].Is("IFNULL") || L[j + 1].Kind != TokKind.Group) continue;
                int other = -1;
                if (j + 3 < L.Count && L[j + 2].Kind == TokKind.Op && CompareOps.Contains(L[j + 2].Text)) other = j + 3;
                else if (j >= 2 && L[j - 1].Kind == TokKind.Op && CompareOps.Contains(L[j - 1].Text)) other = j - 2;
                if (other < 0) continue;
                var args = Args(L[j + 1]);
                var def = args.Count == 2 && args[1].Count == 1 ? args[1][0].Kind : TokKind.Word;
                var o = L[other];
                bool negative = other == j + 3 && o.IsOp("-") && other + 1 < L.Count && L[other + 1].Kind == TokKind.Num;
                string type;
                if (def == TokKind.Num || o.Kind == TokKind.Num || negative) type = "NUMERIC";
                else if (def == TokKind.Str || o.Kind == TokKind.Str) type = "TEXT";
                else continue;
                if (type == "NUMERIC") AsNumber(L, other);
                var inner = new List<Node> { L[j], L[j + 1], Node.Word("AS"), Node.Word(type) };
                L.RemoveRange(j, 2);
                L.InsertRange(j, new List<Node> { Node.Word("CAST"), Node.Group(inner) });
                j++;
            }
            // CAST(x AS BIGINT) and the like compared with a parameter or a literal given as text: compare as numbers
            for (int j = 1; j + 1 < L.Count; j++)
            {
                if (L[j].Kind != TokKind.Op || !CompareOps.Contains(L[j].Text)) continue;
                if (L[j - 1].Kind == TokKind.Raw && L[j - 1].IsNumber) AsNumber(L, j + 1);
                else if (L[j + 1].Kind == TokKind.Raw && L[j + 1].IsNumber) AsNumber(L, j - 1);
            }
        }

        static void AsNumber(List<Node> L, int k)
        {
            var n = L[k];
            decimal d;
            if (n.Kind == TokKind.Param) L[k] = Node.Raw("CAST(" + n.Text + " AS NUMERIC)");
            else if (n.Kind == TokKind.Str && decimal.TryParse(n.Text.Trim(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out d))
                L[k] = new Node { Kind = TokKind.Num, Text = d.ToString(System.Globalization.CultureInfo.InvariantCulture) };
        }

        // ---------------------------------------------------------------- statements

        /// <summary>Rewrites one statement (a top-level node list) into SQLite statements.</summary>
        public List<Rewritten> Statement(List<Node> raw)
        {
            var result = new List<Rewritten>();
            if (raw.Count == 0) return result;
            var first = raw[0].Upper;
            if (first == "CREATE" && raw.Count > 1 && raw[1].Is("TABLE")) return CreateTable(Segment(raw));
            if (first == "ALTER" && raw.Count > 2 && raw[1].Is("TABLE")) return AlterTable(Segment(raw));
            var L = Segment(raw);
            switch (first)
            {
                case "SELECT":
                    {
                        int into = IndexAtTop(L, "INTO");
                        int from = IndexAtTop(L, "FROM");
                        if (into > 0 && (from < 0 || into < from))
                        {
                            int nameEnd = into + 2;
                            while (nameEnd + 1 < L.Count && L[nameEnd].IsOp(".")) nameEnd += 2;
                            var name = L.GetRange(into + 1, nameEnd - into - 1);
                            L.RemoveRange(into, nameEnd - into);
                            bool temp = name[name.Count - 1].Text.StartsWith("#");
                            // SQLite's CREATE TABLE … AS keeps no keys, constraints or identity,
                            // while SQL Server's SELECT … INTO carries an identity column's
                            // property into the new table.
                            result.Add(new Rewritten("CREATE " + (temp ? "TEMP " : "") + "TABLE " + E(name) + " AS " + E(L), false));
                            return result;
                        }
                        result.Add(new Rewritten(E(L), true));
                        return result;
                    }
                case "WITH": case "VALUES": case "PRAGMA":
                    result.Add(new Rewritten(E(L), true));
                    return result;
                case "INSERT":
                    if (L.Count > 1 && !L[1].Is("INTO")) L.Insert(1, Node.Word("INTO"));
                    break;
                case "UPDATE":
                    result.Add(new Rewritten(Update(L), false));
                    return result;
                case "DELETE":
                    result.Add(new Rewritten(Delete(L), false));
                    return result;
                case "TRUNCATE":
                    // Unlike SQL Server's TRUNCATE TABLE, this DELETE does not reset an identity
                    // counter, so later inserts go on numbering from where they were.
                    result.Add(new Rewritten("DELETE FROM " + E(L.Skip(2).ToList()), false));
                    return result;
                case "CREATE":
                    if (L.Count > 1 && (L[1].Is("INDEX") || L[1].Is("UNIQUE") || L[1].Is("CLUSTERED") || L[1].Is("NONCLUSTERED")))
                        return CreateIndex(L);
                    break;
                case "DROP":
                    if (L.Count > 2 && (L[1].Is("PROC") || L[1].Is("PROCEDURE")))
                    {
                        result.Add(new Rewritten("DELETE FROM __standin_procs WHERE name = " + TSqlLexer.Literal(L[L.Count - 1].Text), false));
                        return result;
                    }
                    break;
            }
            result.Add(new Rewritten(E(L), false));
            return result;
        }

        static int IndexAtTop(List<Node> L, string word, int start = 0)
        {
            for (int i = start; i < L.Count; i++) if (L[i].Is(word)) return i;
            return -1;
        }

        static List<List<Node>> SplitCommas(List<Node> nodes)
        {
            var parts = new List<List<Node>>();
            var cur = new List<Node>();
            foreach (var n in nodes)
            {
                if (n.IsOp(",")) { parts.Add(cur); cur = new List<Node>(); }
                else cur.Add(n);
            }
            if (cur.Count > 0) parts.Add(cur);
            return parts;
        }

        // ---- UPDATE t SET … FROM … WHERE …

        sealed class FromItem { public int Start, End; public string Table; public string Alias; public List<Node> TableNodes; }

        static readonly HashSet<string> NotAlias = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "ON", "WHERE", "INNER", "LEFT", "RIGHT", "FULL", "CROSS", "OUTER", "JOIN", "GROUP", "ORDER", "HAVING", "UNION", "WITH", "SET", "AS", "NATURAL", "LIMIT" };

        /// <summary>The table references of a FROM list (at its top level).</summary>
        static List<FromItem> FromItems(List<Node> from)
        {
            var items = new List<FromItem>();
            bool expectItem = true;
            for (int i = 0; i < from.Count; i++)
            {
                var n = from[i];
                if (n.IsOp(",") || n.Is("JOIN")) { expectItem = true; continue; }
                if (!expectItem) continue;
                expectItem = false;
                var item = new FromItem { Start = i };
                int k = i;
                if (n.Kind == TokKind.Group) { item.Table = null; item.TableNodes = new List<Node> { n }; k = i + 1; }
                else if (n.IsName)
                {
                    k = i + 1;
                    while (k + 1 < from.Count && from[k].IsOp(".") && from[k + 1].IsName) k += 2;
                    item.TableNodes = from.GetRange(i, k - i);
                    item.Table = from[k - 1].Text;
                }
                else continue;
                if (k < from.Count && from[k].Is("AS")) k++;
                if (k < from.Count && from[k].IsName && !NotAlias.Contains(from[k].Text)) { item.Alias = from[k].Text; k++; }
                item.End = k;
                items.Add(item);
                i = k - 1;
            }
            return items;
        }

        static FromItem FindTarget(List<FromItem> items, string target)
        {
            var byAlias = items.Where(x => x.Alias != null && x.Alias.Equals(target, StringComparison.OrdinalIgnoreCase)).ToList();
            if (byAlias.Count == 1) return byAlias[0];
            var byName = items.Where(x => x.Table != null && x.Table.Equals(target, StringComparison.OrdinalIgnoreCase)).ToList();
            if (byName.Count == 1) return byName[0];
            return null;
        }

        static string Ref(FromItem item)
        {
            return item.Alias != null ? Catalog.Quote(item.Alias) : E(item.TableNodes);
        }

        string Update(List<Node> L)
        {
            int set = IndexAtTop(L, "SET");
            if (set < 0) return E(L);
            var target = L.GetRange(1, set - 1);
            int from = IndexAtTop(L, "FROM", set);
            int where = IndexAtTop(L, "WHERE", set);
            int setEnd = from >= 0 ? from : where >= 0 ? where : L.Count;
            var sets = SplitCommas(L.GetRange(set + 1, setEnd - set - 1));
            var cols = new List<string>();
            var exprs = new List<string>();
            foreach (var s in sets)
            {
                int eq = s.FindIndex(x => x.IsOp("="));
                if (eq <= 0) continue;
                cols.Add(E(One(s[eq - 1])));
                exprs.Add(E(s.Skip(eq + 1).ToList()));
            }
            var cond = where >= 0 ? E(L.Skip(where + 1).ToList()) : null;
            if (from < 0)
                return "UPDATE " + E(target) + " SET " + string.Join(", ", cols.Select((c, i) => c + " = " + exprs[i])) + (cond != null ? " WHERE " + cond : "");
            var fromList = L.GetRange(from + 1, (where >= 0 ? where : L.Count) - from - 1);
            var targetName = target[target.Count - 1].Text;
            var occ = FindTarget(FromItems(fromList), targetName);
            if (occ == null)
                return "UPDATE " + E(target) + " SET " + string.Join(", ", cols.Select((c, i) => c + " = " + exprs[i]))
                       + " FROM " + E(fromList) + (cond != null ? " WHERE " + cond : "");
            // The target is one of the FROM tables (SQL Server's meaning): update those rows of it that the join finds.
            var realTable = E(occ.TableNodes);
            string outer = occ.Alias != null && !occ.Alias.Equals(occ.Table, StringComparison.OrdinalIgnoreCase) ? occ.Table : "__upd";
            string outerRef = Catalog.Quote(outer);
            var whereJoin = (cond != null ? "(" + cond + ") AND " : "") + Ref(occ) + ".rowid = " + outerRef + ".rowid";
            var fromText = " FROM " + E(fromList);
            string setText;
            if (cols.Count == 1) setText = cols[0] + " = (SELECT " + exprs[0] + fromText + " WHERE " + whereJoin + " LIMIT 1)";
            else setText = "(" + string.Join(", ", cols) + ") = (SELECT " + string.Join(", ", exprs) + fromText + " WHERE " + whereJoin + " LIMIT 1)";
            return "UPDATE " + realTable + " AS " + outerRef + " SET " + setText + " WHERE " + outerRef + ".rowid IN (SELECT " + Ref(occ) + ".rowid" + fromText
                   + (cond != null ? " WHERE " + cond : "") + ")";
        }

        string Delete(List<Node> L)
        {
            int i = 1;
            if (i < L.Count && L[i].Is("FROM")) i++;
            int from = IndexAtTop(L, "FROM", i);
            int where = IndexAtTop(L, "WHERE", i);
            int targetEnd = from >= 0 ? from : where >= 0 ? where : L.Count;
            var target = L.GetRange(i, targetEnd - i);
            if (target.Count > 1 && target[target.Count - 1].IsName && !target[target.Count - 2].IsOp(".") && from < 0)
                target = target.GetRange(0, target.Count - 1); // DELETE t alias WHERE … is not T-SQL; keep the table
            var cond = where >= 0 ? E(L.Skip(where + 1).ToList()) : null;
            if (from < 0) return "DELETE FROM " + E(target) + (cond != null ? " WHERE " + cond : "");
            var fromList = L.GetRange(from + 1, (where >= 0 ? where : L.Count) - from - 1);
            var targetName = target[target.Count - 1].Text;
            var occ = FindTarget(FromItems(fromList), targetName);
            var fromText = " FROM " + E(fromList) + (cond != null ? " WHERE " + cond : "");
            if (occ == null)
                return "DELETE FROM " + E(target) + " WHERE EXISTS (SELECT 1" + fromText + ")";
            return "DELETE FROM " + E(occ.TableNodes) + " WHERE rowid IN (SELECT " + Ref(occ) + ".rowid" + fromText + ")";
        }

        // ---- DDL

        List<Rewritten> CreateTable(List<Node> L)
        {
            var result = new List<Rewritten>();
            int g = L.FindIndex(x => x.Kind == TokKind.Group);
            if (g < 0) { result.Add(new Rewritten(E(L), false)); return result; }
            var nameNodes = L.GetRange(2, g - 2);
            if (nameNodes.Count > 0 && nameNodes[0].Is("IF")) nameNodes = nameNodes.Skip(3).ToList();
            var name = nameNodes[nameNodes.Count - 1].Text;
            bool temp = name.StartsWith("#");
            var defs = new List<string>();
            var tableConstraints = new List<List<Node>>();
            var rowVersions = new List<string>();
            string identity = null;
            foreach (var def in SplitCommas(L[g].Kids))
            {
                if (def.Count == 0) continue;
                if (def[0].Is("CONSTRAINT") || def[0].Is("PRIMARY") || def[0].Is("UNIQUE") || def[0].Is("FOREIGN") || def[0].Is("CHECK"))
                {
                    tableConstraints.Add(def);
                    continue;
                }
                bool isIdentity, isRowVersion;
                List<Node> split;
                defs.Add(ColumnDef(def, out isIdentity, out isRowVersion, out split));
                if (split != null) tableConstraints.Add(split);
                if (isIdentity) identity = def[0].Text;
                if (isRowVersion) rowVersions.Add(def[0].Text);
            }
            foreach (var c in tableConstraints)
            {
                var text = TableConstraint(c, identity);
                if (text != null) defs.Add(text);
            }
            result.Add(new Rewritten("CREATE " + (temp ? "TEMP " : "") + "TABLE " + E(nameNodes) + " (" + string.Join(", ", defs) + ")", false));
            List<string> with;
            if (!temp && Catalog.WithColumns.TryGetValue(name, out with))
                foreach (var w in with) result.Add(new Rewritten("ALTER TABLE " + E(nameNodes) + " ADD COLUMN " + w, false));
            if (!temp)
                foreach (var rv in rowVersions)
                    foreach (var s in Catalog.RowVersionTriggers(name, rv)) result.Add(new Rewritten(s, false));
            return result;
        }

        static string TableConstraint(List<Node> c, string identity)
        {
            int k = 0;
            if (c[k].Is("CONSTRAINT")) k += 2;
            if (k >= c.Count) return null;
            var rest = c.Skip(k).Where(x => !(x.Is("CLUSTERED") || x.Is("NONCLUSTERED"))).ToList();
            if (rest[0].Is("DEFAULT")) return null;
            int wi = rest.FindIndex(x => x.Is("WITH") || x.Is("ON"));
            if (wi > 0) rest = rest.Take(wi).ToList();
            if (rest[0].Is("PRIMARY") && identity != null)
            {
                var grp = rest.FirstOrDefault(x => x.Kind == TokKind.Group);
                if (grp != null && grp.Kids.Count == 1 && grp.Kids[0].Text.Equals(identity, StringComparison.OrdinalIgnoreCase)) return null;
            }
            return E(rest);
        }

        static readonly HashSet<string> TextTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "char", "varchar", "nchar", "nvarchar", "text", "ntext", "sysname", "uniqueidentifier" };

        /// <summary>A T-SQL column definition as SQLite column definition.</summary>
        static string ColumnDef(List<Node> def, out bool isIdentity, out bool isRowVersion, out List<Node> tableConstraint)
        {
            isIdentity = false;
            isRowVersion = false;
            tableConstraint = null;
            var name = def[0];
            int k = 1;
            string type = "";
            bool text = false;
            if (k < def.Count && def[k].IsName)
            {
                var t = def[k].Text;
                k++;
                string args = null;
                if (k < def.Count && def[k].Kind == TokKind.Group) { args = E(def[k].Kids); k++; }
                if (t.Equals("timestamp", StringComparison.OrdinalIgnoreCase) || t.Equals("rowversion", StringComparison.OrdinalIgnoreCase))
                {
                    isRowVersion = true;
                    type = "INTEGER";
                }
                else
                {
                    text = TextTypes.Contains(t);
                    type = t + (args != null && !args.Equals("max", StringComparison.OrdinalIgnoreCase) ? "(" + args + ")" : "");
                }
            }
            var rest = new List<Node>();
            bool collate = false;
            for (; k < def.Count; k++)
            {
                var n = def[k];
                if (n.Is("IDENTITY"))
                {
                    isIdentity = true;
                    // The seed and increment in IDENTITY(seed, increment) are skipped, so
                    // numbering starts at 1 and steps by 1 whatever SQL Server would use.
                    if (k + 1 < def.Count && def[k + 1].Kind == TokKind.Group) k++;
                    continue;
                }
                if (n.Is("CLUSTERED") || n.Is("NONCLUSTERED") || n.Is("ROWGUIDCOL")) continue;
                if (n.Is("COLLATE")) { rest.Add(n); rest.Add(Node.Word("NOCASE")); k++; collate = true; continue; }
                if (n.Is("CONSTRAINT") && k + 2 < def.Count)
                {
                    if (def[k + 2].Is("DEFAULT")) { k++; continue; }
                    tableConstraint = def.Skip(k).ToList();
                    break;
                }
                if ((n.Is("PRIMARY") || n.Is("UNIQUE")) && def.Skip(k).Any(x => x.Kind == TokKind.Group))
                {
                    tableConstraint = def.Skip(k).ToList();
                    break;
                }
                rest.Add(n);
            }
            if (isIdentity) type = "INTEGER PRIMARY KEY AUTOINCREMENT";
            // NOCASE folds only ASCII letters, so 'É' and 'é' still differ here, where a
            // case-insensitive SQL Server collation treats them as equal.
            if (text && !collate) rest.Add(Node.Raw("COLLATE NOCASE"));
            return E(One(name)) + " " + type + (rest.Count > 0 ? " " + E(rest) : "");
        }

        List<Rewritten> AlterTable(List<Node> L)
        {
            var result = new List<Rewritten>();
            int op = 3;
            while (op < L.Count && L[op - 1].IsOp(".")) op += 2;
            var tableNodes = L.GetRange(2, op - 2);
            var table = tableNodes[tableNodes.Count - 1].Text;
            if (op >= L.Count) return result;
            if (L[op].Is("ADD"))
            {
                foreach (var def in SplitCommas(L.Skip(op + 1).ToList()))
                {
                    // Constraints added through ALTER TABLE … ADD are skipped, so a new key,
                    // foreign key or check is not enforced, unlike on SQL Server.
                    if (def.Count == 0 || def[0].Is("CONSTRAINT") || def[0].Is("PRIMARY") || def[0].Is("UNIQUE") || def[0].Is("FOREIGN") || def[0].Is("CHECK")) continue;
                    var d = def[0].Is("COLUMN") ? def.Skip(1).ToList() : def;
                    bool isIdentity, isRowVersion;
                    List<Node> split;
                    result.Add(new Rewritten("ALTER TABLE " + E(tableNodes) + " ADD COLUMN " + ColumnDef(d, out isIdentity, out isRowVersion, out split), false));
                    if (isRowVersion)
                        foreach (var s in Catalog.RowVersionTriggers(table, d[0].Text)) result.Add(new Rewritten(s, false));
                }
                return result;
            }
            if (L[op].Is("DROP") && op + 1 < L.Count && L[op + 1].Is("COLUMN"))
            {
                foreach (var col in SplitCommas(L.Skip(op + 2).ToList()))
                    result.Add(new Rewritten("ALTER TABLE " + E(tableNodes) + " DROP COLUMN " + E(col), false));
                return result;
            }
            // DROP CONSTRAINT, ALTER COLUMN, NOCHECK …: nothing to do on SQLite
            return result;
        }

        List<Rewritten> CreateIndex(List<Node> L)
        {
            var kept = new List<Node>();
            int ons = 0;
            foreach (var n in L)
            {
                if (n.Is("CLUSTERED") || n.Is("NONCLUSTERED")) continue;
                if (n.Is("ON") && ++ons > 1) break;
                if (n.Is("WITH") || n.Is("INCLUDE")) break;
                kept.Add(n);
            }
            return new List<Rewritten> { new Rewritten(E(kept), false) };
        }
    }
}
