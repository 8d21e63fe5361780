/*
 * Keeps a local SQL Server table of numbered material positions and offers static helpers that
 * read, seed, search and update it, each opening its own connection through
 * database.NewSqlConnection and closing it in a finally block. Callers assign materials to
 * positions with the Set overloads, pair pending TaskInfo items with free positions through Load,
 * look ahead with Next, and track the current weight in the info2 column through Set(position_id,
 * info2) and SubWeight. Weight-changing writes and the scanning Set overload then call upload,
 * which re-reads the row with get and posts it to the server when g_line_bucket is "1". SQL errors
 * are logged with Log.WriteLog and swallowed, so callers see defaults, null or false instead of
 * exceptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using WELTADOR.Utils;
using Newtonsoft.Json;

namespace DataAccess
{
    /// <summary>
    /// Terminal端，物料位置表。
    /// </summary>
    public class position_info
    {
        /// <summary>
        /// The class keeps no instance state; every other member is static.
        /// </summary>
        public position_info()
        {
        }

        /// <summary>
        /// 返回DataTable
        /// </summary>
        public static void Load(ref DataTable Table)
        {
            SqlConnection mysqlcon = database.NewSqlConnection();
            // The caller's table is replaced before the query runs, so after a SqlException the
            // caller gets an empty table with no columns, and that empty table is still passed to
            // UpdateFieldName below.
            Table = new DataTable();
            try
            {
                mysqlcon.Open();
                // QueryStr lists eight columns with no WHERE or ORDER BY, so every row comes back
                // in the server's order; info1 is selected but has no caption pair in FieldName.
                SqlDataAdapter SqlAdapter = new SqlDataAdapter("select  " + QueryStr + " from position_info", mysqlcon);
                SqlAdapter.Fill(Table);
                SqlAdapter.Dispose();
            }
            catch (SqlException ex)
            {
                Log.WriteLog(@"position_info.Load", ex.Message);
                Log.WriteLog(@"position_info.Load", ex.ErrorCode.ToString());
            }
            finally
            {
                // Runs on success and after a logged SqlException; any other exception type still
                // closes the connection here but propagates to the caller.
                mysqlcon.Close();
                database.DisposeSqlConnection(mysqlcon);
            }

            // 信息翻译
            database.UpdateFieldName(ref Table, FieldName);
        }

        /// <summary>
        /// 建立表
        /// </summary>
        public static void Create()
        {
            SqlConnection mysqlcon = database.NewSqlConnection();
            try
            {
                mysqlcon.Open();
                // 建表
                SqlCommand mycmd = mysqlcon.CreateCommand();
                // Drops any existing position_info table first, so every stored assignment, batch
                // and weight is lost; no transaction is used, so a failure after the drop leaves
                // the table missing or only partly seeded.
                mycmd.CommandText = "IF EXISTS (SELECT * FROM sys.tables WHERE object_id = OBJECT_ID(N'[dbo].[position_info]')) DROP TABLE position_info";
                mycmd.ExecuteNonQuery();

                // The identity id column is separate from the text position_id; getUnSafe filters
                // by id while every other lookup uses position_id.
                mycmd.CommandText = "CREATE TABLE position_info (" +
                                    "id int primary Key IDENTITY" +
                                    ",position_id nvarchar(10)" +
                                    ",material_code nvarchar(30)" +
                                    ",material_name nvarchar(30)" +
                                    ",position_used int" +
                                    ",remark nvarchar(10)" +
                                    ",material_batch nvarchar(30)" +
                                    ",material_expire datetime" +
                                    ",info1 float" +
                                    ",info2 float" +
                                    ",info3 float" +
                                    ",info4 float)";
                mycmd.ExecuteNonQuery();
                for (int i = 0; i < 32; i++)//从0-31共32个仓
                {

                    // Seeds one row per position with a three-digit id and a matching placeholder
                    // code, e.g. i = 4 gives position_id "005" and material_code "M0005";
                    // position_used and the four info columns start at 0, while remark,
                    // material_batch and material_expire stay NULL.
                    mycmd.CommandText = @"INSERT INTO position_info (position_id,material_code,material_name,position_used,info1,info2,info3,info4) VALUES('" + (i + 1).ToString().PadLeft(3, '0') + "','M" + (i + 1).ToString().PadLeft(4, '0') + "','','0','0','0','0','0')";
                    mycmd.ExecuteNonQuery();
                }
            }
            catch (SqlException ex)
            {
                Log.WriteLog(@"position_info.Create", ex.Message);
                Log.WriteLog(@"position_info.Create", ex.ErrorCode.ToString());
            }
            finally
            {
                mysqlcon.Close();
                database.DisposeSqlConnection(mysqlcon);
            }
        }

        /// <summary>
        /// 将位置的信息填入任务中。
        /// </summary>
        public static bool Load(ArrayList TaskArray, string position_total)
        {
            // Pairs every TaskInfo in TaskArray with a free position holding the same
            // material_code and returns true only if each task received one.
            SqlConnection mysqlcon = database.NewSqlConnection();
            try
            {
                mysqlcon.Open();

                SqlCommand mycmd = mysqlcon.CreateCommand();
                // position_id is nvarchar, so SQL Server converts it to int for the comparison;
                // with position_total "12", rows "001" through "012" are read and "013" onward are
                // skipped.
                mycmd.CommandText = "select position_id,material_code,material_name,position_used,material_batch,material_expire,info1,info2,info3,info4,remark from position_info where position_id <= CAST(@position_total AS int)";
                // A null total becomes an empty string, which CAST turns into 0, so no seeded
                // position (1 and up) is read and every task stays unassigned.
                mycmd.Parameters.AddWithValue("@position_total", position_total ?? "");


                SqlDataReader mysdr = mycmd.ExecuteReader();
                // Earlier assignments are cleared first so a task cannot keep a position from a
                // previous call; if the query then fails, all tasks stay null.
                foreach (TaskInfo Task in TaskArray)
                {
                    Task.position = null;
                }

                // 读出所有位置信息
                while (mysdr.Read())
                {
                    PositionInfo PositionInfo = new PositionInfo();
                    PositionInfo.position_id = mysdr.GetValue(0).ToString();
                    PositionInfo.material_code = mysdr.GetValue(1).ToString();
                    PositionInfo.material_name = mysdr.GetValue(2).ToString();
                    PositionInfo.position_used = mysdr.GetValue(3).ToString();
                    PositionInfo.material_batch = mysdr.GetValue(4).ToString();
                    PositionInfo.material_expire = mysdr.GetValue(5).ToString();
                    PositionInfo.info1 = mysdr.GetValue(6).ToString();
                    PositionInfo.info2 = mysdr.GetValue(7).ToString();
                    PositionInfo.info3 = mysdr.GetValue(8).ToString();
                    PositionInfo.info4 = mysdr.GetValue(9).ToString();
                    PositionInfo.remark = mysdr.GetValue(10).ToString();
                    // The four info values are checked as a group: if any one of them is not
                    // numeric, all four are reset to "0", not only the bad one.
                    if (!(database.IsNumber(PositionInfo.info1) && database.IsNumber(PositionInfo.info2) && database.IsNumber(PositionInfo.info3) && database.IsNumber(PositionInfo.info4)))
                    {
                        PositionInfo.info1 = "0";
                        PositionInfo.info2 = "0";
                        PositionInfo.info3 = "0";
                        PositionInfo.info4 = "0";
                    }
                    // remark is validated on its own, so a non-numeric remark does not reset the
                    // info values.
                    if (!database.IsNumber(PositionInfo.remark)) PositionInfo.remark = "0";
                    // Only rows whose position_used is exactly "0" can be assigned; any other
                    // value, including the empty string read from a NULL, skips the row.
                    if (PositionInfo.position_used == "0")
                    {
                        // 填入未用满的位置
                        foreach (TaskInfo Task in TaskArray)
                        {
                            // A task keeps the first matching row in reader order, which no ORDER
                            // BY fixes; several tasks with the same material_code all receive the
                            // same PositionInfo object.
                            if (Task.position == null && Task.material_code == PositionInfo.material_code)
                            {
                                Task.position = PositionInfo;
                            }
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                Log.WriteLog(@"position_info.Load", ex.Message);
                Log.WriteLog(@"position_info.Load", ex.ErrorCode.ToString());
            }
            finally
            {
                mysqlcon.Close();
                database.DisposeSqlConnection(mysqlcon);
            }
            // An empty TaskArray returns true; after a SqlException every task is still null, so
            // any non-empty array returns false.
            foreach (TaskInfo Task in TaskArray)
            {
                if (Task.position == null) return false;//无法填满所有的任务，不能放行
            }
            return true;
        }

        /// <summary>
        /// 得到物料位置及信息
        /// </summary>
        public static PositionInfo get(string position_id)
        {
            // Returns the row whose position_id converts to the given number, so "5" and "005"
            // both find position "005"; remark is not read and keeps its PositionInfo default.
            SqlConnection mysqlcon = database.NewSqlConnection();
            PositionInfo PositionInfo = new PositionInfo();
            try
            {

                mysqlcon.Open();
                SqlCommand mycmd = mysqlcon.CreateCommand();
                // 仅仅检索出来使用量，其他将使用量来填写
                mycmd.CommandText = "select position_id,material_code,material_name,position_used,material_batch,material_expire,info1,info2,info3,info4 from position_info where position_id = CAST(@position_id AS int)";
                mycmd.Parameters.AddWithValue("@position_id", position_id ?? "");

                SqlDataReader mysdr = mycmd.ExecuteReader();
                while (mysdr.Read())
                {
                    PositionInfo.position_id = mysdr.GetValue(0).ToString();
                    PositionInfo.material_code = mysdr.GetValue(1).ToString();
                    PositionInfo.material_name = mysdr.GetValue(2).ToString();
                    PositionInfo.position_used = mysdr.GetValue(3).ToString();
                    PositionInfo.material_batch = mysdr.GetValue(4).ToString();
                    PositionInfo.material_expire = mysdr.GetValue(5).ToString();
                    PositionInfo.info1 = mysdr.GetValue(6).ToString();
                    PositionInfo.info2 = mysdr.GetValue(7).ToString();
                    PositionInfo.info3 = mysdr.GetValue(8).ToString();
                    PositionInfo.info4 = mysdr.GetValue(9).ToString();

                    // Returning from inside the loop still runs the finally block, which closes
                    // the connection; only the first matching row is used.
                    return PositionInfo;
                }
            }
            catch (SqlException ex)
            {
                Log.WriteLog(@"position_info.Next", ex.Message);
                Log.WriteLog(@"position_info.Next", ex.ErrorCode.ToString());
            }
            finally
            {
                mysqlcon.Close();
                database.DisposeSqlConnection(mysqlcon);
            }

            // Reached when no row matches or after a logged SqlException, so callers must handle
            // null.
            return null;
        }

        /// <summary>
        /// 顺推下一个合适位置，输入当前位置为0
        /// </summary>
        public static PositionInfo Next(string position_id, string material_code, string position_num)
        {
            // One PositionInfo is reused for every row read, its fields overwritten each time, and
            // it is returned as soon as a row qualifies.
            SqlConnection mysqlcon = database.NewSqlConnection();
            PositionInfo PositionInfo = new PositionInfo();
            try
            {

                mysqlcon.Open();
                SqlCommand mycmd = mysqlcon.CreateCommand();
                // 仅仅检索出来使用量，其他将使用量来填写
                mycmd.CommandText = "select position_id,material_code,material_name,position_used,material_batch,material_expire,info1,info2,info3,info4 from position_info where position_id <= CAST(@position_num AS int)";
                // Like Load, reads every position numbered up to position_num, in server order
                // because there is no ORDER BY.
                mycmd.Parameters.AddWithValue("@position_num", position_num ?? "");


                SqlDataReader mysdr = mycmd.ExecuteReader();
                while (mysdr.Read())
                {
                    PositionInfo.position_id = mysdr.GetValue(0).ToString();
                    PositionInfo.material_code = mysdr.GetValue(1).ToString();
                    PositionInfo.material_name = mysdr.GetValue(2).ToString();
                    PositionInfo.position_used = mysdr.GetValue(3).ToString();
                    PositionInfo.material_batch = mysdr.GetValue(4).ToString();
                    PositionInfo.material_expire = mysdr.GetValue(5).ToString();
                    PositionInfo.info1 = mysdr.GetValue(6).ToString();
                    PositionInfo.info2 = mysdr.GetValue(7).ToString();
                    PositionInfo.info3 = mysdr.GetValue(8).ToString();
                    PositionInfo.info4 = mysdr.GetValue(9).ToString();


                    // 接着往后面查找位置
                    if (position_id != PositionInfo.position_id && material_code == PositionInfo.material_code && PositionInfo.position_used == "0")
                    {
                        // The skip test compares position_id as text, so passing "0", or any
                        // string not stored such as "5" for row "005", excludes nothing and the
                        // first free row with the same material_code is returned.
                        return PositionInfo;
                    }
                }
            }
            catch (SqlException ex)
            {
                Log.WriteLog(@"position_info.Next", ex.Message);
                Log.WriteLog(@"position_info.Next", ex.ErrorCode.ToString());
            }
            finally
            {
                mysqlcon.Close();
                database.DisposeSqlConnection(mysqlcon);
            }

            // null when no other free position holds the material, or after a logged SqlException.
            return null;
        }

        /// <summary>
        /// 余量不足的仓数量
        /// </summary>
        public static int getUnSafe()
        {
            SqlConnection mysqlcon = database.NewSqlConnection();
            try
            {

                mysqlcon.Open();
                // Counts free positions (position_used '0') whose info2 is below g_bucket_safe and
                // whose identity id is below g_Line1Total; both limits are concatenated into the
                // SQL text, so they must be numeric strings, e.g. g_Line1Total "33" admits ids 1
                // to 32.
                SqlCommand mycmd = mysqlcon.CreateCommand();
                // 仅仅检索出来使用量，其他将使用量来填写
                mycmd.CommandText = "select count(*) from position_info where position_used='0'  and  info2<" + InitGlobalVars.InitCommonVars.g_bucket_safe+ " and id<"+InitGlobalVars.InitCommonVars.g_Line1Total;


                SqlDataReader mysdr = mycmd.ExecuteReader();
                while (mysdr.Read())
                {
                    // COUNT(*) always yields one row, so this returns on the first read; the
                    // finally block still closes the connection.
                    return mysdr.GetInt32(0);

                }
                mysdr.Close();
            }
            catch (SqlException ex)
            {
                Log.WriteLog(@"position_info.Load", ex.Message);
                Log.WriteLog(@"position_info.Load", ex.ErrorCode.ToString());
            }
            finally
            {
                mysqlcon.Close();
                database.DisposeSqlConnection(mysqlcon);
            }
            // Reached only after a logged SqlException, so 0 means either no low positions or a
            // failed query.
            return 0;
        }

        /// <summary>
        /// 设置物料位置
        /// </summary>
        public static void Set(string position_id, string material_code, string material_name, string position_used)
        {
            // Overwrites the code, name and used flag of one position with no duplicate check and
            // no upload; nulls become empty strings, and a position_id matching no row changes
            // nothing.
            SqlConnection mysqlcon = database.NewSqlConnection();
            try
            {
                mysqlcon.Open();

                SqlCommand mycmd = mysqlcon.CreateCommand();
                mycmd.CommandText = "UPDATE position_info SET material_code = @material_code"
                    + ",material_name = @material_name"
                    + ",position_used = @position_used"
                    + " where position_id = @position_id";
                mycmd.Parameters.AddWithValue("@material_code", material_code ?? "");
                mycmd.Parameters.AddWithValue("@material_name", material_name ?? "");
                mycmd.Parameters.AddWithValue("@position_used", position_used ?? "");
                mycmd.Parameters.AddWithValue("@position_id", position_id ?? "");
                mycmd.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                Log.WriteLog(@"position_info.Set", ex.Message);
                Log.WriteLog(@"position_info.Set", ex.ErrorCode.ToString());
            }
            finally
            {
                mysqlcon.Close();
                database.DisposeSqlConnection(mysqlcon);
            }
        }

        //设置料仓状态(启用，停用)
        public static void SetUse(string position_id, string position_used)
        {
            // Changes only the used flag; Load and Next treat only "0" as available, so any other
            // value takes the position out of assignment.
            SqlConnection mysqlcon = database.NewSqlConnection();
            try
            {
                mysqlcon.Open();

                SqlCommand mycmd = mysqlcon.CreateCommand();
                mycmd.CommandText = "UPDATE position_info SET position_used = @position_used"
                    + " where position_id = @position_id";
                mycmd.Parameters.AddWithValue("@position_used", position_used ?? "");
                mycmd.Parameters.AddWithValue("@position_id", position_id ?? "");
                mycmd.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                Log.WriteLog(@"position_info.Set", ex.Message);
                Log.WriteLog(@"position_info.Set", ex.ErrorCode.ToString());
            }
            finally
            {
                mysqlcon.Close();
                database.DisposeSqlConnection(mysqlcon);
            }
        }

        /// <summary>
        /// 设置物料位置-扫描
        /// </summary>
        public static bool Set(string position_id, string material_code, string material_name, string position_used, string material_batch, string material_expire)
        {
            // Assigns a scanned material to a position, returning false when the same
            // material_code already sits on any other position, and on success resets the stored
            // weight and uploads the row.
            SqlConnection mysqlcon = database.NewSqlConnection();
            try
            {
                mysqlcon.Open();

                //先判断编码是否已存在

                SqlCommand mycmd = mysqlcon.CreateCommand();
                // The target row itself is excluded, so rescanning the code already on this
                // position is allowed.
                mycmd.CommandText = "select count(*) from position_info where material_code = @material_code and position_id <> @position_id";
                mycmd.Parameters.AddWithValue("@material_code", material_code ?? "");
                mycmd.Parameters.AddWithValue("@position_id", position_id ?? "");


                SqlDataReader mysdr = mycmd.ExecuteReader();
                while (mysdr.Read())
                {
                    // Returns before the reader is closed; the finally block still closes the
                    // connection.
                    if (mysdr.GetInt32(0) != 0) return false;
                }
                // The reader must be closed before the same connection runs the UPDATE below.
                mysdr.Close();
                // The same command object is reused, so @material_code and @position_id added for
                // the duplicate check also serve this UPDATE and only the four new parameters are
                // added below; info2 restarts at 0 for the newly assigned material.
                mycmd.CommandText = "UPDATE position_info SET info2=0,material_code = @material_code"
                    + ",material_name = @material_name"
                    + ",material_batch = @material_batch"
                    + ",material_expire = @material_expire"
                    + ",position_used = @position_used"
                    + " where position_id = @position_id";
                mycmd.Parameters.AddWithValue("@material_name", material_name ?? "");
                mycmd.Parameters.AddWithValue("@material_batch", material_batch ?? "");
                mycmd.Parameters.AddWithValue("@material_expire", material_expire ?? "");
                mycmd.Parameters.AddWithValue("@position_used", position_used ?? "");
                mycmd.ExecuteNonQuery();
                // Runs inside the try after the UPDATE; upload logs its own failures, so they
                // never turn this result into false.
                upload(position_id);
            }
            catch (SqlException ex)
            {
                Log.WriteLog(@"position_info.Set", ex.Message);
                Log.WriteLog(@"position_info.Set", ex.ErrorCode.ToString());
                // A SqlException from either query returns false, the same as a duplicate code, so
                // callers cannot tell the two apart.
                return false;
            }
            finally
            {
                mysqlcon.Close();
                database.DisposeSqlConnection(mysqlcon);
            }
            return true;
        }

        /// <summary>
        /// 设置物料余量(点击扫描按钮，直接清0-20160567-无余量)
        /// </summary>
        public static void Set(string position_id, string remark)
        {
            // Stores remark as given, with no numeric check; Load and Get(position_id, ref remark)
            // map non-numeric values to "0" when reading.
            SqlConnection mysqlcon = database.NewSqlConnection();
            try
            {
                mysqlcon.Open();

                SqlCommand mycmd = mysqlcon.CreateCommand();
                mycmd.CommandText = "UPDATE position_info SET remark = @remark"
                    + " where position_id = @position_id";
                mycmd.Parameters.AddWithValue("@remark", remark ?? "");
                mycmd.Parameters.AddWithValue("@position_id", position_id ?? "");
                mycmd.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                Log.WriteLog(@"position_info.Set", ex.Message);
                Log.WriteLog(@"position_info.Set", ex.ErrorCode.ToString());
            }
            finally
            {
                mysqlcon.Close();
                database.DisposeSqlConnection(mysqlcon);
            }
        }

        /// <summary>
        /// 设置物料位置重量信息
        /// </summary>
        public static void Set(string position_id, float info1, float info2, float info3, float info4)
        {
            // Replaces all four info values of one position; unlike the info2-only overloads it
            // does not upload.
            SqlConnection mysqlcon = database.NewSqlConnection();
            try
            {
                mysqlcon.Open();

                SqlCommand mycmd = mysqlcon.CreateCommand();
                // The floats enter the SQL as quoted text from float.ToString(); only position_id
                // is a parameter.
                mycmd.CommandText = "UPDATE position_info SET info1 = '" + info1.ToString()
                    + "',info2 = '" + info2.ToString()
                    + "',info3 = '" + info3.ToString()
                    + "',info4 = '" + info4.ToString()
                    + "' where position_id = @position_id";
                mycmd.Parameters.AddWithValue("@position_id", position_id ?? "");
                mycmd.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                Log.WriteLog(@"position_info.Set", ex.Message);
                Log.WriteLog(@"position_info.Set", ex.ErrorCode.ToString());
            }
            finally
            {
                mysqlcon.Close();
                database.DisposeSqlConnection(mysqlcon);
            }
        }

        /// <summary>
        /// 设置当前重量
        /// </summary>
        /// <param name="position_id"></param>
        /// <param name="info2"></param>
        public static void Set(string position_id, float info2)
        {
            // Adds the value to the stored info2 instead of replacing it, e.g. 12.5 stored plus
            // 2.5 gives 15; a negative value subtracts, and no clamp follows here as it does in
            // SubWeight.
            SqlConnection mysqlcon = database.NewSqlConnection();
            try
            {
                mysqlcon.Open();
                SqlCommand mycmd = mysqlcon.CreateCommand();
                mycmd.CommandText = "UPDATE position_info SET info2 = info2+" + info2.ToString()
                    + " where position_id = @position_id";
                mycmd.Parameters.AddWithValue("@position_id", position_id ?? "");
                mycmd.ExecuteNonQuery();
                // Uploads after the UPDATE so the posted weight includes this change.
                upload(position_id);
            }
            catch (SqlException ex)
            {
                Log.WriteLog(@"position_info.Set", ex.Message);
                Log.WriteLog(@"position_info.Set", ex.ErrorCode.ToString());
            }
            finally
            {
                mysqlcon.Close();
                database.DisposeSqlConnection(mysqlcon);
            }
        }

        /// <summary>
        /// 扣除重量
        /// </summary>
        /// <param name="position"></param>
        /// <param name="info2"></param>
        public static void SubWeight(string position, float info2)
        {
            SqlConnection mysqlcon = database.NewSqlConnection();
            try
            {
                mysqlcon.Open();
                SqlCommand mycmd = mysqlcon.CreateCommand();
                // Subtracts from the stored weight, e.g. 3 minus 5 leaves -2 until the next
                // statement.
                mycmd.CommandText = "UPDATE position_info SET info2 = info2-" + info2.ToString()
                    + " where position_id = @position_id";
                mycmd.Parameters.AddWithValue("@position_id", position ?? "");
                mycmd.ExecuteNonQuery();
                //去掉负值
                mycmd.CommandText = "UPDATE position_info SET info2 = 0  where info2 <0";
                // This clamp has no position filter, so it resets info2 to 0 on every row that is
                // negative, e.g. the -2 above becomes 0.
                mycmd.ExecuteNonQuery();
                // get re-reads the row after both UPDATEs, so the clamped value is what gets
                // uploaded.
                upload(position);
            }
            catch (SqlException ex)
            {
                Log.WriteLog(@"position_info.Set", ex.Message);
                Log.WriteLog(@"position_info.Set", ex.ErrorCode.ToString());
            }
            finally
            {
                mysqlcon.Close();
                database.DisposeSqlConnection(mysqlcon);
            }
        }

        /// <summary>
        /// 将位置的余量上传至总部服务器
        /// </summary>
        /// <param name="position"></param>
        private static void upload(string position)
        {
            // Upload happens only when g_line_bucket is exactly "1"; any other value makes the
            // call do nothing.
            if (InitGlobalVars.InitCommonVars.g_line_bucket != "1")
            {
                //不上传
            }
            else
            {
                try
                {
                    // get opens a second connection while the caller's connection is still open;
                    // if it returns null, the field reads below throw and the catch only logs it.
                    PositionInfo info = get(position);

                    WELTADOR.Server.w04_model w04_model = new WELTADOR.Server.w04_model();
                    w04_model.table = "w04";
                    w04_model.btn = "save";
                    w04_model.rows = new System.Collections.Generic.List<WELTADOR.Server.w04>();

                    WELTADOR.Server.w04 w04 = new WELTADOR.Server.w04();
                    w04_model.rows.Add(w04);

                    // The server row id joins terminal code and position, e.g. terminal "T1" and
                    // position "005" give "T1_005", so each terminal-position pair maps to one
                    // row.
                    w04.w04_id = DataAccess.database.TerminalCode+"_"+position;
                    w04.w04_flag_state = "正常";
                    w04.w04_code_material = info.material_code;
                    w04.w04_id_position = position;
                    w04.w04_var_batch = info.material_batch;
                    w04.w04_id_terminal = InitGlobalVars.InitCommonVars.g_CurrentIP;
                    // info2 comes from get as a string and is converted by
                    // weight_info_m.ChangeDataToD before sending.
                    w04.w04_info2 = DataAccess.weight_info_m.ChangeDataToD(info.info2);


                    List<WELTADOR.Server.w04_model> datas = new List<WELTADOR.Server.w04_model>();
                    datas.Add(w04_model);

                    // The payload is a list holding the one model, serialized to JSON and posted
                    // as the form value datas.
                    string json = JsonConvert.SerializeObject(datas);
                    string pms = string.Format("datas={0}", json);
                    string retn = HttpUtils.HttpPost("Base/updateFromTerminal", pms);
                    WELTADOR.Server.RetResult retResult = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(retn);
                     
                }
                catch (Exception ex)
                {
                    // Any failure, HTTP and JSON errors included, is logged and swallowed, so the
                    // local update that triggered upload stays in place.
                    Log.WriteLog(@"position_info.upload", ex.Message);
                }
               
            }
        }

        /// <summary>
        /// 得到物料位置重量信息
        /// </summary>
        public static void Get(string position_id, ref float info1, ref float info2, ref float info3, ref float info4)
        {
            // Each ref value is overwritten only when its column text passes IsNumber; otherwise,
            // and when no row matches, the caller's value is kept, so callers should preset
            // defaults.
            SqlConnection mysqlcon = database.NewSqlConnection();
            try
            {

                mysqlcon.Open();
                SqlCommand mycmd = mysqlcon.CreateCommand();
                // 仅仅检索出来使用量，其他将使用量来填写
                mycmd.CommandText = "select info1,info2,info3,info4 from position_info where position_id=@position_id";
                mycmd.Parameters.AddWithValue("@position_id", position_id ?? "");

                SqlDataReader mysdr = mycmd.ExecuteReader();
                // If several rows share the position_id, the last row read wins.
                while (mysdr.Read())
                {
                    if (database.IsNumber(mysdr.GetValue(0).ToString())) info1 = float.Parse(mysdr.GetValue(0).ToString());
                    if (database.IsNumber(mysdr.GetValue(1).ToString())) info2 = float.Parse(mysdr.GetValue(1).ToString());
                    if (database.IsNumber(mysdr.GetValue(2).ToString())) info3 = float.Parse(mysdr.GetValue(2).ToString());
                    if (database.IsNumber(mysdr.GetValue(3).ToString())) info4 = float.Parse(mysdr.GetValue(3).ToString());
                }

            }
            catch (SqlException ex)
            {
                Log.WriteLog(@"position_info.Get", ex.Message);
                Log.WriteLog(@"position_info.Get", ex.ErrorCode.ToString());
            }
            finally
            {
                mysqlcon.Close();
                database.DisposeSqlConnection(mysqlcon);
            }
        }

        /// <summary>
        /// 获取余量
        /// </summary>
        /// <param name="position_id"></param>
        /// <param name="remark"></param>
        public static void Get(string position_id, ref string remark)
        {
            // A matching row yields its numeric remark or "0"; with no matching row or a
            // SqlException the caller's value stays unchanged.
            SqlConnection mysqlcon = database.NewSqlConnection();
            try
            {

                mysqlcon.Open();
                SqlCommand mycmd = mysqlcon.CreateCommand();
                // 仅仅检索出来使用量，其他将使用量来填写
                mycmd.CommandText = "select remark from position_info where position_id=@position_id";
                mycmd.Parameters.AddWithValue("@position_id", position_id ?? "");

                SqlDataReader mysdr = mycmd.ExecuteReader();
                while (mysdr.Read())
                {
                    if (database.IsNumber(mysdr.GetValue(0).ToString())) remark = (mysdr.GetValue(0).ToString());
                    else remark="0";
                }
            }
            catch (SqlException ex)
            {
                Log.WriteLog(@"position_info.Get", ex.Message);
                Log.WriteLog(@"position_info.Get", ex.ErrorCode.ToString());
            }
            finally
            {
                mysqlcon.Close();
                database.DisposeSqlConnection(mysqlcon);
            }
        }

        /// <summary>
        /// 初始化服务器得到料仓布局
        /// </summary>
        /// <returns></returns>
        public static ArrayList Download(bool all)
        {
            // Asks the web service for the position layout and returns an ArrayList that is empty
            // whenever the service does not report success.
            ArrayList PositionInfo = new ArrayList();
            try
            {
                Hashtable Para = new Hashtable();
                // all = true sends an empty Terminal_Code instead of this terminal's code.
                if (!all) Para["Terminal_Code"] = database.TerminalCode;
                else Para["Terminal_Code"] = "";

                System.Xml.XmlDocument Doc = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(), @"GetPositionInfo.xml", Para);
                // The response's first child must read "success" and its second child holds the
                // row nodes; any other first child returns the empty list.
                if (!Doc.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                {
                    return PositionInfo;
                }
                System.Xml.XmlNodeList TableNode = Doc.DocumentElement.ChildNodes[1].ChildNodes;
                if (TableNode.Count > 0)
                {
                    string FieldMap = @"Task_id,Process_Code,Process_Name,Peifang_Code,Peifang_Name,Material_Code,Material_Name,Material_Batch,LockType";
                    foreach (System.Xml.XmlNode TableNodeItem in TableNode)
                    {
                        PositionInfo Item = new PositionInfo();
                        for (int i = 0; i < TableNodeItem.ChildNodes.Count; i++)
                        {
                            if (FieldMap.IndexOf(TableNodeItem.ChildNodes[i].Name) < 0) continue;
                        }

                        PositionInfo.Add(Item);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception, a missing node included, is logged and whatever was collected
                // so far is returned.
                Log.WriteLog(@"position_info.Download", ex.Message);
            }
            return PositionInfo;
        }

        // 时间字段略
        private static string QueryStr = "id,position_id,material_code,material_name,position_used,material_batch,info1,info2";
        /// <summary>
        /// Pairs database columns with display captions for database.UpdateFieldName in Load;
        /// info1, though selected by QueryStr, has no pair.
        /// </summary>
        private static string[,] FieldName =
            { {"id","ID"},
              {"position_id","编号"}, 
              {"material_code","物料编码"}, 
              {"material_name","物料名称"}, 
              {"position_used","注销标志"}, 
              {"material_batch","物料批号"}, 
              {"info2","当前重量"}
            };
    }
}
