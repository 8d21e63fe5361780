namespace WELTADOR.Gui
{
    partial class Form_process
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.softKeyControl1 = new WELTADOR.Gui.SoftKeyControl();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(9)))), ((int)(((byte)(95)))), ((int)(((byte)(168)))));
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1024, 960);
            this.panel1.TabIndex = 10;
            this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_paint);
            // 
            // softKeyControl1
            // 
            this.softKeyControl1.CurrentMenuList = 0;
            this.softKeyControl1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.softKeyControl1.Location = new System.Drawing.Point(0, 960);
            this.softKeyControl1.Margin = new System.Windows.Forms.Padding(0);
            this.softKeyControl1.Name = "softKeyControl1";
            this.softKeyControl1.Size = new System.Drawing.Size(1024, 130);
            this.softKeyControl1.SoftkeyMap = null;
            this.softKeyControl1.TabIndex = 9;
            // 
            // Form_process
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(1024, 1090);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.softKeyControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Form_process";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Form_process";
            this.Load += new System.EventHandler(this.Form_process_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Form_process_Paint);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Form_process_KeyUp);
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Panel panel1;
        private SoftKeyControl softKeyControl1;
    }
}
