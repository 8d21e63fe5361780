/*
 * Stores operation log entries in the local log_info table and can also forward each entry to the
 * server. Load returns rows newest first, with columns renamed to display captions through
 * database.UpdateFieldName. GetLast reads the latest entry of one type into a LogInfo. Insert
 * writes locally, uploads, or both. Load and Clear append a raw SQL where clause to their
 * statement, and their parameterless overloads pass "id > 0" to cover every row.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace DataAccess
{
    /// <summary>
    /// 操作日志
    /// </summary>
    public class log_info
    {
        private static string QueryStr = "id,l_time,l_type,w_user,l_info,c_user,remark";
        /// <summary>
        /// These {column, caption} pairs are applied after each Load, so callers of Load see the
        /// captions instead of the column names.
        /// </summary>
        private static string[,] FieldName = new string[,] { { "id", "编号" }, { "l_time", "时间" }, { "l_type", "类型" }, { "w_user", "操作人员" },
            { "l_info", "内容" }, { "c_user", "复核人员" }, { "remark", "备注" } };

        public static void Create()
        {
            SqlConnection conn = database.NewSqlConnection();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "IF EXISTS (SELECT * FROM sys.tables WHERE object_id = OBJECT_ID(N'[dbo].[log_info]')) DROP TABLE log_info";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE TABLE log_info (id int primary Key IDENTITY,l_time datetime,l_type nvarchar(40),w_user nvarchar(20),l_info nvarchar(400),c_user nvarchar(20),remark nvarchar(60))";
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("log_info.Create", e.Message);
                Log.WriteLog("log_info.Create", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
        }

        public static void Load(ref DataTable Table)
        {
            // "id > 0" matches every row, because the IDENTITY column starts at 1.
            Load(ref Table, "id > 0");
        }

        public static void Load(ref DataTable Table, string filter)
        {
            SqlConnection conn = database.NewSqlConnection();
            // Replaces the caller's table. After a failure the caller gets an empty table with no
            // columns, and the renaming below finds nothing to change.
            Table = new DataTable();
            try
            {
                conn.Open();
                // filter is inserted into the statement as written, so it must be a valid SQL
                // condition on log_info columns, for example "l_type = 'x'".
                SqlDataAdapter adapter = new SqlDataAdapter("select " + QueryStr + " from log_info where " + filter + " order by id desc", conn);
                adapter.Fill(Table);
                adapter.Dispose();
            }
            catch (SqlException e)
            {
                Log.WriteLog("log_info.Load", e.Message);
                Log.WriteLog("log_info.Load", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            // Runs after the finally block, so it is applied even when the query failed.
            database.UpdateFieldName(ref Table, FieldName);
        }

        /// <summary>
        /// 某类日志的最后一条
        /// </summary>
        public static LogInfo GetLast(string type)
        {
            SqlConnection conn = database.NewSqlConnection();
            // Stays null when no entry of this type exists or when the query fails.
            LogInfo log = null;
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                // l_time as written by Insert has one-second resolution, so entries in the same
                // second tie, and SQL Server picks one of them.
                cmd.CommandText = "select top 1 " + QueryStr + " from log_info where l_type = @l_type order by l_time desc";
                cmd.Parameters.AddWithValue("@l_type", type ?? "");
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    log = new LogInfo();
                    // l_time is read back as a DateTime, so ToString uses the current culture
                    // format, not the "yyyy-MM-dd HH:mm:ss" text that Insert writes.
                    log.time = reader["l_time"].ToString();
                    log.type = reader["l_type"].ToString();
                    log.w_user = reader["w_user"].ToString();
                    log.info = reader["l_info"].ToString();
                    log.c_user = reader["c_user"].ToString();
                    log.remark = reader["remark"].ToString();
                }
                reader.Close();
            }
            catch (SqlException e)
            {
                Log.WriteLog("log_info.GetLast", e.Message);
                Log.WriteLog("log_info.GetLast", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            return log;
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="log">日志</param>
        /// <param name="local">保存到本地</param>
        /// <param name="upload">上传到服务器（联网时）</param>
        public static void Insert(LogInfo log, bool local, bool upload = false)
        {
            // log must not be null. A null time is filled with the current time to the second
            // before either destination is written.
            if (log.time == null)
                log.time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            if (local)
            {
                SqlConnection conn = database.NewSqlConnection();
                try
                {
                    conn.Open();
                    SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandText = "INSERT INTO log_info(l_time,l_type,w_user,l_info,c_user,remark) VALUES(@l_time,@l_type,@w_user,@l_info,@c_user,@remark)";
                    // The time string is sent as text and converted to datetime by SQL Server, so
                    // a time text it cannot convert raises the SqlException logged below.
                    cmd.Parameters.AddWithValue("@l_time", log.time);
                    cmd.Parameters.AddWithValue("@l_type", log.type ?? "");
                    cmd.Parameters.AddWithValue("@w_user", log.w_user ?? "");
                    cmd.Parameters.AddWithValue("@l_info", log.info ?? "");
                    cmd.Parameters.AddWithValue("@c_user", log.c_user ?? "");
                    cmd.Parameters.AddWithValue("@remark", log.remark ?? "");
                    cmd.ExecuteNonQuery();
                }
                catch (SqlException e)
                {
                    Log.WriteLog("log_info.Insert", e.Message);
                    Log.WriteLog("log_info.Insert", e.ErrorCode.ToString());
                }
                finally
                {
                    conn.Close();
                    database.DisposeSqlConnection(conn);
                }
            }
            // Runs independently of the local write, so the upload is attempted even if saving
            // locally failed.
            if (upload)
            {
                try
                {
                    // The returned AccessResult is ignored, so TIMEOUT and FAIL go unreported.
                    // Only exceptions reach the log.
                    database.Upload(new
                    {
                        table = "log_info",
                        btn = "save",
                        rows = new[] { new { var_mac = database.TerminalCode, l_time = log.time, l_type = log.type, w_user = log.w_user, l_info = log.info, c_user = log.c_user, remark = log.remark } }
                    });
                }
                catch (Exception ex)
                {
                    Log.WriteLog("log_info.Insert", ex.Message);
                }
            }
        }

        public static void Clear()
        {
            // Passes "id > 0", which deletes every row.
            Clear("id > 0");
        }

        public static void Clear(string filter)
        {
            SqlConnection conn = database.NewSqlConnection();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                // filter is inserted as written. As with DELETE in fsys.Clear, the IDENTITY
                // counter is not reset.
                cmd.CommandText = "delete from log_info where " + filter;
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("log_info.Clear", e.Message);
                Log.WriteLog("log_info.Clear", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
        }
    }
}
