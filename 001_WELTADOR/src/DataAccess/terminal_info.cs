/*
 * Downloads a named upgrade file from the web service into InitCommonVars.MfsDirectory, creating
 * the directory first if needed. The result is inverted: false after a completed download, and
 * true when any exception was caught and logged.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;

namespace DataAccess
{
    /// <summary>
    /// 终端信息与升级
    /// </summary>
    public class terminal_info
    {
        /// <summary>
        /// 从服务器下载升级文件到 MfsDirectory
        /// </summary>
        /// <returns>下载失败返回 true</returns>
        public static bool Upgrade(string filename)
        {
            try
            {
                // The file name and terminal code are URL-escaped, and a null terminal code is
                // sent as an empty value.
                string url = database.GetWebServiceUrl() + ConfigurationManager.AppSettings["apiname"] + "/api/sys/upgrade?file=" + Uri.EscapeDataString(filename)
                    + "&var_mac=" + Uri.EscapeDataString(database.TerminalCode ?? "");
                Directory.CreateDirectory(InitGlobalVars.InitCommonVars.MfsDirectory);
                using (WebClient client = new WebClient())
                {
                    client.Headers.Add("X-Token", "YOUR_API_TOKEN");
                    // The target path is the directory string plus the file name, with no
                    // separator added, so MfsDirectory must end in one.
                    client.DownloadFile(url, InitGlobalVars.InitCommonVars.MfsDirectory + filename);
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.WriteLog("terminal_info.Upgrade", ex.Message);
            }
            return true;
        }
    }
}
