/*
 * Shows how far a mix process has got, with one grid row per order in CurrentMix.OrderListArray,
 * plus two actions that end in reloading the task. Button1_Func reopens the task through
 * Form_task_temp. Button2_Func walks the user through a top-up request for the selected order,
 * which writes a new task line. Both paths, once a download returns a positive count, close this
 * form, reload g_TaskInfoArray for the current task and quantity, and send virtual key 125 down
 * and up.
 */
using System;
using System.Windows.Forms;
using MtControls;
using System.Data;
using System.Collections.Generic;

namespace WELTADOR.Gui
{
    public class Form_mix_progress : Form_view
    {
        /// <summary>
        /// Rows are added in the same order as OrderListArray with no filter, so grid row i is
        /// order i. Button2_Func depends on this.
        /// </summary>
        private InitGlobalVars.MixProcess CurrentMix = null;

        public Form_mix_progress(InitGlobalVars.MixProcess mix)
        {
            AppFormSetSoftKeys(new string[] { "关闭.PNG", "调差.png", "", "", "" });

            DataTable myDataTable = new DataTable();
            myDataTable.Columns.Add("编号");
            myDataTable.Columns.Add("物料编号");
            myDataTable.Columns.Add("物料名称");
            myDataTable.Columns.Add("总个数");
            myDataTable.Columns.Add("完成个数");
            myDataTable.Columns.Add("相");
            myDataTable.Columns.Add("完成时间");
            myDataTable.Columns.Add("流水号");
            CurrentMix = mix;
            if (CurrentMix != null)
            {
                foreach (InitGlobalVars.MixOrder order in CurrentMix.OrderListArray)
                {
                    DataRow myDataRow = myDataTable.NewRow();
                    myDataRow[0] = myDataTable.Rows.Count + 1;
                    myDataRow[1] = order.MixInfo.material_code;
                    myDataRow[2] = order.MixInfo.material_name;
                    myDataRow[3] = order.Total;
                    myDataRow[4] = order.Finished;
                    myDataRow[5] = order.MixInfo.material_phase;
                    // The finish time is shown only for orders that are complete and have a
                    // non-zero total. For example, 4 of 4 shows it, 3 of 4 does not, and 0 of 0
                    // does not.
                    if (order.Total == order.Finished && order.Total != 0)
                        myDataRow[6] = order.Time;
                    // A new row's cell starts as DBNull, which converts to an empty string.
                    // Serials "S1" and "S2" therefore become "S1,S2," with a trailing comma.
                    foreach (string serial in order.Serials)
                        myDataRow[7] = myDataRow[7].ToString() + serial + ",";
                    myDataTable.Rows.Add(myDataRow);
                }

            }

            List<string> captionList = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_PROGRESS_MIX_TABLE_CAPTION, myDataTable.Columns.Count);
            DataGridTableStyle ts1 = new DataGridTableStyle();
            ts1.MappingName = myDataTable.TableName;
            for (int i = 0; i < myDataTable.Columns.Count; i++)
            {
                DataGridTextBoxColumn TextCol = new DataGridTextBoxColumn();
                if (i == 0)
                    TextCol.Width = 80;
                else if (i == 2)
                {
                    // Any g_HideWeight other than "0" gives the material name column width -10.
                    if (InitGlobalVars.InitCommonVars.g_HideWeight != "0")
                        TextCol.Width = -10;
                    else
                        TextCol.Width = 160;
                }
                else if (i == 3 || i == 4)
                    TextCol.Width = 90;
                else if (i == 5)
                {
                    // Only the first row decides the phase column width, so an empty phase there
                    // sets -10 for all rows.
                    if (myDataTable.Rows.Count == 0 || myDataTable.Rows[0][5].ToString() == "")
                        TextCol.Width = -10;
                    else
                        TextCol.Width = 80;
                }
                else if (i == 6)
                    TextCol.Width = 200;
                else if (i == 7)
                    TextCol.Width = 500;
                else
                    TextCol.Width = 160;

                TextCol.MappingName = myDataTable.Columns[i].ColumnName;

                if (captionList != null && i < captionList.Count)
                    TextCol.HeaderText = captionList[i];
                else
                    TextCol.HeaderText = TextCol.MappingName;
                ts1.GridColumnStyles.Add(TextCol);
            }
            SetTableStyle(ts1);
            ViewDataTable = myDataTable;
        }

        /// <summary>
        /// Yes from Form_task_temp reloads only when the download returns a positive count. No
        /// closes the form. Any other result leaves it open.
        /// </summary>
        public override void Button1_Func()
        {
            Form new_form = new Form_task_temp(InitGlobalVars.InitCommonVars.g_TaskId, InitGlobalVars.InitCommonVars.g_ProductQry, "", "", "", "", "");
            DialogResult result = new_form.ShowDialog();
            if (result == DialogResult.Yes)
            {
                if (DataAccess.task_info.DownloadByTask(InitGlobalVars.InitCommonVars.g_TaskId, InitGlobalVars.InitCommonVars.g_ProductQry) > 0)
                {
                    this.Close();
                    InitGlobalVars.InitCommonVars.g_TaskInfoArray = DataAccess.task_info.Load(InitGlobalVars.InitCommonVars.g_TaskId, InitGlobalVars.InitCommonVars.g_ProductQry, 1);
                    // The key is sent after Close, and after the task array has been reloaded.
                    InitGlobalVars.InitCommonVars.SendVirtualKey_Down(125);
                    InitGlobalVars.InitCommonVars.SendVirtualKey_Up(125);
                }
            }
            else if (result == DialogResult.No)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Each step returns quietly on cancel: no selected row, declined confirmation, no Form_cb
        /// value, a non-numeric weight, or a declined Form_select.
        /// </summary>
        public override void Button2_Func()
        {
            if (GetCurrentRow() < 0)
                return;

            if (Form_popup.ShowDialog("是否确认进行补料调差?", POPUP_BUTTONS.OKCancel) != DialogResult.Yes)
                return;

            Form form = new Form_cb();
            if (form.ShowDialog() != DialogResult.Yes || Form_cb.ReturnString == null)
                return;

            // Form_cb.ReturnString and Form_input.ReturnString are static, so they are copied
            // before the next dialog can overwrite them.
            string caobiao = Form_cb.ReturnString;

            if (Form_input.ShowDialog("请输入补料重量", true, POPUP_BUTTONS.NO) != DialogResult.Yes
                || !InitGlobalVars.InitCommonVars.IsNumber(Form_input.ReturnString))
                return;
            string weight = Form_input.ReturnString;

            form = new Form_select();
            if (form.ShowDialog() != DialogResult.Yes)
                return;

            // The grid row index is used directly as the OrderListArray index.
            DataAccess.MixTaskInfo task_info = ((InitGlobalVars.MixOrder)CurrentMix.OrderListArray[GetCurrentRow()]).MixInfo;
            if (DataAccess.task_info.InsertTask(InitGlobalVars.InitCommonVars.g_TaskId, InitGlobalVars.InitCommonVars.g_ProductQry,
                task_info.material_code, weight, caobiao, 1, 1))
            {
                Form_popup.ShowDialog("创建补料任务单成功", POPUP_BUTTONS.OK);
                // A successful insert with a zero download count leaves the form open after the
                // success message.
                if (DataAccess.task_info.DownloadByTask(InitGlobalVars.InitCommonVars.g_TaskId, InitGlobalVars.InitCommonVars.g_ProductQry) > 0)
                {
                    this.Close();
                    InitGlobalVars.InitCommonVars.g_TaskInfoArray = DataAccess.task_info.Load(InitGlobalVars.InitCommonVars.g_TaskId, InitGlobalVars.InitCommonVars.g_ProductQry, 1);
                    InitGlobalVars.InitCommonVars.SendVirtualKey_Down(125);
                    InitGlobalVars.InitCommonVars.SendVirtualKey_Up(125);
                }
            }
            else
            {
                Form_popup.ShowDialog("创建补料任务单失败", POPUP_BUTTONS.OK);
            }
        }
    }
}
