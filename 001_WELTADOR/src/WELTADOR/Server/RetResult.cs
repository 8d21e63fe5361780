namespace WELTADOR.Server
{
    /// <summary>
    /// sys/queryInterface 与 Base/updateFromTerminal 的返回结果（int_result 为 0 表示成功）
    /// </summary>
    public class RetResult
    {
        public int int_result;
        public string var_result;
        public object data;
    }
}
