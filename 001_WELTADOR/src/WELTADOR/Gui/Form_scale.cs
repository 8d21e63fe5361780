/*
 * Acts as one shared access point for scales and peripherals. Scale commands and readings go to
 * ScaleProcess, IO boards to its client, and calibration, increments, printing, PLC data and
 * warning lights to the NORTATIXClient gateway. The form itself is the simulated scale: while
 * showtest has set testOn, commands and readings are served from testData instead, which is edited
 * through control rows built by BuildRows. testLock guards testData, testScaleNo and testOn
 * between callers and UI handlers, and updating stops ShowTestData's own writes from flowing back
 * through ReadRow.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using IND880.Advance.APIClient.APIServiceIOReference;
using InitGlobalVars;
using IxteTix;
using WELTADOR.Common;

namespace WELTADOR.Gui
{
    /// <summary>
    /// 秤台与外设：秤和IO经IND880终端（ScaleProcess），标定、分度、打印、PLC和指示灯经NORTATIX网关。
    /// 窗体本身是模拟称（showtest）：打开时各秤的读数取自窗体上输入的净重、皮重、单位和稳定状态。
    /// </summary>
    public class Form_scale : Form
    {
        private static Form_scale _formScale;
        private static readonly object createLock = new object();
        /// <summary>
        /// The lock ensures only one instance is created even with several threads, and the thread
        /// that first reads the property creates the form.
        /// </summary>
        public static Form_scale formScale
        {
            get
            {
                lock (createLock)
                {
                    if (_formScale == null)
                        _formScale = new Form_scale();
                    return _formScale;
                }
            }
        }

        /// <summary>标定界面分度值列表（stdData.digital 为其序号）</summary>
        private static readonly string[] Increments = { "0.0001", "0.0002", "0.0005", "0.001", "0.002", "0.005", "0.01", "0.02", "0.05", "0.1", "0.2", "0.5", "1", "2", "5", "10", "20", "50" };
        /// <summary>
        /// The choices offered in each row's unit combo box.
        /// </summary>
        private static readonly string[] Units = { "kg", "g", "lb", "t" };

        private ScaleProcess scaleProcess;
        /// <summary>
        /// Stays null if construction threw. Every gateway method then returns false or 0, or does
        /// nothing.
        /// </summary>
        private NORTATIXClient gateway;

        //模拟称
        private readonly object testLock = new object();
        private scaleData[] testData;
        /// <summary>
        /// A 1-based scale number, kept within testData by setScaleData and TestSelect.
        /// </summary>
        private int testScaleNo = 1;
        private bool testOn = false;
        /// <summary>
        /// True while ShowTestData writes the controls, so their change handlers do not read the
        /// values back.
        /// </summary>
        private bool updating = false;

        private Form_scale()
        {
            InitializeComponent();
            scaleProcess = new ScaleProcess();
            // Uses loopback when the GatewayIP app setting is empty. The port is fixed at 19201.
            string ip = System.Configuration.ConfigurationManager.AppSettings["GatewayIP"];
            try
            {
                gateway = new NORTATIXClient(string.IsNullOrEmpty(ip) ? "127.0.0.1" : ip, 19201);
            }
            catch (Exception e)
            {
                // A gateway failure is only logged, and the form is still created.
                InitCommonVars.WriteLog("Form_scale", "NORTATIX: " + e.Message);
            }
        }

        #region 秤台命令
        public void DoScaleReflash()
        {
            scaleProcess.DoScaleReflash();
        }

        /// <summary>
        /// Every command follows the same pattern: pick the simulated or real path under testLock,
        /// refresh the simulator rows after releasing the lock, then let Prompt report a failure.
        /// </summary>
        public bool DoScaleSelectCmd(int scale, bool errorPromptFlag)
        {
            bool result;
            lock (testLock)
                result = testOn ? TestSelect(scale) : scaleProcess.DoScaleSelectCmd(scale, errorPromptFlag);
            ShowTestData();
            return Prompt(result, errorPromptFlag, "切换秤台失败");
        }

        public bool DoScaleSelectNextCmd(bool errorPromptFlag)
        {
            bool result;
            // Cycles through the simulated scales: with 3 scales, scale 3 gives 3%3+1 = 1 and
            // scale 1 gives 2. A single scale returns false.
            lock (testLock)
                result = testOn ? testData.Length > 1 && TestSelect(testScaleNo % testData.Length + 1) : scaleProcess.DoScaleSelectNextCmd(errorPromptFlag);
            ShowTestData();
            return Prompt(result, errorPromptFlag, "切换秤台失败");
        }

        public bool DoScaleZeroCmd(int scaleNo, bool errorPromptFlag)
        {
            bool result;
            // TestScale gives null for an unknown scale number, and each Test helper returns false
            // on null.
            lock (testLock)
                result = testOn ? TestZero(TestScale(scaleNo)) : scaleProcess.DoScaleZeroCmd(scaleNo, errorPromptFlag);
            ShowTestData();
            return Prompt(result, errorPromptFlag, "清零失败");
        }

        public bool DoScalePushButtonTare(int scaleNo, bool errorPromptFlag)
        {
            bool result;
            lock (testLock)
                result = testOn ? TestTare(TestScale(scaleNo)) : scaleProcess.DoScalePushButtonTare(scaleNo, errorPromptFlag);
            ShowTestData();
            return Prompt(result, errorPromptFlag, "去皮失败");
        }

        public bool DoScaleKeyboardTare(string tare, bool errorPromptFlag)
        {
            bool result;
            // Keyboard tare takes no scale number, so in simulation it applies to the current
            // scale.
            lock (testLock)
                result = testOn ? TestPresetTare(TestScale(testScaleNo), tare) : scaleProcess.DoScaleKeyboardTare(tare, errorPromptFlag);
            ShowTestData();
            return Prompt(result, errorPromptFlag, "预置皮重失败");
        }

        public bool DoScaleClearTare(int scaleNo, bool errorPromptFlag)
        {
            bool result;
            lock (testLock)
                result = testOn ? TestPresetTare(TestScale(scaleNo), "0") : scaleProcess.DoScaleClearTare(scaleNo, errorPromptFlag);
            ShowTestData();
            return Prompt(result, errorPromptFlag, "清除皮重失败");
        }

        /// <summary>
        /// Display blanking, target weights, analog parameters, IsScaleWeightDisplayBlank and
        /// CheckScaleCapacity always go to ScaleProcess, even while simulating.
        /// </summary>
        public bool DoScaleDisplayBlankSwitch(bool blankDisplayFlag)
        {
            return scaleProcess.DoScaleDisplayBlankSwitch(blankDisplayFlag);
        }

        public void SetTargetWeight(float w1, float w2, float w3, string unit)
        {
            scaleProcess.SetTargetWeight(w1, w2, w3, unit);
        }

        public void SetAnalogParam(float target, float max, float min, float speed1, float speed2, float speed3)
        {
            scaleProcess.SetAnalogParam(target, max, min, speed1, speed2, speed3);
        }
        #endregion

        #region 秤台读数
        public int GetScaleCount()
        {
            lock (testLock)
                return testOn ? testData.Length : scaleProcess.GetScaleCount();
        }

        public int GetActiveScaleNo()
        {
            lock (testLock)
                return testOn ? testScaleNo : scaleProcess.GetActiveScaleNo();
        }

        public string GetScaleDisplayUint()
        {
            lock (testLock)
                return testOn ? TestScale(testScaleNo).unit : scaleProcess.GetScaleDisplayUint();
        }

        /// <summary>
        /// An unknown simulated scale gives an empty unit.
        /// </summary>
        public string GetScaleDisplayUint(int scaleNum)
        {
            lock (testLock)
            {
                if (!testOn)
                    return scaleProcess.GetScaleDisplayUint(scaleNum);
                scaleData sd = TestScale(scaleNum);
                return sd == null ? "" : sd.unit;
            }
        }

        public string GetScaleDisplayGross()
        {
            // The simulated gross is always net plus tare.
            lock (testLock)
                return testOn ? Gross(TestScale(testScaleNo)).ToString() : scaleProcess.GetScaleDisplayGross();
        }

        public string GetScaleDisplayTare()
        {
            lock (testLock)
                return testOn ? TestScale(testScaleNo).tare.ToString() : scaleProcess.GetScaleDisplayTare();
        }

        public string GetScaleDisplayNet()
        {
            lock (testLock)
                return testOn ? TestScale(testScaleNo).net.ToString() : scaleProcess.GetScaleDisplayNet();
        }

        public string[] GetScaleDisplayGNTUTSinfo()
        {
            lock (testLock)
            {
                if (!testOn)
                    return scaleProcess.GetScaleDisplayGNTUTSinfo();
                scaleData sd = TestScale(testScaleNo);
                // The order is gross, net, tare, unit, with an empty fifth entry in simulation.
                return new string[] { Gross(sd).ToString(), sd.net.ToString(), sd.tare.ToString(), sd.unit, "" };
            }
        }

        public bool IsScaleNetMode()
        {
            // The simulated scale is in net mode whenever its tare is nonzero.
            lock (testLock)
                return testOn ? TestScale(testScaleNo).tare != 0 : scaleProcess.IsScaleNetMode();
        }

        public bool IsScaleMotion()
        {
            lock (testLock)
                return testOn ? !TestScale(testScaleNo).isStable : scaleProcess.IsScaleMotion();
        }

        public bool IsScaleOverCapacity()
        {
            // The simulated scale never reports overload or an invalid status.
            lock (testLock)
                return testOn ? false : scaleProcess.IsScaleOverCapacity();
        }

        public bool IsScaleUnderZero()
        {
            // The simulated scale is under zero when gross is negative.
            lock (testLock)
                return testOn ? Gross(TestScale(testScaleNo)) < 0 : scaleProcess.IsScaleUnderZero();
        }

        public bool IsScaleInvalidStatus()
        {
            lock (testLock)
                return testOn ? false : scaleProcess.IsScaleInvalidStatus();
        }

        public bool IsScaleWeightDisplayBlank()
        {
            return scaleProcess.IsScaleWeightDisplayBlank();
        }

        public bool CheckScaleCapacity()
        {
            return scaleProcess.CheckScaleCapacity();
        }

        /// <summary>
        /// 设置模拟称读数
        /// </summary>
        /// <param name="sd">各秤读数（秤1起）</param>
        /// <param name="current_sc">当前秤号（1起）</param>
        public void setScaleData(scaleData[] sd, int current_sc)
        {
            lock (testLock)
            {
                // The caller's array and its objects are stored as they are, so later edits affect
                // the same objects. testOn is not changed here.
                testData = sd;
                // An out-of-range number falls back to 1; for example, 2 scales with current_sc 5
                // gives 1.
                testScaleNo = current_sc >= 1 && current_sc <= sd.Length ? current_sc : 1;
            }
            // May be called from a non-UI thread, so the rebuild is marshalled to the form when
            // needed.
            RunOnForm(BuildRows);
        }
        #endregion

        #region IO
        public enumElectricalLevel GetLocalIOLevel(byte slot, byte num)
        {
            IND880.Advance.APIClient.LocalIOBoard board = scaleProcess.GetLocalIOBoard(slot);
            // A missing board reads as Lo, and a write to it is ignored.
            return board == null ? enumElectricalLevel.Lo : board.GetLevel(num);
        }

        public void SetLocalIOLevel(byte slot, byte num, enumElectricalLevel level)
        {
            IND880.Advance.APIClient.LocalIOBoard board = scaleProcess.GetLocalIOBoard(slot);
            if (board != null)
                board.SetLevel(num, level);
        }

        public enumElectricalLevel GetRemoteIOLevel(byte slot, byte num)
        {
            IND880.Advance.APIClient.LocalIOBoard board = RemoteIOBoard(slot);
            return board == null ? enumElectricalLevel.Lo : board.GetLevel(num);
        }

        public void SetRemoteIOLevel(byte slot, byte num, enumElectricalLevel level)
        {
            IND880.Advance.APIClient.LocalIOBoard board = RemoteIOBoard(slot);
            if (board != null)
                board.SetLevel(num, level);
        }

        private IND880.Advance.APIClient.LocalIOBoard RemoteIOBoard(byte slot)
        {
            // Without a connected client there is no remote board, and callers treat it the same
            // as a missing one.
            if (scaleProcess.m_Client == null || !scaleProcess.m_ClientConnected)
                return null;
            return scaleProcess.m_Client.IOManager.RemoteIOBoard(slot);
        }
        #endregion

        #region NORTATIX网关：标定、分度、打印、PLC、指示灯
        /// <summary>
        /// 秤台标定参数（序号0起）：网关中以 "最大量程,单位,分度值" 保存
        /// </summary>
        public stdData GetWeightStd(int index)
        {
            // The defaults stay in place unless the gateway text parses. digital -1 means the
            // increment was not found in Increments.
            stdData std = new stdData();
            std.unit = "kg";
            std.digital = -1;
            // A null gateway gives "", which splits into one field and keeps the defaults.
            string[] s = (gateway == null ? "" : gateway.getScaleStd(index)).Split(',');
            decimal inc;
            // For example, "30,kg,0.005" gives max 30, unit kg and digital 5. Decimal equality
            // also matches "0.010" with "0.01", which is index 6.
            if (s.Length == 3 && float.TryParse(s[0], NumberStyles.Float, CultureInfo.InvariantCulture, out std.max)
                && decimal.TryParse(s[2], NumberStyles.Float, CultureInfo.InvariantCulture, out inc))
            {
                std.unit = s[1];
                std.digital = Array.FindIndex(Increments, x => decimal.Parse(x, CultureInfo.InvariantCulture) == inc);
            }
            return std;
        }

        public bool setWeightStd(int index, stdData std)
        {
            // Refuses any digital outside 0 to 17, including the -1 that GetWeightStd returns when
            // not found.
            if (gateway == null || std.digital < 0 || std.digital >= Increments.Length)
                return false;
            // Invariant culture keeps "." as the decimal separator; for example, max 60, kg and
            // digital 7 give "60,kg,0.02".
            return gateway.setScaleStd(index, std.max.ToString(CultureInfo.InvariantCulture) + "," + std.unit + "," + Increments[std.digital]);
        }

        /// <summary>
        /// 零点标定（空秤）
        /// </summary>
        public bool DoScaleZeroStdCmd(int index)
        {
            // Zero calibration is the same gateway call with a weight of 0.
            return gateway != null && gateway.scaleWeightStd(index, 0);
        }

        /// <summary>
        /// 砝码标定
        /// </summary>
        public bool DoScaleWeightStdCmd(int index, float weight)
        {
            return gateway != null && gateway.scaleWeightStd(index, weight);
        }

        public double GetScaleIncrement(int scale)
        {
            double increment;
            // An unparseable or non-positive value gives 0.
            if (gateway != null && double.TryParse(gateway.getScaleIncrement(scale), NumberStyles.Float, CultureInfo.InvariantCulture, out increment) && increment > 0)
                return increment;
            return 0;
        }

        public void Doprint(string json)
        {
            if (gateway != null)
                gateway.DoPrint(json);
        }

        public bool SendPlcData(PlcDatas data)
        {
            return gateway != null && gateway.sendPlcData(data);
        }

        public void ShowWarningLed(WARNLED led)
        {
            if (gateway == null)
                return;
            // Any value other than red, green or blue turns the light off.
            if (led == WARNLED.LED_RED)
                gateway.setWarningRed();
            else if (led == WARNLED.LED_GREEN)
                gateway.setWarningGreen();
            else if (led == WARNLED.LED_BLUE)
                gateway.setWarningBlue();
            else
                gateway.setWarningOff();
        }
        #endregion

        #region 模拟称窗体
        /// <summary>
        /// 显示/关闭模拟称：显示期间秤台读数取自窗体输入
        /// </summary>
        public void showtest(bool show, Form owner)
        {
            // Hiding keeps the instance and testData for the next show, and readings go back to
            // ScaleProcess.
            if (!show)
            {
                lock (testLock)
                    testOn = false;
                Hide();
                return;
            }
            lock (testLock)
            {
                // The first show creates one entry per real scale, with at least one, each set to
                // kg and stable.
                if (testData == null)
                {
                    testData = new scaleData[Math.Max(1, scaleProcess.GetScaleCount())];
                    for (int i = 0; i < testData.Length; i++)
                    {
                        testData[i] = new scaleData();
                        testData[i].unit = "kg";
                        testData[i].isStable = true;
                    }
                }
                testOn = true;
            }
            BuildRows();
            Enabled = false; Enabled = true;    // 不随打开它的界面关闭：之后的模态界面打开时禁用了它，重新启用
            if (owner != null)
                Location = new System.Drawing.Point(Math.Max(0, owner.Right - Width - 10), owner.Top + 80);
            Show();
            BringToFront();
        }

        private scaleData TestScale(int scaleNo)
        {
            // Scale numbers are 1-based; this returns null when there is no data or the number is
            // out of range.
            return testData != null && scaleNo >= 1 && scaleNo <= testData.Length ? testData[scaleNo - 1] : null;
        }

        private bool TestSelect(int scaleNo)
        {
            if (TestScale(scaleNo) == null)
                return false;
            testScaleNo = scaleNo;
            return true;
        }

        // 置零：稳定且无皮重时毛重归零
        private static bool TestZero(scaleData sd)
        {
            // Zeroing works only on a stable scale with no tare. Setting net to 0 then makes gross
            // 0.
            if (sd == null || !sd.isStable || sd.tare != 0)
                return false;
            sd.net = 0;
            return true;
        }

        // 去皮：毛重作皮重
        private static bool TestTare(scaleData sd)
        {
            // For example, net 2.5 with tare 0 becomes tare 2.5 and net 0, leaving gross
            // unchanged. A negative gross is refused.
            if (sd == null || !sd.isStable || Gross(sd) < 0)
                return false;
            sd.tare = Gross(sd);
            sd.net = 0;
            return true;
        }

        // 预置皮重（"0" 即清皮），毛重不变
        private static bool TestPresetTare(scaleData sd, string tare)
        {
            float value;
            if (sd == null || !float.TryParse(tare, out value) || value < 0)
                return false;
            // Net is taken from the old gross before tare is overwritten, so the order of these
            // two lines matters. For example, gross 3.0 with a preset of 1.2 gives net 1.8. The
            // decimal arithmetic keeps the digits tidy.
            sd.net = (float)((decimal)Gross(sd) - (decimal)value);
            sd.tare = value;
            return true;
        }

        private static float Gross(scaleData sd)
        {
            // Adds in decimal so the shown gross does not pick up float rounding noise.
            return (float)((decimal)sd.net + (decimal)sd.tare);
        }

        private bool Prompt(bool result, bool errorPromptFlag, string message)
        {
            // A failure shows a message only when the caller asked for one, and the result is
            // passed through either way.
            if (!result && errorPromptFlag)
                ShowError(message);
            return result;
        }

        private void ShowError(string message)
        {
            // The modal popup blocks the calling command until it is confirmed.
            Form_popup.ShowDialog(message, POPUP_BUTTONS.OK);
        }

        private void RunOnForm(MethodInvoker action)
        {
            // Before the handle exists, the action runs directly on the calling thread.
            if (IsHandleCreated && InvokeRequired)
                BeginInvoke(action);
            else
                action();
        }

        private void BuildRows()
        {
            // Rebuilds every control from testData. Each row's names end with its scale number,
            // which ReadRow and ShowTestData look up. Rows sit at y = 10 + i*36; for example, 3
            // scales give y 10, 46 and 82 and a height of 118.
            SuspendLayout();
            Controls.Clear();
            int rows = testData == null ? 0 : testData.Length;
            for (int i = 0; i < rows; i++)
            {
                int no = i + 1, y = 10 + i * 36;
                RadioButton rb = new RadioButton() { Name = "rb_scale" + no, Text = "秤" + no, Location = new System.Drawing.Point(10, y), Size = new System.Drawing.Size(60, 26) };
                TextBox tb_net = new TextBox() { Name = "tb_net" + no, Location = new System.Drawing.Point(110, y), Size = new System.Drawing.Size(90, 26) };
                TextBox tb_tare = new TextBox() { Name = "tb_tare" + no, Location = new System.Drawing.Point(250, y), Size = new System.Drawing.Size(90, 26) };
                ComboBox cb_unit = new ComboBox() { Name = "cb_unit" + no, Location = new System.Drawing.Point(350, y), Size = new System.Drawing.Size(60, 26) };
                CheckBox ck_stable = new CheckBox() { Name = "ck_stable" + no, Text = "稳定", Location = new System.Drawing.Point(420, y), Size = new System.Drawing.Size(70, 26) };
                cb_unit.Items.AddRange(Units);
                // Picking a radio button selects that scale, except while ShowTestData is ticking
                // it.
                rb.CheckedChanged += delegate { if (!updating && rb.Checked) lock (testLock) testScaleNo = no; };
                // Any edit in a row copies the whole row back into its scaleData.
                tb_net.TextChanged += delegate { ReadRow(no); };
                tb_tare.TextChanged += delegate { ReadRow(no); };
                cb_unit.TextChanged += delegate { ReadRow(no); };
                ck_stable.CheckedChanged += delegate { ReadRow(no); };
                Controls.AddRange(new Control[] { rb, new Label() { Text = "净重", Location = new System.Drawing.Point(70, y + 4), Size = new System.Drawing.Size(40, 22) }, tb_net,
                    new Label() { Text = "皮重", Location = new System.Drawing.Point(210, y + 4), Size = new System.Drawing.Size(40, 22) }, tb_tare, cb_unit, ck_stable });
            }
            ClientSize = new System.Drawing.Size(500, 10 + rows * 36);
            ResumeLayout(false);
            ShowTestData();
        }

        // 窗体输入 -> 模拟读数
        private void ReadRow(int no)
        {
            // Skips the reads caused by ShowTestData's own writes.
            if (updating)
                return;
            float net, tare;
            lock (testLock)
            {
                scaleData sd = TestScale(no);
                if (sd == null)
                    return;
                // Unparseable net or tare text keeps the previous value, while unit and stable are
                // always copied.
                if (float.TryParse(Controls["tb_net" + no].Text, out net))
                    sd.net = net;
                if (float.TryParse(Controls["tb_tare" + no].Text, out tare))
                    sd.tare = tare;
                sd.unit = Controls["cb_unit" + no].Text;
                sd.isStable = ((CheckBox)Controls["ck_stable" + no]).Checked;
            }
        }

        // 模拟读数 -> 窗体显示
        private void ShowTestData()
        {
            // Nothing to fill before any rows have been built.
            if (Controls.Count == 0)
                return;
            // Calls from other threads are posted back to the form's thread.
            if (IsHandleCreated && InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(ShowTestData));
                return;
            }
            updating = true;
            lock (testLock)
            {
                // Stops at the first scale without a row, so data longer than the built rows is
                // shown only in part.
                for (int no = 1; testData != null && no <= testData.Length && Controls.ContainsKey("tb_net" + no); no++)
                {
                    scaleData sd = testData[no - 1];
                    ((RadioButton)Controls["rb_scale" + no]).Checked = no == testScaleNo;
                    Controls["tb_net" + no].Text = sd.net.ToString();
                    Controls["tb_tare" + no].Text = sd.tare.ToString();
                    Controls["cb_unit" + no].Text = sd.unit;
                    ((CheckBox)Controls["ck_stable" + no]).Checked = sd.isStable;
                }
            }
            updating = false;
        }

        private void Form_scale_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A close by the user only hides the form, so the singleton survives. Other close
            // reasons go ahead.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                showtest(false, null);
            }
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // Form_scale
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(500, 82);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "Form_scale";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "模拟称";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_scale_FormClosing);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
