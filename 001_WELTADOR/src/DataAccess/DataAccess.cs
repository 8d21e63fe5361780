/*
 * Declares data carriers and integer status codes with no behavior of their own: a barcode check
 * result that pairs an upload decision with an inventory state, a task record with all but one
 * property held as strings, and enums that map server access outcomes, an interface return code
 * and container states to fixed integers.
 */
using System;

namespace DataAccess
{
    public class CheckBarCodeRet
    {
        //false 是不上传、true 上传
        public bool flag_ok = false;
        public MaterialInventoryState state;
    }

    /// <summary>
    /// Every property except flag_comp is a String that stays null until assigned, so values such
    /// as standard_weight or qty_batch must be parsed before any arithmetic.
    /// </summary>
    public class NewTaskInfo
    {
        public String Id { get; set; }
        public String id_task { get; set; }
        public String var_task { get; set; }
        public String flag_supple { get; set; }
        public String qty_batch { get; set; }
        public String int_batch { get; set; }
        public String id_batch { get; set; }
        public String var_batch { get; set; }
        public String var_batches { get; set; }
        public String id_prod_item { get; set; }
        public String var_prod_item { get; set; }
        public String int_line { get; set; }
        public String id_material { get; set; }
        public String var_material { get; set; }
        public String standard_weight { get; set; }
        public String standard_pos { get; set; }
        public String standard_neg { get; set; }
        public String dec_pack_w { get; set; }
        public String weighMode { get; set; }
        public String MUnit { get; set; }
        public String scale_code { get; set; }
        public String material_prop { get; set; }
        public String material_phase { get; set; }
        public String var_remark { get; set; }
        public String id_pr011 { get; set; }
        public String id_pr021 { get; set; }
        public String int_pr021 { get; set; }

        //物料生产商
        public String id_manufacturer { get; set; }
        //领取的实际投料单位量
        public String act_unit { get; set; }
        //配料需求日期
        public String date_deliver { get; set; }
        //生产日期
        public String date_prod { get; set; }
        //典型工序标志位
        public String down_flag { get; set; }
        //工序级别
        public String mlevel { get; set; }
        //工序行号
        public String int_line_b { get; set; }
        //批次版本号
        public String int_batch_version { get; set; }

        public bool flag_comp { get; set; }
    }

    /// <summary>
    /// 服务器访问结果
    /// </summary>
    public enum AccessResult
    {
        /// <summary>
        /// Only SUCCESS is positive; FAIL is zero and TIMEOUT and LOCK are negative, so each
        /// outcome has its own code.
        /// </summary>
        SUCCESS = 1,
        FAIL = 0,
        TIMEOUT = -1,
        LOCK = -2
    }

    /// <summary>
    /// 服务器接口返回码
    /// </summary>
    public enum ResultType
    {
        /// <summary>
        /// This is zero while AccessResult.SUCCESS is 1, so the integer values of the two enums
        /// cannot be compared directly.
        /// </summary>
        succeed = 0
    }

    /// <summary>
    /// 容器状态：清洗确认 0，未清确认 2，关闭 -1
    /// </summary>
    public enum BucketStatus
    {
        Clean = 0,
        Dirty = 2,
        Abandon = -1
    }

    /// <summary>
    /// 闸门
    /// </summary>
    public enum GateValue
    {
    }

    public class GateInfo
    {
    }
}
