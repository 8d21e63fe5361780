/*
 * Detects another running copy of this program. Each other process's command line is read from
 * /proc, or its main module path where /proc has no entry, and searched for the entry assembly's
 * file name.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace WELTADOR.Common
{
    /// <summary>
    /// 程序单实例
    /// </summary>
    public class InstanceManager
    {
        /// <summary>
        /// 另一个正在运行的本程序进程，没有时返回 null
        /// </summary>
        public static Process RunningInstance()
        {
            Process current = Process.GetCurrentProcess();
            string exe = Path.GetFileName(Assembly.GetEntryAssembly().Location);
            foreach (Process p in Process.GetProcesses())
            {
                // IndexOf is a substring match, so a command line that names an interpreter
                // followed by the exe path also counts.
                if (p.Id != current.Id && CommandLine(p).IndexOf(exe) >= 0)
                    return p;
            }
            return null;
        }

        private static string CommandLine(Process p)
        {
            try
            {
                string file = "/proc/" + p.Id + "/cmdline";
                if (File.Exists(file))
                    return File.ReadAllText(file).Replace('\0', ' ');
                return p.MainModule.FileName;
            }
            catch
            {
                // Processes whose details can't be read return an empty string and never match.
                return "";
            }
        }
    }
}
