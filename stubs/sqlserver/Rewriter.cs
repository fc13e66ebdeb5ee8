// Stand-in for Microsoft SQL Server used in tests: rewrites the T-SQL forms the project sends into SQLite SQL, one plain rule at a time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Rules, token by token:
    /// [x] and "x" -> "x"; N'x' -> 'x'; db.dbo.t -> "t" (current db) or "db"."t" (ATTACHed); dbo.t -> "t";
    /// sys.X / INFORMATION_SCHEMA.X -> a TEMP table filled from sqlite_master; TOP n -> LIMIT n;
    /// @var -> SQLite parameter; @@IDENTITY/@@ROWCOUNT/@@TRANCOUNT/@@ERROR -> stand-in functions;
    /// ISNULL -> IFNULL; LEN -> LENGTH; 'a' + 'b' -> 'a' || 'b'; (max) dropped; CAST(x AS time|varchar...) -> TEXT;
    /// WITH (NOLOCK) dropped; INSERT t -> INSERT INTO t; TRUNCATE TABLE -> DELETE FROM;
    /// CREATE TABLE: IDENTITY -> INTEGER PRIMARY KEY AUTOINCREMENT, CLUSTERED/ON [PRIMARY]/WITH(...) dropped,
    /// char columns COLLATE NOCASE (SQL Server's default collation is case-insensitive), number and bit
    /// columns get a CHECK so that a value SQL Server cannot convert fails as it would there;
    /// ALTER TABLE t ADD c type -> ALTER TABLE t ADD COLUMN c type; ADD CONSTRAINT ... DEFAULT x FOR c -> the column's
    /// DEFAULT written into the stored CREATE TABLE (Session.SetDefault); other ADD CONSTRAINTs are ignored.
    /// </summary>
    public sealed class Rewriter
    {
        readonly Session session;
        readonly Dictionary<string, Variable> vars;
        public readonly HashSet<string> Catalogs = new(StringComparer.OrdinalIgnoreCase);
        public readonly HashSet<string> Params = new(StringComparer.OrdinalIgnoreCase);

        public Rewriter(Session session, Dictionary<string, Variable> variables) { this.session = session; vars = variables; }

        public static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        static readonly HashSet<string> NotAnAlias = new(StringComparer.OrdinalIgnoreCase)
        { "WHERE","ORDER","GROUP","INNER","LEFT","RIGHT","FULL","CROSS","OUTER","JOIN","ON","UNION","EXCEPT","INTERSECT","HAVING","AS","WITH","LIMIT","SET","VALUES","SELECT" };
        static readonly HashSet<string> CharTypes = new(StringComparer.OrdinalIgnoreCase) { "char", "nchar", "varchar", "nvarchar", "text", "ntext", "sysname" };
        static readonly HashSet<string> IntTypes = new(StringComparer.OrdinalIgnoreCase) { "int", "integer", "bigint", "smallint", "tinyint" };
        static readonly HashSet<string> RealTypes = new(StringComparer.OrdinalIgnoreCase) { "float", "real", "decimal", "numeric", "money", "smallmoney" };

        /// <summary>Reads a dotted name starting at t[i] ([a].[b]..[c] too); leaves i on its last part.</summary>
        public static List<string> ReadChain(List<Tok> t, ref int i, int to)
        {
            var parts = new List<string> { t[i].Text };
            while (i + 1 < to && t[i + 1].IsOp("."))
            {
                if (i + 2 < to && t[i + 2].IsName) { parts.Add(t[i + 2].Text); i += 2; }
                else if (i + 2 < to && t[i + 2].IsOp(".")) { parts.Add(""); i += 1; }
                else break;
            }
            return parts;
        }

        /// <summary>Databases named by three-part names in these tokens (they must be ATTACHed before the batch runs).</summary>
        public static IEnumerable<string> OtherDatabases(List<Tok> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].IsName || i + 1 >= t.Count || !t[i + 1].IsOp(".")) continue;
                var parts = ReadChain(t, ref i, t.Count);
                string p0 = parts[0].ToLowerInvariant();
                if (parts.Count >= 3 && p0 != "sys" && p0 != "information_schema") yield return parts[0];
            }
        }

        string MapChain(List<string> parts, List<Tok> t, int next, int to)
        {
            string p0 = parts[0].ToLowerInvariant();
            if (p0 is "sys" or "information_schema")
            {
                string view = parts[0] + "." + parts[1];
                if (!Session.IsCatalog(view)) throw new SqlError(208, $"Invalid object name '{view}'.");
                Catalogs.Add(view);
                if (parts.Count >= 3) return Quote(parts[1]) + "." + Quote(parts[2]);
                bool hasAlias = next < to && (t[next].Kind == TokenKind.Quoted || (t[next].Kind == TokenKind.Word && !NotAnAlias.Contains(t[next].Text)));
                return Session.CatalogTable(view) + (hasAlias ? "" : " AS " + Quote(parts[1]));
            }
            if (parts.Count >= 3)
            {
                string schema = session.SchemaOf(parts[0]);
                if (schema != null) session.Attach(schema);
                return (schema != null ? Quote(schema) + "." : "") + string.Join(".", parts.Skip(2).Select(Quote));
            }
            // A two-part name with any schema other than dbo stays "schema"."table", which SQLite
            // reads as an attached database rather than a schema, so it only resolves if a
            // database of that name is attached.
            if (p0 == "dbo") return Quote(parts[1]);
            return string.Join(".", parts.Select(Quote));
        }

        /// <summary>Rewrites one plain statement; null means "nothing to run" (an ignored T-SQL form).</summary>
        public string Statement(List<Tok> t)
        {
            var head = t[0];
            if (head.Is("CREATE") && t.Count > 1 && t[1].Is("TABLE")) return CreateTable(t);
            if (head.Is("CREATE") && t.Count > 2 && t[1].Is("DATABASE")) { Session.Create(t[2].Text); return null; }
            if (head.Is("CREATE") && t.Any(x => x.Is("INDEX")))
            {
                int close = t.FindIndex(x => x.IsOp(")"));
                // Everything after the first ')' is dropped, including INCLUDE columns, a
                // filtering WHERE, WITH options and ON filegroup, so the index built here covers
                // only its key columns and every row.
                var kept = t.Take(close < 0 ? t.Count : close + 1).Where(x => !x.Is("CLUSTERED") && !x.Is("NONCLUSTERED")).ToList();
                return Emit(kept, 0, kept.Count);
            }
            if (head.Is("ALTER") && t.Count > 1 && t[1].Is("TABLE")) return AlterTable(t);
            // EXEC and EXECUTE run nothing here, so a stored procedure is never called and the
            // batch goes on as if it had succeeded, unlike SQL Server.
            if (head.Is("ALTER") || head.Is("EXEC") || head.Is("EXECUTE")) return null;
            if (head.Is("TRUNCATE")) return "DELETE FROM " + Emit(t, 2, t.Count);
            if (head.Is("RAISERROR") || head.Is("THROW"))
            {
                var text = t.FirstOrDefault(x => x.Kind == TokenKind.Str)?.Text ?? "Error raised by the batch.";
                // Every RAISERROR throws here, whatever its severity, while SQL Server treats
                // severity 10 or less as an informational message. The text is the first string
                // literal, with no substitution of format arguments such as %s. RAISERROR always
                // gets number 50000 here, even when it names a message id.
                var num = head.Is("THROW") && t.Count > 1 && t[1].Kind == TokenKind.Num ? int.Parse(t[1].Text) : 50000;
                throw new SqlError(num, text);
            }
            if (head.Is("INSERT") && t.Count > 1 && !t[1].Is("INTO")) return "INSERT INTO " + Emit(t, 1, t.Count);
            return Emit(t, 0, t.Count);
        }

        string CreateTable(List<Tok> t)
        {
            int i = 2;
            var name = MapChain(ReadChain(t, ref i, t.Count), t, i + 1, t.Count);
            i++;
            if (i >= t.Count || !t[i].IsOp("(")) throw new SqlError(102, "Incorrect syntax in CREATE TABLE: expected '('.");
            int close = MatchingParen(t, i);
            var defs = Parser.SplitTopLevel(t, i + 1, close).Where(d => d.Count > 0).ToList();
            bool hasIdentity = defs.Any(d => !IsTableConstraint(d) && d.Any(x => x.Is("IDENTITY")));
            var parts = new List<string>();
            foreach (var d in defs)
            {
                if (!IsTableConstraint(d)) { parts.Add(ColumnDef(d)); continue; }
                if (d.Any(x => x.Is("INDEX")) || (hasIdentity && d.Any(x => x.Is("PRIMARY")))) continue; // SQLite: one primary key, the identity
                var kept = new List<Tok>();
                for (int k = 0; k < d.Count; k++)
                {
                    if (d[k].Is("CLUSTERED") || d[k].Is("NONCLUSTERED")) continue;
                    if (d[k].Is("WITH") && k + 1 < d.Count && d[k + 1].IsOp("(")) { k = MatchingParen(d, k + 1); continue; }
                    if (d[k].Is("ON") && k + 1 < d.Count && !d[k + 1].Is("DELETE") && !d[k + 1].Is("UPDATE")) { k++; continue; }
                    kept.Add(d[k]);
                }
                parts.Add(Emit(kept, 0, kept.Count));
            }
            return $"CREATE TABLE {name} ({string.Join(", ", parts)})";
        }

        static bool IsTableConstraint(List<Tok> d) => d[0].Kind == TokenKind.Word && (d[0].Is("CONSTRAINT") || d[0].Is("PRIMARY") || d[0].Is("UNIQUE") || d[0].Is("FOREIGN") || d[0].Is("CHECK") || d[0].Is("INDEX"));

        static int MatchingParen(List<Tok> t, int open)
        {
            int depth = 0;
            for (int k = open; k < t.Count; k++)
            {
                if (t[k].IsOp("(")) depth++;
                if (t[k].IsOp(")") && --depth == 0) return k;
            }
            throw new SqlError(102, "Incorrect syntax: missing ')'.");
        }

        /// <summary>One column definition: name, type (kept as SQL Server spells it, for the result types), constraints.</summary>
        string ColumnDef(List<Tok> d)
        {
            if (d.Count < 2) throw new SqlError(102, $"Incorrect syntax near '{d[0].Text}': column type expected.");
            string name = Quote(d[0].Text), type = d[1].Text, args = "";
            int i = 2;
            if (i < d.Count && d[i].IsOp("("))
            {
                int close = MatchingParen(d, i);
                var inner = d.Skip(i + 1).Take(close - i - 1).ToList();
                if (!(inner.Count == 1 && inner[0].Is("max"))) args = "(" + string.Join("", inner.Select(x => x.Text)) + ")";
                i = close + 1;
            }
            bool identity = false;
            var rest = new List<Tok>();
            for (; i < d.Count; i++)
            {
                if (d[i].Is("IDENTITY")) { identity = true; if (i + 1 < d.Count && d[i + 1].IsOp("(")) i = MatchingParen(d, i + 1); continue; }
                if (d[i].Is("CLUSTERED") || d[i].Is("NONCLUSTERED") || d[i].Is("ROWGUIDCOL") || d[i].Is("SPARSE")) continue;
                // The column's own COLLATE clause is dropped, and text columns get NOCASE further
                // down. So a column declared case-sensitive still compares without case here, and
                // NOCASE folds only ASCII letters, unlike SQL Server's case-insensitive
                // collations.
                if (d[i].Is("COLLATE")) { i++; continue; }
                rest.Add(d[i]);
            }
            if (identity)
            {
                int pk = rest.FindIndex(x => x.Is("PRIMARY"));
                if (pk >= 0) rest.RemoveRange(pk, Math.Min(2, rest.Count - pk));
                return $"{name} INTEGER PRIMARY KEY AUTOINCREMENT {Emit(rest, 0, rest.Count)}".TrimEnd();
            }
            string sql = $"{name} {type}{args} {Emit(rest, 0, rest.Count)}".TrimEnd();
            string check(string cond) => $" CONSTRAINT {Quote($"Conversion failed when converting the value given for column {d[0].Text} to data type {type.ToLowerInvariant()}.")} CHECK ({cond})";
            if (CharTypes.Contains(type)) sql += " COLLATE NOCASE";
            else if (IntTypes.Contains(type)) sql += check($"typeof({name}) IN ('integer', 'null')");
            else if (type.Equals("bit", StringComparison.OrdinalIgnoreCase)) sql += check($"typeof({name}) IN ('integer', 'null') OR lower({name}) IN ('true', 'false')");
            else if (RealTypes.Contains(type)) sql += check($"typeof({name}) IN ('integer', 'real', 'null')");
            return sql;
        }

        string AlterTable(List<Tok> t)
        {
            int i = 2;
            var name = MapChain(ReadChain(t, ref i, t.Count), t, i + 1, t.Count);
            i++;
            if (i >= t.Count) throw new SqlError(102, "Incorrect syntax in ALTER TABLE.");
            if (t[i].Is("WITH") || t[i].Is("CHECK") || t[i].Is("NOCHECK")) return null; // constraint checks: not enforced here
            if (t[i].Is("ADD"))
            {
                if (i + 1 < t.Count && (t[i + 1].Is("CONSTRAINT") || t[i + 1].Is("PRIMARY") || t[i + 1].Is("FOREIGN") || t[i + 1].Is("UNIQUE") || t[i + 1].Is("CHECK") || t[i + 1].Is("DEFAULT"))) return null;
                return string.Join("; ", Parser.SplitTopLevel(t, i + 1, t.Count).Select(d => $"ALTER TABLE {name} ADD COLUMN {ColumnDef(d)}"));
            }
            return $"ALTER TABLE {name} " + Emit(t, i, t.Count);
        }

        /// <summary>ALTER TABLE t ADD [CONSTRAINT c] DEFAULT expr FOR col (as SSMS scripts give defaults): its parts, else null.</summary>
        public (string Schema, string Table, string Column, string Expr)? AddDefault(List<Tok> t)
        {
            if (t.Count < 6 || !t[0].Is("ALTER") || !t[1].Is("TABLE")) return null;
            int i = 2;
            var parts = ReadChain(t, ref i, t.Count);
            if (++i >= t.Count || !t[i++].Is("ADD")) return null;
            if (i + 1 < t.Count && t[i].Is("CONSTRAINT")) i += 2;
            int f = t.FindLastIndex(x => x.Is("FOR"));
            if (i >= t.Count || !t[i].Is("DEFAULT") || f < i || f + 1 >= t.Count) return null;
            return (parts.Count >= 3 ? session.SchemaOf(parts[0]) : null, parts[^1], t[f + 1].Text, Emit(t, i + 1, f));
        }

        /// <summary>The token rules for everything else.</summary>
        public string Emit(List<Tok> t, int from, int to)
        {
            var sb = new StringBuilder();
            var tops = new List<(int Depth, string N)>();
            var parens = new Stack<bool>(); // true: the parens of a CAST(...)
            void Add(string text)
            {
                if (sb.Length > 0 && text != "." && sb[^1] != '.') sb.Append(' ');
                sb.Append(text);
            }
            for (int i = from; i < to; i++)
            {
                var tok = t[i];
                if (tok.IsName && i + 1 < to && t[i + 1].IsOp("."))
                {
                    Add(MapChain(ReadChain(t, ref i, to), t, i + 1, to));
                    continue;
                }
                switch (tok.Kind)
                {
                    case TokenKind.Quoted: Add(Quote(tok.Text)); break;
                    case TokenKind.Str: Add("'" + tok.Text.Replace("'", "''") + "'"); break;
                    case TokenKind.Num: Add(tok.Text); break;
                    case TokenKind.Var: Add(Variable(tok.Text)); break;
                    case TokenKind.Op when tok.Text == "(":
                        if (i + 2 < to && t[i + 1].Is("max") && t[i + 2].IsOp(")")) { i += 2; break; }
                        parens.Push(i > from && t[i - 1].Is("CAST"));
                        Add("(");
                        break;
                    case TokenKind.Op when tok.Text == ")":
                        if (tops.Count > 0 && tops[^1].Depth == parens.Count) { Add("LIMIT " + tops[^1].N); tops.RemoveAt(tops.Count - 1); }
                        if (parens.Count > 0) parens.Pop();
                        Add(")");
                        break;
                    // Only a '+' next to a string literal becomes '||'. Two text columns or
                    // variables joined by '+' stay SQLite addition, which turns them into numbers,
                    // where SQL Server would concatenate them.
                    case TokenKind.Op when tok.Text == "+" && ((i > from && t[i - 1].Kind == TokenKind.Str) || (i + 1 < to && t[i + 1].Kind == TokenKind.Str)):
                        Add("||");
                        break;
                    case TokenKind.Op: Add(tok.Text); break;
                    // LEN becomes LENGTH, which counts trailing spaces, unlike SQL Server's LEN.
                    default: // TokenKind.Word
                        if (tok.Is("TOP") && i > from && (t[i - 1].Is("SELECT") || t[i - 1].Is("DISTINCT")))
                        {
                            string n;
                            if (i + 1 < to && t[i + 1].IsOp("(")) { int close = MatchingParen(t, i + 1); n = Emit(t, i + 2, close); i = close; }
                            else n = t[++i].Text;
                            // PERCENT is skipped, so TOP 10 PERCENT returns at most 10 rows rather
                            // than a tenth of them.
                            if (i + 1 < to && t[i + 1].Is("PERCENT")) i++;
                            tops.Add((parens.Count, n));
                        }
                        else if (tok.Is("WITH") && i + 2 < to && t[i + 1].IsOp("(") && t[i + 2].Is("NOLOCK")) i = MatchingParen(t, i + 1);
                        else if (tok.Is("ISNULL")) Add("IFNULL");
                        else if (tok.Is("LEN")) Add("LENGTH");
                        else if (tok.Is("AS") && parens.Count > 0 && parens.Peek() && i + 1 < to && t[i + 1].IsName)
                        {
                            string type = t[++i].Text.ToLowerInvariant();
                            Add("AS " + (IntTypes.Contains(type) || type == "bit" ? "INTEGER" : RealTypes.Contains(type) ? "REAL" : "TEXT"));
                            if (i + 1 < to && t[i + 1].IsOp("(")) i = MatchingParen(t, i + 1);
                        }
                        else Add(tok.Text);
                        break;
                }
            }
            foreach (var top in tops) Add("LIMIT " + top.N);
            return sb.ToString();
        }

        string Variable(string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "@@IDENTITY": return "__identity()";
                case "@@ROWCOUNT": return "__rowcount()";
                case "@@TRANCOUNT": return "__trancount()";
                case "@@ERROR": return "__error()";
            }
            if (name.StartsWith("@@") || !vars.ContainsKey(name)) throw new SqlError(137, $"Must declare the scalar variable \"{name}\".");
            var param = "@" + name.Substring(1).ToLowerInvariant();
            Params.Add(param);
            return param;
        }
    }
}
