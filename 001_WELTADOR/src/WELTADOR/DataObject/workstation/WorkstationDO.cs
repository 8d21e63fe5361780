namespace WELTADOR.DataObject.workstation
{

/// <summary>
/// 工位数据对象
/// </summary>
public class WorkstationDO
{
    /// <summary>
    /// 主键
    /// </summary>
    public long id;

    /// <summary>
    /// 工位编码
    /// </summary>
    public string code;

    /// <summary>
    /// 工位名称
    /// </summary>
    public string name;

    /// <summary>
    /// 启用物料入库:1是,0否
    /// </summary>
    public bool isWriteLabel;

    /// <summary>
    /// 启用物料配置:1是,0否
    /// </summary>
    public bool isConfMaterial;

    /// <summary>
    /// 启用物料投料:1是,0否
    /// </summary>
    public bool isDropMaterial;

    /// <summary>
    /// 启用物料包材信息：1是，0否
    /// </summary>
    public bool isPkg;

    /// <summary>
    /// 启用配置线边库：1是，0否
    /// </summary>
    public bool isStock;

    /// <summary>
    /// 线边库
    /// </summary>
    public long? storeId;

    /// <summary>
    /// 工位IP
    /// </summary>
    public string ipAddr;

    /// <summary>
    /// 物料属性 1:主料，2：辅料，3：包材；
    /// </summary>
    public int? materialAttr;

    /// <summary>
    /// 启用岗位注册成功
    /// </summary>
    public bool isRegPassed;
}
}
