/*
 * pr061 is one detail record whose quantity and weight fields are strings, not decimals, unlike
 * the weights in w01. pr061_model, reached through pr06_child, wraps an array of them under a
 * table name and has no btn field.
 */
using System;

namespace WELTADOR.Server
{
    /// <summary>
    /// 补料任务单明细
    /// </summary>
    public class pr061
    {
        public string pr061_id;
        public DateTime pr061_date_create;
        public string pr061_id_creater;
        public string pr061_flag_state;
        public string pr061_id_main;
        public string pr061_id_item;
        public string pr061_dec_qty;
        public string pr061_dec_weight;
        public string pr061_id_unit;
        public string pr061_var_remark;
        public string pr061_flag_scale;
        public string pr061_var_ip;
        public string pr061_id_source;
        public string pr061_id_pr21;
    }
    public class pr061_model
    {
        public string table;
        public pr061[] rows;
    }
}
