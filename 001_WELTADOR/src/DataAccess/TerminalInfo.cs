namespace DataAccess
{
    /// <summary>
    /// 当前终端信息
    /// </summary>
    public class TerminalInfo
    {
        public string wh = "";           //所属仓库
        public string ScaleNames = "";   //秤名称,逗号分隔
        public string StockMode = "";    //仓库作业模式开关,每位对应一个 STORE_MODE,0 为关闭
    }
}
