/*
 * Gathers the program-wide static state and shared helpers: folder paths and app.config values,
 * the fsys system parameters with their matching g_ fields, the runtime state of the current
 * weighing or mix task, unit conversion, the weighing progress bar, barcode field parsing,
 * background file download, upgrade extraction and synthetic key events. Parameters flow from
 * FsysDefaults into fsys through InitfsysTable. LoadCommonVars later copies non-empty stored
 * values into g_<name> through UpdateCommonVars. The barcode helpers read g_BarcodeType,
 * g_InBarcodeType, g_BarcodeSplit, g_ContainerBarType and g_ContainerBarSplit, so they follow
 * whatever LoadCommonVars last set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DataAccess;
using WELTADOR.DataObject.weighTask;
using WELTADOR.DataObject.workstation;

namespace InitGlobalVars
{
    /// <summary>
    /// 全局变量与公共函数
    /// 系统参数（fsys 表）：参数名 X 对应字段 g_X，启动时由 LoadCommonVars 装入，修改后由 UpdateCommonVars 更新
    /// </summary>
    public static partial class InitCommonVars
    {
        /// <summary>
        /// Paths are built from the executable's folder. MfsDirectory and MixDirectory end in "/"
        /// so a file name can be appended directly, as StartDownload does.
        /// </summary>
        public static string ConfigDirectory = Application.StartupPath + "/Config";
        public static string MfsDirectory = Application.StartupPath + "/MFS/";
        public static string MixDirectory = Application.StartupPath + "/Mix/";
        public static string ImageDirectory = Application.StartupPath + "/Images";
        /// <summary>
        /// Shared by Log.WriteLog, which appends to it, and CreateLogFile, which empties it.
        /// </summary>
        public static string LogFilePath = Application.StartupPath + "/Log/WELTADOR.log";

        /// <summary>
        /// Parsed case-insensitively from the app.config key MfsType, with FORMULA when the key is
        /// absent. A value that is not an MFS name throws during type initialization, so no member
        /// of InitCommonVars can then be used.
        /// </summary>
        public static MFS g_MfsType = (MFS)Enum.Parse(typeof(MFS), ConfigurationManager.AppSettings["MfsType"] ?? "FORMULA", true);
        public static int MFS_TEST = 0;
        /// <summary>
        /// LoadCommonVars replaces this value with the fsys ServerIP value whenever that stored
        /// value is non-empty.
        /// </summary>
        public static string g_ServerIP = ConfigurationManager.AppSettings["ServerIP"];
        public static string g_ServerPort = ConfigurationManager.AppSettings["ServerPort"];
        /// <summary>
        /// Runs during static initialization after ImageDirectory above has its value, and is null
        /// when BACK.png is absent.
        /// </summary>
        public static Bitmap BackImg = LoadBitmap("BACK.png");

        #region 系统参数（fsys）
        /// <summary>
        /// 出厂参数：参数名、类别、默认值、名称
        /// </summary>
        public static readonly string[,] FsysDefaults = new string[,] {
            { "OnOffline", "ALL", "Online", "联网模式 Online/Offline" },
            { "Language", "ALL", "0", "语言 0中文 1英文" },
            { "AutoLockTime", "ALL", "0", "自动锁定时间(秒) 0不锁定" },
            { "OperatorLimit", "ALL", "0", "操作权限 0需授权" },
            { "ServerIP", "ALL", ConfigurationManager.AppSettings["ServerIP"], "服务器IP" },
            { "WeightSerial", "ALL", "0", "称重流水号" },
            { "PresetTare", "ALL", "0", "预置皮重" },
            { "TaskPara", "ALL", "", "当前任务进度" },
            { "DevieId", "ALL", "", "终端编号" },
            { "BarcodeType", "ALL", "C,B,S", "条码格式 C编码 B批次 S序列号 T皮重 G毛重 N净重 E有效期" },
            { "BarcodeSplit", "ALL", ",", "条码分隔符" },
            { "InBarcodeType", "ALL", "C,B,N", "入库条码格式" },
            { "InBarcodeUnit", "ALL", "kg", "入库条码重量单位" },
            { "ContainerBarType", "ALL", "C,I", "容器条码格式 C物料 I容器号" },
            { "ContainerBarSplit", "ALL", ",", "容器条码分隔符" },
            { "PrintLabel", "ALL", "1", "打印标签 0不打印" },
            { "PrintLabelCount", "ALL", "1", "打印张数" },
            { "PrintBatchLabel", "ALL", "0", "打印批次标签" },
            { "PrintConfirm", "ALL", "0", "打印确认" },
            { "PrintAccuracy", "ALL", "2", "打印小数位(按秤以-分隔)" },
            { "PrintAccuracy2", "ALL", "2", "打印小数位2" },
            { "PrintUart", "ALL", "-1", "打印串口 -1网络打印" },
            { "PrintBaud", "ALL", "9600", "打印波特率" },
            { "HideWeight", "ALL", "0", "隐藏重量" },
            { "ExtraKeyType", "ALL", "0", "外接按键" },
            { "ExpandOutput", "ALL", "", "扩展输出" },
            { "ExpandOutputSec", "ALL", "1", "扩展输出时间(秒)" },
            { "StepLock", "ALL", "0", "步骤锁定" },
            { "CheckStore", "STORE", "0", "库存检查" },
            { "StoreAreaControl", "STORE", "0", "库区控制" },
            { "InBillModify", "STORE", "0", "入库单修改" },
            { "OutStoreType", "STORE", "0", "出库方式" },
            { "OutStoreWeigh", "STORE", "0", "出库称重" },
            { "OutDestination", "STORE", "0", "出库去向" },
            { "FefoDisable", "STORE", "0", "禁用先进先出" },
            { "PickMatch", "STORE", "0", "拣货匹配" },
            { "AheadExpire", "STORE", "0", "提前过期天数" },
            { "PalletControl", "STORE", "0", "托盘控制" },
            { "OffPackageType", "STORE", "0", "拆包方式" },
            { "CheckoutGrade", "STORE", "0", "出库权限" },
            { "MaterialSwitch", "FORMULA", "0", "物料切换" },
            { "MaterialMatch", "FORMULA", "1", "物料匹配" },
            { "MaterialBatchMatch", "FORMULA", "0", "批次匹配" },
            { "MaterialDisplay", "FORMULA", "", "物料显示" },
            { "CompleteMatch", "FORMULA", "0", "完成匹配" },
            { "NetWeightMatch", "FORMULA", "0", "净重匹配" },
            { "WeightMatchMode", "FORMULA", "0", "重量匹配方式" },
            { "WeightMatchFirst", "FORMULA", "0", "重量优先" },
            { "WeightMatchError", "FORMULA", "", "重量匹配误差" },
            { "WeightFinished", "FORMULA", "0", "称量完成" },
            { "SingleRepeatWeight", "FORMULA", "0", "单料重复称量" },
            { "RepeatWeightGrade", "FORMULA", "0", "重复称量权限" },
            { "ReweighEnable", "FORMULA", "0", "允许重称" },
            { "ReweighType", "FORMULA", "1", "重称方式" },
            { "ChangeBatch", "FORMULA", "0", "换批方式" },
            { "ChangeBatchMaxCount", "FORMULA", "0", "换批最大次数" },
            { "BreakPackage", "FORMULA", "0", "拆包" },
            { "PackageError", "FORMULA", "5", "整包误差(%)" },
            { "SubPackageOut", "FORMULA", "0", "分包出库" },
            { "SubPackageType", "FORMULA", "0", "分包方式" },
            { "SubPackageError", "FORMULA", "0.01", "分包误差" },
            { "ContainerControl", "FORMULA", "0", "容器控制" },
            { "ContainerMProp", "FORMULA", "", "容器物料属性" },
            { "check_container", "FORMULA", "0", "容器检查" },
            { "check_weight_control", "FORMULA", "0", "毛重检查" },
            { "TaskProcess", "FORMULA", "0", "任务处理方式" },
            { "AutoBack", "FORMULA", "0", "自动退料" },
            { "TaskComplete", "FORMULA", "0", "批次完成生成生产记录" },
            { "line_bucket", "FORMULA", "0", "料位余量上传" },
            { "bucket_safe", "FORMULA", "0", "料位安全余量" },
            { "CalibrateError", "ALL", "0.1", "校秤允许误差" },
            { "CheckScale", "ALL", "0", "开工校秤 3校秤" },
            { "TaskMove", "FORMULA", "0", "任务转移" },
            { "TaskMoveRate", "FORMULA", "1", "任务转移比例" },
            { "RateEnable", "FORMULA", "0", "允许比例" },
            { "ProduceRate", "FORMULA", "0", "生产比例误差(%)" },
            { "ProductBatchInput", "FORMULA", "0", "产品批号输入" },
            { "InputBatch", "FORMULA", "0", "批次输入" },
            { "PrepareType", "FORMULA", "0", "备料方式" },
            { "Line1Setup", "FORMULA", "0", "一号线" },
            { "Line2Setup", "FORMULA", "0", "二号线" },
            { "Line1Total", "FORMULA", "32", "一号线桶位数" },
            { "Line2Total", "FORMULA", "0", "二号线批数" },
            { "Line1Offset", "FORMULA", "0", "一号线偏移" },
            { "CheckSelect", "MIX", "", "检查选项" },
            { "CheckEnvironment1", "MIX", "0", "环境检查1" },
            { "CheckEnvironment2", "MIX", "", "环境检查2" },
            { "CheckEnvironment3", "MIX", "", "环境检查3" },
            { "Mix_Type", "MIX", "1", "投料方式" },
            { "MixTaskSelect", "MIX", "0", "投料任务选择" },
            { "MixWeightMatch", "MIX", "0", "投料重量匹配" },
            { "MixWeightError", "MIX", "5", "投料重量误差(%)" },
            { "MixTareMin", "MIX", "0", "投料最小皮重" },
            { "MixFinished", "MIX", "0", "投料完成" },
            { "MixFinishedDelay", "MIX", "3", "投料完成延时(秒)" },
            { "MixUnconfirm", "MIX", "1", "投料确认" },
            { "SingleTouliaoMode", "MIX", "0", "单料投料方式" },
            { "CurrentMixMaterial", "MIX", "0", "当前投料物料" },
            { "MixControl1", "MIX", "", "投料控制1" },
            { "MixControl2", "MIX", "", "投料控制2" },
            { "MixControl3", "MIX", "", "投料控制3" },
            { "MixControl4", "MIX", "", "投料控制4" },
            { "MixControl5", "MIX", "", "投料控制5" },
            { "MixControl6", "MIX", "", "投料控制6" },
        };

        /// <summary>
        /// These defaults repeat the default column of FsysDefaults, so the fields have values
        /// before LoadCommonVars runs. A parameter reaches a field only when the field is named g_
        /// plus the parameter name, case ignored; for example, OnOffline maps to g_OnOffLine.
        /// Parameters with no such field, such as WeightSerial, PresetTare, TaskPara and
        /// CalibrateError, are read only through fsys.Get.
        /// </summary>
        public static string g_OnOffLine = "Online";
        public static string g_Language = "0";
        public static string g_AutoLockTime = "0";
        public static string g_OperatorLimit = "0";
        public static string g_DevieId = "";
        public static string g_BarcodeType = "C,B,S";
        public static string g_BarcodeSplit = ",";
        public static string g_InBarcodeType = "C,B,N";
        public static string g_InBarcodeUnit = "kg";
        public static string g_ContainerBarType = "C,I";
        public static string g_ContainerBarSplit = ",";
        public static string g_PrintLabel = "1";
        public static string g_PrintLabelCount = "1";
        public static string g_PrintBatchLabel = "0";
        public static string g_PrintConfirm = "0";
        public static string g_PrintAccuracy = "2";
        public static string g_PrintAccuracy2 = "2";
        public static string g_PrintUart = "-1";
        public static string g_PrintBaud = "9600";
        public static string g_HideWeight = "0";
        public static string g_ExtraKeyType = "0";
        public static string g_ExpandOutput = "";
        public static string g_ExpandOutputSec = "1";
        public static string g_StepLock = "0";
        public static string g_CheckStore = "0";
        public static string g_StoreAreaControl = "0";
        public static string g_InBillModify = "0";
        public static string g_OutStoreType = "0";
        public static string g_OutStoreWeigh = "0";
        public static string g_OutDestination = "0";
        public static string g_FefoDisable = "0";
        public static string g_PickMatch = "0";
        public static string g_AheadExpire = "0";
        public static string g_PalletControl = "0";
        public static string g_OffPackageType = "0";
        public static string g_CheckoutGrade = "0";
        public static string g_MaterialMatch = "1";
        public static string g_MaterialBatchMatch = "0";
        public static string g_MaterialDisplay = "";
        public static string g_CompleteMatch = "0";
        public static string g_NetWeightMatch = "0";
        public static string g_WeightMatchMode = "0";
        public static string g_WeightMatchFirst = "0";
        public static string g_WeightMatchError = "";
        public static string g_WeightFinished = "0";
        public static string g_SingleRepeatWeight = "0";
        public static string g_RepeatWeightGrade = "0";
        public static string g_ReweighEnable = "0";
        public static string g_ReweighType = "1";
        public static string g_ChangeBatch = "0";
        public static string g_ChangeBatchMaxCount = "0";
        public static string g_BreakPackage = "0";
        public static string g_PackageError = "5";
        public static string g_SubPackageOut = "0";
        public static string g_SubPackageType = "0";
        public static string g_SubPackageError = "0.01";
        public static string g_ContainerControl = "0";
        public static string g_ContainerMProp = "";
        public static string g_check_container = "0";
        public static string g_check_weight_control = "0";
        public static string g_TaskProcess = "0";
        public static string g_AutoBack = "0";
        public static string g_TaskMove = "0";
        public static string g_TaskMoveRate = "1";
        public static string g_RateEnable = "0";
        public static string g_ProduceRate = "0";
        public static string g_ProductBatchInput = "0";
        public static string g_InputBatch = "0";
        public static string g_PrepareType = "0";
        public static string g_Line1Setup = "0";
        public static string g_Line2Setup = "0";
        public static string g_Line1Total = "32";
        public static string g_Line2Total = "0";
        public static string g_Line1Offset = "0";
        public static string g_CheckSelect = "";
        public static string g_CheckEnvironment1 = "0";
        public static string g_CheckEnvironment2 = "";
        public static string g_CheckEnvironment3 = "";
        public static string g_Mix_Type = "1";
        public static string g_MixTaskSelect = "0";
        public static string g_MixWeightMatch = "0";
        public static string g_MixWeightError = "5";
        public static string g_MixTareMin = "0";
        public static string g_MixFinished = "0";
        public static string g_MixFinishedDelay = "3";
        public static string g_MixUnconfirm = "1";
        public static string g_SingleTouliaoMode = "0";
        public static string g_CurrentMixMaterial = "0";
        public static string g_MixControl1 = "";
        public static string g_MixControl2 = "";
        public static string g_MixControl3 = "";
        public static string g_MixControl4 = "";
        public static string g_MixControl5 = "";
        public static string g_MixControl6 = "";
        /// <summary>
        /// Without the g_ prefix, this field is never set by UpdateCommonVars.
        /// </summary>
        public static string MixDeviation = "0";

        //云端终端配置（infraApi.DownloadServerCfg）
        public static string g_AutoScale = "";
        /// <summary>
        /// Of this group, only g_MaterialSwitch and g_CheckScale also have fsys rows, so
        /// LoadCommonVars and InitfsysTable overwrite them as well; InitfsysTable sets g_CheckScale
        /// to "0" in place of its initial "".
        /// </summary>
        public static string g_MaterialSwitch = "0";
        public static string g_ABCBatchControl = "";
        public static string g_wh_loc = "";
        public static string g_OverloadType = "0";
        public static string g_DigitalGrade = "0";
        public static string g_offset = "";
        public static string g_precision = "";
        public static string g_purchase_limit = "";
        public static string g_CheckScale = "";
        public static string g_checkScaleFrequency = "";
        public static string g_recordSaveDays = "";
        public static string g_percentageTolerance = "";
        #endregion

        #region 运行状态
        //工位（workstationApi）
        public static WorkstationDO g_cur_workstation = new WorkstationDO();
        public static List<WorkstationBalanceDO> g_cur_balance_list = new List<WorkstationBalanceDO>();
        public static List<WorkstationUserDO> g_cur_user_list = new List<WorkstationUserDO>();
        public static WorkstationUserDO g_cur_supper = new WorkstationUserDO();
        public static int g_MaterialAttr;
        public static TaskWeighHead g_curTaskHead = new TaskWeighHead();

        public static bool g_OnOffLineFlag = true;
        public static bool g_SoftLock = false;
        public static bool g_AnalogOutput = false;
        public static bool g_printall = false;
        public static string g_Select_Grade_User = "";
        public static string g_UserGrade = "";
        public static EXTRAKEY g_ExtraKey = EXTRAKEY.KEY_NONE;

        //配方称量
        public static string g_TaskId = "";
        public static string g_ProcessId = "";
        public static string g_ProcessCode = "";
        public static string g_ProcessName = "";
        public static string g_ProductQry = "";
        public static string g_ProductBatch = "";
        public static string g_CurrentMixGroup = "";
        public static string g_WeighMode = "";
        public static int g_LastWeighMode = 0;
        /// <summary>
        /// g_TaskTotalBatch and g_TaskSetRate go back to 1 in ClearCommonVars.
        /// </summary>
        public static int g_TaskTotalBatch = 1;
        public static float g_TaskSetRate = 1;
        public static string g_SettedRate = "1";
        /// <summary>
        /// Target weight and its positive and negative tolerances, held as strings and read by
        /// ShowProgressBar.
        /// </summary>
        public static string g_MaterialWeight = "0";
        public static string g_MaterialErrorPos = "0";
        public static string g_MaterialErrorNeg = "0";
        public static string g_MaterialSerial = "";
        public static string g_MaterialBatch = "";
        public static string g_MaterialExpire = "";
        public static bool g_MaterialMatchFlag = false;
        public static bool g_MaterialBatchMatchFlag = false;
        public static string g_InfactNet = "0";
        public static string g_InfactTare = "0";
        public static string g_InfactError = "0";
        public static string g_HideWeightValue = "0%";
        public static string g_ContainerNum = "";
        public static string g_ContainerTare = "0";
        public static BucketInfo g_ContainerInfo = null;
        public static bool g_ChangeBatchFlag = false;
        public static int g_ChangeBatchCount = 0;
        public static int g_BreakPackageCount = 0;
        public static double[] g_BreakWeight = null;
        public static decimal g_PackageTare = 0M;
        public static decimal g_PackageGross = 0M;
        public static ProcessInfo g_ProcessInfo = new ProcessInfo();
        public static TaskHead g_CurrentTaskHead = null;
        public static ArrayList g_TaskInfoArray = new ArrayList();
        public static ArrayList g_WeightInfoArray = new ArrayList();
        public static ArrayList g_MaterialList = new ArrayList();
        public static ArrayList g_SupplierList = new ArrayList();
        public static ArrayList g_LocationList = new ArrayList();
        public static string[] g_LabelArray = new string[0];

        //投料检查
        public static string g_CurrentMixMode = "";
        public static string g_CurrentMixMaterialEid = "";
        public static string g_CanCode = "";
        public static ArrayList g_WeightCheckArray = new ArrayList();
        public static ArrayList g_CheckInfoArray = new ArrayList();
        public static ArrayList g_MixTaskInfoArray = new ArrayList();
        public static string[] g_MixControlValue = new string[10];
        public static MixTask g_cur_MixTask = null;
        public static List<MixTask> g_MixTaskHeadList = new List<MixTask>();
        public static List<MixProces> g_cur_process_list = new List<MixProces>();
        public static List<MaterialInventoryState> g_FeedMaterial = new List<MaterialInventoryState>();

        //仓库
        public static List<MaterialInBill> g_MaterialInBillList = null;
        public static List<MaterialOutBill> g_MaterialOutBillList = null;
        public static List<MaterialBill> g_MaterialBillList = null;
        #endregion

        /// <summary>
        /// 从 fsys 表装入系统参数
        /// </summary>
        public static void LoadCommonVars()
        {
            // Every default row is looked up in fsys. A null or empty stored value is skipped, so
            // the field keeps its current value, which is the initial default or the last value
            // set.
            for (int i = 0; i < FsysDefaults.GetLength(0); i++)
            {
                string value = fsys.Get(FsysDefaults[i, 0]);
                if (value != null && value != "")
                    UpdateCommonVars(FsysDefaults[i, 0], value);
            }
        }

        /// <summary>
        /// 参数修改后更新对应的全局变量 g_参数名
        /// </summary>
        public static void UpdateCommonVars(string name, string value)
        {
            // Lookup ignores case. Names without a g_ field, and fields that are not strings such
            // as g_MaterialAttr, are ignored without error.
            FieldInfo field = typeof(InitCommonVars).GetField("g_" + name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (field != null && field.FieldType == typeof(string))
                field.SetValue(null, value);
        }

        /// <summary>
        /// 写入出厂参数
        /// </summary>
        public static void InitfsysTable()
        {
            for (int i = 0; i < FsysDefaults.GetLength(0); i++)
            {
                // Column 1 is parsed as FSYS_TYPE by exact name, and column 3 is passed in both
                // the second and fourth argument positions. A category that matches no enum member
                // throws and stops the loop, leaving the earlier rows already written.
                fsys.Insert(FsysDefaults[i, 0], FsysDefaults[i, 3], FsysDefaults[i, 2], FsysDefaults[i, 3], (FSYS_TYPE)Enum.Parse(typeof(FSYS_TYPE), FsysDefaults[i, 1]));
                UpdateCommonVars(FsysDefaults[i, 0], FsysDefaults[i, 2]);
            }
        }

        /// <summary>
        /// 清除当前任务的运行状态
        /// </summary>
        public static void ClearCommonVars()
        {
            // Resets only the state of the current weighing task. Mix task lists, warehouse bill
            // lists and the selected users are left as they are.
            g_ProcessId = g_ProcessCode = g_ProcessName = g_ProductQry = g_ProductBatch = "";
            g_MaterialSerial = g_MaterialBatch = g_MaterialExpire = g_ContainerNum = g_CanCode = "";
            g_MaterialWeight = g_MaterialErrorPos = g_MaterialErrorNeg = g_InfactNet = g_InfactTare = g_InfactError = "0";
            g_TaskTotalBatch = 1;
            g_TaskSetRate = 1;
            g_ChangeBatchCount = g_BreakPackageCount = 0;
            g_BreakWeight = null;
            g_ContainerInfo = null;
            g_CurrentTaskHead = null;
            // New lists are created rather than cleared, so code still holding the old list
            // references keeps the old contents.
            g_TaskInfoArray = new ArrayList();
            g_WeightInfoArray = new ArrayList();
        }

        public static void WriteLog(string source, string message)
        {
            Log.WriteLog(source, message);
        }

        /// <summary>
        /// 清空错误日志
        /// </summary>
        public static void CreateLogFile()
        {
            // Unlike Log.WriteLog, exceptions here reach the caller. The file is truncated to
            // empty rather than removed.
            Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
            File.WriteAllText(LogFilePath, "");
        }

        public static Bitmap LoadBitmap(string name)
        {
            string file = Path.Combine(ImageDirectory, name);
            // Returns null when the image is missing, so callers must check the result before
            // drawing.
            return File.Exists(file) ? new Bitmap(file) : null;
        }

        public static bool IsNumber(string value)
        {
            double d;
            // Uses invariant culture with NumberStyles.Float: "1.5", "-2e3" and " 1.5 " pass,
            // while "1,5", "" and null fail.
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
        }

        public static bool IsInteger(string value)
        {
            int i;
            // Uses the current culture with integer style, so "12" passes but "1.0" and null fail.
            return int.TryParse(value, out i);
        }

        public static string GetCurrentTime()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// 新称重流水号：终端编号 + 日期 + fsys WeightSerial 计数
        /// </summary>
        public static string GetCurrentSerialNum()
        {
            int serial;
            // A missing or unparsable counter starts from 0, so the first number is 1. With a
            // stored 41, the counter is saved as 42 and the result is TerminalCode, then yyMMdd,
            // then "00042". D5 only pads, so numbers past 99999 yield six digits.
            int.TryParse(fsys.Get("WeightSerial"), out serial);
            serial++;
            fsys.Set("WeightSerial", serial.ToString());
            return database.TerminalCode + DateTime.Now.ToString("yyMMdd") + serial.ToString("D5");
        }

        public static string GetNewProcessId()
        {
            // Terminal code plus a timestamp down to milliseconds, so ids differ only when calls
            // are at least a millisecond apart.
            return database.TerminalCode + DateTime.Now.ToString("yyMMddHHmmssfff");
        }

        #region 单位与重量
        /// <summary>
        /// 单位换算为 kg 的系数；单位可为名称（g/kg/t/lb）或代码（0 g、1 kg、2 t）
        /// </summary>
        private static decimal UnitFactor(string unit)
        {
            // Returns kg per unit. Empty, null, "1", "kg" and any unknown unit all count as kg,
            // and "lb" has no numeric code.
            switch ((unit ?? "").Trim().ToLower())
            {
                case "0": case "g": return 0.001M;
                case "2": case "t": return 1000M;
                case "lb": return 0.45359237M;
                default: return 1M;
            }
        }

        public static decimal ConvertWeight(decimal weight, string fromUnit, string toUnit)
        {
            // Converts through kg. For example, 2500 g to kg is 2500 × 0.001 / 1 = 2.5, and 2 kg
            // to lb is 2 × 1 / 0.45359237 ≈ 4.409. Multiplying before dividing keeps decimal
            // precision.
            return weight * UnitFactor(fromUnit) / UnitFactor(toUnit);
        }

        public static double ConvertWeight(double weight, string fromUnit, string toUnit)
        {
            // The cast to decimal throws OverflowException for NaN, infinity or magnitudes beyond
            // decimal range.
            return (double)ConvertWeight((decimal)weight, fromUnit, toUnit);
        }

        public static double ConvertWeight(int weight, string fromUnit, string toUnit)
        {
            return ConvertWeight((double)weight, fromUnit, toUnit);
        }

        public static decimal ConvertWeight(string weight, string fromUnit, string toUnit)
        {
            // The string is turned into a decimal by weight_info_m.ChangeDataToD before
            // converting.
            return ConvertWeight(weight_info_m.ChangeDataToD(weight), fromUnit, toUnit);
        }

        /// <summary>
        /// 秤的单位名称转为单位代码（0 g、1 kg、2 t）
        /// </summary>
        public static string ConvertUnit(string unit)
        {
            // Maps the other way from UnitFactor's codes. "lb", other units and null come back
            // unchanged.
            switch ((unit ?? "").Trim().ToLower())
            {
                case "g": return "0";
                case "t": return "2";
                case "kg": return "1";
                default: return unit;
            }
        }

        /// <summary>
        /// 进度条颜色：0 未到目标，1 在误差范围内，2 超过目标
        /// </summary>
        public static Color GetProgressBarColor(int index)
        {
            Color[] colors = { Color.Gold, Color.LimeGreen, Color.Red };
            // Any index outside 0 to 2 throws IndexOutOfRangeException. ShowProgressBar maps dir 1
            // to 0, dir 0 to 1 and dir 2 to 2.
            return colors[index];
        }

        public static Color ShowProgressBar(string weight)
        {
            int dir = 0;
            Color color = Color.Empty;
            // Convenience form that keeps only the colour and discards the width and dir.
            ShowProgressBar(weight, ref color, ref dir);
            return color;
        }

        /// <summary>
        /// 按当前目标重量与误差计算进度条：返回宽度，color 为颜色，dir 为 1 不足、0 合格、2 超出
        /// </summary>
        public static int ShowProgressBar(string weight, ref Color color, ref int dir)
        {
            decimal net = weight_info_m.ChangeDataToD(weight);
            decimal target = weight_info_m.ChangeDataToD(g_MaterialWeight);
            decimal min = target - weight_info_m.ChangeDataToD(g_MaterialErrorNeg);
            decimal max = target + weight_info_m.ChangeDataToD(g_MaterialErrorPos);
            // Both bounds are inclusive. With target 10, negative 0.2 and positive 0.3, the band
            // is 9.8 to 10.3: net 9.9 gives dir 0 and LimeGreen, 9.5 gives dir 1 and Gold, and
            // 10.4 gives dir 2 and Red.
            dir = net < min ? 1 : (net > max ? 2 : 0);
            color = GetProgressBarColor(dir == 1 ? 0 : (dir == 0 ? 1 : 2));
            // Colour and dir are already set before this check. The width is 0 when there is no
            // positive target, which also avoids dividing by zero.
            if (target <= 0)
                return 0;
            // Width is proportional to net over target and reaches 600 at the target. It can
            // exceed 600: 10.4 against 10 gives 624. A negative net clamps to 0, and the cast
            // truncates.
            return (int)Math.Max(0, net / target * ProgressBarFullWidth);
        }

        /// <summary>
        /// Pixel width drawn when net equals target.
        /// </summary>
        private const int ProgressBarFullWidth = 600;

        public static string GetRepeatWeightStr()
        {
            // "" while the mode is "0", otherwise a label carrying the raw mode value;
            // GetMatchWeightStr below works the same way.
            return g_SingleRepeatWeight == "0" ? "" : "重复称量模式:" + g_SingleRepeatWeight;
        }

        public static string GetMatchWeightStr()
        {
            return g_WeightMatchMode == "0" ? "" : "重量校验模式:" + g_WeightMatchMode;
        }

        public static string GetWeightDisplayMode()
        {
            return g_HideWeight;
        }

        public static string GetPresetTare()
        {
            string tare = fsys.Get("PresetTare");
            // A missing or non-numeric stored tare is reported as "0".
            return IsNumber(tare) ? tare : "0";
        }

        public static void SavePresetTare(string tare)
        {
            fsys.Set("PresetTare", tare);
        }

        /// <summary>
        /// 保存当前称量进度（任务、行、列、秤号、皮重），用于异常退出后恢复
        /// </summary>
        public static void SaveCurrentTaskPara(string taskId, int raw, int col, int scaleNo, float tare)
        {
            // Stored as one comma-joined value in the order task, row, column, scale, tare, for
            // example "T1,3,2,1,0.5".
            fsys.Set("TaskPara", string.Join(",", taskId, raw, col, scaleNo, tare));
        }

        public static void ResetCurrentTaskPara()
        {
            // An empty value means there is no progress to restore.
            fsys.Set("TaskPara", "");
        }
        #endregion

        #region 条码
        /// <summary>
        /// 条码中分隔符的个数
        /// </summary>
        public static int CountSepNum(string barcode)
        {
            int count = 0;
            // Every character of g_BarcodeSplit counts as a separator, and a null barcode gives 0.
            foreach (char c in barcode ?? "")
                if (g_BarcodeSplit.IndexOf(c) >= 0)
                    count++;
            return count;
        }

        /// <summary>
        /// 按条码格式取出某一字段（如 'S' 序列号），条码不符合格式时返回 ""
        /// </summary>
        private static string GetBarcodeField(string barcode, string barType, string split, char field)
        {
            // The barcode and the format must split into the same number of parts. With format
            // "C,B,S" and barcode "M001,B22,0007", 'S' yields "0007", while "M001,B22" has 2 parts
            // against 3 and yields "". The first format token containing the letter wins.
            string[] strs = (barcode ?? "").Split(split.ToCharArray());
            string[] types = barType.Split(split.ToCharArray());
            if (strs.Length != types.Length)
                return "";
            for (int i = 0; i < types.Length; i++)
                if (types[i].IndexOf(field) >= 0)
                    return strs[i];
            return "";
        }

        private static string GetMaterialField(string barcode, char field)
        {
            string value = GetBarcodeField(barcode, g_BarcodeType, g_BarcodeSplit, field);
            // Tries the weighing label format first and then the inbound format. Both are split
            // with g_BarcodeSplit.
            return value != "" ? value : GetBarcodeField(barcode, g_InBarcodeType, g_BarcodeSplit, field);
        }

        public static string GetMaterialSerialFromBarcode(string barcode)
        {
            // A barcode with no separator is taken as the serial itself, so a null barcode returns
            // null rather than "".
            if (CountSepNum(barcode) == 0)
                return barcode;
            return GetMaterialField(barcode, 'S');
        }

        public static string GetMaterialCodeFromBarcode(string barcode)
        {
            return GetMaterialField(barcode, 'C');
        }

        public static string GetMaterialBatchFromBarcode(string barcode)
        {
            return GetMaterialField(barcode, 'B');
        }

        /// <summary>
        /// 条码中无批次时使用给定的批次
        /// </summary>
        public static string GetMaterialBatchFromBarcode(string barcode, string batch)
        {
            string value = GetMaterialBatchFromBarcode(barcode);
            return value != "" ? value : batch;
        }

        public static string GetContainerFromBarcode(string barcode)
        {
            // Containers use their own format and separator. With "C,I", the barcode "M001,K12"
            // yields "K12".
            return GetBarcodeField(barcode, g_ContainerBarType, g_ContainerBarSplit, 'I');
        }

        /// <summary>
        /// 条码解析为物料批次信息（编码、批次、序列号、有效期），不符合格式时返回 null
        /// </summary>
        public static MaterialInventoryState GetMaterialBatchFromBarcodes(string barcode)
        {
            string code = GetMaterialCodeFromBarcode(barcode);
            // The code may come from either the label format or the inbound format; when neither
            // matches, nothing else is parsed.
            if (code == "")
                return null;
            MaterialInventoryState state = new MaterialInventoryState();
            state.Material_Code = code;
            state.Material_Batch = GetMaterialBatchFromBarcode(barcode);
            state.Material_Serial = GetMaterialField(barcode, 'S');
            string expire = GetMaterialField(barcode, 'E');
            // A six-character expiry such as yyMMdd gets the century "20" in front to make eight
            // characters. Other lengths, including "", are kept as they are.
            state.Expire = expire.Length == 6 ? "20" + expire : expire;
            return state;
        }
        #endregion

        /// <summary>
        /// 后台从服务器下载文件（任务、物料、用户导入文件）到 MfsDirectory
        /// </summary>
        public static void StartDownload(string fileName)
        {
            // The URL is built on the calling thread from the web service base, the app.config key
            // apiname and "/files/" plus the name.
            string url = database.GetWebServiceUrl() + ConfigurationManager.AppSettings["apiname"] + "/files/" + fileName;
            string file = MfsDirectory + fileName;
            new System.Threading.Thread(() =>
            {
                try
                {
                    Directory.CreateDirectory(MfsDirectory);
                    using (System.Net.WebClient client = new System.Net.WebClient())
                        client.DownloadFile(url, file + ".tmp");
                    if (File.Exists(file)) File.Delete(file);
                    File.Move(file + ".tmp", file);
                }
                catch (Exception ex)
                {
                    // Failures are only logged. The caller has already returned and is not told
                    // whether the file arrived.
                    WriteLog("StartDownload", ex.Message);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 用升级包覆盖程序文件
        /// </summary>
        public static void StartUpgrade(string zipFile, string ip)
        {
            try
            {
                using (System.IO.Compression.ZipArchive zip = System.IO.Compression.ZipFile.OpenRead(zipFile))
                {
                    foreach (System.IO.Compression.ZipArchiveEntry entry in zip.Entries)
                    {
                        // Entries are written relative to the program folder. An entry with an
                        // empty Name is a folder entry, and existing files are overwritten.
                        string dest = Path.Combine(Application.StartupPath, entry.FullName);
                        if (entry.Name == "")
                            Directory.CreateDirectory(dest);
                        else
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(dest));
                            System.IO.Compression.ZipFileExtensions.ExtractToFile(entry, dest, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog("StartUpgrade", ex.Message);
                // The error is logged and rethrown so the caller sees the failure. Files extracted
                // before it stay replaced.
                throw;
            }
        }

        /// <summary>
        /// 向当前窗口发送按键
        /// </summary>
        public static void SendVirtualKey_Down(int key)
        {
            SendKey("OnKeyDown", key);
        }

        public static void SendVirtualKey_Up(int key)
        {
            SendKey("OnKeyUp", key);
        }

        private static void SendKey(string method, int key)
        {
            // Targets the active form or, failing that, the most recently opened one. With no open
            // form, the key is dropped.
            Form form = Form.ActiveForm;
            if (form == null && Application.OpenForms.Count > 0)
                form = Application.OpenForms[Application.OpenForms.Count - 1];
            if (form == null)
                return;
            // OnKeyDown and OnKeyUp are protected on Control, hence the lookup. BeginInvoke queues
            // the call on the form's UI thread, so this works from any thread and returns before
            // the key is handled.
            MethodInfo m = typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic);
            form.BeginInvoke(new Action(() => m.Invoke(form, new object[] { new KeyEventArgs((Keys)key) })));
        }
    }
}
