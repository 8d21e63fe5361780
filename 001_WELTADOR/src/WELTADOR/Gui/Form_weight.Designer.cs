using System.Drawing;
using System.Windows.Forms;

namespace WELTADOR.Gui
{
    public partial class Form_weight : GuiBaseForm
    {
        private delegate void ShowProductBatchDelegate();

        // 批次称量完成后生成生产记录
        private string task_complete_flag = InitGlobalVars.InitCommonVars.g_TaskComplete;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.softKeyControl1 = new SoftKeyControl();
            this.panel1 = new System.Windows.Forms.Panel();
            this.Label1 = new System.Windows.Forms.Label();
            this.Label2 = new System.Windows.Forms.Label();
            this.Label3 = new System.Windows.Forms.Label();
            this.Label4 = new System.Windows.Forms.Label();
            this.Label5 = new System.Windows.Forms.Label();
            this.Label6 = new System.Windows.Forms.Label();
            this.Label7 = new System.Windows.Forms.Label();
            this.Label8 = new System.Windows.Forms.Label();
            this.Label9 = new System.Windows.Forms.Label();
            this.Label10 = new System.Windows.Forms.Label();
            this.Label11 = new System.Windows.Forms.Label();
            this.Label12 = new System.Windows.Forms.Label();
            this.Label13 = new System.Windows.Forms.Label();
            this.Label14 = new System.Windows.Forms.Label();
            this.Label15 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.Label17 = new System.Windows.Forms.Label();
            this.Label18 = new System.Windows.Forms.Label();
            this.Label21 = new System.Windows.Forms.Label();
            this.TextBox1 = new System.Windows.Forms.TextBox();
            this.TextBox2 = new System.Windows.Forms.TextBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.lb_curmat = new System.Windows.Forms.Label();
            this.lb_nextmat = new System.Windows.Forms.Label();
            this.bt_scale = new System.Windows.Forms.Button();
            this.Timer1 = new System.Windows.Forms.Timer(this.components);
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // softKeyControl1
            // 
            this.softKeyControl1.CurrentMenuList = 0;
            this.softKeyControl1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.softKeyControl1.Location = new System.Drawing.Point(0, 408);
            this.softKeyControl1.Margin = new System.Windows.Forms.Padding(0);
            this.softKeyControl1.Name = "softKeyControl1";
            this.softKeyControl1.Size = new System.Drawing.Size(1024, 104);
            this.softKeyControl1.SoftkeyMap = null;
            this.softKeyControl1.TabIndex = 9;
            this.softKeyControl1.Load += new System.EventHandler(this.softKeyControl1_Load);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(9, 95, 168);
            this.panel1.Controls.Add(this.Label21);
            this.panel1.Controls.Add(this.progressBar1);
            this.panel1.Controls.AddRange(new Control[] { this.bt_scale, this.Label4, this.Label17, this.Label18, this.Label1, this.Label3, this.Label2, this.Label6,
                this.Label7, this.TextBox1, this.Label9, this.Label8, this.TextBox2, this.Label10, this.pictureBox1, this.Label11, this.pictureBox2, this.Label12,
                this.pictureBox3, this.Label13, this.Label5, this.Label14, this.Label15, this.label16, this.lb_curmat, this.lb_nextmat });
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1024, 408);
            this.panel1.TabIndex = 10;
            this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_paint);
            // 
            // 任务单号、配方、模拟称
            // 
            SetLabel(this.Label4, "Label4", 20, 6, 400, 30, "任务单号:");
            SetLabel(this.Label17, "Label17", 430, 6, 130, 30, "配方名称:");
            SetLabel(this.Label18, "Label18", 560, 6, 340, 30, "");
            this.bt_scale.Location = new System.Drawing.Point(920, 4);
            this.bt_scale.Name = "bt_scale";
            this.bt_scale.Size = new System.Drawing.Size(94, 40);
            this.bt_scale.TabIndex = 55;
            this.bt_scale.TabStop = false;
            this.bt_scale.Text = "模拟称";
            this.bt_scale.UseVisualStyleBackColor = true;
            this.bt_scale.Visible = false;
            this.bt_scale.Click += new System.EventHandler(this.button1_Click);
            // 
            // 当前物料、下一物料、批次
            // 
            SetLabel(this.Label1, "Label1", 20, 44, 680, 36, "");
            SetLabel(this.Label3, "Label3", 710, 44, 300, 36, "");
            SetLabel(this.Label2, "Label2", 20, 82, 680, 30, "");
            SetLabel(this.Label6, "Label6", 710, 82, 300, 30, "");
            // 
            // 物料条码、批号
            // 
            SetLabel(this.Label7, "Label7", 20, 120, 140, 30, "物料条码:");
            SetTextBox(this.TextBox1, "TextBox1", 160, 120, 1);
            SetLabel(this.Label9, "Label9", 480, 120, 530, 30, "");
            SetLabel(this.Label8, "Label8", 20, 158, 140, 30, "物料批号:");
            SetTextBox(this.TextBox2, "TextBox2", 160, 158, 2);
            SetLabel(this.Label10, "Label10", 480, 158, 530, 30, "");
            // 
            // 目标重量及误差
            // 
            SetPicture(this.pictureBox1, "pictureBox1", 20);
            SetLabel(this.Label11, "Label11", 64, 198, 200, 40, "");
            SetPicture(this.pictureBox2, "pictureBox2", 300);
            SetLabel(this.Label12, "Label12", 344, 198, 300, 40, "");
            SetPicture(this.pictureBox3, "pictureBox3", 680);
            SetLabel(this.Label13, "Label13", 724, 198, 200, 40, "");
            this.Label11.Font = this.Label12.Font = this.Label13.Font = this.fontBold18;
            // 
            // progressBar1 / Label21 进度
            // 
            this.progressBar1.Location = new System.Drawing.Point(20, 246);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(700, 32);
            this.progressBar1.TabIndex = 30;
            this.Label21.BackColor = System.Drawing.Color.Gold;
            this.Label21.Location = new System.Drawing.Point(20, 246);
            this.Label21.Name = "Label21";
            this.Label21.Size = new System.Drawing.Size(0, 32);
            this.Label21.TabIndex = 31;
            // 
            // 提示、容器、累计、库存
            // 
            SetLabel(this.Label5, "Label5", 20, 286, 990, 40, "");
            SetLabel(this.Label14, "Label14", 20, 330, 320, 30, "当前容器:");
            SetLabel(this.Label15, "Label15", 350, 330, 300, 30, "累计总重:0");
            SetLabel(this.label16, "label16", 660, 330, 350, 30, "库存重量:0");
            SetLabel(this.lb_curmat, "lb_curmat", 20, 366, 490, 36, "");
            SetLabel(this.lb_nextmat, "lb_nextmat", 520, 366, 490, 36, "");
            this.lb_curmat.Visible = this.lb_nextmat.Visible = false;
            // 
            // Timer1
            // 
            this.Timer1.Interval = 50;
            this.Timer1.Tick += new System.EventHandler(this.Timer1_Tick);
            // 
            // Form_weight
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(1024, 512);
            this.ControlBox = false;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.softKeyControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.Location = new System.Drawing.Point(0, 256);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form_weight";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Form_weight";
            this.Load += new System.EventHandler(this.Form_weight_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Form_weight_Paint);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Form_weight_KeyUp);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_weight_Closing);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        private void SetLabel(Label label, string name, int x, int y, int width, int height, string text)
        {
            label.BackColor = System.Drawing.Color.Transparent;
            label.Font = this.fontRegular18;
            label.ForeColor = System.Drawing.Color.White;
            label.Location = new System.Drawing.Point(x, y);
            label.Name = name;
            label.Size = new System.Drawing.Size(width, height);
            label.Text = text;
            label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        }

        private void SetTextBox(TextBox box, string name, int x, int y, int tab)
        {
            box.BorderStyle = System.Windows.Forms.BorderStyle.None;
            box.Font = this.fontRegular18;
            box.Location = new System.Drawing.Point(x, y);
            box.Name = name;
            box.Size = new System.Drawing.Size(310, 30);
            box.TabIndex = tab;
        }

        private void SetPicture(PictureBox picture, string name, int x)
        {
            picture.BackColor = System.Drawing.Color.Transparent;
            picture.Location = new System.Drawing.Point(x, 198);
            picture.Name = name;
            picture.Size = new System.Drawing.Size(40, 40);
            picture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            picture.TabStop = false;
        }
    }
}
