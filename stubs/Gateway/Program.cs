// Stand-in for the NORTATIX gateway: the box IxteTix.NORTATIXClient talks to on 127.0.0.1:19201
// (scales, infrared, battery, PLC, lifting poker, light, lamp) and :19202 (label printer).
// It speaks the client's unframed text protocol: a request is "Head;field;...", an answer is
// "Head;ok;fields...;|" (or "Head;err;why;|"); the client splits it on '|' and ';' and reads
// field [1] == "ok". Every answer is computed from the simulated devices' state kept in memory.
// Print jobs ("Print;" + base64(gzip(JSON))) are decoded and appended, one JSON line each, to a file.
//
// Usage: Gateway [--port 19201] [--prints prints.jsonl]   (print port = port + 1)
//
// Beyond the client's requests, for tests: "SCALE;n;load;<w>;" puts a load on scale n (in its unit),
// "SCALE;n;stable;0|1;" sets motion, "Infrared;set;<v>;" and "Battery;set;<v>;" set those readings,
// and "Plc;", "Lamp;", "Light;", "LiftingPoker;" with no argument answer their current state.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

// Runs two loopback listeners, the print one on a pool task and the command one on the main
// thread, and gives each accepted socket its own background thread, which a SocketException ends
// quietly. Each chunk a command socket receives is taken as one whole request and answered under
// one lock, also held for the print counter and file append. A scale turns Load into counts of
// Load×10000, then into weight through CalZero, Span and ZeroOffset, rounded to Increment. Print
// bytes pile up until the base64 length is a multiple of four and the gzip decodes with a matching
// length trailer.
int port = 19201;
string printsPath = "prints.jsonl";
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    else if (args[i] == "--prints") printsPath = args[i + 1];
}
printsPath = Path.GetFullPath(printsPath);

var gateway = new Gateway(printsPath);
var cmd = new TcpListener(IPAddress.Loopback, port);
var prt = new TcpListener(IPAddress.Loopback, port + 1);
cmd.Start();
prt.Start();
Console.WriteLine($"NORTATIX gateway stand-in: commands on 127.0.0.1:{port}, prints on 127.0.0.1:{port + 1} -> {printsPath}");
_ = Task.Run(() => Accept(prt, gateway.ServePrints));
Accept(cmd, gateway.ServeCommands);

static void Accept(TcpListener listener, Action<Socket> serve)
{
    while (true)
    {
        Socket s = listener.AcceptSocket();
        new Thread(() => { using (s) { try { serve(s); } catch (SocketException) { } } }) { IsBackground = true }.Start();
    }
}

sealed class Scale
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    public string Name;
    public double Load;              // what lies on the platform, in the scale's unit
    public bool Stable = true;
    public long CalZero;             // counts at the calibrated zero
    public double Span = 0.0001;     // unit per count
    public double ZeroOffset, Tare;
    public double Max = 60;
    public string Unit = "kg";
    public double Increment = 0.01;

    public long Counts => (long)Math.Round(Load * 10000);
    public int Digitals => Increment >= 1 ? 0 : Increment.ToString("0.#########", Inv).Length - 2;
    double Raw => (Counts - CalZero) * Span;
    public double Round(double w) => Math.Round(Math.Round(w / Increment) * Increment, Digitals);
    public double Gross => Round(Raw - ZeroOffset);
    public string F(double w) => w.ToString("F" + Digitals, Inv);

    public string All() => string.Join(";", "SCALE", "ok", F(Gross), F(Tare), F(Round(Gross - Tare)), Unit,
        Stable ? "1" : "0", Gross > Max ? "1" : "0", Gross < 0 ? "1" : "0",
        Increment.ToString(Inv), Digitals.ToString(), Counts.ToString(), "|");

    public string Std => string.Join(",", Max.ToString(Inv), Unit, Increment.ToString(Inv));

    // zero, tare, cleartare, taredigital, setweistd, setstd: null when done, else why not
    public string Do(string op, string arg)
    {
        switch (op)
        {
            case "zero":
                if (!Stable) return "motion";
                if (Tare != 0) return "tare";
                ZeroOffset = Raw;
                return null;
            case "tare":
                if (!Stable) return "motion";
                if (Gross < 0) return "range";
                Tare = Gross;
                return null;
            case "cleartare":
                Tare = 0;
                return null;
            case "taredigital":
                double t;
                if (!Num(arg, out t) || t < 0 || t > Max) return "value";
                Tare = Round(t);
                return null;
            case "setweistd":
                double w;
                if (!Num(arg, out w) || w < 0) return "value";
                if (w == 0) CalZero = Counts;
                else if (Counts <= CalZero) return "span";
                else Span = w / (Counts - CalZero);
                ZeroOffset = 0;
                return null;
            case "setstd":   // "max,unit,increment"
                string[] s = (arg ?? "").Split(',');
                double max, inc;
                if (s.Length != 3 || !Num(s[0], out max) || max <= 0 || s[1] == "" || !Num(s[2], out inc) || inc <= 0) return "value";
                Max = max; Unit = s[1]; Increment = inc;
                return null;
        }
        return "request";
    }

    public static bool Num(string s, out double v) =>
        double.TryParse((s ?? "").Trim().Replace(',', '.'), NumberStyles.Float, Inv, out v);
}

sealed class Gateway
{
    readonly object sync = new object();
    readonly Scale[] scales = { new Scale { Name = "Scale1" }, new Scale { Name = "Scale2" } };
    readonly string printsPath;
    string infrared = "0", battery = "100", light = "Off", lamp = "Off", pokerLeft = "Off", pokerRight = "Off";
    string[] plc = { "", "", "" };
    int printed;

    public Gateway(string printsPath) { this.printsPath = printsPath; }

    public void ServeCommands(Socket s)
    {
        byte[] buf = new byte[4096];
        int n;
        while ((n = s.Receive(buf)) > 0)
        {
            string req = Encoding.UTF8.GetString(buf, 0, n).Trim();
            string ans;
            lock (sync) ans = Answer(req);
            Console.WriteLine($"{req} -> {ans}");
            s.Send(Encoding.UTF8.GetBytes(ans));
        }
    }

    string Answer(string req)
    {
        string[] f = req.Split(';');
        string head = f[0], a1 = f.Length > 1 ? f[1] : "", a2 = f.Length > 2 ? f[2] : "";
        switch (head)
        {
            case "SCALE":
                if (a1 == "1" && a2 == "avs")
                    return scales[0].All() + "!" + scales[1].All() + "!Infrared;ok#" + infrared;
                int no;
                if (!int.TryParse(a1, out no) || no < 1 || no > scales.Length)
                    return "SCALE;err;scale;|";
                Scale sc = scales[no - 1];
                string a3 = f.Length > 3 ? f[3] : null;
                switch (a2)
                {
                    case "counts": return "SCALE;ok;" + scales.Length + ";" + string.Join(";", scales.Select(x => x.Name)) + ";|";
                    case "all": return sc.All();
                    case "getstd": return "SCALE;ok;" + sc.Std + ";|";
                    case "increment": return "SCALE;ok;" + sc.Increment.ToString(CultureInfo.InvariantCulture) + ";|";
                    case "load":
                        double w;
                        if (!Scale.Num(a3, out w)) return "SCALE;err;value;|";
                        sc.Load = w;
                        return sc.All();
                    case "stable":
                        sc.Stable = a3 == "1";
                        return sc.All();
                }
                string why = sc.Do(a2, a3);
                return why == null ? "SCALE;ok;" + a2 + ";|" : "SCALE;err;" + why + ";|";
            case "Infrared":
                if (a1 == "set") infrared = a2;
                return "Infrared;ok#" + infrared + ";|";
            case "Battery":
                if (a1 == "set") battery = a2;
                return "Battery;ok;" + battery + ";|";
            case "Plc":
                if (f.Length >= 4) plc = new[] { a1, a2, f[3] };
                return "Plc;ok;" + string.Join(";", plc) + ";|";
            case "LiftingPoker":
                if (a1 != "")
                {
                    if (a2 != "On" && a2 != "Off" || a1 != "Both" && a1 != "Left" && a1 != "Right")
                        return "LiftingPoker;err;value;|";
                    if (a1 != "Right") pokerLeft = a2;
                    if (a1 != "Left") pokerRight = a2;
                }
                return "LiftingPoker;ok;" + pokerLeft + ";" + pokerRight + ";|";
            case "Light":
                if (a1 != "") light = a1;
                return "Light;ok;" + light + ";|";
            case "Lamp":
                if (a1 != "")
                {
                    if (Array.IndexOf(new[] { "red", "green", "blue", "locker", "Off" }, a1) < 0)
                        return "Lamp;err;value;|";
                    lamp = a1;
                }
                return "Lamp;ok;" + lamp + ";|";
        }
        return head + ";err;request;|";
    }

    // A job may come in several segments: keep reading until the base64 after "Print;" decodes.
    public void ServePrints(Socket s)
    {
        byte[] buf = new byte[65536];
        var job = new StringBuilder();
        int n;
        while ((n = s.Receive(buf)) > 0)
        {
            job.Append(Encoding.UTF8.GetString(buf, 0, n));
            string text = job.ToString().Trim();
            if (text.Length < 6 || text.StartsWith("Print;") && (text.Length - 6) % 4 != 0)
                continue;
            if (!text.StartsWith("Print;"))
            {
                job.Clear();
                s.Send(Encoding.UTF8.GetBytes("Print;err;request;|"));
                continue;
            }
            string json = Decode(text.Substring(6));
            if (json == null)
                continue;
            job.Clear();
            int count;
            lock (sync)
            {
                File.AppendAllText(printsPath, json + "\n");
                count = ++printed;
            }
            Console.WriteLine($"Print job {count}: {json.Length} chars of JSON");
            s.Send(Encoding.UTF8.GetBytes("Print;ok;" + count + ";|"));
        }
    }

    // base64 -> gzip -> JSON, written compact on one line; null while incomplete
    static string Decode(string base64)
    {
        byte[] gz = new byte[base64.Length];
        int len;
        if (!Convert.TryFromBase64String(base64, gz, out len) || len < 18)
            return null;
        try
        {
            using var ms = new MemoryStream(gz, 0, len);
            using var zip = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Decompress);
            using var outMs = new MemoryStream();
            zip.CopyTo(outMs);
            if ((uint)outMs.Length != BitConverter.ToUInt32(gz, len - 4))   // gzip trailer: length of the data
                return null;
            using JsonDocument doc = JsonDocument.Parse(outMs.ToArray());
            using var line = new MemoryStream();
            using (var w = new Utf8JsonWriter(line, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                doc.WriteTo(w);
            return Encoding.UTF8.GetString(line.ToArray());
        }
        catch (Exception)
        {
            return null;
        }
    }
}
