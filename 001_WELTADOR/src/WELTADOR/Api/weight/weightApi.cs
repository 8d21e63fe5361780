/*
 * Wraps the server endpoints for weighing records and tasks. Most methods build a query string or
 * a request body, call HttpUtils, and translate the CommonResult into a RetResult. A zero code
 * with data present gives int_result 0 and copies the data; any other reply gives -1 with the
 * server message in var_result. In these methods an exception is logged and gives -1.
 * grossWeightReview instead returns a string that is empty on success. Several methods read the
 * current workstation or task head from InitGlobalVars, so those globals must be set first.
 */
using WELTADOR.DataObject.weighRecord;
using WELTADOR.Server;
using WELTADOR.Utils;
using System;
using System.Collections.Generic;

namespace WELTADOR.Api.weight
{
    public class weightApi
    {
        // 物料称重记录上传保存
        public static RetResult uploadWeightRcd(List<WeighRecordDO> weighs, bool materialcomp, bool taskComp)
        {
            RetResult result = new RetResult();

            try
            {
                // The global workstation is read inside the try block, so a missing workstation is
                // logged and returns -1 instead of throwing.
                WeighRecordSaveReqVO reqVo = new WeighRecordSaveReqVO
                {
                    weighRcdList = weighs,
                    workStationCode = InitGlobalVars.InitCommonVars.g_cur_workstation.code,
                    weighDetailComp = materialcomp,
                    singleTaskComp = taskComp
                };

                // The whole record list is serialized, so every WeighRecordDO field is sent,
                // including materialComp and taskComp.
                CommonResult retData = HttpUtils.HttpPost("mes/terminal/weigh-record/create", Newtonsoft.Json.JsonConvert.SerializeObject(reqVo));
                // A zero code with null data still counts as a failure, and var_result is taken
                // from msg.
                if (retData.code == 0 && retData.data != null)
                {
                    result.int_result = 0;
                    result.data = retData.data;
                }
                else
                {
                    result.int_result = -1;
                    result.var_result = retData.msg;
                }
            }
            catch (Exception ex)
            {
                // On an exception this method sets no var_result, so callers see -1 without a
                // message.
                result.int_result = -1;
                DataAccess.Log.WriteLog("weightApi.uploadWeightRcd", ex.Message);
            }

            return result;
        }

        //获取称重纪录
        public static RetResult listWeightRcd(string labelSerialNo = "")
        {
            RetResult result = new RetResult();

            // This read sits before the try block, so a null current workstation throws to the
            // caller instead of being logged.
            long workStationId = InitGlobalVars.InitCommonVars.g_cur_workstation.id;
            try
            {
                // Only the first page of at most 100 valid records for this workstation is
                // requested. The label filter is added only when a serial is given; for example,
                // ABC appends &labelSerialNo=ABC.
                string queryStr = "mes/terminal/weigh-record/page?pageNo=1&pageSize=100&isValid=1&workstationId=" + workStationId.ToString();
                if (!string.IsNullOrEmpty(labelSerialNo))
                {
                    queryStr += "&labelSerialNo=" + labelSerialNo;
                }
                CommonResult retData = HttpUtils.HttpGet(queryStr);
                if (retData.code == 0 && retData.data != null)
                {
                    result.int_result = 0;
                    result.data = retData.data;
                }
                else
                {
                    result.int_result = -1;
                    result.var_result = retData.msg;
                }
            }
            catch (Exception ex)
            {
                result.int_result = -1;
                DataAccess.Log.WriteLog("weightApi.listWeightRcd", ex.Message);
            }

            return result;
        }

        public static RetResult checkMaterialForWeight(long materialId)
        {
            RetResult result = new RetResult();

            try
            {
                // The task id and supplement flag come from the global current task head, which
                // must be set before a material can be checked.
                WeighCheckReqVO reqVo = new WeighCheckReqVO
                {
                    flagSupple = InitGlobalVars.InitCommonVars.g_curTaskHead.flagSupple,
                    taskId = InitGlobalVars.InitCommonVars.g_curTaskHead.taskId,
                    materialId = materialId
                };

                CommonResult retData = HttpUtils.HttpPost("mes/terminal/task-bill/checkMaterialForWeight", Newtonsoft.Json.JsonConvert.SerializeObject(reqVo));
                if (retData.code == 0 && retData.data != null)
                {
                    result.int_result = 0;
                    result.data = retData.data;
                }
                else
                {
                    result.int_result = -1;
                    result.var_result = retData.msg;
                }
            }
            catch (Exception ex)
            {
                result.int_result = -1;
                DataAccess.Log.WriteLog("weightApi.checkMaterialForWeight", ex.Message);
            }

            return result;
        }

        public static RetResult getTaskByEquipmentCode(string equipmentCode)
        {
            RetResult result = new RetResult();

            try
            {
                // The equipment code is appended as given, so an empty code sends an empty
                // parameter.
                string queryStr = "mes/terminal/weigh-record/list-by-equipment-code?equipmentCode=" + equipmentCode;
                CommonResult retData = HttpUtils.HttpGet(queryStr);
                if (retData.code == 0 && retData.data != null)
                {
                    result.int_result = 0;
                    result.data = retData.data;
                }
                else
                {
                    result.int_result = -1;
                    result.var_result = retData.msg;
                }
            }
            catch (Exception ex)
            {
                result.int_result = -1;
                DataAccess.Log.WriteLog("weightApi.getTaskByEquipmentCode", ex.Message);
            }

            return result;
        }

        /// <summary>
        /// 根据生产任务单ID获取称重记录列表
        /// </summary>
        /// <param name="taskBillId">生产任务单ID</param>
        /// <param name="materialAttr">物料属性(0=全部)</param>
        /// <returns></returns>
        public static RetResult listByTaskBillId(long taskBillId, int materialAttr = 0)
        {
            RetResult result = new RetResult();

            try
            {
                string queryStr = "mes/terminal/weigh-record/list-by-task-bill-id?taskBillId=" + taskBillId.ToString();
                // A materialAttr of 0 (the default) or any negative value leaves out the filter;
                // for example, 3 appends &materialAttr=3.
                if (materialAttr > 0)
                    queryStr += "&materialAttr=" + materialAttr.ToString();

                CommonResult retData = HttpUtils.HttpGet(queryStr);
                if (retData.code == 0 && retData.data != null)
                {
                    result.int_result = 0;
                    result.data = retData.data;
                }
                else
                {
                    result.int_result = -1;
                    result.var_result = retData.msg;
                }
            }
            catch (Exception ex)
            {
                result.int_result = -1;
                DataAccess.Log.WriteLog("weightApi.listByTaskBillId", ex.Message);
            }

            return result;
        }

        /// <summary>
        /// 批量毛重复核
        /// </summary>
        public static string grossWeightReview(List<long> weighRecordIds, decimal grossWeight, string reviewType, long workstationId)
        {
            // An empty string means success. A nonzero code returns the server message and an
            // exception returns its own message; both are logged.
            var result = "";

            try
            {
                // The anonymous object serializes to JSON under these four property names.
                var reqVo = new
                {
                    weighRecordIds = weighRecordIds,
                    grossWeight = grossWeight,
                    reviewType = reviewType,
                    workstationId = workstationId
                };

                CommonResult retData = HttpUtils.HttpPost("mes/terminal/weigh-record/gross-weight-review", Newtonsoft.Json.JsonConvert.SerializeObject(reqVo));
                // Only the code is checked, and any returned data is ignored.
                if (retData.code != 0)
                {
                    result = retData.msg;
                    DataAccess.Log.WriteLog("weightApi.grossWeightReview", result);
                }
            }
            catch (Exception ex)
            {
                result = ex.Message;
                DataAccess.Log.WriteLog("weightApi.grossWeightReview", ex.Message);
            }

            return result;
        }

        /// <summary>
        /// 毛重复核新接口(批量称重)
        /// </summary>
        /// <param name="taskBillId">任务单ID</param>
        /// <param name="materialAttr">物料属性</param>
        /// <param name="containers">容器毛重列表</param>
        /// <returns>复核结果</returns>
        public static RetResult grossWeightReviewBatch(long taskBillId, int materialAttr, List<object> containers)
        {
            RetResult result = new RetResult();

            try
            {
                // containers is passed through as plain objects, so its JSON shape is whatever the
                // caller built.
                var reqVo = new
                {
                    taskBillId = taskBillId,
                    materialAttr = materialAttr,
                    containers = containers
                };

                // On success the reply data is returned unparsed for the caller to read.
                CommonResult retData = HttpUtils.HttpPost("mes/terminal/weigh-record/gross-weight-review-batch",
                    Newtonsoft.Json.JsonConvert.SerializeObject(reqVo));
                if (retData.code == 0 && retData.data != null)
                {
                    result.int_result = 0;
                    result.data = retData.data;
                }
                else
                {
                    result.int_result = -1;
                    result.var_result = retData.msg;
                }
            }
            catch (Exception ex)
            {
                result.int_result = -1;
                // Unlike the other RetResult methods here, this one passes the exception message
                // to the caller.
                result.var_result = ex.Message;
                DataAccess.Log.WriteLog("weightApi.grossWeightReviewBatch", ex.Message);
            }

            return result;
        }
    }
}
