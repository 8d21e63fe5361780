// Stand-in for Microsoft SQL Server: runs the rewritten statements on the SQLite database file and
// supplies the T-SQL functions SQLite lacks (DATEDIFF, DATEADD, DATEPART, LEN, CHARINDEX, ...).
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn
{
    /// <summary>What one statement gave: a result set (Columns/Rows) or an affected-row count.</summary>
    sealed class StmtResult
    {
        public string[] Names, DeclTypes;
        public List<object[]> Rows;
        public long Count = -1;
        public byte Cmd;
    }

    /// <summary>One SQLite connection per client connection.</summary>
    sealed class Engine : IDisposable
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        static readonly DateTime Base1900 = new DateTime(1900, 1, 1);
        readonly SqliteConnection conn;
        readonly sqlite3 db;

        public Engine(string path)
        {
            conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadWriteCreate, Pooling = false }.ToString());
            conn.Open();
            db = conn.Handle;
            raw.sqlite3_busy_timeout(db, 15000);
            Exec("PRAGMA foreign_keys=ON");
            RegisterFunctions();
        }

        public void Dispose() => conn.Dispose();

        /// <summary>Stops the running statement (ATTENTION from the client); safe from another thread.</summary>
        public void Interrupt() => raw.sqlite3_interrupt(db);

        public bool InTransaction => raw.sqlite3_get_autocommit(db) == 0;

        public void Exec(string sql) => RunSql(sql, null);

        /// <summary>Runs one T-SQL statement; null Names means no result set.</summary>
        public StmtResult Run(Statement st, Dictionary<string, object> prms)
        {
            if (st.Skip) return new StmtResult();
            if (st.Condition != null)
            {
                StmtResult c = RunSql("SELECT " + st.Condition, prms);
                if (c.Rows.Count == 0 || Convert.ToInt64(c.Rows[0][0] ?? 0L, Inv) == 0) return new StmtResult();
            }
            StmtResult last = new StmtResult();
            foreach (string masked in st.Masked) last = RunSql(TSql.Rewrite(masked, st.Lits, Columns), prms);
            return last;
        }

        List<(string Name, string Type, bool Identity)> Columns(string table)
        {
            StmtResult r = RunSql("PRAGMA table_info(\"" + table.Replace("\"", "\"\"") + "\")", null);
            if (r.Rows == null || r.Rows.Count == 0) return null;
            return r.Rows.ConvertAll(c => ((string)c[1], (string)c[2] ?? "", (string)c[2] == "INTEGER" && (long)c[5] == 1));
        }

        StmtResult RunSql(string sql, Dictionary<string, object> prms)
        {
            var res = new StmtResult();
            string rest = sql;
            while (!string.IsNullOrWhiteSpace(rest))
            {
                if (raw.sqlite3_prepare_v2(db, rest, out sqlite3_stmt stmt, out string tail) != raw.SQLITE_OK)
                    throw SqlError.FromSqlite(raw.sqlite3_errmsg(db).utf8_to_string());
                using (stmt)
                {
                    if (stmt.IsInvalid) break;
                    Bind(stmt, prms);
                    int n = raw.sqlite3_column_count(stmt), rc;
                    var rows = new List<object[]>();
                    while ((rc = raw.sqlite3_step(stmt)) == raw.SQLITE_ROW)
                    {
                        var row = new object[n];
                        for (int i = 0; i < n; i++) row[i] = Column(stmt, i);
                        rows.Add(row);
                    }
                    if (rc != raw.SQLITE_DONE) throw SqlError.FromSqlite(raw.sqlite3_errmsg(db).utf8_to_string());
                    if (n > 0)
                    {
                        res = new StmtResult { Names = new string[n], DeclTypes = new string[n], Rows = rows, Count = rows.Count, Cmd = 0xC1 };
                        for (int i = 0; i < n; i++)
                        {
                            res.Names[i] = raw.sqlite3_column_name(stmt, i).utf8_to_string() ?? "";
                            res.DeclTypes[i] = raw.sqlite3_column_decltype(stmt, i).utf8_to_string();
                        }
                    }
                    else
                    {
                        string verb = rest.TrimStart().Split(' ', '\t', '\r', '\n', '(')[0].ToUpperInvariant();
                        byte cmd = verb == "INSERT" || verb == "REPLACE" ? (byte)0xC3 : verb == "DELETE" ? (byte)0xC4 : verb == "UPDATE" ? (byte)0xC5 : (byte)0;
                        res = cmd == 0 ? new StmtResult() : new StmtResult { Count = raw.sqlite3_changes(db), Cmd = cmd };
                    }
                }
                rest = tail;
            }
            return res;
        }

        static void Bind(sqlite3_stmt stmt, Dictionary<string, object> prms)
        {
            int count = raw.sqlite3_bind_parameter_count(stmt);
            for (int i = 1; i <= count; i++)
            {
                string name = raw.sqlite3_bind_parameter_name(stmt, i).utf8_to_string() ?? "?";
                if (prms == null || !prms.TryGetValue(name.ToLowerInvariant(), out object v))
                    throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".");
                switch (v)
                {
                    case null: raw.sqlite3_bind_null(stmt, i); break;
                    case long l: raw.sqlite3_bind_int64(stmt, i, l); break;
                    case double d: raw.sqlite3_bind_double(stmt, i, d); break;
                    case byte[] b: raw.sqlite3_bind_blob(stmt, i, b); break;
                    default: raw.sqlite3_bind_text(stmt, i, Convert.ToString(v, Inv)); break;
                }
            }
        }

        static object Column(sqlite3_stmt stmt, int i)
        {
            switch (raw.sqlite3_column_type(stmt, i))
            {
                case raw.SQLITE_INTEGER: return raw.sqlite3_column_int64(stmt, i);
                case raw.SQLITE_FLOAT: return raw.sqlite3_column_double(stmt, i);
                case raw.SQLITE_TEXT: return raw.sqlite3_column_text(stmt, i).utf8_to_string();
                case raw.SQLITE_BLOB: return raw.sqlite3_column_blob(stmt, i).ToArray();
                default: return null;
            }
        }

        // ---- dates as SQL Server sees them ----

        /// <summary>Reads a stored value as a date: text in most layouts, '' as 1900-01-01, numbers as days since 1900.</summary>
        public static DateTime? ToDate(object v, bool strict)
        {
            switch (v)
            {
                case null: case DBNull _: return null;
                case DateTime d: return d;
                case long l: return Base1900.AddDays(l);
                case double f: return Base1900.AddDays(f);
            }
            string s = Convert.ToString(v, Inv).Trim();
            if (s.Length == 0) return Base1900;
            string[] formats = { DateFormat, "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyyMMdd", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyyMMdd HH:mm:ss" };
            if (DateTime.TryParseExact(s, formats, Inv, DateTimeStyles.AllowWhiteSpaces, out DateTime r)) return r;
            if (DateTime.TryParse(s.Replace('年', '-').Replace('月', '-').Replace("日", ""), Inv, DateTimeStyles.AllowWhiteSpaces, out r)) return r;
            if (strict) throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
            return null;
        }

        static string Part(object p)
        {
            switch (Convert.ToString(p, Inv).ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "year";
                case "quarter": case "qq": case "q": return "quarter";
                case "month": case "mm": case "m": return "month";
                case "dayofyear": case "dy": case "y": return "dayofyear";
                case "day": case "dd": case "d": return "day";
                case "week": case "wk": case "ww": return "week";
                case "weekday": case "dw": case "w": return "weekday";
                case "hour": case "hh": return "hour";
                case "minute": case "mi": case "n": return "minute";
                case "second": case "ss": case "s": return "second";
                case "millisecond": case "ms": return "millisecond";
                default: throw new SqlError(155, "'" + p + "' is not a recognized datepart option.");
            }
        }

        /// <summary>
        /// Returns a long, so a difference beyond the int range (for example milliseconds over
        /// about 24.8 days) comes back as a number here. SQL Server's DATEDIFF raises an overflow
        /// error in that case.
        /// </summary>
        static long DateDiff(string part, DateTime a, DateTime b)
        {
            switch (part)
            {
                case "year": return b.Year - a.Year;
                case "quarter": return b.Year * 4 + (b.Month - 1) / 3 - (a.Year * 4 + (a.Month - 1) / 3);
                case "month": return b.Year * 12 + b.Month - (a.Year * 12 + a.Month);
                case "week": return (b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).Days / 7;
                case "hour": return b.Ticks / TimeSpan.TicksPerHour - a.Ticks / TimeSpan.TicksPerHour;
                case "minute": return b.Ticks / TimeSpan.TicksPerMinute - a.Ticks / TimeSpan.TicksPerMinute;
                case "second": return b.Ticks / TimeSpan.TicksPerSecond - a.Ticks / TimeSpan.TicksPerSecond;
                case "millisecond": return b.Ticks / TimeSpan.TicksPerMillisecond - a.Ticks / TimeSpan.TicksPerMillisecond;
                default: return (b.Date - a.Date).Days;
            }
        }

        static DateTime DateAdd(string part, int n, DateTime d)
        {
            switch (part)
            {
                case "year": return d.AddYears(n);
                case "quarter": return d.AddMonths(3 * n);
                case "month": return d.AddMonths(n);
                case "week": return d.AddDays(7 * n);
                case "hour": return d.AddHours(n);
                case "minute": return d.AddMinutes(n);
                case "second": return d.AddSeconds(n);
                case "millisecond": return d.AddMilliseconds(n);
                default: return d.AddDays(n);
            }
        }

        /// <summary>
        /// Week and weekday are counted with Sunday as the first day, whatever SET DATEFIRST says.
        /// SQL Server follows DATEFIRST and gives these same numbers only when it is 7, the
        /// us_english default.
        /// </summary>
        static long DatePart(string part, DateTime d)
        {
            switch (part)
            {
                case "year": return d.Year;
                case "quarter": return (d.Month - 1) / 3 + 1;
                case "month": return d.Month;
                case "dayofyear": return d.DayOfYear;
                case "week": return (d.DayOfYear + (int)new DateTime(d.Year, 1, 1).DayOfWeek - 1) / 7 + 1;
                case "weekday": return (int)d.DayOfWeek + 1;
                case "hour": return d.Hour;
                case "minute": return d.Minute;
                case "second": return d.Second;
                case "millisecond": return d.Millisecond;
                default: return d.Day;
            }
        }

        static string FormatStyle(DateTime d, long style)
        {
            switch (style)
            {
                case 101: return d.ToString("MM/dd/yyyy", Inv);
                case 102: return d.ToString("yyyy.MM.dd", Inv);
                case 103: return d.ToString("dd/MM/yyyy", Inv);
                case 104: return d.ToString("dd.MM.yyyy", Inv);
                case 108: case 8: return d.ToString("HH:mm:ss", Inv);
                case 111: return d.ToString("yyyy/MM/dd", Inv);
                case 112: return d.ToString("yyyyMMdd", Inv);
                case 120: case 20: return d.ToString("yyyy-MM-dd HH:mm:ss", Inv);
                case 23: return d.ToString("yyyy-MM-dd", Inv);
                case 126: return d.ToString("yyyy-MM-ddTHH:mm:ss.fff", Inv);
                default: return d.ToString(DateFormat, Inv);
            }
        }

        /// <summary>A value stored into a numeric column, converted as SQL Server converts it.</summary>
        static object Number(object v, string type)
        {
            if (IsNull(v)) return null;
            bool isInt = type.Contains("INT"), isBit = type.StartsWith("BIT"), isDec = type.StartsWith("DEC") || type.StartsWith("NUM");
            if (v is string s)
            {
                s = s.Trim();
                if (isBit && bool.TryParse(s, out bool b)) return b ? 1L : 0L;
                if (s.Length == 0 && !isDec) return 0L;
                if (long.TryParse(s, NumberStyles.Integer, Inv, out long l)) v = l;
                else if (!isInt && !isBit && double.TryParse(s, NumberStyles.Float, Inv, out double d)) v = d;
                else throw new SqlError(isInt || isBit ? 245 : 8114, isInt || isBit
                    ? "Conversion failed when converting the nvarchar value '" + s + "' to data type " + type.ToLowerInvariant() + "."
                    : "Error converting data type nvarchar to " + type.ToLowerInvariant() + ".");
            }
            if (v is byte[]) return v;
            if (isBit) return System.Convert.ToDouble(v, Inv) != 0 ? 1L : 0L;
            if (isInt && v is double f) return (long)Math.Truncate(f);
            return v;
        }

        static bool IsNull(object v) => v == null || v is DBNull;
        static string Text(object v) => v is double d ? d.ToString("R", Inv) : Convert.ToString(v, Inv);

        void RegisterFunctions()
        {
            conn.CreateFunction("DATEDIFF", (object[] a) =>
            {
                string part = Part(a[0]);
                DateTime? x = ToDate(a[1], true), y = ToDate(a[2], true);
                return x == null || y == null ? (object)null : DateDiff(part, x.Value, y.Value);
            });
            conn.CreateFunction("DATEADD", (object[] a) =>
            {
                string part = Part(a[0]);
                DateTime? d = ToDate(a[2], true);
                // The result is text in DateFormat, not a datetime value as in SQL Server, so it
                // compares and sorts as a string.
                return d == null || IsNull(a[1]) ? null : DateAdd(part, (int)Convert.ToDouble(a[1], Inv), d.Value).ToString(DateFormat, Inv);
            });
            conn.CreateFunction("DATEPART", (object[] a) =>
            {
                string part = Part(a[0]);
                DateTime? d = ToDate(a[1], true);
                return d == null ? (object)null : DatePart(part, d.Value);
            });
            conn.CreateFunction("DATENAME", (object[] a) =>
            {
                string part = Part(a[0]);
                DateTime? d = ToDate(a[1], true);
                // Month and weekday names are always English here, while SQL Server's DATENAME
                // follows the session language.
                return d == null ? null : part == "month" ? d.Value.ToString("MMMM", Inv) : part == "weekday" ? d.Value.DayOfWeek.ToString() : DatePart(part, d.Value).ToString(Inv);
            });
            foreach (string p in new[] { "YEAR", "MONTH", "DAY" })
            {
                string part = p.ToLowerInvariant();
                conn.CreateFunction(p, (object[] a) => { DateTime? d = ToDate(a[0], true); return d == null ? (object)null : DatePart(part, d.Value); });
            }
            conn.CreateFunction("TSQL_DATETIME", (object[] a) => ToDate(a[0], true)?.ToString(DateFormat, Inv));
            conn.CreateFunction("TSQL_NUMBER", (object[] a) => Number(a[0], ((string)a[1]).ToUpperInvariant()));
            conn.CreateFunction("TSQL_FORMAT", (object[] a) =>
            {
                if (IsNull(a[0])) return null;
                long style = Convert.ToInt64(a[1], Inv), len = Convert.ToInt64(a[2], Inv);
                DateTime? d = style >= 0 && a[0] is string ? ToDate(a[0], false) : null;
                string s = d != null ? FormatStyle(d.Value, style) : Text(a[0]);
                return len > 0 && s.Length > len ? s.Substring(0, (int)len) : s;
            });
            conn.CreateFunction("LEN", (object[] a) => IsNull(a[0]) ? (object)null : (long)Text(a[0]).TrimEnd(' ').Length);
            conn.CreateFunction("CHARINDEX", (object[] a) =>
            {
                if (IsNull(a[0]) || IsNull(a[1])) return null;
                int start = a.Length > 2 && !IsNull(a[2]) ? Math.Max(1, Convert.ToInt32(a[2], Inv)) : 1;
                string s = Text(a[1]);
                // Matching is always case-insensitive here, while SQL Server's CHARINDEX follows
                // the collation of its inputs.
                return start > s.Length ? 0L : (object)(long)(s.IndexOf(Text(a[0]), start - 1, StringComparison.OrdinalIgnoreCase) + 1);
            });
            // Gives an upper-case text value here rather than a uniqueidentifier.
            conn.CreateFunction("NEWID", (object[] a) => Guid.NewGuid().ToString().ToUpperInvariant());
        }
    }
}
