using System.Collections;
using System.Windows.Forms;

namespace InitGlobalVars
{
    /// <summary>
    /// 界面用的全局变量
    /// </summary>
    public static partial class InitCommonVars
    {
        public static string ImageDirectory = Application.StartupPath + "/Images";  // 软键图片、帮助图片
        public static string g_Language = "0";              // "1": 英文(MFS1033.lang)，其它: 中文(MFS2052.lang)
        public static string g_Select_User = "";            // 当前操作工
        public static string g_UserGrade = "";              // 当前操作工权限
        public static string g_Select_Grade_User = "";      // 授权的管理员
        public static ArrayList g_MaterialList = null;      // 物料列表(MaterialInfo)

        public static bool IsInteger(string value)
        {
            int result;
            return int.TryParse(value, out result);
        }
    }
}
