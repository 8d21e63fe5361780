using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IxteTix;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WELTADOR.Tests
{
    public class GatewayPrintTests
    {
        // Answers one request on a listener the way the gateway does, and hands back what came in.
        static Thread Answer(TcpListener listener, string reply, StringBuilder received)
        {
            Thread t = new Thread(() =>
            {
                using (Socket s = listener.AcceptSocket())
                {
                    byte[] buf = new byte[65536];
                    int n = s.Receive(buf);
                    lock (received) received.Append(Encoding.UTF8.GetString(buf, 0, n));
                    s.Send(Encoding.UTF8.GetBytes(reply));
                    Thread.Sleep(200);
                }
            });
            t.Start();
            return t;
        }

        [Fact]
        public void DoPrint_sends_the_label_job_gzipped_in_base64()
        {
            TcpListener cmd = new TcpListener(IPAddress.Loopback, 19201);
            TcpListener prt = new TcpListener(IPAddress.Loopback, 19202);
            cmd.Start(); prt.Start();
            try
            {
                StringBuilder cmdIn = new StringBuilder(), prtIn = new StringBuilder();
                Thread a = Answer(cmd, "SCALE;ok;1;S1;", cmdIn);
                Thread b = Answer(prt, "Print;ok;", prtIn);

                NORTATIXClient client = new NORTATIXClient("127.0.0.1", 19201);
                PrtModel job = new PrtModel() { template = "weight", data = "{\"material_code\":\"M001\"}", eqiupname = "P1", pos = 2 };
                client.DoPrint(Newtonsoft.Json.JsonConvert.SerializeObject(job));
                a.Join(5000); b.Join(5000);

                Assert.Equal("SCALE;1;counts;", cmdIn.ToString());
                string sent = prtIn.ToString();
                Assert.StartsWith("Print;", sent);
                JObject decoded = JObject.Parse(GZipUtil.DecompressString(sent.Substring("Print;".Length)));
                Assert.Equal("weight", (string)decoded["template"]);
                Assert.Equal(2, (int)decoded["pos"]);
                Assert.Contains("M001", (string)decoded["data"]);
            }
            finally
            {
                cmd.Stop(); prt.Stop();
            }
        }
    }
}
