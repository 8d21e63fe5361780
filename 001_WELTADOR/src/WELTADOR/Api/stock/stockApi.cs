/*
 * Queries stock on the warehouse side of the server. getStockBySerial loads one stock entry by
 * serial and fills display strings for its dates. checkStockData4Weigh posts a weighing check
 * request and hands back the raw result. Both log any exception and return null after it.
 */
using WELTADOR.DataObject.stock;
using WELTADOR.Server;
using WELTADOR.Utils;
using System;

namespace WELTADOR.Api.stock
{
    public class stockApi
    {
        public static StockDO getStockBySerial(string serial)
        {
            StockDO stockDO = null;

            checkSerialReqVO reqVO = new checkSerialReqVO();
            reqVO.serial = serial;


            try
            {
                CommonResult retData = HttpUtils.HttpPost("wms/terminal/stock/getStockDataBySerial?", Newtonsoft.Json.JsonConvert.SerializeObject(reqVO));
                // A nonzero code or missing data leaves stockDO null, the same result a caller
                // sees after an exception.
                if (retData.code == 0 && retData.data != null)
                {
                    stockDO = Newtonsoft.Json.JsonConvert.DeserializeObject<StockDO>(retData.data.ToString());

                    // An absent recheck date becomes 0 and gets no display string; a present one
                    // is formatted through CommonUtils.
                    if (stockDO.reCheckDate.HasValue == false)
                    {
                        stockDO.reCheckDate = 0;
                    }
                    else
                    {
                        stockDO.reCheckDateTime = CommonUtils.timestamp2DateTimeString(stockDO.reCheckDate.Value);
                    }
                    // validDateTime is filled only when validDate has a value; produceDate is
                    // never formatted here.
                    if (stockDO.validDate.HasValue) stockDO.validDateTime = CommonUtils.timestamp2DateTimeString(stockDO.validDate.Value);
                }
            }
            catch (Exception ex)
            {
                stockDO = null;
                DataAccess.Log.WriteLog("stockApi.getStockBySerial", ex.Message);
            }

            return stockDO;
        }


        public static CommonResult checkStockData4Weigh(TerminalCheckStockData4WeighReqVO reqVO)
        {
            CommonResult retData = null;
            try
            {
                CommonResult retData2 = HttpUtils.HttpPost("wms/terminal/stock/checkStockData4Weigh", Newtonsoft.Json.JsonConvert.SerializeObject(reqVO));
                retData = retData2;
            }
            catch (Exception ex)
            {
                retData = null;
                DataAccess.Log.WriteLog("stockApi.checkStockData4Weigh", ex.Message);
            }
            return retData;
        }
    }

    public class checkSerialReqVO
    {
        public string serial;
    }
}
