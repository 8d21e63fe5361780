/*
 * Reads text lookup files by scanning them line by line: each reader opens its file as GB2312,
 * walks from the top and returns the first match, giving an empty string or false when the file or
 * entry is absent. LangString picks a display-text file by the shared language setting and finds
 * entries either by key prefix or by using an enum value as a line number. MFSConfig, SignerConfig
 * and PortConfig do the same against files under the shared configuration directory, and
 * PortConfig can also parse a pair of byte ports. The remaining types toggle a native
 * weighing-display flag and hold mix-process codes and order progress. Nothing is cached, so every
 * call rereads the file from disk.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using DataAccess;

namespace InitGlobalVars
{
    /// <summary>
    /// 显示字符串
    /// </summary>
    public class LangString
    {
        /// <summary>
        /// These paths are fixed once, when the class is first used, from the executable's folder.
        /// The first file is the default text set, and the second is used only when the language
        /// setting is "1".
        /// </summary>
        private static string g_LangFile = Application.StartupPath + "/LANG/MFS2052.lang"; 
        private static string g_LangFile_en = Application.StartupPath + "/LANG/MFS1033.lang"; 
        private static string g_LangFile_ui = Application.StartupPath + "/LANG/ui.lang";

        /// <summary>
        /// Returns the rest of the first line that starts with id, with "id=" removed. For example,
        /// id "Title" and the line "Title=Main" give "Main". Returns "" when the file or the line
        /// is missing.
        /// </summary>
        public static string GetUi(string id)
        {
            if (System.IO.File.Exists(g_LangFile_ui))
            {
                using (System.IO.StreamReader stmRdr = new System.IO.StreamReader(g_LangFile_ui, Encoding.GetEncoding("gb2312")))
                {
                    while (!stmRdr.EndOfStream)
                    {
                        string line = stmRdr.ReadLine();
                        if (line.IndexOf(id) == 0)
                            return line.Replace(id + "=", "");	
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// The enum value doubles as a 1-based line number, so LANG_ID values must stay in step
        /// with the line order of both language files. Only that one line is examined, and scanning
        /// stops once past it.
        /// </summary>
        public static string Get(LANG_ID id)
        {
            string tmpLang = g_LangFile;
            if (InitCommonVars.g_Language == "1")
                tmpLang = g_LangFile_en; 
            if (System.IO.File.Exists(tmpLang))
            {
                using (System.IO.StreamReader stmRdr = new System.IO.StreamReader(tmpLang, Encoding.GetEncoding("gb2312")))
                {
                    int lineNumber = 0;
                    while (!stmRdr.EndOfStream)
                    {
                        string line = stmRdr.ReadLine();
                        if (++lineNumber == (int)id)
                        {
                            string key = id.ToString().Replace('_', ' ');
                            if (line != "" && line.IndexOf("=") > 0 && line.Substring(0, line.IndexOf("=")).ToUpper().Replace('_',' ').Replace('.',' ') == key)
                                return line.Substring(line.IndexOf("=") + 1);
                        }
                        else if (lineNumber > (int)id)
                            break;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Splits the text on commas and returns null unless exactly num parts result. A missing
        /// entry splits into one empty part, so with num 1 it returns a list holding "".
        /// </summary>
        public static List<string> Get(LANG_ID id, int num)
        {
            List<string> ret = new List<String>(Get(id).Split(','));
            if (ret.Count == num)
                return ret;
            return null;
        }
    }

    public class MFSConfig
    {
        /// <summary>
        /// This path is built once, when the class is first used, so later changes to the
        /// configuration directory are not picked up.
        /// </summary>
        static string ConfigFile = InitCommonVars.ConfigDirectory + "/MFS.cfg";

        /// <summary>
        /// Uses the same prefix lookup as LangString.GetUi, against this file.
        /// </summary>
        public static string Get(string id)
        {
            if (System.IO.File.Exists(ConfigFile))
            {
                using (System.IO.StreamReader stmRdr = new System.IO.StreamReader(ConfigFile, Encoding.GetEncoding("gb2312")))
                {
                    while (!stmRdr.EndOfStream)
                    {
                        string line = stmRdr.ReadLine();
                        if (line.IndexOf(id) == 0)
                            return line.Replace(id + "=", "");	
                    }
                }
            }
            return "";
        }
    }

    public class SignerConfig
    {
        static string ConfigFile = InitCommonVars.ConfigDirectory + "/MFSSigner.cfg";

        public static string Get(string id)
        {
            if (System.IO.File.Exists(ConfigFile))
            {
                using (System.IO.StreamReader stmRdr = new System.IO.StreamReader(ConfigFile, Encoding.GetEncoding("gb2312")))
                {
                    while (!stmRdr.EndOfStream)
                    {
                        string line = stmRdr.ReadLine();
                        if (line.IndexOf(id) == 0)
                            return line.Replace(id + "=", "");	
                    }
                }
            }
            return "";
        }
    }

    public class PortConfig
    {
        static string ConfigFile = InitCommonVars.ConfigDirectory + "/IOPort.cfg";

        /// <summary>
        /// Finds the line starting with cancode + "_" + phase. For example, "A1_2=3,4" sets
        /// out_port to 3 and in_port to 4 and returns true. The ref values change only on success.
        /// The first matching line that has a comma ends the search even if its values are not two
        /// integers, so a later line with the same key is never reached.
        /// </summary>
        public static bool Get(string cancode, string phase, ref byte out_port, ref byte in_port)
        {
            string find = cancode + "_" + phase;
            if (System.IO.File.Exists(ConfigFile))
            {
                using (System.IO.StreamReader stmRdr = new System.IO.StreamReader(ConfigFile, Encoding.GetEncoding("gb2312")))
                {
                    while (!stmRdr.EndOfStream)
                    {
                        string line = stmRdr.ReadLine();
                        if (line.IndexOf(find) == 0 && line.IndexOf(',') > 0)
                        {
                            string[] ports = line.Replace(find + "=", "").Split(',');
                            if (ports.Length == 2 && InitCommonVars.IsInteger(ports[0]) && InitCommonVars.IsInteger(ports[1]))
                            {
                                out_port = byte.Parse(ports[0]);
                                in_port = byte.Parse(ports[1]);
                                return true;
                            }
                            break;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the id-th line (1-based) and parses the text after its first '='; a line with no
        /// '=' is parsed whole. Returns false if the file has fewer lines or the values are not two
        /// integers, and the ref values are then left unchanged.
        /// </summary>
        public static bool Get(int id, ref byte out_port, ref byte in_port)
        {
            if (System.IO.File.Exists(ConfigFile))
            {
                using (System.IO.StreamReader stmRdr = new System.IO.StreamReader(ConfigFile, Encoding.GetEncoding("gb2312")))
                {
                    int lineNumber = 0;
                    while (!stmRdr.EndOfStream)
                    {
                        string line = stmRdr.ReadLine();
                        if (++lineNumber == id)
                        {
                            string[] ports = line.Substring(line.IndexOf('=') + 1).Split(',');
                            if (ports.Length == 2 && InitCommonVars.IsInteger(ports[0]) && InitCommonVars.IsInteger(ports[1]))
                            {
                                out_port = byte.Parse(ports[0]);
                                in_port = byte.Parse(ports[1]);
                                return true;
                            }
                            break;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Plain prefix lookup that returns the raw text after "id=", such as the unparsed "3,4".
        /// </summary>
        public static string Get(string id)
        {
            if (System.IO.File.Exists(ConfigFile))
            {
                using (System.IO.StreamReader stmRdr = new System.IO.StreamReader(ConfigFile, Encoding.GetEncoding("gb2312")))
                {
                    while (!stmRdr.EndOfStream)
                    {
                        string line = stmRdr.ReadLine();
                        if (line.IndexOf(id) == 0)
                            return line.Replace(id + "=", "");
                    }
                }
            }
            return "";
        }
    }

    /// <summary>
    /// 该类用于禁用和恢复微缩称重显示功能
    /// </summary>
    class MicroWeightDisplay
    {
        /// <summary>
        /// The native library is loaded from this fixed absolute path on the first call.
        /// </summary>
        [DllImport(@"C:\Program Files\IND880ADV\IND880_ADV_KeyHook.dll", CharSet = CharSet.Auto)]
        public static extern void SetRemoveMicroWgtDispSwitchFlag(int flag);

        /// <summary>
        /// Flag 1 disables the display and flag 0 restores it. Any failure, including the library
        /// not being found, is swallowed, so callers carry on without the feature.
        /// </summary>
        public static void Disable()
        {
            try
            {
                SetRemoveMicroWgtDispSwitchFlag(1);
            }
            catch { }
        }
        public static void Enable()
        {
            try
            {
                SetRemoveMicroWgtDispSwitchFlag(0);
            }
            catch { }
        }
    }

    /// <summary>
    /// Two-digit process codes are kept as strings, and no codes between 02 and 06 are defined
    /// here.
    /// </summary>
    public class MIX_PROCESS
    {
        public static string MP_NONE = "00";
        public static string MP_TEMP_UP = "01";
        public static string MP_TEMP_DOWN = "02";
        public static string MP_FORMULA = "06";
        public static string MP_MIX_CONFIRM = "07";
    }

    /// <summary>
    /// Holds one mix order's schedule and progress. The constructor creates Serials, so it is never
    /// null on a new instance, while MixInfo starts out null.
    /// </summary>
    public class MixOrder
    {
        public int Order;
        public float Interval;
        public int Total;
        public int Finished;
        public DateTime Time;
        public List<string> Serials;
        public MixTaskInfo MixInfo;

        public MixOrder()
        {
            Serials = new List<string>();
        }
    }
}
