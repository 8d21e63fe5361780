using System;
using System.IO;
using System.Linq;
using System.Threading;
using IxteTix;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WELTADOR.Tests
{
    public class GatewayPrintTests
    {
        [Fact]
        public void DoPrint_delivers_the_label_job_to_the_gateway()
        {
            string prints = Path.Combine(Stubs.DataDirectory, "prints.jsonl");
            string mark = Guid.NewGuid().ToString("N");

            NORTATIXClient client = new NORTATIXClient("127.0.0.1", 19201);
            PrtModel job = new PrtModel() { template = "weight", data = "{\"material_code\":\"" + mark + "\"}", eqiupname = "P1", pos = 2 };
            client.DoPrint(Newtonsoft.Json.JsonConvert.SerializeObject(job));

            JObject decoded = Stubs.WaitForLine(prints, mark);
            Assert.Equal("weight", (string)decoded["template"]);
            Assert.Equal(2, (int)decoded["pos"]);
        }
    }
}
