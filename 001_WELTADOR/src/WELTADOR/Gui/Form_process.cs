/*
 * Lets an operator view, edit, save and finish the custom process items of one process line. On
 * Load it picks the entry in the shared process list whose line matches the constructor argument
 * and whose custom flag is "1", parses its JSON into a list, and builds one row per item: a name
 * label, a range label and an editable text box named "tb" plus the index. Save and finish both
 * copy the text boxes back into that list by index, serialize it and pass it to
 * mix_process.updateProcessCustom, then reload the shared process list. Finish also sets the
 * line's completion state when no entry for the line still lacks a "Y" temp flag, uploads one c02
 * record per item and closes the form.
 */
using DataAccess;
using WELTADOR.Server;
using InitGlobalVars;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace WELTADOR.Gui
{
    public partial class Form_process : GuiBaseForm
    {
        /// <summary>
        /// Taken from the shared list on Load; save and finish read the task id and batch from this
        /// copy, not from the reloaded list.
        /// </summary>
        List<MixProces> total_process = null;
        /// <summary>
        /// Line identifier from the constructor; every lookup matches pr012_int_line against it.
        /// </summary>
        private string cur_steps;
        /// <summary>
        /// JSON text of the matched entry. It is re-read after save or finish, but cus_process is
        /// not parsed from it again.
        /// </summary>
        private string customProcess;
        /// <summary>
        /// Parsed items; item i belongs to text box "tb" + i, so the list order must stay as it was
        /// on Load.
        /// </summary>
        private List<customProcess> cus_process = null;
        DataAccess.CheckInfo info = new DataAccess.CheckInfo();
        /// <summary>
        /// InitializeComponent has to run first because ShowCurrentSoftKey uses softKeyControl1,
        /// which it creates.
        /// </summary>
        public Form_process(string int_line)
        {
            InitializeComponent();
            cur_steps = int_line;
            this.ShowCurrentSoftKey();
        }
        

        private void Form_process_Paint(object sender, PaintEventArgs e)
        {
            if (InitGlobalVars.InitCommonVars.BackImg != null)
            {
                e.Graphics.DrawImage(InitGlobalVars.InitCommonVars.BackImg, new Point(0, 0));
            }
        }

        private void panel1_paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            // The gradient runs diagonally from dark blue to light blue over a fixed 1280 by 960
            // area; the 1024-wide panel shows only part of it.
            System.Drawing.Drawing2D.LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(0, 0, 1280, 960), Color.FromArgb(5, 46, 112), Color.FromArgb(51, 153, 204), System.Drawing.Drawing2D.LinearGradientMode.ForwardDiagonal);
            g.FillRectangle(brush, new Rectangle(0, 0, 1280, 960));
        }

        /// <summary>
        /// Also receives soft key presses, because ShowCurrentSoftKey registers it with the soft
        /// key control. The base handler runs first, and Escape or F1 closes the form without
        /// saving.
        /// </summary>
        protected virtual void Form_process_KeyUp(object sender, KeyEventArgs e)
        {
            this.GuiBaseForm_KeyUp(sender, e);
            switch (e.KeyCode)
            {
                case Keys.Escape:
                case Keys.F1:
               
                    this.Close();
                    break;
                case Keys.F2:
                    saveProcessInfo();
                    break;
                case Keys.F3:
                    // Finishing continues only when the popup returns Yes.
                    if (Form_popup.ShowDialog("是否结束当前任务单批次的自定义工艺", POPUP_BUTTONS.OKCancel)== DialogResult.Yes)
                    {
                        // Copies the edits into the list before it is serialized, as
                        // saveProcessInfo does.
                        for (int i = 0; i < cus_process.Count; i++)
                        {
                            cus_process[i].actualValue = this.panel1.Controls["tb" + i].Text;
                        }
                        string _connection = JsonConvert.SerializeObject(cus_process);
                        finishProcessInfo(_connection);
                    }
                    break;
                case Keys.Back:
                    break;
                case Keys.Left:
                    break;
                case Keys.Right:
                   
                    break;
                case Keys.Up:
                case Keys.Down:
                    break;
                case Keys.Return:
                    break;
                default:
                    break;
            }
        }
        protected void ShowCurrentSoftKey()
        {
            // A comma-separated "Form_process:Key" config value replaces these defaults, but
            // SoftkeyMap maps only the three default names to F1, F2 and F3.
            List<string> _softkeys = new List<string>() { "关闭.PNG", "保存.PNG" , "完成.PNG"};

            string addKeys = InitGlobalVars.MFSConfig.Get("Form_process:Key");
            if (!string.IsNullOrEmpty(addKeys))
            {
                _softkeys = addKeys.Split(',').ToList();
            }

            softKeyControl1.SetFormSoftKeys(_softkeys, Form_process_KeyUp);

            this.softKeyControl1.SoftkeyMap = new Dictionary<string, byte>()
            {
                {"关闭.PNG",(byte)Keys.F1},
                {"保存.PNG",(byte)Keys.F2},
                   {"完成.PNG",(byte)Keys.F3},

            };
        }
        private void Form_process_Load(object sender, EventArgs e)
        {
            total_process = InitGlobalVars.InitCommonVars.g_cur_process_list;
            // The first entry with the matching line and custom flag "1" supplies the JSON list of
            // items.
            customProcess = total_process.Where(m => m.pr012_int_line == cur_steps && m.pr012_flag_custom == "1").FirstOrDefault().pr012_var_custom;
            cus_process = JsonConvert.DeserializeObject<List<customProcess>>(customProcess);
            var process_count = cus_process.Count;
            
            // All three loops place row i at y = 50 + 100 * i, so row 2 sits at y = 250, with
            // columns at x = 50, 200 and 450.
            for (int i = 0; i < process_count; i++)
            {
                Label lb1 = new Label();
                lb1.Location = new System.Drawing.Point(50, 50 + 100 * i);
                lb1.Size = new System.Drawing.Size(130, 37);
                lb1.Visible = true;
                lb1.ForeColor = Color.White;
                lb1.BackColor = Color.Transparent;
                lb1.Font = fontRegular18;
                lb1.TextAlign = ContentAlignment.TopLeft;
                String itemName = cus_process[i].label;
                lb1.Text = itemName;
                this.panel1.Controls.Add(lb1);
            }
            for (int i = 0; i < process_count; i++)
            {
                Label lb1 = new Label();
                lb1.Location = new System.Drawing.Point(200, 50 + 100 * i);
                lb1.Size = new System.Drawing.Size(230, 37);
                lb1.Visible = true;
                lb1.ForeColor = Color.White;
                lb1.BackColor = Color.Transparent;
                lb1.Font = fontRegular18;
                lb1.TextAlign = ContentAlignment.TopLeft;
                String itemName = cus_process[i].range;
                lb1.Text = itemName;
                this.panel1.Controls.Add(lb1);
            }
            for (int i = 0; i < process_count; i++)
            {
                TextBox tb1 = new TextBox();
                tb1.Location = new System.Drawing.Point(450, 50 + 100 * i);
                tb1.Size = new System.Drawing.Size(300, 37);
                // Save and finish find the box by this name through panel1.Controls.
                tb1.Name = "tb" + i;
                tb1.Font = fontRegular18;
                // Filled with the stored actualValue, so earlier input shows again when the form
                // reopens.
                tb1.Text = cus_process[i].actualValue;
                tb1.Visible = true;
                this.panel1.Controls.Add(tb1);
            }
        }
        public void saveProcessInfo()//保存按钮上工艺
        {
           // Changes cus_process in place; _cus_process is not filled.
           var procesCount =  cus_process.Count;
            var _cus_process = new List<customProcess>();
            string _connection = "";
            for (int i = 0; i < procesCount; i++)
            {
                var tb = "tb" + i;//tb(tbox).i(number) string类型

                #region 修改源
                cus_process[i].actualValue = this.panel1.Controls[tb].Text;
                #endregion

            }
                _connection = JsonConvert.SerializeObject(cus_process);
            updateProcessInfo(_connection);


        }
        /// <summary>
        /// Passes an empty last argument, where finishProcessInfo passes "Y".
        /// </summary>
        public void updateProcessInfo(string cur_customvalue)//修改目前自定义工艺
        {

            var _task = total_process.Where(m => m.pr012_int_line == cur_steps && m.pr012_flag_custom == "1").FirstOrDefault().id_task;
            var _pro_batch = total_process.Where(m => m.pr012_int_line == cur_steps && m.pr012_flag_custom == "1").FirstOrDefault().var_batch;
            mix_process.updateProcessCustom(_task, _pro_batch, cur_steps, cur_customvalue, "");
            // Replaces the shared list so later lookups see the stored values.
            InitCommonVars.g_cur_process_list = mix_process.GetProcessByTaskNo(_task, _pro_batch, _task);
           customProcess =InitCommonVars.g_cur_process_list.Where(m=>m.pr012_int_line == cur_steps && m.pr012_flag_custom == "1" ).FirstOrDefault().pr012_var_custom;

            Form_popup.ShowDialog("保存完成", POPUP_BUTTONS.OK);
        }
        public void finishProcessInfo(string cur_customvalue)//完成按钮上工艺
        {
            var _task = total_process.Where(m => m.pr012_int_line == cur_steps && m.pr012_flag_custom == "1").FirstOrDefault().id_task;
            var _pro_batch = total_process.Where(m => m.pr012_int_line == cur_steps && m.pr012_flag_custom == "1").FirstOrDefault().var_batch;
            mix_process.updateProcessCustom(_task, _pro_batch, cur_steps, cur_customvalue, "Y");
            InitGlobalVars.InitCommonVars.g_cur_process_list = mix_process.GetProcessByTaskNo(_task, _pro_batch, _task);

            customProcess = InitCommonVars.g_cur_process_list.Where(m => m.pr012_int_line == cur_steps && m.pr012_flag_custom == "1").FirstOrDefault().pr012_var_custom;
            // Counts the line's entries whose temp flag is not "Y". If the line has two entries
            // and both read "Y" after the update, the count is 0 and the completion state is set.
            var cusProcesCount = InitGlobalVars.InitCommonVars.g_cur_process_list.Where(m => m.pr012_int_line == cur_steps && m.pr012_var_temp != "Y").Count();

            if (cusProcesCount == 0)
            {
                mix_process.updateProcessCompState(_task, _pro_batch, cur_steps);
            }
            var procesCount = cus_process.Count;
            for (int i = 0; i < procesCount; i++)
            {
              
                // One record per item: the label goes in as the order, the entered value as the
                // value, and the line as the source.
                WELTADOR.Server.c02 _c02 = new WELTADOR.Server.c02();
                _c02.c02_var_task = _task;
                _c02.c02_var_product_batch = _pro_batch;
                _c02.c02_var_order = cus_process[i].label;
                _c02.c02_var_value = cus_process[i].actualValue;
                _c02.c02_id_source = cur_steps;

                DataAccess.check_info.UploadC02(_c02);
            }

            #region 关闭自定义工艺页面
            // Runs after every upload has been called, so the form closes only at the end of
            // finishing.
            this.Close();
            #endregion

        }
       
    }
}
