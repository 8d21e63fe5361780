// Stand-in for Microsoft SQL Server: a TDS listener for System.Data.SqlClient (PRELOGIN without TLS, LOGIN7,
// SQL batches, sp_executesql RPCs, transactions, ATTENTION) that keeps its data in a SQLite file.
// Usage: SqlServer [port=14330] [SQLite file; default weltador-sqlserver.db beside the program]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            int port = args.Length > 0 ? int.Parse(args[0]) : 14330;
            string path = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "weltador-sqlserver.db"));
            using (var e = new Engine(path)) e.Exec("PRAGMA journal_mode=WAL");
            // Accepts connections only on the loopback address, where SQL Server can listen on any
            // interface, and the default port differs from SQL Server's 1433.
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port + ", data in " + path);
            int spid = 50;
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                int id = Interlocked.Increment(ref spid);
                new Thread(() => new Session(client, path, id).Run()) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>One client connection: reads TDS messages and answers them.</summary>
    sealed class Session
    {
        readonly TcpClient client;
        readonly Stream stream;
        readonly string path;
        readonly int spid;
        int packetSize = 4096, agreedSize = 4096, packetId;
        long transaction;
        bool executing, attention;
        Engine engine;

        public Session(TcpClient client, string path, int spid)
        {
            this.client = client; this.path = path; this.spid = spid;
            client.NoDelay = true;
            stream = client.GetStream();
        }

        /// <summary>A reader thread queues the client's messages, so that an ATTENTION can stop a running statement.</summary>
        public void Run()
        {
            var queue = new BlockingCollection<(byte Type, byte Status, byte[] Data)>();
            new Thread(() =>
            {
                try
                {
                    byte[] msg;
                    while ((msg = ReadMessage(out byte type, out byte status)) != null)
                    {
                        lock (this)
                        {
                            if (type == 0x06 && executing) { attention = true; engine?.Interrupt(); continue; }
                        }
                        queue.Add((type, status, msg));
                    }
                }
                catch (Exception) { }
                queue.CompleteAdding();
            }) { IsBackground = true }.Start();
            try
            {
                foreach (var (type, status, msg) in queue.GetConsumingEnumerable())
                {
                    // A reset-connection flag only rolls back an open transaction here, whereas
                    // SQL Server's reset also clears session options, temporary tables and other
                    // session state.
                    if ((status & 0x18) != 0 && engine != null && engine.InTransaction) engine.Exec("ROLLBACK");   // pooled connection reset
                    var w = new TdsWriter();
                    lock (this) executing = true;
                    switch (type)
                    {
                        case 0x12: PreLogin(w); break;
                        case 0x10: Login(msg, w); break;
                        case 0x01: Batch(msg, w); break;
                        case 0x03: Rpc(msg, w); break;
                        case 0x0E: TransactionManager(msg, w); break;
                        case 0x06: attention = true; break;
                        // Bulk load and any other message type get error 50000 here, where SQL
                        // Server handles them.
                        default: w.Error(50000, "TDS message type " + type + " is not supported."); w.Done(0xFD, 2, 0, 0); break;
                    }
                    lock (this)
                    {
                        executing = false;
                        if (attention) { w = new TdsWriter(); w.Done(0xFD, 0x20, 0, 0); attention = false; }
                    }
                    Send(w);
                    if (type == 0x10) packetSize = agreedSize;
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (Exception e) { Console.Error.WriteLine("connection " + spid + ": " + e); }
            finally { client.Close(); engine?.Dispose(); }
        }

        byte[] ReadMessage(out byte type, out byte status)
        {
            var header = new byte[8];
            var ms = new MemoryStream();
            type = status = 0;
            do
            {
                if (!ReadFull(header)) return null;
                type = header[0];
                status = header[1];
                var body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFull(body)) return null;
                ms.Write(body, 0, body.Length);
            } while ((status & 0x01) == 0);
            return ms.ToArray();
        }

        bool ReadFull(byte[] buf)
        {
            for (int got = 0, n; got < buf.Length; got += n)
                if ((n = stream.Read(buf, got, buf.Length - got)) <= 0) return false;
            return true;
        }

        /// <summary>Sends a response message (type 4) split into packets of the agreed size.</summary>
        void Send(TdsWriter w)
        {
            byte[] data = w.ToArray();
            int chunk = packetSize - 8, off = 0;
            var packet = new byte[packetSize];
            do
            {
                int len = Math.Min(chunk, data.Length - off);
                bool last = off + len >= data.Length;
                packet[0] = 4; packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((len + 8) >> 8); packet[3] = (byte)(len + 8);
                packet[4] = (byte)(spid >> 8); packet[5] = (byte)spid;
                packet[6] = (byte)(++packetId); packet[7] = 0;
                Array.Copy(data, off, packet, 8, len);
                stream.Write(packet, 0, len + 8);
                off += len;
            } while (off < data.Length);
            stream.Flush();
        }

        void PreLogin(TdsWriter w)
        {
            // options: VERSION, ENCRYPTION (2 = not supported: no TLS), INSTOPT, THREADID, MARS; 5 bytes each + terminator
            int[][] opts = { new[] { 0, 6 }, new[] { 1, 1 }, new[] { 2, 1 }, new[] { 3, 0 }, new[] { 4, 1 } };
            int off = opts.Length * 5 + 1;
            foreach (int[] o in opts) { w.U8(o[0]); w.U8(off >> 8); w.U8(off); w.U8(0); w.U8(o[1]); off += o[1]; }
            w.U8(0xFF);
            w.Bytes(new byte[] { 16, 0, 0x03, 0xE8, 0, 0 });
            w.U8(2); w.U8(0); w.U8(0);
        }

        void Login(byte[] d, TdsWriter w)
        {
            int requested = BitConverter.ToInt32(d, 8);
            string Str(int at) => Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, at), BitConverter.ToUInt16(d, at + 2) * 2);
            string database = Str(68);
            if (database.Length == 0) database = "master";
            // No user name or password is read or checked, and every database name shares the one
            // SQLite file; SQL Server would refuse a bad login (error 18456) or an unknown
            // database (4060).
            try { lock (this) engine = new Engine(path); }
            catch (Exception e)
            {
                w.Error(4060, "Cannot open database \"" + database + "\": " + e.Message, 11);
                w.Done(0xFD, 2, 0, 0);
                return;
            }
            w.EnvString(1, database, "master");
            w.EnvBytes(7, TdsWriter.Collation, new byte[0]);
            w.EnvString(2, "us_english", "");
            w.LoginAck();
            int size = requested <= 0 ? 4096 : Math.Clamp(requested, 512, 32767);
            w.EnvString(4, size.ToString(), packetSize.ToString());
            w.Done(0xFD, 0, 0, 0);
            agreedSize = size;
        }

        static int SkipHeaders(byte[] d) => d.Length >= 4 ? BitConverter.ToInt32(d, 0) : 0;

        void Batch(byte[] d, TdsWriter w)
        {
            int p = SkipHeaders(d);
            Execute(Encoding.Unicode.GetString(d, p, d.Length - p), null, w, false);
        }

        /// <summary>RPC requests: sp_executesql (by id 10 or by name) with its typed parameters.</summary>
        void Rpc(byte[] d, TdsWriter w)
        {
            int p = SkipHeaders(d);
            while (p < d.Length)
            {
                string proc;
                int nameLen = BitConverter.ToUInt16(d, p); p += 2;
                // Procedures other than sp_executesql, whether called by id or by name, end in
                // error 2812, though SQL Server knows them (sp_prepare, sp_execute and others).
                if (nameLen == 0xFFFF) { int id = BitConverter.ToUInt16(d, p); p += 2; proc = id == 10 ? "sp_executesql" : "procedure id " + id; }
                else { proc = Encoding.Unicode.GetString(d, p, nameLen * 2); p += nameLen * 2; }
                p += 2;   // option flags
                var values = new List<object>();
                var named = new Dictionary<string, object>();
                bool ok = true;
                try
                {
                    while (p < d.Length && d[p] != 0x80 && d[p] != 0xFF && d[p] != 0xFE)
                    {
                        string name = Encoding.Unicode.GetString(d, p + 1, d[p] * 2);
                        p += 1 + d[p] * 2 + 1;   // name, status flags
                        object v = RpcParams.Read(d, ref p);
                        values.Add(v);
                        if (values.Count > 2 && name.Length > 0) named[(name.StartsWith("@") ? name : "@" + name).ToLowerInvariant()] = v;
                    }
                }
                catch (SqlError e) { ok = false; w.Error(e.Number, e.Message); p = d.Length; }
                if (ok && string.Equals(proc.TrimStart('[').TrimEnd(']'), "sp_executesql", StringComparison.OrdinalIgnoreCase) && values.Count > 0 && values[0] is string sql)
                    ok = Execute(sql, named, w, true);
                else if (ok)
                {
                    ok = false;
                    w.Error(2812, "Could not find stored procedure '" + proc + "'.");
                }
                w.ReturnStatus(ok ? 0 : -6);
                bool more = p < d.Length;
                w.Done(0xFE, (ok ? 0 : 2) | (more ? 1 : 0), 0xE0, 0);
                if (more) p++;   // batch separator
            }
        }

        /// <summary>Runs a batch statement by statement: result sets and DONE/DONEINPROC counts; stops at the first error.</summary>
        bool Execute(string text, Dictionary<string, object> prms, TdsWriter w, bool inProc)
        {
            byte token = inProc ? (byte)0xFF : (byte)0xFD;
            try
            {
                List<Statement> stmts = TSql.Translate(text);
                if (stmts.Count == 0 && !inProc) w.Done(token, 0, 0, 0);
                for (int i = 0; i < stmts.Count; i++)
                {
                    StmtResult r = engine.Run(stmts[i], prms);
                    int more = i < stmts.Count - 1 || inProc ? 1 : 0;
                    if (r.Names != null) w.Results(r);
                    w.Done(token, more | (r.Count >= 0 ? 0x10 : 0), r.Cmd, Math.Max(r.Count, 0));
                }
                return true;
            }
            catch (Exception e)
            {
                // The batch stops at the first failing statement, while SQL Server with XACT_ABORT
                // off goes on with the next statement after many statement-level errors, such as a
                // constraint violation.
                var err = e as SqlError ?? (e.InnerException as SqlError) ?? SqlError.FromSqlite(e.Message);
                Console.Error.WriteLine("connection " + spid + ": error " + err.Number + ": " + err.Message);
                w.Error(err.Number, err.Message);
                w.Done(token, inProc ? 3 : 2, 0, 0);
                return false;
            }
        }

        /// <summary>Begin / commit / rollback requests of SqlConnection.BeginTransaction.</summary>
        void TransactionManager(byte[] d, TdsWriter w)
        {
            int p = SkipHeaders(d), request = BitConverter.ToUInt16(d, p);
            byte[] descriptor = BitConverter.GetBytes(transaction);
            try
            {
                switch (request)
                {
                    case 5:
                        engine.Exec("BEGIN");
                        descriptor = BitConverter.GetBytes(transaction = ((long)spid << 32) + Environment.TickCount);
                        w.EnvBytes(8, descriptor, new byte[0]);
                        break;
                    case 7: case 8:
                        if (engine.InTransaction) engine.Exec(request == 7 ? "COMMIT" : "ROLLBACK");
                        w.EnvBytes(request == 7 ? 9 : 10, new byte[0], descriptor);
                        transaction = 0;
                        break;
                    // Save-point and distributed-transaction requests fail here, though SQL Server
                    // supports them.
                    default: throw new SqlError(50000, "Transaction request " + request + " is not supported.");
                }
                w.Done(0xFD, 0, 0, 0);
            }
            catch (SqlError e) { w.Error(e.Number, e.Message); w.Done(0xFD, 2, 0, 0); }
        }
    }
}
