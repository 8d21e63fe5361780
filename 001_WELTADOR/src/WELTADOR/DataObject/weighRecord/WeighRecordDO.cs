namespace WELTADOR.DataObject.weighRecord
{
    /// <summary>
    /// Sent inside weighRcdList. Every public field is serialized, so renaming one changes the
    /// upload payload.
    /// </summary>
    public class WeighRecordDO
    {
        public long productId;
        public string productCode;
        public string productName;
        public long materialId;
        public string materialCode;
        public string materialName;
        /// <summary>
        /// 标准称重量
        /// </summary>
        public decimal stdWeight;
        /// <summary>
        /// 标准称重单位
        /// </summary>
        public int stdUnit;
        /// <summary>
        /// 标准称重单位
        /// </summary>
        public string strStdUnit;
        /// <summary>
        /// 皮重
        /// </summary>
        public decimal tareWeight;
        /// <summary>
        /// 实际称重量
        /// </summary>
        public decimal actWeight;
        /// <summary>
        /// 实际称重单位
        /// </summary>
        public int actUnit;
        /// <summary>
        /// 实际称重单位
        /// </summary>
        public string strActUnit;
        /// <summary>
        /// ConvertToDO sets these ids to 0 because WeighRecordRespVO carries only names and codes.
        /// </summary>
        public long workstationId;
        public string workstationName;
        public long producerId;
        public string producerCode;
        public string producerName;
        public long supplierId;
        public string supplierCode;
        public string supplierName;
        /// <summary>
        /// 称重衡器编码
        /// </summary>
        public string balanceCode;
        /// <summary>
        /// 衡器显示位数
        /// </summary>
        public int decimalNum;
        /// <summary>
        /// 物料计量方式
        /// </summary>
        public int weighMode;
        /// <summary>
        /// ConvertToDO sets 0 here, not null.
        /// </summary>
        public long? formulaDetailId;
        /// <summary>
        /// 称量目标重量
        /// </summary>
        public decimal standardWeight;
        /// <summary>
        /// 称量公差负差
        /// 优先取任务单，任务单无则取物料档案
        /// </summary>
        public decimal negErrWeight;
        /// <summary>
        /// 称量公差正差
        /// 优先取任务单，任务单无则取物料档案
        /// </summary>
        public decimal posErrWeight;
        /// <summary>
        /// 允许公差值
        /// </summary>
        public decimal errorWeight;
        /// <summary>
        /// 生产阶段，对应dict_data.type=biz_material_phase
        /// </summary>
        public int phase;
        /// <summary>
        /// 生产阶段名称
        /// </summary>
        public string strPhase;
        /// <summary>
        /// 物料属性，biz_material_attr.type=3324041201001
        /// </summary>
        public int materialAttr;
        /// <summary>
        /// 物料属性
        /// </summary>
        public string strAttr;
        /// <summary>
        /// 生产任务单明细ID
        /// </summary>
        public long taskDetailId;
        /// <summary>
        /// 生产任务单称重流水ID
        /// </summary>
        public long taskWeighId;
        /// <summary>
        /// 生产任务单ID
        /// </summary>
        public long? taskBillId;
        /// <summary>
        /// 生产任务单编号
        /// </summary>
        public string taskBillNo;
        /// <summary>
        /// 生产批次ID
        /// </summary>
        public long? taskBatchId;
        /// <summary>
        /// 生产批次号
        /// </summary>
        public string taskBatchNo;
        /// <summary>
        /// 任务单物料称行序号
        /// </summary>
        public int? taskBatchIndex;
        /// <summary>
        /// 称重编号
        /// </summary>
        public string weighSerialNo;
        /// <summary>
        /// 标签编号
        /// </summary>
        public string labelSerialNo;
        /// <summary>
        /// 物料标签编号
        /// </summary>
        public string materialSerialNo;
        /// <summary>
        /// 物料批次号
        /// </summary>
        public string materialBatchNo;
        /// <summary>
        /// 生产日期
        /// </summary>
        public long? produceDate;
        /// <summary>
        /// 有效期
        /// </summary>
        public long? validDate;
        /// <summary>
        /// 容器号
        /// </summary>
        public string containerNo;
        /// <summary>
        /// 取整后的总称重量
        /// </summary>
        public decimal wholeLabelWeight;
        /// <summary>
        /// 是否有效记录
        /// </summary>
        public int isValid;
        /// <summary>
        /// 是否补料
        /// </summary>
        public int supplementary;
        /// <summary>
        /// 补料任务单ID
        /// </summary>
        public long? suppleTaskBillId;
        /// <summary>
        /// 补料任务单号
        /// </summary>
        public string suppleTaskBillNo;
        /// <summary>
        /// 补料任务批次号
        /// </summary>
        public string suppleTaskBatchNo;
        /// <summary>
        /// 是否收货
        /// </summary>
        public int isReceived;
        /// <summary>
        /// 是否混托
        /// </summary>
        public int isMixed;

        /// <summary>
        /// Copied unchanged from the response, so it stays null when the server omits it.
        /// </summary>
        public long? createTime;
        public string creator;
        public string creatorCode;
        public string creatorName;
        public string checker;
        public string checkerCode;
        public string checkerName;

        /// <summary>
        /// 是否是最终包装
        /// </summary>
        public bool isLabel;
        /// <summary>
        /// 称重记录所属工位批量称重是否完成
        /// </summary>
        public bool singleWsWeighComp;
        /// <summary>
        /// 额外的信息字段(Json字符串格式,默认值为空)
        /// </summary>
        public string extraInfo;
        /// <summary>
        /// 状态:0=待审核,1=已审核
        /// </summary>
        public int status;

        /// <summary>
        /// ConvertToDO always sets these to false. The upload request also carries weighDetailComp
        /// and singleTaskComp separately.
        /// </summary>
        public bool materialComp;
        public bool taskComp;
    }
}
