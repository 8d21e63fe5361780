/*
 * Appends one timestamped line per call to the log file at InitCommonVars.LogFilePath, creating
 * its folder first, while a static lock keeps concurrent callers from interleaving their writes.
 */
using System;
using System.IO;
using System.Text;

namespace DataAccess
{
    /// <summary>
    /// 错误日志：每行“时间\t来源:信息”，gb2312 编码，由 Form_sqllog 显示
    /// </summary>
    public class Log
    {
        private static readonly object locker = new object();

        public static void WriteLog(string source, string message)
        {
            // Any failure, such as a bad path or a locked file, is swallowed, so the call returns
            // normally even when nothing was written.
            try
            {
                lock (locker)
                {
                    string file = InitGlobalVars.InitCommonVars.LogFilePath;
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + source + ":" + message + "\r\n", Encoding.GetEncoding("gb2312"));
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
