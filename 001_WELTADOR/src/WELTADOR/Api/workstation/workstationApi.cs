/*
 * Loads this terminal's workstation from the server. When registration has passed, it replaces the
 * global workstation, material attribute, balance list and user list with the server's copies. It
 * also fetches the server clock. The lookup uses the code already held in the global workstation,
 * so that code must be set before the call.
 */
using WELTADOR.DataObject.workstation;
using WELTADOR.Server;
using WELTADOR.Utils;
using System;

using System.Collections.Generic;


namespace WELTADOR.Api.workstation
{
    public class workstationApi
    {
        //读取工位信息，并进行合法性检查
        public static int DownloadAndCheckTerminal()
        {
            // Result codes are 0 for loaded; -1 for a failed request, a bad response or an
            // exception; and -2 for a workstation that has not passed registration.
            int int_result = 0;

            try
            {
                CommonResult retResult = HttpUtils.HttpGet("system/terminal/workstation/getByCode?code=" + InitGlobalVars.InitCommonVars.g_cur_workstation.code);

                if (retResult.code == 0 && retResult.data != null)
                {
                    TerminalWorkstationInfoVO result = new TerminalWorkstationInfoVO();
                    result = Newtonsoft.Json.JsonConvert.DeserializeObject<TerminalWorkstationInfoVO>(retResult.data.ToString());
                    // When registration has not passed, no global is changed, so the previous
                    // workstation data remains.
                    if (result.workstationDO.isRegPassed == false)
                    {
                        int_result = -2;
                    }
                    else
                    {
                        InitGlobalVars.InitCommonVars.g_cur_workstation = result.workstationDO;
                        // A null materialAttr becomes 0.
                        InitGlobalVars.InitCommonVars.g_MaterialAttr = result.workstationDO.materialAttr.GetValueOrDefault();
                        InitGlobalVars.InitCommonVars.g_cur_balance_list = result.workstationBalanceDOList;
                        InitGlobalVars.InitCommonVars.g_cur_user_list = result.workstationUserDOList;
                    }
                }
                else
                {
                    int_result = -1;
                }
            }
            catch (Exception ex)
            {
                int_result = -1;
                DataAccess.Log.WriteLog("workstationApi.DownloadAndCheckTerminal", ex.Message);
            }

            return int_result;

        }

        public static CommonResult getSystemDateTime()
        {
            CommonResult retResult = null;
            try
            {
                retResult = HttpUtils.HttpGet("system/terminal/workstation/getSystemDateTime");
            }
            catch (Exception ex)
            {
                DataAccess.Log.WriteLog("workstationApi.getSystemDateTime", ex.Message);
            }

            // Null after an exception; otherwise the raw CommonResult for the caller to check.
            return retResult;
        }
    }
}
