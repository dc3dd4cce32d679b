// Part of the SQL Server stand-in (not the real server): turns the T-SQL forms that the project's
// own SQL and EF Core's generated SQL use into PostgreSQL, and no others. [brackets] become plain
// identifiers, TOP becomes LIMIT, OUTPUT becomes RETURNING, CONVERT and the T-SQL type names in
// CAST become PostgreSQL's, CROSS APPLY becomes CROSS JOIN LATERAL, FOR XML PATH('') string
// building becomes string_agg, table hints are dropped, INFORMATION_SCHEMA.COLUMNS/TABLES read
// views shaped like SQL Server's, COUNT gives int, SAVE/ROLLBACK TRANSACTION name become
// savepoints, @name parameters become $n and @@ROWCOUNT the last row count.
// ISNULL is renamed COALESCE; GETDATE, STUFF and the text + operator are defined in sql/functions.sql.
using System.Text;

namespace SqlServerStandIn;

/// <summary>One statement of a batch: PostgreSQL text with the T-SQL parameter names behind $1..$n.</summary>
sealed record Statement(string Sql, List<string> Parameters, byte Command);

static class TSqlRewriter
{
    private enum K { Word, Bracket, Str, Num, Var, Sym }
    private readonly record struct Tok(K Kind, string Text)
    {
        public bool Is(string word) => Kind == K.Word && Text.Equals(word, StringComparison.OrdinalIgnoreCase);
        public bool IsSym(string s) => Kind == K.Sym && Text == s;
    }

    private static readonly HashSet<string> Hints = new(StringComparer.OrdinalIgnoreCase)
        { "NOLOCK", "TABLOCK", "TABLOCKX", "UPDLOCK", "ROWLOCK", "HOLDLOCK", "READPAST", "XLOCK", "PAGLOCK", "READUNCOMMITTED", "READCOMMITTED", "SERIALIZABLE" };

    /// <summary>
    /// Splits a batch into statements, each rewritten only when the caller reaches it, so that
    /// @@ROWCOUNT is the count of the statement before. SET options (NOCOUNT, IMPLICIT_TRANSACTIONS,
    /// ...) come back with Command 0 and [name, ON|OFF] as Parameters.
    /// </summary>
    public static IEnumerable<Statement> Rewrite(string batch, Func<int> rowCount)
    {
        var all = Tokenize(batch);
        var start = 0;
        for (var i = 0; i <= all.Count; i++)
        {
            if (i < all.Count && !all[i].IsSym(";"))
            {
                if (all[i].IsSym("(")) i = Match(all, i);
                continue;
            }
            var t = all.GetRange(start, i - start);
            start = i + 1;
            if (t.Count == 0) continue;
            if (t[0].Is("SET") && t.Count > 1 && t[1].Kind == K.Word)
            {
                yield return new Statement("", new List<string> { t[1].Text.ToUpperInvariant(), t[^1].Text.ToUpperInvariant() }, 0);
                continue;
            }
            if (t[0].Is("SAVE") && t.Count > 2) // SAVE TRANSACTION name, as EF Core sends it inside a transaction
            {
                yield return new Statement("SAVEPOINT " + t[2].Text, new List<string>(), 0xC1);
                continue;
            }
            if (t[0].Is("ROLLBACK") && t.Count > 2)
            {
                yield return new Statement("ROLLBACK TO SAVEPOINT " + t[2].Text, new List<string>(), 0xC1);
                continue;
            }
            var w = new Writer(rowCount);
            var sql = w.Level(t, true);
            var verb = t[0].Text.ToUpperInvariant();
            byte command = verb switch { "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0xC1 };
            yield return new Statement(sql, w.Parameters, command);
        }
    }

    /// <summary>Every identifier of the text, by lower case, as first written (for result column names).</summary>
    public static Dictionary<string, string> Names(string batch)
    {
        var names = new Dictionary<string, string>();
        foreach (var t in Tokenize(batch))
            if (t.Kind is K.Word or K.Bracket) names.TryAdd(t.Text.ToLowerInvariant(), t.Text);
        return names;
    }

    private static List<Tok> Tokenize(string s)
    {
        var list = new List<Tok>();
        var i = 0;
        while (i < s.Length)
        {
            var c = s[i];
            var start = i;
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && At(s, i + 1) == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
            if (c == '/' && At(s, i + 1) == '*') { i = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = i < 0 ? s.Length : i + 2; continue; }
            if (c == '\'' || ((c == 'N' || c == 'n') && At(s, i + 1) == '\''))
            {
                if (c != '\'') start = ++i;
                for (i++; i < s.Length; i++)
                    if (s[i] == '\'') { if (At(s, i + 1) == '\'') i++; else break; }
                list.Add(new Tok(K.Str, s[start..Math.Min(++i, s.Length)]));
            }
            else if (c == '[')
            {
                i = s.IndexOf(']', i);
                list.Add(new Tok(K.Bracket, s[(start + 1)..i]));
                i++;
            }
            else if (c == '"')
            {
                i = s.IndexOf('"', i + 1);
                list.Add(new Tok(K.Bracket, s[(start + 1)..i]));
                i++;
            }
            else if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
            {
                for (i++; i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '@' or '$' or '#'); i++) { }
                list.Add(new Tok(c == '@' ? K.Var : K.Word, s[start..i]));
            }
            else if (char.IsDigit(c) || (c == '.' && char.IsDigit(At(s, i + 1))))
            {
                for (i++; i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '.'); i++) { }
                list.Add(new Tok(K.Num, s[start..i]));
            }
            else
            {
                var two = i + 1 < s.Length ? s.Substring(i, 2) : "";
                var len = two is "<=" or ">=" or "<>" or "!=" or "!<" or "!>" ? 2 : 1;
                list.Add(new Tok(K.Sym, s.Substring(i, len)));
                i += len;
            }
        }
        return list;
    }

    private static bool IsForXml(List<Tok> t, int i) => t[i].Is("FOR") && i + 1 < t.Count && t[i + 1].Is("XML");

    private static char At(string s, int i) => i < s.Length ? s[i] : '\0';

    private static int Match(List<Tok> t, int open)
    {
        var depth = 0;
        for (var i = open; i < t.Count; i++)
        {
            if (t[i].IsSym("(")) depth++;
            else if (t[i].IsSym(")") && --depth == 0) return i;
        }
        throw new FormatException("unbalanced parentheses");
    }

    /// <summary>Index of the first token at depth 0 in [from, to) that matches, or -1.</summary>
    private static int Find(List<Tok> t, int from, int to, Func<int, bool> match)
    {
        for (var i = from; i < to; i++)
        {
            if (t[i].IsSym("(")) { i = Match(t, i); continue; }
            if (match(i)) return i;
        }
        return -1;
    }

    private sealed class Writer(Func<int> rowCount)
    {
        public List<string> Parameters { get; } = new();

        /// <summary>Rewrites one parenthesis level; TOP found at this level becomes its LIMIT.</summary>
        public string Level(List<Tok> t, bool statement = false)
        {
            var o = new StringBuilder();
            string? limit = null, returning = null;
            for (var i = 0; i < t.Count; i++)
            {
                var k = t[i];
                var next = i + 1 < t.Count ? t[i + 1] : default;
                if (k.IsSym("("))
                {
                    var j = Match(t, i);
                    var inner = t.GetRange(i + 1, j - i - 1);
                    if (inner.Count > 0 && inner[0].Is("SELECT") && Find(inner, 0, inner.Count, x => IsForXml(inner, x)) >= 0)
                    {
                        Add(o, ForXml(inner));
                        if (j + 2 < t.Count && t[j + 1].IsSym(".") && t[j + 2].Is("value")) j = Match(t, j + 3);
                    }
                    else Add(o, "(" + Level(inner) + ")");
                    i = j;
                }
                else if (k.Is("TOP") && i > 0 && (t[i - 1].Is("SELECT") || t[i - 1].Is("DISTINCT")))
                {
                    if (next.IsSym("(")) { var j = Match(t, i + 1); limit = Level(t.GetRange(i + 2, j - i - 2)); i = j; }
                    else { limit = Level(t.GetRange(i + 1, 1)); i++; }
                }
                else if (k.Is("WITH") && next.IsSym("(") && i + 2 < t.Count && Hints.Contains(t[i + 2].Text))
                    i = Match(t, i + 1);
                else if (k.Is("CROSS") && next.Is("APPLY")) { Add(o, "CROSS JOIN LATERAL"); i++; }
                else if (statement && k.Is("OUTPUT"))
                {
                    var end = Find(t, i + 1, t.Count, x => t[x].Is("VALUES") || t[x].Is("WHERE") || t[x].Is("SELECT") || t[x].Is("FROM") || t[x].Is("DEFAULT") || t[x].Is("INTO"));
                    if (end < 0) end = t.Count;
                    var clause = t.GetRange(i + 1, end - i - 1);
                    for (var x = clause.Count - 2; x >= 0; x--)
                        if ((clause[x].Is("INSERTED") || clause[x].Is("DELETED")) && clause[x + 1].IsSym(".")) clause.RemoveRange(x, 2);
                    returning = Level(clause);
                    i = end - 1;
                }
                else if (k.Is("CONVERT") && next.IsSym("("))
                {
                    var j = Match(t, i + 1);
                    var comma = Find(t, i + 2, j, x => t[x].IsSym(","));
                    var end = Find(t, comma + 1, j, x => t[x].IsSym(","));
                    Add(o, $"CAST({Level(t.GetRange(comma + 1, (end < 0 ? j : end) - comma - 1))} AS {PgType(t.GetRange(i + 2, comma - i - 2))})");
                    i = j;
                }
                else if (k.Is("CAST") && next.IsSym("("))
                {
                    var j = Match(t, i + 1);
                    var a = i + 2;
                    for (var x = Find(t, a, j, y => t[y].Is("AS")); x >= 0; x = Find(t, x + 1, j, y => t[y].Is("AS"))) a = x;
                    Add(o, $"CAST({Level(t.GetRange(i + 2, a - i - 2))} AS {PgType(t.GetRange(a + 1, j - a - 1))})");
                    i = j;
                }
                else if (k.Is("COUNT") && next.IsSym("(") && !(Match(t, i + 1) + 1 < t.Count && t[Match(t, i + 1) + 1].Is("OVER")))
                {
                    var j = Match(t, i + 1); // COUNT is int in SQL Server, bigint in PostgreSQL
                    Add(o, $"CAST(count({Level(t.GetRange(i + 2, j - i - 2))}) AS int)");
                    i = j;
                }
                else if (k.Is("ISNULL")) Add(o, "coalesce");
                else if (k.Is("INFORMATION_SCHEMA") && next.IsSym(".") && i + 2 < t.Count)
                {
                    Add(o, "mssql_" + t[i + 2].Text.ToLowerInvariant());
                    i += 2;
                }
                else if (k.Kind == K.Var)
                {
                    if (k.Text.Equals("@@ROWCOUNT", StringComparison.OrdinalIgnoreCase)) Add(o, rowCount().ToString());
                    else
                    {
                        var n = Parameters.FindIndex(p => p.Equals(k.Text, StringComparison.OrdinalIgnoreCase));
                        if (n < 0) { Parameters.Add(k.Text); n = Parameters.Count - 1; }
                        Add(o, "$" + (n + 1));
                    }
                }
                else if (k.Kind == K.Bracket)
                    Add(o, k.Text.All(ch => char.IsLetterOrDigit(ch) || ch == '_') ? k.Text : "\"" + k.Text.ToLowerInvariant() + "\"");
                else Add(o, k.Text);
            }
            if (limit != null) Add(o, "LIMIT " + limit);
            if (returning != null) Add(o, "RETURNING " + returning);
            return o.ToString();
        }

        /// <summary>
        /// (SELECT expr FROM ... [ORDER BY ...] FOR XML PATH(''), TYPE) read with .value('.', ...)
        /// concatenates expr over the rows: string_agg over a derived table keeps the ORDER BY.
        /// </summary>
        private string ForXml(List<Tok> t)
        {
            var from = Find(t, 1, t.Count, x => t[x].Is("FROM"));
            var forXml = Find(t, 1, t.Count, x => IsForXml(t, x));
            var order = Find(t, 1, forXml, x => t[x].Is("ORDER") && t[x + 1].Is("BY"));
            var tail = order >= 0 ? order : forXml;
            var over = order >= 0 ? "ORDER BY " + Level(t.GetRange(order + 2, forXml - order - 2)) : "";
            return $"(SELECT string_agg(x_.v, '' ORDER BY x_.o) FROM (SELECT {Level(t.GetRange(1, from - 1))} AS v, " +
                   $"ROW_NUMBER() OVER ({over}) AS o {Level(t.GetRange(from, tail - from))}) x_)";
        }

        private static void Add(StringBuilder o, string s)
        {
            if (o.Length > 0 && o[^1] != '.' && s != "." && s != "," && s != ")" && o[^1] != '(') o.Append(' ');
            o.Append(s);
        }
    }

    /// <summary>A T-SQL type name (tokens such as nvarchar ( max )) as PostgreSQL's.</summary>
    private static string PgType(List<Tok> t)
    {
        var name = t[0].Text.ToLowerInvariant();
        var size = string.Concat(t.Skip(1).Select(x => x.Text));
        var max = size.Contains("max", StringComparison.OrdinalIgnoreCase);
        return name switch
        {
            "nvarchar" or "varchar" => max ? "text" : "varchar" + size,
            "nchar" or "char" => "char" + size,
            "ntext" or "text" => "text",
            "datetime" or "datetime2" or "smalldatetime" => "timestamp",
            "datetimeoffset" => "timestamptz",
            "bit" => "boolean",
            "tinyint" => "smallint",
            "float" => "double precision",
            "money" => "numeric(19,4)",
            "uniqueidentifier" => "uuid",
            "varbinary" or "binary" or "image" => "bytea",
            _ => name + size
        };
    }
}
