/*
 * Three menu screens built on Form_func: a main menu, a records menu whose entries depend on the
 * station type, and a device test menu. Each constructor sets the caption in MenuInfo and fills
 * MenuData with label and tip pairs, first from GetConfigMenus and otherwise from a built-in
 * default. Each Button_Func override takes the clicked index, reads that entry's label and
 * compares it against localized strings or literal labels to choose a modal form or a test
 * routine. Because dispatch matches label text rather than position, a configured menu can reorder
 * or drop entries and the handlers still work.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Data.SqlClient;
using System.Threading;
using System.IO.Ports;

namespace WELTADOR.Gui
{
    public class Form_menu : Form_func
    {
        /// <summary>
        /// Fills the caption and menu entries; a non-empty configured menu wins outright, and only
        /// a null or empty result falls through to the six built-in entries.
        /// </summary>
        public Form_menu()
        {
            MenuInfo = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MENU_CAPTION);
            MenuData = GetConfigMenus("Form_menu:Menu");
            if (MenuData != null && MenuData.Length > 0)
                return;

            // The default menu holds six entries, and each info label here matches one branch in
            // Button_Func below. The tip at the same index supplies the hint text for that entry.
            MenuData = new menu_struct[6];
            MenuData[0].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MENU_BUTTON1_TEXT);
            MenuData[1].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MENU_BUTTON2_TEXT);
            MenuData[2].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MENU_BUTTON3_TEXT);
            MenuData[3].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MENU_BUTTON4_TEXT);
            MenuData[4].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MENU_BUTTON5_TEXT);
            MenuData[5].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MENU_BUTTON6_TEXT);
        
            MenuData[0].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MENU_BUTTON1_TIP);
            MenuData[1].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MENU_BUTTON2_TIP);
            MenuData[2].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MENU_BUTTON3_TIP);
            MenuData[3].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MENU_BUTTON4_TIP);
            MenuData[4].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MENU_BUTTON5_TIP);
            MenuData[5].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MENU_BUTTON6_TIP);
        }
        /// <summary>
        /// Runs the action for the clicked entry by matching its label against the six localized
        /// button texts; the first match opens its form or flow and returns.
        /// </summary>
        public override void Button_Func(int btn_id)
        {
            // An index past the end of MenuData is ignored, so a shorter configured menu cannot
            // index out of range from above.
            if (btn_id >= MenuData.Length)
                return;

            // The label is compared, not the index, so an entry at any position with the matching
            // text triggers the same action.
            string str = MenuData[btn_id].info;

            if(str == InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MENU_BUTTON1_TEXT))
            {
                // Each form opens modally, so this handler does not return until the user closes
                // it.
                Form form = new Form_fsys();  
                form.ShowDialog();
                return ;
            }
            if(str == InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MENU_BUTTON2_TEXT))
            {
                Form form = new Form_user();
                form.ShowDialog();
                return ;
            }
            if(str == InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MENU_BUTTON3_TEXT))
            {
                Form form = new Form_log_menu();
                form.ShowDialog();
                return ;
            }
            if(str == InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MENU_BUTTON4_TEXT))
            {
                Form form = new Form_update();
                form.ShowDialog();
                return ;
            }
            
            // Factory reset needs two consents: the OKCancel popup must return Yes, and then
            // Form_select must also close with Yes; any other result skips the reset.
            if(str == InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MENU_BUTTON5_TEXT))
            {
                if(Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_RESTOREFACTORY_SELECT,POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                {
                    Form form = new Form_select();
                    if(form.ShowDialog() == System.Windows.Forms.DialogResult.Yes)
                    {
                        // Reset sequence in this order: show the start popup, create the log file,
                        // create the database, then initialise the fsys table.
                        Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_RESTOREFACTORY_START);
                        InitGlobalVars.InitCommonVars.CreateLogFile();
                        DataAccess.database.CreateDataBase();
                        InitGlobalVars.InitCommonVars.InitfsysTable();
                        // Users are downloaded from g_CurrentIP only when g_OnOffLine is exactly
                        // "Online" and the connection test passes. In any other case the reset
                        // still completes with local data only.
                        if (InitGlobalVars.InitCommonVars.g_OnOffLine == "Online" && InitGlobalVars.NetProcess.Test_Connect())
                            DataAccess.user_info.Download(InitGlobalVars.InitCommonVars.g_CurrentIP); 
                        // Records the reset with g_Select_Grade_User in both user fields. The last
                        // argument is true only when the station is "Online" and g_OnOffLineFlag
                        // is set.
                        DataAccess.log_info.Insert(new DataAccess.LogInfo("重置操作", "重置数据库到初始状态", InitGlobalVars.InitCommonVars.g_Select_Grade_User, InitGlobalVars.InitCommonVars.g_Select_Grade_User),true,InitGlobalVars.InitCommonVars.g_OnOffLine == "Online" && InitGlobalVars.InitCommonVars.g_OnOffLineFlag);
                        // A modal popup marks the end, so the user must acknowledge it before the
                        // menu is usable again.
                        Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_RESTOREFACTORY_END);
                    }
                }
                return ;
            }

            if(str == InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MENU_BUTTON6_TEXT))
            {
                // The menu hides while the scale configuration dialog is open and shows again only
                // after ShowDialog returns.
                Hide();
                Form_Scale_Cfg form = new Form_Scale_Cfg();
                form.ShowDialog();
                Show();
                return;
            }
        }
        /// <summary>
        /// Designer layout for this form: a 1024x768 client area at 96 DPI scaling with a 2-pixel
        /// margin.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Form_menu
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.ClientSize = new System.Drawing.Size(1024, 768);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "Form_menu";
            this.ResumeLayout(false);

        }
       
    }

    public class Form_total : Form_func
    {
        public Form_total()
        {
            // The configuration key includes the string form of g_MfsType, so each station type
            // can have its own configured menu. If no configured menu exists, a type-specific
            // default is built below.
            MenuInfo = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_CAPTION);
            MenuData = GetConfigMenus(string.Format("Form_total{0}:Menu", InitGlobalVars.InitCommonVars.g_MfsType));
            if (MenuData != null && MenuData.Length > 0)
                return;

            // If g_MfsType matches none of the five branches, MenuData keeps whatever
            // GetConfigMenus returned.
            if (InitGlobalVars.InitCommonVars.g_MfsType == InitGlobalVars.MFS.STORE)
            {
                MenuData = new menu_struct[7];
                MenuData[0].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_STORE_BUTTON1_TEXT);
                MenuData[1].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_STORE_BUTTON2_TEXT);
                MenuData[2].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_STORE_BUTTON3_TEXT);
                MenuData[3].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_STORE_BUTTON4_TEXT);
                MenuData[4].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_STORE_BUTTON5_TEXT);
                MenuData[5].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_STOREPOS_TEXT);
                MenuData[6].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_STORE_BUTTON7_TEXT);

                MenuData[0].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_STORE_BUTTON1_TIP);
                MenuData[1].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_STORE_BUTTON2_TIP);
                MenuData[2].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_STORE_BUTTON3_TIP);
                MenuData[3].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_STORE_BUTTON4_TIP);
                MenuData[4].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_STORE_BUTTON5_TIP);
                MenuData[5].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_STOREPOS_TIP);
                MenuData[6].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_STORE_BUTTON7_TIP);
            }
            else if (InitGlobalVars.InitCommonVars.g_MfsType == InitGlobalVars.MFS.FORMULA)
            {
                MenuData = new menu_struct[7];
                MenuData[0].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_FORMULA_BUTTON1_TEXT);
                MenuData[1].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_FORMULA_BUTTON2_TEXT);
                MenuData[2].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_FORMULA_BUTTON3_TEXT);
                // Slot 3 depends on an exact match with "Offline". Any other value of g_OnOffLine,
                // "Online" included, gets the container entry instead; its tip below follows the
                // same test.
                if(InitGlobalVars.InitCommonVars.g_OnOffLine == "Offline")
                    MenuData[3].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_FORMULA_BUTTON4_TEXT);
                else
                    MenuData[3].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_CONTAINER_TEXT);
                MenuData[4].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_FORMULA_BUTTON5_TEXT);
                MenuData[5].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_FORMULA_BUTTON6_TEXT);
                MenuData[6].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_FORMULA_BUTTON7_TEXT);

                MenuData[0].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_FORMULA_BUTTON1_TIP);
                MenuData[1].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_FORMULA_BUTTON2_TIP);
                MenuData[2].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_FORMULA_BUTTON3_TIP); 
                if (InitGlobalVars.InitCommonVars.g_OnOffLine == "Offline")
                    MenuData[3].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_FORMULA_BUTTON4_TIP);
                else
                    MenuData[3].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_CONTAINER_TIP);
                MenuData[4].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_FORMULA_BUTTON5_TIP);
                MenuData[5].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_FORMULA_BUTTON6_TIP);
                MenuData[6].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_FORMULA_BUTTON7_TIP);
            }
            else if (InitGlobalVars.InitCommonVars.g_MfsType == InitGlobalVars.MFS.MIX)
            {
                MenuData = new menu_struct[5];
                MenuData[0].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_MIX_BUTTON1_TEXT);
                MenuData[1].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_MIX_BUTTON2_TEXT);
                // This literal label is matched exactly in Form_total.Button_Func, where it sets
                // the task bill before opening its form.
                MenuData[2].info = "半成品信息";
                // The mix menu reuses the formula type's third label, so selecting it opens the
                // same form as in the formula menu.
                MenuData[3].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_FORMULA_BUTTON3_TEXT);
                MenuData[4].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_MIX_BUTTON4_TEXT);

                MenuData[0].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_MIX_BUTTON1_TIP);
                MenuData[1].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_MIX_BUTTON2_TIP);
                // The entry at index 2 reuses the tip of the entry at index 1.
                MenuData[2].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_MIX_BUTTON2_TIP); 
                MenuData[3].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_MIX_BUTTON3_TIP);
                MenuData[4].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_MIX_BUTTON4_TIP);
            }
            else if (InitGlobalVars.InitCommonVars.g_MfsType == InitGlobalVars.MFS.TURN)
            {
                MenuData = new menu_struct[2];
                MenuData[0].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_MIX_BUTTON1_TEXT);
                MenuData[1].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_MIX_BUTTON4_TEXT);

                MenuData[0].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_MIX_BUTTON1_TIP);
                MenuData[1].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_MIX_BUTTON4_TIP);
            }
            else if (InitGlobalVars.InitCommonVars.g_MfsType == InitGlobalVars.MFS.PACKAGE)
            {
                // The package station gets a single entry whose label and tip are the same literal
                // string. That string matches a branch in Button_Func.
                MenuData = new menu_struct[1];
                MenuData[0].info = "包装信息";
                MenuData[0].tip = "包装信息";
            }
        }
        /// <summary>
        /// Maps the clicked label to one form through an if/else chain, where the first match wins,
        /// and then shows that form modally. Any exception raised while creating or showing it is
        /// logged rather than passed on.
        /// </summary>
        public override void Button_Func(int btn_id)
        {
            try
            {
                if (btn_id >= MenuData.Length)
                    return;

                Form form = null;
                string str = MenuData[btn_id].info;
                // Localized texts and literal labels are mixed in this chain, so a configured menu
                // must use these exact strings for its entries to respond.
                if (str == InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_FORMULA_BUTTON1_TEXT))
                    form = new Form_weight_info();
                else if (str == "投料信息")
                    form = new Form_check_info();
                else if (str == InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_FORMULA_BUTTON2_TEXT))
                    form = new Form_task_info();
                else if (str == InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TOTAL_FORMULA_BUTTON3_TEXT))
                    form = new Form_process_info();
                else if (str == "任务单转移")
                    form = new Form_task_move();
                else if (str == "任务单重做")
                    form = new Form_task_restart();
                else if (str == "物料信息")
                    form = new Form_material_info();
                else if (str == "半成品信息")
                {
                    // The static task bill is set from g_TaskId before the form is constructed, so
                    // the value is already in place when that form initialises.
                    Form_task_temp.task_bill = InitGlobalVars.InitCommonVars.g_TaskId;
                    form = new Form_processmaterial_info();
                }
                else if (str == "供应商信息")
                    form = new Form_supplier_info();
                else if (str == "容器信息")
                    form = new Form_bucket_info();
                else if (str == "入库信息")
                    form = new Form_material_inventory(0);
                else if (str == "出库信息")
                    form = new Form_material_inventory(1);
                else if (str == "盘库信息")
                    form = new Form_material_inventory(2);
                else if (str == "库位信息")
                    form = new Form_inventory_location();
                else if (str == "包装信息")
                    form = new Form_package_info_new();
                else if (str == "下载更新")
                    form = new Form_download();
                form.ShowDialog();
            }
            catch (Exception e)
            {
                // Only the exception message is written, with an empty string as the first
                // argument.
                DataAccess.Log.WriteLog("", e.Message);
            }
        }
    }

    public class Form_test : Form_func
    {
        /// <summary>
        /// Same pattern as the other menus: a configured menu is used if it is non-empty, otherwise
        /// three localized test entries.
        /// </summary>
        public Form_test()
        {
            MenuInfo = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TEST_CAPTION);
            MenuData = GetConfigMenus("Form_test:Menu");
            if (MenuData != null && MenuData.Length > 0)
                return;

            MenuData = new menu_struct[3];
            MenuData[0].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TEST_BUTTON1_TEXT);
            MenuData[1].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TEST_BUTTON2_TEXT);
            MenuData[2].info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TEST_BUTTON3_TEXT);

            MenuData[0].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TEST_BUTTON1_TIP);
            MenuData[1].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TEST_BUTTON2_TIP);
            MenuData[2].tip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TEST_BUTTON3_TIP);
        }

        /// <summary>
        /// Runs the test that matches the clicked label. The last three branches can only be
        /// reached from a configured menu, because the default menu holds just the first three
        /// labels.
        /// </summary>
        public override void Button_Func(int btn_id)
        {
            if (btn_id >= MenuData.Length)
                return;

            string str = MenuData[btn_id].info;
            if (str == InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TEST_BUTTON1_TEXT))
                NetworkTest();
            else if (str == InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TEST_BUTTON2_TEXT))
                PrinterTest();
            else if (str == InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TEST_BUTTON3_TEXT))
                LightTest();
            else if (str == InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TEST_BUTTON4_TEXT))
                LineTest();
            else if (str == InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TEST_KEY_TEXT))
                KeyTest();
            else if (str == "IO测试")
                LocalIOTest();
        }

        /// <summary>
        /// Shows a non-modal "testing" popup, runs the network check, then replaces it with a modal
        /// OK or error popup that the user must close.
        /// </summary>
        void NetworkTest()
        {
            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_NETWORKTEST_CAPTION);
            if (InitGlobalVars.NetProcess.Test_Network())
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_NETWORKOK_CAPTION);
            else
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_NETWORKERROR_CAPTION);
        }

        /// <summary>
        /// Same network check with no popups. It returns 1 when Test_Network succeeds and 0
        /// otherwise, so callers outside a form can use it.
        /// </summary>
        public static int netTest()
        {
            if (InitGlobalVars.NetProcess.Test_Network())
            {
                return 1;
            }
            else return 0;
        }

        void PrinterTest()
        {
            // The status popup is shown before TestPrinter and the modal OK popup after it; the
            // value TestPrinter returns is not read.
            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTERTEST_CAPTION);
            InitGlobalVars.PrintProcess.TestPrinter();

            Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTEROK_CAPTION);
            
        }
        /// <summary>
        /// Cycles the warning lamp through red, green, blue and off, showing the matching caption
        /// for each. Every step blocks the calling thread for 2000 ms, so the test takes about 8
        /// seconds before the popup closes.
        /// </summary>
        void LightTest()
        {
            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_LIGHTRED_CAPTION);
            ShowWarningLed(InitGlobalVars.WARNLED.LED_RED);
            Thread.Sleep(2000);
            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_LIGHTGREEN_CAPTION);
            ShowWarningLed(InitGlobalVars.WARNLED.LED_GREEN);
            Thread.Sleep(2000);
            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_LIGHTBLUE_CAPTION);
            ShowWarningLed(InitGlobalVars.WARNLED.LED_BLUE);
            Thread.Sleep(2000);
            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_LIGHTOFF_CAPTION);
            ShowWarningLed(InitGlobalVars.WARNLED.LED_NONE);
            Thread.Sleep(2000);
            Form_popup.ShowClose();
        }
        /// <summary>
        /// Polls the extra keys 100 times at 100 ms intervals, about 10 seconds after a 1-second
        /// lead-in. The popup changes for tare, enter or no key; any other key value leaves the
        /// previous text on screen.
        /// </summary>
        void KeyTest()
        {
            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_KEYTEST_START);
            Thread.Sleep(1000);
            int cnt = 100;
            // The post-decrement test runs the loop body exactly 100 times, as cnt takes the
            // values 100 down to 1.
            while (cnt-- > 0)
            {
                InitGlobalVars.EXTRAKEY key = GetExtraKey();
                if (key == InitGlobalVars.EXTRAKEY.KEY_TARE)
                    Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_KEYTEST_TARE);
                else if (key == InitGlobalVars.EXTRAKEY.KEY_ENTER)
                    Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_KEYTEST_PRINT);
                else if (key == InitGlobalVars.EXTRAKEY.KEY_NONE)
                    Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_KEYTEST_NONE);
                Thread.Sleep(100);
            }
            Form_popup.ShowClose();
        }

        /// <summary>
        /// Drives each line from 1 to g_Line1Total in turn, waiting 2.5 seconds after each command.
        /// </summary>
        void LineTest()
        {
            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_LINETEST_CAPTION);
            // g_Line1Total is re-parsed with int.Parse on every pass, so it must hold an integer
            // string or this throws FormatException.
            for (int i = 0; i < int.Parse(InitGlobalVars.InitCommonVars.g_Line1Total); i++)
            {
                // Line numbers are zero-padded to three digits, and every line gets the same
                // second argument, "001". For example, a total of "3" sends "001", "002" and
                // "003".
                InitGlobalVars.PlcProcess.LineSendCmd((i+1).ToString().PadLeft(3, '0'), "001");
                Thread.Sleep(2500);
                // The popup is updated after the wait, so the number shown is the line that was
                // just commanded.
                Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_LINEPREFIX_CAPTION.ToString() + (i + 1).ToString().PadLeft(3, '0'));
            }
            Form_popup.ShowClose();
        }
        
        /// <summary>
        /// Asks for an IO group, sets that group's output and waits up to about 10 seconds for its
        /// input. The output is cleared whether the input arrived or the wait timed out.
        /// </summary>
        void LocalIOTest()
        {
            // Both bytes start at zero because ref arguments must be definitely assigned.
            // PortConfig.Get overwrites them when it finds the group.
            byte outputByte = 0;
            byte inputByte = 0;
            if (Form_input.ShowDialog("输入IO组", true,POPUP_BUTTONS.NO) != DialogResult.Yes)
               return;
            // The integer check guards the int.Parse on the next line; non-numeric text simply
            // ends the test.
            if (!InitGlobalVars.InitCommonVars.IsInteger(Form_input.ReturnString))
                return;
            // If the group number has no port mapping, the test returns before any output is
            // switched on.
            if (!InitGlobalVars.PortConfig.Get(int.Parse(Form_input.ReturnString), ref outputByte, ref inputByte))
                return;
            SetRemoteOutput(outputByte, true);
            Form_popup.Show("输出IO已输出,等待输入信号...");
            int cnt = 100;
            // Up to 100 checks at 100 ms each. The loop breaks as soon as GetRemoteInput reports
            // the input byte, so a quick response ends the wait early.
            while (cnt-- > 0)
            {
                if (GetRemoteInput(inputByte))
                {
                    break;
                }
                Thread.Sleep(100);
            }
            SetRemoteOutput(outputByte, false);
            // The closing status is passed 0.1 as a second argument, unlike the earlier
            // one-argument Show calls.
            Form_popup.Show("输入信号,关闭输出IO", 0.1);
        }
    }
}
