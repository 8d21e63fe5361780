namespace WELTADOR.Utils
{
    /// <summary>
    /// 网络状态
    /// </summary>
    public enum NetworkStatus
    {
        WifiWithError
    }
}
