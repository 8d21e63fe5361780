/*
 * Fetches this terminal's warehouse list with the server query wh_qry. Each row's c103_id and
 * c103_var_wh become a WarehouseInfo code and name, and missing fields become empty strings.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace DataAccess
{
    /// <summary>
    /// 仓库信息（出库去向）
    /// </summary>
    public class warehouse_info
    {
        public static List<WarehouseInfo> Download()
        {
            List<WarehouseInfo> list = new List<WarehouseInfo>();
            try
            {
                JArray rows = database.Query(string.Format("id_qry={0}&var_mac={1}", "wh_qry", database.TerminalCode));
                if (rows == null)
                    return list;
                foreach (JToken jt in rows)
                {
                    WarehouseInfo info = new WarehouseInfo();
                    info.WarehouseCode = jt["c103_id"] == null ? "" : jt["c103_id"].ToString();
                    info.WarehouseName = jt["c103_var_wh"] == null ? "" : jt["c103_var_wh"].ToString();
                    list.Add(info);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("warehouse_info.Download", ex.Message);
            }
            // A null server result gives an empty list, and an exception midway returns the
            // entries mapped so far.
            return list;
        }
    }
}
