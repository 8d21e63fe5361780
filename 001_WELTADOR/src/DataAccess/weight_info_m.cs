/*
 * Manages the local weight_info_m table of weighing records for batches being fed or transferred,
 * with columns as weight_info.QueryStr lists them. Records arrive from the server through the
 * Download, DownloadTurn and DownloadBySerial paths, which convert each w01 JSON row with
 * ToWeightInfo and store the batch through Save. Load and Get read the records back into
 * WeightInfo objects, and Complete, Uncheck and Update change or remove rows. Reads build their
 * WHERE clause as text, with SqlText doubling quotes, while writes use parameterised commands in
 * Insert and Execute. Check, Cancel and Checknum only query the server.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace DataAccess
{
    /// <summary>
    /// 投料/转料中的称量数据（weight_info_m，与 weight_info 同结构）
    /// status: 0 未配完 1 已复核 2 已投料 3 已被下载 4 已匹配
    /// </summary>
    public class weight_info_m
    {
        /// <summary>
        /// 字符串转 decimal，空或非数字为 0
        /// </summary>
        public static decimal ChangeDataToD(string data)
        {
            // Parses with the invariant culture and NumberStyles.Float. " 12.5 " gives 12.5 and
            // "1e3" gives 1000, while "1,5" fails and gives 0, as do null, blank and non-numeric
            // text.
            decimal d;
            if (string.IsNullOrWhiteSpace(data))
                return 0;
            if (decimal.TryParse(data.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return d;
            return 0;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' literal in the filters built
        /// by Load and Get. Null becomes an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        private static ArrayList Load(string filter)
        {
            SqlConnection conn = database.NewSqlConnection();
            ArrayList WeightInfo_arr = new ArrayList();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                // The filter is pasted into the SQL unchanged, so callers must escape values
                // themselves, as the public Load and Get do with SqlText.
                cmd.CommandText = "select " + weight_info.QueryStr + " from weight_info_m where " + filter + " order by ID";
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    WeightInfo w = new WeightInfo();
                    // Copies at most the reader's column count or weight_info.FIELD_COUNT,
                    // whichever is smaller. Any remaining info entries keep the values WeightInfo
                    // gave them.
                    for (int j = 0; j < reader.FieldCount && j < weight_info.FIELD_COUNT; j++)
                        w.info[j] = reader.GetValue(j).ToString();
                    WeightInfo_arr.Add(w);
                }
                reader.Close();
            }
            catch (SqlException e)
            {
                Log.WriteLog("weight_info_m.Load", e.Message);
                Log.WriteLog("weight_info_m.Load", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            // On a SqlException the rows read so far are returned.
            return WeightInfo_arr;
        }

        /// <summary>
        /// 任务批次的称量数据
        /// </summary>
        public static ArrayList Load(string task_id, string product_qry)
        {
            return Load("Task_id = '" + SqlText(task_id) + "' and Product_Qry = '" + SqlText(product_qry) + "'");
        }

        /// <summary>
        /// 按称量流水号或物料流水号查本地称量数据
        /// </summary>
        public static WeightInfo Get(string serial)
        {
            // One serial is matched against both Weight_Serial and Material_Serial. With several
            // matches the lowest ID wins, and null is returned when none match.
            ArrayList list = Load("Weight_Serial = '" + SqlText(serial) + "' or Material_Serial = '" + SqlText(serial) + "'");
            return list.Count > 0 ? (WeightInfo)list[0] : null;
        }

        public static bool Insert(WeightInfo w)
        {
            SqlConnection conn = database.NewSqlConnection();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                string[] names = new string[weight_info.FIELD_COUNT - 1];
                // Parameters @p1 onward take info[1] onward in order, with nulls as empty strings.
                // info[0] is skipped because the insert column list drops the first QueryStr name,
                // ID.
                for (int i = 1; i < weight_info.FIELD_COUNT; i++)
                {
                    names[i - 1] = "@p" + i;
                    cmd.Parameters.AddWithValue(names[i - 1], w.info[i] ?? "");
                }
                cmd.CommandText = "INSERT INTO weight_info_m(" + weight_info.QueryStr.Substring(weight_info.QueryStr.IndexOf(',') + 1)
                    + ") VALUES(" + string.Join(",", names) + ")";
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("weight_info_m.Insert", e.Message);
                Log.WriteLog("weight_info_m.Insert", e.ErrorCode.ToString());
                return false;
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            return true;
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

        public static void Clear(string task_id, string product_qry)
        {
            Execute("weight_info_m.Clear", "delete from weight_info_m where Task_id = @p0 and Product_Qry = @p1", task_id, product_qry);
        }

        /// <summary>
        /// 清除已没有投料指令单的称量数据
        /// </summary>
        public static void Complete()
        {
            // Deletes every record whose Task_id and Product_Qry pair has no process_info row with
            // a matching order_id and product_count.
            Execute("weight_info_m.Complete", "delete from weight_info_m where not exists (select * from process_info "
                + "where process_info.order_id = weight_info_m.Task_id and process_info.product_count = weight_info_m.Product_Qry)");
        }

        /// <summary>
        /// 物料已复核
        /// </summary>
        public static void Complete(string weight_serial)
        {
            // Sets Status '1' on every row with this weighing serial. Nothing reports whether any
            // row matched.
            Execute("weight_info_m.Complete", "UPDATE weight_info_m SET Status = '1' where Weight_Serial = @p0", weight_serial);
        }

        /// <summary>
        /// 取消任务批次的复核状态
        /// </summary>
        public static bool Uncheck(string task_id, string product_qry)
        {
            // Only rows currently at Status '1' go back to '0', so records in any other status
            // keep it.
            return Execute("weight_info_m.Uncheck", "UPDATE weight_info_m SET Status = '0' where Task_id = @p0 and Product_Qry = @p1 and Status = '1'", task_id, product_qry);
        }

        public static void Update(string task_id, string product_qry, string status)
        {
            // Sets the given status on every record of the batch, whatever its current value.
            Execute("weight_info_m.Update", "UPDATE weight_info_m SET Status = @p2 where Task_id = @p0 and Product_Qry = @p1", task_id, product_qry, status);
        }

        private static string Value(JToken m, string name)
        {
            // Missing properties become empty strings, so ToWeightInfo never stores null.
            return m[name] == null ? "" : m[name].ToString();
        }

        /// <summary>
        /// 服务器称量记录(w01)转为称量数据
        /// </summary>
        private static WeightInfo ToWeightInfo(JToken m)
        {
            WeightInfo w = new WeightInfo();
            w.id_num = Value(m, "w01_int_line_pr022");
            w.task_id = Value(m, "w01_var_task");
            w.process_code = Value(m, "w01_process_code");
            w.process_name = Value(m, "w01_process_name");
            w.material_code = Value(m, "w01_id_item");
            w.material_name = Value(m, "ext_c102_var_item__w01_id_item");
            w.position_name = Value(m, "w01_id_source_table");
            w.material_phase = Value(m, "w01_var_phase");
            // Both material_batch and u_material_batch start from the server's batch value.
            w.material_batch = w.u_material_batch = Value(m, "w01_var_item_batch");
            w.material_serial = Value(m, "w01_var_item_serial");
            // Numeric fields pass through ChangeDataToD, so a missing or unparsable weight is
            // stored as "0" rather than as an empty string.
            w.material_weight = ChangeDataToD(Value(m, "w01_dec_w")).ToString();
            w.material_tare = ChangeDataToD(Value(m, "w01_dec_tare")).ToString();
            w.material_error = ChangeDataToD(Value(m, "w01_dec_erro")).ToString();
            w.act_unit = Value(m, "w01_id_unit_w");
            // The unit is derived from the server's unit code through task_info.convertUnit.
            w.unit = task_info.convertUnit(w.act_unit);
            w.weigh_mode = Value(m, "w01_flag_scale");
            w.used_scale = Value(m, "w01_var_scale");
            w.terminal_ip = Value(m, "w01_id_terminal");
            w.process_id = Value(m, "w01_id_process");
            w.process_prop = Value(m, "w01_id_prop");
            w.weight_serial = Value(m, "w01_var_serial");
            w.product_qry = Value(m, "w01_product_qry");
            w.product_batch = Value(m, "w01_var_batch");
            w.container = Value(m, "w01_id_container");
            w.weight_time = Value(m, "w01_date_create");
            w.w_user = Value(m, "w01_id_creater");
            w.c_user = Value(m, "w01_id_audit");
            w.standar_weight = Value(m, "w01_dec_stand");
            w.standar_p_err = Value(m, "w01_dec_max_w");
            w.standar_n_err = Value(m, "w01_dec_min_w");
            w.remark = Value(m, "w01_id_source");
            w.MTFTaskBomEid = Value(m, "w01_id_pr011");
            w.MTFTaskMaterialEid = Value(m, "w01_id_pr21");
            w.BagQty = ChangeDataToD(Value(m, "w01_dec_bag_qty")).ToString();
            w.BagType = Value(m, "w01_id_flow");
            w.Serials = Value(m, "w01_TBTotalRecord");
            w.MGroup = Value(m, "w01_var_group");
            w.status = Value(m, "w01_status");
            // Records taken from the server are marked as already uploaded, with istatus "0".
            w.upload = "1";
            w.istatus = "0";
            return w;
        }

        /// <summary>
        /// 下载的称量数据替换本地同任务批次的数据
        /// </summary>
        private static void Save(JArray rows)
        {
            // All batches are cleared before any insert, because clearing per row would make the
            // second row of a batch delete the first. A batch appearing in several rows is cleared
            // repeatedly, and Insert results are ignored.
            foreach (JToken m in rows)
                Clear(Value(m, "w01_var_task"), Value(m, "w01_product_qry"));
            foreach (JToken m in rows)
                Insert(ToWeightInfo(m));
        }

        /// <summary>
        /// 下载任务批次的称量数据（投料）
        /// </summary>
        /// <param name="task_id">任务单号</param>
        /// <param name="product_qry">批次序号</param>
        /// <param name="group">投料组</param>
        /// <param name="flag">1:标记为已下载</param>
        /// <returns>记录数，失败返回 -1</returns>
        public static int Download(string task_id, string product_qry, string group, int flag)
        {
            // The flag is passed through unchanged, whereas DownloadTurn always sends 1.
            return Download("mix", task_id, product_qry, group, flag);
        }

        /// <summary>
        /// 下载任务批次的称量数据（转料）
        /// </summary>
        public static int DownloadTurn(string task_id, string product_qry, string group)
        {
            return Download("turn", task_id, product_qry, group, 1);
        }

        private static int Download(string type, string task_id, string product_qry, string group, int flag)
        {
            try
            {
                JArray rows = database.Query(string.Format("id_qry={0}&var_mac={1}&type={2}&var_task={3}&product_qry={4}&group={5}&flag={6}",
                    "mix_weight_qry", database.TerminalCode, type, task_id, product_qry, group, flag));
                // A null server result returns -1 without touching local data.
                if (rows == null)
                    return -1;
                Save(rows);
                // The count is of rows received, not of rows that were inserted.
                return rows.Count;
            }
            catch (Exception e)
            {
                Log.WriteLog("weight_info_m.Download", e.Message);
            }
            return -1;
        }

        /// <summary>
        /// 按称量流水号下载其任务批次的称量数据（投料），返回该流水号的称量数据
        /// </summary>
        public static WeightInfo Download(string serial)
        {
            return DownloadBySerial("mix", serial, true);
        }

        /// <summary>
        /// 按称量流水号下载其任务批次的称量数据（转料）
        /// </summary>
        public static WeightInfo DownloadTurn(string serial)
        {
            return DownloadBySerial("turn", serial, true);
        }

        private static WeightInfo DownloadBySerial(string type, string serial, bool save)
        {
            WeightInfo result = null;
            try
            {
                JArray rows = database.Query(string.Format("id_qry={0}&var_mac={1}&type={2}&serial={3}",
                    "mix_weight_qry_by_serial", database.TerminalCode, type, serial));
                if (rows == null)
                    return null;
                // Check passes save = false, so that lookup reads the server without changing the
                // local table.
                if (save)
                    Save(rows);
                foreach (JToken m in rows)
                {
                    WeightInfo w = ToWeightInfo(m);
                    // The serial match ignores case and checks both serials. When several rows
                    // match, the last one wins.
                    if (string.Compare(w.weight_serial, serial, true) == 0 || string.Compare(w.material_serial, serial, true) == 0)
                        result = w;
                }
                if (result == null)
                    database.ErrorMessage = "未找到称量记录";
            }
            catch (Exception e)
            {
                Log.WriteLog("weight_info_m.Download", e.Message);
            }
            return result;
        }

        /// <summary>
        /// 服务器核查条码是否属于该任务批次
        /// </summary>
        public static bool Check(string task_id, string product_qry, string serial)
        {
            WeightInfo w = DownloadBySerial("mix", serial, false);
            // The task and batch comparisons are ordinal and case-sensitive, unlike the serial
            // match. A failed or empty server lookup also yields false.
            return w != null && w.task_id == task_id && w.product_qry == product_qry;
        }

        /// <summary>
        /// 取消下载：服务器恢复该任务批次为未下载
        /// </summary>
        public static bool Cancel(string task_id, string product_qry)
        {
            try
            {
                // Success means only that the server answered with a non-null result. No local
                // records are removed here.
                return database.Query(string.Format("id_qry={0}&var_mac={1}&var_task={2}&product_qry={3}",
                    "mix_weight_cancel", database.TerminalCode, task_id, product_qry)) != null;
            }
            catch (Exception e)
            {
                Log.WriteLog("weight_info_m.Cancel", e.Message);
            }
            return false;
        }

        /// <summary>
        /// 任务在其他终端未配完的物料数
        /// </summary>
        public static int Checknum(string task_id, string LocalIP)
        {
            int result = 0;
            try
            {
                JArray rows = database.Query(string.Format("id_qry={0}&var_mac={1}&var_task={2}&var_ip={3}",
                    "task_unweighed_qry", database.TerminalCode, task_id, LocalIP));
                // Each row overwrites result, so the last row's qty is returned. A missing or
                // non-integer qty throws, is logged, and leaves the value from an earlier row, or
                // 0.
                if (rows != null)
                    foreach (JToken m in rows)
                        result = int.Parse(m["qty"].ToString());
            }
            catch (Exception e)
            {
                Log.WriteLog("weight_info_m.Checknum", e.Message);
            }
            return result;
        }
    }
}
