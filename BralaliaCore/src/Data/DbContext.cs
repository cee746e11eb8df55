/*
 * Runs SQL through an ADO.NET provider factory: SqlCommand and the three builders all end in
 * DbContext.Run, which binds their values as @0, @1 … and executes on a connection. Without a
 * transaction or shared connection each command opens and disposes its own connection.
 * UseTransaction or UseSharedConnection keeps one in the connection field until Commit, Rollback,
 * UseSharedConnection(false) or Dispose releases it. Builders render their text and collect values
 * in the same pass, so placeholder numbers follow the order the text is built. Query rows go to
 * RowMapper.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Bralalia.Data
{
    /// <summary>The context made by Db.Context: a connection per command, kept open while a transaction or a
    /// shared connection is in use.</summary>
    internal class DbContext : IDbContext
    {
        private readonly DbProviderFactory factory;
        private readonly string connectionString;
        private DbConnection connection;
        private DbTransaction transaction;
        private bool shared;
        /// <summary>
        /// Null leaves the provider's default timeout; once set, it applies to every later command
        /// of this context.
        /// </summary>
        private int? timeout;

        internal DbContext(DbProviderFactory factory, string connectionString)
        {
            this.factory = factory;
            this.connectionString = connectionString;
        }

        internal bool InTransaction { get { return transaction != null; } }

        public ISqlCommand Sql(string sql, params object[] parameters)
        {
            return new SqlCommand(this, sql, parameters ?? new object[0]);
        }

        public IDbContext UseTransaction(bool useTransaction = true)
        {
            // A second call while a transaction exists keeps the first one; false changes nothing,
            // so only Commit, Rollback or Dispose ends an open transaction.
            if (useTransaction && transaction == null)
            {
                if (connection == null) connection = Open();
                transaction = connection.BeginTransaction();
            }
            return this;
        }

        public IDbContext UseSharedConnection(bool useSharedConnection)
        {
            shared = useSharedConnection;
            // While a transaction is open the connection stays; Commit or Rollback then releases
            // it because shared is now false.
            if (!shared && transaction == null) Release();
            return this;
        }

        public IDbContext CommandTimeout(int seconds)
        {
            timeout = seconds;
            return this;
        }

        public IDbContext Commit()
        {
            if (transaction == null) return this;
            var tran = transaction;
            // The field is cleared before committing, so a throwing Commit still leaves no
            // transaction behind for Dispose to roll back.
            transaction = null;
            try { tran.Commit(); }
            finally { tran.Dispose(); if (!shared) Release(); }
            return this;
        }

        public IDbContext Rollback()
        {
            if (transaction == null) return this;
            var tran = transaction;
            transaction = null;
            // Errors are only traced, so Rollback and Dispose do not throw here; the finally block
            // still releases a non-shared connection.
            try { tran.Rollback(); }
            catch (Exception e) { Trace.TraceWarning("Rollback failed: " + e.Message); }
            finally { tran.Dispose(); if (!shared) Release(); }
            return this;
        }

        public IInsertBuilder Insert(string table) { return new InsertBuilder(this, table); }
        public IUpdateBuilder Update(string table) { return new UpdateBuilder(this, table); }
        public IDeleteBuilder Delete(string table) { return new DeleteBuilder(this, table); }

        public void Dispose()
        {
            // Uncommitted work is rolled back first; clearing shared then lets Release close a
            // connection kept by UseSharedConnection.
            Rollback();
            shared = false;
            Release();
        }

        private DbConnection Open()
        {
            var conn = factory.CreateConnection();
            conn.ConnectionString = connectionString;
            conn.Open();
            return conn;
        }

        private void Release()
        {
            if (connection == null) return;
            connection.Dispose();
            connection = null;
        }

        /// <summary>Runs <paramref name="action"/> on a command of <paramref name="sql"/> with the values bound
        /// as @0, @1 … on this context's connection (and transaction).</summary>
        internal TResult Run<TResult>(string sql, IList<object> values, Func<DbCommand, TResult> action)
        {
            if (connection == null && shared) connection = Open();
            // A stored connection (transaction or shared) is reused; otherwise one is opened just
            // for this command.
            var conn = connection ?? Open();
            try
            {
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.Transaction = transaction;
                    if (timeout.HasValue) cmd.CommandTimeout = timeout.Value;
                    // Binding is positional: values[0] becomes @0, values[1] becomes @1, matching
                    // the placeholders in the text.
                    for (var i = 0; i < values.Count; i++) cmd.Parameters.Add(CreateParameter(cmd, "@" + i, values[i]));
                    // The action consumes the whole result, including any reader, before the
                    // command and a per-command connection are disposed.
                    return action(cmd);
                }
            }
            finally
            {
                // Only a connection opened for this call is closed; one held in the field belongs
                // to the context.
                if (conn != connection) conn.Dispose();
            }
        }

        private static DbParameter CreateParameter(DbCommand cmd, string name, object value)
        {
            var p = cmd.CreateParameter();
            p.ParameterName = name;
            var typed = value as TypedValue;
            if (typed != null)
            {
                value = typed.Value;
                if (typed.Type.HasValue) p.DbType = typed.Type.Value;
            }
            var token = value as JToken;
            // A JValue binds its underlying value, a JObject or JArray its JSON text; a null goes
            // as DBNull.
            if (token != null) value = token is JValue ? ((JValue)token).Value : token.ToString();
            p.Value = value ?? DBNull.Value;
            return p;
        }
    }

    /// <summary>A value with the parameter type a builder's Where asked for.</summary>
    internal class TypedValue
    {
        public object Value;
        public DbType? Type;

        public TypedValue(object value, DataTypes type)
        {
            Value = value;
            // For any other value Type stays null and the provider infers the DbType from the
            // value.
            if (type == DataTypes.String) Type = DbType.String;
        }
    }

    internal class SqlCommand : ISqlCommand
    {
        private readonly DbContext context;
        private readonly string sql;
        private readonly object[] values;

        internal SqlCommand(DbContext context, string sql, object[] values)
        {
            this.context = context;
            this.sql = sql;
            this.values = values;
        }

        public int Execute()
        {
            return context.Run(sql, values, cmd => cmd.ExecuteNonQuery());
        }

        public T QuerySingle<T>(Action<T, IDataReader> customMapper = null)
        {
            return context.Run(sql, values, cmd =>
            {
                using (var reader = cmd.ExecuteReader())
                {
                    // No row gives default(T), for example null for a class or 0 for int; only the
                    // first row is read.
                    if (!reader.Read()) return default(T);
                    return RowMapper.Map<T>(reader);
                }
            });
        }

        public List<T> QueryMany<T>()
        {
            return context.Run(sql, values, cmd =>
            {
                var list = new List<T>();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read()) list.Add(RowMapper.Map<T>(reader));
                }
                return list;
            });
        }
    }

    internal abstract class BuilderBase
    {
        protected readonly DbContext context;
        protected readonly string table;
        protected readonly List<KeyValuePair<string, object>> columns = new List<KeyValuePair<string, object>>();
        // A condition is either SQL text or a column with its value; rendered after the SET values.
        protected readonly List<object> conditions = new List<object>();
        /// <summary>
        /// Parameter values in placeholder order; Param appends here while the SQL text is being
        /// built.
        /// </summary>
        protected readonly List<object> values = new List<object>();

        protected BuilderBase(DbContext context, string table)
        {
            this.context = context;
            this.table = table;
        }

        /// <summary>[name] for a plain name, the text as it is otherwise.</summary>
        protected static string Quote(string column)
        {
            // Order gives [Order]; dbo.Users is left as written because '.' is not a letter, digit
            // or '_'.
            return column.All(c => char.IsLetterOrDigit(c) || c == '_') ? "[" + column + "]" : column;
        }

        protected string Param(object value)
        {
            values.Add(value);
            return "@" + (values.Count - 1);
        }

        protected void AddWhere(string column, object value, DataTypes type)
        {
            conditions.Add(new KeyValuePair<string, TypedValue>(column, new TypedValue(value, type)));
        }

        protected void AddWhereSql(string condition)
        {
            if (!string.IsNullOrWhiteSpace(condition)) conditions.Add("(" + condition + ")");
        }

        protected string WhereText()
        {
            if (conditions.Count == 0) return "";
            // Column conditions take placeholders after values already added: WhereSql("a=1") then
            // Where("id", 7) renders WHERE (a=1) AND [id] = @0.
            return " WHERE " + string.Join(" AND ", conditions.Select(c => c is string ? (string)c
                : Quote(((KeyValuePair<string, TypedValue>)c).Key) + " = " + Param(((KeyValuePair<string, TypedValue>)c).Value)).ToList());
        }

        protected int Run(string sql)
        {
            return context.Run(sql, values, cmd => cmd.ExecuteNonQuery());
        }
    }

    internal class InsertBuilder : BuilderBase, IInsertBuilder
    {
        public InsertBuilder(DbContext context, string table) : base(context, table) { }

        public IInsertBuilder Column(string column, object value)
        {
            columns.Add(new KeyValuePair<string, object>(column, value));
            return this;
        }

        public int Execute()
        {
            if (columns.Count == 0) return Run("INSERT INTO " + table + " DEFAULT VALUES");
            var names = string.Join(",", columns.Select(c => Quote(c.Key)));
            var parameters = string.Join(",", columns.Select(c => Param(c.Value)).ToList());
            // Column("a", 1).Column("b", null) gives INSERT INTO T ([a],[b]) VALUES (@0,@1), with
            // @1 sent as NULL.
            return Run("INSERT INTO " + table + " (" + names + ") VALUES (" + parameters + ")");
        }
    }

    internal class UpdateBuilder : BuilderBase, IUpdateBuilder
    {
        public UpdateBuilder(DbContext context, string table) : base(context, table) { }

        public IUpdateBuilder Column(string column, object value)
        {
            columns.Add(new KeyValuePair<string, object>(column, value));
            return this;
        }

        public IUpdateBuilder WhereSql(string condition)
        {
            AddWhereSql(condition);
            return this;
        }

        public int Execute()
        {
            // Nothing to set: no row is written.
            if (columns.Count == 0) return 0;
            // SET values are numbered before WhereText runs: Column("x", 5).WhereSql("id = 1")
            // renders UPDATE T SET [x] = @0 WHERE (id = 1).
            var sets = string.Join(",", columns.Select(c => Quote(c.Key) + " = " + Param(c.Value)).ToList());
            return Run("UPDATE " + table + " SET " + sets + WhereText());
        }
    }

    internal class DeleteBuilder : BuilderBase, IDeleteBuilder
    {
        public DeleteBuilder(DbContext context, string table) : base(context, table) { }

        public IDeleteBuilder Where(string column, object value, DataTypes type = DataTypes.String)
        {
            AddWhere(column, value, type);
            return this;
        }

        public IDeleteBuilder WhereSql(string condition)
        {
            AddWhereSql(condition);
            return this;
        }

        public int Execute()
        {
            // With no condition the statement has no WHERE clause and applies to every row of the
            // table.
            return Run("DELETE FROM " + table + WhereText());
        }
    }
}
