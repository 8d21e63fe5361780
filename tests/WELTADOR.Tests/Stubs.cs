using System;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace WELTADOR.Tests
{
    /// <summary>
    /// Where the stand-ins that stubs/start.sh started keep their data.
    /// </summary>
    static class Stubs
    {
        public static string DataDirectory
        {
            get
            {
                // STUBS_DATA wins. Otherwise the folder five levels above the test output
                // directory is used.
                return Environment.GetEnvironmentVariable("STUBS_DATA")
                    ?? Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/data"));
            }
        }

        /// <summary>
        /// The JSON line of a file that contains the mark, waited for up to 5 s.
        /// </summary>
        public static JObject WaitForLine(string file, string mark)
        {
            // 50 polls of 100 ms, the 5 s of the summary.
            for (int i = 0; i < 50; i++)
            {
                if (File.Exists(file))
                {
                    // The file is read whole on each poll, and the last matching line is taken, so
                    // a reprint gives its newest record.
                    string line = File.ReadAllLines(file).LastOrDefault(l => l.Contains(mark));
                    if (line != null)
                        return JObject.Parse(line);
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("no line with " + mark + " in " + file);
        }
    }
}
