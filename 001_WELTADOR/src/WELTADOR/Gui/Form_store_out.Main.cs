/*
 * Builds the outbound scan form: one column of eight caption/input pairs, a read-only grid with
 * barcode, net weight and print columns on the right, an optional test-scale button and a soft key
 * bar. The constructor fixes the mode to "出库", reads the scale setup and starts the 200 ms timer.
 * The short wrapper methods pass this form's fields to same-named static helpers of this class,
 * which Form_store also calls.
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
    /// 仓库出库界面（由 Form_store 出库模式 F18 打开）：扫描出库，右侧列出本次出库的条码
    /// </summary>
    public partial class Form_store_out : GuiBaseForm
    {
        /// <summary>
        /// The container owns Timer1.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Label Label11;
        private Button Label2, Label6, Label7;      // 可获得焦点,回车从列表选择物料/生产商/库位
        private ComboBox TextBox2, TextBox3, TextBox4, TextBox5, TextBox6, TextBox7, TextBox8;
        private DataGridView dataGridView1;
        private Button bt_scale;                    // 模拟称
        private SoftKeyControl softKeyControl1;
        private Timer Timer1;

        Dictionary<STORE_MODE, string> g_StoreModeMap = new Dictionary<STORE_MODE, string>();
        string ScaleUnit = "kg";
        int FuncCount = 8;                          // 扫描后禁止修改的输入框数
        MaterialInventory LastMaterialInfo = null;
        MaterialInBill SelectMaterialInBill = null;
        MaterialBill SelectMaterialBill = null;
        bool AutoPrintLabelFlag = false;            // 连续自动打印
        int AutoPrintLabelType = 0;                 // 0 加重模式 1 去重模式
        int SteadyState = -1;
        int SteadyTimer = 0;
        int enter_timer_flag = 0;
        string error_tip = "";

        public Form_store_out()
        {
            InitializeComponent();
            ScaleCount = GetScaleCount();
            if (ScaleCount > 0)
                ScaleUnit = GetScaleDisplayUint();
            // The mode is set before InitStoreMode, which receives it by ref and may change it.
            g_StoreMode = "出库";
            InitStoreMode();
            ShowCurrentSoftKey();
            Timer1.Enabled = true;
        }

        /// <summary>
        /// Each wrapper calls the static overload with the same name, picked by its longer
        /// parameter list.
        /// </summary>
        bool CheckStoreMode(STORE_MODE mode) { return CheckStoreMode(g_StoreModeMap, mode); }
        void InitStoreMode() { InitStoreMode(g_StoreModeMap, ref g_StoreMode, ShowCurrentStoreMode); }
        void SwitchStoreMode() { SwitchStoreMode(g_StoreModeMap, ref g_StoreMode, AutoPrintLabelFlag, ref AutoPrintLabelType, ShowCurrentStoreMode); }
        void ReprintStoreLabel() { ReprintStoreLabel(LastMaterialInfo); }
        bool AssertWarning(List<STORE_WARNING> warning, string tip)
        {
            return AssertWarning(this, CheckInputComplete, MaterialInfo, g_StoreMode, SelectMaterialBill, SelectMaterialInBill, ScaleCount, warning, tip);
        }

        /// <summary>
        /// Rows sit 42 px apart starting at y=66, so i=7 lands at y=360. The location drop-down
        /// (TextBox7) is filled from the global location list once, when the form is built.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            Timer1 = new Timer(components) { Interval = 200 };
            Timer1.Tick += Timer1_Tick;
            Label11 = new Label { Location = new Point(0, 0), Size = new Size(1024, 60), TextAlign = ContentAlignment.MiddleCenter, ForeColor = Color.White, BackColor = Color.Transparent };
            Controls.Add(Label11);
            string[] captions = { "物料编码:", "物料名称:", "物料批号:", "有效期至:", "供应商编码:", "供应商名称:", "库位:", "生产日期:" };
            ComboBox[] inputs = new ComboBox[8];
            Control[] labels = new Control[8];
            for (int i = 0; i < 8; i++)
            {
                labels[i] = (i == 1 || i == 5 || i == 6) ? (Control)new Button { FlatStyle = FlatStyle.Flat, TabStop = false } : new Label();
                labels[i].Text = captions[i];
                labels[i].Font = fontRegular18;
                labels[i].ForeColor = Color.White;
                labels[i].BackColor = Color.Transparent;
                labels[i].SetBounds(10, 66 + i * 42, 170, 38);
                inputs[i] = new ComboBox { Name = "TextBox" + (i + 1), Font = fontRegular18, Location = new Point(185, 66 + i * 42), Width = 380 };
                Controls.Add(labels[i]);
                Controls.Add(inputs[i]);
            }
            Label2 = (Button)labels[1]; Label6 = (Button)labels[5]; Label7 = (Button)labels[6];
            TextBox1 = inputs[0]; TextBox2 = inputs[1]; TextBox3 = inputs[2]; TextBox4 = inputs[3];
            TextBox5 = inputs[4]; TextBox6 = inputs[5]; TextBox7 = inputs[6]; TextBox8 = inputs[7];
            foreach (object item in InitCommonVars.g_LocationList)
                TextBox7.Items.Add(item);
            dataGridView1 = new DataGridView { Location = new Point(580, 66), Size = new Size(434, 282), Font = fontRegular, AllowUserToAddRows = false,
                ReadOnly = true, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, TabStop = false };
            dataGridView1.Columns.Add("id", "条码");
            dataGridView1.Columns.Add("weight", "净重");
            dataGridView1.Columns.Add("print", "打印");
            Controls.Add(dataGridView1);
            bt_scale = new Button { Text = "模拟称", Font = fontRegular18, Location = new Point(864, 354), Size = new Size(150, 44), BackColor = Color.White,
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
            foreach (Control c in Controls) if (c != softKeyControl1) c.KeyUp += Form_store_out_KeyUp;   // 各输入框把按键交给窗体(Mono下窗体预览按键时,组合框的一次按键到窗体两次)
            Name = "Form_store_out";
            Text = "Form_store_out";
            KeyUp += Form_store_out_KeyUp;
            Paint += Form_store_out_Paint;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Clears the whole client area to BackColor instead of running the base background
            // painting.
            e.Graphics.Clear(BackColor);
        }
    }
}
