/*
 * Fetches the dictionary entries of one type by GET and deserializes them into a list of dictData.
 * The list is empty when the server answers with a nonzero code or no data, and null after an
 * exception, so callers must handle both cases.
 */
using WELTADOR.Server;
using WELTADOR.Utils;
using System;
using System.Collections.Generic;

namespace WELTADOR.Api.system
{
    public  class dictApi
    {
        public static List<dictData> getDictDataByType(string type)
        {
            List<dictData> dictDataList = new List<Server.dictData>();
            try
            {
                CommonResult retData = HttpUtils.HttpGet("system/dict-data/getDataByType?type=" + type);
                if (retData.code == 0 && retData.data != null)
                {
                    dictDataList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<dictData>>(retData.data.ToString());
                }
            }
            catch (Exception ex)
            {

                dictDataList = null;
                DataAccess.Log.WriteLog("dictApi.getDictDataByType", ex.Message);
            }

            return dictDataList;
        }
    }
}
