/*
 * Keeps the terminal's local copy of task detail rows in the SQL Server table peifang_info_ and
 * moves them to and from the server. Download methods send a query string through database.Query
 * and map each returned JSON row with ToTaskInfo. Save then deletes the matching local task or
 * batch and inserts each row through Insert. Local reads go through Select, Load or
 * Load_task_move, and writes go through the @p-parameterised Execute. Each helper opens its own
 * connection and closes and disposes it in finally; SQL errors are logged and returned as false,
 * -1, an empty result or null. The position of each name in QueryStr is its index in
 * TaskInfo.info, so the column list, the table definition and the file importer must keep the same
 * order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using WELTADOR.Server;

namespace DataAccess
{
    /// <summary>
    /// 配料任务明细（本地表 peifang_info_，列与 TaskInfo.info 一一对应）
    /// </summary>
    public partial class task_info
    {
        /// <summary>
        /// Number of leading QueryStr columns (ID through Vendor, indexes 0 to 36) held in
        /// TaskInfo.info. The other two columns, act_unit (37) and var_belong (38), live in their
        /// own TaskInfo properties.
        /// </summary>
        public const int FIELD_COUNT = 37;
        /// <summary>
        /// Select list shared by reads and inserts; its order defines the TaskInfo.info indexes.
        /// Insert and InsertFromFile use it without the leading ID, which leaves 38 insertable
        /// columns.
        /// </summary>
        public static string QueryStr = "ID,OrdNo,Task_id,Process_Code,Process_Name,Peifang_Code,Peifang_Name,Material_Code,Material_Name,Position_Name,Material_Batch,"
            + "Material_Weight,Material_Error_Pos,Material_Error_Neg,Box_Weight,WeighMode,MUnit,Terminal_IP,Terminal_Name,Scale_Code,Material_Prop,Material_Phase,"
            + "Product_Qry,Product_Batch,Process_Prop,Status,Closed,Remark,LongTerm,MLevel,MTFTaskBomEid,MTFTaskMaterialEid,BagQty,BagType,MGroup,Cata,Vendor,act_unit,var_belong";
        /// <summary>
        /// Pairs a lowercase column key with a Chinese label for 16 of the 39 columns. Load and
        /// Load_task_move pass it to database.UpdateFieldName after each fill.
        /// </summary>
        public static string[,] FieldName = new string[,] { { "id", "编号" }, { "ordno", "序号" }, { "task_id", "任务单号" }, { "process_code", "配方编码" }, { "process_name", "配方名称" },
            { "material_code", "物料编码" }, { "material_name", "物料名称" }, { "position_name", "复核码" }, { "material_weight", "物料重量" },
            { "material_error_pos", "正误差" }, { "material_error_neg", "负误差" }, { "munit", "单位" }, { "product_qry", "批次数" }, { "product_batch", "产品批号" },
            { "status", "状态" }, { "remark", "备注" } };

        /// <summary>
        /// Drops any existing peifang_info_ and recreates it empty, so all local task rows are
        /// lost. The other queries here need the table this creates.
        /// </summary>
        public static void Create()
        {
            SqlConnection conn = database.NewSqlConnection();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "IF EXISTS (SELECT * FROM sys.tables WHERE object_id = OBJECT_ID(N'[dbo].[peifang_info_]')) DROP TABLE peifang_info_";
                cmd.ExecuteNonQuery();
                // ID is an IDENTITY key, which is why inserts never supply it; the remaining
                // columns follow QueryStr order.
                cmd.CommandText = "CREATE TABLE peifang_info_ (ID int primary Key IDENTITY,OrdNo int,Task_id nvarchar(80),Process_Code nvarchar(80),Process_Name nvarchar(80),"
                    + "Peifang_Code nvarchar(80),Peifang_Name nvarchar(80),Material_Code nvarchar(80),Material_Name nvarchar(80),Position_Name nvarchar(80),Material_Batch nvarchar(100),"
                    + "Material_Weight float,Material_Error_Pos float,Material_Error_Neg float,Box_Weight float,WeighMode nvarchar(10),MUnit int,Terminal_IP nvarchar(18),"
                    + "Terminal_Name nvarchar(30),Scale_Code nvarchar(10),Material_Prop nvarchar(10),Material_Phase nvarchar(10),Product_Qry int,Product_Batch nvarchar(100),"
                    + "Process_Prop nvarchar(10),Status int,Closed int,Remark nvarchar(60),LongTerm nvarchar(2),MLevel nvarchar(10),MTFTaskBomEid nvarchar(40),"
                    + "MTFTaskMaterialEid nvarchar(40),BagQty float,BagType nvarchar(10),MGroup nvarchar(10),Cata nvarchar(10),Vendor nvarchar(80),act_unit nvarchar(20),var_belong nvarchar(20))";
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("task_info.Create", e.Message);
                Log.WriteLog("task_info.Create", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside one SQL string literal, e.g. A'B becomes
        /// A''B; null becomes the empty string. Used where SQL text is built by concatenation.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// 服务器单位转本地单位：0 克，1 千克，4 其它（实际单位见 act_unit）
        /// </summary>
        public static string convertUnit(string unit)
        {
            // Comparisons are exact and case-sensitive, so KG or Kg falls through to 4.
            if (unit == "g")
                return "0";
            if (unit == "kg")
                return "1";
            return "4";
        }

        /// <summary>
        /// 本地单位转服务器单位
        /// </summary>
        public static string reconvertUnit(string unit)
        {
            // Only 0 and 1 map back; 4 and any other value are returned unchanged, so the real
            // unit behind 4 has to come from act_unit.
            if (unit == "0")
                return "g";
            if (unit == "1")
                return "kg";
            return unit;
        }

        public static void Load(ref DataTable Table)
        {
            // IDENTITY values start at 1 by default, so this condition selects every row.
            Load(ref Table, "ID > 0");
        }

        public static void Load(ref DataTable Table, string filter)
        {
            SqlConnection conn = database.NewSqlConnection();
            // Table is replaced before the query, so after a SqlException the caller receives an
            // empty table rather than its old contents.
            Table = new DataTable();
            try
            {
                conn.Open();
                // filter is inserted verbatim into the WHERE clause, so callers must pass a
                // complete condition with any literals already escaped.
                SqlDataAdapter adapter = new SqlDataAdapter("select " + QueryStr + " from peifang_info_ where " + filter + " order by ID", conn);
                adapter.Fill(Table);
                adapter.Dispose();
            }
            catch (SqlException e)
            {
                Log.WriteLog("task_info.Load", e.Message);
                Log.WriteLog("task_info.Load", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            // Runs even when the fill failed, on whatever columns the table ended up with.
            database.UpdateFieldName(ref Table, FieldName);
        }

        /// <summary>
        /// 可调动的任务单（未开始称量）
        /// </summary>
        public static void Load_task_move(ref DataTable Table)
        {
            SqlConnection conn = database.NewSqlConnection();
            Table = new DataTable();
            try
            {
                conn.Open();
                // DISTINCT over header columns gives one row per task and batch combination. Tasks
                // with any row in process_info are left out.
                SqlDataAdapter adapter = new SqlDataAdapter("select distinct Task_id,Process_Code,Process_Name,Product_Qry,Product_Batch from peifang_info_ "
                    + "where Task_id not in (select order_id from process_info) order by Task_id", conn);
                adapter.Fill(Table);
                adapter.Dispose();
            }
            catch (SqlException e)
            {
                Log.WriteLog("task_info.Load_task_move", e.Message);
                Log.WriteLog("task_info.Load_task_move", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            database.UpdateFieldName(ref Table, FieldName);
        }

        /// <summary>
        /// Returns an ArrayList whose element type depends on the result shape: a single column
        /// gives strings, otherwise each row becomes a TaskInfo. The TaskInfo case needs the select
        /// list to start with the 37 QueryStr columns in order and to include act_unit and
        /// var_belong. On SqlException the rows read so far are returned after logging.
        /// </summary>
        private static ArrayList Select(string source, string sql)
        {
            SqlConnection conn = database.NewSqlConnection();
            ArrayList list = new ArrayList();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    if (reader.FieldCount == 1)
                    {
                        list.Add(reader.GetValue(0).ToString());
                        continue;
                    }
                    TaskInfo ti = new TaskInfo();
                    for (int j = 0; j < FIELD_COUNT; j++)
                        ti.info[j] = reader.GetValue(j).ToString();
                    // These two are read by name because they sit beyond FIELD_COUNT.
                    ti.act_unit = reader["act_unit"].ToString();
                    ti.var_belong = reader["var_belong"].ToString();
                    list.Add(ti);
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
        /// 本地未忽略的任务单号
        /// </summary>
        public static List<string> Load()
        {
            List<string> tasks = new List<string>();
            // A NULL Closed counts as not ignored; Select yields strings here because only one
            // column is selected.
            foreach (string task in Select("task_info.Load", "select distinct Task_id from peifang_info_ where isnull(Closed,0) = 0 order by Task_id"))
                tasks.Add(task);
            return tasks;
        }

        /// <summary>
        /// 含该复核码物料的任务单号
        /// </summary>
        public static ArrayList Load(string position_name)
        {
            // Rows saved from downloads carry the material code in Position_Name (see ToTaskInfo),
            // so this effectively searches by material.
            return Select("task_info.Load", "select distinct Task_id from peifang_info_ where Position_Name = '" + SqlText(position_name) + "' order by Task_id");
        }

        public static ArrayList Load(string task_id, int flag)
        {
            // Delegates with an empty batch; only flag 1 applies a batch filter, and any other
            // value returns every row of the task.
            return Load(task_id, "", flag);
        }

        /// <summary>
        /// 任务单明细
        /// </summary>
        /// <param name="task_id">任务单号</param>
        /// <param name="product_qry">批次序号</param>
        /// <param name="flag">1:只取该批次</param>
        public static ArrayList Load(string task_id, string product_qry, int flag)
        {
            // Values go through SqlText because this SQL is concatenated. Rows come back ordered
            // by OrdNo, then by ID among equal sequence numbers.
            string filter = "Task_id = '" + SqlText(task_id) + "'";
            if (flag == 1)
                filter += " and Product_Qry = '" + SqlText(product_qry) + "'";
            return Select("task_info.Load", "select " + QueryStr + " from peifang_info_ where " + filter + " order by OrdNo,ID");
        }

        /// <summary>
        /// 本地配料任务单表头
        /// </summary>
        public static List<TaskHead_New> LoadTaskHead()
        {
            List<TaskHead_New> list = new List<TaskHead_New>();
            SqlConnection conn = database.NewSqlConnection();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                // DISTINCT includes Product_Qry, Product_Batch and Closed, so a task with several
                // batches or mixed Closed values produces several heads.
                cmd.CommandText = "select distinct Task_id,Process_Code,Process_Name,Product_Qry,Product_Batch,isnull(Closed,0) from peifang_info_ order by Task_id";
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    TaskHead_New head = new TaskHead_New();
                    head.bill_no = reader.GetValue(0).ToString();
                    head.id_product = reader.GetValue(1).ToString();
                    head.var_product = reader.GetValue(2).ToString();
                    head.int_batch = reader.GetValue(3).ToString();
                    head.var_batches = reader.GetValue(4).ToString();
                    // material_batch carries the ignore flag (0 or 1) here, and SetTaskIgnoreFlag
                    // reads it back from the same field.
                    head.material_batch = reader.GetValue(5).ToString();
                    list.Add(head);
                }
                reader.Close();
            }
            catch (SqlException e)
            {
                Log.WriteLog("task_info.LoadTaskHead", e.Message);
                Log.WriteLog("task_info.LoadTaskHead", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            return list;
        }

        private static bool Execute(string source, string sql, params string[] values)
        {
            SqlConnection conn = database.NewSqlConnection();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i] ?? "");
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

        /// <summary>
        /// 设置任务单忽略标志（TaskHead_New.material_batch 为 1 时忽略）
        /// </summary>
        public static void SetTaskIgnoreFlag(List<TaskHead_New> tasks)
        {
            foreach (TaskHead_New task in tasks)
                Execute("task_info.SetTaskIgnoreFlag", "UPDATE peifang_info_ SET Closed = @p1 where Task_id = @p0", task.bill_no, task.material_batch == "1" ? "1" : "0");
        }

        public static bool Clear()
        {
            // DELETE leaves the IDENTITY counter where it was, so new rows keep getting higher
            // IDs.
            return Execute("task_info.Clear", "delete from peifang_info_");
        }

        public static bool Clear(int id)
        {
            return Execute("task_info.Clear", "delete from peifang_info_ where ID = @p0", id.ToString());
        }

        /// <summary>
        /// 任务单完成，删除本地明细
        /// </summary>
        public static bool Clear(string task_id)
        {
            return Execute("task_info.Clear", "delete from peifang_info_ where Task_id = @p0", task_id);
        }

        public static bool Clear(string task_id, string product_qry)
        {
            // Removes a single batch; a null product_qry is sent as the empty string.
            return Execute("task_info.Clear", "delete from peifang_info_ where Task_id = @p0 and Product_Qry = @p1", task_id, product_qry);
        }

        /// <summary>
        /// 重置：删除下载的任务单
        /// </summary>
        public static void Clear_download(string task_id)
        {
            // Same deletion as Clear(task_id); the success result is dropped.
            Clear(task_id);
        }

        /// <summary>
        /// 任务单已调动到其它终端
        /// </summary>
        public static void move_del(string task_id)
        {
            // Same deletion as Clear(task_id); the success result is dropped.
            Clear(task_id);
        }

        /// <summary>
        /// 删除未开始称量的任务单（下载前）
        /// </summary>
        public static void ClearFinished()
        {
            // Keeps only tasks referenced in process_info; all other local rows are deleted
            // whatever their Status or Closed value.
            Execute("task_info.ClearFinished", "delete from peifang_info_ where Task_id not in (select order_id from process_info)");
        }

        private static bool Insert(SqlCommand cmd, TaskInfo ti)
        {
            string[] columns = QueryStr.Split(',');
            string[] names = new string[columns.Length - 1];
            cmd.Parameters.Clear();
            for (int i = 1; i < columns.Length; i++)
            {
                names[i - 1] = "@p" + i;
                string value = i < FIELD_COUNT ? ti.info[i] : (i == FIELD_COUNT ? ti.act_unit : ti.var_belong);
                cmd.Parameters.AddWithValue(names[i - 1], value ?? "");
            }
            // The substring after the first comma drops ID from the column list, e.g. ID,OrdNo,...
            // becomes OrdNo,...
            cmd.CommandText = "INSERT INTO peifang_info_(" + QueryStr.Substring(QueryStr.IndexOf(',') + 1) + ") VALUES(" + string.Join(",", names) + ")";
            return cmd.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// 服务器任务明细转本地任务明细
        /// </summary>
        private static TaskInfo ToTaskInfo(NewTaskInfo t)
        {
            TaskInfo ti = new TaskInfo();
            ti.id_num = t.int_line;
            ti.task_id = t.var_task;
            ti.process_code = t.id_prod_item;
            ti.process_name = t.var_prod_item;
            ti.peifang_code = "";
            ti.peifang_name = "";
            ti.material_code = t.id_material;
            ti.material_name = t.var_material;
            // Position_Name is filled with the material code, which is the value
            // Load(position_name) searches.
            ti.position_name = t.id_material;
            ti.material_batch = "";
            ti.material_weight = t.standard_weight;
            ti.material_error_pos = t.standard_pos;
            ti.material_error_neg = t.standard_neg;
            ti.box_weight = t.dec_pack_w;
            ti.weigh_mode = t.weighMode;
            // Example: MUnit kg gives unit 1, and act_unit kg when the server sends none. MUnit L
            // gives unit 4 and act_unit L, so the real unit is kept in act_unit.
            ti.unit = convertUnit(t.MUnit);
            ti.act_unit = string.IsNullOrEmpty(t.act_unit) ? t.MUnit : t.act_unit;
            // Terminal IP and name are taken from this terminal, not from the server row.
            ti.terminal_ip = InitGlobalVars.InitCommonVars.g_CurrentIP;
            ti.terminal_name = database.TerminalCode;
            ti.used_scale = t.scale_code;
            ti.material_prop = t.material_prop;
            ti.material_phase = t.material_phase;
            ti.product_qry = t.qty_batch;
            ti.product_batch = t.var_batch;
            ti.process_prop = t.down_flag;
            // flag_comp true is stored as status 1 and false as 0. Closed starts at 0 so new
            // downloads are not ignored.
            ti.status = t.flag_comp ? "1" : "0";
            ti.closed = "0";
            ti.remark = t.var_remark;
            ti.LongTerm = "0";
            ti.mlevel = t.mlevel;
            ti.MTFTaskBomEid = t.id_pr011;
            ti.MTFTaskMaterialEid = t.id_pr021;
            ti.BagQty = "0";
            ti.BagType = "";
            ti.MGroup = "";
            ti.cata = "";
            ti.vendor = t.id_manufacturer;
            ti.var_belong = "";
            return ti;
        }

        /// <summary>
        /// Returns null when database.Query returns null or any exception is thrown, including a
        /// failed conversion of a single row. It returns an empty list when the server sends no
        /// rows. Save treats null as failure (-1) and an empty list as 0 rows, without deleting
        /// anything.
        /// </summary>
        private static List<TaskInfo> Query(string source, string parameters)
        {
            List<TaskInfo> list = new List<TaskInfo>();
            try
            {
                JArray rows = database.Query(parameters);
                if (rows == null)
                    return null;
                foreach (JToken item in rows)
                    list.Add(ToTaskInfo(item.ToObject<NewTaskInfo>()));
            }
            catch (Exception e)
            {
                Log.WriteLog(source, e.Message);
                return null;
            }
            return list;
        }

        /// <summary>
        /// 保存下载的任务明细：先删除本地同任务单（批次）的明细
        /// </summary>
        private static int Save(string source, List<TaskInfo> list, string product_qry)
        {
            // A failed server query stops here, before any local row is deleted.
            if (list == null)
                return -1;
            SqlConnection conn = database.NewSqlConnection();
            int num = 0;
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                // cleared records which tasks have already been wiped, so each task is deleted
                // once, just before its first row is inserted. Later rows of the same task are
                // therefore not removed. Nothing runs in a transaction: after a SqlException, the
                // deletes and inserts done so far remain and -1 is returned.
                List<string> cleared = new List<string>();
                foreach (TaskInfo ti in list)
                {
                    // A non-null product_qry, even the empty string, overrides the batch of every
                    // row, so all rows are stored under the requested batch.
                    if (product_qry != null)
                        ti.product_qry = product_qry;
                    if (cleared.IndexOf(ti.task_id) < 0)
                    {
                        cleared.Add(ti.task_id);
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@Task_id", ti.task_id ?? "");
                        cmd.CommandText = "DELETE FROM peifang_info_ where Task_id = @Task_id";
                        // A null or empty product_qry deletes every batch of the task; a non-empty
                        // one deletes only that batch.
                        if (!string.IsNullOrEmpty(product_qry))
                        {
                            cmd.Parameters.AddWithValue("@Product_Qry", product_qry);
                            cmd.CommandText += " and Product_Qry = @Product_Qry";
                        }
                        cmd.ExecuteNonQuery();
                    }
                    // Only rows that were actually written count toward the returned total.
                    if (Insert(cmd, ti))
                        num++;
                }
            }
            catch (SqlException e)
            {
                Log.WriteLog(source, e.Message);
                Log.WriteLog(source, e.ErrorCode.ToString());
                return -1;
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            return num;
        }

        /// <summary>
        /// 下载本终端的配料任务单
        /// </summary>
        /// <returns>明细数，失败或无任务返回 0</returns>
        public static int Download(string LocalIP)
        {
            int num = Save("task_info.Download", Query("task_info.Download",
                string.Format("id_qry={0}&var_mac={1}&var_ip={2}", "task_info_qry", database.TerminalCode, LocalIP)), null);
            // Turns the -1 failure code into 0, so an empty download and a failure give the same
            // result here; the other download methods return -1.
            return num < 0 ? 0 : num;
        }

        /// <summary>
        /// 按物料明细ID下载任务明细
        /// </summary>
        public static int DownloadById(string id)
        {
            return Save("task_info.DownloadById", Query("task_info.DownloadById",
                string.Format("id_qry={0}&var_mac={1}&id={2}", "task_info_by_id", database.TerminalCode, id)), null);
        }

        /// <summary>
        /// 下载任务批次的明细（投料）
        /// </summary>
        public static int DownloadByTask(string task_id, string product_qry)
        {
            // product_qry is both sent to the server and forced onto every saved row, and only
            // that batch is replaced locally. The rate is fixed at 1.
            return Save("task_info.DownloadByTask", Query("task_info.DownloadByTask",
                string.Format("id_qry={0}&var_mac={1}&var_task={2}&product_qry={3}&rate={4}", "task_info_by_batch", database.TerminalCode, task_id, product_qry, 1)), product_qry);
        }

        /// <summary>
        /// 下载混料任务单的全部明细
        /// </summary>
        public static int DownloadByTask_mix(string task_id)
        {
            // Sends an empty product_qry and saves with null, so rows keep the server's batch
            // numbers and every local batch of the task is replaced.
            return Save("task_info.DownloadByTask_mix", Query("task_info.DownloadByTask_mix",
                string.Format("id_qry={0}&var_mac={1}&var_task={2}&product_qry={3}&rate={4}", "task_info_by_batch", database.TerminalCode, task_id, "", 1)), null);
        }

        /// <summary>
        /// 按实际比例重新获取某批次的配方明细（不保存）
        /// </summary>
        public static ArrayList DownloadByTask(string task_id, int col, float rate)
        {
            // col is sent as the product_qry value. The rows come back as TaskInfo objects in an
            // ArrayList, or null on failure, and the local table is not touched.
            List<TaskInfo> list = Query("task_info.DownloadByTask",
                string.Format("id_qry={0}&var_mac={1}&var_task={2}&product_qry={3}&rate={4}", "task_info_by_batch", database.TerminalCode, task_id, col, rate));
            return list == null ? null : new ArrayList(list);
        }

        /// <summary>
        /// 长线任务按批数和比例重新生成明细
        /// </summary>
        public static int DownloadByFormula(string task_id, string process_code, string process_name, int qty_batch, float rate)
        {
            // Saves with null, so all local rows of the task are deleted before the regenerated
            // rows are inserted.
            return Save("task_info.DownloadByFormula", Query("task_info.DownloadByFormula",
                string.Format("id_qry={0}&var_mac={1}&var_task={2}&process_code={3}&process_name={4}&qty_batch={5}&rate={6}",
                "task_info_by_formula", database.TerminalCode, task_id, process_code, process_name, qty_batch, rate)), null);
        }

        /// <summary>
        /// 按任务单号或物料编码查询服务器上的任务明细
        /// </summary>
        public static List<TaskInfo> GetDetail(string code)
        {
            // Rows pass through ToTaskInfo, so terminal and unit fields are filled locally;
            // nothing is saved.
            return Query("task_info.GetDetail", string.Format("id_qry={0}&var_mac={1}&code={2}", "task_detail_qry", database.TerminalCode, code));
        }

        /// <summary>
        /// 服务器上待投料(0)/转料(1)的任务单表头
        /// </summary>
        public static List<TaskHead> GetHead(int type)
        {
            // An empty task and group return all heads of that type.
            return GetHead(type.ToString(), "", "");
        }

        /// <summary>
        /// 任务单表头，Mix_Batch 为下一个待投料(0)/转料(1)批次（-1 为已下载或投料完成）
        /// </summary>
        public static TaskHead GetHead(string task_id, string group, int type)
        {
            // Only the first matching head is returned. ErrorMessage is set only when the query
            // succeeded but found nothing, not when it failed.
            List<TaskHead> list = GetHead(type.ToString(), task_id, group);
            if (list != null && list.Count > 0)
                return list[0];
            if (list != null)
                database.ErrorMessage = "未找到任务单";
            return null;
        }

        /// <summary>
        /// Returns null on a null result or any exception, and an empty list when the server sends
        /// no rows.
        /// </summary>
        private static List<TaskHead> GetHead(string type, string task_id, string group)
        {
            try
            {
                JArray rows = database.Query(string.Format("id_qry={0}&var_mac={1}&type={2}&var_task={3}&group={4}", "task_head_qry", database.TerminalCode, type, task_id, group));
                if (rows == null)
                    return null;
                List<TaskHead> list = new List<TaskHead>();
                foreach (JToken item in rows)
                    list.Add(item.ToObject<TaskHead>());
                return list;
            }
            catch (Exception e)
            {
                Log.WriteLog("task_info.GetHead", e.Message);
            }
            return null;
        }

        /// <summary>
        /// 该物料行在服务器上的称量状态，大于 0 为已称量
        /// </summary>
        public static int getstate(string MTFTaskMaterialEid, string id_num)
        {
            try
            {
                // Only the first row is read. No rows, a failed query or a non-numeric state all
                // give 0, the value for not yet weighed.
                JArray rows = database.Query(string.Format("id_qry={0}&var_mac={1}&tm_eid={2}&id_num={3}", "get_task_state", database.TerminalCode, MTFTaskMaterialEid, id_num));
                if (rows != null)
                    foreach (JToken item in rows)
                        return int.Parse(item["state"].ToString());
            }
            catch (Exception e)
            {
                Log.WriteLog("task_info.getstate", e.Message);
            }
            return 0;
        }

        /// <summary>
        /// 批次称量完成，生成生产记录
        /// </summary>
        public static void genProdRecord(string task_id, string product_batch)
        {
            try
            {
                // The server's answer is ignored and failures are only logged, so the caller is
                // not told whether the record was produced.
                database.Query(string.Format("id_qry={0}&var_mac={1}&var_task={2}&var_batch={3}", "gen_prod_record", database.TerminalCode, task_id, product_batch));
            }
            catch (Exception e)
            {
                Log.WriteLog("task_info.genProdRecord", e.Message);
            }
        }

        /// <summary>
        /// 上传补料任务单(pr06)
        /// </summary>
        public static bool InsertTask(pr06_model model)
        {
            try
            {
                // Any result other than AccessResult.SUCCESS, or an exception, gives false.
                return database.Upload(model) == AccessResult.SUCCESS;
            }
            catch (Exception e)
            {
                Log.WriteLog("task_info.InsertTask", e.Message);
            }
            return false;
        }

        /// <summary>
        /// 创建补料任务单
        /// </summary>
        /// <param name="task_id">原任务单号</param>
        /// <param name="product_qry">批次序号</param>
        /// <param name="material_code">补料物料</param>
        /// <param name="weight">补料重量(kg)</param>
        /// <param name="can_code">槽标</param>
        /// <param name="qty">数量</param>
        /// <param name="flag_scale">称重方式</param>
        public static bool InsertTask(string task_id, string product_qry, string material_code, string weight, string can_code, int qty, int flag_scale)
        {
            pr06 head = new pr06();
            head.pr06_id = Guid.NewGuid().ToString();
            head.pr06_flag_state = "正常";
            // Formatting and parsing back drops fractions of a second. The four head dates and the
            // detail's creation date all share this one value.
            head.pr06_date_create = head.pr06_date_bill = head.pr06_date_audit_act = head.pr06_date_audit = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            head.pr06_id_creater = InitGlobalVars.InitCommonVars.g_Select_User;
            head.pr06_id_main = "terminal";
            head.pr06_var_pr02_bill = task_id;
            head.pr06_var_batch_ori = product_qry;
            head.pr06_id_table = "pr06";
            head.pr06_flag_comp = "N";
            head.pr06_flag_comp_formula = "N";

            pr061 detail = new pr061();
            detail.pr061_id = Guid.NewGuid().ToString();
            detail.pr061_flag_state = "正常";
            detail.pr061_date_create = head.pr06_date_create;
            detail.pr061_id_creater = InitGlobalVars.InitCommonVars.g_Select_User;
            detail.pr061_id_item = material_code;
            detail.pr061_dec_qty = qty.ToString();
            // weight is passed through as text under a fixed kg unit, so the caller must supply
            // kilograms.
            detail.pr061_dec_weight = weight;
            detail.pr061_id_unit = "kg";
            // Links the single detail row to the head through the head's generated id.
            detail.pr061_id_main = head.pr06_id;
            // The tank code is carried in the remark field.
            detail.pr061_var_remark = can_code;
            detail.pr061_flag_scale = flag_scale.ToString();
            detail.pr061_var_ip = InitGlobalVars.InitCommonVars.g_CurrentIP;
            detail.pr061_id_source = "";
            detail.pr061_id_pr21 = "";

            head.childdata = new pr06_child();
            head.childdata.pr061 = new pr061_model();
            head.childdata.pr061.table = "pr061";
            head.childdata.pr061.rows = new pr061[] { detail };
            pr06_model model = new pr06_model();
            model.table = "pr06";
            model.btn = "save";
            model.rows = new pr06[] { head };
            return InsertTask(model);
        }

        /// <summary>
        /// 从文件导入任务明细，每行为 peifang_info_ 除 ID 外的各列（逗号分隔）
        /// </summary>
        public static int InsertFromFile(string FilePath)
        {
            SqlConnection conn = database.NewSqlConnection();
            int num = 0;
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                // The file is read as GB2312 text and split on every comma, so no value may itself
                // contain a comma.
                using (StreamReader sr = new StreamReader(FilePath, Encoding.GetEncoding("gb2312")))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        string[] strTemp = line.Split(',');
                        // Only lines with exactly 38 fields (QueryStr without ID) are imported;
                        // all others are skipped silently.
                        if (strTemp.Length != QueryStr.Split(',').Length - 1)
                            continue;
                        TaskInfo ti = new TaskInfo();
                        // Field k of a line (zero-based) goes to info[k + 1], so the first field
                        // is OrdNo. Fields 36 and 37 become act_unit and var_belong.
                        for (int i = 1; i < FIELD_COUNT; i++)
                            ti.info[i] = strTemp[i - 1];
                        ti.act_unit = strTemp[FIELD_COUNT - 1];
                        ti.var_belong = strTemp[FIELD_COUNT];
                        if (Insert(cmd, ti))
                            num++;
                    }
                }
                // The file is deleted only after every line was read without an exception. On any
                // error the file stays, rows already inserted remain, and their count is returned.
                File.Delete(FilePath);
            }
            catch (Exception e)
            {
                Log.WriteLog("task_info.InsertFromFile", e.Message);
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
