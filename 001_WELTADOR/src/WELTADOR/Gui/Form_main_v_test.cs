using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using DataAccess;
using InitGlobalVars;
using WELTADOR.Server;
using ShareData;
using WELTADOR.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WELTADOR.Gui
{
    public class Form_main_v_test : GuiBaseForm
    {

        #region UI_Components

        private SoftKeyControl softKeyControl1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox TextBox7;
        private System.Windows.Forms.Label Label7;
        private System.Windows.Forms.Label Label6;
        private System.Windows.Forms.TextBox TextBox2;
        private System.Windows.Forms.Label Label3;
        private System.Windows.Forms.Label Label5;
        private System.Windows.Forms.Label Label4;
        private System.Windows.Forms.TextBox TextBox1;
        private System.Windows.Forms.Label Label2;
        private System.Windows.Forms.ComboBox ComboBox1;
        private System.Windows.Forms.Label Label1;
        private System.Windows.Forms.TextBox TextBox3;
        private System.Windows.Forms.Label Label8;
        private System.Windows.Forms.Label Label9;
        private System.ComponentModel.IContainer components = null;

        #endregion

        public Form_main_v_test()
        {
            InitializeComponent();
            InitializeControls();
            ShowCurrentSoftKey();
        }

        System.Windows.Forms.Form Form_tmp = null;
        string flag_model = "check";

        /// <summary>
        /// 初始化窗体控件
        /// </summary>
        private void InitializeControls()
        {
            TextBox1.Font = TextBox2.Font = TextBox3.Font = TextBox7.Font = ComboBox1.Font = fontRegular18;
            Label1.Font = Label2.Font = Label3.Font = Label4.Font = Label5.Font = Label6.Font = Label7.Font = Label8.Font = Label9.Font = fontRegular18;

            if (InitCommonVars.g_MfsType == MFS.MIX || InitCommonVars.g_MfsType == MFS.TURN)
            {
                Label1.Text = LangString.Get(LANG_ID.FORM_MAIN_LABEL1_TEXT);
                if (InitCommonVars.g_MixTaskSelect == "2")
                    Label2.Text = LangString.Get(LANG_ID.FORM_MAIN_LABEL2_TEXT3);
                else
                    Label2.Text = LangString.Get(LANG_ID.FORM_MAIN_LABEL2_TEXT2);
                Label3.Text = LangString.Get(LANG_ID.FORM_MAIN_LABEL3_TEXT);
                Label4.Text = LangString.Get(LANG_ID.FORM_MAIN_LABEL4_TEXT);
                Label6.Text = "当前模式:check";
                TextBox1.Text = "";
            }
            else
            {
                Label1.Text = LangString.Get(LANG_ID.FORM_MAIN_LABEL1_TEXT);
                Label2.Text = LangString.Get(LANG_ID.FORM_MAIN_LABEL2_TEXT1);
                Label3.Text = LangString.Get(LANG_ID.FORM_MAIN_LABEL3_TEXT);
                Label4.Text = LangString.Get(LANG_ID.FORM_MAIN_LABEL4_TEXT);
                Label6.Text = InitCommonVars.GetRepeatWeightStr();
                Label7.Text = LangString.Get(LANG_ID.FORM_MAIN_LABEL7_TEXT);
                if (InitCommonVars.g_InputBatch != "1") TextBox1.ReadOnly = true;
            }
            if (InitCommonVars.g_MfsType == MFS.FORMULA && InitCommonVars.g_RateEnable == "1")
            {
                Label3.Visible = true;
                TextBox2.Visible = true;
            }
            if (InitCommonVars.g_InputBatch != "0") TextBox7.ReadOnly = false;
            if (InitCommonVars.g_ProductBatchInput == "3")
                TextBox7.Visible = Label7.Visible = false;
        }

        /// <summary>
        /// Form_main_Load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form_main_Load(object sender, EventArgs e)
        {
            Form_login.CheckUpload();

            if (InitCommonVars.g_MfsType == MFS.FORMULA)
            {
                List<string> tasks = task_info.Load();
                foreach (string str in tasks)
                    ComboBox1.Items.Add(str);
            }
            else if (InitCommonVars.g_MfsType == MFS.MIX || InitCommonVars.g_MfsType == MFS.TURN)
            {
                List<ProcessInfo> process_array = process_info.LoadByMix();
                foreach (ProcessInfo process in process_array)
                {
                    if (process.product_level == "-1") continue;
                    ComboBox1.Items.Add(process.order_id + "@" + (int.Parse(process.product_count) + 1).ToString());
                }
            }
            if (ComboBox1.Items.Count > 0) ComboBox1.SelectedIndex = 0;

            InitCommonVars.g_ProcessName = "";
            if (InitCommonVars.g_MfsType == MFS.FORMULA)
            {
                InitCommonVars.SendVirtualKey_Down(0x86);
                InitCommonVars.SendVirtualKey_Up(0x86);
            }
        }

        /// <summary>
        /// Form_main_Paint
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form_main_Paint(object sender, PaintEventArgs e)
        {
            if (InitCommonVars.BackImg != null) e.Graphics.DrawImage(InitCommonVars.BackImg, new Point(0, 0));
        }

        /// <summary>
        /// panel1_paint
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void panel1_paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            LinearGradientBrush lbrush1 = new LinearGradientBrush(new Rectangle(0, 0, 1280, 960),
                                                                  Color.FromArgb(5, 46, 112),
                                                                  Color.FromArgb(51, 153, 204),
                                                                  LinearGradientMode.ForwardDiagonal);
            g.FillRectangle(lbrush1, new Rectangle(0, 0, 1280, 960));
        }

        /// <summary>
        /// Form_main_Activated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form_main_Activated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// FormMain窗口按键事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form_main_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F9)
            {
                if (softKeyControl1.CurrentMenuList != 0) e = new KeyEventArgs((Keys)(e.KeyCode + 12));
            }

            switch (e.KeyCode)
            {
                case Keys.F1:
                    if (e.Control) return;
                    Close();
                    break;

                case Keys.F2:
                    if (InitCommonVars.g_MfsType == MFS.FORMULA)
                    {
                        if (InitCommonVars.g_RepeatWeightGrade == "2") break;

                        if (InitCommonVars.g_SingleRepeatWeight == "0")
                            InitCommonVars.g_SingleRepeatWeight = "1";
                        else if (InitCommonVars.g_SingleRepeatWeight == "1")
                            InitCommonVars.g_SingleRepeatWeight = "2";
                        else if (InitCommonVars.g_SingleRepeatWeight == "2")
                            InitCommonVars.g_SingleRepeatWeight = "3";
                        else if (InitCommonVars.g_SingleRepeatWeight == "3")
                            InitCommonVars.g_SingleRepeatWeight = "0";
                        Label6.Text = InitCommonVars.GetRepeatWeightStr();

                        if ((InitCommonVars.g_SingleRepeatWeight == "2") && (InitCommonVars.g_ChangeBatch == "1"))
                            InitCommonVars.g_ChangeBatch = "2";
                        else if (InitCommonVars.g_SingleRepeatWeight != "2")
                            InitCommonVars.g_ChangeBatch = fsys.Get("ChangeBatch");
                    }
                    else if (InitCommonVars.g_MfsType == MFS.MIX || InitCommonVars.g_MfsType == MFS.TURN)
                    {
                        if (flag_model == "check")
                        {
                            flag_model = "mix";
                            ComboBox1.Visible = false;
                            TextBox3.Visible = true;
                            Label8.Visible = true;
                            Label9.Visible = true;
                            Label4.Text = "产品编码:";
                            Label2.Text = "产品名称:";
                            TextBox1.Visible = false;
                        }
                        else
                        {
                            ComboBox1.Visible = true;
                            TextBox3.Visible = false;
                            Label8.Visible = false;
                            Label9.Visible = false;
                            Label4.Text = LangString.Get(LANG_ID.FORM_MAIN_LABEL4_TEXT);
                            if (InitCommonVars.g_MixTaskSelect == "2")
                                Label2.Text = LangString.Get(LANG_ID.FORM_MAIN_LABEL2_TEXT3);
                            else
                                Label2.Text = LangString.Get(LANG_ID.FORM_MAIN_LABEL2_TEXT2);
                            TextBox1.Visible = true;
                            flag_model = "check";
                        }
                        Label6.Text = "当前模式:" + flag_model;
                    }
                    break;

                case Keys.F3:
                    if (InitCommonVars.g_MfsType == MFS.MIX)
                        MixTaskCancel(ComboBox1.Text);
                    else if (InitCommonVars.g_MfsType == MFS.FORMULA)
                    {
                        try
                        {
                            string task_id = ComboBox1.Text.Split('|')[0];

                            task_info.Clear_download(task_id);

                            //如果存在任务相关配料记录提示
                            ArrayList records = weight_info.Load("Task_id='" + task_id.Replace("'", "''") + "'");
                            if (records != null && records.Count > 0)
                            {
                                if (Form_popup.ShowDialog("是否作废原有配料记录?", "是", "否") == DialogResult.Yes)
                                {
                                    Form_tmp = new Form_select();
                                    DialogResult select_result = Form_tmp.ShowDialog();
                                    if (select_result == DialogResult.Yes)
                                    {
                                        int status = 0;
                                        weight_info.InvalidByTask(task_id, status);
                                    }
                                }
                            }
                        }
                        catch { }
                        ComboBox1.Text = "";
                        ComboBox1.Items.Clear();
                        //重新加载task_info，用于刷新列表
                        List<string> tasks = task_info.Load();
                        tasks = tasks.OrderByDescending(f => f).ToList();
                        foreach (string str in tasks)
                            ComboBox1.Items.Add(str);
                        Label5.Text = "";
                    }
                    break;

                case Keys.F4:
                    if (Label5.Text == "")
                    {
                        Form_popup.ShowDialog(LANG_ID.FORM_POPUP_SELECTTASK_CAPTION, POPUP_BUTTONS.OK, null);
                    }
                    else if (InitCommonVars.g_InputBatch != "0" && TextBox7.Text == "")
                    {
                        Form_popup.ShowDialog("请先输入产品批号", POPUP_BUTTONS.OK);
                    }
                    else if (InitCommonVars.g_SoftLock == false)
                    {
                        if ((InitCommonVars.g_CheckScale == "3") && Form_calibrate.IsAllowScaleCalibrate() == true)
                        {
                            Form_tmp = new Form_calibrate();
                            Form_tmp.ShowDialog();
                            if (Form_calibrate.IsAllowScaleCalibrate() == true) break;
                        }
                        else if (InitCommonVars.g_CheckEnvironment1 == "4")
                        {
                            Form_tmp = new Form_environment();
                            if ((Form_tmp.ShowDialog() != DialogResult.Yes)) break;
                        }

                        if (InitCommonVars.g_MfsType == MFS.FORMULA)
                        {
                            if (InitCommonVars.g_InputBatch != "0")
                            {
                                int batch; float rate;
                                if (!int.TryParse(TextBox1.Text, out batch) || !float.TryParse(TextBox2.Text, out rate))
                                {
                                    Form_popup.ShowDialog(LANG_ID.FORM_POPUP_INPUTNUMBER_CAPTION, POPUP_BUTTONS.OK, null);
                                    break;
                                }
                                InitCommonVars.g_TaskTotalBatch = batch;
                                InitCommonVars.g_TaskSetRate = rate;
                                InitCommonVars.g_ProductBatch = TextBox7.Text;
                                foreach (TaskInfo taskinfo in InitCommonVars.g_TaskInfoArray)
                                {
                                    taskinfo.product_batch = InitCommonVars.g_ProductBatch;
                                    taskinfo.product_qry = InitCommonVars.g_TaskTotalBatch.ToString();
                                }
                            }
                            FormulaStart();
                        }
                        else if (InitCommonVars.g_MfsType == MFS.MIX || InitCommonVars.g_MfsType == MFS.TURN)
                        {
                            if (flag_model == "check")
                            {
                                ReceiveStart();
                            }
                            else
                            {
                                MixStart();
                            }
                        }
                    }
                    break;

                case Keys.F5:
                    DoScaleClearTare(GetActiveScaleNo(), true);
                    break;

                case Keys.F6:
                    DoScaleSelectNextCmd(true);
                    break;

                case Keys.F7:
                    DoScaleZeroCmd(GetActiveScaleNo(), true);
                    break;

                case Keys.F8:
                    DoScalePushButtonTare(GetActiveScaleNo(), true);
                    break;

                case Keys.F9:
                    DownloadTask();
                    break;

                case Keys.F13:
                    if (InitCommonVars.g_MfsType == MFS.FORMULA)
                    {
                        if (Form_input.ShowDialog(LANG_ID.FORM_MAIN_INTASKORMATERIAL_CAPTION, true) == DialogResult.Yes && Form_input.ReturnString != "")
                        {
                            List<TaskInfo> task_detail = task_info.GetDetail(Form_input.ReturnString);

                            if (task_detail == null || task_detail.Count == 0)
                            {
                                Form_popup.ShowDialog(LANG_ID.FORM_MAIN_NODETAIL_CAPTION, POPUP_BUTTONS.OK, null);
                                break;
                            }

                            Form_tmp = new Form_task_download(task_detail);
                            if (Form_tmp.ShowDialog() == DialogResult.Yes && ((Form_task_download)Form_tmp).SelectTaskInfo != null)
                            {
                                ComboBox1.Items.Add(((TaskInfo)((Form_task_download)Form_tmp).SelectTaskInfo).task_id);
                                ComboBox1.Text = ((TaskInfo)((Form_task_download)Form_tmp).SelectTaskInfo).task_id;
                                FormulaSelect(ComboBox1.Text);
                            }
                        }
                    }
                    else if (InitCommonVars.g_MfsType == MFS.MIX)
                    {
                        Form_popup.Show("下载任务列表中,请稍候...");
                        List<TaskHead> head_detail = task_info.GetHead(0);

                        if (head_detail == null || head_detail.Count == 0)
                        {
                            Form_popup.ShowDialog("未找到任务明细,请检查...", POPUP_BUTTONS.OK);
                            break;
                        }
                        Form_popup.ShowClose();

                        Form_tmp = new Form_task_download(head_detail);
                        if (Form_tmp.ShowDialog() == DialogResult.Yes && ((Form_task_download)Form_tmp).SelectTaskInfo != null)
                        {
                            TaskHead taskhead = ((TaskHead)((Form_task_download)Form_tmp).SelectTaskInfo);
                            string group_str = "";

                            if (taskhead.HasGroup == "1")
                            {
                                if (Form_input.ShowDialog("请输入投料组", true, POPUP_BUTTONS.NO) != DialogResult.Yes
                                    || Form_input.ReturnString == "") return;
                                group_str = Form_input.ReturnString;
                            }

                            int down_num = 1;
                            if (int.Parse(taskhead.Product_Qry) > 1 && InitCommonVars.g_TaskProcess != "3")
                            {

                                if (Form_popup.ShowDialog("是否确认下载所有批次的任务?", POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                                {
                                    int cannum = 100 - ComboBox1.Items.Count;
                                    if (!(int.Parse(taskhead.Product_Qry) > cannum))
                                        down_num = int.Parse(taskhead.Product_Qry);
                                    else down_num = cannum;
                                }
                            }

                            while (MixTaskSelectByName(taskhead.Task_Id, group_str) && (--down_num) > 0) ;
                            for (int i = 0; i < ComboBox1.Items.Count; i++)
                            {
                                ComboBox1.SelectedIndex = i;
                                if (ComboBox1.Text.IndexOf(taskhead.Task_Id) >= 0) break;
                            }
                            MixTaskSelect(ComboBox1.Text);
                        }
                    }
                    else if (InitCommonVars.g_MfsType == MFS.TURN)
                    {
                        List<TaskHead> head_detail = task_info.GetHead(1);

                        if (head_detail == null || head_detail.Count == 0)
                        {
                            Form_popup.ShowDialog("未找到任务明细,请检查...", POPUP_BUTTONS.OK);
                            break;
                        }

                        Form_tmp = new Form_task_download(head_detail);
                        if (Form_tmp.ShowDialog() == DialogResult.Yes && ((Form_task_download)Form_tmp).SelectTaskInfo != null)
                        {
                            TaskHead taskhead = ((TaskHead)((Form_task_download)Form_tmp).SelectTaskInfo);
                            string group_str = "";

                            if (taskhead.HasGroup == "1")
                            {
                                if (Form_input.ShowDialog("请输入投料组", true, POPUP_BUTTONS.NO) != DialogResult.Yes
                                    || Form_input.ReturnString == "") return;
                                group_str = Form_input.ReturnString;
                            }

                            if (TurnTaskSelectByName(taskhead.Task_Id, group_str)) MixTaskSelect(ComboBox1.Text);
                        }
                    }
                    break;

                case Keys.F14:
                    if (Form_input.ShowDialog(LANG_ID.FORM_INPUT_REPRINTMATERIAL_CAPTION, true) == DialogResult.Yes && Form_input.ReturnString != "")
                    {
                        Form_tmp = new Form_weight_info(Form_input.ReturnString);
                        Form_tmp.ShowDialog();
                    }
                    break;

                case Keys.F15:
                    break;

                case Keys.F16:
                    break;

                case Keys.F17:
                    Form_tmp = new Form_store(STORE_MODE.CHECK_SCAN);
                    Form_tmp.ShowDialog();
                    break;

                case Keys.F18:
                    if (InitCommonVars.g_MfsType == MFS.FORMULA && InitCommonVars.g_Line1Setup != "0")
                    {
                        Form_tmp = new Form_position_info();
                        Form_tmp.ShowDialog();
                    }
                    else if (InitCommonVars.g_MfsType == MFS.MIX && InitCommonVars.g_Line1Setup == "3")
                    {
                        if (ComboBox1.Items.Count == 0 || ComboBox1.Text == "") break;

                        MixTaskSelect(ComboBox1.Text);
                        ProcessInfo process_info = DataAccess.process_info.Get(InitCommonVars.g_TaskId, InitCommonVars.g_ProductQry);
                        if (!PlcProcess.MixSendCmd(InitCommonVars.g_ProcessInfo, InitCommonVars.g_MixTaskInfoArray, InitCommonVars.g_TaskInfoArray))
                            Form_popup.ShowDialog("生产工艺下发PLC失败,请检查...", POPUP_BUTTONS.OK);
                        else Form_popup.ShowDialog("生产工艺下发PLC成功", POPUP_BUTTONS.OK);
                    }
                    break;

                case Keys.F19:
                    Form_tmp = new Form_test();
                    Form_tmp.ShowDialog();
                    break;

                case Keys.F20:
                    DialogResult result = DialogResult.Yes;
                    if (InitCommonVars.MFS_TEST == 0 && InitCommonVars.g_OperatorLimit == "0")
                    {
                        Form_tmp = new Form_select();
                        result = Form_tmp.ShowDialog();
                    }

                    if (result == DialogResult.Yes)
                    {
                        Form_tmp = new Form_menu();
                        Form_tmp.ShowDialog();
                    }
                    break;

                case Keys.F21:
                    DialogResult tresult = DialogResult.Yes;
                    if (InitCommonVars.MFS_TEST == 0 && InitCommonVars.g_OperatorLimit == "0")
                    {
                        Form_tmp = new Form_select();
                        tresult = Form_tmp.ShowDialog();
                    }

                    if (tresult == DialogResult.Yes)
                    {
                        Form_tmp = new Form_total();
                        Form_tmp.ShowDialog();
                    }
                    break;

                case Keys.F22:
                    if (ComboBox1.Items.Count > 1)
                    {
                        int select_index = ComboBox1.SelectedIndex;
                        for (int i = Math.Max(select_index, 0); i < ComboBox1.Items.Count; i++)
                        {
                            if (GetMixTaskName(ComboBox1.Items[i].ToString()) != GetMixTaskName(ComboBox1.Text))
                            {
                                ComboBox1.SelectedIndex = i;
                                break;
                            }
                        }
                        if (ComboBox1.SelectedIndex == select_index)
                        {
                            for (int i = 0; i < select_index; i++)
                            {
                                if (GetMixTaskName(ComboBox1.Items[i].ToString()) != GetMixTaskName(ComboBox1.Text))
                                {
                                    ComboBox1.SelectedIndex = i;
                                    break;
                                }
                            }
                        }

                        if (ComboBox1.SelectedIndex == select_index)
                        {
                            for (int i = 0; i < ComboBox1.Items.Count; i++)
                            {
                                if (ComboBox1.Items[i].ToString() == ComboBox1.Text)
                                {
                                    if (i == ComboBox1.Items.Count - 1)
                                        ComboBox1.SelectedIndex = 0;
                                    else
                                        ComboBox1.SelectedIndex += 1;
                                    break;
                                }
                            }
                        }

                        Form_popup.Show("切换任务成功" + ComboBox1.Text, 0.5);
                        MixTaskSelect(ComboBox1.Text.ToString());
                        MixStart();
                    }
                    break;

                case Keys.F23:
                    if (SDserver.sds != null)
                    {
                        string task_id = SDserver.GetSharedData("ar0101");
                        if (task_id != "") RecoverSaveTask(task_id);
                        else if (InitCommonVars.g_TaskProcess == "1" && ComboBox1.Items.Count > 0)
                        {
                            FormulaSelect(ComboBox1.Items[0].ToString());
                            FormulaStart();
                        }
                    }
                    break;

                case Keys.Up:
                    if (!ComboBox1.Focused && !TextBox1.Focused && !TextBox2.Focused && !TextBox3.Focused)
                        softKeyControl1.CurrentMenuList = 0;
                    break;

                case Keys.Down:
                    if (!ComboBox1.Focused && !TextBox1.Focused && !TextBox2.Focused)
                        softKeyControl1.CurrentMenuList = 1;
                    break;

                case Keys.Enter:
                    if (ComboBox1.Focused && ComboBox1.Text != "")
                    {
                        if (InitCommonVars.g_MfsType == MFS.FORMULA)
                        {
                            FormulaSelect(ComboBox1.Text);
                            if (TextBox1.ReadOnly)
                                softKeyControl1.Focus();
                            else TextBox1.Focus();
                        }
                        else if (InitCommonVars.g_MfsType == MFS.MIX || InitCommonVars.g_MfsType == MFS.TURN)
                        {
                            MixTaskSelect(ComboBox1.Text);
                            softKeyControl1.Focus();
                        }
                    }
                    else if (TextBox1.Focused && TextBox1.Text != "")
                    {
                        if (InitCommonVars.g_MfsType == MFS.FORMULA)
                        {
                            BatchSelect(TextBox1.Text);
                        }
                        else if (InitCommonVars.g_MfsType == MFS.MIX)
                        {
                            string SerialId = TextBox1.Text;
                            bool IsSuccess = false;

                            if (InitCommonVars.g_MixTaskSelect == "0" || InitCommonVars.g_MixTaskSelect == "1")
                            {
                                //判断配料完成状态
                                string requestString = string.Format("id_qry={0}&serial={1}", "mix_ready", SerialId);
                                string ret_str = Utils.HttpUtils.HttpPost("sys/queryInterface", requestString);
                                RetResult retResult = JsonConvert.DeserializeObject<RetResult>(ret_str);
                                foreach (JToken token in retResult.data as JArray)
                                {
                                    if (token["result_code"].ToString() != "1")
                                    {
                                        Form_popup.ShowDialog("配料未结束，请检查", POPUP_BUTTONS.OK);
                                        return;
                                    }
                                }

                                IsSuccess = MixTaskSelectBySerial(SerialId);
                            }

                            if (!IsSuccess && InitCommonVars.g_MixTaskSelect != "1")
                            {
                                MixTaskSelectByName(SerialId, null);
                                MixTaskSelect(ComboBox1.Text);
                            }
                        }
                        else if (InitCommonVars.g_MfsType == MFS.TURN)
                        {
                            if (TurnTaskSelectBySerial(TextBox1.Text)) MixTaskSelect(ComboBox1.Text);
                        }
                    }
                    else if (TextBox2.Focused && TextBox2.Text != "")
                    {
                        if (InitCommonVars.g_MfsType == MFS.FORMULA)
                            RateSelect(TextBox2.Text);
                    }
                    else if (TextBox3.Focused && TextBox3.Text != "")
                    {
                        MixTask mix_task = mix_process.GetMixTaskDetailsBySerial(TextBox3.Text);

                        if (mix_task != null)
                        {
                            InitCommonVars.g_cur_MixTask = mix_task;
                            TextBox3.Text = mix_task.w01_var_task;
                            Label5.Text = mix_task.w01_id_prod;
                            Label8.Text = mix_task.w01_var_prod;
                            Label9.Text = mix_task.w01_var_batch;
                        }
                    }
                    break;
            }
        }

        private void ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            Form_main_KeyUp(ComboBox1, new KeyEventArgs(Keys.Enter));
        }

        /// <summary>
        /// 控制SoftKey显示（前两行为功能键，第3、4行显示无）
        /// 前两行可进行键码映射
        /// </summary>
        private void ShowCurrentSoftKey()
        {
            List<string> listString = new List<string>() { 
                "关闭.PNG", "选择.PNG", "取消.PNG", "开始.PNG", "清皮.PNG", "秤台.PNG", "清零.PNG", "去皮.PNG", "下载.PNG",
                "所有.PNG", "补打.PNG", "", "", "库存.PNG", "学习.PNG", "测试.PNG", "设置.PNG", "汇总.PNG" };

            if (InitCommonVars.g_MfsType == MFS.FORMULA) listString[2] = "重置.PNG";

            string keys = MFSConfig.Get("Form_main:Key");

            if (!string.IsNullOrEmpty(keys)) listString = keys.Split(',').ToList();
            softKeyControl1.SetFormSoftKeys(listString, new KeyEventHandler(Form_main_KeyUp));

            softKeyControl1.SoftkeyMap = new Dictionary<string, byte>() {
                { "EXIT.PNG",            (byte)Keys.F1 },
                { "SELECT.PNG",          (byte)Keys.F2 },
                { "CANCEL.PNG",          (byte)Keys.F3 },
                { "START.PNG",           (byte)Keys.F4 },
                { "CLEAR.PNG",           (byte)Keys.F5 },
                { "SCALE.PNG",           (byte)Keys.F6 },
                { "ZERO.PNG",            (byte)Keys.F7 },
                { "TARE.PNG",            (byte)Keys.F8 },
                { "PRINT.PNG",           (byte)Keys.F9 },

                { "TASK_ALL.PNG",        (byte)Keys.F13 },
                { "REPRINT.PNG",         (byte)Keys.F14 },
                { "BREAKPACKAGE.PNG",    (byte)Keys.F15 },
                { "PROGRESSBAR.PNG",     (byte)Keys.F16 },
                { "STORE.PNG",           (byte)Keys.F17 },
                { "TONG_STUDY.PNG",      (byte)Keys.F18 },
                { "TEST.PNG",            (byte)Keys.F19 },
                { "SETUP.PNG",           (byte)Keys.F20 },
                { "TOTAL.PNG",           (byte)Keys.F21 },
            };
            softKeyControl1.SoftkeyMap.Add("RESET.PNG", (byte)Keys.F3);
        }

        /// <summary>
        /// 下载任务单
        /// </summary>
        private void DownloadTask()
        {
            Form_popup.Show(LANG_ID.FORM_POPUP_DOWNLOADTASK_CAPTION); //下载任务单...
            if (InitCommonVars.g_MfsType == MFS.FORMULA)
            {
                weight_info.Upload();
                task_info.ClearFinished();
                InitCommonVars.g_CurrentIP = ConfigurationManager.AppSettings["LocalIp"];
                if (task_info.Download(InitCommonVars.g_CurrentIP) <= 0)  //如果task_head获取失败，返回
                {
                    Form_popup.ShowDialog(LangString.Get(LANG_ID.FORM_POPUP_DOWNLOADTASK_NONE) + ":" + database.ErrorMessage, POPUP_BUTTONS.OK);
                    return;
                }
                lock_info.Download("");

                List<TaskHead_New> weight_task = task_info.LoadTaskHead();

                ComboBox1.Items.Clear();
                Form_tmp = new Form_weight_task_select(weight_task);
                if (Form_tmp.ShowDialog() == DialogResult.Yes && ((Form_weight_task_select)Form_tmp).SelectWeightTask != null)
                {
                    try
                    {
                        ComboBox1.Items.Add(((Form_weight_task_select)Form_tmp).SelectWeightTask.bill_no + "|" + ((Form_weight_task_select)Form_tmp).SelectWeightTask.var_product);
                        ComboBox1.SelectedItem = ComboBox1.Items[0];
                        FormulaSelect(ComboBox1.Text);
                    }
                    catch { }
                }

            }
            else if (InitCommonVars.g_MfsType == MFS.MIX)
            {
                if (flag_model == "check")
                {
                    
                }
                else
                {
                    lock_info.Download("");
                    check_info.Upload();
                    weight_info_m.Complete();
                    if (mix_process.GetMixTaskDetails() <= 0)  //如果mix_task获取失败，返回
                    {
                        Form_popup.ShowDialog(LangString.Get(LANG_ID.FORM_POPUP_DOWNLOADTASK_NONE) + ":" + database.ErrorMessage, POPUP_BUTTONS.OK);
                        return;
                    }

                    InitCommonVars.g_MixTaskHeadList = mix_process.LoadMixTask();
                    Form_tmp = new Form_mix_task_select();
                    if (Form_tmp.ShowDialog() == DialogResult.Yes && ((Form_mix_task_select)Form_tmp).SelectMixTask != null)
                    {
                        try
                        {
                            TextBox3.Text = ((Form_mix_task_select)Form_tmp).SelectMixTask.w01_var_task;
                            Label5.Text = ((Form_mix_task_select)Form_tmp).SelectMixTask.w01_id_prod;
                            Label8.Text = ((Form_mix_task_select)Form_tmp).SelectMixTask.w01_var_prod;
                            Label9.Text = ((Form_mix_task_select)Form_tmp).SelectMixTask.w01_var_batch;
                        }
                        catch { }
                    }
                }
            }
            Form_popup.Show(LANG_ID.FORM_POPUP_DOWNLOADTASK_OK, 1); //下载任务单完成...
        }

        private void FormulaStart()
        {
            string comm_str = lock_info.CheckLockState(InitCommonVars.g_TaskInfoArray);
            if (comm_str != "")
            {
                Form_popup.ShowDialog(comm_str + LangString.Get(LANG_ID.FORM_POPUP_LOCKED_CAPTION), POPUP_BUTTONS.OK);
                return;
            }

            if (InitCommonVars.g_Line1Setup != "0")
            {
                if (!position_info.Load(InitCommonVars.g_TaskInfoArray, InitCommonVars.g_Line1Total) && InitCommonVars.g_Line1Setup == "1")
                {
                    if (Form_popup.ShowDialog(LANG_ID.FORM_POPUP_POSITIONNONE_CONFIRM, POPUP_BUTTONS.OKCancel, null) != DialogResult.Yes)
                        return;
                }
            }
            if (InitCommonVars.g_Line2Setup != "0" && (int.Parse(InitCommonVars.g_Line2Total) < InitCommonVars.g_TaskTotalBatch))
            {
                if (Form_popup.ShowDialog("配置批数大于放料桶位,是否继续?", POPUP_BUTTONS.OKCancel) == DialogResult.Yes) { }
                else return;
            }

            DialogResult result = DialogResult.Yes;
            InitCommonVars.g_ProcessInfo = process_info.Get(InitCommonVars.g_TaskId);
            if (InitCommonVars.g_ProcessInfo != null)
            {
                if (InitCommonVars.g_ReweighEnable != "0")
                {
                    result = Form_popup.ShowDialog(LANG_ID.FORM_POPUP_UNDONETASK_CAPTION, LANG_ID.FORM_POPUP_UNDONETASK_RENEW, LANG_ID.FORM_POPUP_UNDONETASK_CONTINUE);
                }
                else
                {
                    result = DialogResult.No;
                }

                if (result == DialogResult.Yes)
                {
                    if (InitCommonVars.g_OnOffLine == "Online")
                    {
                        if (InitCommonVars.g_ReweighEnable == "2")
                        {
                            Form_tmp = new Form_select();
                            result = Form_tmp.ShowDialog();
                        }

                        if (result == DialogResult.Yes)
                        {
                            int status = 0;
                            if (InitCommonVars.g_BarcodeType.IndexOf('S') >= 0)
                            {
                                if (Form_popup.ShowDialog("原料是否继续使用还是报废?", "使用", "报废") == DialogResult.Yes)
                                    status = 1;
                            }
                            bool result1 = weight_info.clearInvalidData(InitCommonVars.g_ProcessInfo.order_id);
                            bool result2 = weight_info.InvalidByTask(InitCommonVars.g_ProcessInfo.order_id, status);
                            if (InitCommonVars.g_WeightFinished == "0" && (result1 == false || result2 == false))
                            {
                                Form_popup.ShowDialog("清除数据失败,无法重新做", POPUP_BUTTONS.OK);
                                return;
                            }
                        }
                        else
                        {
                            if (result == DialogResult.No)
                            {
                                Form_popup.ShowDialog(LANG_ID.FORM_POPUP_REDO_GRADE, POPUP_BUTTONS.OK, null);
                            }
                            return;
                        }
                    }
                    process_info.Clear(InitCommonVars.g_ProcessInfo.process_id);
                    log_info.Insert(new LogInfo("任务重做", string.Format("任务{0}重新做,{1}确认", InitCommonVars.g_TaskId, InitCommonVars.g_Select_Grade_User), InitCommonVars.g_Select_User, InitCommonVars.g_Select_Grade_User),
                                    true, InitCommonVars.g_OnOffLine == "Online" && InitCommonVars.g_OnOffLineFlag);
                }
            }
            else
            {
                if (process_info.GetCount() > 100)
                {
                    if (Form_popup.ShowDialog("任务挂起过多无法新建,是否清理?", POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                    {
                        Form_tmp = new Form_process_info();
                        Form_tmp.ShowDialog();
                    }
                    return;
                }
            }

            if (result == DialogResult.Yes)
            {
                #region 如果是长线任务先判断状态
                if (InitCommonVars.g_TaskInfoArray != null && InitCommonVars.g_TaskInfoArray.Count > 0 &&
                    ((TaskInfo)InitCommonVars.g_TaskInfoArray[0]).LongTerm == "1")
                {
                    InitCommonVars.g_WeightInfoArray = weight_info.Load("task_id = '" + InitCommonVars.g_TaskId.Replace("'", "''") + "'");

                    if (InitCommonVars.g_WeightInfoArray != null && InitCommonVars.g_WeightInfoArray.Count == 0)
                    {
                        if (InitCommonVars.g_OnOffLine == "Online")
                        {
                            if(NetProcess.Test_Network() && task_info.DownloadByFormula(
                                InitCommonVars.g_TaskId,
                                ((TaskInfo)InitCommonVars.g_TaskInfoArray[0]).process_code,
                                ((TaskInfo)InitCommonVars.g_TaskInfoArray[0]).process_name,
                                InitCommonVars.g_TaskTotalBatch,
                                InitCommonVars.g_TaskSetRate) > 0)
                                InitCommonVars.g_TaskInfoArray = task_info.Load(InitCommonVars.g_TaskId, 0);
                            else
                            {
                                Form_popup.ShowDialog("任务单更新失败", POPUP_BUTTONS.OK);
                                return;
                            }
                        }
                        else if (InitCommonVars.g_OnOffLine == "Offline")
                        {

                        }
                        List<string> tasks = task_info.Load();
                        ComboBox1.Items.Clear();
                        foreach (string str in tasks)
                            ComboBox1.Items.Add(str);
                        ComboBox1.SelectedItem = InitCommonVars.g_TaskId;
                    }
                }
                #endregion

                InitCommonVars.g_ProcessInfo = new ProcessInfo();
                InitCommonVars.g_ProcessInfo.process_id = InitCommonVars.g_ProcessId = InitCommonVars.GetNewProcessId();
                InitCommonVars.g_ProcessInfo.order_id = InitCommonVars.g_TaskId;
                InitCommonVars.g_ProcessInfo.product_code = InitCommonVars.g_ProcessCode;
                InitCommonVars.g_ProcessInfo.product_name = InitCommonVars.g_ProcessName;
                InitCommonVars.g_ProcessInfo.product_batch = InitCommonVars.g_ProductBatch;
                InitCommonVars.g_ProcessInfo.product_count = InitCommonVars.g_TaskTotalBatch.ToString();
                InitCommonVars.g_ProcessInfo.product_rate = InitCommonVars.g_TaskSetRate.ToString();
                InitCommonVars.g_ProcessInfo.product_level = "0";
                if (!process_info.Insert(InitCommonVars.g_ProcessInfo))
                {
                    Form_popup.ShowDialog("创建配料指令单失败,请检查", POPUP_BUTTONS.OK);
                    return;
                }

                string formname = MFSConfig.Get("FormWeight");
                if (string.IsNullOrEmpty(formname)) formname = typeof(WELTADOR.Gui.Form_weight).FullName;
                Form_tmp = (Form)Assembly.GetExecutingAssembly().CreateInstance(formname);
                ((Form_weight)Form_tmp).FormulaType = FORMULA.NEW;
                result = Form_tmp.ShowDialog();
                Form_tmp.Dispose();
            }
            else if (result == DialogResult.No)
            {
                InitCommonVars.g_ProcessId = InitCommonVars.g_ProcessInfo.process_id;
                InitCommonVars.g_TaskTotalBatch = int.Parse(InitCommonVars.g_ProcessInfo.product_count);
                InitCommonVars.g_TaskSetRate = float.Parse(InitCommonVars.g_ProcessInfo.product_rate);
                InitCommonVars.g_ProductBatch = InitCommonVars.g_ProcessInfo.product_batch;

                string formname = MFSConfig.Get("FormWeight");
                if (string.IsNullOrEmpty(formname)) formname = typeof(WELTADOR.Gui.Form_weight).FullName;
                Form_tmp = (Form)Assembly.GetExecutingAssembly().CreateInstance(formname);
                ((Form_weight)Form_tmp).FormulaType = FORMULA.CONTINUE;
                result = Form_tmp.ShowDialog();
                Form_tmp.Dispose();
            }

            if (result == DialogResult.Yes)
            {
                ComboBox1.Items.Remove(InitCommonVars.g_TaskId + "|" + InitCommonVars.g_ProcessInfo.product_name);
                ComboBox1.Text = "";
                if (ComboBox1.Items.Count > 0)
                {
                    ComboBox1.SelectedIndex = 0;
                    ComboBox1.Text = ComboBox1.Items[0].ToString();
                    if (InitCommonVars.g_TaskProcess == "1")
                    {
                        if (Form_popup.ShowDialog(LANG_ID.FORM_POPUP_PROCESSTASK_CAPTION, POPUP_BUTTONS.OKCancel, null) == DialogResult.Yes)
                        {
                            FormulaSelect(ComboBox1.Items[0].ToString().Split('|')[0]);
                            FormulaStart();
                        }
                    }
                    else if (InitCommonVars.g_TaskProcess == "2")
                    {
                        FormulaSelect(ComboBox1.Items[0].ToString().Split('|')[0]);
                        FormulaStart();
                    }
                }
            }
            Label6.Text = InitCommonVars.GetRepeatWeightStr();
        }

        private bool FormulaSelect(string in_str)
        {
            InitCommonVars.g_TaskId = in_str.Split('|')[0];
            InitCommonVars.ClearCommonVars();

            InitCommonVars.g_TaskInfoArray = task_info.Load(InitCommonVars.g_TaskId, 0);
            if (InitCommonVars.g_TaskInfoArray.Count > 0)
            {
                InitCommonVars.g_ProcessCode = ((TaskInfo)InitCommonVars.g_TaskInfoArray[0]).process_code;
                InitCommonVars.g_ProcessName = ((TaskInfo)InitCommonVars.g_TaskInfoArray[0]).process_name;
                InitCommonVars.g_TaskTotalBatch = int.Parse(((TaskInfo)InitCommonVars.g_TaskInfoArray[0]).product_qry);
                InitCommonVars.g_TaskSetRate = 1;
                InitCommonVars.g_ProductBatch = ((TaskInfo)InitCommonVars.g_TaskInfoArray[0]).product_batch;

                if (InitCommonVars.g_InputBatch == "1" || InitCommonVars.g_RateEnable == "1")
                {
                    ProcessInfo p = process_info.Get(InitCommonVars.g_TaskId);
                    if (p != null)
                    {
                        InitCommonVars.g_TaskTotalBatch = int.Parse(p.product_count);
                        InitCommonVars.g_TaskSetRate = float.Parse(p.product_rate);
                        InitCommonVars.g_ProductBatch = p.product_batch;
                    }
                }

                Label5.Text = InitCommonVars.g_ProcessName;
                TextBox1.Text = InitCommonVars.g_TaskTotalBatch.ToString();
                TextBox2.Text = InitCommonVars.g_TaskSetRate.ToString();
                TextBox7.Text = InitCommonVars.g_ProductBatch;
            }

            return true;
        }

        private bool BatchSelect(string in_str)
        {
            if (!InitCommonVars.IsNumber(in_str) || in_str.IndexOf(".") >= 0)
            {
                Form_popup.ShowDialog(LANG_ID.FORM_POPUP_INPUTNUMBER_CAPTION, POPUP_BUTTONS.OK, null);
                return false;
            }

            if (int.Parse(in_str) > 50)
            {
                Form_popup.ShowDialog(LANG_ID.FORM_POPUP_INPUTVALIDNUM_CAPTION, POPUP_BUTTONS.OK, null);
                return false;
            }

            InitCommonVars.g_TaskTotalBatch = int.Parse(in_str);
            return true;
        }

        private bool RateSelect(string in_str)
        {
            if (!InitCommonVars.IsNumber(in_str))
            {
                Form_popup.ShowDialog(LANG_ID.FORM_POPUP_INPUTNUMBER_CAPTION, POPUP_BUTTONS.OK, null);
                return false;
            }

            if (float.Parse(in_str) != 1 && InitCommonVars.g_TaskInfoArray != null)
            {
                foreach (TaskInfo taskinfo in InitCommonVars.g_TaskInfoArray)
                {
                    string s = ((TaskInfo)InitCommonVars.g_TaskInfoArray[0]).used_scale;
                    if (taskinfo.weigh_mode == "1")
                    {
                        Form_popup.ShowDialog(LANG_ID.FORM_POPUP_RATE_PACKAGE, POPUP_BUTTONS.OK, null);
                        return false;
                    }
                    if (taskinfo.used_scale != s)
                    {
                        Form_popup.ShowDialog(LANG_ID.FORM_POPUP_RATE_SCALES, POPUP_BUTTONS.OK, null);
                        return false;
                    }
                }
            }
            InitCommonVars.g_TaskSetRate = float.Parse(in_str);
            return true;
        }

        private void RecoverSaveTask(string task_id)
        {
            ProcessInfo process = process_info.Get(task_id);
            ArrayList tasks = task_info.Load(task_id, 0);

            if (process != null && tasks.Count > 0)
            {
                if (Form_popup.ShowDialog(LANG_ID.FORM_POPUP_RESTORETASK_CAPTION, POPUP_BUTTONS.OKCancel, null) == DialogResult.Yes)
                {
                    InitCommonVars.g_TaskInfoArray = tasks;
                    InitCommonVars.g_TaskId = process.order_id;
                    InitCommonVars.g_ProcessId = process.process_id;
                    InitCommonVars.g_ProcessCode = process.product_code;
                    InitCommonVars.g_ProcessName = process.product_name;
                    InitCommonVars.g_TaskTotalBatch = int.Parse(process.product_count);
                    InitCommonVars.g_TaskSetRate = float.Parse(process.product_rate);
                    InitCommonVars.g_ProcessInfo = process;

                    string formname = MFSConfig.Get("FormWeight");
                    if (string.IsNullOrEmpty(formname)) formname = typeof(WELTADOR.Gui.Form_weight).FullName;
                    Form_tmp = (Form)Assembly.GetExecutingAssembly().CreateInstance(formname);
                    ((Form_weight)Form_tmp).FormulaType = FORMULA.CONTINUE;
                    if (Form_tmp.ShowDialog() == DialogResult.Yes)
                    {
                        ComboBox1.Items.Remove(InitCommonVars.g_TaskId);
                        ComboBox1.Items.Remove(InitCommonVars.g_TaskId + "|" + InitCommonVars.g_ProcessInfo.product_name);
                        ComboBox1.Text = "";
                        if (ComboBox1.Items.Count > 0)
                        {
                            ComboBox1.SelectedIndex = 0;
                            ComboBox1.Text = ComboBox1.Items[0].ToString();
                            if (InitCommonVars.g_TaskProcess == "1")
                            {
                                if (Form_popup.ShowDialog(LANG_ID.FORM_POPUP_PROCESSTASK_CAPTION, POPUP_BUTTONS.OKCancel, null) == DialogResult.Yes)
                                {
                                    FormulaSelect(ComboBox1.Items[0].ToString().Split('|')[0]);
                                    FormulaStart();
                                }
                            }
                            else if (InitCommonVars.g_TaskProcess == "2")
                            {
                                FormulaSelect(ComboBox1.Items[0].ToString().Split('|')[0]);
                                FormulaStart();
                            }
                        }
                    }
                }
                else
                {
                    InitCommonVars.ResetCurrentTaskPara();
                }
            }
        }

        /// <summary>
        /// 取消投料任务
        /// </summary>
        /// <param name="in_str"></param>
        private void MixTaskCancel(string in_str)
        {
            if (in_str != "")
            {
                DialogResult result = DialogResult.No;
                if (ComboBox1.Items.Count > 1)
                    result = Form_popup.ShowDialog(LANG_ID.FORM_POPUP_CANCELTASK_CAPTION, LANG_ID.FORM_POPUP_DELETEALL_CAPTION, LANG_ID.FORM_POPUP_DELETEONE_CAPTION);

                if (result == DialogResult.Yes)
                {
                    List<string> itemlist = new List<string>();
                    string taskname = in_str.Substring(0, in_str.LastIndexOf("@"));
                    foreach (string item in ComboBox1.Items)
                    {
                        if (item.Split('|')[0].IndexOf(taskname) >= 0)
                        {
                            string str = (int.Parse(item.Split('|')[0].Substring(item.Split('|')[0].LastIndexOf("@") + 1)) - 1).ToString();
                            in_str = taskname + "@" + (int.Parse(str) + 1).ToString();

                            if (weight_info_m.Cancel(taskname, str))
                            {
                                ProcessInfo p = process_info.Get(taskname, str);
                                if (p == null) continue;

                                if (InitCommonVars.g_Line1Setup == "3" && !PlcProcess.MixSendCmd(p, null, "004"))
                                {
                                    Form_popup.ShowDialog("取消PLC生产工艺失败,任务取消失败", POPUP_BUTTONS.OK);
                                    continue;
                                }
                                process_info.Clear(p.process_id);
                                DataAccess.task_info.Clear(taskname, str);
                                DataAccess.task_info_m.Clear(taskname, str);

                                DataAccess.weight_info_m.Clear(taskname, str);
                                log_info.Insert(new LogInfo("任务取消", in_str + "任务取消", InitCommonVars.g_Select_User, InitCommonVars.g_Select_Check_User),
                                                                  true,
                                                                  InitCommonVars.g_OnOffLine == "Online" && InitCommonVars.g_OnOffLineFlag);
                                itemlist.Add(in_str);
                            }
                            else
                            {
                                Form_popup.ShowDialog(string.Format("投料任务{0}取消失败", in_str), POPUP_BUTTONS.OK);
                                continue;
                            }
                        }
                    }
                    foreach (string item in itemlist) ComboBox1.Items.Remove(item);
                    ComboBox1.Text = "";
                    if (ComboBox1.Items.Count > 0)
                    {
                        ComboBox1.SelectedIndex = 0;
                        ComboBox1.Text = ComboBox1.Items[0].ToString();
                    }
                }
                else if (result == DialogResult.No)
                {
                    string taskname = in_str.Substring(0, in_str.LastIndexOf("@"));
                    string str = (int.Parse(in_str.Substring(in_str.LastIndexOf("@") + 1)) - 1).ToString();
                    if (weight_info_m.Cancel(taskname, str))
                    {
                        ProcessInfo p = process_info.Get(taskname, str);
                        if (p == null) return;
                        if (InitCommonVars.g_Line1Setup == "3" && !PlcProcess.MixSendCmd(p, null, "004"))
                        {
                            Form_popup.ShowDialog("取消PLC生产工艺失败,任务取消失败", POPUP_BUTTONS.OK);
                            return;
                        }
                        process_info.Clear(p.process_id);
                        DataAccess.task_info.Clear(taskname, str);
                        DataAccess.task_info_m.Clear(taskname, str);

                        DataAccess.weight_info_m.Clear(taskname, str);
                        
                        log_info.Insert(new LogInfo("任务取消", in_str + "任务取消", InitCommonVars.g_Select_User, InitCommonVars.g_Select_Check_User),
                                                                  true,
                                                                  InitCommonVars.g_OnOffLine == "Online" && InitCommonVars.g_OnOffLineFlag);
                        ComboBox1.Items.Remove(in_str);
                        ComboBox1.Text = "";
                        if (ComboBox1.Items.Count > 0)
                        {
                            ComboBox1.SelectedIndex = 0;
                            ComboBox1.Text = ComboBox1.Items[0].ToString();
                        }
                    }
                    else
                    {
                        Form_popup.ShowDialog(string.Format("投料任务{0}取消失败", in_str), POPUP_BUTTONS.OK);
                    }
                }
            }
        }

        private void ReceiveStart()
        {

            Form Form_tmp = new Form_receive(InitCommonVars.g_TaskId, TextBox7.Text);
            if (Form_tmp.IsDisposed == true)
            {
                ComboBox1.Items.Remove(InitCommonVars.g_TaskId + "@" + (int.Parse(InitCommonVars.g_ProductQry) + 1).ToString());
                ComboBox1.Text = "";
            }
            else
            {
                ComboBox1.Items.Remove(InitCommonVars.g_TaskId + "@" + (int.Parse(InitCommonVars.g_ProductQry) + 1).ToString());
                ComboBox1.Text = "";
                Form_tmp.ShowDialog();
            }
        }

        private void MixStart()
        {
            if (InitCommonVars.g_cur_MixTask == null)
            {
                Form_popup.ShowDialog("获得投料指令单失败,无法投料", POPUP_BUTTONS.OK);
                return;
            }

            InitCommonVars.g_cur_mixtaskdetail = mix_process.GetLocalMixTaskDetails(InitCommonVars.g_cur_MixTask.w01_id_task, InitCommonVars.g_cur_MixTask.w01_var_batch);
            if (InitCommonVars.g_cur_mixtaskdetail == null || InitCommonVars.g_cur_mixtaskdetail.Count == 0)
            {
                Form_popup.ShowDialog("获得投料指令单失败,无法投料", POPUP_BUTTONS.OK);
                return;
            }
            task_info.DownloadByTask_mix(InitCommonVars.g_cur_MixTask.w01_var_task);
            InitCommonVars.g_cur_process_list = mix_process.GetProcessByTask(InitCommonVars.g_cur_MixTask.w01_id_task, InitCommonVars.g_cur_MixTask.w01_var_batch, InitCommonVars.g_cur_MixTask.w01_var_task);

            string formname = MFSConfig.Get("FormMix");
            if (string.IsNullOrEmpty(formname)) formname = typeof(Form_mix).FullName;
            Form_tmp = (Form)Assembly.GetExecutingAssembly().CreateInstance(formname);

            DialogResult result = Form_tmp.ShowDialog();
            Form_tmp.Dispose();

            InitCommonVars.g_cur_MixTask = null;
            InitCommonVars.g_cur_mixtaskdetail = null;
            ComboBox1.Items.Clear();
            Label5.Text = "";
            Label8.Text = "";
            Label9.Text = "";
            TextBox1.Text = "";
            TextBox2.Text = "";
            TextBox3.Text = "";
            TextBox7.Text = "";
        }

        private bool MixTaskSelect(string in_str)
        {
            in_str = in_str.Split('|')[0];

            if (in_str.LastIndexOf("@") < 0)
                return false;
            string work_id, product_qry;

            work_id = in_str.Substring(0, in_str.LastIndexOf("@"));
            product_qry = (int.Parse(in_str.Substring(in_str.LastIndexOf("@") + 1)) - 1).ToString();
            if (InitCommonVars.g_CurrentTaskHead == null || InitCommonVars.g_CurrentTaskHead.Task_Id != work_id)   // 按任务单号选任务时已取
                InitCommonVars.g_CurrentTaskHead = task_info.GetHead(work_id, "", 0);

            InitCommonVars.g_WeightCheckArray = weight_info_m.Load(work_id, product_qry);
            InitCommonVars.g_MixTaskInfoArray = task_info_m.Load(work_id, product_qry);
            InitCommonVars.g_TaskInfoArray = task_info.Load(work_id, product_qry, 1);

            InitCommonVars.g_TaskTotalBatch = 1;
            InitCommonVars.g_TaskSetRate = 1;

            if (InitCommonVars.g_WeightCheckArray.Count > 0)
            {
                InitCommonVars.g_ProductQry = ((WeightInfo)InitCommonVars.g_WeightCheckArray[0]).product_qry;
                InitCommonVars.g_TaskId = ((WeightInfo)InitCommonVars.g_WeightCheckArray[0]).task_id;
                InitCommonVars.g_ProductBatch = ((WeightInfo)InitCommonVars.g_WeightCheckArray[0]).product_batch;
                InitCommonVars.g_ProcessCode = ((WeightInfo)InitCommonVars.g_WeightCheckArray[0]).process_code;
                InitCommonVars.g_ProcessName = ((WeightInfo)InitCommonVars.g_WeightCheckArray[0]).process_name;
            }
            else if (InitCommonVars.g_MixTaskInfoArray.Count > 0)
            {
                InitCommonVars.g_ProductQry = product_qry;
                InitCommonVars.g_TaskId = ((MixTaskInfo)InitCommonVars.g_MixTaskInfoArray[0]).task_id;
                InitCommonVars.g_ProductBatch = ((MixTaskInfo)InitCommonVars.g_MixTaskInfoArray[0]).product_batch;
                InitCommonVars.g_ProcessCode = ((MixTaskInfo)InitCommonVars.g_MixTaskInfoArray[0]).process_code;
                InitCommonVars.g_ProcessName = ((MixTaskInfo)InitCommonVars.g_MixTaskInfoArray[0]).process_name;
            }
            else
            {
                ProcessInfo p = process_info.Get(work_id, product_qry);
                if (p != null)
                {
                    InitCommonVars.g_ProductQry = p.product_count;
                    InitCommonVars.g_TaskId = p.order_id;
                    InitCommonVars.g_ProductBatch = p.product_batch;
                    InitCommonVars.g_ProcessCode = p.product_code;
                    InitCommonVars.g_ProcessName = p.product_name;
                }
            }
            ProcessInfo mp = process_info.Get(work_id, product_qry); if (mp != null) { InitCommonVars.g_ProcessInfo = mp; InitCommonVars.g_ProcessId = mp.process_id; InitCommonVars.g_CurrentMixMode = mp.product_level; }
            Label5.Text = InitCommonVars.g_ProcessName;
            TextBox7.Text = InitCommonVars.g_ProductBatch;

            return true;
        }
        private bool TurnTaskSelectByName(string in_str, string group_str)
        {
            Form_popup.Show(LANG_ID.FORM_POPUP_SEARCHSERVER_CAPTION);
            if (!NetProcess.Test_Network())
            {
                Form_popup.ShowDialog(LANG_ID.FORM_POPUP_NETWORKERROR_CAPTION, POPUP_BUTTONS.OK, null);
                return false;
            }

            DataAccess.weight_info_m.Complete();
            Form_popup.ShowClose();

            TaskHead taskhead = task_info.GetHead(in_str, group_str, 1);

            if (taskhead == null)
            {
                return false;
            }
            if (taskhead.Mix_Batch == "-1")
            {
                Form_popup.Show("该任务已下载或投料完成", 1);
                return false;
            }

            string work_id = taskhead.Task_Id;
            string qry = taskhead.Mix_Batch;

            if (weight_info_m.DownloadTurn(work_id, qry, group_str) < 0 &&
                weight_info_m.DownloadTurn(work_id, qry, group_str) < 0)
            {
                Form_popup.ShowDialog(LangString.Get(LANG_ID.FORM_POPUP_DOWNLOAD_WEIGHTFAIL) + database.ErrorMessage, POPUP_BUTTONS.OK);
                return false;
            }

            InitCommonVars.g_WeightCheckArray = weight_info_m.Load(work_id, qry);
            InitCommonVars.g_MixTaskInfoArray = task_info_m.Load(work_id, qry);

            ProcessInfo process = process_info.Get(taskhead.Task_Id, qry);

            if (process == null)
            {
                process = new ProcessInfo();
                process.process_id = InitCommonVars.GetNewProcessId();
                process.order_id = taskhead.Task_Id;
                process.product_code = taskhead.Formula_Code;
                process.product_name = taskhead.Formula_Name;

                if (taskhead.Product_Batch.Count > int.Parse(qry))
                    process.product_batch = taskhead.Product_Batch[int.Parse(qry)];
                else if (taskhead.Product_Batch.Count > 0)
                    process.product_batch = taskhead.Product_Batch[0];

                process.product_count = qry;
                process.product_rate = "1";
                process.product_level = "1";
                process.aaa_flag = "2";
                process.mgroup = group_str;

                if (!process_info.Insert(process))
                {
                    Form_popup.ShowDialog("创建投料指令单失败,请检查", POPUP_BUTTONS.OK);
                    weight_info_m.Cancel(work_id, qry);
                    return false;
                }
            }

            if (process.product_level != "-1")
            {
                string id_qry = work_id + "@" + (int.Parse(qry) + 1).ToString();
                if (ComboBox1.Items.IndexOf(id_qry) < 0)
                    ComboBox1.Items.Add(id_qry);
                ComboBox1.SelectedItem = id_qry;
            }

            return true;
        }

        private bool TurnTaskSelectBySerial(string in_str)
        {
            Form_popup.Show(LANG_ID.FORM_POPUP_SEARCHSERVER_CAPTION);
            if (!NetProcess.Test_Network())
            {
                Form_popup.ShowDialog(LANG_ID.FORM_POPUP_NETWORKERROR_CAPTION, POPUP_BUTTONS.OK, null);
                return false;
            }

            DataAccess.weight_info_m.Complete();            

            WeightInfo w = null;
            if ((w = weight_info_m.DownloadTurn(in_str)) == null)
                w = weight_info_m.DownloadTurn(in_str);
            Form_popup.ShowClose();
            if (w == null) return false;

            ProcessInfo process = new ProcessInfo();
            process.process_id = InitCommonVars.GetNewProcessId();
            process.order_id = w.task_id;
            process.product_code = w.process_code;
            process.product_name = w.process_name;
            process.product_batch = w.product_batch;
            process.product_count = w.product_qry;
            process.product_rate = "1";
            process.product_level = "1";
            process.aaa_flag = "2";
            process.mgroup = w.MGroup;

            if (!process_info.Insert(process))
            {
                Form_popup.ShowDialog("创建投料指令单失败,请检查", POPUP_BUTTONS.OK);
                weight_info_m.Cancel(process.order_id, process.product_count);
                return false;
            }
            string id_qry = w.task_id + "@" + (int.Parse(w.product_qry) + 1).ToString();
            if (ComboBox1.Items.IndexOf(id_qry) < 0)
                ComboBox1.Items.Add(id_qry);
            ComboBox1.SelectedItem = id_qry;
            MixTaskSelect(id_qry);
            return true;
        }

        private bool MixTaskSelectByName(string in_str, string group_str)
        {
            Form_popup.Show(LANG_ID.FORM_POPUP_SEARCHSERVER_CAPTION);
            if (!NetProcess.Test_Network())
            {
                Form_popup.ShowDialog(LANG_ID.FORM_POPUP_NETWORKERROR_CAPTION, POPUP_BUTTONS.OK, null);
                return false;
            }

            //本地存在未完成的投料任务时判断
            DataAccess.weight_info_m.Complete();

            if (InitCommonVars.g_Line1Setup == "3" && ComboBox1.Items.Count >= 5 || ComboBox1.Items.Count >= 100)
            {
                Form_popup.ShowDialog("任务挂起过多,无法新建", POPUP_BUTTONS.OK);
                return false;
            }
            Form_popup.ShowClose();

            if (!string.IsNullOrEmpty(InitCommonVars.g_BarcodeSplit) && !(in_str.IndexOf(InitCommonVars.g_BarcodeSplit) < 0))
                in_str = InitCommonVars.GetMaterialSerialFromBarcode(in_str);

            TaskHead taskhead = task_info.GetHead(in_str, group_str, 0);

            if (taskhead == null)
            {
                return false;
            }
            if (taskhead.Mix_Batch == "-1")
            {
                Form_popup.Show("该任务已下载或投料完成", 1);
                return false;
            }
            InitCommonVars.g_CurrentTaskHead = taskhead;

            string work_id = taskhead.Task_Id;
            string qry = taskhead.Mix_Batch;

            if (weight_info_m.Download(work_id, qry, group_str, 1) < 0 &&
                weight_info_m.Download(work_id, qry, group_str, 1) < 0)
            {
                Form_popup.ShowDialog(LangString.Get(LANG_ID.FORM_POPUP_DOWNLOAD_WEIGHTFAIL) + database.ErrorMessage, POPUP_BUTTONS.OK);
                return false;
            }

            if (task_info_m.Download(work_id, qry) < 0 &&
                task_info_m.Download(work_id, qry) < 0)
            {
                Form_popup.ShowDialog(LangString.Get(LANG_ID.FORM_POPUP_DOWNLOAD_MIXFAIL) + database.ErrorMessage, POPUP_BUTTONS.OK);
                weight_info_m.Cancel(work_id, qry);
                return false;
            }

            if (task_info.DownloadByTask(work_id, qry) < 0 &&
                task_info.DownloadByTask(work_id, qry) < 0)
            {
                Form_popup.ShowDialog(LangString.Get(LANG_ID.FORM_POPUP_DOWNLOAD_TASKFAIL) + database.ErrorMessage, POPUP_BUTTONS.OK);
                weight_info_m.Cancel(work_id, qry);
                return false;
            }

            InitCommonVars.g_WeightCheckArray = weight_info_m.Load(work_id, qry);
            InitCommonVars.g_MixTaskInfoArray = task_info_m.Load(work_id, qry);
            InitCommonVars.g_TaskInfoArray = task_info.Load(work_id, qry, 1);

            ProcessInfo process = process_info.Get(taskhead.Task_Id, qry);

            if (process == null)
            {
                process = new ProcessInfo();
                process.process_id = InitCommonVars.GetNewProcessId();
                process.order_id = taskhead.Task_Id;
                process.product_code = taskhead.Formula_Code;
                process.product_name = taskhead.Formula_Name;

                if (taskhead.Product_Batch.Count > int.Parse(qry))
                    process.product_batch = taskhead.Product_Batch[int.Parse(qry)];
                else if (taskhead.Product_Batch.Count > 0)
                    process.product_batch = taskhead.Product_Batch[0];

                process.product_count = qry;
                process.product_rate = "1";
                if (InitCommonVars.g_WeightMatchFirst == "1")
                    process.product_level = "2";
                else if (InitCommonVars.g_CompleteMatch == "0" || InitCommonVars.g_CompleteMatch == "2" || taskhead.HasFormula == "0")
                    process.product_level = "1";
                else process.product_level = "0";
                process.aaa_flag = "2";
                process.mgroup = group_str;

                if (InitCommonVars.g_Line1Setup == "3" && !PlcProcess.MixSendCmd(process,
                                        InitCommonVars.g_MixTaskInfoArray, InitCommonVars.g_TaskInfoArray))
                {
                    Form_popup.ShowDialog("生产工艺下发PLC失败,请检查...", POPUP_BUTTONS.OK);
                    weight_info_m.Cancel(work_id, qry);
                    return false;
                }
                if (!process_info.Insert(process))
                {
                    Form_popup.ShowDialog("创建投料指令单失败,请检查", POPUP_BUTTONS.OK);
                    weight_info_m.Cancel(work_id, qry);
                    return false;
                }
            }

            string id_qry;
            if (process.product_level != "-1")
            {
                id_qry = work_id + "@" + (int.Parse(qry) + 1).ToString();
                if (ComboBox1.Items.IndexOf(id_qry) < 0)
                    ComboBox1.Items.Add(id_qry);
                ComboBox1.SelectedItem = id_qry;
            }

            return true;
        }

        private bool MixTaskSelectBySerial(string in_str)
        {
            WeightInfo w = weight_info_m.Get(in_str);

            if (w != null)
            {
                ProcessInfo p = process_info.Get(w.task_id, w.product_qry);
                if (p == null)
                {
                    weight_info_m.Clear(w.task_id, w.product_qry);
                    w = null;
                }
            }

            if (w == null)
            {
                Form_popup.Show(LANG_ID.FORM_POPUP_SEARCHSERVER_CAPTION);
                if (!NetProcess.Test_Network())
                {
                    Form_popup.ShowDialog(LANG_ID.FORM_POPUP_NETWORKERROR_CAPTION, POPUP_BUTTONS.OK, null);
                    return false;
                }

                //本地存在未完成的投料任务时判断
                DataAccess.weight_info_m.Complete();

                if (InitCommonVars.g_Line1Setup == "3" && ComboBox1.Items.Count >= 5 || ComboBox1.Items.Count >= 100)
                {
                    Form_popup.ShowDialog("任务挂起过多,无法新建", POPUP_BUTTONS.OK);
                    return false;
                }

                if ((w = weight_info_m.Download(in_str)) == null)
                    w = weight_info_m.Download(in_str);

                Form_popup.ShowClose();
                if (w == null) return false;
                if (w.status == "0")
                {
                    if (InitCommonVars.g_CompleteMatch == "1")
                    {
                        Form_popup.ShowDialog(LANG_ID.FORM_POPUP_SEARCHUNFORMULA_CAPTION, POPUP_BUTTONS.OK, null);
                        return false;
                    }
                    else if (Form_popup.ShowDialog("该任务单未配料完毕,是否进行投料?", POPUP_BUTTONS.OKCancel) != DialogResult.Yes) return false;
                }
                else if (w.status == "2")
                {
                    Form_popup.ShowDialog(LANG_ID.FORM_POPUP_SEARCHMIXED_CAPTION, POPUP_BUTTONS.OK, null);
                    return false;
                }
                else if (w.status == "3")
                {
                    Form_popup.ShowDialog(LANG_ID.FORM_POPUP_SEARCHDOWNLOAD_CAPTION, POPUP_BUTTONS.OK, null);
                    return false;
                }
                else if (w.status == "4")
                {
                    Form_popup.Show(LANG_ID.FORM_POPUP_MIXMATCH_START, 1);
                }

                ProcessInfo process = new ProcessInfo();
                process.process_id = InitCommonVars.GetNewProcessId();
                process.order_id = w.task_id;
                process.product_code = w.process_code;
                process.product_name = w.process_name;
                process.product_batch = w.product_batch;
                process.product_count = w.product_qry;
                process.product_rate = "1";
                if (InitCommonVars.g_WeightMatchFirst == "1")
                    process.product_level = "2";
                else if (InitCommonVars.g_CompleteMatch == "0" || InitCommonVars.g_CompleteMatch == "2")
                    process.product_level = "1";
                else process.product_level = "0";
                process.aaa_flag = "2";
                process.mgroup = w.MGroup;
                if (DataAccess.task_info_m.Download(w.task_id, w.product_qry) < 0 &&
                    DataAccess.task_info_m.Download(w.task_id, w.product_qry) < 0)
                {
                    Form_popup.ShowDialog(LANG_ID.FORM_POPUP_DOWNLOAD_MIXFAIL, POPUP_BUTTONS.OK, null);
                    return false;
                }

                if (InitCommonVars.g_Line1Setup == "3")
                {
                    InitCommonVars.g_MixTaskInfoArray = task_info_m.Load(process.order_id, process.product_count);
                    InitCommonVars.g_TaskInfoArray = task_info.Load(process.order_id, process.product_count, 1);
                    if (!PlcProcess.MixSendCmd(process, InitCommonVars.g_MixTaskInfoArray, InitCommonVars.g_TaskInfoArray))
                    {
                        Form_popup.ShowDialog("生产工艺下发PLC失败,请检查...", POPUP_BUTTONS.OK);
                        weight_info_m.Cancel(process.order_id, process.product_count);
                        return false;
                    }
                }
                if (!process_info.Insert(process))
                {
                    Form_popup.ShowDialog("创建投料指令单失败,请检查", POPUP_BUTTONS.OK);
                    weight_info_m.Cancel(process.order_id, process.product_count);
                    return false;
                }
            }

            string id_qry = w.task_id + "@" + (int.Parse(w.product_qry) + 1).ToString();
            if (ComboBox1.Items.IndexOf(id_qry) < 0)
                ComboBox1.Items.Add(id_qry);

            ComboBox1.SelectedItem = id_qry;
            MixTaskSelect(id_qry);
            return true;
        }

        /// <summary>
        /// 获取投料任务编号
        /// </summary>
        /// <param name="in_str"></param>
        /// <returns></returns>
        private string GetMixTaskName(string in_str)
        {
            if (in_str.LastIndexOf("@") < 0)
                return in_str;
            return in_str.Substring(0, in_str.LastIndexOf("@"));
        }

        /// <summary>
        /// 获取投料任务批数
        /// </summary>
        /// <param name="in_str"></param>
        /// <returns></returns>
        private string GetMixTaskQry(string in_str)
        {
            if (in_str.LastIndexOf("@") < 0)
                return in_str;
            return (int.Parse(in_str.Substring(in_str.LastIndexOf("@") + 1)) - 1).ToString();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.softKeyControl1 = new SoftKeyControl();
            this.panel1 = new System.Windows.Forms.Panel();
            this.Label9 = new System.Windows.Forms.Label();
            this.Label8 = new System.Windows.Forms.Label();
            this.TextBox3 = new System.Windows.Forms.TextBox();
            this.TextBox7 = new System.Windows.Forms.TextBox();
            this.Label7 = new System.Windows.Forms.Label();
            this.Label6 = new System.Windows.Forms.Label();
            this.TextBox2 = new System.Windows.Forms.TextBox();
            this.Label3 = new System.Windows.Forms.Label();
            this.Label5 = new System.Windows.Forms.Label();
            this.Label4 = new System.Windows.Forms.Label();
            this.TextBox1 = new System.Windows.Forms.TextBox();
            this.Label2 = new System.Windows.Forms.Label();
            this.ComboBox1 = new System.Windows.Forms.ComboBox();
            this.Label1 = new System.Windows.Forms.Label();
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
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(9, 95, 168);
            this.panel1.Controls.Add(this.Label9);
            this.panel1.Controls.Add(this.Label8);
            this.panel1.Controls.Add(this.TextBox3);
            this.panel1.Controls.Add(this.TextBox7);
            this.panel1.Controls.Add(this.Label7);
            this.panel1.Controls.Add(this.Label6);
            this.panel1.Controls.Add(this.TextBox2);
            this.panel1.Controls.Add(this.Label3);
            this.panel1.Controls.Add(this.Label5);
            this.panel1.Controls.Add(this.Label4);
            this.panel1.Controls.Add(this.TextBox1);
            this.panel1.Controls.Add(this.Label2);
            this.panel1.Controls.Add(this.ComboBox1);
            this.panel1.Controls.Add(this.Label1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1024, 512);
            this.panel1.TabIndex = 10;
            this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_paint);
            // 
            // Label9
            // 
            this.Label9.BackColor = System.Drawing.Color.Transparent;
            this.Label9.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Label9.ForeColor = System.Drawing.Color.White;
            this.Label9.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.Label9.Location = new System.Drawing.Point(320, 167);
            this.Label9.Name = "Label9";
            this.Label9.Size = new System.Drawing.Size(520, 42);
            this.Label9.TabIndex = 27;
            this.Label9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.Label9.Visible = false;
            // 
            // Label8
            // 
            this.Label8.BackColor = System.Drawing.Color.Transparent;
            this.Label8.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Label8.ForeColor = System.Drawing.Color.White;
            this.Label8.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.Label8.Location = new System.Drawing.Point(320, 127);
            this.Label8.Name = "Label8";
            this.Label8.Size = new System.Drawing.Size(520, 42);
            this.Label8.TabIndex = 26;
            this.Label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.Label8.Visible = false;
            // 
            // TextBox3
            // 
            this.TextBox3.BackColor = System.Drawing.SystemColors.Window;
            this.TextBox3.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.TextBox3.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.TextBox3.Location = new System.Drawing.Point(320, 31);
            this.TextBox3.Name = "TextBox3";
            this.TextBox3.Size = new System.Drawing.Size(520, 23);
            this.TextBox3.TabIndex = 25;
            this.TextBox3.Visible = false;
            this.TextBox3.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Form_main_KeyUp);
            // 
            // TextBox7
            // 
            this.TextBox7.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.TextBox7.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.TextBox7.Location = new System.Drawing.Point(320, 170);
            this.TextBox7.Name = "TextBox7";
            this.TextBox7.ReadOnly = true;
            this.TextBox7.Size = new System.Drawing.Size(520, 23);
            this.TextBox7.TabIndex = 23;
            // 
            // Label7
            // 
            this.Label7.BackColor = System.Drawing.Color.Transparent;
            this.Label7.Font = new System.Drawing.Font("宋体", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Label7.ForeColor = System.Drawing.Color.White;
            this.Label7.Location = new System.Drawing.Point(130, 170);
            this.Label7.Name = "Label7";
            this.Label7.Size = new System.Drawing.Size(180, 27);
            this.Label7.TabIndex = 22;
            this.Label7.Text = "产品批号:";
            this.Label7.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Label6
            // 
            this.Label6.AutoSize = true;
            this.Label6.BackColor = System.Drawing.Color.Transparent;
            this.Label6.Font = new System.Drawing.Font("宋体", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Label6.ForeColor = System.Drawing.Color.White;
            this.Label6.Location = new System.Drawing.Point(155, 362);
            this.Label6.Name = "Label6";
            this.Label6.Size = new System.Drawing.Size(82, 24);
            this.Label6.TabIndex = 21;
            this.Label6.Text = "label6";
            // 
            // TextBox2
            // 
            this.TextBox2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.TextBox2.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.TextBox2.Location = new System.Drawing.Point(687, 125);
            this.TextBox2.Name = "TextBox2";
            this.TextBox2.Size = new System.Drawing.Size(150, 23);
            this.TextBox2.TabIndex = 20;
            this.TextBox2.Visible = false;
            this.TextBox2.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Form_main_KeyUp);
            // 
            // Label3
            // 
            this.Label3.BackColor = System.Drawing.Color.Transparent;
            this.Label3.Font = new System.Drawing.Font("宋体", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Label3.ForeColor = System.Drawing.Color.White;
            this.Label3.Location = new System.Drawing.Point(501, 125);
            this.Label3.Name = "Label3";
            this.Label3.Size = new System.Drawing.Size(180, 27);
            this.Label3.TabIndex = 19;
            this.Label3.Text = "配置比率:";
            this.Label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.Label3.Visible = false;
            // 
            // Label5
            // 
            this.Label5.BackColor = System.Drawing.Color.Transparent;
            this.Label5.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Label5.ForeColor = System.Drawing.Color.White;
            this.Label5.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.Label5.Location = new System.Drawing.Point(320, 80);
            this.Label5.Name = "Label5";
            this.Label5.Size = new System.Drawing.Size(520, 42);
            this.Label5.TabIndex = 18;
            this.Label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Label4
            // 
            this.Label4.BackColor = System.Drawing.Color.Transparent;
            this.Label4.Font = new System.Drawing.Font("宋体", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Label4.ForeColor = System.Drawing.Color.White;
            this.Label4.Location = new System.Drawing.Point(130, 80);
            this.Label4.Name = "Label4";
            this.Label4.Size = new System.Drawing.Size(180, 27);
            this.Label4.TabIndex = 17;
            this.Label4.Text = "配方名称:";
            this.Label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // TextBox1
            // 
            this.TextBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.TextBox1.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.TextBox1.Location = new System.Drawing.Point(320, 125);
            this.TextBox1.Name = "TextBox1";
            this.TextBox1.Size = new System.Drawing.Size(150, 23);
            this.TextBox1.TabIndex = 16;
            this.TextBox1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Form_main_KeyUp);
            // 
            // Label2
            // 
            this.Label2.BackColor = System.Drawing.Color.Transparent;
            this.Label2.Font = new System.Drawing.Font("宋体", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Label2.ForeColor = System.Drawing.Color.White;
            this.Label2.Location = new System.Drawing.Point(130, 130);
            this.Label2.Name = "Label2";
            this.Label2.Size = new System.Drawing.Size(180, 27);
            this.Label2.TabIndex = 15;
            this.Label2.Text = "配制批数:";
            this.Label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ComboBox1
            // 
            this.ComboBox1.BackColor = System.Drawing.Color.White;
            this.ComboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComboBox1.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.ComboBox1.ForeColor = System.Drawing.Color.FromArgb(49, 56, 64);
            this.ComboBox1.FormattingEnabled = true;
            this.ComboBox1.Location = new System.Drawing.Point(320, 35);
            this.ComboBox1.Name = "ComboBox1";
            this.ComboBox1.Size = new System.Drawing.Size(520, 28);
            this.ComboBox1.TabIndex = 14;
            this.ComboBox1.SelectedIndexChanged += new System.EventHandler(this.ComboBox_SelectedIndexChanged);
            this.ComboBox1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Form_main_KeyUp);
            // 
            // Label1
            // 
            this.Label1.BackColor = System.Drawing.Color.Transparent;
            this.Label1.Font = new System.Drawing.Font("宋体", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Label1.ForeColor = System.Drawing.Color.White;
            this.Label1.Location = new System.Drawing.Point(130, 35);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(180, 27);
            this.Label1.TabIndex = 13;
            this.Label1.Text = "任务单号:";
            this.Label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Form_main_v_test
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(1024, 512);
            this.ControlBox = false;
            this.Controls.Add(this.softKeyControl1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Location = new System.Drawing.Point(0, 256);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form_main";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Form_main";
            this.Activated += new System.EventHandler(this.Form_main_Activated);
            this.Load += new System.EventHandler(this.Form_main_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Form_main_Paint);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Form_main_KeyUp);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

    }
}
