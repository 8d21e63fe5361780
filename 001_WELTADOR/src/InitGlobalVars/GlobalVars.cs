namespace InitGlobalVars
{
    public static class GlobalVars
    {
        /// <summary>
        /// 仓库扫描条码类型（CheckBarcode 的返回值）
        /// </summary>
        public enum BILL_TYPE
        {
            NO_EFFECT = 0,  // 无效码
            CARTON = 1,     // 物料编码(外包装条码)
            INSIDE = 2,     // 标准码(物料标签流水号)
            OUTSIDE = 3     // 外部码(称重流水号)
        }
    }
}
