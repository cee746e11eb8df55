// SQL Server stand-in for this machine: splits a T-SQL batch into statements (;-separated or by statement keywords) and
// the control flow the start-up scripts use: IF [NOT] EXISTS (…) BEGIN … END [ELSE …], EXEC proc args, CREATE PROC.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
    enum StmtKind { Sql, If, Block, Exec, CreateProc, Skip, Return }

    sealed class Stmt
    {
        public StmtKind Kind;
        public List<Node> Nodes;        // Sql: the statement; If: the condition
        public List<Stmt> Body;         // Block: statements; If: then-part
        public List<Stmt> Else;         // If: else-part
        public string Name;             // Exec / CreateProc: procedure name
        public List<List<Node>> Args;   // Exec: arguments
        public string Text;             // CreateProc: the source
    }

    static class TSqlBatch
    {
        static readonly HashSet<string> Starters = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "INSERT", "UPDATE", "DELETE", "CREATE", "ALTER", "DROP", "EXEC", "EXECUTE", "IF", "BEGIN", "END", "ELSE", "DECLARE", "RETURN", "GO", "SET" };

        public static List<Stmt> Parse(string sql)
        {
            var nodes = TSqlLexer.Parse(sql);
            int i = 0;
            var list = new List<Stmt>();
            while (i < nodes.Count)
            {
                var s = ParseOne(nodes, ref i, sql);
                if (s != null) list.Add(s);
            }
            return list;
        }

        static Stmt ParseOne(List<Node> nodes, ref int i, string source)
        {
            while (i < nodes.Count && nodes[i].IsOp(";")) i++;
            if (i >= nodes.Count) return null;
            var n = nodes[i];
            if (n.Is("IF"))
            {
                i++;
                var cond = new List<Node>();
                while (i < nodes.Count && !(nodes[i].Kind == TokKind.Word && (Starters.Contains(nodes[i].Text) || nodes[i].Is("SELECT"))) && !nodes[i].IsOp(";"))
                    cond.Add(nodes[i++]);
                var stmt = new Stmt { Kind = StmtKind.If, Nodes = cond, Body = new List<Stmt>() };
                var then = ParseOne(nodes, ref i, source);
                if (then != null) stmt.Body.Add(then);
                int save = i;
                while (i < nodes.Count && nodes[i].IsOp(";")) i++;
                if (i < nodes.Count && nodes[i].Is("ELSE"))
                {
                    i++;
                    stmt.Else = new List<Stmt>();
                    var els = ParseOne(nodes, ref i, source);
                    if (els != null) stmt.Else.Add(els);
                }
                else i = save;
                return stmt;
            }
            if (n.Is("BEGIN"))
            {
                i++;
                var block = new Stmt { Kind = StmtKind.Block, Body = new List<Stmt>() };
                while (i < nodes.Count)
                {
                    while (i < nodes.Count && nodes[i].IsOp(";")) i++;
                    if (i >= nodes.Count) break;
                    if (nodes[i].Is("END")) { i++; break; }
                    var s = ParseOne(nodes, ref i, source);
                    if (s != null) block.Body.Add(s);
                }
                return block;
            }
            if (n.Is("EXEC") || n.Is("EXECUTE"))
            {
                i++;
                var name = "";
                while (i < nodes.Count && nodes[i].IsName)
                {
                    name = nodes[i].Text;
                    i++;
                    if (i < nodes.Count && nodes[i].IsOp(".")) i++; else break;
                }
                var args = new List<List<Node>>();
                while (i < nodes.Count)
                {
                    var a = nodes[i];
                    if (a.IsOp(";") || (a.Kind == TokKind.Word && (Starters.Contains(a.Text) || a.Is("SELECT")))) break;
                    // Each argument is one token, with an optional minus before it; a named
                    // argument such as @name = 5, which SQL Server accepts, ends the list after
                    // @name here.
                    var arg = new List<Node>();
                    if (i < nodes.Count && nodes[i].IsOp("-")) arg.Add(nodes[i++]);
                    if (i < nodes.Count) arg.Add(nodes[i++]);
                    args.Add(arg);
                    if (i < nodes.Count && nodes[i].IsOp(",")) { i++; continue; }
                    break;
                }
                return new Stmt { Kind = StmtKind.Exec, Name = name, Args = args };
            }
            // Text holds the whole batch source, statements before CREATE PROC included, and
            // parsing of the batch ends here; SQL Server rejects a CREATE PROCEDURE that is not
            // first in its batch.
            if (n.Is("CREATE") && i + 1 < nodes.Count && (nodes[i + 1].Is("PROC") || nodes[i + 1].Is("PROCEDURE")))
            {
                int k = i + 2;
                var name = "";
                while (k < nodes.Count && nodes[k].IsName) { name = nodes[k].Text; k++; if (k < nodes.Count && nodes[k].IsOp(".")) k++; else break; }
                i = nodes.Count;
                return new Stmt { Kind = StmtKind.CreateProc, Name = name, Text = source };
            }
            if (n.Is("RETURN")) { i++; return new Stmt { Kind = StmtKind.Return }; }
            // DECLARE and SET statements are skipped without running, so no variable is declared
            // or assigned and no SET option takes effect, unlike on SQL Server; GO, a client-side
            // batch separator, is skipped too.
            if (n.Is("DECLARE") || n.Is("SET") || n.Is("GO"))
            {
                i++;
                SkipStatement(nodes, ref i, false);
                return new Stmt { Kind = StmtKind.Skip };
            }
            int start = i;
            i++;
            SkipStatement(nodes, ref i, n.Is("UPDATE"));
            return new Stmt { Kind = StmtKind.Sql, Nodes = nodes.GetRange(start, i - start) };
        }

        static void SkipStatement(List<Node> nodes, ref int i, bool isUpdate)
        {
            int caseDepth = 0;
            bool setSeen = false;
            while (i < nodes.Count)
            {
                var n = nodes[i];
                if (n.IsOp(";")) break;
                if (n.Is("CASE")) caseDepth++;
                else if (n.Is("END") && caseDepth > 0) { caseDepth--; i++; continue; }
                else if (n.Kind == TokKind.Word && Starters.Contains(n.Text) && !(n.Is("ELSE") && caseDepth > 0))
                {
                    var prev = nodes[i - 1];
                    bool part = n.Is("IF") && (prev.Is("TABLE") || prev.Is("INDEX") || prev.Is("VIEW") || prev.Is("TRIGGER"))
                                || n.Is("SET") && isUpdate && !setSeen
                                || (n.Is("DELETE") || n.Is("UPDATE")) && prev.Is("ON");
                    if (n.Is("SET") && isUpdate) setSeen = true;
                    if (!part) break;
                }
                i++;
            }
        }
    }
}
