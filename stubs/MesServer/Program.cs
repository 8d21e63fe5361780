// Stand-in for the MES/ERP server that the weighing terminal reaches at http://<ServerIP>:<ServerPort>/<apiname>/ (apiname "mes"):
//   POST /mes/api/sys/queryInterface      id_qry=X&var_mac=...  -> {"int_result":0,"var_result":"","data":[rows]}
//   POST /mes/api/Base/updateFromTerminal datas=[{"table":"w01","btn":"save","rows":[...]}] -> {"int_result":0,...}
//   POST /mes/ws/<service> (also /mes/api/ws/<service>)  form fields -> <Return xmlns="http://www.torvitor.cn">
//        <Result>success|failure</Result><Data>rows</Data><Message>error</Message></Return>   (the legacy XML web service)
//   GET  /mes/api/sys/upgrade?file=X&var_mac=...  and  GET /mes/files/X  -> the file X that Interfaces.Files makes from the tables
//        for the asking terminal, 404 for another name
// Bodies are form-urlencoded without '+' for space; the terminal writes '&' inside values as <!---> (datas) or <!!> (serials).
// The data starts from seed.json and takes in what the terminal uploads; it lives in memory and, when a data file is given,
// is saved there after every change and read back at the next start.
// Usage: MesServer [port=18080] [data file]     (listens on 127.0.0.1 only)
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using static MesServer.Db;

namespace MesServer;

static class Program
{
    static readonly XNamespace Ns = "http://www.torvitor.cn";
    static readonly Regex SqlDate = new(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}$");
    static readonly Regex JsonDate = new(@"^(\d{4}-\d{2}-\d{2})T(\d{2}:\d{2}:\d{2})(\.\d+)?(Z|[+-]\d{2}:\d{2})?$");
    static Db db = null!;
    static string? dataFile;
    static string saved = "";

    static int Main(string[] args)
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        int port = args.Length > 0 ? int.Parse(args[0]) : 18080;
        dataFile = args.Length > 1 ? Path.GetFullPath(args[1]) : null;
        string from = dataFile != null && File.Exists(dataFile) ? dataFile : Path.Combine(AppContext.BaseDirectory, "seed.json");
        db = Db.Load(File.ReadAllText(from));
        saved = db.Save();

        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Console.WriteLine($"MesServer: http://127.0.0.1:{port}/mes/  data from {from}{(dataFile != null ? ", saved to " + dataFile : "")}");
        while (true)
        {
            var ctx = listener.GetContext();
            try { Handle(ctx); }
            catch (Exception e)
            {
                Console.WriteLine(e);
                try { ctx.Response.Abort(); } catch (Exception) { }
            }
        }
    }

    static void Handle(HttpListenerContext ctx)
    {
        string path = ctx.Request.Url!.AbsolutePath, body;
        using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
        var p = Form(body);
        (int status, string type, string text, string note) answer;
        byte[]? file = null;
        string? ws = Regex.Match(path, "^/mes/(?:api/)?ws/([^/]+)$", RegexOptions.IgnoreCase) is { Success: true } m ? m.Groups[1].Value : null;
        string? fileName = ctx.Request.HttpMethod != "GET" ? null
            : Same(path, "/mes/api/sys/upgrade") ? Form(ctx.Request.Url.Query.TrimStart('?')).V("file")
            : path.StartsWith("/mes/files/", StringComparison.OrdinalIgnoreCase) ? Unescape(path["/mes/files/".Length..]) : null;
        if (fileName != null)
        {
            var asker = Form(ctx.Request.Url.Query.TrimStart('?'));
            asker["var_ip"] = ctx.Request.RemoteEndPoint.Address.ToString();
            file = Interfaces.Files.TryGetValue(fileName, out var made) ? Interfaces.FileOf(made, db, asker) : null;
            answer = file != null ? (200, "application/octet-stream", "", $"{fileName} ({file.Length} bytes)")
                : (404, "text/plain", "no such file: " + fileName, "no such file: " + fileName);
        }
        else if (ctx.Request.HttpMethod != "POST")
            answer = (405, "text/plain", "POST only", "");
        else if (Same(path, "/mes/api/sys/queryInterface"))
            answer = Answer(() => Queries(p), "id_qry=" + p.V("id_qry"));
        else if (Same(path, "/mes/api/Base/updateFromTerminal"))
            answer = Answer(() => Upload(p), "datas");
        else if (ws != null)
        {
            string name = ws.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) ? ws[..^4] : ws;
            var q = Interfaces.Services.GetValueOrDefault(name);
            answer = Answer(() => db.Run(q ?? throw new Fail($"未知的服务 {name}"), p), name, q?.Elem ?? "Table");
        }
        else
            answer = (404, "text/plain", "not served: " + path, "");

        Console.WriteLine($"{DateTime.Now:HH:mm:ss} {path} {answer.note}");
        byte[] bytes = file ?? Encoding.UTF8.GetBytes(answer.text);
        ctx.Response.StatusCode = answer.status;
        ctx.Response.ContentType = file != null ? answer.type : answer.type + "; charset=utf-8";
        ctx.Response.ContentLength64 = bytes.Length;
        ctx.Response.OutputStream.Write(bytes);
        ctx.Response.Close();
        Persist();
    }

    static P Form(string body)
    {
        var p = new P();
        foreach (var part in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int e = part.IndexOf('=');
            string name = Unescape(e < 0 ? part : part[..e]), value = e < 0 ? "" : Unescape(part[(e + 1)..]);
            p[name] = value.Replace("<!--->", "&").Replace("<!!>", "&");   // a repeated name: the last one counts
        }
        return p;
    }

    static string Unescape(string s)
    {
        try { return Uri.UnescapeDataString(s); }
        catch (UriFormatException) { return s; }
    }

    // runs an interface; Fail becomes the failure answer, in JSON or (with the row element's name) in XML
    static (int, string, string, string) Answer(Func<List<JsonObject>> run, string what, string? xmlRow = null)
    {
        List<JsonObject> rows;
        string error = "";
        try { rows = run(); }
        catch (Fail f) { rows = []; error = f.Message; }
        catch (Exception e) { rows = []; error = "服务器错误：" + e.Message; Console.WriteLine(e); }
        string note = $"{what} -> {(error == "" ? rows.Count + " rows" : "failure: " + error)}";
        if (xmlRow != null)
            return (200, "text/xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + new XElement(Ns + "Return",
                new XElement(Ns + "Result", error == "" ? "success" : "failure"),
                new XElement(Ns + "Data", rows.Select(r => new XElement(Ns + xmlRow, r.Select(kv => new XElement(Ns + kv.Key, XmlText(kv.Value)))))),
                new XElement(Ns + "Message", error)).ToString(SaveOptions.DisableFormatting), note);
        var answer = new JsonObject
        {
            ["int_result"] = error == "" ? 0 : 1,
            ["var_result"] = error,
            ["data"] = new JsonArray(rows.Select(r => (JsonNode)r).ToArray()),
        };
        return (200, "application/json", answer.ToJsonString(Json), note);
    }

    // dates go out as xs:dateTime, as the web service's serializer wrote them
    static string XmlText(JsonNode? v) => S(v) is var s && SqlDate.IsMatch(s) ? s.Replace(' ', 'T') : S(v);

    static List<JsonObject> Queries(P p) =>
        db.Run(Interfaces.Queries.GetValueOrDefault(p.V("id_qry")) ?? throw new Fail($"未知的查询 id_qry={p.V("id_qry")}"), p);

    static List<JsonObject> Upload(P p)
    {
        JsonArray blocks;
        try { blocks = JsonNode.Parse(p.V("datas")) as JsonArray ?? throw new Fail("datas 应为数组"); }
        catch (System.Text.Json.JsonException e) { throw new Fail("datas 不是 JSON：" + e.Message); }
        foreach (var block in blocks) Store(block as JsonObject ?? throw new Fail("datas 的元素应为对象"));
        return [];
    }

    // one {table, btn, rows} block; a row's childdata holds blocks of its detail tables (pr06 -> pr061); times that come as
    // JSON dates (2025-03-01T09:12:30) are kept as the terminal's local time in the server's form (2025-03-01 09:12:30)
    static void Store(JsonObject block)
    {
        string table = S(block["table"]);
        if (!Interfaces.Uploads.TryGetValue(table, out var check)) throw new Fail($"不接收表 {table} 的数据");
        foreach (var node in block["rows"] as JsonArray ?? [])
        {
            var row = (JsonObject)(node as JsonObject ?? throw new Fail($"表 {table} 的行应为对象")).DeepClone();
            var children = row["childdata"] as JsonObject;
            row.Remove("childdata");
            foreach (var (name, value) in row.ToList())
                if (JsonDate.Match(S(value)) is { Success: true } d) row[name] = d.Groups[1].Value + " " + d.Groups[2].Value;
            db.Upsert(table, row, check == null ? null : (merged, isNew) => check(db, merged, isNew));
            foreach (var (_, child) in children ?? [])
                if (child is JsonObject sub && sub["table"] != null) Store(sub);
        }
    }

    static void Persist()
    {
        if (dataFile == null) return;
        string now = db.Save();
        if (now == saved) return;
        File.WriteAllText(dataFile + ".tmp", now);
        File.Move(dataFile + ".tmp", dataFile, true);
        saved = now;
    }
}
