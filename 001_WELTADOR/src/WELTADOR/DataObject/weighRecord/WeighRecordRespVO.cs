/*
 * Weighing record as returned by the server, with nearly every value nullable so that missing JSON
 * fields stay null. Read-only properties marked JsonIgnore turn the timestamps and the actual
 * weight into display strings and are not serialized back. weighRecordConvert.ConvertToDO maps
 * this type into a WeighRecordDO.
 */
using WELTADOR.Utils;

namespace WELTADOR.DataObject.weighRecord
{
    public class WeighRecordRespVO
    {
        public long id;
        public string productCode;
        public string productName;
        public string materialCode;
        public string materialName;
        public decimal? stdWeight;
        public int? stdUnit;
        public decimal? tareWeight;
        public decimal? actWeight;
        public int? actUnit;
        public string workstationName;
        public string producerCode;
        public string producerName;
        public string supplierCode;
        public string supplierName;
        public string balanceCode;
        public int? decimalNum;
        public int? weighMode;
        public decimal? standardWeight;
        public decimal? negErrWeight;
        public decimal? posErrWeight;
        public decimal? errorWeight;
        /// <summary>
        /// phase is a long here while WeighRecordDO holds an int, so ConvertToDO casts it.
        /// </summary>
        public long? phase;
        public string phaseName;
        public int? materialAttr;
        public string taskBillNo;
        public string taskBatchNo;
        public int? taskBatchIndex;
        public string weighSerialNo;
        public string labelSerialNo;
        public string materialSerialNo;
        public string materialBatchNo;
        public long? produceDate;
        public long? validDate;

        /// <summary>
        /// JsonIgnore keeps this computed value out of serialization.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string produceDateStr
        {
            get
            {
                // A missing produce date shows as an empty string; otherwise CommonUtils converts
                // the timestamp, which is formatted as a date only, yyyy-MM-dd.
                if (!produceDate.HasValue) return "";
                return CommonUtils.timestamp2DateTime(produceDate.Value).ToString("yyyy-MM-dd");
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public string validDateStr
        {
            get
            {
                // Follows the same rule as produceDateStr.
                if (!validDate.HasValue) return "";
                return CommonUtils.timestamp2DateTime(validDate.Value).ToString("yyyy-MM-dd");
            }
        }
        public string containerNo;
        public decimal? wholeLabelWeight;
        public int? isValid;
        public int? supplementary;
        public long? suppleTaskBillId;
        public string suppleTaskBillNo;
        public string suppleTaskBatchNo;
        public int? isReceived;
        public int? isMixed;
        public bool? isLabel;
        public bool? singleWsWeighComp;
        public int? status;

        public long? createTime;
        [Newtonsoft.Json.JsonIgnore]
        public string createTimeStr
        {
            get
            {
                // Unlike the two date properties, creation time keeps hours, minutes and seconds.
                if (!createTime.HasValue) return "";
                return CommonUtils.timestamp2DateTime(createTime.Value).ToString("yyyy-MM-dd HH:mm:ss");
            }
        }
        public string checker;
        public string checkerCode;
        public string checkerName;

        public string creator;
        public string creatorCode;
        public string creatorName;

        //转天平数据单位数值
        [Newtonsoft.Json.JsonIgnore]
        public string actWeightDigital
        {
            get
            {
                // Without decimalNum the raw weight text is returned, which is empty when
                // actWeight is also null; otherwise the text and decimalNum are passed to
                // CommonUtils.PrintActualUnit.
                if (!decimalNum.HasValue) return actWeight.ToString();
                return CommonUtils.PrintActualUnit(actWeight.ToString(), decimalNum.Value);
            }
        }
    }
}
