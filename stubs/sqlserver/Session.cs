// Stand-in for Microsoft SQL Server used in tests: one client session, its SQLite connection (one file per database) and its state.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class Session : IDisposable
    {
        public static string DataDir = Path.Combine(Path.GetTempPath(), "sqlserver-standin");
        /// <summary>All batches of all sessions run one at a time: SQLite then never meets a busy file.</summary>
        public static readonly object Gate = new();
        /// <summary>Last write per "db|table", shown as modify_date and last_user_update by the catalog views.</summary>
        static readonly ConcurrentDictionary<string, DateTime> Modified = new(StringComparer.OrdinalIgnoreCase);

        public SqliteConnection Conn;
        public string Db;              // current database
        public string LoginDb;         // database chosen at login, restored by a connection reset
        public int TranCount;
        public long? Identity;         // @@IDENTITY
        public long RowCount;          // @@ROWCOUNT
        public SqlError CurrentError;  // ERROR_MESSAGE() / ERROR_NUMBER() inside CATCH
        public readonly Dictionary<long, string> ObjectNames = new();
        readonly HashSet<string> attached = new(StringComparer.OrdinalIgnoreCase);

        public Session(string db) { LoginDb = db; Open(db); }

        public static string FileOf(string db)
        {
            if (db.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || db.StartsWith(".")) throw new SqlError(911, $"Database '{db}' does not exist. Make sure that the name is entered correctly.");
            Directory.CreateDirectory(DataDir);
            var existing = Directory.GetFiles(DataDir, "*.sqlite").FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), db, StringComparison.OrdinalIgnoreCase));
            return existing ?? Path.Combine(DataDir, db + ".sqlite");
        }

        public static List<string> AllDatabases()
        {
            Directory.CreateDirectory(DataDir);
            return Directory.GetFiles(DataDir, "*.sqlite").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>Opens (creating if needed) the file of a database as the session's main database.</summary>
        public void Open(string db)
        {
            Conn?.Dispose();
            attached.Clear();
            TranCount = 0;
            var file = FileOf(db);
            Db = Path.GetFileNameWithoutExtension(file);
            Conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false, DefaultTimeout = 10 }.ToString());
            Conn.Open();
            Exec("PRAGMA foreign_keys = ON");
            RegisterFunctions();
        }

        public static void Create(string db)
        {
            using var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = FileOf(db), Pooling = false }.ToString());
            c.Open();
        }

        public void Attach(string db)
        {
            if (string.Equals(db, Db, StringComparison.OrdinalIgnoreCase) || attached.Contains(db)) return;
            // SQL Server can reach another database inside an open transaction, but this stub
            // throws error 3902 there instead, since SQLite refuses ATTACH within a transaction.
            if (TranCount > 0) throw new SqlError(3902, $"The stand-in cannot reach database '{db}' inside an open transaction; name it outside the transaction first.");
            Exec("ATTACH DATABASE $f AS " + Rewriter.Quote(db), ("$f", FileOf(db)));
            attached.Add(db);
        }

        /// <summary>SQLite schema to use for a database named in a three-part name (null: the main one).</summary>
        public string SchemaOf(string db) => string.IsNullOrEmpty(db) || string.Equals(db, Db, StringComparison.OrdinalIgnoreCase) ? null : db;

        /// <summary>A connection reset from the client pool: roll back, go back to the login database.</summary>
        public void Reset()
        {
            if (TranCount > 0) { Exec("ROLLBACK"); TranCount = 0; }
            if (!string.Equals(Db, LoginDb, StringComparison.OrdinalIgnoreCase)) Open(LoginDb);
            Identity = null; RowCount = 0; CurrentError = null;
        }

        public void Exec(string sql, params (string, object)[] args)
        {
            using var cmd = Conn.CreateCommand();
            cmd.CommandText = sql;
            foreach (var (n, v) in args) cmd.Parameters.AddWithValue(n, v ?? DBNull.Value);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Gives an existing column a DEFAULT, by SQLite's documented procedure for changing a default:
        /// edit the stored CREATE TABLE under writable_schema and bump schema_version.
        /// </summary>
        public void SetDefault(string schema, string table, string column, string expr)
        {
            string prefix = (schema == null ? "main" : Rewriter.Quote(schema)) + ".";
            string sql;
            using (var cmd = Conn.CreateCommand())
            {
                cmd.CommandText = $"SELECT sql FROM {prefix}sqlite_master WHERE type = 'table' AND name = $t COLLATE NOCASE";
                cmd.Parameters.AddWithValue("$t", table);
                sql = cmd.ExecuteScalar() as string ?? throw new SqlError(208, $"Invalid object name '{table}'.");
            }
            var m = Regex.Match(sql, "[(,]\\s*" + Regex.Escape(Rewriter.Quote(column)) + "\\s+\\w+(\\([^)]*\\))?", RegexOptions.IgnoreCase);
            if (!m.Success) throw new SqlError(207, $"Invalid column name '{column}'.");
            bool own = TranCount == 0;
            if (own) Exec("BEGIN");
            using (var cmd = Conn.CreateCommand())
            {
                cmd.CommandText = $"PRAGMA {prefix}schema_version";
                long version = (long)cmd.ExecuteScalar();
                Exec("PRAGMA writable_schema = ON");
                Exec($"UPDATE {prefix}sqlite_master SET sql = $s WHERE type = 'table' AND name = $t COLLATE NOCASE",
                    ("$s", sql.Insert(m.Index + m.Length, " DEFAULT (" + expr + ")")), ("$t", table));
                Exec($"PRAGMA {prefix}schema_version = {version + 1}");
                Exec("PRAGMA writable_schema = OFF");
            }
            if (own) Exec("COMMIT");
        }

        public static void Touch(string db, string table) => Modified[db + "|" + table] = DateTime.Now;

        string ModifiedText(string table)
        {
            var when = Modified.TryGetValue(Db + "|" + table, out var d) ? d : File.GetLastWriteTime(FileOf(Db));
            return when.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        /// <summary>T-SQL functions and @@ values that SQLite lacks, as SQLite functions on this connection.</summary>
        void RegisterFunctions()
        {
            string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            Conn.CreateFunction("GETDATE", Now);
            Conn.CreateFunction("SYSDATETIME", Now);
            Conn.CreateFunction("GETUTCDATE", () => DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
            Conn.CreateFunction("NEWID", () => Guid.NewGuid().ToString().ToUpperInvariant());
            Conn.CreateFunction("ERROR_MESSAGE", () => CurrentError?.Message);
            Conn.CreateFunction("ERROR_NUMBER", () => CurrentError == null ? (long?)null : CurrentError.Number);
            Conn.CreateFunction("SCOPE_IDENTITY", () => Identity);
            Conn.CreateFunction("DB_NAME", () => Db);
            Conn.CreateFunction("OBJECT_NAME", (long id) => ObjectNames.TryGetValue(id, out var n) ? n : null);
            Conn.CreateFunction("__identity", () => Identity);
            Conn.CreateFunction("__rowcount", () => RowCount);
            Conn.CreateFunction("__trancount", () => (long)TranCount);
            Conn.CreateFunction("__error", () => (long)(CurrentError?.Number ?? 0));
            Conn.CreateFunction("__modified", (string table) => ModifiedText(table));
            Conn.CreateFunction("__updated", (string table) => Modified.ContainsKey(Db + "|" + table));
        }

        // ---- catalog views, materialized as TEMP tables with SQL types just before a statement names them ----
        const string UserTables = "FROM main.sqlite_master m WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite%'";
        /// <summary>
        /// Unlike SQL Server, these views know one schema only, dbo with schema_id 1. Every user
        /// table appears in sys.objects as type U, and sys.extended_properties never has a row.
        /// sys.dm_db_index_usage_stats reports database_id 1 and user_updates 1 for each written
        /// table, where SQL Server gives the database's own id and counts the updates.
        /// </summary>
        static readonly Dictionary<string, (string Columns, string Fill)> Catalog = new(StringComparer.OrdinalIgnoreCase)
        {
            ["sys.databases"] = ("name nvarchar COLLATE NOCASE, database_id int, create_date datetime, state_desc nvarchar", null),
            ["sys.tables"] = ("name nvarchar COLLATE NOCASE, object_id int, schema_id int, type nvarchar, type_desc nvarchar, create_date datetime, modify_date datetime",
                "SELECT m.name, m.rowid, 1, 'U', 'USER_TABLE', __modified(m.name), __modified(m.name) " + UserTables),
            ["sys.objects"] = ("name nvarchar COLLATE NOCASE, object_id int, schema_id int, type nvarchar, type_desc nvarchar, create_date datetime, modify_date datetime",
                "SELECT m.name, m.rowid, 1, 'U', 'USER_TABLE', __modified(m.name), __modified(m.name) " + UserTables),
            ["sys.columns"] = ("object_id int, name nvarchar COLLATE NOCASE, column_id int",
                "SELECT m.rowid, p.name, p.cid + 1 FROM main.sqlite_master m JOIN pragma_table_info(m.name, 'main') p WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite%'"),
            ["sys.extended_properties"] = ("class int, major_id int, minor_id int, name nvarchar, value nvarchar", "SELECT 1, 0, 0, '', '' WHERE 0"),
            // A row for each table written since the server started, as SQL Server keeps them
            ["sys.dm_db_index_usage_stats"] = ("database_id int, object_id int, index_id int, user_updates int, last_user_update datetime",
                "SELECT 1, m.rowid, 1, 1, __modified(m.name) " + UserTables + " AND __updated(m.name)"),
            ["information_schema.columns"] = ("TABLE_CATALOG nvarchar, TABLE_SCHEMA nvarchar, TABLE_NAME nvarchar COLLATE NOCASE, COLUMN_NAME nvarchar COLLATE NOCASE, ORDINAL_POSITION int, COLUMN_DEFAULT nvarchar, IS_NULLABLE nvarchar, DATA_TYPE nvarchar",
                "SELECT DB_NAME(), 'dbo', m.name, p.name, p.cid + 1, p.dflt_value, CASE WHEN p.\"notnull\" THEN 'NO' ELSE 'YES' END, " +
                "replace(lower(CASE WHEN instr(p.type, '(') > 0 THEN substr(p.type, 1, instr(p.type, '(') - 1) ELSE p.type END), 'integer', 'int') " +
                "FROM main.sqlite_master m JOIN pragma_table_info(m.name, 'main') p WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite%'"),
            ["information_schema.tables"] = ("TABLE_CATALOG nvarchar, TABLE_SCHEMA nvarchar, TABLE_NAME nvarchar COLLATE NOCASE, TABLE_TYPE nvarchar",
                "SELECT DB_NAME(), 'dbo', m.name, 'BASE TABLE' " + UserTables),
        };

        public static bool IsCatalog(string name) => Catalog.ContainsKey(name);
        public static string CatalogTable(string name) => "temp." + Rewriter.Quote("__" + name.Replace('.', '_').ToLowerInvariant());

        public void RefreshCatalog(string name)
        {
            var (columns, fill) = Catalog[name];
            string table = CatalogTable(name);
            Exec($"CREATE TEMP TABLE IF NOT EXISTS {table.Substring(5)} ({columns})");
            Exec($"DELETE FROM {table}");
            if (fill != null) Exec($"INSERT INTO {table} {fill}");
            else
            {
                // database_id follows the alphabetical order of the files, so master need not be 1
                // as it is in SQL Server, and every database shows ONLINE.
                var dbs = AllDatabases();
                for (int i = 0; i < dbs.Count; i++)
                    Exec($"INSERT INTO {table} VALUES ($n, $i, $d, 'ONLINE')", ("$n", dbs[i]), ("$i", i + 1),
                        ("$d", File.GetCreationTime(FileOf(dbs[i])).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)));
            }
            ObjectNames.Clear();
            using var cmd = Conn.CreateCommand();
            cmd.CommandText = "SELECT rowid, name " + UserTables.Replace("m.", "");
            using var r = cmd.ExecuteReader();
            while (r.Read()) ObjectNames[r.GetInt64(0)] = r.GetString(1);
        }

        public void Dispose()
        {
            try { if (TranCount > 0) Exec("ROLLBACK"); } catch { }
            Conn?.Dispose();
        }
    }
}
