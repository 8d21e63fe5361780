namespace WELTADOR.DataObject.weighTask
{
    /// <summary>
    /// checkMaterialForWeight reads flagSupple and taskId from the global instance of this type.
    /// </summary>
    public class TaskWeighHead
    {
        /// <summary>
        /// 是否补料
        /// </summary>
        public int flagSupple;
        /// <summary>
        /// 生产任务单主表ID
        /// </summary>
        public long taskId;
        /// <summary>
        /// 生产任务单号
        /// </summary>
        public string taskBillNo;
        /// <summary>
        /// 批次总数
        /// </summary>
        public int batchQuantity;
        /// <summary>
        /// 生产批次号
        /// </summary>
        public string batches;
        /// <summary>
        /// 送料时间
        /// </summary>
        public string deliverDate;
        /// <summary>
        /// 生产物料ID
        /// </summary>
        public long productId;
        /// <summary>
        /// 生产物料编码
        /// </summary>
        public string productCode;
        /// <summary>
        /// 生产物料名称
        /// </summary>
        public string productName;
        /// <summary>
        /// 计划生产重量(理论投料重量)
        /// </summary>
        public decimal plannedProduceWeight;
        /// <summary>
        /// 计划生产日期
        /// </summary>
        public string plannedProduceDate;
    }
}
