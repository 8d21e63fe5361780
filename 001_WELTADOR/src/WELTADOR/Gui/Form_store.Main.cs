/*
 * Builds the main warehouse form: a 1024x512 borderless window at y=256 with a title label, nine
 * caption/input pairs in two columns, a count box over the ninth input, an optional test-scale
 * button and a soft key bar. The constructor reads the scale setup, maps the requested STORE_MODE
 * to a mode name through g_StoreModeMap, and reuses the ninth row as packing size ("入库"), pack
 * count ("盘库") or hidden. Mode switching, warnings and reprinting go to static helpers on
 * Form_store_out, which receive this form's fields. The 200 ms timer starts as the constructor's
 * last step.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DataAccess;
using InitGlobalVars;

namespace WELTADOR.Gui
{
    /// <summary>
    /// 仓库作业主界面：入库、出库、领料、分装、脱包、盘库和仓库标签
    /// </summary>
    public partial class Form_store : GuiBaseForm
    {
        /// <summary>
        /// The container owns Timer1, so Dispose also releases the timer.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Label Label1, Label3, Label4, Label5, Label8, Label9, Label11;
        private Button Label2, Label6, Label7;      // 可获得焦点,回车从列表选择物料/生产商/库位
        private ComboBox TextBox1, TextBox2, TextBox3, TextBox4, TextBox5, TextBox6, TextBox7, TextBox8, TextBox9;
        private TextBox textBox11;                  // 盘库包数
        private Button bt_scale;                    // 模拟称
        private SoftKeyControl softKeyControl1;
        private Timer Timer1;

        System.Windows.Forms.Form Form_tmp = null;
        /// <summary>
        /// This is the default mode name, kept when the requested mode is not in the map.
        /// </summary>
        string g_StoreMode = "入库";
        Dictionary<STORE_MODE, string> g_StoreModeMap = new Dictionary<STORE_MODE, string>();
        string ScaleUnit = "kg";
        int ScaleCount = 0;
        int FuncCount = 9;                          // 扫描后禁止修改的输入框数
        MaterialInventory MaterialInfo = null;
        MaterialInventory LastMaterialInfo = null;
        MaterialInBill SelectMaterialInBill = null;
        MaterialOutBill SelectMaterialOutBill = null;
        MaterialBill SelectMaterialBill = null;
        List<WarehouseInfo> WarehouseList = null;
        bool AutoPrintLabelFlag = false;            // 连续自动打印
        int AutoPrintLabelType = 0;                 // 0 加重模式 1 去重模式
        int SteadyState = -1;
        int SteadyTimer = 0;
        int enter_timer_flag = 0;
        string error_tip = "";

        /// <summary>
        /// InitializeComponent must run first because every later step touches controls or the
        /// timer.
        /// </summary>
        public Form_store(STORE_MODE mode)
        {
            InitializeComponent();
            PrintProcess.Init();
            ScaleCount = GetScaleCount();
            if (ScaleCount > 0)
                ScaleUnit = GetScaleDisplayUint();
            if (InitCommonVars.g_OnOffLine == "Online")
                InitCommonVars.LoadCurrentTerminal();
            InitStoreMode();
            // CheckStoreMode guards the dictionary lookup, so an unmapped mode keeps the default
            // instead of throwing.
            if (CheckStoreMode(mode))
                g_StoreMode = g_StoreModeMap[mode];
            // In "盘库" mode TextBox9 is hidden and textBox11, which shares TextBox9's location,
            // takes its place, with Label9 reused as its caption.
            Label9.Visible = TextBox9.Visible = g_StoreMode == "入库";
            textBox11.Visible = g_StoreMode == "盘库";
            if (textBox11.Visible)
            {
                Label9.Visible = true;
                Label9.Text = "包数";
            }
            ShowCurrentStoreMode();
            ShowCurrentSoftKey();
            ShowMaterialBillState();
            Timer1.Enabled = true;
        }

        // 仓库模式、告警与补打由 Form_store_out 的静态方法完成
        bool CheckStoreMode(STORE_MODE mode) { return Form_store_out.CheckStoreMode(g_StoreModeMap, mode); }
        /// <summary>
        /// g_StoreMode is passed by ref so the helper can change this form's mode.
        /// </summary>
        void InitStoreMode() { Form_store_out.InitStoreMode(g_StoreModeMap, ref g_StoreMode, ShowCurrentStoreMode); }
        void SwitchStoreMode() { Form_store_out.SwitchStoreMode(g_StoreModeMap, ref g_StoreMode, AutoPrintLabelFlag, ref AutoPrintLabelType, ShowCurrentStoreMode); }
        void ReprintStoreLabel() { Form_store_out.ReprintStoreLabel(LastMaterialInfo); }
        bool AssertWarning(List<STORE_WARNING> warning, string tip)
        {
            return Form_store_out.AssertWarning(this, CheckInputComplete, MaterialInfo, g_StoreMode, SelectMaterialBill, SelectMaterialInBill, ScaleCount, warning, tip);
        }

        /// <summary>
        /// 领料单各物料都已领料完成
        /// </summary>
        bool CheckPickListComplete()
        {
            // A null list counts as complete, and so does an empty one. Any bill whose Status is
            // not "1" makes the result false.
            if (InitCommonVars.g_MaterialBillList == null)
                return true;
            foreach (MaterialBill bill in InitCommonVars.g_MaterialBillList)
                if (bill.Status != "1")
                    return false;
            return true;
        }

        /// <summary>
        /// Even indices go in the left column (x=10) and odd ones in the right (x=517), at
        /// y=70+(i/2)*66. For example, i=5 lands at (517, 202) and i=8 at (10, 334). Inputs start
        /// 175 px right of their caption. Indices 1, 5 and 6 are flat, non-tab-stop buttons; the
        /// others are labels.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            Timer1 = new Timer(components) { Interval = 200 };
            Timer1.Tick += Timer1_Tick;
            Label11 = new Label { Location = new Point(0, 0), Size = new Size(1024, 60), TextAlign = ContentAlignment.MiddleCenter, ForeColor = Color.White, BackColor = Color.Transparent };
            Controls.Add(Label11);
            string[] captions = { "物料编码:", "物料名称:", "物料批号:", "有效期至:", "供应商编码:", "供应商名称:", "库位:", "生产日期:", "包装规格:" };
            Control[] labels = new Control[9];
            ComboBox[] inputs = new ComboBox[9];
            for (int i = 0; i < 9; i++)
            {
                int x = i % 2 == 0 ? 10 : 517, y = 70 + i / 2 * 66;
                labels[i] = (i == 1 || i == 5 || i == 6) ? (Control)new Button { FlatStyle = FlatStyle.Flat, TabStop = false } : new Label();
                labels[i].Text = captions[i];
                labels[i].Font = fontRegular18;
                labels[i].ForeColor = Color.White;
                labels[i].BackColor = Color.Transparent;
                labels[i].SetBounds(x, y, 170, 44);
                inputs[i] = new ComboBox { Name = "TextBox" + (i + 1), Font = fontRegular18, Location = new Point(x + 175, y), Width = 320, DropDownStyle = ComboBoxStyle.DropDown };
                Controls.Add(labels[i]);
                Controls.Add(inputs[i]);
            }
            Label1 = (Label)labels[0]; Label2 = (Button)labels[1]; Label3 = (Label)labels[2]; Label4 = (Label)labels[3]; Label5 = (Label)labels[4];
            Label6 = (Button)labels[5]; Label7 = (Button)labels[6]; Label8 = (Label)labels[7]; Label9 = (Label)labels[8];
            TextBox1 = inputs[0]; TextBox2 = inputs[1]; TextBox3 = inputs[2]; TextBox4 = inputs[3]; TextBox5 = inputs[4];
            TextBox6 = inputs[5]; TextBox7 = inputs[6]; TextBox8 = inputs[7]; TextBox9 = inputs[8];
            textBox11 = new TextBox { Name = "textBox11", Font = fontRegular18, Location = TextBox9.Location, Width = 320 };
            Controls.Add(textBox11);
            bt_scale = new Button { Text = "模拟称", Font = fontRegular18, Location = new Point(860, 334), Size = new Size(150, 44), BackColor = Color.White,
                Visible = System.Configuration.ConfigurationManager.AppSettings["testScale"] == "Y", TabStop = false };
            bt_scale.Click += (s, e) => { Form_scale.formScale.showtest(false, this); Form_scale.formScale.showtest(true, this); };
            Controls.Add(bt_scale);
            softKeyControl1 = new SoftKeyControl { Name = "softKeyControl1", Dock = DockStyle.Bottom, Height = 104 };
            Controls.Add(softKeyControl1);

            BackColor = Color.FromArgb(9, 95, 168);
            ClientSize = new Size(1024, 512);
            ControlBox = false;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(0, 256);
            foreach (Control c in Controls) if (c != softKeyControl1) c.KeyUp += Form_store_KeyUp;   // 各输入框把按键交给窗体(Mono下窗体预览按键时,组合框的一次按键到窗体两次)
            Name = "Form_store";
            Text = "Form_store";
            KeyUp += Form_store_KeyUp;
            Paint += Form_store_Paint;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Clears the whole client area to BackColor instead of running the base background
            // painting.
            e.Graphics.Clear(BackColor);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }
    }
}
