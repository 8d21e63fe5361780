/*
 * Mirrors material locks from the server into the local lock_info table, one row per lock, where
 * an empty batch locks the whole material. Download replaces local rows with the server's list,
 * and CheckLockState reads only the local table. Lock checks therefore reflect the last successful
 * download. The ArrayList overload runs the single-item check once for each task.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;

namespace DataAccess
{
    /// <summary>
    /// 物料锁定：批号为空锁定整个物料，否则锁定该批号
    /// </summary>
    public class lock_info
    {
        public static void Create()
        {
            SqlConnection conn = database.NewSqlConnection();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "IF EXISTS (SELECT * FROM sys.tables WHERE object_id = OBJECT_ID(N'[dbo].[lock_info]')) DROP TABLE lock_info";
                cmd.ExecuteNonQuery();
                // material_batch may be NULL. CheckLockState treats NULL and "" alike.
                cmd.CommandText = "CREATE TABLE lock_info (id int primary Key IDENTITY,material_code nvarchar(80),material_batch nvarchar(100))";
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("lock_info.Create", e.Message);
                Log.WriteLog("lock_info.Create", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
        }

        /// <summary>
        /// 下载锁定信息
        /// </summary>
        /// <param name="material_code">物料编码，空为全部</param>
        public static bool Download(string material_code)
        {
            // The connection is opened only after the server query succeeds. On an early return,
            // finally closes a connection that was never opened.
            SqlConnection conn = database.NewSqlConnection();
            try
            {
                // A null material_code is formatted as an empty code, which asks the server for
                // every lock.
                JArray rows = database.Query(string.Format("id_qry={0}&var_mac={1}&code={2}", "lock_qry", database.TerminalCode, material_code));
                if (rows == null)
                    return false;
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                // The delete scope matches the request: every row when no code is given, otherwise
                // only that material's rows, so locks on other materials survive.
                cmd.CommandText = "DELETE FROM lock_info";
                if (!string.IsNullOrEmpty(material_code))
                {
                    cmd.CommandText += " where material_code = @material_code";
                    cmd.Parameters.AddWithValue("@material_code", material_code);
                }
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO lock_info(material_code,material_batch) VALUES(@code,@batch)";
                // Rows are inserted one at a time without a transaction. An exception partway
                // leaves the old rows deleted and only the earlier new rows stored, and the method
                // returns false.
                foreach (JToken item in rows)
                {
                    // Removes @material_code from the delete, and the previous row's values,
                    // before this row's parameters are added.
                    cmd.Parameters.Clear();
                    // A missing JSON field is stored as "".
                    cmd.Parameters.AddWithValue("@code", item["material_code"] == null ? "" : item["material_code"].ToString());
                    cmd.Parameters.AddWithValue("@batch", item["material_batch"] == null ? "" : item["material_batch"].ToString());
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("lock_info.Download", e.Message);
                return false;
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            return true;
        }

        /// <summary>
        /// 锁定状态：1 物料锁定，2 批号锁定，空为未锁定
        /// </summary>
        public static string CheckLockState(string material_code, string material_batch)
        {
            SqlConnection conn = database.NewSqlConnection();
            string result = "";
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                // Matches whole-material locks (NULL or empty batch) and a lock on exactly this
                // batch. With locks (M1,'') and (M1,'B2'), checking (M1,'B3') gives "1". With only
                // (M1,'B2'), checking (M1,'B2') gives "2" and (M1,'B3') gives "".
                cmd.CommandText = "select material_batch from lock_info where material_code = @code and (isnull(material_batch,'') = '' or material_batch = @batch)";
                cmd.Parameters.AddWithValue("@code", material_code ?? "");
                cmd.Parameters.AddWithValue("@batch", material_batch ?? "");
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // A whole-material row takes precedence and ends the loop, overriding a "2"
                    // set by a batch row read earlier.
                    if (reader[0].ToString() == "")
                    {
                        result = "1";
                        break;
                    }
                    result = "2";
                }
                reader.Close();
            }
            catch (SqlException e)
            {
                Log.WriteLog("lock_info.CheckLockState", e.Message);
                Log.WriteLog("lock_info.CheckLockState", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            return result;
        }

        /// <summary>
        /// 任务明细中被锁定的物料，返回物料编码（逗号分隔），空为无锁定
        /// </summary>
        public static string CheckLockState(ArrayList tasks)
        {
            // A null list returns "", the same as "nothing locked".
            string result = "";
            if (tasks == null)
                return result;
            // Each element is cast to TaskInfo, so any other element type throws
            // InvalidCastException.
            foreach (TaskInfo ti in tasks)
            {
                // Each task runs its own query and opens its own connection. A code already
                // contained in result is not appended again: tasks M1 (locked), M1 and M3 (locked)
                // give "M1,M3".
                if (CheckLockState(ti.material_code, ti.material_batch) != "" && result.IndexOf(ti.material_code) < 0)
                    result += (result == "" ? "" : ",") + ti.material_code;
            }
            return result;
        }
    }
}
