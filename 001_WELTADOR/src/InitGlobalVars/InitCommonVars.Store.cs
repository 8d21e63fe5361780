/*
 * Loads the current terminal's settings into the shared g_CurrentTerminal object using the server
 * query terminal_qry with database.TerminalCode. Only the first returned row is used, and it
 * supplies the warehouse, the stock-mode switch and the scale names.
 */
using System;
using DataAccess;
using Newtonsoft.Json.Linq;

namespace InitGlobalVars
{
    /// <summary>
    /// 全局变量：仓库作业使用的部分
    /// </summary>
    public static partial class InitCommonVars
    {
        /// <summary>
        /// 从服务器装入当前终端的所属仓库和仓库作业模式开关
        /// </summary>
        public static bool LoadCurrentTerminal()
        {
            try
            {
                JArray rows = database.Query(string.Format("id_qry={0}&var_mac={1}", "terminal_qry", database.TerminalCode));
                // A null or empty result returns false and leaves g_CurrentTerminal unchanged.
                // Missing properties are stored as empty strings.
                if (rows == null || rows.Count == 0)
                    return false;
                g_CurrentTerminal.wh = rows[0]["wh"] == null ? "" : rows[0]["wh"].ToString();
                g_CurrentTerminal.StockMode = rows[0]["stock_mode"] == null ? "" : rows[0]["stock_mode"].ToString();
                g_CurrentTerminal.ScaleNames = rows[0]["scale_names"] == null ? "" : rows[0]["scale_names"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                // An exception during the query or the assignments is logged and returns false,
                // and any fields already assigned keep their new values.
                Log.WriteLog("InitCommonVars.LoadCurrentTerminal", ex.Message);
            }
            return false;
        }
    }
}
