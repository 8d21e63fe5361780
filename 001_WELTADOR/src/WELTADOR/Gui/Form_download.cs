/*
 * Refreshes local container, task, material and user data, either over the network or by importing
 * files placed in the MFS directory. The constructor picks one of four label sets: a config
 * override, a STORE set whose first button downloads containers, an online set, or a file-based
 * set chosen by g_OnOffLine. Button_Func maps the clicked label back to an action by comparing it
 * with the same language strings, so labels and dispatch must stay in step. Network actions show a
 * wait popup, test the network, then report by whether Download returned zero. File actions
 * request a file, wait, and import it if it appeared.
 */
using System.Windows.Forms;
using System.Threading;

namespace WELTADOR.Gui
{
    /// <summary>
    /// 下载界面
    /// </summary>
    public class Form_download : Form_func
    {
        /// <summary>
        /// 构造
        /// </summary>
        public Form_download()
        {
            MenuInfo = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_DOWNLOAD_CAPTION);
            //先从配置文件读取菜单配置参数
            MenuData = GetConfigMenus("Form_download:Menu");
            // A non-empty config menu wins outright. Its labels must equal one of the strings
            // tested in Button_Func to trigger anything.
            if (MenuData != null && MenuData.Length > 0) return;//配置文件有设置菜单参数，直接返回
            // On STORE terminals, container download takes the place of task download. The second
            // and third buttons are the same material and user downloads as in the online set.
            if (InitGlobalVars.InitCommonVars.g_MfsType == InitGlobalVars.MFS.STORE)
            {
                MenuData = new menu_struct[3];
                MenuData[0].info = "下载容器信息";
                MenuData[1].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_DOWNLOAD_BUTTON2_TEXT);
                MenuData[2].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_DOWNLOAD_BUTTON3_TEXT);
                MenuData[0].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_DOWNLOAD_TERMINAL_TIP);
                MenuData[1].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_DOWNLOAD_BUTTON2_TIP);
                MenuData[2].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_DOWNLOAD_BUTTON3_TIP);
            }
            else
            {
                MenuData = new menu_struct[3];
                // Any value other than exactly "Online" selects the file-based labels 4 to 6.
                if (InitGlobalVars.InitCommonVars.g_OnOffLine == "Online")
                {
                    MenuData[0].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_DOWNLOAD_BUTTON1_TEXT);
                    MenuData[1].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_DOWNLOAD_BUTTON2_TEXT);
                    MenuData[2].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_DOWNLOAD_BUTTON3_TEXT);
                    MenuData[0].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_DOWNLOAD_BUTTON1_TIP);
                    MenuData[1].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_DOWNLOAD_BUTTON2_TIP);
                    MenuData[2].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_DOWNLOAD_BUTTON3_TIP);
                }
                else
                {
                    MenuData[0].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_DOWNLOAD_BUTTON4_TEXT);
                    MenuData[1].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_DOWNLOAD_BUTTON5_TEXT);
                    MenuData[2].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_DOWNLOAD_BUTTON6_TEXT);
                    MenuData[0].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_DOWNLOAD_BUTTON4_TIP);
                    MenuData[1].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_DOWNLOAD_BUTTON5_TIP);
                    MenuData[2].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_DOWNLOAD_BUTTON6_TIP);
                }
            }
        }
        /// <summary>
        /// 菜单内容被点击触发事件函数
        /// </summary>
        /// <param name="btn_id"></param>
        public override void Button_Func(int btn_id)
        {
            // Indices past the menu are ignored. A label matching none of the branches falls
            // through silently.
            if (btn_id >= MenuData.Length) return;
            string info = MenuData[btn_id].info;
            // This label is a fixed string rather than a language lookup, so it only matches the
            // literal set in the STORE branch or a config entry with identical text.
            if (info == "下载容器信息")
                    DownloadContainer();
            else if (info == InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_DOWNLOAD_BUTTON1_TEXT))
                    DownloadTask();
            else if (info == InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_DOWNLOAD_BUTTON2_TEXT))
                    DownloadMaterial();
            else if (info == InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_DOWNLOAD_BUTTON3_TEXT))
                    DownloadUser();
            else if (info == InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_DOWNLOAD_BUTTON4_TEXT))
                    DownloadTaskFromFile();
            else if (info == InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_DOWNLOAD_BUTTON5_TEXT))
                    DownloadMaterialFromFile();
            else if (info == InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_DOWNLOAD_BUTTON6_TEXT))
                    DownloadUserFromFile();
        }

        /// <summary>
        /// Shows a non-blocking wait popup, then either a network-error dialog or a result dialog.
        /// A zero return from bucket_info.Download is reported as nothing to update, and any other
        /// value as completed.
        /// </summary>
        private void DownloadContainer()
        {
            Form_popup.Show("正在更新容器信息,请稍候...");
            if (!InitGlobalVars.NetProcess.Test_Network())
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_NETWORKERROR_CAPTION, POPUP_BUTTONS.OK);
            }
            else
            {
                if (DataAccess.bucket_info.Download() == 0)
                {
                    Form_popup.ShowDialog("无容器信息可更新", POPUP_BUTTONS.OK);
                }
                else
                {
                    Gui.Form_popup.ShowDialog("更新容器信息完成", POPUP_BUTTONS.OK);
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as the container download, but clears finished tasks first and
        /// passes g_CurrentIP to the download.
        /// </summary>
        private void DownloadTask()
        {
            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_DOWNLOADTASK_CAPTION);
            if (!InitGlobalVars.NetProcess.Test_Network())
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_NETWORKERROR_CAPTION, POPUP_BUTTONS.OK);
            }
            else
            {
                // Finished tasks are cleared only after the network test passes, so an unreachable
                // network leaves the local task list untouched.
                DataAccess.task_info.ClearFinished();
                // Zero means nothing was downloaded. For example, a return of 5 shows the OK
                // message and 0 shows the none message.
                if (DataAccess.task_info.Download(InitGlobalVars.InitCommonVars.g_CurrentIP) == 0)
                {
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_DOWNLOADTASK_NONE, POPUP_BUTTONS.OK);
                }
                else
                {
                    Gui.Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_DOWNLOADTASK_OK, POPUP_BUTTONS.OK);
                }

            }
        }

        /// <summary>
        /// Material counterpart: no IP is passed and nothing is cleared beforehand.
        /// </summary>
        private void DownloadMaterial()
        {
            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_DOWNLOADMATERIAL_CAPTION);
            if (!InitGlobalVars.NetProcess.Test_Network())
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_NETWORKERROR_CAPTION, POPUP_BUTTONS.OK);
            }
            else
            {
                if (DataAccess.material_info.Download() == 0)
                {
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_DOWNLOADMATERIAL_NONE, POPUP_BUTTONS.OK);
                }
                else
                {
                    Gui.Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_DOWNLOADMATERIAL_OK, POPUP_BUTTONS.OK);
                }
            }
        }

        private void DownloadUser()
        {
            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_DOWNLOADUSER_CAPTION);
            if (!InitGlobalVars.NetProcess.Test_Network())
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_NETWORKERROR_CAPTION, POPUP_BUTTONS.OK);
            }
            else
            {
                // Like the task download, this passes g_CurrentIP, but it clears nothing first.
                if (DataAccess.user_info.Download(InitGlobalVars.InitCommonVars.g_CurrentIP) == 0)
                {
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_DOWNLOADUSER_NONE, POPUP_BUTTONS.OK);
                }
                else
                {
                    Gui.Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_DOWNLOADUSER_OK, POPUP_BUTTONS.OK);
                }
            }
        }

        /// <summary>
        /// Requests TaskInfo.mfs, waits, then imports it from MfsDirectory if present. No network
        /// test is made on this path.
        /// </summary>
        private void DownloadTaskFromFile()
        {
            InitGlobalVars.InitCommonVars.StartDownload("TaskInfo.mfs");
            // The fixed 20000 ms wait blocks the calling thread and is the only synchronisation
            // with StartDownload. A file arriving after it is reported as none.
            Thread.Sleep(20000);
            // The path is built by plain concatenation, so MfsDirectory must already end with a
            // directory separator.
            if (System.IO.File.Exists(InitGlobalVars.InitCommonVars.MfsDirectory + "TaskInfo.mfs"))
            {
                // The OK dialog follows the import whatever InsertFromFile did, because its result
                // is not checked.
                DataAccess.task_info.InsertFromFile(InitGlobalVars.InitCommonVars.MfsDirectory + "TaskInfo.mfs");
                Gui.Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_DOWNLOADTASK_OK, POPUP_BUTTONS.OK);
            }
            else
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_DOWNLOADTASK_NONE, POPUP_BUTTONS.OK);
        }

        /// <summary>
        /// Material counterpart using MaterialInfo.mfs, with the same 20-second wait and existence
        /// check.
        /// </summary>
        private void DownloadMaterialFromFile()        
        {
            InitGlobalVars.InitCommonVars.StartDownload("MaterialInfo.mfs");
            Thread.Sleep(20000);
            if (System.IO.File.Exists(InitGlobalVars.InitCommonVars.MfsDirectory + "MaterialInfo.mfs"))
            {
                DataAccess.material_info.InsertFromFile(InitGlobalVars.InitCommonVars.MfsDirectory + "MaterialInfo.mfs");
                Gui.Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_DOWNLOADMATERIAL_OK, POPUP_BUTTONS.OK);
            }
            else
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_DOWNLOADMATERIAL_NONE, POPUP_BUTTONS.OK);
        }

        /// <summary>
        /// User counterpart using UserInfo.mfs, with the same 20-second wait and existence check.
        /// </summary>
        private void DownloadUserFromFile()
        {
            InitGlobalVars.InitCommonVars.StartDownload("UserInfo.mfs");
            Thread.Sleep(20000);
            if (System.IO.File.Exists(InitGlobalVars.InitCommonVars.MfsDirectory + "UserInfo.mfs"))
            {
                DataAccess.user_info.InsertFromFile(InitGlobalVars.InitCommonVars.MfsDirectory + "UserInfo.mfs");
                Gui.Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_DOWNLOADUSER_OK, POPUP_BUTTONS.OK);
            }
            else
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_DOWNLOADUSER_NONE, POPUP_BUTTONS.OK);
        }

    }
}
