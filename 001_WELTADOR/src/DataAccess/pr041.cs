/*
 * Plain public-field holder with no behavior, repeating the pr04 header fields (ids, dates, state,
 * audit and period fields) under the pr041 prefix and adding net, standard and tare amounts, item,
 * batch, terminal IP, upload flag, scale and unit fields.
 */
using System;

namespace DataAccess
{
    public class pr041
    {
        public string pr041_id;

        public System.DateTime pr041_date_create;

        public string pr041_id_creater;

        public string pr041_flag_state;

        public int pr041_int_line;

        public System.DateTime pr041_date_bill;

        public string pr041_id_clerk;

        public string pr041_id_source_table;

        public string pr041_id_source;

        public string pr041_bill_no;

        public string pr041_id_table;

        public int pr041_int_year;

        public string pr041_id_audit;

        public System.DateTime pr041_date_audit;

        public int pr041_int_month;

        public string pr041_id_dept;

        public string pr041_id_com;

        public string pr041_id_main;

        public string pr041_id_flow;

        public System.DateTime pr041_date_audit_act;

        public decimal pr041_dec_net;

        public decimal pr041_dec_stand;

        public decimal pr041_dec_tare;

        public string pr041_id_item;

        public string pr041_var_item;

        public string pr041_var_prod_batch;

        public string pr041_var_material_batch;

        public string pr041_var_terminal_ip;

        public string pr041_flag_upload;

        public string pr041_used_scacle;

        public string pr041_var_unit;

        public System.DateTime pr041_date_exp;

        /// <summary>
        /// Nothing is set here, so strings stay null and DateTime fields stay DateTime.MinValue
        /// until assigned.
        /// </summary>
        public pr041()
        {
        }
    }
}
