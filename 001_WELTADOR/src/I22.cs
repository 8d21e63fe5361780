/*
 * Carries one record of the internal staging table as a flat set of public fields. It has no
 * methods, so any filling, saving or validation is done by the code that uses it.
 */
using System;

/// <summary>
/// 表结构:i22
/// 时间:2021/12/23 14:40:30
/// 工序内部暂存表
/// </summary>

public class i22
{
    public string i22_id;

    /// <summary>
    /// DateTime is a value type, so an unset date in this field or any other DateTime field reads
    /// as DateTime.MinValue, never null.
    /// </summary>
    public DateTime i22_date_create;

    public string i22_id_creater;

    /// <summary>
    /// Flags are strings rather than bool, so this class does not restrict their values.
    /// </summary>
    public string i22_flag_state;

    public int i22_int_line;

    public DateTime i22_date_bill;

    public string i22_id_clerk;

    public string i22_id_source_table;

    public string i22_id_source;

    public string i22_bill_no;

    public string i22_id_table;

    public int i22_int_year;

    public string i22_id_audit;

    public DateTime i22_date_audit;

    public int i22_int_month;

    public string i22_id_dept;

    public string i22_id_com;

    public string i22_id_main;

    public string i22_id_flow;

    public DateTime i22_date_audit_act;

    public string i22_var_bill_ori;

    public string i22_var_busi_no;

    public string i22_id_item;

    public string i22_var_item;

    public string i22_code_item;

    public string i22_var_serial;

    public string i22_var_batch;

    /// <summary>
    /// Tag, tare and weight are separate decimals, and this class computes no relation between
    /// them.
    /// </summary>
    public decimal i22_dec_tag;

    public decimal i22_dec_tare;

    public decimal i22_dec_weight;

    public string i22_id_unit;

    public DateTime i22_date_prod;

    public DateTime i22_date_expire;

    public string i22_id_sup;

    public decimal i22_dec_qty;

    public string i22_id_wh;

    public string i22_id_loc;

    public string i22_id_container;

    public int i22_int_bag_count;

    public string i22_flag_half;

    public string i22_flag_checked;

    public string i22_flag_occu;

    public string i22_flag_closed;

    public string i22_id_terminal;

    public string i22_flag_io;

    public string i22_var_serial_ori;

    public string i22_var_remark;

    public string i22_id_scale;

    public string i22_flag_tag;

    public string i22_flag_bag;

    public string i22_var_source;

    public string i22_id_pack;

    public string i22_id_source_ori;

    public string i22_var_batch_prod;

    public string i22_var_cata;

    public string i22_id_supp;

    public string i22_var_supp;

    /// <summary>
    /// Unlike the other dates this is a string, so it can be null or empty and is not parsed.
    /// </summary>
    public string i22_date_in;
}
