namespace DataAccess
{
    /// <summary>
    /// 容器信息
    /// </summary>
    public class BucketInfo
    {
        public string BCode;    //容器编码
        public string MinTare;  //最小皮重
        public string MaxTare;  //最大皮重
        public string MinNet;   //最小净重
        public string MaxNet;   //最大净重
        public string WUnit;    //重量单位
        public string Status;   //容器状态 见 BucketStatus
    }
}
