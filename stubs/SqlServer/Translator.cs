// Stand-in for SQL Server used for tries and tests: translates the T-SQL batches the program
// sends into PostgreSQL commands. Only the constructs listed in README.md ("What it translates") are
// translated; the rest is left to the functions, domains and operators of schema/compat.sql.
using System.Text;

namespace SqlServerStandIn;

enum TokKind { Word, Var, Str, Num, Sym, QId }

readonly record struct Tok(TokKind Kind, string Text, bool Space)
{
    public string Up => Kind == TokKind.Word ? Text.ToUpperInvariant() : null;
    public bool Is(string word) => Kind == TokKind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
    public bool IsSym(string s) => Kind == TokKind.Sym && Text == s;
}

/// <summary>One PostgreSQL command of a translated batch.</summary>
sealed class Step
{
    public string Sql;
    public string[] Names;          // result column names from the query text; null entries come from the catalog
    public bool Hidden;             // runs without sending anything to the client
    public bool Cursors;            // returns refcursor names whose rows are fetched and sent
    public List<string[]> CursorNames;
    public string Scope;            // procedure whose spelling map names its results
}

sealed class Plan
{
    public readonly List<Step> Steps = new();
    public bool Transaction;
}

abstract record Node;
sealed record SqlNode(int From, int To, string Kind) : Node;
sealed record IfNode(int From, int To, Node Then, Node Else) : Node;
sealed record WhileNode(int From, int To, Node Body) : Node;
sealed record BlockNode(List<Node> Items) : Node;
sealed record DeclareNode(List<(string Var, int From, int To, int InitFrom, int InitTo)> Vars) : Node;
sealed record CursorNode(string Name, int From, int To) : Node;
sealed record CursorOpNode(string Op, string Name, List<string> Vars) : Node;
sealed record SetNode(string Var, int From, int To) : Node;
sealed record ReturnNode : Node;
sealed record NopNode : Node;

sealed class Ctx
{
    public Dictionary<string, int> Params;   // sp_executesql parameters: @name -> $n
    public string Missing, Other;            // trigger pseudo-table absent for this event, and its twin
}

sealed class Translator
{
    public const string Template = "mssql_template";

    static readonly HashSet<string> Starts = new()
    {
        "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "ALTER", "DROP", "IF", "ELSE", "WHILE", "BEGIN",
        "DECLARE", "SET", "OPEN", "FETCH", "CLOSE", "DEALLOCATE", "RETURN", "PRINT", "EXEC", "EXECUTE", "TRUNCATE",
    };
    static readonly HashSet<string> ListEnd = new() { "FROM", "INTO", "WHERE", "GROUP", "ORDER", "UNION", "HAVING", "EXCEPT", "INTERSECT" };
    static readonly HashSet<string> NotAlias = new(Starts)
    {
        "WHERE", "JOIN", "INNER", "LEFT", "RIGHT", "FULL", "CROSS", "OUTER", "ON", "GROUP", "ORDER", "UNION", "HAVING",
        "EXCEPT", "INTERSECT", "END", "NULL", "AND", "OR", "NOT", "IS", "THEN", "WHEN", "CASE", "IN", "LIKE", "AS",
    };

    static readonly HashSet<string> Keywords = new(NotAlias)
    {
        "INT", "INTEGER", "BIGINT", "SMALLINT", "TINYINT", "VARCHAR", "NVARCHAR", "CHAR", "NCHAR", "TEXT", "NTEXT", "DATETIME", "MONEY",
        "DECIMAL", "NUMERIC", "FLOAT", "BIT", "IMAGE", "VARBINARY", "MAX", "IDENTITY", "PRIMARY", "KEY", "DEFAULT", "CONSTRAINT",
        "TABLE", "ADD", "COLUMN", "FOREIGN", "REFERENCES", "UNIQUE", "CHECK", "PROCEDURE", "PROC", "TRIGGER", "FOR", "AFTER",
        "COUNT", "SUM", "ISNULL", "GETDATE", "CAST", "TOP", "DISTINCT", "BY", "DESC", "ASC", "EXISTS", "BETWEEN", "OUTPUT",
    };

    readonly List<Tok> t;
    readonly int n;
    int p;
    List<string[]> selects;                          // result SELECTs of the function being built
    Dictionary<string, (int From, int To)> cursors;

    Translator(string sql) { t = Tokenize(sql); n = t.Count; }

    /// <summary>A batch (or the statement of sp_executesql with the names of its parameters).</summary>
    public static Plan Translate(string sql, IList<string> paramNames = null)
    {
        var ctx = new Ctx { Params = new(StringComparer.OrdinalIgnoreCase) };
        for (int i = 0; paramNames != null && i < paramNames.Count; i++) ctx.Params[paramNames[i]] = i + 1;
        return new Translator(sql).Batch(ctx);
    }

    /// <summary>An RPC call of a stored procedure by name; parameters without a name go by position.</summary>
    public static Plan Call(string proc, IList<string> paramNames)
    {
        string name = ProcName(proc);
        var args = paramNames.Select((a, i) => a.Length == 0 ? $"${i + 1}" : $"{Quote(a)} => ${i + 1}");
        var plan = new Plan { Transaction = true };
        plan.Steps.Add(new Step { Sql = $"SELECT * FROM {Quote(name)}({string.Join(", ", args)})", Cursors = true, Scope = name });
        return plan;
    }

    public static string ProcName(string proc)
    {
        var parts = Tokenize(proc).Where(k => k.Kind is TokKind.Word or TokKind.QId).ToList();
        return parts.Count == 0 ? proc : parts[^1].Text.ToLowerInvariant();
    }

    public static string Quote(string name) => "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
    static string Literal(string s) => "'" + s.Replace("'", "''") + "'";

    // ---- tokens ----

    static List<Tok> Tokenize(string s)
    {
        var r = new List<Tok>();
        int i = 0;
        bool space = false;
        while (i < s.Length)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { space = true; i++; continue; }
            if (c == '-' && At(s, i + 1) == '-') { while (i < s.Length && s[i] != '\n') i++; space = true; continue; }
            if (c == '/' && At(s, i + 1) == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? s.Length : e + 2; space = true; continue; }
            if ((c == 'N' || c == 'n') && At(s, i + 1) == '\'') c = s[++i];
            int start = i;
            TokKind kind;
            if (c == '\'') { i = Close(s, i, '\''); kind = TokKind.Str; }
            else if (c == '[') { i = Close(s, i, ']'); kind = TokKind.QId; }
            else if (c == '"') { i = Close(s, i, '"'); kind = TokKind.QId; }
            else if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
            {
                i++;
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '#' or '$' or '@')) i++;
                kind = c == '@' ? TokKind.Var : TokKind.Word;
            }
            else if (c == '0' && At(s, i + 1) is 'x' or 'X')
            {
                for (i += 2; i < s.Length && Uri.IsHexDigit(s[i]); i++) { }
                kind = TokKind.Num;
            }
            else if (char.IsDigit(c) || (c == '.' && char.IsDigit(At(s, i + 1))))
            {
                while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < s.Length && s[i] is 'e' or 'E' && (char.IsDigit(At(s, i + 1)) || (At(s, i + 1) is '+' or '-' && char.IsDigit(At(s, i + 2))))) { i += 2; while (i < s.Length && char.IsDigit(s[i])) i++; }
                kind = TokKind.Num;
            }
            else
            {
                string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
                i += two is "<>" or "<=" or ">=" or "!=" or "::" or "||" or "!<" or "!>" ? 2 : 1;
                kind = TokKind.Sym;
            }
            string text = s[start..i];
            if (kind == TokKind.QId) text = text[1..^1].Replace(c == '[' ? "]]" : "\"\"", c == '[' ? "]" : "\"");
            r.Add(new Tok(kind, text, space));
            space = false;
        }
        return r;
    }

    static char At(string s, int i) => i < s.Length ? s[i] : '\0';

    static int Close(string s, int i, char q)
    {
        for (i++; i < s.Length; i++)
            if (s[i] == q) { if (At(s, i + 1) != q) return i + 1; i++; }
        return i;
    }

    bool W(int i, string word) => i < n && t[i].Is(word);
    bool S(int i, string sym) => i < n && t[i].IsSym(sym);
    string Up(int i) => i >= 0 && i < n ? t[i].Up : null;

    int Match(int open)
    {
        for (int i = open, depth = 0; i < n; i++)
            if (t[i].IsSym("(")) depth++;
            else if (t[i].IsSym(")") && --depth == 0) return i;
        throw Syntax(open);
    }

    Exception Syntax(int i) => new NotSupportedException($"Incorrect syntax near '{(i < n ? t[i].Text : "end of batch")}'.");

    // ---- statements ----

    /// <summary>Where the statement that goes on at i ends: the next statement start, ';', or a closing parenthesis.</summary>
    int End(int i, string kind)
    {
        int depth = 0, cases = 0;
        bool selected = false, set = false;
        for (; i < n; i++)
        {
            var k = t[i];
            if (k.IsSym("(")) { depth++; continue; }
            if (k.IsSym(")")) { if (--depth < 0) return i; continue; }
            if (depth > 0) continue;
            if (k.IsSym(";")) return i;
            if (k.Kind != TokKind.Word) continue;
            string u = k.Up, prev = Up(i - 1);
            if (u == "CASE") { cases++; continue; }
            if (u == "END") { if (cases-- == 0) return i; continue; }
            if (u == "VALUES") selected = true;
            if (cases > 0 || !Starts.Contains(u)) continue;
            bool goesOn = u switch
            {
                "SELECT" => prev is "UNION" or "ALL" or "EXCEPT" or "INTERSECT" || (kind == "INSERT" && !selected),
                "SET" => kind == "UPDATE" && !set,
                "INSERT" or "DELETE" => prev == "ON",
                "UPDATE" => prev == "ON" || S(i + 1, "("),
                "IF" => prev is "TABLE" or "PROCEDURE" or "PROC" or "TRIGGER" or "VIEW" or "DATABASE" or "FUNCTION",
                "DROP" => kind == "ALTER",
                _ => false,
            };
            if (!goesOn) return i;
            selected |= u == "SELECT";
            set |= u == "SET";
        }
        return n;
    }

    Node Statement()
    {
        string w = Up(p);
        int start = p;
        switch (w)
        {
            case "BEGIN":
                p++;
                // BEGIN TRAN opens no transaction here, while SQL Server starts one and raises
                // @@TRANCOUNT.
                if (W(p, "TRAN") || W(p, "TRANSACTION")) { p++; return new NopNode(); }
                var items = new List<Node>();
                while (p < n && !W(p, "END")) { items.Add(Next()); }
                p++;
                return new BlockNode(items);
            case "IF":
            {
                int condFrom = ++p;
                p = End(condFrom, "IF");
                int condTo = p;
                var then = Next();
                if (S(p, ";") && W(p + 1, "ELSE")) p++;
                Node other = null;
                if (W(p, "ELSE")) { p++; other = Next(); }
                return new IfNode(condFrom, condTo, then, other);
            }
            case "WHILE":
            {
                int condFrom = ++p;
                p = End(condFrom, "WHILE");
                int condTo = p;
                return new WhileNode(condFrom, condTo, Next());
            }
            case "DECLARE":
                if (W(p + 2, "CURSOR"))
                {
                    string name = t[p + 1].Text;
                    int f = p + 3;
                    while (f < n && !W(f, "FOR")) f++;
                    p = End(f + 2, "SELECT");
                    return new CursorNode(name, f + 1, p);
                }
                else
                {
                    int e = End(p + 1, "DECLARE");
                    var vars = new List<(string, int, int, int, int)>();
                    foreach (var (a, b) in Split(p + 1, e))
                    {
                        int ts = W(a + 1, "AS") ? a + 2 : a + 1, eq = ts;
                        while (eq < b && !S(eq, "=")) eq++;
                        vars.Add((t[a].Text, ts, eq, eq < b ? eq + 1 : -1, b));
                    }
                    p = e;
                    return new DeclareNode(vars);
                }
            case "SET":
                if (p + 2 < n && t[p + 1].Kind == TokKind.Var && S(p + 2, "="))
                {
                    string v = t[p + 1].Text;
                    p = End(p + 3, "SET");
                    return new SetNode(v, start + 3, p);
                }
                // SET options such as NOCOUNT are dropped without effect, while SQL Server applies
                // them to the session.
                p = End(p + 1, "SET");
                return new NopNode();
            // DEALLOCATE has no case in Emit and does nothing, while SQL Server releases the
            // cursor.
            case "OPEN" or "CLOSE" or "DEALLOCATE":
                p += 2;
                return new CursorOpNode(w, t[p - 1].Text, null);
            case "FETCH":
            {
                p = End(p + 1, "FETCH");
                int f = start;
                while (f < p && !W(f, "FROM")) f++;
                var vars = t.Skip(f).Take(p - f).Where(k => k.Kind == TokKind.Var).Select(k => k.Text).ToList();
                return new CursorOpNode(w, t[f + 1].Text, vars);
            }
            case "RETURN":
                p++;
                // The return value is skipped, so the caller gets no return status, unlike SQL
                // Server.
                if (p < n && t[p].Kind is TokKind.Num or TokKind.Var) p++;
                return new ReturnNode();
            case "PRINT":
                // PRINT sends nothing, while SQL Server sends its text to the client as an
                // informational message.
                p = End(p + 1, w);
                return new NopNode();
            case "CREATE" or "ALTER" when Up(p + 1) is "TRIGGER" or "PROCEDURE" or "PROC" or "FUNCTION" or "VIEW":
                p = n;
                return new SqlNode(start, n, w + " " + Up(start + 1));
            default:
                if (w == null) throw Syntax(p);
                p = End(p + 1, w);
                return new SqlNode(start, p, w);
        }
    }

    Node Next()
    {
        int start = p;
        var node = Statement();
        if (p == start) throw Syntax(p);
        while (S(p, ";") && !W(p + 1, "ELSE")) p++;
        return node;
    }

    List<Node> Statements(int to)
    {
        var nodes = new List<Node>();
        while (S(p, ";")) p++;
        while (p < to) nodes.Add(Next());
        return nodes;
    }

    /// <summary>Parts of [from, to) between commas outside parentheses.</summary>
    List<(int A, int B)> Split(int from, int to)
    {
        var r = new List<(int, int)>();
        int depth = 0, a = from;
        for (int i = from; i < to; i++)
            if (t[i].IsSym("(")) depth++;
            else if (t[i].IsSym(")")) depth--;
            else if (depth == 0 && t[i].IsSym(",")) { r.Add((a, i)); a = i + 1; }
        if (a < to) r.Add((a, to));
        return r;
    }

    /// <summary>The items of the select list of the SELECT at 'from', and where the list ends.</summary>
    List<(int A, int B)> SelectItems(int from, int to, out int end)
    {
        int i = from + 1;
        if (W(i, "DISTINCT") || W(i, "ALL")) i++;
        if (W(i, "TOP")) i = S(i + 1, "(") ? Match(i + 1) + 1 : i + 2;
        int depth = 0;
        for (end = i; end < to; end++)
        {
            if (t[end].IsSym("(")) depth++;
            else if (t[end].IsSym(")")) depth--;
            else if (depth == 0 && t[end].Kind == TokKind.Word && ListEnd.Contains(t[end].Up)) break;
        }
        return Split(i, end);
    }

    /// <summary>The result column names SQL Server gives a SELECT: alias, column name, or "" for an expression; null for '*'.</summary>
    string[] SelectNames(int from, int to)
    {
        if (!W(from, "SELECT")) return null;
        return SelectItems(from, to, out _).Select(x => ItemName(x.A, x.B)).ToArray();
    }

    string ItemName(int a, int b)
    {
        var last = t[b - 1];
        if (last.IsSym("*")) return null;
        if (b - a >= 2 && t[b - 2].Is("AS")) return last.Kind == TokKind.Str ? Unquote(last.Text) : last.Text;
        bool column = (b - a) % 2 == 1;
        for (int j = a; j < b && column; j++)
            column = (j - a) % 2 == 0 ? t[j].Kind is TokKind.Word or TokKind.QId : t[j].IsSym(".");
        if (column) return last.Text;
        if (b - a < 2) return "";
        var prev = t[b - 2];
        bool alias = (last.Kind == TokKind.QId || (last.Kind == TokKind.Word && !NotAlias.Contains(last.Up)))
            && (prev.IsSym(")") || prev.Kind is TokKind.Num or TokKind.Str or TokKind.QId || (prev.Kind == TokKind.Word && !NotAlias.Contains(prev.Up)));
        return alias ? last.Text : "";
    }

    static string Unquote(string literal) => literal[1..^1].Replace("''", "'");

    // ---- expressions ----

    /// <summary>Tokens [from, to) in PostgreSQL.</summary>
    string Expr(int from, int to, Ctx ctx)
    {
        var sb = new StringBuilder();
        var suffix = new List<string> { null };   // per parenthesis depth: text after its ')'
        var limit = new List<string> { null };    // per depth: LIMIT of a TOP in that SELECT
        string nextSuffix = null;
        for (int i = from; i < to; i++)
        {
            var k = t[i];
            string s = k.Text;
            switch (k.Kind)
            {
                case TokKind.QId:
                    s = Quote(k.Text);
                    break;
                case TokKind.Str when W(i - 1, "AS"):
                    s = Quote(Unquote(k.Text));
                    break;
                case TokKind.Num when s.Length > 1 && s[1] is 'x' or 'X':
                    s = $"'\\x{s[2..]}'::bytea";
                    break;
                case TokKind.Var:
                    s = ctx.Params != null && ctx.Params.TryGetValue(k.Text, out int pn) ? "$" + pn : Quote(k.Text);
                    break;
                case TokKind.Sym when s == "(":
                    suffix.Add(nextSuffix);
                    limit.Add(null);
                    nextSuffix = null;
                    break;
                case TokKind.Sym when s == ")" && suffix.Count > 1:
                    if (limit[^1] != null) sb.Append(" LIMIT ").Append(limit[^1]);
                    s = ")" + suffix[^1];
                    suffix.RemoveAt(suffix.Count - 1);
                    limit.RemoveAt(limit.Count - 1);
                    break;
                case TokKind.Word:
                    switch (k.Up)
                    {
                        case "LIKE":
                            s = "ILIKE";
                            break;
                        case "COUNT" when S(i + 1, "("):
                            nextSuffix = "::int4";
                            break;
                        case "TOP" when Up(i - 1) is "SELECT" or "DISTINCT" or "ALL":
                            if (S(i + 1, "(")) { int m = Match(i + 1); limit[^1] = Expr(i + 2, m, ctx); i = m; }
                            else limit[^1] = t[++i].Text;
                            continue;
                        case "INSERT" when !W(i + 1, "INTO"):
                            s = "INSERT INTO";
                            break;
                        case "IDENTITY":
                            s = "GENERATED BY DEFAULT AS IDENTITY";
                            if (S(i + 1, "("))
                            {
                                int m = Match(i + 1);
                                var seed = Split(i + 2, m).Select(x => Expr(x.A, x.B, ctx)).ToList();
                                s += $" (START WITH {seed[0]} INCREMENT BY {(seed.Count > 1 ? seed[1] : "1")})";
                                i = m;
                            }
                            break;
                        case "BIT":
                            s = "boolean";
                            break;
                        case "TINYINT":
                            s = "smallint";
                            break;
                        case "NVARCHAR" or "VARCHAR" or "NCHAR" or "CHAR" or "VARBINARY" or "BINARY":
                            bool binary = k.Up.Contains("BINARY");
                            if (S(i + 1, "(") && W(i + 2, "MAX")) { s = binary ? "bytea" : "text"; i += 3; }
                            else if (binary) { s = "bytea"; if (S(i + 1, "(")) i = Match(i + 1); }
                            else if (k.Up[0] == 'N') s = s[1..];
                            break;
                        case "INFORMATION_SCHEMA" when S(i + 1, "."):
                            s = "mssql_" + t[i + 2].Text.ToLowerInvariant();
                            i += 2;
                            break;
                        case "DBO" when S(i + 1, "."):
                            i++;
                            continue;
                        case "CLUSTERED" or "NONCLUSTERED":
                            continue;
                        case "UPDATE" when S(i + 1, "("):
                            s = "true";   // UPDATE(column) in a trigger: statement triggers cannot tell
                            i = Match(i + 1);
                            break;
                        default:
                            if (ctx.Missing != null && k.Text.Equals(ctx.Missing, StringComparison.OrdinalIgnoreCase) && !S(i - 1, ".") && !S(i + 1, "."))
                            {
                                s = $"(SELECT * FROM {ctx.Other} WHERE false)";
                                bool aliased = i + 1 < to && (t[i + 1].Kind == TokKind.QId || (t[i + 1].Kind == TokKind.Word && (!NotAlias.Contains(t[i + 1].Up) || W(i + 1, "AS"))));
                                if (!aliased) s += " AS " + ctx.Missing;
                            }
                            break;
                    }
                    break;
            }
            if (k.Space && sb.Length > 0) sb.Append(' ');
            sb.Append(s);
        }
        if (limit[0] != null) sb.Append(" LIMIT ").Append(limit[0]);
        return sb.ToString();
    }

    // ---- batches ----

    Plan Batch(Ctx ctx)
    {
        var nodes = Statements(n);
        var plan = new Plan();
        if (nodes.All(x => x is NopNode || (x is SqlNode s && !IsAssignment(s))))
        {
            foreach (SqlNode s in nodes.OfType<SqlNode>()) Steps(plan, s, ctx);
        }
        else
        {
            selects = new();
            cursors = new(StringComparer.OrdinalIgnoreCase);
            string body = Function(nodes, ctx, null);
            plan.Steps.Add(new Step { Sql = "CREATE OR REPLACE FUNCTION pg_temp.mssql_batch() RETURNS SETOF refcursor LANGUAGE plpgsql AS " + body, Hidden = true });
            plan.Steps.Add(new Step { Sql = "SELECT * FROM pg_temp.mssql_batch()", Cursors = true, CursorNames = selects });
            plan.Transaction = true;
        }
        var ddl = Flatten(nodes).OfType<SqlNode>().Where(s => s.Kind is "CREATE" or "ALTER" && !W(s.From + 1, "DATABASE")).ToList();
        if (ddl.Count > 0) plan.Steps.Add(Spellings("", ddl.SelectMany(s => t.Skip(s.From).Take(s.To - s.From))));
        return plan;
    }

    static IEnumerable<Node> Flatten(IEnumerable<Node> nodes) => nodes.SelectMany(x => x switch
    {
        IfNode f => Flatten(new[] { f.Then, f.Else }.Where(y => y != null)),
        WhileNode w => Flatten(new[] { w.Body }),
        BlockNode b => Flatten(b.Items),
        _ => new[] { x },
    });

    /// <summary>Remembers the spelling of mixed-case names (PostgreSQL folds them) for result column names.</summary>
    static Step Spellings(string scope, IEnumerable<Tok> toks)
    {
        var names = toks.Where(k => (k.Kind == TokKind.QId || (k.Kind == TokKind.Word && !Keywords.Contains(k.Up))) && k.Text != k.Text.ToLowerInvariant()).Select(k => Literal(k.Text)).Distinct().ToList();
        return new Step { Sql = $"SELECT mssql_name({Literal(scope)}, ARRAY[{string.Join(",", names)}]::text[])", Hidden = true };
    }

    void Steps(Plan plan, SqlNode s, Ctx ctx)
    {
        string what = Up(s.From + 1);
        int at = s.From + 2;
        string name = at < s.To ? NameAt(ref at) : null;
        switch (s.Kind)
        {
            case "CREATE TRIGGER": Trigger(plan, s); return;
            case "CREATE PROCEDURE" or "CREATE PROC": Procedure(plan, s); return;
            case "CREATE" when what == "DATABASE":
                plan.Steps.Add(new Step { Sql = $"CREATE DATABASE {Quote(name)} TEMPLATE {Template}" });
                return;
            case "DROP" when what == "DATABASE":
                // WITH (FORCE) drops the database even while others are connected, where SQL
                // Server refuses to drop a database in use.
                plan.Steps.Add(new Step { Sql = $"DROP DATABASE {Quote(name)} WITH (FORCE)" });
                return;
            case "DROP" when what == "TRIGGER":
                plan.Steps.Add(new Step { Sql = $"SELECT mssql_drop_trigger({Literal(name)})", Hidden = true });
                return;
            case "DROP" when what is "PROCEDURE" or "PROC":
                plan.Steps.Add(new Step { Sql = $"DROP FUNCTION {Quote(name)}" });
                return;
        }
        plan.Steps.Add(new Step { Sql = Expr(s.From, s.To, ctx), Names = s.Kind == "SELECT" ? SelectNames(s.From, s.To) : null });
    }

    bool IsAssignment(SqlNode s) => s.Kind == "SELECT" && SelectItems(s.From, s.To, out _) is var items
        && items.Count > 0 && t[items[0].A].Kind == TokKind.Var && S(items[0].A + 1, "=");

    /// <summary>The name at i ([dbo.]name), advancing i past it.</summary>
    string NameAt(ref int i)
    {
        if (t[i].Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && S(i + 1, ".")) i += 2;
        return t[i++].Text;
    }

    void Trigger(Plan plan, SqlNode s)
    {
        int i = s.From + 2;
        string name = NameAt(ref i);
        if (!W(i++, "ON")) throw Syntax(i - 1);
        string table = NameAt(ref i);
        if (!W(i, "FOR") && !W(i, "AFTER")) throw new NotSupportedException("Only FOR/AFTER triggers are supported.");
        var events = new List<string>();
        for (i++; i < n && !W(i, "AS"); i++)
            if (t[i].Up is "INSERT" or "UPDATE" or "DELETE") events.Add(t[i].Up);
        p = i + 1;
        var nodes = Statements(s.To);
        for (int e = 0; e < events.Count; e++)
        {
            string ev = events[e], fn = Quote(name + (e == 0 ? "" : "$" + ev));
            var ctx = new Ctx
            {
                Missing = ev == "INSERT" ? "deleted" : ev == "DELETE" ? "inserted" : null,
                Other = ev == "INSERT" ? "inserted" : "deleted",
            };
            selects = new();
            cursors = new(StringComparer.OrdinalIgnoreCase);
            string body = Function(nodes, ctx, ctx.Other);
            string refs = ev switch { "INSERT" => "NEW TABLE AS inserted", "DELETE" => "OLD TABLE AS deleted", _ => "NEW TABLE AS inserted OLD TABLE AS deleted" };
            plan.Steps.Add(new Step { Sql = $"CREATE OR REPLACE FUNCTION {fn}() RETURNS trigger LANGUAGE plpgsql AS {body}", Hidden = true });
            plan.Steps.Add(new Step { Sql = $"CREATE TRIGGER {fn} AFTER {ev} ON {Quote(table)} REFERENCING {refs} FOR EACH STATEMENT EXECUTE FUNCTION {fn}()", Hidden = true });
        }
        plan.Steps.Add(Spellings("", new[] { new Tok(TokKind.Word, name, false) }));
        plan.Transaction = true;
    }

    void Procedure(Plan plan, SqlNode s)
    {
        int i = s.From + 2;
        string name = NameAt(ref i);
        int body = i;
        while (body < n && !(W(body, "AS") && t[body - 1].Kind != TokKind.Var)) body = S(body, "(") ? Match(body) + 1 : body + 1;
        int from = i, to = body;
        if (S(from, "(") && S(to - 1, ")")) { from++; to--; }
        var ctx = new Ctx();
        var pars = new List<string>();
        foreach (var (a, b) in Split(from, to))
        {
            int ts = W(a + 1, "AS") ? a + 2 : a + 1, te = ts;
            while (te < b && !S(te, "=") && t[te].Up is not ("OUTPUT" or "OUT" or "READONLY")) te++;
            int de = te + 1;
            while (de < b && t[de].Up is not ("OUTPUT" or "OUT" or "READONLY")) de++;
            // OUTPUT and READONLY are dropped, so an OUTPUT parameter passes no value back, unlike
            // SQL Server.
            pars.Add($"{Quote(t[a].Text)} {Expr(ts, te, ctx)} DEFAULT {(S(te, "=") ? Expr(te + 1, de, ctx) : "NULL")}");
        }
        p = body + 1;
        selects = new();
        cursors = new(StringComparer.OrdinalIgnoreCase);
        string fn = Function(Statements(s.To), ctx, null);
        plan.Steps.Add(new Step { Sql = $"CREATE FUNCTION {Quote(name)}({string.Join(", ", pars)}) RETURNS SETOF refcursor LANGUAGE plpgsql AS {fn}", Hidden = true });
        plan.Steps.Add(Spellings("", new[] { new Tok(TokKind.Word, name, false) }));
        plan.Steps.Add(Spellings(name.ToLowerInvariant(), t.Skip(body + 1).Take(s.To - body - 1)));
        plan.Transaction = true;
    }

    // ---- plpgsql bodies ----

    /// <summary>A plpgsql body (dollar-quoted) for the statements; rows names the pseudo-table that sets @@ROWCOUNT in a trigger.</summary>
    string Function(List<Node> nodes, Ctx ctx, string rows)
    {
        var decl = new StringBuilder("DECLARE \"@@fetch_status\" int := -1; \"@@rowcount\" int := 0; \"@@n\" int := 0; \"@@c\" refcursor; ");
        var body = new StringBuilder("BEGIN ");
        if (rows != null) body.Append($"SELECT count(*) INTO \"@@rowcount\" FROM {rows}; ");
        foreach (var node in nodes) Emit(node, ctx, decl, body, rows != null);
        body.Append(rows != null ? "RETURN NULL; END" : "RETURN; END");
        return "$mssql$ " + decl + body + " $mssql$";
    }

    static string CursorVar(string name) => Quote("@@crs_" + name);

    void Emit(Node node, Ctx ctx, StringBuilder decl, StringBuilder body, bool trigger)
    {
        switch (node)
        {
            case SqlNode s when IsAssignment(s):
            {
                var items = SelectItems(s.From, s.To, out int end);
                body.Append("SELECT ").Append(string.Join(", ", items.Select(x => Expr(x.A + 2, x.B, ctx))))
                    .Append(" INTO ").Append(string.Join(", ", items.Select(x => Quote(t[x.A].Text))))
                    .Append(' ').Append(Expr(end, s.To, ctx)).Append("; ");
                break;
            }
            case SqlNode s when s.Kind == "SELECT":
                if (trigger) break;   // a result set from a trigger goes nowhere
                int k = selects.Count;
                selects.Add(SelectNames(s.From, s.To));
                body.Append($"\"@@n\" := \"@@n\" + 1; \"@@c\" := 'mssql_{k}_' || \"@@n\"; OPEN \"@@c\" FOR {Expr(s.From, s.To, ctx)}; RETURN NEXT \"@@c\"; ");
                break;
            case SqlNode s when s.Kind.StartsWith("CREATE ") || s.Kind.StartsWith("ALTER "):
                throw new NotSupportedException($"{s.Kind} must be the only statement of its batch.");
            case SqlNode s:
                body.Append(Expr(s.From, s.To, ctx)).Append("; ");
                if (s.Kind is "INSERT" or "UPDATE" or "DELETE") body.Append("GET DIAGNOSTICS \"@@rowcount\" = ROW_COUNT; ");
                break;
            case IfNode f:
                body.Append("IF ").Append(Expr(f.From, f.To, ctx)).Append(" THEN ");
                Emit(f.Then, ctx, decl, body, trigger);
                if (f.Else != null) { body.Append("ELSE "); Emit(f.Else, ctx, decl, body, trigger); }
                body.Append("END IF; ");
                break;
            case WhileNode w:
                body.Append("WHILE ").Append(Expr(w.From, w.To, ctx)).Append(" LOOP ");
                Emit(w.Body, ctx, decl, body, trigger);
                body.Append("END LOOP; ");
                break;
            case BlockNode b:
                foreach (var item in b.Items) Emit(item, ctx, decl, body, trigger);
                break;
            case DeclareNode d:
                foreach (var v in d.Vars)
                {
                    decl.Append($"{Quote(v.Var)} {Expr(v.From, v.To, ctx)}; ");
                    if (v.InitFrom >= 0) body.Append($"{Quote(v.Var)} := {Expr(v.InitFrom, v.InitTo, ctx)}; ");
                }
                break;
            case CursorNode c:
                decl.Append($"{CursorVar(c.Name)} refcursor; ");
                cursors[c.Name] = (c.From, c.To);
                break;
            case CursorOpNode { Op: "OPEN" } o:
                var (from, to) = cursors.TryGetValue(o.Name, out var q) ? q : throw new NotSupportedException($"A cursor with the name '{o.Name}' does not exist.");
                body.Append($"OPEN {CursorVar(o.Name)} FOR {Expr(from, to, ctx)}; ");
                break;
            case CursorOpNode { Op: "FETCH" } o:
                // Every FETCH reads the next row whatever direction it names; SQL Server honors
                // PRIOR, FIRST, LAST and the rest on a scroll cursor.
                body.Append($"FETCH NEXT FROM {CursorVar(o.Name)} INTO {string.Join(", ", o.Vars.Select(Quote))}; \"@@fetch_status\" := CASE WHEN FOUND THEN 0 ELSE -1 END; ");
                break;
            case CursorOpNode { Op: "CLOSE" } o:
                body.Append($"CLOSE {CursorVar(o.Name)}; ");
                break;
            case SetNode v:
                body.Append($"{Quote(v.Var)} := {Expr(v.From, v.To, ctx)}; ");
                break;
            case ReturnNode:
                body.Append(trigger ? "RETURN NULL; " : "RETURN; ");
                break;
        }
    }
}
