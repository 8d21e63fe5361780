/*
 * Two-entry upgrade menu. The first button downloads upgrade.zip after confirmation, then
 * optionally starts the upgrade from MfsDirectory and exits the application. The second button
 * opens IP setup as a modal dialog.
 */
using System.Windows.Forms;

namespace WELTADOR.Gui
{
    /// <summary>
    /// 软件升级界面
    /// </summary>
    public class Form_update : Form_func
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public Form_update()
        {
            MenuInfo = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_UPDATE_CAPTION);
            MenuData = new menu_struct[2];
            MenuData[0].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_UPDATE_BUTTON4_TEXT);
            MenuData[1].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_UPDATE_BUTTON7_TEXT);
            MenuData[0].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_UPDATE_BUTTON4_TIP);
            MenuData[1].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_UPDATE_BUTTON7_TIP);
        }
        /// <summary>
        /// 菜单内容被点击触发事件函数
        /// </summary>
        public override void Button1_Func()
        {
            if (Gui.Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_UPGRADEAPP_CAPTION, POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
            {
                    // A true return from terminal_info.Upgrade is handled as a failed download,
                    // and false continues to the upgrade prompt.
                    if(DataAccess.terminal_info.Upgrade("upgrade.zip")) //连接失败
                    {
                        Gui.Form_popup.ShowDialog("下载升级文件失败,请检查...", POPUP_BUTTONS.OK);
                    }       
                    else
                    {                 
                        if (Gui.Form_popup.ShowDialog("下载升级文件成功,是否立即进行系统升级?", POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                        {
                            try
                            {
                                // The upgrade reads upgrade.zip from MfsDirectory, so the download
                                // must have placed it there.
                                InitGlobalVars.InitCommonVars.StartUpgrade(InitGlobalVars.InitCommonVars.MfsDirectory + "upgrade.zip", "");//IP不用
                            }
                            catch
                            {
                                Gui.Form_popup.ShowDialog("系统升级失败,请检查...", POPUP_BUTTONS.OK);
                                // Returning here keeps the application running. Only a
                                // StartUpgrade call that does not throw reaches Application.Exit.
                                return;
                            }
                            Application.Exit(); 
                        }
                    }
            }
        }

        /// <summary>
        /// Opens Form_ip_setup modally. Nothing here reads its result.
        /// </summary>
        public override void Button2_Func()
        {
            Form f = new Form_ip_setup();
            f.ShowDialog();
        }
    }
}
