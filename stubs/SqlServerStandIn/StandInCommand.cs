// SQL Server stand-in for this machine: the command. At execute time it splits the T-SQL batch, evaluates IF blocks,
// runs the ERP procedures' stand-ins for EXEC, rewrites every statement to SQLite and runs it through Mono.Data.Sqlite.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class StandInCommand : DbCommand
    {
        readonly StandInParameterCollection parameters = new StandInParameterCollection();
        StandInConnection connection;
        StandInTransaction transaction;

        public StandInCommand() { CommandTimeout = 30; CommandType = CommandType.Text; CommandText = ""; }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (StandInConnection)value; }
        }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }
        protected override DbTransaction DbTransaction
        {
            get { return transaction; }
            set { transaction = (StandInTransaction)value; }
        }

        /// <summary>
        /// Cancel and Prepare do nothing in this stub, whereas SqlCommand.Cancel tries to stop a
        /// running command and SqlCommand.Prepare prepares the command on the server.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new StandInParameter(); }

        /// <summary>
        /// CommandType is never read, so a StoredProcedure command is still parsed as a T-SQL
        /// batch, unlike SqlCommand, which calls the procedure named by CommandText. Parameters are
        /// only bound as input values, and nothing here writes output or return-value parameters
        /// back after execution as SqlCommand does.
        /// </summary>
        public override int ExecuteNonQuery()
        {
            var run = new Runner(this, Mode.NonQuery);
            run.Execute();
            return run.Changes;
        }

        public override object ExecuteScalar()
        {
            var run = new Runner(this, Mode.Scalar);
            run.Execute();
            return run.ScalarValue;
        }

        /// <summary>
        /// The returned reader carries only the first query's result, because later queries in the
        /// batch are run and their rows dropped, whereas SqlCommand returns every result set of the
        /// batch through NextResult.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var run = new Runner(this, Mode.Reader);
            run.Execute();
            Action onClose = null;
            if ((behavior & CommandBehavior.CloseConnection) != 0) onClose = () => connection.Close();
            if (run.LiveReader != null) return new StandInReader(run.LiveReader, run.LiveCommand, onClose);
            var table = run.FirstTable ?? new DataTable();
            return new StandInReader(table.CreateDataReader(), null, onClose);
        }

        internal enum Mode { NonQuery, Scalar, Reader }

        /// <summary>Runs one command text.</summary>
        internal sealed class Runner
        {
            readonly StandInCommand cmd;
            readonly Mode mode;
            readonly StandInConnection conn;
            readonly TSqlRewriter rewriter;
            public int Changes;
            public object ScalarValue;
            bool haveResult;
            public DataTable FirstTable;
            public SqliteDataReader LiveReader;
            public SqliteCommand LiveCommand;
            bool returned;

            public Runner(StandInCommand cmd, Mode mode)
            {
                this.cmd = cmd;
                this.mode = mode;
                conn = cmd.connection;
                if (conn == null || conn.Inner == null) throw new InvalidOperationException("SQL Server stand-in: the connection is not open.");
                rewriter = new TSqlRewriter(conn.DatabaseName, conn.AttachedNames);
            }

            public void Execute()
            {
                var stmts = TSqlBatch.Parse(cmd.CommandText ?? "");
                RunList(stmts, true);
            }

            void RunList(List<Stmt> stmts, bool top)
            {
                for (int i = 0; i < stmts.Count && !returned; i++)
                {
                    var s = stmts[i];
                    bool last = top && i == stmts.Count - 1;
                    switch (s.Kind)
                    {
                        case StmtKind.Sql:
                            var pieces = rewriter.Statement(s.Nodes);
                            for (int k = 0; k < pieces.Count; k++)
                                Run(pieces[k].Sql, pieces[k].IsQuery, last && k == pieces.Count - 1);
                            break;
                        case StmtKind.If:
                            var cond = Node.Emit(rewriter.Segment(s.Nodes));
                            var v = Scalar("SELECT CASE WHEN " + cond + " THEN 1 ELSE 0 END");
                            if (Convert.ToInt64(v) != 0) RunList(s.Body, false);
                            else if (s.Else != null) RunList(s.Else, false);
                            break;
                        case StmtKind.Block:
                            RunList(s.Body, false);
                            break;
                        case StmtKind.Exec:
                            RunProcedure(s.Name, s.Args.Select(ArgValue).ToArray(), last);
                            break;
                        case StmtKind.CreateProc:
                            NonQuery("INSERT OR REPLACE INTO __standin_procs (name, body) VALUES (@__name, @__body)",
                                new SqliteParameter("@__name", s.Name), new SqliteParameter("@__body", s.Text));
                            break;
                        case StmtKind.Return:
                            returned = true;
                            break;
                    }
                }
            }

            object ArgValue(List<Node> arg)
            {
                if (arg.Count == 0) return null;
                var n = arg[arg.Count - 1];
                bool negative = arg.Count > 1 && arg[0].IsOp("-");
                switch (n.Kind)
                {
                    case TokKind.Param:
                        var p = cmd.parameters.Find(n.Text);
                        if (p == null) throw new InvalidOperationException("SQL Server stand-in: parameter " + n.Text + " was not supplied.");
                        return p.Value is DBNull ? null : p.Value;
                    case TokKind.Str:
                        return n.Text;
                    case TokKind.Num:
                        decimal d = decimal.Parse(n.Text, CultureInfo.InvariantCulture);
                        if (negative) d = -d;
                        if (d == Math.Truncate(d) && Math.Abs(d) < int.MaxValue) return (int)d;
                        return d;
                    default:
                        if (n.Is("NULL")) return null;
                        return n.Text;
                }
            }

            void RunProcedure(string name, object[] args, bool last)
            {
                var query = Procedures.Run(this, name, args);
                if (query != null) Run(query.Item1, true, last, query.Item2);
            }

            void Run(string sql, bool isQuery, bool last, SqliteParameter[] extra = null)
            {
                // Statements, the queries of a non-query command and those after the first result only run.
                if (!isQuery || mode == Mode.NonQuery || haveResult)
                {
                    if (isQuery) { using (var c = NewCommand(sql, extra)) using (var r = c.ExecuteReader()) { while (r.Read()) { } } }
                    else Changes += NonQuery(sql, extra);
                    return;
                }
                if (mode == Mode.Scalar)
                {
                    using (var c = NewCommand(sql, extra)) ScalarValue = c.ExecuteScalar();
                    haveResult = true;
                    return;
                }
                haveResult = true;
                var command = NewCommand(sql, extra);
                if (last)
                {
                    LiveCommand = command;
                    LiveReader = command.ExecuteReader();
                    return;
                }
                using (command)
                using (var r = command.ExecuteReader())
                    FirstTable = Materialize(r);
            }

            static DataTable Materialize(DbDataReader r)
            {
                var t = new DataTable();
                for (int i = 0; i < r.FieldCount; i++)
                {
                    var name = r.GetName(i);
                    var col = name;
                    for (int k = 1; t.Columns.Contains(col); k++) col = name + k;
                    t.Columns.Add(col, typeof(object));
                }
                while (r.Read())
                {
                    var values = new object[r.FieldCount];
                    for (int i = 0; i < values.Length; i++) values[i] = StandInReader.SafeValue(r, i);
                    t.Rows.Add(values);
                }
                return t;
            }

            internal SqliteCommand NewCommand(string sql, params SqliteParameter[] extra)
            {
                var c = conn.Inner.CreateCommand();
                c.CommandText = sql;
                c.CommandTimeout = cmd.CommandTimeout;
                var tx = conn.CurrentTransaction; // the connection's open transaction (SQLite has one per connection)
                if (tx != null && tx.Inner == null && !Regex.IsMatch(sql, @"^\s*SELECT\b", RegexOptions.IgnoreCase))
                    tx.Inner = conn.Inner.BeginTransaction(IsolationLevel.ReadCommitted);
                if (tx != null && tx.Inner != null) c.Transaction = tx.Inner;
                foreach (var p in cmd.parameters.Items)
                {
                    var bare = p.ParameterName.TrimStart('@', ':', '$');
                    if (!Regex.IsMatch(sql, "[@:$]" + Regex.Escape(bare) + @"(?![\w])", RegexOptions.IgnoreCase)) continue;
                    c.Parameters.Add(new SqliteParameter(StandInParameter.Name(p.ParameterName), StandInParameter.Bind(p.Value)));
                }
                if (extra != null) foreach (var p in extra) c.Parameters.Add(p);
                return c;
            }

            internal int NonQuery(string sql, params SqliteParameter[] extra)
            {
                using (var c = NewCommand(sql, extra)) return c.ExecuteNonQuery();
            }

            internal object Scalar(string sql, params SqliteParameter[] extra)
            {
                using (var c = NewCommand(sql, extra)) return c.ExecuteScalar();
            }

            internal DataTable Table(string sql, params SqliteParameter[] extra)
            {
                using (var c = NewCommand(sql, extra))
                using (var r = c.ExecuteReader())
                    return Materialize(r);
            }

            /// <summary>Rewrites and runs a T-SQL text of the stand-in itself (procedure stand-ins).</summary>
            internal void TSql(string sql, params SqliteParameter[] extra)
            {
                foreach (var s in TSqlBatch.Parse(sql))
                    foreach (var piece in rewriter.Statement(s.Nodes))
                        NonQuery(piece.Sql, extra);
            }
        }
    }

    public sealed class StandInParameter : DbParameter
    {
        string name = "";
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; }
        public override bool IsNullable { get; set; }
        public override string ParameterName { get { return name; } set { name = value ?? ""; } }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { DbType = DbType.String; }

        public StandInParameter() { Direction = ParameterDirection.Input; SourceVersion = DataRowVersion.Current; }

        internal static string Name(string name)
        {
            return name.StartsWith("@") || name.StartsWith(":") || name.StartsWith("$") ? name : "@" + name;
        }

        internal static string DateText(DateTime d)
        {
            if (d.TimeOfDay == TimeSpan.Zero) return d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            return d.ToString(d.Millisecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        /// <summary>The value as SQLite stores it (dates as text, decimals as REAL, booleans as 1/0).</summary>
        internal static object Bind(object v)
        {
            if (v == null) return DBNull.Value;
            if (v is DateTime) return DateText((DateTime)v);
            if (v is DateTimeOffset) return DateText(((DateTimeOffset)v).DateTime);
            if (v is decimal) return (double)(decimal)v;
            if (v is bool) return (bool)v ? 1 : 0;
            if (v is Guid || v is char || v is TimeSpan) return v.ToString();
            if (v is Enum) return System.Convert.ToInt64(v);
            return v;
        }
    }

    public sealed class StandInParameterCollection : DbParameterCollection
    {
        internal readonly List<StandInParameter> Items = new List<StandInParameter>();
        readonly object sync = new object();

        internal StandInParameter Find(string name)
        {
            var bare = name.TrimStart('@', ':', '$');
            return Items.FirstOrDefault(p => string.Equals(p.ParameterName.TrimStart('@', ':', '$'), bare, StringComparison.OrdinalIgnoreCase));
        }

        public override int Count { get { return Items.Count; } }
        public override object SyncRoot { get { return sync; } }
        public override bool IsFixedSize { get { return false; } }
        public override bool IsReadOnly { get { return false; } }
        public override bool IsSynchronized { get { return false; } }

        static StandInParameter Cast(object value)
        {
            var p = value as StandInParameter;
            if (p != null) return p;
            var other = value as DbParameter;
            if (other != null) return new StandInParameter { ParameterName = other.ParameterName, Value = other.Value, DbType = other.DbType };
            throw new ArgumentException("SQL Server stand-in: not a parameter");
        }

        public override int Add(object value) { Items.Add(Cast(value)); return Items.Count - 1; }
        public override void AddRange(Array values) { foreach (var v in values) Add(v); }
        public override void Clear() { Items.Clear(); }
        public override bool Contains(object value) { return Items.Contains(value as StandInParameter); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)Items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
        protected override DbParameter GetParameter(int index) { return Items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return Items[IndexOf(parameterName)]; }
        public override int IndexOf(object value) { return Items.IndexOf(value as StandInParameter); }
        public override int IndexOf(string parameterName)
        {
            var p = Find(parameterName);
            return p == null ? -1 : Items.IndexOf(p);
        }
        public override void Insert(int index, object value) { Items.Insert(index, Cast(value)); }
        public override void Remove(object value) { Items.Remove(value as StandInParameter); }
        public override void RemoveAt(int index) { Items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { var i = IndexOf(parameterName); if (i >= 0) Items.RemoveAt(i); }
        protected override void SetParameter(int index, DbParameter value) { Items[index] = Cast(value); }
        protected override void SetParameter(string parameterName, DbParameter value)
        {
            var i = IndexOf(parameterName);
            if (i >= 0) Items[i] = Cast(value); else Items.Add(Cast(value));
        }
    }
}
