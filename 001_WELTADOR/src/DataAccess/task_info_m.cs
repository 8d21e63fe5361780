/*
 * Keeps a local SQL Server copy of one task batch's feeding lines, keyed by Task_id and
 * Product_Qry. Download fetches the lines from the server, empties the local batch with Clear and
 * inserts each JSON row. Load then reads the rows back, in Mix_Order order, into MixTaskInfo
 * objects whose info array follows QueryStr column by column. The completion wrappers first report
 * a finished feed, transfer or check to the server, and delete the local batch only after that
 * call succeeds. Database methods open and dispose their own connection, and caught failures are
 * logged and reported as an empty list, false or -1.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;

namespace DataAccess
{
    /// <summary>
    /// 投料任务明细（本地表 task_info_m，列与 MixTaskInfo.info 一一对应）
    /// </summary>
    public class task_info_m
    {
        /// <summary>
        /// Number of names in QueryStr and in JsonName. Load and Download index both arrays up to
        /// this bound, so all three must change together.
        /// </summary>
        public const int FIELD_COUNT = 44;
        /// <summary>
        /// This column order is the index order of MixTaskInfo.info, since Load copies column j
        /// into info[j]. The first name, ID, is an identity column, and Download strips it by
        /// cutting everything up to the first comma.
        /// </summary>
        public static string QueryStr = "ID,OrdNo,Task_id,Process_Code,Process_Name,Peifang_Code,Peifang_Name,Material_Code,Material_Name,Position_Name,Material_Batch,"
            + "Material_Weight,Material_Error_Pos,Material_Error_Neg,Box_Weight,WeighMode,MUnit,Terminal_IP,Terminal_Name,Scale_Code,Material_Prop,Material_Phase,"
            + "Product_Qry,Product_Batch,Process_Prop,Status,Closed,Remark,MTFTaskBomEid,Mix_Order,Mix_Interval,Interval_Order,MixPos_Code,MixPos_Name,Mix_Instru,"
            + "ControlValue1,ControlValue2,ControlValue3,ControlValue4,ControlValue5,ControlValue6,MC_Code,MC_Name,MixPause";
        //服务器返回的字段名（MixTaskInfo 的属性名）
        private static string[] JsonName = { "id", "id_num", "task_id", "process_code", "process_name", "peifang_code", "peifang_name", "material_code", "material_name",
            "position_name", "material_batch", "material_weight", "material_error_pos", "material_error_neg", "box_weight", "weigh_mode", "unit", "terminal_ip",
            "terminal_name", "used_scale", "material_prop", "material_phase", "product_qry", "product_batch", "process_prop", "status", "closed", "remark",
            "MTFTaskBomEid", "mix_order", "mix_interval", "interval_order", "mixpos_code", "mixpos_name", "mix_instru", "ControlValue1", "ControlValue2",
            "ControlValue3", "ControlValue4", "ControlValue5", "ControlValue6", "MC_Code", "MC_Name", "MixPause" };

        /// <summary>
        /// Drops any existing task_info_m table and recreates it empty, so all stored lines are
        /// lost. A SqlException is logged and the method returns normally, which can leave no table
        /// if the drop succeeded and the create failed.
        /// </summary>
        public static void Create()
        {
            SqlConnection conn = database.NewSqlConnection();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "IF EXISTS (SELECT * FROM sys.tables WHERE object_id = OBJECT_ID(N'[dbo].[task_info_m]')) DROP TABLE task_info_m";
                cmd.ExecuteNonQuery();
                // The column order must match QueryStr. ID is an IDENTITY key, so inserts never
                // supply it.
                cmd.CommandText = "CREATE TABLE task_info_m (ID int primary Key IDENTITY,OrdNo int,Task_id nvarchar(80),Process_Code nvarchar(80),Process_Name nvarchar(80),"
                    + "Peifang_Code nvarchar(80),Peifang_Name nvarchar(80),Material_Code nvarchar(80),Material_Name nvarchar(80),Position_Name nvarchar(80),Material_Batch nvarchar(100),"
                    + "Material_Weight float,Material_Error_Pos float,Material_Error_Neg float,Box_Weight float,WeighMode nvarchar(10),MUnit int,Terminal_IP nvarchar(18),"
                    + "Terminal_Name nvarchar(30),Scale_Code nvarchar(10),Material_Prop nvarchar(10),Material_Phase nvarchar(10),Product_Qry int,Product_Batch nvarchar(100),"
                    + "Process_Prop nvarchar(10),Status int,Closed int,Remark nvarchar(60),MTFTaskBomEid nvarchar(40),Mix_Order int,Mix_Interval nvarchar(20),Interval_Order int,"
                    + "MixPos_Code nvarchar(40),MixPos_Name nvarchar(80),Mix_Instru nvarchar(200),ControlValue1 nvarchar(40),ControlValue2 nvarchar(40),ControlValue3 nvarchar(40),"
                    + "ControlValue4 nvarchar(40),ControlValue5 nvarchar(40),ControlValue6 nvarchar(40),MC_Code nvarchar(40),MC_Name nvarchar(80),MixPause nvarchar(10))";
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("task_info_m.Create", e.Message);
                Log.WriteLog("task_info_m.Create", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
        }

        /// <summary>
        /// 任务批次的投料明细（按投料顺序）
        /// </summary>
        public static ArrayList Load(string task_id, string product_qry)
        {
            SqlConnection conn = database.NewSqlConnection();
            ArrayList list = new ArrayList();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                // Ordering by Mix_Order and then ID keeps the feeding sequence. Lines with equal
                // Mix_Order stay in the order Download inserted them.
                cmd.CommandText = "select " + QueryStr + " from task_info_m where Task_id = @Task_id and Product_Qry = @Product_Qry order by Mix_Order,ID";
                // Null arguments are sent as empty strings rather than DBNull, so the filter
                // compares against '' instead of failing.
                cmd.Parameters.AddWithValue("@Task_id", task_id ?? "");
                cmd.Parameters.AddWithValue("@Product_Qry", product_qry ?? "");
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    MixTaskInfo mi = new MixTaskInfo();
                    // Every value is stored as text, and a NULL column becomes an empty string
                    // through DBNull's ToString. MixTaskInfo.info must hold at least FIELD_COUNT
                    // entries.
                    for (int j = 0; j < FIELD_COUNT; j++)
                        mi.info[j] = reader.GetValue(j).ToString();
                    list.Add(mi);
                }
                reader.Close();
            }
            catch (SqlException e)
            {
                Log.WriteLog("task_info_m.Load", e.Message);
                Log.WriteLog("task_info_m.Load", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            // On a SqlException the rows read so far are returned, so an empty list does not prove
            // the batch is empty.
            return list;
        }

        /// <summary>
        /// Deletes the local lines of one batch. Returns false only when SQL Server raises an
        /// error, and true even if no row matched.
        /// </summary>
        public static bool Clear(string task_id, string product_qry)
        {
            SqlConnection conn = database.NewSqlConnection();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "delete from task_info_m where Task_id = @Task_id and Product_Qry = @Product_Qry";
                cmd.Parameters.AddWithValue("@Task_id", task_id ?? "");
                cmd.Parameters.AddWithValue("@Product_Qry", product_qry ?? "");
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("task_info_m.Clear", e.Message);
                Log.WriteLog("task_info_m.Clear", e.ErrorCode.ToString());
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
        /// 下载任务批次的投料明细
        /// </summary>
        /// <returns>明细数，失败返回 -1</returns>
        public static int Download(string task_id, string product_qry)
        {
            SqlConnection conn = database.NewSqlConnection();
            int num = 0;
            try
            {
                // Sends the server query mix_info_qry with database.TerminalCode. A null result
                // counts as failure and returns -1 before anything local is touched.
                JArray rows = database.Query(string.Format("id_qry={0}&var_mac={1}&var_task={2}&product_qry={3}", "mix_info_qry", database.TerminalCode, task_id, product_qry));
                if (rows == null)
                    return -1;
                // Clearing first makes a repeated download replace the lines rather than duplicate
                // them. Clear's result is ignored, so a failed delete still goes on to the
                // inserts.
                Clear(task_id, product_qry);
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                // Builds the parameter names @p1 to @p43, one for each column after ID; with
                // FIELD_COUNT 44 that is 43 names.
                string[] names = new string[FIELD_COUNT - 1];
                for (int i = 1; i < FIELD_COUNT; i++)
                    names[i - 1] = "@p" + i;
                // QueryStr minus its leading "ID," gives the 43 column names, in the same order as
                // @p1 to @p43.
                cmd.CommandText = "INSERT INTO task_info_m(" + QueryStr.Substring(QueryStr.IndexOf(',') + 1) + ") VALUES(" + string.Join(",", names) + ")";
                foreach (JToken item in rows)
                {
                    // The same command is reused for every row, so the previous row's parameters
                    // are removed first.
                    cmd.Parameters.Clear();
                    for (int i = 1; i < FIELD_COUNT; i++)
                        cmd.Parameters.AddWithValue(names[i - 1], item[JsonName[i]] == null ? "" : item[JsonName[i]].ToString());
                    // @p22 is the Product_Qry column, index 22 in QueryStr. It is overwritten with
                    // the requested batch number, so Load and Clear find these rows under the same
                    // key whatever the server sent.
                    cmd.Parameters["@p22"].Value = product_qry ?? "";
                    cmd.ExecuteNonQuery();
                    num++;
                }
            }
            catch (Exception e)
            {
                // Any exception, including a network or JSON error, returns -1. There is no
                // transaction, so rows inserted before the failure stay in the table.
                Log.WriteLog("task_info_m.Download", e.Message);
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
        /// 服务器完成任务批次（mix 投料，turn 转料，check 复核），成功后删除本地明细
        /// </summary>
        private static bool Complete(string type, string task_id, string product_qry, string LocalIP)
        {
            try
            {
                // The mix_complete call carries the completion type and the local IP. A null
                // answer returns false and keeps the local lines.
                if (database.Query(string.Format("id_qry={0}&var_mac={1}&type={2}&var_task={3}&product_qry={4}&var_ip={5}",
                    "mix_complete", database.TerminalCode, type, task_id, product_qry, LocalIP)) == null)
                    return false;
                // Clear's result is ignored, so true is returned even if the local delete failed.
                Clear(task_id, product_qry);
                return true;
            }
            catch (Exception e)
            {
                Log.WriteLog("task_info_m.Complete", e.Message);
            }
            return false;
        }

        /// <summary>
        /// 投料完成
        /// </summary>
        public static bool Clear(string task_id, string product_qry, string LocalIP)
        {
            // Unlike the two-argument Clear, this overload reports the feed as finished to the
            // server before deleting anything locally.
            return Complete("mix", task_id, product_qry, LocalIP);
        }

        /// <summary>
        /// 转料完成
        /// </summary>
        public static bool ClearTurn(string task_id, string product_qry, string LocalIP)
        {
            return Complete("turn", task_id, product_qry, LocalIP);
        }

        /// <summary>
        /// 只复核不投料时，复核完成即任务完成
        /// </summary>
        public static bool Clears(string task_id, string product_qry, string LocalIP)
        {
            return Complete("check", task_id, product_qry, LocalIP);
        }

        /// <summary>
        /// 通知服务器该批次已全部复核
        /// </summary>
        public static bool checkComp(string task_id, string product_batch)
        {
            try
            {
                // Unlike the completion calls, this leaves the local lines in place. It sends the
                // batch code (product_batch), not the batch number.
                return database.Query(string.Format("id_qry={0}&var_mac={1}&var_task={2}&var_batch={3}", "mix_check_complete", database.TerminalCode, task_id, product_batch)) != null;
            }
            catch (Exception e)
            {
                Log.WriteLog("task_info_m.checkComp", e.Message);
            }
            return false;
        }
    }
}
