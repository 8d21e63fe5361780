/*
 * A borderless popup that lets the user pick or type one value in a combo box and hands it back
 * through the static ReturnString. On load the list comes from one of two sources, chosen by
 * Form_task_move.move_flag: the local remark table, or a server query of terminals. Enter (with
 * non-empty text) or the button sets DialogResult.Yes and stores the trimmed text in returnString.
 * Escape, F1 or a click in the top-right close area sets Cancel. Every exit hides the form rather
 * than closing it, and the label text is also chosen from move_flag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SqlClient;
using DataAccess;
using System.Data;
using WELTADOR.Gui;
using WELTADOR.Server;
using Newtonsoft.Json;
using WELTADOR.Utils;

namespace WELTADOR.Gui
{
    public class Form_cb : GuiBaseForm
    {
        private ComboBox cb_reason;
        
        private Label label1;

        private  MtControls.MtButton Button1;

     


        /// <summary>
        /// The getter returns the last confirmed text. The setter does not touch returnString: it
        /// writes into the combo box of the shared static Form_tmp, so the value shows up as preset
        /// text in that instance.
        /// </summary>
        public static string ReturnString 
        {  get { return returnString; }
            set
            {Form_tmp.cb_reason.Text = value;}
         }
        public Form_cb()
        {
            
            InitializeComponent();
        }


        private void Form_cb_Load(object sender, EventArgs e)
        {
            try
            {
                // The same flag picks the label text in InitializeComponent, so label and list
                // source always agree for a given construction.
                if (!Form_task_move.move_flag)
                {
                    // remark.Create and remark.Download are called with the current IP before the
                    // query below reads the remark table.
                    DataAccess.remark.Create();
                    DataAccess.remark.Download(InitGlobalVars.InitCommonVars.g_CurrentIP);
                    SqlConnection con = DataAccess.database.NewSqlConnection();
                    DataTable dt = new DataTable();
                    con.Open();
                    SqlDataAdapter sda = new SqlDataAdapter("select reason from remark", con);

                    sda.Fill(dt);

                    String temp = "";
                    // Reasons are added in the order the query returns them, one item per row.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        temp = dt.Rows[i]["reason"].ToString();
                        cb_reason.Items.Add(temp);
                    }
                }
                else
                {
                    //        id_qry       var_mac
                    //c301_qry_all              X     
                    string parameters = string.Format("id_qry={0}&var_mac={1}", "c301_qry_all", database.TerminalCode);
                    string strPostResult = HttpUtils.HttpPost("sys/queryInterface", parameters);
                    // write to db
                    RetResult objRetResult = JsonConvert.DeserializeObject<RetResult>(strPostResult);
                    // A non-zero int_result ends the load silently, leaving the list empty and
                    // writing no log entry.
                    if (objRetResult.int_result != 0)
                    {
                        return;
                    }

                    foreach (Newtonsoft.Json.Linq.JToken item in objRetResult.data as Newtonsoft.Json.Linq.JArray)
                    {
                        // The entry whose IP equals this machine's is not offered; its terminal
                        // code goes to g_DevieId instead. For example, rows for IPs A (current)
                        // and B give one item, B's terminal, and A's terminal becomes the device
                        // id.
                        if (item["c301_var_ip"].ToString() != InitGlobalVars.InitCommonVars.g_CurrentIP)
                           cb_reason.Items.Add(item["c301_var_terminal"].ToString() == null ? "" : item["c301_var_terminal"].ToString());
                        else InitGlobalVars.InitCommonVars.g_DevieId = item["c301_var_terminal"].ToString();
                    }
                }

            }
            catch (Exception ex)
            {
                // Any database, HTTP or JSON failure is only logged, and the form still opens with
                // whatever items were added before it.
                DataAccess.Log.WriteLog("Form_cb.Form_cb_Load", ex.Message);
              

            }
           
               

               
            
        }

        void Form_cb_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case System.Windows.Forms.Keys.Escape:
                case System.Windows.Forms.Keys.F1:
                    DialogResult = DialogResult.Cancel;
                    this.Hide();
                    break;
                case System.Windows.Forms.Keys.Enter:
                    // Empty text makes Enter do nothing, so the dialog stays open.
                    if (cb_reason.Text != "") { DialogResult = DialogResult.Yes; returnString = cb_reason.Text.Trim(); this.Hide(); }
                    break;

            }



        }
        private void Button1_Click(object sender, EventArgs e)
        {
            // Unlike Enter, the button confirms even when the text is empty, returning an empty
            // string.
            DialogResult = DialogResult.Yes; returnString = cb_reason.Text.Trim(); this.Hide();
        }



        /// <summary>
        /// Loaded once for the type; a null bitmap is simply not drawn in Form_cb_Paint.
        /// </summary>
        private static Bitmap BackImg = InitGlobalVars.InitCommonVars.LoadBitmap("POPUP_BG.png");
        private static Bitmap CloseImg = InitGlobalVars.InitCommonVars.LoadBitmap("CLOSE.png");

        private void Form_cb_Paint(object sender, PaintEventArgs e)
        {
            if (BackImg != null) e.Graphics.DrawImage(BackImg, 0, 0);
            // The close image sits at Width − 40, matching the hit area tested in
            // Form_cb_MouseClick.
            if (CloseImg != null) e.Graphics.DrawImage(CloseImg, this.Width - 40, 5);

            e.Graphics.DrawString("选择", fontRegular18, new SolidBrush(Color.White), 5, 5);

        }

        private void Form_cb_MouseClick(object sender, MouseEventArgs e)
        {
            // The close area is the rightmost 40 pixels of the top 40 pixels; on a 750-wide form,
            // a click at X = 720, Y = 10 cancels.
            if (e.X > this.Width - 40 && e.Y < 40)
            {
                DialogResult = DialogResult.Cancel;
                this.Hide();
            }
        }



        private void InitializeComponent()
        {
            this.cb_reason = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.Button1 = new MtControls.MtButton();
            this.SuspendLayout();
            // 
            // cb_reason
            // 
            this.cb_reason.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F);
            this.cb_reason.FormattingEnabled = true;
            this.cb_reason.Location = new System.Drawing.Point(288, 78);
            this.cb_reason.Name = "cb_reason";
            this.cb_reason.Size = new System.Drawing.Size(278, 46);
            this.cb_reason.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F);
            this.label1.Location = new System.Drawing.Point(82, 81);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(153, 39);
            this.label1.TabIndex = 1;
          if (Form_task_move.move_flag) { this.label1.Text = "目标终端"; } else { this.label1.Text = "调差原因"; }
            // 
            // Button1
            // 
            this.Button1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(238)))), ((int)(((byte)(252)))));
            this.Button1.BStat = MtControls.BStat.Normal;
            this.Button1.Font = new System.Drawing.Font("宋体", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Button1.Location = new System.Drawing.Point(210, 173);
            this.Button1.Margin = new System.Windows.Forms.Padding(4);
            this.Button1.Name = "Button1";
            this.Button1.Size = new System.Drawing.Size(269, 75);
            this.Button1.TabIndex = 9;
            this.Button1.Text = "确定";
            this.Button1.Click += new System.EventHandler(this.Button1_Click);
            // 
            // Form_cb
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(120F, 120F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(750, 321);
            this.ControlBox = false;
            this.Controls.Add(this.Button1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cb_reason);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Location = new System.Drawing.Point(212, 300);
            this.Name = "Form_cb";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Form_cb";
            this.Load += new System.EventHandler(this.Form_cb_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Form_cb_Paint);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Form_cb_KeyUp);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.Form_cb_MouseClick);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Created when the type is first used; the ReturnString setter writes into this instance.
        /// </summary>
        private static Form_cb Form_tmp = new Form_cb();
        /// <summary>
        /// 返回值
        /// </summary>
        private static String returnString = "";
      

  
    }
}
