/*
 * Keeps weighing records in the local SQL Server tables weight_info and weight_info_m and moves
 * them between those tables, in-memory WeightInfo objects and a remote server. Reads come back in
 * one of two forms. One is a DataTable whose columns follow QueryStr and which is then passed with
 * FieldName to database.UpdateFieldName. The other is an ArrayList of WeightInfo whose info array
 * is indexed in QueryStr order. So QueryStr, FieldName, FIELD_COUNT and the fixed column indexes
 * used below must stay in step. Each method that touches the database opens its own connection
 * from database.NewSqlConnection, closes and disposes it in finally, and logs the exceptions it
 * catches instead of rethrowing them. Server traffic goes through HttpUtils.HttpPost with form
 * data and JSON answers read as RetResult, or through WebSvcCaller for XML services.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using WELTADOR.Utils;

namespace DataAccess
{
    /// <summary>
    /// Has only static members and no instance state, so every call works from its arguments, the
    /// database and the server alone; the constants below fix the column order the rest of the
    /// class indexes into.
    /// </summary>
    public class weight_info
    {
        /// <summary>
        /// Number of names in QueryStr and of pairs in FieldName, and the column count the
        /// DataTable-to-list Load overloads require before they read indexes 0 to 47 of a row.
        /// </summary>
        public const int FIELD_COUNT = 48;
        /// <summary>
        /// Column list in the order WeightInfo.info is indexed: position 2 is Task_id, 27
        /// process_id, 28 Weight_Serial, 31 Material_Weight, 46 act_unit and 47 expire, the fixed
        /// indexes used below. Load(string) splits this text on commas to map result columns to
        /// info slots, and Download(ref DataTable, string) creates its columns from it, so
        /// inserting a name here shifts every later index.
        /// </summary>
        public static string QueryStr = "ID,OrdNo,Task_id,Process_Code,Process_Name,Peifang_Code,Peifang_Name,Material_Code,Material_Name,Position_Name,Material_Batch,"
            + "Standar_Weight,Standar_Error_Pos,Standar_Error_Neg,Box_Weight,WeighMode,MUnit,Terminal_IP,Terminal_Name,Scale_Code,Material_Prop,Material_Phase,"
            + "Product_Qry,Product_Batch,Process_Prop,Material_Serial,Container,process_id,Weight_Serial,U_Material_Batch,Material_Tare,Material_Weight,"
            + "Material_Error,Weight_Time,W_User,C_User,Status,upload,IStatus,Remark,Serials,MTFTaskBomEid,MTFTaskMaterialEid,BagQty,BagType,MGroup,act_unit,expire";
        /// <summary>
        /// One pair of lower-case column name and caption per QueryStr entry, in the same order;
        /// the array size is fixed by FIELD_COUNT, so a column added to QueryStr needs a pair here
        /// as well.
        /// </summary>
        public static string[,] FieldName = new string[FIELD_COUNT, 2]{{"id","编号"},{"ordno","物料编号"},{"task_id","任务单号"},{"process_code","工艺编码"},
		{"process_name","工艺名称"},{"peifang_code","中间体编码"},{"peifang_name","中间体名称"},
		{"material_code","物料编码"},{"material_name","物料名称"},{"position_name","复核码"},{"material_batch","物料批号"},
		{"standar_weight","标准重量"},{"standar_error_pos","正误差"},{"standar_error_neg","负误差"},
		{"box_weight","整箱重量"},{"weighmode","称重方式"},{"munit","单位"},{"terminal_ip","仪表地址"},{"terminal_name", "仪表名称"},{"scale_code","秤号"},
		{"material_prop","物料属性"},{"material_phase","相"},{"product_qry","批次号"},{"product_batch","产品批号"},{"process_prop","工艺属性"},
		{"material_serial","物料流水号"},{"container","容器号"},{"process_id","指令单号"},{"weight_serial","称重流水号"},
		{"u_material_batch","实际批号"},{"material_tare","称重皮重"},{"material_weight","称重重量"},{"material_error","称重误差"},{"weight_time","称重日期"},
		{"w_user","称量人"},{"c_user","复核人"},{"status","状态"},{"upload","上传标志"},{"istatus","状态信息"},{"remark","备注"},
        {"Serials","数量"}, {"MTFTaskBomEid", "TB_Eid"}, {"MTFTaskMaterialEid", "TM_Eid"}, {"BagQty", "包装数量"}, {"BagType", "包装单位"}, {"MGroup","分组"},
		{"act_unit","实际单位"},{"expire","有效期"},
		};

        /// <summary>
        /// 获取称量数据
        /// </summary>
        /// <param name="Table"></param>
        /// <param name="ASC"></param>
        public static void Load(ref DataTable Table, bool ASC = true)
        {
            // The default filter keeps every row with a positive identity, e.g. Load(ref t) runs
            // select ... from weight_info where id > 0 order by ID asc.
            Load(ref Table, "id > 0", ASC);
        }

        /// <summary>
        /// 获取称量数据
        /// </summary>
        /// <param name="Table"></param>
        /// <param name="filter"></param>
        /// <param name="ASC"></param>
        public static void Load(ref DataTable Table, string filter, bool ASC)
        {
            // filter is pasted into the WHERE clause as SQL text, so it must be a complete
            // condition on its own; the string-based overloads below escape quotes through SqlText
            // before building one.
            SqlConnection conn = database.NewSqlConnection();
            DataSet ds = new DataSet();
            // The caller's table is replaced before the query runs, so after a SqlException the
            // caller holds a new table with no rows rather than its old contents.
            Table = new DataTable();
            
            try
            {
                conn.Open();
                string strsql = "select " + QueryStr + " from weight_info where " + filter + " order by ID";
                // Rows always come back sorted by ID; ASC only chooses the direction, ascending
                // when true and descending when false.
                if (ASC)
                    strsql = strsql + " asc";
                else
                    strsql = strsql + " desc";
                SqlDataAdapter mAdapter = new SqlDataAdapter(strsql, conn);
                // Fill creates the result columns on the empty table in select order, so a
                // successful query leaves FIELD_COUNT columns in QueryStr order.
                mAdapter.Fill(Table);
                mAdapter.Fill(ds, "ds");
                var list = InitGlobalVars.InitCommonVars.DataTableToIList<WeightInfo>(Table);
                mAdapter.Dispose();
            }
            catch (SqlException e)
            {
                Log.WriteLog("weight_info.Load", e.Message);
                Log.WriteLog("weight_info.Load", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            // Runs after the finally block whether or not the query succeeded, so it also receives
            // the empty table left by a failed query.
            database.UpdateFieldName(ref Table, FieldName);
        }

        /// <summary>
        /// 创建数据库
        /// </summary>
        /// <returns></returns>
        public static void Create()
        {
            // Rebuilds both tables from scratch, so every row already stored in weight_info and
            // weight_info_m is lost.
            SqlConnection conn = database.NewSqlConnection();

            try
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                    // The drop runs only when weight_info exists and names both tables in one
                    // statement; it has to come before the CREATE statements, which fail on a
                    // table that is already there.
                    cmd.CommandText = "IF EXISTS (SELECT * FROM sys.tables WHERE object_id = OBJECT_ID(N'[dbo].[weight_info]')) DROP TABLE weight_info,weight_info_m";
                    cmd.ExecuteNonQuery();
                // ID is an IDENTITY primary key, which is why Insert lists every column except ID;
                // the other 47 columns carry the same names as QueryStr.
                cmd.CommandText = "CREATE TABLE weight_info (ID int primary Key IDENTITY,OrdNo int,Task_id nvarchar(80),"
                    + "Process_Code nvarchar(80),Process_Name nvarchar(80),Peifang_Code nvarchar(80),Peifang_Name nvarchar(80),"
                    + "Material_Code nvarchar(80),Material_Name nvarchar(80),Position_Name nvarchar(80),Material_Batch nvarchar(100),"
                    + "Standar_Weight float,Standar_Error_Pos float,Standar_Error_Neg float,"
                    + "Box_Weight float,WeighMode int,MUnit int,Terminal_IP nvarchar(18),Terminal_Name nvarchar(30),Scale_Code nvarchar(10),"
                    + "Material_Prop nvarchar(10),Material_Phase nvarchar(10),Product_Qry int,Product_Batch nvarchar(100),Process_Prop int,"
                    + "Material_Serial nvarchar(20),Container nvarchar(30),process_id nvarchar(80),Weight_Serial nvarchar(20),"
                    + "U_Material_Batch nvarchar(100),Material_Tare float,Material_Weight float,Material_Error float,Weight_Time datetime,"
                    + "W_User nvarchar(20),C_User nvarchar(20),Status int,upload int,IStatus int,Remark nvarchar(60),Serials int,MTFTaskBomEid nvarchar(40),MTFTaskMaterialEid nvarchar(40)"
                    + ",BagQty float,BagType nvarchar(10),MGroup nvarchar(10),act_unit nvarchar(20),expire nvarchar(30))";
                cmd.ExecuteNonQuery();
                // weight_info_m gets the same columns and types as weight_info; Download(string,
                // string) writes into this table, not into weight_info.
                cmd.CommandText = "CREATE TABLE weight_info_m (ID int primary Key IDENTITY,OrdNo int,Task_id nvarchar(80)," 
                    + "Process_Code nvarchar(80),Process_Name nvarchar(80),Peifang_Code nvarchar(80),Peifang_Name nvarchar(80),"
                    + "Material_Code nvarchar(80),Material_Name nvarchar(80),Position_Name nvarchar(80),Material_Batch nvarchar(100),"
                    + "Standar_Weight float,Standar_Error_Pos float,Standar_Error_Neg float,"
                    + "Box_Weight float,WeighMode int,MUnit int,Terminal_IP nvarchar(18),Terminal_Name nvarchar(30),Scale_Code nvarchar(10),"
                    + "Material_Prop nvarchar(10),Material_Phase nvarchar(10),Product_Qry int,Product_Batch nvarchar(100),Process_Prop int,"
                    + "Material_Serial nvarchar(20),Container nvarchar(30),process_id nvarchar(80),Weight_Serial nvarchar(20),"
                    + "U_Material_Batch nvarchar(100),Material_Tare float,Material_Weight float,Material_Error float,Weight_Time datetime,"
                    + "W_User nvarchar(20),C_User nvarchar(20),Status int,upload int,IStatus int,Remark nvarchar(60),Serials int,MTFTaskBomEid nvarchar(40),MTFTaskMaterialEid nvarchar(40)"
                    + ",BagQty float,BagType nvarchar(10),MGroup nvarchar(10),act_unit nvarchar(20),expire nvarchar(30))";
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("weight_info.Create", e.Message);
                Log.WriteLog("weight_info.Create", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            return;
        }

        /// <summary>
        /// Returns the Weight_Serial of one row that matches both the material entry id and OrdNo
        /// and whose Process_Prop is not 0. With no ORDER BY, SQL Server decides which row TOP 1
        /// takes when several match. An empty string comes back both when nothing matches and when
        /// the query fails.
        /// </summary>
        public static string GetSerial(string tm_eid, string id_num)
        {
            SqlConnection conn = database.NewSqlConnection();
            string result = "";
            try
            {
                conn.Open();
                // 查询物料正常称重数据
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "select top 1 Weight_Serial from weight_info where  MTFTaskMaterialEid = @tm_eid and OrdNo = @id_num and Process_Prop != 0";
                // Null arguments become empty strings, because a parameter added with a null value
                // is sent without a value and the command fails.
                cmd.Parameters.AddWithValue("@tm_eid", tm_eid ?? "");
                cmd.Parameters.AddWithValue("@id_num", id_num ?? "");
                cmd.ExecuteNonQuery();
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // The loop keeps the last value read, which for TOP 1 is the only row; a NULL
                    // Weight_Serial reads as an empty string through DBNull.ToString.
                    result = reader[0].ToString();
                }
                reader.Close();
            }
            catch (SqlException e)
            {
                Log.WriteLog("weight_info.GetSerial", e.Message);
                Log.WriteLog("weight_info.GetSerial", e.ErrorCode.ToString());
                return "";
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            return result;
        }


        /// <summary>
        /// Totals Material_Weight over every row for the given material entry id and OrdNo,
        /// whatever their Process_Prop, and returns the total as text, e.g. rows of 1.5 and 2.5
        /// give "4".
        /// </summary>
        public static string GetWeight(string tm_eid, string id_num)
        {
            SqlConnection conn = database.NewSqlConnection();
            string result = "";
            try
            {
                conn.Open();
                // 查询物料正常称重重量数据
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "select SUM(Material_Weight) as qty from weight_info where MTFTaskMaterialEid = @tm_eid and OrdNo = @id_num";
                cmd.Parameters.AddWithValue("@tm_eid", tm_eid ?? "");
                cmd.Parameters.AddWithValue("@id_num", id_num ?? "");
                cmd.ExecuteNonQuery();
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // SUM always yields one row; when no row matches that value is NULL and reads
                    // as an empty string, the same value returned after a SqlException.
                    result = reader[0].ToString();
                }
                reader.Close();
            }
            catch (SqlException e)
            {
                Log.WriteLog("weight_info.GetWeight", e.Message);
                Log.WriteLog("weight_info.GetWeight", e.ErrorCode.ToString());
                return "";
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            return result;
        }

        /// <summary>
        /// 从DataTable转换到物料信息集合
        /// </summary>
        /// <param name="Table"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        public static ArrayList Load(DataTable Table, string serial, string weight, ref int row)
        {
            // Collects every row that shares Task_id (column 2) and process_id (column 27) with
            // the row at index row and copies each into a WeightInfo. For that selected row alone,
            // Weight_Serial (28) and Material_Weight (31) are replaced with serial and weight. On
            // return, row holds the selected row's position in the new list. E.g. with five rows
            // where rows 1, 3 and 4 share row 3's keys, the list holds rows 1, 3 and 4, and row
            // becomes 1.
            int newrow = 0;
            ArrayList WeightInfo_arr = new ArrayList();

            // Any other column count, or an empty table, yields an empty list and row = 0;
            // otherwise row must be a valid index, since Rows[row] throws
            // IndexOutOfRangeException.
            if (Table.Columns.Count == FIELD_COUNT && Table.Rows.Count > 0)
            {
                //根据Task_id和process_id把数据筛选出来
                for (int i = 0; i < Table.Rows.Count; i++)
                {
                    // Values are compared as text, so a DBNull cell matches an empty string; the
                    // selected row always matches itself and is therefore always in the list.
                    if (Table.Rows[i][2].ToString() == Table.Rows[row][2].ToString() &&
                        Table.Rows[i][27].ToString() == Table.Rows[row][27].ToString())
                    {
                        WeightInfo weight_info = new WeightInfo();
                        for (int j = 0; j < FIELD_COUNT; j++)
                        {
                            // Every cell is stored as text in QueryStr order, and the two checks
                            // below then overwrite the serial and weight slots of the selected row
                            // only.
                            weight_info.info[j] = Table.Rows[i][j].ToString();
                            if (i == row && j == 28)
                            {
                                weight_info.info[j] = serial;
                            }
                            if (i == row && j == 31)
                            {
                                weight_info.info[j] = weight;
                            }

                        }
                        // act_unit and expire are also set as members of their own from columns 46
                        // and 47, besides info[46] and info[47] filled by the loop.
                        weight_info.act_unit = Table.Rows[i][46].ToString();
                        weight_info.expire = Table.Rows[i][47].ToString();
                        WeightInfo_arr.Add(weight_info);
                        // Right after Add, Count - 1 is the index the selected row just took in
                        // the list.
                        if (i == row)
                            newrow = WeightInfo_arr.Count - 1;
                    }
                }
            }
            row = newrow;
            return WeightInfo_arr;
        }

        /// <summary>
        /// Same row selection and row mapping as the overload above, but every value is copied from
        /// the table unchanged.
        /// </summary>
        public static ArrayList Load(DataTable Table, ref int row)
        {
            int newrow = 0;
            ArrayList WeightInfo_arr = new ArrayList();

            if (Table.Columns.Count == FIELD_COUNT && Table.Rows.Count > 0)
            {
                //根据Task_id和process_id把数据筛选出来
                for (int i = 0; i < Table.Rows.Count; i++)
                {
                    if (Table.Rows[i][2].ToString() == Table.Rows[row][2].ToString() &&
                        Table.Rows[i][27].ToString() == Table.Rows[row][27].ToString())
                    {
                        WeightInfo weight_info = new WeightInfo();
                        for (int j = 0; j < FIELD_COUNT; j++)
                        {
                            weight_info.info[j] = Table.Rows[i][j].ToString();
                        }
                        weight_info.act_unit = Table.Rows[i][46].ToString();
                        weight_info.expire = Table.Rows[i][47].ToString();
                        WeightInfo_arr.Add(weight_info);
                        if (i == row)
                            newrow = WeightInfo_arr.Count - 1;
                    }
                }
            }
            row = newrow;
            return WeightInfo_arr;
        }

        public static ArrayList Load(string process_id, string task_id)
        {
            // Both values pass through SqlText before being placed inside single-quoted literals,
            // e.g. the task id A'1 becomes 'A''1'.
            return Load("process_id = '" + SqlText(process_id) + "' and task_id = '" + SqlText(task_id) + "'");
        }
        public static ArrayList LoadByTaskBatch(string var_task, string var_batch)
        {
            // Selects all rows of one task and product batch through the same filter path, with
            // the same quote escaping.
            return Load("Task_id = '" + SqlText(var_task) + "' and Product_Batch = '" + SqlText(var_batch) + "'");
        }

        private static string SqlText(string value)
        {
            // Null becomes an empty literal and each single quote is doubled, the form SQL Server
            // expects inside '...' literals.
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// 查询物料信息
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static ArrayList Load(string filter)
        {
            // Reads every column with select * and stores each value in the info slot whose
            // QueryStr name matches the result column name, ignoring case. Because of that name
            // match, the info layout does not depend on the table's physical column order. Result
            // columns without a QueryStr name are dropped, and slots without a matching column
            // keep whatever WeightInfo starts them with.
            SqlConnection conn = database.NewSqlConnection();
            ArrayList WeightInfo_arr = new ArrayList();

            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "select * from weight_info where " + filter;
                SqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    WeightInfo weight_info = new WeightInfo();
                    string[] s = QueryStr.Split(',');
                    for (int j = 0; j < reader.FieldCount; j++)
                    {
                        string colome = reader.GetName(j);
                        for (int k = 0; k < s.Length; k++)
                        {
                            if (String.Compare(colome, s[k], true) == 0)
                            {
                                weight_info.info[k] = reader.GetValue(j).ToString();
                                // QueryStr names are unique, so the first match is the only one
                                // and the search can stop.
                                break;
                            }
                        }
                    }
                    WeightInfo_arr.Add(weight_info);
                }
                reader.Close();
            }
            catch (SqlException e)
            {
                Log.WriteLog("weight_info.Load", e.Message);
                Log.WriteLog("weight_info.Load", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            // After a SqlException the list still holds the rows read before the failure.
            return WeightInfo_arr;
        }



        /// <summary>
        /// Deletes the local rows of one task and product batch; both conditions must match, and a
        /// null argument is sent as an empty string, matching only rows stored with that empty
        /// value.
        /// </summary>
        public static void ClearByTaskBatch(string var_task, string var_batch)
        {
            SqlConnection conn = database.NewSqlConnection();

            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "delete from weight_info where Task_id = @var_task and Product_Batch = @var_batch";
                cmd.Parameters.AddWithValue("@var_task", var_task ?? "");
                cmd.Parameters.AddWithValue("@var_batch", var_batch ?? "");
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("weight_info.Clear", e.Message);
                Log.WriteLog("weight_info.Clear", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
        }

        /// <summary>
        /// 下载称重数据
        /// </summary>
        /// <param name="var_task">任务单号</param>
        /// <param name="var_batch">产品批号</param>
        /// <returns></returns>
        public static WeightInfo Download(string var_task, string var_batch)
        {
            // Fetches the server's weighing rows for a task and product batch. Each one whose
            // Weight_Serial is not yet in weight_info_m is copied into that table; weight_info is
            // not touched. The first row returned is handed back even when it was skipped as a
            // duplicate, and result stays null when the server sends no rows.
            int upCount = -1;
            WeightInfo result = null;

            SqlConnection conn = database.NewSqlConnection();

            try
            {
                conn.Open();
                string postData = string.Format("id_qry={0}&var_task={1}&var_batch={2}", "weight_info_by_task_batch", var_task, var_batch);
                //将返回结果转换
                string strRsp = HttpUtils.HttpPost("sys/queryInterface", postData);
                var retResult = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(strRsp);
                // data is read as a JSON array of row objects; if it is not an array, the as cast
                // yields null and Count throws, which the catch below logs.
                upCount = (retResult.data as JArray).Count;
                SqlCommand cmd = conn.CreateCommand();

                foreach (JToken m in retResult.data as JArray)
                {
                    WeightInfo winfo = new WeightInfo();

                    #region Assign Value

                    // Every missing JSON key becomes an empty string here, so later steps never
                    // see a null member from these assignments.
                    winfo.id_num = m["w01_int_line_pr022"] == null ? "" : m["w01_int_line_pr022"].ToString();
                    winfo.task_id = m["w01_var_task"] == null ? "" : m["w01_var_task"].ToString();
                    winfo.process_code = m["w01_process_code"] == null ? "" : m["w01_process_code"].ToString();
                    winfo.process_name = m["w01_process_name"] == null ? "" : m["w01_process_name"].ToString();
                    winfo.material_code = m["w01_id_item"] == null ? "" : m["w01_id_item"].ToString();
                    winfo.material_name = m["ext_c102_var_item__w01_id_item"] == null ? "" : m["ext_c102_var_item__w01_id_item"].ToString();
                    winfo.material_phase = m["w01_var_phase"] == null ? "" : m["w01_var_phase"].ToString();

                    winfo.material_batch = m["w01_var_item_batch"] == null ? "" : m["w01_var_item_batch"].ToString();
                    winfo.material_serial = m["w01_var_item_serial"] == null ? "" : m["w01_var_item_serial"].ToString();
                    winfo.material_weight = m["w01_dec_w"] == null ? "" : m["w01_dec_w"].ToString();
                    winfo.material_tare = m["w01_dec_tare"] == null ? "" : m["w01_dec_tare"].ToString();
                    winfo.unit = m["w01_id_unit_w"] == null ? "" : m["w01_id_unit_w"].ToString();
                    winfo.weigh_mode = m["w01_flag_scale"] == null ? "" : m["w01_flag_scale"].ToString();
                    winfo.used_scale = m["w01_var_scale"] == null ? "" : m["w01_var_scale"].ToString();

                    winfo.terminal_ip = m["w01_id_terminal"] == null ? "" : m["w01_id_terminal"].ToString();
                    winfo.process_id = m["w01_id_process"] == null ? "" : m["w01_id_process"].ToString();
                    winfo.weight_serial = m["w01_var_serial"] == null ? "" : m["w01_var_serial"].ToString();
                    winfo.product_qry = m["w01_product_qry"] == null ? "" : m["w01_product_qry"].ToString();
                    winfo.product_batch = m["w01_var_batch"] == null ? "" : m["w01_var_batch"].ToString();
                    winfo.container = m["w01_id_container"] == null ? "" : m["w01_id_container"].ToString();

                    winfo.w_user = m["w01_id_creater"] == null ? "" : m["w01_id_creater"].ToString();

                    winfo.standar_p_err = m["w01_dec_max_w"] == null ? "" : m["w01_dec_max_w"].ToString();
                    winfo.standar_n_err = m["w01_dec_min_w"] == null ? "" : m["w01_dec_min_w"].ToString();
                    winfo.c_user = m["w01_id_audit"] == null ? "" : m["w01_id_audit"].ToString();
                    winfo.standar_weight = m["w01_dec_stand"] == null ? "" : m["w01_dec_stand"].ToString();
                    winfo.remark = m["w01_id_source"] == null ? "" : m["w01_id_source"].ToString();

                    winfo.MTFTaskBomEid = m["w01_id_pr011"] == null ? "" : m["w01_id_pr011"].ToString();
                    winfo.MTFTaskMaterialEid = m["w01_id_pr21"] == null ? "" : m["w01_id_pr21"].ToString();
                    winfo.status = m["w01_status"] == null ? "" : m["w01_status"].ToString();
                    // Only the first row reaches the return value; later rows are stored but not
                    // returned.
                    if (result == null)
                    {
                        result = winfo;
                    }


                    #endregion


                    string weight_serial = (winfo.weight_serial);
                    cmd = conn.CreateCommand();
                    cmd.CommandText = "SELECT COUNT(*) FROM weight_info_m where Weight_Serial=@Weight_Serial";
                    cmd.Parameters.AddWithValue("@Weight_Serial", weight_serial);
                    SqlDataReader reader = cmd.ExecuteReader();
                    //如果物料的称量流水号重复则不添加到表中,否则添加
                    while (reader.Read())
                    {
                        // The local copy is blanked when no weight_info_m row has this serial, so
                        // a non-empty value after the loop means a duplicate and the row is
                        // skipped; a row whose serial is empty is always inserted.
                        if (reader.GetInt32(0) == 0)
                            weight_serial = "";
                    }
                    // The count query and the insert share one open connection, so the reader has
                    // to be closed before ExecuteNonQuery runs on it.
                    reader.Close();
                    if (weight_serial != "")
                        continue;


                    // The column list leaves out ID, act_unit and expire, so those get the
                    // identity value and NULL.
                    cmd.CommandText = " INSERT INTO  weight_info_m (" +
                " OrdNo" +
                ", Task_id" +
                ", Process_Code" +
                ", Process_Name" +
                ", Peifang_Code" +
                ", Peifang_Name" +

                ", Material_Code" +
                ", Material_Name" +
                ", Position_Name" +
                ", Material_Batch" +
                ", Standar_Weight" +
                ", Standar_Error_Pos" +
                ", Standar_Error_Neg" +

                ", Box_Weight" +
                ", WeighMode" +
                ", MUnit" +
                ", Terminal_IP" +
                ", Terminal_Name" +
                ", Scale_Code" +

                ", Material_Prop" +
                ", Material_Phase" +
                ", Product_Qry" +
                ", Product_Batch" +
                ", Process_Prop" +
                ", Material_Serial" +

                ", Container" +
                ", process_id" +
                ", Weight_Serial" +
                ", U_Material_Batch" +
                ", Material_Tare" +
                ", Material_Weight" +

                ", Material_Error" +
                ", Weight_Time" +
                ", W_User" +
                ", C_User" +
                ", Status" +
                ", upload" +

                ", IStatus" +
                ", Remark" +
                ", Serials" +
                ", MTFTaskBomEid" +
                ", MTFTaskMaterialEid" +
                ", BagQty" +

                ", BagType" +
                ", MGroup" +

	    ")values(" +
                "@OrdNo" +
                ", @Task_id" +
                ", @Process_Code" +
                ", @Process_Name" +
                ", @Peifang_Code" +
                ", @Peifang_Name" +

                ", @Material_Code" +
                ", @Material_Name" +
                ", @Position_Name" +
                ", @Material_Batch" +
                ", @Standar_Weight" +
                ", @Standar_Error_Pos" +
                ", @Standar_Error_Neg" +


                ", @Box_Weight"+
                ", @WeighMode" +
                ", @MUnit" +
                ", @Terminal_IP" +
                ", @Terminal_Name" +
                ", @Scale_Code" +


                ", @Material_Prop" +
                ", @Material_Phase" +
                ", @Product_Qry" +
                ", @Product_Batch" +
                ", @Process_Prop" +
                ", @Material_Serial" +

                ", @Container" +
                ", @process_id" +
                ", @Weight_Serial" +
                ", @U_Material_Batch" +
                ", @Material_Tare" +
                ", @Material_Weight" +

                ", @Material_Error" +
                ", @Weight_Time" +
                ", @W_User" +
                ", @C_User" +
                ", @Status" +
                ", @upload" +

                ", @IStatus" +
                ", @Remark" +
                ", @Serials" +
                ", @MTFTaskBomEid" +
                ", @MTFTaskMaterialEid" +
                ", @BagQty" +
                ", @BagType" +
                ", @MGroup" +
	    ")";
                    // Clear removes the @Weight_Serial parameter left from the count query,
                    // because this insert reuses the same command object.
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@OrdNo", winfo.id_num);
                    cmd.Parameters.AddWithValue("@Task_id", winfo.task_id);
                    cmd.Parameters.AddWithValue("@Process_Code", winfo.process_code);
                    cmd.Parameters.AddWithValue("@Process_Name", winfo.process_name);
                    cmd.Parameters.AddWithValue("@Peifang_Code", "");
                    cmd.Parameters.AddWithValue("@Peifang_Name", "");
                    cmd.Parameters.AddWithValue("@Material_Code", winfo.material_code);
                    cmd.Parameters.AddWithValue("@Material_Name", winfo.material_name);
                    cmd.Parameters.AddWithValue("@Position_Name", "");
                    cmd.Parameters.AddWithValue("@Material_Batch", winfo.material_batch);
                    cmd.Parameters.AddWithValue("@Standar_Weight", winfo.standar_weight);
                    cmd.Parameters.AddWithValue("@Standar_Error_Pos", winfo.standar_p_err);
                    cmd.Parameters.AddWithValue("@Standar_Error_Neg", winfo.standar_n_err);
                    cmd.Parameters.AddWithValue("@Box_Weight", "");
                    cmd.Parameters.AddWithValue("@WeighMode", winfo.weigh_mode);
                    // Only the exact unit text g maps to MUnit 0; every other unit, including an
                    // empty one, is stored as 1.
                    cmd.Parameters.AddWithValue("@MUnit", winfo.unit == "g" ? "0" : "1");
                    cmd.Parameters.AddWithValue("@Terminal_IP", winfo.terminal_ip);
                    cmd.Parameters.AddWithValue("@Terminal_Name", " ");
                    cmd.Parameters.AddWithValue("@Scale_Code", winfo.used_scale);
                    cmd.Parameters.AddWithValue("@Material_Prop", "");
                    cmd.Parameters.AddWithValue("@Material_Phase", winfo.material_phase);
                    cmd.Parameters.AddWithValue("@Product_Qry", winfo.product_qry);
                    cmd.Parameters.AddWithValue("@Product_Batch", winfo.product_batch);
                    cmd.Parameters.AddWithValue("@Process_Prop", " ");
                    cmd.Parameters.AddWithValue("@Material_Serial", winfo.material_serial);
                    cmd.Parameters.AddWithValue("@Container", winfo.container);
                    cmd.Parameters.AddWithValue("@process_id", winfo.process_id);
                    cmd.Parameters.AddWithValue("@Weight_Serial", winfo.weight_serial);
                    cmd.Parameters.AddWithValue("@U_Material_Batch", winfo.material_batch);
                    // Tare and weight go through weight_info_m.ChangeDataToD and back to text, so
                    // the stored value is the decimal form of the server's string rather than the
                    // raw JSON text.
                    cmd.Parameters.AddWithValue("@Material_Tare", weight_info_m.ChangeDataToD(winfo.material_tare).ToString());
                    cmd.Parameters.AddWithValue("@Material_Weight",weight_info_m.ChangeDataToD(winfo.material_weight).ToString());
                    cmd.Parameters.AddWithValue("@Material_Error", "0");
                    cmd.Parameters.AddWithValue("@Weight_Time", "");
                    cmd.Parameters.AddWithValue("@W_User", winfo.w_user);
                    cmd.Parameters.AddWithValue("@C_User", winfo.c_user);
                    cmd.Parameters.AddWithValue("@Status", winfo.status);
                    // Rows arriving from the server are stored with upload and IStatus 0.
                    cmd.Parameters.AddWithValue("@upload", "0");
                    cmd.Parameters.AddWithValue("@IStatus", "0");
                    cmd.Parameters.AddWithValue("@Remark", winfo.remark);
                    cmd.Parameters.AddWithValue("@Serials", "");
                    cmd.Parameters.AddWithValue("@MTFTaskBomEid", winfo.MTFTaskBomEid);
                    cmd.Parameters.AddWithValue("@MTFTaskMaterialEid", winfo.MTFTaskMaterialEid);
                    cmd.Parameters.AddWithValue("@BagQty", " ");
                    cmd.Parameters.AddWithValue("@BagType", " ");
                    cmd.Parameters.AddWithValue("@MGroup", " ");
                    cmd.ExecuteNonQuery();
                }
            }
            catch (System.Exception e)
            {
                // Any exception, such as a failed post or an unexpected response, ends the loop;
                // rows inserted before it stay, and result keeps the first row if it was already
                // set.
                Log.WriteLog("weight_info_m.Download", e.Message);
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            return result;
        }


        /// <summary>
        /// 清除称重数据
        /// </summary>
        public static void Clear()
        {
            // Deletes every row of weight_info; weight_info_m is left as it is.
            SqlConnection conn = database.NewSqlConnection();

            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "delete from weight_info";
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("weight_info.Clear", e.Message);
                Log.WriteLog("weight_info.Clear", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
        }

        //删除指令单中不存在的称重数据
        public static void Clear(string weight_serial)
        {
            // Removes all local rows carrying this Weight_Serial; a null serial is sent as an
            // empty string and removes only rows stored with an empty serial.
            SqlConnection conn = database.NewSqlConnection();

            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "delete from weight_info where weight_serial = @weight_serial ";
                cmd.Parameters.AddWithValue("@weight_serial", weight_serial ?? "");
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("weight_info.Clear", e.Message);
                Log.WriteLog("weight_info.Clear", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
        }

        //清除称量数据
        public static void Clear(string day_upload, string day_noupload)
        {
            // Purges old weighing rows whose process_id no longer appears in process_info, in two
            // passes. The first removes uploaded rows older than day_upload days; the second
            // removes rows of any upload state older than day_noupload days. E.g. with 7 and 30,
            // an uploaded row weighed 10 days ago goes in the first pass, while a row not yet
            // uploaded stays until it is more than 30 days old.
            SqlConnection conn = database.NewSqlConnection();

            try
            {
                conn.Open();
                //清除已上传称量数据
                SqlCommand cmd = conn.CreateCommand();
                // Both parameters are attached once and stay on the command for both DELETE
                // statements. Their text is converted to int for the comparison, so a null or
                // empty argument acts as 0 and matches rows from any earlier day. Rows with a NULL
                // Weight_Time never match.
                cmd.Parameters.AddWithValue("@day_upload", day_upload ?? "");
                cmd.Parameters.AddWithValue("@day_noupload", day_noupload ?? "");
                cmd.CommandText = "delete from weight_info where DATEDIFF(dd, weight_time, GETDATE()) > @day_upload"
                    + " and process_id not in (select process_id from process_info) and upload = '1'";
                cmd.ExecuteNonQuery();

                //清除未上传称量数据
                cmd.CommandText = "delete from weight_info where DATEDIFF(dd, weight_time, GETDATE()) > @day_noupload"
                    + " and process_id not in (select process_id from process_info)";
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("weight_info.Clear", e.Message);
                Log.WriteLog("weight_info.Clear", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            return;
        }

        /// <summary>
        /// 上传称量物料
        /// </summary>
        /// <param name="weight"></param>
        /// <returns></returns>
        public static AccessResult Upload(WeightInfo weight)
        {
            // Sends one local weighing record to the server as a one-row save request for table
            // w01. When the server accepts it, the local row is flagged as uploaded through
            // Uploaded. Returns FAIL for an empty response, SUCCESS for int_result 0 and LOCK for
            // any other result.
            WELTADOR.Server.w01_model postData = new WELTADOR.Server.w01_model();
            postData.table = "w01";
            postData.btn = "save";
            postData.rows = new List<WELTADOR.Server.w01>();
            WELTADOR.Server.w01 girdRow = new WELTADOR.Server.w01();
            postData.rows.Add(girdRow);

            girdRow.w01_int_line_pr022 = weight.id_num;
            girdRow.w01_process_code = weight.process_code;
            girdRow.w01_process_name = weight.process_name;
            girdRow.w01_product_qry = weight.product_qry; ;
            girdRow.w01_id_source_table = weight.position_name; ;
            // The weight serial is sent three times: as the row id, the bill number and the
            // serial.
            girdRow.w01_id = weight.weight_serial;
            girdRow.w01_bill_no = weight.weight_serial;
            girdRow.w01_id_terminal = weight.terminal_ip;
            girdRow.w01_var_serial = weight.weight_serial;
            girdRow.w01_var_batch = weight.product_batch;
            girdRow.w01_id_creater = weight.w_user;
            // A null weight_time is replaced by the current time; any other value goes to
            // DateTime.Parse outside any try, so a text it cannot parse throws out to the caller.
            girdRow.w01_date_create = weight.weight_time==null?DateTime.Now:DateTime.Parse(weight.weight_time); ;
            girdRow.w01_id_source = weight.remark;
            girdRow.w01_id_table = "w01";
            girdRow.w01_id_audit = weight.c_user;
            girdRow.w01_id_item = weight.material_code;
            girdRow.w01_id_supp = weight.code_manufacturer;

            // With unit 0, w01_dec_weight is the converted value divided by 1000 while w01_dec_w
            // keeps it as read, e.g. 1500 gives 1.5 and 1500.
            decimal dec = weight_info_m.ChangeDataToD(weight.material_weight.ToString());
            girdRow.w01_dec_weight = weight.unit == "0" ? dec / 1000 : dec;
            girdRow.w01_dec_w = dec;
            // IND880使用单位为克 服务器端存储单位为KG
            girdRow.w01_id_unit_w = (weight.unit == "4") ? weight.act_unit : task_info.reconvertUnit(weight.unit);

            try
            {
                // If material_error cannot be converted, the exception is swallowed and
                // w01_dec_erro keeps whatever value it had.
                girdRow.w01_dec_erro = weight.unit == "0" ? weight_info_m.ChangeDataToD(weight.material_error) / 1000 : weight_info_m.ChangeDataToD(weight.material_error);
            }
            catch
            { }
            girdRow.w01_var_task = weight.task_id;
            // Units 0 and 1 are both reported as kg; any other unit code sends act_unit instead.
            girdRow.w01_id_unit = (weight.unit == "0" || weight.unit == "1") ? "kg" : weight.act_unit;
            girdRow.w01_var_scale = weight.used_scale;
            girdRow.w01_flag_scale = weight.weigh_mode;
            girdRow.w01_flag_check = "N";
            girdRow.w01_id_pr011 = weight.MTFTaskBomEid;
            try
            {
                // The three standard values are converted in order inside one try, so a failure on
                // one leaves it and those after it unset while the earlier ones are kept.
                girdRow.w01_dec_stand = weight_info_m.ChangeDataToD(weight.standar_weight);
                girdRow.w01_dec_min_w = weight_info_m.ChangeDataToD(weight.standar_n_err);
                girdRow.w01_dec_max_w = weight_info_m.ChangeDataToD(weight.standar_p_err);
            }
            catch
            { }
            girdRow.w01_var_phase = weight.material_phase;
            girdRow.w01_id_prop = weight.process_prop;
            girdRow.w01_id_pr21 = weight.MTFTaskMaterialEid;
            girdRow.w01_id_process = weight.process_id;
            girdRow.w01_var_item_batch = weight.u_material_batch;
            // Tare and, below, bag quantity follow the same divide-by-1000 rule for unit 0, but
            // are not wrapped in a try, so an exception from ChangeDataToD here ends the call.
            girdRow.w01_dec_tare = weight.unit == "0" ? weight_info_m.ChangeDataToD(weight.material_tare) / 1000 : weight_info_m.ChangeDataToD(weight.material_tare);
            girdRow.w01_id_container = weight.container;
            girdRow.w01_var_item_serial = weight.material_serial;
            // 包装单位
            girdRow.w01_id_flow = weight.BagType;
            // 包装数量
            girdRow.w01_dec_bag_qty = weight.unit == "0" ? weight_info_m.ChangeDataToD(weight.BagQty) / 1000 : weight_info_m.ChangeDataToD(weight.BagQty);
            // 总数
            girdRow.w01_TBTotalRecord = weight.Serials;
            // 状态
            girdRow.w01_flag_state = "正常";
            // 异常
            girdRow.w01_flag_valid = "正常";
            
            List<WELTADOR.Server.w01_model> postDatas = new List<WELTADOR.Server.w01_model>();
            postDatas.Add(postData);
            // The server takes a JSON array of models in a form field named datas, so the single
            // model is wrapped in a list first.
            var strPost = JsonConvert.SerializeObject(postDatas);
            var postParam = string.Format("datas={0}", strPost);
            //将返回结果转换
            string strRsp = HttpUtils.HttpPost("Base/updateFromTerminal", postParam);
            // An empty reply is treated as failure and nothing is marked locally.
            if (strRsp == "")
            {
                return AccessResult.FAIL;
            }
            var retResult = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(strRsp);

            // Only int_result 0 marks the local row; any other result leaves its flag untouched,
            // so a row still at '0' is picked up again by Upload().
            if (retResult.int_result == 0)
            {
                Uploaded(weight);
                return AccessResult.SUCCESS;
            }

            return AccessResult.LOCK;
        }


        //插入称量数据
        public static bool Insert(WeightInfo w)
        {
            // Adds one local weighing row with every column except the identity ID, binding the 47
            // values by position as @p0 to @p46. The values array and the column list must stay in
            // the same order, e.g. values[0] (id_num) feeds @p0 and so OrdNo. Nulls are sent as
            // empty strings, and false comes back only on a SqlException.
            SqlConnection conn = database.NewSqlConnection();

            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                object[] values = {
                    w.id_num, w.task_id, w.process_code, w.process_name, w.peifang_code,
                    w.peifang_name, w.material_code, w.material_name, w.position_name, w.material_batch,
                    w.standar_weight, w.standar_p_err, w.standar_n_err, w.box_weight,
                    w.weigh_mode, w.unit, w.terminal_ip, w.terminal_name,
                    w.used_scale, w.material_prop, w.material_phase, w.product_qry, w.product_batch,
                    w.process_prop, w.material_serial, w.container, w.process_id,
                    w.weight_serial, w.u_material_batch, w.material_tare, w.material_weight,
                    w.material_error, w.weight_time, w.w_user, w.c_user,
                    w.status, w.upload, w.istatus, w.remark, w.Serials, w.MTFTaskBomEid, w.MTFTaskMaterialEid, w.BagQty,
                    w.BagType, w.MGroup, w.act_unit, w.expire };
                string[] names = new string[values.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    names[i] = "@p" + i;
                    cmd.Parameters.AddWithValue(names[i], values[i] ?? "");
                }
                cmd.CommandText = "INSERT INTO weight_info(OrdNo,Task_id,Process_Code,Process_Name,Peifang_Code,"
                    + "Peifang_Name,Material_Code,Material_Name,Position_Name,Material_Batch,Standar_Weight,"
                    + "Standar_Error_Pos,Standar_Error_Neg,Box_Weight,WeighMode,MUnit,Terminal_IP,Terminal_Name,"
                    + "Scale_Code,Material_Prop,Material_Phase,Product_Qry ,Product_Batch,Process_Prop,Material_Serial,"
                    + "Container,process_id,Weight_Serial,U_Material_Batch,Material_Tare,Material_Weight,Material_Error,"
                    + "Weight_Time,W_User,C_User,Status,upload,IStatus,Remark,Serials,MTFTaskBomEid, MTFTaskMaterialEid,BagQty,BagType,MGroup,act_unit,expire) VALUES("
                    + string.Join(",", names) + ")";
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("weight_info.Insert", e.Message);
                Log.WriteLog("weight_info.Insert", e.ErrorCode.ToString());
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
        /// 完成批次
        /// </summary>
        /// <param name="Task_Id"></param>
        /// <param name="Product_Qry"></param>
        /// <param name="LocalIP"></param>
        /// <param name="Num"></param>
        /// <returns></returns>
        public static bool Complete(string Task_Id, string Product_Qry, string LocalIP, string Num)
        {
            // Asks the XML web service whether the batch is complete, sending the task, batch
            // number, this terminal's code and Num. The answer's first child must read success.
            // Otherwise the third child's text is kept in database.ErrorMessage and false is
            // returned, as it is after any exception.
            try
            {
                Hashtable ht = new Hashtable();
                ht["Task_Name"] = Task_Id;
                ht["BatchNo"] = Product_Qry;
                ht["Terminal_Code"] = database.TerminalCode;
                ht["Weight_Num"] = Num;

                XmlDocument doc = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(), "CheckBatchComplete.xml", ht);

                if (!doc.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                    database.ErrorMessage = doc.DocumentElement.ChildNodes[2].InnerText;
                else return true;
            }
            catch (Exception e)
            {
                Log.WriteLog("weight_info.Complete", e.Message);
            }
            return false;
        }
        /// <summary>
        /// 完成批次进更改了流水状态
        /// </summary>
        /// <param name="Task_Id"></param>
        /// <returns></returns>
        public static bool Complete(string Task_Id )
        {
            // Sets status '1' on every local row of the task; true is returned on every path, so a
            // failed update shows only in the log.
            SqlConnection conn = database.NewSqlConnection();

            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "UPDATE weight_info SET status='1' WHERE task_id=@task_id";
                cmd.Parameters.AddWithValue("@task_id", Task_Id ?? "");
                cmd.ExecuteNonQuery();

            }
            catch (SqlException e)
            {
                Log.WriteLog("weight_info.Complete", e.Message);
                Log.WriteLog("weight_info.Complete", e.ErrorCode.ToString());

            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }

            return true;
        }


        /// <summary>
        /// Deletes every local row of the named task and reports true when the DELETE ran without a
        /// SqlException, even if no row matched.
        /// </summary>
        public static bool clearInvalidData(string Task_Name)
        {
            bool result = false;
            SqlConnection conn = database.NewSqlConnection();

            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "DELETE FROM weight_info where Task_id = @task_id";
                cmd.Parameters.AddWithValue("@task_id", Task_Name ?? "");
                cmd.ExecuteNonQuery();
                result = true;
            }
            catch (SqlException e)
            {
                Log.WriteLog("weight_info.clearInvalidData", e.Message);
                Log.WriteLog("weight_info.clearInvalidData", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            return result;
        }


        /// <summary>
        /// Asks the server to void a whole task for this terminal with the given cancel type; true
        /// only for int_result 0.
        /// </summary>
        public static bool InvalidByTask(string Task_Name,int cancel_type)
        {
            var postData = string.Format("id_qry={0}&var_mac={1}&ids={2}&CancelType={3}", "task_invalid_qry", database.TerminalCode, Task_Name, cancel_type);
            //将返回结果转换
            string strRsp = HttpUtils.HttpPost("sys/queryInterface", postData);
            // The post and deserialization sit outside the try, so their exceptions reach the
            // caller; a null result met inside the check is caught and turned into false.
            var retResult = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(strRsp);

            try
            {
                if (retResult.int_result == 0)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("weight_info.InvalidByTask", e.Message);
            }

            return false;
        }

        /// <summary>
        /// 作废
        /// </summary>
        /// <param name="process_id"></param>
        /// <param name="cancel_type"></param>
        /// <returns></returns>
        public static bool Invalid(string process_id, int cancel_type)
        {
            // Hands istatus 3 and an empty weight serial to the shared worker below.
            return Invalid(process_id, "", "3", cancel_type);
        }

        public static bool Invalid(string weight_serial, string istatus, int cancel_type)
        {
            // Hands an empty process id to the shared worker; istatus chooses the remark and has
            // to be 1, 2 or 3 for anything to be sent.
            return Invalid("", weight_serial, istatus, cancel_type);
        }

        /// <summary>
        /// Maps istatus 3, 2 or 1 to one of three fixed remark texts; any other value returns false
        /// before anything is sent. The request text is written to the log before it is posted, and
        /// only int_result 0 counts as success.
        /// </summary>
        private static bool Invalid(string process_id, string weight_serial, string istatus, int cancel_type)
        {
            string remark = "";
            if (istatus == "3")
                remark = "取消作废";
            else if (istatus == "2")
                remark = "退料作废";
            else if (istatus == "1")
                remark = "补料作废";
            else
                return false;
            var postData = string.Format("id_qry={0}&var_mac={1}&serial={2}&CancelType={3}&remark={4}", "serial_invalid_qry", database.TerminalCode, weight_serial, cancel_type, remark);
            Log.WriteLog("weight_info.Invalid_878", postData);

            //将返回结果转换
            string strRsp = HttpUtils.HttpPost("sys/queryInterface", postData);
            // As in InvalidByTask, exceptions from the post and deserialization are not caught
            // here; only the result check is guarded.
            var retResult = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(strRsp);

            try
            {
                if (retResult.int_result == 0)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("weight_info.Invalid", e.Message);
            }

            return false;
        }

        /// <summary>
        /// 检查本地缓冲中是否存在未上传的称量物料
        /// </summary>
        /// <returns></returns>
        public static bool CheckUnupload()
        {
            // Returns true as soon as one row with Upload '0' is read, and false when none exists
            // or the query fails.
            SqlConnection conn = database.NewSqlConnection();
            bool result = false;

            try
            {
                conn.Open();
                // 查询物料正常称重数据
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "select * from weight_info where Upload = '0' ";
                cmd.ExecuteNonQuery();
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    result = true;
                    break;
                }
                reader.Close();
            }
            catch (SqlException e)
            {
                Log.WriteLog("weight_info.CheckUnupload", e.Message);
                Log.WriteLog("weight_info.CheckUnupload", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            return result;
        }

        /// <summary>
        /// 上传称量物料历史数据
        /// </summary>
        /// <returns></returns>
        public static bool Upload()
        {
            // Posts every row still flagged upload '0', one request each, and then opens a new
            // connection to flag the ones that went through. It returns true in every case,
            // including when some posts failed.
            ArrayList weight_arr = Load("upload = '0'");
            // An empty backlog returns at once, without opening a connection for the update pass.
            if (weight_arr.Count == 0)
                return true;
            foreach (WeightInfo weight in weight_arr)
            {
                // status is changed only on the in-memory copy; the update below writes back
                // nothing but the upload flag.
                weight.status = "0";
                // Upload(weight) already calls Uploaded on SUCCESS; the in-memory flag set here
                // drives the second pass, which sets the same column again for those rows.
                if (Upload(weight) > 0)
                    weight.upload = "1";
            }
            SqlConnection conn = database.NewSqlConnection();

            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                //设置称量数据
                foreach (WeightInfo weight in weight_arr)
                {
                    // Only copies marked above are updated; the rest stay at '0' for the next run.
                    if (weight.upload == "1")
                    {
                        // The task id and serial pair serves as the row key, as in Uploaded;
                        // Parameters.Clear is needed because one command object is reused for
                        // every row.
                        cmd.CommandText = "UPDATE weight_info SET upload = '1' where task_id = @task_id and weight_serial = @weight_serial ";
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@task_id", weight.task_id ?? "");
                        cmd.Parameters.AddWithValue("@weight_serial", weight.weight_serial ?? "");
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException e)
            {
                Log.WriteLog("weight_info.Upload", e.Message);
                Log.WriteLog("weight_info.Upload", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            return true;
        }

        /// <summary>
        /// 更新称量物料上传成功标志
        /// </summary>
        /// <param name="wi"></param>
        /// <returns></returns>
        private static void Uploaded(WeightInfo wi)
        {
            // Marks every local row with this task id and weight serial as uploaded; after a
            // SqlException the row stays at '0', so a later Upload() sends it again.
            SqlConnection conn = database.NewSqlConnection();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "UPDATE weight_info SET upload = '1' WHERE task_id = @task_id AND weight_serial = @weight_serial ";
                cmd.Parameters.AddWithValue("@task_id", wi.task_id ?? "");
                cmd.Parameters.AddWithValue("@weight_serial", wi.weight_serial ?? "");
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("weight_info.Uploaded", e.Message);
                Log.WriteLog("weight_info.Uploaded", e.ErrorCode.ToString());
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            return;
        }

        /// <summary>
        /// 下载称重数据
        /// </summary>
        /// <param name="Weight_Serial">称重单流水号</param>
        /// <returns></returns>
        public static WeightInfo Download(string Weight_Serial)
        {
            // Fetches one weighing record by serial from the XML web service. A reply whose first
            // child is not success stores the third child's text in database.ErrorMessage and
            // returns null. Otherwise the record nodes under the second child are read and the
            // first is returned, so null also means an empty list or a logged exception.
            try
            {
                Hashtable ht = new Hashtable();
                ht["Weight_Serial"] = Weight_Serial;
                ht["Terminal_Code"] = database.TerminalCode;

                XmlDocument doc = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(), "GetWeightInfo.xml", ht);
                if (!doc.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                {
                    database.ErrorMessage = doc.DocumentElement.ChildNodes[2].InnerText;
                    return null;
                }
                XmlNodeList nodelist = doc.DocumentElement.ChildNodes[1].ChildNodes;
                foreach (XmlNode node in nodelist)
                {
                    WeightInfo w = new WeightInfo();
                    for (int i = 0; i < node.ChildNodes.Count; i++)
                    {
                        // Fields are matched by exact element name; unknown elements are skipped,
                        // and members without an element keep their defaults. Material_Batch fills
                        // both material_batch and u_material_batch.
                        if (node.ChildNodes[i].Name == "OrdNo")
                            w.id_num = node.ChildNodes[i].InnerText;
                        else if (node.ChildNodes[i].Name == "Task_Name")
                            w.task_id = node.ChildNodes[i].InnerText;
                        else if (node.ChildNodes[i].Name == "Formula_Code")
                            w.process_code = node.ChildNodes[i].InnerText;
                        else if (node.ChildNodes[i].Name == "Formula_Name")
                            w.process_name = node.ChildNodes[i].InnerText;
                        else if (node.ChildNodes[i].Name == "Material_Code")
                            w.material_code = node.ChildNodes[i].InnerText;
                        else if (node.ChildNodes[i].Name == "Material_Name")
                            w.material_name = node.ChildNodes[i].InnerText;
                        else if (node.ChildNodes[i].Name == "Position_Name")
                            w.position_name = node.ChildNodes[i].InnerText;
                        else if (node.ChildNodes[i].Name == "Material_Batch")
                            w.material_batch = w.u_material_batch = node.ChildNodes[i].InnerText;
                        else if (node.ChildNodes[i].Name == "Material_Serial")
                            w.material_serial = node.ChildNodes[i].InnerText;
                        else if (node.ChildNodes[i].Name == "Material_Weight")
                            w.material_weight = node.ChildNodes[i].InnerText;
                        else if (node.ChildNodes[i].Name == "Material_Error")
                            w.material_error = node.ChildNodes[i].InnerText;
                        else if (node.ChildNodes[i].Name == "Material_Tare")
                            w.material_tare = node.ChildNodes[i].InnerText;
                        else if (node.ChildNodes[i].Name == "MUnit")
                            w.unit = node.ChildNodes[i].InnerText;
                        else if (node.ChildNodes[i].Name == "CurrentWeightMode")
                            w.weigh_mode = node.ChildNodes[i].InnerText;
                        else if (node.ChildNodes[i].Name == "Scale_Code")
                            w.used_scale = node.ChildNodes[i].InnerText;
                        else if (node.ChildNodes[i].Name == "Terminal_IP")
                            w.terminal_ip = node.ChildNodes[i].InnerText;
                        else if (node.ChildNodes[i].Name == "Terminal_Name")
                            w.terminal_name = node.ChildNodes[i].InnerText;
                        else if (node.ChildNodes[i].Name == "process_id")
                            w.process_id = node.ChildNodes[i].InnerText;
                        else if (node.ChildNodes[i].Name == "Weight_Serial")
                            w.weight_serial = node.ChildNodes[i].InnerText;
                        else if (node.ChildNodes[i].Name == "BatchNo")
                            w.product_qry = node.ChildNodes[i].InnerText;
                        else if (node.ChildNodes[i].Name == "CurrentProductNo")
                            w.product_batch = node.ChildNodes[i].InnerText;
                        else if (node.ChildNodes[i].Name == "W_User")
                            w.w_user = node.ChildNodes[i].InnerText;
                        else if (node.ChildNodes[i].Name == "C_User")
                            w.c_user = node.ChildNodes[i].InnerText;
                        else if (node.ChildNodes[i].Name == "Status")
                            w.status = node.ChildNodes[i].InnerText;
                        else if (node.ChildNodes[i].Name == "IStatus")
                            w.istatus = node.ChildNodes[i].InnerText;
                        else if (node.ChildNodes[i].Name == "Remark")
                            w.remark = node.ChildNodes[i].InnerText;
                        else if (node.ChildNodes[i].Name == "MTFMaterial_BOMEid")
                            w.MTFTaskBomEid = node.ChildNodes[i].InnerText;
                        else if (node.ChildNodes[i].Name == "MTFTaskMaterialEid")
                            w.MTFTaskMaterialEid = node.ChildNodes[i].InnerText;
                    }
                    // Returning inside the loop means any further record nodes are ignored.
                    return w;
                }//foreach
            }
            catch (Exception e)
            {
                Log.WriteLog("weight_info.Download", e.Message);
            }
            return null;
        }


        /// <summary>
        /// 下载称重数据
        /// </summary>
        /// <param name="Weight_Serial">称重单流水号</param>
        /// <returns></returns>
        public static void Download(ref DataTable Table, string Weight_Serial)
        {
            // Builds a DataTable from the server's rows for one serial with one column per
            // QueryStr name, giving the FIELD_COUNT columns that the DataTable-to-list Load
            // overloads check for.
            try
            {
                
                var postData = string.Format("id_qry={0}&var_Serial={1}", "weight_info_qry", Weight_Serial);
                //将返回结果转换
                string strRsp = HttpUtils.HttpPost("sys/queryInterface", postData);
                var retResult = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(strRsp);
                // Table is replaced only after the post and deserialization succeed; if either
                // throws, the caller's existing table is kept and still goes through
                // UpdateFieldName below.
                Table = new DataTable();
                string[] s = QueryStr.Split(',');
                // Columns are added with only a name, so each holds strings; cells not set below,
                // among them OrdNo, Status and upload, stay DBNull.
                foreach (string c in s)
                    Table.Columns.Add(c);
                foreach (JToken jt in retResult.data as JArray)
                {
                    DataRow dr = Table.NewRow();
                    dr["ID"] = jt["w01_int_line"] == null ? "" : jt["w01_int_line"].ToString();
                    dr["Task_id"] = jt["w01_var_task"] == null ? "" : jt["w01_var_task"].ToString();
                    dr["Terminal_IP"] = jt["w01_id_terminal"] == null ? "" : jt["w01_id_terminal"].ToString();
                    dr["Weight_Serial"] = jt["w01_var_serial"] == null ? "" : jt["w01_var_serial"].ToString();
                    // Product_Qry falls back to 0 rather than an empty string when the key is
                    // missing.
                    dr["Product_Qry"] = jt["w01_product_qry"] == null ? "0" : jt["w01_product_qry"].ToString();
                    dr["W_User"] = jt["w01_id_creater"] == null ? "" : jt["w01_id_creater"].ToString();
                    dr["Weight_Time"] = jt["w01_date_create"] == null ? "" : jt["w01_date_create"].ToString();
                    dr["Remark"] = jt["w01_id_source"] == null ? "" : jt["w01_id_source"].ToString(); ;
                    dr["C_User"] = jt["w01_id_audit"] == null ? "" : jt["w01_id_audit"].ToString(); ;
                    dr["Material_Code"] = jt["w01_id_item"] == null ? "" : jt["w01_id_item"].ToString(); ;
                    dr["Material_Name"] = jt["ext_c102_var_item__w01_id_item"]== null ? "" : jt["ext_c102_var_item__w01_id_item"].ToString();
                    dr["Material_Weight"] = jt["w01_dec_w"] == null ? "" : jt["w01_dec_w"].ToString();
                    dr["Material_Error"] = jt["w01_dec_erro"] == null ? "" : jt["w01_dec_erro"].ToString();
                    // This overwrites the Weight_Serial set from w01_var_serial above, so the bill
                    // number always wins and a missing w01_bill_no leaves the cell empty.
                    dr["Weight_Serial"] = jt["w01_bill_no"] == null ? "" : jt["w01_bill_no"].ToString();
                    // w01_id_unit_w is read here without a null check, so a row lacking it throws;
                    // the catch logs it and the rows added before it remain in the table.
                    dr["MUnit"] = task_info.convertUnit(jt["w01_id_unit_w"].ToString());
                    dr["Scale_Code"] = jt["w01_var_scale"] == null ? "" : jt["w01_var_scale"].ToString();
                    dr["WeighMode"] = jt["w01_flag_scale"] == null ? "" : jt["w01_flag_scale"].ToString();
                    dr["MTFTaskBomEid"] = jt["w01_id_pr011"] == null ? "" : jt["w01_id_pr011"].ToString();
                    dr["Standar_Weight"] = jt["w01_dec_stand"] == null ? "" : jt["w01_dec_stand"].ToString();
                    dr["Standar_Error_Neg"] = jt["w01_dec_min_w"] == null ? "" : jt["w01_dec_min_w"].ToString();
                    dr["Standar_Error_Pos"] = jt["w01_dec_max_w"] == null ? "" : jt["w01_dec_max_w"].ToString();
                    dr["Material_Phase"] = jt["w01_var_phase"] == null ? "" : jt["w01_var_phase"].ToString();
                    // 工艺属性
                    dr["Process_Prop"] = jt["w01_id_prop"] == null ? "" : jt["w01_id_prop"].ToString();
                    dr["MTFTaskMaterialEid"] = jt["w01_id_pr21"] == null ? "" : jt["w01_id_pr21"].ToString();
                    dr["process_id"] = jt["w01_id_process"] == null ? "" : jt["w01_id_process"].ToString();
                    dr["U_Material_Batch"] = jt["w01_var_item_batch"] == null ? "" : jt["w01_var_item_batch"].ToString();
                    dr["Material_Tare"] = jt["w01_dec_tare"] == null ? "" : jt["w01_dec_tare"].ToString();
                    dr["Container"] = jt["w01_id_container"] == null ? "" : jt["w01_id_container"].ToString();
                    dr["Material_Serial"] = jt["w01_var_item_serial"] == null ? "" : jt["w01_var_item_serial"].ToString();
                    dr["Material_Batch"] = jt["w01_var_item_batch"] == null ? "" : jt["w01_var_item_batch"].ToString();
                    
                    dr["Product_Batch"] = jt["w01_var_batch"] == null ? "" : jt["w01_var_batch"].ToString();
                    // Position_Name receives the item code, the same value as Material_Code.
                    dr["Position_Name"] = jt["w01_id_item"] == null ? "" : jt["w01_id_item"].ToString();
                    dr["Process_Name"] = jt["w01_process_name"] == null ? "" : jt["w01_process_name"].ToString();
                    dr["Process_Code"] = jt["w01_process_code"] == null ? "" : jt["w01_process_code"].ToString();
                    // act_unit keeps the server's unit text as is, while MUnit above holds its
                    // converted code.
                    dr["act_unit"] = jt["w01_id_unit_w"] == null ? "" : jt["w01_id_unit_w"].ToString();
                    dr["MGroup"] = jt["c102_var_store"] == null ? "" : jt["c102_var_store"].ToString();
                    dr["expire"] = jt["i31_date_expire"] == null ? "" : jt["i31_date_expire"].ToString();

                    Table.Rows.Add(dr);
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("weight_info.Download", e.Message);
            }

            // Runs whether or not the download succeeded.
            database.UpdateFieldName(ref Table, FieldName);
        }

        /// <summary>
        /// Returns -2 when the server result is not 0, when data is empty or when an exception is
        /// caught before any qty was parsed. Otherwise it returns the qty of the last row in data,
        /// e.g. rows with qty 3 and 5 give 5.
        /// </summary>
        public static int checkTaskPick(string var_task)
        {
            int result = -2;
            try
            {
                var postData = string.Format("id_qry={0}&var_task={1}", "checkTaskPick", var_task);
                //将返回结果转换
                string strRsp = HttpUtils.HttpPost("sys/queryInterface", postData);
                var retResult = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(strRsp);

                if (retResult.int_result != 0)
                {
                    return result;
                }

                foreach (JToken jt in retResult.data as JArray)
                {
                    // int.Parse throws on a non-numeric qty; the catch then returns whatever
                    // result held, -2 or an earlier row's qty.
                    result = int.Parse(jt["qty"].ToString());
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("weight_info.checkTaskPick", e.Message);
                return result;
            }

            return result;
        }

    }
}
