// Stand-in for Microsoft SQL Server used in tests: runs a parsed T-SQL batch on SQLite and writes its results as TDS tokens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class Variable
    {
        public string Type;   // as declared, e.g. "int", "NVARCHAR(4000)"
        public object Value;  // long, double, string or null (what SQLite binds)
    }

    public sealed class Executor
    {
        readonly Session session;
        readonly TokenWriter writer;
        readonly Dictionary<string, Variable> vars = new(StringComparer.OrdinalIgnoreCase);

        public Executor(Session session, TokenWriter writer, Dictionary<string, Variable> parameters = null)
        {
            this.session = session; this.writer = writer;
            foreach (var p in parameters ?? new()) vars[p.Key] = p.Value;
        }

        /// <summary>Runs a whole batch; every outcome, errors included, ends up as tokens in the writer.</summary>
        public void RunBatch(string sql)
        {
            // Gate is reached through the type, so it is one static lock for every Executor.
            // Batches from all sessions therefore run one at a time. SQL Server runs sessions side
            // by side and uses row and table locks instead.
            lock (Session.Gate)
            {
                bool failed = false;
                List<Node> nodes;
                try
                {
                    nodes = Parser.Parse(sql);
                    foreach (var v in Parser.All(nodes).OfType<Declare>().SelectMany(d => d.Vars)) vars[v.Name] = new Variable { Type = v.Type };
                    foreach (var db in Rewriter.OtherDatabases(Parser.AllTokens(nodes).ToList()).Distinct(StringComparer.OrdinalIgnoreCase))
                        if (session.SchemaOf(db) != null) session.Attach(db);
                    CompileCheck(nodes);
                }
                catch (SqlError e) { writer.Error(e.Number, e.Message); writer.Done(TokenWriter.DoneError, 0, 0); return; }
                catch (SqliteException e) { var error = Map(e); writer.Error(error.Number, error.Message); writer.Done(TokenWriter.DoneError, 0, 0); return; }

                foreach (var node in nodes)
                {
                    try { Run(node); }
                    catch (Exception ex)
                    {
                        var e = ex as SqlError ?? (ex is SqliteException se ? Map(se) : new SqlError(50000, "Stand-in failure: " + ex.Message));
                        failed = true;
                        writer.Error(e.Number, e.Message);
                        writer.Done(TokenWriter.DoneMore | TokenWriter.DoneError, 0, 0);
                        if (e.AbortsBatch) break;
                    }
                }
                // SQL Server would leave a transaction open after an aborted batch; the stand-in rolls it
                // back so that one failed test cannot lock the SQLite file for the others.
                if (failed && session.TranCount > 0) { session.Exec("ROLLBACK"); session.TranCount = 0; }
                writer.Done(failed ? TokenWriter.DoneError : TokenWriter.DoneFinal, 0, 0);
            }
        }

        /// <summary>SQL Server compiles the whole batch first: a syntax error runs nothing. Missing tables are resolved later.</summary>
        void CompileCheck(List<Node> nodes)
        {
            foreach (var sm in Parser.All(nodes).OfType<Simple>().Where(x => !x.Tokens[0].Is("RAISERROR") && !x.Tokens[0].Is("THROW")))
            {
                var sql = new Rewriter(session, vars).Statement(sm.Tokens);
                if (sql == null) continue;
                try { using var cmd = session.Conn.CreateCommand(); cmd.CommandText = sql; cmd.Prepare(); }
                catch (SqliteException e) when (e.Message.Contains("syntax error") || e.Message.Contains("incomplete input")) { throw Map(e); }
                catch (SqliteException) { }
            }
        }

        void Run(Node node)
        {
            switch (node)
            {
                case Block b: foreach (var n in b.Items) Run(n); break;
                case TryCatch tc:
                    try { foreach (var n in tc.Body) Run(n); }
                    catch (Exception ex) when ((ex as SqlError ?? (ex is SqliteException se ? Map(se) : null))?.CatchableByTry == true)
                    {
                        var previous = session.CurrentError;
                        session.CurrentError = ex as SqlError ?? Map((SqliteException)ex);
                        try { foreach (var n in tc.Catch) Run(n); }
                        finally { session.CurrentError = previous; }
                    }
                    break;
                case Tran t: Transaction(t.Op); break;
                case IfNode f:
                    if (Convert.ToInt64(Scalar("CASE WHEN ", f.Cond, " THEN 1 ELSE 0 END")) == 1) Run(f.Then);
                    else if (f.Else != null) Run(f.Else);
                    break;
                case Declare d:
                    foreach (var v in d.Vars.Where(v => v.Init != null)) vars[v.Name].Value = Coerce(Scalar("", v.Init, ""), v.Type);
                    break;
                case SetVar sv:
                    if (!vars.TryGetValue(sv.Name, out var variable)) throw new SqlError(137, $"Must declare the scalar variable \"{sv.Name}\".");
                    variable.Value = Coerce(Scalar("", sv.Expr, ""), variable.Type);
                    break;
                case Use u:
                    if (session.TranCount > 0) throw new SqlError(3902, "The stand-in cannot change database inside a transaction.");
                    var old = session.Db;
                    session.Open(u.Db);
                    writer.EnvChange(1, session.Db, old);
                    break;
                case Simple sm: RunSimple(sm.Tokens); break;
            }
        }

        void Transaction(string op)
        {
            if (op == "BEGIN") { if (session.TranCount++ == 0) session.Exec("BEGIN"); return; }
            if (session.TranCount == 0)
                throw new SqlError(op == "COMMIT" ? 3902 : 3903, $"The {op} TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            if (op == "COMMIT") { if (--session.TranCount == 0) session.Exec("COMMIT"); }
            else { session.Exec("ROLLBACK"); session.TranCount = 0; }
        }

        SqliteCommand Command(Rewriter rw, string sql)
        {
            foreach (var c in rw.Catalogs) session.RefreshCatalog(c);
            var cmd = session.Conn.CreateCommand();
            cmd.CommandText = sql;
            foreach (var p in rw.Params) cmd.Parameters.AddWithValue(p, vars["@" + p.Substring(1)].Value ?? DBNull.Value);
            return cmd;
        }

        object Scalar(string before, List<Tok> expr, string after)
        {
            var rw = new Rewriter(session, vars);
            using var cmd = Command(rw, "SELECT " + before + rw.Emit(expr, 0, expr.Count) + after);
            var v = cmd.ExecuteScalar();
            return v is DBNull ? null : v;
        }

        /// <summary>A value set into a variable takes the variable's type, as in SQL Server.</summary>
        static object Coerce(object v, string type)
        {
            if (v == null) return null;
            try
            {
                switch (SqlTypes.FromDecl(type))
                {
                    case SqlType.TinyInt: case SqlType.SmallInt: case SqlType.Int: case SqlType.BigInt:
                        // Integer types get no range check. A tinyint, smallint or int variable
                        // keeps any long value, where SQL Server raises an arithmetic overflow
                        // error. A numeric string too big for a long throws OverflowException,
                        // which this FormatException handler does not catch, so it reaches the
                        // client as error 50000 instead.
                        return v is string str ? long.Parse(str.Trim(), CultureInfo.InvariantCulture) : (long)Math.Truncate(Convert.ToDouble(v, CultureInfo.InvariantCulture));
                    case SqlType.Bit: return SqlTypes.ToBool(v) ? 1L : 0L;
                    case SqlType.Float: return Convert.ToDouble(v, CultureInfo.InvariantCulture);
                    default: return v is double d ? d.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture);
                }
            }
            catch (FormatException) { throw new SqlError(245, $"Conversion failed when converting the value '{v}' to data type {type}."); }
        }

        static readonly HashSet<string> Writes = new(StringComparer.OrdinalIgnoreCase) { "INSERT", "UPDATE", "DELETE", "MERGE", "TRUNCATE" };

        void RunSimple(List<Tok> t)
        {
            var rw = new Rewriter(session, vars);
            if (rw.AddDefault(t) is { } d) { session.SetDefault(d.Schema, d.Table, d.Column, d.Expr); writer.Done(TokenWriter.DoneMore, 0, 0); return; }
            string sql = rw.Statement(t);
            if (sql == null) return; // an ignored form (EXEC, other ADD CONSTRAINTs, ...)
            string head = t[0].Text.ToUpperInvariant();
            using (var cmd = Command(rw, sql))
            using (var r = cmd.ExecuteReader())
            {
                if (r.FieldCount > 0) session.RowCount = SendResult(r, t);
                else
                {
                    long n = Math.Max(0, r.RecordsAffected);
                    session.RowCount = n;
                    if (Writes.Contains(head)) writer.Done(TokenWriter.DoneMore | TokenWriter.DoneCount, head switch { "INSERT" => 0xC3, "DELETE" => 0xC4, _ => 0xC5 }, n);
                    else writer.Done(TokenWriter.DoneMore, 0, 0);
                }
                while (r.NextResult()) { }
            }
            if (head == "INSERT" && session.RowCount > 0)
            {
                using var id = session.Conn.CreateCommand();
                id.CommandText = "SELECT last_insert_rowid()";
                // last_insert_rowid gives the rowid of any SQLite rowid table. So Identity is set
                // after every insert that adds rows, even into a table with no identity column,
                // where SQL Server's SCOPE_IDENTITY would give NULL.
                session.Identity = (long)id.ExecuteScalar();
            }
            if (Writes.Contains(head) || head is "CREATE" or "ALTER")
            {
                int i = 1;
                while (i < t.Count && (t[i].Is("INTO") || t[i].Is("FROM") || t[i].Is("TABLE"))) i++;
                if (i < t.Count && t[i].IsName)
                {
                    var parts = Rewriter.ReadChain(t, ref i, t.Count);
                    Session.Touch(parts.Count >= 3 ? parts[0] : session.Db, parts[^1]);
                }
            }
        }

        /// <summary>Sends one result set: COLMETADATA, ROWs, DONE. Column types come from the declared SQLite column types.</summary>
        long SendResult(SqliteDataReader r, List<Tok> t)
        {
            int n = r.FieldCount;
            var decl = Enumerable.Range(0, n).Select(r.GetDataTypeName).ToArray();
            var rows = new List<object[]>();
            while (r.Read())
            {
                var row = new object[n];
                r.GetValues(row);
                rows.Add(row);
            }
            var items = SelectItems(t);
            if (items.Count != n || items.Any(it => it.Count > 0 && it[^1].IsOp("*") && (it.Count == 1 || it[^2].IsOp(".")))) items = null;
            var cols = new Column[n];
            for (int i = 0; i < n; i++)
            {
                var item = items?[i];
                // SELECT @var: the variable's declared type; SELECT [Col]: the name as written, as SQL Server names it
                bool isVar = item is { Count: 1 or 3 } && item[0].Kind == TokenKind.Var && (item.Count == 1 || item[1].Is("AS")) && vars.ContainsKey(item[0].Text);
                bool isName = item != null && item.Count % 2 == 1 && item.Select((x, k) => k % 2 == 0 ? x.IsName : x.IsOp(".")).All(b => b);
                bool hasAlias = item is { Count: >= 2 } && item[^1].IsName && !item[^1].Is("END") && !item[^2].IsOp(".");
                string name = item == null || hasAlias ? r.GetName(i) : isName ? item[^1].Text : ""; // SQL Server leaves expressions unnamed
                SqlType? type = SqlTypes.FromDecl(decl[i], unknownIfBlob: true);
                if (type == null && isVar) type = SqlTypes.FromDecl(vars[item[0].Text].Type);
                if (type == null)
                {
                    var first = rows.Select(x => x[i]).FirstOrDefault(x => x is not DBNull);
                    type = first is long ? SqlType.Int : first is double ? SqlType.Float : SqlType.NVarChar;
                }
                if (type == SqlType.Int && rows.Any(x => x[i] is long l && (l > int.MaxValue || l < int.MinValue))) type = SqlType.BigInt;
                cols[i] = new Column(name, type.Value);
            }
            var typed = rows.Select(row => Enumerable.Range(0, n).Select(i => SqlTypes.ToClr(row[i], cols[i].Type)).ToArray()).ToList();
            // A decimal column is sent with as many digits after the point as its values need
            for (int i = 0; i < n; i++)
                if (cols[i].Type == SqlType.Decimal) cols[i] = cols[i] with { Scale = typed.Select(row => row[i] is decimal d ? SqlTypes.ScaleOf(d) : (byte)0).DefaultIfEmpty().Max() };
            writer.ColMetadata(cols);
            foreach (var row in typed) writer.Row(cols, row);
            writer.Done(TokenWriter.DoneMore | TokenWriter.DoneCount, 0xC1, rows.Count);
            return rows.Count;
        }

        /// <summary>The top-level items of a SELECT list (empty for other statements).</summary>
        static List<List<Tok>> SelectItems(List<Tok> t)
        {
            if (!t[0].Is("SELECT")) return new List<List<Tok>>();
            int start = 1, end = 1, depth = 0;
            if (t.Count > 1 && t[1].Is("DISTINCT")) start = end = 2;
            if (end < t.Count && t[end].Is("TOP")) start = end = t[end + 1].IsOp("(") ? t.FindIndex(end, x => x.IsOp(")")) + 1 : end + 2;
            for (; end < t.Count; end++)
            {
                if (t[end].IsOp("(")) depth++;
                if (t[end].IsOp(")")) depth--;
                if (depth == 0 && (t[end].Is("FROM") || t[end].Is("WHERE") || t[end].Is("ORDER") || t[end].Is("UNION"))) break;
            }
            return Parser.SplitTopLevel(t, start, end);
        }

        /// <summary>SQLite's error, told the way SQL Server tells it (number and message).</summary>
        public static SqlError Map(SqliteException e)
        {
            var message = Regex.Match(e.Message, "'(.*)'\\.?$", RegexOptions.Singleline) is { Success: true } g ? g.Groups[1].Value : e.Message;
            string After(string prefix) => message.Substring(message.IndexOf(prefix, StringComparison.Ordinal) + prefix.Length).Trim();
            if (message.StartsWith("no such table:")) return new SqlError(208, $"Invalid object name '{After(":")}'.");
            if (message.StartsWith("no such column:")) return new SqlError(207, $"Invalid column name '{After(":")}'.");
            if (message.StartsWith("CHECK constraint failed: Conversion failed")) return new SqlError(245, After("failed: "));
            if (message.StartsWith("NOT NULL constraint failed:"))
                return new SqlError(515, $"Cannot insert the value NULL into column '{After(":")}'; column does not allow nulls. INSERT fails.");
            // SQL Server's message for 2627 names the constraint and the table. This message gives
            // only the text after the colon in SQLite's error, which is the column list.
            if (message.StartsWith("UNIQUE constraint failed:")) return new SqlError(2627, $"Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key ({After(":")}).");
            if (message.Contains("constraint failed")) return new SqlError(547, "The statement conflicted with a constraint: " + message);
            if (message.Contains("syntax error") || message.Contains("incomplete input")) return new SqlError(102, "Incorrect syntax: " + message);
            if (message.Contains("already exists")) return new SqlError(2714, "There is already an object with that name in the database: " + message);
            return new SqlError(50000, message);
        }
    }
}
