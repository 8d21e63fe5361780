/*
 * Two-entry log menu with captions and tips from language strings. Its first handler opens
 * Form_log and its second opens Form_sqllog, each as a modal dialog.
 */
using System.Windows.Forms;

namespace WELTADOR.Gui
{
    /// <summary>
    /// 显示日志菜单界面
    /// </summary>
    public class Form_log_menu : Form_func
    {
        /// <summary>
        /// 构造
        /// </summary>
        public Form_log_menu()
        {
            MenuInfo = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_LOG_MENU_CAPTION);
            // No config override is read here, so the two entries are fixed.
            MenuData = new menu_struct[2];
            MenuData[0].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_LOG_MENU_BUTTON1_TEXT);
            MenuData[1].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_LOG_MENU_BUTTON2_TEXT);
            MenuData[0].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_LOG_MENU_BUTTON1_TIP);
            MenuData[1].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_LOG_MENU_BUTTON2_TIP);
        }
        /// <summary>
        /// 菜单内容被点击触发事件函数
        /// </summary>
        public override void Button1_Func()
        {
            Form f = new Form_log();
            f.ShowDialog();
        }
        /// <summary>
        /// 菜单内容被点击触发事件函数
        /// </summary>
        public override void Button2_Func()
        {
            Form f = new Form_sqllog();
            f.ShowDialog();
        }
    }
}
