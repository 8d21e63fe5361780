/*
 * Stores weighing records in the local Material_Inventory_Trx table, pushes them to a remote
 * server as i22 rows, and fetches stock and bill data from that server. Remote calls go through
 * one of two channels. WebSvcCaller's XML service replies with a root whose first three children
 * are a status text, a data node and an error text. HttpUtils.HttpPost sends form bodies and gets
 * back a RetResult with a JSON array in data. The Upload column ties the local side together:
 * Insert writes "0", a successful Upload(info) writes "1", and CheckUnupload, the batch Upload()
 * and the day-based Clear read it.
 */
using System;
using System.Collections;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using WELTADOR.Server;
using WELTADOR.Utils;


namespace DataAccess
{
    /// <summary>
    /// Every member is static, and the class holds no state beyond the column tables below. Shared
    /// values come from database and InitGlobalVars. The XML lookups report service errors by
    /// writing database.ErrorMessage.
    /// </summary>
    public class material_inventory
    {
        /// <summary>
        /// Column list used by every local SELECT, and its order is a positional contract.
        /// Load(string) copies column i into info.info[i], and Get(DataTable,int) reads cells by
        /// index. Index 17 must stay Terminal_IP, 22 Weight_Time, 28 Produce_Time and 32 date_bill.
        /// Inserting or moving a name shifts every later index.
        /// </summary>
        private static string query_str = "id,Material_Batch,Material_Serial,Weight_Serial,Material_Code,Material_Name,Position_Name,Gross_Weight,Tare_Weight,Net_Weight," +
                                "MUnit,Expire,Box_Weight,id_supp,var_supp,supplier_code,supplier_name,Terminal_IP,Terminal_Name,Scale_Code,W_User,C_User,Weight_Time," +
                                "Remark,SArea,Tag_Flag,Upload,IO_Flag,Produce_Time,var_store,act_unit,var_bill,date_bill";

        /// <summary>
        /// Pairs of column name and Chinese display caption, one pair per column of query_str and
        /// in the same order. The public Load passes them to database.UpdateFieldName after filling
        /// a table. There are 33 pairs, matching FIELD_COUNT, so a column added to query_str needs
        /// a pair here as well.
        /// </summary>
        private static string[,] FieldName ={{"id","编号"},{"material_batch","物料批号"},{"material_serial","流水号"},{"weight_serial","称重流水号"},{"material_code","物料编码"},
                                {"material_name","物料名称"},{"position_name","复核编码"},{"gross_weight","毛重"},{"tare_weight","皮重"},{"net_weight","净重"},
                                {"munit","单位"},{"expire","有效期"},{"box_weight","整箱重量"},{"id_supp","供应商编码"},{"var_supp","供应商名称"},{"supplier_code","生产商编码"},
                                {"supplier_name","生产商名称"},{"terminal_ip","仪表地址"},{"terminal_name","仪表名称"},{"scale_code","称号"},{"w_user","称量人"},{"c_user","复核人"},
                                {"weight_time","称量日期"},{"remark","备注"},{"sarea","库位"},{"Tag_Flag","理论重量"},{"Upload","上传标志"},{"IO_Flag","库房操作"}, {"produce_time","生产时间"}
                                ,{"var_store","储存说明"},{"act_unit","实际单位"},{"var_bill","入库单号"},{"date_bill","入库时间"} };

        /// <summary>
        /// Number of names in query_str. Get(DataTable,int) reads a table only when its column
        /// count equals this value, and Load(string) never copies more than this many cells per
        /// row.
        /// </summary>
        private const int FIELD_COUNT = 33;

        /// <summary>
        /// Turns a value into the text bound to SQL parameters: null becomes an empty string and
        /// anything else its ToString. Every parameter therefore reaches SQL Server as text and the
        /// server converts it to the column type. An empty string lands in FLOAT or INT columns as
        /// 0 and in DATETIME columns as the base date 1900-01-01, not as NULL.
        /// </summary>
        private static string SqlText(object value)
        {
            return value == null ? "" : value.ToString();
        }

        /// <summary>
        /// The default filter id&gt;0 matches every row with a positive identity, so this overload
        /// loads all records for one IO_Flag.
        /// </summary>
        public static void Load(int IO_Flag, ref DataTable Table)
        {
            Load(IO_Flag, ref Table, "id>0");
        }

        /// <summary>
        /// Fills Table with the local records of one IO_Flag that also satisfy Filter, then applies
        /// the FieldName captions. Table is always replaced by a new DataTable first, so after a
        /// SqlException the caller still gets a fresh table with no rows, and UpdateFieldName still
        /// runs on it. Exceptions other than SqlException are not caught here; they reach the
        /// caller after finally has closed the connection.
        /// </summary>
        public static void Load(int IO_Flag, ref DataTable Table, string Filter)
        {
            // Each call gets its own connection from database.NewSqlConnection and hands it back
            // through DisposeSqlConnection in finally. No connection is shared between methods.
            SqlConnection sqlcon = database.NewSqlConnection();
            DataSet Dset = new DataSet();
            Table = new DataTable();
            
            try
            {
                sqlcon.Open();
                
                // Filter goes into the WHERE clause as raw SQL text and is ANDed with the IO_Flag
                // test. It must therefore be a complete boolean expression over the table's column
                // names, such as the default id>0. IO_Flag is an int, so its text is only digits
                // and an optional sign.
                SqlDataAdapter ap = new SqlDataAdapter("select " + query_str + " from Material_Inventory_Trx where " + Filter + " AND IO_Flag='" + IO_Flag.ToString() + "'", sqlcon);
                // Columns arrive in query_str order, which is the layout Get(DataTable,int)
                // indexes into when it turns a row back into a record.
                ap.Fill(Table);
                ap.Fill(Dset, "ds");
                var list = InitGlobalVars.InitCommonVars.DataTableToIList<MaterialInventory>(Table);
                ap.Dispose();
            }
            catch (SqlException ex)
            {
                Log.WriteLog("material_inventory.Load", ex.Message);
                Log.WriteLog("material_inventory.Load", ex.ErrorCode.ToString());
            }
            finally
            {
                // Close and DisposeSqlConnection sit in finally, so the connection is released
                // whether the query succeeded or threw.
                sqlcon.Close();
                database.DisposeSqlConnection(sqlcon);
            }
            
            // Runs after the try block, so captions are applied even when the query failed.
            // Get(DataTable,int) still works on the result because it reads cells by position, not
            // by column name.
            database.UpdateFieldName(ref Table, FieldName);
        }

        /// <summary>
        /// Returns one MaterialInventory per local row matching Filter, with no IO_Flag
        /// restriction, and takes the filter as raw SQL like the public Load. After a SqlException
        /// the list holds the rows read before the failure, possibly none. Within this class only
        /// the batch Upload() calls it, with upload = '0'.
        /// </summary>
        private static ArrayList Load(string Filter)
        {
            SqlConnection sqlcon = database.NewSqlConnection();
            ArrayList array = new ArrayList();
            try
            {
                sqlcon.Open();
                
                SqlCommand cmd = sqlcon.CreateCommand();
                cmd.CommandText = "select " + query_str + " from Material_Inventory_Trx where " + Filter;
                // The reader returns columns in query_str order, which is what lets the loop below
                // copy them by index.
                SqlDataReader rd = cmd.ExecuteReader();
                while(rd.Read())
                {
                    MaterialInventory info = new MaterialInventory();
                    // Copies each cell's text into the positional info array. The loop stops at
                    // FIELD_COUNT or at the array length, whichever is smaller, so a shorter array
                    // leaves the trailing columns unread. A NULL cell arrives as DBNull, whose
                    // ToString gives an empty string.
                    for (int i = 0; i < FIELD_COUNT && i < info.info.Length; i++) info.info[i] = rd.GetValue(i).ToString();
                    array.Add(info);
                }
                // The reader is closed here on the normal path; if reading throws, only the
                // connection close in finally runs.
                rd.Close();
            }
            catch (SqlException ex)
            {
                Log.WriteLog("material_inventory.Load", ex.Message);
                Log.WriteLog("material_inventory.Load", ex.ErrorCode.ToString());
            }
            finally
            {
                sqlcon.Close();
                database.DisposeSqlConnection(sqlcon);
            }
            
            // Callers get an empty list both when nothing matches and when the query failed, so
            // the two cases cannot be told apart from the result.
            return array;
        }

        /// <summary>
        /// Rebuilds the local schema: when Material_Inventory_Trx exists it drops both tables, then
        /// creates both empty. All stored records and upload marks are lost. A SqlException in any
        /// step is logged and skips the remaining steps, which can leave only some of the tables in
        /// place.
        /// </summary>
        public static void Create()
        {
            SqlConnection sqlcon = database.NewSqlConnection();

            try
            {
                sqlcon.Open();
                
                SqlCommand cmd = sqlcon.CreateCommand();

                // The existence test looks only at Material_Inventory_Trx; when it is present,
                // both tables are dropped in a single statement.
                cmd.CommandText = "IF EXISTS (SELECT * FROM sys.tables WHERE object_id = OBJECT_ID(N'[dbo].[Material_Inventory_Trx]')) DROP TABLE Material_Inventory_Trx,Material_Inventory_State";
                cmd.ExecuteNonQuery();

                // One row per weighing. id is an IDENTITY key, which is why Insert leaves it out.
                // The 33 columns are the ones named in query_str, in a different order; that is
                // harmless because every query here names its columns. Upload and Tag_Flag are
                // short text columns, so code compares them with '0' and '1' as strings.
                cmd.CommandText = "Create Table Material_Inventory_Trx (" +
                                    "id int primary Key IDENTITY," +
                                    "Material_Batch nvarchar(80)," +
                                    "Material_Serial nvarchar(40)," +
                                    "Weight_Serial nvarchar(20)," +
                                    "Material_Code nvarchar(80)," +
                                    "Material_Name nvarchar(80)," +
                                    "Position_Name nvarchar(80)," +
                                    "Gross_Weight FLOAT," +
                                    "Tare_Weight FLOAT," +
                                    "Net_Weight FLOAT," +
                                    "MUnit INT," +
                                    "Expire datetime," +
                                    "Box_Weight FLOAT," +
                                    "Supplier_Code nvarchar(80)," +
                                    "Supplier_Name nvarchar(80)," +
                                    "Terminal_IP nvarchar(18)," +
                                    "Terminal_Name nvarchar(30)," +
                                    "SArea nvarchar(30)," +
                                    "Scale_Code nvarchar(10)," +
                                    "W_User nvarchar(20)," +
                                    "C_User nvarchar(20)," +
                                    "Weight_Time DATETIME," +
                                    "Remark nvarchar(60)," +
                                    "Upload nvarchar(2)," +
                                    "Tag_Flag nvarchar(2)," +
                                    "IO_Flag int," +
                                    "Produce_Time DATETIME," +
                                    "act_unit nvarchar(10),id_supp nvarchar(80),var_supp nvarchar(80),var_store nvarchar(80),var_bill nvarchar(80),date_bill DATETIME" +
                                    ")";
                
                // Runs only if the drop above succeeded or was skipped; a failure there jumps
                // straight to the catch.
                cmd.ExecuteNonQuery();

                // Material_Inventory_State is created here but nothing else in this class reads or
                // writes it through SQL. The state lookups below all go to the remote server.
                cmd.CommandText = "Create Table Material_Inventory_State (" +
                                    "id int primary Key IDENTITY," +
                                    "Material_Serial nvarchar(40)," +
                                    "Weight_Serial nvarchar(20)," +
                                    "Material_Batch nvarchar(100)," +
                                    "Material_Code nvarchar(80)," +
                                    "Material_Name nvarchar(80)," +
                                    "Position_Name nvarchar(80)," +
                                    "Expire datetime," +
                                    "Bal_Weight float," +
                                    "Tare_Weight float," +
                                    "MUnit int," +
                                    "MState int," +
                                    "BackCount int," +
                                    "Closed bit," +
                                    "Supplier_Code nvarchar(80)," +
                                    "Supplier_Name nvarchar(80)," +
                                    "Terminal_IP nvarchar(18)," +
                                    "Terminal_Name nvarchar(30)," +
                                    "SArea nvarchar(30)," +
                                    "Task_ID nvarchar(80)," +
                                    "Weight_Time datetime," +
                                    "Remark nvarchar(60)," +
                                    "Tag_Flag nvarchar(2)" +
                                    ")";
                // Last of the three statements; all three share one command object and one open
                // connection.
                cmd.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                Log.WriteLog("material_inventory.Create", ex.Message);
                Log.WriteLog("material_inventory.Create", ex.ErrorCode.ToString());
            }
            finally
            {
                sqlcon.Close();
                database.DisposeSqlConnection(sqlcon);
            }
        }

        /// <summary>
        /// Deletes every local record with the given IO_Flag, whether uploaded or not. Errors are
        /// logged and not reported to the caller.
        /// </summary>
        public static void Clear(int IO_Flag)
        {
            SqlConnection sqlcon = database.NewSqlConnection();

            try
            {
                sqlcon.Open();

                SqlCommand cmd = sqlcon.CreateCommand();

                // IO_Flag is an int, so the text spliced into the statement holds only its digits.
                cmd.CommandText = "delete from Material_Inventory_Trx where IO_Flag='" + IO_Flag.ToString() + "'";
                cmd.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                Log.WriteLog("material_inventory.Clear", ex.Message);
                Log.WriteLog("material_inventory.Clear", ex.ErrorCode.ToString());
            }
            finally
            {
                sqlcon.Close();
                database.DisposeSqlConnection(sqlcon);
            }
        }

        /// <summary>
        /// Deletes the local records of one weighing, matched on weight_serial. A null argument is
        /// bound as an empty string and so matches only rows whose weight_serial is empty.
        /// </summary>
        public static void Clear(string weight_serial)
        {
            SqlConnection sqlcon = database.NewSqlConnection();

            try
            {
                sqlcon.Open();

                SqlCommand cmd = sqlcon.CreateCommand();

                cmd.CommandText = "delete from Material_Inventory_Trx where weight_serial = @weight_serial ";
                cmd.Parameters.AddWithValue("@weight_serial", SqlText(weight_serial));
                cmd.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                Log.WriteLog("material_inventory.Clear", ex.Message);
                Log.WriteLog("material_inventory.Clear", ex.ErrorCode.ToString());
            }
            finally
            {
                sqlcon.Close();
                database.DisposeSqlConnection(sqlcon);
            }
        }

        /// <summary>
        /// Retention cleanup in two passes. First, uploaded rows are dropped once they are more
        /// than day_upload days old. Then every row, uploaded or not, is dropped once it is more
        /// than day_noupload days old. With day_upload "7" and day_noupload "30", an uploaded row
        /// from 10 days ago goes in the first pass, a pending row from 10 days ago stays, and any
        /// row from 31 days ago goes in the second. Both arguments must be numeric text SQL Server
        /// can compare with DATEDIFF's integer.
        /// </summary>
        public static void Clear(string day_upload, string day_noupload)
        {
            SqlConnection sqlcon = database.NewSqlConnection();

            try
            {
                sqlcon.Open();

                SqlCommand cmd = sqlcon.CreateCommand();

                // DATEDIFF(dd, ...) counts day boundaries crossed, not elapsed hours, so a row
                // weighed at 23:59 yesterday already counts as one day old.
                cmd.CommandText = "delete from Material_Inventory_Trx where DATEDIFF(dd, weight_time, GETDATE()) > @day_upload and upload = '1'";
                cmd.Parameters.AddWithValue("@day_upload", SqlText(day_upload));
                cmd.ExecuteNonQuery();

                // The command object is reused, so the first parameter set is cleared before the
                // second statement gets its own parameter.
                cmd.Parameters.Clear();
                cmd.CommandText = "delete from Material_Inventory_Trx where DATEDIFF(dd, weight_time, GETDATE()) > @day_noupload";
                cmd.Parameters.AddWithValue("@day_noupload", SqlText(day_noupload));
                // Both deletes run on one connection with no transaction. If the second one
                // throws, the first one's deletions stay.
                cmd.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                Log.WriteLog("material_inventory.Clear", ex.Message);
                Log.WriteLog("material_inventory.Clear", ex.ErrorCode.ToString());
            }
            finally
            {
                sqlcon.Close();
                database.DisposeSqlConnection(sqlcon);
            }
        }

        /// <summary>
        /// Stores one weighing as a new local row. Returns true, or false when SQL Server raises a
        /// SqlException. Every value is bound through SqlText, so null fields become empty text
        /// converted to the column type. Other exceptions, such as a null info, are not caught and
        /// reach the caller. Uploaded later finds the row by Material_Serial and Weight_Serial, so
        /// both must be set for a record that will be uploaded.
        /// </summary>
        public static Boolean Insert(MaterialInventory info)
        {
            SqlConnection sqlcon = database.NewSqlConnection();
            try
            {
                sqlcon.Open();

                SqlCommand cmd = sqlcon.CreateCommand();

                // id is left out because SQL Server assigns the IDENTITY value. The column list
                // and the VALUES list must keep the same order, 32 entries each.
                cmd.CommandText = "INSERT INTO Material_Inventory_Trx (Material_Batch,Material_Serial,Weight_Serial,Material_Code,Material_Name,Position_Name" +
                    ",Gross_Weight,Tare_Weight,Net_Weight,MUnit,Expire,Box_Weight,Supplier_Code,Supplier_Name,Terminal_IP,Terminal_Name,Scale_Code,W_User,C_User" +
                    ",Weight_Time,Remark,SArea,Tag_Flag,Upload,IO_Flag,Produce_Time,act_unit,id_supp,var_supp,var_store,var_bill,date_bill) " +
                    "VALUES(@Material_Batch,@Material_Serial,@Weight_Serial,@Material_Code,@Material_Name,@Position_Name" +
                    ",@Gross_Weight,@Tare_Weight,@Net_Weight,@MUnit,@Expire,@Box_Weight,@Supplier_Code,@Supplier_Name,@Terminal_IP,@Terminal_Name,@Scale_Code,@W_User,@C_User" +
                    ",@Weight_Time,@Remark,@SArea,@Tag_Flag,@Upload,@IO_Flag,@Produce_Time,@act_unit,@id_supp,@var_supp,@var_store,@var_bill,@date_bill)";

                // Text fields pass through SqlText, so a null property is stored as an empty
                // string rather than NULL.
                cmd.Parameters.AddWithValue("@Material_Batch", SqlText(info.Material_Batch));
                cmd.Parameters.AddWithValue("@Material_Serial", SqlText(info.Material_Serial));
                cmd.Parameters.AddWithValue("@Weight_Serial", SqlText(info.Weight_Serial));
                cmd.Parameters.AddWithValue("@Material_Code", SqlText(info.Material_Code));
                cmd.Parameters.AddWithValue("@Material_Name", SqlText(info.Material_Name));
                cmd.Parameters.AddWithValue("@Position_Name", SqlText(info.Position_Name));
                // Weights go in as text too. SQL Server converts "12.5" to the FLOAT 12.5 and
                // rejects non-numeric text with a SqlException, which makes Insert return false.
                cmd.Parameters.AddWithValue("@Gross_Weight", SqlText(info.Gross_Weight));
                cmd.Parameters.AddWithValue("@Tare_Weight", SqlText(info.Tare_Weight));
                cmd.Parameters.AddWithValue("@Net_Weight", SqlText(info.Net_Weight));
                cmd.Parameters.AddWithValue("@MUnit", SqlText(info.MUnit));
                // A null Expire becomes an empty string here; SqlText describes how that reaches a
                // DATETIME column.
                cmd.Parameters.AddWithValue("@Expire", SqlText(info.Expire));
                cmd.Parameters.AddWithValue("@Box_Weight", SqlText(info.Box_Weight));
                cmd.Parameters.AddWithValue("@Supplier_Code", SqlText(info.Supplier_Code));
                cmd.Parameters.AddWithValue("@Supplier_Name", SqlText(info.Supplier_Name));
                cmd.Parameters.AddWithValue("@Terminal_IP", SqlText(info.Terminal_IP));
                cmd.Parameters.AddWithValue("@Terminal_Name", SqlText(info.Terminal_Name));
                cmd.Parameters.AddWithValue("@Scale_Code", SqlText(info.Scale_Code));
                cmd.Parameters.AddWithValue("@W_User", SqlText(info.W_User));
                cmd.Parameters.AddWithValue("@C_User", SqlText(info.C_User));
                cmd.Parameters.AddWithValue("@Weight_Time", SqlText(info.Weight_Time));
                cmd.Parameters.AddWithValue("@Remark", SqlText(info.Remark));
                // The property is Store_Area but the column is SArea.
                cmd.Parameters.AddWithValue("@SArea", SqlText(info.Store_Area));
                cmd.Parameters.AddWithValue("@Tag_Flag", SqlText(info.Tag_Flag));
                cmd.Parameters.AddWithValue("@Upload", SqlText(info.Upload));
                // IO_Flag goes into an INT column; convertWeightToMaterial passes "3".
                cmd.Parameters.AddWithValue("@IO_Flag", SqlText(info.IO_Flag));
                cmd.Parameters.AddWithValue("@Produce_Time", SqlText(info.Produce_Time));
                cmd.Parameters.AddWithValue("@act_unit", SqlText(info.act_unit));
                cmd.Parameters.AddWithValue("@id_supp", SqlText(info.id_supp));
                cmd.Parameters.AddWithValue("@var_supp", SqlText(info.var_supp));
                cmd.Parameters.AddWithValue("@var_store", SqlText(info.var_store));
                cmd.Parameters.AddWithValue("@var_bill", SqlText(info.var_bill));
                cmd.Parameters.AddWithValue("@date_bill", SqlText(info.date_bill));

                cmd.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                Log.WriteLog("material_inventory.Insert", ex.Message);
                Log.WriteLog("material_inventory.Insert", ex.ErrorCode.ToString());
                // The finally block still closes the connection before this false reaches the
                // caller.
                return false;
            }
            finally
            {
                sqlcon.Close();
                database.DisposeSqlConnection(sqlcon);
            }

            // Reached whenever ExecuteNonQuery returned without throwing; the number of affected
            // rows is not checked.
            return true;
        }

        /// <summary>
        /// Sends one local record to the server as an i22 row. Returns SUCCESS when the reply's
        /// int_result is 0, after marking the local row through Uploaded; any other int_result
        /// gives FAIL. Gram weights are converted to kilograms, and tag weight and source label are
        /// derived from the record. The whole model is posted as JSON to "Base/updateFromTerminal".
        /// Any exception is logged and becomes FAIL, or TIMEOUT under the message test in the
        /// catch.
        /// </summary>
        public static AccessResult Upload(MaterialInventory info)
        {
            try {
               
                // The payload is an i22_model for the "save" action on table "i22" holding exactly
                // one row. The server receives a list containing this single model.
                i22_model i = new i22_model();
                i.btn = "save";
                i.table = "i22";
                i.rows = new List<i22>();
                i22 item = new i22();
                // Weight_Serial serves as both the row id and the bill number, so one weighing
                // maps to one i22 row.
                item.i22_id = info.Weight_Serial;
                item.i22_bill_no = info.Weight_Serial;
                // The terminal is identified by the IP held in InitGlobalVars, not by the record's
                // own Terminal_IP. The warehouse further down also comes from InitGlobalVars.
                item.i22_id_terminal = InitGlobalVars.InitCommonVars.g_CurrentIP;
                item.i22_code_item = info.Material_Code;
                // The item id repeats the material code.
                item.i22_id_item = item.i22_code_item;
                item.i22_var_item = info.Material_Name;
                item.i22_var_serial = info.Material_Serial;
                item.i22_var_batch = info.Material_Batch;
                // Qty goes through ChangeDataToD. Whether the result is zero decides how the tag
                // weight is derived below.
                item.i22_dec_qty = weight_info_m.ChangeDataToD(info.Qty);

                // A CountFlag of "1" sends weight, tare and act_unit as recorded, so grams are not
                // rescaled in this branch.
                if (info.CountFlag == "1") {
                    item.i22_dec_weight = weight_info_m.ChangeDataToD(info.Net_Weight);
                    item.i22_dec_tare = weight_info_m.ChangeDataToD(info.Tare_Weight);
                    item.i22_id_unit = info.act_unit;
                }
                else {
                    // Otherwise MUnit "0" means grams, and any other MUnit takes act_unit. When
                    // the chosen unit is "g", weight and tare are divided by 1000 and the unit
                    // becomes "kg". For example, Net_Weight "2500" and Tare_Weight "150" with
                    // MUnit "0" are sent as 2.5 kg and 0.15 kg. An act_unit of "g" with a non-zero
                    // MUnit is converted the same way.
                    item.i22_id_unit = info.MUnit == "0" ? "g" : info.act_unit;
                    item.i22_dec_weight = weight_info_m.ChangeDataToD(info.Net_Weight);
                    item.i22_dec_tare = weight_info_m.ChangeDataToD(info.Tare_Weight);
                    if (item.i22_id_unit == "g") {
                        item.i22_dec_weight = item.i22_dec_weight / 1000;
                        item.i22_dec_tare = item.i22_dec_tare / 1000;
                        item.i22_id_unit = "kg";
                    }
                }

                // An empty or unparsable Expire is skipped, leaving i22_date_expire at its initial
                // value, and the upload continues.
                try {
                    item.i22_date_expire = DateTime.Parse(info.Expire);
                }
                catch { }
                item.i22_id_sup = info.Supplier_Code;
                item.i22_id_supp = info.id_supp;
                item.i22_var_supp = info.var_supp;
                item.i22_id_scale = info.Scale_Code;
                item.i22_id_creater = info.W_User;
                item.i22_id_audit = info.C_User;
                // Weight_Time is parsed without a guard, so an empty or malformed value throws and
                // the whole upload ends as FAIL through the outer catch.
                item.i22_date_create = DateTime.Parse(info.Weight_Time);
                // Formatting and re-parsing with "yyyy-MM-dd HH:mm:ss" drops fractions of a
                // second, so 10:15:30.750 is sent as 10:15:30.
                item.i22_date_create = DateTime.Parse(item.i22_date_create.ToString("yyyy-MM-dd HH:mm:ss"));
                item.i22_id_loc = info.Store_Area;
                item.i22_flag_tag = info.Tag_Flag;
                // An empty Produce_Time is replaced by the current time. A non-empty but malformed
                // one throws and fails the upload.
                item.i22_date_prod = String.IsNullOrEmpty(info.Produce_Time) ? DateTime.Now : DateTime.Parse(info.Produce_Time);
                item.i22_date_prod = DateTime.Parse(item.i22_date_prod.ToString("yyyy-MM-dd HH:mm:ss"));
                // Every uploaded row carries the same fixed Chinese state label for normal.
                item.i22_flag_state = "正常";
                // Tag weight is weight per piece. With a quantity of 0 the record's Box_Weight is
                // used, which avoids dividing by zero. Otherwise it is weight over quantity: 2.5
                // kg with Qty "5" gives 0.5.
                if (item.i22_dec_qty == 0) {
                    item.i22_dec_tag = weight_info_m.ChangeDataToD(info.Box_Weight);
                }
                else {
                    item.i22_dec_tag = item.i22_dec_weight / item.i22_dec_qty;
                }

                item.i22_id_source = info.Remark;
                item.i22_flag_tag = info.Tag_Flag;
                item.i22_id_container = info.Container_Code;
                item.i22_flag_io = info.IO_Flag;
                item.i22_id_table = "i22";
                item.i22_bill_no = info.Weight_Serial;//单据号
                // This value is replaced a few lines below, where the source label is chosen again
                // from BInfo4 and BInfo3.
                item.i22_var_source = info.BInfo5;
                item.i22_var_serial_ori = info.M_Serial;
                item.i22_id_pack = info.BagType;
                // The warehouse comes from the current terminal in InitGlobalVars, not from the
                // record.
                item.i22_id_wh = InitGlobalVars.InitCommonVars.g_CurrentTerminal.wh;
                // Source label: with no BInfo4, the record's own BInfo5 is sent. With a BInfo4, a
                // BInfo3 equal to the transfer-out label becomes the transfer-in label, and any
                // other BInfo3 becomes the return label. GetState_back puts the i22 id in BInfo4
                // and the i22 source in BInfo3, so a record carrying those values takes this
                // branch. A null BInfo3 alongside a BInfo4 throws here and the upload ends as
                // FAIL.
                item.i22_var_source = String.IsNullOrEmpty(info.BInfo4) ? info.BInfo5 : (info.BInfo3.Equals("调拨出库") ? "调拨入库" : "退库");
                // For the repacking source with Tag_Flag "0", tag weight becomes Box_Weight and
                // quantity is recomputed as weight over Box_Weight. For example, 2.5 kg with
                // Box_Weight "0.5" gives a quantity of 5. This replaces the tag weight and
                // quantity chosen earlier.
                if (item.i22_var_source == "分装" && info.Tag_Flag == "0") {
                    item.i22_dec_tag = weight_info_m.ChangeDataToD(info.Box_Weight);
                    item.i22_dec_qty = item.i22_dec_weight / weight_info_m.ChangeDataToD(info.Box_Weight);
                }
                item.i22_id_source_ori = info.BInfo4;
                item.i22_var_remark = info.Remark;
                item.i22_var_batch_prod = info.BInfo1;
                item.i22_var_cata = info.BInfo2;
                // date_bill must be null or a parsable date. Null sends an empty string, while an
                // empty string throws and fails the upload.
                item.i22_date_in = info.date_bill == null ? "" : DateTime.Parse(info.date_bill).ToString("yyyy-MM-dd HH:mm:ss");

                // The source label selects extra fields. Production receipts keep BInfo1 as the
                // production batch. Packaging and relocation receipts replace the tag weight with
                // Box_Weight. Fill-packaging receipts send BInfo3 as i22_flag_half.
                if (item.i22_var_source == "生产入库") {
                    item.i22_var_batch_prod = info.BInfo1;//生产批次作为反写单据号
                }
                else if(item.i22_var_source == "包装入库" || item.i22_var_source == "移库入库") {
                    item.i22_dec_tag = weight_info_m.ChangeDataToD(info.Box_Weight);
                }else if (item.i22_var_source == "灌包装入库") {
                     item.i22_flag_half = info.BInfo3;
                }

                // IO_Flag "3" is the flag convertWeightToMaterial writes; for it and "4", M_Serial
                // is sent as the original serial.
                if (info.IO_Flag == "3" || info.IO_Flag == "4") {
                    item.i22_var_serial_ori = info.M_Serial;
                }

                if (true) {
                    i.rows.Add(item);
                    List<i22_model> ls = new List<i22_model>();
                    ls.Add(i);
                    // The body is form-style text with the JSON list as its single datas field.
                    string json = JsonConvert.SerializeObject(ls);
                    string body = string.Format("datas={0}", json);
                    string result = HttpUtils.HttpPost("Base/updateFromTerminal", body);
                    try {
                        // BagCount on the caller's record becomes weight over tag weight, for
                        // example 2.5 / 0.5 = 5. Any exception from the division is swallowed, so
                        // BagCount keeps its earlier value.
                        info.BagCount = (item.i22_dec_weight / item.i22_dec_tag).ToString();
                    }catch(Exception ex){ }
                    // The reply must deserialize to a RetResult. A null or malformed reply throws
                    // and is handled by the outer catch as FAIL.
                    var rr = JsonConvert.DeserializeObject<RetResult>(result);
                    // Marking needs a local row with this record's Material_Serial and
                    // Weight_Serial. Without one the update changes nothing and SUCCESS is still
                    // returned.
                    if (rr.int_result == 0) Uploaded(info);
                    return rr.int_result == 0 ? AccessResult.SUCCESS : AccessResult.FAIL;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("material_inventory.Upload", ex.Message);
                // IndexOf gives the position of the Chinese timeout text in the message, and
                // TIMEOUT is chosen only for a position above zero. Every other failure reaches
                // the FAIL below.
                if(ex.Message.IndexOf("超时") > 0)
                    return AccessResult.TIMEOUT;
            }
            return AccessResult.FAIL;
        }

        /// <summary>
        /// Sets Upload to '1' on the local rows matching both serials. This removes them from
        /// CheckUnupload and the batch Upload(), and makes them eligible for the first pass of
        /// Clear(day_upload, day_noupload). If this update fails it is only logged: the server
        /// already holds the record while the local row still reads '0', so a later batch Upload()
        /// sends it again.
        /// </summary>
        private static void Uploaded(MaterialInventory info)
        {
            SqlConnection sqlcon = database.NewSqlConnection();

            try
            {
                sqlcon.Open();

                SqlCommand cmd = sqlcon.CreateCommand();

                cmd.CommandText = "UPDATE Material_Inventory_Trx SET upload = '1' where material_serial = @material_serial and weight_serial = @weight_serial ";
                cmd.Parameters.AddWithValue("@material_serial", SqlText(info.Material_Serial));
                cmd.Parameters.AddWithValue("@weight_serial", SqlText(info.Weight_Serial));
                cmd.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                Log.WriteLog("material_inventory.Upload", ex.Message);
                Log.WriteLog("material_inventory.Upload", ex.ErrorCode.ToString());
            }
            finally
            {
                sqlcon.Close();
                database.DisposeSqlConnection(sqlcon);
            }
        }

        /// <summary>
        /// Fetches the inventory states of one material code under one task through the XML
        /// service, tagged with this terminal's code. A reply other than success stores its error
        /// text in database.ErrorMessage and returns null. An exception returns the list built so
        /// far, possibly empty, so callers must handle null and empty separately.
        /// </summary>
        public static List<MaterialInventoryState> GetState(string task_id, string material_code)
        {
            List<MaterialInventoryState> ret = new List<MaterialInventoryState>();
            try
            {
                Hashtable param = new Hashtable();
                param["Task_Name"] = task_id;
                param["Material_Code"] = material_code;
                param["Terminal_Code"] = database.TerminalCode;

                XmlDocument xml = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(),
                                        "GetMaterialInventoryStateByTask.xml", param);
                // The reply root's first child holds the status word, the second the data rows and
                // the third the error text.
                if (!xml.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                {
                    database.ErrorMessage = xml.DocumentElement.ChildNodes[2].InnerText;
                    return null;
                }

                XmlNodeList Nodes = xml.DocumentElement.ChildNodes[1].ChildNodes;

                if (Nodes.Count > 0)
                {
                    foreach (XmlNode Node in Nodes)
                    {
                        // Each data node is mapped by the private GetState(XmlNode). A bad Expire
                        // there throws and ends the loop, keeping the rows added so far.
                        ret.Add(GetState(Node));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("material_inventory.DownloadState", ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Looks up a container code through the "w01_info_by_container" query. The result carries
        /// only the serial, the process code as Material_Code and the task id in BInfo1. When
        /// several rows come back the last one wins; with none, or on any error, the result is
        /// null.
        /// </summary>
        public static MaterialInventoryState GetStateContainer(string task_id, string material_serial, string eid)
        {
            MaterialInventoryState ret = null;
            try
            {
                string body = string.Format("id_qry={0}&con_code={1}",
                                                    "w01_info_by_container", material_serial);
                string json = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", body);
                var r = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(json);
                // data is cast with as JArray. A reply whose data is not an array makes the cast
                // null and the foreach throw, which the catch logs before null is returned.
                foreach(JToken j in (r.data as JArray)) {
                    ret = new MaterialInventoryState();
                    ret.Material_Serial = material_serial;
                    ret.Material_Code = j["w01_process_code"] == null ? "" : j["w01_process_code"].ToString();
                    ret.BInfo1 = j["w01_id_task"] == null ? "" : j["w01_id_task"].ToString();
                }

            }
            catch (Exception ex)
            {
                Log.WriteLog("material_inventory.GetState", ex.Message);
            }
            return ret;
        }
        
        /// <summary>
        /// Looks up one stock serial in the current warehouse through the "inv31_qry_by_serial"
        /// query and maps the i31 row to a state. The last row returned wins, and the result is
        /// null when none come back. ret is assigned before its fields are filled. An exception on
        /// a missing key such as i31_flag_inv or i31_id_unit therefore returns a partly filled
        /// state after the error is logged.
        /// </summary>
        public static MaterialInventoryState GetState(string task_id, string material_serial, string eid)
        {
            MaterialInventoryState ret = null;
            try
            {
                // Fields in the form body are separated by &, so any & in the serial is replaced
                // by the <!!> marker to keep it inside var_serial.
                string serial = material_serial.Replace("&", "<!!>");
                string body = string.Format("id_qry={0}&var_mac={1}&var_serial={2}&id_wh={3}",
                                                    "inv31_qry_by_serial", database.TerminalCode, serial,
                                                    InitGlobalVars.InitCommonVars.g_CurrentTerminal.wh
                                                    );
                string json = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", body);
                var r = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(json);
                foreach (JToken i in (r.data as JArray))
                {
                    ret = new MaterialInventoryState();
                    ret.Material_Serial = material_serial;
                    ret.Material_Code = i["i31_code_item"] == null ? "" : i["i31_code_item"].ToString();
                    ret.Material_Name = i["i31_var_item"] == null ? "" : i["i31_var_item"].ToString();
                    ret.Position_Name = i["i31_code_item"] == null ? "" : i["i31_code_item"].ToString();
                    ret.Material_Batch = i["i31_var_batch"] == null ? "" : i["i31_var_batch"].ToString();
                    ret.Expire = i["i31_date_expire"] == null ? null : i["i31_date_expire"].ToString();
                    ret.MState = i["i31_flag_inv"].ToString() == "in" ? "0" : "1";  //已出库和已报废的无法调拨
                    ret.Supplier_Code = i["i31_id_sup"] == null ? "" : i["i31_id_sup"].ToString();
                    ret.Supplier_Name = i["sel_i31_id_sup"] == null ? "" : i["sel_i31_id_sup"].ToString();
                    ret.Store_Area = i["i31_id_loc"] == null ? "" : i["i31_id_loc"].ToString();
                    ret.flag_check = i["i31_flag_checked"] == null ? "" : i["i31_flag_checked"].ToString();
                    ret.Tare_Weight = i["i31_dec_tare"] == null ? "0" : i["i31_dec_tare"].ToString();
                    ret.Tag_Weight = i["i31_dec_tag"] == null ? "" : i["i31_dec_tag"].ToString();
                    // MUnit is "0" when the unit text is "g" and "1" for any other unit; Upload
                    // reads "0" as grams.
                    ret.MUnit = i["i31_id_unit"].ToString() == "g" ? "0" : "1";
                    ret.Tag_Flag = i["i31_flag_tag"] == null ? "" : i["i31_flag_tag"].ToString();
                    ret.Weight_Time = i["i31_date_create"].ToString();
                    ret.BInfo1 = i["i31_var_batch_prod"] == null ? "" : i["i31_var_batch_prod"].ToString();
                    ret.Inspect_Code = "1";
                    ret.MLevel = i["ext_c102_flag_out__i31_id_item"] == null ? "0" : i["ext_c102_flag_out__i31_id_item"].ToString();
                    ret.Qty = i["i31_dec_end_qty"] == null ? "0" : i["i31_dec_end_qty"].ToString();
                    ret.Ori_Qty = i["i31_dec_in_qty"] == null ? "0" : i["i31_dec_in_qty"].ToString();
                    ret.BagType = i["i31_id_pack"] == null ? "0" : i["i31_id_pack"].ToString();
                    ret.Bal_Weight = i["i31_dec_end"] == null ? "0" : i["i31_dec_end"].ToString();
                    // The date parse and the two supplier fields share one guard. A malformed
                    // i31_date_prod also leaves id_supp and var_supp unset, while the rest of the
                    // row is kept.
                    try {
                        ret.MakeDate = i["i31_date_prod"] == null ? null : DateTime.Parse(i["i31_date_prod"].ToString()).ToString("yyyy-MM-dd");
                        ret.id_supp = i["i31_id_supp"] == null ? "" : i["i31_id_supp"].ToString();
                        ret.var_supp = i["i31_var_supp"] == null ? "" : i["i31_var_supp"].ToString();
                    } catch (Exception ex) { }
                    ret.IsContainer = "0";
                    ret.Tag_Flag = i["i31_flag_tag"] == null ? "" : i["i31_flag_tag"].ToString();
                    // Store_Area is assigned a second time, from i22_id_loc. That key decides the
                    // final value, and when it is absent the result is an empty string, whatever
                    // i31_id_loc held.
                    ret.Store_Area = i["i22_id_loc"] == null ? "" : i["i22_id_loc"].ToString();
                    ret.BInfo2 = i["i31_var_cata"] == null ? "" : i["i31_var_cata"].ToString();
                }

            }
            catch (Exception ex)
            {
                Log.WriteLog("material_inventory.GetState", ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// XML-service lookup of one serial, sent with an empty Weight_Serial, returning the state
        /// built from the first data node only. A reply other than success stores the error text
        /// and returns null.
        /// </summary>
        public static MaterialInventoryState GetState_old(string material_serial)
        {
            MaterialInventoryState ret = null;
            try
            {
                Hashtable param = new Hashtable();
                param["Material_Serial"] = material_serial;
                param["Weight_Serial"] = "";
                param["Terminal_Code"] = database.TerminalCode;

                XmlDocument xml = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(),
                                        "GetMaterialInventoryState.xml", param);
                if (!xml.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                {
                    database.ErrorMessage = xml.DocumentElement.ChildNodes[2].InnerText;
                    return ret;
                }

                XmlNodeList Nodes = xml.DocumentElement.ChildNodes[1].ChildNodes;

                foreach (XmlNode Node in Nodes)
                {
                    // The loop exits after its first pass, so any further nodes are ignored.
                    ret = GetState(Node);
                    break;
                }

            }
            catch (Exception ex)
            {
                Log.WriteLog("material_inventory.GetState", ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Returns the dec_weight of the first row of the "get_weight_sum" query for the given i22
        /// ids, converted by ChangeDataToD. Returns 0 when no row comes back or anything fails, so
        /// a real sum of 0 and a failure look the same to the caller.
        /// </summary>
        public static Decimal getW01Sum(string i22_id)
        {
            MaterialInventoryState ret = null;
            try
            {

                string body = string.Format("id_qry={0}&var_mac={1}&ids={2}",
                                                    "get_weight_sum", database.TerminalCode, i22_id);
                string json = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", body);
                var r = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(json);
                foreach (JToken i in (r.data as JArray))
                {
                    // Returns inside the loop, so only the first row counts. A missing dec_weight
                    // key throws and yields 0 through the catch.
                    return weight_info_m.ChangeDataToD(i["dec_weight"].ToString());
                }

            }
            catch (Exception ex)
            {
                Log.WriteLog("material_inventory.GetState", ex.Message);
                return 0;
            }
            return 0;
        }
        /// <summary>
        /// Finds a serial that has already been issued, trying up to three queries in turn. First
        /// "get_out_var_serial" returns i22 rows. If it yields none, a serial ending in "fill" is
        /// looked up as stock through "inv31_qry_by_serial", and any other serial through
        /// "get_i31_trans_qry". The labels placed in BInfo3, BInfo4 and BInfo5 are the values
        /// Upload branches on when choosing the source it sends. Returns null when every path finds
        /// nothing or an error occurs.
        /// </summary>
        public static MaterialInventoryState GetState_back(string material_serial)
        {
            MaterialInventoryState ret = null;
            try
            {
                string serial = material_serial.Replace("&", "<!!>");
                string body = string.Format("id_qry={0}&var_mac={1}&var_serial={2}&id_wh={3}",
                                                    "get_out_var_serial", database.TerminalCode, serial,
                                                    InitGlobalVars.InitCommonVars.g_CurrentTerminal.wh
                                                    );
                string json = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", body);
                var r = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(json);
                // A null data and an empty array both count as no issue record and switch to the
                // fallbacks, which return straight away with whatever they found.
                if (r.data == null || (r.data as JArray).Count == 0) {
                    //灌包装解包 ，可回退
                    string suffix = material_serial.Substring(material_serial.Length-4, 4);
                    if(suffix.ToLower() == "fill") {
                        // This fallback sends only the query id and the serial, without the
                        // terminal and warehouse fields the other calls include.
                        body = string.Format("id_qry={0}&var_serial={1}", "inv31_qry_by_serial", serial);
                        json = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", body);
                        r = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(json);
                        foreach (JToken i in (r.data as JArray)) {
                            ret = new MaterialInventoryState();
                            ret.Material_Serial = material_serial;
                            ret.Material_Code = i["i31_id_item"] == null ? "" : i["i31_id_item"].ToString();
                            ret.Material_Name = i["ext_c102_var_item__i31_id_item"] == null ? "" : i["ext_c102_var_item__i31_id_item"].ToString();
                            ret.Position_Name = i["i31_id_item"] == null ? "" : i["i31_id_item"].ToString();
                            ret.Material_Batch = i["i31_var_batch"] == null ? "" : i["i31_var_batch"].ToString();
                            // Items found this way get MState "1" and an empty BInfo1. Their
                            // BInfo5 holds the fill-packaging label, for which Upload sends BInfo3
                            // as the half flag.
                            ret.MState = "1";
                            ret.Tare_Weight = i["i31_dec_tare"] == null ? "0" : i["i31_dec_tare"].ToString();
                            ret.Tag_Weight = i["i31_dec_tag"] == null ? "0" : i["i31_dec_tag"].ToString();
                            // i31_id_unit is read without a null check for MUnit but with one for
                            // act_unit, so a missing unit throws on this line before the "kg"
                            // default is reached.
                            ret.MUnit = task_info.convertUnit(i["i31_id_unit"].ToString()).ToString();
                            ret.act_unit = i["i31_id_unit"] == null ? "kg" : i["i31_id_unit"].ToString();
                            ret.Inspect_Code = "1";
                            ret.Qty = i["i31_dec_end_qty"] == null ? "0" : i["i31_dec_end_qty"].ToString();
                            ret.Ori_Qty = i["i31_dec_end_qty"] == null ? "0" : i["i31_dec_end_qty"].ToString();
                            ret.BagType = i["i31_id_pack"] == null ? "" : i["i31_id_pack"].ToString();
                            ret.Bal_Weight = i["i31_dec_end"] == null ? "0" : i["i31_dec_end"].ToString();
                            ret.BInfo1 = "";
                            // Expire and MakeDate are cut to "yyyy-MM-dd"; MakeDate comes from the
                            // stock row's creation date here.
                            ret.Expire = i["i31_date_expire"] == null ? null : DateTime.Parse(i["i31_date_expire"].ToString()).ToString("yyyy-MM-dd");
                            ret.MakeDate = i["i31_date_create"] == null ? null : DateTime.Parse(i["i31_date_create"].ToString()).ToString("yyyy-MM-dd");
                            ret.IsContainer = "0";
                            ret.BInfo3 = i["i31_flag_half"] == null ? "" : i["i31_flag_half"].ToString();
                            ret.BInfo5 = "灌包装入库";
                            ret.Tag_Flag = i["i31_flag_tag"] == null ? "" : i["i31_flag_tag"].ToString();
                        }
                    }else { 
                        // Fallback for serials without the suffix, sent with the terminal and
                        // warehouse like the first query.
                        body = string.Format("id_qry={0}&var_mac={1}&var_serial={2}&id_wh={3}",
                                                        "get_i31_trans_qry", database.TerminalCode, serial,
                                                        InitGlobalVars.InitCommonVars.g_CurrentTerminal.wh);
                        json = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", body);
                        r = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(json);
                        foreach (JToken i in (r.data as JArray)) {
                            ret = new MaterialInventoryState();
                            ret.Material_Serial = material_serial;
                            ret.Material_Code = i["i31_id_item"] == null ? "" : i["i31_id_item"].ToString();
                            ret.Material_Name = i["c102_var_item"] == null ? "" : i["c102_var_item"].ToString();
                            ret.Position_Name = i["i31_id_item"] == null ? "" : i["i31_id_item"].ToString();
                            ret.Material_Batch = i["i31_var_batch"] == null ? "" : i["i31_var_batch"].ToString();
                            ret.Expire = i["i31_date_expire"] == null ? null : i["i31_date_expire"].ToString();
                            ret.MState = "1";  //已出库和已报废的无法调拨
                            ret.Supplier_Code = i["i31_id_sup"] == null ? "" : i["i31_id_sup"].ToString();
                            ret.Supplier_Name = i["sel_i31_id_sup"] == null ? "" : i["sel_i31_id_sup"].ToString();
                            ret.id_supp = i["i31_id_supp"] == null ? "" : i["i31_id_supp"].ToString();
                            ret.var_supp = i["i31_var_supp"] == null ? "" : i["i31_var_supp"].ToString();
                            ret.Store_Area = i["i31_id_loc"] == null ? "" : i["i31_id_loc"].ToString();
                            ret.Tare_Weight = i["i31_dec_tare"] == null ? "0" : i["i31_dec_tare"].ToString();
                            ret.Tag_Weight = i["i31_dec_tag"] == null ? "" : i["i31_dec_tag"].ToString();
                            ret.MUnit = task_info.convertUnit(i["i31_id_unit"].ToString()).ToString();
                            ret.act_unit = i["i31_id_unit"] == null ? "kg" : i["i31_id_unit"].ToString();
                            ret.Tag_Flag = i["i31_flag_tag"] == null ? "" : i["i31_flag_tag"].ToString();
                            ret.flag_check = i["i31_flag_checked"] == null ? "" : i["i31_flag_checked"].ToString();
                            ret.BInfo1 = i["i31_var_batch_prod"] == null ? "" : i["i31_var_batch_prod"].ToString();
                            ret.Inspect_Code = "1";
                            ret.Qty = i["i31_dec_end_qty"] == null ? "0" : i["i31_dec_end_qty"].ToString();
                            ret.Ori_Qty = i["i31_dec_in_qty"] == null ? "0" : i["i31_dec_in_qty"].ToString();
                            ret.BagType = i["i31_id_pack"] == null ? "" : i["i31_id_pack"].ToString();
                            ret.Bal_Weight = i["i31_dec_end"] == null ? "0" : i["i31_dec_end"].ToString();
                            ret.MakeDate = i["i31_date_prod"] == null ? null : DateTime.Parse(i["i31_date_prod"].ToString()).ToString("yyyy-MM-dd");
                            ret.IsContainer = "0";
                            // BInfo5 gets the relocation receipt label when the row comes from
                            // table i31, and the packaging receipt label otherwise. Upload uses
                            // Box_Weight as tag weight for both.
                            ret.BInfo5 = i["i31_id_table"].ToString() == "i31" ? "移库入库" : "包装入库";
                            ret.wh = i["i31_id_wh"] == null ? "" : i["i31_id_wh"].ToString();
                        }
                    }
                    // Returns from the fallback here, so the i22 mapping below only runs when the
                    // first query found rows.
                    return ret;
                }

                foreach (JToken i in (r.data as JArray))
                {
                    ret = new MaterialInventoryState();
                    ret.Material_Serial = material_serial;
                    // BInfo4 receives the i22 id and BInfo3 the i22 source label. Together they
                    // steer Upload's choice between the transfer-in and return labels.
                    ret.BInfo4 = i["i22_id"] == null ? "" : i["i22_id"].ToString();
                    ret.Material_Code = i["i22_code_item"] == null ? "" : i["i22_code_item"].ToString();
                    ret.Material_Name = i["i22_var_item"] == null ? "" : i["i22_var_item"].ToString();
                    ret.Position_Name = i["i22_code_item"] == null ? "" : i["i22_code_item"].ToString();
                    ret.Material_Batch = i["i22_var_batch"] == null ? "" : i["i22_var_batch"].ToString();
                    ret.Expire = i["i22_date_expire"] == null ? null : i["i22_date_expire"].ToString();
                    ret.MState = "1";  //已出库和已报废的无法调拨
                    ret.Supplier_Code = i["i22_id_sup"] == null ? "" : i["i22_id_sup"].ToString();
                    ret.Supplier_Name = i["sel_i22_id_sup"] == null ? "" : i["sel_i22_id_sup"].ToString();
                    ret.Store_Area = i["i22_id_loc"] == null ? "" : i["i22_id_loc"].ToString();
                    ret.Tare_Weight = i["i22_dec_tare"] == null ? "0" : i["i22_dec_tare"].ToString();
                    ret.Tag_Weight = i["i22_dec_tag"] == null ? "" : i["i22_dec_tag"].ToString();
                    ret.MUnit = task_info.convertUnit(i["i22_id_unit"].ToString()).ToString();
                    ret.act_unit = i["i22_id_unit"] == null ? "kg" : i["i22_id_unit"].ToString();
                    ret.Tag_Flag = i["i22_flag_tag"] == null ? "" : i["i22_flag_tag"].ToString();
                    ret.Inspect_Code = "1";
                    ret.Qty = i["i22_dec_qty"] == null ? "0" : i["i22_dec_qty"].ToString();
                    ret.Ori_Qty = i["i22_dec_qty"] == null ? "0" : i["i22_dec_qty"].ToString();
                    ret.BagType = i["i22_id_pack"] == null ? "0" : i["i22_id_pack"].ToString();
                    ret.Bal_Weight = i["i22_dec_weight"] == null ? "0" : i["i22_dec_weight"].ToString();
                    ret.BInfo1 = i["i22_var_batch_prod"] == null ? "" : i["i22_var_batch_prod"].ToString();
                    ret.BInfo2 = i["i22_var_cata"] == null ? "0" : i["i22_var_cata"].ToString();
                    ret.MakeDate = i["i22_date_prod"] == null ? null : DateTime.Parse(i["i22_date_prod"].ToString()).ToString("yyyy-MM-dd");
                    ret.IsContainer = "0";
                    // i22_var_source is read without a null check, so a row missing it throws and
                    // the partly filled state is returned.
                    ret.BInfo3 = i["i22_var_source"].ToString();
                    ret.Tag_Flag = i["i22_flag_tag"] == null ? "" : i["i22_flag_tag"].ToString();
                    ret.id_supp = i["i22_id_supp"] == null ? "" : i["i22_id_supp"].ToString();
                    ret.var_supp = i["i22_var_supp"] == null ? "" : i["i22_var_supp"].ToString();
                    // Items whose c102_flag_count is "Y" get MState "2", replacing the "1" set
                    // above.
                    if (i["c102_flag_count"] != null && i["c102_flag_count"].ToString() == "Y") {
                        ret.MState = "2";
                    }
                }

            }
            catch (Exception ex)
            {
                Log.WriteLog("material_inventory.GetState", ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Main serial lookup in the current warehouse through "inv31_qry_by_serial". Besides the
        /// stock fields it fills the sale flag, warehouse, count flag (default "N"), receipt bill
        /// and date, and storage note. As with the other JSON lookups, the last row wins, null
        /// means nothing was found or the call failed, and an exception mid-row returns the partly
        /// filled state.
        /// </summary>
        public static MaterialInventoryState GetState(string material_serial)
        {
            MaterialInventoryState ret = null;
            try
            {
                // The & in a serial is swapped for the <!!> marker so it stays inside the
                // var_serial field of the form body.
                string serial = material_serial.Replace("&", "<!!>");
                string body = string.Format("id_qry={0}&var_mac={1}&var_serial={2}&id_wh={3}",
                                                    "inv31_qry_by_serial", database.TerminalCode, serial,
                                                    InitGlobalVars.InitCommonVars.g_CurrentTerminal.wh
                                                    );
                string json = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", body);
                var r = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(json);
                foreach (JToken i in (r.data as JArray))
                {
                    ret = new MaterialInventoryState();
                    ret.Material_Serial = material_serial;
                    ret.Material_Code = i["i31_code_item"] == null ? "" : i["i31_code_item"].ToString();
                    ret.Material_Name = i["i31_var_item"] == null ? "" : i["i31_var_item"].ToString();
                    ret.Position_Name = i["i31_code_item"] == null ? "" : i["i31_code_item"].ToString();
                    ret.Material_Batch = i["i31_var_batch"] == null ? "" : i["i31_var_batch"].ToString();
                    ret.Expire = i["i31_date_expire"] == null ? null : i["i31_date_expire"].ToString();
                    ret.MState = i["i31_flag_inv"].ToString() == "in" ? "0" : "1";  //已出库和已报废的无法调拨
                    ret.Supplier_Code = i["i31_id_sup"] == null ? "" : i["i31_id_sup"].ToString();
                    ret.Supplier_Name = i["sel_i31_id_sup"] == null ? "" : i["sel_i31_id_sup"].ToString();
                    ret.id_supp = i["i31_id_supp"] == null ? "" : i["i31_id_supp"].ToString();
                    ret.var_supp = i["i31_var_supp"] == null ? "" : i["i31_var_supp"].ToString();
                    ret.Store_Area = i["i31_id_loc"] == null ? "" : i["i31_id_loc"].ToString();
                    ret.BInfo2 = i["i31_var_cata"] == null ? "" : i["i31_var_cata"].ToString();
                    ret.Tare_Weight = i["i31_dec_tare"] == null ? "0" : i["i31_dec_tare"].ToString();
                    ret.Tag_Weight = i["i31_dec_tag"] == null ? "" : i["i31_dec_tag"].ToString();
                    // MUnit comes from task_info.convertUnit, whereas GetState(task_id,
                    // material_serial, eid) maps "g" to "0" inline. act_unit keeps the raw unit
                    // text and falls back to "kg" only when the key is absent.
                    ret.MUnit = task_info.convertUnit(i["i31_id_unit"].ToString()).ToString();
                    ret.act_unit = i["i31_id_unit"] == null ? "kg" : i["i31_id_unit"].ToString();
                    ret.Tag_Flag = i["i31_flag_tag"] == null ? "" : i["i31_flag_tag"].ToString();
                    ret.flag_check = i["i31_flag_checked"] == null ? "" : i["i31_flag_checked"].ToString();
                    ret.flag_sale_out = i["c102_flag_sale"] == null ? "" : i["c102_flag_sale"].ToString();
                    // Weight_Time, like i31_flag_inv above, is read without a null check, so a row
                    // missing either key throws.
                    ret.Weight_Time = i["i31_date_create"].ToString();
                    ret.BInfo1 = i["i31_var_batch_prod"] == null ? "" : i["i31_var_batch_prod"].ToString();
                    ret.Inspect_Code = "1";
                    ret.MLevel = i["ext_c102_flag_out__i31_id_item"] == null ? "0" : i["ext_c102_flag_out__i31_id_item"].ToString();
                    ret.Qty = i["i31_dec_end_qty"] == null ? "0" : i["i31_dec_end_qty"].ToString();
                    ret.Ori_Qty = i["i31_dec_in_qty"] == null ? "0" : i["i31_dec_in_qty"].ToString();
                    ret.BagType = i["i31_id_pack"] == null ? "0" : i["i31_id_pack"].ToString();
                    ret.Bal_Weight = i["i31_dec_end"] == null ? "0" : i["i31_dec_end"].ToString();
                    ret.MakeDate = i["i31_date_prod"] == null ? null : DateTime.Parse(i["i31_date_prod"].ToString()).ToString("yyyy-MM-dd");
                    ret.IsContainer = "0";
                    ret.Tag_Flag = i["i31_flag_tag"] == null ? "" : i["i31_flag_tag"].ToString();
                    ret.wh = i["i31_id_wh"] == null ? "" : i["i31_id_wh"].ToString();
                    ret.flag_count = i["c102_flag_count"] == null ? "N" : i["c102_flag_count"].ToString();
                    // date_bill is normalised to "yyyy-MM-dd HH:mm:ss", the text Upload parses
                    // again before sending i22_date_in.
                    ret.date_bill = i["i31_date_in"] == null ? null : DateTime.Parse(i["i31_date_in"].ToString()).ToString("yyyy-MM-dd HH:mm:ss");
                    ret.var_bill = i["i31_var_bill_in"] == null ? "" : i["i31_var_bill_in"].ToString();
                    ret.var_store = i["c102_var_store"] == null ? "" : i["c102_var_store"].ToString();
                }

            }
            catch (Exception ex)
            {
                Log.WriteLog("material_inventory.GetState", ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Variant of the serial lookup that marks the stock as available: MState is always "0",
        /// whatever i31_flag_inv says. It takes Material_Code from i31_id_item instead of
        /// i31_code_item and formats Expire as a date. Ori_Qty holds the ending quantity, and
        /// BagCount is filled from the ending weight.
        /// </summary>
        public static MaterialInventoryState GetStates(string material_serial)
        {
            MaterialInventoryState ret = null;
            try
            {
                string serial = material_serial.Replace("&", "<!!>");
                string body = string.Format("id_qry={0}&var_mac={1}&var_serial={2}&id_wh={3}",
                                                    "inv31_qry_by_serial", database.TerminalCode, serial,
                                                    InitGlobalVars.InitCommonVars.g_CurrentTerminal.wh
                                                    );
                string json = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", body);
                var r = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(json);
                foreach (JToken i in (r.data as JArray))
                {
                    ret = new MaterialInventoryState();
                    ret.Material_Serial = material_serial;
                    ret.Material_Code = i["i31_id_item"] == null ? "" : i["i31_id_item"].ToString();
                    ret.Material_Name = i["i31_var_item"] == null ? "" : i["i31_var_item"].ToString();
                    ret.Position_Name = i["i31_code_item"] == null ? "" : i["i31_code_item"].ToString();
                    ret.Material_Batch = i["i31_var_batch"] == null ? "" : i["i31_var_batch"].ToString();
                    // Unlike GetState(material_serial), Expire is parsed here. A present but
                    // malformed date throws and returns the partly filled state.
                    ret.Expire = i["i31_date_expire"] == null ? null : DateTime.Parse(i["i31_date_expire"].ToString()).ToString("yyyy-MM-dd");
                    ret.MState = "0";
                    ret.Supplier_Code = i["i31_id_sup"] == null ? "" : i["i31_id_sup"].ToString();
                    ret.Supplier_Name = i["sel_i31_id_sup"] == null ? "" : i["sel_i31_id_sup"].ToString();
                    ret.id_supp = i["i31_id_supp"] == null ? "" : i["i31_id_supp"].ToString();
                    ret.var_supp = i["i31_var_supp"] == null ? "" : i["i31_var_supp"].ToString();
                    ret.Store_Area = i["i31_id_loc"] == null ? "" : i["i31_id_loc"].ToString();
                    ret.var_store = i["c102_var_store"] == null ? "" : i["c102_var_store"].ToString();
                    ret.Tare_Weight = i["i31_dec_tare"] == null ? "0" : i["i31_dec_tare"].ToString();
                    ret.Tag_Weight = i["i31_dec_tag"] == null ? "" : i["i31_dec_tag"].ToString();
                    ret.MUnit = task_info.convertUnit(i["i31_id_unit"].ToString()).ToString();
                    ret.act_unit = i["i31_id_unit"] == null ? "kg" : i["i31_id_unit"].ToString();
                    ret.Tag_Flag = i["i31_flag_tag"] == null ? "" : i["i31_flag_tag"].ToString();
                    ret.Weight_Time = i["i31_date_create"].ToString();
                    ret.BInfo1 = i["i31_var_batch_prod"] == null ? "" : i["i31_var_batch_prod"].ToString();
                    ret.BInfo2 = i["i31_var_cata"] == null ? "" : i["i31_var_cata"].ToString();
                    ret.Inspect_Code = "1";
                    ret.Qty = i["i31_dec_end_qty"] == null ? "0" : i["i31_dec_end_qty"].ToString();
                    ret.Ori_Qty = i["i31_dec_end_qty"] == null ? "0" : i["i31_dec_end_qty"].ToString();
                    ret.BagType = i["i31_id_pack"] == null ? "0" : i["i31_id_pack"].ToString();
                    ret.Bal_Weight = i["i31_dec_end"] == null ? "0" : i["i31_dec_end"].ToString();
                    ret.MakeDate = i["i31_date_prod"] == null ? null : DateTime.Parse(i["i31_date_prod"].ToString()).ToString("yyyy-MM-dd");
                    ret.IsContainer = "0";
                    ret.Tag_Flag = i["i31_flag_tag"] == null ? "" : i["i31_flag_tag"].ToString();
                    // BagCount is the ending weight with at most two decimals and no trailing
                    // zeros: "12.500" gives "12.5" and "3.456" gives "3.46". A missing key gives
                    // "1".
                    ret.BagCount = i["i31_dec_end"] == null ? "1" : (weight_info_m.ChangeDataToD(i["i31_dec_end"].ToString())).ToString("0.##");
                    ret.date_bill = i["i31_date_in"] == null ? null : DateTime.Parse(i["i31_date_in"].ToString()).ToString("yyyy-MM-dd HH:mm:ss");
                    ret.var_bill = i["i31_var_bill_in"] == null ? "" : i["i31_var_bill_in"].ToString();
                }

            }
            catch (Exception ex)
            {
                Log.WriteLog("material_inventory.GetState", ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Only material_serial reaches the lookup; the bill fields passed by the two public
        /// overloads below do not change the result.
        /// </summary>
        private static MaterialInventoryState GetState(string material_serial, string material_code, string position_name, string material_batch,
                                                        string supplier_code)
        {
            return GetState(material_serial);
        }

        /// <summary>
        /// With or without a bill the result comes from GetState(material_serial). A non-null bill
        /// only adds its code, position and batch to the call chain.
        /// </summary>
        public static MaterialInventoryState GetState(string material_serial, MaterialOutBill bill)
        {
            if (bill != null)
                return GetState(material_serial, bill.Material_Code, bill.Position_Name, bill.Material_Batch, "");
            else
                return GetState(material_serial);
        }

        /// <summary>
        /// Same as the MaterialOutBill overload, except that bill.Suppliers is passed along too;
        /// the lookup still depends only on the serial.
        /// </summary>
        public static MaterialInventoryState GetState(string material_serial, MaterialBill bill)
        {
            if (bill != null)
                return GetState(material_serial, bill.Material_Code, bill.Position_Name, bill.Material_Batch, bill.Suppliers);
            else
                return GetState(material_serial);
        }

        /// <summary>
        /// XML-service lookup for two serials sent together as Material_Serial and
        /// Material_Serial2, returning one state per data node. A reply other than success stores
        /// the error and returns an empty list. An exception returns the states mapped before it.
        /// </summary>
        public static List<MaterialInventoryState> GetStateList(string material_serial, string material_serial2)
        {
            List<MaterialInventoryState> ret = new List<MaterialInventoryState>();
            try
            {
                Hashtable param = new Hashtable();
                param["Material_Serial"] = material_serial;
                param["Material_Serial2"] = material_serial2;
                param["Terminal_Code"] = database.TerminalCode;

                XmlDocument xml = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(),
                                        "GetMaterialInventoryState.xml", param);
                if (!xml.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                {
                    database.ErrorMessage = xml.DocumentElement.ChildNodes[2].InnerText;
                    return ret;
                }

                XmlNodeList Nodes = xml.DocumentElement.ChildNodes[1].ChildNodes;

                foreach (XmlNode Node in Nodes)
                {
                    ret.Add(GetState(Node));
                }

            }
            catch (Exception ex) {
                Log.WriteLog("material_inventory.GetState", ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Maps one XML data node to a state by matching each child element's name. Unknown names
        /// are skipped and a repeated name overwrites the earlier value, except for the weights,
        /// which add up. Exceptions are left to the calling method, which logs them.
        /// </summary>
        private static MaterialInventoryState GetState(XmlNode el)
        {
            MaterialInventoryState ret = new MaterialInventoryState();
            // Starts at "0" so Bal_Weight and Tra_Weight elements can be summed: Bal_Weight 10 and
            // Tra_Weight 2.5 give "12.5", whichever comes first.
            ret.Bal_Weight = "0";
            for (int i = 0; i < el.ChildNodes.Count; i++)
            {
                // An empty Expire element makes DateTime.Parse throw and abandons the whole node,
                // while an empty MakeDate is skipped by its own check. IsTag and IsContainer
                // become "1" only for the exact text "true". The Area_Code element fills
                // Store_Area.
                if (el.ChildNodes[i].Name == "Material_Serial") ret.Material_Serial = el.ChildNodes[i].InnerText;
                else if (el.ChildNodes[i].Name == "Material_Code") ret.Material_Code = el.ChildNodes[i].InnerText;
                else if (el.ChildNodes[i].Name == "Material_Name") ret.Material_Name = el.ChildNodes[i].InnerText;
                else if (el.ChildNodes[i].Name == "Position_Name") ret.Position_Name = el.ChildNodes[i].InnerText;
                else if (el.ChildNodes[i].Name == "Material_Batch") ret.Material_Batch = el.ChildNodes[i].InnerText;
                else if (el.ChildNodes[i].Name == "Expire") ret.Expire = DateTime.Parse(el.ChildNodes[i].InnerText).ToString("yyyy-MM-dd");

                else if (el.ChildNodes[i].Name == "MState") ret.MState = el.ChildNodes[i].InnerText;
                else if (el.ChildNodes[i].Name == "Supplier_Code") ret.Supplier_Code = el.ChildNodes[i].InnerText;
                else if (el.ChildNodes[i].Name == "Supplier_Name") ret.Supplier_Name = el.ChildNodes[i].InnerText;
                else if (el.ChildNodes[i].Name == "Terminal_Code") ret.Terminal_Code = el.ChildNodes[i].InnerText;
                else if (el.ChildNodes[i].Name == "Terminal_Name") ret.Terminal_Name = el.ChildNodes[i].InnerText;
                else if (el.ChildNodes[i].Name == "Area_Code") ret.Store_Area = el.ChildNodes[i].InnerText;
                else if (el.ChildNodes[i].Name == "Weight_Time") ret.Weight_Time = el.ChildNodes[i].InnerText;
                else if (el.ChildNodes[i].Name == "Bal_Weight" || el.ChildNodes[i].Name == "Tra_Weight")
                    ret.Bal_Weight = (weight_info_m.ChangeDataToD(ret.Bal_Weight) + weight_info_m.ChangeDataToD(el.ChildNodes[i].InnerText)).ToString();
                else if (el.ChildNodes[i].Name == "Tare_Weight") ret.Tare_Weight = el.ChildNodes[i].InnerText;
                else if (el.ChildNodes[i].Name == "Tag_Weight") ret.Tag_Weight = el.ChildNodes[i].InnerText;
                else if (el.ChildNodes[i].Name == "MUnit") ret.MUnit = el.ChildNodes[i].InnerText;
                else if (el.ChildNodes[i].Name == "IsTag") ret.Tag_Flag = el.ChildNodes[i].InnerText == "true" ? "1" : "0";
                else if (el.ChildNodes[i].Name == "Inspect_Code") ret.Inspect_Code = el.ChildNodes[i].InnerText;
                else if (el.ChildNodes[i].Name == "MLevel") ret.MLevel = el.ChildNodes[i].InnerText;
                else if (el.ChildNodes[i].Name == "Qty") ret.Qty = el.ChildNodes[i].InnerText;
                else if (el.ChildNodes[i].Name == "Ori_Qty") ret.Ori_Qty = el.ChildNodes[i].InnerText;
                else if (el.ChildNodes[i].Name == "BagType") ret.BagType = el.ChildNodes[i].InnerText;
                else if (el.ChildNodes[i].Name == "BagCount") ret.BagCount = el.ChildNodes[i].InnerText;
                else if (el.ChildNodes[i].Name == "MakeDate" && !string.IsNullOrEmpty(el.ChildNodes[i].InnerText)) ret.MakeDate = DateTime.Parse(el.ChildNodes[i].InnerText).ToString("yyyy-MM-dd");
                else if (el.ChildNodes[i].Name == "Container_Code") ret.Container_Code = el.ChildNodes[i].InnerText;
                else if (el.ChildNodes[i].Name == "AssUseRate") ret.AssUseRate = weight_info_m.ChangeDataToD(el.ChildNodes[i].InnerText);
                else if (el.ChildNodes[i].Name == "IsContainer") ret.IsContainer = el.ChildNodes[i].InnerText == "true" ? "1" : "0";
                else if (el.ChildNodes[i].Name == "CBCount") ret.CBCount = el.ChildNodes[i].InnerText;
                else if (el.ChildNodes[i].Name == "BInfo1") ret.BInfo1 = el.ChildNodes[i].InnerText;
                else if (el.ChildNodes[i].Name == "BInfo2") ret.BInfo2 = el.ChildNodes[i].InnerText;
                else if (el.ChildNodes[i].Name == "BInfo3") ret.BInfo3 = el.ChildNodes[i].InnerText;
                else if (el.ChildNodes[i].Name == "BInfo4") ret.BInfo4 = el.ChildNodes[i].InnerText;
                else if (el.ChildNodes[i].Name == "BInfo5") ret.BInfo5 = el.ChildNodes[i].InnerText;
            }
            return ret;
        }

        /// <summary>
        /// Builds a MaterialInventory from one row of a table filled by the public Load. Returns
        /// null when the table does not have exactly FIELD_COUNT columns or row is past the end.
        /// Each cell is first copied into the positional info array. The named fields are then set
        /// again from their fixed query_str indices, and the dates are reformatted.
        /// </summary>
        public static MaterialInventory Get(DataTable Table, int row)
        {
            MaterialInventory info = null;
            try
            {
                // The test does not reject a negative row. That throws at the first Rows[row]
                // access inside the loop, after info exists, so the caller gets an info with
                // nothing copied.
                if (Table.Columns.Count == FIELD_COUNT && row < Table.Rows.Count)
                {
                    info = new MaterialInventory();
                    for (int i = 0; i < FIELD_COUNT; i++)
                    {
                        // Stops early when the info array is shorter than FIELD_COUNT; the
                        // explicit assignments below still cover the fields they name.
                        if (info.info.Length <= i)
                            break;

                        info.info[i] = Table.Rows[row][i].ToString();
                    }
                    // Indices follow query_str: 17 Terminal_IP, 18 Terminal_Name, 21 C_User, 23
                    // Remark, 25 Tag_Flag, 26 Upload, 27 IO_Flag. The rest of this block continues
                    // the same mapping up to 32 for date_bill.
                    info.Terminal_IP = Table.Rows[row][17].ToString();
                    info.Terminal_Name = Table.Rows[row][18].ToString();
                    info.C_User = Table.Rows[row][21].ToString();
                    info.Remark = Table.Rows[row][23].ToString();
                    info.Tag_Flag = Table.Rows[row][25].ToString();
                    info.Upload = Table.Rows[row][26].ToString();
                    info.IO_Flag = Table.Rows[row][27].ToString();
                    // BInfo1 to BInfo5 have no local columns, so they are reset to empty strings.
                    // Upload then takes its source label from this empty BInfo5.
                    info.BInfo1 = info.BInfo2 = info.BInfo3 = info.BInfo4 = info.BInfo5 = "";
                    info.id_supp = Table.Rows[row][13].ToString();
                    info.var_supp = Table.Rows[row][14].ToString();
                    info.Supplier_Code = Table.Rows[row][15].ToString();
                    info.Supplier_Name = Table.Rows[row][16].ToString();
                    info.W_User = Table.Rows[row][20].ToString();
                    info.var_store = Table.Rows[row][29].ToString();
                    info.act_unit = Table.Rows[row][30].ToString();
                    // Expire and Produce_Time are reduced to "yyyy-MM-dd". A NULL cell arrives as
                    // an empty string and makes DateTime.Parse throw. The catch logs it, and the
                    // caller gets info with the fields assigned up to that point.
                    info.Expire = DateTime.Parse(info.Expire).ToString("yyyy-MM-dd");
                    info.Produce_Time = DateTime.Parse(Table.Rows[row][28].ToString()).ToString("yyyy-MM-dd");
                    info.var_bill = Table.Rows[row][31].ToString() == null ? "" : Table.Rows[row][31].ToString(); 
                    // date_bill keeps the full "yyyy-MM-dd HH:mm:ss" form; an empty cell reaches
                    // DateTime.Parse and throws like the dates above.
                    info.date_bill = Table.Rows[row][32].ToString() == null ? "" :  DateTime.Parse(Table.Rows[row][32].ToString()).ToString("yyyy-MM-dd HH:mm:ss");
                    info.Store_Area = Table.Rows[row][24].ToString();
                    info.Weight_Time = Table.Rows[row][22].ToString();
                    info.Scale_Code = Table.Rows[row][19].ToString();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("material_inventory.Get", ex.Message);
            }
            return info;
        }

        /// <summary>
        /// XML-service lookup by weighing serial, sent with an empty Material_Serial. Returns the
        /// state of the first data node, or null when there is none. A reply other than success
        /// also returns null, with database.ErrorMessage set.
        /// </summary>
        public static MaterialInventoryState Get(string weight_serial)
        {
            MaterialInventoryState ret = null;
            try
            {
                Hashtable param = new Hashtable();
                param["Material_Serial"] = "";
                param["Weight_Serial"] = weight_serial;
                param["Terminal_Code"] = database.TerminalCode;

                XmlDocument xml = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(),
                                        "GetMaterialInventoryState.xml", param);
                if (!xml.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                {
                    database.ErrorMessage = xml.DocumentElement.ChildNodes[2].InnerText;
                    return ret;
                }

                XmlNodeList Nodes = xml.DocumentElement.ChildNodes[1].ChildNodes;

                if (Nodes.Count > 0)
                {
                    ret = GetState(Nodes[0]);
                }

            }
            catch (Exception ex)
            {
                Log.WriteLog("material_inventory.GetState", ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Lists the cycle-check bill numbers for this terminal. A reply other than success, or an
        /// exception, gives an empty list, and unlike the other XML calls no ErrorMessage is set.
        /// </summary>
        public static ArrayList GetCycleCheck()
        {
            ArrayList array = new ArrayList();
            try
            {
                Hashtable param = new Hashtable();
                param.Add("Terminal_Code", database.TerminalCode);

                XmlDocument xml = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(),
                                        "GetMTWMaterial_Inventory_CycleCheck_BLL.xml", param);

                if (xml.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                {
                    XmlNodeList Nodes = xml.DocumentElement.ChildNodes[1].ChildNodes;

                    foreach (XmlNode Node in Nodes)
                    {
                        // Every child named CCHBillNo is added, so a node holding several
                        // contributes all of them in order.
                        for (int i = 0; i < Node.ChildNodes.Count; i++)
                        {
                            if (Node.ChildNodes[i].Name == "CCHBillNo") array.Add(Node.ChildNodes[i].InnerText);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("material_inventory.GetCycleCheck", ex.Message);
            }
            return array;
        }

        /// <summary>
        /// Records one serial against a cycle-check bill. Returns true only when the reply status
        /// is "success", and false for any other status or an exception, so a rejection and a
        /// transport error look the same.
        /// </summary>
        public static Boolean InsertCycleCheck(string CCHBillNo, string Material_Serial)
        {
            try
            {
                Hashtable param = new Hashtable();
                param.Add("CCHBillNo", CCHBillNo);
                param.Add("Material_Serial", Material_Serial);
                param.Add("Terminal_Code", database.TerminalCode);

                XmlDocument xml = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(), 
                                                        "AddCycleCheck.xml", param);

                if (xml.DocumentElement.ChildNodes[0].InnerText.Equals("success")) return true;
            }
            catch (Exception ex)
            {
                Log.WriteLog("material_inventory.InsertCycleCheck", ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Confirms a cycle-check bill, with the same true and false rule as InsertCycleCheck.
        /// </summary>
        public static Boolean ConfirmCycleCheck(string CCHBillNo)
        {
            try
            {
                Hashtable param = new Hashtable();
                param.Add("CCHBillNo", CCHBillNo);
                param.Add("Terminal_Code", database.TerminalCode);

                XmlDocument xml = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(),
                                                        "SetCycleCheckConfirm.xml", param);

                if (xml.DocumentElement.ChildNodes[0].InnerText.Equals("success")) return true;
            }
            catch (Exception ex)
            {
                Log.WriteLog("material_inventory.ConfirmCycleCheck", ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Requisition heads: a null task id sends GetBill down its "o11_qry" path, which fills
        /// only Task_ID on each bill.
        /// </summary>
        public static List<MaterialBill> GetBillHead()
        {
            return GetBill(null);
        }

        /// <summary>
        /// XML-service form of GetBill. Without a task id it lists bill heads and leaves Status
        /// unset; with one it fills detail lines and computes a Status for each. The data nodes are
        /// found by namespace-qualified path to Return/Data, not by child position.
        /// </summary>
        public static List<MaterialBill> GetBill_old(string task_id)
        {
            List<MaterialBill> ret = new List<MaterialBill>();

            try
            {
                Hashtable param = new Hashtable();
                if (!string.IsNullOrEmpty(task_id))
                    param["BLLNo"] = task_id;

                param["Terminal_Code"] = database.TerminalCode;

                XmlDocument xml = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(),
                                        "GetMaterialBill.xml", param);

                if (!xml.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                {
                    database.ErrorMessage = xml.DocumentElement.ChildNodes[2].InnerText;
                    return ret;
                }

                XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(xml.NameTable);
                xmlnsManager.AddNamespace("ns", "http://www.torvitor.cn");
                XmlNodeList Nodes = xml.SelectSingleNode("/ns:Return/ns:Data", xmlnsManager).ChildNodes;

                foreach (XmlNode Node in Nodes)
                {
                    MaterialBill bill = new MaterialBill();
                    for (int i = 0; i < Node.ChildNodes.Count; i++)
                    {
                        if (Node.ChildNodes[i].Name == "Eid") bill.BillDetailEid = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "BLLNo") bill.Task_ID = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Material_Code") bill.Material_Code = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Material_Name") bill.Material_Name = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Position_Name") bill.Position_Name = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "MR_Weight") bill.MR_Weight = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Out_Weight") bill.Out_Weight = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Need_Weight") bill.Need_Weight = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Use_Weight") bill.Use_Weight = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Back_Weight") bill.Back_Weight = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Bal_Weight") bill.Bal_Weight = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "MUnit") bill.MUnit = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Material_Serial") bill.Material_Serial = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Material_Batch") bill.Material_Batch = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Warehouse_Code") bill.Warehouse_Code = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Warehouse_Name") bill.Warehouse_Name = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Terminal_Code") bill.Terminal_Code = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Terminal_Name") bill.Terminal_Name = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Area_Code") bill.SArea = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "MLevel") bill.MLevel = Node.ChildNodes[i].InnerText;
                        // An empty AutoOut element counts as false. Any other text goes to
                        // Boolean.Parse, which accepts only true or false in any letter case and
                        // throws otherwise.
                        if (Node.ChildNodes[i].Name == "AutoOut")
                        {
                            if (string.IsNullOrEmpty(Node.ChildNodes[i].InnerText))
                                bill.AutoOut = false;
                            else
                                bill.AutoOut = Boolean.Parse(Node.ChildNodes[i].InnerText);
                        }
                        if (Node.ChildNodes[i].Name == "Qty") bill.Qty = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Out_Qty") bill.Out_Qty = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Back_Qty") bill.Back_Qty = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Bal_Qty") bill.Bal_Qty = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Suppliers") bill.Suppliers = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "BagType") bill.BagType = Node.ChildNodes[i].InnerText; /* BagType : 参数表-材料袋原标志*/

                    }

                    // Status is computed only for detail lines. A missing MUnit defaults to "1",
                    // and missing issued amounts default to "0".
                    if (!string.IsNullOrEmpty(task_id))
                    {
                        if (string.IsNullOrEmpty(bill.MUnit)) bill.MUnit = "1";
                        if (string.IsNullOrEmpty(bill.Out_Qty)) bill.Out_Qty = "0";
                        if (string.IsNullOrEmpty(bill.Out_Weight)) bill.Out_Weight = "0";

                        // A line is complete ("1") in two cases: a weight is planned and the
                        // issued weight has reached it, or no weight is planned and the issued
                        // count has reached the planned count. Need_Weight 50 with Out_Weight 50
                        // gives "1"; Need_Weight 0, Qty 4 and Out_Qty 3 give "0". Need_Weight goes
                        // through Double.Parse unguarded, so a line without it throws and the list
                        // ends with the lines already added.
                        if ((Double.Parse(bill.Need_Weight) > 0 && weight_info_m.ChangeDataToD(bill.Out_Weight) >= weight_info_m.ChangeDataToD(bill.Need_Weight))
                            || (Double.Parse(bill.Need_Weight) == 0 && weight_info_m.ChangeDataToD(bill.Out_Qty) >= weight_info_m.ChangeDataToD(bill.Qty)))
                            bill.Status = "1";
                        else
                            bill.Status = "0";
                    }

                    ret.Add(bill);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("material_inventory.GetBill", ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Loads production receipt lines from "i111_qry" in the current warehouse. With a batch,
        /// each line gets material, weight and count fields, a fixed production-receipt label in
        /// BInfo5, and a Status. With an empty or null batch the same query is sent with an empty
        /// batch and only each line's id is kept.
        /// </summary>
        public static List<MaterialInBill> SemiBill(string batch)
        {
            List<MaterialInBill> ret = new List<MaterialInBill>();
            try {
                if (!string.IsNullOrEmpty(batch)) {
                    string body = string.Format("id_qry={0}&var_mac={1}&var_batch={2}&id_wh={3}", "i111_qry", database.TerminalCode, batch, InitGlobalVars.InitCommonVars.g_CurrentTerminal.wh);
                    string json = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", body);
                    var r = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(json);
                    foreach (JToken i in (r.data as JArray)) {
                        MaterialInBill bill = new MaterialInBill();
                        bill.BTag_Weight = i["i111_dec_p_w"] == null ? "" : i["i111_dec_p_w"].ToString();
                        bill.BTare_Weight = i["i111_dec_p_t"] == null ? "" : i["i111_dec_p_t"].ToString();
                        bill.BagQty = i["i111_dec_qty"] == null ? "" : i["i111_dec_qty"].ToString();
                        bill.BillDetailEid = i["i111_id"] == null ? "" : i["i111_id"].ToString();
                        bill.Expire = i["i111_date_valid"] == null ? "" : i["i111_date_valid"].ToString();
                        bill.MIOBillNo = i["i11_bill_no"] == null ? "" : i["i11_bill_no"].ToString();
                        bill.InStockType = i["InStockType"] == null ? "" : i["InStockType"].ToString();
                        bill.In_Weight = i["i111_dec_all_w"] == null ? "" : i["i111_dec_all_w"].ToString();
                        // i111_id_unit is read without a null check; "g" gives MUnit "0", anything
                        // else "1".
                        bill.MUnit = i["i111_id_unit"].ToString() == "g" ? "0" : "1";
                        bill.MakeDate = i["i111_date_prod"] == null ? "" : i["i111_date_prod"].ToString();
                        bill.Material_Batch = i["i111_var_batch"] == null ? "" : i["i111_var_batch"].ToString();
                        bill.Material_Code = i["i111_id_item"] == null ? "" : i["i111_id_item"].ToString();
                        bill.Material_Name = i["c102_var_item"] == null ? "" : i["c102_var_item"].ToString();
                        bill.Position_Name = i["i111_id_item"] == null ? "" : i["i111_id_item"].ToString();
                        bill.Rec_Qty = i["i111_dec_deal"] == null ? "0" : i["i111_dec_deal"].ToString();
                        bill.Rec_Weight = i["i111_dec_deal_w"] == null ? "0" : i["i111_dec_deal_w"].ToString();
                        bill.SamplingRate = i["c102_flag_check_rate"] == null ? "0" : i["c102_flag_check_rate"].ToString();
                        bill.ValidDays = i["i111_int_days"] == null ? "" : i["i111_int_days"].ToString();
                        bill.Supplier_Code = "";
                        bill.Supplier_Name = "";
                        bill.TrxDate = i["i11_date_create"] == null ? "" : i["i11_date_create"].ToString();
                        bill.BInfo2 = "";
                        bill.Flag_count = i["c102_flag_count"] == null ? "N" : i["c102_flag_count"].ToString();
                        bill.var_store = i["c102_var_store"] == null ? "" : i["c102_var_store"].ToString();
                        bill.BInfo5 = "生产入库";
                        if (bill.BInfo5 == "生产入库") {
                            bill.BInfo1 = i["i111_var_batch_prod"] == null ? "" : i["i111_var_batch_prod"].ToString();//生产批次作为反写单据号
                        }
                        bill.BagType = i["c102_id_pack"] == null ? "" : i["c102_id_pack"].ToString();
                        // This second assignment replaces the value just read from
                        // i111_var_batch_prod, so when p111_var_batch_prod is absent BInfo1 ends
                        // empty.
                        bill.BInfo1 = i["p111_var_batch_prod"] == null ? "" : i["p111_var_batch_prod"].ToString();
                        if (string.IsNullOrEmpty(bill.Rec_Qty)) {
                            bill.Rec_Qty = "0";
                        }

                        if (string.IsNullOrEmpty(bill.Rec_Weight)) {
                            bill.Rec_Weight = "0";
                        }
                        // Same completion rule as the requisition lines. The planned weight
                        // In_Weight is compared with the received weight, or, when no weight is
                        // planned, BagQty with the received count. A missing In_Weight leaves an
                        // empty string that fails Double.Parse and ends the list early.
                        if ((Double.Parse(bill.In_Weight) > 0 && weight_info_m.ChangeDataToD(bill.Rec_Weight) >= weight_info_m.ChangeDataToD(bill.In_Weight))
                            || (Double.Parse(bill.In_Weight) == 0 && weight_info_m.ChangeDataToD(bill.Rec_Qty) >= weight_info_m.ChangeDataToD(bill.BagQty)))
                            bill.Status = "1";
                        else
                            bill.Status = "0";
                        bill.patterns = i["c102_var_patterns"] == null ? "" : i["c102_var_patterns"].ToString();
                        bill.id_supp = "";
                        bill.var_supp = "";
                        ret.Add(bill);
                    }
                }
                else {
                    // Without a batch, each line keeps only its id and empty supplier fields.
                    string body = string.Format("id_qry={0}&var_mac={1}&var_batch={2}&id_wh={3}", "i111_qry", database.TerminalCode, batch, InitGlobalVars.InitCommonVars.g_CurrentTerminal.wh);
                    string json = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", body);
                    var r = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(json);
                    foreach (JToken i in (r.data as JArray)) {
                        MaterialInBill bill = new MaterialInBill();
                        bill.BillDetailEid = i["i111_id"] == null ? "" : i["i111_id"].ToString();
                        bill.id_supp = "";
                        bill.var_supp = "";
                        ret.Add(bill);
                    }
                }
            }
            catch (Exception ex) {
                Log.WriteLog("material_inventory.SemiBill", ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Requisition bills from the query interface. With no task id, "o11_qry" lists the heads
        /// for this terminal and warehouse, each bill holding only Task_ID. With one, "o112_qry"
        /// returns its lines with planned and actual weights, counts, pack type, supplier and a
        /// Status.
        /// </summary>
        public static List<MaterialBill> GetBill(string task_id)
        {
            List<MaterialBill> ret = new List<MaterialBill>();
            try {
                Hashtable param = new Hashtable();
                if (!string.IsNullOrEmpty(task_id))
                    param["BLLNo"] = task_id;
                if (string.IsNullOrEmpty(task_id)) {
                    param["Terminal_Code"] = database.TerminalCode;
                    string body = string.Format("id_qry={0}&var_mac={1}&id_wh={2}",
                                        "o11_qry", database.TerminalCode, InitGlobalVars.InitCommonVars.g_CurrentTerminal.wh);
                    string json = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", body);
                    var r = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(json);
                    // Heads carry only the bill number; all other MaterialBill fields keep their
                    // initial values.
                    foreach (JToken i in (r.data as JArray)) {
                        MaterialBill bill = new MaterialBill();
                        bill.Task_ID = i["o11_bill_no"] == null ? "" : i["o11_bill_no"].ToString();
                        ret.Add(bill);
                    }
                }
                else {
                    param["Terminal_Code"] = database.TerminalCode;
                    string body = string.Format("id_qry={0}&var_mac={1}&bill_no={2}",
                                        "o112_qry", database.TerminalCode, task_id);
                    string json = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", body);
                    var r = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(json);
                    foreach (JToken i in (r.data as JArray)) {
                        MaterialBill bill = new MaterialBill();
                        bill.BillDetailEid = i["o112_id"] == null ? "" : i["o112_id"].ToString();
                        bill.Task_ID = i["o11_bill_no"] == null ? "" : i["o11_bill_no"].ToString();
                        bill.Material_Code = i["o112_id_item"] == null ? "" : i["o112_id_item"].ToString();
                        bill.Material_Name = i["o112_var_item"] == null ? "" : i["o112_var_item"].ToString();
                        bill.Position_Name = i["o112_id_item"] == null ? "" : i["o112_id_item"].ToString();
                        bill.MR_Weight = i["o112_dec_weight_plan"] == null ? "0" : i["o112_dec_weight_plan"].ToString();
                        bill.Out_Weight = i["o112_dec_weight_act"] == null ? "0" : i["o112_dec_weight_act"].ToString();
                        bill.Need_Weight = i["o112_dec_weight_plan"] == null ? "0" : i["o112_dec_weight_plan"].ToString();
                        bill.Use_Weight = i["o112_dec_weight_use"] == null ? "" : i["o112_dec_weight_use"].ToString();
                        bill.Back_Weight = i["o112_dec_weight_back"] == null ? "0" : i["o112_dec_weight_back"].ToString();
                        // o112_id_unit is read without a null check; "g" maps to MUnit "0",
                        // anything else to "1".
                        bill.MUnit = i["o112_id_unit"].ToString() == "g" ? "0" : "1";
                        bill.Material_Serial = "";
                        bill.cata = i["o112_var_cata"] == null ? "" : i["o112_var_cata"].ToString();
                        bill.Material_Batch = i["o112_var_batch"] == null ? "" : i["o112_var_batch"].ToString();
                        bill.Warehouse_Code = "";
                        bill.Warehouse_Name = "";
                        bill.Terminal_Code = "";
                        bill.Terminal_Name = "";
                        bill.SArea = "";
                        bill.MLevel = "";
                        // AutoOut is true only when o112_flag_auto_out is exactly "Y"; a missing
                        // flag or any other text gives false.
                        bill.AutoOut = (i["o112_flag_auto_out"] == null ? 0 : i["o112_flag_auto_out"].ToString().Equals("Y") ? 1 : 0) == 1 ? true : false;
                        bill.Qty = i["o112_dec_qty_plan"] == null ? "0" : i["o112_dec_qty_plan"].ToString();
                        bill.Out_Qty = i["o112_dec_qty_act"] == null ? "" : i["o112_dec_qty_act"].ToString();
                        bill.Back_Qty = "0";
                        bill.Bal_Qty = "0";
                        bill.Suppliers = i["o112_id_supp"] == null ? "" : i["o112_id_supp"].ToString();
                        bill.BagType = i["o112_id_pack"] == null ? "" : i["o112_id_pack"].ToString();
                        // Every line from this query is labelled with the Chinese text for a
                        // requisition.
                        bill.FlagType = "领料单";

                        // Empty issued amounts from the server default to "0" so the Status test
                        // can compare them.
                        if (string.IsNullOrEmpty(bill.Out_Qty)) bill.Out_Qty = "0";
                        if (string.IsNullOrEmpty(bill.Out_Weight)) bill.Out_Weight = "0";

                        // Same rule as GetBill_old: the planned weight decides when it is
                        // positive, otherwise the planned count. MR_Weight and Need_Weight hold
                        // the same planned weight.
                        if ((Double.Parse(bill.Need_Weight) > 0 && weight_info_m.ChangeDataToD(bill.Out_Weight) >= weight_info_m.ChangeDataToD(bill.Need_Weight))
                            || (Double.Parse(bill.Need_Weight) == 0 && weight_info_m.ChangeDataToD(bill.Out_Qty) >= weight_info_m.ChangeDataToD(bill.Qty)))
                            bill.Status = "1";
                        else
                            bill.Status = "0";
                        ret.Add(bill);
                    }
                }
            }
            catch (Exception ex) {
                Log.WriteLog("material_inventory.GetBill", ex.Message);
            }

            return ret;
        }

        /// <summary>
        /// Recommends stock for issuing. "batch_recom" is asked for material_code, an optional
        /// supplier and the catalogue in the current warehouse. Each returned row becomes a
        /// MaterialBill holding only its serial and batch, in the order the server sends them. A
        /// null or empty supplier is sent as an empty id_sup.
        /// </summary>
        public static ArrayList GetBill(string task_id, string material_code, string suppliers, string cata = "")
        {
            ArrayList ret = new ArrayList();
            try {
                string material = material_code;
                string sup = "";
                if (!string.IsNullOrEmpty(suppliers))
                    sup = suppliers;

                string body = string.Format("id_qry={0}&var_mac={1}&id_item={2}&id_sup={3}&id_wh={4}&cata={5}",
                                    "batch_recom", database.TerminalCode, material, sup, InitGlobalVars.InitCommonVars.g_CurrentTerminal.wh, cata);
                string json = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", body);
                var r = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(json);
                foreach (JToken i in (r.data as JArray)) {
                    MaterialBill bill = new MaterialBill();
                    bill.Material_Serial = i["i21_var_serial"] == null ? "" : i["i21_var_serial"].ToString();
                    bill.Material_Batch = i["i21_var_batch"] == null ? "" : i["i21_var_batch"].ToString();
                    ret.Add(bill);
                }
            }
            catch (Exception ex) {
                Log.WriteLog("material_inventory.GetBill", ex.Message);
            }

            return ret;
        }
        /// <summary>
        /// XML-service form of the recommendation. It sends task id, material code and, when given,
        /// suppliers. Each data node becomes a MaterialBill with plan and location fields but no
        /// Status. A reply other than success stores the error text and returns an empty list.
        /// </summary>
        public static ArrayList GetBill_old(string task_id, string material_code, string suppliers)
        {
            ArrayList ret = new ArrayList();
            try
            {
                Hashtable param = new Hashtable();
                param["BLLNo"] = task_id;
                param["Material_Code"] = material_code;
                param["Terminal_Code"] = database.TerminalCode;
                if (!string.IsNullOrEmpty(suppliers))
                    param["Suppliers"] = suppliers;

                XmlDocument xml = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(),
                                        "GetMaterialBill.xml", param);

                if (!xml.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                {
                    database.ErrorMessage = xml.DocumentElement.ChildNodes[2].InnerText;
                    return ret;
                }

                XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(xml.NameTable);
                xmlnsManager.AddNamespace("ns", "http://www.torvitor.cn");
                XmlNodeList Nodes = xml.SelectSingleNode("/ns:Return/ns:Data", xmlnsManager).ChildNodes;

                foreach (XmlNode Node in Nodes)
                {
                    MaterialBill bill = new MaterialBill();
                    for (int i = 0; i < Node.ChildNodes.Count; i++)
                    {
                        if (Node.ChildNodes[i].Name == "Task_ID") bill.Task_ID = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Material_Code") bill.Material_Code = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Material_Name") bill.Material_Name = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Position_Name") bill.Position_Name = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "MR_Weight") bill.MR_Weight = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Out_Weight") bill.Out_Weight = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Need_Weight") bill.Need_Weight = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Material_Serial") bill.Material_Serial = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Material_Batch") bill.Material_Batch = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Warehouse_Code") bill.Terminal_Code = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Warehouse_Name") bill.Terminal_Name = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Area_Code") bill.SArea = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "MLevel") bill.MLevel = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "AutoOut") 
                        { 
                            if (string.IsNullOrEmpty(Node.ChildNodes[i].InnerText)) 
                                bill.AutoOut = false; 
                            else 
                                bill.AutoOut = Boolean.Parse(Node.ChildNodes[i].InnerText); 
                        }
                        if (Node.ChildNodes[i].Name == "Qty") bill.Qty = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Suppliers") bill.Suppliers = Node.ChildNodes[i].InnerText;

                    }

                    ret.Add(bill);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("material_inventory.GetBill", ex.Message);
            }

            return ret;
        }

        /// <summary>
        /// Receipt heads: a null bill number sends GetMaterialInBill down its "p11_qry" path.
        /// </summary>
        public static List<MaterialInBill> GetMaterialInHead()
        {
            return GetMaterialInBill(null);
        }

        /// <summary>
        /// Purchase receipt bills. With a bill number, "p111_qry" returns its lines in the current
        /// warehouse with material, supplier, weights, counts, dates, quality flag, location and a
        /// Status. Without one, "p11_qry" returns heads holding bill number, suppliers and creation
        /// date. An exception is logged and the bills mapped so far are returned.
        /// </summary>
        public static List<MaterialInBill> GetMaterialInBill(string MIOBillNo)
        {
            List<MaterialInBill> ret = new List<MaterialInBill>();
            try {
                Hashtable param = new Hashtable();
                if (!string.IsNullOrEmpty(MIOBillNo)) {

                    param["MIOBillNo"] = MIOBillNo;
                    param["Terminal_Code"] = "192.168.0.1";
                    string body = string.Format("id_qry={0}&var_mac={1}&bill_no={2}&id_wh={3}",
                                        "p111_qry", database.TerminalCode, MIOBillNo, InitGlobalVars.InitCommonVars.g_CurrentTerminal.wh);
                    string json = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", body);
                    var r = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(json);
                    foreach (JToken i in (r.data as JArray)) {
                        MaterialInBill bill = new MaterialInBill();
                        bill.BTag_Weight = i["p111_dec_p_w"] == null ? "" : i["p111_dec_p_w"].ToString();
                        bill.BTare_Weight = i["p111_dec_p_t"] == null ? "" : i["p111_dec_p_t"].ToString();
                        bill.BagQty = i["p111_dec_qty"] == null ? "" : i["p111_dec_qty"].ToString();
                        bill.BillDetailEid = i["p111_id"] == null ? "" : i["p111_id"].ToString();
                        bill.Expire = i["p111_date_valid"] == null ? "" : i["p111_date_valid"].ToString();
                        bill.InStockType = i["InStockType"] == null ? "" : i["InStockType"].ToString();
                        bill.In_Weight = i["p111_dec_all_w"] == null ? "" : i["p111_dec_all_w"].ToString();
                        bill.MIOBillNo = MIOBillNo;
                        // p111_id_unit is read without a null check, so a line missing it throws
                        // here. act_unit keeps the raw unit text.
                        bill.MUnit = task_info.convertUnit(i["p111_id_unit"].ToString()).ToString();
                        bill.act_unit = i["p111_id_unit"] == null ? "kg" : i["p111_id_unit"].ToString();
                        bill.MakeDate = i["p111_date_prod"] == null ? "" : i["p111_date_prod"].ToString();
                        bill.Material_Batch = i["p111_var_batch"] == null ? "" : i["p111_var_batch"].ToString();
                        bill.Material_Code = i["ext_c102_id_item__p111_id_item"] == null ? "" : i["ext_c102_id_item__p111_id_item"].ToString();
                        bill.Material_Name = i["ext_c102_var_item__p111_id_item"] == null ? "" : i["ext_c102_var_item__p111_id_item"].ToString();
                        bill.Position_Name = i["ext_c102_id_item__p111_id_item"] == null ? "" : i["ext_c102_id_item__p111_id_item"].ToString();
                        bill.Rec_Qty = i["p111_dec_deal"] == null ? "0" : i["p111_dec_deal"].ToString();
                        bill.Rec_Weight = i["p111_dec_deal_w"] == null ? "0" : i["p111_dec_deal_w"].ToString();
                        bill.SamplingRate = i["c102_int_check_rate"] == null ? "0" : i["c102_int_check_rate"].ToString();
                        bill.ValidDays = i["p111_int_days"] == null ? "" : i["p111_int_days"].ToString();
                        bill.Supplier_Code = i["ext_c202_id_supp__p111_id_prod"] == null ? "" : i["ext_c202_id_supp__p111_id_prod"].ToString();
                        bill.Supplier_Name = i["ext_c202_var_supp__p111_id_prod"] == null ? "" : i["ext_c202_var_supp__p111_id_prod"].ToString();
                        bill.TrxDate = i["p11_date_create"] == null ? "" : i["p11_date_create"].ToString();
                        bill.BInfo2 = i["p111_var_cata"] == null ? "" : i["p111_var_cata"].ToString();
                        bill.Flag_count = i["c102_flag_count"] == null ? "N" : i["c102_flag_count"].ToString();
                        bill.var_store = i["c102_var_store"] == null ? "" : i["c102_var_store"].ToString();
                        // BInfo5 carries the server's flag_type. BInfo1 is set from
                        // p111_var_batch_prod for production receipts and then again
                        // unconditionally a few lines below, so every line ends with that value.
                        bill.BInfo5 = i["flag_type"] == null ? "" : i["flag_type"].ToString();
                        if (bill.BInfo5 == "生产入库") {
                            bill.BInfo1 = i["p111_var_batch_prod"] == null ? "" : i["p111_var_batch_prod"].ToString();//生产批次作为反写单据号
                        }
                        bill.BagType = i["ext_c102_id_pack__p111_id_item"] == null ? "" : i["ext_c102_id_pack__p111_id_item"].ToString();
                        bill.BInfo1 = i["p111_var_batch_prod"] == null ? "" : i["p111_var_batch_prod"].ToString();
                        if (string.IsNullOrEmpty(bill.Rec_Qty)) {
                            bill.Rec_Qty = "0";
                        }
                        if (string.IsNullOrEmpty(bill.Rec_Weight)) {
                            bill.Rec_Weight = "0";
                        }
                        // Same completion rule as the other bills, except that received weight is
                        // multiplied by 1000 when MUnit is "0" before it is compared with
                        // In_Weight. In_Weight 5000, MUnit "0" and Rec_Weight 5 give 5000 >= 5000,
                        // so Status "1". With MUnit "1" the same numbers give 5 < 5000 and Status
                        // "0".
                        if ((Double.Parse(bill.In_Weight) > 0 && weight_info_m.ChangeDataToD(bill.Rec_Weight) * (bill.MUnit == "0" ? 1000 : 1) >= weight_info_m.ChangeDataToD(bill.In_Weight))
                            || (Double.Parse(bill.In_Weight) == 0 && weight_info_m.ChangeDataToD(bill.Rec_Qty) >= weight_info_m.ChangeDataToD(bill.BagQty)))
                            bill.Status = "1";
                        else
                            bill.Status = "0";
                        bill.patterns = i["c102_var_patterns"] == null ? "" : i["c102_var_patterns"].ToString();
                        bill.id_supp = i["ext_c209_id_supp__p11_id_corr"] == null ? "" : i["ext_c209_id_supp__p11_id_corr"].ToString();
                        bill.var_supp = i["ext_c209_var_supp__p11_id_corr"] == null ? "" : i["ext_c209_var_supp__p11_id_corr"].ToString();
                        // A missing quality flag defaults to "N".
                        bill.flag_quality = i["p111_flag_quality"] == null ? "N" : i["p111_flag_quality"].ToString();
                        bill.SArea = i["p111_id_loc"] == null ? "" : i["p111_id_loc"].ToString();
                        ret.Add(bill);
                    }
                }
                else {
                    param["Terminal_Code"] = database.TerminalCode;
                    string body = string.Format("id_qry={0}&var_mac={1}&id_wh={2}",
                                        "p11_qry", database.TerminalCode, InitGlobalVars.InitCommonVars.g_CurrentTerminal.wh);
                    string json = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", body);
                    var r = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(json);
                    foreach (JToken i in (r.data as JArray)) {
                        MaterialInBill bill = new MaterialInBill();
                        bill.InStockType = i["InStockType"] == null ? "" : i["InStockType"].ToString();
                        bill.MIOBillNo = i["p11_bill_no"] == null ? "" : i["p11_bill_no"].ToString();
                        bill.Supplier_Code = i["ext_c202_id_supp__p111_id_prod"] == null ? "" : i["ext_c202_id_supp__p111_id_prod"].ToString();
                        bill.Supplier_Name = i["ext_c202_var_supp__p111_id_prod"] == null ? "" : i["ext_c202_var_supp__p111_id_prod"].ToString();
                        bill.TrxDate = i["p11_date_create"] == null ? "" : i["p11_date_create"].ToString();
                        bill.id_supp = i["ext_c209_id_supp__p11_id_corr"] == null ? "" : i["ext_c209_id_supp__p11_id_corr"].ToString();
                        bill.var_supp = i["ext_c209_var_supp__p11_id_corr"] == null ? "" : i["ext_c209_var_supp__p11_id_corr"].ToString();
                        ret.Add(bill);
                    }
                }
            }
            catch (Exception ex) {
                Log.WriteLog("material_inventory.GetMaterialInBill", ex.Message);
            }
            return ret;

        }

        /// <summary>
        /// XML-service receipt lookup by task name and batch. Each data node is mapped by element
        /// name, and MakeDate and Expire are reformatted only when non-empty. Missing received
        /// amounts default to "0", and Status uses the same 1000-scaled rule as GetMaterialInBill.
        /// A reply other than success stores the error and returns an empty list.
        /// </summary>
        public static List<MaterialInBill> GetMaterialInBill(string Task_Name, string BatchNo)
        {
            List<MaterialInBill> ret = new List<MaterialInBill>();

            try
            {
                Hashtable param = new Hashtable();
                param["Task_Name"] = Task_Name;
                param["BatchNo"] = BatchNo;
                param["Terminal_Code"] = database.TerminalCode;

                XmlDocument xml = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(),
                                        "GetMTWMaterial_Inventory_In_BLL.xml", param);

                if (!xml.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                {
                    database.ErrorMessage = xml.DocumentElement.ChildNodes[2].InnerText;
                    return ret;
                }

                XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(xml.NameTable);
                xmlnsManager.AddNamespace("ns", "http://www.torvitor.cn");
                XmlNodeList Nodes = xml.SelectSingleNode("/ns:Return/ns:Data", xmlnsManager).ChildNodes;

                foreach (XmlNode Node in Nodes)
                {
                    MaterialInBill bill = new MaterialInBill();
                    for (int i = 0; i < Node.ChildNodes.Count; i++)
                    {
                        if (Node.ChildNodes[i].Name == "Eid") bill.BillDetailEid = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "MIOBillNo") bill.MIOBillNo = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "TrxDate") bill.TrxDate = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Supplier_Code") bill.Supplier_Code = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Supplier_Name") bill.Supplier_Name = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Material_Batch") bill.Material_Batch = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Material_Serial") bill.Material_Serial = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Material_Code") bill.Material_Code = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Material_Name") bill.Material_Name = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Position_Name") bill.Position_Name = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "BTag_Weight") bill.BTag_Weight = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "BTare_Weight") bill.BTare_Weight = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "In_Weight") bill.In_Weight = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "BagType") bill.BagType = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "MUnit") bill.MUnit = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "BagQty") bill.BagQty = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "MakeDate" && !string.IsNullOrEmpty(Node.ChildNodes[i].InnerText)) bill.MakeDate = DateTime.Parse(Node.ChildNodes[i].InnerText).ToString("yyyy-MM-dd");
                        if (Node.ChildNodes[i].Name == "Expire" && !string.IsNullOrEmpty(Node.ChildNodes[i].InnerText)) bill.Expire = DateTime.Parse(Node.ChildNodes[i].InnerText).ToString("yyyy-MM-dd");
                        if (Node.ChildNodes[i].Name == "ValidDays") bill.ValidDays = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "SamplingRate") bill.SamplingRate = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Area_Code") bill.SArea = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "BInfo1") bill.BInfo1 = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "BInfo2") bill.BInfo2 = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "BInfo3") bill.BInfo3 = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "BInfo4") bill.BInfo4 = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "BInfo5") bill.BInfo5 = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "InStockType") bill.InStockType = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Rec_Qty") bill.Rec_Qty = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Rec_Weight") bill.Rec_Weight = Node.ChildNodes[i].InnerText;
                    }

                    if (string.IsNullOrEmpty(bill.Rec_Qty))
                    {
                        bill.Rec_Qty = "0";
                    }

                    if (string.IsNullOrEmpty(bill.Rec_Weight))
                    {
                        bill.Rec_Weight = "0";
                    }

                    // In_Weight goes through Double.Parse, so a node without it throws here and
                    // the list ends with the bills already added.
                    if ((Double.Parse(bill.In_Weight) > 0 && weight_info_m.ChangeDataToD(bill.Rec_Weight) * (bill.MUnit == "0" ? 1000 : 1) >= weight_info_m.ChangeDataToD(bill.In_Weight))
                       || (Double.Parse(bill.In_Weight) == 0 && weight_info_m.ChangeDataToD(bill.Rec_Qty) >= weight_info_m.ChangeDataToD(bill.BagQty)))
                        bill.Status = "1";
                    else
                        bill.Status = "0";

                    ret.Add(bill);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("material_inventory.GetMaterialInBill", ex.Message);
            }

            return ret;

        }

        /// <summary>
        /// Asks the server to close a receipt bill through the "in_complete" query. Returns true
        /// when int_result is 0, and false for any other result or an exception.
        /// </summary>
        public static Boolean CompleteMaterialInBill(string MIOBillNo)
        {
            try
            {
                string body = string.Format("id_qry={0}&var_mac={1}&ids={2}",
                                    "in_complete", database.TerminalCode, MIOBillNo);
                string json = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", body);
                var r = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(json);
                return r.int_result==0;
            }
            catch (Exception ex)
            {
                Log.WriteLog("material_inventory.GetMaterialInBill", ex.Message);
            }

            return false;

        }

        /// <summary>
        /// Issue heads: a null bill number sends GetMaterialOutBill down its "i12_qry" path.
        /// </summary>
        public static List<MaterialOutBill> GetMaterialOutHead()
        {
            return GetMaterialOutBill(null);
        }

        /// <summary>
        /// XML-service form of the issue bill lookup. With a bill number, each line also gets
        /// defaulted received amounts and a Status from planned weight or bag count. MustFEFO is
        /// "1" only for the exact text "true".
        /// </summary>
        public static List<MaterialOutBill> GetMaterialOutBill_old(string MIOBillNo)
        {
            List<MaterialOutBill> ret = new List<MaterialOutBill>();

            try
            {
                Hashtable param = new Hashtable();
                if(!string.IsNullOrEmpty(MIOBillNo))
                    param["MIOBillNo"] = MIOBillNo;
                param["Terminal_Code"] = database.TerminalCode;

                XmlDocument xml = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(),
                                        "GetMTWMaterial_Inventory_Out_BLL.xml", param);

                if (!xml.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                {
                    database.ErrorMessage = xml.DocumentElement.ChildNodes[2].InnerText;
                    return ret;
                }

                XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(xml.NameTable);
                xmlnsManager.AddNamespace("ns", "http://www.torvitor.cn");
                XmlNodeList Nodes = xml.SelectSingleNode("/ns:Return/ns:Data", xmlnsManager).ChildNodes;

                foreach (XmlNode Node in Nodes)
                {
                    MaterialOutBill bill = new MaterialOutBill();
                    for (int i = 0; i < Node.ChildNodes.Count; i++)
                    {
                        if (Node.ChildNodes[i].Name == "Eid") bill.BillDetailEid = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "MIOBillNo") bill.MIOBillNo = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "TrxDate") bill.TrxDate = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Warehouse_Code") bill.Warehouse_Code = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Warehouse_Name") bill.Warehouse_Name = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Material_Code") bill.Material_Code = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Material_Name") bill.Material_Name = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Position_Name") bill.Position_Name = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Out_Weight") bill.Out_Weight = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "BagQty") bill.BagQty = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Rec_Weight") bill.Rec_Weight = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Rec_Qty") bill.Rec_Qty = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "BagType") bill.BagType = Node.ChildNodes[i].InnerText; /* BagType : 参数表-材料袋原标志*/
                        if (Node.ChildNodes[i].Name == "MUnit") bill.MUnit = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Material_Batch") bill.Material_Batch = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "Material_Serial") bill.Material_Serial = Node.ChildNodes[i].InnerText;
                        if (Node.ChildNodes[i].Name == "MustFEFO")
                        {
                            if (Node.ChildNodes[i].InnerText == "true")
                                bill.MustFEFO = "1";
                            else
                                bill.MustFEFO = "0";
                        }
                    }

                    if (!string.IsNullOrEmpty(MIOBillNo))
                    {
                        if (string.IsNullOrEmpty(bill.Rec_Qty))
                        {
                            bill.Rec_Qty = "0";
                        }

                        if (string.IsNullOrEmpty(bill.Rec_Weight))
                        {
                            bill.Rec_Weight = "0";
                        }

                        // Complete when the planned Out_Weight is positive and Rec_Weight has
                        // reached it, or when no weight is planned and Rec_Qty has reached BagQty.
                        // Out_Weight 0, BagQty 3 and Rec_Qty 3 give "1".
                        if ((Double.Parse(bill.Out_Weight) > 0 && weight_info_m.ChangeDataToD(bill.Rec_Weight) >= weight_info_m.ChangeDataToD(bill.Out_Weight))
                            || (Double.Parse(bill.Out_Weight) == 0 && weight_info_m.ChangeDataToD(bill.Rec_Qty) >= weight_info_m.ChangeDataToD(bill.BagQty))
                            ) 
                            bill.Status = "1";
                        else
                            bill.Status = "0";
                    }

                    ret.Add(bill);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("material_inventory.GetMaterialInBill", ex.Message);
            }
            return ret;

        }

        /// <summary>
        /// Issue bills from the query interface. With no bill number, "i12_qry" lists heads for
        /// this terminal and warehouse, each holding only MIOBillNo. With one, "i121_qry" returns
        /// its lines with material, supplier, planned and received weights and counts, FEFO flag,
        /// units and a Status.
        /// </summary>
        public static List<MaterialOutBill> GetMaterialOutBill(string MIOBillNo)
        {
            List<MaterialOutBill> ret = new List<MaterialOutBill>();
            try {
                if (string.IsNullOrEmpty(MIOBillNo)) {
                    string body = string.Format("id_qry={0}&var_mac={1}&id_wh={2}",
                        "i12_qry", database.TerminalCode, InitGlobalVars.InitCommonVars.g_CurrentTerminal.wh);
                    string json = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", body);
                    var r = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(json);
                    foreach (JToken i in (r.data as JArray)) {
                        MaterialOutBill bill = new MaterialOutBill();
                        bill.MIOBillNo = i["i12_bill_no"] == null ? "" : i["i12_bill_no"].ToString();
                        ret.Add(bill);
                    }
                }
                else {
                    string body = string.Format("id_qry={0}&var_mac={1}&bill_no={2}",
                        "i121_qry", database.TerminalCode, MIOBillNo);
                    string json = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", body);
                    var r = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(json);
                    foreach (JToken i in (r.data as JArray)) {
                        MaterialOutBill bill = new MaterialOutBill();
                        bill.BillDetailEid = i["i121_id"] == null ? "" : i["i121_id"].ToString();
                        bill.MIOBillNo = MIOBillNo;
                        bill.TrxDate = i["i12_date_create"] == null ? null : i["i12_date_create"].ToString();
                        bill.Warehouse_Code = i["i12_id_wh"] == null ? "" : i["i12_id_wh"].ToString();
                        bill.Warehouse_Name = i["sel_i12_id_wh"] == null ? "" : i["sel_i12_id_wh"].ToString();
                        bill.Material_Code = i["ext_c102_id_item__i121_id_item"] == null ? "" : i["ext_c102_id_item__i121_id_item"].ToString();
                        bill.Material_Name = i["ext_c102_var_item__i121_id_item"] == null ? "" : i["ext_c102_var_item__i121_id_item"].ToString();
                        bill.Supplier_Code = i["c202_id_supp"] == null ? "" : i["c202_id_supp"].ToString();
                        bill.Supplier_Name = i["c202_var_supp"] == null ? "" : i["c202_var_supp"].ToString();
                        bill.Position_Name = i["ext_c102_id_item__i121_id_item"] == null ? "" : i["ext_c102_id_item__i121_id_item"].ToString();
                        bill.Out_Weight = i["i121_dec_all_w"] == null ? "0" : i["i121_dec_all_w"].ToString();
                        bill.BagQty = i["i121_dec_qty"] == null ? "0" : i["i121_dec_qty"].ToString();
                        bill.Rec_Weight = i["i121_dec_deal_w"] == null ? "0" : i["i121_dec_deal_w"].ToString();
                        bill.Rec_Qty = i["i121_dec_deal"] == null ? "0" : i["i121_dec_deal"].ToString();
                        bill.BagType = i["i12_bill_no"] == null ? "" : i["i12_bill_no"].ToString();
                        bill.FlagType = i["sel_i12_flag_type"] == null ? "" : i["sel_i12_flag_type"].ToString();
                        // i121_id_unit is read without a null check, so a line missing it throws
                        // and the list ends with the lines already added.
                        bill.MUnit = task_info.convertUnit(i["i121_id_unit"].ToString()).ToString();
                        bill.Material_Batch = i["i121_var_batch"] == null ? "" : i["i121_var_batch"].ToString();
                        bill.cata = i["i121_var_cata"] == null ? "" : i["i121_var_cata"].ToString();
                        bill.Material_Serial = "";
                        // i12_flag_fefo is likewise read unchecked; MustFEFO is "1" only for "Y".
                        bill.MustFEFO = i["i12_flag_fefo"].ToString() == "Y" ? "1" : "0";
                        bill.act_unit = i["i121_id_unit"] == null ? "kg" : i["i121_id_unit"].ToString();
                        bill.flag_count = i["c102_flag_count"] == null ? "N" : i["c102_flag_count"].ToString();
                        if (!string.IsNullOrEmpty(MIOBillNo)) {
                            if (string.IsNullOrEmpty(bill.Rec_Qty)) {
                                bill.Rec_Qty = "0";
                            }

                            if (string.IsNullOrEmpty(bill.Rec_Weight)) {
                                bill.Rec_Weight = "0";
                            }

                            // Same weight-then-count completion rule as GetMaterialOutBill_old,
                            // with no unit scaling.
                            if ((Double.Parse(bill.Out_Weight) > 0 && weight_info_m.ChangeDataToD(bill.Rec_Weight) >= weight_info_m.ChangeDataToD(bill.Out_Weight))
                                || (Double.Parse(bill.Out_Weight) == 0 && weight_info_m.ChangeDataToD(bill.Rec_Qty) >= weight_info_m.ChangeDataToD(bill.BagQty))
                                )
                                bill.Status = "1";
                            else
                                bill.Status = "0";
                        }
                        ret.Add(bill);
                    }
                }
            }
            catch (Exception ex) {
                Log.WriteLog("material_inventory.GetBill", ex.Message);
            }

            return ret;
        }

        /// <summary>
        /// Closes an issue bill through the "out_complete" query; returns true only when int_result
        /// is 0.
        /// </summary>
        public static Boolean CompleteMaterialOutBill(string MIOBillNo)
        {
            try
            {
                string body = string.Format("id_qry={0}&var_mac={1}&ids={2}",
                                    "out_complete", database.TerminalCode, MIOBillNo);
                string json = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", body);
                var r = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(json);
                return r.int_result == 0;
            }
            catch (Exception ex)
            {
                Log.WriteLog("material_inventory.GetMaterialInBill", ex.Message);
            }

            return false;

        }

        /// <summary>
        /// Batch numbers held for a material code, read from every Material_Batch element under the
        /// reply's Return/Data/ViewMaterialBatch nodes. A reply other than success stores the error
        /// text and returns an empty list.
        /// </summary>
        public static ArrayList GetMaterialBatch(string material_code)
        {
            ArrayList ret = new ArrayList();

            try
            {
                Hashtable param = new Hashtable();
                param["Material_Code"] = material_code;
                param["Terminal_Code"] = database.TerminalCode;

                XmlDocument xml = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(),
                                        "GetMaterialBatch.xml", param);

                if (!xml.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                {
                    database.ErrorMessage = xml.DocumentElement.ChildNodes[2].InnerText;
                    return ret;
                }

                XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(xml.NameTable);
                xmlnsManager.AddNamespace("ns", "http://www.torvitor.cn");
                XmlNodeList Nodes = xml.SelectNodes("/ns:Return/ns:Data/ns:ViewMaterialBatch/ns:Material_Batch", xmlnsManager);

                foreach (XmlNode Node in Nodes) ret.Add(Node.InnerText);
            }
            catch (Exception ex)
            {
                Log.WriteLog("material_inventory.GetMaterialBatch", ex.Message);
            }
            return ret;
        }


        /// <summary>
        /// Same batch lookup, narrowed by a supplier value sent as Suppliers.
        /// </summary>
        public static ArrayList GetMaterialBatch(string material_code, string supplier)
        {
            ArrayList ret = new ArrayList();

            try
            {
                Hashtable param = new Hashtable();
                param["Material_Code"] = material_code;
                param["Suppliers"] = supplier;
                param["Terminal_Code"] = database.TerminalCode;

                XmlDocument xml = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(),
                                        "GetMaterialBatch.xml", param);

                if (!xml.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                {
                    database.ErrorMessage = xml.DocumentElement.ChildNodes[2].InnerText;
                    return ret;
                }

                XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(xml.NameTable);
                xmlnsManager.AddNamespace("ns", "http://www.torvitor.cn");
                XmlNodeList Nodes = xml.SelectNodes("/ns:Return/ns:Data/ns:ViewMaterialBatch/ns:Material_Batch", xmlnsManager);

                foreach (XmlNode Node in Nodes) ret.Add(Node.InnerText);
            }
            catch (Exception ex)
            {
                Log.WriteLog("material_inventory.GetMaterialBatch", ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Serials held for a material code. From each data node only the first Material_Serial
        /// child is taken, and nodes without one add nothing.
        /// </summary>
        public static List<string> GetMaterialSerial(string material_code)
        {
            List<string> ret = new List<string>();

            try
            {
                Hashtable param = new Hashtable();
                param["Material_Code"] = material_code;
                param["Terminal_Code"] = database.TerminalCode;

                XmlDocument xml = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(),
                                        "GetMaterialSerial.xml", param);

                if (!xml.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                {
                    database.ErrorMessage = xml.DocumentElement.ChildNodes[2].InnerText;
                    return ret;
                }

                XmlNodeList Nodes = xml.DocumentElement.ChildNodes[1].ChildNodes;

                foreach (XmlNode Node in Nodes)
                {
                    for (int i = 0; i < Node.ChildNodes.Count; i++)
                    {
                        if (Node.ChildNodes[i].Name == "Material_Serial")
                        {
                            ret.Add(Node.ChildNodes[i].InnerText);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("material_inventory.GetMaterialSerial", ex.Message);
            }
            return ret;
        }
        
        /// <summary>
        /// Reports whether any local record still has Upload '0'. The reader stops at the first
        /// row, so the answer is true as soon as one exists. A SqlException is logged and yields
        /// false, the same answer as an empty table.
        /// </summary>
        public static Boolean CheckUnupload()
        {
            SqlConnection sqlcon = database.NewSqlConnection();

            Boolean ret = false;

            try
            {
                sqlcon.Open();

                SqlCommand cmd = sqlcon.CreateCommand();
                cmd.CommandText = "select * from Material_Inventory_Trx where Upload = '0'";
                cmd.ExecuteNonQuery();

                SqlDataReader rd = cmd.ExecuteReader();

                while (rd.Read())
                {
                    ret = true;
                    break;
                }

                rd.Close();
            }
            catch (SqlException ex)
            {
                Log.WriteLog("material_inventory.CheckUnupload", ex.Message);
                Log.WriteLog("material_inventory.CheckUnupload", ex.ErrorCode.ToString());
            }
            finally
            {
                sqlcon.Close();
                database.DisposeSqlConnection(sqlcon);
            }

            return ret;
        }

        /// <summary>
        /// Retries every local record still marked Upload '0', in the order the query returns them,
        /// sending each through Upload(info). On acceptance Upload(info) marks the row itself. The
        /// return value is true whatever happens to the individual records.
        /// </summary>
        public static Boolean Upload()
        {
            // Load(string) copies the columns positionally into each record's info array; these
            // records are what Upload(info) then sends.
            ArrayList array = Load("upload = '0'");

            foreach (MaterialInventory info in array)
            {
                if (Upload(info) > 0) Uploaded(info);
            }

            return true;
        }

        /// <summary>
        /// 自动出库物料(MLevel 3)称量后，称量重量从原物料条码上扣减：以称重流水号记一笔分取记录并上传
        /// </summary>
        public static Boolean convertWeightToMaterial(WeightInfo weight)
        {
            MaterialInventory info = new MaterialInventory();
            // Weight_Serial and Material_Serial both take the weighing serial, so Uploaded later
            // finds this row by that value in both columns.
            info.Weight_Serial = info.Material_Serial = weight.weight_serial;
            // M_Serial keeps the serial of the container the weight came from; Upload sends it as
            // the original serial.
            info.M_Serial = weight.material_serial;
            info.Material_Code = weight.material_code;
            info.Material_Name = weight.material_name;
            info.Position_Name = weight.position_name;
            info.Material_Batch = weight.u_material_batch;
            info.Net_Weight = weight.material_weight;
            info.Tare_Weight = weight.material_tare;
            // Gross is net plus tare: material_weight "2.5" and material_tare "0.2" give "2.7".
            info.Gross_Weight = (weight_info_m.ChangeDataToD(weight.material_weight) + weight_info_m.ChangeDataToD(weight.material_tare)).ToString();
            info.MUnit = weight.unit;
            info.act_unit = weight.act_unit;
            info.Expire = weight.expire;
            info.Supplier_Code = weight.code_manufacturer;
            info.Terminal_IP = weight.terminal_ip;
            info.Scale_Code = weight.used_scale;
            info.W_User = weight.w_user;
            info.C_User = weight.c_user;
            info.Weight_Time = weight.weight_time;
            // The task id is stored as Remark, which Upload sends both as the source id and as the
            // remark.
            info.Remark = weight.task_id;
            // With Qty "1", Upload's tag weight equals the whole net weight, for example 2.5 / 1 =
            // 2.5.
            info.Qty = "1";
            info.Tag_Flag = "0";
            // The record starts as pending, so a failed upload leaves it for the batch Upload() to
            // retry.
            info.Upload = "0";
            // IO_Flag "3" is one of the two flags for which Upload sends M_Serial as the original
            // serial.
            info.IO_Flag = "3";
            // BInfo5 becomes the source label sent to the server, as long as BInfo4 stays empty on
            // this new record.
            info.BInfo5 = "称量出库";
            // Insert must succeed first, because a successful Upload marks the row through
            // Uploaded, which needs the local row to exist.
            if (!Insert(info))
                return false;
            // FAIL or TIMEOUT leaves the local row at Upload '0', so the batch Upload() can send
            // it again later.
            return Upload(info) == AccessResult.SUCCESS;
        }
    }
}
