using System;
using System.Collections;
using System.Drawing;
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
    /// Formula weighing on Form_weight: task SC20250305-01 of the MES stand-in (M001 12.5±0.1 kg, then M002),
    /// weighed on the test scale with the bag M001-20250105-003 that the seed has issued.
    /// </summary>
    [Collection("database")]
    public class WeighingTests
    {
        const string TaskId = "SC20250305-01";
        const string M001Bag = "M001,20250105,M001-20250105-003";

        [Fact]
        public void A_material_weighed_within_tolerance_is_saved_uploaded_and_labelled()
        {
            OnUiThread(() => StartWeighing(form =>
            {
                Scan(form, M001Bag);
                Key(form, Keys.F8);
                PutOnScale("12.50", "0.5");
                Pump(() => Control<Label>(form, "Label21").BackColor == InitCommonVars.GetProgressBarColor(1));
                Key(form, Keys.F9);

                ArrayList records = weight_info.Load("process_id = '" + InitCommonVars.g_ProcessId + "'");
                Assert.Single(records);
                WeightInfo w = (WeightInfo)records[0];
                Assert.Equal("M001", w.material_code);
                Assert.Equal(12.5m, weight_info_m.ChangeDataToD(w.material_weight));
                Assert.Equal("M001-20250105-003", w.material_serial);
                Assert.Equal("1", w.upload);
                Assert.Contains("M002", Control<Label>(form, "Label1").Text);

                System.Data.DataTable table = null;
                weight_info.Download(ref table, w.weight_serial);
                Assert.Contains(table.Rows.Cast<System.Data.DataRow>(), r => r["称重流水号"].ToString() == w.weight_serial && r["物料编码"].ToString() == "M001");
                Assert.Contains("\"material_weight\":\"12.5\"", Stubs.WaitForLine(Path.Combine(Stubs.DataDirectory, "prints.jsonl"), w.weight_serial)["data"].ToString());
            }));
        }

        [Fact]
        public void A_weight_over_the_tolerance_is_refused_and_not_saved()
        {
            OnUiThread(() => StartWeighing(form =>
            {
                Scan(form, M001Bag);
                Key(form, Keys.F8);
                PutOnScale("12.70", "0.5");
                Pump(() => Control<Label>(form, "Label21").BackColor == InitCommonVars.GetProgressBarColor(2));
                string popup = AnswerPopup(() => Key(form, Keys.F9));

                Assert.Equal(LangString.Get(LANG_ID.FORM_POPUP_OVERTARGET_CAPTION) + LangString.Get(LANG_ID.FORM_POPUP_PRINTUNABLE_CAPTION), popup);
                Assert.Empty(weight_info.Load("process_id = '" + InitCommonVars.g_ProcessId + "'"));
                Assert.Contains("M001", Control<Label>(form, "Label1").Text);
            }));
        }

        [Fact]
        public void The_barcode_of_another_material_is_refused()
        {
            OnUiThread(() => StartWeighing(form =>
            {
                Scan(form, "M002,20250110,M002-20250110-002");

                Assert.False(InitCommonVars.g_MaterialMatchFlag);
                Assert.Equal(LangString.Get(LANG_ID.FORM_WEIGHT_LABEL9_FAIL), Control<Label>(form, "Label9").Text);
                Assert.Equal("", Control<TextBox>(form, "TextBox1").Text);
            }));
        }

        [Fact]
        public void The_terminal_scale_is_read_again_after_its_client_drops_and_reads_nothing_once_disconnected()
        {
            ScaleProcess scale = new ScaleProcess();
            scale.m_Client.Terminal.CurrentScale.SimulatedLoad = 2.5;
            Thread.Sleep(300);
            Assert.Equal("2.5", scale.GetScaleDisplayGross());

            scale.m_Client.Dispose();       // 终端客户端在读重线程下断开
            Thread.Sleep(300);
            scale.DisconnectFromServer();
            Assert.Equal("0", scale.GetScaleDisplayGross());

            scale.ReconnectFromServer();
            scale.m_Client.Terminal.CurrentScale.SimulatedLoad = 3;
            Thread.Sleep(300);
            Assert.Equal("3", scale.GetScaleDisplayGross());
            scale.m_Client.Terminal.CurrentScale.SimulatedLoad = 0;
            scale.Dispose();
        }

        [Fact]
        public void The_gateway_client_connects_to_the_port_it_is_given()
        {
            System.Net.Sockets.TcpListener gateway = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            gateway.Start();
            new IxteTix.NORTATIXClient("127.0.0.1", ((System.Net.IPEndPoint)gateway.LocalEndpoint).Port);
            Assert.True(gateway.Pending());
            gateway.Stop();
        }

        // 登录后的初始化，下载本终端任务，在主界面选择任务单后按开始键(F4)：程序新建配料指令单并打开称量界面；在其中打开模拟秤，做完 steps 后关闭
        static void StartWeighing(Action<Form_weight> steps)
        {
            if (fsys.Load(FSYS_TYPE.ALL).Rows.Count == 0)
            {
                database.CreateDataBase();
                InitCommonVars.InitfsysTable();
            }
            InitCommonVars.LoadCommonVars();
            PrintProcess.Init();
            // 程序的文字在测试目录的 LANG 下（Application.StartupPath 是测试宿主的目录）
            typeof(LangString).GetField("g_LangFile", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LANG/MFS2052.lang"));
            InitCommonVars.g_Select_User = "张伟";
            Assert.True(task_info.Download(InitCommonVars.g_CurrentIP) > 0, database.ErrorMessage);

            ProcessInfo old = process_info.Get(TaskId);
            if (old != null)
                process_info.Clear(old.process_id);

            Exception failure = new Exception("称量界面没有打开");
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form_weight form = Application.OpenForms.OfType<Form_weight>().FirstOrDefault(f => f.Visible);
                if (form == null)
                    return;
                timer.Stop();
                failure = null;
                try
                {
                    Pump(() => false, 200);
                    Assert.Contains("M001", Control<Label>(form, "Label1").Text);
                    Control<Button>(form, "bt_scale").PerformClick();
                    PutOnScale("0.5", "0");
                    steps(form);
                }
                catch (Exception x) { failure = x; }
                finally { form.Close(); }
            };
            using (Form_main_v_test main = new Form_main_v_test())
            {
                typeof(Form_main_v_test).GetMethod("FormulaSelect", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(main, new object[] { TaskId });
                timer.Start();
                Key(main, Keys.F4);
            }
            timer.Dispose();
            if (failure != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
        }

        static void Scan(Form_weight form, string barcode)
        {
            TextBox box = Control<TextBox>(form, "TextBox1");
            box.Focus();
            box.Text = barcode;
            Key(form, Keys.Enter);
        }

        static void PutOnScale(string net, string tare)
        {
            Control<TextBox>(Form_scale.formScale, "tb_net1").Text = net;
            Control<TextBox>(Form_scale.formScale, "tb_tare1").Text = tare;
        }

        static void Key(Form form, Keys key)
        {
            typeof(Control).GetMethod("OnKeyUp", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { new KeyEventArgs(key) });
        }

        static T Control<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        static void Pump(Func<bool> until, int ms = 3000)
        {
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end && !until(); Thread.Sleep(10))
                Application.DoEvents();
        }

        // 运行 action，其中弹出的模态提示框由定时器读取内容后按确认关闭
        static string AnswerPopup(Action action)
        {
            string caption = null;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form_popup popup = Application.OpenForms.OfType<Form_popup>().FirstOrDefault(f => f.Modal);
                if (popup == null)
                    return;
                caption = ((Label)typeof(Form_popup).GetField("labelCaption", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(popup)).Text;
                popup.DialogResult = DialogResult.Yes;
            };
            timer.Start();
            try { action(); }
            finally { timer.Dispose(); }
            return caption;
        }

        // 所有窗体在同一个界面线程上创建和操作；卡住时测试失败而不是一直等待
        static Form uiHost;

        static void OnUiThread(Action action)
        {
            if (uiHost == null)
            {
                ManualResetEvent ready = new ManualResetEvent(false);
                Thread ui = new Thread(() =>
                {
                    uiHost = new Form { ShowInTaskbar = false, Opacity = 0, Size = new Size(1, 1) };
                    uiHost.Load += (s, e) => ready.Set();
                    Application.Run(uiHost);
                }) { IsBackground = true };
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                ready.WaitOne();
            }
            Exception failure = null;
            IAsyncResult done = uiHost.BeginInvoke(new MethodInvoker(() =>
            {
                try { action(); }
                catch (Exception e) { failure = e; }
                finally { Form_scale.formScale.showtest(false, null); }
            }));
            if (!done.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(60)))
                throw new TimeoutException("界面线程60秒未完成（有未关闭的模态窗口？）");
            if (failure != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
        }
    }
}
