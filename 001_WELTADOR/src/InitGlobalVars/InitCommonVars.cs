using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using WELTADOR.DataObject.weighTask;
using WELTADOR.DataObject.workstation;

namespace InitGlobalVars
{
    /// <summary>
    /// 全局变量与公共函数
    /// </summary>
    public static partial class InitCommonVars
    {
        public static string ConfigDirectory = Application.StartupPath + "/Config";
        public static string LogFilePatch = Application.StartupPath + "/Log/WELTADOR.log";

        //云端终端配置（infraApi.DownloadServerCfg）
        public static string g_AutoScale = "";
        public static string g_MaterialSwitch = "";
        public static string g_ABCBatchControl = "";
        public static string g_wh_loc = "";
        public static string g_OverloadType = "";
        public static string g_DigitalGrade = "";
        public static string g_offset = "";
        public static string g_precision = "";
        public static string g_purchase_limit = "";
        public static string g_CheckScale = "";
        public static string g_checkScaleFrequency = "";
        public static string g_recordSaveDays = "";
        public static string g_percentageTolerance = "";

        //工位（workstationApi）
        public static WorkstationDO g_cur_workstation = new WorkstationDO();
        public static List<WorkstationBalanceDO> g_cur_balance_list = new List<WorkstationBalanceDO>();
        public static List<WorkstationUserDO> g_cur_user_list = new List<WorkstationUserDO>();
        public static int g_MaterialAttr;
        public static TaskWeighHead g_curTaskHead = new TaskWeighHead();

        public static void WriteLog(string source, string message)
        {
            DataAccess.Log.WriteLog(source, message);
        }

        /// <summary>
        /// 清空错误日志
        /// </summary>
        public static void CreateLogFile()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LogFilePatch));
            File.WriteAllText(LogFilePatch, "");
        }
    }
}
