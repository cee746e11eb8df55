// SQL Server stand-in for this machine: the connection. "Data Source" is a folder (|DataDirectory| = AppDomain data
// "DataDirectory", else the current folder), the database is the file <folder>/<database>.db, created on first use from the
// embedded schema/<Schema>.sql; "Attach=name:schema[,…]" attaches <folder>/<name>.db under the name `name`.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class StandInConnection : DbConnection
    {
        static readonly object FileLock = new object();
        string connectionString = "";
        SqliteConnection inner;
        internal StandInTransaction CurrentTransaction;
        internal string DatabaseName = "";
        internal readonly HashSet<string> AttachedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        internal SqliteConnection Inner { get { return inner; } }

        public override string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value ?? ""; }
        }
        public override string Database { get { return DatabaseName; } }
        public override string DataSource { get { return Setting("Data Source"); } }
        public override string ServerVersion { get { return "SQLite " + (inner != null ? inner.ServerVersion : ""); } }
        public override ConnectionState State { get { return inner == null ? ConnectionState.Closed : inner.State; } }
        /// <summary>
        /// This stays fixed at 15 whatever the connection string says, whereas SqlConnection takes
        /// it from Connect Timeout, with 15 as the default.
        /// </summary>
        public override int ConnectionTimeout { get { return 15; } }

        /// <summary>
        /// SqlConnection.ChangeDatabase switches the open connection to another database, but this
        /// stub always throws.
        /// </summary>
        public override void ChangeDatabase(string databaseName) { throw new NotSupportedException("ChangeDatabase"); }

        string Setting(string key)
        {
            foreach (var part in connectionString.Split(';'))
            {
                var eq = part.IndexOf('=');
                if (eq > 0 && string.Equals(part.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return part.Substring(eq + 1).Trim();
            }
            return null;
        }

        string Folder()
        {
            var source = Setting("Data Source") ?? Setting("DataSource") ?? "|DataDirectory|";
            if (source.IndexOf("|DataDirectory|", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                var dir = AppDomain.CurrentDomain.GetData("DataDirectory") as string;
                if (string.IsNullOrEmpty(dir)) dir = Environment.CurrentDirectory;
                source = source.Replace("|DataDirectory|", dir);
            }
            if (source == "") source = Environment.CurrentDirectory;
            return source;
        }

        public override void Open()
        {
            if (inner != null && inner.State == ConnectionState.Open) return;
            DatabaseName = Setting("database") ?? Setting("Initial Catalog") ?? "StandIn";
            var schema = Setting("Schema") ?? "Bus";
            var folder = Folder();
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, DatabaseName + ".db");
            EnsureDatabase(file, schema);
            // WAL: a connection reading a database (e.g. Sys attached to Bus) does not block another one writing it.
            inner = new SqliteConnection("Data Source=" + file + ";Version=3;Journal Mode=WAL;");
            inner.Open();
            Run(inner, "PRAGMA busy_timeout = 10000; PRAGMA foreign_keys = OFF;");
            AttachedNames.Clear();
            var attach = Setting("Attach");
            if (!string.IsNullOrEmpty(attach))
            {
                foreach (var item in attach.Split(','))
                {
                    var colon = item.LastIndexOf(':');
                    var name = (colon > 0 ? item.Substring(0, colon) : item).Trim();
                    var attSchema = colon > 0 ? item.Substring(colon + 1).Trim() : "Bus";
                    if (name == "") continue;
                    var attFile = Path.Combine(folder, name + ".db");
                    EnsureDatabase(attFile, attSchema);
                    Run(inner, "ATTACH DATABASE '" + attFile.Replace("'", "''") + "' AS \"" + name.Replace("\"", "\"\"") + "\"");
                    AttachedNames.Add(name);
                }
            }
        }

        static void Run(SqliteConnection c, string sql)
        {
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Creates the database file from the embedded schema when it does not exist yet.</summary>
        static void EnsureDatabase(string file, string schema)
        {
            lock (FileLock)
            {
                if (File.Exists(file)) return;
                var tmp = file + "." + Guid.NewGuid().ToString("N") + ".tmp";
                using (var c = new SqliteConnection("Data Source=" + tmp + ";Version=3;Journal Mode=WAL;"))
                {
                    c.Open();
                    using (var tx = c.BeginTransaction())
                    {
                        Run(c, ReadSchema(schema));
                        Run(c, Catalog.Bootstrap);
                        tx.Commit();
                    }
                }
                if (File.Exists(file)) File.Delete(tmp); else File.Move(tmp, file);
            }
        }

        internal static string ReadSchema(string schema)
        {
            var asm = typeof(StandInConnection).Assembly;
            using (var s = asm.GetManifestResourceStream("schema." + schema + ".sql"))
            {
                if (s == null) throw new InvalidOperationException("SQL Server stand-in: no schema named '" + schema + "'");
                using (var r = new StreamReader(s)) return r.ReadToEnd();
            }
        }

        public override void Close()
        {
            if (CurrentTransaction != null) { CurrentTransaction.Dispose(); CurrentTransaction = null; }
            if (inner != null) { inner.Dispose(); inner = null; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The requested isolationLevel is ignored, and the transaction's IsolationLevel always
        /// reports Serializable, whereas SqlConnection applies the requested level and
        /// SqlTransaction reports it.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (inner == null) throw new InvalidOperationException("The connection is not open.");
            // SQLite's BEGIN is issued at the transaction's first write (StandInCommand): reads before it see what others
            // committed (read committed, as on SQL Server) instead of a snapshot that a write could no longer follow.
            CurrentTransaction = new StandInTransaction(this);
            return CurrentTransaction;
        }

        protected override DbCommand CreateDbCommand()
        {
            return new StandInCommand { Connection = this };
        }
    }

    public sealed class StandInTransaction : DbTransaction
    {
        readonly StandInConnection connection;
        internal SqliteTransaction Inner;

        internal StandInTransaction(StandInConnection connection) { this.connection = connection; }

        protected override DbConnection DbConnection { get { return connection; } }
        public override IsolationLevel IsolationLevel { get { return IsolationLevel.Serializable; } }

        public override void Commit()
        {
            if (Inner != null) Inner.Commit();
            End();
        }

        public override void Rollback()
        {
            if (Inner != null) Inner.Rollback();
            End();
        }

        void End()
        {
            if (connection.CurrentTransaction == this) connection.CurrentTransaction = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Inner == null) End();
            if (disposing && Inner != null)
            {
                if (connection.CurrentTransaction == this)
                {
                    try { Inner.Rollback(); } catch (Exception) { }
                    End();
                }
                Inner.Dispose();
                Inner = null;
            }
            base.Dispose(disposing);
        }
    }
}
