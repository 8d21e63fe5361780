/*
 * Carries a task bill number and terminal id as one request.
 */
namespace WELTADOR.DataObject.weighTask
{

/// <summary>
/// 重置领料任务请求视图对象，包含任务单号和终端ID
/// </summary>
class TaskBillResetReqVO
{
    public string taskBillNo;
    public long terminalId;
}
}
