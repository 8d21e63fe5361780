namespace WELTADOR.DataObject.workstation
{

/// <summary>
/// 工位授权用户数据对象
/// </summary>
public class WorkstationUserDO
{
    /// <summary>
    /// 主键
    /// </summary>
    public long id;

    /// <summary>
    /// uaa用户id
    /// </summary>
    public long userId;

    /// <summary>
    /// 用户账号
    /// </summary>
    public string userName;

    /// <summary>
    /// 用户昵称
    /// </summary>
    public string nickName;

    /// <summary>
    /// 类型 0:启用,1:禁用
    /// </summary>
    public int type;
}
}
