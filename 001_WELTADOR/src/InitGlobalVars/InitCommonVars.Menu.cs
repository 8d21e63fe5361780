/*
 * Defines a plain configuration entry with six text fields, plus shared static state: an initially
 * empty list of entries and a calibration tolerance held as text, with "0.1" as its default.
 */
using System.Collections.Generic;

namespace InitGlobalVars
{
    /// <summary>
    /// 参数配置项（sysCfg.xml 的 cfg）：序号、参数名、参数说明、参数值、备注、类别（system 为系统类参数）
    /// </summary>
    public class ConfigItem
    {
        public string index;
        public string code;
        public string name;
        public string value;
        public string description;
        public string type;
    }

    public static partial class InitCommonVars
    {
        //参数配置页（Form_config）显示的参数
        public static List<ConfigItem> g_configs = new List<ConfigItem>();

        //秤体检验允许误差（砝码重量的百分比，fsys CalibrateError）
        public static string g_CalibrateError = "0.1";
    }
}
