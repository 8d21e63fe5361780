namespace WELTADOR.DataObject.workstation
{

using System.Collections.Generic;

/// <summary>
/// 工位信息视图对象 包含工位、工位绑定天平、工位授权用户
/// </summary>
public class TerminalWorkstationInfoVO
{
    /// <summary>
    /// 工位信息
    /// </summary>
    public WorkstationDO workstationDO;

    /// <summary>
    /// 工位绑定天平
    /// </summary>
    public List<WorkstationBalanceDO> workstationBalanceDOList;

    /// <summary>
    /// 工位授权用户
    /// </summary>
    public List<WorkstationUserDO> workstationUserDOList;
}
}
