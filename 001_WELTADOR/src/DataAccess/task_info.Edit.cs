/*
 * Writes single task rows edited on the terminal to the local peifang_info_ table. Insert opens
 * its own connection and passes a new command to the shared column-by-column Insert. Update goes
 * through the parameterised Execute helper.
 */
using System.Data.SqlClient;

namespace DataAccess
{
    /// <summary>
    /// 离线时在终端上新增、修改的任务明细
    /// </summary>
    public partial class task_info
    {
        public static bool Insert(TaskInfo ti)
        {
            SqlConnection conn = database.NewSqlConnection();
            try
            {
                conn.Open();
                return Insert(conn.CreateCommand(), ti);
            }
            catch (SqlException e)
            {
                Log.WriteLog("task_info.Insert", e.Message);
                Log.WriteLog("task_info.Insert", e.ErrorCode.ToString());
                return false;
            }
            finally
            {
                conn.Close();
                database.DisposeSqlConnection(conn);
            }
        }

        public static bool Update(TaskInfo ti)
        {
            // Parameters bind by position: @p0 is ti.id and @p1 to @p8 run from task_id to
            // material_error_neg. Position_Name therefore receives the material code (@p4), which
            // is also how downloaded rows fill it. Returns false only on SqlException.
            return Execute("task_info.Update", "UPDATE peifang_info_ SET Task_id = @p1, Process_Code = @p2, Process_Name = @p3, Material_Code = @p4, Material_Name = @p5, "
                + "Position_Name = @p4, Material_Weight = @p6, Material_Error_Pos = @p7, Material_Error_Neg = @p8 where ID = @p0",
                ti.id, ti.task_id, ti.process_code, ti.process_name, ti.material_code, ti.material_name, ti.material_weight, ti.material_error_pos, ti.material_error_neg);
        }
    }
}
