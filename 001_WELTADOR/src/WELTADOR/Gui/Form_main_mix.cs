/*
 * Runs the mixing start screen. The operator scans a weighing barcode into TextBox3, and Return
 * checks readiness with the server. MixTaskSelectBySerial then resolves that barcode to a task and
 * batch, stores the task's process list in the shared
 * InitGlobalVars.InitCommonVars.g_cur_process_list, and shows the task in Label9 and the batch in
 * Label8. Those two labels then feed MixStart (F4) and MixTaskCancel (F3). Other function keys
 * close the form, open a browser page, send scale commands or open settings and totals, and the
 * soft key bar built in ShowCurrentSoftKey raises the same key handler.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using DataAccess;
using WELTADOR;
using WELTADOR.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Configuration;
using WELTADOR.Server;

namespace WELTADOR.Gui
{
	public class Form_main_mix : GuiBaseForm
	{
		private SoftKeyControl softKeyControl1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label Label3;
		private System.Windows.Forms.Label Label2;
		private System.Windows.Forms.Label Label1;
		private System.Windows.Forms.TextBox TextBox3;
		private System.Windows.Forms.Label Label8;
		private System.Windows.Forms.Label Label9;
		#region Var define  and system generate code

		/// <summary>
		/// Holds the most recently opened modal child form; several key cases reuse it.
		/// </summary>
		Form Form_tmp = null;


		/// <summary>
		/// Read once per form instance from the app settings and inserted into the browser URL that
		/// F2 builds.
		/// </summary>
		private string api_tm = System.Configuration.ConfigurationManager.AppSettings["apiname_tm"];


        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        #endregion

        /// <summary>
        /// InitializeComponent must run first, because InitializeControls and ShowCurrentSoftKey
        /// use the controls it creates.
        /// </summary>
        public Form_main_mix()
		{
			InitializeComponent();
			InitializeControls();
			ShowCurrentSoftKey();
		}

		private void InitializeControls()
		{
			TextBox3.Font = fontRegular18;
			Label1.Font = Label2.Font = Label3.Font = Label8.Font = Label9.Font = fontRegular18;
			// In MIX mode the captions are set again, to the same text the designer already gives
			// them.
			if(InitGlobalVars.InitCommonVars.g_MfsType == InitGlobalVars.MFS.MIX)
			{
			    Label1.Text = "称量条码:";
				Label2.Text = "任务单号:";
				Label3.Text = "产品批号:";
			}
		}

		private void Form_main_mix_Load(object sender, System.EventArgs e)
		{
			Form_login.CheckUpload();
		}

		#region Custom Methord
		private void Form_main_mix_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if (InitGlobalVars.InitCommonVars.BackImg != null)
				e.Graphics.DrawImage(InitGlobalVars.InitCommonVars.BackImg, new Point(0, 0));
		}
		private void panel1_paint(object sender, PaintEventArgs e)
		{
			//定义Graphics对象
			Graphics g = e.Graphics;
			//定义渐变色画笔
			LinearGradientBrush lgb = new LinearGradientBrush(new Rectangle(0, 0, 1280, 960), Color.FromArgb(5, 46, 112), Color.FromArgb(51, 153, 204), LinearGradientMode.ForwardDiagonal);
			//填充矩形区域
			g.FillRectangle(lgb, new Rectangle(0, 0, 1280, 960));
		}


		#endregion
		private void Form_main_mix_Activated(object sender, EventArgs e)
		{
		}

		private void Form_main_mix_KeyUp(object sender, KeyEventArgs e)
		{
			// 0x70..0x78 are F1..F9. On any soft key page other than 0 they shift by 12, so F1
			// (0x70) becomes F13 (0x7C) and F9 becomes F21 (0x84). The new event args carry no
			// modifier keys.
			if ((int)e.KeyCode >= 0x70 && (int)e.KeyCode <= 0x78)
			{
				if (softKeyControl1.CurrentMenuList != 0)
					e = new KeyEventArgs((Keys)(int)e.KeyCode + 12);
			}

			switch (e.KeyCode)
			{
				case Keys.F1:
					// Ctrl+F1 is ignored; plain F1 closes the form.
					if (e.Control)
						return;
					this.Close();
					break;
				case Keys.F2:
					//铁水跟单
					string url = DataAccess.database.GetWebServiceUrl() + api_tm + "/#/tank_select";
					Form_tmp = new Frm_browser(url);
					this.Visible = false;
					Form_tmp.ShowDialog();
					this.Visible = true;
					Form_tmp.Dispose();
					break;
				case Keys.F3:
					// Only a Yes answer resets, using the task from Label9 and the batch from
					// Label8.
					if (Form_popup.ShowDialog("是否重置当前任务单批次",POPUP_BUTTONS.OKCancel) == System.Windows.Forms.DialogResult.Yes)
					{
						MixTaskCancel(Label9.Text, Label8.Text);
					}
					break;
				// Starting needs both the task (Label9) and the batch (Label8), which a successful
				// scan fills in.
				case Keys.F4:
					if(Label2.Text == "")
					{
						Form_popup.ShowDialog("请先扫称量条码", POPUP_BUTTONS.OK);
					}
					else if (Label9.Text == "")
					{
						Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_SELECTTASK_CAPTION, POPUP_BUTTONS.OK, (string)null);
					}
					else if (Label8.Text == "")
					{
						Form_popup.ShowDialog("请先选择产品批号", POPUP_BUTTONS.OK);
					}
					else
					MixStart(Label9.Text,Label8.Text);
					break;
				case Keys.F5:
					DoScaleClearTare(GetActiveScaleNo());
					break;
				case Keys.F6:
					DoScaleSelectNextCmd();
					break;
				case Keys.F7:
					DoScaleZeroCmd(GetActiveScaleNo());
					break;
				case Keys.F8:
					DoScalePushButtonTare(GetActiveScaleNo());
					break;
				case Keys.F9:
					break;
				case Keys.F13:
					break;
				case Keys.F14:
					break;
				case Keys.F15:
					break;
				case Keys.F16:
					break;
				case Keys.F17:

					break;
				case Keys.F18:
					break;
				case Keys.F19:
					break;
				case Keys.F20:
					DialogResult dr_2 = DialogResult.Yes;
					// Outside test mode, when the operator limit is "0", Form_select must return
					// Yes before the menu opens.
					if (InitGlobalVars.InitCommonVars.MFS_TEST == 0 && InitGlobalVars.InitCommonVars.g_OperatorLimit == "0")
					{
						Form_tmp = new Form_select();
						dr_2 = Form_tmp.ShowDialog();
					}
					if (dr_2 == DialogResult.Yes)
					{
						Form_tmp = new Form_menu();
						Form_tmp.ShowDialog();
					}
					break;
				case Keys.F21:
					DialogResult dr_1 = DialogResult.Yes;

					if (InitGlobalVars.InitCommonVars.MFS_TEST == 0 && InitGlobalVars.InitCommonVars.g_OperatorLimit == "0")
					{
						Form_tmp = new Form_select();
						dr_1 = Form_tmp.ShowDialog();
					}
					if (dr_1 == DialogResult.Yes)
					{
						Form_tmp = new Form_total();
						Form_tmp.ShowDialog();
					}

					break;
				case Keys.F22:
					break;
				case Keys.F23:
					break;


				// Up and Down switch the soft key page only while the scan box is not focused.
				case Keys.Up:
					if (!TextBox3.Focused)
						softKeyControl1.CurrentMenuList = 0;
					break;
				case Keys.Down:
					if (!TextBox3.Focused)
						softKeyControl1.CurrentMenuList = 1;
					break;
				case Keys.Return:
					// Acts only on a non-empty, focused scan box in MIX mode with g_MixTaskSelect
					// set to "0" or "1".
					if (TextBox3.Focused && TextBox3.Text != "")
					{
						if (InitGlobalVars.InitCommonVars.g_MfsType == InitGlobalVars.MFS.MIX)
						{
							string in_str = TextBox3.Text;
							bool rtnCheck = false;
							if (InitGlobalVars.InitCommonVars.g_MixTaskSelect == "0" || InitGlobalVars.InitCommonVars.g_MixTaskSelect == "1")
							{
								string serial = string.Format("id_qry={0}&serial={1}", "mix_ready", in_str);
								string result = HttpUtils.HttpPost("sys/queryInterface", serial);
								RetResult retResult = JsonConvert.DeserializeObject<RetResult>(result);
								// Every row the server returns must have result_code "1". The
								// first row that does not shows a popup and stops before any task
								// is selected.
								foreach (var item in retResult.data as JArray)
								{
									if (item["result_code"].ToString() != "1")
									{
										Form_popup.ShowDialog("配料未结束，请检查", POPUP_BUTTONS.OK);
										return;
									}
								}
								rtnCheck = MixTaskSelectBySerial(in_str);
							}
						}
					}
					break;



			}


		}






		private void ComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Replays Return against the scan box; it still acts only when TextBox3 has focus.
			Form_main_mix_KeyUp(TextBox3, new KeyEventArgs(Keys.Return));
		}



		private void ShowCurrentSoftKey()
		{
			// The default bar has 18 entries. In MIX mode entry 2 becomes the reset image. A
			// non-empty comma-separated "Form_main:Key" setting replaces the whole list.
			List<string> lstSoftkey = new List<string> { "关闭.PNG", "PLC工艺", "取消.PNG", "开始.PNG", "清皮.PNG", "秤台.PNG", "清零.PNG", "去皮.PNG", "", "", "", "", "", "", "", "", "设置.PNG", "汇总.PNG" };
			if (InitGlobalVars.InitCommonVars.g_MfsType == InitGlobalVars.MFS.MIX)
				lstSoftkey[2] = "重置.PNG";
			string strSftkeyTmp = InitGlobalVars.MFSConfig.Get("Form_main:Key");
			if (!string.IsNullOrEmpty(strSftkeyTmp))
				lstSoftkey = strSftkeyTmp.Split(',').ToList();
			softKeyControl1.SetFormSoftKeys(lstSoftkey, Form_main_mix_KeyUp);

			// Maps soft key image names to key codes; 0x7C..0x84 are F13..F21, the shifted codes
			// that the key handler receives.
			softKeyControl1.SoftkeyMap = new Dictionary<string, byte>
			{
				{"EXIT.PNG", 0x70},
				{"SELECT.PNG", 0x71},
				{"CANCEL.PNG", 0x72},
				{"START.PNG", 0x73},
				{"CLEAR.PNG", 0x74},
				{"SCALE.PNG", 0x75},
				{"ZERO.PNG", 0x76},
				{"TARE.PNG", 0x77},
				{"PRINT.PNG", 0x78},
				{"TASK_ALL.PNG", 0x7C},
				{"REPRINT.PNG", 0x7D},
				{"BREAKPACKAGE.PNG", 0x7E},
				{"PROGRESSBAR.PNG", 0x7F},
				{"STORE.PNG", 0x80},
				{"TONG_STUDY.PNG", 0x81},
				{"TEST.PNG", 0x82},
				{"SETUP.PNG", 0x83},
				{"TOTAL.PNG", 0x84},
			};
			// RESET.PNG sends the same code as CANCEL.PNG (0x72, F3).
			softKeyControl1.SoftkeyMap.Add("RESET.PNG", 0x72);

		}
		private void MixTaskCancel(string bill_no, string var_batch)
		{
			// Resets only when a process list is loaded and at least one entry has pr012_flag_mix
			// other than "Y".
			if (InitGlobalVars.InitCommonVars.g_cur_process_list != null && InitGlobalVars.InitCommonVars.g_cur_process_list.Where(m => m.pr012_flag_mix != "Y").ToList().Count > 0)
			{
				DataAccess.mix_process.ResetProcessCustom(bill_no, var_batch);
			}

		}
		private void MixStart(string bill_no,string batch)
		{
			Form_tmp = new Form_mix_process(bill_no,batch);
			Form_tmp.ShowDialog();
		}

		//Method For select Task
		private bool MixTaskSelectBySerial(string in_str)
		{
			// Looks in the local store first; the server is used only if this yields nothing
			// usable.
			WeightInfo weight_info = DataAccess.weight_info_m.Get(in_str);

			if (weight_info != null)
			{
				// For task ids starting with "S", the task and batch come from
				// Ori_bill_mode.findOriBillNo for the scanned barcode; otherwise they come from
				// the weight record itself.
				if (weight_info.task_id.Substring(0, 1) == "S")
				{
					var ori_bill = Ori_bill_mode.findOriBillNo(in_str);
					InitGlobalVars.InitCommonVars.g_cur_process_list = DataAccess.mix_process.GetProcessByTaskNo(ori_bill.task_id, ori_bill.var_batch, ori_bill.task_id);

				}
				else 
				{
					InitGlobalVars.InitCommonVars.g_cur_process_list = DataAccess.mix_process.GetProcessByTaskNo(weight_info.task_id, weight_info.product_batch, weight_info.task_id);
				}
				
				ProcessInfo GuiProcessInfo_tmp = DataAccess.process_info.Get(weight_info.task_id, weight_info.product_qry);
				// A local record with no matching process info is cleared and treated as not
				// found, which forces a download from the server.
				if (GuiProcessInfo_tmp == null)
				{
					//Delete Task from WeightInfo.
					DataAccess.weight_info_m.Clear(weight_info.task_id, weight_info.product_qry);
					weight_info = null;
				}
			}

			//Test Network available		
			if (weight_info == null)
			{

				Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_SEARCHSERVER_CAPTION);

				// If the network test fails, the operator sees an error dialog and no task is
				// selected.
				if (!InitGlobalVars.NetProcess.Test_Network())
				{
					Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_NETWORKERROR_CAPTION, POPUP_BUTTONS.OK, (string)null);

					return false;
				}

				DataAccess.weight_info_m.Complete();
				// Complete is called before the download. If the first download returns null it is
				// tried once more.
				if ((weight_info = DataAccess.weight_info_m.Download(in_str)) == null)
					weight_info = DataAccess.weight_info_m.Download(in_str);

				Form_popup.ShowClose();
				if (weight_info == null)
				{
					return false;
				}

				// Status "0" refuses the task when g_CompleteMatch is "1"; otherwise the operator
				// decides whether to continue.
				if (weight_info.status == "0")
				{
					if (InitGlobalVars.InitCommonVars.g_CompleteMatch == "1")
					{
						Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_SEARCHUNFORMULA_CAPTION, POPUP_BUTTONS.OK, (string)null);
						return false;
					}
					else if (Form_popup.ShowDialog("该任务单未配料完毕,是否进行投料?", POPUP_BUTTONS.OKCancel) != System.Windows.Forms.DialogResult.Yes)
						return false;
				}
			
				if (weight_info.task_id.Substring(0, 1) == "S")
				{
					var ori_bill = Ori_bill_mode.findOriBillNo(in_str);
					InitGlobalVars.InitCommonVars.g_cur_process_list = DataAccess.mix_process.GetProcessByTaskNo(ori_bill.task_id, ori_bill.var_batch, ori_bill.task_id);

				}
				else
				{
					InitGlobalVars.InitCommonVars.g_cur_process_list = DataAccess.mix_process.GetProcessByTaskNo(weight_info.task_id, weight_info.product_batch, weight_info.task_id);
				}
			}
			
	//UI modification
			if (weight_info.task_id.Substring(0, 1) == "S")
			{
				var ori_bill = Ori_bill_mode.findOriBillNo(in_str);
				Label9.Text = ori_bill.task_id;
				Label8.Text = ori_bill.var_batch;
			}
			else
			{
				Label9.Text = weight_info.task_id;
				Label8.Text = weight_info.product_batch;
			}
			return true;
		}
		//Method For Form_crud_taskid
		private string GetMixTaskName(string in_str)
		{
			// Returns the text before the last '@': "T100@3" gives "T100". Input without '@' is
			// returned unchanged.
			if (in_str.LastIndexOf("@") < 0)
				return in_str;
			else
				return in_str.Substring(0, in_str.LastIndexOf("@"));
		}
		//Method For Form_crud_taskid
		private string GetMixTaskQry(string in_str)
		{
			// Returns the number after the last '@' minus one: "T100@3" gives "2". Input without
			// '@' is returned unchanged.
			if (in_str.LastIndexOf("@") < 0)
				return in_str;
			else
				return (int.Parse(in_str.Substring(in_str.LastIndexOf("@") + 1)) - 1).ToString();
		}

		#region Windows Form Designer generated code

		/// <summary> 
		/// 清理所有正在使用的资源。
		/// </summary>
		/// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
		protected override void Dispose(bool disposing)
		{
			// Designer components are disposed only on an explicit Dispose call, not during
			// finalization.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// 设计器支持所需的方法 - 不要
		/// 使用代码编辑器修改此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			this.softKeyControl1 = new WELTADOR.Gui.SoftKeyControl();
			this.panel1 = new System.Windows.Forms.Panel();
			this.Label9 = new System.Windows.Forms.Label();
			this.Label8 = new System.Windows.Forms.Label();
			this.TextBox3 = new System.Windows.Forms.TextBox();
			this.Label3 = new System.Windows.Forms.Label();
			this.Label2 = new System.Windows.Forms.Label();
			this.Label1 = new System.Windows.Forms.Label();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// softKeyControl1
			// 
			this.softKeyControl1.CurrentMenuList = 0;
			this.softKeyControl1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.softKeyControl1.Location = new System.Drawing.Point(0, 306);
			this.softKeyControl1.Margin = new System.Windows.Forms.Padding(0);
			this.softKeyControl1.Name = "softKeyControl1";
			this.softKeyControl1.Size = new System.Drawing.Size(1024, 104);
			this.softKeyControl1.SoftkeyMap = null;
			this.softKeyControl1.TabIndex = 9;
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(9)))), ((int)(((byte)(95)))), ((int)(((byte)(168)))));
			this.panel1.Controls.Add(this.Label9);
			this.panel1.Controls.Add(this.Label8);
			this.panel1.Controls.Add(this.TextBox3);
			this.panel1.Controls.Add(this.Label3);
			this.panel1.Controls.Add(this.Label2);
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
			this.Label9.Location = new System.Drawing.Point(319, 99);
			this.Label9.Name = "Label9";
			this.Label9.Size = new System.Drawing.Size(520, 42);
			this.Label9.TabIndex = 27;
			this.Label9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// Label8
			// 
			this.Label8.BackColor = System.Drawing.Color.Transparent;
			this.Label8.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.Label8.ForeColor = System.Drawing.Color.White;
			this.Label8.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.Label8.Location = new System.Drawing.Point(316, 170);
			this.Label8.Name = "Label8";
			this.Label8.Size = new System.Drawing.Size(520, 42);
			this.Label8.TabIndex = 26;
			this.Label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// TextBox3
			// 
			this.TextBox3.BackColor = System.Drawing.SystemColors.Window;
			this.TextBox3.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TextBox3.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.TextBox3.Location = new System.Drawing.Point(323, 35);
			this.TextBox3.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
			this.TextBox3.Name = "TextBox3";
			this.TextBox3.Size = new System.Drawing.Size(520, 23);
			this.TextBox3.TabIndex = 25;
			this.TextBox3.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Form_main_mix_KeyUp);
			// 
			// Label3
			// 
			this.Label3.BackColor = System.Drawing.Color.Transparent;
			this.Label3.Font = new System.Drawing.Font("宋体", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.Label3.ForeColor = System.Drawing.Color.White;
			this.Label3.Location = new System.Drawing.Point(130, 170);
			this.Label3.Name = "Label3";
			this.Label3.Size = new System.Drawing.Size(180, 27);
			this.Label3.TabIndex = 22;
			this.Label3.Text = "产品批号:";
			this.Label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// Label2
			// 
			this.Label2.BackColor = System.Drawing.Color.Transparent;
			this.Label2.Font = new System.Drawing.Font("宋体", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.Label2.ForeColor = System.Drawing.Color.White;
			this.Label2.Location = new System.Drawing.Point(130, 99);
			this.Label2.Name = "Label2";
			this.Label2.Size = new System.Drawing.Size(180, 27);
			this.Label2.TabIndex = 15;
			this.Label2.Text = "任务单号:";
			this.Label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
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
			this.Label1.Text = "称量条码:";
			this.Label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// Form_main_mix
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
			this.Name = "Form_main_mix";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Form_main";
			this.Activated += new System.EventHandler(this.Form_main_mix_Activated);
			this.Load += new System.EventHandler(this.Form_main_mix_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.Form_main_mix_Paint);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Form_main_mix_KeyUp);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion



	}
}
