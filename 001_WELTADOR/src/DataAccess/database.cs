/*
 * Builds local SQL Server connections from App.config, sends queries and uploads to the server
 * over HTTP, and rebuilds the local schema. The table classes each open their own connection
 * through NewSqlConnection and release it through DisposeSqlConnection in a finally block, so no
 * connection is shared between calls. Query and Upload both wrap HttpUtils.HttpPost, treat an
 * empty response as a network failure, deserialize a RetResult and take int_result 0 as success.
 * The static ErrorMessage is shared by both and is overwritten by later calls, so it must be read
 * right after the call it belongs to. Query sets it on every outcome, Upload only on a server
 * failure. CreateDataBase drops and recreates every local table, discarding all local data.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WELTADOR.Utils;

namespace DataAccess
{
    /// <summary>
    /// 本地数据库与服务器地址
    /// </summary>
    public static partial class database
    {
        /// <summary>
        /// These settings are read once, when the class is first used. A missing key gives null,
        /// which string concatenation turns into an empty part such as "Data Source=;".
        /// </summary>
        public static string DataSourceUser = ConfigurationManager.AppSettings["DataSourceUser"];
        public static string DataSourcePassword = ConfigurationManager.AppSettings["DataSourcePassword"];
        public static string DatabaseSource = ConfigurationManager.AppSettings["DatabaseSource"];
        public static string DatabaseName = ConfigurationManager.AppSettings["DatabaseName"];
        public static string TerminalCode = ConfigurationManager.AppSettings["TerminalCode"];
        /// <summary>
        /// Holds the message of the most recent failing Query or Upload. It is static, so every
        /// caller shares it.
        /// </summary>
        public static string ErrorMessage = "";

        public static SqlConnection NewSqlConnection()
        {
            // Returns a new, unopened connection, and callers must call Open. ConnectTimeout is
            // read from App.config on every call instead of being cached like the fields above.
            return new SqlConnection("Data Source=" + DatabaseSource + ";Initial Catalog=" + DatabaseName + ";User ID=" + DataSourceUser
                + ";Password=" + DataSourcePassword + ";Connect Timeout=" + ConfigurationManager.AppSettings["ConnectTimeout"]);
        }

        public static void DisposeSqlConnection(SqlConnection connection)
        {
            // Accepts null so that cleanup code does not need its own check.
            if (connection != null)
                connection.Dispose();
        }

        /// <summary>
        /// 服务器地址，如 http://127.0.0.1:8080/；服务器IP取系统参数 ServerIP（Form_ip_setup 设置），未设置时取 App.config
        /// </summary>
        public static string GetWebServiceUrl()
        {
            string ip = fsys.Get("ServerIP");
            return "http://" + (ip != "" ? ip : ConfigurationManager.AppSettings["ServerIP"]) + ":" + ConfigurationManager.AppSettings["ServerPort"] + "/";
        }

        /// <summary>
        /// 表格列名改为显示标题：FieldName 每行为 {列名,标题}
        /// </summary>
        public static void UpdateFieldName(ref DataTable Table, string[,] FieldName)
        {
            if (Table == null)
                return;
            // GetLength(0) is the number of {column, caption} pairs. Pairs whose column is absent
            // are skipped silently. After renaming, the table can no longer be looked up by the
            // original names, so callers such as log_info.Load apply this last.
            for (int i = 0; i < FieldName.GetLength(0); i++)
            {
                if (Table.Columns.Contains(FieldName[i, 0]))
                    Table.Columns[FieldName[i, 0]].ColumnName = FieldName[i, 1];
            }
        }

        public static bool IsNumber(string value)
        {
            double d;
            // Null or "" returns false before parsing. double.TryParse uses the current culture
            // with float and thousands styles, so "1,000" and "1e3" count as numbers under an
            // en-US culture.
            return !string.IsNullOrEmpty(value) && double.TryParse(value, out d);
        }

        /// <summary>
        /// sys/queryInterface 查询，失败时返回 null 并记录 ErrorMessage
        /// </summary>
        public static JArray Query(string parameters)
        {
            // parameters is a form-encoded body, for example lock_info builds
            // "id_qry=lock_qry&var_mac=...&code=...". Values are sent as given.
            string strRsp = HttpUtils.HttpPost("sys/queryInterface", parameters);
            // An empty response string is the only network-failure signal checked here.
            if (strRsp == "")
            {
                ErrorMessage = "网络连接失败";
                return null;
            }
            // If the response is not valid JSON for RetResult, the deserializer throws and the
            // exception reaches the caller. lock_info.Download catches it.
            WELTADOR.Server.RetResult retResult = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(strRsp);
            if (retResult.int_result != 0)
            {
                ErrorMessage = retResult.var_result ?? "";
                return null;
            }
            ErrorMessage = "";
            // A successful reply whose data is not an array becomes an empty JArray. Callers can
            // therefore treat null as failure and an empty array as "no rows".
            return (retResult.data as JArray) ?? new JArray();
        }

        /// <summary>
        /// Base/updateFromTerminal 上传一张表的数据（model 为 {table, btn, rows}）
        /// </summary>
        public static AccessResult Upload(object model)
        {
            // The server expects a list, so one model is wrapped and posted as "datas=[{...}]".
            List<object> postDatas = new List<object>();
            postDatas.Add(model);
            string strRsp = HttpUtils.HttpPost("Base/updateFromTerminal", "datas=" + JsonConvert.SerializeObject(postDatas));
            // ErrorMessage is not changed on this path, so it may still hold an earlier message.
            if (strRsp == "")
                return AccessResult.TIMEOUT;
            WELTADOR.Server.RetResult retResult = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(strRsp);
            if (retResult.int_result == 0)
                return AccessResult.SUCCESS;
            ErrorMessage = retResult.var_result ?? "";
            return AccessResult.FAIL;
        }

        /// <summary>
        /// 恢复出厂：重建本地数据库的所有表
        /// </summary>
        public static void CreateDataBase()
        {
            // Each Create drops and recreates its own table and logs and swallows its own
            // SqlException, so one failing table does not stop the calls after it.
            material_info.Create();
            supplier_info.Create();
            pack_info.Create();
            weight_info.Create();
            remark.Create();
            material_inventory.Create();
            process_info.Create();
            material_inventory_location.Create();
            position_info.Create();
            fsys.Create();
            user_info.Create();
            log_info.Create();
            task_info.Create();
            task_info_m.Create();
            check_info.Create();
            bucket_info.Create();
            lock_info.Create();

            // The remaining five tables are defined inline. A SqlException in any statement skips
            // the rest of this block, and only that exception is logged.
            SqlConnection conn = NewSqlConnection();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                // Checking sys.tables first lets the drop run on a fresh database where the table
                // does not exist yet.
                cmd.CommandText = "IF EXISTS (SELECT * FROM sys.tables WHERE object_id = OBJECT_ID(N'[dbo].[mix_task_process]')) DROP TABLE mix_task_process";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE TABLE mix_task_process (id int primary Key IDENTITY,id_task nvarchar(80),var_task nvarchar(80),var_batch nvarchar(100),"
                    + "pr011_id_item nvarchar(80),pr011_int_mix nvarchar(20),pr012_int_line nvarchar(20),pr012_var_title nvarchar(100),pr012_flag_can nvarchar(20),pr012_flag_type nvarchar(20),"
                    + "pr012_var_dura nvarchar(40),pr012_var_PH nvarchar(40),pr012_var_conductivity nvarchar(40),pr012_var_speed nvarchar(40),pr012_var_temp nvarchar(40),"
                    + "pr012_var_min_dura nvarchar(40),pr012_var_max_dura nvarchar(40),pr012_var_min_temp nvarchar(40),pr012_var_max_temp nvarchar(40),"
                    + "pr012_var_min_speed nvarchar(40),pr012_var_max_speed nvarchar(40),pr012_var_min_ph nvarchar(40),pr012_var_max_ph nvarchar(40),"
                    + "pr012_var_min_cond nvarchar(40),pr012_var_max_cond nvarchar(40),pr012_var_custom nvarchar(max),"
                    + "pr012_flag_mix nvarchar(2),pr012_flag_custom nvarchar(2),pr012_flag_custom_comp nvarchar(2),pr012_flag_mix_comp nvarchar(2))";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "IF EXISTS (SELECT * FROM sys.tables WHERE object_id = OBJECT_ID(N'[dbo].[mix_task_detail]')) DROP TABLE mix_task_detail";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE TABLE mix_task_detail (id int primary Key IDENTITY,w01_id_task nvarchar(80),w01_var_task nvarchar(80),w01_var_batch nvarchar(100),"
                    + "w01_id_item nvarchar(80),w01_var_item nvarchar(80),w01_id_prod nvarchar(80),w01_var_prod nvarchar(80),w01_int_step int,w01_var_serial nvarchar(40),"
                    + "w01_flag_can nvarchar(20),w01_flag_mix nvarchar(2),w01_var_belong nvarchar(20),w01_int_process int,w01_id_pr011 nvarchar(80),w01_id_pr021 nvarchar(80),"
                    + "w01_flag_mixMaterial nvarchar(2),w01_id_container nvarchar(40))";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "IF EXISTS (SELECT * FROM sys.tables WHERE object_id = OBJECT_ID(N'[dbo].[prod041]')) DROP TABLE prod041";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE TABLE prod041 (id int primary Key IDENTITY,pr041_id nvarchar(80),pr041_bill_no nvarchar(80),pr041_id_item nvarchar(80),pr041_var_item nvarchar(80),"
                    + "pr041_var_prod_batch nvarchar(100),pr041_var_material_batch nvarchar(100),pr041_dec_net float,pr041_dec_tare float,pr041_dec_stand float,"
                    + "pr041_flag_upload nvarchar(2),pr041_flag_state nvarchar(10),pr041_var_unit nvarchar(10),pr041_date_create datetime,pr041_id_creater nvarchar(20),"
                    + "pr041_var_terminal_ip nvarchar(18),pr041_id_main nvarchar(80),pr041_used_scacle nvarchar(10),pr041_date_exp datetime)";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "IF EXISTS (SELECT * FROM sys.tables WHERE object_id = OBJECT_ID(N'[dbo].[prod04]')) DROP TABLE prod04";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE TABLE prod04 (id int primary Key IDENTITY,pr04_id nvarchar(80),pr04_bill_no nvarchar(80),pr04_id_item nvarchar(80),pr04_var_item_name nvarchar(80),"
                    + "pr04_dec_stand float,pr04_dec_max float,pr04_dec_min float,pr04_var_prod_batch nvarchar(100),pr04_var_material_batch nvarchar(100),pr04_int_pack int,"
                    + "pr04_flag_weight nvarchar(10),pr04_dec_tare float,pr04_flag_comp nvarchar(2),pr04_int_comp int,pr04_dec_comp float,pr04_id_unit nvarchar(10),pr04_date_exp datetime)";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "IF EXISTS (SELECT * FROM sys.tables WHERE object_id = OBJECT_ID(N'[dbo].[r001]')) DROP TABLE r001";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE TABLE r001 (id int primary Key IDENTITY,r001_int_id nvarchar(60),r001_remark nvarchar(256))";
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("database.CreateDataBase", e.Message);
                Log.WriteLog("database.CreateDataBase", e.ErrorCode.ToString());
            }
            finally
            {
                // Runs even after an exception, so the connection is released on every path.
                conn.Close();
                DisposeSqlConnection(conn);
            }
        }
    }
}
