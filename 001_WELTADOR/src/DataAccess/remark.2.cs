/*
 * Keeps a local SQL Server table named remark in step with a list the server returns, and reads it
 * back for display. Create drops and rebuilds the table, Download posts a query to
 * sys/queryInterface and replaces the local rows with the reply, and Load fills a DataTable with
 * captions taken from FieldName. Each method opens its own connection and closes it in finally;
 * errors are logged rather than thrown, and only Download reports failure, by returning -1.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace DataAccess
{
    //报废原因
    public class remark
    {
        /// <summary>
        /// Pairs each selected column name with its caption.
        /// </summary>
        private static string[,] FieldName = new string[,] { { "intid", "编号" }, { "reason", "原因" } };

        public static void Load(ref DataTable Table)
        {
            SqlConnection conn = database.NewSqlConnection();
            Table = new DataTable();
            try
            {
                conn.Open();
                SqlDataAdapter adapter = new SqlDataAdapter("select intid,reason from remark", conn);
                adapter.Fill(Table);
                adapter.Dispose();
            }
            catch (SqlException err)
            {
                Log.WriteLog("remark.Load", err.Message);
                Log.WriteLog("remark.Load", err.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            // Runs even after a logged failure, on the empty table.
            database.UpdateFieldName(ref Table, FieldName);
        }

        public static void Create()
        {
            SqlConnection conn = database.NewSqlConnection();
            try
            {
                conn.Open();

                SqlCommand myCmd = conn.CreateCommand();
                //删除表
                myCmd.CommandText = "IF EXISTS (SELECT * FROM sys.tables WHERE object_id = OBJECT_ID(N'[dbo].[remark]')) DROP TABLE remark";
                myCmd.ExecuteNonQuery();

                //创建表
                myCmd.CommandText = "CREATE TABLE remark (id int primary Key IDENTITY,intid nvarchar(60),reason nvarchar(256))";
                // The identity id column is never written by Download nor read by Load.
                myCmd.ExecuteNonQuery();
            }
            catch (SqlException err)
            {
                Log.WriteLog("remark.Create", err.Message);
                Log.WriteLog("remark.Create", err.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
        }

        //下载
        public static int Download(string localIP)
        {
            SqlConnection conn = database.NewSqlConnection();

            try
            {
                conn.Open();

                //获取数据
                string postData = string.Format("id_qry={0}&var_mac={1}", "r001_qry", database.TerminalCode);
                string strData = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", postData);

                WELTADOR.Server.RetResult retResult = Newtonsoft.Json.JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(strData);
                // A non-zero int_result means the server refused, so -1 returns before any local
                // row changes, and finally still closes the connection.
                if (retResult.int_result != 0)
                {
                    return -1;
                }

                // Rows are cleared only when the reply has at least one entry, so an empty list
                // leaves the local table as it was.
                if ((retResult.data as Newtonsoft.Json.Linq.JArray).Count > 0)
                {
                    SqlCommand mySqlCmd;
                    mySqlCmd = conn.CreateCommand();
                    mySqlCmd.CommandText = "select * from remark";
                    mySqlCmd.ExecuteNonQuery();
                    mySqlCmd.CommandText = "DELETE FROM remark";
                    mySqlCmd.ExecuteNonQuery();

                    foreach (Newtonsoft.Json.Linq.JToken jobject in retResult.data as Newtonsoft.Json.Linq.JArray)
                    {
                        // The parameters are cleared on each pass because one command object is
                        // reused for every row.
                        mySqlCmd.CommandText = "INSERT INTO remark(intid,reason) VALUES(@intid,@reason)";

                        mySqlCmd.Parameters.Clear();
                        mySqlCmd.Parameters.AddWithValue("@intid", jobject["r001_id"].ToString() == null ? "" : jobject["r001_id"].ToString());
                        mySqlCmd.Parameters.AddWithValue("@reason", jobject["r001_remark"].ToString() == null ? "" : jobject["r001_remark"].ToString());

                        mySqlCmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error, including a JSON parse error or a failed insert, ends here and yields
                // -1.
                Log.WriteLog("remark.Download", ex.Message);
                return -1;
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }

            // 0 means the reply was accepted, whether or not it held rows.
            return 0;
        }
    }


}
