/*
 * A touch-screen form that steps through the weighing of one formula's materials, with its state
 * held mostly in the static globals of InitCommonVars. The constructor styles the controls and
 * disables the micro weight display. On Load, the form fills g_WeightInfoArray according to
 * FormulaType, builds a TaskProcess cursor over the task and weight lists, and either restores a
 * stopped run or moves to the first material still to weigh. It then settles the container number,
 * shows the current step and starts a 50 ms timer. FormulaType must be set before the form loads,
 * because Load branches on it, and Closing undoes the timer, LED and display changes.
 */
using DataAccess;
using InitGlobalVars;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using static InitGlobalVars.InitCommonVars;
using static System.Windows.Forms.AxHost;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;

namespace WELTADOR.Gui
{
    public partial class Form_weight : GuiBaseForm
    {
        private SoftKeyControl softKeyControl1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label Label15;
        private System.Windows.Forms.Label Label14;
        private System.Windows.Forms.Label Label21;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label Label6;
        private System.Windows.Forms.Label Label13;
        private System.Windows.Forms.Label Label12;
        private System.Windows.Forms.Label Label11;
        private System.Windows.Forms.Label Label10;
        private System.Windows.Forms.Label Label9;
        private System.Windows.Forms.TextBox TextBox2;
        private System.Windows.Forms.TextBox TextBox1;
        private System.Windows.Forms.Label Label8;
        private System.Windows.Forms.Label Label7;
        private System.Windows.Forms.Label Label5;
        private System.Windows.Forms.Label Label4;
        private System.Windows.Forms.Label Label3;
        private System.Windows.Forms.Label Label2;
        private System.Windows.Forms.Label Label1;
        private System.Windows.Forms.Label lb_nextmat;
        private System.Windows.Forms.Label lb_curmat;
        private System.Windows.Forms.Button bt_scale;
        private System.Windows.Forms.Label label16;

        /// <summary>
        /// Selects how Load fills the weight list and which TaskProcess constructor it uses; Load
        /// may overwrite it with SUB_FORMULA when a subformula is found.
        /// </summary>
        public FORMULA FormulaType { get; set; }
        /// <summary>
        /// Created on the first Load only, so loading again reuses the same timer instead of
        /// attaching a second Tick handler.
        /// </summary>
        protected System.Windows.Forms.Timer Timer1 = null;
        protected int enter_timer_flag = 0;
        protected int ReflashTimer = 0;
        protected int OverCheckTimer = 0;
        protected bool OverloadFlag = false;	// flag for labeling overload message
        protected int RemoveWarn = 0;			// flag for repeated weighing
        protected int RemoveTimer = 0;			// counter for weigh removal
        protected bool RestoreFlag = false;	// flag for resuming the last stopped weighing process
        protected int raw_bak = -1;
        protected bool ChangeContainerFlag = false;	// flag for container change
        protected Form Form_tmp = null;				// temporary form pointer
        protected InitGlobalVars.TaskProcess g_TaskProcess = null;
        protected string ScaleUnit = "kg";
        protected string InBarcode = "";
        #region "MES IBP special"
        private System.Windows.Forms.Label Label17;
        private System.Windows.Forms.Label Label18;
        List<DataAccess.MaterialInventoryState> MaterialStateList = null;
        #endregion
        #region "MES Logic special"
        private bool ShortcutFlag = false;
        #endregion
        #region "change package"
        private bool change_package_flag = false;
        private int change_pack_num = 0;
        private int flag_print = 0;
        private decimal total_count = 0;
        #endregion
        private DataAccess.WeightInfo weight_info_last = null;
        /// <summary>
        /// Container number entered in Load when container checking is on; it is also added to
        /// ls_con so the same number cannot be entered again on this form.
        /// </summary>
        private string cur_container = "";
        //Package change需两个容器号，这里是另一个容器
        private List<string> ls_con = new List<string>();
        /// <summary>
        /// Read once per form instance; when the key is absent this is null, so the test scale
        /// button stays hidden.
        /// </summary>
        string testScale = System.Configuration.ConfigurationManager.AppSettings["testScale"];
        private System.ComponentModel.IContainer components = null;

        public Form_weight()
        {
            // The designer controls must exist before InitializeControls sets their images, fonts
            // and visibility.
            InitializeComponent();
            InitializeControls();
            ShowCurrentSoftKey();            // 当有SoftKeyControls依附于form时要使用，在form显示前调用。
            InitGlobalVars.MicroWeightDisplay.Disable();
            // AutoLockTime is overwritten only when the global setting parses as a number, so a
            // blank or non-numeric setting keeps the base form's value.
            if (InitGlobalVars.InitCommonVars.IsNumber(InitGlobalVars.InitCommonVars.g_AutoLockTime))
                this.AutoLockTime = int.Parse(InitGlobalVars.InitCommonVars.g_AutoLockTime);
        }

        /// <summary>
        /// Styles the controls and hides the material, batch and container fields that the global
        /// configuration switches turn off, so only the inputs in use are shown.
        /// </summary>
        private void InitializeControls()
        {
            this.pictureBox1.Image = ArrowBlueImg;
            this.pictureBox2.Image = ArrowGreenImg;
            this.pictureBox3.Image = ArrowRedImg;
            this.lb_curmat.Text = "";
            this.lb_nextmat.Text = "";

            // Language-file captions replace the designer text only when lookup returns a
            // non-empty string, so a missing key keeps the default label.
            if (InitGlobalVars.InitCommonVars.g_Language == "1")
            {
                string caption;
                caption = InitGlobalVars.LangString.GetUi("weight.lable7");
                if (!string.IsNullOrEmpty(caption))
                {
                    this.Label7.Text = caption;
                }
                caption = InitGlobalVars.LangString.GetUi("weight.lable8");
                if (!string.IsNullOrEmpty(caption))
                {
                    this.Label8.Text = caption;
                }
            }

            // Label14 stays visible when either of these two settings differs from the tested
            // value; it is hidden only when both conditions hold.
            if (InitGlobalVars.InitCommonVars.g_PrintLabel != "4" && InitGlobalVars.InitCommonVars.g_ContainerControl == "0")
                this.Label14.Visible = false;
            if (InitGlobalVars.InitCommonVars.g_SingleRepeatWeight != "3")
                this.Label15.Visible = false;
            if (InitGlobalVars.InitCommonVars.g_MaterialMatch == "0")
            {
                this.Label7.Visible = false;
                this.TextBox1.Visible = false;
                this.Label9.Visible = false;
            }
            if (InitGlobalVars.InitCommonVars.g_MaterialBatchMatch == "0")
            {
                this.Label8.Visible = false;
                this.TextBox2.Visible = false;
                this.Label10.Visible = false;
            }
            this.progressBar1.Maximum = 100;
            this.progressBar1.Minimum = 0;
            this.progressBar1.Value = 0;
            this.Label1.Font = this.fontBold18;
            this.Label1.ForeColor = Color.LightGreen;
            this.Label2.Font = this.fontBold15;
            this.Label2.ForeColor = Color.LightBlue;
            this.Label5.Font = this.fontRegular24;
            this.Label5.ForeColor = Color.OrangeRed;
            this.Label13.ForeColor = Color.LightBlue;
            this.Label12.ForeColor = Color.LightGreen;
            this.Label13.ForeColor = Color.Red;
            // The repeat-weight description comes from the global configuration, not from the
            // current task.
            this.Label6.Text = InitGlobalVars.InitCommonVars.GetRepeatWeightStr();
            bt_scale.Visible = testScale == "Y";
        }

        // gui_weighing
        protected virtual void Form_weight_Load(object sender, System.EventArgs e)
        {
            // load each material weighed in one formula
            if (this.FormulaType == FORMULA.NEW)
            {
                // A new formula starts with an empty weight list, so TaskProcess treats every
                // material as unweighed.
                InitGlobalVars.InitCommonVars.g_WeightInfoArray = new System.Collections.ArrayList();
            }
            else if (this.FormulaType == FORMULA.CONTINUE)
            {
                // Continuing reloads the weight records saved for the current process and task, so
                // weighed materials are skipped.
                InitGlobalVars.InitCommonVars.g_WeightInfoArray = DataAccess.weight_info.Load(InitGlobalVars.InitCommonVars.g_ProcessId, InitGlobalVars.InitCommonVars.g_TaskId);
            }
            else if (this.FormulaType == FORMULA.MIX)
            {
                InitGlobalVars.InitCommonVars.g_WeightInfoArray = DataAccess.weight_info.LoadByTaskBatch(InitGlobalVars.InitCommonVars.g_cur_MixTask.w01_var_task, InitGlobalVars.InitCommonVars.g_cur_MixTask.w01_var_batch);
                // Restored mix records get product_qry reset to "0", as the inline comment notes,
                // and the batch total is forced to 1.
                foreach (DataAccess.WeightInfo info in InitGlobalVars.InitCommonVars.g_WeightInfoArray)
                    info.product_qry = "0"; // product number is invalid after restore
                InitGlobalVars.InitCommonVars.g_TaskTotalBatch = 1;
            }
            // get the pointer to the first material which is not weighed
            if (this.FormulaType == FORMULA.NEW || this.FormulaType == FORMULA.CONTINUE)
                g_TaskProcess = new InitGlobalVars.TaskProcess(InitGlobalVars.InitCommonVars.g_TaskInfoArray, InitGlobalVars.InitCommonVars.g_WeightInfoArray, InitGlobalVars.InitCommonVars.g_ProcessInfo, false);
            else
                g_TaskProcess = new InitGlobalVars.TaskProcess(InitGlobalVars.InitCommonVars.g_TaskInfoArray, InitGlobalVars.InitCommonVars.g_WeightInfoArray, InitGlobalVars.InitCommonVars.g_TaskTotalBatch);	// process of weighing tasks that waits for library formula
            // set the characters of repeat weight and material remove for furthur weighing
            g_TaskProcess.SetMode(InitGlobalVars.InitCommonVars.g_SingleRepeatWeight, InitGlobalVars.InitCommonVars.g_MaterialSwitch);

            // check if there are subformulas to print
            if (this.FormulaType != FORMULA.RENEW && this.FormulaType != FORMULA.MIX)
            {
                // An empty string means no subformula; otherwise FormulaType becomes SUB_FORMULA
                // and the operator is told which subformula applies before weighing starts.
                string SubFormula = g_TaskProcess.CheckSubFormula();
                if (SubFormula != "")
                {
                    this.FormulaType = FORMULA.SUB_FORMULA;
                    Form_popup.ShowDialog(String.Format(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_SUBFORMULA_CAPTION), SubFormula), POPUP_BUTTONS.OK);
                }
            }
            // restore the weighing process if it was stopped last time
            RestoreFlag = RestoreCurrentProcess();
            // When RestoreCurrentProcess returns true, the cursor position it set is kept and no
            // search is done.
            if (!RestoreFlag)	// if it is not stopped last time
            {
                // locate the first material
                // if a material is specified, locate it and search between it and the last material
                if (this.FormulaType == FORMULA.MIX && InitGlobalVars.InitCommonVars.g_CurrentMixMaterial != "0")
                {
                    // A mix with a named material first searches for that material and its id; if
                    // the search fails, it falls back to the first unweighed material, and if none
                    // is left the form closes without Task_Comp.
                    if (!g_TaskProcess.Search(InitGlobalVars.InitCommonVars.g_CurrentMixMaterial, InitGlobalVars.InitCommonVars.g_CurrentMixMaterialEid))
                        // close the current form if all the materials are weighed
                        if (!g_TaskProcess.First())
                        {
                            Close();
                            return;
                        }
                }
                else if (!g_TaskProcess.First())        // or search from the first material to the last material
                {
                    // For other formula types, no unweighed material means the task is done, so
                    // Task_Comp runs before the form closes.
                    Task_Comp();
                    Close();
                    return;
                }
            }

            //check container
            if (g_check_container == "1")
            {
                // Repeats the prompt until a non-empty, unused container number is given or the
                // prompt is cancelled; a repeated number shows a popup and asks again.
                while (true)
                {
                    var dr = Form_input.ShowDialog("请输入容器号", true, POPUP_BUTTONS.NO);
                    if (dr == DialogResult.Yes && !string.IsNullOrEmpty(Form_input.ReturnString))
                    {
                        if (ls_con.Exists(m => m == Form_input.ReturnString))
                        {
                            Form_popup.Show("该容器已使用", 1);
                        }
                        else
                        {
                            cur_container = Form_input.ReturnString;
                            ls_con.Add(cur_container);
                            break;
                        }
                    }
                    else if (dr == DialogResult.Cancel)
                    {
                        // Cancelling clears the saved process record and returns DialogResult.No,
                        // so the caller can tell the weighing was abandoned.
                        DataAccess.process_info.Clear(g_ProcessId);
                        this.DialogResult = DialogResult.No;
                        Close();
                        return;
                    }
                }
            }


            // generate container number
            if (InitGlobalVars.InitCommonVars.g_PrintLabel == "4" && InitGlobalVars.InitCommonVars.g_ContainerControl == "0")
            {
                // GetNextContainer returns a two-digit number; for "01" there is no earlier
                // container, so the operator is not asked.
                InitGlobalVars.InitCommonVars.g_ContainerNum = g_TaskProcess.GetNextContainer(true);
                if (InitGlobalVars.InitCommonVars.g_ContainerNum != "01")
                {
                    DialogResult pd = Form_popup.ShowDialog("'确定'使用新容器,'取消'使用上一容器", POPUP_BUTTONS.OKCancel);
                    // Choosing the previous container steps the number back by one and pads it
                    // again, for example "03" becomes 2 and then "02".
                    if (pd == DialogResult.No)
                        InitGlobalVars.InitCommonVars.g_ContainerNum = (int.Parse(InitGlobalVars.InitCommonVars.g_ContainerNum) - 1).ToString().PadLeft(2, '0');
                }
            }

            // process key is not container num
            if (InitGlobalVars.InitCommonVars.g_ContainerControl != "0")
            {
                // When process keys are in use, the container number is cleared even if the block
                // above has just generated one.
                InitGlobalVars.InitCommonVars.g_ContainerNum = "";   //如果是按键则容器要为空
            }

            // Displays the material the cursor now points to; Timer1_Tick then runs every 50 ms
            // after this call.
            ShowCurrentProcess();
            if (Timer1 == null)
            {
                // define timer
                Timer1 = new System.Windows.Forms.Timer();
                Timer1.Interval = 50;
                Timer1.Tick += new System.EventHandler(Timer1_Tick);
            }
            Timer1.Enabled = true;
        }

        /// <summary>
        /// Stops the timer before the task parameters are reset, so a late tick cannot work on
        /// cleared globals; it also turns off the warning LED and analog output and turns the micro
        /// weight display back on.
        /// </summary>
        protected virtual void Form_weight_Closing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            ShowWarningLed(WARNLED.LED_NONE);
            if (Timer1 != null) Timer1.Enabled = false;
            InitGlobalVars.InitCommonVars.ResetCurrentTaskPara();
            InitGlobalVars.InitCommonVars.g_AnalogOutput = false;
            InitGlobalVars.MicroWeightDisplay.Enable();
        }

        protected virtual void Form_weight_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            // Paints the shared background image at the top-left corner only when one has been
            // loaded; otherwise nothing is drawn here.
            if (InitGlobalVars.InitCommonVars.BackImg != null)
                e.Graphics.DrawImage(InitGlobalVars.InitCommonVars.BackImg, new Point(0, 0));
        }

        private void panel1_paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // The gradient runs diagonally from dark blue to a lighter blue over a fixed 1280 by
            // 960 area, whatever the panel's real size.
            System.Drawing.Drawing2D.LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(0, 0, 1280, 960), Color.FromArgb(5, 46, 112),Color.FromArgb(51,153,204), System.Drawing.Drawing2D.LinearGradientMode.ForwardDiagonal);
            g.FillRectangle(brush, new Rectangle(0, 0, 1280, 960));
        }
    }
}
