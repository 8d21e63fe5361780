/*
 * Downloads the terminal configuration list from the server and copies each recognised entry into
 * a global setting in InitGlobalVars.InitCommonVars. DownloadServerCfg issues one GET filtered to
 * the terminal category, walks the returned JSON array and matches each element's configKey
 * against a fixed set of keys, storing the raw value string. Unknown keys are ignored, and a later
 * entry with the same key overwrites an earlier one. The method returns true only when the
 * response code is 0, data is present and no exception occurs; exceptions are logged, and every
 * failure returns false.
 */
using WELTADOR.Server;
using WELTADOR.Utils;
using System;

namespace WELTADOR.Api.infra
{
    public class infraApi
    {
        /// <summary>
        /// 从云端下载终端配置
        /// </summary>
        public static bool DownloadServerCfg()
        {
            bool flag = true;

            try
            {
                CommonResult retData = HttpUtils.HttpGet("infra/config/get-list-by-category?category=terminal");
                // A nonzero code or null data counts as a failed download, and the globals keep
                // whatever values they already had.
                if (retData.code == 0 && retData.data != null)
                {
                    var dataStr = retData.data.ToString();

                    Newtonsoft.Json.Linq.JArray jarr = retData.data as Newtonsoft.Json.Linq.JArray;

                    // If the array holds no recognised keys, the loop changes nothing and the
                    // method still returns true.
                    foreach (var item in jarr)
                    {
                        // The value is stored as the string the server sent; an element with no
                        // value field stores null in the matching global.
                        var pkey = item["value"]?.ToString();

                        switch (item["configKey"]?.ToString())
                        {
                            case "cfg.weigh.scaleSwitch":
                                InitGlobalVars.InitCommonVars.g_AutoScale = pkey;
                                break;

                            case "cfg.weigh.materialSwitch":
                                InitGlobalVars.InitCommonVars.g_MaterialSwitch = pkey;
                                break;

                            case "cfg.weigh.abcBatchControl":
                                InitGlobalVars.InitCommonVars.g_ABCBatchControl = pkey;
                                break;

                            case "cfg.weigh.showStock":
                                InitGlobalVars.InitCommonVars.g_wh_loc = pkey;
                                break;

                            case "cfg.weigh.overWeight":
                                InitGlobalVars.InitCommonVars.g_OverloadType = pkey;
                                break;

                            case "cfg.weigh.digitalTareGrade":
                                InitGlobalVars.InitCommonVars.g_DigitalGrade = pkey;
                                break;

                            case "cfg.weigh.adjustOffset":
                                InitGlobalVars.InitCommonVars.g_offset = pkey;
                                break;

                            case "cfg.weigh.adjustMaterialWeight":
                                InitGlobalVars.InitCommonVars.g_precision = pkey;
                                break;

                            case "cfg.store.excessiveReception":
                                InitGlobalVars.InitCommonVars.g_purchase_limit = pkey;
                                break;

                            case "cfg.scale.inspectionRule":
                                InitGlobalVars.InitCommonVars.g_CheckScale = pkey;
                                break;

                            case "cfg.scale.inspectionFrequency":
                                InitGlobalVars.InitCommonVars.g_checkScaleFrequency = pkey;
                                break;

                            case "cfg.record.saveDays":
                                InitGlobalVars.InitCommonVars.g_recordSaveDays = pkey;
                                break;

                            case "cfg.check.percentageTolerance":
                                InitGlobalVars.InitCommonVars.g_percentageTolerance = pkey;
                                break;

                            default:
                                break;
                        }
                    }
                }
                else
                {
                    flag = false;
                }
            }
            catch (Exception ex)
            {
                // An exception thrown part way through the loop still returns false, but globals
                // assigned before it keep their new values.
                flag = false;
                DataAccess.Log.WriteLog("infraApi.DownloadServerCfg", ex.Message);
            }

            return flag;
        }
    }
}
