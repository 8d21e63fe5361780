namespace WELTADOR.DataObject.workstation
{

/// <summary>
/// 工位绑定天平数据对象
/// </summary>
public class WorkstationBalanceDO
{
    /// <summary>
    /// 主键
    /// </summary>
    public long id;

    /// <summary>
    /// 工位主键
    /// </summary>
    public long workstationId;

    /// <summary>
    /// 天平主键
    /// </summary>
    public int balanceId;

    /// <summary>
    /// 天平编号
    /// </summary>
    public string balanceCode;

    /// <summary>
    /// 小数位数
    /// </summary>
    public int decimalNum;


    /// <summary>
    /// 最大可用量程
    /// </summary>
    public decimal maxAvailableRange;

    /// <summary>
    /// 起点重量
    /// </summary>
    public decimal minDoa;

    /// <summary>
    /// 最大量程
    /// </summary>
    public decimal maxBalanceRange;

    /// <summary>
    /// 重量单位
    /// </summary>
    public int balanceUnit;

    /// <summary>
    /// 下次检校日期
    /// </summary>
    public long nextCheckDate;

    /// <summary>
    /// 误差
    /// </summary>
    public decimal inspectionError;
}
}
