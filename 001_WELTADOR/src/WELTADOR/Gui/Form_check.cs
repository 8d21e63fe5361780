/*
 * Runs the check-and-feed stage of a mix task on a touch terminal. Form_check_Load fills a
 * MixProcess from the stored check and weight records, and from then on the mode string in
 * InitCommonVars.g_CurrentMixMode decides what each key, scan and timer tick does.
 * Form_check_KeyUp is the hub: it is fed by the form, by TextBox1, by the soft keys and by the
 * code itself. Return checks a scanned weight serial and saves a CheckInfo, F9 ends a mode's
 * stage, and F14 opens weighing and binds the new weights. CheckMixFinished moves the mode along
 * g_MixFinished, and ShowCurrentProcess redraws the screen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;
using DataAccess;
using InitGlobalVars;
using System.Text;
using System.IO;
using System.Linq;

namespace WELTADOR.Gui
{
	public class Form_check : GuiBaseForm
	{
		#region autogenerat code
		private SoftKeyControl softKeyControl1;
		private Panel panel1;
		/// <summary>
		/// Shows the step after the current one. ShowCurrentProcess rewrites it on every redraw;
		/// outside phase work it gets the "none" caption.
		/// </summary>
		private Label Label10;
		/// <summary>
		/// Shows the material or node to feed now. For control steps, which have no material code
		/// and no name, it gets the control caption instead of a material description.
		/// </summary>
		private Label Label9;
		/// <summary>
		/// Input box for scanned weight serials, subpackage counts and certificate entries. Its
		/// KeyUp also goes to Form_check_KeyUp, and the Return case acts only while this box has
		/// focus and holds text.
		/// </summary>
		private TextBox TextBox1;
		/// <summary>
		/// Countdown text from the timed process. Timer1_Tick also uses its BackColor as a record
		/// of the last state it reacted to, so a change of color marks a change of state.
		/// </summary>
		private Label Label8;
		/// <summary>
		/// Progress line. Depending on the mode it shows checked and unchecked totals, phase
		/// counts, stage counts or the subpackage total and index.
		/// </summary>
		private Label Label7;
		/// <summary>
		/// Process tip area. In the full-check modes it starts with the weight-match description
		/// that F2 toggles. In phase mode it shows the gross-weight prompt while a second scan is
		/// awaited.
		/// </summary>
		private Label Label6;
		private Label Label4;
		private Label Label3;
		private Label Label2;
		private Label Label1;
		private PictureBox pictureBox1;
		#endregion
        /// <summary>
        /// Created in Form_check_Load rather than by the designer. Form_check_Closing, MixFinished,
        /// WeightCheckFinished and the exit key disable it so that no tick runs while the form goes
        /// away.
        /// </summary>
        private System.Windows.Forms.Timer Timer1 = null;
        /// <summary>
        /// Re-entry guard for Timer1_Tick. It is 1 while a tick body runs and 0 otherwise, and it
        /// is switched only with Interlocked.Exchange.
        /// </summary>
        private int enter_timer_flag = 0;
        /// <summary>
        /// Holds whichever child dialog was opened last: an authorization select, a popup, the
        /// weighing form, the info form or the store form. The field is reused, so only the latest
        /// instance can be reached through it.
        /// </summary>
        protected Form Form_tmp = null;
        /// <summary>
        /// Built in Form_check_Load. Every key, tick and redraw path reads it without a null check,
        /// so none of them may run before Load.
        /// </summary>
        protected InitGlobalVars.MixProcess g_MixProcess = null;
        /// <summary>
        /// Override for the next saved check weight. "0" means no override; any other value makes
        /// SaveCheckInfo store this net and MixTareWeight instead of the recorded weight, and then
        /// SaveCheckInfo resets it to "0". CheckMixWeight and the partial-feed prompt set it.
        /// </summary>
        private String MixNetWeight = "0";
        private String MixTareWeight = "0";
        /// <summary>
        /// Serial of a weight that passed its first scan and now waits for a second scan of the
        /// same serial, which checks the gross weight on the scale. Empty when nothing is pending.
        /// </summary>
        private String MixWeightSerial = "";
        /// <summary>
        /// One-shot bypass for CheckMixWeight. It is set by the F4 cancel or when the weight cannot
        /// be measured; the next CheckMixWeight call then passes without reading the scale and
        /// clears it.
        /// </summary>
        private bool MixWeightDisable = false;
        /// <summary>
        /// Set when ShowCurrentProcess sends PLC start commands. While it is true on a PLC line,
        /// Timer1_Tick counts WaitPLCAckTimer once per 100 ms tick, and at 50 ticks (about 5
        /// seconds) it reads the node states itself.
        /// </summary>
        private bool WaitPLCAck = false;
        private int WaitPLCAckTimer = 0;
        /// <summary>
        /// Number of packages the operator entered and number of labels printed so far. F9 prints
        /// while SubpackageIndex is below SubpackageTotal and completes the work order once the two
        /// are equal; the exit key refuses while labels remain.
        /// </summary>
        private int SubpackageTotal = 0;
        private int SubpackageIndex = 0;
        private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Disposes resources used by this form.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_check));
            this.softKeyControl1 = new WELTADOR.Gui.SoftKeyControl();
            this.panel1 = new System.Windows.Forms.Panel();
            this.Label10 = new System.Windows.Forms.Label();
            this.Label9 = new System.Windows.Forms.Label();
            this.TextBox1 = new System.Windows.Forms.TextBox();
            this.Label8 = new System.Windows.Forms.Label();
            this.Label7 = new System.Windows.Forms.Label();
            this.Label6 = new System.Windows.Forms.Label();
            this.Label4 = new System.Windows.Forms.Label();
            this.Label3 = new System.Windows.Forms.Label();
            this.Label2 = new System.Windows.Forms.Label();
            this.Label1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // softKeyControl1
            // 
            this.softKeyControl1.CurrentMenuList = 0;
            this.softKeyControl1.Location = new System.Drawing.Point(0, 412);
            this.softKeyControl1.Margin = new System.Windows.Forms.Padding(6);
            this.softKeyControl1.Name = "softKeyControl1";
            this.softKeyControl1.Size = new System.Drawing.Size(1024, 100);
            this.softKeyControl1.SoftkeyMap = null;
            this.softKeyControl1.TabIndex = 19;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(9)))), ((int)(((byte)(95)))), ((int)(((byte)(168)))));
            this.panel1.Controls.Add(this.Label10);
            this.panel1.Controls.Add(this.Label9);
            this.panel1.Controls.Add(this.TextBox1);
            this.panel1.Controls.Add(this.Label8);
            this.panel1.Controls.Add(this.Label7);
            this.panel1.Controls.Add(this.Label6);
            this.panel1.Controls.Add(this.Label4);
            this.panel1.Controls.Add(this.Label3);
            this.panel1.Controls.Add(this.Label2);
            this.panel1.Controls.Add(this.Label1);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(9)))), ((int)(((byte)(95)))), ((int)(((byte)(168)))));
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1024, 512);
            this.panel1.TabIndex = 20;
            this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_paint);
            // 
            // Label10
            // 
            this.Label10.AutoSize = true;
            this.Label10.BackColor = System.Drawing.Color.Transparent;
            this.Label10.Font = new System.Drawing.Font("宋体", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Label10.ForeColor = System.Drawing.Color.LimeGreen;
            this.Label10.Location = new System.Drawing.Point(41, 181);
            this.Label10.Name = "Label10";
            this.Label10.Size = new System.Drawing.Size(188, 29);
            this.Label10.TabIndex = 22;
            this.Label10.Text = "当前物料:A料";
            // 
            // Label9
            // 
            this.Label9.AutoSize = true;
            this.Label9.BackColor = System.Drawing.Color.Transparent;
            this.Label9.Font = new System.Drawing.Font("宋体", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Label9.ForeColor = System.Drawing.Color.LimeGreen;
            this.Label9.Location = new System.Drawing.Point(41, 136);
            this.Label9.Name = "Label9";
            this.Label9.Size = new System.Drawing.Size(188, 29);
            this.Label9.TabIndex = 21;
            this.Label9.Text = "当前物料:A料";
            // 
            // TextBox1
            // 
            this.TextBox1.Location = new System.Drawing.Point(116, 226);
            this.TextBox1.Name = "TextBox1";
            this.TextBox1.Size = new System.Drawing.Size(394, 21);
            this.TextBox1.TabIndex = 20;
            this.TextBox1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Form_check_KeyUp);
            // 
            // Label8
            // 
            this.Label8.AutoSize = true;
            this.Label8.BackColor = System.Drawing.Color.Transparent;
            this.Label8.Font = new System.Drawing.Font("宋体", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Label8.ForeColor = System.Drawing.Color.LimeGreen;
            this.Label8.Location = new System.Drawing.Point(535, 226);
            this.Label8.Name = "Label8";
            this.Label8.Size = new System.Drawing.Size(0, 29);
            this.Label8.TabIndex = 19;
            // 
            // Label7
            // 
            this.Label7.AutoSize = true;
            this.Label7.BackColor = System.Drawing.Color.Transparent;
            this.Label7.Font = new System.Drawing.Font("宋体", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Label7.ForeColor = System.Drawing.Color.LimeGreen;
            this.Label7.Location = new System.Drawing.Point(41, 271);
            this.Label7.Name = "Label7";
            this.Label7.Size = new System.Drawing.Size(188, 29);
            this.Label7.TabIndex = 18;
            this.Label7.Text = "当前物料:A料";
            // 
            // Label6
            // 
            this.Label6.BackColor = System.Drawing.Color.Transparent;
            this.Label6.Font = new System.Drawing.Font("宋体", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Label6.ForeColor = System.Drawing.Color.LimeGreen;
            this.Label6.Location = new System.Drawing.Point(41, 316);
            this.Label6.Name = "Label6";
            this.Label6.Size = new System.Drawing.Size(933, 95);
            this.Label6.TabIndex = 17;
            // 
            // Label4
            // 
            this.Label4.AutoSize = true;
            this.Label4.BackColor = System.Drawing.Color.Transparent;
            this.Label4.Font = new System.Drawing.Font("宋体", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Label4.ForeColor = System.Drawing.Color.LimeGreen;
            this.Label4.Location = new System.Drawing.Point(597, 1);
            this.Label4.Name = "Label4";
            this.Label4.Size = new System.Drawing.Size(188, 29);
            this.Label4.TabIndex = 16;
            this.Label4.Text = "当前物料:A料";
            // 
            // Label3
            // 
            this.Label3.AutoSize = true;
            this.Label3.BackColor = System.Drawing.Color.Transparent;
            this.Label3.Font = new System.Drawing.Font("宋体", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Label3.ForeColor = System.Drawing.Color.LimeGreen;
            this.Label3.Location = new System.Drawing.Point(41, 1);
            this.Label3.Name = "Label3";
            this.Label3.Size = new System.Drawing.Size(188, 29);
            this.Label3.TabIndex = 15;
            this.Label3.Text = "当前物料:A料";
            // 
            // Label2
            // 
            this.Label2.AutoSize = true;
            this.Label2.BackColor = System.Drawing.Color.Transparent;
            this.Label2.Font = new System.Drawing.Font("宋体", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Label2.ForeColor = System.Drawing.Color.LimeGreen;
            this.Label2.Location = new System.Drawing.Point(41, 91);
            this.Label2.Name = "Label2";
            this.Label2.Size = new System.Drawing.Size(188, 29);
            this.Label2.TabIndex = 14;
            this.Label2.Text = "当前物料:A料";
            // 
            // Label1
            // 
            this.Label1.AutoSize = true;
            this.Label1.BackColor = System.Drawing.Color.Transparent;
            this.Label1.Font = new System.Drawing.Font("宋体", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Label1.ForeColor = System.Drawing.Color.LimeGreen;
            this.Label1.Location = new System.Drawing.Point(41, 46);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(188, 29);
            this.Label1.TabIndex = 13;
            this.Label1.Text = "当前物料:A料";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(50, 225);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(60, 40);
            this.pictureBox1.TabIndex = 12;
            this.pictureBox1.TabStop = false;
            // 
            // Form_check
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(1024, 512);
            this.Controls.Add(this.softKeyControl1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Location = new System.Drawing.Point(0, 256);
            this.Name = "Form_check";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Form_check";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_check_Closing);
            this.Load += new System.EventHandler(this.Form_check_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Form_check_Paint);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Form_check_KeyUp);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }
		/// <summary>
		/// Builds and restyles the controls, installs the soft keys, and takes the auto-lock time
		/// from configuration when it is numeric. Task data is not touched here; it is loaded in
		/// Form_check_Load.
		/// </summary>
		public Form_check()
		{
			InitializeComponent();
			InitializeControls();
            ShowCurrentSoftKey();
            if (InitGlobalVars.InitCommonVars.IsNumber(InitGlobalVars.InitCommonVars.g_AutoLockTime))
                this.AutoLockTime = int.Parse(InitGlobalVars.InitCommonVars.g_AutoLockTime);
		}
		/// <summary>
		/// Replaces the designer fonts and colors with the base form's fonts and a fixed palette.
		/// The designer's placeholder texts stay until ShowCurrentProcess writes the labels.
		/// </summary>
		private void InitializeControls()
		{
            // Only the two full-check modes start with the weight-match description in Label6,
            // because F2 toggles that description only in those modes.
            if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_FULL.ToString() || InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_FULLCUT.ToString())
                this.Label6.Text = InitGlobalVars.InitCommonVars.GetMatchWeightStr();
            this.Label1.Font = this.fontRegular18;
            this.Label2.Font = this.fontRegular18;
            this.Label3.Font = this.fontRegular18;
            this.Label4.Font = this.fontRegular18;
            this.Label1.ForeColor = Color.LightGray;
            this.Label2.ForeColor = Color.LightGray;
            this.Label3.ForeColor = Color.LightGray;
            this.Label4.ForeColor = Color.LightGray;
            this.TextBox1.Font = this.fontRegular18;
            this.Label9.Font = this.fontBold18;
            this.Label9.ForeColor = Color.LightGreen;
            this.Label10.Font = this.fontBold18;
            this.Label10.ForeColor = Color.LightBlue;
            this.Label7.Font = this.fontRegular24;
            this.Label7.ForeColor = Color.DarkBlue;
            this.Label8.Font = this.fontRegular18;
            this.Label8.ForeColor = Color.White;
            this.Label6.BackColor = Color.DarkOrange;
            this.Label6.ForeColor = Color.DarkRed;
            this.Label6.Font = this.fontRegular18;
            this.Label6.TextAlign = ContentAlignment.TopLeft;
		}
        protected void ShowCurrentSoftKey()
        {
            // Default soft key images, in the order of the function key cases in Form_check_KeyUp.
            List<String> soft_keys = new List<String>() { "关闭.PNG", "选择.PNG", "输入.PNG", "数字.PNG", "清皮.PNG", "秤台.PNG", "清零.PNG", "去皮.PNG", "打印.PNG", "信息.PNG", "称量.PNG" };
            String softkeys = InitGlobalVars.MFSConfig.Get("Form_check:Key");
            // A non-empty "Form_check:Key" setting replaces the whole default list. It is split on
            // commas with no trimming, so any spaces become part of the image names.
            if (!String.IsNullOrEmpty(softkeys)) soft_keys = softkeys.Split(',').ToList(); 
            this.softKeyControl1.SetFormSoftKeys(soft_keys, this.Form_check_KeyUp);
            // The byte values are System.Windows.Forms.Keys codes: 112 to 120 are F1 to F9, 124 is
            // F13 and 125 is F14. Each image therefore corresponds to a case of the switch in
            // Form_check_KeyUp. The map is assigned after SetFormSoftKeys.
            this.softKeyControl1.SoftkeyMap = new Dictionary<String, byte>() { { "关闭.PNG", 112 }, { "选择.PNG", 113 }, { "输入.PNG", 114 }, { "数字.PNG", 115 }, { "清皮.PNG", 116 }, { "秤台.PNG", 117 }, { "清零.PNG", 118 }, { "去皮.PNG", 119 }, { "打印.PNG", 120 }, { "信息.PNG", 124 }, { "称量.PNG", 125 } };
        }

		/// <summary>
		/// Fills the panel with a diagonal gradient. The 1280 by 960 rectangle is larger than the
		/// 1024 by 512 panel, so the whole panel is covered.
		/// </summary>
		private void panel1_paint(object sender, PaintEventArgs e) {
			Graphics g = e.Graphics;
			System.Drawing.Drawing2D.LinearGradientBrush myBrush = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(0, 0, 1280, 960), Color.FromArgb(5, 46, 112), Color.FromArgb(51, 153, 204), System.Drawing.Drawing2D.LinearGradientMode.ForwardDiagonal);
			g.FillRectangle(myBrush, new Rectangle(0, 0, 1280, 960)); 
		}

		/// <summary>
		/// Reloads state for the current process and task, resets the per-run fields, sets the
		/// input prompt by mode and starts the poll timer. In phase mode it asks CheckMixFinished
		/// first, and when that closes the form the timer is never started.
		/// </summary>
		protected virtual void Form_check_Load(object sender, EventArgs e)
		{
			// Both arrays go into shared globals. The weighing form opened by F14,
			// CheckMixFinished and ShowCurrentProcess read them again later.
			InitGlobalVars.InitCommonVars.g_CheckInfoArray = check_info.Load(InitGlobalVars.InitCommonVars.g_ProcessId, InitGlobalVars.InitCommonVars.g_TaskId);
            InitGlobalVars.InitCommonVars.g_WeightInfoArray = weight_info.Load(InitGlobalVars.InitCommonVars.g_ProcessId, InitGlobalVars.InitCommonVars.g_TaskId);
            // The MixProcess is built on the global arrays passed here. Its own CheckInfoArray and
            // WeightInfoArray are the lists the save methods append to.
            g_MixProcess = new InitGlobalVars.MixProcess(InitGlobalVars.InitCommonVars.g_WeightCheckArray, InitGlobalVars.InitCommonVars.g_CheckInfoArray, InitGlobalVars.InitCommonVars.g_MixTaskInfoArray);
            g_MixProcess.SetMode(InitGlobalVars.InitCommonVars.g_CurrentMixMode);
            // Per-run fields are cleared so that a pending gross-weight scan, an override weight,
            // a can code or a PLC wait from an earlier run cannot carry into this one.
            MixNetWeight = MixTareWeight = "0";
            MixWeightSerial = "";
            // Clearing the material eid re-arms ShowCurrentProcess, which compares against it so
            // that it sends PLC start commands or opens weighing only once per order.
            InitGlobalVars.InitCommonVars.g_CurrentMixMaterialEid = "";
            InitGlobalVars.InitCommonVars.g_CanCode = "";
            WaitPLCAck = false;
            WaitPLCAckTimer = 0;
            if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_FINISHED.ToString())
            {
                this.TextBox1.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_INPUT_CHECKSUCCESS_CAPTION);
            }
            else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_SUBPACKAGE.ToString())
            {
                this.TextBox1.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_INPUT_SUBPACKAGE_CAPTION);
            }
            else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_SAMPLE.ToString())
            {
                this.TextBox1.Text = "抽样检验";
            }
            else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.WASTE_WEIGHT.ToString())
            {
                this.TextBox1.Text = "废料称量";
            }
            else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_ADJUST.ToString())
            {
                // Adjust mode falls back to phase mode while unordered weights remain unchecked or
                // an ordered step is still current. Only the global string changes here:
                // process_info is not updated, and g_MixProcess keeps the mode passed to SetMode
                // above.
                if ((!g_MixProcess.OrderEnable && g_MixProcess.GetUncheckTotal() > 0) ||
                    (g_MixProcess.OrderEnable && g_MixProcess.CurrentOrder != null)
                    )
                    InitGlobalVars.InitCommonVars.g_CurrentMixMode = InitGlobalVars.CHECK_MODE.FORMULA_PHASE.ToString();
            }
            else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_PHASE.ToString())
            {
                // CheckMixFinished returns true only after the form has started closing, so Load
                // stops here without redrawing or starting the timer.
                if (CheckMixFinished()) return;         
            }
            ShowCurrentProcess();
            // The null check keeps a single timer and a single Tick subscription even if Load runs
            // again.
            if (this.Timer1 == null)
            {
                this.Timer1 = new System.Windows.Forms.Timer();
                // 100 ms per tick. The 50-tick PLC wait in Timer1_Tick depends on this value to
                // mean about 5 seconds.
                this.Timer1.Interval = 100;
                this.Timer1.Tick += new System.EventHandler(this.Timer1_Tick);
            }
            this.Timer1.Enabled = true;
		}
		/// <summary>
		/// Stops polling and turns the warning lamp off. It never cancels the close.
		/// </summary>
		protected virtual void Form_check_Closing(object sender, CancelEventArgs e)
        {
            if (this.Timer1 != null) this.Timer1.Enabled = false;
            ShowWarningLed(InitGlobalVars.WARNLED.LED_NONE);
		}
        /// <summary>
        /// Does work only in phase mode. It drives the timed countdown, completes control nodes
        /// that need no material, and after a PLC wait timeout reads the node states and records
        /// the finished nodes.
        /// </summary>
        protected virtual void Timer1_Tick(object sender, System.EventArgs e)
        {
            // Called on every tick, outside the re-entry guard, so it runs even when the body
            // below is skipped.
            CheckLockEvent(Timer1);
            // Exchange returns the old value, so only a tick that finds 0 runs the body. Dialogs
            // opened inside the body pump messages, which lets Timer1 tick again on the UI thread
            // in the middle of it. Those nested ticks find 1 and skip. The flag returns to 0 at
            // the end of the body.
            if (System.Threading.Interlocked.Exchange(ref enter_timer_flag, 1) == 0)
            {
                if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_PHASE.ToString())
                {
                        // CheckTimerTick returns the countdown text, and its markers pick the
                        // color: 超时 (overtime) is red, 可以 (ready) is green and 还有 (remaining) is
                        // blue. The color test keeps a branch from repeating while its state
                        // holds, so the ready branch's save runs once per transition.
                        if (g_MixProcess.TimeEnable)
                        {
                            this.Label8.Text = g_MixProcess.CheckTimerTick();
                            if (this.Label8.Text.IndexOf("超时") >= 0 && this.Label8.BackColor != Color.Red)
                            {
                                this.Label8.BackColor = Color.Red;
                            }
                            else if (this.Label8.Text.IndexOf("可以") >= 0 && this.Label8.BackColor != Color.Green)
                            {
                                // On entering the ready state, a control node (empty material
                                // code) is completed on non-PLC lines once all six control values
                                // pass. CheckControlValue returns true at once for slots without a
                                // numeric range and prompts the operator for the others.
                                this.Label8.BackColor = Color.Green;
                                if (InitGlobalVars.InitCommonVars.g_Line1Setup != InitGlobalVars.LINE1_SETUP.LINE1_PLC1 && 
                                    InitGlobalVars.InitCommonVars.g_Line1Setup != InitGlobalVars.LINE1_SETUP.LINE1_PLC2 &&
                                    this.g_MixProcess.CurrentOrder != null && this.g_MixProcess.CurrentOrder.MixInfo.material_code == "" && 
                                    CheckControlValue(InitGlobalVars.InitCommonVars.g_MixControl1, this.g_MixProcess.CurrentOrder.MixInfo.ControlValue1) &&
                                    CheckControlValue(InitGlobalVars.InitCommonVars.g_MixControl2, this.g_MixProcess.CurrentOrder.MixInfo.ControlValue2) &&
                                    CheckControlValue(InitGlobalVars.InitCommonVars.g_MixControl3, this.g_MixProcess.CurrentOrder.MixInfo.ControlValue3) &&
                                    CheckControlValue(InitGlobalVars.InitCommonVars.g_MixControl4, this.g_MixProcess.CurrentOrder.MixInfo.ControlValue4) &&
                                    CheckControlValue(InitGlobalVars.InitCommonVars.g_MixControl5, this.g_MixProcess.CurrentOrder.MixInfo.ControlValue5) &&
                                    CheckControlValue(InitGlobalVars.InitCommonVars.g_MixControl6, this.g_MixProcess.CurrentOrder.MixInfo.ControlValue6))
                                {
                                    // When the save fails, BackColor is set back to Transparent.
                                    // The next tick that still shows the ready marker then enters
                                    // this branch again and retries.
                                    if (this.SaveControlInfo())
                                    {
                                        this.g_MixProcess.SetChecked();
                                        if (!this.CheckMixFinished())
                                            ShowCurrentProcess();
                                    }
                                    else this.Label8.BackColor = Color.Transparent;     //上传失败,下次计时重试
                                }
                                else { 
                                    // A material node or a rejected control value only triggers a
                                    // redraw. ShowCurrentProcess then decides whether to open
                                    // weighing for the current order.
                                    ShowCurrentProcess();
                                } 
                            }
                            else if (this.Label8.Text.IndexOf("还有") >= 0 && this.Label8.BackColor != Color.Blue)
                            {
                                this.Label8.BackColor = Color.Blue;
                            }
                        }
                        else if(g_MixProcess.OrderEnable)
                        {
                            // Ordered mode without timing has no color gate. On each tick where
                            // the current order is a control node, its control values are prompted
                            // for again until they pass and the save succeeds.
                            this.Label8.Text = "";
                            if (InitGlobalVars.InitCommonVars.g_Line1Setup != InitGlobalVars.LINE1_SETUP.LINE1_PLC1 &&
                                InitGlobalVars.InitCommonVars.g_Line1Setup != InitGlobalVars.LINE1_SETUP.LINE1_PLC2 && 
                                this.g_MixProcess.CurrentOrder != null && this.g_MixProcess.CurrentOrder.MixInfo.material_code == "" &&
                                CheckControlValue(InitGlobalVars.InitCommonVars.g_MixControl1, this.g_MixProcess.CurrentOrder.MixInfo.ControlValue1) &&
                                CheckControlValue(InitGlobalVars.InitCommonVars.g_MixControl2, this.g_MixProcess.CurrentOrder.MixInfo.ControlValue2) &&
                                CheckControlValue(InitGlobalVars.InitCommonVars.g_MixControl3, this.g_MixProcess.CurrentOrder.MixInfo.ControlValue3) &&
                                CheckControlValue(InitGlobalVars.InitCommonVars.g_MixControl4, this.g_MixProcess.CurrentOrder.MixInfo.ControlValue4) &&
                                CheckControlValue(InitGlobalVars.InitCommonVars.g_MixControl5, this.g_MixProcess.CurrentOrder.MixInfo.ControlValue5) &&
                                CheckControlValue(InitGlobalVars.InitCommonVars.g_MixControl6, this.g_MixProcess.CurrentOrder.MixInfo.ControlValue6))
                            {
                                if (this.SaveControlInfo())
                                {
                                    this.g_MixProcess.SetChecked();
                                    if (!this.CheckMixFinished())
                                        ShowCurrentProcess();
                                }
                            }
                        }
                        // re_show_flag is raised only on PLC lines with order or time control
                        // while a start acknowledgement is awaited. The counter grows by one per
                        // tick, so the active read happens on the 50th tick.
                        bool re_show_flag = false;
                        if (InitGlobalVars.InitCommonVars.g_Line1Setup == InitGlobalVars.LINE1_SETUP.LINE1_PLC1 ||
                            InitGlobalVars.InitCommonVars.g_Line1Setup == InitGlobalVars.LINE1_SETUP.LINE1_PLC2
                            )
                            if ((g_MixProcess.OrderEnable) || (g_MixProcess.TimeEnable))
                                if (this.WaitPLCAck)     //下发开始,等待反馈
                                    if (++this.WaitPLCAckTimer >= 50)
                                        re_show_flag = true;
                        // Reads every order in the same interval_order group as the current order.
                        // Orders with Total above 0 already count as read. The others are queried
                        // with command "106" through the line's MixSendCmd, and those whose status
                        // then reads "1" are recorded below.
                        if (re_show_flag)       //超时,主动读
                        {
                            int group_count = 0;
                            int read_ok_count = 0;
                            string interval_order = this.g_MixProcess.CurrentOrder.MixInfo.interval_order;
                            // Resetting the counter means a group that stays incomplete is read
                            // again 50 ticks later.
                            this.WaitPLCAckTimer = 0;
                            foreach (InitGlobalVars.MixOrder od in this.g_MixProcess.OrderListArray)
                            {
                                if (od.MixInfo.interval_order == interval_order)
                                {
                                    group_count++;
                                    if (od.Total > 0)
                                    {
                                        read_ok_count++;
                                    }
                                    else if (((InitGlobalVars.InitCommonVars.g_Line1Setup == InitGlobalVars.LINE1_SETUP.LINE1_PLC1 &&
                                        InitGlobalVars.PlcProcess.MixSendCmd(InitGlobalVars.InitCommonVars.g_ProcessInfo, od.MixInfo, "106")) ||
                                        (InitGlobalVars.InitCommonVars.g_Line1Setup == InitGlobalVars.LINE1_SETUP.LINE1_PLC2 &&
                                        InitGlobalVars.PlcProcess.MixSendCmd(od.MixInfo, "106"))) && 
                                        od.MixInfo.status == "1")
                                    {
                                        InitGlobalVars.InitCommonVars.WriteLog("", "Read node state");
                                        // A formula node carries a material. A WeightInfo is
                                        // created from the TaskInfo with the same BOM eid, using
                                        // the weight reported by the PLC, and is then saved as a
                                        // check and bound to the order.
                                        if (od.MixInfo.MC_Code == InitGlobalVars.MIX_PROCESS.MP_FORMULA)
                                        {
                                            foreach (TaskInfo ti in InitGlobalVars.InitCommonVars.g_TaskInfoArray)
                                            {
                                                if (ti.MTFTaskBomEid == od.MixInfo.MTFTaskBomEid)
                                                {
                                                    if (this.SaveWeightInfo(ti, od.MixInfo.material_weight))
                                                    {
                                                        // SaveWeightInfo appends its new record to
                                                        // WeightInfoArray only when it returns true, so the
                                                        // last element here is that record.
                                                        this.g_MixProcess.CurrentWeightInfo = (WeightInfo)this.g_MixProcess.WeightInfoArray[this.g_MixProcess.WeightInfoArray.Count - 1];
                                                        // Also added to the global list, so later
                                                        // weighing-end checks see it.
                                                        InitGlobalVars.InitCommonVars.g_WeightInfoArray.Add(this.g_MixProcess.CurrentWeightInfo);
                                                        if (this.SaveCheckInfo())
                                                        {
                                                            read_ok_count++;
                                                            // The serial list stops the same weight from being
                                                            // counted twice when the group is read again.
                                                            if (od.Serials.IndexOf(g_MixProcess.CurrentWeightInfo.weight_serial) < 0)
                                                            {
                                                                od.Total++;
                                                                od.Serials.Add(this.g_MixProcess.CurrentWeightInfo.weight_serial);
                                                            }
                                                            this.g_MixProcess.SetChecked(this.g_MixProcess.CurrentWeightInfo.weight_serial);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else if (od.MixInfo.MixPause == "0")
                                        {
                                            this.g_MixProcess.CurrentOrder = od;
                                            this.SaveControlInfo();
                                            this.g_MixProcess.SetChecked();
                                            read_ok_count++;      
                                        }
                                    }
                                }
                            }
                            // Nothing changes unless at least one member was read. The wait ends
                            // only when every member is done. Example: in a group of 3 with one
                            // member already fed and one read now, read_ok_count is 2, group_count
                            // is 3, and the wait continues for the third.
                            if (read_ok_count > 0)
                            {
                                if (read_ok_count >= group_count) this.WaitPLCAck = false;
                                if (!this.CheckMixFinished())
                                    ShowCurrentProcess();
                            }
                        }
                }
                System.Threading.Interlocked.Exchange(ref enter_timer_flag, 0);
            }
        }
        /// <summary>
        /// Splits a control range "min-max" at the first '-' that is not the first character.
        /// "20-30" gives "20" and "30"; "25" gives "25" and ""; "-5" keeps "-5" as the min with no
        /// max, so a leading minus reads as a negative single value.
        /// </summary>
        private void GetControlValue(String value, ref String min, ref String max)
        {
            if (value.IndexOf("-") > 0)
            {
                min = value.Substring(0, value.IndexOf("-"));
                max = value.Substring(value.IndexOf("-") + 1);
            }
            else
            {
                min = value;
                max = "";
            }
        }
        /// <summary>
        /// Builds display text from the g_MaterialDisplay pattern. C, M, P, B and N are replaced by
        /// the material code, name, phase, batch and weight, and any other character is copied as
        /// is. The pattern "C(M)" with code 1001 and name Salt gives "1001(Salt)". A null task
        /// gives "".
        /// </summary>
        private String GetMaterialDisplayInfo(MixTaskInfo task)
        {
            Char[] format_char = InitGlobalVars.InitCommonVars.g_MaterialDisplay.ToCharArray();
            String ret = "";
            if (task != null)
            {
                foreach (Char c in format_char)
                {
                    if (c == 'C') ret += task.material_code;
                    else if (c == 'M') ret += task.material_name;
                    else if (c == 'P') ret += task.material_phase;
                    else if (c == 'B') ret += task.material_batch;
                    else if (c == 'N') ret += task.material_weight;
                    else ret += c.ToString();
                }
            }
            return ret;
        }
        /// <summary>
        /// Writes the target weight and a symmetric tolerance into globals for ShowProgressBar, in
        /// the scale's display unit. total is in kg. A 'd' in the error entry marks an absolute
        /// tolerance in grams; otherwise the entry is a percentage. Parse errors are swallowed, and
        /// globals assigned before the error keep their new values.
        /// </summary>
        private void SetWeightMatchValue(double total)
        {
            try
            {
                String error = "0";
                if (!String.IsNullOrEmpty(InitGlobalVars.InitCommonVars.g_WeightMatchError))
                {
                    // One entry per scale, in scale order, with the active scale number counted
                    // from 1. For "1,2d", scale 2 uses "2d". With no scales, or with a scale
                    // number beyond the list, the first entry is used.
                    String[] merr = InitGlobalVars.InitCommonVars.g_WeightMatchError.Split(',');
                    if ((GetScaleCount() == 0) || (merr.Length < GetActiveScaleNo()))
                        error = merr[0];
                    else error = merr[GetActiveScaleNo() - 1];
                }
                // Absolute case: "5d" on a kg display gives 0.005 either side of total. On a gram
                // display the tolerance stays 5 and the target becomes total × 1000.
                if (error.IndexOf("d") >= 0)
                {
                    error = error.Replace("d", "");
                    if (GetScaleDisplayUint() == "kg")
                    {
                        InitGlobalVars.InitCommonVars.g_MaterialWeight = total.ToString();
                        InitGlobalVars.InitCommonVars.g_MaterialErrorPos = (double.Parse(error) / 1000.0).ToString();
                        InitGlobalVars.InitCommonVars.g_MaterialErrorNeg = (double.Parse(error) / 1000.0).ToString();
                    }
                    else
                    {
                        InitGlobalVars.InitCommonVars.g_MaterialWeight = (total * 1000.0).ToString();
                        InitGlobalVars.InitCommonVars.g_MaterialErrorPos = error.ToString();
                        InitGlobalVars.InitCommonVars.g_MaterialErrorNeg = error.ToString();
                    }
                }
                else
                {
                    // Percentage case: total 2.5 with error "2" gives 0.05 on a kg display, or
                    // target 2500 with tolerance 50 on a gram display (2.5 × 2 × 10).
                    if (GetScaleDisplayUint() == "kg")
                    {
                        InitGlobalVars.InitCommonVars.g_MaterialWeight = total.ToString();
                        InitGlobalVars.InitCommonVars.g_MaterialErrorPos = (total * double.Parse(error) / 100.0).ToString();
                        InitGlobalVars.InitCommonVars.g_MaterialErrorNeg = (total * double.Parse(error) / 100.0).ToString();
                    }
                    else
                    {
                        InitGlobalVars.InitCommonVars.g_MaterialWeight = (total * 1000.0).ToString();
                        InitGlobalVars.InitCommonVars.g_MaterialErrorPos = (total * double.Parse(error) * 10.0).ToString();
                        InitGlobalVars.InitCommonVars.g_MaterialErrorNeg = (total * double.Parse(error) * 10.0).ToString();
                    }
                }
            }
            catch { }
        }
		/// <summary>
		/// Central key handler. It is fed by the form, by TextBox1, by the soft keys and by
		/// internal calls that raise F12 and F14. What a key does depends on g_CurrentMixMode.
		/// </summary>
		protected virtual void Form_check_KeyUp(object sender, KeyEventArgs e)
		{
			// The base handler sees every key first, including the keys the switch ignores.
			GuiBaseForm_KeyUp(sender, e);
			switch (e.KeyCode) {
                // Escape and F1 leave the form after mode-specific guards and a save-and-exit
                // confirmation. With Ctrl held they do nothing here.
                case Keys.Escape:
                case Keys.F1:
                    if (e.Control) break;
                    if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_FULL.ToString())
                    {
                        // With g_CompleteMatch "2", leaving full check first resets the stored
                        // feed-check state. If that reset fails, the operator stays on the form.
                        if (InitGlobalVars.InitCommonVars.g_CompleteMatch == "2") //复核后投料需取消复核状态
                        {
                            if (!weight_info_m.Uncheck(InitGlobalVars.InitCommonVars.g_TaskId, InitGlobalVars.InitCommonVars.g_ProductQry))
                            {
                                Form_popup.ShowDialog("取消投料复核失败", POPUP_BUTTONS.OK);
                                break;
                            }
                        }
                    }
                    else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_PHASE.ToString())
                    {
                        // Leaving with a phase or an ordered stage half done needs a confirmation
                        // and then an authorization through Form_select. Declining either one
                        // keeps the form open.
                        if (g_MixProcess.PhaseEnable && g_MixProcess.GetUncheckPhase() > 0)
                        {
                            if (Form_popup.ShowDialog(g_MixProcess.GetPhase() + "相投料结束后,才能退出", POPUP_BUTTONS.OKCancel) != System.Windows.Forms.DialogResult.Yes) return;
                            Form_tmp = new Form_select();
                            if (this.Form_tmp.ShowDialog() != DialogResult.Yes) return;
                        }
                        if (g_MixProcess.OrderEnable && g_MixProcess.GetCheckedOrder() > 0 && g_MixProcess.GetUnchekedOrder() > 0)
                        {
                            if (Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MIXMATCH_BUG, POPUP_BUTTONS.OKCancel, null) != System.Windows.Forms.DialogResult.Yes) return;
                            Form_tmp = new Form_select();
                            if (this.Form_tmp.ShowDialog() != DialogResult.Yes) return;
                        }
                    }
                    else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_SUBPACKAGE.ToString())
                    {
                        // Exit is refused while labels remain to be printed for the entered
                        // package count.
                        if (SubpackageTotal > SubpackageIndex)
                        {
                            Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_SUBPACKAGE_EXIT, POPUP_BUTTONS.OK, null);
                            break;
                        }
                    }
                    if (Form_popup.ShowDialog(
                        InitGlobalVars.LANG_ID.FORM_POPUP_SAVEEXIT_CAPTION
                        , POPUP_BUTTONS.OKCancel, null) == System.Windows.Forms.DialogResult.Yes)
                    {
                        // The timer is stopped before Close; Form_check_Closing would also stop
                        // it.
                        if (Timer1.Enabled) Timer1.Enabled = false;
                        this.Close();
                    }
					break;
                // F2 toggles the weight-match mode between "0" (no weight check) and the mode that
                // fits the process: "3" per container, "2" for the whole batch, "1" per material.
                // CheckFormulaWeight branches on this value.
                case Keys.F2: //切换总量,目标重复核,分相重复核,分罐重复核
                    if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_FULL.ToString()
                        || InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_FULLCUT.ToString())
                    {
                        if (g_MixProcess.ContainerEnable)
                        {
                            if (InitGlobalVars.InitCommonVars.g_WeightMatchMode == "0")
                                InitGlobalVars.InitCommonVars.g_WeightMatchMode = "3";
                            else InitGlobalVars.InitCommonVars.g_WeightMatchMode = "0";
                        }
                        else if (g_MixProcess.BatchEnable)
                        {
                            if (InitGlobalVars.InitCommonVars.g_WeightMatchMode == "0")
                                InitGlobalVars.InitCommonVars.g_WeightMatchMode = "2";
                            else InitGlobalVars.InitCommonVars.g_WeightMatchMode = "0";
                        }
                        else
                        {
                            if (InitGlobalVars.InitCommonVars.g_WeightMatchMode == "0")
                                InitGlobalVars.InitCommonVars.g_WeightMatchMode = "1";
                            else InitGlobalVars.InitCommonVars.g_WeightMatchMode = "0";
                        }
                        // When Label6 shows a process tip, the new match mode is shown for one
                        // second and the tip is then restored. Refresh is needed because Sleep
                        // blocks the UI thread, so the text would otherwise never be painted.
                        if(this.Label6.Text.IndexOf("工艺提示") >= 0)
                        {
                            String beforeText = this.Label6.Text;
                            this.Label6.Text = InitGlobalVars.InitCommonVars.GetMatchWeightStr();
                            this.Label6.Refresh();
                            Thread.Sleep(1000);
                            this.Label6.Text = beforeText;
                        }
                        else
                        {
                            this.Label6.Text = InitGlobalVars.InitCommonVars.GetMatchWeightStr();
                        }
                    }
					break;
                // F3 selects the phase or the can for the next feed.
                case Keys.F3: //下一相
                    if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_FULL.ToString())
                    {
                        // In full check with phases, the operator types a phase and only its first
                        // character is used. If the phase has nothing left, a popup says either
                        // that no phase applies or that the phase is finished.
                        if (g_MixProcess.PhaseEnable)
                        {
                            if (Form_input.ShowDialog(InitGlobalVars.LANG_ID.FORM_INPUT_CHECKPHASE_CAPTION, true) == DialogResult.Yes
                                && Form_input.ReturnString != "")
                            {
                                g_MixProcess.SetPhase(Form_input.ReturnString.Substring(0, 1));
                                if (g_MixProcess.GetUncheckPhase() == 0)
                                {
                                    if (g_MixProcess.GetCheckedPhase() == 0)
                                    {
                                        this.Form_tmp = new Form_popup(InitGlobalVars.LANG_ID.FORM_POPUP_PHASE_NONE, POPUP_BUTTONS.OK);
                                        this.Form_tmp.ShowDialog();
                                    }
                                    else
                                    {
                                        this.Form_tmp = new Form_popup(String.Format(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_PHASE_FINISH), Form_input.ReturnString), POPUP_BUTTONS.OK);
                                        this.Form_tmp.ShowDialog();
                                    }    
                                }
                                ShowCurrentProcess();
                            }
                        }
                    }
                    else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_PHASE.ToString())
                    {
                        // Phase-feed sub-modes: "2" selects a phase. "3", "4" and "5" take a can
                        // code, and "5" also requires it to equal the current order's mixpos_code,
                        // ignoring case; otherwise the code is cleared.
                        if (InitGlobalVars.InitCommonVars.g_SingleTouliaoMode == "2")
                        {
                            if (Form_input.ShowDialog(InitGlobalVars.LANG_ID.FORM_INPUT_CHECKPHASE_CAPTION, true) == DialogResult.Yes
                                && Form_input.ReturnString != "")
                                g_MixProcess.SetPhase(Form_input.ReturnString.Substring(0, 1));
                        }
                        else if (InitGlobalVars.InitCommonVars.g_SingleTouliaoMode == "3" ||
                                 InitGlobalVars.InitCommonVars.g_SingleTouliaoMode == "4" ||
                                 InitGlobalVars.InitCommonVars.g_SingleTouliaoMode == "5")
                        {
                            if (Form_input.ShowDialog(InitGlobalVars.LANG_ID.FORM_INPUT_MIXCAN_CAPTION, true) == DialogResult.Yes
                                && Form_input.ReturnString != "")
                            {
                                InitGlobalVars.InitCommonVars.g_CanCode = Form_input.ReturnString;
                                if (InitGlobalVars.InitCommonVars.g_SingleTouliaoMode == "5" &&
                                    g_MixProcess.CurrentOrder != null &&
                                    String.Compare(InitGlobalVars.InitCommonVars.g_CanCode, g_MixProcess.CurrentOrder.MixInfo.mixpos_code, true) != 0)
                                {
                                    InitGlobalVars.InitCommonVars.g_CanCode = "";
                                    this.Form_tmp = new Form_popup(InitGlobalVars.LANG_ID.FORM_POPUP_MIXCAN_ERROR, POPUP_BUTTONS.OK);
                                    this.Form_tmp.ShowDialog();
                                }
                            }
                        }
                    }
                    break;
                // F4 enters a tare from the keyboard in weighing-type modes. In phase mode it
                // cancels either the pending gross-weight check or the current order's feed.
                case Keys.F4:
                    if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_FULL.ToString()
                        || InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_FULLCUT.ToString()
                        || InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_SUBPACKAGE.ToString()
                        || InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.WASTE_WEIGHT.ToString())
                    {
                        if (Form_input.ShowDialog(InitGlobalVars.LangString.Get(
                            InitGlobalVars.LANG_ID.FORM_INPUT_TARE_CAPTION),
                            this.GetScaleDisplayUint(), true) == System.Windows.Forms.DialogResult.Yes
                            && Form_input.ReturnString != "")
                            DoScaleKeyboardTare(Form_input.ReturnString, false);
                    }
                    else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_PHASE.ToString())         //取消投料设置
                    {
                        // A gross-weight check is pending when weight matching is on and
                        // MixWeightSerial is set. Cancelling only sets MixWeightDisable, so the
                        // next scan of that serial passes CheckMixWeight without measuring.
                        if (InitGlobalVars.InitCommonVars.g_MixWeightMatch != "0" &&
                            !String.IsNullOrEmpty(MixWeightSerial))
                        {
                            if (Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_WEIGHTMATCH_CANCEL, POPUP_BUTTONS.OKCancel, null) == System.Windows.Forms.DialogResult.Yes)
                            {
                                //取消称重
                                if (InitGlobalVars.SignerConfig.Get("MixWeightMatchSkip") == "1")
                                {
                                    //权限验证
                                    this.Form_tmp = new Form_select();
                                    // With "MixWeightMatchSkip" set to "1", the cancel needs an
                                    // authorization and is logged with the authorizing user.
                                    // Refusing returns and leaves the check pending.
                                    if (this.Form_tmp.ShowDialog() != DialogResult.Yes) return;
                                    log_info.Insert(new LogInfo("复重取消", String.Format("{0}复核投料重量取消,{1}确认", MixWeightSerial
                                        , InitGlobalVars.InitCommonVars.g_Select_Grade_User),
                                        InitGlobalVars.InitCommonVars.g_Select_User, InitGlobalVars.InitCommonVars.g_Select_Check_User),
                                        true, InitGlobalVars.InitCommonVars.g_OnOffLine == InitGlobalVars.ONOFFLINE.LINE_ON && InitGlobalVars.InitCommonVars.g_OnOffLineFlag);
                                }
                                MixWeightDisable = true;
                            }
                        }
                        else
                        {
                            if(Form_popup.ShowDialog("是否确认取消该物料投料?", POPUP_BUTTONS.OKCancel) == System.Windows.Forms.DialogResult.Yes)
                            {
                                this.Form_tmp = new Form_select();
                                // Cancelling a feed needs an authorization. Every serial of the
                                // current order is then marked checked and saved with status "4"
                                // instead of the normal status.
                                if (this.Form_tmp.ShowDialog() == DialogResult.Yes)
                                {
                                    if (g_MixProcess.CurrentOrder != null)
                                    foreach(String serial in g_MixProcess.CurrentOrder.Serials)
                                    {
                                        // When "MixMatchSkip" is "1", each serial needs its own
                                        // authorization. A refused serial is skipped and stays
                                        // unchecked.
                                        if (InitGlobalVars.SignerConfig.Get("MixMatchSkip") == "1")
                                        {
                                            //权限验证
                                            this.Form_tmp = new Form_select();
                                            if (this.Form_tmp.ShowDialog() != DialogResult.Yes)
                                            {
                                                continue;
                                            }
                                            log_info.Insert(new LogInfo("投料取消", String.Format("{0}取消投料,{1}确认", serial
                                                    , InitGlobalVars.InitCommonVars.g_Select_Grade_User),
                                                    InitGlobalVars.InitCommonVars.g_Select_User, InitGlobalVars.InitCommonVars.g_Select_Check_User),
                                                    true, InitGlobalVars.InitCommonVars.g_OnOffLine == InitGlobalVars.ONOFFLINE.LINE_ON && InitGlobalVars.InitCommonVars.g_OnOffLineFlag);
                                        }
                                        g_MixProcess.SetChecked(serial);
                                        this.SaveCheckInfo("4");
                                    }
                                    // Cancelling may finish the stage; otherwise the screen is
                                    // redrawn for the next order.
                                    if (!this.CheckMixFinished())
                                        ShowCurrentProcess();
                                }
                            }
                        }
                    }
                    break;
                // F5 to F8 pass scale commands (clear tare, next scale, zero, push-button tare) to
                // the base form, for the active scale where a scale number applies.
                case Keys.F5:
                    this.DoScaleClearTare(this.GetActiveScaleNo(), true);
                    break;
                case Keys.F6:
                    this.DoScaleSelectNextCmd(true);
                    break;
                case Keys.F7:
                    this.DoScaleZeroCmd(this.GetActiveScaleNo(), true);
                    break;
                case Keys.F8:
                    this.DoScalePushButtonTare(this.GetActiveScaleNo(), true);
                    break;
                // F9 ends the current mode's stage; what that means differs per mode.
                case Keys.F9:
                    if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_FULLCUT.ToString())
                    {
                        // Full check with cut can end only once every weight has been checked.
                        if (g_MixProcess.GetUncheckTotal() == 0)
                            this.WeightCheckFinished();
                    }
                    else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_PHASE.ToString())
                    {
                        // A paused control node (no material code, MixPause "1") is not completed
                        // by the PLC read. F9 lets the operator confirm it, and it is saved the
                        // same way the timer path saves a node.
                        if (this.g_MixProcess.CurrentOrder != null &&
                            this.g_MixProcess.CurrentOrder.MixInfo.material_code == "" &&
                            this.g_MixProcess.CurrentOrder.MixInfo.MixPause == "1")
                        {
                            if (Form_popup.ShowDialog("是否确认该工艺节点完成?", POPUP_BUTTONS.OKCancel) == System.Windows.Forms.DialogResult.Yes &&
                                this.SaveControlInfo())
                            {
                                this.g_MixProcess.SetChecked();
                                if (!this.CheckMixFinished())
                                    ShowCurrentProcess();
                            }
                        }
                    }
                    else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_SUBPACKAGE.ToString())
                    {
                        // A package count must have been entered with Return first. Without one,
                        // F9 only repeats the prompt.
                        if (SubpackageTotal > 0)
                        {
                            // While packages remain, each F9 weighs or enters one package and
                            // prints one label for it.
                            if (SubpackageIndex != SubpackageTotal)
                            {
                                String subpackage_num = "1";
                                double subpackage_taret_weight = 0.0;
                                double subpackage_weight = 0.0;
                                // g_SubPackageOut picks the weight source. "0" asks for a quantity
                                // and uses the summed check weights. "2", "3" and "4", or a
                                // terminal with no scale, ask for a weight. Any other value reads
                                // the scale.
                                if (InitGlobalVars.InitCommonVars.g_SubPackageOut != "0")
                                {
                                    if ((GetScaleCount() == 0) ||
                                         (InitGlobalVars.InitCommonVars.g_SubPackageOut == "2") ||
                                         (InitGlobalVars.InitCommonVars.g_SubPackageOut == "3") ||
                                         (InitGlobalVars.InitCommonVars.g_SubPackageOut == "4"))
                                    {
                                        Form_input.ReturnString = "";
                                        // The weight prompt is prefilled: "3" with the task head's
                                        // product weight and "4" with the process total weight.
                                        // The other cases start empty.
                                        if (InitGlobalVars.InitCommonVars.g_SubPackageOut == "3" &&
                                            InitGlobalVars.InitCommonVars.g_CurrentTaskHead != null)
                                            Form_input.ReturnString = double.Parse(InitGlobalVars.InitCommonVars.g_CurrentTaskHead.Product_Weight).ToString();
                                        else if (InitGlobalVars.InitCommonVars.g_SubPackageOut == "4")
                                            Form_input.ReturnString = this.g_MixProcess.GetTotalWeight().ToString();
                                        if (Form_input.ShowDialog("请输入产出重量:", false, POPUP_BUTTONS.NO) != DialogResult.Yes || !InitGlobalVars.InitCommonVars.IsNumber(Form_input.ReturnString))
                                            return;
                                        subpackage_weight = double.Parse(Form_input.ReturnString);
                                    }
                                    else
                                    {
                                        // Any scale warning aborts before reading; AssertWarning
                                        // has already shown the message.
                                        if (this.AssertWarning(new List<CHECK_WARNING>() { 
                    CHECK_WARNING.SCALE_TARE_FAIL, CHECK_WARNING.SCALE_IS_MOTION, CHECK_WARNING.SCALE_CAPACITY_OVER, CHECK_WARNING.SCALE_ZERO_UNDER, CHECK_WARNING.SCALE_STATUS_INVALID }, InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTUNABLE_CAPTION)))
                                            return;
                                        // Net and tare come from the base form as strings. A zero
                                        // net reading is refused, and no label is printed.
                                        subpackage_weight = double.Parse(this.GetScaleDisplayNet());   //负料去皮后重量
                                        subpackage_taret_weight = double.Parse(this.GetScaleDisplayTare());
                                        if (subpackage_weight == 0)
                                        {
                                            Form_popup.ShowDialog("当前重量为零值,无法打印", POPUP_BUTTONS.OK);
                                            break;
                                        }
                                        // A negative net reading can be accepted as weighing by
                                        // removal. The sign is flipped and the tare is set to 0
                                        // for the label.
                                        if (subpackage_weight < 0)
                                        {
                                            if (Form_popup.ShowDialog("当前重量为负值,是否采用去重方式?", POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                                            {
                                                subpackage_weight = -subpackage_weight;
                                                subpackage_taret_weight = 0;
                                            }
                                        }
                                        // Per-package tolerance, where g_SubPackageError is a
                                        // fraction, not a percentage. A total of 100 over 4
                                        // packages with "0.05" accepts 23.75 to 26.25; anything
                                        // else is refused without a label.
                                        if (InitGlobalVars.InitCommonVars.g_SubPackageType != "0" &&
                                            InitGlobalVars.InitCommonVars.IsNumber(InitGlobalVars.InitCommonVars.g_SubPackageError))
                                        {
                                            double total_weight = this.g_MixProcess.GetTotalWeight();
                                            if ((subpackage_weight < total_weight / SubpackageTotal * (1.0 - double.Parse(InitGlobalVars.InitCommonVars.g_SubPackageError))) ||
                                                (subpackage_weight > total_weight / SubpackageTotal * (1.0 + double.Parse(InitGlobalVars.InitCommonVars.g_SubPackageError))))
                                            {
                                                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_SUBPACKAGE_ERROR, POPUP_BUTTONS.OK, null);
                                                break;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Quantity mode: the weight is the sum of all loaded check
                                    // weights, the same value for each label, and the entered
                                    // count goes into Qty.
                                    if (Form_input.ShowDialog("请输入产出数量:", true, POPUP_BUTTONS.NO) != DialogResult.Yes || !InitGlobalVars.InitCommonVars.IsNumber(Form_input.ReturnString))
                                        return;
                                    subpackage_num = Form_input.ReturnString;
                                    foreach (CheckInfo ci in InitGlobalVars.InitCommonVars.g_CheckInfoArray)
                                        subpackage_weight += double.Parse(ci.material_weight);
                                }
                                // The print caption stays up until ShowClose after printing or
                                // after a failed save.
                                Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTLABEL_CAPTION);

                                //打印分装标签
                                //获取分装信息
                                MaterialInventory mi = new MaterialInventory();
                                // The label record uses the process as its material, the product
                                // batch, an expiry date 30 days ahead and the weighed net, tare
                                // and gross.
                                mi.Material_Code = InitGlobalVars.InitCommonVars.g_ProcessCode;
                                mi.Material_Name = InitGlobalVars.InitCommonVars.g_ProcessName;
                                mi.Position_Name = mi.Material_Code;
                                mi.Material_Batch = InitGlobalVars.InitCommonVars.g_ProductBatch;
                                mi.Expire = DateTime.Now.AddDays(30).ToString("yyyy-MM-dd");
                                mi.Tare_Weight = subpackage_taret_weight.ToString();
                                mi.Net_Weight = subpackage_weight.ToString();
                                mi.Gross_Weight = (subpackage_weight + subpackage_taret_weight).ToString();
                                // MUnit "0" for grams and "1" for any other display unit.
                                if (GetScaleDisplayUint() == "g") mi.MUnit = "0";
                                else mi.MUnit = "1";
                                mi.Scale_Code = "Scale" + GetActiveScaleNo().ToString();
                                mi.Weight_Serial = mi.Material_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                                mi.Terminal_IP = InitGlobalVars.InitCommonVars.g_CurrentIP;
                                mi.W_User = InitGlobalVars.InitCommonVars.g_Select_User;
                                mi.C_User = InitGlobalVars.InitCommonVars.g_Select_Check_User;
                                mi.Weight_Time = mi.Produce_Time = InitGlobalVars.InitCommonVars.GetCurrentTime();
                                mi.Remark = InitGlobalVars.InitCommonVars.g_TaskId;
                                // Package number counted from 1: the first label gets "1".
                                mi.Store_Area = (SubpackageIndex + 1).ToString();
                                mi.IO_Flag = "0";
                                mi.Qty = subpackage_num;
                                mi.BatchNo = InitGlobalVars.InitCommonVars.g_ProductQry;
                                // When the save fails, SubpackageIndex is not advanced, so the
                                // next F9 redoes the same package.
                                if (!this.SaveProductInfo(mi))
                                { Form_popup.ShowClose(); break; }
                                InitGlobalVars.PrintProcess.ProcessPrintData(mi, false);
                                Form_popup.ShowClose();
                                // Advanced only after printing, so SubpackageIndex counts printed
                                // labels.
                                SubpackageIndex++;
                            }
                            // Also reached on a press after the last label, because the print
                            // block is skipped when the counts are equal. A failed work-order
                            // completion can therefore be retried with F9 without printing again.
                            if (SubpackageIndex == SubpackageTotal)
                            {
                                if (!work_order.Complete(InitGlobalVars.InitCommonVars.g_TaskId, InitGlobalVars.InitCommonVars.g_ProductBatch, "1", InitGlobalVars.InitCommonVars.g_ProductQry))
                                {
                                    Form_popup.ShowDialog("结束分装失败,请再次按F9", POPUP_BUTTONS.OK);
                                    ShowCurrentProcess();
                                    break;
                                }
                                Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_SUBPACKAGE_FINISH, 0.1);
                                if (!this.CheckMixFinished())
                                    ShowCurrentProcess();
                            }
                            else
                            {
                                // More packages to go: the tare is cleared for the next package
                                // and the counts are redrawn.
                                DoScaleClearTare(this.GetActiveScaleNo(), false);
                                this.ShowCurrentProcess();
                            }
                        }
                        else Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_INPUT_SUBPACKAGE_CAPTION, POPUP_BUTTONS.OK, null);
                    }
                    else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_SAMPLE.ToString())
                    {
                        // Prints the first check record as the sample slip when one exists, then
                        // moves to the next mode.
                        Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTLABEL_CAPTION);
                        if (this.g_MixProcess.CheckInfoArray.Count > 0) InitGlobalVars.PrintProcess.ProcessPrintData((CheckInfo)(this.g_MixProcess.CheckInfoArray[0]), false);
                        Form_popup.Show("抽样结束", 0.5);
                        if (!this.CheckMixFinished())
                            ShowCurrentProcess();
                    }
                    else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.WASTE_WEIGHT.ToString())
                    {
                        // Waste is weighed after the same scale checks as subpackaging.
                        if (this.AssertWarning(new List<CHECK_WARNING>() { 
                    CHECK_WARNING.SCALE_TARE_FAIL, CHECK_WARNING.SCALE_IS_MOTION, CHECK_WARNING.SCALE_CAPACITY_OVER,
                                CHECK_WARNING.SCALE_ZERO_UNDER, CHECK_WARNING.SCALE_STATUS_INVALID }, InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTUNABLE_CAPTION)))
                            return;
                        // Element order, as the code below uses it: 0 gross, 1 net, 2 tare, 3
                        // unit.
                        String[] net_gross_tare = GetScaleDisplayGNTUTSinfo();
                        if (double.Parse(net_gross_tare[1]) == 0)
                        {
                            // Zero waste skips the label after a confirmation and still moves on
                            // to the next mode.
                            if (Form_popup.ShowDialog("当前废料重量为0,是否继续", POPUP_BUTTONS.OKCancel) != DialogResult.Yes) return;
                            Form_popup.Show("废料称量结束,结束投料流程");
                        }
                        else
                        {
                            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTLABEL_CAPTION);

                            //打印废料标签
                            //获取废料信息
                            MaterialInventory mi = new MaterialInventory();
                            mi.Material_Code = InitGlobalVars.InitCommonVars.g_ProcessCode;
                            mi.Material_Name = InitGlobalVars.InitCommonVars.g_ProcessName;
                            mi.Position_Name = mi.Material_Code;
                            mi.Material_Batch = InitGlobalVars.InitCommonVars.g_ProductBatch;
                            mi.Expire = DateTime.Now.AddDays(30).ToString("yyyy-MM-dd");
                            // The weights are stored with a leading "-", so the waste record
                            // carries negative amounts.
                            mi.Tare_Weight = "-" + net_gross_tare[2];
                            mi.Net_Weight = "-" + net_gross_tare[1];
                            mi.Gross_Weight = "-" + net_gross_tare[0];
                            if (net_gross_tare[3] == "g") mi.MUnit = "0";
                            else mi.MUnit = "1";
                            mi.Scale_Code = "Scale" + GetActiveScaleNo().ToString();
                            mi.Weight_Serial = mi.Material_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                            mi.Terminal_IP = InitGlobalVars.InitCommonVars.g_CurrentIP;
                            mi.W_User = InitGlobalVars.InitCommonVars.g_Select_User;
                            mi.C_User = InitGlobalVars.InitCommonVars.g_Select_Check_User;
                            mi.Weight_Time = mi.Produce_Time = InitGlobalVars.InitCommonVars.GetCurrentTime();
                            mi.Remark = InitGlobalVars.InitCommonVars.g_TaskId;
                            mi.Store_Area = "1";
                            mi.IO_Flag = "0";
                            mi.BatchNo = InitGlobalVars.InitCommonVars.g_ProductQry;
                            if (!this.SaveProductInfo(mi))
                            { Form_popup.ShowClose(); break; }
                            InitGlobalVars.PrintProcess.ProcessPrintData(mi, false);
                            // Sleep holds the UI thread for one second between printing and the
                            // done message.
                            System.Threading.Thread.Sleep(1000);
                            Form_popup.Show("废料称量结束");
                        }
                        Form_popup.ShowClose(0.1);
                        if (!this.CheckMixFinished())
                            ShowCurrentProcess();
                    }
                    else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_CHECKTOTAL.ToString())
                    {
                        // Total check compares the scale net with the task head's product weight.
                        // Without a task head, F9 does nothing in this mode.
                        if (InitGlobalVars.InitCommonVars.g_CurrentTaskHead != null)
                        {
                            double ntwt = double.Parse(this.GetScaleDisplayNet());
                            // The band is the product weight plus or minus g_ProduceRate percent:
                            // 500 with rate "2" accepts 490 to 510. A reading outside it needs a
                            // confirmation and an authorization.
                            double maxwt = double.Parse(InitGlobalVars.InitCommonVars.g_CurrentTaskHead.Product_Weight) * (1.0 + double.Parse(InitGlobalVars.InitCommonVars.g_ProduceRate) / 100.0);
                            double minwt = double.Parse(InitGlobalVars.InitCommonVars.g_CurrentTaskHead.Product_Weight) * (1.0 - double.Parse(InitGlobalVars.InitCommonVars.g_ProduceRate) / 100.0);
                            if (ntwt > maxwt || ntwt < minwt)
                            {
                                if (Form_popup.ShowDialog("当前罐体重量与配置重量不符,是否继续", POPUP_BUTTONS.OKCancel) != System.Windows.Forms.DialogResult.Yes) return;
                                this.Form_tmp = new Form_select();
                                if (this.Form_tmp.ShowDialog() != DialogResult.Yes) return;
                            }
                            Form_popup.Show("复核罐体重量完成", 1.0);
                            if (!this.CheckMixFinished())
                                ShowCurrentProcess();
                        }
                    }
                    else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_ADJUST.ToString())
                    {
                        // Ending the adjust step goes through CheckMixFinished, which first checks
                        // that all weighing is done and may open weighing instead.
                        if (Form_popup.ShowDialog("是否确认结束调差?", POPUP_BUTTONS.OKCancel) == System.Windows.Forms.DialogResult.Yes)
                        {
                            if (!this.CheckMixFinished())
                                ShowCurrentProcess();
                        }
                    }
                    break;
                // F10 to F12 have no action in this switch. The F14 path raises F12, which
                // therefore reaches only GuiBaseForm_KeyUp.
                case Keys.F10:
                    break;
                case Keys.F11:
                    break;
                case Keys.F12:
                    break;
                // F13 shows the mix progress for the shared MixProcess.
                case Keys.F13:  //工艺
                    this.Form_tmp = new Form_mix_progress(this.g_MixProcess);
                    this.Form_tmp.ShowDialog();
                    break;
                // F14 opens weighing for phase or adjust work and then binds any new weights to
                // checks. ShowCurrentProcess and CheckMixFinished also trigger it.
                case Keys.F14:   //查看详细物料信息
                    if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_PHASE.ToString()
                        || InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_ADJUST.ToString()
                        )
                    {
                        // Without task lines there is nothing to weigh.
                        if (InitGlobalVars.InitCommonVars.g_TaskInfoArray == null || InitGlobalVars.InitCommonVars.g_TaskInfoArray.Count == 0)
                        {
                            Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MIXTASK_INVALID, POPUP_BUTTONS.OK, null);
                            break;
                        }
                        // Reloads the weight records from the store so that the end test below
                        // sees the current state.
                        InitGlobalVars.InitCommonVars.g_WeightInfoArray = weight_info.Load(
                            InitGlobalVars.InitCommonVars.g_ProcessId, InitGlobalVars.InitCommonVars.g_TaskId);
                        if(this.g_MixProcess.CheckWeighEnd(
                            InitGlobalVars.InitCommonVars.g_TaskInfoArray, InitGlobalVars.InitCommonVars.g_WeightInfoArray))
                        {
                            Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MIXTASK_FINISH, POPUP_BUTTONS.OK, null);
                            break;
                        }
                        // Preselects the current order's material for the weighing form unless
                        // g_CurrentMixMaterial is "0". The eid stored here also stops
                        // ShowCurrentProcess from opening weighing again for the same order.
                        if (InitGlobalVars.InitCommonVars.g_CurrentMixMaterial != "0" &&
                            this.g_MixProcess.CurrentOrder != null && this.g_MixProcess.CurrentOrder.MixInfo.material_code != "")
                        {
                            InitGlobalVars.InitCommonVars.g_CurrentMixMaterial = this.g_MixProcess.CurrentOrder.MixInfo.position_name;
                            InitGlobalVars.InitCommonVars.g_CurrentMixMaterialEid = this.g_MixProcess.CurrentOrder.MixInfo.MTFTaskBomEid;
                        }
                        // "FormWeight" may name another form type. It is created by reflection
                        // from this assembly and cast to Form_weight, so it must be Form_weight or
                        // derive from it.
                        String formula_weight = InitGlobalVars.MFSConfig.Get("FormWeight");
                        if (String.IsNullOrEmpty(formula_weight)) formula_weight = typeof(Form_weight).FullName;
                        this.Form_tmp = (Form)Assembly.GetExecutingAssembly().CreateInstance(formula_weight);
                        ((Form_weight)this.Form_tmp).FormulaType = InitGlobalVars.FORMULA.MIX;     //打开处方称量窗口
                        this.Form_tmp.ShowDialog();
                        // Unordered mode: each weight not yet among the checks (serials compared
                        // ignoring case) is added to the process, saved as a check and marked
                        // checked.
                        if (InitGlobalVars.InitCommonVars.g_WeightInfoArray.Count > 0 && !this.g_MixProcess.OrderEnable)   //不等逻辑模式
                        {
                            List<String> saveOKList = new List<String>();
                            foreach (WeightInfo wi in InitGlobalVars.InitCommonVars.g_WeightInfoArray)     //与mixinfoarray去重
                            {
                                bool exist_flag = false;
                                foreach (CheckInfo tmp in this.g_MixProcess.CheckInfoArray)
                                {
                                    if (String.Compare(tmp.weight_serial, wi.weight_serial, true) == 0)
                                    {
                                        exist_flag = true;
                                        break;
                                    }
                                }
                                if (!exist_flag)
                                {
                                    wi.product_qry = InitGlobalVars.InitCommonVars.g_ProductQry;
                                    this.g_MixProcess.WeightInfoArray.Add(wi);
                                    this.g_MixProcess.CurrentWeightInfo = wi;
                                    if (this.SaveCheckInfo())
                                        this.g_MixProcess.SetChecked(wi.weight_serial);
                                    // Added whether or not its save succeeded; the list only
                                    // decides whether a rebuild follows.
                                    saveOKList.Add(wi.weight_serial);
                                }
                            }
                            if (saveOKList.Count > 0)
                            {
                                // RestoreMixInfo2 rebuilds the process view from the added
                                // weights. If anything is still unchecked or unweighed, Label7 is
                                // updated and F12 is raised; otherwise CheckMixFinished runs.
                                this.g_MixProcess.RestoreMixInfo2();
                                if (this.g_MixProcess.GetUncheckTotal() > 0 ||
                                    !this.g_MixProcess.CheckWeighEnd(
                                InitGlobalVars.InitCommonVars.g_TaskInfoArray, InitGlobalVars.InitCommonVars.g_WeightInfoArray))
                                {
                                    Label7.Text = String.Format(
                                        InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL7_MIXMATCH),
                                        this.g_MixProcess.GetCheckedTotal(),
                                        this.g_MixProcess.GetUncheckTotal());
                                    this.Form_check_KeyUp(this, new KeyEventArgs(Keys.F12));
                                }
                                else
                                    if (!this.CheckMixFinished())
                                        ShowCurrentProcess();
                            }
                        }
                        else if (InitGlobalVars.InitCommonVars.g_WeightInfoArray.Count > 0)   //等逻辑模式下(固定时间)
                        {
                            // Ordered or timed mode. beforePos tracks the BOM eid that was last
                            // asked for a can code, and nobindSerial holds the serials the process
                            // already had before the dialog.
                            String beforePos = "";
                            List<String> nobindSerial = new List<string>();
                            foreach (WeightInfo wi in this.g_MixProcess.WeightInfoArray)
                            {
                                nobindSerial.Add(wi.weight_serial);
                            }
                            // Each new weight is appended and counted on the first order with the
                            // same material code and BOM eid.
                            foreach (WeightInfo wi in InitGlobalVars.InitCommonVars.g_WeightInfoArray)
                            {
                                wi.product_qry = InitGlobalVars.InitCommonVars.g_ProductQry;
                                if (nobindSerial.IndexOf(wi.weight_serial) >= 0) continue;
                                this.g_MixProcess.WeightInfoArray.Add(wi);
                                if (this.g_MixProcess.OrderEnable)
                                {
                                    foreach (InitGlobalVars.MixOrder anOrder in this.g_MixProcess.OrderListArray)
                                    {
                                        if (anOrder.MixInfo.material_code == wi.material_code &&
                                            anOrder.MixInfo.MTFTaskBomEid == wi.MTFTaskBomEid)
                                        {
                                            anOrder.Total++;
                                            anOrder.Serials.Add(wi.weight_serial);
                                            break;
                                        }
                                    }
                                }
                            }
                            //本次没用到的加进来了,其它没用到的不管
                            foreach (WeightInfo wi in InitGlobalVars.InitCommonVars.g_WeightInfoArray)
                            {
                                // Each new weight becomes current and is saved. In sub-mode "0" a
                                // can code is asked for once per run of weights with the same BOM
                                // eid.
                                if (nobindSerial.IndexOf(wi.weight_serial) < 0)
                                {
                                    this.g_MixProcess.CurrentWeightInfo = wi;
                                    if(InitGlobalVars.InitCommonVars.g_SingleTouliaoMode == "0" &&
                                        beforePos != wi.MTFTaskBomEid)
                                    {
                                        // The pre-decrement gives two prompts. i is 0 only when
                                        // both failed, and that stops the loop; the remaining new
                                        // weights stay in the process unchecked.
                                        int i = 3;
                                        while (--i > 0)
                                        {
                                            if (Form_input.ShowDialog(InitGlobalVars.LANG_ID.FORM_INPUT_MIXCAN_CAPTION, true) == System.Windows.Forms.DialogResult.Yes)
                                                if (Form_input.ReturnString != "")
                                                {
                                                    if (g_MixProcess.CheckCanCode(Form_input.ReturnString))
                                                    {
                                                        InitGlobalVars.InitCommonVars.g_CanCode = Form_input.ReturnString;
                                                        break;
                                                    }
                                                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_PHASE_MIXCAN, POPUP_BUTTONS.OK, null);
                                                }
                                        }
                                        if (i == 0)
                                            break;
                                        else beforePos = wi.MTFTaskBomEid;
                                    }
                                    if (this.SaveCheckInfo())
                                        this.g_MixProcess.SetChecked(wi.weight_serial);
                                }
                            }
                            // The counts differ only if new weights were appended above.
                            if (nobindSerial.Count != this.g_MixProcess.WeightInfoArray.Count)
                            {
                                g_MixProcess.RestoreMixInfo2();
                                if (!this.CheckMixFinished())
                                    ShowCurrentProcess();
                            }
                        }
                    }
                    break;
                case Keys.Back:
                    // While the input box has focus and text, Backspace edits the text; otherwise
                    // it clears the tare.
                    if (this.TextBox1.Focused && this.TextBox1.Text.Length > 0)
                        return;
                    this.DoScaleClearTare(this.GetActiveScaleNo(), true);
                    break;
                case Keys.Left:
                    break;
                case Keys.Right:
                    break;
                // Up and Down show the production process text.
                case Keys.Up:
                case Keys.Down:
                    this.ShowProductProcess();
                    break;
				// Return acts only on a focused, non-empty input box. What the text means depends
				// on the mode.
				case Keys.Return:
					if (this.TextBox1.Focused && this.TextBox1.Text != "") {
                        // The text "S4" closes this form and then injects a virtual key press and
                        // release.
                        if (this.TextBox1.Text == "S4") //设置
                        {
                            this.Close();
                            InitGlobalVars.InitCommonVars.SendVirtualKey_Down(0x85);
                            InitGlobalVars.InitCommonVars.SendVirtualKey_Up(0x85);
                            break;
                        }
                        // In finished mode, any text other than the literal prompt is taken as the
                        // certificate entry.
                        if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_FINISHED.ToString())
                        {
                            if (this.TextBox1.Text != "输入检验合格证号")
                            {
                                //是否输入检验合格证
                                if (InitGlobalVars.InitCommonVars.g_CheckoutGrade == "1")
                                { //权限验证
                                    // With g_CheckoutGrade "1", confirming needs an authorization.
                                    this.Form_tmp = new Form_select();
                                    if (this.Form_tmp.ShowDialog() != DialogResult.Yes) return;
                                }
                                //是否转分装
                                if (InitGlobalVars.InitCommonVars.g_MixFinished == "3")
                                {
                                    // When g_MixFinished as a whole string is "3", finishing turns
                                    // into subpackaging: the new mode is persisted and the box
                                    // asks for the package count.
                                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_SUBPACKAGE_START2, POPUP_BUTTONS.OK, null);
                                    InitGlobalVars.InitCommonVars.g_CurrentMixMode = InitGlobalVars.CHECK_MODE.FORMULA_SUBPACKAGE.ToString();
                                    process_info.Update(InitGlobalVars.InitCommonVars.g_ProcessId, InitGlobalVars.InitCommonVars.g_CurrentMixMode);
                                    ShowCurrentProcess();
                                    this.TextBox1.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_INPUT_SUBPACKAGE_CAPTION);
                                    this.TextBox1.SelectAll();
                                }
                                else
                                {
                                    Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_MIXCHECK_FINISH, 0.1);
                                    if (!this.CheckMixFinished())
                                        ShowCurrentProcess();
                                }
                            }
                        }
                        else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_SUBPACKAGE.ToString())
                        {
                            if (this.TextBox1.Text != "输入分装数量")
                            {
                                // The count must be numeric and not 0. Labels then start again
                                // from the first package.
                                if (!InitGlobalVars.InitCommonVars.IsNumber(this.TextBox1.Text) || int.Parse(this.TextBox1.Text) == 0)
                                {
                                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_INPUTNUMBER_CAPTION, POPUP_BUTTONS.OK, null);
                                    break;
                                }
                                this.SubpackageTotal = int.Parse(this.TextBox1.Text);
                                this.SubpackageIndex = 0;
                                ShowCurrentProcess();
                                this.TextBox1.Text = "";
                            }
                        }
                        else
                        {
                            // Any other mode treats the text as a weight serial. CheckSerial may
                            // rewrite the text through ref, and the box shows the rewritten value.
                            String checkString = this.TextBox1.Text;
                            InitGlobalVars.CHECK_FLAG ck_flag = g_MixProcess.CheckSerial(ref checkString);
                            this.TextBox1.Text = checkString;
                            this.TextBox1.SelectAll();
                            // Every flag other than UNCHECK_FLAG is logged and lights the red lamp
                            // before its message.
                            if (ck_flag != InitGlobalVars.CHECK_FLAG.UNCHECK_FLAG)
                            {
                                ShowWarningLed(InitGlobalVars.WARNLED.LED_RED);
                                log_info.Insert(new LogInfo("投料复核", String.Format("{0}重复复核", checkString),
                                    InitGlobalVars.InitCommonVars.g_Select_User, InitGlobalVars.InitCommonVars.g_Select_Check_User),
                                    true, InitGlobalVars.InitCommonVars.g_OnOffLine == InitGlobalVars.ONOFFLINE.LINE_ON && InitGlobalVars.InitCommonVars.g_OnOffLineFlag);
                                if (ck_flag == InitGlobalVars.CHECK_FLAG.UNKOWN_FLAG) Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_FULLMATCH_ERROR, POPUP_BUTTONS.OK, null);
                                else if (ck_flag == InitGlobalVars.CHECK_FLAG.CHECKED_FLAG)
                                {
                                    if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_PHASE.ToString())
                                        Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MIXMATCH_ALREADY, POPUP_BUTTONS.OK, null);
                                    else
                                    {
                                        g_MixProcess.SetPhase("");
                                        Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_FULLMATCH_ALREADY, POPUP_BUTTONS.OK, null);
                                    }
                                }
                                else if (ck_flag == InitGlobalVars.CHECK_FLAG.PHASE_NO_FLAG) Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_PHASE_START, POPUP_BUTTONS.OK, null);
                                else if (ck_flag == InitGlobalVars.CHECK_FLAG.PHASE_ERR_FLAG) Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_PHASE_ERROR, POPUP_BUTTONS.OK, null);
                                else if (ck_flag == InitGlobalVars.CHECK_FLAG.ORDER_ERR_FLAG) Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MIXORDER_ERROR, POPUP_BUTTONS.OK, null);
                                else if (ck_flag == InitGlobalVars.CHECK_FLAG.TIME_UNDER_FLAG) Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MIXORDER_AHEAD, POPUP_BUTTONS.OK, null);
                                else if (ck_flag == InitGlobalVars.CHECK_FLAG.TIME_OVER_FLAG)
                                {
                                    // A late feed can be accepted by the operator. It is logged
                                    // and then handled as a normal unchecked serial.
                                    if (Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MIXORDER_LATER, POPUP_BUTTONS.OKCancel, null) == System.Windows.Forms.DialogResult.Yes)
                                    {
                                        log_info.Insert(new LogInfo("投料超时", String.Format("物料{0}投料超时", g_MixProcess.CurrentWeightInfo.material_code),
                                            InitGlobalVars.InitCommonVars.g_Select_User, InitGlobalVars.InitCommonVars.g_Select_Check_User),
                                            true, InitGlobalVars.InitCommonVars.g_OnOffLine == InitGlobalVars.ONOFFLINE.LINE_ON && InitGlobalVars.InitCommonVars.g_OnOffLineFlag);
                                        ck_flag = InitGlobalVars.CHECK_FLAG.UNCHECK_FLAG;
                                    }
                                }
                                if (ck_flag != InitGlobalVars.CHECK_FLAG.UNCHECK_FLAG) return;
                            }
                            ShowWarningLed(InitGlobalVars.WARNLED.LED_GREEN);
                            // Full check: after the weight check passes, the serial is marked in
                            // memory only, with SaveFlag false.
                            if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_FULL.ToString())
                            {
                                if (!CheckFormulaWeight(this.TextBox1.Text)) return;
                                this.SetChecked(this.TextBox1.Text, false);
                                // When all are checked, check completion is recorded for the task.
                                // Then either the task is cleared and the form closes
                                // (g_WeightMatchFirst "2"), or the mode switches to phase, is
                                // persisted, and the process state is reset.
                                if (this.g_MixProcess.GetUncheckTotal() == 0)
                                {
                                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_FULLMATCH_FINISH, POPUP_BUTTONS.OK, null);
                                    task_info_m.checkComp(InitGlobalVars.InitCommonVars.g_TaskId, InitGlobalVars.InitCommonVars.g_ProductBatch);
                                    if (InitGlobalVars.InitCommonVars.g_WeightMatchFirst == "2")
                                    {
                                        task_info_m.Clears(InitGlobalVars.InitCommonVars.g_TaskId, InitGlobalVars.InitCommonVars.g_ProductQry, InitGlobalVars.InitCommonVars.g_CurrentIP);
                                        ShowWarningLed(InitGlobalVars.WARNLED.LED_BLUE);
                                        Form_popup.ShowDialog("任务完成",POPUP_BUTTONS.OK);
                                        Close();
                                        break;
                                    }
                                    InitGlobalVars.InitCommonVars.g_CurrentMixMode = InitGlobalVars.CHECK_MODE.FORMULA_PHASE.ToString();
                                    process_info.Update(InitGlobalVars.InitCommonVars.g_ProcessId, InitGlobalVars.InitCommonVars.g_CurrentMixMode);
                                    g_MixProcess.SetMode(InitGlobalVars.InitCommonVars.g_CurrentMixMode);
                                    g_MixProcess.SetPhase("");
                                    g_MixProcess.ResetState();
                                    ShowCurrentProcess();      //切换制程类型
                                    ShowWarningLed(InitGlobalVars.WARNLED.LED_BLUE);
                                }
                                else if (this.g_MixProcess.GetUncheckPhase() == 0)
                                {
                                    // A finished phase is cleared, so the next one must be chosen
                                    // with F3.
                                    Form_popup.ShowDialog(String.Format(
                                        InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_PHASE_FINISH),
                                        g_MixProcess.GetPhase()), POPUP_BUTTONS.OK);
                                    g_MixProcess.SetPhase("");
                                }
                                else
                                {
                                    Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_FULLMATCH_SUCCESS, 1.0);
                                }
                            }
                            else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_FULLCUT.ToString())
                            {
                                // Same as full check, but completion goes through
                                // WeightCheckFinished.
                                if (!CheckFormulaWeight(this.TextBox1.Text)) return;
                                this.SetChecked(this.TextBox1.Text, false);
                                if (this.g_MixProcess.GetUncheckTotal() == 0)
                                {
                                    ShowWarningLed(InitGlobalVars.WARNLED.LED_NONE);
                                    WeightCheckFinished();
                                }
                                else
                                {
                                    Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_FULLMATCH_SUCCESS, 1.0);
                                }
                            }
                            else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_PHASE.ToString())
                            {
                                // Phase mode. A repeat scan of MixWeightSerial is the second scan:
                                // the scale gross is checked and the feed is saved below. A first
                                // scan is validated and then either waits for that second scan or
                                // saves at once.
                                if (MixWeightSerial == this.TextBox1.Text)     //已经复核过毛重
                                {
                                    if (!CheckMixWeight()) return;
                                    ShowCurrentProcess();
                                }
                                else
                                {
                                    // With g_CompleteMatch "2", the formula weight is checked here
                                    // as well.
                                    if (InitGlobalVars.InitCommonVars.g_CompleteMatch == "2" &&
                                        !CheckFormulaWeight(this.TextBox1.Text)) return;
                                    if (InitGlobalVars.InitCommonVars.g_MixUnconfirm == "0")
                                    {
                                        if (Form_popup.ShowDialog(InitGlobalVars.LangString.Get(
                                            InitGlobalVars.LANG_ID.FORM_POPUP_MIXMATCH_CONFIRM),
                                            "投料", "取消") != System.Windows.Forms.DialogResult.Yes)
                                            return;
                                    }
                                    // Can validation follows g_SingleTouliaoMode; any failure ends
                                    // this scan without saving.
                                    if (InitGlobalVars.InitCommonVars.g_SingleTouliaoMode == "2")
                                    {       //逐相投料模式检查        
                                        // Sub-mode "2": the order's material phase must start with
                                        // the selected phase, and the phase doubles as the can
                                        // code.
                                        if (String.IsNullOrEmpty(g_MixProcess.CurrentOrder.MixInfo.material_phase) ||
                                            g_MixProcess.CurrentOrder.MixInfo.material_phase.Length == 0 ||
                                            g_MixProcess.CurrentOrder.MixInfo.material_phase.Substring(0, 1) != g_MixProcess.CurrentPhase)
                                        {
                                            Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MIXCAN_ERROR, POPUP_BUTTONS.OK, null);
                                            break;
                                        }
                                        InitGlobalVars.InitCommonVars.g_CanCode = g_MixProcess.CurrentPhase;
                                    }
                                    else if (InitGlobalVars.InitCommonVars.g_SingleTouliaoMode == "3"
                                        || InitGlobalVars.InitCommonVars.g_SingleTouliaoMode == "4")
                                    {
                                        // Sub-modes "3" and "4" need a can code chosen beforehand
                                        // with F3.
                                        if (String.IsNullOrEmpty(InitGlobalVars.InitCommonVars.g_CanCode))
                                        {
                                            Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MIXCAN_ERROR, POPUP_BUTTONS.OK, null);
                                            break;
                                        }
                                    }
                                    else if (InitGlobalVars.InitCommonVars.g_SingleTouliaoMode == "0")
                                    {
                                        // Sub-mode "0": two prompts. A TURN-type MFS accepts any
                                        // non-empty code; otherwise CheckCanCode must accept it.
                                        // Two failures end the scan.
                                        int i = 3;
                                        while (--i > 0)
                                        {
                                            if (Form_input.ShowDialog(InitGlobalVars.LANG_ID.FORM_INPUT_MIXCAN_CAPTION, true) == System.Windows.Forms.DialogResult.Yes)
                                                if (Form_input.ReturnString != "")
                                                {
                                                    if (InitGlobalVars.InitCommonVars.g_MfsType == InitGlobalVars.MFS.TURN || g_MixProcess.CheckCanCode(Form_input.ReturnString))
                                                    {
                                                        InitGlobalVars.InitCommonVars.g_CanCode = Form_input.ReturnString;
                                                        break;
                                                    }
                                                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_PHASE_MIXCAN, POPUP_BUTTONS.OK, null);
                                                }
                                        }
                                        if (i == 0) return;
                                    }
                                    else if (InitGlobalVars.InitCommonVars.g_SingleTouliaoMode == "6")
                                    {
                                        // Sub-mode "6": the typed code must equal g_CanCode, with
                                        // the weight's material phase appended when phases are
                                        // enabled.
                                        if (Form_input.ShowDialog(InitGlobalVars.LANG_ID.FORM_INPUT_MIXCAN_CAPTION, true) != System.Windows.Forms.DialogResult.Yes ||
                                            !((!this.g_MixProcess.PhaseEnable && Form_input.ReturnString == InitGlobalVars.InitCommonVars.g_CanCode) ||
                                                (this.g_MixProcess.PhaseEnable && Form_input.ReturnString == InitGlobalVars.InitCommonVars.g_CanCode + g_MixProcess.CurrentWeightInfo.material_phase)))
                                        {
                                            Form_popup.ShowDialog(InitGlobalVars.LangString.Get(
                                                InitGlobalVars.LANG_ID.FORM_POPUP_MIXCAN_ERROR) + InitGlobalVars.InitCommonVars.g_CanCode + g_MixProcess.CurrentWeightInfo.material_phase,
                                                POPUP_BUTTONS.OK);
                                            break;
                                        }
                                    }
                                    // Only with scales. g_MixWeightMatch "1" asks, "2" and "3"
                                    // always wait for a second scan, and "9" asks whether the feed
                                    // is full or partial and may override the saved net weight
                                    // without a second scan.
                                    if (GetScaleCount() > 0)
                                    {
                                        DialogResult dr = DialogResult.No;
                                        if (InitGlobalVars.InitCommonVars.g_MixWeightMatch == "1")
                                        {
                                            dr = Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MIXWEIGHT_CONFIRM, POPUP_BUTTONS.OKCancel, null);
                                        }
                                        else if (InitGlobalVars.InitCommonVars.g_MixWeightMatch == "2" ||
                                            InitGlobalVars.InitCommonVars.g_MixWeightMatch == "3")
                                            dr = DialogResult.Yes;
                                        else if(InitGlobalVars.InitCommonVars.g_MixWeightMatch == "9")
                                        {
                                            MixNetWeight = g_MixProcess.CurrentWeightInfo.material_weight;
                                            MixTareWeight = g_MixProcess.CurrentWeightInfo.material_tare;
                                            if (Form_popup.ShowDialog("全部投入还是部分投入?", "部分", "全部") == System.Windows.Forms.DialogResult.Yes)
                                            {
                                                Form_input.ReturnString = MixNetWeight;
                                                if(Form_input.ShowDialog(
                                                "输入投料重量",
                                                false, POPUP_BUTTONS.NO) == DialogResult.Yes
                                                    && InitGlobalVars.InitCommonVars.IsNumber(Form_input.ReturnString))
                                                    MixNetWeight = Form_input.ReturnString;
                                            }
                                        }
                                        // Waiting: the tip is shown and the serial is kept, and
                                        // the form returns to input without saving.
                                        if (dr == System.Windows.Forms.DialogResult.Yes)
                                        {
                                            Label6.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_MIXWEIGHT_TIP);
                                            MixWeightSerial = this.TextBox1.Text;
                                            break;
                                        }
                                    }
                                }
                                // The pending scan is cleared before saving, so any later scan
                                // starts fresh.
                                MixWeightSerial = "";
                                // On non-PLC lines all six control values must pass before the
                                // feed is saved.
                                if (InitGlobalVars.InitCommonVars.g_Line1Setup != InitGlobalVars.LINE1_SETUP.LINE1_PLC1 &&
                                    InitGlobalVars.InitCommonVars.g_Line1Setup != InitGlobalVars.LINE1_SETUP.LINE1_PLC2 &&
                                    this.g_MixProcess.CurrentOrder != null &&
                                    !(
                                    CheckControlValue(InitGlobalVars.InitCommonVars.g_MixControl1, this.g_MixProcess.CurrentOrder.MixInfo.ControlValue1) &&
                                    CheckControlValue(InitGlobalVars.InitCommonVars.g_MixControl2, this.g_MixProcess.CurrentOrder.MixInfo.ControlValue2) &&
                                    CheckControlValue(InitGlobalVars.InitCommonVars.g_MixControl3, this.g_MixProcess.CurrentOrder.MixInfo.ControlValue3) &&
                                    CheckControlValue(InitGlobalVars.InitCommonVars.g_MixControl4, this.g_MixProcess.CurrentOrder.MixInfo.ControlValue4) &&
                                    CheckControlValue(InitGlobalVars.InitCommonVars.g_MixControl5, this.g_MixProcess.CurrentOrder.MixInfo.ControlValue5) &&
                                    CheckControlValue(InitGlobalVars.InitCommonVars.g_MixControl6, this.g_MixProcess.CurrentOrder.MixInfo.ControlValue6)
                                    )) return;
                                // Saves and marks the serial and its related entries, then drives
                                // the extension outputs.
                                SetChecked(this.TextBox1.Text, true);
                                CheckExpandOutput();
                                // Sub-mode "2" moves the phase to the fed material's phase.
                                // Sub-mode "3" clears the can code while the current order is
                                // unfinished, so the next feed needs a new can.
                                if (InitGlobalVars.InitCommonVars.g_SingleTouliaoMode == "2")
                                    this.g_MixProcess.SetPhase(this.g_MixProcess.CurrentWeightInfo.material_phase);
                                else if (InitGlobalVars.InitCommonVars.g_SingleTouliaoMode == "3" &&
                                    this.g_MixProcess.CurrentOrder != null &&
                                    this.g_MixProcess.CurrentOrder.Finished == 0)
                                    InitGlobalVars.InitCommonVars.g_CanCode = "";
                                // The form is closing, so the redraw is skipped.
                                if (this.CheckMixFinished()) return;
                            }
                            ShowCurrentProcess();
                        }
					}
					break;
			}
		}

        /// <summary>
        /// Returns true when Value is empty or its min is not numeric. Otherwise it asks for the
        /// value of Name up to three times. "20-30" accepts 25 and rejects 31; "25" accepts only
        /// 25. A cancel or non-numeric input uses up an attempt without a message.
        /// </summary>
        protected bool CheckControlValue(String Name, String Value)
        {
            if (!String.IsNullOrEmpty(Value))
            {
                String minControl = "";
                String maxControl = "";
                this.GetControlValue(Value, ref minControl, ref maxControl);
                if (InitGlobalVars.InitCommonVars.IsNumber(minControl))
                {
                    int i = 3;
                    while (i-- > 0)
                    {
                        if (Form_input.ShowDialog(
                            String.Format(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_INPUT_MIXCONTROL_CAPTION), Name),
                                                    true, POPUP_BUTTONS.NO) == DialogResult.Yes)
                        {
                            if (InitGlobalVars.InitCommonVars.IsNumber(Form_input.ReturnString))
                            {
                                float fv = float.Parse(Form_input.ReturnString);
                                if ((InitGlobalVars.InitCommonVars.IsNumber(maxControl) && float.Parse(maxControl) < fv) ||
                                    (float.Parse(minControl) > fv) ||
                                    !InitGlobalVars.InitCommonVars.IsNumber(maxControl) && float.Parse(minControl) != fv)
                                {
                                    Form_popup.ShowDialog(String.Format(
                                        InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_MIXCONTROL_ERROR), Name),
                                        POPUP_BUTTONS.OK);
                                }
                                else return true;
                            }
                        }
                    }
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Checks the scale net against the expected weight according to g_WeightMatchMode. Mode
        /// "0" and manual weigh mode always pass. Entries with unit "0" are in grams and are
        /// divided by 1000 to give kg.
        /// </summary>
        protected bool CheckFormulaWeight(String WeightSerial)
        {
            if (this.g_MixProcess.CurrentWeightInfo.weigh_mode == ((int)InitGlobalVars.WEIGHMODE.MANUAL).ToString()) return true; //通讯加料放在最前面
            if (InitGlobalVars.InitCommonVars.g_WeightMatchMode == "0")
            {
            }
            else if (InitGlobalVars.InitCommonVars.g_WeightMatchMode == "1")
            {
                double TargetWeight = 0.0;
                double TargetTare = 0.0;
                // Combined (COMBIN_M) entries with the same material eid, code and mode are
                // summed. The tare is taken from the last match rather than summed.
                if (this.g_MixProcess.CurrentWeightInfo.weigh_mode == ((int)InitGlobalVars.WEIGHMODE.COMBIN_M).ToString()) //分批加料
                {
                    foreach (WeightInfo tmp in g_MixProcess.WeightInfoArray)
                    {
                        if (tmp.MTFTaskMaterialEid == g_MixProcess.CurrentWeightInfo.MTFTaskMaterialEid &&
                            tmp.material_code == g_MixProcess.CurrentWeightInfo.material_code &&
                            g_MixProcess.CurrentWeightInfo.weigh_mode == tmp.weigh_mode)
                        {
                            if (tmp.unit == "0")
                            {
                                TargetWeight += double.Parse(tmp.material_weight) / 1000.0;
                                TargetTare = double.Parse(tmp.material_tare) / 1000.0;
                            }
                            else
                            {
                                TargetWeight += double.Parse(tmp.material_weight);
                                TargetTare = double.Parse(tmp.material_tare);
                            }
                        }
                    }
                }
                else
                {
                    if (this.g_MixProcess.CurrentWeightInfo.unit == "0")
                    {
                        TargetWeight = double.Parse(this.g_MixProcess.CurrentWeightInfo.material_weight) / 1000.0;
                        TargetTare = double.Parse(this.g_MixProcess.CurrentWeightInfo.material_tare) / 1000.0;
                    }
                    else
                    {
                        TargetWeight = double.Parse(this.g_MixProcess.CurrentWeightInfo.material_weight);
                        TargetTare = double.Parse(this.g_MixProcess.CurrentWeightInfo.material_tare);
                    }
                }
                // Gross-weight matching (g_NetWeightMatch "0") adds the tare: a unit "0" weight of
                // 2500 with tare 300 gives a target of 2.8. A missing tare only shows a tip.
                if (InitGlobalVars.InitCommonVars.g_NetWeightMatch == "0")   //毛重复核需要加上皮重值
                {
                    if (TargetTare <= 0)
                    {
                        Form_popup.ShowDialog("该物料建议使用净重复核方式", POPUP_BUTTONS.OK);
                    }
                    TargetWeight += TargetTare;
                }
                // Sets the band. ShowProgressBar with the net reading then returns a color: index
                // 2 means over the band, 0 means under it, and anything else passes.
                this.SetWeightMatchValue(TargetWeight);
                Color pb = InitGlobalVars.InitCommonVars.ShowProgressBar(this.GetScaleDisplayNet());
                if (pb == InitGlobalVars.InitCommonVars.GetProgressBarColor(2))
                {
                    // In mode "1" only, with g_check_weight_control "1", an over-weight result can
                    // be accepted after a confirmation. The acceptance is logged with the target
                    // and the actual reading.
                    if (InitGlobalVars.InitCommonVars.g_check_weight_control == "1")
                    {
                        if (Form_popup.ShowDialog(String.Format("是否是混合后，无法区分毛重？"), POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                        {
                            LogInfo log = new LogInfo();
                            log.time = System.DateTime.Now.ToString();
                            log.w_user = InitGlobalVars.InitCommonVars.g_Select_User;
                            log.c_user = InitGlobalVars.InitCommonVars.g_Select_Check_User;
                            log.info = "物料未通过重量复核" + g_MixProcess.CurrentWeightInfo.material_code + "重量:" + TargetWeight.ToString() + "实际:" + this.GetScaleDisplayNet();
                            log.type = "投料复重";
                            log.remark = "";
                            log_info.Insert(log, true, InitGlobalVars.InitCommonVars.g_OnOffLine == InitGlobalVars.ONOFFLINE.LINE_ON && InitGlobalVars.InitCommonVars.g_OnOffLineFlag);
                            return true;
                        }
                        return false;
                    }
                    Form_popup.ShowDialog(InitGlobalVars.LangString.Get(
                        InitGlobalVars.LANG_ID.FORM_POPUP_OVERTARGET_CAPTION) +
                        InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_WEIGHTMATCH_FAIL)
                         , POPUP_BUTTONS.OK);
                    return false;
                }
                else if (pb == InitGlobalVars.InitCommonVars.GetProgressBarColor(0))
                {
                    Form_popup.ShowDialog(InitGlobalVars.LangString.Get(
                        InitGlobalVars.LANG_ID.FORM_POPUP_UNDERTARGET_CAPTION) +
                        InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_WEIGHTMATCH_FAIL)
                        , POPUP_BUTTONS.OK);
                    return false;
                }
            }
            else if (InitGlobalVars.InitCommonVars.g_WeightMatchMode == "2")
            {
                // Mode "2": every weight in the process, with nets and tares both summed.
                double TargetWeight = 0.0;
                double TargetTare = 0.0;
                foreach (WeightInfo tmp in this.g_MixProcess.WeightInfoArray)
                {
                    if (tmp.unit == "0")
                    {
                        TargetWeight += double.Parse(tmp.material_weight) / 1000.0;
                        TargetTare += double.Parse(tmp.material_tare) / 1000.0;
                    }
                    else
                    {
                        TargetWeight += double.Parse(tmp.material_weight);
                        TargetTare += double.Parse(tmp.material_tare);
                    }
                }
                if (InitGlobalVars.InitCommonVars.g_NetWeightMatch == "0")   //毛重复核需要加上皮重值
                {
                    if (TargetTare <= 0)
                    {
                        Form_popup.ShowDialog("该物料建议使用净重复核方式", POPUP_BUTTONS.OK);
                    }
                    TargetWeight += TargetTare;
                }
                this.SetWeightMatchValue(TargetWeight);
                Color pb = InitGlobalVars.InitCommonVars.ShowProgressBar(this.GetScaleDisplayNet());
                if (pb == InitGlobalVars.InitCommonVars.GetProgressBarColor(2))
                {
                    Form_popup.ShowDialog(InitGlobalVars.LangString.Get(
                        InitGlobalVars.LANG_ID.FORM_POPUP_OVERTARGET_CAPTION) +
                        InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_WEIGHTMATCH_FAIL)
                         , POPUP_BUTTONS.OK);
                    return false;
                }
                else if (pb == InitGlobalVars.InitCommonVars.GetProgressBarColor(0))
                {
                    Form_popup.ShowDialog(InitGlobalVars.LangString.Get(
                        InitGlobalVars.LANG_ID.FORM_POPUP_UNDERTARGET_CAPTION) +
                        InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_WEIGHTMATCH_FAIL)
                        , POPUP_BUTTONS.OK);
                    return false;
                }
            }
            else if (InitGlobalVars.InitCommonVars.g_WeightMatchMode == "3")
            {
                // Mode "3": weights in the same container on the same terminal. Nets are summed
                // and the tare comes from the last match.
                double TargetWeight = 0.0;
                double TargetTare = 0.0;
                foreach (WeightInfo tmp in this.g_MixProcess.WeightInfoArray)
                {
                    if (tmp.container == g_MixProcess.CurrentWeightInfo.container &&
                        tmp.terminal_ip == g_MixProcess.CurrentWeightInfo.terminal_ip)
                    {
                        if (tmp.unit == "0")
                        {
                            TargetWeight += double.Parse(tmp.material_weight) / 1000.0;
                            TargetTare = double.Parse(tmp.material_tare) / 1000.0;
                        }
                        else
                        {
                            TargetWeight += double.Parse(tmp.material_weight);
                            TargetTare = double.Parse(tmp.material_tare);
                        }
                    }
                }
                if (InitGlobalVars.InitCommonVars.g_NetWeightMatch == "0")   //毛重复核需要加上皮重值
                {
                    if (TargetTare <= 0)
                    {
                        Form_popup.ShowDialog("该物料建议使用净重复核方式", POPUP_BUTTONS.OK);
                    }
                    TargetWeight += TargetTare;
                }
                this.SetWeightMatchValue(TargetWeight);
                Color pb = InitGlobalVars.InitCommonVars.ShowProgressBar(this.GetScaleDisplayNet());
                if (pb == InitGlobalVars.InitCommonVars.GetProgressBarColor(2))
                {
                    Form_popup.ShowDialog(InitGlobalVars.LangString.Get(
                        InitGlobalVars.LANG_ID.FORM_POPUP_OVERTARGET_CAPTION) +
                        InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_WEIGHTMATCH_FAIL)
                         , POPUP_BUTTONS.OK);
                    return false;
                }
                else if (pb == InitGlobalVars.InitCommonVars.GetProgressBarColor(0))
                {
                    Form_popup.ShowDialog(InitGlobalVars.LangString.Get(
                        InitGlobalVars.LANG_ID.FORM_POPUP_UNDERTARGET_CAPTION) +
                        InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_WEIGHTMATCH_FAIL)
                        , POPUP_BUTTONS.OK);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Second-scan check: after feeding, the gross on the scale should be close to the
        /// container tare. A non-numeric tare or manual mode sets MixWeightDisable, and a set flag
        /// passes once and is cleared.
        /// </summary>
        protected bool CheckMixWeight()      //检查投料重量,并返回是否合格
        {
            if (!InitGlobalVars.InitCommonVars.IsNumber(g_MixProcess.CurrentWeightInfo.material_tare) ||
                g_MixProcess.CurrentWeightInfo.weigh_mode == ((int)InitGlobalVars.WEIGHMODE.MANUAL).ToString()) //通讯加料
                MixWeightDisable = true;
            if (!MixWeightDisable)
            {
                // Non-numeric scale readings fail the check.
                String sNet = this.GetScaleDisplayNet();
                String sTare = this.GetScaleDisplayTare();
                if (InitGlobalVars.InitCommonVars.IsNumber(sNet) && InitGlobalVars.InitCommonVars.IsNumber(sTare))
                {
                    // Scale gross in kg: net plus tare, divided by 1000 on a gram display.
                    double TargetNet = double.Parse(sNet) + double.Parse(sTare);
                    if (this.GetScaleDisplayUint() == "g") TargetNet = TargetNet / 1000.0;
                    double TargetTare = 0.0;
                    double TargetNetWeight = 0.0;
                    // Container mode takes the smallest tare among the container's entries,
                    // starting from a ceiling of 1000, and sums their nets. Batch mode sums both.
                    // Otherwise the current entry alone is used.
                    if (this.g_MixProcess.ContainerEnable)
                    {
                        TargetTare = 1000.0;
                        foreach (WeightInfo tmp in this.g_MixProcess.WeightInfoArray)
                        {
                            if (tmp.container == this.g_MixProcess.CurrentWeightInfo.container &&
                                tmp.terminal_ip == g_MixProcess.CurrentWeightInfo.terminal_ip)
                            {
                                if (tmp.unit == "0" && TargetTare > double.Parse(tmp.material_tare) / 1000.0)
                                    TargetTare = double.Parse(tmp.material_tare) / 1000.0;
                                else if (tmp.unit == "1" && TargetTare > double.Parse(tmp.material_tare))
                                    TargetTare = double.Parse(tmp.material_tare);
                                if (tmp.unit == "0") TargetNetWeight += double.Parse(tmp.material_weight) / 1000.0;
                                else TargetNetWeight += double.Parse(tmp.material_weight);
                            }
                        }
                    }
                    else if (this.g_MixProcess.BatchEnable)
                    {
                        foreach (WeightInfo tmp in this.g_MixProcess.WeightInfoArray)
                        {
                            if (tmp.unit == "0") TargetTare += double.Parse(tmp.material_tare) / 1000.0;
                            else TargetTare += double.Parse(tmp.material_tare);
                            if (tmp.unit == "0") TargetNetWeight += double.Parse(tmp.material_weight) / 1000.0;
                            else TargetNetWeight += double.Parse(tmp.material_weight);
                        }
                    }
                    else
                    {
                        if (this.g_MixProcess.CurrentWeightInfo.unit == "0") TargetTare = double.Parse(this.g_MixProcess.CurrentWeightInfo.material_tare) / 1000.0;
                        else TargetTare = double.Parse(this.g_MixProcess.CurrentWeightInfo.material_tare);
                        if (this.g_MixProcess.CurrentWeightInfo.unit == "0") TargetNetWeight = double.Parse(this.g_MixProcess.CurrentWeightInfo.material_weight) / 1000.0;
                        else TargetNetWeight = double.Parse(this.g_MixProcess.CurrentWeightInfo.material_weight);
                    }
                    // Mode "3" derives the fed weight as expected net minus scale gross plus tare:
                    // 5 expected, tare 0.4, reading 0.5 gives 4.9. On confirmation each entry's
                    // weight is scaled by 4.9/5.
                    if (InitGlobalVars.InitCommonVars.g_MixWeightMatch == "3")         //修改重量值
                    {
                        double TargetWeight = TargetNetWeight - TargetNet + TargetTare;
                        if (Form_popup.ShowDialog(String.Format("是否确认投料重量为{0}", TargetWeight), POPUP_BUTTONS.OKCancel)
                            == System.Windows.Forms.DialogResult.Yes)
                        {
                            if (this.g_MixProcess.ContainerEnable)
                            {
                                foreach (WeightInfo tmp in this.g_MixProcess.WeightInfoArray)
                                {
                                    if (tmp.container == this.g_MixProcess.CurrentWeightInfo.container &&
                                        tmp.terminal_ip == g_MixProcess.CurrentWeightInfo.terminal_ip)
                                    {
                                        tmp.material_weight = (TargetWeight * double.Parse(tmp.material_weight) / TargetNetWeight).ToString();
                                    }
                                }
                            }
                            else if (this.g_MixProcess.BatchEnable)
                            {
                                foreach (WeightInfo tmp in this.g_MixProcess.WeightInfoArray)
                                {
                                    tmp.material_weight = (TargetWeight * double.Parse(tmp.material_weight) / TargetNetWeight).ToString();
                                }
                            }
                            else
                            {
                                this.g_MixProcess.CurrentWeightInfo.material_weight = (TargetWeight * double.Parse(this.g_MixProcess.CurrentWeightInfo.material_weight) / TargetNetWeight).ToString();
                            }
                            return true;
                        }
                    }
                    else
                    {
                        // Checked only when g_MixTareMin is numeric and the tare exceeds it. A
                        // tare of 0.4 with error "10" accepts readings from 0.36 to 0.44.
                        if (InitGlobalVars.InitCommonVars.IsNumber(InitGlobalVars.InitCommonVars.g_MixTareMin) &&
                            TargetTare > double.Parse(InitGlobalVars.InitCommonVars.g_MixTareMin) &&
                            (TargetNet > TargetTare * (1.0 + double.Parse(InitGlobalVars.InitCommonVars.g_MixWeightError) / 100.0) ||
                            TargetNet < TargetTare * (1.0 - double.Parse(InitGlobalVars.InitCommonVars.g_MixWeightError) / 100.0)))
                        {
                            Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MIXWEIGHT_FAIL, POPUP_BUTTONS.OK, null);
                            return false;
                        }
                        Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_MIXWEIGHT_SUCCESS, 0.5);
                        // Single-entry mode keeps the real fed weight for SaveCheckInfo, in the
                        // entry's unit. Unit "0", expected 5, tare 0.4, reading 0.42 gives net
                        // 4980 and tare 420.
                        if (!this.g_MixProcess.BatchEnable && !this.g_MixProcess.ContainerEnable)
                        {
                            MixNetWeight = ((TargetNetWeight + TargetTare - TargetNet) * (this.g_MixProcess.CurrentWeightInfo.unit == "0" ? 1000.0 : 1.0)).ToString();
                            MixTareWeight = (TargetNet * (this.g_MixProcess.CurrentWeightInfo.unit == "0" ? 1000.0 : 1.0)).ToString();
                        }
                    }
                }
                else return false;
            }
            else
            {
                MixWeightDisable = false;
            }
            return true;
        }
        /// <summary>
        /// Returns true only when the form is closing or the store form has taken over. Unfinished
        /// weighing raises F14 and returns false, and callers then redraw.
        /// </summary>
        protected bool CheckMixFinished()
        {
            if (!this.g_MixProcess.OrderEnable && g_MixProcess.GetUncheckTotal() == 0)
            {
                if (!this.g_MixProcess.CheckWeighEnd(
            InitGlobalVars.InitCommonVars.g_TaskInfoArray, InitGlobalVars.InitCommonVars.g_WeightInfoArray))
                {
                    // The injected F14 press and release lead to the weighing branch of
                    // Form_check_KeyUp.
                    InitGlobalVars.InitCommonVars.SendVirtualKey_Down(0x7D); //F14
                    InitGlobalVars.InitCommonVars.SendVirtualKey_Up(0x7D); //F14
                    return false;
                }
            }
            else
            {
                if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_ADJUST.ToString())
                {
                        if (!this.g_MixProcess.CheckWeighEnd(
                            InitGlobalVars.InitCommonVars.g_TaskInfoArray, InitGlobalVars.InitCommonVars.g_WeightInfoArray))
                        {
                            InitGlobalVars.InitCommonVars.SendVirtualKey_Down(0x7D); //F14
                            InitGlobalVars.InitCommonVars.SendVirtualKey_Up(0x7D); //F14
                            return false;
                        }
                }
            }
            // Finished: unordered with nothing unchecked, or ordered with no current order left.
            if ((!this.g_MixProcess.OrderEnable && g_MixProcess.GetUncheckTotal() == 0) ||
                    (this.g_MixProcess.OrderEnable && this.g_MixProcess.CurrentOrder == null))
            {
                // The next mode comes from g_MixFinished. Each branch sets its prompt; the mode is
                // then persisted through process_info and the screen redrawn.
                InitGlobalVars.InitCommonVars.g_CurrentMixMode = GetNextMixFinished();
                if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_FINISHED.ToString())
                {
                    Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_MIXMATCH_FINISH2);
                    this.TextBox1.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_INPUT_CHECKSUCCESS_CAPTION);
                    this.TextBox1.SelectAll();
                    Form_popup.ShowClose();
                }
                else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_SUBPACKAGE.ToString())
                {
                    Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_SUBPACKAGE_START1, 0.5);
                    // "3" means a single package. "9" finishes the mix and opens the store form
                    // with the downloaded in-bill; otherwise the operator is asked for a count.
                    if (InitGlobalVars.InitCommonVars.g_SubPackageOut == "3")
                    {
                        SubpackageTotal = 1;
                        SubpackageIndex = 0;
                    }
                    else if (InitGlobalVars.InitCommonVars.g_SubPackageOut == "9")
                    {
                        this.MixFinished();
                        InitGlobalVars.InitCommonVars.g_MaterialInBillList = material_inventory.GetMaterialInBill(InitGlobalVars.InitCommonVars.g_TaskId, InitGlobalVars.InitCommonVars.g_ProductQry);
                        if (InitGlobalVars.InitCommonVars.g_MaterialInBillList == null || InitGlobalVars.InitCommonVars.g_MaterialInBillList.Count == 0)
                        {
                            Form_popup.ShowDialog("下载分装入库单失败", POPUP_BUTTONS.OK);
                        }
                        else
                        {
                            this.Form_tmp = new Form_store(InitGlobalVars.STORE_MODE.IN_BILL);
                            this.Form_tmp.ShowDialog();
                        }
                        return true;
                    }
                    else
                    {
                        SubpackageIndex = SubpackageTotal = 0;
                        this.TextBox1.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_INPUT_SUBPACKAGE_CAPTION);
                        this.TextBox1.SelectAll();
                    }
                }
                else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_SAMPLE.ToString())
                {
                    Form_popup.Show("该批次物料投料完毕,等待抽样检验...");
                    this.TextBox1.Text = "抽样检验";
                    this.TextBox1.SelectAll();
                    Form_popup.ShowClose();
                }
                else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_CHECKTOTAL.ToString())
                {
                    Form_popup.Show("投料完毕,等待复核投料总重");
                    this.TextBox1.Text = "复核投料总重";
                    this.TextBox1.SelectAll();
                    Form_popup.ShowClose();
                }
                else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_ADJUST.ToString())
                {
                    Form_popup.Show("投料完毕,进入调差环节");
                    this.TextBox1.Text = "调差环节";
                    this.TextBox1.SelectAll();
                    Form_popup.ShowClose();
                }
                else
                {
                    // Any other value, including "0" from GetNextMixFinished unless "0" names one
                    // of the modes above, ends the mix.
                    MixFinished();
                    return true;
                }
                DataAccess.process_info.Update(InitGlobalVars.InitCommonVars.g_ProcessId, InitGlobalVars.InitCommonVars.g_CurrentMixMode);
                ShowCurrentProcess();      //切换制程类型                     
            }
            return false;
        }
        /// <summary>
        /// g_MixFinished is a string of one-character modes in order. From phase mode the first one
        /// is next; otherwise it is the one after the current mode. A current mode that is last or
        /// absent gives "0". For "AB": phase gives A, A gives B, and B gives "0".
        /// </summary>
        private String GetNextMixFinished()
        {
            if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_PHASE.ToString())
                return InitGlobalVars.InitCommonVars.g_MixFinished[0].ToString();
            else
            {
                for (int i = 0; i < InitGlobalVars.InitCommonVars.g_MixFinished.Length; i++)
                {
                    if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.InitCommonVars.g_MixFinished[i].ToString())
                    {
                        if (i + 1 < InitGlobalVars.InitCommonVars.g_MixFinished.Length)
                            return InitGlobalVars.InitCommonVars.g_MixFinished[i + 1].ToString();
                    }
                }
                return "0";
            }
        }
        /// <summary>
        /// Ends the mix. It marks the process "-1", clears the task records online, prints the
        /// process data for TURN, and closes the form with DialogResult Yes.
        /// </summary>
        protected void MixFinished()        //混合完毕,打印工艺数据
        {
            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_MIXMATCH_FINISH1);
            process_info.Update(InitGlobalVars.InitCommonVars.g_ProcessId, "-1");
            if (InitGlobalVars.InitCommonVars.g_OnOffLine == InitGlobalVars.ONOFFLINE.LINE_ON)
            {
                // Two attempts. Each needs the network and a successful task clear for the MFS
                // type, and only then is the process record cleared.
                int i = 3;
                while (--i > 0)
                {
                    if (InitGlobalVars.NetProcess.Test_Network() &&
                        (
                        (InitGlobalVars.InitCommonVars.g_MfsType == InitGlobalVars.MFS.MIX &&
                            task_info_m.Clear(InitGlobalVars.InitCommonVars.g_TaskId, InitGlobalVars.InitCommonVars.g_ProductQry, InitGlobalVars.InitCommonVars.g_CurrentIP)) ||
                        (InitGlobalVars.InitCommonVars.g_MfsType == InitGlobalVars.MFS.TURN &&
                            task_info_m.ClearTurn(InitGlobalVars.InitCommonVars.g_TaskId, InitGlobalVars.InitCommonVars.g_ProductQry, InitGlobalVars.InitCommonVars.g_CurrentIP))
                            )
                        )
                    {
                        process_info.Clear(InitGlobalVars.InitCommonVars.g_ProcessId);
                        break;
                    }
                }
                if (i == 0) Form_popup.Show("删除任务失败:" + database.ErrorMessage, 1.0);
            }
            if (InitGlobalVars.InitCommonVars.g_MfsType == InitGlobalVars.MFS.TURN)
                InitGlobalVars.PrintProcess.ProcessPrintData(g_MixProcess, false);
            // The popup stays up for g_MixFinishedDelay seconds before closing.
            Form_popup.ShowClose(double.Parse(InitGlobalVars.InitCommonVars.g_MixFinishedDelay));
            DialogResult = DialogResult.Yes;
            if (Timer1 != null && Timer1.Enabled) Timer1.Enabled = false;
            this.Close();
        }
        /// <summary>
        /// Ends full check with cut. Online, with network and a successful cancel, the weights are
        /// set to "4", the process is cleared and the form closes. Otherwise, and always when
        /// offline, a message asks the operator to retry with F9.
        /// </summary>
        private void WeightCheckFinished()       //称量结束
        {
            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_WEIGHTMATCH_FINISH);
            if (InitGlobalVars.InitCommonVars.g_OnOffLine == InitGlobalVars.ONOFFLINE.LINE_ON &&
                InitGlobalVars.NetProcess.Test_Network() &&
                weight_info_m.Cancel(InitGlobalVars.InitCommonVars.g_TaskId, InitGlobalVars.InitCommonVars.g_ProductQry))
            {
                weight_info_m.Update(InitGlobalVars.InitCommonVars.g_TaskId, InitGlobalVars.InitCommonVars.g_ProductQry, "4");
                process_info.Clear(InitGlobalVars.InitCommonVars.g_ProcessId);
                Form_popup.ShowClose(1.0);
                DialogResult = DialogResult.Yes;
                if (this.Timer1.Enabled) this.Timer1.Enabled = false;
                this.Close();
            }
            else
            {
                Form_popup.Show("删除任务失败,按F9继续", 1);
            }
        }
        /// <summary>
        /// Marks WeightSerial checked, saving it first when SaveFlag is set; a failed save leaves
        /// it unmarked. Related entries still at status "0" are then made current and treated the
        /// same way, so CurrentWeightInfo ends on the last related entry.
        /// </summary>
        protected void SetChecked(String WeightSerial, bool SaveFlag)
        {
            if (SaveFlag && this.SaveCheckInfo())     //物料称量完毕,存到复核投料表等待投料
                this.g_MixProcess.SetChecked(WeightSerial);
            else if (!SaveFlag) this.g_MixProcess.SetChecked(WeightSerial);
            // Related means: same container and terminal in container mode, every entry in batch
            // mode, or the same remark, material and mode for combined weighing.
            if (this.g_MixProcess.ContainerEnable)
            {
                foreach (WeightInfo tmp in this.g_MixProcess.WeightInfoArray)
                {
                    if (tmp.container == this.g_MixProcess.CurrentWeightInfo.container &&
                        tmp.terminal_ip == g_MixProcess.CurrentWeightInfo.terminal_ip &&
                        tmp.status == "0")
                    {
                        this.g_MixProcess.CurrentWeightInfo = tmp;
                        if (SaveFlag && this.SaveCheckInfo())     //存到复核投料表等待投料
                            this.g_MixProcess.SetChecked(tmp.weight_serial);
                        else if (!SaveFlag) this.g_MixProcess.SetChecked(tmp.weight_serial);
                    }
                }
            }
            else if (this.g_MixProcess.BatchEnable)
            {
                foreach (WeightInfo tmp in this.g_MixProcess.WeightInfoArray)
                {
                    if (tmp.status == "0")
                    {
                        this.g_MixProcess.CurrentWeightInfo = tmp;
                        if (SaveFlag && this.SaveCheckInfo())     //存到复核投料表等待投料
                            this.g_MixProcess.SetChecked(tmp.weight_serial);
                        else if (!SaveFlag) this.g_MixProcess.SetChecked(tmp.weight_serial);
                    }
                }
            }
            else if (this.g_MixProcess.CurrentWeightInfo.weigh_mode == ((int)InitGlobalVars.WEIGHMODE.COMBIN_M).ToString()) //分批加料
            {
                foreach (WeightInfo tmp in this.g_MixProcess.WeightInfoArray)
                {
                    if (tmp.remark == this.g_MixProcess.CurrentWeightInfo.remark &&
                        tmp.material_code == this.g_MixProcess.CurrentWeightInfo.material_code &&
                        g_MixProcess.CurrentWeightInfo.weigh_mode == tmp.weigh_mode &&
                        tmp.status == "0")
                    {
                        this.g_MixProcess.CurrentWeightInfo = tmp;
                        if (SaveFlag && this.SaveCheckInfo())     //存到复核投料表等待投料
                            this.g_MixProcess.SetChecked(tmp.weight_serial);
                        else if (!SaveFlag) this.g_MixProcess.SetChecked(tmp.weight_serial);
                    }
                }
            }
        }
        /// <summary>
        /// Redraws the labels for the mode. In phase mode it may also start the next step: PLC
        /// start commands, opening weighing, completing communication feeding or raising F14.
        /// </summary>
        protected void ShowCurrentProcess()
        {
            Label1.Text = String.Format(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL1_TEXT),
                InitGlobalVars.InitCommonVars.g_ProcessCode);
            Label2.Text = String.Format(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL2_TEXT),
                InitGlobalVars.InitCommonVars.g_ProcessName);
            // g_ProductQry counts from 0, so "0" is shown as "@1".
            Label3.Text = String.Format(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL3_TEXT),
                InitGlobalVars.InitCommonVars.g_TaskId) +
                "@" + (int.Parse(InitGlobalVars.InitCommonVars.g_ProductQry) + 1).ToString();
            Label4.Text = String.Format(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL4_TEXT),
                InitGlobalVars.InitCommonVars.g_ProductBatch);
            if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_FINISHED.ToString())
            {
                Label9.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL9_NONE);
                Label10.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL10_NONE);
                Label6.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL6_MIXCHECK);
                Label7.Text = String.Format(
                        InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL7_MIXMATCH),
                        this.g_MixProcess.GetCheckedTotal(),
                        this.g_MixProcess.GetUncheckTotal());
                Label8.Visible = false;
            }
            else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_SUBPACKAGE.ToString())
            {
                Label9.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL9_NONE);
                Label10.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL10_NONE);
                if (SubpackageTotal == 0)
                {
                    Label6.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_SUBPACKAGE_TIP1);
                    Label7.Text = String.Format(
                        InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL7_MIXMATCH),
                        this.g_MixProcess.GetCheckedTotal(),
                        this.g_MixProcess.GetUncheckTotal());
                }
                else
                {
                    Label6.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_SUBPACKAGE_TIP1);
                    Label7.Text = String.Format(
                        InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL7_SUBPACKAGE),
                        this.SubpackageTotal,
                        this.SubpackageIndex);
                }

                Label8.Visible = false;
            }
            else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_SAMPLE.ToString())
            {
                Label9.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL9_NONE);
                Label10.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL10_NONE);
                Label6.Text = "工艺提示:抽样后按F9打印检验单";
                Label7.Text = String.Format(
                    InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL7_MIXMATCH),
                    this.g_MixProcess.GetCheckedTotal(),
                    this.g_MixProcess.GetUncheckTotal());
                Label8.Visible = false;
            }
            else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.WASTE_WEIGHT.ToString())
            {
                Label9.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL9_NONE);
                Label10.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL10_NONE);
                Label6.Text = "工艺提示:按F9称量废料";
                Label7.Text = String.Format(
                    InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL7_MIXMATCH),
                    this.g_MixProcess.GetCheckedTotal(),
                    this.g_MixProcess.GetUncheckTotal());
                Label8.Visible = false;
            }
            else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_CHECKTOTAL.ToString())
            {
                Label9.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL9_NONE);
                Label10.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL10_NONE);
                if (InitGlobalVars.InitCommonVars.g_CurrentTaskHead != null)
                {
                    double pwt = double.Parse(InitGlobalVars.InitCommonVars.g_CurrentTaskHead.Product_Weight);
                    Label6.Text = String.Format("工艺提示:该批次投料量为{0},按F9复核"
                        , pwt);
                }
                else
                {
                    Label6.Text = "工艺提示:按F9复核";
                }
                Label7.Text = String.Format(
                    InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL7_MIXMATCH),
                    this.g_MixProcess.GetCheckedTotal(),
                    this.g_MixProcess.GetUncheckTotal());
                Label8.Visible = false;
            }
            else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_ADJUST.ToString())
            {
                Label9.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL9_NONE);
                Label10.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL10_NONE);
                Label6.Text = "工艺提示:调差环节,按F9结束";
                Label7.Text = String.Format(
                    InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL7_MIXMATCH),
                    this.g_MixProcess.GetCheckedTotal(),
                    this.g_MixProcess.GetUncheckTotal());
                Label8.Visible = false;
            }
            else        //配方一致性核查
            {
                // Ordered phase mode describes CurrentOrder and NextOrder. Other modes describe
                // the next unordered weights.
                if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_PHASE.ToString() &&
                    this.g_MixProcess.OrderEnable)
                {
                    if (this.g_MixProcess.CurrentOrder != null)
                    {
                        if (this.g_MixProcess.CurrentOrder.MixInfo.mix_instru != "")
                        {
                            this.Label6.Text = String.Format(
                                    InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL6_TEXT),
                                    this.g_MixProcess.CurrentOrder.MixInfo.mix_instru);
                            Label6.Visible = true;
                        }
                        else
                        {
                            Label6.Visible = false;
                        }
                        // Nodes with no code and no name are control steps. Otherwise an empty
                        // g_MaterialDisplay uses a built-in format that shows the name only when
                        // g_HideWeight is WEIGHT_NONE; a non-empty one uses the pattern.
                        if (this.g_MixProcess.CurrentOrder.MixInfo.material_name == "" &&
                            this.g_MixProcess.CurrentOrder.MixInfo.material_code == "")        //特殊工艺节点
                        {
                            Label9.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL9_CONTROL);
                        }
                        else if (InitGlobalVars.InitCommonVars.g_MaterialDisplay == "")
                        {
                            if (InitGlobalVars.InitCommonVars.g_HideWeight != InitGlobalVars.HIDE_WEIGHT.WEIGHT_NONE)
                            {
                                if (this.g_MixProcess.CurrentOrder.MixInfo.material_phase == "")
                                    Label9.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL9_TEXT) +
                                        String.Format("{0}",
                                        this.g_MixProcess.CurrentOrder.MixInfo.material_code);
                                else Label9.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL9_TEXT) +
                                        String.Format("{0}-{1}",
                                        this.g_MixProcess.CurrentOrder.MixInfo.material_code,
                                        this.g_MixProcess.CurrentOrder.MixInfo.material_phase);
                            }
                            else
                            {
                                if (this.g_MixProcess.CurrentOrder.MixInfo.material_phase == "")
                                    Label9.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL9_TEXT) +
                                        String.Format("{0}({1})",
                                        this.g_MixProcess.CurrentOrder.MixInfo.material_code,
                                        this.g_MixProcess.CurrentOrder.MixInfo.material_name);
                                else Label9.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL9_TEXT) +
                                        String.Format("{0}({1})-{2}",
                                        this.g_MixProcess.CurrentOrder.MixInfo.material_code,
                                        this.g_MixProcess.CurrentOrder.MixInfo.material_name,
                                        this.g_MixProcess.CurrentOrder.MixInfo.material_phase);
                            }
                        }
                        else Label9.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL9_TEXT) +
                                    GetMaterialDisplayInfo(this.g_MixProcess.CurrentOrder.MixInfo);
                    }
                    if (this.g_MixProcess.NextOrder == null)
                    {
                        Label10.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL10_NONE);
                    }
                    else
                    {
                        if (this.g_MixProcess.NextOrder.MixInfo.material_name == "" &&
                            this.g_MixProcess.NextOrder.MixInfo.material_code == "")        //特殊工艺节点
                        {
                            Label10.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL10_CONTROL);
                        }
                        else if (InitGlobalVars.InitCommonVars.g_MaterialDisplay == "")
                        {
                            if (InitGlobalVars.InitCommonVars.g_HideWeight != InitGlobalVars.HIDE_WEIGHT.WEIGHT_NONE)
                            {
                                if (this.g_MixProcess.NextOrder.MixInfo.material_phase == "")
                                    Label10.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL10_TEXT) +
                                        String.Format("{0}",
                                        this.g_MixProcess.NextOrder.MixInfo.material_code);
                                else Label10.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL10_TEXT) +
                                        String.Format("{0}-{1}",
                                        this.g_MixProcess.NextOrder.MixInfo.material_code,
                                        this.g_MixProcess.NextOrder.MixInfo.material_phase);
                            }
                            else
                            {
                                if (this.g_MixProcess.NextOrder.MixInfo.material_phase == "")
                                    Label10.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL10_TEXT) +
                                        String.Format("{0}({1})",
                                        this.g_MixProcess.NextOrder.MixInfo.material_code,
                                        this.g_MixProcess.NextOrder.MixInfo.material_name);
                                else Label10.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL10_TEXT) +
                                        String.Format("{0}({1})-{2}",
                                        this.g_MixProcess.NextOrder.MixInfo.material_code,
                                        this.g_MixProcess.NextOrder.MixInfo.material_name,
                                        this.g_MixProcess.NextOrder.MixInfo.material_phase);
                            }
                        }
                        else Label10.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL10_TEXT) +
                                    GetMaterialDisplayInfo(this.g_MixProcess.NextOrder.MixInfo);
                    }
                    Label9.Visible = true;
                    Label10.Visible = true;
                }
                else
                {
                    WeightInfo wi, nextwi;
                    this.g_MixProcess.GetUnorderWeight(out wi, out nextwi);
                    if (wi != null)
                        Label9.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL9_TEXT) +
                            String.Format("{0}({1}) {2}",
                            wi.material_code,
                            wi.material_name,
                            wi.container == null ? "" : wi.container);
                    else Label9.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL9_NONE);
                    if (nextwi != null)
                        Label10.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL10_TEXT) +
                            String.Format("{0}({1})",
                            nextwi.material_code,
                            nextwi.material_name);
                    else Label10.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL10_NONE);
                    Label9.Visible = true;
                    Label10.Visible = true;
                }
                // With phases, a negative unchecked-phase count, or zero in phase mode, shows the
                // totals; otherwise the phase counts are shown.
                if (this.g_MixProcess.PhaseEnable)
                {
                    int uPhase = this.g_MixProcess.GetUncheckPhase();
                    if (uPhase < 0 || (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_PHASE.ToString() && uPhase == 0))
                        if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_PHASE.ToString())
                        {
                            Label7.Text = String.Format(
                                    InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL7_MIXMATCH),
                                   this.g_MixProcess.GetCheckedTotal(),
                                   this.g_MixProcess.GetUncheckTotal());
                        }
                        else Label7.Text = String.Format(
                                InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL7_FULLMATCH),
                                this.g_MixProcess.GetCheckedTotal(),
                                this.g_MixProcess.GetUncheckTotal());
                    else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_FULL.ToString() ||
                        InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_FULLCUT.ToString() ||
                        InitGlobalVars.InitCommonVars.g_MfsType == InitGlobalVars.MFS.TURN)
                        Label7.Text = String.Format(
                            InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL7_FULLPHASE),
                            this.g_MixProcess.GetPhase(),
                            this.g_MixProcess.GetCheckedPhase(),
                            this.g_MixProcess.GetUncheckPhase());
                    else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_PHASE.ToString())
                        Label7.Text = String.Format(
                            InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL7_MIXPHASE),
                            this.g_MixProcess.GetPhase(),
                            this.g_MixProcess.GetCheckedPhase(),
                            this.g_MixProcess.GetUncheckPhase());
                }
                else
                {
                    if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_FULL.ToString() ||
                        InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_FULLCUT.ToString() ||
                        InitGlobalVars.InitCommonVars.g_MfsType == InitGlobalVars.MFS.TURN)
                        Label7.Text = String.Format(
                            InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL7_FULLMATCH),
                            this.g_MixProcess.GetCheckedTotal(),
                            this.g_MixProcess.GetUncheckTotal());
                    else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_PHASE.ToString())
                    {
                        Label7.Text = String.Format(
                            InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_LABEL7_MIXMATCH),
                            this.g_MixProcess.GetCheckedTotal(),
                            this.g_MixProcess.GetUncheckTotal());
                        // Stage counts are appended when the current order takes more than one
                        // weight.
                        if (this.g_MixProcess.OrderEnable && 
                            this.g_MixProcess.CurrentOrder != null &&
                            this.g_MixProcess.CurrentOrder.Total > 1)           //投料未完成时
                            Label7.Text += String.Format("(该阶段已投{0}个还需投{1}个)",
                                this.g_MixProcess.GetCheckedOrder(),
                                this.g_MixProcess.GetUnchekedOrder());
                    }
                }
                // On PLC lines, the start command "101" goes to each member of the current
                // interval group, once per order.
                if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_PHASE.ToString() &&
                    (InitGlobalVars.InitCommonVars.g_Line1Setup == InitGlobalVars.LINE1_SETUP.LINE1_PLC1 ||
                    InitGlobalVars.InitCommonVars.g_Line1Setup == InitGlobalVars.LINE1_SETUP.LINE1_PLC2))
                {
                    // Nothing is sent without a current order or when it is already finished. The
                    // eid test stops a resend for the same order, and a CheckMixTime of 0 means
                    // the time is not yet reached.
                    if (this.g_MixProcess.CurrentOrder == null || this.g_MixProcess.CurrentOrder.Finished > 0)   //工序结束后
                            return;
                    if (InitGlobalVars.InitCommonVars.g_CurrentMixMaterialEid == g_MixProcess.CurrentOrder.MixInfo.MTFTaskBomEid)
                        return;
                    if (this.g_MixProcess.TimeEnable && this.g_MixProcess.CheckMixTime() == 0) return;  //时间不到时
                    foreach (InitGlobalVars.MixOrder anOrder in this.g_MixProcess.OrderListArray)
                    {
                        if (anOrder.MixInfo.interval_order == this.g_MixProcess.CurrentOrder.MixInfo.interval_order)
                        {
                            // Confirmation nodes, none-type nodes and nodes already fed are
                            // skipped.
                            if (anOrder.MixInfo.MC_Code == InitGlobalVars.MIX_PROCESS.MP_MIX_CONFIRM ||
                                anOrder.MixInfo.MC_Code == InitGlobalVars.MIX_PROCESS.MP_NONE || anOrder.Total > 0) continue;
                            // Set before sending, so Timer1_Tick waits for an acknowledgement even
                            // when the send fails.
                            this.WaitPLCAck = true;
                            if ((InitGlobalVars.InitCommonVars.g_Line1Setup == InitGlobalVars.LINE1_SETUP.LINE1_PLC1 &&
                            !InitGlobalVars.PlcProcess.MixSendCmd(InitGlobalVars.InitCommonVars.g_ProcessInfo, anOrder.MixInfo, "101")) ||
                            (InitGlobalVars.InitCommonVars.g_Line1Setup == InitGlobalVars.LINE1_SETUP.LINE1_PLC2 &&
                            !InitGlobalVars.PlcProcess.MixSendCmd(anOrder.MixInfo, "101")))
                            {
                                Form_popup.ShowDialog("下发PLC节点开始指令失败", POPUP_BUTTONS.OK);
                                // A failed send stops the rest of the group and leaves the eid
                                // unchanged, so the next redraw sends again.
                                break;
                            }
                            else InitGlobalVars.InitCommonVars.g_CurrentMixMaterialEid = this.g_MixProcess.CurrentOrder.MixInfo.MTFTaskBomEid;
                        }
                    }
                }
                else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_PHASE.ToString() &&
                    this.g_MixProcess.OrderEnable && this.g_MixProcess.CurrentOrder != null && this.g_MixProcess.CurrentOrder.MixInfo.material_code != "" &&
                    (this.g_MixProcess.CurrentOrder.Total == 0 ||    //当前称量结束时 
                    !this.g_MixProcess.CheckWeighEnd(
                    InitGlobalVars.InitCommonVars.g_TaskInfoArray, InitGlobalVars.InitCommonVars.g_WeightInfoArray, this.g_MixProcess.CurrentOrder.MixInfo.MTFTaskBomEid)))
                {
                    // Non-PLC ordered mode, for a material not yet fed or not fully weighed. Weigh
                    // mode "3" saves at once with an empty can code; the others open weighing
                    // through F14 when the material has a task line.
                    if (InitGlobalVars.InitCommonVars.g_CurrentMixMaterialEid == g_MixProcess.CurrentOrder.MixInfo.MTFTaskBomEid)
                        return;
                    if (this.g_MixProcess.TimeEnable && this.g_MixProcess.CheckMixTime() == 0) return;  //时间不到时
                    if (this.g_MixProcess.CurrentOrder.MixInfo.weigh_mode != "3")
                    {
                        Form_popup.Show(String.Format(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_MIXMATCH_WEIGHING),
                            this.g_MixProcess.CurrentOrder.MixInfo.material_name, this.g_MixProcess.CurrentOrder.MixInfo.material_code), 2.0);
                        foreach (TaskInfo anTaskInfo in InitGlobalVars.InitCommonVars.g_TaskInfoArray)
                        {
                            if (anTaskInfo.MTFTaskBomEid == this.g_MixProcess.CurrentOrder.MixInfo.MTFTaskBomEid)
                            {
                                this.Form_check_KeyUp(this, new KeyEventArgs(Keys.F14));
                                break;
                            }
                        }
                    }
                    else
                    {      //通讯加料模式需跳过这步,直接读取称量值
                        // The can code is set aside and restored, so the saved record carries no
                        // can code while the operator's selection survives.
                        String CurrentCanCode = InitGlobalVars.InitCommonVars.g_CanCode;
                        InitGlobalVars.InitCommonVars.g_CanCode = "";
                        this.SaveControlInfo();
                        this.g_MixProcess.SetChecked();
                        if (!this.CheckMixFinished())
                            ShowCurrentProcess();
                        InitGlobalVars.InitCommonVars.g_CanCode = CurrentCanCode;
                    }
                }
                else if (InitGlobalVars.InitCommonVars.g_CurrentMixMode == InitGlobalVars.CHECK_MODE.FORMULA_PHASE.ToString() &&
                    !this.g_MixProcess.OrderEnable && !this.g_MixProcess.CheckWeighEnd(
                    InitGlobalVars.InitCommonVars.g_TaskInfoArray, InitGlobalVars.InitCommonVars.g_WeightInfoArray))
                {
                    Form_popup.Show("大料还未称量结束,需先称量后投料", 2.0);
                    InitGlobalVars.InitCommonVars.SendVirtualKey_Down(0x7D); //F14
                    InitGlobalVars.InitCommonVars.SendVirtualKey_Up(0x7D); //F14
                }
            }
        }
        /// <summary>
        /// Shows the task head's memo. Without a task head it shows a text file named after the
        /// process code in MixDirectory, read as GB2312.
        /// </summary>
        private void ShowProductProcess()
        {
            List<String> ShowInfo = new List<String>();
            if (InitGlobalVars.InitCommonVars.g_CurrentTaskHead != null)
            {
                ShowInfo.Add(InitGlobalVars.InitCommonVars.g_CurrentTaskHead.Formula_Memo);
            }
            else
            {
                String mixfile = String.Format("{0}{1}.txt",
                    InitGlobalVars.InitCommonVars.MixDirectory,
                    InitGlobalVars.InitCommonVars.g_ProcessCode);
                if (System.IO.File.Exists(mixfile))
                {
                    StreamReader sr = new StreamReader(mixfile, Encoding.GetEncoding("gb2312"));
                    ShowInfo.Add(sr.ReadToEnd());
                    sr.Close();
                }
            }
            if (ShowInfo.Count > 0)
            {
                this.Form_tmp = new Form_info();
                ((Form_info)this.Form_tmp).ShowInfo = ShowInfo;
                ((Form_info)this.Form_tmp).ShowTitle = InitGlobalVars.InitCommonVars.g_ProcessName;
                this.Form_tmp.ShowDialog();
            }
            else
            {
                Form_popup.ShowDialog("该任务单无生产工艺", POPUP_BUTTONS.OK);
            }
        }
        /// <summary>
        /// Saves a CheckInfo without weight for the current order, which must not be null. It
        /// returns false only when the online upload fails twice; a failed local insert only shows
        /// a message.
        /// </summary>
        protected bool SaveControlInfo()
        {
            CheckInfo ci = new CheckInfo();
            ci.id_num = g_MixProcess.CurrentOrder.MixInfo.id_num;
            ci.task_id = g_MixProcess.CurrentOrder.MixInfo.task_id;
            ci.process_code = g_MixProcess.CurrentOrder.MixInfo.process_code;
            ci.process_name = g_MixProcess.CurrentOrder.MixInfo.process_name;
            ci.peifang_code = g_MixProcess.CurrentOrder.MixInfo.peifang_code;
            ci.peifang_name = g_MixProcess.CurrentOrder.MixInfo.peifang_name;
            ci.material_code = g_MixProcess.CurrentOrder.MixInfo.material_code;
            ci.material_name = g_MixProcess.CurrentOrder.MixInfo.material_name;
            ci.position_name = g_MixProcess.CurrentOrder.MixInfo.position_name;
            ci.material_batch = g_MixProcess.CurrentOrder.MixInfo.material_batch;
            ci.standar_weight = g_MixProcess.CurrentOrder.MixInfo.material_weight;
            ci.standar_p_err = g_MixProcess.CurrentOrder.MixInfo.material_error_pos;
            ci.standar_n_err = g_MixProcess.CurrentOrder.MixInfo.material_error_neg;
            ci.box_weight = g_MixProcess.CurrentOrder.MixInfo.box_weight;
            ci.weigh_mode = g_MixProcess.CurrentOrder.MixInfo.weigh_mode;
            ci.unit = g_MixProcess.CurrentOrder.MixInfo.unit;
            ci.terminal_ip = g_MixProcess.CurrentOrder.MixInfo.terminal_ip;
            ci.terminal_name = g_MixProcess.CurrentOrder.MixInfo.terminal_name;
            ci.used_scale = g_MixProcess.CurrentOrder.MixInfo.used_scale;
            ci.material_prop = g_MixProcess.CurrentOrder.MixInfo.material_prop;
            ci.material_phase = g_MixProcess.CurrentOrder.MixInfo.material_phase;
            ci.product_qry = g_MixProcess.CurrentOrder.MixInfo.product_qry;
            ci.product_batch = g_MixProcess.CurrentOrder.MixInfo.product_batch;
            ci.process_prop = g_MixProcess.CurrentOrder.MixInfo.process_prop;
            ci.material_serial = "";
            ci.weight_serial = "";
            ci.material_weight = "0";
            ci.material_error = "0";
            ci.BagQty = "0";
            ci.BagType = "";
            ci.can_code = InitGlobalVars.InitCommonVars.g_CanCode;
            ci.check_serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
            ci.check_time = InitGlobalVars.InitCommonVars.GetCurrentTime();
            ci.w_user = InitGlobalVars.InitCommonVars.g_Select_User;
            ci.c_user = InitGlobalVars.InitCommonVars.g_Select_Check_User;
            ci.status = InitGlobalVars.INFO_STATUS.STATUS_NONE;
            ci.upload = "1";
            ci.remark = g_MixProcess.CurrentOrder.MixInfo.remark;
            // Takes the ten pending control values and clears them, so each value belongs to one
            // record.
            for (int i = 0; i < 10; i++)
            {
                ci.ControlValue[i] = InitGlobalVars.InitCommonVars.g_MixControlValue[i];
                InitGlobalVars.InitCommonVars.g_MixControlValue[i] = "";
            }
            ci.MTFTaskBomEid = g_MixProcess.CurrentOrder.MixInfo.MTFTaskBomEid;
            ci.process_id = InitGlobalVars.InitCommonVars.g_ProcessId;
            // Added before the upload and removed again if the upload fails.
            g_MixProcess.CheckInfoArray.Add(ci);
            if (InitGlobalVars.InitCommonVars.g_OnOffLine == InitGlobalVars.ONOFFLINE.LINE_ON)
            {
                if (!check_info.UploadControl(ci) && !check_info.UploadControl(ci))
                {
                    g_MixProcess.CheckInfoArray.Remove(ci);
                    if (database.ErrorMessage != "")
                        Form_popup.Show(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_UPLOADDATA_FAIL) + ":" + database.ErrorMessage, 1.0);
                    else Form_popup.Show(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_UPLOADDATA_FAIL), 1.0);
                    return false;
                }
            }
            if (!check_info.Insert(ci) && !check_info.Insert(ci))
            {
                Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_SAVEDATA_FAIL, 1.0);
            }
            return true;
        }
        /// <summary>
        /// Creates and stores a WeightInfo from a task line with the given net weight. Online, the
        /// upload must succeed; the local insert gets one retry. The record is appended to
        /// WeightInfoArray only on success.
        /// </summary>
        protected bool SaveWeightInfo(TaskInfo task,String net)
        {
            WeightInfo wi = new WeightInfo();
            wi.id_num = task.id_num;
            wi.task_id = task.task_id;
            wi.process_code = task.process_code;
            wi.process_name = task.process_name;
            wi.peifang_code = task.peifang_code;
            wi.peifang_name = task.peifang_name;
            wi.material_code = task.material_code;
            wi.material_name = task.material_name;
            wi.position_name = task.position_name;
            wi.material_batch = task.material_batch;
            wi.standar_weight = task.material_weight;
            wi.standar_p_err = task.material_error_pos;
            wi.standar_n_err = task.material_error_neg;
            wi.box_weight = task.box_weight;
            wi.weigh_mode = task.weigh_mode;
            wi.unit = task.unit;
            wi.act_unit = task.act_unit;
            wi.terminal_ip = task.terminal_ip;
            wi.terminal_name = task.terminal_name;
            wi.used_scale = task.used_scale;
            wi.material_prop = task.material_prop;
            wi.material_phase = task.material_phase;
            wi.product_qry = task.product_qry;
            wi.product_batch = task.product_batch;
            wi.process_prop = task.process_prop;
            wi.material_serial = "";
            wi.material_weight = net;
            wi.material_error = "0";
            wi.BagQty = "0";
            wi.BagType = "";
            wi.weight_serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
            wi.weight_time = InitGlobalVars.InitCommonVars.GetCurrentTime();
            wi.w_user = InitGlobalVars.InitCommonVars.g_Select_User;
            wi.c_user = InitGlobalVars.InitCommonVars.g_Select_Check_User;
            wi.status = InitGlobalVars.INFO_STATUS.STATUS_NONE;
            wi.upload = "1";
            wi.remark = task.remark;
            wi.MTFTaskBomEid = task.MTFTaskBomEid;
            wi.MTFTaskMaterialEid = task.MTFTaskMaterialEid;
            wi.process_id = InitGlobalVars.InitCommonVars.g_ProcessId;
            //保存到系统称量数据表
            if (InitGlobalVars.InitCommonVars.g_OnOffLine == InitGlobalVars.ONOFFLINE.LINE_ON)
            {
                if (DataAccess.weight_info.Upload(wi) != AccessResult.SUCCESS)
                {
                    if (database.ErrorMessage != "")
                        Form_popup.Show(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_UPLOADDATA_FAIL) + ":" + database.ErrorMessage, 1.0);
                    else Form_popup.Show(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_UPLOADDATA_FAIL), 1.0);
                    return false;
                }
            }
            if (!weight_info_m.Insert(wi) && !weight_info_m.Insert(wi))
            {
                Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_SAVEDATA_FAIL, 1.0);
            }
            g_MixProcess.WeightInfoArray.Add(wi);
            return true;
        }
        protected bool SaveCheckInfo()
        {
            return SaveCheckInfo(InitGlobalVars.INFO_STATUS.STATUS_NONE);
        }
        /// <summary>
        /// Saves a CheckInfo for CurrentWeightInfo with the given status. It marks the weight
        /// complete first, and returns false if the local insert fails twice or the online upload
        /// fails.
        /// </summary>
        protected bool SaveCheckInfo(String status)
        {
            weight_info_m.Complete(
                this.g_MixProcess.CurrentWeightInfo.weight_serial);
            CheckInfo ci = new CheckInfo();
            ci.id_num = this.g_MixProcess.CurrentWeightInfo.id_num;
            ci.task_id = this.g_MixProcess.CurrentWeightInfo.task_id;
            ci.process_code = this.g_MixProcess.CurrentWeightInfo.process_code;
            ci.process_name = this.g_MixProcess.CurrentWeightInfo.process_name;
            ci.peifang_code = this.g_MixProcess.CurrentWeightInfo.peifang_code;
            ci.peifang_name = this.g_MixProcess.CurrentWeightInfo.peifang_name;
            ci.material_code = this.g_MixProcess.CurrentWeightInfo.material_code;
            ci.material_name = this.g_MixProcess.CurrentWeightInfo.material_name;
            ci.position_name = this.g_MixProcess.CurrentWeightInfo.position_name;
            ci.material_batch = this.g_MixProcess.CurrentWeightInfo.u_material_batch;
            ci.standar_weight = this.g_MixProcess.CurrentWeightInfo.standar_weight;
            ci.standar_p_err = this.g_MixProcess.CurrentWeightInfo.standar_p_err;
            ci.standar_n_err = this.g_MixProcess.CurrentWeightInfo.standar_n_err;
            ci.box_weight = this.g_MixProcess.CurrentWeightInfo.box_weight;
            ci.weigh_mode = this.g_MixProcess.CurrentWeightInfo.weigh_mode;
            ci.unit = this.g_MixProcess.CurrentWeightInfo.unit;
            ci.terminal_ip = this.g_MixProcess.CurrentWeightInfo.terminal_ip;
            ci.terminal_name = this.g_MixProcess.CurrentWeightInfo.terminal_name;
            ci.used_scale = this.g_MixProcess.CurrentWeightInfo.used_scale;
            ci.material_prop = this.g_MixProcess.CurrentWeightInfo.material_prop;
            ci.material_phase = this.g_MixProcess.CurrentWeightInfo.material_phase;
            ci.product_qry = this.g_MixProcess.CurrentWeightInfo.product_qry;
            ci.product_batch = this.g_MixProcess.CurrentWeightInfo.product_batch;
            ci.process_prop = this.g_MixProcess.CurrentWeightInfo.process_prop;
            ci.material_serial = this.g_MixProcess.CurrentWeightInfo.material_serial;
            ci.weight_serial = this.g_MixProcess.CurrentWeightInfo.weight_serial;
            // Override from MixNetWeight: the error is the override minus the recorded weight, so
            // 4980 against 5000 gives -20. The reset to "0" makes it apply once.
            if (MixNetWeight != "0")
            {
                ci.material_weight = MixNetWeight;
                ci.material_tare = MixTareWeight;
                ci.material_error = (double.Parse(ci.material_weight) - double.Parse(this.g_MixProcess.CurrentWeightInfo.material_weight)).ToString();
                MixNetWeight = "0";
            }
            else
            {
                ci.material_weight = this.g_MixProcess.CurrentWeightInfo.material_weight;
                ci.material_tare = this.g_MixProcess.CurrentWeightInfo.material_tare;
                ci.material_error = this.g_MixProcess.CurrentWeightInfo.material_error;
            }
            ci.BagQty = this.g_MixProcess.CurrentWeightInfo.BagQty;
            ci.BagType = this.g_MixProcess.CurrentWeightInfo.BagType;
            ci.can_code = InitGlobalVars.InitCommonVars.g_CanCode;
            ci.check_serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
            ci.check_time = InitGlobalVars.InitCommonVars.GetCurrentTime();
            ci.w_user = InitGlobalVars.InitCommonVars.g_Select_User;
            ci.c_user = InitGlobalVars.InitCommonVars.g_Select_Check_User;
            ci.status = status;
            ci.upload = "0";
            ci.remark = this.g_MixProcess.CurrentWeightInfo.remark;
            ci.MTFTaskBomEid = this.g_MixProcess.CurrentWeightInfo.MTFTaskBomEid;
            ci.MTFTaskMaterialEid = this.g_MixProcess.CurrentWeightInfo.MTFTaskMaterialEid;
            ci.process_id = InitGlobalVars.InitCommonVars.g_ProcessId;
            // When MixProcess reports finished, Serials carries CountBatchFinished() + 1;
            // otherwise it is "0".
            if (this.g_MixProcess.CheckMixFinished())        //间隔序号有用,存储投料过程的completed状态
                ci.Serials = (g_MixProcess.CountBatchFinished() + 1).ToString(); else ci.Serials = "0";
            if (!check_info.Insert(ci) && !check_info.Insert(ci))
            {
                Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_SAVEDATA_FAIL, 1.0);
                return false;
            }
            else
            {
                // Online: two upload attempts, each made only when the network test passes. A
                // TIMEOUT shows a dialog before the next attempt. The MFS type picks the upload
                // call.
                if (InitGlobalVars.InitCommonVars.g_OnOffLine == InitGlobalVars.ONOFFLINE.LINE_ON)
                {
                    int i = 3;
                    AccessResult ret = AccessResult.FAIL;
                    while (--i > 0 && ret != AccessResult.SUCCESS)
                    {
                        if (InitGlobalVars.NetProcess.Test_Network())
                        {
                            if (InitGlobalVars.InitCommonVars.g_MfsType == InitGlobalVars.MFS.MIX)
                                ret = check_info.Upload(ci);
                            else if (InitGlobalVars.InitCommonVars.g_MfsType == InitGlobalVars.MFS.TURN)
                                ret = check_info.UploadTurn(ci);
                        }
                        if (ret == AccessResult.TIMEOUT)
                            Form_popup.ShowDialog("上传数据超时,按'确定'再次上传", POPUP_BUTTONS.OK);
                    }
                    // On failure the local record is removed by its check serial, so the local and
                    // remote stores agree.
                    if (ret != AccessResult.SUCCESS)
                    {
                        check_info.Clear(ci.check_serial);
                        Form_popup.Show(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_UPLOADDATA_FAIL) + ":" + database.ErrorMessage, 1.0);
                        return false;
                    }
                    ci.upload = "1";
                    // After a success, earlier records still at "0" are uploaded again. This is
                    // how records saved offline reach the server.
                    foreach (CheckInfo tmp in g_MixProcess.CheckInfoArray)
                    {
                        if (tmp.upload == "0" &&
                            (int)check_info.Upload(tmp) > 0)
                            tmp.upload = "1";
                    }
                }
                g_MixProcess.CheckInfoArray.Add(ci);
                return true;
            }
        }
        /// <summary>
        /// Online, the network must be up. A TIMEOUT retries after a dialog with no limit, FAIL
        /// gets three attempts in all, and any other result stops. The local insert gets one retry,
        /// and its failure only shows a message.
        /// </summary>
        protected bool SaveProductInfo(MaterialInventory mi)
        {
            if (InitGlobalVars.InitCommonVars.g_OnOffLine == InitGlobalVars.ONOFFLINE.LINE_ON)
            {
                if (!InitGlobalVars.NetProcess.Test_Network())
                {
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_STORENETWORK_CAPTION, POPUP_BUTTONS.OK, null);
                    return false;
                }
                int i = 3;
                DataAccess.AccessResult ret = DataAccess.AccessResult.FAIL;
                while (true)
                {
                    ret = DataAccess.work_order.Upload(mi);
                    if (ret == DataAccess.AccessResult.TIMEOUT)
                    {
                        Form_popup.ShowDialog("上传数据超时,按'确定'再次上传", POPUP_BUTTONS.OK);
                        continue;
                    }
                    if (ret == DataAccess.AccessResult.FAIL && --i > 0) continue;
                    break;
                }
                if (ret != AccessResult.SUCCESS)
                {
                    Form_popup.Show("上传分装数据失败:" + database.ErrorMessage, 1.0);
                    return false;
                }
                mi.Upload = "1";
            }
            if (!material_inventory.Insert(mi) && !material_inventory.Insert(mi))
            {
                Form_popup.Show("保存分装数据失败", 1.0);
            }
            return true;
        }
        /// <summary>
        /// Drives the extension outputs named in g_ExpandOutput. D1 and D2 exclude each other, as
        /// do R1 and R2; S1 is independent. D2, R1 and R2 hold the UI thread, polling every 100 ms
        /// until the input reads true.
        /// </summary>
        protected void CheckExpandOutput()
        {
            if (InitGlobalVars.InitCommonVars.g_ExpandOutput.IndexOf("D1") >= 0)
            {
                SetExpandOutput(4, true);
                // D1 pulses output 4 for g_ExpandOutputSec seconds: "1.5" gives 1500 ms.
                System.Threading.Thread.Sleep((int)(double.Parse(InitGlobalVars.InitCommonVars.g_ExpandOutputSec) * 1000.0));
                SetExpandOutput(4, false);
            }
            else if (InitGlobalVars.InitCommonVars.g_ExpandOutput.IndexOf("D2") >= 0)  //着色剂准备好投入灯
            {
                SetExpandOutput(4, true);
                Form_popup.Show("可以开始投料,等待投料结束...");
                while (true)
                {
                    if (GetExpandInput(4))
                    {
                        SetExpandOutput(4, false);
                        break;
                    }
                    System.Threading.Thread.Sleep(100);
                }
                Form_popup.ShowClose();
            }
            // R1 gets the lamp and button numbers from PortConfig using the current order's
            // mixpos_code and phase. The lamp stays on until the button is pressed.
            if (InitGlobalVars.InitCommonVars.g_ExpandOutput.IndexOf("R1") >= 0)  //请到xx缸投量
            {
                byte wlt = 0, rlt = 0;       //指示灯编号,回馈按钮索引
                if (this.g_MixProcess.OrderEnable && this.g_MixProcess.CurrentOrder != null &&
                 InitGlobalVars.PortConfig.Get(
                     this.g_MixProcess.CurrentOrder.MixInfo.mixpos_code,
                     this.g_MixProcess.CurrentOrder.MixInfo.material_phase,
                     ref wlt, ref rlt))
                {
                    SetRemoteOutput(wlt, true);
                    Form_popup.Show("可以开始投料,等待投料结束...");
                    while (true)
                    {
                        if (GetRemoteInput(rlt))
                        {
                            break;
                        }
                        System.Threading.Thread.Sleep(100);
                    }
                    SetRemoteOutput(wlt, false);
                    Form_popup.Show("该料投料结束,可以继续投料", 0.1);
                }
            }
            else if (InitGlobalVars.InitCommonVars.g_ExpandOutput.IndexOf("R2") >= 0)  //请到xx缸投量
            {
                byte wlt = 0, rlt = 0;       //指示灯编号,回馈按钮索引
                // R2 lights the lamp of LastOrder when all steps are done, or when the current
                // order is unfinished and differs from the last order.
                if (this.g_MixProcess.OrderEnable &&
                    (this.g_MixProcess.CurrentOrder == null ||  //全部工序结束时
                    (this.g_MixProcess.CurrentOrder.Finished == 0 &&    //2个步骤不连续时,亮上一缸灯.相连亮当前缸灯
                    this.g_MixProcess.CurrentOrder.MixInfo.id_num != this.g_MixProcess.LastOrder.MixInfo.id_num)) &&     
                 InitGlobalVars.PortConfig.Get(
                     this.g_MixProcess.LastOrder.MixInfo.mixpos_code,
                     this.g_MixProcess.LastOrder.MixInfo.material_phase,
                     ref wlt, ref rlt))
                {
                        SetRemoteOutput(wlt, true);
                        Form_popup.Show("可以开始投料,等待投料结束...");
                        while (true)
                        {
                            if (GetRemoteInput(rlt))
                            {
                                break;
                            }
                            System.Threading.Thread.Sleep(100);
                        }
                        SetRemoteOutput(wlt, false);
                        Form_popup.Show("该料投料结束,可以继续投料", 0.1);
                }
            }
            // S1 sends the current order's mix info to the PLC.
            if (InitGlobalVars.InitCommonVars.g_ExpandOutput.IndexOf("S1") >= 0)  //着色剂输出组态
            {
                if (this.g_MixProcess.OrderEnable && this.g_MixProcess.CurrentOrder != null)
                {
                    InitGlobalVars.PlcProcess.MixSendCmd(this.g_MixProcess.CurrentOrder.MixInfo);
                }
            }
        }

        /// <summary>
        /// Checks the warnings in list order and stops at the first one that applies. It returns
        /// true after the red lamp, a log entry and a dialog, or false with the green lamp.
        /// SCALE_TARE_FAIL applies when the scale is not in net mode.
        /// </summary>
        private bool AssertWarning(List<CHECK_WARNING> warning, String tip)
        {
            String dpinfo = "";
            foreach (CHECK_WARNING wns in warning)
            {
                switch (wns)
                {
                    case CHECK_WARNING.SCALE_TARE_FAIL:
                        if (!this.IsScaleNetMode())
                            dpinfo = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_NOTARE_CAPTION) + tip;
                        break;
                    case CHECK_WARNING.SCALE_IS_MOTION:   //不稳定
                        if (this.IsScaleMotion())
                            dpinfo = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_SCALEMOTION_CAPTION) + tip;
                        break;
                    case CHECK_WARNING.SCALE_CAPACITY_OVER://超载
                        if (this.IsScaleOverCapacity())
                            dpinfo = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_SCALEOVER_CAPTION) + tip;
                        break;
                    case CHECK_WARNING.SCALE_ZERO_UNDER://欠载
                        if (this.IsScaleUnderZero())
                            dpinfo = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_SCALEUNDERZERO_CAPTION) + tip;
                        break;
                    case CHECK_WARNING.SCALE_STATUS_INVALID://秤状态未知
                        if (this.IsScaleInvalidStatus())
                            dpinfo = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_SCALEINVALID_CAPTION) + tip;
                        break;

                }
                if (!String.IsNullOrEmpty(dpinfo))      //有任何异常停止循环
                {
                    break;
                }
            }
            if (!String.IsNullOrEmpty(dpinfo))
            {
                ShowWarningLed(InitGlobalVars.WARNLED.LED_RED);
                log_info.Insert(new LogInfo("投料复核", String.Format("{0},{1}确认", dpinfo, InitGlobalVars.InitCommonVars.g_Select_Grade_User),
                    InitGlobalVars.InitCommonVars.g_Select_User, InitGlobalVars.InitCommonVars.g_Select_Check_User),
                    true, InitGlobalVars.InitCommonVars.g_OnOffLine == InitGlobalVars.ONOFFLINE.LINE_ON && InitGlobalVars.InitCommonVars.g_OnOffLineFlag);
                Form_popup.ShowDialog(dpinfo, POPUP_BUTTONS.OK);
                return true;
            }
            ShowWarningLed(InitGlobalVars.WARNLED.LED_GREEN);
            return false;
        }
		/// <summary>
		/// Draws the shared background image at the origin when one is loaded.
		/// </summary>
		protected virtual void Form_check_Paint(object sender, PaintEventArgs e)
		{
			if (InitGlobalVars.InitCommonVars.BackImg != null)
				e.Graphics.DrawImage(InitGlobalVars.InitCommonVars.BackImg, new Point(0, 0));
		}
	}
}
