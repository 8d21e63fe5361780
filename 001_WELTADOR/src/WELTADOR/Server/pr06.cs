/*
 * pr06 is one header record whose childdata holds a pr061_model of detail rows. pr06_model wraps
 * an array of headers with a table name and a btn string, which its comment marks as save or
 * submit.
 */
using System;

namespace WELTADOR.Server
{
    /// <summary>
    /// 补料任务单
    /// </summary>
    public class pr06
    {
        public string pr06_id;
        public DateTime pr06_date_create;
        public string pr06_id_creater;
        public string pr06_flag_state;
        public DateTime pr06_date_bill;
        public string pr06_id_table;
        public DateTime pr06_date_audit;
        public string pr06_id_main;
        public DateTime pr06_date_audit_act;
        public string pr06_var_pr02_bill;
        public string pr06_var_batch_ori;
        public string pr06_flag_comp;
        public string pr06_flag_comp_formula;
        public pr06_child childdata;
    }
    public class pr06_child
    {
        public pr061_model pr061;
    }
    public class pr06_model
    {
        public string table;
        public pr06[] rows;
        //保存/提交
        public string btn;
    }
}
