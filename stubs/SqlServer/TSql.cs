// Stand-in for Microsoft SQL Server: rewrites the T-SQL that the terminal program sends into SQLite
// statements (IF EXISTS ... DROP TABLE, IDENTITY, TOP n, [names], N'..', GETDATE/DATEDIFF/DATEADD, CAST, ISNULL...).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>A failing statement; goes back to the client as a TDS ERROR token.</summary>
    sealed class SqlError : Exception
    {
        public readonly int Number;
        public SqlError(int number, string message) : base(message) { Number = number; }

        public static SqlError FromSqlite(string msg)
        {
            // The message text stays SQLite's own, and only its number is matched to a SQL Server
            // error; anything that matches nothing becomes 50000.
            int n = msg.StartsWith("no such table") ? 208
                : msg.StartsWith("no such column") ? 207
                : msg.Contains("syntax error") || msg.StartsWith("near ") || msg.Contains("incomplete input") || msg.Contains("unrecognized token") ? 102
                : msg.Contains("UNIQUE constraint") ? 2627
                : msg.Contains("NOT NULL constraint") ? 515
                : msg.Contains("FOREIGN KEY constraint") || msg.Contains("CHECK constraint") ? 547
                : msg.Contains("already exists") ? 2714
                : msg.StartsWith("no such function") || msg.StartsWith("wrong number of arguments") ? 195
                : msg.Contains("database is locked") || msg.Contains("database table is locked") ? 1222
                : msg.StartsWith("Conversion failed when converting the") ? 245
                : msg.StartsWith("Error converting data type") ? 8114
                : msg.StartsWith("Conversion failed") ? 241
                : msg.Contains("is not a recognized") ? 155
                : 50000;
            return new SqlError(n, msg);
        }
    }

    /// <summary>One T-SQL statement: an optional condition (a SQLite expression) and the masked statements it becomes,
    /// rewritten when they run (an INSERT or UPDATE needs the column types of its table).</summary>
    sealed class Statement
    {
        public string Condition;
        public readonly List<string> Masked = new List<string>();
        public List<string> Lits;
        public bool Skip;
    }

    /// <summary>Columns of a table (name, declared type, identity), null when there is no such table.</summary>
    delegate List<(string Name, string Type, bool Identity)> TableColumns(string table);

    static class TSql
    {
        const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Singleline;
        const char L0 = '\u0001', L1 = '\u0002';   // string literals are masked as L0 index L1 while rewriting

        /// <summary>
        /// SET options, USE and PRINT are dropped without effect, where SQL Server would apply the
        /// option, switch database or send the PRINT text as an info message.
        /// </summary>
        static readonly Regex SessionOnly = new Regex(@"^(SET\s+(NOCOUNT|ANSI_\w+|QUOTED_IDENTIFIER|ARITHABORT|DATEFORMAT|DATEFIRST|XACT_ABORT|LOCK_TIMEOUT|TEXTSIZE|CONCAT_NULL_YIELDS_NULL|NUMERIC_ROUNDABORT|IMPLICIT_TRANSACTIONS|LANGUAGE|TRANSACTION\s+ISOLATION)\b|USE\s|PRINT\s)", I);
        static readonly Regex Calls = new Regex(@"\b(CAST|CONVERT|DATEDIFF|DATEADD|DATEPART|DATENAME|ISNULL|LEN|CHARINDEX|YEAR|MONTH|DAY)\s*\(", I);
        static readonly Regex DateType = new Regex(@"^(small)?date(time2?|timeoffset)?\b", I);
        static readonly Regex CharType = new Regex(@"^n?(var)?char\b|^n?text\b|^sysname\b", I);

        /// <summary>Splits a batch into statements and rewrites each for SQLite.</summary>
        public static List<Statement> Translate(string batch)
        {
            var lits = new List<string>();
            string masked = Mask(batch, lits);
            var result = new List<Statement>();
            foreach (string part in Split(masked))
            {
                string s = part.Trim();
                if (s.Length == 0) continue;
                var st = new Statement { Lits = lits };
                result.Add(st);
                Match m = Regex.Match(s, @"^IF\s+(NOT\s+)?EXISTS\s*\(", I);
                if (m.Success)
                {
                    int close = MatchParen(s, m.Index + m.Length - 1);
                    if (close < 0) throw new SqlError(102, "Incorrect syntax near 'IF': unbalanced parentheses.");
                    string cond = s.Substring(m.Length, close - m.Length);
                    string not = m.Groups[1].Success ? "NOT " : "";
                    st.Condition = Regex.IsMatch(cond, @"\b(sys\s*\.\s*\w+|sysobjects|INFORMATION_SCHEMA\s*\.\s*TABLES)\b", I)
                        ? not + TableExists(cond, lits)
                        : not + "EXISTS (" + Rewrite(cond, lits, null) + ")";
                    s = s.Substring(close + 1).Trim();
                }
                else if ((m = Regex.Match(s, @"^IF\s+OBJECT_ID\s*\(([^()]*)\)\s+IS\s+(NOT\s+)?NULL\s+", I)).Success)
                {
                    st.Condition = (m.Groups[2].Success ? "" : "NOT ") + TableExists(m.Groups[1].Value, lits);
                    s = s.Substring(m.Length).Trim();
                }
                if (SessionOnly.IsMatch(s)) { st.Skip = true; continue; }
                Match drop = Regex.Match(s, @"^DROP\s+TABLE\s+(IF\s+EXISTS\s+)?(.+)$", I);
                if (drop.Success)
                    foreach (string t in drop.Groups[2].Value.Split(','))
                        st.Masked.Add("DROP TABLE " + (drop.Groups[1].Success ? "IF EXISTS " : "") + t.Trim());
                else
                    st.Masked.Add(s);
            }
            return result;
        }

        /// <summary>Masks string literals, turns [names] into "names" and drops comments.</summary>
        static string Mask(string sql, List<string> lits)
        {
            var sb = new StringBuilder(sql.Length);
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    while (i < sql.Length && sql[i] != '\n') i++;
                    sb.Append(' ');
                }
                else if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    int e = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = e < 0 ? sql.Length : e + 2;
                    sb.Append(' ');
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\'' && (i == 0 || !IsWord(sql[i - 1]))))
                {
                    int start = c == '\'' ? i + 1 : i + 2, j = start;
                    while (true)
                    {
                        if (j >= sql.Length) throw new SqlError(105, "Unclosed quotation mark after the character string '" + sql.Substring(start) + "'.");
                        if (sql[j] == '\'') { if (j + 1 < sql.Length && sql[j + 1] == '\'') { j += 2; continue; } break; }
                        j++;
                    }
                    sb.Append(Lit(lits, sql.Substring(start, j - start)));
                    i = j + 1;
                }
                else if (c == '[')
                {
                    var name = new StringBuilder();
                    int j = i + 1;
                    for (; j < sql.Length; j++)
                    {
                        if (sql[j] == ']') { if (j + 1 < sql.Length && sql[j + 1] == ']') { name.Append(']'); j++; continue; } break; }
                        name.Append(sql[j]);
                    }
                    sb.Append('"').Append(name.ToString().Replace("\"", "\"\"")).Append('"');
                    i = j + 1;
                }
                else if (c == '"')
                {
                    int e = sql.IndexOf('"', i + 1);
                    if (e < 0) e = sql.Length - 1;
                    sb.Append(sql, i, e - i + 1);
                    i = e + 1;
                }
                else { sb.Append(c); i++; }
            }
            return sb.ToString();
        }

        static bool IsWord(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$';

        /// <summary>Adds a literal (content with '' kept doubled) and gives back its mask.</summary>
        static string Lit(List<string> lits, string content)
        {
            lits.Add(content);
            return L0 + (lits.Count - 1).ToString(CultureInfo.InvariantCulture) + L1;
        }

        static string Unmask(string s, List<string> lits) =>
            Regex.Replace(s, L0 + @"(\d+)" + L1, m => "'" + lits[int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)] + "'");

        /// <summary>Splits on ';' outside parentheses and on GO lines.</summary>
        static IEnumerable<string> Split(string s)
        {
            int depth = 0, start = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '(') depth++;
                else if (s[i] == ')') depth--;
                else if (s[i] == ';' && depth <= 0) { yield return s.Substring(start, i - start); start = i + 1; }
            }
            // GO ends a batch here, but SQL Server itself rejects GO as a syntax error; client
            // tools such as sqlcmd split on it before they send the batch.
            foreach (string p in Regex.Split(s.Substring(start), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase)) yield return p;
        }

        static int MatchParen(string s, int open)
        {
            int depth = 0;
            for (int i = open; i < s.Length; i++)
            {
                if (s[i] == '(') depth++;
                else if (s[i] == ')' && --depth == 0) return i;
            }
            return -1;
        }

        /// <summary>SQLite condition: the table named by the first literal of a sys.tables / OBJECT_ID test exists.</summary>
        static string TableExists(string cond, List<string> lits)
        {
            Match m = Regex.Match(cond, L0 + @"(\d+)" + L1);
            if (!m.Success) throw new SqlError(102, "Incorrect syntax near 'IF': no object name in the condition.");
            string name = lits[int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)].Replace("[", "").Replace("]", "").Replace("\"", "");
            name = name.Substring(name.LastIndexOf('.') + 1);
            // Only tables and views are matched, by name alone, ignoring case, schema and any
            // object-type argument of OBJECT_ID, unlike SQL Server's lookup of any object.
            return "EXISTS (SELECT 1 FROM sqlite_master WHERE type IN ('table','view') AND name = '" + name.Replace("'", "''") + "' COLLATE NOCASE)";
        }

        /// <summary>Rewrites one masked T-SQL statement into SQLite text (unmasked).</summary>
        public static string Rewrite(string s, List<string> lits, TableColumns columns)
        {
            s = Regex.Replace(s, @"\bWITH\s*\(\s*NOLOCK\s*\)|\(\s*NOLOCK\s*\)", "", I);
            s = Regex.Replace(s, @"(""dbo""|\bdbo)\s*\.\s*(?=[\w""])", "", I);
            s = Regex.Replace(s, @"\(\s*max\s*\)", "", I);
            if (Regex.IsMatch(s, @"^CREATE\s+TABLE\b", I)) s = CreateTable(s);
            s = Regex.Replace(s, @"^TRUNCATE\s+TABLE\b", "DELETE FROM", I);
            s = Regex.Replace(s, @"^DELETE\s+(?!FROM\b)", "DELETE FROM ", I);
            s = Regex.Replace(s, @"^ALTER\s+TABLE\s+(\S+)\s+ADD\s+(?!COLUMN\b)", "ALTER TABLE $1 ADD COLUMN ", I);
            // The transaction name is dropped, since SQLite transactions have no names.
            s = Regex.Replace(s, @"^(BEGIN|COMMIT|ROLLBACK)\s+TRAN(SACTION)?\b.*$", "$1", I);
            // IDENT_CURRENT('t') gives the last rowid inserted on this connection in any table,
            // whereas SQL Server gives the last identity of that table from any session.
            s = Regex.Replace(s, @"@@IDENTITY\b|\bSCOPE_IDENTITY\s*\(\s*\)|\bIDENT_CURRENT\s*\([^)]*\)", "last_insert_rowid()", I);
            // SQLite's changes() counts only rows changed by INSERT, UPDATE or DELETE, so after a
            // SELECT it differs from SQL Server's @@ROWCOUNT.
            s = Regex.Replace(s, @"@@ROWCOUNT\b", "changes()", I);
            s = Regex.Replace(s, @"@(\w+)", m => "@" + m.Groups[1].Value.ToLowerInvariant());
            string local = "strftime(" + Lit(lits, "%Y-%m-%d %H:%M:%f") + "," + Lit(lits, "now");
            // The current date becomes text in this layout, not a datetime value as SQL Server
            // returns.
            s = Regex.Replace(s, @"\bGETDATE\s*\(\s*\)|\bSYSDATETIME\s*\(\s*\)|\bCURRENT_TIMESTAMP\b", local + "," + Lit(lits, "localtime") + ")", I);
            s = Regex.Replace(s, @"\bGETUTCDATE\s*\(\s*\)|\bSYSUTCDATETIME\s*\(\s*\)", local + ")", I);
            s = RewriteCalls(s, lits);
            // a literal in SQL Server's unseparated date layout ('yyyyMMdd HH:mm:ss') compared with a value is a date to SQL Server:
            // written as the dates are stored here, so that it compares as a date
            s = Regex.Replace(s, @"(?<=[<>=]\s*)" + L0 + @"(\d+)" + L1, m =>
                DateTime.TryParseExact(lits[int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)], new[] { "yyyyMMdd HH:mm:ss", "yyyyMMdd HH:mm:ss.fff", "yyyyMMdd HH:mm" },
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d) ? Lit(lits, d.ToString(Engine.DateFormat, CultureInfo.InvariantCulture)) : m.Value);
            s = Top(s);
            // '+' next to a non-numeric string literal is string concatenation
            s = Regex.Replace(s, L0 + @"(\d+)" + L1 + @"\s*\+(?!=)", m => IsNumber(lits, m) ? m.Value : L0 + m.Groups[1].Value + L1 + " ||");
            s = Regex.Replace(s, @"\+\s*" + L0 + @"(\d+)" + L1, m => IsNumber(lits, m) ? m.Value : "|| " + L0 + m.Groups[1].Value + L1);
            if (columns != null) s = Assignments(s, lits, columns);
            return Unmask(s, lits);
        }

        static string Unquote(string name) => name.Trim().Trim('"');

        /// <summary>Splits at top-level commas.</summary>
        static List<string> SplitTop(string s)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '(') depth++;
                else if (s[i] == ')') depth--;
                else if (s[i] == ',' && depth == 0) { parts.Add(s.Substring(start, i - start)); start = i + 1; }
            }
            parts.Add(s.Substring(start));
            return parts;
        }

        /// <summary>Values stored by INSERT ... VALUES and UPDATE ... SET are converted to the column's type, as SQL Server
        /// does: dates to 'yyyy-MM-dd HH:mm:ss.fff' text, '' to 0 in numeric columns, bad text is an error. An INSERT without
        /// a column list leaves out the identity column.</summary>
        static string Assignments(string s, List<string> lits, TableColumns columns)
        {
            Match m = Regex.Match(s, @"^INSERT\s+(INTO\s+)?(""[^""]+""|[\w.]+)\s*(\((?<cols>[^()]*)\))?\s*VALUES\s*(?=\()", I);
            if (m.Success)
            {
                var table = columns(Unquote(m.Groups[2].Value));
                if (table == null) return s;
                List<string> names = m.Groups["cols"].Success ? SplitTop(m.Groups["cols"].Value)
                    : table.FindAll(c => !c.Identity).ConvertAll(c => "\"" + c.Name + "\"");
                var sb = new StringBuilder("INSERT INTO " + m.Groups[2].Value + " (" + string.Join(",", names) + ") VALUES ");
                int p = m.Length;
                while (p < s.Length && s[p] == '(')
                {
                    int close = MatchParen(s, p);
                    if (close < 0) return s;
                    List<string> values = SplitTop(s.Substring(p + 1, close - p - 1));
                    for (int i = 0; i < values.Count && i < names.Count; i++) values[i] = ToColumn(values[i], Unquote(names[i]), table, lits);
                    sb.Append(p > m.Length ? ",(" : "(").Append(string.Join(",", values)).Append(')');
                    p = close + 1;
                    while (p < s.Length && (char.IsWhiteSpace(s[p]) || s[p] == ',')) p++;
                }
                return sb.Append(' ').Append(s.Substring(p)).ToString();
            }
            m = Regex.Match(s, @"^UPDATE\s+(""[^""]+""|[\w.]+)\s+SET\s+", I);
            if (m.Success)
            {
                var table = columns(Unquote(m.Groups[1].Value));
                if (table == null) return s;
                int end = m.Length, depth = 0;
                for (; end < s.Length; end++)
                {
                    if (s[end] == '(') depth++;
                    else if (s[end] == ')') depth--;
                    else if (depth == 0 && Regex.IsMatch(s.Substring(end), @"^\s(WHERE|FROM|OPTION)\b", I)) break;
                }
                List<string> sets = SplitTop(s.Substring(m.Length, end - m.Length));
                for (int i = 0; i < sets.Count; i++)
                {
                    int eq = sets[i].IndexOf('=');
                    if (eq > 0) sets[i] = sets[i].Substring(0, eq + 1) + ToColumn(sets[i].Substring(eq + 1), Unquote(sets[i].Substring(0, eq)), table, lits);
                }
                return s.Substring(0, m.Length) + string.Join(",", sets) + s.Substring(end);
            }
            return s;
        }

        static string ToColumn(string value, string column, List<(string Name, string Type, bool Identity)> table, List<string> lits)
        {
            string type = table.Find(c => string.Equals(c.Name, column, StringComparison.OrdinalIgnoreCase)).Type;
            if (string.IsNullOrEmpty(type) || CharType.IsMatch(type)) return value;
            if (DateType.IsMatch(type)) return "TSQL_DATETIME(" + value + ")";
            return Regex.IsMatch(type, @"INT|BIT|FLOAT|REAL|DOUBLE|DECIMAL|NUMERIC|MONEY", I) ? "TSQL_NUMBER(" + value + "," + Lit(lits, type) + ")" : value;
        }

        static bool IsNumber(List<string> lits, Match m) =>
            double.TryParse(lits[int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)], NumberStyles.Float, CultureInfo.InvariantCulture, out _);

        static string CreateTable(string s)
        {
            const string types = "int|bigint|smallint|tinyint|bit|float|real|decimal|numeric|money|smallmoney|datetime|datetime2|smalldatetime|date|time|char|nchar|varchar|nvarchar|text|ntext|uniqueidentifier|binary|varbinary|image|xml|sysname";
            s = Regex.Replace(s, @"""(" + types + @")""", "$1", I);
            bool identity = false;
            // The IDENTITY seed and increment are dropped, so numbering starts at 1 and steps by 1
            // whatever seed and increment were given.
            s = Regex.Replace(s, @"\b(big|small|tiny)?int\s+(NOT\s+NULL\s+)?(PRIMARY\s+KEY\s+((NON)?CLUSTERED\s+)?IDENTITY(\s*\(\s*\d+\s*,\s*\d+\s*\))?|IDENTITY(\s*\(\s*\d+\s*,\s*\d+\s*\))?(\s+NOT\s+NULL)?(\s+PRIMARY\s+KEY(\s+(NON)?CLUSTERED)?)?)",
                m => { identity = true; return "INTEGER PRIMARY KEY AUTOINCREMENT"; }, I);
            if (identity) s = Regex.Replace(s, @",\s*(CONSTRAINT\s+\S+\s+)?PRIMARY\s+KEY\s*((NON)?CLUSTERED\s*)?\([^)]*\)", "", I);
            s = Regex.Replace(s, @"\bWITH\s*\(\s*(PAD_INDEX|STATISTICS_NORECOMPUTE|IGNORE_DUP_KEY|ALLOW_\w+|FILLFACTOR|OPTIMIZE_FOR_SEQUENTIAL_KEY|DATA_COMPRESSION)[^()]*\)", "", I);
            s = Regex.Replace(s, @"\b(TEXTIMAGE_)?ON\s+""?PRIMARY""?", "", I);
            s = Regex.Replace(s, @"\b(NON)?CLUSTERED\b|\bCOLLATE\s+\w+", "", I);
            // SQL Server's usual collations ignore case: so do the text columns here
            return Regex.Replace(s, @"(?<=[\w""]\s+)\b(n?varchar|n?char|n?text|sysname)\b(\s*\(\s*\d+\s*\))?", "$0 COLLATE NOCASE", I);
        }

        /// <summary>CAST/CONVERT to dates, CONVERT with a style, DATEDIFF(dd,..) parts, ISNULL.</summary>
        static string RewriteCalls(string s, List<string> lits)
        {
            int pos = 0;
            Match m;
            while ((m = Calls.Match(s, pos)).Success)
            {
                int open = m.Index + m.Length - 1, close = MatchParen(s, open);
                if (close < 0) throw new SqlError(102, "Incorrect syntax near '" + m.Groups[1].Value + "'.");
                var args = new List<string>();
                int depth = 0, start = open + 1;
                for (int i = open + 1; i < close; i++)
                {
                    if (s[i] == '(') depth++;
                    else if (s[i] == ')') depth--;
                    else if (s[i] == ',' && depth == 0) { args.Add(RewriteCalls(s.Substring(start, i - start).Trim(), lits)); start = i + 1; }
                }
                args.Add(RewriteCalls(s.Substring(start, close - start).Trim(), lits));
                string fn = m.Groups[1].Value.ToUpperInvariant(), repl;
                if (fn == "CAST")
                {
                    Match a = Regex.Match(args[0], @"^(.*)\s+AS\s+(.+)$", I);
                    if (!a.Success) throw new SqlError(102, "Incorrect syntax near 'CAST'.");
                    repl = DateType.IsMatch(a.Groups[2].Value) ? "TSQL_DATETIME(" + a.Groups[1].Value + ")" : "CAST(" + args[0] + ")";
                }
                else if (fn == "CONVERT")
                {
                    if (args.Count < 2) throw new SqlError(102, "Incorrect syntax near 'CONVERT'.");
                    string type = args[0];
                    Match len = Regex.Match(type, @"\(\s*(\d+)");
                    repl = DateType.IsMatch(type) ? "TSQL_DATETIME(" + args[1] + ")"
                        : CharType.IsMatch(type) ? "TSQL_FORMAT(" + args[1] + "," + (args.Count > 2 ? args[2] : "-1") + "," + (len.Success ? len.Groups[1].Value : "0") + ")"
                        : "CAST(" + args[1] + " AS " + type + ")";
                }
                else if (fn == "ISNULL") repl = "IFNULL(" + string.Join(",", args) + ")";
                else
                {
                    if (fn.StartsWith("DATE") && args[0].Length > 0 && args[0][0] != L0) args[0] = Lit(lits, args[0].Trim('"').ToLowerInvariant());
                    repl = fn + "(" + string.Join(",", args) + ")";
                    // an int result, as in SQL Server: compared with a text parameter, the parameter is taken as a number
                    if (fn != "DATEADD" && fn != "DATENAME") repl = "CAST(" + repl + " AS INTEGER)";
                }
                s = s.Substring(0, m.Index) + repl + s.Substring(close + 1);
                pos = m.Index + repl.Length;
            }
            return s;
        }

        /// <summary>TOP n / TOP (n) becomes LIMIT n at the end of the same query level.</summary>
        static string Top(string s)
        {
            Match m;
            // TOP ... PERCENT is not rewritten and stays in the text for SQLite, which has no TOP.
            while ((m = Regex.Match(s, @"\bTOP\s*(?:\(\s*(\d+|@\w+)\s*\)|(\d+))(?![\d\s]*PERCENT)", I)).Success)
            {
                string n = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
                int j = m.Index + m.Length, d = 0;
                for (; j < s.Length; j++)
                {
                    if (s[j] == '(') d++;
                    else if (s[j] == ')') { if (d == 0) break; d--; }
                }
                s = s.Substring(0, m.Index) + s.Substring(m.Index + m.Length, j - m.Index - m.Length).TrimEnd() + " LIMIT " + n + s.Substring(j);
            }
            return s;
        }
    }
}
