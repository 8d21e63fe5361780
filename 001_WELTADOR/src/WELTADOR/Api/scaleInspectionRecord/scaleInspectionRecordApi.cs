/*
 * Calls the server for scale inspection records. One method queries records for every balance of
 * the current workstation; the other converts a local record and posts it for creation. Both
 * serialize with Newtonsoft.Json and log exceptions instead of throwing them.
 */
using WELTADOR.DataObject.scaleInspectionRecord;
using WELTADOR.Server;
using WELTADOR.Utils;
using System;
using System.Linq;

namespace WELTADOR.Api.scaleInspectionRecord
{
    public class scaleInspectionRecordApi
    {
        public static CommonResult listByBalanceIds()
        {
            CommonResult retResult = null;

            // The global balance list must be loaded before this call, because building the id
            // list runs outside the try block.
            ScaleInspectionCheckRecordReqVO reqVO = new ScaleInspectionCheckRecordReqVO()
            {
                balanceIdS = InitGlobalVars.InitCommonVars.g_cur_balance_list.Select(x => x.id).ToList(),
                checkScaleFrequency = InitGlobalVars.InitCommonVars.g_checkScaleFrequency
            };
            
            try
            {
                retResult = HttpUtils.HttpPost("system/terminal/scale-inspection-record/list-by-balance-ids", Newtonsoft.Json.JsonConvert.SerializeObject(reqVO));
            }
            catch (Exception ex)
            {
                DataAccess.Log.WriteLog("scaleInspectionRecordApi.getSystemDateTime", ex.Message);
            }

            // Null when the request threw; otherwise the raw CommonResult, whose code the caller
            // must check.
            return retResult;
        }

        /// <summary>
        /// 检称记录保存
        /// </summary>
        public static bool createRecord(ScaleInspectionRecordDO recordDO)
        {
            bool flag = true;

            CommonResult retResult = null;
            ScaleInspectionRecordSaveReqVO reqVO = scaleInspectionRecordConvert.ConvertToSaveReqVO(recordDO);

            try
            {
                retResult = HttpUtils.HttpPost("system/terminal/scale-inspection-record/create", Newtonsoft.Json.JsonConvert.SerializeObject(reqVO));
                // Only a zero code counts as saved, and the response data is not read.
                if (retResult.code != 0)
                {
                    flag = false;
                }
            }
            catch (Exception ex)
            {
                DataAccess.Log.WriteLog("scaleInspectionRecordApi.createRecord", ex.Message);
                flag = false;
            }

            return flag;
        }
    }
}
