namespace DataAccess
{
    /// <summary>
    /// 任务单表头
    /// </summary>
    public class task_head
    {
        /// <summary>
        /// These are public fields, not properties, so binding or serializers that read only
        /// properties will not see them.
        /// </summary>
        public string pr09_id; //任务单ID
        public string pr09_bill_no;//任务单编号
        public string pr09_id_item;//物料ID
        public string pr09_var_item;//物料编码
        public string pr09_var_batch;//批次
        /// <summary>
        /// An unset decimal reads as 0, so a zero quantity cannot be told apart from one never
        /// filled in.
        /// </summary>
        public decimal pr09_dec_qty;//计划产量
        public string pr09_var_pack;//包装方式
        public string pr09_var_semi_batch;//半成品批号
        public string pr09_id_productline;//生产线ID
        public string pr09_var_productline;//生产线名称
        public string pr09_var_task;//任务单名称
        public string pr09_id_task;//任务单类型ID
        public decimal pr09_dec_deal;//已生产量
        public decimal pr09_dec_all;//总产量
    }
    /// <summary>
    /// Repeats the header columns of task_head and adds pr091_ columns, so each instance pairs one
    /// detail line with a copy of its header values; pr09_dec_all is not carried here.
    /// </summary>
    public class task_detail//任务的附表
    {
        public string pr09_id;//任务单ID
        public string pr09_bill_no;//任务单编号
        public string pr09_id_item;//物料ID
        public string pr09_var_item;//物料编码
        public string pr09_var_batch;//批次
        public decimal pr09_dec_qty;//计划产量
        public string pr09_var_pack;//包装方式
        public string pr09_var_semi_batch;//半成品批号
        public string pr09_id_productline;//生产线ID
        public string pr09_var_productline;//生产线名称
        public string pr09_var_task;//任务单名称
        public string pr09_id_task;//任务单类型ID
        public string pr091_id;
        public string pr091_id_item;
        public string pr091_var_item;
        public decimal pr091_dec_qty;
        public string pr091_id_unit;
        public string pr091_flag_rawmaterial;
        public string pr091_flag_checked;
        public decimal pr09_dec_deal;//已生产数量
    }
    /// <summary>
    /// 灌装信息
    /// </summary>
    public class fill_info
    {
        public string f01_id; //灌装ID
        public string f01_date_create;//灌装日期
        public string f01_id_creater;//操作人
        public string f01_id_audit;//审核人
        public string f01_id_pr09;//任务单ID
        public string f01_var_pr09;//任务单编号
        public string f01_var_batch;//批次
        public string f01_id_product;//成品物料ID
        public string f01_id_item;//物料ID
        public string f01_var_item_serial;//物料序列号
        public string f01_id_pr02;//设备ID
        public string f01_var_pr02;//设备编码
        public string upload;//上传状态
    }
    /// <summary>
    /// 包装信息
    /// </summary>
    public class package_info
    {
        public string f02_id; //包装ID
        public string f02_date_create;//包装日期
        public string f02_id_creater;//操作人
        public string f02_id_audit;//审核人
        public string f02_id_pr09;//任务单ID
        public string f02_var_pr09;//任务单编号
        public string f02_id_pr02;//设备ID
        public string f02_var_pr02;//设备编码
        public string f02_id_item;//成品物料ID
        /// <summary>
        /// Quantity is held as text, unlike the decimal quantities on the task classes; callers
        /// must parse it, and an unset value is null rather than zero.
        /// </summary>
        public string f02_dec_qty;//成品物料数量
        public string f02_id_pack;//包装ID
        public string f02_flag_half;//半包标识
        public string f02_var_batch;//包装批次
        public string f02_var_serial;//包装序列号
        public string f02_id_pr081;//任务单详情模板ID（暂定计算用的模板）
        public string upload;//上传状态
    }
    /// <summary>
    /// 模板信息
    /// </summary>
    public class template
    {
        public string pr081_id; //ID
        public string code_item;//物料编码
        public string var_item;//物料名称
        public string code_template;//模板编码
        public string var_template;//模板名称
        /// <summary>
        /// Held as text; parse it before comparing with any quantity.
        /// </summary>
        public string dec_full;//满量
    }
    /// <summary>
    /// 灌装信息
    /// </summary>
    public class FillingInfo
    {
        public string id_item; //物料ID

        public string var_item;//物料编码
        public string id_product;//物料ID
        public string var_product;//成品编码
        public string dec_qty;//物料数量

        public string id_unit;//物料单位Id
        public string var_serial;//物料序列号
        public string var_batch;//物料批次
    }
    /// <summary>
    /// 包装信息复核
    /// </summary>
    public class f02_check_weight_info
    {
        public string f02_var_pr09;//任务单编号
        public string f02_var_batch;//包装批次

        public string f02_id_item;//物料ID
        public string c102_var_item;//物料编码
        public string f02_dec_qty;//物料数量

        public string c102_id_pack;//包装ID
        public string f02_dec_total;//累计数

        public string f02_id_unit;//单位
        /// <summary>
        /// Both tolerances are text, and their unit comes from pr081_id_unit_err, not from
        /// f02_id_unit.
        /// </summary>
        public string pr081_dec_neg;//允许偏差量（负向）
        public string pr081_dec_pos;//允许偏差量（正向）
        public string pr081_id_unit_err;//允许偏差量单位
    }
}
