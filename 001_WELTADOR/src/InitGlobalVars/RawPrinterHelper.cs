/*
 * Sends a block of unmanaged print bytes to a printer unchanged. The bytes are copied into a
 * managed array and piped to the lp command with the raw option. The result is true only when lp
 * exits with code zero; any exception is logged and reported as false.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace InitGlobalVars
{
    /// <summary>
    /// 把打印数据原样发送到打印机（系统打印服务的 lp -o raw）
    /// </summary>
    public class RawPrinterHelper
    {
        public static bool SendBytesToPrinter(string printerName, IntPtr bytes, int count)
        {
            byte[] data = new byte[count];
            Marshal.Copy(bytes, data, 0, count);
            try
            {
                // A null or empty printer name leaves out -d, so lp prints to its default printer.
                ProcessStartInfo info = new ProcessStartInfo("lp", "-o raw" + (string.IsNullOrEmpty(printerName) ? "" : " -d \"" + printerName + "\""));
                info.UseShellExecute = false;
                info.RedirectStandardInput = true;
                using (Process p = Process.Start(info))
                {
                    p.StandardInput.BaseStream.Write(data, 0, count);
                    p.StandardInput.Close();
                    p.WaitForExit();
                    return p.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                InitCommonVars.WriteLog("RawPrinterHelper", ex.Message);
                return false;
            }
        }
    }
}
