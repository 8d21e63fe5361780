/*
 * w01 is a flat record with one public field per column. The dec fields are decimals and the dates
 * are DateTime, while every other field is a string, even w01_int_line_pr022 and
 * w01_TBTotalRecord. w01_model wraps a List of records with a table name and btn, as w04_model and
 * i22_model do.
 */
using System;
using System.Collections.Generic;

namespace WELTADOR.Server
{
    /// <summary>
    /// 称量记录
    /// </summary>
    public class w01
    {
        public string w01_id;
        /// <summary>
        /// A DateTime field left unset holds DateTime.MinValue, not null.
        /// </summary>
        public DateTime w01_date_create;
        public string w01_id_creater;
        public string w01_flag_state;
        public string w01_bill_no;
        public string w01_id_source_table;
        public string w01_id_source;
        public string w01_id_table;
        public string w01_id_audit;
        public string w01_id_flow;
        public string w01_int_line_pr022;
        public string w01_process_code;
        public string w01_process_name;
        public string w01_product_qry;
        public string w01_id_terminal;
        public string w01_var_serial;
        public string w01_var_batch;
        public string w01_var_task;
        public string w01_id_item;
        public string w01_id_supp;
        /// <summary>
        /// Decimal fields left unset hold 0, so a zero weight cannot be told apart from a missing
        /// one.
        /// </summary>
        public decimal w01_dec_weight;
        public decimal w01_dec_w;
        public string w01_id_unit_w;
        public decimal w01_dec_erro;
        public string w01_id_unit;
        public string w01_var_scale;
        public string w01_flag_scale;
        public string w01_flag_check;
        public string w01_id_pr011;
        public decimal w01_dec_stand;
        public decimal w01_dec_min_w;
        public decimal w01_dec_max_w;
        public string w01_var_phase;
        public string w01_id_prop;
        public string w01_id_pr21;
        public string w01_id_process;
        public string w01_var_item_batch;
        public decimal w01_dec_tare;
        public string w01_id_container;
        public string w01_var_item_serial;
        public decimal w01_dec_bag_qty;
        public string w01_TBTotalRecord;
        public string w01_flag_valid;
    }
    public class w01_model
    {
        public string table;
        public List<w01> rows;
        //保存/提交
        public string btn;
    }
}
