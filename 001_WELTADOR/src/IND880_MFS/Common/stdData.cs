namespace WELTADOR.Common
{
    public class scaleData
    {
        /// <summary>
        /// 净重
        /// </summary>
        public float net;
        /// <summary>
        /// 皮重
        /// </summary>
        public float tare;
        /// <summary>
        /// 重量单位
        /// </summary>
        public string unit;
        /// <summary>
        /// 稳定状态
        /// </summary>
        public bool isStable;
        /// <summary>
        /// 重量精度
        /// </summary>
        public float precision;
        /// <summary>
        /// 重量分度
        /// </summary>
        public float Digitals;
        /// <summary>
        /// 重量进度
        /// </summary>
        public float Increment;
        /// <summary>
        /// 应答命令字
        /// </summary>
        public bool command;
    }

    public class stdData
    {
        public float max;
        public string unit;
        public int digital;
    }
}
