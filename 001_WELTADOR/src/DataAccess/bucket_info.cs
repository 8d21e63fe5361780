/*
 * Keeps the local bucket_info table of containers and syncs it with the server. Each local read or
 * write opens a fresh connection and closes it and returns it to database in finally. A
 * SqlException is logged and turned into an empty result, false or no effect instead of being
 * thrown. Download pulls rows as JSON through database.Query, converts them with ToBucketInfo and
 * stores them with Clear and Insert. SetStatus changes the server first and the local row only
 * after that succeeds; Upload sends the whole local table back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;

namespace DataAccess
{
    /// <summary>
    /// 容器信息
    /// </summary>
    public class bucket_info
    {
        /// <summary>
        /// Column list shared by both local reads; the id column is selected but never copied into
        /// BucketInfo.
        /// </summary>
        private static string QueryStr = "id,bcode,min_tare,max_tare,min_net,max_net,wunit,status";
        /// <summary>
        /// Pairs each column name with a Chinese label and is handed to database.UpdateFieldName
        /// after a DataTable is filled.
        /// </summary>
        private static string[,] FieldName = new string[,] { { "id", "编号" }, { "bcode", "容器编码" }, { "min_tare", "最小皮重" }, { "max_tare", "最大皮重" },
            { "min_net", "最小净重" }, { "max_net", "最大净重" }, { "wunit", "单位" }, { "status", "状态" } };

        /// <summary>
        /// Drops any existing bucket_info table before creating it, so every stored container is
        /// lost; id is an identity key starting at 1.
        /// </summary>
        public static void Create()
        {
            SqlConnection conn = database.NewSqlConnection();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "IF EXISTS (SELECT * FROM sys.tables WHERE object_id = OBJECT_ID(N'[dbo].[bucket_info]')) DROP TABLE bucket_info";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE TABLE bucket_info (id int primary Key IDENTITY,bcode nvarchar(40),min_tare float,max_tare float,min_net float,max_net float,wunit nvarchar(10),status int)";
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("bucket_info.Create", e.Message);
                Log.WriteLog("bucket_info.Create", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
        }

        /// <summary>
        /// Fills a new DataTable ordered by id; on SqlException the caller gets an empty table with
        /// no columns, which is still passed to UpdateFieldName.
        /// </summary>
        public static void Load(ref DataTable Table)
        {
            SqlConnection conn = database.NewSqlConnection();
            Table = new DataTable();
            try
            {
                conn.Open();
                SqlDataAdapter adapter = new SqlDataAdapter("select " + QueryStr + " from bucket_info order by id", conn);
                adapter.Fill(Table);
                adapter.Dispose();
            }
            catch (SqlException e)
            {
                Log.WriteLog("bucket_info.Load", e.Message);
                Log.WriteLog("bucket_info.Load", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            database.UpdateFieldName(ref Table, FieldName);
        }

        public static List<BucketInfo> Load()
        {
            return Load(null, "bucket_info.Load");
        }

        /// <summary>
        /// Returns the first match or null; with duplicate codes, which one comes first is
        /// unspecified, because the query has no ORDER BY.
        /// </summary>
        public static BucketInfo Load(string bcode)
        {
            List<BucketInfo> list = Load(bcode, "bucket_info.Load");
            return list.Count > 0 ? list[0] : null;
        }

        /// <summary>
        /// A null bcode adds no WHERE clause and so returns every row; any non-null value, even an
        /// empty one, filters by exact code through a parameter. Numeric columns come back as their
        /// ToString text, and a SQL NULL becomes an empty string. If reading fails midway, the rows
        /// read so far are still returned.
        /// </summary>
        private static List<BucketInfo> Load(string bcode, string source)
        {
            SqlConnection conn = database.NewSqlConnection();
            List<BucketInfo> list = new List<BucketInfo>();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "select " + QueryStr + " from bucket_info";
                if (bcode != null)
                {
                    cmd.CommandText += " where bcode = @bcode";
                    cmd.Parameters.AddWithValue("@bcode", bcode);
                }
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    BucketInfo info = new BucketInfo();
                    info.BCode = reader["bcode"].ToString();
                    info.MinTare = reader["min_tare"].ToString();
                    info.MaxTare = reader["max_tare"].ToString();
                    info.MinNet = reader["min_net"].ToString();
                    info.MaxNet = reader["max_net"].ToString();
                    info.WUnit = reader["wunit"].ToString();
                    info.Status = reader["status"].ToString();
                    list.Add(info);
                }
                reader.Close();
            }
            catch (SqlException e)
            {
                Log.WriteLog(source, e.Message);
                Log.WriteLog(source, e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            return list;
        }

        /// <summary>
        /// True when at least one local row has this code; nothing is fetched from the server.
        /// </summary>
        public static bool Exist(string bcode)
        {
            return Load(bcode) != null;
        }

        /// <summary>
        /// Binds all seven parameters, whatever the statement uses, and replaces null fields with
        /// defaults: an empty code, "0" for the numbers and status, and "kg" for the unit. Values
        /// are sent as strings, and SQL Server converts them to the float and int columns. Returns
        /// false only on SqlException.
        /// </summary>
        private static bool Execute(string source, string sql, BucketInfo info)
        {
            SqlConnection conn = database.NewSqlConnection();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@bcode", info.BCode ?? "");
                cmd.Parameters.AddWithValue("@min_tare", info.MinTare ?? "0");
                cmd.Parameters.AddWithValue("@max_tare", info.MaxTare ?? "0");
                cmd.Parameters.AddWithValue("@min_net", info.MinNet ?? "0");
                cmd.Parameters.AddWithValue("@max_net", info.MaxNet ?? "0");
                cmd.Parameters.AddWithValue("@wunit", info.WUnit ?? "kg");
                cmd.Parameters.AddWithValue("@status", info.Status ?? "0");
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog(source, e.Message);
                Log.WriteLog(source, e.ErrorCode.ToString());
                return false;
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            return true;
        }

        public static bool Insert(BucketInfo info)
        {
            return Execute("bucket_info.Insert", "INSERT INTO bucket_info(bcode,min_tare,max_tare,min_net,max_net,wunit,status) VALUES(@bcode,@min_tare,@max_tare,@min_net,@max_net,@wunit,@status)", info);
        }

        /// <summary>
        /// Rewrites only the four weight limits; wunit and status are bound but left unchanged, and
        /// no row changes when bcode is unknown.
        /// </summary>
        public static bool Update(BucketInfo info)
        {
            return Execute("bucket_info.Update", "UPDATE bucket_info SET min_tare=@min_tare,max_tare=@max_tare,min_net=@min_net,max_net=@max_net where bcode=@bcode", info);
        }

        public static void Clear()
        {
            Clear(null);
        }

        /// <summary>
        /// A null argument deletes every row; Clear() relies on this to empty the table before a
        /// full download.
        /// </summary>
        public static void Clear(string bcode)
        {
            SqlConnection conn = database.NewSqlConnection();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "delete from bucket_info";
                if (bcode != null)
                {
                    cmd.CommandText += " where bcode = @bcode";
                    cmd.Parameters.AddWithValue("@bcode", bcode);
                }
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("bucket_info.Clear", e.Message);
                Log.WriteLog("bucket_info.Clear", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
        }

        /// <summary>
        /// Maps server JSON keys to BucketInfo, bucket_code to BCode and unit to WUnit among them,
        /// and uses the same defaults as Execute when a key is absent.
        /// </summary>
        private static BucketInfo ToBucketInfo(JToken item)
        {
            BucketInfo info = new BucketInfo();
            info.BCode = item["bucket_code"] == null ? "" : item["bucket_code"].ToString();
            info.MinTare = item["min_tare"] == null ? "0" : item["min_tare"].ToString();
            info.MaxTare = item["max_tare"] == null ? "0" : item["max_tare"].ToString();
            info.MinNet = item["min_net"] == null ? "0" : item["min_net"].ToString();
            info.MaxNet = item["max_net"] == null ? "0" : item["max_net"].ToString();
            info.WUnit = item["unit"] == null ? "kg" : item["unit"].ToString();
            info.Status = item["status"] == null ? "0" : item["status"].ToString();
            return info;
        }

        /// <summary>
        /// 从服务器下载全部容器
        /// </summary>
        /// <returns>容器数，失败返回 -1</returns>
        public static int Download()
        {
            // Example: when database.Query returns null, the local table is left as it was and -1
            // comes back. When it returns three rows, the table is emptied, three inserts run and
            // 3 is returned. The count is the number of rows received, since Insert results are
            // not checked.
            try
            {
                JArray rows = database.Query(string.Format("id_qry={0}&var_mac={1}&bcode={2}", "bucket_qry", database.TerminalCode, ""));
                if (rows == null)
                    return -1;
                Clear();
                foreach (JToken item in rows)
                    Insert(ToBucketInfo(item));
                return rows.Count;
            }
            catch (Exception e)
            {
                Log.WriteLog("bucket_info.Download", e.Message);
            }
            return -1;
        }

        /// <summary>
        /// 从服务器下载一个容器并保存到本地
        /// </summary>
        public static BucketInfo Download(string bcode)
        {
            try
            {
                JArray rows = database.Query(string.Format("id_qry={0}&var_mac={1}&bcode={2}", "bucket_qry", database.TerminalCode, bcode));
                if (rows == null)
                    return null;
                // Only the first row returned is used: any local row with its code is deleted, the
                // new one is inserted, and it is returned at once.
                foreach (JToken item in rows)
                {
                    BucketInfo info = ToBucketInfo(item);
                    Clear(info.BCode);
                    Insert(info);
                    return info;
                }
                // Reached only for an empty result; a null result returns earlier and leaves
                // ErrorMessage untouched.
                database.ErrorMessage = "容器" + bcode + "不存在";
            }
            catch (Exception e)
            {
                Log.WriteLog("bucket_info.Download", e.Message);
            }
            return null;
        }

        /// <summary>
        /// 设置容器状态（服务器与本地），status 见 BucketStatus
        /// </summary>
        public static bool SetStatus(string bcode, int status)
        {
            try
            {
                // The server update comes first; a null reply or an exception returns false and
                // leaves the local status as it was.
                if (database.Query(string.Format("id_qry={0}&var_mac={1}&bcode={2}&status={3}", "bucket_status_upd", database.TerminalCode, bcode, status)) == null)
                    return false;
            }
            catch (Exception e)
            {
                Log.WriteLog("bucket_info.SetStatus", e.Message);
                return false;
            }
            // Only BCode and Status matter here; Execute fills the other parameters with defaults
            // that this UPDATE never uses. Example: SetStatus("B01", 2) stores "2" locally after
            // the server accepts it.
            BucketInfo info = new BucketInfo();
            info.BCode = bcode;
            info.Status = status.ToString();
            return Execute("bucket_info.SetStatus", "UPDATE bucket_info SET status=@status where bcode=@bcode", info);
        }

        /// <summary>
        /// 上传本地容器信息
        /// </summary>
        public static bool Upload()
        {
            List<object> rows = new List<object>();
            // Each row uses the same seven keys that ToBucketInfo reads. If the local read fails,
            // the list stays empty and an empty rows array is sent.
            foreach (BucketInfo info in Load())
                rows.Add(new { bucket_code = info.BCode, min_tare = info.MinTare, max_tare = info.MaxTare, min_net = info.MinNet, max_net = info.MaxNet, unit = info.WUnit, status = info.Status });
            try
            {
                // True only when database.Upload reports AccessResult.SUCCESS; exceptions are
                // logged and give false.
                return database.Upload(new { table = "bucket_info", btn = "save", rows = rows }) == AccessResult.SUCCESS;
            }
            catch (Exception e)
            {
                Log.WriteLog("bucket_info.Upload", e.Message);
            }
            return false;
        }
    }
}
