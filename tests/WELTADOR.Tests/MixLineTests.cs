/*
 * Drives the mixing-process screen through a whole three-step batch and two refused cases, using
 * key presses and barcode scans pushed into the forms by reflection and loads set on the simulated
 * scale. A WinForms timer started in the constructor answers every modal popup with Yes and
 * records its texts. The same timer fills each modal process form with the next queued value set,
 * so a test must enqueue values before the key that opens that form. Each test starts with Open,
 * which scans a bag on the main screen to select the batch. Dispose releases the terminal's hold
 * on the batch and restores the terminal code whether the test passed or failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DataAccess;
using InitGlobalVars;
using Newtonsoft.Json.Linq;
using WELTADOR.Gui;
using Xunit;

namespace WELTADOR.Tests
{
    /// <summary>
    /// Mixing process line on the line's terminal T004 with the stand-in's task HL20250302-01, batch 20250302A:
    /// step 1 feeds W20250302001 (白砂糖 20.02 kg) and W20250302002 (食用盐 4.01 kg), step 2 W20250302003 (柠檬酸 0.6 kg) at
    /// 12-18 min, 55-65 ℃, 80-100 rpm, step 3 cools it (15-30 min, 25-35 ℃, pH 3.5-4.2, conductivity 1200-1800).
    /// </summary>
    [Collection("database")]
    public class MixLineTests : IDisposable
    {
        /// <summary>
        /// The bill and batch every test opens; Dispose also releases the batch by this bill.
        /// </summary>
        const string Bill = "HL20250302-01", Batch = "20250302A";
        /// <summary>
        /// One entry per popup seen, made of its inner controls' texts joined with "|"; the tests
        /// match substrings in these entries.
        /// </summary>
        readonly List<string> popups = new List<string>();
        /// <summary>
        /// One value array per process form the test expects, taken in FIFO order; Dequeue throws
        /// if a process form opens while the queue is empty.
        /// </summary>
        readonly Queue<string[]> processValues = new Queue<string[]>();
        /// <summary>
        /// A Forms timer ticks on the UI thread whenever messages are pumped, by DoEvents or by a
        /// modal loop, so it can answer dialogs that the synchronous key calls below open and wait
        /// on.
        /// </summary>
        readonly System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 200 };
        /// <summary>
        /// Read before the constructor overwrites the terminal code, so Dispose can put it back.
        /// </summary>
        readonly string terminal = database.TerminalCode;
        /// <summary>
        /// Set by Open; it stays null if a test fails before Open, hence the null check in Dispose.
        /// </summary>
        Form_main_mix main;

        public MixLineTests()
        {
            database.CreateDataBase();
            InitCommonVars.g_MfsType = MFS.MIX;
            InitCommonVars.g_Select_User = "张伟";
            InitCommonVars.g_Select_Check_User = "王强";
            // The line's own terminal; the feeding tests use a different code.
            database.TerminalCode = "T004";
            // modal popups answered with their first button, their texts kept; a step's process (Form_process) filled in, saved, finished
            HashSet<Form> filled = new HashSet<Form>();
            answer.Tick += (s, e) =>
            {
                // Copied with ToList because answering a popup closes it and changes OpenForms
                // while the loop runs.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f is Form_popup && f.Modal)
                    {
                        // Only the form's grandchildren are read, that is the controls inside its
                        // top-level containers; the top-level controls' own texts are left out.
                        popups.Add(string.Join("|", f.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).Select(c => c.Text)));
                        // Setting DialogResult on a modal form closes it and makes ShowDialog
                        // return Yes.
                        f.DialogResult = DialogResult.Yes;
                    }
                    else if (f is Form_process && f.Modal && filled.Add(f))
                    {
                        string[] values = processValues.Dequeue();
                        // Posted with BeginInvoke, so the filling runs from the process form's own
                        // modal loop after the tick has returned.
                        f.BeginInvoke(new Action(() =>
                        {
                            Control panel = f.Controls["panel1"];
                            // Values go into boxes named tb0, tb1, … in queue order; for example
                            // {"15","60","90"} puts 15 into tb0, 60 into tb1 and 90 into tb2.
                            for (int i = 0; i < values.Length; i++)
                                panel.Controls["tb" + i].Text = values[i];
                            Key(f, Keys.F2);
                            Key(f, Keys.F3);
                        }));
                    }
            };
            answer.Start();
        }

        public void Dispose()
        {
            answer.Stop();
            // Dispose runs after every test, so a batch a failed test left taken can still be
            // selected by the next test.
            weight_info_m.Cancel(Bill, "0");        // the terminal gives the batch back
            if (main != null) main.Dispose();
            database.TerminalCode = terminal;
        }

        static T Field<T>(object form, string name)
        {
            // GetField returns null for an unknown name, so a wrong field name ends in a
            // NullReferenceException here.
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        static void Key(Form form, Keys key)
        {
            // Calling the protected OnKeyUp raises the form's KeyUp handlers as a released key
            // would, without real input; DoEvents then pumps waiting messages, including timer
            // ticks that answer dialogs.
            typeof(Control).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { new KeyEventArgs(key) });
            Application.DoEvents();
        }

        static void Scan(Form form, string box, string serial)
        {
            TextBox text = Field<TextBox>(form, box);
            // Imitates a scanner: the serial is put into the named box, the box gets focus, and
            // Return is raised on the form.
            text.Text = serial;
            text.Focus();
            Application.DoEvents();
            Key(form, Keys.Return);
        }

        static void Scale(double kg)
        {
            // Each call opens a new client to the local simulated terminal and sets the simulated
            // load of scale 1 in kg.
            IND880.Advance.APIClient.APIClient client = new IND880.Advance.APIClient.APIClient("127.0.0.1", 19002);
            client.ConnectToServer("");
            client.Terminal.Scale(1).SimulatedLoad = kg;
            // The pause lets the new weight reach the form's reading before the next key is
            // pressed.
            Thread.Sleep(600);
        }

        /// <summary>The bag scanned on the main screen selects its task batch; F4's screen opened on it.</summary>
        Form_mix_process Open()
        {
            // Kept in a field so Dispose can dispose it and the reset test can press F3 on it.
            main = new Form_main_mix();
            main.Show();
            Scan(main, "TextBox3", "W20250302001");
            // After the scan, Label9 should show the bill and Label8 the batch of the bag's task.
            Assert.Equal(Bill, Field<Label>(main, "Label9").Text);
            Assert.Equal(Batch, Field<Label>(main, "Label8").Text);
            Form_mix_process mix = new Form_mix_process(Bill, Batch);
            mix.Show();
            Application.DoEvents();
            return mix;
        }

        /// <summary>A bag fed: scanned on the empty scale and weighed full, poured, scanned again and weighed with what is left.</summary>
        static void Feed(Form_mix_process mix, string serial, double full, double left)
        {
            // The scale is emptied before every scan and loaded before every F9. The poured amount
            // is full minus left: 20.52 − 0.5 = 20.02 kg, 4.31 − 0.3 = 4.01 kg and 0.7 − 0.1 = 0.6
            // kg, which are the targets of the three materials.
            Scale(0);
            Scan(mix, "TextBox1", serial);
            Scale(full);
            Key(mix, Keys.F9);
            Scale(0);
            Scan(mix, "TextBox1", serial);
            Scale(left);
            Key(mix, Keys.F9);
        }

        static string Step(Form_mix_process mix)
        {
            // Label3 shows the step as "步骤:n/3".
            return Field<Label>(mix, "Label3").Text;
        }

        static int OpenBatchesOnServer()
        {
            // Number of rows the server returns for the mix task query on G03; a count above zero
            // means the batch is open.
            return database.Query("id_qry=mix_task_info_qry&canCode=G03").Count;
        }

        [Fact]
        public void The_process_runs_step_by_step_is_uploaded_finished_and_a_reset_starts_it_again()
        {
            // Precondition: the batch must be open before the run, or the final zero would prove
            // nothing.
            Assert.True(OpenBatchesOnServer() > 0);
            Form_mix_process mix = Open();
            Assert.Equal("步骤:1/3", Step(mix));
            // F2 starts the step; every start shows a "当前步骤开始" popup, and these are counted at the
            // end.
            Key(mix, Keys.F2);
            Feed(mix, "W20250302001", 20.52, 0.5);
            Feed(mix, "W20250302002", 4.31, 0.3);
            Assert.Equal("步骤:1/3", Step(mix));            // both fed: 下一个 ends the step
            Key(mix, Keys.F3);
            Assert.Equal("步骤:2/3", Step(mix));

            Key(mix, Keys.F2);
            Feed(mix, "W20250302003", 0.7, 0.1);
            // Enqueued before F4 because the timer fills the process form inside F4's modal loop.
            processValues.Enqueue(new[] { "15", "60", "90" });
            Key(mix, Keys.F4);                              // duration, temperature and speed inside their windows
            // The process entry of M003 stores its recorded parameters as a JSON array whose items
            // have label, range and actualValue.
            JArray recorded = JArray.Parse(InitCommonVars.g_cur_process_list.Single(p => p.pr011_id_item == "M003").pr012_var_custom);
            Assert.Equal(new[] { "时长(min) 12-18 15", "温度(℃) 55-65 60", "转速(rpm) 80-100 90" },
                recorded.Select(v => v["label"] + " " + v["range"] + " " + v["actualValue"]));
            Key(mix, Keys.F3);
            Assert.Equal("步骤:3/3", Step(mix));

            Key(mix, Keys.F2);
            // Step 3 has four boxes, tb0 to tb3.
            processValues.Enqueue(new[] { "20", "30", "3.9", "1500" });
            Key(mix, Keys.F4);
            Key(mix, Keys.F3);
            // Finishing the last step closes the screen.
            Assert.True(mix.IsDisposed);
            // One step-start popup per step and one weighing-done popup per material: three of
            // each.
            Assert.Equal(3, popups.Count(p => p.Contains("当前步骤开始")));
            Assert.Equal(3, popups.Count(p => p.Contains("当前物料称量完毕")));
            Assert.Contains(popups, p => p.Contains("当前投料任务单已完成"));
            // Once the batch is finished, the server no longer lists it as open.
            Assert.Equal(0, OpenBatchesOnServer());

            Key(main, Keys.F3);                             // 重置: the batch is open again and its process starts anew
            Assert.True(OpenBatchesOnServer() > 0);
            // The batch has to be selected again on the main screen before its process screen is
            // opened a second time.
            Scan(main, "TextBox3", "W20250302001");
            mix = new Form_mix_process(Bill, Batch);
            mix.Show();
            Application.DoEvents();
            Assert.Equal("步骤:1/3", Step(mix));
            // After the reset the process starts again at the first material.
            Assert.Equal("当前物料:M001", Field<Label>(mix, "Label4").Text);
            mix.Close();
        }

        [Fact]
        public void A_material_of_the_next_step_is_refused_before_this_step_ends_and_the_step_stays()
        {
            Form_mix_process mix = Open();
            Scale(0);
            // W20250302003 belongs to step 2, so scanning it in step 1 is refused.
            Scan(mix, "TextBox1", "W20250302003");
            Assert.Contains(popups, p => p.Contains("当前步骤无该物料投料工艺信息"));
            // F9 with no accepted scan is refused as well.
            Key(mix, Keys.F9);
            Assert.Contains(popups, p => p.Contains("未扫码获取物料信息，不能称量"));
            // F3 does not move on while the step's materials are not done.
            Key(mix, Keys.F3);
            Assert.Equal("步骤:1/3", Step(mix));
            // This field holds a bag's first weighing (see the short-pour test); staying empty
            // shows that nothing was recorded for M003.
            Assert.Equal("", InitCommonVars.g_cur_process_list.Single(p => p.pr011_id_item == "M003").pr012_var_min_dura);
            mix.Close();
        }

        [Fact]
        public void A_bag_poured_short_is_refused_and_its_second_weighing_cleared()
        {
            Form_mix_process mix = Open();
            // 20.52 − 1.5 = 19.02 kg poured against a 20.02 kg target, which the screen refuses as
            // too large a deviation.
            Feed(mix, "W20250302001", 20.52, 1.5);
            Assert.Contains(popups, p => p.Contains("当前物料偏差大"));
            // Read again from the database: the first weighing (20.52) is kept, the second is
            // emptied, and the material is not marked complete.
            MixProces sugar = mix_process.GetProcessByTaskNo(Bill, Batch, Bill).Single(p => p.pr011_id_item == "M001");
            Assert.Equal("20.52", sugar.pr012_var_min_dura);
            Assert.Equal("", sugar.pr012_var_max_dura);
            Assert.NotEqual("Y", sugar.pr012_flag_mix_comp);
            mix.Close();
        }
    }
}
