namespace WELTADOR.DataObject.weighTask
{

/// <summary>
/// 领料任务重量明细，表示一条工单物料明细记录
/// </summary>
public partial class TaskWeighDetailDO
{
    /// <summary>
    /// 任务工单需求明细ID
    /// </summary>
    public long id;

    /// <summary>
    /// 工单单据
    /// </summary>
    public long billId;

    /// <summary>
    /// 单据编码
    /// </summary>
    public string taskBillNo;

    /// <summary>
    /// 物料编码
    /// </summary>
    public string materialCode;

    /// <summary>
    /// 物料属性
    /// </summary>
    public int? attr;

    /// <summary>
    /// 物料基础属性名称
    /// </summary>
    public string strAttr;

    /// <summary>
    /// 需求数量
    /// </summary>
    public decimal reqQty;

    /// <summary>
    /// (转化)标准数量
    /// </summary>
    public decimal stdQty;

    /// <summary>
    /// 标准重量（单位：千克）
    /// </summary>
    public decimal stdWeight;

    /// <summary>
    /// 已归还重量
    /// </summary>
    public decimal returnStdWeight;

    /// <summary>
    /// 已归还数量
    /// </summary>
    public decimal returnQty;

    /// <summary>
    /// 已合库数量
    /// </summary>
    public decimal mergeQty;

    /// <summary>
    /// 物料基础属性id
    /// </summary>
    public long? strAttrId;

    /// <summary>
    /// 单位
    /// </summary>
    public string unit;

    /// <summary>
    /// 标准单位
    /// </summary>
    public string strStdUnit;

    /// <summary>
    /// 单位基础属性id
    /// </summary>
    public long? strUnitId;
}
}
