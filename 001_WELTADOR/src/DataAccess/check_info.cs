/*
 * Manages the local check_info table of feed-check records and their upload to the server. Load
 * reads rows into CheckInfo objects, 44 record columns followed by the ten ControlValue columns,
 * and Insert writes them back in the same order. Upload posts each row whose upload flag is '0' to
 * the server table c01 through Post. Only when a post succeeds does Uploaded set that flag to '1',
 * so a failed row is picked up again on the next pass. Each local call opens its own connection
 * and closes it in finally, and a SqlException is logged and swallowed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using WELTADOR.Server;

namespace DataAccess
{
    /// <summary>
    /// 投料复核数据（本地表 check_info，列与 CheckInfo.info 一一对应，另有工艺控制值 ControlValue1-10）
    /// </summary>
    public class check_info
    {
        /// <summary>
        /// Must equal the number of names in QueryStr, 44 here; Load, Insert and CheckInfo all
        /// index by it.
        /// </summary>
        public const int FIELD_COUNT = 44;
        /// <summary>
        /// The column order here fixes each CheckInfo.info index: position 0 is ID, 29 is
        /// Check_Serial and 43 is BagType.
        /// </summary>
        public static string QueryStr = "ID,OrdNo,Task_id,Process_Code,Process_Name,Peifang_Code,Peifang_Name,Material_Code,Material_Name,Position_Name,Material_Batch,"
            + "Standar_Weight,Standar_Error_Pos,Standar_Error_Neg,Box_Weight,WeighMode,MUnit,Terminal_IP,Terminal_Name,Scale_Code,Material_Prop,Material_Phase,"
            + "Product_Qry,Product_Batch,Process_Prop,Material_Serial,Can_Code,process_id,Weight_Serial,Check_Serial,Material_Tare,Material_Weight,"
            + "Material_Error,Weight_Time,W_User,C_User,Status,upload,Remark,Serials,MTFTaskBomEid,MTFTaskMaterialEid,BagQty,BagType";
        /// <summary>
        /// The leading comma lets it be appended directly after QueryStr or the insert column list.
        /// </summary>
        private static string ControlStr = ",ControlValue1,ControlValue2,ControlValue3,ControlValue4,ControlValue5,ControlValue6,ControlValue7,ControlValue8,ControlValue9,ControlValue10";
        /// <summary>
        /// Lowercase column names paired with Chinese labels, passed to database.UpdateFieldName
        /// for the display table.
        /// </summary>
        public static string[,] FieldName = new string[,] { { "id", "编号" }, { "ordno", "物料编号" }, { "task_id", "任务单号" }, { "process_code", "工艺编码" },
            { "process_name", "工艺名称" }, { "material_code", "物料编码" }, { "material_name", "物料名称" }, { "material_batch", "物料批号" },
            { "standar_weight", "标准重量" }, { "munit", "单位" }, { "product_qry", "批次号" }, { "product_batch", "产品批号" }, { "material_serial", "物料流水号" },
            { "can_code", "槽号" }, { "process_id", "指令单号" }, { "weight_serial", "称重流水号" }, { "check_serial", "复核流水号" }, { "material_tare", "称重皮重" },
            { "material_weight", "称重重量" }, { "material_error", "称重误差" }, { "weight_time", "投料时间" }, { "w_user", "投料人" }, { "c_user", "复核人" },
            { "status", "状态" }, { "upload", "上传标志" }, { "remark", "备注" } };

        /// <summary>
        /// Drops and recreates the table, deleting all local check records, including ones not yet
        /// uploaded. The ControlValue1-10 columns come last, after the 44 record columns.
        /// </summary>
        public static void Create()
        {
            SqlConnection conn = database.NewSqlConnection();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "IF EXISTS (SELECT * FROM sys.tables WHERE object_id = OBJECT_ID(N'[dbo].[check_info]')) DROP TABLE check_info";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE TABLE check_info (ID int primary Key IDENTITY,OrdNo int,Task_id nvarchar(80),"
                    + "Process_Code nvarchar(80),Process_Name nvarchar(80),Peifang_Code nvarchar(80),Peifang_Name nvarchar(80),"
                    + "Material_Code nvarchar(80),Material_Name nvarchar(80),Position_Name nvarchar(80),Material_Batch nvarchar(100),"
                    + "Standar_Weight float,Standar_Error_Pos float,Standar_Error_Neg float,"
                    + "Box_Weight float,WeighMode int,MUnit int,Terminal_IP nvarchar(18),Terminal_Name nvarchar(30),Scale_Code nvarchar(10),"
                    + "Material_Prop nvarchar(10),Material_Phase nvarchar(10),Product_Qry int,Product_Batch nvarchar(100),Process_Prop int,"
                    + "Material_Serial nvarchar(20),Can_Code nvarchar(30),process_id nvarchar(80),Weight_Serial nvarchar(20),Check_Serial nvarchar(20),"
                    + "Material_Tare float,Material_Weight float,Material_Error float,Weight_Time datetime,"
                    + "W_User nvarchar(20),C_User nvarchar(20),Status int,upload int,Remark nvarchar(60),Serials int,MTFTaskBomEid nvarchar(40),MTFTaskMaterialEid nvarchar(40),"
                    + "BagQty float,BagType nvarchar(10),ControlValue1 nvarchar(40),ControlValue2 nvarchar(40),ControlValue3 nvarchar(40),ControlValue4 nvarchar(40),"
                    + "ControlValue5 nvarchar(40),ControlValue6 nvarchar(40),ControlValue7 nvarchar(40),ControlValue8 nvarchar(40),ControlValue9 nvarchar(40),ControlValue10 nvarchar(40))";
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("check_info.Create", e.Message);
                Log.WriteLog("check_info.Create", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
        }

        /// <summary>
        /// ID is an identity starting at 1, so the filter ID &gt; 0 selects every row.
        /// </summary>
        public static void Load(ref DataTable Table)
        {
            Load(ref Table, "ID > 0");
        }

        /// <summary>
        /// The caller must supply a complete SQL predicate, and any text values inside it need
        /// their quotes doubled, as Load(process_id, task_id) does. Newest rows come first here,
        /// unlike Load(string), which orders by ascending ID.
        /// </summary>
        public static void Load(ref DataTable Table, string filter)
        {
            SqlConnection conn = database.NewSqlConnection();
            Table = new DataTable();
            try
            {
                conn.Open();
                SqlDataAdapter adapter = new SqlDataAdapter("select " + QueryStr + " from check_info where " + filter + " order by ID desc", conn);
                adapter.Fill(Table);
                adapter.Dispose();
            }
            catch (SqlException e)
            {
                Log.WriteLog("check_info.Load", e.Message);
                Log.WriteLog("check_info.Load", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            database.UpdateFieldName(ref Table, FieldName);
        }

        public static ArrayList Load(string process_id, string task_id)
        {
            // Quotes are doubled, so a value such as A'1 becomes 'A''1' inside the literal; null
            // becomes an empty literal.
            return Load("process_id = '" + (process_id ?? "").Replace("'", "''") + "' and Task_id = '" + (task_id ?? "").Replace("'", "''") + "'");
        }

        /// <summary>
        /// Reads each row by position: indexes 0-43 go to info and 44-53 go to ControlValue, so the
        /// SELECT order must match QueryStr followed by ControlStr. A SQL NULL becomes an empty
        /// string, and dates and floats become their culture-formatted text. On SqlException, the
        /// rows read so far are returned.
        /// </summary>
        public static ArrayList Load(string filter)
        {
            SqlConnection conn = database.NewSqlConnection();
            ArrayList list = new ArrayList();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "select " + QueryStr + ControlStr + " from check_info where " + filter + " order by ID";
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    CheckInfo ci = new CheckInfo();
                    for (int j = 0; j < FIELD_COUNT; j++)
                        ci.info[j] = reader.GetValue(j).ToString();
                    for (int j = 0; j < ci.ControlValue.Length; j++)
                        ci.ControlValue[j] = reader.GetValue(FIELD_COUNT + j).ToString();
                    list.Add(ci);
                }
                reader.Close();
            }
            catch (SqlException e)
            {
                Log.WriteLog("check_info.Load", e.Message);
                Log.WriteLog("check_info.Load", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            return list;
        }

        public static bool Insert(CheckInfo ci)
        {
            SqlConnection conn = database.NewSqlConnection();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                List<string> names = new List<string>();
                for (int i = 1; i < FIELD_COUNT; i++)
                {
                    names.Add("@p" + i);
                    cmd.Parameters.AddWithValue("@p" + i, ci.info[i] ?? "");
                }
                for (int i = 0; i < ci.ControlValue.Length; i++)
                {
                    names.Add("@c" + i);
                    cmd.Parameters.AddWithValue("@c" + i, ci.ControlValue[i] ?? "");
                }
                // The substring after the first comma drops "ID" from the column list so that it
                // lines up with @p1 onward: OrdNo gets @p1, Task_id gets @p2, and BagType gets
                // @p43.
                cmd.CommandText = "INSERT INTO check_info(" + QueryStr.Substring(QueryStr.IndexOf(',') + 1) + ControlStr + ") VALUES(" + string.Join(",", names) + ")";
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("check_info.Insert", e.Message);
                Log.WriteLog("check_info.Insert", e.ErrorCode.ToString());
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
        /// A null argument deletes every row; a serial deletes all rows that share it.
        /// </summary>
        public static void Clear(string check_serial)
        {
            SqlConnection conn = database.NewSqlConnection();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "delete from check_info";
                if (check_serial != null)
                {
                    cmd.CommandText += " where Check_Serial = @Check_Serial";
                    cmd.Parameters.AddWithValue("@Check_Serial", check_serial);
                }
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("check_info.Clear", e.Message);
                Log.WriteLog("check_info.Clear", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
        }

        /// <summary>
        /// 本地是否有未上传的复核数据
        /// </summary>
        public static bool CheckUnupload()
        {
            // Loads every pending row only to count them; true when there is at least one.
            return Load("upload = '0'").Count > 0;
        }

        /// <summary>
        /// 复核数据上传为服务器表 c01（type: mix 投料，turn 转料，control 工艺控制值）
        /// </summary>
        private static AccessResult Post(CheckInfo ci, string type)
        {
            try
            {
                // Builds one c01 row from the record. Weights go through
                // weight_info_m.ChangeDataToD and the unit through task_info.reconvertUnit. The
                // creation date comes from slot 33, the Weight_Time column, and ControlValue is
                // sent as an array of ten strings.
                var row = new
                {
                    c01_id = ci.check_serial,
                    c01_flag_type = type,
                    c01_date_create = ci.check_time,
                    c01_id_creater = ci.w_user,
                    c01_id_audit = ci.c_user,
                    c01_var_task = ci.task_id,
                    c01_product_qry = ci.product_qry,
                    c01_var_batch = ci.product_batch,
                    c01_id_process = ci.process_id,
                    c01_id_item = ci.material_code,
                    c01_var_item_batch = ci.material_batch,
                    c01_var_item_serial = ci.material_serial,
                    c01_var_serial = ci.weight_serial,
                    c01_dec_w = weight_info_m.ChangeDataToD(ci.material_weight),
                    c01_dec_tare = weight_info_m.ChangeDataToD(ci.material_tare),
                    c01_dec_erro = weight_info_m.ChangeDataToD(ci.material_error),
                    c01_id_unit = task_info.reconvertUnit(ci.unit),
                    c01_var_can = ci.can_code,
                    c01_var_scale = ci.used_scale,
                    c01_id_terminal = ci.terminal_ip,
                    c01_id_pr011 = ci.MTFTaskBomEid,
                    c01_id_pr21 = ci.MTFTaskMaterialEid,
                    c01_flag_state = ci.status,
                    c01_int_serials = ci.Serials,
                    c01_var_remark = ci.remark,
                    c01_var_value = ci.ControlValue
                };
                // The result of database.Upload is returned unchanged; any exception is logged
                // under check_info.Upload and becomes AccessResult.FAIL.
                return database.Upload(new { table = "c01", btn = "save", rows = new[] { row } });
            }
            catch (Exception e)
            {
                Log.WriteLog("check_info.Upload", e.Message);
            }
            return AccessResult.FAIL;
        }

        /// <summary>
        /// Marks every local row with this check serial as uploaded; a null serial matches only
        /// rows whose serial is an empty string.
        /// </summary>
        private static void Uploaded(CheckInfo ci)
        {
            SqlConnection conn = database.NewSqlConnection();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "UPDATE check_info SET upload = '1' where Check_Serial = @Check_Serial";
                cmd.Parameters.AddWithValue("@Check_Serial", ci.check_serial ?? "");
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("check_info.Uploaded", e.Message);
                Log.WriteLog("check_info.Uploaded", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
        }

        /// <summary>
        /// 上传投料复核数据
        /// </summary>
        public static AccessResult Upload(CheckInfo ci)
        {
            // The flag changes only after the server reports SUCCESS, so a failed post leaves the
            // row pending for Upload() to retry.
            AccessResult ret = Post(ci, "mix");
            if (ret == AccessResult.SUCCESS)
                Uploaded(ci);
            return ret;
        }

        /// <summary>
        /// 上传转料复核数据
        /// </summary>
        public static AccessResult UploadTurn(CheckInfo ci)
        {
            AccessResult ret = Post(ci, "turn");
            if (ret == AccessResult.SUCCESS)
                Uploaded(ci);
            return ret;
        }

        /// <summary>
        /// 上传工艺控制值
        /// </summary>
        public static bool UploadControl(CheckInfo ci)
        {
            // Control-value posts never set the upload flag, so the row still counts as pending
            // for the mix upload.
            return Post(ci, "control") == AccessResult.SUCCESS;
        }

        /// <summary>
        /// 上传本地未上传的复核数据
        /// </summary>
        public static AccessResult Upload()
        {
            // Keeps going after a failure and reports the result of the last failed row, or
            // SUCCESS when every row succeeds or none are pending. Example: with rows A, B and C
            // where only B fails, B's result is returned, and A and C are flagged.
            AccessResult result = AccessResult.SUCCESS;
            foreach (CheckInfo ci in Load("upload = '0'"))
            {
                AccessResult ret = Upload(ci);
                if (ret != AccessResult.SUCCESS)
                    result = ret;
            }
            return result;
        }

        /// <summary>
        /// 上传自定义工艺记录(c02)
        /// </summary>
        public static AccessResult UploadC02(c02 row)
        {
            try
            {
                // Server fields are filled here and overwrite whatever the caller set: a new GUID
                // id, the four dates, the creator, state and table name, and the year and month.
                row.c02_id = Guid.NewGuid().ToString();
                // Formatting and then parsing drops the fractional seconds, so all four dates hold
                // the same whole-second time.
                row.c02_date_create = row.c02_date_bill = row.c02_date_audit = row.c02_date_audit_act = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                row.c02_id_creater = InitGlobalVars.InitCommonVars.g_Select_User;
                row.c02_flag_state = "正常";
                row.c02_id_table = "c02";
                row.c02_int_year = DateTime.Now.Year;
                row.c02_int_month = DateTime.Now.Month;
                c02_model model = new c02_model();
                model.table = "c02";
                model.btn = "save";
                model.rows = new List<c02>();
                model.rows.Add(row);
                // Returns database.Upload's result; no local row is written or flagged for c02.
                return database.Upload(model);
            }
            catch (Exception e)
            {
                Log.WriteLog("check_info.UploadC02", e.Message);
            }
            return AccessResult.FAIL;
        }
    }
}
