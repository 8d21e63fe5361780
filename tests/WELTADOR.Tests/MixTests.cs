/*
 * Exercises the feeding check on a feeding terminal, and also a mix-mode start, a transfer
 * terminal and a label reprint. As in the line tests, a timer answers every modal popup with Yes
 * and records its text, and input reaches the forms by reflection through private fields and
 * methods. StartFeeding selects the batch through the main screen's private selection methods and
 * only then opens the check form. Tests that change global settings (match mode, complete-match
 * flag, MFS type, config file) restore them in finally or in Dispose. Dispose releases the batch
 * and clears its process record, so the next test can take the batch again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DataAccess;
using InitGlobalVars;
using WELTADOR.Gui;
using Xunit;

namespace WELTADOR.Tests
{
    /// <summary>
    /// Feeding check on a feeding terminal (T002) of the stand-in's task SC20250301-01, batch 20250301A:
    /// bags W20250301001 (M001, 10.02 kg + 0.5 kg tare) and W20250301002 (M002) in container TB0001 are fed in step 1,
    /// W20250301004 (M004, 350.6 g) in step 2.
    /// </summary>
    [Collection("database")]
    public class MixTests : IDisposable
    {
        /// <summary>
        /// The bill StartFeeding selects and Dispose releases.
        /// </summary>
        const string Task = "SC20250301-01";
        readonly List<string> popups = new List<string>();
        readonly System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 200 };
        /// <summary>
        /// Read before the constructor sets T002, so Dispose can restore it.
        /// </summary>
        readonly string terminal = database.TerminalCode;
        Form_main_v_test main;

        public MixTests()
        {
            database.CreateDataBase();
            InitCommonVars.g_MfsType = MFS.MIX;
            InitCommonVars.g_Select_User = "张伟";
            InitCommonVars.g_Select_Check_User = "王强";
            database.TerminalCode = "T002";
            // modal popups answered with their first button, their texts kept
            answer.Tick += (s, e) =>
            {
                // Copied with ToList because answering a popup closes it while the loop runs.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f is Form_popup && f.Modal)
                    {
                        // Only the controls inside the popup's top-level containers give text.
                        popups.Add(string.Join("|", f.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).Select(c => c.Text)));
                        f.DialogResult = DialogResult.Yes;
                    }
            };
            answer.Start();
        }

        public void Dispose()
        {
            answer.Stop();
            weight_info_m.Cancel(Task, "0");        // the terminal gives the batch back
            // A process record exists only if a test went far enough to create one; Get returns
            // null otherwise, and nothing is cleared.
            ProcessInfo p = process_info.Get(Task, "0");
            if (p != null) process_info.Clear(p.process_id);
            if (main != null) main.Dispose();
            database.TerminalCode = terminal;
            // Reset here because one test sets it to "1" before StartFeeding, and the mode the
            // others expect depends on it.
            InitCommonVars.g_CompleteMatch = "0";
        }

        /// <summary>The task batch downloaded and selected on the main screen, as F13 and the task list do.</summary>
        Form_check StartFeeding()
        {
            main = new Form_main_v_test();
            // Both selection methods are private and are found by name; a wrong name gives null,
            // and the Invoke calls would then throw.
            MethodInfo byName = typeof(Form_main_v_test).GetMethod("MixTaskSelectByName", BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo select = typeof(Form_main_v_test).GetMethod("MixTaskSelect", BindingFlags.NonPublic | BindingFlags.Instance);
            // MixTaskSelectByName returns whether the task was found; the test stops here if it
            // was not.
            Assert.True((bool)byName.Invoke(main, new object[] { Task, "" }));
            // The selection is passed as the task followed by "@1".
            select.Invoke(main, new object[] { Task + "@1" });
            // Opened after the selection. The tests then read g_CurrentMixMode: FORMULA_FULL by
            // default, FORMULA_PHASE when g_CompleteMatch is "1".
            Form_check check = new Form_check();
            check.Show();
            Application.DoEvents();
            return check;
        }

        static void Scale(double kg)
        {
            IND880.Advance.APIClient.APIClient client = new IND880.Advance.APIClient.APIClient("127.0.0.1", 19002);
            client.ConnectToServer("");
            // Sets the simulated load of scale 1 in kg on the local terminal; the pause lets the
            // form see the new weight.
            client.Terminal.Scale(1).SimulatedLoad = kg;
            Thread.Sleep(600);
        }

        static void Scan(Form_check check, string serial)
        {
            TextBox box = (TextBox)typeof(Form_check).GetField("TextBox1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(check);
            box.Text = serial;
            box.Focus();
            Application.DoEvents();
            // Return is raised on the form through OnKeyUp after the serial is in TextBox1 and the
            // box has focus.
            typeof(Control).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(check, new object[] { new KeyEventArgs(Keys.Return) });
            Application.DoEvents();
        }

        static MixProcess Mix(Form_check check)
        {
            // The form's private process object, which holds the counts of checked and unchecked
            // bags.
            return (MixProcess)typeof(Form_check).GetField("g_MixProcess", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(check);
        }

        [Fact]
        public void A_bag_checked_on_the_scale_is_refused_over_its_tolerance_and_taken_within_it()
        {
            Form_check check = StartFeeding();
            // With g_CompleteMatch at "0", all bags are checked before feeding.
            Assert.Equal(CHECK_MODE.FORMULA_FULL, InitCommonVars.g_CurrentMixMode);
            InitCommonVars.g_WeightMatchMode = "1";     // gross weight of each bag checked, 2 %
            InitCommonVars.g_WeightMatchError = "2";
            try
            {
                // Expected gross is 10.02 + 0.5 = 10.52 kg. A load of 11.5 kg is about 9.3 % over
                // that, well past 2 %, so the bag is refused and nothing is counted.
                Scale(11.5);
                Scan(check, "W20250301001");
                Assert.Contains(popups, p => p.Contains(LangString.Get(LANG_ID.FORM_POPUP_OVERTARGET_CAPTION)));
                Assert.Equal(0, Mix(check).GetCheckedTotal());

                // The exact gross of 10.52 kg lies within tolerance, so the bag is taken.
                Scale(10.52);
                Scan(check, "W20250301001");
                Assert.Equal(2, Mix(check).GetCheckedTotal());   // with W20250301002 in the same container
                // The one unchecked bag is W20250301004, which belongs to step 2.
                Assert.Equal(1, Mix(check).GetUncheckTotal());
            }
            finally
            {
                // Restored in finally, so a failed assertion does not carry the 2 % check into
                // later tests.
                InitCommonVars.g_WeightMatchMode = "0";
                InitCommonVars.g_WeightMatchError = "";
                check.Close();
            }
        }

        /// <summary>M004 of the batch (350 g, minus 2 g) weighed at 350.6 g: the batch's weighing is over.</summary>
        [Fact]
        public void A_batch_whose_gram_material_is_weighed_to_its_target_has_its_weighing_over()
        {
            // Target 350 with a negative error of 2 in unit "0" (grams): a weight of at least 348
            // counts. 350.6 meets this, and no positive limit is set.
            TaskInfo task = new TaskInfo() { id_num = "3", material_code = "M004", MTFTaskMaterialEid = "4", material_weight = "350", material_error_neg = "2", unit = "0", weigh_mode = "0", BagQty = "1" };
            WeightInfo weight = new WeightInfo() { id_num = "3", material_code = "M004", MTFTaskMaterialEid = "4", material_weight = "350.6", unit = "0", BagQty = "1" };
            // The lists given to the constructor stay empty because CheckWeighEnd takes the task
            // and weight lists as its own arguments.
            MixProcess mix = new MixProcess(new System.Collections.ArrayList(), new System.Collections.ArrayList());

            Assert.True(mix.CheckWeighEnd(new System.Collections.ArrayList { task }, new System.Collections.ArrayList { weight }));
        }

        [Fact]
        public void A_bag_of_a_later_step_fed_first_is_refused_and_not_recorded()
        {
            InitCommonVars.g_CompleteMatch = "1";       // fed without checking all bags first
            Form_check check = StartFeeding();
            // The complete-match flag switches the check to phase mode, where bags are fed step by
            // step.
            Assert.Equal(CHECK_MODE.FORMULA_PHASE, InitCommonVars.g_CurrentMixMode);
            try
            {
                // W20250301004 is a step-2 bag scanned while step 1 is open.
                Scan(check, "W20250301004");
                Assert.Contains(popups, p => p.Contains(LangString.Get(LANG_ID.FORM_POPUP_MIXORDER_ERROR)));
                Assert.Equal(0, Mix(check).GetCheckedTotal());
                // No check record exists for the current process and task, so the refused bag left
                // nothing behind.
                Assert.Empty(check_info.Load(InitCommonVars.g_ProcessId, Task));
            }
            finally
            {
                check.Close();
            }
        }

        /// <summary>信息 and 称量 are on the second row of the check's soft keys, whose Up/Down show the process: Right on the bar shows that row and F1 is 信息.</summary>
        [Fact]
        public void The_second_soft_key_row_of_the_feeding_check_is_reached_from_the_bar()
        {
            Form_check check = StartFeeding();
            // The private soft-key bar; keys are sent to the bar itself, not to the form.
            SoftKeyControl bar = (SoftKeyControl)typeof(Form_check).GetField("softKeyControl1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(check);
            List<Form> opened = new List<Form>();
            System.Windows.Forms.Timer close = new System.Windows.Forms.Timer { Interval = 100 };
            // Any progress or info form opened as a modal dialog is recorded and closed at once,
            // so the key call that opened it returns.
            close.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && (f is Form_mix_progress || f is Form_info)).ToList())
                {
                    opened.Add(f);
                    f.Close();
                }
            };
            close.Start();
            try
            {
                Key(bar, Keys.Right);
                // Right moves the bar to its second row, index 1.
                Assert.Equal(1, bar.CurrentMenuList);
                Key(bar, Keys.F1);
                // F1 on that row opens exactly one form, a Form_mix_progress.
                Assert.IsType<Form_mix_progress>(Assert.Single(opened));
                Key(bar, Keys.Down);
                // After Down, the most recent form opened is a Form_info.
                Assert.IsType<Form_info>(opened.Last());
            }
            finally
            {
                close.Stop();
                check.Close();
            }
        }

        static object Call(object o, string name, params object[] args)
        {
            // Runs a private instance method found by name with the given arguments and returns
            // its result boxed.
            return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }

        static void Key(Control control, Keys key)
        {
            // Works on any control, not only forms, because OnKeyUp is declared on Control.
            typeof(Control).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new KeyEventArgs(key) });
            Application.DoEvents();
        }

        /// <summary>
        /// Mix mode (选择), 下载 and the batch picked, 开始, with no F13 before: MixStart opens Form_mix on batch 20250302A of HL20250302-01,
        /// the only batch offered (the SC tasks read as supplement bills), with its bags; a bag fed there is weighed full and emptied and its
        /// check record reaches the server.
        /// </summary>
        [Fact]
        public void Mix_mode_start_feeds_the_picked_batch_and_uploads_its_check_records()
        {
            // The line test's bill, which this terminal is expected to offer in mix mode.
            const string Bill = "HL20250302-01";
            main = new Form_main_v_test();
            main.Show();
            // Ticks while F9 and F4 run their modal loops, and works the selection list and the
            // feeding screen those keys open.
            System.Windows.Forms.Timer drive = new System.Windows.Forms.Timer { Interval = 300 };
            drive.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    if (f is Form_mix_task_select)
                    {
                        DataTable rows = ((Form_view)f).ViewDataTable;
                        // Every row offered belongs to Bill; that is the test's proof that it is
                        // the only bill offered.
                        Assert.All(rows.Rows.Cast<DataRow>(), r => Assert.Equal(Bill, r["任务单据号"]));
                        // The row index is found with a DataTable filter on the bill column, then
                        // selected through the private SelectRow before Button3_Func confirms.
                        typeof(Form_view).GetMethod("SelectRow", BindingFlags.NonPublic | BindingFlags.Instance)
                            .Invoke(f, new object[] { rows.Rows.IndexOf(rows.Select("[任务单据号] = '" + Bill + "'")[0]) });
                        ((Form_mix_task_select)f).Button3_Func();
                    }
                    else if (f is Form_mix)
                    {
                        // Stopped as soon as Form_mix is seen, so the feeding is posted only once.
                        drive.Stop();
                        f.BeginInvoke(new Action(() =>
                        {
                            // The field is read through Form_mix_process, so the form's type must
                            // be Form_mix_process or derive from it, or GetValue throws.
                            TextBox box = (TextBox)typeof(Form_mix_process).GetField("TextBox1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                            // One bag, weighed twice: full at 20.52 kg, then with 0.5 kg left,
                            // with the scale emptied before each scan.
                            foreach (double kg in new[] { 20.52, 0.5 })
                            {
                                Scale(0);
                                box.Text = "W20250302001";
                                box.Focus();
                                Key(f, Keys.Return);
                                Scale(kg);
                                Key(f, Keys.F9);
                            }
                            Key(f, Keys.F1);
                        }));
                    }
            };
            try
            {
                // F2 switches to mix mode. The timer is started before F9 and F4 because both open
                // modal forms that only the timer can work.
                Key(main, Keys.F2);
                drive.Start();
                Key(main, Keys.F9);
                Key(main, Keys.F4);
                Assert.Contains(popups, p => p.Contains("当前物料称量完毕"));
                // The bag's weighing record reaches the server with status "1".
                Assert.Contains(database.Query("id_qry=mix_weight_qry&var_task=" + Bill + "&product_qry=0"),
                    w => w["w01_var_serial"].ToString() == "W20250302001" && w["w01_status"].ToString() == "1");
            }
            finally
            {
                drive.Stop();
                // Released in finally because this bill is not the one Dispose releases.
                weight_info_m.Cancel(Bill, "0");
            }
        }

        /// <summary>
        /// A transfer terminal, whose 开始 opens Form_check (FormMix), takes the fed batch 20250301C of SC20250301-02 with F13, picks it in mix mode
        /// by a bag serial in the top box and checks its two bags from 开始: their check records are kept for 投料信息.
        /// </summary>
        [Fact]
        public void A_turn_terminal_checks_a_taken_batch_from_start_and_keeps_its_check_records()
        {
            const string Turn = "SC20250301-02";
            // The transfer terminal type; Dispose does not restore it, and other tests set what
            // they need.
            InitCommonVars.g_MfsType = MFS.TURN;
            // The private static config path is swapped for a temporary file that names Form_check
            // as FormMix, and it is swapped back in finally.
            FieldInfo config = typeof(MFSConfig).GetField("ConfigFile", BindingFlags.NonPublic | BindingFlags.Static);
            object shipped = config.GetValue(null);
            string cfg = Path.GetTempFileName();
            File.WriteAllText(cfg, "FormMix=WELTADOR.Gui.Form_check\r\n");
            config.SetValue(null, cfg);
            main = new Form_main_v_test();
            main.Show();
            System.Windows.Forms.Timer drive = new System.Windows.Forms.Timer { Interval = 300 };
            bool started = false;
            drive.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    if (f is Form_input)                                         // the tank the mixed material goes to
                    {
                        // The tank code goes into the first text box inside the input form's
                        // containers, and InputOK confirms it.
                        f.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).OfType<TextBox>().First().Text = "G02";
                        Call(f, "InputOK");
                    }
                    else if (f is Form_check && !started)
                    {
                        started = true;
                        f.BeginInvoke(new Action(() =>
                        {
                            foreach (string bag in new[] { "W20250301005", "W20250301006", "W20250301005", "W20250301006" })   // checked, then mixed
                                Scan((Form_check)f, bag);
                            // Closed here only if the scans did not already close it.
                            if (!f.IsDisposed) f.Close();
                        }));
                    }
            };
            try
            {
                // Transfer tasks are selected by a different private method, then picked like
                // feeding tasks.
                Assert.True((bool)Call(main, "TurnTaskSelectByName", Turn, ""));
                Call(main, "MixTaskSelect", Turn + "@1");
                Key(main, Keys.F2);                                                 // mix mode
                // The bag serial goes into the main screen's top box, and Return picks the batch
                // by that serial.
                TextBox top = (TextBox)typeof(Form_main_v_test).GetField("TextBox3", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main);
                top.Text = "W20250301005";
                top.Focus();
                Key(main, Keys.Return);
                drive.Start();
                Key(main, Keys.F4);                                                 // 开始
                // The distinct material codes of the bill's check records, sorted, must be exactly
                // M001 and M005.
                Assert.Equal(new[] { "M001", "M005" }, check_info.Load("task_id = '" + Turn + "'").Cast<CheckInfo>().Select(c => c.material_code).Distinct().OrderBy(c => c));
            }
            finally
            {
                drive.Stop();
                config.SetValue(null, shipped);
                File.Delete(cfg);
                weight_info_m.Cancel(Turn, "0");
                ProcessInfo p = process_info.Get(Turn, "0");
                if (p != null) process_info.Clear(p.process_id);
            }
        }

        [Fact]
        public void A_check_record_reprinted_from_its_list_carries_its_material_and_weight()
        {
            InitCommonVars.MfsDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MFS") + "/";   // the shipped templates
            PrintProcess.LoadPrintFile();
            InitCommonVars.g_MfsType = MFS.TURN;        // the turnover terminal reprints the task's batch card
            CheckInfo ci = new CheckInfo();
            // Index 0 of the record's info array is left as it is; every other slot is set to "0"
            // before the named fields are filled in.
            for (int i = 1; i < ci.info.Length; i++)
                ci.info[i] = "0";
            ci.task_id = Task;
            ci.material_code = "M001";
            // A fresh GUID makes the printed line unique, so WaitForLine finds this print and no
            // earlier one.
            ci.material_batch = Guid.NewGuid().ToString("N");
            ci.material_weight = "10.02";
            ci.unit = "1";              // kg
            ci.used_scale = "1";
            ci.check_time = InitCommonVars.GetCurrentTime();
            Assert.True(check_info.Insert(ci));

            // Button3_Func of the check-record list does the reprint.
            new Form_check_info().Button3_Func();
            // WaitForLine waits for a line containing the batch in the print log, and its "data"
            // field holds the label text.
            string label = Stubs.WaitForLine(Path.Combine(Stubs.DataDirectory, "prints.jsonl"), ci.material_batch)["data"].ToString();
            Assert.Contains("M001", label);
            Assert.Contains("10.02 kg", label);
        }
    }
}
