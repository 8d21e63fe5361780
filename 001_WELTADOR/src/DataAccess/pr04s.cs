/*
 * Syncs the local prod04 table with the server through HttpUtils.HttpPost to sys/queryInterface.
 * Download replaces the whole table, inside one transaction, with the rows the server returns for
 * the given LocalIP; Get reads the table back as pr04 objects ordered by bill number; complete
 * reports one row finished to the server and then deletes it locally. The methods share no state
 * besides the prod04 table, so Get returns rows only after a Download has stored some, and
 * complete removes the row Get listed under that pr04_id.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using WELTADOR.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WELTADOR.Server;
namespace DataAccess
{
    public class pr04s
    { 

       
        /// <summary>
        /// 得到服务器下发的配方
        /// </summary>
        /// <returns></returns>
        public static int Download(string LocalIP)
        {
            // Result codes: the row count on success, 0 when the server reports a non-zero
            // int_result, and -1 after any exception.
            int r = -1;
            SqlConnection mysqlcon = database.NewSqlConnection();
            SqlTransaction tran = null;
            try
            {
                mysqlcon.Open();
                string pms = string.Format("id_qry={0}&var_mac={1}", "pr04_qry",LocalIP);
                string retn = HttpUtils.HttpPost("sys/queryInterface", pms);
                RetResult retResult = JsonConvert.DeserializeObject<RetResult>(retn);
                // A server-side failure returns 0 before any local change, the same value as an
                // empty successful download, so prod04 keeps its previous rows.
                if (retResult.int_result != 0)
                {
                    return 0;
                }
                // If data is not a JSON array the cast yields null and Count throws, which the
                // catch turns into -1.
                r = (retResult.data as JArray).Count;
                SqlCommand mycmd = mysqlcon.CreateCommand();
                // Delete and inserts share one transaction, so prod04 is replaced as a whole or
                // not at all; e.g. three items from the server leave exactly those three rows and
                // return 3, while an empty array clears the table and returns 0.
                tran = mysqlcon.BeginTransaction();
                mycmd.Transaction = tran;
                mycmd.CommandText = "DELETE from prod04";
                mycmd.ExecuteNonQuery();
                int i = 0;
               
                foreach (JToken item in retResult.data as JArray)
                {
                    i = i + 1;
                    mycmd.CommandText = " INSERT INTO  prod04  (pr04_id, pr04_bill_no, pr04_id_item, pr04_dec_stand, pr04_dec_max  , pr04_dec_min, pr04_var_prod_batch, pr04_var_material_batch, pr04_int_pack  , pr04_flag_weight, pr04_dec_tare, pr04_flag_comp, pr04_int_comp, pr04_dec_comp," +
                                             "pr04_var_item_name,pr04_id_unit,pr04_date_exp) values (@pr04_id, @pr04_bill_no, @pr04_id_item, @pr04_dec_stand, @pr04_dec_max  , @pr04_dec_min, @pr04_var_prod_batch, @pr04_var_material_batch, @pr04_int_pack  , @pr04_flag_weight, @pr04_dec_tare, @pr04_flag_comp, @pr04_int_comp, @pr04_dec_comp,@pr04_var_item_name,@pr04_id_unit,@pr04_date_exp)";
                                             
                    // The command is reused for every item, so the previous item's parameters are
                    // cleared first.
                    mycmd.Parameters.Clear();
                    // String fields missing from the item become empty strings.
                    mycmd.Parameters.AddWithValue("@pr04_id",item["pr04_id"] == null ? "" : item["pr04_id"].ToString());
                    mycmd.Parameters.AddWithValue("@pr04_bill_no", item["pr04_bill_no"] == null ? "" : item["pr04_bill_no"].ToString());
                    mycmd.Parameters.AddWithValue("@pr04_id_item",item["pr04_id_item"] == null ? "" : item["pr04_id_item"].ToString());
                    // Numeric fields sent as an empty string are stored as "0"; any other text is
                    // passed through unchanged.
                    mycmd.Parameters.AddWithValue("@pr04_dec_stand", (item["pr04_dec_stand"]).ToString() == "" ? "0" : (item["pr04_dec_stand"]).ToString());
                    mycmd.Parameters.AddWithValue("@pr04_dec_max",(item["pr04_dec_max"]).ToString() == "" ? "0" : (item["pr04_dec_max"]).ToString());
                    mycmd.Parameters.AddWithValue("@pr04_dec_min",(item["pr04_dec_min"]).ToString() == "" ? "0" : (item["pr04_dec_min"]).ToString());
                    mycmd.Parameters.AddWithValue("@pr04_var_prod_batch", item["pr04_var_prod_batch"] == null ? "" : item["pr04_var_prod_batch"].ToString());
                    mycmd.Parameters.AddWithValue("@pr04_var_material_batch", item["pr04_var_material_batch"] == null ? "" : item["pr04_var_material_batch"].ToString());
                    mycmd.Parameters.AddWithValue("@pr04_int_pack", (item["pr04_int_pack"]).ToString() == "" ? "0" : (item["pr04_int_pack"]).ToString());
                    mycmd.Parameters.AddWithValue("@pr04_flag_weight",item["pr04_flag_weight"] == null ? "" : item["pr04_flag_weight"].ToString());
                    mycmd.Parameters.AddWithValue("@pr04_dec_tare", (item["pr04_dec_tare"]).ToString() == "" ? "0" : (item["pr04_dec_tare"]).ToString()); 
                    // A missing comp flag defaults to "N" rather than an empty string.
                    mycmd.Parameters.AddWithValue("@pr04_flag_comp", item["pr04_flag_comp"] == null ? "N" : item["pr04_flag_comp"].ToString());
                    mycmd.Parameters.AddWithValue("@pr04_int_comp", (item["pr04_int_comp"]).ToString() == "" ? "0" : (item["pr04_int_comp"]).ToString());
                    mycmd.Parameters.AddWithValue("@pr04_dec_comp", (item["pr04_dec_comp"]).ToString() == "" ? "0" : (item["pr04_dec_comp"]).ToString());
                    // The item name comes from the server's ext_c102_var_item__pr04_id_item key,
                    // not from a pr04 field.
                    mycmd.Parameters.AddWithValue("@pr04_var_item_name", item["ext_c102_var_item__pr04_id_item"] == null ? "" : item["ext_c102_var_item__pr04_id_item"].ToString());
                    // An empty unit defaults to "kg".
                    mycmd.Parameters.AddWithValue("@pr04_id_unit", (item["pr04_id_unit"]).ToString() == "" ? "kg" : (item["pr04_id_unit"]).ToString());
                    mycmd.Parameters.AddWithValue("@pr04_date_exp",item["pr04_date_exp"].ToString() == null ?  "kg" : item["pr04_date_exp"].ToString());

                    mycmd.ExecuteNonQuery(); 
                }
                // Committed only after every insert has succeeded.
                tran.Commit();
            }
            catch (Exception ex)
            {
                r = -1;
                // Rollback runs only if the transaction was started and is still attached; an
                // error before BeginTransaction, such as a failed HTTP call or parse, leaves
                // prod04 untouched.
                if (tran != null && tran.Connection != null) tran.Rollback();
                Log.WriteLog(@"prod04.Download", ex.Message);
            }
            finally
            {
                mysqlcon.Close();
                database.DisposeSqlConnection(mysqlcon);
            }
            return r;
        }

        /// <summary>
        /// 配方完成，上传服务器
        /// </summary>
        public static int complete(pr04 obj)
        {
            SqlConnection mysqlcon = database.NewSqlConnection();
            try
            {
                mysqlcon.Open();
                // The server is told first; the local row is deleted only after it answers with
                // int_result 0.
                string pms = string.Format("id_qry={0}&id={1}", "pr04_complete", obj.pr04_id);
                string retn = HttpUtils.HttpPost("sys/queryInterface", pms);
                RetResult retResult = JsonConvert.DeserializeObject<RetResult>(retn); 
                
                if (retResult.int_result != 0)
                {
                    // A server refusal returns -1 and leaves the local row in place, so it still
                    // appears in Get.
                    return -1;
                }
                SqlCommand mycmd = mysqlcon.CreateCommand();

                // Deletes every local row with this pr04_id; a null id becomes an empty string.
                mycmd.CommandText = "delete from  prod04 where pr04_id=@pr04_id";
                mycmd.Parameters.AddWithValue("@pr04_id", obj.pr04_id ?? "");
                mycmd.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught: a failed local delete is logged and still returns 0
                // although the server already recorded completion, while other exceptions
                // propagate after the finally block closes the connection.
                Log.WriteLog(@"Get.complete", ex.Message);
            }
            finally
            {
                mysqlcon.Close();
                database.DisposeSqlConnection(mysqlcon);
            }
            return 0;
        }

        /// <summary>
        /// Reads every prod04 row into new pr04 objects, highest pr04_bill_no first by the column's
        /// sort order.
        /// </summary>
        public static List<pr04> Get()
        {
            SqlConnection mysqlcon = database.NewSqlConnection();
            pr04 obj = null;
            List<pr04> lst = new List<pr04>();
            try
            {
                mysqlcon.Open();

                SqlCommand mycmd = mysqlcon.CreateCommand();

                mycmd.CommandText = "SELECT * from prod04 order by pr04_bill_no desc ";
                SqlDataReader mysdr = mycmd.ExecuteReader();

                while (mysdr.Read())
                {
                    obj = new pr04();
                    lst.Add(obj);
                    obj.pr04_id =mysdr["pr04_id"].ToString();
                    obj.pr04_bill_no = mysdr["pr04_bill_no"].ToString();
                    obj.pr04_id_item = mysdr["pr04_id_item"].ToString();
                    // Decimal columns are converted from their text form through
                    // weight_info_m.ChangeDataToD.
                    obj.pr04_dec_comp = mysdr["pr04_dec_comp"] == null ? decimal.Zero : weight_info_m.ChangeDataToD(mysdr["pr04_dec_comp"].ToString());
                    obj.pr04_var_item_name = mysdr["pr04_var_item_name"].ToString();
                    obj.pr04_var_material_batch = mysdr["pr04_var_material_batch"].ToString();
                    obj.pr04_var_prod_batch = mysdr["pr04_var_prod_batch"].ToString();
                    obj.pr04_dec_max = mysdr["pr04_dec_max"] == null ? decimal.Zero : weight_info_m.ChangeDataToD(mysdr["pr04_dec_max"].ToString());
                    obj.pr04_dec_min = mysdr["pr04_dec_min"] == null ? decimal.Zero : weight_info_m.ChangeDataToD(mysdr["pr04_dec_min"].ToString());
                    obj.pr04_dec_stand = mysdr["pr04_dec_stand"] == null ? decimal.Zero : weight_info_m.ChangeDataToD(mysdr["pr04_dec_stand"].ToString());
                    obj.pr04_dec_tare = mysdr["pr04_dec_tare"] == null ? decimal.Zero : weight_info_m.ChangeDataToD(mysdr["pr04_dec_tare"].ToString());
                    // The two int columns go through int.Parse and the date through
                    // DateTime.Parse; a FormatException from these is not a SqlException, so it
                    // propagates after the finally block.
                    obj.pr04_int_pack = mysdr["pr04_int_pack"] == null ? 0 : int.Parse(mysdr["pr04_int_pack"].ToString());
                    obj.pr04_int_comp = mysdr["pr04_int_comp"] == null ? 0 : int.Parse(mysdr["pr04_int_comp"].ToString());
                    obj.pr04_flag_weight = mysdr["pr04_flag_weight"].ToString();
                    obj.pr04_id_unit = mysdr["pr04_id_unit"].ToString();
                    // pr04_date_exp is the only date read back; the other DateTime fields keep
                    // their defaults.
                    obj.pr04_date_exp = DateTime.Parse(mysdr["pr04_date_exp"].ToString());
                }
                mysdr.Close();
            }
            catch (SqlException ex)
            {
                Log.WriteLog(@"packtask.Get", ex.Message);
            }
            finally
            {
                mysqlcon.Close();
                database.DisposeSqlConnection(mysqlcon);
            }
            // After a logged SqlException the list holds the rows read before the failure,
            // possibly none.
            return lst;
        }
    }
}
