/*
 * Manages the local SQL Server table user_info: rebuilding it, loading it for display, looking up,
 * updating, deleting and inserting users, and replacing its contents from a server query or an
 * import file. Each public method opens its own connection from database.NewSqlConnection and
 * closes and disposes it in finally. A SqlException is logged through Log.WriteLog and turned into
 * null, false, 0 or an empty table rather than thrown. The private Insert(SqlCommand, ...)
 * overload does the single-row insert for Insert(UserInfo), Download and InsertFromFile, so one
 * command can be reused across many rows.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

namespace DataAccess
{
    /// <summary>
    /// 终端用户
    /// </summary>
    public class user_info
    {
        /// <summary>
        /// Load selects only these columns, so the password never reaches the displayed table; Get
        /// appends password itself. The order matches the rows of FieldName.
        /// </summary>
        private static string QueryStr = "name,grade,locked";
        /// <summary>
        /// Pairs of column name and display caption, handed to database.UpdateFieldName after Load
        /// fills the table.
        /// </summary>
        private static string[,] FieldName = new string[,] { { "name", "用户名" }, { "grade", "权限等级" }, { "locked", "锁定标志" } };

        public static void Create()
        {
            SqlConnection conn = database.NewSqlConnection();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                // Dropping first lets Create be rerun, but every existing user row is lost with
                // it.
                cmd.CommandText = "IF EXISTS (SELECT * FROM sys.tables WHERE object_id = OBJECT_ID(N'[dbo].[user_info]')) DROP TABLE user_info";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE TABLE user_info (id int primary Key IDENTITY,name nvarchar(20),grade nvarchar(20),locked int,password nvarchar(40))";
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("user_info.Create", e.Message);
                Log.WriteLog("user_info.Create", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
        }

        public static void Load(ref DataTable Table)
        {
            SqlConnection conn = database.NewSqlConnection();
            // The table is replaced before the query runs, so after a SqlException the caller
            // still gets an empty table, and that table still goes through UpdateFieldName.
            Table = new DataTable();
            try
            {
                conn.Open();
                SqlDataAdapter adapter = new SqlDataAdapter("select " + QueryStr + " from user_info order by id", conn);
                adapter.Fill(Table);
                adapter.Dispose();
            }
            catch (SqlException e)
            {
                Log.WriteLog("user_info.Load", e.Message);
                Log.WriteLog("user_info.Load", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            database.UpdateFieldName(ref Table, FieldName);
        }

        public static UserInfo Get(string name)
        {
            SqlConnection conn = database.NewSqlConnection();
            UserInfo info = null;
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "select " + QueryStr + ",password from user_info where name = @name";
                // A null name is sent as "", so it matches only users stored with an empty name.
                cmd.Parameters.AddWithValue("@name", name ?? "");
                SqlDataReader reader = cmd.ExecuteReader();
                // Because of the break, only the first row the reader returns is used when names
                // repeat. info stays null when nothing matches or the query fails.
                while (reader.Read())
                {
                    info = new UserInfo();
                    info.Name = reader["name"].ToString();
                    info.Grade = reader["grade"].ToString();
                    info.Locked = reader["locked"].ToString();
                    info.Password = reader["password"].ToString();
                    break;
                }
                reader.Close();
            }
            catch (SqlException e)
            {
                Log.WriteLog("user_info.Get", e.Message);
                Log.WriteLog("user_info.Get", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            return info;
        }

        /// <summary>
        /// 修改用户等级和锁定标志
        /// </summary>
        public static bool Set(UserInfo info)
        {
            SqlConnection conn = database.NewSqlConnection();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "UPDATE user_info SET grade = @grade, locked = @locked where name = @name";
                // A null grade or lock flag is written as "0". The result is true even when no row
                // has this name, because the affected-row count is not checked.
                cmd.Parameters.AddWithValue("@grade", info.Grade ?? "0");
                cmd.Parameters.AddWithValue("@locked", info.Locked ?? "0");
                cmd.Parameters.AddWithValue("@name", info.Name ?? "");
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("user_info.Set", e.Message);
                Log.WriteLog("user_info.Set", e.ErrorCode.ToString());
                return false;
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            return true;
        }

        public static void Clear()
        {
            Clear(null);
        }

        /// <summary>
        /// A null name deletes every row, which is what Clear() relies on. An empty string is not
        /// null and deletes only rows whose name is ''.
        /// </summary>
        public static void Clear(string name)
        {
            SqlConnection conn = database.NewSqlConnection();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "delete from user_info";
                if (name != null)
                {
                    cmd.CommandText += " where name = @name";
                    cmd.Parameters.AddWithValue("@name", name);
                }
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("user_info.Clear", e.Message);
                Log.WriteLog("user_info.Clear", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
        }

        private static bool Insert(SqlCommand cmd, string name, string grade, string locked, string password)
        {
            cmd.CommandText = "INSERT INTO user_info(name,grade,locked,password) VALUES(@name,@grade,@locked,@password)";
            // The same command is reused row after row by Download and InsertFromFile. Without
            // clearing, AddWithValue would add a second @name and the command would fail.
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@name", name ?? "");
            // Empty or null grade and lock flag become "0". For example, the import line
            // "op1,,,pw" stores grade "0" and locked "0".
            cmd.Parameters.AddWithValue("@grade", string.IsNullOrEmpty(grade) ? "0" : grade);
            cmd.Parameters.AddWithValue("@locked", string.IsNullOrEmpty(locked) ? "0" : locked);
            cmd.Parameters.AddWithValue("@password", password ?? "");
            return cmd.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// 新增用户
        /// </summary>
        public static bool Insert(UserInfo info)
        {
            SqlConnection conn = database.NewSqlConnection();
            try
            {
                conn.Open();
                // The insert result is evaluated before finally closes the connection.
                return Insert(conn.CreateCommand(), info.Name, info.Grade, info.Locked, info.Password);
            }
            catch (SqlException e)
            {
                Log.WriteLog("user_info.Insert", e.Message);
                Log.WriteLog("user_info.Insert", e.ErrorCode.ToString());
                return false;
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
        }

        /// <summary>
        /// 从服务器下载本终端用户
        /// </summary>
        /// <param name="LocalIP">终端IP</param>
        /// <returns>用户数</returns>
        public static int Download(string LocalIP)
        {
            SqlConnection conn = database.NewSqlConnection();
            int num = 0;
            SqlTransaction tran = null;
            try
            {
                // The server query names user_qry and passes this terminal's code and IP. A null
                // result returns 0 before the connection is opened, so the local table is left
                // unchanged.
                JArray rows = database.Query(string.Format("id_qry={0}&var_mac={1}&var_ip={2}", "user_qry", database.TerminalCode, LocalIP));
                if (rows == null)
                    return 0;
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                // The delete and all the inserts share one transaction. If any step throws, the
                // rollback restores the previous users and the count is reset to 0.
                tran = conn.BeginTransaction();
                cmd.Transaction = tran;
                cmd.CommandText = "DELETE FROM user_info";
                cmd.ExecuteNonQuery();
                foreach (JToken item in rows)
                {
                    // A JSON item without a key passes "", which Insert then stores as "0" for
                    // grade and lock flag.
                    if (Insert(cmd, item["name"] == null ? "" : item["name"].ToString(),
                        item["grade"] == null ? "" : item["grade"].ToString(),
                        item["locked"] == null ? "" : item["locked"].ToString(),
                        item["password"] == null ? "" : item["password"].ToString()))
                        num++;
                }
                tran.Commit();
                // Clearing the reference after commit keeps the catch block from trying to roll
                // back a transaction that is already committed.
                tran = null;
            }
            catch (Exception e)
            {
                Log.WriteLog("user_info.Download", e.Message);
                // tran is null when the failure came before BeginTransaction, for example in
                // conn.Open. num is still 0 in that case.
                if (tran != null)
                {
                    try { tran.Rollback(); }
                    catch (Exception ex) { Log.WriteLog("user_info.Download", ex.Message); }
                    num = 0;
                }
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            return num;
        }

        /// <summary>
        /// 从文件导入用户，每行：用户名,权限等级,锁定标志,密码
        /// </summary>
        public static int InsertFromFile(string FilePath)
        {
            SqlConnection conn = database.NewSqlConnection();
            int num = 0;
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                using (StreamReader sr = new StreamReader(FilePath, Encoding.GetEncoding("gb2312")))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Only lines with exactly four comma-separated fields are inserted.
                        // "op1,2,0,pw" is inserted, while "op1,2,0" or a password containing a
                        // comma is skipped without logging.
                        string[] strTemp = line.Split(',');
                        // There is no transaction here, so rows inserted before an error stay in
                        // the table and are included in the returned count.
                        if (strTemp.Length == 4 && Insert(cmd, strTemp[0], strTemp[1], strTemp[2], strTemp[3]))
                            num++;
                    }
                }
                // The import file is deleted only after every line was read without an exception.
                // After an error it stays in place.
                File.Delete(FilePath);
            }
            catch (Exception e)
            {
                Log.WriteLog("user_info.InsertFromFile", e.Message);
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            return num;
        }
    }
}
