/*
 * Keeps a local SQL Server table of material master data in step with a server and exposes it to
 * the rest of the program, next to plain data holders for stock-in, stock-out, feeding and
 * inventory records. Every material_info method that runs SQL itself opens its own connection from
 * database.NewSqlConnection and releases it in finally through database.DisposeSqlConnection, so
 * calls share no connection state. Server data comes from HttpPost to sys/queryInterface as a
 * RetResult whose int_result must be 0 and whose data is a JSON array. Download() copies that
 * array into the table, while Load_new, Load_pro_material and Download(code) only map it into
 * MaterialInfo objects or a DataTable. SQL methods log and absorb SqlException, and the HTTP
 * readers log and absorb any exception, through Log.WriteLog.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Data;

namespace DataAccess
{
    /// <summary>
    /// All members are static and share only the two strings below, which are never reassigned
    /// here; each SQL method builds and tears down its own connection, so the methods can be called
    /// in any order once the material_info table exists.
    /// </summary>
    public class material_info
    {
        /// <summary>
        /// Column list that Load and Get select, so each reads the same 17 columns by name; a
        /// column added in Create must also be listed here before those readers can index it.
        /// </summary>
        private static string QueryStr = "id,material_code,material_name,position_name,box_weight,box_tare,bag_type,wunit,mlevel,ValidDays,SamplingRate,minfo1,minfo2,minfo3,minfo4,minfo5,remark";
        /// <summary>
        /// Pairs of column name and display caption handed to database.UpdateFieldName once a table
        /// has its columns; it lists every QueryStr column except wunit.
        /// </summary>
        private static string[,] FieldName = new string[,] { {"id","编号"},
																												  {"material_code","物料编码"},
																												  {"material_name","物料名称"},
                                                                                                                  {"position_name","复核编码"},
																												  {"box_weight","整箱净重"},
                                                                                                                  {"box_tare","整箱皮重"},
                                                                                                                  {"mlevel","物料等级"},
                                                                                                                  {"ValidDays","有效天数"}, 
                                                                                                                  {"SamplingRate","重量抽检率"}, 
                                                                                                                  {"bag_type","包装单位"},
																												  {"minfo1","信息1"},
                                                                                                                  {"minfo2","信息2"},
																												  {"minfo3","存放说明"},
                                                                                                                  {"minfo4","信息4"},
																												  {"minfo5","信息5"},
                                                                                                                  {"remark","备注"} };
        /// <summary>
        /// Loads every row whose id is positive; since Create makes id an IDENTITY column starting
        /// at 1, that is in practice the whole table.
        /// </summary>
        public static void Load(ref DataTable Table)
        {
            Load(ref Table, "id>0");
        }

        /// <summary>
        /// Convenience overload that passes true for the flag argument.
        /// </summary>
        public static void Load_pro_material(ref DataTable Table,string bill_no)
        {
            Load_pro_material(ref Table, bill_no,true);
        }

        /// <summary>
        /// Fetches the material lines of a task bill from the server and shows them as a DataTable,
        /// without writing them to the local table. Table is first replaced by a new one with fixed
        /// columns, so on a server error or exception the caller still gets the columns, with no
        /// rows or only the rows added before the failure.
        /// </summary>
        public static void Load_pro_material(ref DataTable Table, string bill_no,bool buerma)
        {
            Table = new DataTable();
            // Columns added by name alone are string columns, and their order must match the
            // object array added per row below; wunit sits between box_tare and ValidDays here,
            // unlike in QueryStr.
            foreach (string column in "id,material_code,material_name,position_name,box_weight,box_tare,wunit,ValidDays,SamplingRate,bag_type,minfo1,minfo2,minfo3,minfo4,minfo5,remark".Split(','))
                Table.Columns.Add(column);
            // Captions are set before the request, so the early return and the catch path still
            // leave a captioned table.
            database.UpdateFieldName(ref Table, FieldName);
            try
            {
                // Form-style body with the query id get_task_process_item, this terminal's code
                // and the bill number; Load_new sends the same request.
                string msg = string.Format("id_qry={0}&var_mac={1}&bill_no={2}", "get_task_process_item", database.TerminalCode, bill_no);
                string res = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", msg);
                WELTADOR.Server.RetResult data_ = Newtonsoft.Json.JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(res);
                // Any nonzero int_result ends here, leaving the table with columns and no rows.
                if (data_.int_result != 0)
                    return ;
                // Row counter written into the id column, so ids run 1, 2, 3 in server order
                // instead of coming from the database.
                int num = 0;
                // data is expected to be a JSON array; if it is not, the as cast yields null, the
                // foreach throws, and the catch below logs it.
                foreach (Newtonsoft.Json.Linq.JToken item in (data_.data as Newtonsoft.Json.Linq.JArray))
                {
                    DataAccess.MaterialInfo m = new DataAccess.MaterialInfo();
                    // Each optional field falls back to an empty string when its key is absent,
                    // because the JToken indexer returns null for a missing property.
                    m.Box_Weight = item["c102_dec_pack_w"] == null ? "" : item["c102_dec_pack_w"].ToString();
                    m.Box_Tare = item["c102_dec_pack_t"] == null ? "" : item["c102_dec_pack_t"].ToString();
                    m.Material_Code = item["c102_id_item"] == null ? "" : item["c102_id_item"].ToString();
                    m.Material_Name = item["c102_var_item"] == null ? "" : item["c102_var_item"].ToString();
                    // Position_Name takes the same item id as Material_Code, so both columns show
                    // the same value.
                    m.Position_Name = item["c102_id_item"] == null ? "" : item["c102_id_item"].ToString();
                    m.ValidDays = item["c102_int_expire"] == null ? "" : item["c102_int_expire"].ToString();

                    m.SamplingRate = item["c102_int_check_rate"] == null ? "" : item["c102_int_check_rate"].ToString();
                    m.BagType = item["c102_id_pack"] == null ? "" : item["c102_id_pack"].ToString();
                    // The unit becomes a flag: "g" gives "0" and anything else, such as "kg",
                    // gives "1". This field has no null check, so an item lacking c102_id_unit
                    // throws and ends the loop through the catch, keeping the rows already added.
                    m.WUnit = item["c102_id_unit"].ToString() == "g" ? "0" : "1";

                    m.MInfo3 = item["c102_var_store"].ToString() == null ? "" : item["c102_var_store"].ToString();

                    // MInfo1 and MInfo2 carry the pr021_id and pr021_id_unit_w fields of the task
                    // line; of the server readers only this method fills them, and they land in
                    // the minfo1 and minfo2 columns.
                    m.MInfo1 = item["pr021_id"].ToString() == null ? "" : item["pr021_id"].ToString();
                    m.MInfo2 = item["pr021_id_unit_w"].ToString() == null ? "kg" : item["pr021_id_unit_w"].ToString();

					num++;
					// Sixteen values in the same order as the columns above, with minfo4, minfo5
					// and remark left empty.
					Table.Rows.Add(new object[] { num, m.Material_Code, m.Material_Name, m.Position_Name, m.Box_Weight, m.Box_Tare, m.WUnit, m.ValidDays, m.SamplingRate, m.BagType, m.MInfo1, m.MInfo2, m.MInfo3, "", "", "" });
                   
                }
            }
            catch (Exception ex) { Log.WriteLog("material_info.Load_new", ex.Message); }
        }

        /// <summary>
        /// filter is appended as SQL text after where, so callers must pass a complete predicate
        /// such as "id&gt;0". Table is replaced before the query, so a failed query still hands
        /// back a new DataTable instead of the caller's old one.
        /// </summary>
        public static void Load(ref DataTable Table, string filter)
        {
            SqlConnection myConnection = database.NewSqlConnection();
            Table = new DataTable();
            try
            {
                myConnection.Open();
                SqlDataAdapter adapter = new SqlDataAdapter("select  " + QueryStr + " from material_info where " + filter, myConnection);
                adapter.Fill(Table);
                adapter.Dispose();
            }
            catch (SqlException se)
            {
                // Only SqlException is caught here; the empty or partly filled table is still
                // captioned below and returned through the ref parameter. Other exception types
                // propagate once finally has closed the connection.
                Log.WriteLog("material_info.Load", se.Message);
                Log.WriteLog("material_info.Load", se.ErrorCode.ToString());
            }
            finally
            {
                myConnection.Close();
                database.DisposeSqlConnection(myConnection);
            }
            // Captions are applied after the fill because Fill creates the columns from the result
            // set.
            database.UpdateFieldName(ref Table, FieldName);
        }

        /// <summary>
        /// Reads the whole table into an ArrayList of MaterialInfo ordered by id; the id value
        /// itself is not copied. On SqlException the list holds whatever rows were read before the
        /// error, possibly none.
        /// </summary>
        public static ArrayList Load()
        {
            SqlConnection myConnection = database.NewSqlConnection();
            ArrayList mlist = new ArrayList();
            try
            {
                myConnection.Open();
                SqlCommand myCommand = myConnection.CreateCommand();
                myCommand.CommandText = "select " + QueryStr + " from material_info order by id";
                myCommand.ExecuteNonQuery();
                SqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    MaterialInfo m = new MaterialInfo();
                    // NULL columns become empty strings, because DBNull.ToString returns an empty
                    // string; numeric columns such as box_weight come back in their string form.
                    m.Material_Code = myReader["material_code"].ToString();
                    m.Material_Name = myReader["material_name"].ToString();
                    m.Position_Name = myReader["position_name"].ToString();
                    m.Box_Weight = myReader["box_weight"].ToString();
                    m.Box_Tare = myReader["box_tare"].ToString();
                    m.BagType = myReader["bag_type"].ToString();
                    m.WUnit = myReader["wunit"].ToString();
                    m.MLevel = myReader["mlevel"].ToString();
                    m.ValidDays = myReader["ValidDays"].ToString();
                    m.SamplingRate = myReader["SamplingRate"].ToString();
                    m.MInfo1 = myReader["minfo1"].ToString();
                    m.MInfo2 = myReader["minfo2"].ToString();
                    m.MInfo3 = myReader["minfo3"].ToString();
                    m.MInfo4 = myReader["minfo4"].ToString();
                    m.MInfo5 = myReader["minfo5"].ToString();
                    m.Remark = myReader["remark"].ToString();
                    mlist.Add(m);
                }
                myReader.Close();
            }
            catch (SqlException se)
            {
                Log.WriteLog("material_info.Load", se.Message);
                Log.WriteLog("material_info.Load", se.ErrorCode.ToString());
            }
            finally
            {
                myConnection.Close();
                database.DisposeSqlConnection(myConnection);
            }
            return mlist;
        }


        /// <summary>
        /// Sends the same server request as Load_pro_material but returns MaterialInfo objects and
        /// fills fewer fields: MLevel, MInfo1, MInfo2, MInfo4, MInfo5 and Remark are not assigned.
        /// Returns null when int_result is nonzero, but an empty or partial list after a logged
        /// exception, so callers must handle both.
        /// </summary>
        public static ArrayList Load_new(string bill_no)
        {
            ArrayList mlist = new ArrayList();
            try
            {
                string msg = string.Format("id_qry={0}&var_mac={1}&bill_no={2}", "get_task_process_item", database.TerminalCode, bill_no);
                string res = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", msg);
                WELTADOR.Server.RetResult data_ = Newtonsoft.Json.JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(res);
                if (data_.int_result != 0)
                    return null;
                foreach (Newtonsoft.Json.Linq.JToken item in (data_.data as Newtonsoft.Json.Linq.JArray))
                {
                    DataAccess.MaterialInfo m=new DataAccess.MaterialInfo();
                    m.Box_Weight = item["c102_dec_pack_w"] == null ? "" : item["c102_dec_pack_w"].ToString();
                    m.Box_Tare = item["c102_dec_pack_t"] == null ? "" : item["c102_dec_pack_t"].ToString();
                    m.Material_Code = item["c102_id_item"] == null ? "" : item["c102_id_item"].ToString();
                    m.Material_Name = item["c102_var_item"] == null ? "" : item["c102_var_item"].ToString();
                    m.Position_Name = item["c102_id_item"] == null ? "" : item["c102_id_item"].ToString();
                    m.ValidDays = item["c102_int_expire"] == null ? "" : item["c102_int_expire"].ToString();

                    m.SamplingRate = item["c102_int_check_rate"] == null ? "" : item["c102_int_check_rate"].ToString();
                    m.BagType = item["c102_id_pack"] == null ? "" : item["c102_id_pack"].ToString();
                    // Same unit flag as Load_pro_material: "g" gives "0", any other unit "1".
                    m.WUnit = item["c102_id_unit"].ToString() == "g" ? "0" : "1";

                    m.MInfo3 = item["c102_var_store"].ToString() == null ? "" : item["c102_var_store"].ToString();

                    mlist.Add(m);
                }
            }
            catch (Exception ex) { Log.WriteLog("material_info.Load_new", ex.Message); }
            return mlist;

        }

        /// <summary>
        /// 创建表
        /// </summary>
        public static void Create()
        {
            // Rebuilds material_info from scratch: an existing table and all its rows are dropped
            // before the create, so calling this on a working terminal loses every stored
            // material.
            SqlConnection myConnection = database.NewSqlConnection();
            try
            {
                myConnection.Open();
                SqlCommand myCommand = myConnection.CreateCommand();
                // The existence check against sys.tables lets the drop run without error on a
                // database where the table was never created.
                myCommand.CommandText = "IF EXISTS (SELECT * FROM sys.tables WHERE object_id = OBJECT_ID(N'[dbo].[material_info]')) DROP TABLE material_info";
                myCommand.ExecuteNonQuery();

                // id is an IDENTITY primary key while material_code has no unique constraint, so
                // several rows can share a code; Get, Update and Clear(code) all match by code.
                myCommand.CommandText = "CREATE TABLE material_info (id int primary Key IDENTITY,material_code nvarchar(80),material_name nvarchar(80),position_name nvarchar(80),box_weight float,box_tare float,bag_type nvarchar(10),wunit nvarchar(10),mlevel int,ValidDays int,SamplingRate float,minfo1 nvarchar(40),minfo2 nvarchar(40),minfo3 nvarchar(40),minfo4 nvarchar(40),minfo5 nvarchar(40),remark nvarchar(50))";
                myCommand.ExecuteNonQuery();
            }
            catch (SqlException se)
            {
                Log.WriteLog("material_info.Create", se.Message);
                Log.WriteLog("material_info.Create", se.ErrorCode.ToString());
            }
            finally
            {
                myConnection.Close();
                database.DisposeSqlConnection(myConnection);
            }
        }
        /// <summary>
        /// find by Material_Code
        /// </summary>
        public static MaterialInfo Get(string Material_Code)
        {
            // Returns the first row whose material_code equals the argument, or null when none
            // matches or a SqlException is logged; a null argument is searched as an empty string.
            // The break makes the loop read at most one row, and with no ORDER BY the server
            // decides which duplicate comes first.
            SqlConnection myConnection = database.NewSqlConnection();
            MaterialInfo m = null;
            try
            {
                myConnection.Open();
                SqlCommand myCommand = myConnection.CreateCommand();
                myCommand.CommandText = "SELECT " + QueryStr + " from material_info where Material_Code=@Material_Code";
                myCommand.Parameters.AddWithValue("@Material_Code", Material_Code ?? "");
                SqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    m = new MaterialInfo();
                    m.Material_Code = myReader["material_code"].ToString();
                    m.Material_Name = myReader["material_name"].ToString();
                    m.Position_Name = myReader["position_name"].ToString();
                    m.Box_Weight = myReader["box_weight"].ToString();
                    m.Box_Tare = myReader["box_tare"].ToString();
                    m.BagType = myReader["bag_type"].ToString();
                    m.WUnit = myReader["wunit"].ToString();
                    m.MLevel = myReader["mlevel"].ToString();
                    m.ValidDays = myReader["ValidDays"].ToString();
                    m.SamplingRate = myReader["SamplingRate"].ToString();
                    m.MInfo1 = myReader["minfo1"].ToString();
                    m.MInfo2 = myReader["minfo2"].ToString();
                    m.MInfo3 = myReader["minfo3"].ToString();
                    m.MInfo4 = myReader["minfo4"].ToString();
                    m.MInfo5 = myReader["minfo5"].ToString();
                    m.Remark = myReader["remark"].ToString();
                    break;
                }
                myReader.Close();
            }
            catch (SqlException se)
            {
                Log.WriteLog("material_info.Get", se.Message);
                Log.WriteLog("material_info.Get", se.ErrorCode.ToString());
            }
            finally
            {
                myConnection.Close();
                database.DisposeSqlConnection(myConnection);
            }
            return m;
        }
        /// <summary>
        /// 清空数据库表中的记录
        /// </summary>
        public static void Clear()
        {
            // Deletes every row but keeps the table; DELETE does not reset the IDENTITY counter,
            // so new rows continue numbering after the old highest id.
            SqlConnection myConnection = database.NewSqlConnection();
            try
            {
                myConnection.Open();
                SqlCommand myCommand = myConnection.CreateCommand();
                myCommand.CommandText = "delete from material_info";
                myCommand.ExecuteNonQuery();
            }
            catch (SqlException se)
            {
                Log.WriteLog("material_info.Clear", se.Message);
                Log.WriteLog("material_info.Clear", se.ErrorCode.ToString());
            }
            finally
            {
                myConnection.Close();
                database.DisposeSqlConnection(myConnection);
            }
        }
        /// <summary>
        /// Deletes every row carrying this code, not just one, since codes are not unique; a null
        /// code deletes rows whose code is an empty string.
        /// </summary>
        public static void Clear(string material_code)
        {
            SqlConnection myConnection = database.NewSqlConnection();
            try
            {
                myConnection.Open();
                SqlCommand myCommand = myConnection.CreateCommand();
                myCommand.CommandText = "delete from material_info where material_code = @material_code ";
                myCommand.Parameters.AddWithValue("@material_code", material_code ?? "");
                myCommand.ExecuteNonQuery();
            }
            catch (SqlException se)
            {
                Log.WriteLog("material_info.Clear", se.Message);
                Log.WriteLog("material_info.Clear", se.ErrorCode.ToString());
            }
            finally
            {
                myConnection.Close();
                database.DisposeSqlConnection(myConnection);
            }
        }
        /// <summary>
        /// 更新
        /// </summary>
        public static bool Update(MaterialInfo m)
        {
            // Overwrites only name, position, box weight, box tare, minfo3 and remark on every row
            // matching Material_Code; other columns keep their values. Returns true whenever no
            // SqlException occurs, even if no row matched, because the affected-row count is
            // discarded.
            SqlConnection myConnection = database.NewSqlConnection();
            try
            {
                myConnection.Open();
                SqlCommand myCommand = myConnection.CreateCommand();
                myCommand.CommandText = "UPDATE material_info SET material_name=@material_name,position_name=@position_name,box_weight=@box_weight,box_tare=@box_tare,minfo3=@minfo3,remark=@remark where material_code=@material_code";
                myCommand.Parameters.AddWithValue("@material_name", m.Material_Name ?? "");
                myCommand.Parameters.AddWithValue("@position_name", m.Position_Name ?? "");
                myCommand.Parameters.AddWithValue("@box_weight", m.Box_Weight ?? "");
                myCommand.Parameters.AddWithValue("@box_tare", m.Box_Tare ?? "");
                myCommand.Parameters.AddWithValue("@minfo3", m.MInfo3 ?? "");
                myCommand.Parameters.AddWithValue("@remark", m.Remark ?? "");
                myCommand.Parameters.AddWithValue("@material_code", m.Material_Code ?? "");
                myCommand.ExecuteNonQuery();
            }
            catch (SqlException se)
            {
                Log.WriteLog("material_info.Update", se.Message);
                Log.WriteLog("material_info.Update", se.ErrorCode.ToString());
                // finally still closes and releases the connection before this false reaches the
                // caller.
                return false;
            }
            finally
            {
                myConnection.Close();
                database.DisposeSqlConnection(myConnection);
            }
            return true;
        }
        /// <summary>
        /// 插入一笔信息  id mi_code mi_name mi_position
        /// </summary>
        public static bool Insert(MaterialInfo m)
        {
            // Adds a new row without looking for an existing code, so repeated calls create
            // duplicates. Only seven columns are written; the rest, such as bag_type, wunit,
            // mlevel and ValidDays, stay NULL because Create gives them no default. Null
            // properties are sent as empty strings.
            SqlConnection myConnection = database.NewSqlConnection();
            try
            {
                myConnection.Open();
                SqlCommand myCommand = myConnection.CreateCommand();
                myCommand.CommandText = "INSERT INTO material_info(material_code,material_name,position_name,box_weight,box_tare,minfo3,remark) VALUES(@material_code,@material_name,@position_name,@box_weight,@box_tare,@minfo3,@remark)";
                myCommand.Parameters.AddWithValue("@material_code", m.Material_Code ?? "");
                myCommand.Parameters.AddWithValue("@material_name", m.Material_Name ?? "");
                myCommand.Parameters.AddWithValue("@position_name", m.Position_Name ?? "");
                myCommand.Parameters.AddWithValue("@box_weight", m.Box_Weight ?? "");
                myCommand.Parameters.AddWithValue("@box_tare", m.Box_Tare ?? "");
                myCommand.Parameters.AddWithValue("@minfo3", m.MInfo3 ?? "");
                myCommand.Parameters.AddWithValue("@remark", m.Remark ?? "");
                myCommand.ExecuteNonQuery();
            }
            catch (SqlException se)
            {
                Log.WriteLog("material_info.Insert", se.Message);
                Log.WriteLog("material_info.Insert", se.ErrorCode.ToString());
                return false;
            }
            finally
            {
                myConnection.Close();
                database.DisposeSqlConnection(myConnection);
            }
            return true;
        }
        /// <summary>
        /// insert from file
        /// file structure material_code[,]material_name[,]position_name
        /// </summary>
        public static int InsertFromFile(string FilePath)
        {
            // Imports materials from a GB2312-encoded text file, one per line, and returns how
            // many rows Insert accepted. The file is deleted after reading, so a skipped or
            // rejected line cannot be retried from it; if reading throws, the exception propagates
            // and the file is kept.
            int i = 0;
            using (StreamReader sr = new StreamReader(FilePath, Encoding.GetEncoding("gb2312")))
            {
                String line;
                while ((line = sr.ReadLine()) != null)
                {
                    // A plain comma split: "A01,Flour,Shelf2" yields three parts and is inserted,
                    // while "A01,Flour" with two parts, or a line whose name contains a comma and
                    // so yields four, fails the check below and is skipped silently.
                    string[] strTemp = line.Split(new char[] { ',' });//以逗号为分割符
                    if (strTemp.Length == 3)
                    {
                        MaterialInfo m = new MaterialInfo();
                        m.Material_Code = strTemp[0];
                        m.Material_Name = strTemp[1];
                        m.Position_Name = strTemp[2];
                        // Only successful inserts are counted; a line whose Insert hits a
                        // SqlException is logged inside Insert and left out of the count.
                        if (Insert(m))
                            i++;
                    }
                }
            }
            File.Delete(FilePath);
            return i;
        }
        /// <summary>
        /// Asks the server for one material by code and maps the first array element to a
        /// MaterialInfo without touching the local table. Returns null when int_result is nonzero,
        /// the array is empty, or an exception is logged.
        /// </summary>
        public static MaterialInfo Download(string Material_Code)
        {
            try
            {
                // Uses the query id get_material_by_code and a code parameter instead of bill_no.
                string msg = string.Format("id_qry={0}&var_mac={1}&code={2}", "get_material_by_code", database.TerminalCode, Material_Code);
                string res = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", msg);
                WELTADOR.Server.RetResult data_ = Newtonsoft.Json.JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(res);
                if (data_.int_result != 0)
                    return null;
                foreach (Newtonsoft.Json.Linq.JToken item in (data_.data as Newtonsoft.Json.Linq.JArray))
                {
                    DataAccess.MaterialInfo m = new DataAccess.MaterialInfo();
                    m.Material_Code = item["c102_id_item"] == null ? "" : item["c102_id_item"].ToString();
                    m.Material_Name = item["c102_var_item"] == null ? "" : item["c102_var_item"].ToString();
                    m.Position_Name = item["c102_id_item"] == null ? "" : item["c102_id_item"].ToString();
                    m.Box_Weight = item["c102_dec_pack_w"] == null ? "" : item["c102_dec_pack_w"].ToString();
                    m.Box_Tare = item["c102_dec_pack_t"] == null ? "" : item["c102_dec_pack_t"].ToString();
                    m.BagType = item["c102_id_pack"] == null ? "" : item["c102_id_pack"].ToString();
                    // Unlike the other server readers, WUnit keeps the raw unit string here,
                    // defaulting to "kg" when absent, instead of the "0"/"1" flag; code comparing
                    // WUnit must know which path filled the object.
                    m.WUnit = item["c102_id_unit"] == null ? "kg" : item["c102_id_unit"].ToString();
                    // MLevel is fixed at "0", and MInfo1, MInfo2, MInfo4 and MInfo5 are set to
                    // empty strings.
                    m.MLevel = "0";
                    m.ValidDays = item["c102_int_expire"] == null ? "" : item["c102_int_expire"].ToString();
                    m.SamplingRate = item["c102_int_check_rate"] == null ? "" : item["c102_int_check_rate"].ToString();
                    m.MInfo1 = "";
                    m.MInfo2 = "";
                    m.MInfo3 = item["c102_var_store"].ToString() == null ? "" : item["c102_var_store"].ToString();
                    m.MInfo4 = "";
                    m.MInfo5 = "";
                    // Remark gets the same storage text as MInfo3.
                    m.Remark = item["c102_var_store"].ToString() == null ? "" : item["c102_var_store"].ToString();
                    // Returning inside the loop means only the first element is used and any
                    // further ones are ignored.
                    return m;
                }
            }
            catch (Exception ex) { Log.WriteLog("material_info.Download", ex.Message); }
            return null;
        }

        /// <summary>
        /// 从服务器下载数据
        /// </summary>
        public static int Download()
        {
            // Replaces the whole local material_info table with the server's material list and
            // returns how many items the server sent, or 0 on a server error or exception. The
            // connection is opened before the HTTP call, so a database that cannot be reached ends
            // the sync before any request is made.
            SqlConnection myConnection = database.NewSqlConnection();
            try
            {
                myConnection.Open();
                string msg = string.Format("id_qry={0}&var_mac={1}", "get_material_qry", database.TerminalCode);
                string res = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", msg);
                WELTADOR.Server.RetResult data_ = Newtonsoft.Json.JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(res);
                // Returning here still runs finally, so the connection opened above is closed and
                // the local table is left untouched.
                if (data_.int_result != 0)
                    return 0;
                // The count comes from the server array; it is returned only after every item has
                // been inserted and committed.
                int num = (data_.data as Newtonsoft.Json.Linq.JArray).Count;
                // 清空表格
                SqlCommand myCommand = myConnection.CreateCommand();
                // The delete and all inserts share one transaction: Commit makes the new list
                // visible at once, and if any step throws, Commit is skipped and closing the
                // connection rolls the work back, leaving the previous rows in place.
                myCommand.Transaction = myConnection.BeginTransaction();
                myCommand.CommandText = "select * from material_info";
                myCommand.ExecuteNonQuery();
                // Every row is removed before the inserts, so rows added locally through Insert or
                // InsertFromFile do not survive a sync.
                myCommand.CommandText = "DELETE FROM material_info";
                myCommand.ExecuteNonQuery();
                foreach (Newtonsoft.Json.Linq.JToken item in (data_.data as Newtonsoft.Json.Linq.JArray))
                {
                    DataAccess.MaterialInfo m = new DataAccess.MaterialInfo();
                    myCommand.CommandText = "  INSERT INTO  material_info  (box_weight, box_tare, WUnit, Material_Code, Material_Name, Position_Name    , Minfo1, Minfo2, Minfo3, Minfo4, Minfo5, ValidDays, MLevel, SamplingRate, Bag_Type) values (@box_weight, @box_tare, @WUnit, @Material_Code, @Material_Name, @Position_Name    , @Minfo1, @Minfo2, @Minfo3, @Minfo4, @Minfo5, @ValidDays, @MLevel, @SamplingRate, @Bag_Type) ";
                    // One command object serves every item, so its parameters are cleared first;
                    // without that, AddWithValue would add a second set of the same names and the
                    // command would fail.
                    myCommand.Parameters.Clear();
                    myCommand.Parameters.AddWithValue("@box_weight", item["c102_dec_pack_w"] == null ? "" : item["c102_dec_pack_w"].ToString());
                    myCommand.Parameters.AddWithValue("@box_tare", item["c102_dec_pack_t"] == null ? "" : item["c102_dec_pack_t"].ToString());
                    // Same unit flag as the other readers, "g" to "0" and anything else to "1"; a
                    // missing c102_id_unit throws here and rolls back the whole sync.
                    myCommand.Parameters.AddWithValue("@WUnit", item["c102_id_unit"].ToString() == "g" ? "0" : "1");
                    myCommand.Parameters.AddWithValue("@Material_Code", item["c102_id_item"] == null ? "" : item["c102_id_item"].ToString());
                    myCommand.Parameters.AddWithValue("@Material_Name", item["c102_var_item"] == null ? "" : item["c102_var_item"].ToString());
                    myCommand.Parameters.AddWithValue("@Position_Name", item["c102_id_item"] == null ? "" : item["c102_id_item"].ToString());

                    myCommand.Parameters.AddWithValue("@Minfo1", "");
                    myCommand.Parameters.AddWithValue("@Minfo2", "");
                    myCommand.Parameters.AddWithValue("@Minfo3", item["c102_var_store"] == null ? "" : item["c102_var_store"].ToString());
                    myCommand.Parameters.AddWithValue("@Minfo4", "");
                    myCommand.Parameters.AddWithValue("@Minfo5", "");
                    // Missing expiry days default to "0" here, not to the empty string the other
                    // fields use.
                    myCommand.Parameters.AddWithValue("@ValidDays", item["c102_int_expire"] == null ? "0" : item["c102_int_expire"].ToString());
                    // Only this path reads c102_int_level into MLevel; Download(code) fixes it at
                    // "0" and the other server readers leave it unset.
                    myCommand.Parameters.AddWithValue("@MLevel", item["c102_int_level"] == null ? "" : item["c102_int_level"].ToString());
                    myCommand.Parameters.AddWithValue("@SamplingRate", item["c102_int_check_rate"] == null ? "" : item["c102_int_check_rate"].ToString());
                    myCommand.Parameters.AddWithValue("@Bag_Type", item["c102_id_pack"] == null ? "" : item["c102_id_pack"].ToString());
                    myCommand.ExecuteNonQuery();

                }
                // Commit runs only after every item has been inserted, and num is returned only
                // once the commit succeeds.
                myCommand.Transaction.Commit();
                return num;
            }
            catch (Exception ex) { Log.WriteLog("material_info.Download", ex.Message); }
            finally
            {
                myConnection.Close();
                database.DisposeSqlConnection(myConnection);
            }
            // Reached only after a logged exception, since every other path returns earlier.
            return 0;
        }
    }

    /// <summary>
    /// 入库明细数据结构
    /// </summary>
    public class MaterialInBill
    {
        /// <summary>
        /// Plain data holder for one stock-in detail line, with no logic; every member is a string
        /// field that starts as null.
        /// </summary>
        public string BillDetailEid;		//汇总单号
        public string MIOBillNo;	//入库单号
        public string TrxDate;		//交易时间
        public string Supplier_Code;	//供应商编码
        public string Supplier_Name;		//供应商名称
        public string Material_Batch;	//物料批次
        public string Material_Serial;	//物料唯一标识
        public string Material_Code;	//物料编码
        public string Material_Name;		//物料名称
        public string Position_Name;		//复核编码
        public string BTag_Weight;	//单个包装毛重
        public string BTare_Weight;	//单个包装皮重
        public string In_Weight;		//物料总数量
        public string MUnit;		//物料单位
        public string BagType;		//包装类型
        public string BagQty;		//包装数量
        public string MakeDate;		//生产日期
        public string Expire;		//有效期至
        public string ValidDays;		//有效天数
        public string SamplingRate;	//重量抽检率
        public string SArea;		//存储区域
        public string BInfo1;		//批次信息1
        public string BInfo2;		//批次信息2
        public string BInfo3;		//批次信息3
        public string BInfo4;		//批次信息4
        public string BInfo5;		//批次信息5
        public string InStockType;   //冲单或库存
        public string Rec_Qty;       //已接收包数
        public string Rec_Weight;    //已接收重量
        public string Status;
        public string act_unit;
        public string Flag_count;
        public string var_store;
        public string flag_quality;
        public string patterns;
        public string id_supp;
        public string var_supp;
        public string Product_Code;//产品编码
        public string Product_Name;//产品名称
        public string Product_Batch;//产品批次
        public string BatchNo;
    }

    /// <summary>
    /// 出库明细数据结构
    /// </summary>
    public class MaterialOutBill
    {
        /// <summary>
        /// Stock-out detail holder with no logic; most members are auto-properties while
        /// BillDetailEid, the supplier fields and the trailing flags are plain fields, all strings
        /// starting as null. Anything that reflects over properties, such as WinForms data binding,
        /// sees only the property members.
        /// </summary>
        public string MIOBillNo { get; set; }
        public string BillDetailEid;		//汇总单号
        public string TrxDate { get; set; }		//交易时间
        public string Warehouse_Code { get; set; }
        public string Warehouse_Name { get; set; }
        public string D_Warehouse_Code { get; set; }
        public string D_Warehouse_Name { get; set; }
        public string Material_Code { get; set; }
        public string Material_Name { get; set; }
        public string Position_Name { get; set; }
        public string Out_Weight { get; set; }
        public string BagQty { get; set; }
        public string BagType { get; set; }
        public string MUnit { get; set; }
        public string Supplier_Code;
        public string Supplier_Name;
        public string MustFEFO { get; set; }
        public string Material_Batch { get; set; }
	public string Material_Serial { get; set; } 
	public string Rec_Qty { get; set; }      
	public string Rec_Weight { get; set; }  
	public string FlagType;  //是否常规 0 紧急 1
	public string Status;     //是否冲单  0 否 1 是
	public string cata;     
	public string FefoBatch;//是否按照批次
	public string id_supp;
	public string var_supp;
	public string act_unit;
    public string flag_count;
    }

    /// <summary>
    /// 投料汇总单数据结构
    /// </summary>
    public class MaterialBill
    {
        /// <summary>
        /// Holder for one line of a feeding summary bill, with no logic; every member is a string
        /// except AutoOut, which starts as false.
        /// </summary>
        public string BillDetailEid;		//汇总单号
        public string Task_ID;
        public string Material_Code;	//物料编码
        public string Material_Name;		//物料名称
        public string Position_Name;		//复核编码
        public string MR_Weight;		    //要求数量
        public string Out_Weight;		//本次出库量
        public string Need_Weight;		//子表还需出库数量
        public string Use_Weight;		//子表已使用量
        public string Back_Weight;		//本次归还量
        public string Bal_Weight;		//库存剩余量
        public string MUnit;		//物料单位
        public string Material_Serial;		//物料唯一标识
        public string Material_Batch;		//物料批次
        public string Terminal_Code;		//配料机编码
        public string Terminal_Name;		//配料机名称
        public string Warehouse_Code;		//仓库编码
        public string Warehouse_Name;		//仓库名称
        public string SArea;		//存储区域
        /// <summary>
        //  未完成，备料中，完成备料，投料中，完成投料
        /// </summary>
        /// <see cref="cTaskStatus"/>
        public string Status;

        public string MLevel;

        public bool AutoOut;

        public string Qty;  //// Qty物料数量

        public string Out_Qty;  //出库数量

        public string Back_Qty;  //归还数量

        public string Bal_Qty; // 剩余数量

        public string Suppliers;//所属供应商

        public string BagType;  // 1.袋 2箱 3大袋 4桶 5吨 6件 .

        public string FlagType;   //常规 还是 整托    常规 0  整托 1

		public string FefoBatch; //按照库存批次 0 指定批次 1（调用库存余量来计算批次）

		public string cata; // 其他 9 其他类型出库  1

		public string id_supp;

		public string var_supp;
    }

    /// <summary>
    /// 库存状态
    /// </summary>
    public class MaterialInventoryState
    {
        /// <summary>
        /// Inventory record for one tracked item, with no logic; IsContainer and CBCount are
        /// auto-properties and the rest are plain fields.
        /// </summary>
        public string Material_Serial;    //物料唯一标识
        public string Material_Code;	//物料编码
        public string Material_Name;	//物料名称
        public string Position_Name;	//复核编码
        public string Material_Batch;	//物料批次
        public string Expire;
        public string MState;		// 1-在库 2-锁定 3-出库
        public string Supplier_Code;		//供应商编码
        public string Supplier_Name;		//供应商名称
        public string Terminal_Code;		//终端
        public string Terminal_Name;		//终端名称
        public string Store_Area;   //存放区域
        public string IsContainer
        {
            get;
            set;
        }
        public string Container_Code;		//托盘
        /// <summary>
        /// A plain decimal field starting at 0; nothing in this class enforces the 10% floor noted
        /// beside it.
        /// </summary>
        public decimal AssUseRate;		//预估直接消耗百分比，最小达到10%，小于10%，以10%计算
        public string Weight_Time;		//称重时间
        public string Inspect_Code;		//抽检员
        public string MLevel;	        //物料等级
        public string Tag_Flag;
        public string Tare_Weight;		//原包皮重
        public string Bal_Weight;		//物料净重
        public string Tag_Weight;	    //原包毛重
        public string MUnit;		//物料单位
        public string BagCount;		//袋数
        public string MakeDate;    //生产日期
		public string BagType;
		public string Qty;
		public string Ori_Qty;
        public string BInfo1;		//批次信息1
        public string BInfo2;		//批次信息2
        public string BInfo3;		//批次信息3
        public string BInfo4;		//批次信息4
        public string BInfo5;		//批次信息5
		public string factWeight;       //实际下架重量
        public string wh;
        public string flag_check;
        public string flag_sale_out;
        public string id_supp;
        public string var_supp;
        public string act_unit;
        public string flag_count;
        public string var_store;
        public string var_bill;
        public string date_bill;
        public string CBCount
        {
            get;
            set;
        }
    }

    /// <summary>
    /// 入库或出库时扫码解析出来的数据结构
    /// </summary>
    public class MaterialInventory
    {
        /// <summary>
        /// Scanned record whose first 32 named properties are views onto this array: each getter
        /// and setter touches one fixed slot, from id at 0 to BInfo5 at 31. Writing info[i]
        /// directly and setting the matching property have the same effect, and Clone copies all of
        /// these properties by copying the array, so a slot above 31 would need a larger array.
        /// </summary>
        public string[] info = new string[32];
        public string id
        {
            get { return this.info[0]; }
            set { info[0] = value; }
        }

        public string Material_Batch
        {
            get
            {
                return info[1];
            }
            set
            {
                info[1] = value;
            }
        }
        public string Material_Serial
        {
            get
            {
                return info[2];
            }
            set
            {
                info[2] = value;
            }
        }
        public string Weight_Serial
        {
            get
            {
                return info[3];
            }
            set
            {
                info[3] = value;
            }
        }
        public string Material_Code
        {
            get
            {
                return info[4];
            }
            set
            {
                info[4] = value;
            }
        }
        public string Material_Name
        {
            get
            {
                return info[5];
            }
            set
            {
                info[5] = value;
            }
        }
        public string Position_Name
        {
            get
            {
                return info[6];
            }
            set
            {
                info[6] = value;
            }
        }
        public string Gross_Weight
        {
            get
            {
                return info[7];
            }
            set
            {
                info[7] = value;
            }
        }
        public string Tare_Weight
        {
            get
            {
                return info[8];
            }
            set
            {
                info[8] = value;
            }
        }
        public string Net_Weight
        {
            get
            {
                return info[9];
            }
            set
            {
                info[9] = value;
            }
        }
        public string MUnit
        {
            get
            {
                return info[10];
            }
            set
            {
                info[10] = value;
            }
        }
        public string Expire
        {
            get
            {
                return info[11];
            }
            set
            {
                info[11] = value;
            }
        }
        public string Box_Weight
        {
            get
            {
                return info[12];
            }
            set
            {
                info[12] = value;
            }
        }
        public string Supplier_Code
        {
            get
            {
                return info[13];
            }
            set
            {
                info[13] = value;
            }
        }
        public string Supplier_Name
        {
            get
            {
                return info[14];
            }
            set
            {
                info[14] = value;
            }
        }
        public string Terminal_IP
        {
            get
            {
                return info[15];
            }
            set
            {
                info[15] = value;
            }
        }
        public string Terminal_Name
        {
            get
            {
                return info[16];
            }
            set
            {
                info[16] = value;
            }
        }
        public string Scale_Code
        {
            get
            {
                return info[17];
            }
            set
            {
                info[17] = value;
            }
        }
        public string W_User
        {
            get
            {
                return info[18];
            }
            set
            {
                info[18] = value;
            }
        }
        public string C_User
        {
            get
            {
                return info[19];
            }
            set
            {
                info[19] = value;
            }
        }
        public string Weight_Time
        {
            get
            {
                return info[20];
            }
            set
            {
                info[20] = value;
            }
        }
        public string Remark
        {
            get
            {
                return info[21];
            }
            set
            {
                info[21] = value;
            }
        } 
        public string Store_Area
        {
            get
            {
            return info[22];
            }
            set
            {
            info[22] = value;
            }
        }
        public string Tag_Flag
        {
            get
            {
            return info[23];
            }
            set
            {
            info[23] = value;
            }
        }
        public string Upload        //是否已经同步至服务器
        {
            get
            {
            return info[24];
            }
            set
            {
            info[24] = value;
            }
        }
        public string IO_Flag       //入库打印标签时的确认标志，如果是出库的打印标签也记录进来，防止入库时的物料打印标签被记录
        {
            get
            {
            return info[25];
            }
            set
            {
            info[25] = value;
            }
        }
        public string Produce_Time
        {
            get
            {
            return info[26];
            }
            set
            {
            info[26] = value;
            }
        }   
        public string BInfo1
        {
            get
            {
                return info[27];
            }
            set
            {
                info[27] = value;
            }
        }
        public string BInfo2
        {
            get
            {
                return info[28];
            }
            set
            {
                info[28] = value;
            }
        }
        public string BInfo3
        {
            get
            {
                return info[29];
            }
            set
            {
                info[29] = value;
            }
        }
        public string BInfo4
        {
            get
            {
                return info[30];
            }
            set
            {
                info[30] = value;
            }
        }
        public string BInfo5
        {
            get
            {
                return info[31];
            }
            set
            {
                info[31] = value;
            }
        }
		/// <summary>
		/// Fields from here on live outside info, so Clone must copy each one by hand.
		/// </summary>
		public string Box_Tare;
		public string BagType;
	public string var_store;
	public string act_unit;
	public string Qty;
	public string BagCount;
    public string BatchNo;
    public string Container_Code;
    public string M_Serial;
    public string ToWarehouse_Code;
    public string BatchCount;
    public string CountFlag;
	public string Check_Time;
    public string id_supp;
    public string var_supp;
    public string var_bill;
    public string date_bill;
    /// <summary>
    /// Gross, tare, net and box weights in info, plus Box_Tare and CountFlag, start as "0" instead
    /// of null; every other member starts null.
    /// </summary>
    public MaterialInventory()
    {
        Gross_Weight = "0";
            Tare_Weight = "0";
            Net_Weight = "0";
            Box_Weight = "0";
            Box_Tare = "0";
            CountFlag = "0";
    }

        /// <summary>
        /// Builds a new object whose info array is a slot-by-slot copy, so changing the copy's
        /// properties leaves the original unchanged. Of the separate fields, M_Serial, BatchCount
        /// and Check_Time are not copied and stay null, and CountFlag stays at the constructor's
        /// "0" whatever the source holds.
        /// </summary>
        public MaterialInventory Clone()
        {
            MaterialInventory P = new MaterialInventory();
            for (int i = 0; i < info.Length; i++)
                P.info[i] = this.info[i];
            P.Box_Tare = Box_Tare;
            P.BagType = BagType;
            P.Qty = Qty;
            P.BagCount = BagCount;
            P.BatchNo = this.BatchNo;
            P.ToWarehouse_Code = this.ToWarehouse_Code;
            P.Container_Code = this.Container_Code;
            P.var_store = var_store;
            P.id_supp = id_supp;
            P.var_supp = var_supp;
            P.act_unit = act_unit;
            P.var_bill = var_bill;
            P.date_bill = date_bill;
            return P;
        }
    }
}
