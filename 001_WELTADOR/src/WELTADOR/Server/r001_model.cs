/*
 * Refreshes the local r001 table from the server's r001_qry query for this terminal. The reply is
 * deserialized as a RetResult. Download returns -1 when int_result is non-zero or when anything
 * throws, and 0 otherwise. The table is cleared and refilled only when the returned array has
 * rows, so an empty reply leaves the existing rows as they were.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using Newtonsoft.Json;
using DataAccess;
using WELTADOR.Utils;
using WELTADOR.Server;

namespace WELTADOR.Server
{
    public class r001_model
    {
       public static int Download()
        {
            SqlConnection con = database.NewSqlConnection();
            try
            {


                con.Open();
                //        id_qry       var_mac
                //r001_qry                 XX 
                string parameters = string.Format("id_qry={0}&var_mac={1}", "r001_qry", database.TerminalCode);
                string strPostResult = HttpUtils.HttpPost("sys/queryInterface", parameters);
                // write to db    
                RetResult objRetResult = JsonConvert.DeserializeObject<RetResult>(strPostResult);
                if (objRetResult.int_result != 0)
                {
                    return -1;
                }

                // With zero rows nothing is deleted or inserted, and the method still returns 0.
                if ((objRetResult.data as Newtonsoft.Json.Linq.JArray).Count > 0)
                {

                    SqlCommand cmd = con.CreateCommand();
                    cmd.CommandText = "select * from r001";
                    cmd.ExecuteNonQuery();
                    // 删除表
                    cmd.CommandText = "DELETE FROM r001";
                    cmd.ExecuteNonQuery();

                    foreach (Newtonsoft.Json.Linq.JToken item in objRetResult.data as Newtonsoft.Json.Linq.JArray)
                    {

                        cmd.CommandText = "INSERT INTO r001(r001_int_id,r001_remark) VALUES(@r001_int_id,@r001_remark)";
                        // The same command object is reused for every row; without clearing, a
                        // second @r001_int_id parameter would be added and the insert would fail.
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@r001_int_id", item["r001_int_id"].ToString());
                        cmd.Parameters.AddWithValue("@r001_remark", item["r001_remark"].ToString());
                        cmd.ExecuteNonQuery();

                    }


                }


            }
            catch (Exception ex)
            {
                // Rows inserted before a failure stay in the table, because the delete and each
                // insert run as separate commands.
                DataAccess.Log.WriteLog("remark.Download", ex.Message);
                return -1;


            }
            finally
            {
                // The finally block also runs on both return -1 paths, so the connection is closed
                // and disposed every time.
                con.Close();
                DataAccess.database.DisposeSqlConnection(con);
            }

            return 0;
        }

    }
}
