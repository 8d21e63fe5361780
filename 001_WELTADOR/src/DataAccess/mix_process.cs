/*
 * Keeps a local SQL Server copy of one terminal's mixing work in step with a server reached
 * through HttpUtils.HttpPost on "sys/queryInterface". Task detail rows live in mix_task_detail and
 * per-step process rows in mix_task_process. Loader methods send the server an id_qry name and
 * deserialize a RetResult; on success they wipe the matching local rows and insert one row per
 * element of the returned JArray. Update methods then change flags, weights and step numbers on
 * those local rows, keyed by task, batch, line and sometimes item id. Every method that touches
 * the database opens its own connection from database.NewSqlConnection and closes and disposes it
 * in finally, and most failures are logged or turned into a 0 or false return rather than thrown.
 */
using WELTADOR.Gui;
using WELTADOR.Server;
using WELTADOR.Utils;
using InitGlobalVars;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using static WELTADOR.Gui.Form_popup;

namespace DataAccess
{
    /// <summary>
    /// A static helper class with no fields. The state shared between calls is the two local tables
    /// plus the InitCommonVars globals, which several methods read and UploadMixdetail writes
    /// through g_cur_mixtaskdetail.
    /// </summary>
    public class mix_process
    {

        /// <summary>
        /// 获取混料过程
        /// </summary>
        public static List<MixProces> GetProcessByTask(string id_task, string var_batch, string var_task)
        {
            // Returned as it stands, possibly empty or only partly filled, when the server reports
            // failure or an exception is caught part-way through the loop.
            List<MixProces> list = new List<MixProces>();

            // The connection is opened inside the try, so a failure to open is logged like any
            // other. The finally block closes and disposes it on every path, including the early
            // return below.
            SqlConnection con = database.NewSqlConnection();
            try
            {
                con.Open();
                SqlCommand sqlComm2 = con.CreateCommand();
                // Local rows for this task and batch are removed before the server is asked, so a
                // failed or empty server answer leaves the batch with no cached process rows at
                // all. The delete and the inserts that follow are separate statements with no
                // transaction, so an exception in mid-loop keeps whatever rows were inserted up to
                // that point. Null id_task or var_batch are matched as empty strings.
                sqlComm2.CommandText = "DELETE FROM mix_task_process where id_task=@id_task and var_batch=@var_batch";
                sqlComm2.Parameters.AddWithValue("@id_task", id_task ?? "");
                sqlComm2.Parameters.AddWithValue("@var_batch", var_batch ?? "");
                sqlComm2.ExecuteNonQuery();
                // The server query getProcessByTask receives only id_task. var_batch and var_task
                // are never sent to the server; they are used only to tag the rows stored locally.
                string arg = $"id_qry={"getProcessByTask"}&id_task={id_task}";
                string ret = HttpUtils.HttpPost("sys/queryInterface", arg);
                RetResult reuslt = JsonConvert.DeserializeObject<RetResult>(ret);
                // Any int_result other than ResultType.succeed ends here with an empty list, and
                // because the local delete has already run, the cache for this batch stays empty.
                // If ret cannot be turned into a RetResult, the exception is logged by the catch
                // block and the empty list is returned instead.
                if (reuslt.int_result != (int)ResultType.succeed)
                {
                    return list;
                }
                // reuslt.data is expected to be a JArray of JSON objects; if it is not, the as
                // cast yields null and the foreach throws, which the catch block logs. A property
                // missing from an element gives null from the JToken indexer, and each such field
                // is stored and returned as an empty string, so even numeric-looking fields such
                // as pr012_int_line stay strings throughout.
                foreach (var arrheader in reuslt.data as JArray)
                {
                    // This insert fills only the base process columns. pr012_var_custom,
                    // pr011_id_item, pr011_int_mix and the pr012 mix and custom flags are not
                    // written here, unlike the insert in GetProcessByTaskNo. The same command
                    // object is reused for every element, so its parameter collection is cleared
                    // before each row.
                    sqlComm2.CommandText = "  INSERT INTO  mix_task_process  (pr012_var_title, pr012_flag_can, pr012_flag_type, id_task, var_task, var_batch    , pr012_int_line, pr012_var_dura, pr012_var_PH, pr012_var_conductivity, pr012_var_speed , pr012_var_temp, pr012_var_min_dura, pr012_var_max_dura, pr012_var_min_temp, pr012_var_max_temp , pr012_var_min_speed, pr012_var_max_speed, pr012_var_min_ph, pr012_var_max_ph, pr012_var_min_cond, pr012_var_max_cond)values (@pr012_var_title, @pr012_flag_can, @pr012_flag_type, @id_task, @var_task, @var_batch    , @pr012_int_line, @pr012_var_dura, @pr012_var_PH, @pr012_var_conductivity, @pr012_var_speed , @pr012_var_temp, @pr012_var_min_dura, @pr012_var_max_dura, @pr012_var_min_temp, @pr012_var_max_temp , @pr012_var_min_speed, @pr012_var_max_speed, @pr012_var_min_ph, @pr012_var_max_ph, @pr012_var_min_cond, @pr012_var_max_cond)";
                    sqlComm2.Parameters.Clear();
                    sqlComm2.Parameters.AddWithValue("@pr012_var_title", arrheader["pr012_var_title"] == null ? "" : arrheader["pr012_var_title"].ToString());
                    sqlComm2.Parameters.AddWithValue("@pr012_flag_can", arrheader["pr012_flag_can"] == null ? "" : arrheader["pr012_flag_can"].ToString());
                    sqlComm2.Parameters.AddWithValue("@pr012_flag_type", arrheader["pr012_flag_type"] == null ? "" : arrheader["pr012_flag_type"].ToString());
                    // id_task, var_task and var_batch come from the arguments, not from the server
                    // element, so every inserted row carries the caller's keys. Unlike in the
                    // delete above, null arguments are not replaced by empty strings here.
                    sqlComm2.Parameters.AddWithValue("@id_task", id_task);
                    sqlComm2.Parameters.AddWithValue("@var_task", var_task);
                    sqlComm2.Parameters.AddWithValue("@var_batch", var_batch);
                    sqlComm2.Parameters.AddWithValue("@pr012_int_line", arrheader["pr012_int_line"] == null ? "" : arrheader["pr012_int_line"].ToString());
                    sqlComm2.Parameters.AddWithValue("@pr012_var_dura", arrheader["pr012_var_dura"] == null ? "" : arrheader["pr012_var_dura"].ToString());
                    sqlComm2.Parameters.AddWithValue("@pr012_var_PH", arrheader["pr012_var_PH"] == null ? "" : arrheader["pr012_var_PH"].ToString());
                    sqlComm2.Parameters.AddWithValue("@pr012_var_conductivity", arrheader["pr012_var_conductivity"] == null ? "" : arrheader["pr012_var_conductivity"].ToString());
                    sqlComm2.Parameters.AddWithValue("@pr012_var_speed", arrheader["pr012_var_speed"] == null ? "" : arrheader["pr012_var_speed"].ToString());
                    sqlComm2.Parameters.AddWithValue("@pr012_var_temp", arrheader["pr012_var_temp"] == null ? "" : arrheader["pr012_var_temp"].ToString());
                    sqlComm2.Parameters.AddWithValue("@pr012_var_min_dura", arrheader["pr012_var_min_dura"] == null ? "" : arrheader["pr012_var_min_dura"].ToString());
                    sqlComm2.Parameters.AddWithValue("@pr012_var_max_dura", arrheader["pr012_var_max_dura"] == null ? "" : arrheader["pr012_var_max_dura"].ToString());
                    sqlComm2.Parameters.AddWithValue("@pr012_var_min_temp", arrheader["pr012_var_min_temp"] == null ? "" : arrheader["pr012_var_min_temp"].ToString());
                    sqlComm2.Parameters.AddWithValue("@pr012_var_max_temp", arrheader["pr012_var_max_temp"] == null ? "" : arrheader["pr012_var_max_temp"].ToString());
                    sqlComm2.Parameters.AddWithValue("@pr012_var_min_speed", arrheader["pr012_var_min_speed"] == null ? "" : arrheader["pr012_var_min_speed"].ToString());
                    sqlComm2.Parameters.AddWithValue("@pr012_var_max_speed", arrheader["pr012_var_max_speed"] == null ? "" : arrheader["pr012_var_max_speed"].ToString());
                    sqlComm2.Parameters.AddWithValue("@pr012_var_min_ph", arrheader["pr012_var_min_ph"] == null ? "" : arrheader["pr012_var_min_ph"].ToString());
                    sqlComm2.Parameters.AddWithValue("@pr012_var_max_ph", arrheader["pr012_var_max_ph"] == null ? "" : arrheader["pr012_var_max_ph"].ToString());
                    sqlComm2.Parameters.AddWithValue("@pr012_var_min_cond", arrheader["pr012_var_min_cond"] == null ? "" : arrheader["pr012_var_min_cond"].ToString());
                    sqlComm2.Parameters.AddWithValue("@pr012_var_max_cond", arrheader["pr012_var_max_cond"] == null ? "" : arrheader["pr012_var_max_cond"].ToString());
                    sqlComm2.ExecuteNonQuery();
                    // The returned object mirrors the row just inserted, field by field, so
                    // callers get the values the local table now holds without reading them back.
                    MixProces myTask = new MixProces();
                    myTask.pr012_var_title = arrheader["pr012_var_title"] == null ? "" : arrheader["pr012_var_title"].ToString();
                    myTask.pr012_flag_can = arrheader["pr012_flag_can"] == null ? "" : arrheader["pr012_flag_can"].ToString();
                    myTask.pr012_flag_type = arrheader["pr012_flag_type"] == null ? "" : arrheader["pr012_flag_type"].ToString();
                    myTask.id_task = id_task;
                    myTask.var_task = var_task;
                    myTask.var_batch = var_batch;
                    myTask.pr012_int_line = arrheader["pr012_int_line"] == null ? "" : arrheader["pr012_int_line"].ToString();
                    myTask.pr012_var_dura = arrheader["pr012_var_dura"] == null ? "" : arrheader["pr012_var_dura"].ToString();
                    myTask.pr012_var_PH = arrheader["pr012_var_PH"] == null ? "" : arrheader["pr012_var_PH"].ToString();
                    myTask.pr012_var_conductivity = arrheader["pr012_var_conductivity"] == null ? "" : arrheader["pr012_var_conductivity"].ToString();
                    myTask.pr012_var_speed = arrheader["pr012_var_speed"] == null ? "" : arrheader["pr012_var_speed"].ToString();
                    myTask.pr012_var_temp = arrheader["pr012_var_temp"] == null ? "" : arrheader["pr012_var_temp"].ToString();
                    myTask.pr012_var_min_dura = arrheader["pr012_var_min_dura"] == null ? "" : arrheader["pr012_var_min_dura"].ToString();
                    myTask.pr012_var_max_dura = arrheader["pr012_var_max_dura"] == null ? "" : arrheader["pr012_var_max_dura"].ToString();
                    myTask.pr012_var_min_temp = arrheader["pr012_var_min_temp"] == null ? "" : arrheader["pr012_var_min_temp"].ToString();
                    myTask.pr012_var_max_temp = arrheader["pr012_var_max_temp"] == null ? "" : arrheader["pr012_var_max_temp"].ToString();
                    myTask.pr012_var_min_speed = arrheader["pr012_var_min_speed"] == null ? "" : arrheader["pr012_var_min_speed"].ToString();
                    myTask.pr012_var_max_speed = arrheader["pr012_var_max_speed"] == null ? "" : arrheader["pr012_var_max_speed"].ToString();
                    myTask.pr012_var_min_ph = arrheader["pr012_var_min_ph"] == null ? "" : arrheader["pr012_var_min_ph"].ToString();
                    myTask.pr012_var_max_ph = arrheader["pr012_var_max_ph"] == null ? "" : arrheader["pr012_var_max_ph"].ToString();
                    myTask.pr012_var_min_cond = arrheader["pr012_var_min_cond"] == null ? "" : arrheader["pr012_var_min_cond"].ToString();
                    myTask.pr012_var_max_cond = arrheader["pr012_var_max_cond"] == null ? "" : arrheader["pr012_var_max_cond"].ToString();
                    list.Add(myTask);
                }
            }
            catch (System.Exception ex)
            {
                // Only the message is logged. The exception is swallowed, and the caller receives
                // whatever list was built before the failure.
                Log.WriteLog("mix_process.GetProcessByTask", ex.Message);
            }
            finally
            {
                con.Close();
                database.DisposeSqlConnection(con);
            }
            return list;
        }

        /// <summary>
        /// 比较获取混料过程,有过程就返回,没有则重新取
        /// </summary>
        public static List<MixProces> GetProcessByTaskNo(string id_task, string var_batch, string var_task)
        {
            List<MixProces> list = new List<MixProces>();

            SqlConnection conn = database.NewSqlConnection();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                // Cache check: if the local table already holds process rows for this task and
                // batch, they are returned and the server is not contacted. This keeps the
                // progress flags written by the update methods. ResetProcessCustom deletes these
                // rows, so the next call here reloads from the server.
                cmd.CommandText = "SELECT * FROM mix_task_process where id_task=@id_task and var_batch=@var_batch";
                cmd.Parameters.AddWithValue("@id_task", id_task ?? "");
                cmd.Parameters.AddWithValue("@var_batch", var_batch ?? "");
                SqlDataReader reader = cmd.ExecuteReader();

                // Each cached row becomes a MixProces. A SQL NULL arrives as DBNull, whose
                // ToString is empty, so it also ends up as "". id_task, var_task and var_batch are
                // taken from the arguments, not from the row. A column missing from the table
                // makes the indexer throw, and the catch block then returns the rows read so far.
                while (reader.Read())
                {
                    MixProces myTask = new MixProces();
                    myTask.pr012_var_title = reader["pr012_var_title"] == null ? "" : reader["pr012_var_title"].ToString();
                    myTask.pr012_flag_can = reader["pr012_flag_can"] == null ? "" : reader["pr012_flag_can"].ToString();
                    myTask.pr012_flag_type = reader["pr012_flag_type"] == null ? "" : reader["pr012_flag_type"].ToString();
                    myTask.id_task = id_task;
                    myTask.var_task = var_task;
                    myTask.var_batch = var_batch;
                    myTask.pr012_int_line = reader["pr012_int_line"] == null ? "" : reader["pr012_int_line"].ToString();
                    myTask.pr012_var_dura = reader["pr012_var_dura"] == null ? "" : reader["pr012_var_dura"].ToString();
                    myTask.pr012_var_PH = reader["pr012_var_PH"] == null ? "" : reader["pr012_var_PH"].ToString();
                    myTask.pr012_var_conductivity = reader["pr012_var_conductivity"] == null ? "" : reader["pr012_var_conductivity"].ToString();
                    myTask.pr012_var_speed = reader["pr012_var_speed"] == null ? "" : reader["pr012_var_speed"].ToString();
                    myTask.pr012_var_temp = reader["pr012_var_temp"] == null ? "" : reader["pr012_var_temp"].ToString();
                    myTask.pr012_var_min_dura = reader["pr012_var_min_dura"] == null ? "" : reader["pr012_var_min_dura"].ToString();
                    myTask.pr012_var_max_dura = reader["pr012_var_max_dura"] == null ? "" : reader["pr012_var_max_dura"].ToString();
                    myTask.pr012_var_min_temp = reader["pr012_var_min_temp"] == null ? "" : reader["pr012_var_min_temp"].ToString();
                    myTask.pr012_var_max_temp = reader["pr012_var_max_temp"] == null ? "" : reader["pr012_var_max_temp"].ToString();
                    myTask.pr012_var_min_speed = reader["pr012_var_min_speed"] == null ? "" : reader["pr012_var_min_speed"].ToString();
                    myTask.pr012_var_max_speed = reader["pr012_var_max_speed"] == null ? "" : reader["pr012_var_max_speed"].ToString();
                    myTask.pr012_var_min_ph = reader["pr012_var_min_ph"] == null ? "" : reader["pr012_var_min_ph"].ToString();
                    myTask.pr012_var_max_ph = reader["pr012_var_max_ph"] == null ? "" : reader["pr012_var_max_ph"].ToString();
                    myTask.pr012_var_min_cond = reader["pr012_var_min_cond"] == null ? "" : reader["pr012_var_min_cond"].ToString();
                    myTask.pr012_var_max_cond = reader["pr012_var_max_cond"] == null ? "" : reader["pr012_var_max_cond"].ToString();
                    myTask.pr012_var_custom = reader["pr012_var_custom"] == null ? "" : reader["pr012_var_custom"].ToString();

                    // Unlike GetProcessByTask, this path also reads the item id, the mix amount,
                    // and the mix and custom completion flags. The weight and state update methods
                    // below filter on these fields.
                    myTask.pr011_id_item = reader["pr011_id_item"] == null ? "" : reader["pr011_id_item"].ToString();
                    myTask.pr011_int_mix = reader["pr011_int_mix"] == null ? "" : reader["pr011_int_mix"].ToString();
                    myTask.pr012_flag_mix = reader["pr012_flag_mix"] == null ? "" : reader["pr012_flag_mix"].ToString();
                    myTask.pr012_flag_custom = reader["pr012_flag_custom"] == null ? "" : reader["pr012_flag_custom"].ToString();
                    myTask.pr012_flag_custom_comp = reader["pr012_flag_custom_comp"] == null ? "" : reader["pr012_flag_custom_comp"].ToString();
                    myTask.pr012_flag_mix_comp = reader["pr012_flag_mix_comp"] == null ? "" : reader["pr012_flag_mix_comp"].ToString();

                    list.Add(myTask);
                }

                // Any cached row at all means the whole cached set is returned; nothing compares
                // it with what the server currently holds.
                if (list.Count > 0)
                {
                    return list;
                }

                // The reader must be closed before the same connection runs the inserts below. A
                // SqlConnection allows only one open data reader at a time unless multiple active
                // result sets are enabled.
                reader.Close();
                // The server query getProcessByTaskNo is sent with only id_task. var_batch and
                // var_task are applied locally when the rows are stored.
                string arg = $"id_qry={"getProcessByTaskNo"}&id_task={id_task}";
                string ret = HttpUtils.HttpPost("sys/queryInterface", arg);
                RetResult reuslt = JsonConvert.DeserializeObject<RetResult>(ret);
                // On server failure the empty list is returned and nothing is stored, so the next
                // call tries the server again.
                if (reuslt.int_result != (int)ResultType.succeed)
                {
                    return list;
                }
                foreach (var arrheader in reuslt.data as JArray)
                {
                    // This insert writes the full column set, including the custom and item
                    // fields. Worked case: a server element with pr012_int_line 3 and
                    // pr012_flag_custom "1" is stored with pr012_flag_mix, pr012_flag_custom_comp
                    // and pr012_flag_mix_comp all set to "N". Every freshly loaded step therefore
                    // starts as not mixed and not completed, whatever the server sent for those
                    // three flags.
                    cmd.CommandText = "  INSERT INTO  mix_task_process  (pr012_var_title, pr012_flag_can, pr012_flag_type, id_task, var_task, var_batch    , pr012_int_line, pr012_var_dura, pr012_var_PH, pr012_var_conductivity, pr012_var_speed , pr012_var_temp, pr012_var_min_dura, pr012_var_max_dura, pr012_var_min_temp, pr012_var_max_temp , pr012_var_min_speed, pr012_var_max_speed, pr012_var_min_ph, pr012_var_max_ph, pr012_var_min_cond, pr012_var_max_cond,pr012_var_custom,pr011_id_item,pr011_int_mix,pr012_flag_mix,pr012_flag_custom,pr012_flag_custom_comp,pr012_flag_mix_comp)values (@pr012_var_title, @pr012_flag_can, @pr012_flag_type, @id_task, @var_task, @var_batch    , @pr012_int_line, @pr012_var_dura, @pr012_var_PH, @pr012_var_conductivity, @pr012_var_speed , @pr012_var_temp, @pr012_var_min_dura, @pr012_var_max_dura, @pr012_var_min_temp, @pr012_var_max_temp , @pr012_var_min_speed, @pr012_var_max_speed, @pr012_var_min_ph, @pr012_var_max_ph, @pr012_var_min_cond, @pr012_var_max_cond,@pr012_var_custom,@pr011_id_item,@pr011_int_mix,@pr012_flag_mix,@pr012_flag_custom,@pr012_flag_custom_comp,@pr012_flag_mix_comp)";
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@pr012_var_title", arrheader["pr012_var_title"] == null ? "" : arrheader["pr012_var_title"].ToString());
                    cmd.Parameters.AddWithValue("@pr012_flag_can", arrheader["pr012_flag_can"] == null ? "" : arrheader["pr012_flag_can"].ToString());
                    cmd.Parameters.AddWithValue("@pr012_flag_type", arrheader["pr012_flag_type"] == null ? "" : arrheader["pr012_flag_type"].ToString());
                    cmd.Parameters.AddWithValue("@id_task", id_task);
                    cmd.Parameters.AddWithValue("@var_task", var_task);
                    cmd.Parameters.AddWithValue("@var_batch", var_batch);
                    cmd.Parameters.AddWithValue("@pr012_int_line", arrheader["pr012_int_line"] == null ? "" : arrheader["pr012_int_line"].ToString());
                    cmd.Parameters.AddWithValue("@pr012_var_dura", arrheader["pr012_var_dura"] == null ? "" : arrheader["pr012_var_dura"].ToString());
                    cmd.Parameters.AddWithValue("@pr012_var_PH", arrheader["pr012_var_PH"] == null ? "" : arrheader["pr012_var_PH"].ToString());
                    cmd.Parameters.AddWithValue("@pr012_var_conductivity", arrheader["pr012_var_conductivity"] == null ? "" : arrheader["pr012_var_conductivity"].ToString());
                    cmd.Parameters.AddWithValue("@pr012_var_speed", arrheader["pr012_var_speed"] == null ? "" : arrheader["pr012_var_speed"].ToString());
                    cmd.Parameters.AddWithValue("@pr012_var_temp", arrheader["pr012_var_temp"] == null ? "" : arrheader["pr012_var_temp"].ToString());
                    cmd.Parameters.AddWithValue("@pr012_var_min_dura", arrheader["pr012_var_min_dura"] == null ? "" : arrheader["pr012_var_min_dura"].ToString());
                    cmd.Parameters.AddWithValue("@pr012_var_max_dura", arrheader["pr012_var_max_dura"] == null ? "" : arrheader["pr012_var_max_dura"].ToString());
                    cmd.Parameters.AddWithValue("@pr012_var_min_temp", arrheader["pr012_var_min_temp"] == null ? "" : arrheader["pr012_var_min_temp"].ToString());
                    cmd.Parameters.AddWithValue("@pr012_var_max_temp", arrheader["pr012_var_max_temp"] == null ? "" : arrheader["pr012_var_max_temp"].ToString());
                    cmd.Parameters.AddWithValue("@pr012_var_min_speed", arrheader["pr012_var_min_speed"] == null ? "" : arrheader["pr012_var_min_speed"].ToString());
                    cmd.Parameters.AddWithValue("@pr012_var_max_speed", arrheader["pr012_var_max_speed"] == null ? "" : arrheader["pr012_var_max_speed"].ToString());
                    cmd.Parameters.AddWithValue("@pr012_var_min_ph", arrheader["pr012_var_min_ph"] == null ? "" : arrheader["pr012_var_min_ph"].ToString());
                    cmd.Parameters.AddWithValue("@pr012_var_max_ph", arrheader["pr012_var_max_ph"] == null ? "" : arrheader["pr012_var_max_ph"].ToString());
                    cmd.Parameters.AddWithValue("@pr012_var_min_cond", arrheader["pr012_var_min_cond"] == null ? "" : arrheader["pr012_var_min_cond"].ToString());
                    cmd.Parameters.AddWithValue("@pr012_var_max_cond", arrheader["pr012_var_max_cond"] == null ? "" : arrheader["pr012_var_max_cond"].ToString());
                    cmd.Parameters.AddWithValue("@pr012_var_custom", arrheader["pr012_var_custom"] == null ? "" : arrheader["pr012_var_custom"].ToString());
                    cmd.Parameters.AddWithValue("@pr011_id_item", arrheader["pr011_id_item"] == null ? "" : arrheader["pr011_id_item"].ToString());
                    cmd.Parameters.AddWithValue("@pr011_int_mix", arrheader["pr011_int_mix"] == null ? "" : arrheader["pr011_int_mix"].ToString());
                    cmd.Parameters.AddWithValue("@pr012_flag_mix", "N");
                    cmd.Parameters.AddWithValue("@pr012_flag_custom", arrheader["pr012_flag_custom"] == null ? "" : arrheader["pr012_flag_custom"].ToString());
                    cmd.Parameters.AddWithValue("@pr012_flag_custom_comp", "N");
                    cmd.Parameters.AddWithValue("@pr012_flag_mix_comp", "N");
                    cmd.ExecuteNonQuery();
                    // The list object is built with the same forced "N" flags as the stored row,
                    // so the returned list and the cache agree until an update method changes the
                    // table.
                    MixProces myTask = new MixProces();
                    myTask.pr012_var_title = arrheader["pr012_var_title"] == null ? "" : arrheader["pr012_var_title"].ToString();
                    myTask.pr012_flag_can = arrheader["pr012_flag_can"] == null ? "" : arrheader["pr012_flag_can"].ToString();
                    myTask.pr012_flag_type = arrheader["pr012_flag_type"] == null ? "" : arrheader["pr012_flag_type"].ToString();
                    myTask.id_task = id_task;
                    myTask.var_task = var_task;
                    myTask.var_batch = var_batch;
                    myTask.pr012_int_line = arrheader["pr012_int_line"] == null ? "" : arrheader["pr012_int_line"].ToString();
                    myTask.pr012_var_dura = arrheader["pr012_var_dura"] == null ? "" : arrheader["pr012_var_dura"].ToString();
                    myTask.pr012_var_PH = arrheader["pr012_var_PH"] == null ? "" : arrheader["pr012_var_PH"].ToString();
                    myTask.pr012_var_conductivity = arrheader["pr012_var_conductivity"] == null ? "" : arrheader["pr012_var_conductivity"].ToString();
                    myTask.pr012_var_speed = arrheader["pr012_var_speed"] == null ? "" : arrheader["pr012_var_speed"].ToString();
                    myTask.pr012_var_temp = arrheader["pr012_var_temp"] == null ? "" : arrheader["pr012_var_temp"].ToString();
                    myTask.pr012_var_min_dura = arrheader["pr012_var_min_dura"] == null ? "" : arrheader["pr012_var_min_dura"].ToString();
                    myTask.pr012_var_max_dura = arrheader["pr012_var_max_dura"] == null ? "" : arrheader["pr012_var_max_dura"].ToString();
                    myTask.pr012_var_min_temp = arrheader["pr012_var_min_temp"] == null ? "" : arrheader["pr012_var_min_temp"].ToString();
                    myTask.pr012_var_max_temp = arrheader["pr012_var_max_temp"] == null ? "" : arrheader["pr012_var_max_temp"].ToString();
                    myTask.pr012_var_min_speed = arrheader["pr012_var_min_speed"] == null ? "" : arrheader["pr012_var_min_speed"].ToString();
                    myTask.pr012_var_max_speed = arrheader["pr012_var_max_speed"] == null ? "" : arrheader["pr012_var_max_speed"].ToString();
                    myTask.pr012_var_min_ph = arrheader["pr012_var_min_ph"] == null ? "" : arrheader["pr012_var_min_ph"].ToString();
                    myTask.pr012_var_max_ph = arrheader["pr012_var_max_ph"] == null ? "" : arrheader["pr012_var_max_ph"].ToString();
                    myTask.pr012_var_min_cond = arrheader["pr012_var_min_cond"] == null ? "" : arrheader["pr012_var_min_cond"].ToString();
                    myTask.pr012_var_max_cond = arrheader["pr012_var_max_cond"] == null ? "" : arrheader["pr012_var_max_cond"].ToString();
                    myTask.pr012_var_custom = arrheader["pr012_var_custom"] == null ? "" : arrheader["pr012_var_custom"].ToString();
                    myTask.pr011_id_item = arrheader["pr011_id_item"] == null ? "" : arrheader["pr011_id_item"].ToString();
                    myTask.pr011_int_mix = arrheader["pr011_int_mix"] == null ? "" : arrheader["pr011_int_mix"].ToString();
                    myTask.pr012_flag_custom = arrheader["pr012_flag_custom"] == null ? "" : arrheader["pr012_flag_custom"].ToString();
                    myTask.pr012_flag_mix = "N";
                    myTask.pr012_flag_custom_comp = "N";
                    myTask.pr012_flag_mix_comp = "N";
                    list.Add(myTask);
                }
            }
            catch (System.Exception ex)
            {
                // As in GetProcessByTask, exceptions are logged and the partly built list is
                // returned.
                Log.WriteLog("mix_process.GetProcessByTaskNo", ex.Message);
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            return list;
        }

        /// <summary>
        /// 重置自定义过程
        /// </summary>
        public static bool ResetProcessCustom(string id_task, string var_batch)
        {
            // Returns true only when the server accepts the ResetMix request. A server refusal or
            // an exception leaves the result false.
            bool reuslt = false;
            SqlConnection connection = database.NewSqlConnection();
            try
            {
                connection.Open();
                SqlCommand cmd = connection.CreateCommand();
                // Local process rows for the batch are deleted before the server call and stay
                // deleted even if the server refuses. The next GetProcessByTaskNo call therefore
                // finds an empty cache and fetches a fresh set from the server, with all progress
                // flags back at "N".
                cmd.CommandText = "DELETE FROM mix_task_process where id_task=@id_task and var_batch=@var_batch";
                cmd.Parameters.AddWithValue("@id_task", id_task ?? "");
                cmd.Parameters.AddWithValue("@var_batch", var_batch ?? "");
                cmd.ExecuteNonQuery();
                // Unlike the process queries, ResetMix is sent with both id_task and var_batch.
                string arg = $"id_qry={"ResetMix"}&id_task={id_task}&var_batch={var_batch}";
                string ret = HttpUtils.HttpPost("sys/queryInterface", arg);
                RetResult retret = JsonConvert.DeserializeObject<RetResult>(ret);
                if (retret.int_result != (int)ResultType.succeed)
                {
                    reuslt = false;
                    return reuslt;
                }
                else
                {
                    reuslt = true;
                }
            }
            catch (System.Exception ex)
            {
                Log.WriteLog("mix_process.ResetProcessCustom", ex.Message);
            }
            finally
            {
                connection.Close();
                database.DisposeSqlConnection(connection);
            }
            return reuslt;
        }

        /// <summary>
        /// 更新投料步骤的自定义计量状态
        /// </summary>
        public static bool updateProcessCustom(string id_task, string var_batch, string int_line, string cur_customvalue, string flag_comp)
        {
            bool result = false;
            SqlConnection connection = database.NewSqlConnection();
            try
            {
                connection.Open();
                SqlCommand cmd = connection.CreateCommand();
                // The parameters are attached once, before the first command text, and stay on
                // cmd, so all three updates below reuse them. pr012_var_temp is also written by
                // updateProcessState. Between the two methods it ends at 'Y' for a custom '投料' row
                // once both the custom value and the mix step are marked 'Y', in whichever order
                // the two calls happen.
                cmd.Parameters.AddWithValue("@cur_customvalue", cur_customvalue ?? "");
                cmd.Parameters.AddWithValue("@flag_comp", flag_comp ?? "");
                cmd.Parameters.AddWithValue("@id_task", id_task ?? "");
                cmd.Parameters.AddWithValue("@var_batch", var_batch ?? "");
                cmd.Parameters.AddWithValue("@int_line", int_line ?? "");
                // The three updates split the custom rows of one line by type and by mix
                // completion. First case: a '投料' row whose pr012_flag_mix_comp is not 'Y' gets
                // only the new custom value and pr012_flag_custom_comp. In SQL a NULL in
                // pr012_flag_mix_comp or pr012_flag_type fails both the = and the != test, so such
                // rows match none of these statements.
                cmd.CommandText = "update mix_task_process set pr012_var_custom = @cur_customvalue,pr012_flag_custom_comp=@flag_comp where id_task=@id_task and var_batch=@var_batch and pr012_int_line=@int_line and pr012_flag_custom = '1' and pr012_flag_type='投料' and pr012_flag_mix_comp!='Y'";
                cmd.ExecuteNonQuery();
                // Second case: the same kind of '投料' row whose mix step is already 'Y' also gets
                // pr012_var_temp set to 'Y'. For example, with flag_comp 'Y', a row with
                // pr012_flag_mix_comp 'Y' ends with pr012_flag_custom_comp 'Y' and pr012_var_temp
                // 'Y'. The same row with pr012_flag_mix_comp 'N' keeps its pr012_var_temp.
                cmd.CommandText = "update mix_task_process set pr012_var_custom = @cur_customvalue,pr012_flag_custom_comp=@flag_comp,pr012_var_temp='Y' where id_task=@id_task and var_batch=@var_batch and pr012_int_line=@int_line and pr012_flag_custom = '1' and pr012_flag_type='投料' and pr012_flag_mix_comp='Y'";
                cmd.ExecuteNonQuery();
                // Third case: a custom row of any other type gets pr012_var_temp 'Y' without any
                // check on pr012_flag_mix_comp. That 'Y' is written whatever flag_comp holds, so a
                // call with flag_comp 'N' still sets pr012_var_temp to 'Y' for these rows.
                cmd.CommandText = "update mix_task_process set pr012_var_custom = @cur_customvalue,pr012_flag_custom_comp=@flag_comp,pr012_var_temp='Y' where id_task=@id_task and var_batch=@var_batch and pr012_int_line=@int_line and pr012_flag_custom = '1' and pr012_flag_type!='投料'";
                cmd.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                Log.WriteLog("mix_process.updateProcessCustom", ex.Message);
            }
            finally
            {
                connection.Close();
                database.DisposeSqlConnection(connection);
            }
            return result;
        }

        /// <summary>
        /// 更新投料步骤计量状态
        /// </summary>
        public static int updateFirstWeight(MixProces mp, string int_line, string netweight,string unit)
        {
            SqlConnection connection = database.NewSqlConnection();
            try
            {
                connection.Open();
                SqlCommand cmd = connection.CreateCommand();
                // Records the first weighing for one line and item. The net weight goes into
                // pr012_var_min_dura and its unit into pr012_var_min_temp, both stored as the
                // strings given. The row is matched by mp's task and batch, the int_line argument
                // and mp.pr011_id_item, so mp needs pr011_id_item filled in, as GetProcessByTaskNo
                // provides.
                cmd.CommandText = "update mix_task_process set pr012_var_min_dura= @netweight,pr012_var_min_temp=@unit where id_task=@id_task and var_batch=@var_batch and pr012_int_line=@int_line and pr011_id_item=@id_item";
                cmd.Parameters.AddWithValue("@netweight", netweight ?? "");
                cmd.Parameters.AddWithValue("@unit", unit ?? "");
                cmd.Parameters.AddWithValue("@id_task", mp.id_task ?? "");
                cmd.Parameters.AddWithValue("@var_batch", mp.var_batch ?? "");
                cmd.Parameters.AddWithValue("@int_line", int_line ?? "");
                cmd.Parameters.AddWithValue("@id_item", mp.pr011_id_item ?? "");
                cmd.ExecuteNonQuery();
                // 1 means the update ran without an exception, even if it matched no rows; 0 means
                // an exception occurred, and it is not logged. A null mp also ends as 0, because
                // mp is first read inside the try.
                return 1;
            }
            catch (System.Exception)
            {
                return 0;
            }
            finally
            {
                connection.Close();
                database.DisposeSqlConnection(connection);
            }
        }

        /// <summary>
        /// 更新投料步骤计量状态
        /// </summary>
        public static int updateSecondWeight(MixProces mp, string int_line, string netweight, string unit)
        {
            SqlConnection connection = database.NewSqlConnection();
            try
            {
                connection.Open();
                SqlCommand cmd = connection.CreateCommand();
                // Second-weighing counterpart of updateFirstWeight. It uses the same row key, but
                // the weight goes to pr012_var_max_dura and the unit to pr012_var_max_temp, so
                // both readings are kept side by side on the row.
                cmd.CommandText = "update mix_task_process set pr012_var_max_dura= @netweight,pr012_var_max_temp=@unit where id_task=@id_task and var_batch=@var_batch and pr012_int_line=@int_line and pr011_id_item=@id_item";
                cmd.Parameters.AddWithValue("@netweight", netweight ?? "");
                cmd.Parameters.AddWithValue("@unit", unit ?? "");
                cmd.Parameters.AddWithValue("@id_task", mp.id_task ?? "");
                cmd.Parameters.AddWithValue("@var_batch", mp.var_batch ?? "");
                cmd.Parameters.AddWithValue("@int_line", int_line ?? "");
                cmd.Parameters.AddWithValue("@id_item", mp.pr011_id_item ?? "");
                cmd.ExecuteNonQuery();
                return 1;
            }
            catch (System.Exception)
            {
                return 0;
            }
            finally
            {
                connection.Close();
                database.DisposeSqlConnection(connection);
            }
        }

        /// <summary>
        /// 补料第一次计量
        /// </summary>
        public static int updateFirstWeightAppend(MixProces mp, string int_line, decimal netweight, string unit)
        {
            SqlConnection connection = database.NewSqlConnection();
            // Top-up weights are accumulated in kilograms. A reading with unit "g" is divided by
            // 1000 first; any other unit string, including "kg" or null, is taken as already in
            // kilograms.
            if(unit=="g")
            {
                netweight = netweight / 1000;
            }
            decimal MinNetWeight = 0;
            // The previous running total is read from mp.pr012_var_min_speed, not from the table,
            // so mp must hold the value last stored for this row. A missing or unparsable value
            // counts as 0, because TryParse then leaves MinNetWeight at 0. Parsing uses the
            // current culture's number format.
            decimal.TryParse(mp.pr012_var_min_speed, out MinNetWeight);
            // Worked example: mp.pr012_var_min_speed "1.5" and a reading of 250 with unit "g"
            // gives 0.25, so 1.75 is written. mp itself is not changed, so a second call with the
            // same unchanged mp would again start from 1.5.
            decimal newweight = MinNetWeight + netweight;
            try
            {
                connection.Open();
                SqlCommand cmd = connection.CreateCommand();
                // The total is stored as text with the unit fixed to 'kg', and pr012_var_min_cond
                // is set to 'Y'. updateSecondWeightAppend sets that column back to empty, so it
                // reads 'Y' only between a first top-up call and the matching second one.
                cmd.CommandText = "update mix_task_process set pr012_var_min_speed= @newweight,pr012_var_min_ph='kg',pr012_var_min_cond='Y' where id_task=@id_task and var_batch=@var_batch and pr012_int_line=@int_line and pr011_id_item=@id_item";
                cmd.Parameters.AddWithValue("@newweight", newweight.ToString());
                cmd.Parameters.AddWithValue("@id_task", mp.id_task ?? "");
                cmd.Parameters.AddWithValue("@var_batch", mp.var_batch ?? "");
                cmd.Parameters.AddWithValue("@int_line", int_line ?? "");
                cmd.Parameters.AddWithValue("@id_item", mp.pr011_id_item ?? "");
                cmd.ExecuteNonQuery();
                return 1;
            }
            catch (System.Exception)
            {
                return 0;
            }
            finally
            {
                connection.Close();
                database.DisposeSqlConnection(connection);
            }
        }

        /// <summary>
        /// 补料更新投料步骤计量状态
        /// </summary>
        public static int updateSecondWeightAppend(MixProces mp, string int_line, decimal netweight, string unit)
        {
            SqlConnection connection = database.NewSqlConnection();
            if(unit=="g")
            {
                netweight = netweight / 1000;
            }
            decimal MaxNetWeight = 0;
            // Same conversion and accumulation as updateFirstWeightAppend, but the running total
            // comes from mp.pr012_var_max_speed. Example: a stored "0.8" plus a reading of 0.3
            // with unit "kg" writes 1.1.
            decimal.TryParse(mp.pr012_var_max_speed, out MaxNetWeight);
            decimal newweight = MaxNetWeight + netweight;
            try
            {
                connection.Open();
                SqlCommand cmd = connection.CreateCommand();
                // Stores the new total in pr012_var_max_speed with 'kg' in pr012_var_max_ph, and
                // empties pr012_var_min_cond, clearing the 'Y' written by the first top-up call.
                cmd.CommandText = "update mix_task_process set pr012_var_max_speed= @newweight,pr012_var_max_ph='kg',pr012_var_min_cond='' where id_task=@id_task and var_batch=@var_batch and pr012_int_line=@int_line and pr011_id_item=@id_item";
                cmd.Parameters.AddWithValue("@newweight", newweight.ToString());
                cmd.Parameters.AddWithValue("@id_task", mp.id_task ?? "");
                cmd.Parameters.AddWithValue("@var_batch", mp.var_batch ?? "");
                cmd.Parameters.AddWithValue("@int_line", int_line ?? "");
                cmd.Parameters.AddWithValue("@id_item", mp.pr011_id_item ?? "");
                cmd.ExecuteNonQuery();
                return 1;
            }
            catch (System.Exception)
            {
                return 0;
            }
            finally
            {
                connection.Close();
                database.DisposeSqlConnection(connection);
            }
        }

        /// <summary>
        /// 更新混料步骤完成状态
        /// </summary>
        public static int updateProcessState(MixProces mp, string int_line, string flag_step_comp, string flag_comp)
        {
            SqlConnection connection = database.NewSqlConnection();
            try
            {
                connection.Open();
                SqlCommand cmd = connection.CreateCommand();
                // The parameters are attached once and shared by all three updates. The WHERE
                // clauses split the rows of one line and item by pr012_flag_custom and
                // pr012_flag_custom_comp, so each row matches at most one statement. No statement
                // changes those two columns, so the order of the statements does not affect the
                // result. Rows whose pr012_flag_custom is neither '0' nor '1' are left untouched.
                cmd.Parameters.AddWithValue("@flag_step_comp", flag_step_comp ?? "");
                cmd.Parameters.AddWithValue("@flag_comp", flag_comp ?? "");
                cmd.Parameters.AddWithValue("@id_task", mp.id_task ?? "");
                cmd.Parameters.AddWithValue("@var_batch", mp.var_batch ?? "");
                cmd.Parameters.AddWithValue("@int_line", int_line ?? "");
                cmd.Parameters.AddWithValue("@id_item", mp.pr011_id_item ?? "");
                // Non-custom row: pr012_var_temp simply follows the step-completion flag. Example:
                // flag_step_comp 'Y' and flag_comp 'N' give pr012_flag_mix_comp 'Y',
                // pr012_flag_mix 'N' and pr012_var_temp 'Y'.
                cmd.CommandText = "update mix_task_process set pr012_flag_mix_comp= @flag_step_comp,pr012_flag_mix=@flag_comp,pr012_var_temp=@flag_step_comp where id_task=@id_task and var_batch=@var_batch and pr012_int_line=@int_line and pr011_id_item=@id_item and pr012_flag_custom='0'";
                cmd.ExecuteNonQuery();

                // Custom row whose custom value is not yet complete: pr012_var_temp is forced to
                // 'N' even when the step is marked complete. A later updateProcessCustom call sets
                // it to 'Y' once it sees pr012_flag_mix_comp 'Y'. A NULL pr012_flag_custom_comp
                // fails the != test, so such a row matches neither this statement nor the next.
                cmd.CommandText = "update mix_task_process set pr012_flag_mix_comp= @flag_step_comp,pr012_flag_mix=@flag_comp,pr012_var_temp='N' where id_task=@id_task and var_batch=@var_batch and pr012_int_line=@int_line and pr011_id_item=@id_item and pr012_flag_custom='1' and pr012_flag_custom_comp!='Y'";
                cmd.ExecuteNonQuery();

                // Custom row whose custom value is already complete: pr012_var_temp follows
                // flag_step_comp, just as for non-custom rows.
                cmd.CommandText = "update mix_task_process set pr012_flag_mix_comp= @flag_step_comp,pr012_flag_mix=@flag_comp,pr012_var_temp=@flag_step_comp where id_task=@id_task and var_batch=@var_batch and pr012_int_line=@int_line and pr011_id_item=@id_item and pr012_flag_custom='1' and pr012_flag_custom_comp='Y'";
                cmd.ExecuteNonQuery();
                // Returns 1 once all three statements have run, whether or not any rows matched.
                // Returns 0 if any of them threw; the statements that ran before the failure stay
                // applied.
                return 1;
            }
            catch (System.Exception)
            {
                return 0;
            }
            finally
            {
                connection.Close();
                database.DisposeSqlConnection(connection);
            }
        }
        /// <summary>
        /// 更新混料步骤完成状态
        /// </summary>
        public static int updateProcessCompState(string id_task, string var_batch, string int_line)
        {
            SqlConnection connection = database.NewSqlConnection();
            try
            {
                connection.Open();
                SqlCommand cmd = connection.CreateCommand();
                // Unlike updateProcessState, this sets pr012_flag_mix to 'Y' for every item row at
                // the given line, with no filter on item or custom flags, and leaves the other
                // flags as they are.
                cmd.CommandText = "update mix_task_process set pr012_flag_mix='Y' where id_task=@id_task and var_batch=@var_batch and pr012_int_line=@int_line";
                cmd.Parameters.AddWithValue("@id_task", id_task ?? "");
                cmd.Parameters.AddWithValue("@var_batch", var_batch ?? "");
                cmd.Parameters.AddWithValue("@int_line", int_line ?? "");
                cmd.ExecuteNonQuery();
                return 1;
            }
            catch (System.Exception)
            {
                return 0;
            }
            finally
            {
                connection.Close();
                database.DisposeSqlConnection(connection);
            }
        }

        /// <summary>
        /// Builds a top-up bill on the server for one item: a pr06 header and one pr061 detail row
        /// carrying error as its weight with unit 'kg'. The bill is sent through
        /// task_info.InsertTask and the outcome is shown to the operator in a popup. Nothing is
        /// written to the local tables, and exceptions are logged.
        /// </summary>
        public static void uploadAppendtask(MixProces mp, string int_line, decimal error)
        {
            try
            {
                pr06 head = new pr06();
                head.childdata = new pr06_child();
                head.pr06_id = System.Guid.NewGuid().ToString();
                head.pr06_flag_state = "正常";
                // Formatting Now as text and parsing it back drops the fractional seconds, so all
                // four header dates share one value at whole-second precision. The round trip
                // relies on DateTime.Parse in the current culture accepting the yyyy-MM-dd
                // HH:mm:ss form.
                head.pr06_date_create = head.pr06_date_bill = head.pr06_date_audit_act =  head.pr06_date_audit = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                // The creator is the currently selected user from InitCommonVars;
                // process_batch_finish reports g_Select_Check_User instead.
                head.pr06_id_creater = InitCommonVars.g_Select_User;
                head.pr06_id_main = "terminal";
                head.pr06_var_pr02_bill = mp.id_task;
                head.pr06_var_batch_ori = mp.var_batch;
                head.pr06_id_table = "pr06";
                head.pr06_flag_comp = "N";
                head.pr06_flag_comp_formula = "N";
                // The request is nested: pr06_m.rows carries the header, the header's
                // childdata.pr061 carries pr061_m, and pr061_m.rows carries the detail rows.
                pr06_model pr06_m = new pr06_model();
                pr061_model pr061_m = new pr061_model();
                head.childdata.pr061 = pr061_m;
                List<pr061> listDetail = new List<pr061>();

                head.pr06_var_pr02_bill = mp.id_task;

                // The single detail row links back to the header through pr061_id_main equal to
                // pr06_id and gets a fresh Guid of its own. It copies the item id from mp and the
                // creation date from the header; the quantity is fixed at "1".
                pr061 detail = new pr061();
                detail.pr061_id = System.Guid.NewGuid().ToString();
                detail.pr061_flag_state = "正常";
                detail.pr061_date_create = head.pr06_date_create;
                // error.ToString() uses the current culture's decimal separator.
                detail.pr061_dec_weight = error.ToString();
                detail.pr061_id_creater = InitCommonVars.g_Select_User;
                detail.pr061_id_item = mp.pr011_id_item;
                detail.pr061_dec_qty = "1";
                detail.pr061_id_unit = "kg";
                detail.pr061_id_main = head.pr06_id;
                detail.pr061_var_remark = "";
                detail.pr061_flag_scale = "0";
                detail.pr061_var_ip = InitCommonVars.g_CurrentIP;
                detail.pr061_id_source = "";
                detail.pr061_id_pr21 = "";
                listDetail.Add(detail);

                // The table names "pr061" and "pr06" and the btn value "save" travel with the rows
                // to task_info.InsertTask.
                pr061_m.rows = listDetail.ToArray();
                pr061_m.table = "pr061";
                pr06_m.table = "pr06";
                pr06_m.btn = "save";
                List<pr06> pr06s = new List<pr06>();
                pr06s.Add(head);
                pr06_m.rows = pr06s.ToArray();
                // Either outcome is reported to the operator through Form_popup with a single OK
                // button. The caller gets no return value to act on.
                bool ret = task_info.InsertTask(pr06_m);
                if (ret)
                {
                    Form_popup.ShowDialog("创建补料任务单成功", POPUP_BUTTONS.OK);
                }
                else
                {
                    Form_popup.ShowDialog("创建补料任务单失败", POPUP_BUTTONS.OK);
                    return;
                }
            }
            catch (System.Exception ex)
            {
                Log.WriteLog("mix_process.uploadAppendtask", ex.Message);
            }
        }

        public static bool updateMixFlag(string serial)
        {
            bool reuslt = false;
            SqlConnection connection = database.NewSqlConnection();
            try
            {
                connection.Open();
                SqlCommand cmd = connection.CreateCommand();
                // Marks every mix_task_detail row with this serial as mixed ('Y'). Only
                // SqlException is caught here; any other exception reaches the caller after the
                // finally block runs.
                cmd.CommandText = "update mix_task_detail set w01_flag_mix = 'Y' where w01_var_serial = @serial";
                cmd.Parameters.AddWithValue("@serial", serial ?? "");
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("mix_process.GetLocalMixTaskDetails", e.Message);
            }
            finally
            {
                connection.Close();
                database.DisposeSqlConnection(connection);
            }
            return reuslt;
        }
        public static bool updateMixFlagCon(string con)
        {
            bool reuslt = false;
            SqlConnection connection = database.NewSqlConnection();
            try
            {
                connection.Open();
                SqlCommand cmd = connection.CreateCommand();
                // Same as updateMixFlag, but matches rows by w01_id_container, so all rows sharing
                // one container id are marked at once.
                cmd.CommandText = "update mix_task_detail set w01_flag_mix = 'Y' where w01_id_container = @con";
                cmd.Parameters.AddWithValue("@con", con ?? "");
                cmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                Log.WriteLog("mix_process.GetLocalMixTaskDetails", e.Message);
            }
            finally
            {
                connection.Close();
                database.DisposeSqlConnection(connection);
            }
            return reuslt;
        }
        public static List<MixTaskDetail> GetLocalMixTaskDetails(string id_task, string var_batch)
        {
            SqlConnection conn = database.NewSqlConnection();
            List<MixTaskDetail> LocalList = new List<MixTaskDetail>();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                // Reads the cached detail rows of one task and batch in w01_int_step order. The
                // GetValue indexes below depend on the exact column order of this SELECT, so
                // adding or moving a column means renumbering them.
                cmd.CommandText = "select w01_id_item,w01_var_item,w01_id_prod,w01_var_prod,w01_var_task,w01_int_step,w01_var_serial,w01_flag_can,w01_flag_mix,w01_var_belong,w01_int_process,w01_id_pr011,w01_id_pr021  from mix_task_detail where w01_id_task =@id_task and w01_var_batch = @var_batch order by w01_int_step";
                cmd.Parameters.AddWithValue("@id_task", id_task ?? "");
                cmd.Parameters.AddWithValue("@var_batch", var_batch ?? "");
                cmd.ExecuteNonQuery();
                SqlDataReader sr = cmd.ExecuteReader();
                while (sr.Read())
                {
                    MixTaskDetail detail = new MixTaskDetail();
                    detail.w01_id_item = sr.GetValue(0).ToString();
                    detail.w01_var_item = sr.GetValue(1).ToString();
                    detail.w01_id_prod = sr.GetValue(2).ToString();
                    detail.w01_var_prod = sr.GetValue(3).ToString();
                    detail.w01_var_task = sr.GetValue(4).ToString();
                    // w01_int_step and w01_int_process must hold integers. A NULL comes back as
                    // DBNull, whose empty text makes int.Parse throw FormatException. That is not
                    // a SqlException, so it leaves this method after the finally block has closed
                    // the connection.
                    detail.w01_int_step = int.Parse(sr.GetValue(5).ToString());
                    detail.w01_var_serial = sr.GetValue(6).ToString();
                    detail.w01_flag_can = sr.GetValue(7).ToString();
                    detail.w01_flag_mix = sr.GetValue(8).ToString();
                    detail.w01_var_belong = sr.GetValue(9).ToString();
                    detail.w01_int_process = int.Parse(sr.GetValue(10).ToString());
                    detail.w01_id_pr011 = sr.GetValue(11).ToString();
                    detail.w01_id_pr021 = sr.GetValue(12).ToString();
                    // Task id and batch are copied from the arguments rather than read back from
                    // the row.
                    detail.w01_id_task = id_task;
                    detail.w01_var_batch = var_batch;
                    LocalList.Add(detail);
                }
                sr.Close();
            }
            catch (SqlException e)
            {
                Log.WriteLog("mix_process.GetLocalMixTaskDetails", e.Message);
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            return LocalList;
        }
        /// <summary>
        /// 更新当前混料任务的混料步骤
        /// </summary>
        public static bool updateProcessStep(string id_task, string var_batch, int step)
        {
            bool result = false;
            SqlConnection connection = database.NewSqlConnection();
            try
            {
                connection.Open();
                SqlCommand cmd = connection.CreateCommand();
                // The step is an int, so it goes straight into the SQL text, while task and batch
                // are passed as parameters. Every detail row of the batch gets the same
                // w01_int_process.
                cmd.CommandText = "update mix_task_detail set w01_int_process = " + step.ToString() + " where w01_id_task=@id_task and w01_var_batch=@var_batch";
                cmd.Parameters.AddWithValue("@id_task", id_task ?? "");
                cmd.Parameters.AddWithValue("@var_batch", var_batch ?? "");
                cmd.ExecuteNonQuery();
                // The local update has already run when the server is told, and the result
                // reflects only the server's answer. A false return can therefore mean the local
                // table moved to the new step while the server did not.
                string arg = $"id_qry={"updateProcessStep"}&id_task={id_task}&var_batch={var_batch}&step={step}";
                string ret = HttpUtils.HttpPost("sys/queryInterface", arg);
                RetResult retret = JsonConvert.DeserializeObject<RetResult>(ret);
                if (retret.int_result != (int)ResultType.succeed)
                {
                    result = false;
                }
                else
                {
                    result = true;
                }
            }
            catch (System.Exception ex)
            {
                Log.WriteLog("mix_process.updateProcessStep", ex.Message);
            }
            finally
            {
                connection.Close();
                database.DisposeSqlConnection(connection);
            }
            return result;
        }

        /// <summary>
        /// 清除当前混料任务
        /// </summary>
        public static bool clear_process_by_batch(string var_task, string var_batch)
        {
            SqlConnection connection = database.NewSqlConnection();
            try
            {
                connection.Open();
                SqlCommand cmd = connection.CreateCommand();
                // The parameters are added once and reused by both deletes. The first delete keys
                // on w01_var_task and the second on var_task, so both tables are cleared only when
                // they store the same task number string.
                cmd.Parameters.AddWithValue("@var_task", var_task ?? "");
                cmd.Parameters.AddWithValue("@var_batch", var_batch ?? "");
                cmd.CommandText = "delete from mix_task_detail where w01_var_task=@var_task and w01_var_batch=@var_batch";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "delete from mix_task_process where var_task=@var_task and var_batch=@var_batch";
                cmd.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                Log.WriteLog("mix_process.clear_process_by_batch", ex.Message);
            }
            finally
            {
                connection.Close();
                database.DisposeSqlConnection(connection);
            }
            return true;
        }
        /// <summary>
        /// 完结当前混料任务
        /// </summary>
        public static bool process_batch_finish(string var_task, string var_batch)
        {
            bool reuslt = false; ;
            try
            {
                // Only the server is contacted. The batch is reported with the state literal
                // "正常完成", an empty remark and the checking user from
                // InitCommonVars.g_Select_Check_User; local rows stay in place.
                string arg = $"id_qry={"app_pr023_finish_ante"}&ids={var_task}&batch={var_batch}&state={"正常完成"}&var_remark={""}&id_user={InitCommonVars.g_Select_Check_User}";
                string ret = HttpUtils.HttpPost("sys/queryInterface", arg);
                RetResult retret = JsonConvert.DeserializeObject<RetResult>(ret);
                // True only on an explicit succeed result. A network or parse exception is logged
                // and leaves the result false.
                if (retret.int_result != (int)ResultType.succeed)
                {
                    reuslt = false;
                }
                else
                {
                    reuslt = true;
                }
            }
            catch (System.Exception ex)
            {
                Log.WriteLog("mix_process.process_batch_finish", ex.Message);
            }
            return reuslt;
        }

        /// <summary>
        /// 检查当前称量是否完成
        /// </summary>
        public static bool CheckWeighEnd(ArrayList task, ArrayList weight, string index)
        {
            WeightInfo wi;
            // Decides whether every task line whose var_belong equals index has received enough
            // weight. A null weight list counts as not finished. An empty task list, or one with
            // no line in this group, counts as finished.
            if (weight == null)
                return false;
            // The elements of task and weight must be TaskInfo and WeightInfo, or the casts throw;
            // nothing in this method catches that exception.
            foreach (TaskInfo ti in task)
            {
                if (ti.var_belong == index)
                {
                    decimal bag = 0;
                    double weight_val = 0, high_val;
                    // All weighings with the same MTFTaskMaterialEid and id_num as the task line
                    // are summed. Weights with unit "0" are divided by 1000, so they add on the
                    // same scale as the others.
                    for (int i = 0; i < weight.Count; i++)
                    {
                        wi = (WeightInfo)weight[i];
                        if (ti.MTFTaskMaterialEid == wi.MTFTaskMaterialEid && ti.id_num == wi.id_num && ti.var_belong == index)
                        {
                            if (wi.unit == "0")
                                weight_val += Convert.ToDouble(wi.material_weight) / 1000;
                            else
                                weight_val += Convert.ToDouble(wi.material_weight);
                            bag += (decimal)Convert.ToDouble(wi.BagQty);
                        }
                    }
                    // The target is the planned weight minus the allowed negative error, scaled by
                    // 1000 the same way when the task unit is "0". Worked example: material_weight
                    // 5000, material_error_neg 50 and unit "0" give 4.95. Weighings of 3000 and
                    // 1950 with unit "0" sum to 4.95, which is not below the target, so the line
                    // counts as done; 1900 instead of 1950 gives 4.90 and returns false.
                    high_val = Convert.ToDouble(ti.material_weight) - Convert.ToDouble(ti.material_error_neg);
                    if (ti.unit == "0")
                        high_val /= 1000;
                    // The comparison is strict, so a total exactly at the lower limit is enough.
                    // The first line that falls short ends the whole check with false.
                    if (high_val > weight_val)
                    {
                        return false;
                    }

                }
            }
            return true;
        }

        /// <summary>
        /// 获取当前设备的混料任务信息
        /// </summary>
        public static int GetMixTaskDetails()
        {
            // Result codes: -1 when an exception occurs before the server data is counted, 0 when
            // the server answers with failure, otherwise the number of elements returned. The
            // count is taken before the inserts, so a failure during the inserts still returns
            // that count while the table holds only the rows inserted so far.
            int result = -1;
            {
                SqlConnection conn = database.NewSqlConnection();
                try
                {
                    // Tasks are requested for this terminal's can type and code from
                    // InitCommonVars, so those globals must be set before the first call.
                    string arg = $"id_qry={"mix_task_info_qry"}&canType={InitCommonVars.g_can_Type}&canCode={InitCommonVars.g_can_code}";
                    string ret = HttpUtils.HttpPost("sys/queryInterface", arg);
                    RetResult reuslt = JsonConvert.DeserializeObject<RetResult>(ret);
                    if (reuslt.int_result != (int)ResultType.succeed)
                    {
                        // Returning here leaves the local table untouched, so the previous task
                        // list stays in place.
                        return 0;
                    }
                    conn.Open();
                    result = (reuslt.data as JArray).Count;
                    SqlCommand sqlCommand = conn.CreateCommand();
                    // The whole mix_task_detail table is emptied, not just one task. Local changes
                    // such as a w01_flag_mix 'Y' set by updateMixFlag are replaced by whatever the
                    // server now sends.
                    sqlCommand.CommandText = "DELETE FROM mix_task_detail";
                    sqlCommand.ExecuteNonQuery();
                    foreach (var arrheader in reuslt.data as JArray)
                    {
                        sqlCommand.CommandText = "  INSERT INTO  mix_task_detail  (w01_id_item, w01_var_item, w01_id_prod, w01_var_prod, w01_var_task, w01_var_batch    , w01_int_step, w01_var_serial, w01_flag_can, w01_flag_mix, w01_id_task, w01_var_belong, w01_int_process, w01_id_pr011, w01_id_pr021, w01_flag_mixMaterial, w01_id_container) values (@w01_id_item, @w01_var_item, @w01_id_prod, @w01_var_prod, @w01_var_task, @w01_var_batch    , @w01_int_step, @w01_var_serial, @w01_flag_can, @w01_flag_mix, @w01_id_task, @w01_var_belong, @w01_int_process, @w01_id_pr011, @w01_id_pr021, @w01_flag_mixMaterial, @w01_id_container) ";
                        sqlCommand.Parameters.Clear();
                        // Server field names map onto local columns with different names. For
                        // example, pr011_id_item goes to w01_id_item, pr02_bill_no to
                        // w01_var_task, pr02_id to w01_id_task and s201_var_value to w01_flag_can.
                        sqlCommand.Parameters.AddWithValue("@w01_id_item", arrheader["pr011_id_item"] == null ? "" : arrheader["pr011_id_item"].ToString());
                        sqlCommand.Parameters.AddWithValue("@w01_var_item", arrheader["pr011_var_item"] == null ? "" : arrheader["pr011_var_item"].ToString());
                        sqlCommand.Parameters.AddWithValue("@w01_id_prod", arrheader["pr02_id_item"] == null ? "" : arrheader["pr02_id_item"].ToString());
                        sqlCommand.Parameters.AddWithValue("@w01_var_prod", arrheader["pr02_var_item"] == null ? "" : arrheader["pr02_var_item"].ToString());
                        sqlCommand.Parameters.AddWithValue("@w01_var_task", arrheader["pr02_bill_no"] == null ? "" : arrheader["pr02_bill_no"].ToString());
                        sqlCommand.Parameters.AddWithValue("@w01_var_batch", arrheader["pr023_var_batch"] == null ? "" : arrheader["pr023_var_batch"].ToString());
                        // A missing step becomes 0 and a missing process step becomes 1. A value
                        // that is present but not an integer makes int.Parse throw, which stops
                        // the loop and leaves the earlier rows inserted.
                        sqlCommand.Parameters.AddWithValue("@w01_int_step", arrheader["pr011_int_step"] == null ? 0 : int.Parse(arrheader["pr011_int_step"].ToString()));
                        sqlCommand.Parameters.AddWithValue("@w01_var_serial", arrheader["w01_var_serial"] == null ? "" : arrheader["w01_var_serial"].ToString());
                        sqlCommand.Parameters.AddWithValue("@w01_flag_can", arrheader["s201_var_value"] == null ? "" : arrheader["s201_var_value"].ToString());
                        sqlCommand.Parameters.AddWithValue("@w01_flag_mix", arrheader["w01_flag_mix"] == null ? "" : arrheader["w01_flag_mix"].ToString());
                        sqlCommand.Parameters.AddWithValue("@w01_id_task", arrheader["pr02_id"] == null ? "" : arrheader["pr02_id"].ToString());
                        sqlCommand.Parameters.AddWithValue("@w01_var_belong", arrheader["pr011_var_belong"] == null ? "" : arrheader["pr011_var_belong"].ToString());
                        sqlCommand.Parameters.AddWithValue("@w01_int_process", arrheader["pr023_int_step"] == null ? 1 : int.Parse(arrheader["pr023_int_step"].ToString()));
                        sqlCommand.Parameters.AddWithValue("@w01_id_pr011", arrheader["pr011_id"] == null ? "" : arrheader["pr011_id"].ToString());
                        sqlCommand.Parameters.AddWithValue("@w01_id_pr021", arrheader["pr021_id"] == null ? "" : arrheader["pr021_id"].ToString());
                        sqlCommand.Parameters.AddWithValue("@w01_flag_mixMaterial", arrheader["pr011_flag_mixMaterial"] == null ? "" : arrheader["pr011_flag_mixMaterial"].ToString());
                        sqlCommand.Parameters.AddWithValue("@w01_id_container", arrheader["w01_id_container"] == null ? "" : arrheader["w01_id_container"].ToString());
                        sqlCommand.ExecuteNonQuery();
                    }
                }
                catch (System.Exception ex)
                {
                    Log.WriteLog("mix_process.GetMixTaskDetails", ex.Message);
                }
                finally
                {
                    conn.Close();
                    database.DisposeSqlConnection(conn);
                }
            }
            return result;
        }

        /// <summary>
        /// 获取当前设备的混料任务
        /// </summary>
        public static List<MixTask> LoadMixTask()
        {
            SqlConnection conn = database.NewSqlConnection();
            List<MixTask> LocalList = new List<MixTask>();
            try
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                // Lists each distinct product, task, batch and task id that still has at least one
                // detail row whose w01_flag_mix is not 'Y'. Rows with a NULL flag fail != in SQL
                // and do not count. A task drops out once none of its rows passes this filter, for
                // example after updateMixFlag or updateMixFlagCon has marked them all.
                cmd.CommandText = "select distinct w01_id_prod,w01_var_prod,w01_var_task,w01_var_batch,w01_id_task from mix_task_detail where w01_flag_mix!='Y'";
                cmd.ExecuteNonQuery();
                SqlDataReader sr = cmd.ExecuteReader();
                while (sr.Read())
                {
                    MixTask task = new MixTask();
                    task.w01_id_prod = sr.GetValue(0).ToString();
                    task.w01_var_prod = sr.GetValue(1).ToString();
                    task.w01_var_task = sr.GetValue(2).ToString();
                    task.w01_var_batch = sr.GetValue(3).ToString();
                    task.w01_id_task = sr.GetValue(4).ToString();
                    LocalList.Add(task);
                }
                sr.Close();
            }
            catch (SqlException e)
            {
                Log.WriteLog("mix_process.LoadMixTask", e.Message);
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
            return LocalList;
        }
        /// <summary>
        /// 按序列号获取混料任务信息
        /// </summary>
        public static MixTask GetMixTaskDetailsBySerial(string serial)
        {
            MixTask result = null;
            {
                SqlConnection conn = database.NewSqlConnection();
                try
                {
                    // Looks up a task by container serial for this terminal. On success, the whole
                    // local mix_task_detail table is replaced by the returned rows, as in
                    // GetMixTaskDetails.
                    string arg = $"id_qry={"mix_task_info_qry_by_serial"}&canType={InitCommonVars.g_can_Type}&canCode={InitCommonVars.g_can_code}&serial={serial}";
                    string ret = HttpUtils.HttpPost("sys/queryInterface", arg);
                    RetResult reuslt = JsonConvert.DeserializeObject<RetResult>(ret);
                    if (reuslt.int_result != (int)ResultType.succeed)
                    {
                        // Null is returned here and the local table is left as it was.
                        return result;
                    }
                    conn.Open();
                    SqlCommand sqlCommand = conn.CreateCommand();
                    sqlCommand.CommandText = "DELETE FROM mix_task_detail";
                    sqlCommand.ExecuteNonQuery();
                    foreach (var arrheader in reuslt.data as JArray)
                    {
                        // This insert writes a smaller column set than GetMixTaskDetails:
                        // w01_id_pr011, w01_id_pr021, w01_flag_mixMaterial and w01_id_container
                        // are not written. The product columns come from w01_process_code and
                        // w01_process_name instead of the pr02 item fields.
                        sqlCommand.CommandText = "  INSERT INTO  mix_task_detail  (w01_id_item, w01_var_item, w01_id_prod, w01_var_prod, w01_var_task, w01_var_batch    , w01_int_step, w01_var_serial, w01_flag_can, w01_flag_mix, w01_id_task, w01_var_belong,w01_int_process) values (@w01_id_item, @w01_var_item, @w01_id_prod, @w01_var_prod, @w01_var_task, @w01_var_batch    , @w01_int_step, @w01_var_serial, @w01_flag_can, @w01_flag_mix, @w01_id_task, @w01_var_belong,@w01_int_process) ";
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.AddWithValue("@w01_id_item", arrheader["w01_id_item"] == null ? "" : arrheader["w01_id_item"].ToString());
                        sqlCommand.Parameters.AddWithValue("@w01_var_item", arrheader["w01_var_item"] == null ? "" : arrheader["w01_var_item"].ToString());
                        sqlCommand.Parameters.AddWithValue("@w01_id_prod", arrheader["w01_process_code"] == null ? "" : arrheader["w01_process_code"].ToString());
                        sqlCommand.Parameters.AddWithValue("@w01_var_prod", arrheader["w01_process_name"] == null ? "" : arrheader["w01_process_name"].ToString());
                        sqlCommand.Parameters.AddWithValue("@w01_var_task", arrheader["pr02_bill_no"] == null ? "" : arrheader["pr02_bill_no"].ToString());
                        sqlCommand.Parameters.AddWithValue("@w01_var_batch", arrheader["pr023_var_batch"] == null ? "" : arrheader["pr023_var_batch"].ToString());
                        sqlCommand.Parameters.AddWithValue("@w01_int_step", arrheader["pr011_int_step"] == null ? 0 : int.Parse(arrheader["pr011_int_step"].ToString()));
                        sqlCommand.Parameters.AddWithValue("@w01_var_serial", arrheader["w01_var_serial"] == null ? "" : arrheader["w01_var_serial"].ToString());
                        sqlCommand.Parameters.AddWithValue("@w01_flag_can", arrheader["s201_var_value"] == null ? "" : arrheader["s201_var_value"].ToString());
                        sqlCommand.Parameters.AddWithValue("@w01_flag_mix", arrheader["w01_flag_mix"] == null ? "" : arrheader["w01_flag_mix"].ToString());
                        sqlCommand.Parameters.AddWithValue("@w01_id_task", arrheader["w01_id_task"] == null ? "" : arrheader["w01_id_task"].ToString());
                        sqlCommand.Parameters.AddWithValue("@w01_var_belong", arrheader["pr011_var_belong"] == null ? "" : arrheader["pr011_var_belong"].ToString());
                        sqlCommand.Parameters.AddWithValue("@w01_int_process", arrheader["pr023_int_step"] == null ? 1 : int.Parse(arrheader["pr023_int_step"].ToString()));
                        sqlCommand.ExecuteNonQuery();
                        // A new MixTask is built for every element, so the returned object
                        // describes the last element of the array. Null is returned when the
                        // server fails, when the array is empty, or when an exception happens
                        // before the first element is processed.
                        result = new MixTask();
                        result.w01_id_prod = arrheader["w01_process_code"] == null ? "" : arrheader["w01_process_code"].ToString();
                        result.w01_var_prod = arrheader["w01_process_name"] == null ? "" : arrheader["w01_process_name"].ToString();
                        result.w01_var_task = arrheader["pr02_bill_no"] == null ? "" : arrheader["pr02_bill_no"].ToString();
                        result.w01_var_batch = arrheader["pr023_var_batch"] == null ? "" : arrheader["pr023_var_batch"].ToString();
                        result.w01_id_task = arrheader["w01_id_task"] == null ? "" : arrheader["w01_id_task"].ToString();
                    }
                }
                catch (System.Exception ex)
                {
                    Log.WriteLog("task_info.GetMixTaskDetailsBySerial", ex.Message);
                }
                finally
                {
                    conn.Close();
                    database.DisposeSqlConnection(conn);
                }
            }
            return result;

        }
        /// <summary>
        /// 上传桶号关联
        /// </summary>
        public static bool UploadMixdetail(string var_task, string var_batch, string id_pr011, string var_serial)
        {
            SqlConnection connection = database.NewSqlConnection();
            try
            {
                connection.Open();
                SqlCommand cmd = connection.CreateCommand();
                // Links a container serial to one detail line. The row is found by task number,
                // batch and w01_id_pr011, and its w01_var_serial is overwritten.
                cmd.CommandText = "update mix_task_detail set w01_var_serial = @var_serial where w01_var_task = @var_task and w01_var_batch = @var_batch and w01_id_pr011 = @id_pr011";
                cmd.Parameters.AddWithValue("@var_serial", var_serial ?? "");
                cmd.Parameters.AddWithValue("@var_task", var_task ?? "");
                cmd.Parameters.AddWithValue("@var_batch", var_batch ?? "");
                cmd.Parameters.AddWithValue("@id_pr011", id_pr011 ?? "");
                cmd.ExecuteNonQuery();
                // The same serial is copied into the shared in-memory list
                // InitCommonVars.g_cur_mixtaskdetail, matching on w01_id_pr011 alone rather than
                // task or batch. If that list is null, the foreach throws and the exception is
                // logged after the database update has already happened.
                foreach (MixTaskDetail list in InitCommonVars.g_cur_mixtaskdetail)
                {
                    if (list.w01_id_pr011 == id_pr011)
                    {
                        list.w01_var_serial = var_serial;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.WriteLog("mix_process.UploadMixdetail", ex.Message);
            }
            finally
            {
                connection.Close();
                database.DisposeSqlConnection(connection);
            }
            return true;
        }
    }
}
