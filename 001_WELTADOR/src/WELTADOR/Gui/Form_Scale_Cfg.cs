/*
 * Provides a keypad-driven settings screen for two weighing platforms. Choosing a platform loads
 * its stored capacity, unit and division into the fields, F9 writes them back, and F2 runs a
 * two-step calibration (zero on an empty platform, then span with a reference weight) through the
 * shared Form_scale.formScale instance. Key input from the form and from its combo and text boxes
 * goes into Form_Scale_Cfg_KeyUp, as does the handler handed to the soft-key bar. That handler
 * first lets the base form see the key, then maps F1–F9 to F13–F21 when the soft-key bar shows
 * another page. Other keys zero, tare or clear tare the active scale, or open print, test and menu
 * dialogs modally.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using InitGlobalVars;
using System.Threading;
using System.IO.Ports;
using System.Net.NetworkInformation;
using WELTADOR.Common;
using System.Net.Sockets;
using WELTADOR.Gui;

namespace WELTADOR.Gui
{
    public class Form_Scale_Cfg : GuiBaseForm
    {
        /// <summary>
        /// Its CurrentMenuList selects the soft-key page; any value other than 0 makes the key
        /// handler shift F1–F9 up by twelve.
        /// </summary>
        private SoftKeyControl softKeyControl1;
        private TextBox tb_max;
        private Label Label3;
        private Label Label8;
        private Label Label9;
        private Label label6;
        private Label label7;
        /// <summary>
        /// The selected index (0 or 1) is the platform number passed to every Form_scale.formScale
        /// call in this form; the zero, tare and clear-tare keys use GetActiveScaleNo() instead.
        /// </summary>
        private ComboBox cb_scale;
        private Label label1;
        private Label label2;
        private ComboBox cb_unit;
        private TextBox tb_std;
        private Label label4;
        /// <summary>
        /// Its selected index, not the displayed text, is stored as the division setting, so
        /// reordering the items changes the meaning of stored values.
        /// </summary>
        private ComboBox cb_digital;

        private List<PACKAGE_MODE> PackageModeList = new List<PACKAGE_MODE>();
        private PACKAGE_MODE CurrentPackageMode = PACKAGE_MODE.TASK_BEGIN;
        private List<string> BarcodeList = new List<string>();
        private DataAccess.PackTask CurrentPackTask = null;
        private bool StartPackageFlag = false;
        private int PackageCount = 0;
        private int PackageSuccess = 0;
        private int PackageFail = 0;
        private int PackageTimer = 0;
        protected System.Windows.Forms.Timer Timer1 = null;
        private eFillingFlag FillingFlag = eFillingFlag.Idle;
        private DateTime FillingTime = DateTime.Now;
        private int FillingTimeout = 600;
        private decimal FillingAhead = 95m;
        private int FillingPort1 = 2;
        private int FillingPort2 = 3;
        private int BarcodeError = 0;
        private int BarcodeTimer = 0;
        private int BaudRate = 115200;
        private int TIMEOUT = 4500;
        private SerialPort comm1 = new SerialPort();
        private SerialPort comm2 = new SerialPort();
        private byte[] Comm1ReadBuffer = new byte[1000];
        private byte[] Comm2ReadBuffer = new byte[1000];
        private int Comm1ReadIndex = 0;
        private int Comm2ReadIndex = 0;
        private Thread SerialThread = null;
        private DataAccess.pr04 _task = null;
        private System.ComponentModel.IContainer components = null;

        private delegate void ShowProcessDelegate();

        public Form_Scale_Cfg()
        {
            // Must come first: InitializeControls walks the controls created here and
            // ShowCurrentSoftKey uses softKeyControl1.
            InitializeComponent();

            InitializeControls();

            ShowCurrentSoftKey();

            this.FormClosing += new FormClosingEventHandler(Form_Scale_Cfg_FormClosing);
        }

        /// <summary>
        /// Styles only the form's direct children with the base form's fontRegular18; combo and
        /// text boxes also get the key handler so function keys keep working while they hold focus,
        /// and the soft-key bar matches none of the three types and is left as designed.
        /// </summary>
        private void InitializeControls()
        {
            foreach (Control c in this.Controls)
            {
                if (c is Label)
                {
                    ((Label)c).Visible = true;
                    ((Label)c).ForeColor = Color.White;
                    ((Label)c).Font = fontRegular18;
                }
                else if (c is ComboBox)
                {
                    ((ComboBox)c).Visible = true;
                    ((ComboBox)c).Font = fontRegular18;

                    c.KeyUp += new KeyEventHandler(Form_Scale_Cfg_KeyUp);
                }
                else if (c is TextBox)
                {
                    ((TextBox)c).Visible = true;
                    ((TextBox)c).Font = fontRegular18;

                    c.KeyUp += new KeyEventHandler(Form_Scale_Cfg_KeyUp);
                }
            }
        }

        void Form_Scale_Cfg_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void Form_Scale_Cfg_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Holds the most recently opened dialog; each is shown modally, so the key handler waits
        /// until it closes.
        /// </summary>
        Form Form_tmp = null;

        /// <summary>
        /// The base form's key handling runs on the original key first; everything after acts on
        /// the possibly remapped key.
        /// </summary>
        private void Form_Scale_Cfg_KeyUp(object sender, KeyEventArgs e)
        {
            GuiBaseForm_KeyUp(sender, e);

            if (e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F9)
            {
                // Keys.F1 to Keys.F24 are consecutive values, so on another page F1 becomes F13,
                // F7 becomes F19 and F9 becomes F21. The new args carry only the key code, so
                // modifier flags are dropped.
                if (softKeyControl1.CurrentMenuList != 0)
                    e = new KeyEventArgs(e.KeyCode + 12);
            }

            switch (e.KeyCode)
            {
                case Keys.F1:
                    {
                        DialogResult = DialogResult.Cancel;     // Mono下另一个模态窗体活动时不执行Close
                        break;
                    }
                case Keys.F2:
                    {
                        // The reference weight is validated before any prompt, so an empty or
                        // non-numeric entry never reaches the scale.
                        string strStd = tb_std.Text;
                        if (string.IsNullOrEmpty(strStd))
                        {
                            Form_popup.ShowDialog("请输入标定重量", POPUP_BUTTONS.OK);
                            return;
                        }
                        float stdWeight = 0.0f;
                        try
                        {
                            stdWeight = float.Parse(strStd);
                        }
                        catch (Exception)
                        {
                            Form_popup.ShowDialog("请输入合法标定重量", POPUP_BUTTONS.OK);
                            return;
                        }

                        // Zeroing must happen on an empty, level platform before the span step;
                        // any answer other than Yes stops before a command is sent.
                        if (Form_popup.ShowDialog("请空秤台放置水平状态", POPUP_BUTTONS.OKCancel) != DialogResult.Yes)
                        {
                            return;
                        }

                        Form_scale.formScale.DoScaleZeroStdCmd(cb_scale.SelectedIndex);

                        // Cancelling here leaves the zero already sent but no span applied, and
                        // nothing is logged.
                        if (Form_popup.ShowDialog("请放置标定重量砝码至秤台", POPUP_BUTTONS.OKCancel) != DialogResult.Yes)
                        {
                            return;
                        }

                        // Example: with Scale2 selected and 10 entered, this sends index 1 and
                        // 10.0f; the log entry below is written only after both steps.
                        Form_scale.formScale.DoScaleWeightStdCmd(cb_scale.SelectedIndex, stdWeight);

                        //记录动作Log
                        DataAccess.log_info.Insert(new DataAccess.LogInfo("标定", string.Format("标定重量{0}", strStd), InitGlobalVars.InitCommonVars.g_Select_User, InitGlobalVars.InitCommonVars.g_Select_Check_User), true,
                            InitCommonVars.g_OnOffLine == "Online" && InitCommonVars.g_OnOffLineFlag);
                        break;
                    }
                case Keys.F3:
                    {
                        break;
                    }
                case Keys.F4:
                    {
                        break;
                    }
                case Keys.F5:
                    {
                        // Clear tare, zero and tare act on GetActiveScaleNo(), not on the platform
                        // chosen in cb_scale.
                        DoScaleClearTare(GetActiveScaleNo(), true);
                        break;
                    }
                case Keys.F6:
                    {
                        if (DoScaleSelectNextCmd(true))
                        {

                        }
                        break;
                    }
                case Keys.F7:
                    {
                        DoScaleZeroCmd(GetActiveScaleNo(), true);
                        break;
                    }
                case Keys.F8:
                    {
                        DoScalePushButtonTare(GetActiveScaleNo(), true);
                        break;
                    }
                case Keys.F9:
                    {
                        WELTADOR.Common.stdData std = new WELTADOR.Common.stdData();
                        try
                        {
                            // Capacity must parse as a float, otherwise nothing is written for any
                            // of the three settings.
                            std.max = float.Parse(tb_max.Text);
                        }
                        catch (Exception)
                        {
                            Form_popup.ShowDialog("请输入合法最大量程", POPUP_BUTTONS.OK);
                            return;
                        }
                        // Index 0 gives kg, index 2 gives g, and anything else (1, or -1 with
                        // nothing selected) gives lb; cb_scale_SelectedIndexChanged applies the
                        // reverse mapping.
                        std.unit = cb_unit.SelectedIndex == 0 ? "kg" : cb_unit.SelectedIndex == 2 ? "g" : "lb";
                        // Stores the list position: index 3 is the "0.001" item, and -1 is stored
                        // when nothing is selected.
                        std.digital = cb_digital.SelectedIndex;
                        // Writes capacity, unit and division for the platform selected in cb_scale
                        // in one call.
                        Form_scale.formScale.setWeightStd(cb_scale.SelectedIndex, std);
                        break;
                    }
                case Keys.F13:
                    {

                        break;
                    }
                case Keys.F14:
                    {
                        Form_tmp = new Form_package_print();
                        Form_tmp.ShowDialog();
                        break;
                    }
                case Keys.F15:
                    {

                        break;
                    }
                case Keys.F16:
                    {
                        break;
                    }
                case Keys.F19:
                    {
                        Form_tmp = new Form_test();
                        Form_tmp.ShowDialog();
                        break;
                    }
                case Keys.F20:
                    {
                        DialogResult dr = DialogResult.Yes;
                        // Only when MFS_TEST is 0 and g_OperatorLimit is "0" must Form_select
                        // return Yes first; otherwise dr stays Yes and the menu opens directly.
                        if (InitCommonVars.MFS_TEST == 0 && InitCommonVars.g_OperatorLimit == "0")
                        {
                            Form_tmp = new Form_select();
                            dr = Form_tmp.ShowDialog();
                        }
                        if (dr == DialogResult.Yes)
                        {
                            Form_tmp = new Form_menu();
                            Form_tmp.ShowDialog();
                        }
                        break;
                    }
                case Keys.F21:
                    {
                        break;
                    }

                case Keys.Left:
                    {

                        break;
                    }

                case Keys.Right:
                    {

                        break;
                    }
                case Keys.Up:
                    {

                        break;
                    }

                case Keys.Down:
                    {

                        break;
                    }
                case Keys.Back:
                    {

                        break;
                    }
                case Keys.Return:
                    {

                        break;
                    }
            }

            // Tests the key after remapping, so only first-page F1–F5 and Left/Right repaint; F13
            // and above, and paths that returned early, do not.
            if ((e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F5) || e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
                this.Invalidate();
        }

        private void Form_Scale_Cfg_Paint(object sender, PaintEventArgs e)
        {
            // Draws the shared background at the top-left when one is loaded; labels are set to
            // transparent backgrounds over it.
            if (InitCommonVars.BackImg != null)
                e.Graphics.DrawImage(InitCommonVars.BackImg, new Point(0, 0));
        }

        private void ShowCurrentSoftKey()
        {
            // Entries are positional and tagged F1–F18 in their trailing comments; the soft-key
            // bar receives the same handler that the keyboard uses.
            List<string> currentSoftKeyNames = new List<string> { 
                    "关闭.PNG",//F1
                    "标定",//F2
                    "",//F3
                    "",//F4
                    "",//F5
                    "",//F6
                    "",//F7
                    "",//F8
                    "保存.PNG",//F9
                    "",//F10
                    "",//F11
                    "",//F12
                    "",//F13
                    "",//F14
                    "",//F15
                    "测试.PNG",//F16
                    "设置.PNG",//F17
                    "" //F18
                };

            softKeyControl1.SetFormSoftKeys(currentSoftKeyNames, Form_Scale_Cfg_KeyUp);
        }

        private void cb_scale_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Loads the stored settings of the newly chosen platform into the fields; "kg" maps to
            // 0, "g" to 2 and any other unit to 1 (lb).
            stdData std = Form_scale.formScale.GetWeightStd(cb_scale.SelectedIndex);
            tb_max.Text = std.max.ToString();
            cb_unit.SelectedIndex = std.unit == "kg" ? 0 : std.unit == "g" ? 2 : 1;
            // ComboBox.SelectedIndex throws ArgumentOutOfRangeException below -1 or at or past the
            // item count, so a stored division must be -1 or within 0–17.
            cb_digital.SelectedIndex = std.digital;
        }

        /// <summary>
        /// Releases designer components, if any were created, before the base form's own disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a borderless 1024×512 form placed at (0, 256), with the soft-key bar across the
        /// bottom 100 pixels; the cb_scale hookup here is what refreshes the fields when the
        /// platform changes.
        /// </summary>
        private void InitializeComponent()
        {
            this.label2 = new System.Windows.Forms.Label();
            this.cb_unit = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cb_scale = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.Label9 = new System.Windows.Forms.Label();
            this.Label8 = new System.Windows.Forms.Label();
            this.tb_max = new System.Windows.Forms.TextBox();
            this.Label3 = new System.Windows.Forms.Label();
            this.softKeyControl1 = new SoftKeyControl();
            this.tb_std = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.cb_digital = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Location = new System.Drawing.Point(111, 132);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(75, 32);
            this.label2.TabIndex = 80;
            this.label2.Text = "单位";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cb_unit
            // 
            this.cb_unit.FormattingEnabled = true;
            this.cb_unit.Items.AddRange(new object[] {
            "kg",
            "lb",
            "g"});
            this.cb_unit.Location = new System.Drawing.Point(218, 139);
            this.cb_unit.Name = "cb_unit";
            this.cb_unit.Size = new System.Drawing.Size(210, 20);
            this.cb_unit.TabIndex = 79;
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Location = new System.Drawing.Point(111, 63);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(75, 32);
            this.label1.TabIndex = 78;
            this.label1.Text = "秤台";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cb_scale
            // 
            this.cb_scale.FormattingEnabled = true;
            this.cb_scale.Items.AddRange(new object[] {
            "Scale1",
            "Scale2"});
            this.cb_scale.Location = new System.Drawing.Point(218, 70);
            this.cb_scale.Name = "cb_scale";
            this.cb_scale.Size = new System.Drawing.Size(210, 20);
            this.cb_scale.TabIndex = 77;
            this.cb_scale.SelectedIndexChanged += new System.EventHandler(this.cb_scale_SelectedIndexChanged);
            // 
            // label7
            // 
            this.label7.BackColor = System.Drawing.Color.Transparent;
            this.label7.Location = new System.Drawing.Point(447, 202);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(140, 32);
            this.label7.TabIndex = 75;
            this.label7.Text = "X";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label6
            // 
            this.label6.BackColor = System.Drawing.Color.Transparent;
            this.label6.Location = new System.Drawing.Point(412, 163);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(85, 32);
            this.label6.TabIndex = 66;
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Label9
            // 
            this.Label9.BackColor = System.Drawing.Color.Transparent;
            this.Label9.Location = new System.Drawing.Point(880, 165);
            this.Label9.Name = "Label9";
            this.Label9.Size = new System.Drawing.Size(32, 32);
            this.Label9.TabIndex = 64;
            this.Label9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Label8
            // 
            this.Label8.BackColor = System.Drawing.Color.Transparent;
            this.Label8.Location = new System.Drawing.Point(881, 217);
            this.Label8.Name = "Label8";
            this.Label8.Size = new System.Drawing.Size(129, 32);
            this.Label8.TabIndex = 59;
            this.Label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tb_max
            // 
            this.tb_max.Location = new System.Drawing.Point(218, 209);
            this.tb_max.Name = "tb_max";
            this.tb_max.Size = new System.Drawing.Size(210, 21);
            this.tb_max.TabIndex = 50;
            // 
            // Label3
            // 
            this.Label3.BackColor = System.Drawing.Color.Transparent;
            this.Label3.Location = new System.Drawing.Point(111, 202);
            this.Label3.Name = "Label3";
            this.Label3.Size = new System.Drawing.Size(140, 32);
            this.Label3.TabIndex = 49;
            this.Label3.Text = ">|1|<";
            this.Label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // softKeyControl1
            // 
            this.softKeyControl1.CurrentMenuList = 0;
            this.softKeyControl1.Location = new System.Drawing.Point(0, 412);
            this.softKeyControl1.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.softKeyControl1.Name = "softKeyControl1";
            this.softKeyControl1.Size = new System.Drawing.Size(1024, 100);
            this.softKeyControl1.SoftkeyMap = null;
            this.softKeyControl1.TabIndex = 44;
            // 
            // tb_std
            // 
            this.tb_std.Location = new System.Drawing.Point(218, 273);
            this.tb_std.Name = "tb_std";
            this.tb_std.Size = new System.Drawing.Size(210, 21);
            this.tb_std.TabIndex = 82;
            // 
            // label4
            // 
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.Location = new System.Drawing.Point(111, 266);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(140, 32);
            this.label4.TabIndex = 81;
            this.label4.Text = "标定重量";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cb_digital
            // 
            this.cb_digital.FormattingEnabled = true;
            this.cb_digital.Items.AddRange(new object[] {
            "0.0001",
            "0.0002",
            "0.0005",
            "0.001",
            "0.002",
            "0.005",
            "0.01",
            "0.02",
            "0.05",
            "0.1",
            "0.2",
            "0.5",
            "1",
            "2",
            "5",
            "10",
            "20",
            "50"});
            this.cb_digital.Location = new System.Drawing.Point(482, 209);
            this.cb_digital.Name = "cb_digital";
            this.cb_digital.Size = new System.Drawing.Size(210, 20);
            this.cb_digital.TabIndex = 83;
            // 
            // Form_Scale_Cfg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(1024, 512);
            this.ControlBox = false;
            this.Controls.Add(this.cb_digital);
            this.Controls.Add(this.tb_std);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cb_unit);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cb_scale);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.Label9);
            this.Controls.Add(this.Label8);
            this.Controls.Add(this.tb_max);
            this.Controls.Add(this.Label3);
            this.Controls.Add(this.softKeyControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Location = new System.Drawing.Point(0, 256);
            this.Name = "Form_Scale_Cfg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Form_Scale_Cfg";
            this.Load += new System.EventHandler(this.Form_Scale_Cfg_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Form_Scale_Cfg_Paint);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Form_Scale_Cfg_KeyUp);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
