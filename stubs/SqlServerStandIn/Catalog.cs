// SQL Server stand-in for this machine: the SQL Server catalog names (sysobjects, syscolumns, sysindexes) answered from
// SQLite's sqlite_master and pragma_table_info, the table of recorded procedures, and the rowversion counter.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    static class Catalog
    {
        internal const string Bootstrap = @"
CREATE TABLE IF NOT EXISTS __standin_procs (name TEXT COLLATE NOCASE PRIMARY KEY, body TEXT);
CREATE TABLE IF NOT EXISTS __standin_rowversion (v INTEGER NOT NULL);
INSERT INTO __standin_rowversion (v) SELECT 0 WHERE NOT EXISTS (SELECT 1 FROM __standin_rowversion);
CREATE VIEW IF NOT EXISTS sysobjects AS
  SELECT name COLLATE NOCASE AS name, name AS id,
         CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' WHEN 'index' THEN 'I' ELSE 'TR' END AS xtype
  FROM sqlite_master WHERE name NOT LIKE 'sqlite~_%' ESCAPE '~'
  UNION ALL SELECT name, name, 'P' FROM __standin_procs;
CREATE VIEW IF NOT EXISTS syscolumns AS
  SELECT m.name AS id, p.name COLLATE NOCASE AS name, 0 AS cdefault, p.type AS type, p.cid + 1 AS colid
  FROM sqlite_master m, pragma_table_info(m.name) p WHERE m.type IN ('table', 'view');
CREATE VIEW IF NOT EXISTS sysindexes AS
  SELECT tbl_name AS id, name COLLATE NOCASE AS name FROM sqlite_master WHERE type = 'index';
";

        /// <summary>Triggers that give the rowversion column a new value, larger than any before, on every insert and update.</summary>
        internal static IEnumerable<string> RowVersionTriggers(string table, string column)
        {
            var t = Quote(table);
            var c = Quote(column);
            var bump = "UPDATE __standin_rowversion SET v = v + 1; UPDATE " + t + " SET " + c
                       + " = (SELECT v FROM __standin_rowversion) WHERE rowid = NEW.rowid;";
            yield return "CREATE TRIGGER IF NOT EXISTS " + Quote("__rv_ins_" + table) + " AFTER INSERT ON " + t + " BEGIN " + bump + " END";
            yield return "CREATE TRIGGER IF NOT EXISTS " + Quote("__rv_upd_" + table) + " AFTER UPDATE ON " + t + " BEGIN " + bump + " END";
            yield return "UPDATE " + t + " SET " + c + " = NULL";
        }

        internal static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>Columns to add when the program creates a table ("-- with Table: column definition" lines of the schema).</summary>
        internal static readonly Dictionary<string, List<string>> WithColumns = LoadWithColumns();

        static Dictionary<string, List<string>> LoadWithColumns()
        {
            var map = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var schema in new[] { "Bus", "Sys" })
            {
                string sql;
                try { sql = StandInConnection.ReadSchema(schema); } catch (Exception) { continue; }
                foreach (Match m in Regex.Matches(sql, @"^-- with (\w+): (.+?)\s*$", RegexOptions.Multiline))
                {
                    List<string> list;
                    if (!map.TryGetValue(m.Groups[1].Value, out list)) map[m.Groups[1].Value] = list = new List<string>();
                    list.Add(m.Groups[2].Value);
                }
            }
            return map;
        }

        /// <summary>The column names declared as text in the schema files (used to tell string + from numeric +), and as
        /// table.column those declared as text in their table.</summary>
        internal static readonly HashSet<string> TextColumns = LoadTextColumns();

        static HashSet<string> LoadTextColumns()
        {
            var text = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var other = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var qualified = new List<string>();
            foreach (var schema in new[] { "Bus", "Sys" })
            {
                string sql, table = "";
                try { sql = StandInConnection.ReadSchema(schema); } catch (Exception) { continue; }
                foreach (Match m in Regex.Matches(sql, @"^(?:CREATE TABLE (\w+)|[ \t]+(\w+) (\w+))", RegexOptions.Multiline))
                {
                    if (m.Groups[1].Success) { table = m.Groups[1].Value; continue; }
                    var type = m.Groups[3].Value.ToLowerInvariant();
                    if (type.Contains("char") || type == "text") { text.Add(m.Groups[2].Value); qualified.Add(table + "." + m.Groups[2].Value); }
                    else other.Add(m.Groups[2].Value);
                }
            }
            text.ExceptWith(other);
            text.UnionWith(qualified);
            foreach (var extra in new[] { "GoodsCode", "GoodsName", "GoodsImage", "DJMC", "SPMC", "KHMC" }) text.Add(extra);
            return text;
        }
    }
}
