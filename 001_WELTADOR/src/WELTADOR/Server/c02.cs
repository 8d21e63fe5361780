/*
 * Defines c02, a flat record of c02_-prefixed fields, and c02_model, which pairs a table string
 * and a btn string with a list of c02 rows.
 */
using System;
using System.Collections.Generic;

namespace WELTADOR.Server
{
    public class c02
    {
        public string c02_id;
        public DateTime c02_date_create;
        public string c02_id_creater;
        public string c02_flag_state;
        public int c02_int_line;
        public DateTime c02_date_bill;
        public string c02_id_clerk;
        public string c02_id_source_table;
        public string c02_id_source;
        public string c02_bill_no;
        public string c02_id_table;
        public int c02_int_year;
        public string c02_id_audit;
        public DateTime c02_date_audit;
        public int c02_int_month;
        public string c02_id_dept;
        public string c02_id_com;
        public string c02_id_main;
        public string c02_id_flow;
        public DateTime c02_date_audit_act;
        public string c02_var_task;
        public string c02_var_product_batch;
        public string c02_var_order;
        public string c02_var_value;
    }
    /// <summary>
    /// Nothing shown here fills or checks these fields; rows stays null until a caller assigns it.
    /// </summary>
    public class c02_model
    {
        public string table;
        public List<c02> rows;
        //保存/提交
        public string btn;
    }
}
