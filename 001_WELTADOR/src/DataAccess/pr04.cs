/*
 * Holds one prod04 row as public fields with no behavior; pr04s.Get fills the ids, batches,
 * amounts, counts, flags, unit and pr04_date_exp from the table, the other header fields such as
 * creation and audit dates keep their defaults, and pr04s.complete reads only pr04_id.
 */
using System;

namespace DataAccess
{
    public class pr04
    {
        public string pr04_id;

        public System.DateTime pr04_date_create;

        public string pr04_id_creater;

        public string pr04_flag_state;

        public int pr04_int_line;

        public System.DateTime pr04_date_bill;

        public string pr04_id_clerk;

        public string pr04_id_source_table;

        public string pr04_id_source;

        public string pr04_bill_no;

        public string pr04_id_table;

        public int pr04_int_year;

        public string pr04_id_audit;

        public System.DateTime pr04_date_audit;

        public int pr04_int_month;

        public string pr04_id_dept;

        public string pr04_id_com;

        public string pr04_id_main;

        public string pr04_id_flow;

        public System.DateTime pr04_date_audit_act;

        public string pr04_id_item;

        public decimal pr04_dec_stand;

        public decimal pr04_dec_max;

        public decimal pr04_dec_min;

        public string pr04_var_prod_batch;

        public string pr04_var_material_batch;

        public int pr04_int_pack;

        public string pr04_flag_weight;

        public decimal pr04_dec_tare;

        public string pr04_flag_comp;

        public int pr04_int_comp;

        public decimal pr04_dec_comp;

        public string pr04_var_item_name;

        public string pr04_id_unit;

        public DateTime pr04_date_exp;

        /// <summary>
        /// The empty constructor leaves every string null, every number zero and every DateTime at
        /// DateTime.MinValue until a reader assigns them.
        /// </summary>
        public pr04()
        {
        }
    }
}
