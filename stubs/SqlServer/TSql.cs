// Stand-in for SQL Server: the T-SQL the code sends, cut into statements and turned into SQLite where they differ.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>One statement; an IF statement has its condition and the statement it guards instead.</summary>
    class Statement
    {
        public List<string> Tokens, Condition;
        public Statement Then;
    }

    static class TSql
    {
        static readonly Regex TokenPattern = new Regex(
            @"\s+|--[^\n]*|/\*.*?\*/|N?'(?:[^']|'')*'|\[(?:[^\]]|\]\])*\]|""[^""]*""|@@?\w+|\d+(?:\.\d*)?(?:[eE][-+]?\d+)?|[\w#$]+|<>|!=|<=|>=|.",
            RegexOptions.Singleline);
        static readonly Regex DateLiteral = new Regex(@"^'\d{4}-\d\d-\d\d([ T]\d\d:\d\d(:\d\d(\.\d+)?)?)?'$");
        static readonly string[] Starters = { "SELECT", "INSERT", "UPDATE", "DELETE", "TRUNCATE", "CREATE", "DROP", "SET", "IF" };

        public static string Up(string token) { return token.ToUpperInvariant(); }

        public static string At(List<string> t, int i) { return i >= 0 && i < t.Count ? t[i] : ""; }

        /// <summary>A name without its [brackets] or "quotes".</summary>
        public static string Name(string token) { return token.Trim('[', ']', '"'); }

        public static List<string> Tokenize(string sql)
        {
            // Literals lose their N prefix here, so TypeOf types N'...' as varchar, where SQL
            // Server types it nvarchar.
            return TokenPattern.Matches(sql).Cast<Match>().Select(m => m.Value)
                .Where(t => !char.IsWhiteSpace(t[0]) && !t.StartsWith("--") && !t.StartsWith("/*"))
                .Select(t => t.StartsWith("N'") ? t.Substring(1) : t).ToList();
        }

        /// <summary>The index of the ")" that closes the "(" at open.</summary>
        public static int Close(List<string> t, int open)
        {
            for (int i = open, depth = 0; i < t.Count; i++)
                if (t[i] == "(") depth++;
                else if (t[i] == ")" && --depth == 0) return i;
            return t.Count - 1;
        }

        /// <summary>T-SQL needs no semicolons: a statement ends where the next one's keyword stands outside brackets.
        /// CREATE PROCEDURE and CREATE VIEW take the rest of the batch, as in T-SQL.</summary>
        public static List<Statement> Split(List<string> t)
        {
            var list = new List<Statement>();
            for (int i = 0; i < t.Count; )
                if (t[i] == ";") i++;
                else list.Add(Next(t, ref i));
            return list;
        }

        static Statement Next(List<string> t, ref int i)
        {
            int start = i;
            string first = Up(t[i]);
            if (first == "IF")
            {
                i = End(t, i + 1, first);
                var guard = new Statement { Tokens = t.GetRange(start, 1), Condition = t.GetRange(start + 1, i - start - 1) };
                if (i < t.Count) guard.Then = Next(t, ref i);
                return guard;
            }
            bool whole = first == "CREATE" && new[] { "PROC", "PROCEDURE", "VIEW" }.Contains(Up(At(t, i + 1)));
            i = whole ? t.Count : End(t, i + 1, first);
            return new Statement { Tokens = t.GetRange(start, i - start) };
        }

        static int End(List<string> t, int j, string first)
        {
            bool select = false, set = false, values = false;
            for (int depth = 0; j < t.Count; j++)
            {
                string w = Up(t[j]);
                if (w == "(") depth++;
                else if (w == ")") depth--;
                if (depth != 0) continue;
                if (w == ";") return j;
                if (w == "VALUES") values = true;
                if (!Starters.Contains(w)) continue;
                string before = Up(t[j - 1]);
                if (w == "SELECT" && (before == "UNION" || before == "ALL")) continue;
                if (w == "SELECT" && first == "INSERT" && !values && !select) { select = true; continue; }
                if (w == "SET" && first == "UPDATE" && !set) { set = true; continue; }
                return j;
            }
            return j;
        }

        /// <summary>The statement in SQLite's words. schemaOf gives the SQLite schema of a database named in
        /// db..table or db.dbo.table ("main" for the current one, else the attached one).</summary>
        public static List<string> Translate(List<string> statement, Func<string, string> schemaOf)
        {
            var t = Rewrite(new List<string>(statement));
            var o = new List<string>();
            for (int i = 0; i < t.Count; i++)
            {
                string w = Up(t[i]), next = At(t, i + 1);
                bool dbo = Up(Name(At(t, i + 2))) == "DBO" && At(t, i + 3) == ".";
                // The NOLOCK hint is dropped, so reads keep SQLite's own isolation instead of the
                // uncommitted reads SQL Server allows under NOLOCK.
                if (w == "(" && Up(next) == "NOLOCK")
                {
                    if (Up(At(o, o.Count - 1)) == "WITH") o.RemoveAt(o.Count - 1);
                    i += 2;
                }
                else if (next == "." && (At(t, i + 2) == "." || dbo))
                {
                    o.Add(schemaOf(Name(t[i]))); o.Add(".");
                    i += dbo ? 3 : 2;
                }
                else if (Up(Name(t[i])) == "DBO" && next == ".") i++;
                else if (w == "INFORMATION_SCHEMA" && next == ".")
                {
                    o.Add("information_schema_" + Name(At(t, i + 2)).ToLowerInvariant());
                    i += 2;
                }
                else if (w == "@@IDENTITY") o.Add("last_insert_rowid()");
                else if (w.StartsWith("@")) o.Add(t[i].ToLowerInvariant());
                else if (w == "IDENTITY" && next == "(")
                {
                    // The identity column becomes SQLite's rowid: numbered from 1 again once the table is emptied.
                    o[o.Count - 1] = "INTEGER"; o.Add("PRIMARY"); o.Add("KEY");
                    // The seed and increment inside IDENTITY(...) are skipped, so numbering starts
                    // at 1 and steps by 1 whatever is declared, while SQL Server honours both.
                    i = Close(t, i + 1);
                    if (Up(At(t, i + 1)) == "PRIMARY") i += 2;
                }
                else if (DateLiteral.IsMatch(t[i])) o.Add("'" + Types.Canonical(DateTime.Parse(t[i].Trim('\''), CultureInfo.InvariantCulture)) + "'");
                else o.Add(t[i]);
            }
            return o;
        }

        /// <summary>Functions and TOP that SQLite writes differently.</summary>
        static List<string> Rewrite(List<string> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                string w = Up(t[i]);
                if (w == "TOP")
                {
                    bool paren = At(t, i + 1) == "(";
                    string n = At(t, paren ? i + 2 : i + 1);
                    t.RemoveRange(i, paren ? 4 : 2);
                    int end = i;
                    for (int depth = 0; end < t.Count && (t[end] != ")" || depth-- > 0); end++)
                        if (t[end] == "(") depth++;
                    t.InsertRange(end, new[] { "LIMIT", n });
                }
                if (At(t, i + 1) != "(") continue;
                int close = Close(t, i + 1);
                List<string> args = t.GetRange(i + 2, close - i - 2);
                switch (w)
                {
                    case "YEAR": case "MONTH": case "DAY":
                        Replace(t, i, close, new[] { "CAST", "(", "strftime", "(", w == "YEAR" ? "'%Y'" : w == "MONTH" ? "'%m'" : "'%d'", "," }, args, ")", "AS", "INTEGER", ")");
                        break;
                    case "LEN": Replace(t, i, close, new[] { "LENGTH", "(", "RTRIM", "(" }, args, ")", ")"); break;
                    case "ISNULL": t[i] = "IFNULL"; break;
                    case "GETDATE": Replace(t, i, close, new[] { "'" + Types.Canonical(DateTime.Now) + "'" }, new List<string>()); break;
                    case "CONVERT":
                        // The style argument of CONVERT is found only to be dropped: the value is
                        // just cast, while SQL Server uses the style to choose the text format of
                        // dates and numbers.
                        int comma = Comma(t, i + 2, close), style = Comma(t, comma + 1, close);
                        Replace(t, i, close, new[] { "CAST", "(" }, t.GetRange(comma + 1, style - comma - 1), "AS", Types.SqliteType(t[i + 2]), ")");
                        break;
                    case "CAST":
                        int a = args.FindLastIndex(x => Up(x) == "AS");
                        Replace(t, i, close, new[] { "CAST", "(" }, args.GetRange(0, a), "AS", Types.SqliteType(args[a + 1]), ")");
                        break;
                }
            }
            return t;
        }

        static void Replace(List<string> t, int from, int to, string[] before, List<string> middle, params string[] after)
        {
            t.RemoveRange(from, to - from + 1);
            t.InsertRange(from, before.Concat(middle).Concat(after));
        }

        /// <summary>The index of the next comma outside brackets from i, or end.</summary>
        static int Comma(List<string> t, int i, int end)
        {
            for (int depth = 0; i < end; i++)
                if (t[i] == "(") depth++;
                else if (t[i] == ")") depth--;
                else if (t[i] == "," && depth == 0) return i;
            return end;
        }

        /// <summary>The items of the statement's first SELECT list without their aliases, or null where a * stands.</summary>
        public static List<List<string>> SelectItems(List<string> t)
        {
            int i = 0;
            for (int depth = 0; i < t.Count && (depth != 0 || Up(t[i]) != "SELECT"); i++)
                depth += t[i] == "(" ? 1 : t[i] == ")" ? -1 : 0;
            i++;
            if (Up(At(t, i)) == "DISTINCT" || Up(At(t, i)) == "ALL") i++;
            if (Up(At(t, i)) == "TOP") i += At(t, i + 1) == "(" ? 4 : 2;
            var items = new List<List<string>> { new List<string>() };
            for (int depth = 0; i < t.Count; i++)
            {
                string w = Up(t[i]);
                if (depth == 0 && new[] { ")", ";", "FROM", "WHERE", "GROUP", "ORDER", "UNION", "INTO" }.Contains(w)) break;
                depth += w == "(" ? 1 : w == ")" ? -1 : 0;
                if (depth == 0 && w == ",") items.Add(new List<string>());
                else items.Last().Add(t[i]);
            }
            foreach (var item in items)
            {
                int n = item.Count;
                if (n == 0 || item[n - 1] == "*") return null;
                if (n > 2 && Up(item[n - 2]) == "AS") item.RemoveRange(n - 2, 2);
                else if (n > 1 && Regex.IsMatch(item[n - 1], @"^[A-Za-z_\[""]") && Up(item[n - 1]) != "END" && !Regex.IsMatch(item[n - 2], @"^[-+*/%.=<>!]$"))
                    item.RemoveAt(n - 1);
            }
            return items;
        }

        /// <summary>The T-SQL type of an expression, after the rules of T-SQL: a CAST or CONVERT gives its type,
        /// COUNT, LEN and the date parts give int, an aggregate or ISNULL the type of its argument, arithmetic and CASE
        /// the operand of higher precedence, a column its declared type (columnType), a literal its own.</summary>
        public static string TypeOf(List<string> e, Func<string, string> columnType)
        {
            while (e.Count > 2 && e[0] == "(" && Close(e, 0) == e.Count - 1)
            {
                if (Up(e[1]) == "SELECT")
                {
                    var items = SelectItems(e.GetRange(1, e.Count - 2));
                    return items == null || items.Count == 0 ? null : TypeOf(items[0], columnType);
                }
                e = e.GetRange(1, e.Count - 2);
            }
            var operands = new List<List<string>> { new List<string>() };
            for (int i = 0, depth = 0; i < e.Count; i++)
            {
                string w = Up(e[i]);
                depth += w == "(" || w == "CASE" ? 1 : w == ")" || w == "END" ? -1 : 0;
                if (depth == 0 && i > 0 && "+-*/%".Contains(w) && w.Length == 1) operands.Add(new List<string>());
                else operands.Last().Add(e[i]);
            }
            if (operands.Count > 1) return operands.Where(o => o.Count > 0).Select(o => TypeOf(o, columnType)).Aggregate(Types.Higher);
            string first = Up(At(e, 0));
            if (first == "CASE")
            {
                string type = null;
                for (int i = 1, depth = 0; i < e.Count - 1; i++)
                {
                    string w = Up(e[i]);
                    if (depth == 0 && (w == "THEN" || w == "ELSE"))
                    {
                        int end = i + 1;
                        for (int d = 0; end < e.Count - 1 && (d > 0 || !new[] { "WHEN", "ELSE", "END" }.Contains(Up(e[end]))); end++)
                            d += Up(e[end]) == "CASE" || e[end] == "(" ? 1 : Up(e[end]) == "END" || e[end] == ")" ? -1 : 0;
                        type = Types.Higher(type, TypeOf(e.GetRange(i + 1, end - i - 1), columnType));
                    }
                    depth += w == "(" || w == "CASE" ? 1 : w == ")" || w == "END" ? -1 : 0;
                }
                return type;
            }
            if (e.Count == 1)
            {
                if (first == "@@IDENTITY") return "decimal(38,0)";
                if (first.StartsWith("'")) return "varchar";
                if (char.IsDigit(first[0])) return first.Contains(".") ? "decimal" : "int";
                return first == "NULL" || first.StartsWith("@") ? null : columnType(Name(e[0]));
            }
            if (e.Count == 3 && e[1] == ".") return columnType(Name(e[2]));
            if (e.Count < 3 || e[1] != "(") return null;
            var args = e.GetRange(2, e.Count - 3);
            switch (first)
            {
                case "CAST": return string.Join("", args.Skip(args.FindLastIndex(x => Up(x) == "AS") + 1));
                case "CONVERT": return string.Join("", args.Take(Comma(args, 0, args.Count)));
                // LEN always gives int here; SQL Server gives bigint for a varchar(max),
                // nvarchar(max) or varbinary(max) argument.
                case "COUNT": case "LEN": case "YEAR": case "MONTH": case "DAY": return "int";
                case "GETDATE": return "datetime";
                default: return args.Count == 0 ? null : TypeOf(args.GetRange(0, Comma(args, 0, args.Count)), columnType);
            }
        }
    }
}
