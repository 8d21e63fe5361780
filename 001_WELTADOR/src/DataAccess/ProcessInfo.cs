/*
 * Reads and writes the process_info table in SQL Server. ProcessInfo holds one row: an integer id
 * and every other column as text. The static methods of process_info that touch the database each
 * open a connection from database.NewSqlConnection, run one statement, log any SqlException
 * through Log.WriteLog, and close and dispose the connection in finally. There are two kinds of
 * read: the DataTable loaders fill a table and pass it to database.UpdateFieldName with the
 * FieldName pairs, and the private list loader maps rows into ProcessInfo objects for Get and
 * LoadByMix. Writes cover rebuilding the table, inserts with defaults, targeted updates, and
 * deletes by process_id, by order and batch, or by age.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace DataAccess
{
    // 加工任务单
    public class ProcessInfo
    {
        public int id;                  // 编号
        public string order_id;         // 任务单号
        public string process_id;       // 指令单号
        public string product_code;     // 产品编码
        public string product_name;     // 产品名称
        public string product_batch;    // 产品批号
        /// <summary>
        /// Held as text although the column is int: the typed Insert fills it with
        /// product_count.ToString(), and the list loader fills it from the reader value's
        /// ToString().
        /// </summary>
        public string product_count;    // 配置批数
        /// <summary>
        /// Held as text although the column is float; SQL Server converts the text when Insert or
        /// Update bind it as a parameter.
        /// </summary>
        public string product_rate;     // 配置倍率
        public string product_level;        // 产品等级（不同产品不同等级颜色）
        public string aaa_flag;         // 0:AAA均未有料(上）1:AAA中已有配料(上）2:等待混料(下）3:已加入配料投料
        public string mgroup;           // 配方分组
        public string remark;           // 备注(目前用于表示工况改变)
        /// <summary>
        /// Text form of the creation time. Insert sets it to DateTime.Now.ToString() when it is
        /// null or empty, and the list loader stores the reader's DateTime as text.
        /// </summary>
        public string insert_time;  // 工单录入时间
    }

    /// <summary>
    /// Static data access for process_info; the class keeps no per-instance state, only the two
    /// static column definitions below.
    /// </summary>
    public class process_info{
        /// <summary>
        /// Column order matters: the private list loader reads by ordinal 0 to 12 in exactly this
        /// order, so inserting or moving a name here shifts every mapped field.
        /// </summary>
        private static string QueryStr = "id,process_id,order_id,product_code,product_name,product_batch,product_count,product_rate,product_level,aaa_flag,mgroup,remark,insert_time";
        /// <summary>
        /// Pairs each of the same 13 columns with its display label; both DataTable loaders hand
        /// these pairs to database.UpdateFieldName after filling.
        /// </summary>
        private static string[,] FieldName = new string[,] { 
            { "id","编号" },
            { "process_id","指令单号" },
            { "order_id","任务单号" },
            { "product_code","配方编码" },
            { "product_name","配方名称" },
            { "product_batch","产品批号" },
            { "product_count","配置批数" },
            { "product_rate","配置倍率" },
            { "product_level","任务等级" },
			{ "aaa_flag","取料方式" },
            { "mgroup","分组" },
            { "remark","备注" },
            {"insert_time","创建时间"}
		};
		/// <summary>
		/// Uses the filter "id &gt; 0". Create makes id an IDENTITY key, which starts at 1, so this
		/// loads every row.
		/// </summary>
		public static void Load(ref DataTable Table) {
			Load(ref Table,"id > 0");
		}
		/// <summary>
		/// The filter is raw SQL appended after WHERE, so the caller must pass a complete predicate
		/// such as "aaa_flag='2'". Table is replaced with a new DataTable before the query runs, so
		/// after a SqlException the caller gets an empty table, not its old one.
		/// </summary>
		public static void Load(ref DataTable Table,string filter) {
			SqlConnection myCon = database.NewSqlConnection();
			Table = new DataTable();			
			try {
				myCon.Open();
				SqlDataAdapter dadpt = new SqlDataAdapter("select " + QueryStr + " from process_info where " + filter,myCon);
				dadpt.Fill(Table);
				dadpt.Dispose();
			} catch (SqlException exc) {
                Log.WriteLog("process_info.Load", exc.Message);
                Log.WriteLog("process_info.Load", exc.ErrorCode.ToString());
            } finally {
				myCon.Close();
				database.DisposeSqlConnection(myCon);
			}
			// Runs after finally, so it is applied even when the query failed and the table is
			// empty.
			database.UpdateFieldName(ref Table,FieldName);
		}
		/// <summary>
		/// Destructive rebuild: drops any existing process_info with all its rows, then recreates
		/// it. In the new table product_count is int and product_rate is float, while ProcessInfo
		/// carries both as text.
		/// </summary>
		public static void Create() {
			SqlConnection myCon = database.NewSqlConnection();			
			try {
				myCon.Open();
				SqlCommand myCmd = myCon.CreateCommand();

				// The IF EXISTS guard lets the first run, before the table exists, proceed to
				// CREATE without an error.
				myCmd.CommandText = "IF EXISTS (SELECT * FROM sys.tables WHERE object_id = OBJECT_ID(N'[dbo].[process_info]')) DROP TABLE process_info";
				myCmd.ExecuteNonQuery();

				myCmd.CommandText = "CREATE TABLE process_info (id int primary Key IDENTITY,process_id nvarchar(20),order_id nvarchar(40),product_code nvarchar(40),product_name nvarchar(40),product_batch nvarchar(100),product_count int,product_rate float,product_level nvarchar(20),aaa_flag nvarchar(2),mgroup nvarchar(8),remark nvarchar(50),insert_time DateTime)";
				myCmd.ExecuteNonQuery();
			} catch (SqlException exc) {
                Log.WriteLog("process_info.Create", exc.Message);
                Log.WriteLog("process_info.Create", exc.ErrorCode.ToString());
            } finally {
				myCon.Close();
				database.DisposeSqlConnection(myCon);
			}
		}
		/// <summary>
		/// Removes every row but keeps the table. Because this is a DELETE rather than a rebuild,
		/// the IDENTITY counter is not reset and new ids continue from the last one.
		/// </summary>
		public static void Clear() {
			SqlConnection myCon = database.NewSqlConnection();			
			try {
				myCon.Open();
				SqlCommand myCmd = myCon.CreateCommand();
				myCmd.CommandText = "delete from process_info";
				myCmd.ExecuteNonQuery();
			} catch (SqlException exc) {
                Log.WriteLog("process_info.Clear", exc.Message);
                Log.WriteLog("process_info.Clear", exc.ErrorCode.ToString());
            } finally {
				myCon.Close();
				database.DisposeSqlConnection(myCon);
			}
		}
        /// <summary>
        /// Deletes every row with this process_id; more than one row can match, since process_id is
        /// not a key.
        /// </summary>
        public static void Clear(string process_id)
        {
            SqlConnection myCon = database.NewSqlConnection();
            try
            {
                myCon.Open();
                SqlCommand myCmd = myCon.CreateCommand();
                myCmd.CommandText = "delete from process_info where process_id = @process_id ";
                // A null process_id is sent as "", so it then deletes only rows whose process_id
                // is empty text.
                myCmd.Parameters.AddWithValue("@process_id", process_id ?? "");
                myCmd.ExecuteNonQuery();
            }
            catch (SqlException exc)
            {
                Log.WriteLog("process_info.Clear", exc.Message);
                Log.WriteLog("process_info.Clear", exc.ErrorCode.ToString());
            }
            finally
            {
                myCon.Close();
                database.DisposeSqlConnection(myCon);
            }
        }
        /// <summary>
        /// Deletes rows only when both order_id and product_batch match; null arguments become ""
        /// as in the other deletes.
        /// </summary>
        public static void Clear2(string taskid,string batch)
        {
            SqlConnection myCon = database.NewSqlConnection();
            try
            {
                myCon.Open();
                SqlCommand myCmd = myCon.CreateCommand();
                myCmd.CommandText = "delete from process_info where order_id = @taskid and product_batch = @batch ";
                myCmd.Parameters.AddWithValue("@taskid", taskid ?? "");
                myCmd.Parameters.AddWithValue("@batch", batch ?? "");
                myCmd.ExecuteNonQuery();
            }
            catch (SqlException exc)
            {
                Log.WriteLog("process_info.Clear", exc.Message);
                Log.WriteLog("process_info.Clear", exc.ErrorCode.ToString());
            }
            finally
            {
                myCon.Close();
                database.DisposeSqlConnection(myCon);
            }
        }
        public static void Load_task_restart(ref DataTable Table)
        {
            Load_task_restart(ref Table,"id > 0");
        }
        /// <summary>
        /// Same flow as Load(ref, filter) but selects only five columns. The filter is again raw
        /// SQL, and the table is empty after a SqlException.
        /// </summary>
        public static void Load_task_restart(ref DataTable Table, string filter)
        {
            SqlConnection myCon = database.NewSqlConnection();
            Table = new DataTable();
            try
            {
                myCon.Open();
                SqlDataAdapter dadpt = new SqlDataAdapter("select order_id,product_code,product_name,product_batch,process_id from process_info where " + filter, myCon);
                dadpt.Fill(Table);
                dadpt.Dispose();
            }
            catch (SqlException exc)
            {
                Log.WriteLog("task_info.Load_task_restart", exc.Message);
                Log.WriteLog("task_info.Load_task_restart", exc.ErrorCode.ToString());
            }
            finally
            {
                myCon.Close();
                database.DisposeSqlConnection(myCon);
            }
            database.UpdateFieldName(ref Table, FieldName);
        }
        /// <summary>
        /// Age-based purge. It removes rows whose insert_time is more than day_noupload whole days
        /// before the server's current date, except rows with aaa_flag '2' and rows whose order_id
        /// appears as task_id in peifang_info_. For example, with day_noupload "7", a row inserted
        /// 10 days ago gives DATEDIFF 10 &gt; 7 and is deleted unless it is one of those
        /// exceptions.
        /// </summary>
        public static void Clear(string day_upload, string day_noupload) {
            SqlConnection myCon = database.NewSqlConnection();
            try {
                myCon.Open();
                SqlCommand myCmd = myCon.CreateCommand();
                myCmd.CommandText = "DELETE FROM process_info WHERE DATEDIFF(dd, insert_time, GETDATE()) > @day_noupload and aaa_flag<>'2' and order_id not in (select distinct task_id from peifang_info_)";
                myCmd.Parameters.AddWithValue("@day_noupload", day_noupload ?? "");
                myCmd.ExecuteNonQuery();                
            } catch (SqlException exc) {
                Log.WriteLog("process_info.Clear", exc.Message);
                Log.WriteLog("process_info.Clear", exc.ErrorCode.ToString());
            } finally {
                myCon.Close();
                database.DisposeSqlConnection(myCon);
            }
		}
		/// <summary>
		/// Shared reader behind both Get overloads and LoadByMix. Filter is raw SQL after WHERE,
		/// and any values it refers to come in as SqlParameters. It returns the rows read so far,
		/// an empty list when none match or when the query fails.
		/// </summary>
		private static List<ProcessInfo> Load(string Filter, params SqlParameter[] args) {
			SqlConnection myCon = database.NewSqlConnection();
			List<ProcessInfo> pList = new List<ProcessInfo>();
			try {
				myCon.Open();
				SqlCommand myCmd = myCon.CreateCommand();
				myCmd.CommandText = "SELECT " + QueryStr + " FROM process_info WHERE " + Filter;
				// With no args the params array is empty, so nothing is added.
				myCmd.Parameters.AddRange(args);
				SqlDataReader dr = myCmd.ExecuteReader();
				while (dr.Read()) {
                    ProcessInfo m = new ProcessInfo();
					// The id is parsed from text; the other columns are kept as the ToString() of
					// the reader value, and a NULL column gives "".
					m.id = int.Parse(dr.GetValue(0).ToString());
					m.process_id = dr.GetValue(1).ToString();
					m.order_id = dr.GetValue(2).ToString();
					m.product_code = dr.GetValue(3).ToString();
					m.product_name = dr.GetValue(4).ToString();
					m.product_batch = dr.GetValue(5).ToString();
					m.product_count= dr.GetValue(6).ToString();
                    m.product_rate = dr.GetValue(7).ToString();
                    m.product_level = dr.GetValue(8).ToString();
                    m.aaa_flag = dr.GetValue(9).ToString();
                    m.mgroup = dr.GetValue(10).ToString();
                    m.remark = dr.GetValue(11).ToString();
                    m.insert_time = dr.GetValue(12).ToString();

					pList.Add(m);
				}
				dr.Close();				
			} catch (SqlException exc) {
                Log.WriteLog("process_info.Get", exc.Message);
                Log.WriteLog("process_info.Get", exc.ErrorCode.ToString());
            } finally {
				myCon.Close();
				database.DisposeSqlConnection(myCon);
			}
			return pList;
		}
        /// <summary>
        /// Every row whose aaa_flag is the text '2', in the order the server returns them, since
        /// there is no ORDER BY.
        /// </summary>
        public static List<ProcessInfo> LoadByMix()
        {
            return Load("aaa_flag='2'");
        }
        /// <summary>
        /// Returns the first row with this order_id, or null when none match or the query fails.
        /// With several matches, which one comes first is up to the server because there is no
        /// ORDER BY.
        /// </summary>
        public static ProcessInfo Get(string task_id) {
			List<ProcessInfo> pList = Load("order_id = @task_id", new SqlParameter("@task_id", task_id ?? ""));
			if (pList.Count == 0) return null;
			else return pList[0];
		}
        /// <summary>
        /// Also matches product_count, an int column, against a text parameter that SQL Server
        /// converts. So "3" matches product_count 3, while non-numeric text makes the conversion
        /// fail, which is logged and returns null.
        /// </summary>
        public static ProcessInfo Get(string task_id,string product_qry) {
            List<ProcessInfo> pList = Load("order_id = @task_id and product_count = @product_qry", new SqlParameter("@task_id", task_id ?? ""), new SqlParameter("@product_qry", product_qry ?? ""));
            if (pList.Count == 0) return null;
            else return pList[0];
        }
        /// <summary>
        /// Builds the distinct order_ids into one string of single-quoted, comma-separated items,
        /// for example 'T01','T02'. The string is empty when the table is empty or the query fails.
        /// </summary>
        public static string Get()
        {
            string pListS = "";
            SqlConnection myCon = database.NewSqlConnection();
            try
            {
                myCon.Open();
                SqlCommand myCmd = myCon.CreateCommand();
                myCmd.CommandText = "select distinct order_id from process_info";
                SqlDataReader dr = myCmd.ExecuteReader();
                while (dr.Read())
                {
                    // Adds a comma before every item except the first, so the list has no leading
                    // or trailing separator.
                    if (pListS != "") pListS = pListS + ",";
                    pListS = pListS + "'" +dr.GetValue(0).ToString() + "'";
                }
                dr.Close();
            }
            catch (SqlException exc)
            {
                Log.WriteLog("process_info.Get", exc.Message);
                Log.WriteLog("process_info.Get", exc.ErrorCode.ToString());
            }
            finally
            {
                myCon.Close();
                database.DisposeSqlConnection(myCon);
            }
            return pListS;
        }
        /// <summary>
        /// Returns the total row count, or 0 after a SqlException. COUNT(*) always yields exactly
        /// one row, so the loop reads it once.
        /// </summary>
        public static int GetCount()
        {
            int pList = 0;
            SqlConnection myCon = database.NewSqlConnection();
            try
            {
                myCon.Open();
                SqlCommand myCmd = myCon.CreateCommand();
                myCmd.CommandText = "select COUNT(*) from process_info";
                SqlDataReader dr = myCmd.ExecuteReader();
                while (dr.Read())
                {
                    pList = dr.GetInt32(0);
                    break;
                }
                dr.Close();
            }
            catch (SqlException exc)
            {
                Log.WriteLog("process_info.Get", exc.Message);
                Log.WriteLog("process_info.Get", exc.ErrorCode.ToString());
            }
            finally
            {
                myCon.Close();
                database.DisposeSqlConnection(myCon);
            }
            return pList;
        }

        /// <summary>
        /// Builds a new row with fixed defaults: product_level "normal", aaa_flag "1" and remark
        /// "". mgroup and insert_time are left null, so Insert binds mgroup as "" and stamps
        /// insert_time with the current time.
        /// </summary>
        public static bool Insert(string process_id,string order_id,string product_code,string product_name,string product_batch,int product_count,float product_rate) {
            ProcessInfo info = new ProcessInfo();
			info.order_id = order_id;
            info.process_id = process_id;
            info.product_code = product_code;
            info.product_name = product_name;
            info.product_batch = product_batch;
            info.product_count = product_count.ToString();
            info.product_rate = product_rate.ToString();
            info.product_level = "normal";
			info.aaa_flag = "1";
            info.remark = "";
			return Insert(info);
		}

		/// <summary>
		/// Returns false only when a SqlException is caught; any other exception propagates to the
		/// caller.
		/// </summary>
		public static bool Insert(ProcessInfo info) {
            SqlConnection myCon = database.NewSqlConnection();
			try {
				myCon.Open();
				SqlCommand myCmd = myCon.CreateCommand();
                // This writes into the caller's object, so after the call info.insert_time holds
                // the stamp that was stored.
                if(string.IsNullOrEmpty(info.insert_time))
                    info.insert_time = DateTime.Now.ToString();

				myCmd.CommandText = "INSERT INTO process_info(process_id,order_id,product_code,product_name,product_batch,product_count,product_rate,product_level,aaa_flag,mgroup,remark,insert_time)"
					+ " VALUES(@process_id,@order_id,@product_code,@product_name,@product_batch,@product_count"
                    + ",@product_rate,@product_level,@aaa_flag,@mgroup,@remark,@insert_time)";
				myCmd.Parameters.AddWithValue("@process_id", info.process_id ?? "");
				myCmd.Parameters.AddWithValue("@order_id", info.order_id ?? "");
				myCmd.Parameters.AddWithValue("@product_code", info.product_code ?? "");
				myCmd.Parameters.AddWithValue("@product_name", info.product_name ?? "");
				myCmd.Parameters.AddWithValue("@product_batch", info.product_batch ?? "");
				// Count and rate are sent as text, and the server converts them to int and float.
				// Text it cannot convert raises a SqlException, and Insert returns false.
				myCmd.Parameters.AddWithValue("@product_count", info.product_count ?? "");
				myCmd.Parameters.AddWithValue("@product_rate", info.product_rate ?? "");
				myCmd.Parameters.AddWithValue("@product_level", info.product_level ?? "");
				myCmd.Parameters.AddWithValue("@aaa_flag", info.aaa_flag ?? "");
				myCmd.Parameters.AddWithValue("@mgroup", info.mgroup ?? "");
				myCmd.Parameters.AddWithValue("@remark", info.remark ?? "");
				// No "" fallback is needed here, because the step above guarantees a non-empty
				// value.
				myCmd.Parameters.AddWithValue("@insert_time", info.insert_time);
				myCmd.ExecuteNonQuery();
			} catch (SqlException exc) {
                Log.WriteLog("process_info.Insert", exc.Message);
                Log.WriteLog("process_info.Insert", exc.ErrorCode.ToString());
                return false;
			} finally {
				myCon.Close();
				database.DisposeSqlConnection(myCon);
			}
			return true;
		}
		/// <summary>
		/// Changes only product_count, product_rate and product_level, on every row sharing
		/// info.process_id. Other fields of info are ignored.
		/// </summary>
		public static void Update(ProcessInfo info) {
            SqlConnection myCon = database.NewSqlConnection();
			try {
				myCon.Open();
				SqlCommand myCmd = myCon.CreateCommand();
				myCmd.CommandText = "UPDATE process_info SET product_count = @product_count,product_rate = @product_rate,product_level=@product_level where process_id = @process_id";
				myCmd.Parameters.AddWithValue("@product_count", info.product_count ?? "");
				myCmd.Parameters.AddWithValue("@product_rate", info.product_rate ?? "");
				myCmd.Parameters.AddWithValue("@product_level", info.product_level ?? "");
				myCmd.Parameters.AddWithValue("@process_id", info.process_id ?? "");
				myCmd.ExecuteNonQuery();
			} catch (SqlException exc) {
                Log.WriteLog("process_info.Update", exc.Message);
                Log.WriteLog("process_info.Update", exc.ErrorCode.ToString());
            } finally {
				myCon.Close();
				database.DisposeSqlConnection(myCon);
			}
		}
		/// <summary>
		/// Sets product_level on every row with this process_id.
		/// </summary>
		public static void Update(string process_id,string product_level) {
			SqlConnection myCon = database.NewSqlConnection();
			try {
				myCon.Open();
				SqlCommand myCmd = myCon.CreateCommand();
                myCmd.CommandText = "UPDATE process_info SET product_level=@product_level where process_id=@process_id";
                myCmd.Parameters.AddWithValue("@product_level", product_level ?? "");
                myCmd.Parameters.AddWithValue("@process_id", process_id ?? "");
				myCmd.ExecuteNonQuery();
			} catch (SqlException exc) {
                Log.WriteLog("process_info.Update", exc.Message);
                Log.WriteLog("process_info.Update", exc.ErrorCode.ToString());
            } finally {
				myCon.Close();
				database.DisposeSqlConnection(myCon);
			}
		}
        /// <summary>
        /// Records the rate and batch number as remark text in the form
        /// B=&lt;batch_no&gt;,R=&lt;rate&gt;.
        /// </summary>
        public static void Update(string process_id,double product_rate,int batch_no) {
            SqlConnection myCon = database.NewSqlConnection();
            try {
                myCon.Open();
                // The placeholders are crossed on purpose: {1} is batch_no and {0} is
                // product_rate. So rate 1.5 with batch 3 gives "B=3,R=1.5".
                string r = string.Format("B={1},R={0}",product_rate,batch_no);
                SqlCommand myCmd = myCon.CreateCommand();
                myCmd.CommandText = "UPDATE process_info SET remark=@remark where process_id=@process_id";
                myCmd.Parameters.AddWithValue("@remark", r);
                myCmd.Parameters.AddWithValue("@process_id", process_id ?? "");
                myCmd.ExecuteNonQuery();
            } catch (SqlException exc) {
                Log.WriteLog("process_info.Update", exc.Message);
                Log.WriteLog("process_info.Update", exc.ErrorCode.ToString());
            } finally {
                myCon.Close();
                database.DisposeSqlConnection(myCon);
            }
        }
	}
}
