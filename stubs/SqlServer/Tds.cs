// Stand-in for Microsoft SQL Server: the TDS 7.4 tokens the server sends (LOGINACK, ENVCHANGE, COLMETADATA,
// ROW, DONE, ERROR ...) and the reading of typed RPC parameters sent by System.Data.SqlClient.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    enum Kind { Int, Bit, Float, Decimal, DateTime, NVarChar, VarBinary }

    /// <summary>The SQL Server type a result column is sent as.</summary>
    sealed class ColType
    {
        public Kind Kind;
        public int Size;           // Int: 1/2/4/8 bytes; Float: 4/8
        public int Prec = 18, Scale;
        public bool Plp;           // nvarchar(max) / varbinary(max)

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>From the declared type of the table column, or (for expressions) from the values.</summary>
        public static ColType Of(string decl, List<object[]> rows, int col)
        {
            var t = new ColType { Kind = Kind.NVarChar };
            string d = decl?.ToUpperInvariant().Trim();
            // With no declared type, the column type is guessed from the row values here, whereas
            // SQL Server derives an expression's type from the expression itself, so the same
            // query can report different types for different data.
            if (d == null || d.Length == 0) t = Infer(rows, col);
            else if (d.StartsWith("BIGINT")) t = new ColType { Kind = Kind.Int, Size = 8 };
            else if (d.StartsWith("SMALLINT")) t = new ColType { Kind = Kind.Int, Size = 2 };
            else if (d.StartsWith("TINYINT")) t = new ColType { Kind = Kind.Int, Size = 1 };
            else if (d.Contains("INT")) t = new ColType { Kind = Kind.Int, Size = 4 };
            else if (d.StartsWith("BIT") || d.StartsWith("BOOL")) t = new ColType { Kind = Kind.Bit, Size = 1 };
            else if (d.StartsWith("FLOAT") || d.StartsWith("DOUBLE")) t = new ColType { Kind = Kind.Float, Size = 8 };
            else if (d.StartsWith("REAL")) t = new ColType { Kind = Kind.Float, Size = 4 };
            else if (d.StartsWith("DECIMAL") || d.StartsWith("NUMERIC"))
            {
                t = new ColType { Kind = Kind.Decimal, Size = 17 };
                var m = System.Text.RegularExpressions.Regex.Match(d, @"\(\s*(\d+)\s*(,\s*(\d+))?");
                if (m.Success) { t.Prec = Math.Clamp(int.Parse(m.Groups[1].Value, Inv), 1, 38); t.Scale = m.Groups[3].Success ? Math.Min(int.Parse(m.Groups[3].Value, Inv), t.Prec) : 0; }
            }
            else if (d.StartsWith("MONEY")) t = new ColType { Kind = Kind.Decimal, Size = 17, Prec = 19, Scale = 4 };
            else if (d.StartsWith("SMALLMONEY")) t = new ColType { Kind = Kind.Decimal, Size = 17, Prec = 10, Scale = 4 };
            else if (d.StartsWith("DATE") || d.StartsWith("SMALLDATETIME")) t = new ColType { Kind = Kind.DateTime, Size = 8 };
            else if (d.Contains("BINARY") || d.StartsWith("IMAGE") || d.StartsWith("BLOB")) t = new ColType { Kind = Kind.VarBinary };
            // values that do not fit the declared size widen the column rather than being cut
            foreach (object[] r in rows)
            {
                object v = r[col];
                if (t.Kind == Kind.Int && t.Size < 8 && ToLong(v) is long l && (t.Size == 4 ? l < int.MinValue || l > int.MaxValue : t.Size == 2 ? l < short.MinValue || l > short.MaxValue : l < 0 || l > 255)) t.Size = 8;
                if (t.Kind == Kind.NVarChar && v is string s && s.Length > 4000) t.Plp = true;
                if (t.Kind == Kind.VarBinary && v is byte[] b && b.Length > 8000) t.Plp = true;
                if (t.Kind == Kind.Decimal && ToDecimal(v) is decimal m && Digits(decimal.Truncate(m)) > t.Prec - t.Scale) t.Prec = 38;
            }
            return t;
        }

        static int Digits(decimal v) => Math.Abs(v).ToString(Inv).Length;

        static ColType Infer(List<object[]> rows, int col)
        {
            bool anyInt = false, anyReal = false, anyText = false, anyBlob = false, allDates = true;
            foreach (object[] r in rows)
            {
                switch (r[col])
                {
                    case long _: anyInt = true; break;
                    case double _: anyReal = true; break;
                    case byte[] _: anyBlob = true; break;
                    case string s:
                        anyText = true;
                        allDates &= DateTime.TryParseExact(s, Engine.DateFormat, Inv, DateTimeStyles.None, out _);
                        break;
                }
            }
            if (anyBlob) return new ColType { Kind = Kind.VarBinary };
            if (anyText) return anyInt || anyReal || !allDates ? new ColType { Kind = Kind.NVarChar } : new ColType { Kind = Kind.DateTime, Size = 8 };
            if (anyReal) return new ColType { Kind = Kind.Float, Size = 8 };
            return new ColType { Kind = Kind.Int, Size = 4 };
        }

        public static long? ToLong(object v)
        {
            switch (v)
            {
                case long l: return l;
                case double d: return double.IsNaN(d) || Math.Abs(d) > 9.2e18 ? (long?)null : (long)Math.Truncate(d);
                case string s:
                    s = s.Trim();
                    if (s.Length == 0) return 0;
                    if (long.TryParse(s, NumberStyles.Integer, Inv, out long l2)) return l2;
                    return double.TryParse(s, NumberStyles.Float, Inv, out double d2) ? ToLong(d2) : null;
                default: return null;
            }
        }

        public static double? ToDouble(object v)
        {
            switch (v)
            {
                case long l: return l;
                case double d: return d;
                case string s: s = s.Trim(); return s.Length == 0 ? 0 : double.TryParse(s, NumberStyles.Float, Inv, out double r) ? r : (double?)null;
                default: return null;
            }
        }

        public static decimal? ToDecimal(object v)
        {
            switch (v)
            {
                case long l: return l;
                case double d: try { return (decimal)d; } catch (OverflowException) { return null; }
                case string s: s = s.Trim(); return s.Length == 0 ? 0 : decimal.TryParse(s, NumberStyles.Float, Inv, out decimal r) ? r : (decimal?)null;
                default: return null;
            }
        }
    }

    /// <summary>Builds the payload of a TDS response message.</summary>
    sealed class TdsWriter
    {
        /// <summary>
        /// Every nvarchar column is sent with this one fixed collation, whereas SQL Server sends
        /// the collation of each column or expression.
        /// </summary>
        public static readonly byte[] Collation = { 0x04, 0x08, 0xD0, 0x00, 0x00 };   // Chinese_PRC_CI_AS
        static readonly DateTime Base1900 = new DateTime(1900, 1, 1);
        readonly MemoryStream ms = new MemoryStream();

        public byte[] ToArray() => ms.ToArray();
        public long Length => ms.Length;
        public void U8(int v) => ms.WriteByte((byte)v);
        public void U16(int v) { U8(v); U8(v >> 8); }
        public void U32(uint v) { U16((int)(v & 0xFFFF)); U16((int)(v >> 16)); }
        public void U64(ulong v) { U32((uint)v); U32((uint)(v >> 32)); }
        public void Bytes(byte[] b) => ms.Write(b, 0, b.Length);
        public void BVarchar(string s) { U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void UsVarchar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        /// <summary>A token with a 2-byte length before its body.</summary>
        void Token(byte type, Action<TdsWriter> body)
        {
            var w = new TdsWriter();
            body(w);
            U8(type);
            U16((int)w.Length);
            Bytes(w.ToArray());
        }

        public void EnvString(int type, string now, string was) => Token(0xE3, w => { w.U8(type); w.BVarchar(now); w.BVarchar(was); });
        public void EnvBytes(int type, byte[] now, byte[] was) => Token(0xE3, w => { w.U8(type); w.U8(now.Length); w.Bytes(now); w.U8(was.Length); w.Bytes(was); });

        public void LoginAck() => Token(0xAD, w =>
        {
            w.U8(1);                                   // T-SQL
            w.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });   // TDS 7.4
            w.BVarchar("Microsoft SQL Server");
            // A fixed version is reported whatever is asked, while a real server reports its own
            // build.
            w.Bytes(new byte[] { 16, 0, 0x03, 0xE8 });   // 16.0.1000
        });

        public void Done(byte token, int status, int cmd, long count) { U8(token); U16(status); U16(cmd); U64((ulong)count); }

        public void Error(int number, string message, int severity = 16) => Token(0xAA, w =>
        {
            // The state byte is always 1 here, whereas SQL Server sends a state that varies with
            // the error.
            w.U32((uint)number); w.U8(1); w.U8(severity);
            w.UsVarchar(message.Length > 4000 ? message.Substring(0, 4000) : message);
            // The server name is fixed, the procedure name is empty and the line number is always
            // 1, whereas SQL Server reports its own name and the actual procedure and line of the
            // failing statement.
            w.BVarchar("WELTADOR-SQL"); w.BVarchar(""); w.U32(1);
        });

        public void ReturnStatus(int v) { U8(0x79); U32((uint)v); }

        /// <summary>COLMETADATA and ROW tokens of one result set.</summary>
        public void Results(StmtResult r)
        {
            int n = r.Names.Length;
            var types = new ColType[n];
            for (int i = 0; i < n; i++) types[i] = ColType.Of(r.DeclTypes[i], r.Rows, i);
            U8(0x81); U16(n);
            for (int i = 0; i < n; i++)
            {
                ColType t = types[i];
                // Every column is flagged nullable and updatable, whereas SQL Server reports each
                // column's real nullability and updatability.
                U32(0); U16(0x0001 | 0x0008);   // user type; nullable, updatable
                switch (t.Kind)
                {
                    case Kind.Int: U8(0x26); U8(t.Size); break;
                    case Kind.Bit: U8(0x68); U8(1); break;
                    case Kind.Float: U8(0x6D); U8(t.Size); break;
                    case Kind.Decimal: U8(0x6A); U8(17); U8(t.Prec); U8(t.Scale); break;
                    case Kind.DateTime: U8(0x6F); U8(8); break;
                    // Non-max nvarchar and varbinary columns are always announced with an
                    // 8000-byte maximum, while SQL Server sends the declared length of each
                    // column.
                    case Kind.NVarChar: U8(0xE7); U16(t.Plp ? 0xFFFF : 8000); Bytes(Collation); break;
                    case Kind.VarBinary: U8(0xA5); U16(t.Plp ? 0xFFFF : 8000); break;
                }
                string name = r.Names[i];
                // A name containing any of these characters is sent empty, while SQL Server keeps
                // an alias or bracketed name even when it contains them.
                if (name.IndexOfAny(new[] { '(', ')', '*', '+', '-', '/', ',', '\'', '|' }) >= 0) name = "";   // unnamed expression
                BVarchar(name);
            }
            foreach (object[] row in r.Rows)
            {
                U8(0xD1);
                for (int i = 0; i < n; i++) Value(types[i], row[i]);
            }
        }

        void Value(ColType t, object v)
        {
            switch (t.Kind)
            {
                case Kind.Int:
                    long? l = v is string bs && bool.TryParse(bs, out bool bb) ? (bb ? 1 : 0) : ColType.ToLong(v);
                    if (l == null) { U8(0); break; }
                    U8(t.Size);
                    for (int i = 0; i < t.Size; i++) U8((int)(l.Value >> (8 * i)));
                    break;
                case Kind.Bit:
                    long? b = v is string s && bool.TryParse(s, out bool bv) ? (bv ? 1 : 0) : ColType.ToLong(v);
                    if (b == null) U8(0); else { U8(1); U8(b.Value != 0 ? 1 : 0); }
                    break;
                case Kind.Float:
                    double? d = ColType.ToDouble(v);
                    if (d == null) U8(0);
                    else if (t.Size == 4) { U8(4); Bytes(BitConverter.GetBytes((float)d.Value)); }
                    else { U8(8); Bytes(BitConverter.GetBytes(d.Value)); }
                    break;
                case Kind.Decimal:
                    decimal? m = ColType.ToDecimal(v);
                    if (m == null) { U8(0); break; }
                    decimal scaled = Math.Round(m.Value, Math.Min(t.Scale, 28), MidpointRounding.AwayFromZero);
                    int[] bits = decimal.GetBits(scaled);
                    BigInteger mag = (((BigInteger)(uint)bits[2] << 64) | ((BigInteger)(uint)bits[1] << 32) | (uint)bits[0])
                        * BigInteger.Pow(10, t.Scale - ((bits[3] >> 16) & 0xFF));
                    U8(17); U8(m.Value < 0 ? 0 : 1);
                    byte[] mb = mag.ToByteArray();
                    for (int i = 0; i < 16; i++) U8(i < mb.Length ? mb[i] : 0);
                    break;
                case Kind.DateTime:
                    DateTime? dt = Engine.ToDate(v, false);
                    // A date before 1753 is sent as NULL here, where SQL Server would raise an
                    // out-of-range conversion error instead.
                    if (dt == null || dt.Value.Year < 1753) { U8(0); break; }
                    long ticks300 = (long)Math.Round(dt.Value.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    int days = (dt.Value.Date - Base1900).Days;
                    if (ticks300 >= 300L * 86400) { ticks300 = 0; days++; }
                    U8(8); U32((uint)days); U32((uint)ticks300);
                    break;
                case Kind.NVarChar:
                    if (v == null) { if (t.Plp) U64(ulong.MaxValue); else U16(0xFFFF); break; }
                    string str = v is double f ? f.ToString("R", CultureInfo.InvariantCulture) : v is byte[] blob ? "0x" + Convert.ToHexString(blob) : Convert.ToString(v, CultureInfo.InvariantCulture);
                    Var(Encoding.Unicode.GetBytes(str), t.Plp);
                    break;
                case Kind.VarBinary:
                    if (v == null) { if (t.Plp) U64(ulong.MaxValue); else U16(0xFFFF); break; }
                    Var(v as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture)), t.Plp);
                    break;
            }
        }

        void Var(byte[] data, bool plp)
        {
            if (!plp) { U16(data.Length); Bytes(data); return; }
            U64((ulong)data.Length);
            if (data.Length > 0) { U32((uint)data.Length); Bytes(data); }
            U32(0);
        }
    }

    /// <summary>Reads the typed parameters of an RPC request.</summary>
    static class RpcParams
    {
        static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

        static int U16(byte[] d, ref int p) { int v = d[p] | (d[p + 1] << 8); p += 2; return v; }
        static long Int(byte[] d, ref int p, int n) { long v = 0; for (int i = 0; i < n; i++) v |= (long)d[p + i] << (8 * i); p += n; return n < 8 ? v << (64 - 8 * n) >> (64 - 8 * n) : v; }
        static ulong UInt(byte[] d, ref int p, int n) { ulong v = 0; for (int i = 0; i < n; i++) v |= (ulong)d[p + i] << (8 * i); p += n; return v; }

        /// <summary>One parameter value: null, long, double, string (dates as 'yyyy-MM-dd HH:mm:ss.fff') or byte[].</summary>
        public static object Read(byte[] d, ref int p)
        {
            byte type = d[p++];
            switch (type)
            {
                case 0x1F: return null;                                                   // NULL type
                case 0x30: return (long)d[p++];                                           // tinyint
                case 0x32: return (long)(d[p++] != 0 ? 1 : 0);                            // bit
                case 0x34: return Int(d, ref p, 2);
                case 0x38: return Int(d, ref p, 4);
                case 0x7F: return Int(d, ref p, 8);
                case 0x3B: { double v = BitConverter.ToSingle(d, p); p += 4; return v; }
                case 0x3E: { double v = BitConverter.ToDouble(d, p); p += 8; return v; }
                case 0x3C: case 0x7A: return Fixed(0x6E, type == 0x3C ? 8 : 4, d, ref p);
                case 0x3D: case 0x3A: return Fixed(0x6F, type == 0x3D ? 8 : 4, d, ref p);
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:        // INTN BITN FLTN MONEYN DATETIMN GUID
                    {
                        p++;   // max length
                        int len = d[p++];
                        return len == 0 ? null : Fixed(type, len, d, ref p);
                    }
                case 0x6A: case 0x6C: case 0x37: case 0x3F:                                // decimal / numeric
                    {
                        p += 2;
                        int scale = d[p++], len = d[p++];
                        if (len == 0) return null;
                        bool positive = d[p] == 1;
                        var mag = new BigInteger(new ReadOnlySpan<byte>(d, p + 1, len - 1), isUnsigned: true);
                        p += len;
                        // Decimal and numeric parameters are turned into a double here, so digits
                        // beyond double precision are lost, unlike SQL Server, which keeps the
                        // exact value.
                        double v = (double)mag / Math.Pow(10, scale);
                        return positive ? v : -v;
                    }
                case 0x28:                                                                // date
                    {
                        int len = d[p++];
                        if (len == 0) return null;
                        // Date and time parameters are handed on as formatted strings, not as
                        // typed values as in SQL Server.
                        return new DateTime(1, 1, 1).AddDays(UInt(d, ref p, 3)).ToString(Engine.DateFormat, CultureInfo.InvariantCulture);
                    }
                case 0x29: case 0x2A: case 0x2B:                                          // time, datetime2, datetimeoffset
                    {
                        int scale = d[p++], len = d[p++];
                        if (len == 0) return null;
                        int tlen = len - (type == 0x29 ? 0 : 3) - (type == 0x2B ? 2 : 0);
                        long ticks = (long)UInt(d, ref p, tlen) * (long)Math.Pow(10, 7 - scale);
                        if (type == 0x29) return new TimeSpan(ticks).ToString("c", CultureInfo.InvariantCulture);
                        DateTime dt = new DateTime(1, 1, 1).AddDays(UInt(d, ref p, 3)).AddTicks(ticks);
                        if (type == 0x2B) dt = dt.AddMinutes(Int(d, ref p, 2));
                        return dt.ToString(Engine.DateFormat, CultureInfo.InvariantCulture);
                    }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:        // (n)(var)char, (var)binary
                    {
                        int max = U16(d, ref p);
                        Encoding enc = Encoding.Unicode;
                        if (type != 0xA5 && type != 0xAD)
                        {
                            if (type == 0xA7 || type == 0xAF) enc = CodePage(d[p] | (d[p + 1] << 8) | ((d[p + 2] & 0x0F) << 16));
                            p += 5;
                        }
                        byte[] data;
                        if (max == 0xFFFF)
                        {
                            ulong total = UInt(d, ref p, 8);
                            if (total == ulong.MaxValue) return null;
                            var ms = new MemoryStream();
                            for (int chunk; (chunk = (int)UInt(d, ref p, 4)) != 0; p += chunk) ms.Write(d, p, chunk);
                            data = ms.ToArray();
                        }
                        else
                        {
                            int len = U16(d, ref p);
                            if (len == 0xFFFF) return null;
                            data = new byte[len];
                            Array.Copy(d, p, data, 0, len);
                            p += len;
                        }
                        return type == 0xA5 || type == 0xAD ? data : (object)enc.GetString(data);
                    }
                case 0x63: case 0x23: case 0x22:                                          // ntext, text, image
                    {
                        p += 4;
                        Encoding enc = type == 0x63 ? Encoding.Unicode : type == 0x23 ? CodePage(d[p] | (d[p + 1] << 8) | ((d[p + 2] & 0x0F) << 16)) : null;
                        if (type != 0x22) p += 5;
                        int len = (int)UInt(d, ref p, 4);
                        if (len == -1) return null;
                        byte[] data = new byte[len];
                        Array.Copy(d, p, data, 0, len);
                        p += len;
                        return enc == null ? data : (object)enc.GetString(data);
                    }
                default:
                    throw new SqlError(8016, "Parameter type 0x" + type.ToString("X2") + " is not supported by this server.");
            }
        }

        static object Fixed(byte type, int len, byte[] d, ref int p)
        {
            switch (type)
            {
                case 0x26: return Int(d, ref p, len) & (len == 1 ? 0xFF : -1L);
                case 0x68: return (long)(d[p++] != 0 ? 1 : 0);
                case 0x6D: { double v = len == 4 ? BitConverter.ToSingle(d, p) : BitConverter.ToDouble(d, p); p += len; return v; }
                case 0x6E:
                    {
                        long v = len == 4 ? Int(d, ref p, 4) : (Int(d, ref p, 4) << 32) | (long)UInt(d, ref p, 4);
                        return v / 10000.0;
                    }
                case 0x6F:
                    {
                        DateTime dt = len == 4
                            ? Base1900.AddDays(UInt(d, ref p, 2)).AddMinutes(UInt(d, ref p, 2))
                            : Base1900.AddDays(Int(d, ref p, 4)).AddTicks((long)Math.Round(UInt(d, ref p, 4) * (TimeSpan.TicksPerSecond / 300.0)));
                        return dt.ToString(Engine.DateFormat, CultureInfo.InvariantCulture);
                    }
                default: { var g = new Guid(new ReadOnlySpan<byte>(d, p, 16)); p += 16; return g.ToString().ToUpperInvariant(); }
            }
        }

        static Encoding CodePage(int lcid)
        {
            // Only these few locale IDs get their own code page and every other one falls back to
            // 1252, whereas SQL Server uses the code page of whatever collation the parameter
            // carries.
            int cp = lcid == 0x0804 || lcid == 0x1004 ? 936 : lcid == 0x0404 || lcid == 0x0C04 || lcid == 0x1404 ? 950 : lcid == 0x0411 ? 932 : lcid == 0x0412 ? 949 : 1252;
            return Encoding.GetEncoding(cp);
        }
    }
}
