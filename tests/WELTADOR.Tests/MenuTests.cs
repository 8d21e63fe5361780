using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DataAccess;
using InitGlobalVars;
using Newtonsoft.Json.Linq;
using WELTADOR.Gui;
using Xunit;

namespace WELTADOR.Tests
{
    /// <summary>
    /// The system menu (F20) and the master data and records (F21) jobs, through their screens.
    /// </summary>
    [Collection("database")]
    public class MenuTests
    {
        public MenuTests()
        {
            // the program reads its LANG, Config and MFS folders beside itself: here beside the tests, not the test host
            string home = AppDomain.CurrentDomain.BaseDirectory;
            typeof(LangString).GetField("g_LangFile", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Path.Combine(home, "LANG/MFS2052.lang"));
            typeof(MFSConfig).GetField("ConfigFile", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Path.Combine(home, "Config/MFS.cfg"));
            InitCommonVars.MfsDirectory = Path.Combine(home, "MFS") + "/";
            if (fsys.Load(FSYS_TYPE.ALL).Rows.Count == 0)
            {
                database.CreateDataBase();
                InitCommonVars.InitfsysTable();
            }
            InitCommonVars.g_OnOffLine = "Online";
            user_info.Download("");   // the terminal's users, as the login screen downloads them
        }

        // ---- system menu -------------------------------------------------------------------------------------------

        [Fact]
        public void A_changed_system_setting_is_logged_and_loaded_again_after_a_restart()
        {
            fsys.Set("PrintLabelCount", "1");
            Form_fsys list = new Form_fsys();
            Select(list, Rows(list).FindIndex(r => r["code"].ToString() == "PrintLabelCount"));
            try
            {
                using (new Dialogs().On<Form_fsys_edit>(f => { Edit(f, 3, "3"); f.Button2_Func(); }))
                    list.Button1_Func();

                Assert.Equal("3", fsys.Get("PrintLabelCount"));
                Assert.Contains("PrintLabelCount由1改为3", log_info.GetLast("参数修改").info);
                InitCommonVars.g_PrintLabelCount = "1";
                InitCommonVars.LoadCommonVars();
                Assert.Equal("3", InitCommonVars.g_PrintLabelCount);
            }
            finally
            {
                fsys.Set("PrintLabelCount", "1");
                InitCommonVars.g_PrintLabelCount = "1";
            }
        }

        [Fact]
        public void A_user_added_and_locked_on_the_user_screen_cannot_log_in_and_an_empty_name_is_refused()
        {
            string name = "测试" + DateTime.Now.Ticks % 100000;
            Form_user list = new Form_user();
            int count = list.ViewDataTable.Rows.Count;
            Dialogs refused = new Dialogs().On<Form_user_add>(f => { Edit(f, 0, ""); f.Button2_Func(); f.Close(); });
            using (refused)
                list.Button2_Func();
            Assert.Contains(refused.Seen, s => s.Contains("请输入用户名"));
            Assert.Equal(count, list.ViewDataTable.Rows.Count);

            using (new Dialogs().On<Form_user_add>(f => { Edit(f, 0, name); Edit(f, 3, "999"); f.Button2_Func(); }))
                list.Button2_Func();
            Assert.Equal(count + 1, list.ViewDataTable.Rows.Count);
            Select(list, Rows(list).FindIndex(r => r[0].ToString() == name));
            using (new Dialogs())
                list.Button6_Func();
            Assert.Equal("1", list.ViewDataTable.Rows.Cast<DataRow>().First(r => r[0].ToString() == name)["锁定标志"].ToString());

            Form_login login = new Form_login();
            Field<TextBox>(login, "TextBox1").Text = name;
            Field<TextBox>(login, "TextBox2").Text = "999";
            Call(login, "Login");
            Assert.Equal("该用户已锁定", Field<Label>(login, "LabelInfo").Text);
            user_info.Clear(name);
        }

        [Fact]
        public void A_locked_user_cannot_unlock_the_locked_terminal()
        {
            // 陈静 / 444444, downloaded by the constructor, is locked
            Form_select select = new Form_select("user");
            Field<TextBox>(select, "textUser").Text = "陈静";
            Field<TextBox>(select, "textPassword").Text = "444444";
            Dialogs dialogs = new Dialogs();
            using (dialogs)
                Call(select, "Form_select_KeyUp", select, new KeyEventArgs(Keys.Enter));
            Assert.Contains(dialogs.Seen, s => s.Contains("该用户已锁定"));
            Assert.NotEqual(DialogResult.Yes, select.DialogResult);
        }

        [Fact]
        public void The_log_list_shows_a_new_entry_and_filters_it_by_date()
        {
            log_info.Insert(new LogInfo("测试操作", "以前的记录", "张伟", "张伟") { time = "2020-01-15 10:00:00" }, true);
            Form_log list = new Form_log();
            int count = list.ViewDataTable.Rows.Count;
            using (new Dialogs())
                new Form_user_edit(UserRow("张伟")).Button2_Func();   // a logged action
            Assert.Equal(count + 1, new Form_log().ViewDataTable.Rows.Count);

            using (new Dialogs { Input = "200115-200115" })
                list.Button1_Func();
            Assert.Contains(Rows(list), r => r["内容"].ToString() == "以前的记录");
            Assert.All(Rows(list), r => Assert.Equal(new DateTime(2020, 1, 15), Convert.ToDateTime(r["时间"]).Date));
            log_info.Clear("l_type='测试操作'");
        }

        [Fact]
        public void A_server_IP_saved_on_the_IP_screen_is_the_server_address()
        {
            try
            {
                using (new Dialogs().On<Form_ip_setup>(f => { Edit(f, 2, "127.0.0.2"); f.Button2_Func(); }))
                    new Form_update().Button_Func(1);
                Assert.Equal("127.0.0.2", fsys.Get("ServerIP"));
                Assert.StartsWith("http://127.0.0.2:", database.GetWebServiceUrl());
            }
            finally
            {
                fsys.Set("ServerIP", "127.0.0.1");
            }
        }

        [Fact]
        public void An_invalid_server_IP_is_refused()
        {
            Dialogs dialogs = new Dialogs().On<Form_ip_setup>(f => { Edit(f, 2, "192.168.300.1"); f.Button2_Func(); f.Close(); });
            using (dialogs)
                new Form_update().Button_Func(1);
            Assert.Contains(dialogs.Seen, s => s.Contains(LangString.Get(LANG_ID.FORM_POPUP_NOVALIDIP_CAPTION)));
            Assert.Equal("127.0.0.1", fsys.Get("ServerIP"));
        }

        [Fact]
        public void A_factory_reset_empties_the_tables_and_brings_back_the_default_parameters()
        {
            material_info.Insert(new MaterialInfo { Material_Code = "MR01", Material_Name = "重置前的物料", Box_Weight = "1", Box_Tare = "0" });
            fsys.Set("PrintLabelCount", "5");
            Form_menu menu = new Form_menu();
            using (new Dialogs())
                menu.Button_Func(4);

            DataTable materials = null;
            material_info.Load(ref materials);
            Assert.Empty(materials.Rows);
            Assert.Equal("1", fsys.Get("PrintLabelCount"));
            Assert.Equal("重置数据库到初始状态", log_info.GetLast("重置操作").info);
        }

        [Fact]
        public void After_a_factory_reset_the_storage_locations_are_downloaded()
        {
            using (new Dialogs())
                new Form_menu().Button_Func(4);
            Assert.True(material_inventory_location.Download(""));
            Assert.Contains("A-01-01", material_inventory_location.Load().Cast<string>());
        }

        [Fact]
        public void A_scale_standard_saved_on_the_scale_screen_is_read_back()
        {
            Form_Scale_Cfg cfg = new Form_Scale_Cfg();
            Field<ComboBox>(cfg, "cb_scale").SelectedIndex = 1;
            Field<TextBox>(cfg, "tb_max").Text = "30";
            Field<ComboBox>(cfg, "cb_unit").SelectedIndex = 0;
            Field<ComboBox>(cfg, "cb_digital").SelectedIndex = 7;   // 0.02
            Call(cfg, "Form_Scale_Cfg_KeyUp", cfg, new KeyEventArgs(Keys.F9));

            Form_Scale_Cfg again = new Form_Scale_Cfg();
            Field<ComboBox>(again, "cb_scale").SelectedIndex = 1;
            Assert.Equal("30", Field<TextBox>(again, "tb_max").Text);
            Assert.Equal(7, Field<ComboBox>(again, "cb_digital").SelectedIndex);
        }

        [Fact]
        public void The_printer_test_prints_through_the_gateway()
        {
            string mark = Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(InitCommonVars.MfsDirectory);
            File.WriteAllText(InitCommonVars.MfsDirectory + "OUTPUT.prn", "^XA^FD" + mark + "^FS^XZ");
            InitCommonVars.g_PrintUart = "-1";
            PrintProcess.LoadPrintFile();
            using (new Dialogs())
                new Form_test().Button_Func(1);
            Assert.Equal("prn", (string)Stubs.WaitForLine(Path.Combine(Stubs.DataDirectory, "prints.jsonl"), mark)["template"]);
        }

        // ---- master data and records -------------------------------------------------------------------------------

        [Fact]
        public void Down_on_the_main_screen_soft_keys_shows_their_second_row_whose_summary_key_opens_the_records_menu()
        {
            InitCommonVars.g_MfsType = MFS.FORMULA;
            using (Form_main_v_test main = new Form_main_v_test())
            {
                SoftKeyControl keys = Field<SoftKeyControl>(main, "softKeyControl1");   // focused once a task is chosen
                MethodInfo keyUp = typeof(Control).GetMethod("OnKeyUp", BindingFlags.Instance | BindingFlags.NonPublic);
                keyUp.Invoke(keys, new object[] { new KeyEventArgs(Keys.Down) });
                Assert.Equal(1, keys.CurrentMenuList);
                var opened = new List<Form>();
                using (new Dialogs().On<Form_total>(f => { opened.Add(f); f.Close(); }))
                    keyUp.Invoke(keys, new object[] { new KeyEventArgs(Keys.F9) });   // 汇总, the ninth key of row 2
                Assert.IsType<Form_total>(Assert.Single(opened));
            }
        }

        [Fact]
        public void A_screen_closed_after_a_task_is_chosen_in_the_combo_gives_the_keys_back_to_the_soft_keys()
        {
            InitCommonVars.g_MfsType = MFS.FORMULA;
            Assert.True(task_info.Download(InitCommonVars.g_CurrentIP) > 0, database.ErrorMessage);
            MethodInfo keyUp = typeof(Control).GetMethod("OnKeyUp", BindingFlags.Instance | BindingFlags.NonPublic);
            bool keysBack = false;
            int row = -1;
            using (Form_main_v_test main = new Form_main_v_test())
            {
                SoftKeyControl keys = Field<SoftKeyControl>(main, "softKeyControl1");
                ComboBox combo = Field<ComboBox>(main, "ComboBox1");
                main.Shown += (s, e) =>
                {
                    combo.Focus();
                    combo.Text = (string)combo.Items[0];
                    keyUp.Invoke(combo, new object[] { new KeyEventArgs(Keys.Enter) });     // the task is chosen: the soft keys take the keys
                    keyUp.Invoke(keys, new object[] { new KeyEventArgs(Keys.Down) });
                    using (new Dialogs().On<Form_total>(f => f.Close()))
                        keyUp.Invoke(keys, new object[] { new KeyEventArgs(Keys.F9) });   // 汇总, authorised, then closed
                    for (int i = 0; i < 20; i++, System.Threading.Thread.Sleep(10))
                        Application.DoEvents();
                    keysBack = keys.Focused;
                    keyUp.Invoke(keysBack ? (Control)keys : combo, new object[] { new KeyEventArgs(Keys.Up) });
                    row = keys.CurrentMenuList;
                    main.Close();
                };
                main.ShowDialog();
            }
            Assert.True(keysBack);
            Assert.Equal(0, row);
        }

        [Fact]
        public void A_message_closed_while_a_modal_screen_is_open_over_it_is_gone()
        {
            Form_popup.Show("下载任务单...");
            using (GuiBaseForm screen = new GuiBaseForm())     // the screen's modal loop disables the message
            {
                screen.Shown += (s, e) => { Form_popup.ShowClose(); screen.Close(); };
                screen.ShowDialog();
            }
            Application.DoEvents();
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is Form_popup);
        }

        [Fact]
        public void A_dialog_opened_after_a_message_closes_keeps_the_keys_from_the_screen_below()
        {
            bool screenTookKeys = true;
            using (GuiBaseForm screen = new GuiBaseForm())
            {
                TextBox barcode = new TextBox();
                screen.Controls.Add(barcode);
                screen.Shown += (s, e) =>
                {
                    barcode.Focus();
                    Form_popup.Show("正在打印...");     // as Form_weight saves its last material
                    Form_popup.ShowClose();
                    screen.DialogResult = DialogResult.No;     // the task is done: the screen closes after the dialog
                    Timer answer = new Timer { Interval = 300 };
                    answer.Tick += (t, a) =>
                    {
                        answer.Stop();
                        screenTookKeys = barcode.Focused;
                        Application.OpenForms.OfType<Form_popup>().Single(f => f.Modal).DialogResult = DialogResult.Yes;
                    };
                    answer.Start();
                    Form_popup.ShowDialog("此任务配方已完成", POPUP_BUTTONS.OK);
                    answer.Dispose();
                };
                screen.ShowDialog();
            }
            Assert.False(screenTookKeys);
        }

        [Fact]
        public void Every_F21_list_opens_with_its_rows()
        {
            InitGlobalVars.InitCommonVars.g_MfsType = InitGlobalVars.MFS.FORMULA;
            Form_total total = new Form_total();
            var opened = new List<Form>();
            // the last item (下载更新) first: its downloads of tasks, materials and users fill the lists
            Dialogs dialogs = new Dialogs().On<Form_download>(f => { for (int i = 0; i < 3; i++) f.Button_Func(i); opened.Add(f); f.Close(); })
                .On<Form_view>(f => { opened.Add(f); f.Close(); }).On<Form_func>(f => { opened.Add(f); f.Close(); });
            using (dialogs)
                for (int i = Field<Form_func.menu_struct[]>(total, "MenuData").Length - 1; i >= 0; i--)
                    total.Button_Func(i);
            foreach (Type t in new[] { typeof(Form_task_info), typeof(Form_task_move), typeof(Form_task_restart), typeof(Form_material_info),
                typeof(Form_supplier_info), typeof(Form_bucket_info), typeof(Form_package_info_new), typeof(Form_download) })
                Assert.Contains(opened, f => f.GetType() == t);
            Assert.All(opened.OfType<Form_view>(), f => Assert.NotNull(f.ViewDataTable));
            Assert.Contains(Rows(opened.OfType<Form_task_info>().Single()), r => r["任务单号"].ToString() == "SC20250301-01");
            Assert.Contains(Rows(opened.OfType<Form_task_move>().Single()), r => r["任务单号"].ToString() == "SC20250301-01");
            Assert.Contains(Rows(opened.OfType<Form_material_info>().Single()), r => r["物料编码"].ToString() == "M001" && r["物料名称"].ToString() == "白砂糖");
        }

        [Fact]
        public void A_material_edited_on_its_list_is_saved_and_an_empty_name_is_refused()
        {
            material_info.Clear("ME01");
            material_info.Insert(new MaterialInfo { Material_Code = "ME01", Material_Name = "编辑前", Position_Name = "ME01", Box_Weight = "25", Box_Tare = "0.2" });
            Form_material_info list = new Form_material_info();
            Select(list, Rows(list).FindIndex(r => r["物料编码"].ToString() == "ME01"));

            Dialogs refused = new Dialogs().On<Form_material_edit>(f => { Edit(f, 1, ""); f.Button2_Func(); f.Close(); });
            using (refused)
                list.Button1_Func();
            Assert.Contains(refused.Seen, s => s.Contains(LangString.Get(LANG_ID.FORM_POPUP_MATERIALNAME_NONE)));
            Assert.Equal("编辑前", material_info.Get("ME01").Material_Name);

            using (new Dialogs().On<Form_material_edit>(f => { Edit(f, 1, "编辑后"); Edit(f, 3, "20"); f.Button2_Func(); }))
                list.Button1_Func();
            Assert.Equal("编辑后", material_info.Get("ME01").Material_Name);
            Assert.Equal(20.0, double.Parse(material_info.Get("ME01").Box_Weight));
            Assert.Equal("编辑后", Rows(list).First(r => r["物料编码"].ToString() == "ME01")["物料名称"].ToString());
            material_info.Clear("ME01");
        }

        [Fact]
        public void A_code_looked_up_among_a_task_s_formula_materials_lists_only_them_with_their_formula_line()
        {
            material_info.Clear("M009");
            material_info.Insert(new MaterialInfo { Material_Code = "M009", Material_Name = "不在配方", Position_Name = "M009" });
            Form_task_temp.task_bill = "SC20250301-01";
            Form_processmaterial_info list = new Form_processmaterial_info(true);
            using (new Dialogs { Input = "m00" })
                list.Button5_Func();
            Assert.Equal(new[] { "M001", "M002", "M004" }, Rows(list).Select(r => r["物料编码"].ToString()));

            Select(list, 2);
            list.Button6_Func();
            Assert.Equal("T2025030101-3", list.selectedMaterial.MInfo1);
            Assert.Equal("g", list.selectedMaterial.MInfo2);
            material_info.Clear("M009");
        }

        [Fact]
        public void A_label_reprinted_from_the_stock_records_carries_the_record_s_values()
        {
            string serial = "RP" + DateTime.Now.Ticks;
            material_inventory.Insert(new MaterialInventory { Material_Serial = serial, Weight_Serial = serial, Material_Code = "M003", Net_Weight = "25", Box_Weight = "25",
                Expire = "2026-06-30", Produce_Time = "2025-03-01", Weight_Time = "2025-03-03 08:00:00", Terminal_IP = "127.0.0.1", C_User = "李娜", Remark = "CG20250303-01-1",
                IO_Flag = "0", var_bill = "CG20250303-01", date_bill = "2025-03-03 08:00:00" });
            PrintProcess.Init();                                                            // as the login leaves it
            Form_material_inventory list = new Form_material_inventory(0);
            Select(list, Rows(list).FindIndex(r => r[2].ToString() == serial));
            using (new Dialogs().On<Form_popup>(f => f.DialogResult = DialogResult.No))    // 补打: 单条
                list.Button3_Func();

            JObject label = JObject.Parse((string)Stubs.WaitForLine(Path.Combine(Stubs.DataDirectory, "prints.jsonl"), serial)["data"]);
            Assert.Equal("CG20250303-01-1", (string)label["Remark"]);
            Assert.Equal("127.0.0.1", (string)label["Terminal_IP"]);
            Assert.Equal("李娜", (string)label["C_User"]);
            Assert.Equal("", (string)label["BInfo5"]);
            material_inventory.Clear(serial);
        }

        [Fact]
        public void A_task_line_added_offline_shows_in_the_task_list_and_is_moved_to_another_terminal()
        {
            task_info.Clear("SC20250305-01");
            InitCommonVars.g_OnOffLine = "Offline";
            Form_task_info tasks = new Form_task_info();
            using (new Dialogs().On<Form_taskinfo_add>(f => { Edit(f, 0, "SC20250305-01"); Edit(f, 3, "M001"); Edit(f, 4, "白砂糖"); Edit(f, 5, "8"); f.Button2_Func(); }))
                tasks.Button3_Func();
            InitCommonVars.g_OnOffLine = "Online";
            Assert.Contains(Rows(tasks), r => r["任务单号"].ToString() == "SC20250305-01" && r["物料编码"].ToString() == "M001");

            Form_task_move move = new Form_task_move();
            Select(move, Rows(move).FindIndex(r => r["任务单号"].ToString() == "SC20250305-01"));
            Dialogs dialogs = new Dialogs().On<Form_cb>(f => { Field<ComboBox>(f, "cb_reason").Text = "2号配料秤"; Call(f, "Button1_Click", f, EventArgs.Empty); });
            using (dialogs)
                move.Button2_Func();
            Assert.Contains(dialogs.Seen, s => s.Contains("任务单调动成功"));
            Assert.DoesNotContain(Rows(move), r => r["任务单号"].ToString() == "SC20250305-01");
            Assert.Empty(task_info.Load("SC20250305-01", 0));
        }

        [Fact]
        public void A_restarted_task_has_its_weighings_voided_and_leaves_the_restart_list()
        {
            string task = "RT" + DateTime.Now.Ticks;
            Assert.Equal(AccessResult.SUCCESS, weight_info.Upload(new WeightInfo { weight_serial = "W" + DateTime.Now.Ticks, task_id = task, product_batch = "RB1", material_code = "M001",
                material_weight = "1", material_tare = "0", unit = "1", product_qry = "0", w_user = "张伟", weight_time = InitCommonVars.GetCurrentTime() }));
            process_info.Insert("P" + task, task, "P001", "复合调味粉", "RB1", 1, 1);
            Form_task_restart list = new Form_task_restart();
            Select(list, Rows(list).FindIndex(r => r[0].ToString() == task));
            using (new Dialogs())
                list.Button2_Func();

            DataTable table = null;
            process_info.Load_task_restart(ref table);
            Assert.DoesNotContain(table.Rows.Cast<DataRow>(), r => r[0].ToString() == task);
            Assert.Contains(task, log_info.GetLast("任务重做").info);
            Assert.Empty(database.Query("id_qry=weight_info_by_task_batch&var_task=" + task + "&var_batch=RB1"));
        }

        [Fact]
        public void A_printed_package_is_listed_in_the_package_records_and_uploaded()
        {
            PrintProcess.Init();
            InitCommonVars.g_Select_User = "张伟";
            using (new Dialogs())
                new Form_package_print().Button2_Func();   // 打印
            Form_package_info_new list = new Form_package_info_new();
            DataRow row = Rows(list).First(r => r["产品代码"].ToString() == "P001" && r["上传"].ToString() == "N");
            Assert.Equal("20250301A", row["产品批号"].ToString());
            Assert.Equal("张伟", row["操作人员"].ToString());
            using (new Dialogs())
                list.Button4_Func();                       // 上传
            Assert.Equal("Y", pr041s.get(row[0].ToString()).pr041_flag_upload);
        }

        // ---- helpers -----------------------------------------------------------------------------------------------

        static List<DataRow> Rows(Form_view view) => view.ViewDataTable.Rows.Cast<DataRow>().ToList();

        static DataRow UserRow(string name)
        {
            DataTable table = null;
            user_info.Load(ref table);
            return table.Rows.Cast<DataRow>().First(r => r[0].ToString() == name);
        }

        /// <summary>Selects a row of a list screen as a touch on it does.</summary>
        static void Select(Form_view view, int row)
        {
            Assert.True(row >= 0, "row not in the list");
            Call(view, "SelectRow", row);
        }

        /// <summary>Types a value into the i-th input box of an edit screen.</summary>
        static void Edit(Form_edit form, int i, string value) => Field<List<TextBox>>(form, "EditBoxes", typeof(Form_edit))[i].Text = value;

        static T Field<T>(object o, string name, Type type = null) =>
            (T)(type ?? o.GetType()).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

        static object Call(object o, string name, params object[] args)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
                if (m != null)
                    return m.Invoke(o, args);
            }
            throw new MissingMethodException(o.GetType().Name, name);
        }

        /// <summary>
        /// Answers the modal dialogs that open while it lives: a registered screen gets its action, a popup is confirmed (its
        /// text kept in Seen), an authorisation is granted, an input gets Input.
        /// </summary>
        sealed class Dialogs : IDisposable
        {
            readonly Timer timer = new Timer { Interval = 100 };
            readonly List<Form> answered = new List<Form>();
            readonly List<KeyValuePair<Type, Action<Form>>> actions = new List<KeyValuePair<Type, Action<Form>>>();
            public readonly List<string> Seen = new List<string>();
            public string Input = "";

            public Dialogs()
            {
                timer.Tick += (sender, e) => Answer();
                timer.Start();
            }

            public Dialogs On<T>(Action<T> action) where T : Form
            {
                actions.Add(new KeyValuePair<Type, Action<Form>>(typeof(T), f => action((T)f)));
                return this;
            }

            void Answer()
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (!f.Visible || !f.Modal || answered.Contains(f))
                        continue;
                    answered.Add(f);
                    Action<Form> action = actions.Where(a => a.Key.IsInstanceOfType(f)).Select(a => a.Value).FirstOrDefault();
                    if (action != null)
                        f.BeginInvoke(action, f);
                    else if (f is Form_popup)
                    {
                        Seen.Add(string.Join(" ", Texts(f)));
                        f.DialogResult = DialogResult.Yes;
                    }
                    else if (f is Form_select)
                        f.DialogResult = DialogResult.Yes;
                    else if (f is Form_input)
                    {
                        Controls(f).OfType<TextBox>().First().Text = Input;
                        Call(f, "InputOK");
                    }
                }
            }

            static IEnumerable<Control> Controls(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Controls(x)));

            static IEnumerable<string> Texts(Form f) => Controls(f).OfType<Label>().Select(l => l.Text);

            public void Dispose()
            {
                timer.Stop();
                timer.Dispose();
            }
        }
    }
}
