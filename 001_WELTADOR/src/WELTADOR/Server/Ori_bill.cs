/*
 * Finds the work-order number and raw-material batch for a weighing serial. It posts a query
 * through HttpUtils.HttpPost and reads the rows of the RetResult JSON reply.
 */
using DataAccess;
using Newtonsoft.Json.Linq;
using System;

namespace WELTADOR.Server
{
    class Ori_bill
    {
        public string task_id;
        public string var_batch;
    }

    class Ori_bill_mode
    {
   
        //传入weight_serial 返回工单号及原料批次
        public static WELTADOR.Server.Ori_bill findOriBillNo(string Weight_Serial)
        {
            int res = -1;
            Ori_bill bill = new WELTADOR.Server.Ori_bill();
            try
            {
                // Form-style body: id_qry names the query and var_serial carries the serial,
                // inserted as given.
                string param = string.Format("id_qry={0}&var_serial={1}", "findOriBillNo", Weight_Serial);
                string Response = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", param);
                RetResult res_json = Newtonsoft.Json.JsonConvert.DeserializeObject<RetResult>(Response);
                res = (res_json.data as JArray).Count;
                // With zero rows, the bill is returned with both fields still null.
                if (res == 0)
                {
                    return bill;
                }
                // Each row overwrites the previous values, so with several rows the last one wins;
                // a missing key gives an empty string.
                foreach (JToken type in (res_json.data as JArray))
                {
                    bill.task_id = type["pr06_var_pr02_bill"] == null ? "" : type["pr06_var_pr02_bill"].ToString();
                    bill.var_batch = type["pr06_var_batch_ori"] == null ? "" : type["pr06_var_batch_ori"].ToString();
                }

            }
            catch (Exception ex)
            {
                // A failure in the post or the parse lands here, and the bill is returned as built
                // so far, never null.
                Log.WriteLog("weight_info_m.Download", ex.Message);
                return bill;
            }
            return bill;
        }
    }
}
