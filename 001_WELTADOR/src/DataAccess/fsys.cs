/*
 * Keeps key/value system parameters in the local fsys table, each with an integer type that groups
 * them. Every method opens its own connection, logs a SqlException through Log.WriteLog and
 * swallows it. Reads then return empty results instead of throwing, and writes return false. Get
 * supplies values such as ServerIP to database.GetWebServiceUrl. Set updates a value or inserts
 * the code if it is absent. Insert seeds factory defaults after Create or Clear, and Upload sends
 * every row to the server tagged with the terminal code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using InitGlobalVars;

namespace DataAccess
{
    /// <summary>
    /// 系统参数：编号、参数名、参数说明、参数值、备注，type 为 FSYS_TYPE（ALL 为通用参数）
    /// </summary>
    public class fsys
    {
        /// <summary>
        /// type is not selected, so Load results and Upload rows carry no type column.
        /// </summary>
        private static string QueryStr = "id,code,name,value,description";

        public static void Create()
        {
            SqlConnection conn = database.NewSqlConnection();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "IF EXISTS (SELECT * FROM sys.tables WHERE object_id = OBJECT_ID(N'[dbo].[fsys]')) DROP TABLE fsys";
                cmd.ExecuteNonQuery();
                // code has no unique constraint, so duplicate codes are possible. Get then returns
                // one arbitrary match, and Set updates all of them.
                cmd.CommandText = "CREATE TABLE fsys (id int primary Key IDENTITY,code nvarchar(40),name nvarchar(80),value nvarchar(200),description nvarchar(200),type int)";
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("fsys.Create", e.Message);
                Log.WriteLog("fsys.Create", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
        }

        /// <summary>
        /// 读取某类参数（含通用参数）
        /// </summary>
        public static DataTable Load(FSYS_TYPE type)
        {
            SqlConnection conn = database.NewSqlConnection();
            // The table is created before the try, so a failed query returns an empty table rather
            // than null.
            DataTable Table = new DataTable();
            try
            {
                conn.Open();
                string strsql = "select " + QueryStr + " from fsys";
                // ALL returns every row whatever its type. Any other type returns rows of that
                // type plus rows stored with the ALL type.
                if (type != FSYS_TYPE.ALL)
                    strsql += " where type = " + (int)FSYS_TYPE.ALL + " or type = " + (int)type;
                // Ordering by identity keeps rows in insertion order.
                SqlDataAdapter adapter = new SqlDataAdapter(strsql + " order by id", conn);
                adapter.Fill(Table);
                adapter.Dispose();
            }
            catch (SqlException e)
            {
                Log.WriteLog("fsys.Load", e.Message);
                Log.WriteLog("fsys.Load", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            return Table;
        }

        public static string Get(string code)
        {
            SqlConnection conn = database.NewSqlConnection();
            // Stays "" both when the code is absent and when the query fails, so callers cannot
            // tell these cases apart.
            string result = "";
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "select top 1 value from fsys where code = @code";
                // A null code is sent as "", which matches only rows whose code is empty.
                cmd.Parameters.AddWithValue("@code", code ?? "");
                SqlDataReader reader = cmd.ExecuteReader();
                // With top 1 the loop runs at most once, and zero rows leave result as "".
                while (reader.Read())
                    result = reader[0].ToString();
                reader.Close();
            }
            catch (SqlException e)
            {
                Log.WriteLog("fsys.Get", e.Message);
                Log.WriteLog("fsys.Get", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            return result;
        }

        /// <summary>
        /// 修改参数值，参数不存在时新增
        /// </summary>
        public static bool Set(string code, string value)
        {
            SqlConnection conn = database.NewSqlConnection();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                // The parameters are added once and shared by the UPDATE and the INSERT below.
                cmd.Parameters.AddWithValue("@code", code ?? "");
                cmd.Parameters.AddWithValue("@value", value ?? "");
                cmd.CommandText = "UPDATE fsys SET value = @value where code = @code";
                // Zero affected rows means no row has this code. The insert then uses the code as
                // its name, an empty description and type 0.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    cmd.CommandText = "INSERT INTO fsys(code,name,value,description,type) VALUES(@code,@code,@value,'',0)";
                    cmd.ExecuteNonQuery();
                }
            }
            catch (SqlException e)
            {
                Log.WriteLog("fsys.Set", e.Message);
                Log.WriteLog("fsys.Set", e.ErrorCode.ToString());
                // The finally block still closes the connection after this return.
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
        /// 新增参数（出厂设置）
        /// </summary>
        public static bool Insert(string code, string name, string value, string description, FSYS_TYPE type)
        {
            SqlConnection conn = database.NewSqlConnection();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                // Unlike Set, there is no existence check, so inserting the same code twice
                // creates two rows.
                cmd.CommandText = "INSERT INTO fsys(code,name,value,description,type) VALUES(@code,@name,@value,@description,@type)";
                cmd.Parameters.AddWithValue("@code", code ?? "");
                cmd.Parameters.AddWithValue("@name", name ?? "");
                cmd.Parameters.AddWithValue("@value", value ?? "");
                cmd.Parameters.AddWithValue("@description", description ?? "");
                // The enum is stored as its integer value, which is what Load compares against.
                cmd.Parameters.AddWithValue("@type", (int)type);
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("fsys.Insert", e.Message);
                Log.WriteLog("fsys.Insert", e.ErrorCode.ToString());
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
            SqlConnection conn = database.NewSqlConnection();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                // DELETE keeps the table and its IDENTITY counter, so new ids continue from the
                // old highest value.
                cmd.CommandText = "delete from fsys";
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("fsys.Clear", e.Message);
                Log.WriteLog("fsys.Clear", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
        }

        /// <summary>
        /// 上传本终端参数到服务器
        /// </summary>
        public static bool Upload()
        {
            // Every row, whatever its type. If the load fails, the table is empty and the method
            // returns true below without contacting the server.
            DataTable Table = Load(FSYS_TYPE.ALL);
            List<object> rows = new List<object>();
            foreach (DataRow dr in Table.Rows)
                rows.Add(new { var_mac = database.TerminalCode, code = dr["code"].ToString(), name = dr["name"].ToString(), value = dr["value"].ToString(), description = dr["description"].ToString() });
            if (rows.Count == 0)
                return true;
            try
            {
                // Only SUCCESS counts, so both TIMEOUT and FAIL return false. ErrorMessage is set
                // only on FAIL.
                return database.Upload(new { table = "fsys", btn = "save", rows = rows }) == AccessResult.SUCCESS;
            }
            catch (Exception ex)
            {
                // Catches exceptions from the HTTP call or from deserializing the reply, and
                // returns false.
                Log.WriteLog("fsys.Upload", ex.Message);
            }
            return false;
        }
    }
}
