/*
 * Stock entry deserialized from the server by stockApi.getStockBySerial. Dates arrive as nullable
 * timestamps, and the string fields beside them are filled locally.
 */
namespace WELTADOR.DataObject.stock
{
    public class StockDO
    {
        public long id;
        public long materialId;
        public string materialCode;
        public string materialName;
        public string materialSerialNo;
        public string batchNo;
        public decimal singleNet;
        public decimal singleTare;
        public decimal onHandWeight;
        /// <summary>
        /// Starts at 0 and is not set by getStockBySerial.
        /// </summary>
        public decimal factWeight = 0;
        /// <summary>
        /// The unit arrives as an int code; strUnit holds its text and is not derived here.
        /// </summary>
        public int unit;
        public string strUnit;
        /// <summary>
        /// produceDate and stockInDate get no formatted string from getStockBySerial.
        /// </summary>
        public long? produceDate;
        /// <summary>
        /// validDateTime below is filled from this value only when it has one.
        /// </summary>
        public long? validDate;
        /// <summary>
        /// Formatted text of validDate; stays null when validDate is absent.
        /// </summary>
        public string validDateTime;
        public long producerId;
        public string producerCode;
        public string producerName;
        public long storeId;
        public int storeType;
        public string storageLocation;
        /// <summary>
        /// 是否半包
        /// </summary>
        public bool isHalfPkg;
        /// <summary>
        /// 检验是否通过
        /// </summary>
        public int checkPassed;
        /// <summary>
        /// 工厂批次号
        /// </summary>
        public string factBatchNo;
        /// <summary>
        /// 采购订单号
        /// </summary>
        public string itemNo;
        /// <summary>
        /// 供应商ID
        /// </summary>
        public long supplierId;
        public string supplierCode;
        public string supplierName;
        public long clientId;

        /// <summary>
        /// 复检日期
        /// </summary>
        public long? reCheckDate;
        /// <summary>
        /// 复检日期
        /// </summary>
        public string reCheckDateTime;
        /// <summary>
        /// 是否在仓
        /// </summary>
        public bool isInStore;
        public string bussNo;
        public int bussType;
        public int stockSource;
        /// <summary>
        /// 入库时间
        /// </summary>
        public long? stockInDate;
    }
}
