/*
 * Base window that other forms derive from. It adds idle handling, a Ctrl+F1 help prompt, closing
 * when the Windows session ends, and a Mono label fix. It also offers small helpers that pass
 * shared-data reads and writes to SDserver. Most scale and I/O helpers call Form_scale.formScale
 * inside try/catch, log any exception and return a fallback value. Idle handling uses two shared
 * fields, LockExitTime and ActivateFlag. It only works if AutoExitTime or AutoLockTime is set
 * before the form loads, and if the derived form calls CheckLockEvent from its own timer.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using System.Management;
using Microsoft.Win32;

using ShareData;

namespace WELTADOR.Gui
{
    public class GuiBaseForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Seconds of idle time while the form is active, after which CheckLockEvent closes the
        /// form. Zero turns this off, and when it is above zero it takes priority over
        /// AutoLockTime. It must be set before Load, because Load only subscribes to activation
        /// events when one of the two times is above zero.
        /// </summary>
        public int AutoExitTime
        {
            get { return _AutoExitTime; }
            set { _AutoExitTime = value; }
        }
        /// <summary>
        /// Seconds of idle time, after which CheckLockEvent shows the user-select dialog until it
        /// is confirmed. It is only used when AutoExitTime is zero, and it must be set before Load
        /// like AutoExitTime.
        /// </summary>
        public int AutoLockTime
        {
            get { return _AutoLockTime; }
            set { _AutoLockTime = value; }
        }
        public bool TextboxOrComboxFocused
        {
            // Only direct children of the form are checked, so a focused TextBox inside a panel or
            // group box does not make this true.
            get {
                foreach (Control ctl in this.Controls)
                {
                    if ((ctl is TextBox || ctl is ComboBox) && ctl.Focused)
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Shared fonts for derived forms. The point size is the constructor argument rather than
        /// the number in the name; for example, fontBold18 is 20 pt and fontBold40 is 38 pt.
        /// </summary>
        public Font fontRegular = new Font("Microsoft YaHei", 13.5f);
        public Font fontRegular18 = new Font("Microsoft YaHei", 18f);
        public Font fontRegular24 = new Font("Microsoft YaHei", 24f);
        public Font fontBold15 = new Font("Microsoft YaHei", 15f, FontStyle.Bold);
        public Font fontBold18 = new Font("Microsoft YaHei", 20f, FontStyle.Bold);
        public Font fontBold30 = new Font("Microsoft YaHei", 28f, FontStyle.Bold);
        public Font fontBold40 = new Font("Microsoft YaHei", 38f, FontStyle.Bold);

        /// <summary>
        /// Local I/O slot passed to Form_scale.formScale by GetExtraKey, GetExpandInput and
        /// SetExpandOutput.
        /// </summary>
        byte IOSlot = 3;

        /// <summary>
        /// True between Activated and Deactivate. CheckLockEvent only acts while this is true, so
        /// an inactive form is never closed or locked.
        /// </summary>
        bool ActivateFlag = false;
        /// <summary>
        /// Start of the current idle period. Activation, deactivation, any key release and each
        /// exit or lock reset it to now.
        /// </summary>
        DateTime LockExitTime = DateTime.Now;
        private int _AutoExitTime = 0;
        private int _AutoLockTime = 0;

        string issimulate = System.Configuration.ConfigurationManager.AppSettings["issimulate"];
        public GuiBaseForm()
        {
            // SessionEnding is a static event, so the handler is removed on FormClosed so that the
            // closed form is no longer referenced.
            SystemEvents.SessionEnding += new SessionEndingEventHandler(SystemEvents_SessionEnding);
            FormClosed += (s, e) => SystemEvents.SessionEnding -= SystemEvents_SessionEnding;
            // On each show, removing the handler and then adding it again leaves exactly one
            // subscription, even after repeated hide and show cycles.
            VisibleChanged += (s, e) => { if (Visible) { SystemEvents.SessionEnding -= SystemEvents_SessionEnding; SystemEvents.SessionEnding += SystemEvents_SessionEnding; } };
            Load += GuiBaseForm_Load;
            KeyUp += GuiBaseForm_KeyUp;
            // Registered in the constructor so that it applies from the form's first display.
            Form_popup.RestoreFocusOnClose(this);
        }

        private void GuiBaseForm_Load(object sender, EventArgs e)
        {
            // Activated and Deactivate are wired here only, which means idle times set after the
            // form has loaded have no effect.
            if(_AutoExitTime > 0 || _AutoLockTime > 0)
            {
                Activated += GuiBaseForm_Activated;
                Deactivate += GuiBaseForm_Deactivate;
            }
            // The Mono.Runtime type only resolves under Mono, so the label fix runs on Mono only.
            if (Type.GetType("Mono.Runtime") != null)
                FitLabelHeights(Controls);
        }

        /// <summary>
        /// Mono 下标签高度小于一行文字高度时不显示文字：把这样的标签加高到一行
        /// </summary>
        private static void FitLabelHeights(Control.ControlCollection controls)
        {
            // Walks the whole control tree recursively, so labels inside panels are fixed as well.
            // When a label is grown, it keeps its vertical centre: with a font height of 24 and a
            // label height of 20, d = 24 + 2 - 20 = 6, so Top moves up by 3 and Height becomes 26.
            // AutoSize labels are skipped.
            foreach (Control c in controls)
            {
                Label label = c as Label;
                if (label != null && !label.AutoSize && label.Font.Height > label.Height)
                {
                    int d = label.Font.Height + 2 - label.Height;
                    label.SetBounds(label.Left, label.Top - d / 2, label.Width, label.Height + d);
                }
                FitLabelHeights(c.Controls);
            }
        }

        /// <summary>
        /// Meant to be called from a derived form's timer tick. The timer is stopped for the whole
        /// check because the lock dialog is modal, which keeps further ticks from starting a second
        /// check. The timer is always restarted at the end.
        /// </summary>
        protected void CheckLockEvent(Timer timer)
        {
            timer.Enabled = false;
            // Idle time is measured from the last reset of LockExitTime. For example, with
            // AutoExitTime = 60, a form left active with no key release for 60 seconds is closed
            // on the next tick.
            TimeSpan ts = DateTime.Now.Subtract(LockExitTime);
            if (_AutoExitTime > 0)
            {
                if (ts.TotalSeconds >= _AutoExitTime && ActivateFlag)
                {
                    LockExitTime = DateTime.Now;
                    this.Close();
                }
            }
            else if(_AutoLockTime > 0)
            {
                if (ts.TotalSeconds >= _AutoLockTime && ActivateFlag)
                {
                    //锁定界面传入函数不要改动
                    LockExitTime = DateTime.Now;
                    // The select dialog reopens until it returns Yes, so cancelling or closing it
                    // cannot skip the lock.
                    while (true)
                    {
                        using (var form = new Form_select("user"))
                        {
                            if (form.ShowDialog() == DialogResult.Yes)
                            {
                                var userItem = DataAccess.user_info.Get(form.SelectString1);
                                // If the selected user is not found, the loop still ends and the
                                // current global user and grade stay unchanged.
                                if (userItem != null)
                                {
                                    InitGlobalVars.InitCommonVars.g_Select_User = userItem.Name;
                                    InitGlobalVars.InitCommonVars.g_UserGrade = userItem.Grade;
                                }
                                break;
                            }
                        }
                    }
                    // Reset again after the dialog, so the time spent in the lock dialog does not
                    // count as idle time.
                    LockExitTime = DateTime.Now;
                }
            }
            timer.Enabled = true;
        }

        private void GuiBaseForm_Deactivate(object sender, EventArgs e)
        {
            LockExitTime = DateTime.Now;
            ActivateFlag = false;
        }

        private void GuiBaseForm_Activated(object sender, EventArgs e)
        {
            LockExitTime = DateTime.Now;
            ActivateFlag = true;
        }

        public void GuiBaseForm_KeyUp(object sender, KeyEventArgs e)
        {
            // Any key release on the form counts as activity and restarts the idle period.
            LockExitTime = DateTime.Now;
            

            if (e.Control && e.KeyCode == Keys.F1)
            {
                // The help lookup key is the upper-case form title after the first underscore. For
                // example, a title "Form_Weigh" gives "WEIGH", and a title with no underscore is
                // used whole.
                string formname = this.Text.ToUpper();
                if (formname.IndexOf("_") >= 0)
                    formname = formname.Substring(formname.IndexOf("_") + 1);
                DirectoryInfo dirInfo = new DirectoryInfo(InitGlobalVars.InitCommonVars.ImageDirectory);
                // The file name match is case-sensitive, so only file names in ImageDirectory that
                // contain the upper-case key show the prompt. The prompt is shown at most once,
                // with the full form title.
                foreach (FileInfo file in dirInfo.GetFiles())
                {
                    if (file.Name.IndexOf(formname) >= 0)
                    {
                        Form form = new Form_prompt(this.Text);
                        form.ShowDialog();
                        break;
                    }
                }
            }
        }

        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// The background is never erased here, so a derived form has to paint its whole client
        /// area itself.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e) { }

        /// <summary>
        /// Returns an empty string when no shared-data server exists, so that callers cannot tell
        /// "no server" from an empty value.
        /// </summary>
        public string GetSharedData(string name)
        {
            if (SDserver.sds == null)
                return "";
            else
                return SDserver.GetSharedData(name);
        }
        /// <summary>
        /// Returns false without trying the write when no shared-data server exists.
        /// </summary>
        public bool SetSharedData(string name, string value)
        {
            if (SDserver.sds == null)
                return false;
            else
                return SDserver.SetSharedData(name, value);
        }

        public InitGlobalVars.EXTRAKEY GetExtraKey()
        {
            // Input 1 is checked first, so when inputs 1 and 2 are both high the result is
            // KEY_TARE.
            if ((Form_scale.formScale.GetLocalIOLevel(IOSlot, 1) == IND880.Advance.APIClient.APIServiceIOReference.enumElectricalLevel.HiHi))
                return InitGlobalVars.EXTRAKEY.KEY_TARE;
            else if ((Form_scale.formScale.GetLocalIOLevel(IOSlot, 2) == IND880.Advance.APIClient.APIServiceIOReference.enumElectricalLevel.HiHi))
                return InitGlobalVars.EXTRAKEY.KEY_ENTER;
            else
                return InitGlobalVars.EXTRAKEY.KEY_NONE;
        }

        public void ShowWarningLed(InitGlobalVars.WARNLED led)
        {
            Form_scale.formScale.ShowWarningLed(led);
        }

        /// <summary>
        /// Only the HiHi level counts as on, and every other level reads as false.
        /// </summary>
        public bool GetExpandInput(byte num)
        {
            if ((Form_scale.formScale.GetLocalIOLevel(IOSlot, num) == IND880.Advance.APIClient.APIServiceIOReference.enumElectricalLevel.HiHi))
                return true;
            else
                return false;
        }

        /// <summary>
        /// True drives the output to HiHi and false drives it to Lo.
        /// </summary>
        public void SetExpandOutput(byte num, bool enable)
        {
            if(enable)
                Form_scale.formScale.SetLocalIOLevel(IOSlot, num, IND880.Advance.APIClient.APIServiceIOReference.enumElectricalLevel.HiHi);
            else
                Form_scale.formScale.SetLocalIOLevel(IOSlot, num, IND880.Advance.APIClient.APIServiceIOReference.enumElectricalLevel.Lo);
        }

        public bool GetRemoteInput(byte num)
        {
            // Remote inputs are numbered across slots of four each. For example, num 5 gives slot
            // (4/4)+1 = 2 and input 5-4 = 1, while num 4 gives slot 1 and input 4.
            byte slot = (byte)((num - 1) / 4 + 1);
            num = (byte)(num - (slot - 1) * 4);
            if (Form_scale.formScale.GetRemoteIOLevel(slot, num) == IND880.Advance.APIClient.APIServiceIOReference.enumElectricalLevel.HiHi)
                return true;
            else
                return false;
        }

        public void SetRemoteOutput(byte num, bool enable)
        {
            // Remote outputs use six per slot, unlike inputs. For example, num 7 gives slot 2 and
            // output 1, while num 6 gives slot 1 and output 6.
            byte slot = (byte)((num - 1) / 6 + 1);
            num = (byte)(num - (slot - 1) * 6);
            if (enable)
                Form_scale.formScale.SetRemoteIOLevel(slot, num, IND880.Advance.APIClient.APIServiceIOReference.enumElectricalLevel.HiHi);
            else
                Form_scale.formScale.SetRemoteIOLevel(slot, num, IND880.Advance.APIClient.APIServiceIOReference.enumElectricalLevel.Lo);
        }

        public static void SelectGateDirection(int scale)
        {
        }

        public static void SelectGateRotation(int mode)
        {
        }

        public static void SelectGateRotation(DataAccess.GateValue value)
        {
        }

        public static void SelectGateRotation(DataAccess.GateInfo gate)
        {
        }

        public void DoScaleReflash()
        {
            try
            {
                Form_scale.formScale.DoScaleReflash();
            }
            catch (Exception e) { InitGlobalVars.InitCommonVars.WriteLog("DoScaleReflash", e.Message); }
        }

        /// <summary>
        /// This and the other wrappers below return false, 0, "0" or null when Form_scale.formScale
        /// throws. A failed call therefore looks like a normal "not done" or zero result, and the
        /// only trace is the log entry.
        /// </summary>
        public bool DoScaleSelectCmd(int scale, bool errorPromptFlag)
        {
            try
            {
                return Form_scale.formScale.DoScaleSelectCmd(scale, errorPromptFlag);
            }
            catch (Exception e) { InitGlobalVars.InitCommonVars.WriteLog("DoScaleSelectCmd", e.Message); }
            return false;
        }

        public bool DoScaleSelectNextCmd(bool errorPromptFlag = true)
        {
            try
            {
                return Form_scale.formScale.DoScaleSelectNextCmd(errorPromptFlag);
            }
            catch (Exception e) { InitGlobalVars.InitCommonVars.WriteLog("DoScaleSelectNextCmd", e.Message); }
            return false;
        }

        public bool DoScaleZeroCmd(int scaleNo, bool errorPromptFlag = true)
        {
            try
            {
                return Form_scale.formScale.DoScaleZeroCmd(scaleNo, errorPromptFlag);
            }
            catch (Exception e) { InitGlobalVars.InitCommonVars.WriteLog("DoScaleZeroCmd", e.Message); }
            return false;
        }

        public bool DoScalePushButtonTare(int scaleNo, bool errorPromptFlag = true)
        {
            try
            {
                return Form_scale.formScale.DoScalePushButtonTare(scaleNo, errorPromptFlag);
            }
            catch (Exception e) { InitGlobalVars.InitCommonVars.WriteLog("DoScalePushButtonTare", e.Message); }
            return false;
        }

        public bool DoScaleKeyboardTare(string tare, bool errorPromptFlag)
        {
            try
            {
                return Form_scale.formScale.DoScaleKeyboardTare(tare, errorPromptFlag);
            }
            catch (Exception e) { InitGlobalVars.InitCommonVars.WriteLog("DoScaleKeyboardTare", e.Message); }
            return false;
        }

        public bool DoScaleClearTare(int scaleNo, bool errorPromptFlag = true)
        {
            try
            {
                return Form_scale.formScale.DoScaleClearTare(scaleNo, errorPromptFlag);
            }
            catch (Exception e) { InitGlobalVars.InitCommonVars.WriteLog("DoScaleClearTare", e.Message); }
            return false;
        }

        public bool DoScaleDisplayBlankSwitch(bool blankDisplayFlag)
        {
            try
            {
                return Form_scale.formScale.DoScaleDisplayBlankSwitch(blankDisplayFlag);
            }
            catch (Exception e) { InitGlobalVars.InitCommonVars.WriteLog("DoScaleDisplayBlankSwitch", e.Message); }
            return false;
        }

        public int GetScaleCount()
        {
            try
            {
                return Form_scale.formScale.GetScaleCount();
            }
            catch (Exception e) { InitGlobalVars.InitCommonVars.WriteLog("GetScaleCount", e.Message); }
            return 0;
        }

        public int GetActiveScaleNo()
        {
            try
            {
                return Form_scale.formScale.GetActiveScaleNo();
            }
            catch (Exception e) { InitGlobalVars.InitCommonVars.WriteLog("GetActiveScaleNo", e.Message); }
            return 0;
        }

        /// <summary>
        /// The fallback differs between these overloads: the one without arguments returns an empty
        /// string, and the scaleNum overload returns "kg".
        /// </summary>
        public string GetScaleDisplayUint()
        {
            try
            {
                return Form_scale.formScale.GetScaleDisplayUint();
            }
            catch (Exception e) { InitGlobalVars.InitCommonVars.WriteLog("GetScaleDisplayUint", e.Message); }
            return "";
        }
        public string GetScaleDisplayUint(int scaleNum)
        {
            try
            {
                return Form_scale.formScale.GetScaleDisplayUint(scaleNum);
            }
            catch (Exception e) { InitGlobalVars.InitCommonVars.WriteLog("GetScaleDisplayUint", e.Message); }
            return "kg";
        }
        
        public string GetScaleDisplayGross()
        {
            try
            {
                return Form_scale.formScale.GetScaleDisplayGross();
            }
            catch (Exception e) { InitGlobalVars.InitCommonVars.WriteLog("GetScaleDisplayGross", e.Message); }
            return "0";
        }

        public string GetScaleDisplayTare()
        {
            try
            {
                return Form_scale.formScale.GetScaleDisplayTare();
            }
            catch (Exception e) { InitGlobalVars.InitCommonVars.WriteLog("GetScaleDisplayTare", e.Message); }
            return "0";
        }

        public string GetScaleDisplayNet()
        {
            try
            {
                return Form_scale.formScale.GetScaleDisplayNet();
            }
            catch (Exception e) { InitGlobalVars.InitCommonVars.WriteLog("GetScaleDisplayNet", e.Message); }
            return "0";
        }

        /// <summary>
        /// Returns null on failure, so callers must check for null before indexing the array.
        /// </summary>
        public string[] GetScaleDisplayGNTUTSinfo()
        {
            try
            {
                return Form_scale.formScale.GetScaleDisplayGNTUTSinfo();
            }
            catch (Exception e) { InitGlobalVars.InitCommonVars.WriteLog("GetScaleDisplayGNTUTSinfo", e.Message); }
            return null;
        }


        /// <summary>
        /// 目标重量
        /// 飞翼模式时用
        /// </summary>
        public void SetTargetWeight(float w1,float w2,float w3,string unit)
        {
            try
            {
                Form_scale.formScale.SetTargetWeight(w1, w2, w3, unit);
            }
            catch (Exception e) { InitGlobalVars.InitCommonVars.WriteLog("SetTargetWeight", e.Message); }
        }

        /// <summary>
        /// 给控制器的目标重量和速度参数
        /// （模拟调速时用）
        /// </summary>
        public void SetAnalogParam(float target,float max,float min,float speed1,float speed2,float speed3)
        {
            try
            {
                Form_scale.formScale.SetAnalogParam(target,max,min,speed1,speed2,speed3);
            }
            catch (Exception e) { InitGlobalVars.InitCommonVars.WriteLog("SetAnalogParam", e.Message); }
        }

        /// <summary>
        /// 获取指定秤台的称量子系统的秤台当前测量值的单位
        /// （06系统普通状态用，显示时前面的单位）
        /// </summary>
        public string GetScalePrimaryUnit(int scale)
        {
            // The key is "ce", then the scale number padded to two digits, then "03". For example,
            // scale 1 gives "ce0103". The stored codes 2, 3 and 5 map to kg, g and t. Any other
            // value gives "none", and no server gives "".
            if (SDserver.sds == null)
                return "";
            else
            {
                var unitValue = SDserver.GetSharedData("ce" + scale.ToString().PadLeft(2, '0') + "03");
                if (unitValue == "2")
                    return "kg";
                else if (unitValue == "3")
                    return "g";
                else if (unitValue == "5")
                    return "t";
                else
                    return "none";
            }
        }

        /// <summary>
        /// 获取指定秤台的称量子系统的秤台量程
        /// （06系统超载比较时用）
        /// </summary>
        public double GetScaleCapacity(int scale)
        {
            // For scale 1 the key is "ce0110". An empty or non-numeric stored value makes
            // Double.Parse throw, and nothing here catches it. No server gives 0.
            if (SDserver.sds == null)
                return 0;
            else
            {
                var value = SDserver.GetSharedData("ce" + scale.ToString().PadLeft(2, '0') + "10");
                return Double.Parse(value);
            }
        }

        /// <summary>
        /// 获取指定秤台的称量子系统的秤台分度值
        /// （06系统超载比较时用）
        /// </summary>
        public double GetScaleIncrement(int scale)
        {
            // On failure the error is written to both logs, and the method returns 0.
            try
            {
                return Form_scale.formScale.GetScaleIncrement(scale);
            }
            catch (Exception e)
            {
                InitGlobalVars.InitCommonVars.WriteLog("IsScaleNetMode", e.Message);
                DataAccess.Log.WriteLog("IsScaleNetMode", e.Message);
            }
            return 0;
        }

        /// <summary>
        /// 取整配重：车辆配重
        /// </summary>
        public decimal GetScaleIncrement(decimal weight)
        {
            // The number of decimal places is taken from the increment's text form. For example,
            // an increment of 0.01 prints as "0.01", and 4 - 2 gives 2 places, so 12.345 rounds to
            // 12.34. An increment of 0 or of 1 or more rounds to a whole number. Math.Round on
            // decimal uses round-half-to-even.
            int val = 0;
            double de = GetScaleIncrement(GetActiveScaleNo());
            if (de > 0 && de < 1)
                val = de.ToString().Length - 2;
            return Math.Round(weight, val);
        }

        /// <summary>
        /// 获取分度值计量单位的小数点后的位数
        /// （计量单位与分度值一至 取整配重：车辆配重）
        /// </summary> 
        public decimal GetScaleIncrements(decimal weight)
        {
            try
            {
                // The increment is formatted with the current culture. Text with no '.' part, such
                // as "1", "20" or a comma-decimal culture, makes index 1 throw, and the catch then
                // returns the weight unrounded.
                string increName = GetScaleIncrement(GetActiveScaleNo()).ToString();//分度值
                string[] increNameList = increName.Split('.');
                return Math.Round(weight, increNameList[1].Length);
            }
            catch (Exception)
            { }
            return weight;
        }

        
        /// <summary>
        /// 获取所有秤台的基本信息
        /// （06系统超载比较时用）
        /// </summary>
        public string GetAllScaleInfo()
        {
            // Builds a bracketed, brace-delimited list with unquoted names and values, numbering
            // scales from 1. For two scales it might give
            // [{Scale_Code:Scale1,Scale_Unit:kg,MaxWeight:3000,MinAccuracy:1},{...}], and it gives
            // "[]" when the scale count is 0.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            int scale_num = GetScaleCount();
            for (int k = 0; k < scale_num; k++)
            {
                if (k == 0)
                    sb.Append("{");
                else
                    sb.Append(",{");
                sb.Append(string.Format("Scale_Code:Scale{0},", k + 1));
                sb.Append(string.Format("Scale_Unit:{0},", GetScalePrimaryUnit(k + 1)));
                // GetScaleCapacity is not guarded, so a bad stored capacity lets its parse
                // exception escape from this method.
                sb.Append(string.Format("MaxWeight:{0},", GetScaleCapacity(k + 1)));
                sb.Append(string.Format("MinAccuracy:{0}", GetScaleIncrement(k + 1)));
                sb.Append("}");
            }
            return string.Format("[{0}]", sb.ToString());
        }

        /// <summary>
        /// 是否在计量格式切换过程中
        /// </summary>
        public bool IsScaleNetMode()
        {
            try
            {
                // Exceptions are logged, and the method then reports false.
                return Form_scale.formScale.IsScaleNetMode();
            }
            catch (Exception e) {
                InitGlobalVars.InitCommonVars.WriteLog("IsScaleNetMode", e.Message);
            }
            return false;
        }

        /// <summary>
        /// 秤台是否运动状态
        /// </summary>
        public bool IsScaleMotion()
        {
            try
            {
                return Form_scale.formScale.IsScaleMotion();
            }
            catch (Exception e)
            {
                InitGlobalVars.InitCommonVars.WriteLog("IsScaleMotion", e.Message);
            }
            return false;
        }

        /// <summary>
        /// 秤台是否过载
        /// </summary>
        public bool IsScaleOverCapacity()
        {
            try
            {
                return Form_scale.formScale.IsScaleOverCapacity();
            }
            catch (Exception e) { InitGlobalVars.InitCommonVars.WriteLog("IsScaleOverCapacity", e.Message); }
            return false;
        }

        /// <summary>
        /// 秤台是否欠零
        /// </summary>
        public bool IsScaleUnderZero()
        {
            try
            {
                return Form_scale.formScale.IsScaleUnderZero();
            }
            catch (Exception e) { InitGlobalVars.InitCommonVars.WriteLog("IsScaleUnderZero", e.Message); }
            return false;
        }

        /// <summary>
        /// 秤台是否无效
        /// </summary>
        public bool IsScaleInvalidStatus()
        {
            try
            {
                return Form_scale.formScale.IsScaleInvalidStatus();
            }
            catch (Exception e) { InitGlobalVars.InitCommonVars.WriteLog("IsScaleInvalidStatus", e.Message); }
            return false;
        }

        /// <summary>
        /// 秤台是否显示结果消除
        /// </summary>
        public bool IsScaleWeightDisplayBlank()
        {
            try
            {
                return Form_scale.formScale.IsScaleWeightDisplayBlank();
            }
            catch (Exception e) { InitGlobalVars.InitCommonVars.WriteLog("IsScaleWeightDisplayBlank", e.Message); }
            return false;
        }

        /// <summary>
        /// 检查秤台超载
        /// （如果超载提示）
        /// </summary>
        public bool CheckScaleCapacity()
        {
            try
            {
                return Form_scale.formScale.CheckScaleCapacity();
            }
            catch (Exception e) { InitGlobalVars.InitCommonVars.WriteLog("CheckScaleCapacity", e.Message); }
            return false;
        }

        /// <summary>
        /// Passes the scale data array and the current scale index on to Form_scale.formScale
        /// unchanged. Exceptions are only logged.
        /// </summary>
        public void setScaleData(WELTADOR.Common.scaleData[] sd, int current_sc)
        {
            try
            {
                Form_scale.formScale.setScaleData(sd, current_sc);
            }
            catch (Exception e) { InitGlobalVars.InitCommonVars.WriteLog("CheckScaleCapacity", e.Message); }
        }




        private void InitializeComponent()
        {
            this.SuspendLayout();
            // GuiBaseForm
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(297, 296);
            this.Name = "GuiBaseForm";
            this.Text = "299";
            this.ResumeLayout(false);

        }

    }
}
