// Stand-in for the MES/ERP server: its tables (rows keyed by the ERP's column names, e.g. c102_id_item, w01_var_serial),
// the field resolver (joined, ext_ and sel_ fields) and the small query engine that the interface tables in
// Interfaces.cs are written for.
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MesServer;

/// <summary>A failure answer: int_result 1, or &lt;Result&gt;failure&lt;/Result&gt;, with this message.</summary>
sealed class Fail(string message) : Exception(message);

/// <summary>The request's parameters (form fields); a missing one reads as "".</summary>
sealed class P : Dictionary<string, string>
{
    public P() : base(StringComparer.OrdinalIgnoreCase) { }
    public string V(string name) => TryGetValue(name, out var v) ? v : "";
}

/// <summary>
/// One interface. Reading: the rows of From ("table" or "table as alias", which renames the columns' prefix) or of Rows,
/// joined (Join), filtered (Where), ordered (Order) and projected (Fields). Writing: Set updates, Del deletes the rows of
/// From that Where selects.
/// Where  "param=col" the parameter equals the column; "param?=col" only if the parameter is sent; '^' for "starts with";
///        "a|b" either column; "col==text" / "col!=text" a constant test ("col!=@param" against a parameter).
/// Join   "table:col=expr&amp;col=expr" rows of table whose columns equal the current row's expressions, merged in:
///        plain the last match if any, '!' prefix drops rows without a match, '*' prefix one row per match.
/// Fields "name" or "name=expr"; expr is a column, ext_col__fk (col of the row that fk points to in col's table),
///        sel_col (the display name of a supplier/warehouse code), 'text', unit:col (g -> 0, else 1),
///        bool:col (Y/1/true -> true, else false), inv:col (in -> 0, else 1)
///        or num:col (the column, 0 when empty). Empty Fields: the rows as they are.
/// Set    "col='text'" or "col=@param". Empty: the message when nothing is found (then an empty answer is a failure).
/// Elem   the row element of a legacy XML answer.
/// </summary>
sealed record Q(string From = "", string Where = "", string Join = "", string Fields = "", string Order = "",
    Func<Db, P, IEnumerable<JsonObject>>? Rows = null, string Set = "", bool Del = false, bool Distinct = false,
    string? Empty = null, string Elem = "Table");

sealed class Db
{
    public static readonly JsonSerializerOptions Json = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly JsonSerializerOptions Indented = new(Json) { WriteIndented = true };
    static readonly JsonDocumentOptions Lenient = new() { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
    // key column of the tables that ext_/sel_ fields look up and of the uploaded tables that keep the terminal's field names
    // ("a+b" a key of two columns); other tables: <table>_id, given out when an uploaded row has none
    static readonly Dictionary<string, string> Keys = new() { ["c102"] = "c102_id_item", ["c202"] = "c202_id_supp", ["c209"] = "c209_id_supp",
        ["bucket_info"] = "bucket_code", ["fsys"] = "var_mac+code" };

    readonly Dictionary<string, List<JsonObject>> tables = new(StringComparer.OrdinalIgnoreCase);
    int seq;

    public List<JsonObject> T(string name) => tables.TryGetValue(name, out var l) ? l : tables[name] = [];
    public static string KeyOf(string table) => Keys.GetValueOrDefault(table, table + "_id");
    static string KeyIn(JsonObject row, string key) => string.Join("\n", key.Split('+').Select(k => S(row[k])));

    public static Db Load(string text)
    {
        var db = new Db();
        foreach (var (name, rows) in JsonNode.Parse(text, null, Lenient)!.AsObject())
            db.T(name).AddRange(rows!.AsArray().Select(r => (JsonObject)r!.DeepClone()));
        return db;
    }

    public string Save() => new JsonObject(tables.Select(t =>
        KeyValuePair.Create(t.Key, (JsonNode?)new JsonArray(t.Value.Select(r => (JsonNode)r.DeepClone()).ToArray())))).ToJsonString(Indented);

    public static string S(JsonNode? n) => n is null ? "" : n.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString();
    public static decimal D(JsonNode? n) => decimal.TryParse(S(n), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
    public static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    public static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    public string NewId(string prefix) => $"{prefix}{DateTime.Now:yyyyMMddHHmmss}{++seq:000}";

    /// <summary>The row of table whose key column is key.</summary>
    public JsonObject? Find(string table, string key) => key == "" ? null : T(table).FindLast(r => Same(S(r[KeyOf(table)]), key));

    /// <summary>The value of a field expression (see Q) for a row; null when there is none.</summary>
    public JsonNode? Get(JsonObject row, string expr)
    {
        if (row.TryGetPropertyValue(expr, out var v)) return v;
        if (expr.StartsWith('\'')) return JsonValue.Create(expr.Trim('\''));
        int colon = expr.IndexOf(':');
        if (colon > 0)
        {
            string x = S(Get(row, expr[(colon + 1)..]));
            return JsonValue.Create(expr[..colon] switch
            {
                "unit" => x == "g" ? "0" : "1",
                "bool" => x is "Y" or "y" or "1" or "true" or "True" ? "true" : "false",
                "inv" => x == "in" ? "0" : "1",
                "num" => x == "" ? "0" : x,
                _ => throw new ArgumentException("unknown field function: " + expr),
            });
        }
        if (expr.StartsWith("ext_") && expr.IndexOf("__", StringComparison.Ordinal) is int sep and > 4)
        {
            string col = expr[4..sep];
            return Find(col[..col.IndexOf('_')], S(Get(row, expr[(sep + 2)..])))?[col];
        }
        if (expr.StartsWith("sel_"))
        {
            string col = expr[4..], code = S(Get(row, col));
            if (col.EndsWith("_id_sup") || col.EndsWith("_id_supp")) return Find("c202", code)?["c202_var_supp"];
            if (col.EndsWith("_id_wh")) return Find("c103", code)?["c103_var_wh"];
            return row.ContainsKey(col) ? JsonValue.Create(code) : null;
        }
        return null;
    }

    /// <summary>Runs an interface: the answer's rows, or Fail.</summary>
    public List<JsonObject> Run(Q q, P p)
    {
        if (q.Set != "" || q.Del)
        {
            var hit = T(q.From).Where(r => Match(r, q.Where, p)).ToList();
            if (hit.Count == 0 && !q.Del) throw new Fail(q.Empty ?? "没有找到对应的记录");
            if (q.Del) T(q.From).RemoveAll(hit.Contains);
            foreach (var r in hit)
                foreach (var s in Split(q.Set, ','))
                {
                    int e = s.IndexOf('=');
                    string val = s[(e + 1)..];
                    r[s[..e]] = val.StartsWith('@') ? p.V(val[1..]) : val.Trim('\'');
                }
            return [];
        }
        var rows = (q.Rows != null ? q.Rows(this, p) : Base(q.From)).Select(r => (JsonObject)r.DeepClone()).ToList();
        foreach (var j in Split(q.Join, ';')) rows = JoinRows(rows, j);
        rows = Sort(rows.Where(r => Match(r, q.Where, p)).ToList(), q.Order);
        if (q.Fields != "") rows = rows.Select(r => Project(r, q.Fields)).ToList();
        if (q.Distinct) rows = rows.DistinctBy(r => r.ToJsonString()).ToList();
        if (rows.Count == 0 && q.Empty != null) throw new Fail(q.Empty);
        return rows;
    }

    IEnumerable<JsonObject> Base(string from)
    {
        var part = from.Split(" as ");
        if (part.Length == 1) return T(from);
        string was = part[0] + "_", now = part[1] + "_";
        return T(part[0]).Select(r => new JsonObject(r.Select(kv => KeyValuePair.Create(
            kv.Key.StartsWith(was) ? now + kv.Key[was.Length..] : kv.Key, kv.Value?.DeepClone()))));
    }

    List<JsonObject> JoinRows(List<JsonObject> rows, string spec)
    {
        char mode = spec[0] is '*' or '!' ? spec[0] : ' ';
        if (mode != ' ') spec = spec[1..];
        int colon = spec.IndexOf(':');
        string table = spec[..colon];
        var on = spec[(colon + 1)..].Split('&').Select(c => c.Split('=')).ToArray();
        var result = new List<JsonObject>();
        foreach (var row in rows)
        {
            var want = on.Select(c => S(Get(row, c[1]))).ToArray();
            var hits = want.Contains("") ? [] : T(table).Where(j => on.Select((c, i) => Same(S(j[c[0]]), want[i])).All(b => b)).ToList();
            if (hits.Count == 0) { if (mode == ' ') result.Add(row); }
            else if (mode == '*') result.AddRange(hits.Select(h => Merge((JsonObject)row.DeepClone(), h)));
            else result.Add(Merge(row, hits[^1]));
        }
        return result;
    }

    public static JsonObject Merge(JsonObject row, JsonObject other)
    {
        foreach (var (k, v) in other)
            if (!row.ContainsKey(k)) row[k] = v?.DeepClone();
        return row;
    }

    public bool Match(JsonObject row, string where, P p)
    {
        foreach (var term in Split(where, ','))
        {
            int c = term.IndexOf("==", StringComparison.Ordinal), n = term.IndexOf("!=", StringComparison.Ordinal);
            if (c > 0 || n > 0)
            {
                int at = c > 0 ? c : n;
                string text = term[(at + 2)..];
                if (Same(S(Get(row, term[..at])), text.StartsWith('@') ? p.V(text[1..]) : text) != c > 0) return false;
                continue;
            }
            int i = term.IndexOfAny(['=', '^']);
            string name = term[..i];
            bool optional = name.EndsWith('?');
            string value = p.V(optional ? name[..^1] : name);
            if (optional && value == "") continue;
            bool prefix = term[i] == '^';
            if (!term[(i + 1)..].Split('|').Any(col => prefix
                    ? S(Get(row, col)).StartsWith(value, StringComparison.OrdinalIgnoreCase)
                    : Same(S(Get(row, col)), value)))
                return false;
        }
        return true;
    }

    List<JsonObject> Sort(List<JsonObject> rows, string order)
    {
        IOrderedEnumerable<JsonObject>? sorted = null;
        foreach (var key in Split(order, ','))
        {
            bool desc = key.StartsWith('-');
            string col = desc ? key[1..] : key;
            Func<JsonObject, string> f = r => S(Get(r, col));
            sorted = sorted == null
                ? (desc ? rows.OrderByDescending(f, Order) : rows.OrderBy(f, Order))
                : (desc ? sorted.ThenByDescending(f, Order) : sorted.ThenBy(f, Order));
        }
        return sorted?.ToList() ?? rows;
    }

    // numbers by value, dates whatever their separator ("2025-03-01 08:00:00" / "2025-03-01T08:00:00"), the rest by text
    static readonly Comparer<string> Order = Comparer<string>.Create((a, b) =>
        decimal.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out var x) &&
        decimal.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out var y)
            ? x.CompareTo(y) : string.CompareOrdinal(a.Replace('T', ' '), b.Replace('T', ' ')));

    JsonObject Project(JsonObject row, string fields)
    {
        var o = new JsonObject();
        foreach (var f in Split(fields, ','))
        {
            int e = f.IndexOf('=');
            var v = Get(row, e < 0 ? f : f[(e + 1)..]);
            if (v != null) o[e < 0 ? f : f[..e]] = v.DeepClone();
        }
        return o;
    }

    static string[] Split(string s, char c) => s.Split(c, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>Stores a row: merged into the row with the same key, else added (a missing key gets a new id).</summary>
    public JsonObject Upsert(string table, JsonObject row, Action<JsonObject, bool>? check = null)
    {
        string key = KeyOf(table);
        if (!Keys.ContainsKey(table) && S(row[key]) == "") row[key] = NewId(table.ToUpperInvariant());
        var list = T(table);
        int at = list.FindIndex(r => Same(KeyIn(r, key), KeyIn(row, key)));
        var merged = at < 0 ? row : Merge((JsonObject)row.DeepClone(), list[at]);
        check?.Invoke(merged, at < 0);
        if (at < 0) list.Add(merged); else list[at] = merged;
        return merged;
    }

    /// <summary>Stores the request's parameters as a row of a table with the legacy service's field names.</summary>
    public JsonObject Insert(string table, P p)
    {
        var row = new JsonObject(p.Select(kv => KeyValuePair.Create(kv.Key, (JsonNode?)kv.Value)));
        row["created"] = Now();
        return Upsert(table, row);
    }
}
