/*
 * Three plain data holders for mixing work: one process step, one task per batch, and one task
 * detail line. They hold no behaviour. Field names keep the column names of the tables named in
 * their summaries. Every value is a string except the two int counters in MixTaskDetail, so
 * callers parse numbers themselves.
 */
namespace DataAccess
{
    /// <summary>
    /// 混料过程步骤（mix_task_process）
    /// </summary>
    public class MixProces
    {
        public string id_task;
        public string var_task;
        public string var_batch;
        public string pr011_id_item;
        public string pr011_int_mix;
        public string pr012_int_line;
        public string pr012_var_title;
        public string pr012_flag_can;
        public string pr012_flag_type;
        public string pr012_var_dura;
        public string pr012_var_PH;
        public string pr012_var_conductivity;
        public string pr012_var_speed;
        public string pr012_var_temp;
        public string pr012_var_min_dura;
        public string pr012_var_max_dura;
        public string pr012_var_min_temp;
        public string pr012_var_max_temp;
        public string pr012_var_min_speed;
        public string pr012_var_max_speed;
        public string pr012_var_min_ph;
        public string pr012_var_max_ph;
        public string pr012_var_min_cond;
        public string pr012_var_max_cond;
        public string pr012_var_custom;
        public string pr012_flag_mix;
        public string pr012_flag_custom;
        public string pr012_flag_custom_comp;
        public string pr012_flag_mix_comp;
    }

    /// <summary>
    /// 混料任务（mix_task_detail 按任务批次汇总）
    /// </summary>
    public class MixTask
    {
        /// <summary>
        /// Holds only the identifying fields of a task and its batch; per-item detail lives in
        /// MixTaskDetail.
        /// </summary>
        public string w01_id_task;
        public string w01_var_task;
        public string w01_id_prod;
        public string w01_var_prod;
        public string w01_var_batch;
    }

    /// <summary>
    /// 混料任务明细（mix_task_detail）
    /// </summary>
    public class MixTaskDetail
    {
        public string w01_id_task;
        public string w01_var_task;
        public string w01_var_batch;
        public string w01_id_item;
        public string w01_var_item;
        public string w01_id_prod;
        public string w01_var_prod;
        /// <summary>
        /// This field and w01_int_process are int, so filling them from a string source needs a
        /// parse, and an unset value stays 0.
        /// </summary>
        public int w01_int_step;
        public string w01_var_serial;
        public string w01_flag_can;
        public string w01_flag_mix;
        public string w01_var_belong;
        public int w01_int_process;
        public string w01_id_pr011;
        public string w01_id_pr021;
    }
}
