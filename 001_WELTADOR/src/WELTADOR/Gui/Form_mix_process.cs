/*
 * A WinForms screen walks an operator through the feeding steps of one task bill and batch,
 * working from the process rows held in InitCommonVars.g_cur_process_list. The current step is
 * always the count of distinct finished lines plus one, and ShowCurrentProcess recomputes it from
 * the global list after every change. Pressing Enter in the scan box runs checkSerial, which
 * checks a barcode against the task, batch and feeding order, then stores the matching rows in
 * list_cur and the expected weight in weigh_weight. F9 reads those: the first weighing is saved,
 * and the second is compared with the expected weight within a percentage band before the row is
 * marked done. F3 reloads the rows from the data layer and closes the form once every step is
 * finished.
 */
#region 引用
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using MtControls;
using System.Threading;
using DataAccess;
using InitGlobalVars;
using System.Configuration;
using WELTADOR.Server;
#endregion 

namespace WELTADOR.Gui
{    
    /// <summary>
    /// Scale commands, fonts, auto-lock, the warning LED and the active scale number are all
    /// inherited from GuiBaseForm and used here without qualification.
    /// </summary>
    public class Form_mix_process : GuiBaseForm
    {
        /// <summary>
        /// 当前传入信息
        /// </summary>
        #region fields
        private String import_bill_no;//导入的任务单
        /// <summary>
        /// Set together with import_bill_no in the constructor and never changed, so every reload
        /// through GetProcessByTaskNo asks for the same bill and batch.
        /// </summary>
        private String import_batch;//导入的批次
        /// <summary>
        /// Kept as a string because it is compared directly with pr012_int_line. When two distinct
        /// lines are finished, it holds "3".
        /// </summary>
        private String cur_steps;//当前投料工艺步骤
        /// <summary>
        /// Number of distinct pr012_int_line values that have at least one row with pr012_flag_mix
        /// equal to "Y".
        /// </summary>
        private int finished_steps;
        private int total_steps;//总步骤数目
        /// <summary>
        /// Unfinished custom rows (pr012_flag_custom "1") in the current step. F4 opens
        /// Form_process only when this is non-zero.
        /// </summary>
        private int customcount;//当前步骤未完成的自定义工艺
        /// <summary>
        /// Unfinished "投料" rows in the current step. This gates the Enter key scan and decides
        /// whether the scan box, the picture and Label4 are shown.
        /// </summary>
        private int mixcount;//当前步骤未完成的投料条目
        /// <summary>
        /// Barcode of the last accepted scan. F9 refuses to weigh while it is empty, and it is
        /// cleared after every weighing outcome so the next weighing needs a fresh scan.
        /// </summary>
        private String cur_serial;//当前条码
        /// <summary>
        /// Rows of the current step whose pr012_var_temp is not "Y". When a weighing or skip brings
        /// this to zero, the row is updated again with both flags set to "Y".
        /// </summary>
        private int no_mix_all;//当前步骤是否有未完成投料的工艺（不需要扫码的都包含）
        /// <summary>
        /// Expected weight of the scanned material in kg, stored as text. checkSerial converts
        /// grams to kg and stores "0" when the source value is not numeric.
        /// </summary>
        private String weigh_weight;//条码对应重量
        #endregion
        #region BaseForm properties
        /// <summary>
        /// Reused for both the Form_process dialog (F4) and the Form_select confirmation (F14).
        /// </summary>
        protected Form Form_tmp = null;
        protected InitGlobalVars.MixProcess g_MixProcess = null;
        #endregion;
        private SoftKeyControl softKeyControl1;
        /// <summary>
        /// Re-entry guard for Timer1_Tick, read and written only through Interlocked.Exchange.
        /// </summary>
        private int enter_timer_flag = 0;        

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox TextBox1;
        private System.Windows.Forms.Label Label8;
        private System.Windows.Forms.Label Label6;
        private System.Windows.Forms.Label Label3;
        private System.Windows.Forms.Label Label2;
        private System.Windows.Forms.Label Label1;
        /// <summary>
        /// Created on the first Load with a 100 ms interval. It is disabled on closing and before
        /// every Close call.
        /// </summary>
        private System.Windows.Forms.Timer Timer1 = null;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label Label4;

        private System.Windows.Forms.Button bt_scale;
        private string MixNetWeight= "0";
        //物料设定的需要去的皮重
        private string MixTareWeight = "0";
        //当前秤台称量的第一次称量的物料的条码
        private string MixWeightSerial = "";
        //物料是否禁止称量(不能开始称量,不能获取重量)
        bool MixWeightDisable = false;
        bool WaitPLCAck = false;
        int WaitPLCAckTimer = 0;
        int SubpackageTotal = 0;
        int SubpackageIndex = 0;

        /// <summary>
        /// Points at the shared global list and is reassigned on each ShowCurrentProcess, so
        /// changes to g_cur_process_list take effect only after that refresh.
        /// </summary>
        private List<MixProces> total_process = null;
        /// <summary>
        /// First row of the current step whose pr012_var_temp is not "Y". It is null when no such
        /// row exists.
        /// </summary>
        private MixProces cur_process = null;

        /// <summary>
        /// The last non-null cur_process. F2 and F3 take the task id and batch for their timestamp
        /// uploads from this field.
        /// </summary>
        private MixProces record_process = null;
        private MixProces next_process = null;

        /// <summary>
        /// Rows of the current step for the scanned material, or null when no scan is accepted. F9,
        /// F13 and F14 all act on element 0.
        /// </summary>
        private List<MixProces> list_cur = null;
        private List<MixTaskDetail> cur_task_detail = null;
        private MixTaskDetail cur_detail = null;
        /// <summary>
        /// Set to true when the scanned record's task id starts with "S", in which case it was
        /// matched through Ori_bill.
        /// </summary>
        private bool flag_append = false;
        private decimal appendFirstWeight=0;
        public string appendFirstUnit="kg";
        private decimal appendSecondWeight=0;
        public string appendSecondUnit="kg";
        private int index_process = 0;
        private String cur_process_type = "";
        /// <summary>
        /// A single CheckInfo that is reused across scans. checkSerial fills its identity fields,
        /// and F9 or F14 set the weight just before uploading it.
        /// </summary>
        private CheckInfo info = new CheckInfo();
        //测试用
        String testScale = ConfigurationManager.AppSettings["testScale"];

        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label label5;
        /// <summary>
        /// 当前传入信息结束
        /// </summary>
        #region construct function
        public Form_mix_process(String bill_no, String batch)
        {
            // The designer controls must exist before InitializeControls and ShowCurrentSoftKey
            // touch them.
            InitializeComponent();
            InitializeControls();
            ShowCurrentSoftKey();
            import_bill_no = bill_no;
            import_batch = batch;            
            // AutoLockTime keeps its inherited value unless the configured text is numeric.
            if (InitCommonVars.IsNumber(InitCommonVars.g_AutoLockTime))
                AutoLockTime = int.Parse(InitCommonVars.g_AutoLockTime);
        }
        #endregion
        /// <summary>
        /// Replaces the designer's fonts and colors with the base form's fontRegular18 and light
        /// gray or white text.
        /// </summary>
        private void InitializeControls()
        {
            this.Label1.Font = this.fontRegular18;
            this.Label2.Font = this.fontRegular18;
            this.Label3.Font = this.fontRegular18;
            this.label5.Font = this.fontRegular18;

            this.Label1.ForeColor = System.Drawing.Color.LightGray;
            this.Label2.ForeColor = System.Drawing.Color.LightGray;
            this.Label3.ForeColor = System.Drawing.Color.LightGray;
            this.label5.ForeColor = System.Drawing.Color.LightGray;

            this.Label4.Font = this.fontRegular18;
            this.Label4.ForeColor = System.Drawing.Color.LightGray;
            this.TextBox1.Font = this.fontRegular18;
            this.Label8.Font = this.fontRegular18;
            this.Label8.ForeColor = System.Drawing.Color.White;
            this.Label6.ForeColor = System.Drawing.Color.LightGray;
            this.Label6.Font = this.fontRegular18;
            this.Label6.TextAlign = ContentAlignment.TopLeft;

            this.bt_scale.Visible = this.testScale == "Y";
        }
        #region event handler
        /// <summary>
        /// Initial load. It takes the shared process list, works out the step state, then starts
        /// the polling timer.
        /// </summary>
        protected virtual void Form_mix_process_Load(object sender, EventArgs e)
        {            
            total_process = InitCommonVars.g_cur_process_list;
            // Counts distinct line numbers. For rows on lines "1", "1" and "2", total_steps is 2.
            total_steps = total_process.Select(m => m.pr012_int_line).Distinct().Count();
            finished_steps = total_process.Where(m => m.pr012_flag_mix == "Y").Select(m => m.pr012_int_line).Distinct().Count();
            // The next step after the finished ones. With finished_steps = 1, cur_steps becomes
            // "2".
            cur_steps = (int.Parse(finished_steps.ToString()) + int.Parse("1")).ToString();
            customcount = total_process.Where(m => m.pr012_int_line == cur_steps && m.pr012_flag_custom == "1" && m.pr012_flag_custom_comp != "Y").Count();
            mixcount = total_process.Where(m => m.pr012_int_line == cur_steps && m.pr012_flag_type == "投料" && m.pr012_flag_mix_comp != "Y").Count();
            no_mix_all = total_process.Where(m => m.pr012_int_line == cur_steps && m.pr012_var_temp != "Y").Count();
            cur_process = total_process.Where(m => m.pr012_int_line == cur_steps && m.pr012_var_temp != "Y").FirstOrDefault();
            if (cur_process != null)
            {
                record_process = cur_process;
            }
            // Recomputes the same state from the global list and fills in the labels.
            ShowCurrentProcess();
            #region  定时器轮询
            
            // The timer is created only once, so reloading the form does not attach a second Tick
            // handler.
            if (Timer1 == null)
            {
                Timer1 = new System.Windows.Forms.Timer();
                Timer1.Interval = 100;
                Timer1.Tick += new System.EventHandler(Timer1_Tick);
            }

            Timer1.Enabled = true;;
            #endregion
        }

        /// <summary>
        /// Stops polling and turns the warning LED off whenever the form closes.
        /// </summary>
        protected virtual void Form_mix_process_Closing(object sender, CancelEventArgs e)
        {            
            if (Timer1 != null)
                Timer1.Enabled = false;

            this.ShowWarningLed(WARNLED.LED_NONE);
        }

        private void panel1_paint(object sender, PaintEventArgs e)
        {
            Graphics graphicsObj = e.Graphics;
            // Fills a fixed 1024 by 512 rectangle with a diagonal gradient from dark blue to light
            // blue.
            LinearGradientBrush bg = new LinearGradientBrush(new System.Drawing.Rectangle(0, 0, 1024, 512), 
                Color.FromArgb(5, 46, 112), Color.FromArgb(51, 153, 204), LinearGradientMode.ForwardDiagonal);
            graphicsObj.FillRectangle(bg, new System.Drawing.Rectangle(0, 0, 1024, 512));
        }
                
        /// <summary>
        /// Receives keys from the form, from TextBox1 and from the soft keys (through SoftkeyMap).
        /// The base handler runs first for every key.
        /// </summary>
        protected virtual void Form_mix_process_KeyUp(object sender, KeyEventArgs e)
        {
            GuiBaseForm_KeyUp(sender, e);
            switch (e.KeyCode)
            {
                case Keys.Escape:
                case Keys.F1:
                    // Ctrl+Esc or Ctrl+F1 is ignored here; otherwise the form closes only after
                    // the popup returns Yes.
                    if (e.Control != true)
                    {
                        if (DialogResult.Yes == Form_popup.ShowDialog(LANG_ID.FORM_POPUP_SAVEEXIT_CAPTION, POPUP_BUTTONS.OKCancel, null))
                        {
                            if (Timer1.Enabled)
                                Timer1.Enabled = false;
                            Close();
                        }
                    }
                    break;
                case Keys.F2:
                    // Uploads a "step start" timestamp for the current step, tagged with
                    // record_process's task and batch and with cur_steps as the source.
                    c02 c02ins_start = new c02();
                    c02ins_start.c02_var_task = record_process.id_task;
                    c02ins_start.c02_var_product_batch = record_process.var_batch;
                    c02ins_start.c02_var_order = "步骤开始时间";
                    c02ins_start.c02_var_value = System.DateTime.Now.ToString();
                    c02ins_start.c02_id_source = cur_steps;
                    if (check_info.UploadC02(c02ins_start) == AccessResult.SUCCESS)
                    {
                        Form_popup.ShowDialog("当前步骤开始", POPUP_BUTTONS.OK);
                    }
                    break;
                case Keys.F3:
                    // Uploads a "step end" timestamp. The reload and completion check below run
                    // whether or not the upload succeeds.
                    c02 c02ins_end = new c02();
                    c02ins_end.c02_var_task = record_process.id_task;
                    c02ins_end.c02_var_product_batch = record_process.var_batch;
                    c02ins_end.c02_var_order = "步骤结束时间";
                    c02ins_end.c02_var_value = System.DateTime.Now.ToString(); 
                    c02ins_end.c02_id_source = cur_steps;
                    if (check_info.UploadC02(c02ins_end) == AccessResult.SUCCESS)
                    {
                        Form_popup.ShowDialog("当前步骤结束", POPUP_BUTTONS.OK);
                    }

                    // Fetches fresh rows from the data layer so the step count reflects flags
                    // written elsewhere.
                    InitCommonVars.g_cur_process_list = mix_process.GetProcessByTaskNo(import_bill_no, import_batch, import_bill_no);
                    total_process = InitCommonVars.g_cur_process_list;
                    total_steps = total_process.Select(m => m.pr012_int_line).Distinct().Count();
                    finished_steps = total_process.Where(m => m.pr012_flag_mix == "Y").Select(m => m.pr012_int_line).Distinct().Count();
                    cur_steps = (int.Parse(finished_steps.ToString()) + int.Parse("1")).ToString();
                    customcount = total_process.Where(m => m.pr012_int_line == cur_steps && m.pr012_flag_custom == "1" && m.pr012_flag_custom_comp != "Y").Count();
                    mixcount = total_process.Where(m => m.pr012_int_line == cur_steps && m.pr012_flag_type == "投料" && m.pr012_flag_mix_comp != "Y").Count();
                    no_mix_all = total_process.Where(m => m.pr012_int_line == cur_steps && m.pr012_var_temp != "Y").Count();
                    cur_process = total_process.Where(m => m.pr012_int_line == cur_steps && m.pr012_var_temp != "Y").FirstOrDefault();
                    if (cur_process != null)
                    {
                        record_process = cur_process;
                    }
                    // The batch is done when every distinct line has a finished row, for example 3
                    // of 3. Its process data is cleared and the batch is marked finished before
                    // the form closes.
                    if (finished_steps == total_steps)
                    {
                        mix_process.clear_process_by_batch(import_bill_no, import_batch);
                        mix_process.process_batch_finish(import_bill_no, import_batch);
                        Form_popup.ShowDialog("当前投料任务单已完成", POPUP_BUTTONS.OK);
                        if (Timer1.Enabled)
                            Timer1.Enabled = false;
                        Close();
                    }
                    else
                        ShowCurrentProcess();
                    break;
                case Keys.F4:
                    // 打开当前工艺
                    if (customcount == 0)
                    {
                        Form_popup.ShowDialog("当前步骤无未完成的自定义工艺", POPUP_BUTTONS.OK);
                    }
                    else
                    {
                        Form_tmp = new Form_process(cur_steps);
                        Form_tmp.ShowDialog();
                    }
                    break;
                case Keys.F5:
                    // F5, F7 and F8 send clear-tare, zero and push-button tare to the active
                    // scale. F6 switches to the next scale.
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
                    // 开始称量
                    String[] scaleinfo = GetScaleDisplayGNTUTSinfo();
                    InitGlobalVars.InitCommonVars.g_InfactTare = scaleinfo[2];
                    InitGlobalVars.InitCommonVars.g_InfactNet = scaleinfo[1];
                    // A weighing needs an accepted scan first, because list_cur and weigh_weight
                    // come from checkSerial.
                    if (String.IsNullOrEmpty(cur_serial))
                    {
                        Form_popup.ShowDialog("未扫码获取物料信息，不能称量", POPUP_BUTTONS.OK);                       
                    }
                    else if (double.Parse(InitGlobalVars.InitCommonVars.g_InfactNet) <= 0)
                    {
                        Form_popup.ShowDialog("称量重量小于等于0", POPUP_BUTTONS.OK);  
                    }
                    else
                    {
                        // 第一次称量  
                        if (list_cur[0].pr012_var_min_dura == "" || list_cur[0].pr012_var_min_dura == null)
                        {
                            list_cur[0].pr012_var_min_dura = GetScaleDisplayNet();
                            list_cur[0].pr012_var_min_temp = GetScaleDisplayUint();
                            int return_1 = mix_process.updateFirstWeight(list_cur[0], cur_steps, list_cur[0].pr012_var_min_dura, list_cur[0].pr012_var_min_temp);
                            if (return_1 == 1)
                            {
                                Form_popup.ShowDialog("第一次称量完毕", POPUP_BUTTONS.OK);                                
                                // Reloading the global list lets ShowCurrentProcess and later
                                // scans see the saved first weight.
                                InitCommonVars.g_cur_process_list = mix_process.GetProcessByTaskNo(import_bill_no, import_batch, import_bill_no);
                                ShowCurrentProcess();
                                // Clearing the serial means the same barcode must be scanned again
                                // before the second weighing.
                                this.cur_serial = "";
                                this.weigh_weight = "0";
                                label5.Text = "";
                                break;
                            }
                            else if (return_1 == 0)
                            {
                                Form_popup.ShowDialog("第一次称量失败,请重新称量", POPUP_BUTTONS.OK);
                                ShowCurrentProcess();
                                this.cur_serial = "";
                                this.weigh_weight = "0";
                                label5.Text = "";
                            }
                            else
                            {
                            }
                            
                        }
                        //第二次称量
                        else
                        {
                            // Second weighing. The net weight and unit go into the max fields, and
                            // a failure (return value 0) resets the scan and stops here.
                            list_cur[0].pr012_var_max_dura = GetScaleDisplayNet();
                            list_cur[0].pr012_var_max_temp = GetScaleDisplayUint();
                            int return_2 = mix_process.updateSecondWeight(list_cur[0], cur_steps, list_cur[0].pr012_var_max_dura, list_cur[0].pr012_var_max_temp);
                            if (return_2 == 1)
                            {
                                Form_popup.ShowDialog("第二次称量完毕", POPUP_BUTTONS.OK);                               
                            }
                            // For results other than 1 and 0, the code still goes on to the
                            // deviation check.
                            if (return_2 == 0)
                            {
                                Form_popup.ShowDialog("第二次称量失败,请重新称量", POPUP_BUTTONS.OK);
                                ShowCurrentProcess();
                                this.cur_serial = "";
                                this.weigh_weight = "0";
                                this.label5.Text = "";
                                break;
                            }

                            decimal MixDeviation=0;
                            // Allowed deviation in percent. Text that cannot be parsed gives 0,
                            // which leaves a zero-width band.
                            decimal.TryParse(InitCommonVars.MixDeviation,out  MixDeviation);
                            //根据投料需要的重量做一个判断,判断投料偏差
                            decimal material1 = 0;
                            decimal material2 = 0;
                            decimal.TryParse(list_cur[0].pr012_var_min_dura,out  material1);
                            decimal.TryParse(list_cur[0].pr012_var_max_dura,out  material2);

                            // Both readings are converted to kg before they are subtracted.
                            if (list_cur[0].pr012_var_min_temp == "g")
                            {
                                material1 = material1 / 1000;
                            }
                            if (list_cur[0].pr012_var_max_temp == "g")
                            {
                                material2 = material2 / 1000;
                            }
                            // The amount fed is the first reading minus the second. For example,
                            // 12.5 kg and then 2.5 kg gives 10 kg, and that figure is uploaded.
                            info.material_weight = (material1 - material2).ToString();
                            info.unit = "kg";
                            info.used_scale = "Scale" + this.GetActiveScaleNo();
                            DataAccess.check_info.Upload(info);

                            // Accept only within ±MixDeviation percent of the expected weight.
                            // With an expected 10 kg and a 2 percent deviation, 9.8 to 10.2 kg
                            // passes, and 10 kg is accepted.
                            if (material1 - material2 > (1 + MixDeviation / 100) * decimal.Parse(this.weigh_weight) ||
                           material1 - material2 < (1 - MixDeviation / 100) * decimal.Parse(this.weigh_weight))
                            {
                                Form_popup.ShowDialog("当前物料偏差大", POPUP_BUTTONS.OK);
                                // Out-of-band results erase only the second weight, so the first
                                // reading stays and the material can be weighed a second time.
                                mix_process.updateSecondWeight(list_cur[0], cur_steps, "", "");
                            }
                            else
                            {
                                mix_process.updateProcessState(list_cur[0], cur_steps, "Y", "N");
                            }
                            // Counts again from the refreshed data to decide whether this was the
                            // last open row of the step.
                            InitCommonVars.g_cur_process_list = mix_process.GetProcessByTaskNo(import_bill_no, import_batch, import_bill_no);
                            no_mix_all = InitCommonVars.g_cur_process_list.Where(m => m.pr012_int_line == cur_steps && m.pr012_var_temp != "Y").Count();
                            if (no_mix_all == 0)
                            {
                                mix_process.updateProcessState(list_cur[0], cur_steps, "Y", "Y");
                            }
                            label5.Text = "";
                            this.cur_serial = "";
                            this.weigh_weight = "0";
                            Form_popup.ShowDialog("当前物料称量完毕", POPUP_BUTTONS.OK);
                            ShowCurrentProcess();
                        }
                    }
                    break;
                case Keys.F10:
                    break;
                case Keys.F11:
                    break;
                case Keys.F12:
                     break;
                // Reweigh (F13) is allowed only between the two weighings. It erases the stored
                // first weight, and list_cur stays set.
                case Keys.F13:
                    //重称                    
                    if (list_cur == null)
                    {
                        Form_popup.ShowDialog("未扫称量条码，无法进行重称操作", POPUP_BUTTONS.OK);
                    }
                    else if (list_cur[0].pr012_var_min_dura == "" || list_cur[0].pr012_var_min_dura == null)
                    {
                        Form_popup.ShowDialog("当前物料未完成第一次称量，无法进行重称操作", POPUP_BUTTONS.OK);
                    }
                    else if (list_cur[0].pr012_var_max_dura != "" && list_cur[0].pr012_var_max_dura != null)
                    {
                        Form_popup.ShowDialog("当前物料已完成第二次称量，无法进行重称操作", POPUP_BUTTONS.OK);
                    }
                    else
                    {
                        int reset_weight = mix_process.updateFirstWeight(list_cur[0], cur_steps, "", "");                        
                        if (reset_weight == 1)
                        {
                            Form_popup.ShowDialog("已重置第一次称量", POPUP_BUTTONS.OK);
                            InitCommonVars.g_cur_process_list = mix_process.GetProcessByTaskNo(import_bill_no, import_batch, import_bill_no);
                            label5.Text = "";
                            this.weigh_weight = "0";
                            ShowCurrentProcess();
                        }
                        else
                        {
                            Form_popup.ShowDialog("重置第一次称量失败，请重新进行重称", POPUP_BUTTONS.OK);
                        }
                    }
                    break;
                // Skip (F14) needs an accepted scan and no second weighing. It then depends on
                // Form_select returning Yes.
                case Keys.F14:
                    //跳过
                    if (list_cur == null)
                    {
                        Form_popup.ShowDialog("未扫称量条码，无法进行跳过操作", POPUP_BUTTONS.OK);
                    }
                    else if (list_cur[0].pr012_var_max_dura != "" && list_cur[0].pr012_var_max_dura != null)
                    {
                        Form_popup.ShowDialog("当前物料已完成第二次称量，无法进行跳过操作", POPUP_BUTTONS.OK);
                    }
                    else
                    {
                        Form_popup.ShowDialog("跳过该物料称量,请联系管理员", POPUP_BUTTONS.OK);
                        //在这边提交跳过日志,记录物料名称
                        Form_tmp = new Form_select();
                        if (Form_tmp.ShowDialog() == DialogResult.Yes)
                        {
                            label5.Text = "";
                            // A skipped row gets the same state update as an accepted weighing,
                            // and a zero weight is uploaded for it.
                            mix_process.updateProcessState(list_cur[0], cur_steps, "Y", "N");
                            info.material_weight = "0";
                            DataAccess.check_info.Upload(info);
                            String item_code2 = list_cur[0].pr011_id_item;
                            InitCommonVars.g_cur_process_list = mix_process.GetProcessByTaskNo(import_bill_no, import_batch, import_bill_no);
                            no_mix_all = InitCommonVars.g_cur_process_list.Where(m => m.pr012_int_line == cur_steps && m.pr012_var_temp != "Y").Count();
                            if (no_mix_all == 0)
                            {
                                mix_process.updateProcessState(list_cur[0], cur_steps, "Y", "Y");
                            }
                            //提交日志
                            log_info.Insert(new LogInfo("称量跳过",
                                String.Format("任务单{0}批次{1}物料{2}称量跳过,{3}确认", import_bill_no, import_batch, item_code2, InitGlobalVars.InitCommonVars.g_Select_Grade_User), InitGlobalVars.InitCommonVars.g_Select_User, InitGlobalVars.InitCommonVars.g_Select_Check_User), true,
                                InitCommonVars.g_OnOffLine == "Online" && InitCommonVars.g_OnOffLineFlag);
                            this.cur_serial = "";
                            this.weigh_weight = "0";
                            ShowCurrentProcess();
                        }
                        else
                        {
                            break;
                        }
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
                case Keys.Enter:
                    // Scans are processed only from the focused, non-empty scan box while
                    // unfinished feed rows remain.
                    if (TextBox1.Focused && TextBox1.Text != "" && mixcount > 0)
                    {
                        checkSerial(TextBox1.Text);
                    }
                    break;
                default:
                    break;
            }
        }

        protected virtual void Form_mix_process_Paint(object sender, PaintEventArgs e)
        {
            if (InitCommonVars.BackImg != null)
                e.Graphics.DrawImage(InitCommonVars.BackImg, new Point(0, 0));
        }

        /// <summary>
        /// Each tick runs the inherited lock check. The Interlocked flag lets only one tick at a
        /// time enter the guarded block and clears it on exit.
        /// </summary>
        protected virtual void Timer1_Tick(object sender, EventArgs e)
        {
            CheckLockEvent(Timer1);
            if (Interlocked.Exchange(ref enter_timer_flag, 1) == 0)
            {
                if (mixcount > 0)
                {
                    if (TextBox1.Focused == true)
                    {
                    }
                }
                Interlocked.Exchange(ref enter_timer_flag, 0);
            }
        }
        #endregion
        #region user function
        /// <summary>
        /// 输入的条码检查方式
        /// </summary>
        /// <param name="serial"></param>
        private void checkSerial(String serial)
        {
            //流程变化 会否有不对应的情况
            String mix_item = total_process.Where(m => m.pr012_int_line == cur_steps && m.pr012_flag_type == "投料" && m.pr012_flag_mix_comp != "Y").OrderBy(m => m.pr011_int_mix).FirstOrDefault().pr011_int_mix;
            String cur_item = "";
            flag_append = false;
            // Looks up the weighing record for the barcode. If none is found, the box is cleared
            // and nothing else changes.
            WeightInfo weightinfo = weight_info_m.Get(serial);
            if (weightinfo == null)
            {
                Form_popup.ShowDialog("未查询到该流水号配料信息", POPUP_BUTTONS.OK);
                TextBox1.Text = "";
            }
            else
            {
                // Records whose task id starts with "S" are resolved through Ori_bill, and that
                // record's task and batch must match cur_process.
                if (weightinfo.task_id.Substring(0, 1) == "S")
                {
                    Ori_bill ori = Ori_bill_mode.findOriBillNo(serial);
                    flag_append = true;
                    if (ori.task_id != cur_process.id_task || ori.var_batch != cur_process.var_batch)
                    {
                        Form_popup.ShowDialog("该流水号物料不属于这个任务单批次", POPUP_BUTTONS.OK);
                        TextBox1.Text = "";
                        return;
                    }
                    else
                    {
                        cur_item = weightinfo.material_code;
                    }
                }
                else
                {
                    if (weightinfo.task_id != cur_process.id_task || weightinfo.product_batch != cur_process.var_batch)
                    {
                        Form_popup.ShowDialog("该流水号物料不属于这个任务单批次", POPUP_BUTTONS.OK);
                        TextBox1.Text = "";
                        return;
                    }
                    else
                    {
                        cur_item = weightinfo.material_code;
                    }
                }
                // Includes finished rows on purpose, so a rescanned completed material gets its
                // own message instead of "not in this step".
                list_cur = total_process.Where(m => m.pr012_int_line == cur_steps && m.pr012_flag_type == "投料" && m.pr011_id_item == cur_item).ToList();
                if (list_cur.Count == 0)
                {
                    list_cur = null;
                    Form_popup.ShowDialog("当前步骤无该物料投料工艺信息", POPUP_BUTTONS.OK);
                    TextBox1.Text = "";
                }
                else if (list_cur[0].pr011_int_mix != mix_item)
                {
                    list_cur = null;
                    Form_popup.ShowDialog("该物料不是当前投料顺序中的物料", POPUP_BUTTONS.OK);
                    TextBox1.Text = "";
                }
                else if (list_cur[0].pr012_flag_mix_comp == "Y")
                {
                    list_cur = null;
                    Form_popup.ShowDialog("当前步骤该物料已完成投料工艺信息", POPUP_BUTTONS.OK);
                    TextBox1.Text = "";
                }
                else
                {
                    String[] scaleinfo=GetScaleDisplayGNTUTSinfo();
                    // When the step lock is on and scales exist, an over-capacity, under-zero or
                    // invalid-status warning aborts the scan. list_cur stays assigned but
                    // cur_serial is not updated.
                    if (InitCommonVars.g_StepLock != "0" && GetScaleCount() > 0 && this.AssertWarning(new List<MIX_WARNING> { MIX_WARNING.SCALE_CAPACITY_OVER, MIX_WARNING.SCALE_ZERO_UNDER, MIX_WARNING.SCALE_STATUS_INVALID }, LangString.Get(LANG_ID.FORM_POPUP_CHECKUNABLE_CAPTION))) return;

                    info.material_code = weightinfo.material_code;
                    info.material_name = weightinfo.material_name;
                    info.check_serial = weightinfo.weight_serial;
                    info.weight_serial = weightinfo.weight_serial;
                    info.process_code = weightinfo.process_code;
                    info.process_name = weightinfo.process_name;
                    info.process_id = weightinfo.process_id;
                    info.task_id = weightinfo.task_id;
                    info.terminal_ip = InitCommonVars.g_CurrentIP;
                    info.product_batch = weightinfo.product_batch;
                    info.w_user = InitCommonVars.g_Select_User;
                    info.c_user = InitCommonVars.g_Select_User;
                    info.status = "0";                   
                    info.material_phase = weightinfo.material_phase;
                    info.material_batch = weightinfo.material_batch;
                    // A unit code of "0" means grams; any other value means kg.
                    info.unit =weightinfo.unit=="0"?"g":"kg";
                    // Tares the active scale before weighing, so the net weight read by F9 covers
                    // only this material.
                    DoScalePushButtonTare(GetActiveScaleNo(), true);
                    this.cur_serial = serial;
                    this.weigh_weight = weightinfo.material_weight;
                    // Normalises the expected weight to kg. For example, 2500 with unit "0"
                    // becomes "2.5", and non-numeric text becomes "0".
                    if (!InitCommonVars.IsNumber(weigh_weight))
                    {
                        weigh_weight = "0";
                    }
                    else if (weightinfo.unit == "0")
                    {
                        weigh_weight = (decimal.Parse(weigh_weight) / 1000).ToString();
                    }
                    TextBox1.Text = "";
                    Label4.Text = "正在称量物料:" + cur_item;
                    String label = findFirstweight();
                    label5.Text = label;                    
                }
            }
        }

        /// <summary>
        /// 检查当前条码是否为第一次称量条码 
        /// 如果为第二次称量条码 返回第一次的重量
        /// </summary>
        /// <returns></returns>
        private String findFirstweight() {
            String text = "第一次称量重量：";
            if (list_cur[0].pr012_var_min_dura == "" || list_cur[0].pr012_var_min_dura == null)
            {
                return "正在进行第一次称量";
            }            
            else 
            {
                text += list_cur[0].pr012_var_min_dura;
                return text;
            }          
        }

        /// <summary>
        /// 刷新当前步骤的信息
        /// </summary>
        protected void ShowCurrentProcess()
        {
            total_process = InitCommonVars.g_cur_process_list;
            total_steps = total_process.Select(m => m.pr012_int_line).Distinct().Count();
            finished_steps = total_process.Where(m => m.pr012_flag_mix == "Y").Select(m => m.pr012_int_line).Distinct().Count();
            cur_steps = (int.Parse(finished_steps.ToString()) + int.Parse("1")).ToString();
            customcount = total_process.Where(m => m.pr012_int_line == cur_steps && m.pr012_flag_custom == "1" && m.pr012_flag_custom_comp != "Y").Count();
            mixcount = total_process.Where(m => m.pr012_int_line == cur_steps && m.pr012_flag_type == "投料" && m.pr012_flag_mix_comp != "Y").Count();
            no_mix_all = total_process.Where(m => m.pr012_int_line == cur_steps && m.pr012_var_temp != "Y").Count();
            cur_process = total_process.Where(m => m.pr012_int_line == cur_steps && m.pr012_var_temp != "Y").FirstOrDefault();
            if (cur_process != null)
            {
                record_process = cur_process;
            }
            Label1.Text = "任务单号:" + import_bill_no;
            Label2.Text = "产品批号:" + this.import_batch;
            Label3.Text = "步骤:" + cur_steps + "/" + total_steps.ToString();
            // When no row qualifies, Label6 keeps its previous text.
            if (cur_process != null)
            {
                Label6.Text = "描述:" + cur_process.pr012_var_title;
                Label6.Visible = true;
            }
            if (mixcount > 0)
            {
                // Unlike mixcount, this lookup does not filter on type. mixcount > 0 guarantees at
                // least one row matches, so FirstOrDefault is not null here.
                String cur_item = total_process.Where(m => m.pr012_int_line == cur_steps && m.pr012_flag_mix_comp != "Y").OrderBy(m => m.pr011_int_mix).FirstOrDefault().pr011_id_item;
                TextBox1.Visible = true;
                pictureBox1.Visible = true;
                Label4.Visible = true;
                Label4.Text = "当前物料:" + cur_item;
            }
            else
            {
                TextBox1.Visible = false;
                pictureBox1.Visible = false;
                Label4.Visible = false;
            }
        }
        #endregion

        /// <summary>
        /// Builds the soft-key bar. The default image list runs in F1 order, and a comma-separated
        /// "Form_mix:Key" setting replaces it entirely.
        /// </summary>
        protected void ShowCurrentSoftKey()
        {
            List<String> F_key = new List<string>()
            {
               "关闭.PNG","开始.PNG","下一个.PNG","工艺填写.PNG","清皮.PNG","秤台.PNG","清零.PNG","去皮.PNG","确定.PNG","重称.PNG","跳过.PNG","","","","","","",""
            };
            string keys = MFSConfig.Get("Form_mix:Key");
            if (!string.IsNullOrEmpty(keys)) F_key = keys.Split(',').ToList();
            softKeyControl1.SetFormSoftKeys(F_key, Form_mix_process_KeyUp);
            // Maps each image name to its function key. Reweigh and skip use F13 and F14, and
            // empty names have no mapping.
            softKeyControl1.SoftkeyMap = new Dictionary<string, byte>()
            {
                { "关闭.PNG",(byte) Keys.F1 }, { "开始.PNG",(byte) Keys.F2 }, { "下一个.PNG",(byte) Keys.F3 },
                { "工艺填写.PNG",(byte) Keys.F4 }, { "清皮.PNG",(byte) Keys.F5 }, { "秤台.PNG",(byte) Keys.F6 },
                { "清零.PNG",(byte) Keys.F7 }, { "去皮.PNG",(byte) Keys.F8 }, { "确定.PNG",(byte) Keys.F9 },
                { "重称.PNG",(byte) Keys.F13 }, { "跳过.PNG",(byte) Keys.F14 }
            };
        }

        #region Check Warning
        /// <summary>
        /// 检查当前称码的情况
        /// </summary>
        /// <param name="warning"></param>
        /// <param name="tip"></param>
        /// <returns></returns>
        bool AssertWarning(List<MIX_WARNING> warning, string tip)
        {
            string captionwarn = "";
            foreach (MIX_WARNING warningindex in warning)
            {
                //去皮失败-非净重模式为去皮失败，净重模式更换为去皮失败
                if (warningindex == MIX_WARNING.SCALE_TARE_FAIL)
                {
                    // The tare-failure warning fires whenever the scale is not in net mode.
                    if (!IsScaleNetMode()) captionwarn = LangString.Get(LANG_ID.FORM_POPUP_NOTARE_CAPTION) + tip;
                }
                //称台震动
                if (warningindex == MIX_WARNING.SCALE_IS_MOTION)
                {
                    if (IsScaleMotion()) captionwarn = LangString.Get(LANG_ID.FORM_POPUP_SCALEMOTION_CAPTION) + tip;
                }
                //称台上秤
                if (warningindex == MIX_WARNING.SCALE_CAPACITY_OVER)
                {
                    if (IsScaleOverCapacity()) captionwarn = LangString.Get(LANG_ID.FORM_POPUP_SCALEOVER_CAPTION) + tip;
                }
                //称台空秤
                if (warningindex == MIX_WARNING.SCALE_ZERO_UNDER)
                {
                    if (IsScaleUnderZero()) captionwarn = LangString.Get(LANG_ID.FORM_POPUP_SCALEUNDERZERO_CAPTION) + tip;
                }
                //称台检查读数的各种情况
                if (warningindex == MIX_WARNING.SCALE_STATUS_INVALID)
                {
                    if (IsScaleInvalidStatus()) captionwarn = LangString.Get(LANG_ID.FORM_POPUP_SCALEINVALID_CAPTION) + tip;
                }
                //如果有一项报警，自动返回跳出循环
                if (!string.IsNullOrEmpty(captionwarn)) { break; }
            }
            //有一项报警，
            if (!string.IsNullOrEmpty(captionwarn))
            {
                ShowWarningLed(WARNLED.LED_RED);
                //提交日志  
                log_info.Insert(new LogInfo("投料复核",
                        captionwarn + string.Format(",{0}", InitCommonVars.g_Select_Grade_User) + "确认", InitCommonVars.g_Select_User, InitCommonVars.g_Select_Check_User), true,
                        InitCommonVars.g_OnOffLine == "Online" && InitCommonVars.g_OnOffLineFlag);
                DialogResult ret = Form_popup.ShowDialog(captionwarn, POPUP_BUTTONS.OK);
                return true;
            }
            //没有报警，恢复LED
            ShowWarningLed(WARNLED.LED_GREEN);
            return false;
        }
        #endregion

        #region 以下是测试用的模拟称代码
        /// <summary>
        /// Hides and then shows the simulated scale window, bound to this form.
        /// </summary>
        private void bt_scale_Click(object sender, EventArgs e)
        {
            Form_scale.formScale.showtest(false, this);
            Form_scale.formScale.showtest(true, this);
        }
        #endregion        

        #region Designer

        /// <summary>
        /// Releases designer components before the base form is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout code. TextBox1's KeyUp uses the same handler as the form, which is how
        /// Enter reaches checkSerial. The placeholder label texts are replaced by
        /// ShowCurrentProcess.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_mix_process));
            this.softKeyControl1 = new WELTADOR.Gui.SoftKeyControl();
            this.panel1 = new System.Windows.Forms.Panel();
            this.bt_scale = new System.Windows.Forms.Button();
            this.Label4 = new System.Windows.Forms.Label();
            this.TextBox1 = new System.Windows.Forms.TextBox();
            this.Label8 = new System.Windows.Forms.Label();
            this.Label6 = new System.Windows.Forms.Label();
            this.Label3 = new System.Windows.Forms.Label();
            this.Label2 = new System.Windows.Forms.Label();
            this.Label1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label5 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // softKeyControl1
            // 
            this.softKeyControl1.CurrentMenuList = 0;
            this.softKeyControl1.Location = new System.Drawing.Point(0, 515);
            this.softKeyControl1.Margin = new System.Windows.Forms.Padding(8);
            this.softKeyControl1.Name = "softKeyControl1";
            this.softKeyControl1.Size = new System.Drawing.Size(1280, 125);
            this.softKeyControl1.SoftkeyMap = null;
            this.softKeyControl1.TabIndex = 19;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(9, 95, 168);
            this.panel1.Controls.Add(this.label5);
            this.panel1.Controls.Add(this.bt_scale);
            this.panel1.Controls.Add(this.Label4);
            this.panel1.Controls.Add(this.TextBox1);
            this.panel1.Controls.Add(this.Label8);
            this.panel1.Controls.Add(this.Label6);
            this.panel1.Controls.Add(this.Label3);
            this.panel1.Controls.Add(this.Label2);
            this.panel1.Controls.Add(this.Label1);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.ForeColor = System.Drawing.Color.FromArgb(9, 95, 168);
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1280, 640);
            this.panel1.TabIndex = 20;
            this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_paint);
            // 
            // bt_scale
            // 
            this.bt_scale.Location = new System.Drawing.Point(1173, 4);
            this.bt_scale.Margin = new System.Windows.Forms.Padding(4);
            this.bt_scale.Name = "bt_scale";
            this.bt_scale.Size = new System.Drawing.Size(94, 61);
            this.bt_scale.TabIndex = 55;
            this.bt_scale.Text = "模拟称";
            this.bt_scale.UseVisualStyleBackColor = true;
            this.bt_scale.Visible = false;
            this.bt_scale.Click += new System.EventHandler(this.bt_scale_Click);
            // 
            // Label4
            // 
            this.Label4.AutoSize = true;
            this.Label4.BackColor = System.Drawing.Color.Transparent;
            this.Label4.Font = new System.Drawing.Font("宋体", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Label4.ForeColor = System.Drawing.Color.LimeGreen;
            this.Label4.Location = new System.Drawing.Point(55, 137);
            this.Label4.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.Label4.Name = "Label4";
            this.Label4.Size = new System.Drawing.Size(240, 37);
            this.Label4.TabIndex = 21;
            this.Label4.Text = "当前物料:A料";
            // 
            // TextBox1
            // 
            this.TextBox1.Location = new System.Drawing.Point(161, 357);
            this.TextBox1.Margin = new System.Windows.Forms.Padding(4);
            this.TextBox1.Name = "TextBox1";
            this.TextBox1.Size = new System.Drawing.Size(492, 22);
            this.TextBox1.TabIndex = 20;
            this.TextBox1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Form_mix_process_KeyUp);
            // 
            // Label8
            // 
            this.Label8.AutoSize = true;
            this.Label8.BackColor = System.Drawing.Color.Transparent;
            this.Label8.Font = new System.Drawing.Font("宋体", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Label8.ForeColor = System.Drawing.Color.LimeGreen;
            this.Label8.Location = new System.Drawing.Point(669, 282);
            this.Label8.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.Label8.Name = "Label8";
            this.Label8.Size = new System.Drawing.Size(0, 37);
            this.Label8.TabIndex = 19;
            // 
            // Label6
            // 
            this.Label6.BackColor = System.Drawing.Color.Transparent;
            this.Label6.Font = new System.Drawing.Font("宋体", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Label6.ForeColor = System.Drawing.Color.LimeGreen;
            this.Label6.Location = new System.Drawing.Point(57, 230);
            this.Label6.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.Label6.Name = "Label6";
            this.Label6.Size = new System.Drawing.Size(1166, 89);
            this.Label6.TabIndex = 17;
            // 
            // Label3
            // 
            this.Label3.AutoSize = true;
            this.Label3.BackColor = System.Drawing.Color.Transparent;
            this.Label3.Font = new System.Drawing.Font("宋体", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Label3.ForeColor = System.Drawing.Color.LimeGreen;
            this.Label3.Location = new System.Drawing.Point(51, 1);
            this.Label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.Label3.Name = "Label3";
            this.Label3.Size = new System.Drawing.Size(240, 37);
            this.Label3.TabIndex = 15;
            this.Label3.Text = "当前物料:A料";
            // 
            // Label2
            // 
            this.Label2.AutoSize = true;
            this.Label2.BackColor = System.Drawing.Color.Transparent;
            this.Label2.Font = new System.Drawing.Font("宋体", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Label2.ForeColor = System.Drawing.Color.LimeGreen;
            this.Label2.Location = new System.Drawing.Point(687, 69);
            this.Label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.Label2.Name = "Label2";
            this.Label2.Size = new System.Drawing.Size(240, 37);
            this.Label2.TabIndex = 14;
            this.Label2.Text = "当前物料:A料";
            // 
            // Label1
            // 
            this.Label1.AutoSize = true;
            this.Label1.BackColor = System.Drawing.Color.Transparent;
            this.Label1.Font = new System.Drawing.Font("宋体", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Label1.ForeColor = System.Drawing.Color.LimeGreen;
            this.Label1.Location = new System.Drawing.Point(55, 69);
            this.Label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(240, 37);
            this.Label1.TabIndex = 13;
            this.Label1.Text = "当前物料:A料";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(62, 357);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(4);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(75, 50);
            this.pictureBox1.TabIndex = 12;
            this.pictureBox1.TabStop = false;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.BackColor = System.Drawing.Color.Transparent;
            this.label5.Font = new System.Drawing.Font("宋体", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label5.ForeColor = System.Drawing.Color.LimeGreen;
            this.label5.Location = new System.Drawing.Point(723, 357);
            this.label5.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(0, 37);
            this.label5.TabIndex = 56;
            // 
            // Form_mix_process
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(120F, 120F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(1280, 640);
            this.Controls.Add(this.softKeyControl1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Location = new System.Drawing.Point(0, 256);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "Form_mix_process";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Form_mix_process";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_mix_process_Closing);
            this.Load += new System.EventHandler(this.Form_mix_process_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Form_mix_process_Paint);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Form_mix_process_KeyUp);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
