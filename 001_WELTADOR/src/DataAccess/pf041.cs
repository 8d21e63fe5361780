/*
 * Stores packing records in the prod041 table and sends them to a server. pr041s loads rows into a
 * display DataTable, saves, reads and flags single records, and prunes old ones; pr041_model is
 * the wrapper that upload serializes. The upload path is checkupload, then upload, then update:
 * each row with pr041_flag_upload 'N' is read into a pr041, posted as JSON to
 * Base/updateFromTerminal through HttpUtils.HttpPost, and set to 'Y' in the database when the
 * reply's int_result is 0. deleteupload later removes 'Y' rows older than five days, and getprint
 * copies one stored record into a PackInfo.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Windows.Forms;
using DataAccess;
using WELTADOR.Utils;
using WELTADOR.Server;
using Newtonsoft.Json;
namespace DataAccess {
    /// <summary>
    /// Static data access and upload for prod041. Each database method opens and disposes its own
    /// connection from database.NewSqlConnection.
    /// </summary>
    public class pr041s {


        /// <summary>
        /// Matches the twelve columns listed in QueryStr and FieldName.
        /// </summary>
        public const int FIELD_COUNT = 12;
        /// <summary>
        /// The grid columns: a subset of the eighteen columns that save writes.
        /// </summary>
        public static string QueryStr = "pr041_id,pr041_bill_no,pr041_id_item,pr041_var_item,pr041_var_prod_batch,pr041_var_material_batch,pr041_dec_net,pr041_dec_tare,pr041_flag_upload,pr041_var_unit,pr041_date_create,pr041_id_creater";
        /// <summary>
        /// Pairs each QueryStr column with its display label, for database.UpdateFieldName after
        /// Load.
        /// </summary>
        public static string[,] FieldName = new string[,] { 
            {"pr041_id","编号"},{"pr041_bill_no","任务单号"},{"pr041_id_item","产品代码"},{"pr041_var_item","产品名称"},{"pr041_var_prod_batch","产品批号"},{"pr041_var_material_batch","原料批号"},{"pr041_dec_net","净重"},{"pr041_dec_tare","皮重"},{"pr041_flag_upload","上传"},{"pr041_var_unit","单位"},{"pr041_date_create","包装时间"},{"pr041_id_creater","操作人员"}};
        /// <summary>
        /// The filter "1=1" selects every row.
        /// </summary>
        public static void Load(ref DataTable Table) {
            Load(ref Table, "1=1");
        }
        /// <summary>
        /// The filter is raw SQL after WHERE, and rows come newest first by pr041_date_create.
        /// Table is replaced before the query, so a SqlException leaves it empty; only the message
        /// is logged.
        /// </summary>
        public static void Load(ref DataTable Table, string filter) {
            SqlConnection myCon = database.NewSqlConnection();
          
            Table = new DataTable();

            try {
                myCon.Open();
                SqlDataAdapter dadpt = new SqlDataAdapter("select " + QueryStr + " from prod041 where " + filter + " order by pr041_date_create desc", myCon);
                dadpt.Fill(Table);
                dadpt.Dispose();
            } catch (SqlException exc) {

                Log.WriteLog("pack_info_new.Load", exc.Message);
            } finally {
                myCon.Close();
                database.DisposeSqlConnection(myCon);
            }
            database.UpdateFieldName(ref Table, FieldName);
        }

        /*保存条码标签信息*/
        public static bool save(pr041 obj)
        {
            // Inserts all eighteen columns, with pr041_id supplied by the caller. Fields are bound
            // as they are, with no "" fallback, so a null string becomes a parameter with no
            // value, which SQL Server rejects. Any exception, not only SqlException, is logged and
            // gives false.
            SqlConnection myCon = database.NewSqlConnection();
            try
            {
                myCon.Open();
                SqlCommand sqlCmd = myCon.CreateCommand();
                sqlCmd.CommandText = " INSERT INTO  prod041  "
            + "(pr041_id, pr041_var_item, pr041_id_item, pr041_dec_net, pr041_dec_tare  , pr041_date_create, pr041_id_creater, pr041_var_terminal_ip, pr041_var_material_batch  , pr041_var_prod_batch, pr041_id_main, pr041_flag_upload, pr041_flag_state,pr041_var_unit,pr041_used_scacle,pr041_bill_no,pr041_dec_stand,pr041_date_exp) "
             + "values "
             + "(@pr041_id, @pr041_var_item, @pr041_id_item, @pr041_dec_net, @pr041_dec_tare  , @pr041_date_create, @pr041_id_creater,@pr041_var_terminal_ip, @pr041_var_material_batch  , @pr041_var_prod_batch, @pr041_id_main, @pr041_flag_upload, @pr041_flag_state,@pr041_var_unit,@pr041_used_scacle,@pr041_bill_no,@pr041_dec_stand,@pr041_date_exp)";
                
                sqlCmd.Parameters.Clear();
                sqlCmd.Parameters.AddWithValue("@pr041_id", obj.pr041_id);
                sqlCmd.Parameters.AddWithValue("@pr041_var_item", obj.pr041_var_item);
                sqlCmd.Parameters.AddWithValue("@pr041_id_item", obj.pr041_id_item);
                sqlCmd.Parameters.AddWithValue("@pr041_dec_net", obj.pr041_dec_net);
                sqlCmd.Parameters.AddWithValue("@pr041_dec_tare", obj.pr041_dec_tare);
                sqlCmd.Parameters.AddWithValue("@pr041_date_create", obj.pr041_date_create);
                sqlCmd.Parameters.AddWithValue("@pr041_id_creater", obj.pr041_id_creater);
                sqlCmd.Parameters.AddWithValue("@pr041_var_terminal_ip", obj.pr041_var_terminal_ip);
                sqlCmd.Parameters.AddWithValue("@pr041_var_material_batch", obj.pr041_var_material_batch);
                sqlCmd.Parameters.AddWithValue("@pr041_var_prod_batch", obj.pr041_var_prod_batch);
                sqlCmd.Parameters.AddWithValue("@pr041_id_main", obj.pr041_id_main);
                sqlCmd.Parameters.AddWithValue("@pr041_flag_upload", obj.pr041_flag_upload);
                sqlCmd.Parameters.AddWithValue("@pr041_flag_state", obj.pr041_flag_state);
                sqlCmd.Parameters.AddWithValue("@pr041_var_unit", obj.pr041_var_unit);
                sqlCmd.Parameters.AddWithValue("@pr041_used_scacle", obj.pr041_used_scacle);
                sqlCmd.Parameters.AddWithValue("@pr041_bill_no", obj.pr041_bill_no);
                sqlCmd.Parameters.AddWithValue("@pr041_dec_stand", obj.pr041_dec_stand);
                sqlCmd.Parameters.AddWithValue("@pr041_date_exp", obj.pr041_date_exp == DateTime.MinValue ? (object)DBNull.Value : obj.pr041_date_exp);   // 无有效期时为空
                sqlCmd.ExecuteNonQuery();

                // Returning inside try still runs finally, so the connection is closed on success
                // as well.
                return true;
            }
            catch (Exception exc)
            {

                Log.WriteLog("prod04.Download", exc.Message);
            }
            finally
            {
                myCon.Close();
                database.DisposeSqlConnection(myCon);
            }

            return false;
        }

        /// <summary>
        /// Persists only pr041_flag_upload for the row with this pr041_id. It returns true whenever
        /// the statement runs, even if no row matched.
        /// </summary>
        public static bool update(pr041 obj)
        {
            SqlConnection myCon = database.NewSqlConnection();
            try
            {
                myCon.Open();
                SqlCommand sqlCmd = myCon.CreateCommand();
                sqlCmd.CommandText = " update prod041 set pr041_flag_upload = @pr041_flag_upload where pr041_id = @pr041_id";
                sqlCmd.Parameters.AddWithValue("@pr041_flag_upload", obj.pr041_flag_upload ?? "");
                sqlCmd.Parameters.AddWithValue("@pr041_id", obj.pr041_id ?? "");

                sqlCmd.ExecuteNonQuery();

                return true;
            }
            catch (Exception exc)
            {

                Log.WriteLog("prod041.upload", exc.Message);
            }
            finally
            {
                myCon.Close();
                database.DisposeSqlConnection(myCon);
            }

            return false;
        }
        /// <summary>
        /// Touches no database. It returns true only when the server's reply parses and its
        /// int_result is 0. A null reply, JSON that cannot be parsed, or a network error raises an
        /// exception that is caught, logged and gives false.
        /// </summary>
        public static bool upload(pr041 obj)
        {

            try
            {
                pr041_model te = new pr041_model();
                te.btn = "save";
                te.table = "pr041";
                te.rows = new List<pr041>();
                // Round-trips the time through "yyyy-MM-dd HH:mm:ss" text to drop fractional
                // seconds, for example 10:15:30.742 becomes 10:15:30. This changes the caller's
                // object.
                obj.pr041_date_create = DateTime.Parse(obj.pr041_date_create.ToString("yyyy-MM-dd HH:mm:ss"));
                te.rows.Add(obj);
                


                List<pr041_model> models = new List<pr041_model>();                 
                models.Add(te);

                // Newtonsoft writes the public fields in declaration order, so the text is a
                // one-element array shaped like [{"table":"pr041","rows":[{...}],"btn":"save"}].
                string Result = JsonConvert.SerializeObject(models);

                // The JSON is placed after "datas=" exactly as serialized, and the result is
                // passed to HttpUtils.HttpPost.
                string param = string.Format("datas={0}", Result);
                string ret = HttpUtils.HttpPost("Base/updateFromTerminal", param);

                RetResult rr = JsonConvert.DeserializeObject<RetResult>(ret); 

                if(rr.int_result == 0 ){
                    return true;
                }
            }
            catch (Exception exc)
            {
                Log.WriteLog("pr041.Upload", exc.Message);
                return false;
            }
            return false;
        }
        /// <summary>
        /// Returns null when get finds no record or fails. Otherwise it copies the stored fields
        /// into a new PackInfo, with BagQty fixed at "0" and the weights and date turned into text.
        /// </summary>
        public static PackInfo getprint(string s)
        {
            pr041 pe=get(s);
            if (pe != null)
            {
                PackInfo pi = new PackInfo();

                pi.Eid = pe.pr041_id_main;
                pi.Task_Name = pe.pr041_bill_no;
                pi.ProductNo = pe.pr041_var_prod_batch;
                pi.Container_Code = pe.pr041_id;
                pi.BagQty = "0";
                pi.Product_Code = pe.pr041_id_item;
                pi.Product_Name = pe.pr041_var_item;
                pi.W_User = pe.pr041_id_creater;
                // Formatted with a fixed pattern so the printed date does not depend on the
                // machine's culture.
                pi.W_Date = pe.pr041_date_create.ToString("yyyy-MM-dd HH:mm:ss");
                pi.used_scale = pe.pr041_used_scacle;
                pi.unit = pe.pr041_var_unit;
                pi.W_Data = pe.pr041_dec_net.ToString();

                pi.W_Tare = pe.pr041_dec_tare.ToString();
                return pi;
            }
            else return null;
        }

        /// <summary>
        /// Deletes rows already marked 'Y' whose creation time is more than five days before the
        /// server's current time. It returns true whenever it returns, even after a logged
        /// SqlException.
        /// </summary>
        public static bool deleteupload()
        {
           
            SqlConnection myCon = database.NewSqlConnection();
            try
            {

                myCon.Open();
                SqlCommand sqlCmd = myCon.CreateCommand();
                sqlCmd.CommandText = "delete from prod041 where pr041_flag_upload='Y' and pr041_date_create <dateadd(day,-5,GETDATE()) ";
               

                sqlCmd.ExecuteNonQuery();
            }
            catch (SqlException exc)
            {
                Log.WriteLog("pr041.delete", exc.Message);

            }
            finally
            {
                myCon.Close();
                database.DisposeSqlConnection(myCon);
            }
            return true;
        }
        /// <summary>
        /// Uploads pending rows one at a time and stops at the first failed upload, returning
        /// false. Rows already sent stay 'Y', and the rest stay 'N' for the next call. It returns
        /// true when every pending row went through, or after a logged SqlException.
        /// </summary>
        public static bool checkupload()
        {
            
            SqlConnection myCon = database.NewSqlConnection();
            pr041 pe = null;
            try
            {
               
                myCon.Open();
                SqlCommand sqlCmd = myCon.CreateCommand();
                sqlCmd.CommandText = "SELECT * from prod041 where pr041_flag_upload='N'";
                SqlDataReader dr = sqlCmd.ExecuteReader();
                while (dr.Read())
                {
                    pe = new pr041();
                    pe.pr041_id = dr["pr041_id"].ToString();
                    pe.pr041_var_item = dr["pr041_var_item"].ToString();
                    pe.pr041_id_item = dr["pr041_id_item"].ToString();
                    pe.pr041_bill_no = dr["pr041_bill_no"].ToString();
                    pe.pr041_dec_net = weight_info_m.ChangeDataToD((dr["pr041_dec_net"].ToString()));
                    pe.pr041_dec_tare = weight_info_m.ChangeDataToD((dr["pr041_dec_tare"].ToString()));
                    // The column's DateTime is turned to text and parsed back with the same
                    // culture.
                    pe.pr041_date_create = DateTime.Parse(dr["pr041_date_create"].ToString());
                    pe.pr041_id_creater = dr["pr041_id_creater"].ToString();
                    pe.pr041_var_terminal_ip = dr["pr041_var_terminal_ip"].ToString();
                    pe.pr041_var_prod_batch = dr["pr041_var_prod_batch"].ToString();
                    pe.pr041_var_material_batch = dr["pr041_var_material_batch"].ToString();
                    pe.pr041_id_main = dr["pr041_id_main"].ToString();
                    pe.pr041_flag_upload = dr["pr041_flag_upload"].ToString();
                    pe.pr041_flag_state = dr["pr041_flag_state"].ToString();
                    pe.pr041_var_unit = dr["pr041_var_unit"].ToString();
                    pe.pr041_used_scacle = dr["pr041_used_scacle"].ToString();
                    pe.pr041_dec_stand = weight_info_m.ChangeDataToD((dr["pr041_dec_stand"].ToString()));
                    // A NULL expiry becomes DateTime.MinValue, which save turns back into NULL, so
                    // "no expiry" survives the round trip.
                    pe.pr041_date_exp = dr["pr041_date_exp"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(dr["pr041_date_exp"]);
                  
                    // update uses its own connection, so it can run while this reader is still
                    // open. If update fails, the row stays 'N' in the table and will be posted
                    // again on a later call.
                    if (upload(pe))
                    {
                        pe.pr041_flag_upload = "Y";
                        update(pe);
                    }
                    else {
                        return false;
                    }
                }
                dr.Close();
            }
            catch (SqlException exc)
            {
                Log.WriteLog("packtask.Get", exc.Message);

            }
            finally
            {
                myCon.Close();
                database.DisposeSqlConnection(myCon);
            }
            return true;
        }
        /// <summary>
        /// Returns the first row with this pr041_id, or null when none match or the query fails.
        /// pr041_dec_stand and pr041_date_exp are not read here, so they keep whatever a new pr041
        /// holds.
        /// </summary>
        public static pr041 get(string s) 
        {
            SqlConnection myCon = database.NewSqlConnection();
            pr041 pe = null;
            try
            {
                myCon.Open ();
                SqlCommand sqlCmd = myCon.CreateCommand ();
                sqlCmd.CommandText = "SELECT * from prod041 where pr041_id = @pr041_id";
                sqlCmd.Parameters.AddWithValue("@pr041_id", s ?? "");
                SqlDataReader dr = sqlCmd.ExecuteReader();
                while (dr.Read())
                {
                    pe = new pr041();
                    pe.pr041_id = dr["pr041_id"].ToString();
                    pe.pr041_var_item = dr["pr041_var_item"].ToString();
                    pe.pr041_id_item = dr["pr041_id_item"].ToString();
                    pe.pr041_bill_no = dr["pr041_bill_no"].ToString();
                    pe.pr041_dec_net = weight_info_m.ChangeDataToD((dr["pr041_dec_net"].ToString()));
                    pe.pr041_dec_tare = weight_info_m.ChangeDataToD((dr["pr041_dec_tare"].ToString()));
                    pe.pr041_date_create = DateTime.Parse(dr["pr041_date_create"].ToString());
                    pe.pr041_id_creater = dr["pr041_id_creater"].ToString();
                    pe.pr041_var_terminal_ip = dr["pr041_var_terminal_ip"].ToString();
                    pe.pr041_var_prod_batch = dr["pr041_var_prod_batch"].ToString();
                    pe.pr041_var_material_batch = dr["pr041_var_material_batch"].ToString();
                    pe.pr041_id_main = dr["pr041_id_main"].ToString();
                    pe.pr041_flag_upload = dr["pr041_flag_upload"].ToString();
                    pe.pr041_flag_state = dr["pr041_flag_state"].ToString();
                    pe.pr041_var_unit = dr["pr041_var_unit"].ToString();
                    pe.pr041_used_scacle = dr["pr041_used_scacle"].ToString();
                    // Only the first matching row is used.
                    break;
                }
                dr.Close();
            }
            catch (SqlException exc)
            {
                Log.WriteLog("packtask.Get", exc.Message);

            }
            finally
            {
                myCon.Close();
                database.DisposeSqlConnection(myCon);
            }
            return pe;
        }
    }

    /// <summary>
    /// Payload wrapper serialized by upload. The field names become the JSON keys, so renaming one
    /// changes what the server receives.
    /// </summary>
    public class pr041_model {
        public string table;
        public List<pr041> rows;

        public string btn;
    }
}
