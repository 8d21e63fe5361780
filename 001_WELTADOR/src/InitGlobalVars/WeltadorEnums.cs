/*
 * Defines the shared codes used by the store, formula, mixing and packaging terminals: enums for
 * modes, warnings and results, plus classes of string constants that are compared with stored
 * parameter or record text. Enums without explicit values number their members from zero in
 * declaration order. Reordering or inserting a member therefore shifts every later value and
 * changes the meaning of any value kept as an integer. Several enums reuse member names with
 * different numbers, so convert between them by name, not by casting the integer.
 */
namespace InitGlobalVars
{
    /// <summary>
    /// The three results are not contiguous: success is 0, -1 marks a code not for the current
    /// material, and 999 marks any other failure.
    /// </summary>
    public enum CHECK_BAR_CODE_RET_CODE
    {
        CHECK_OK = 0,
        NOT_CURRENT_MATERIAL = -1,
        CHECK_FAIL = 999
    }

    /// <summary>
    /// Values are fixed at 0 to 3, but FSYS_TYPE lists the same names shifted up by one because ALL
    /// takes 0, so STORE is 0 here and 1 there.
    /// </summary>
    public enum WeltadorModule
    {
        STORE = 0,
        FORMULA = 1,
        MIX = 2,
        PACKAGE = 3
    }

    /// <summary>
    /// 终端类型
    /// </summary>
    public enum MFS
    {
        FORMULA,
        MIX,
        TURN,
        STORE,
        LABEL,
        PACKAGE,
        WEIGH
    }

    /// <summary>
    /// 配方称量方式
    /// </summary>
    public enum FORMULA
    {
        NEW,
        CONTINUE,
        MIX,
        RENEW,
        SUB_FORMULA,
        NORMAL
    }

    /// <summary>
    /// 配方顺序
    /// </summary>
    public enum FORMULA_MODE
    {
        ABC_ABC_ABC,
        AAA_BBB_CCC1,
        AAA_BBB_CCC2
    }

    /// <summary>
    /// 系统参数类别
    /// </summary>
    public enum FSYS_TYPE
    {
        ALL,
        STORE,
        FORMULA,
        MIX,
        PACKAGE
    }

    /// <summary>
    /// 仓库作业模式
    /// </summary>
    public enum STORE_MODE
    {
        /// <summary>
        /// Fourteen members numbered implicitly: the IN_ members take 0 to 5, the OUT_ members 6 to
        /// 10, CHECK_SCAN and CHECK_CYCLE 11 and 12, and OFF_BAG 13.
        /// </summary>
        IN_BILL,
        IN_SCAN,
        IN_MANU,
        IN_BACK,
        IN_THE,
        IN_FEED,
        OUT_BILL,
        OUT_SCAN,
        OUT_FEFO,
        OUT_SPLIT,
        OUT_DKK,
        CHECK_SCAN,
        CHECK_CYCLE,
        OFF_BAG
    }

    /// <summary>
    /// 投料方式
    /// </summary>
    public enum MIX_MODE
    {
        /// <summary>
        /// MIX is 0, CHECK 1 and WEIGHTCHECK 2, matching the first three CHECK_MODE strings only
        /// after parsing them.
        /// </summary>
        MIX,
        CHECK,
        WEIGHTCHECK
    }

    /// <summary>
    /// 投料检查结果
    /// </summary>
    public enum CHECK_FLAG
    {
        /// <summary>
        /// UNKOWN_FLAG is 0, so an unassigned CHECK_FLAG reads as unknown rather than checked.
        /// </summary>
        UNKOWN_FLAG,
        UNCHECK_FLAG,
        CHECKED_FLAG,
        ORDER_ERR_FLAG,
        TIME_UNDER_FLAG,
        TIME_OVER_FLAG,
        PHASE_ERR_FLAG,
        PHASE_NO_FLAG
    }

    /// <summary>
    /// 投料检查模式（指令单 process_info.product_level 的值；0-2 同时是 MIX_MODE 的值，系统参数 MixFinished 的各位依次为投料后的模式）
    /// </summary>
    public class CHECK_MODE
    {
        /// <summary>
        /// These are strings, not enum values, so they match only by text comparison; "0" equals
        /// FORMULA_PHASE, but the integer 0 does not.
        /// </summary>
        public const string FORMULA_PHASE = "0";        // 按序投料
        public const string FORMULA_FULL = "1";         // 投料前全部复核
        public const string FORMULA_FULLCUT = "2";      // 重量优先复核
        public const string FORMULA_FINISHED = "3";
        public const string FORMULA_SUBPACKAGE = "4";
        public const string FORMULA_SAMPLE = "5";
        public const string FORMULA_CHECKTOTAL = "6";
        public const string FORMULA_ADJUST = "7";
        public const string WASTE_WEIGHT = "8";
    }

    /// <summary>
    /// 容器检查结果
    /// </summary>
    public enum Bucket_Status
    {
        /// <summary>
        /// Bucket_Unkown is 0, the value a new field of this type holds until assigned.
        /// </summary>
        Bucket_Unkown,
        Bucket_Success,
        Bucket_Net_Light,
        Bucket_Net_Heavy,
        Bucket_Tare_Light,
        Bucket_Tare_Heavy
    }

    /// <summary>
    /// 配方称量提示
    /// </summary>
    public enum FORMULA_WARNING
    {
        /// <summary>
        /// SCALE_STATUS_INVALID is 0 here, and the first five members line up with MIX_WARNING and
        /// CHECK_WARNING.
        /// </summary>
        SCALE_STATUS_INVALID,
        SCALE_CAPACITY_OVER,
        SCALE_ZERO_UNDER,
        SCALE_IS_MOTION,
        SCALE_TARE_FAIL,
        SCALE_TARE_OK,
        REACH_TARGET_UNDER,
        REACH_TARGET_OK,
        REACH_TARGET_OVER,
        MATERIAL_MATCH_OK,
        MATERIAL_MATCH_FAIL,
        IN_CHANGE_BATCH,
        CHANGE_BATCH_OVER,
        IN_BREAK_PACKAGE,
        IN_AUTO_FORMULA,
        IN_RENEW_FORMULA,
        IS_PACKAGE_WEIGH,
        USER_GRADE_ERROR
    }

    /// <summary>
    /// 仓库作业提示
    /// </summary>
    public enum STORE_WARNING
    {
        /// <summary>
        /// SCALE_NONE takes 0, so every shared scale member is one higher than in FORMULA_WARNING,
        /// MIX_WARNING and CHECK_WARNING.
        /// </summary>
        SCALE_NONE,
        SCALE_STATUS_INVALID,
        SCALE_CAPACITY_OVER,
        SCALE_ZERO_UNDER,
        SCALE_IS_MOTION,
        SCALE_TARE_FAIL,
        INFO_NOT_COMPLETE,
        CHECK_SAMPLERATE,
        BARCODE_INVALID,
        NO_CHECKOUT,
        NO_REQUISITION
    }

    /// <summary>
    /// 配料过程提示
    /// </summary>
    public enum MIX_WARNING
    {
        SCALE_STATUS_INVALID,
        SCALE_CAPACITY_OVER,
        SCALE_ZERO_UNDER,
        SCALE_IS_MOTION,
        SCALE_TARE_FAIL
    }

    /// <summary>
    /// 投料检查提示
    /// </summary>
    public enum CHECK_WARNING
    {
        SCALE_STATUS_INVALID,
        SCALE_CAPACITY_OVER,
        SCALE_ZERO_UNDER,
        SCALE_IS_MOTION,
        SCALE_TARE_FAIL
    }

    /// <summary>
    /// 警示灯
    /// </summary>
    public enum WARNLED
    {
        LED_NONE,
        LED_RED,
        LED_GREEN,
        LED_BLUE
    }

    /// <summary>
    /// 外接按键
    /// </summary>
    public enum EXTRAKEY
    {
        KEY_NONE,
        KEY_TARE,
        KEY_ENTER
    }

    /// <summary>
    /// 一号线设置（系统参数 Line1Setup 的值）
    /// </summary>
    public class LINE1_SETUP
    {
        public const string LINE1_PLC1 = "1";
        public const string LINE1_PLC2 = "2";
    }

    /// <summary>
    /// 联机状态（系统参数 OnOffline 的值）
    /// </summary>
    public class ONOFFLINE
    {
        public const string LINE_ON = "Online";
    }

    /// <summary>
    /// 称量方式
    /// </summary>
    public enum WEIGHMODE
    {
        /// <summary>
        /// Only 2 and 4 are named, yet 0, the default, and values such as 3 are still legal
        /// WEIGHMODE values that match no member, so a switch over it needs a default branch.
        /// </summary>
        MANUAL = 2,         // 手动输入皮重和重量
        COMBIN_M = 4        // 整包称量,超装或少装单独计算(同一物料的几包合并复核)
    }

    /// <summary>
    /// 记录状态
    /// </summary>
    public class INFO_STATUS
    {
        public const string STATUS_NONE = "0";
    }

    /// <summary>
    /// 重量显示（系统参数 HideWeight 的值）
    /// </summary>
    public class HIDE_WEIGHT
    {
        public const string WEIGHT_NONE = "0";
    }

    /// <summary>
    /// 包装模式
    /// </summary>
    public enum PACKAGE_MODE
    {
        TASK_BEGIN
    }

    /// <summary>
    /// 灌装状态
    /// </summary>
    public enum eFillingFlag
    {
        Idle
    }

    /// <summary>
    /// 重量等级
    /// </summary>
    public enum WEIGHT_LEVEL
    {
        STALL,
        LYOCELL
    }

    /// <summary>
    /// 料仓类型
    /// </summary>
    public enum STORE_BIN_TYPE
    {
        DEDUST,
        MIX
    }
}
