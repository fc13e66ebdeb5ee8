// Stand-in for Microsoft SQL Server used in tests: splits a T-SQL batch into tokens and a small statement tree.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    public enum TokenKind { Word, Quoted, Str, Num, Var, Op }

    /// <summary>One T-SQL token. Quoted holds the bare name of [x] or "x"; Str the unescaped text of 'x' or N'x'.</summary>
    public sealed record Tok(TokenKind Kind, string Text)
    {
        public bool Is(string word) => Kind == TokenKind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        public bool IsOp(string op) => Kind == TokenKind.Op && Text == op;
        public bool IsName => Kind == TokenKind.Word || Kind == TokenKind.Quoted;
        public override string ToString() => Text;
    }

    public static class Lexer
    {
        public static List<Tok> Tokenize(string s)
        {
            var list = new List<Tok>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && At(s, i + 1) == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
                if (c == '/' && At(s, i + 1) == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? s.Length : e + 2; continue; }
                if ((c == 'N' || c == 'n') && At(s, i + 1) == '\'') { i++; c = '\''; }
                if (c == '\'' || c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : c;
                    var sb = new StringBuilder();
                    i++;
                    while (i < s.Length)
                    {
                        if (s[i] == close) { if (At(s, i + 1) == close) { sb.Append(close); i += 2; continue; } i++; break; }
                        sb.Append(s[i++]);
                    }
                    list.Add(new Tok(c == '\'' ? TokenKind.Str : TokenKind.Quoted, sb.ToString()));
                    continue;
                }
                int start = i;
                if (c == '@') { i++; while (i < s.Length && (IsWordChar(s[i]) || s[i] == '@')) i++; list.Add(new Tok(TokenKind.Var, s.Substring(start, i - start))); continue; }
                if (char.IsDigit(c) || (c == '.' && char.IsDigit(At(s, i + 1))))
                {
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < s.Length && (s[i] == 'e' || s[i] == 'E') && (char.IsDigit(At(s, i + 1)) || ((At(s, i + 1) == '-' || At(s, i + 1) == '+') && char.IsDigit(At(s, i + 2)))))
                    { i += 2; while (i < s.Length && char.IsDigit(s[i])) i++; }
                    list.Add(new Tok(TokenKind.Num, s.Substring(start, i - start)));
                    continue;
                }
                if (IsWordChar(c)) { while (i < s.Length && (IsWordChar(s[i]) || s[i] == '$')) i++; list.Add(new Tok(TokenKind.Word, s.Substring(start, i - start))); continue; }
                string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
                if (two is "<=" or ">=" or "<>" or "!=" or "!<" or "!>" or "||") { list.Add(new Tok(TokenKind.Op, two)); i += 2; continue; }
                list.Add(new Tok(TokenKind.Op, c.ToString()));
                i++;
            }
            return list;
        }

        static char At(string s, int i) => i < s.Length ? s[i] : '\0';
        static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '#';
    }

    // ---- statement tree ----
    public abstract class Node { }
    public sealed class Simple : Node { public List<Tok> Tokens = new(); }
    public sealed class Declare : Node { public List<(string Name, string Type, List<Tok> Init)> Vars = new(); }
    public sealed class SetVar : Node { public string Name; public List<Tok> Expr; }
    public sealed class IfNode : Node { public List<Tok> Cond; public Node Then, Else; }
    public sealed class Block : Node { public List<Node> Items; }
    public sealed class TryCatch : Node { public List<Node> Body, Catch; }
    public sealed class Tran : Node { public string Op; }
    public sealed class Use : Node { public string Db; }

    /// <summary>
    /// Splits a batch into statements. T-SQL needs no ';', so a statement ends where the next
    /// statement keyword starts at paren depth 0, except where that keyword continues the
    /// current statement (INSERT ... SELECT, UPDATE ... SET, ON DELETE, CASE ... END, ...).
    /// </summary>
    public sealed class Parser
    {
        static readonly HashSet<string> StatementStart = new(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT","INSERT","UPDATE","DELETE","CREATE","ALTER","DROP","DECLARE","SET","IF","ELSE","BEGIN","END",
            "COMMIT","ROLLBACK","USE","PRINT","WHILE","RETURN","GO","TRUNCATE","EXEC","EXECUTE","MERGE","RAISERROR","THROW"
        };

        readonly List<Tok> tokens;
        int position;
        Parser(List<Tok> tokens) { this.tokens = tokens; }

        public static List<Node> Parse(string sql)
        {
            var parser = new Parser(Lexer.Tokenize(sql));
            var list = parser.ParseList(() => false);
            if (parser.position < parser.tokens.Count) throw new SqlError(102, $"Incorrect syntax near '{parser.tokens[parser.position].Text}'.");
            return list;
        }

        bool IsWordAt(string word, int ahead = 0) => position + ahead < tokens.Count && tokens[position + ahead].Is(word);

        List<Node> ParseList(Func<bool> stop)
        {
            var list = new List<Node>();
            while (position < tokens.Count && !stop())
            {
                if (IsWordAt("END") || IsWordAt("ELSE")) break; // belongs to an enclosing block
                var node = ParseStatement();
                if (node != null) list.Add(node);
            }
            return list;
        }

        void Expect(string a, string b)
        {
            if (!IsWordAt(a) || !IsWordAt(b, 1)) throw new SqlError(102, $"Incorrect syntax near '{(position < tokens.Count ? tokens[position].Text : "end of batch")}', expected {a} {b}.");
            position += 2;
        }

        Node ParseStatement()
        {
            if (tokens[position].IsOp(";")) { position++; return null; }
            if (IsWordAt("BEGIN") && IsWordAt("TRY", 1))
            {
                position += 2;
                var body = ParseList(() => IsWordAt("END") && IsWordAt("TRY", 1));
                Expect("END", "TRY");
                Expect("BEGIN", "CATCH");
                var catchBlock = ParseList(() => IsWordAt("END") && IsWordAt("CATCH", 1));
                Expect("END", "CATCH");
                return new TryCatch { Body = body, Catch = catchBlock };
            }
            if (IsWordAt("BEGIN") && (IsWordAt("TRAN", 1) || IsWordAt("TRANSACTION", 1))) { position += 2; SkipTranName(); return new Tran { Op = "BEGIN" }; }
            if (IsWordAt("BEGIN"))
            {
                position++;
                var items = ParseList(() => false);
                if (!IsWordAt("END")) throw new SqlError(102, "Incorrect syntax: BEGIN without END.");
                position++;
                return new Block { Items = items };
            }
            if (IsWordAt("COMMIT") || IsWordAt("ROLLBACK"))
            {
                string op = tokens[position++].Text.ToUpperInvariant();
                // A savepoint or transaction name after COMMIT or ROLLBACK is skipped and has no
                // effect. In SQL Server, ROLLBACK TRANSACTION with a savepoint name undoes work
                // only back to that savepoint and keeps the transaction open. Here every ROLLBACK
                // undoes the whole transaction and sets the count to zero.
                if (IsWordAt("TRAN") || IsWordAt("TRANSACTION") || IsWordAt("WORK")) position++;
                SkipTranName();
                return new Tran { Op = op };
            }
            if (IsWordAt("IF"))
            {
                position++;
                var node = new IfNode { Cond = TakeUntilNextStatement("IF") };
                if (position >= tokens.Count) throw new SqlError(102, "Incorrect syntax near the end of the IF statement.");
                node.Then = ParseStatement();
                if (IsWordAt("ELSE")) { position++; node.Else = ParseStatement(); }
                return node;
            }
            if (IsWordAt("DECLARE")) { position++; return ParseDeclare(TakeUntilNextStatement("DECLARE")); }
            if (IsWordAt("SET") && position + 1 < tokens.Count && tokens[position + 1].Kind == TokenKind.Var)
            {
                string name = tokens[position + 1].Text;
                position += 2;
                if (position >= tokens.Count || !tokens[position].IsOp("=")) throw new SqlError(102, $"Incorrect syntax near '{name}'.");
                position++;
                return new SetVar { Name = name, Expr = TakeUntilNextStatement("SET") };
            }
            // PRINT and the session options are dropped here with the rest of their statement. So
            // PRINT sends no informational message, as it does in SQL Server, and SET NOCOUNT ON
            // does not stop the row counts in the DONE tokens, as it does in SQL Server. GO is
            // skipped too, where SQL Server rejects GO as a syntax error, since GO is only a
            // client-side batch separator.
            if (IsWordAt("SET") || IsWordAt("GO") || IsWordAt("PRINT")) { position++; TakeUntilNextStatement("SET"); return null; } // session options (NOCOUNT, IDENTITY_INSERT, ...)
            if (IsWordAt("USE")) { position++; var db = tokens[position++].Text; return new Use { Db = db }; }
            var simple = new Simple();
            var head = tokens[position++];
            simple.Tokens.Add(head);
            simple.Tokens.AddRange(TakeUntilNextStatement(head.Text.ToUpperInvariant()));
            return simple;
        }

        void SkipTranName()
        {
            if (position < tokens.Count && (tokens[position].Kind == TokenKind.Quoted || tokens[position].Kind == TokenKind.Var || (tokens[position].Kind == TokenKind.Word && !StatementStart.Contains(tokens[position].Text)))) position++;
        }

        /// <summary>Collects tokens up to the next statement keyword at depth 0 (or ';' or an unmatched ')').</summary>
        List<Tok> TakeUntilNextStatement(string head)
        {
            var list = new List<Tok>();
            int depth = 0, caseDepth = 0;
            bool sawValues = false, sawSet = false;
            while (position < tokens.Count)
            {
                var tok = tokens[position];
                if (tok.IsOp("(")) depth++;
                else if (tok.IsOp(")")) { if (depth == 0) break; depth--; }
                else if (depth == 0 && tok.IsOp(";")) break;
                else if (depth == 0 && tok.Kind == TokenKind.Word)
                {
                    string u = tok.Text.ToUpperInvariant();
                    string prev = list.Count > 0 ? (list[^1].Kind == TokenKind.Word ? list[^1].Text.ToUpperInvariant() : "") : head;
                    if (u == "VALUES") sawValues = true;
                    if (u == "CASE") caseDepth++;
                    else if (u == "END" && caseDepth > 0) caseDepth--;
                    else if (u == "ELSE" && caseDepth > 0) { }
                    else if (StatementStart.Contains(u))
                    {
                        // The end of a statement is found by keywords, not by SQL Server's full
                        // grammar. A statement keyword at paren depth 0 that is not one of these
                        // continuations ends the current statement, even where SQL Server would
                        // read it as part of that statement. For example, INSERT INTO t VALUES (1)
                        // SELECT 2 splits into two statements because sawValues is set.
                        bool continues =
                            (u == "SELECT" && ((head == "INSERT" && !sawValues) || prev is "UNION" or "ALL" or "EXCEPT" or "INTERSECT" or "AS")) ||
                            (u == "SET" && head == "UPDATE" && !sawSet) ||
                            (u == "SET" && prev is "DELETE" or "UPDATE") ||
                            (u is "DELETE" or "UPDATE" && prev == "ON") ||
                            (u == "IF" && prev is "TABLE" or "VIEW" or "INDEX" or "PROCEDURE" or "TRIGGER" or "FUNCTION") ||
                            (head == "ALTER" && u is "DROP" or "SET");
                        if (!continues) break;
                        if (u == "SET") sawSet = true;
                    }
                }
                list.Add(tok);
                position++;
            }
            return list;
        }

        static Declare ParseDeclare(List<Tok> toks)
        {
            var decl = new Declare();
            foreach (var part in SplitTopLevel(toks, 0, toks.Count))
            {
                int i = 0;
                if (part.Count == 0 || part[0].Kind != TokenKind.Var) throw new SqlError(102, "Incorrect syntax in DECLARE.");
                string name = part[i++].Text;
                if (i < part.Count && part[i].Is("AS")) i++;
                var type = new StringBuilder();
                while (i < part.Count && !part[i].IsOp("=")) type.Append(part[i++].Text);
                List<Tok> init = null;
                if (i < part.Count) init = part.GetRange(i + 1, part.Count - i - 1);
                decl.Vars.Add((name, type.ToString(), init));
            }
            return decl;
        }

        /// <summary>Splits t[from..to) at commas outside parentheses.</summary>
        public static List<List<Tok>> SplitTopLevel(List<Tok> t, int from, int to)
        {
            var parts = new List<List<Tok>> { new() };
            int depth = 0;
            for (int i = from; i < to; i++)
            {
                if (t[i].IsOp("(")) depth++;
                if (t[i].IsOp(")")) depth--;
                if (depth == 0 && t[i].IsOp(",")) { parts.Add(new()); continue; }
                parts[^1].Add(t[i]);
            }
            return parts;
        }

        static IEnumerable<Node> Children(Node n) => n switch
        {
            Block b => b.Items,
            TryCatch tc => tc.Body.Concat(tc.Catch),
            IfNode f => f.Else == null ? new[] { f.Then } : new[] { f.Then, f.Else },
            _ => Array.Empty<Node>()
        };

        /// <summary>Every node of the tree, depth first.</summary>
        public static IEnumerable<Node> All(IEnumerable<Node> nodes) => nodes.SelectMany(n => new[] { n }.Concat(All(Children(n))));

        /// <summary>Every token of the batch's plain statements, conditions and expressions (to find three-part names).</summary>
        public static IEnumerable<Tok> AllTokens(IEnumerable<Node> nodes) => All(nodes).SelectMany(n => n switch
        {
            Simple s => s.Tokens,
            SetVar v => v.Expr,
            IfNode f => f.Cond,
            Declare d => d.Vars.SelectMany(v => v.Init ?? new List<Tok>()),
            _ => Enumerable.Empty<Tok>()
        });
    }

    /// <summary>An error raised to the client as a TDS ERROR token; Number follows SQL Server's numbers.</summary>
    public sealed class SqlError : Exception
    {
        public int Number { get; }
        public SqlError(int number, string message) : base(message) { Number = number; }
        /// <summary>Compile and name-resolution errors are not caught by TRY ... CATCH at the same level.</summary>
        public bool CatchableByTry => Number is not (102 or 207 or 208 or 137);
        /// <summary>Errors after which SQL Server stops the whole batch rather than just the statement.</summary>
        public bool AbortsBatch => Number is 102 or 207 or 208 or 137 or 245 or 241 or 3902 or 3903;
    }
}
