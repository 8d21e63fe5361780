namespace WELTADOR.DataObject.weighTask
{
    public partial class TaskWeighDetailDO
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
        /// 生产批次
        /// </summary>
        public long? taskBatchId;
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
        /// <summary>
        /// 补料任务单子记录对应的原生产任务ID
        /// </summary>
        public long? originTaskBillId;
        /// <summary>
        /// 补料任务单子记录对应的原生产任务单号
        /// </summary>
        public string originTaskBillNo;
        /// <summary>
        /// 补料任务单子记录对应的原生产任务批次
        /// </summary>
        public long? originTaskBatchId;
        /// <summary>
        /// 补料任务单子记录对应的原生产任务批次号
        /// </summary>
        public string originTaskBatchNo;
        /// <summary>
        /// 补料任务单子记录对应的原生产任务批次
        /// </summary>
        public int? originTaskBatchIndex;

        /// <summary>
        /// 行号
        /// </summary>
        public int rowLine;
        /// <summary>
        /// 对应的批次
        /// </summary>
        public int batchIndex;
        /// <summary>
        /// 任务单明细ID
        /// </summary>
        public long taskDetailId;
        /// <summary>
        /// 任务单明细行号
        /// </summary>
        public int taskDetailRowLine;
        /// <summary>
        /// 物料ID
        /// </summary>
        public long materialId;
        /// <summary>
        /// 物料名称
        /// </summary>
        public string materialName;
        /// <summary>
        /// 负公差
        /// </summary>
        public decimal negErrWeight;
        /// <summary>
        /// 正公差
        /// </summary>
        public decimal posErrWeight;
        /// <summary>
        /// 单净重
        /// </summary>
        public decimal singleNet;
        /// <summary>
        /// 单皮重
        /// </summary>
        public decimal singleTare;
        /// <summary>
        /// 原始计量方式
        /// </summary>
        public int oriWeighMode;
        /// <summary>
        /// 计量方式
        /// </summary>
        public int weighMode;
        /// <summary>
        /// 标准称重单位
        /// </summary>
        public int stdUnit;
        /// <summary>
        /// 指定称重衡器
        /// </summary>
        public string balanceNo;
        /// <summary>
        /// 生产阶段
        /// </summary>
        public int? phase;
        /// <summary>
        /// 生产阶段名称
        /// </summary>
        public string strPhase;

        /// <summary>
        /// The fields below have no descriptions. Read their meaning from the code that fills and
        /// reads them, not from their names.
        /// </summary>
        public bool isNotStockMaterial;
        public int pickingMethod;
        /// <summary>
        /// Nullable ids may be left unset. Check HasValue before reading Value, or an
        /// InvalidOperationException follows.
        /// </summary>
        public long? formulaDetailId;
        public long? producerId;
        /// <summary>
        /// Weights are decimal, like the planned weight and tolerances above, so sums and
        /// comparisons avoid binary rounding.
        /// </summary>
        public decimal dealWeight;
        /// <summary>
        /// An int flag rather than bool. Keep whatever values the readers of this field compare
        /// against.
        /// </summary>
        public int completeFlag;

        public string taskbatchNo;
    }
}
