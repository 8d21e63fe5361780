/*
 * Lists tasks from Load_task_restart and redoes the selected one by clearing its process record
 * and logging the action. Offline, Button2_Func goes straight to that clear. Online it may require
 * a Form_select confirmation, and it may ask whether scanned material is used or scrapped. It also
 * clears and invalidates the task's weight records first. A failed invalidation blocks the redo
 * only when g_WeightFinished is "0".
 */
using System;
using System.Windows.Forms;
using System.Data;
using InitGlobalVars;
using System.Collections.Generic;

namespace WELTADOR.Gui
{
    public class Form_task_restart : Form_view
    {
       /// <summary>
       /// Holds the Form_select dialog, which is opened only online when g_ReweighEnable is "2".
       /// </summary>
       private Form Form_tmp = null;
       DataTable myDataTable = null;
        List<QueryColumn> QueryColumnList = new List<QueryColumn>();

        public Form_task_restart()
        {
            AppFormSetSoftKeys(new String[] { "关闭", "查看", "重做" });
            // Query fields map to the order, product and batch columns of the restart table.
            QueryColumnList.Add(new QueryColumn("任务单号", "order_id"));
            QueryColumnList.Add(new QueryColumn("产品编码", "product_code"));
            QueryColumnList.Add(new QueryColumn("产品名称", "product_name"));
            QueryColumnList.Add(new QueryColumn("任务单批号", "product_count"));
            DataAccess.process_info.Load_task_restart(ref myDataTable);
            if (myDataTable.Columns.Count > 0)
            {
                // Fixed captions for the first five columns. The fifth, the instruction number, is
                // the key Button2_Func later passes to process_info.Clear.
                List<String> strList = new List<string>() { "任务单号", "产品编码", "产品名称", "任务单批号", "指令单号" };
                DataGridTableStyle myGridTableStyle = new DataGridTableStyle();
                myGridTableStyle.MappingName = myDataTable.TableName;
                for (int i = 0; i < myDataTable.Columns.Count; i++)
                {
                    DataGridTextBoxColumn myDataGridTextBoxColumn = new DataGridTextBoxColumn();
                    if (i == 0)
                        myDataGridTextBoxColumn.Width = 200;
                    else if (i == 1)
                        myDataGridTextBoxColumn.Width = 200;
                    else if (i == 2)
                        myDataGridTextBoxColumn.Width = 200;
                    else if (((InitCommonVars.g_HideWeight =="2")||(InitCommonVars.g_HideWeight=="4")) && (myDataTable.Columns[i].ColumnName == "物料名称"))
                        myDataGridTextBoxColumn.Width = -1;
                    else if (InitCommonVars.g_HideWeight == "4" && myDataTable.Columns[i].ColumnName == "物料重量")
                        myDataGridTextBoxColumn.Width = -1;
                    else
                        myDataGridTextBoxColumn.Width = 160;
                    myDataGridTextBoxColumn.MappingName = myDataTable.Columns[i].ColumnName;
                    if ((strList != null) && (i < strList.Count))
                        myDataGridTextBoxColumn.HeaderText = strList[i];
                    else
                        myDataGridTextBoxColumn.HeaderText = myDataGridTextBoxColumn.MappingName;
                    myGridTableStyle.GridColumnStyles.Add(myDataGridTextBoxColumn);
                }
                SetTableStyle(myGridTableStyle);
            }
            ViewDataTable = myDataTable;
        }


        public override void Button1_Func()
        {
            Form_query QueryForm = new Form_query(LangString.Get(LANG_ID.FORM_TASK_QUERY_CAPTION), QueryColumnList);
            QueryForm.ShowDialog();
            if (QueryForm.QueryString != "")
            {
                DataAccess.process_info.Load_task_restart(ref myDataTable, QueryForm.QueryString);
                UpdateView(myDataTable);
            }
        }
        public override void Button2_Func()
        {
            if (myDataTable != null && myDataTable.Rows.Count > 0)
            {
                if (GetCurrentRow() < 0)
                    return;
               
                // Starts as Yes so that, offline or when g_ReweighEnable is not "2", the redo
                // continues without a confirmation dialog.
                DialogResult dr = DialogResult.Yes;
                if (InitCommonVars.g_OnOffLine == "Online")
                {
                    if (InitCommonVars.g_ReweighEnable == "2")
                    {           
                        Form_tmp = new Form_select();
                        dr = Form_tmp.ShowDialog();
                    }

                    if (dr == DialogResult.Yes)
                    {
                        //清空本地的一些数据
                        int resultTmp = 0;
                        // Only barcode types containing 'S' ask about the material. Choosing "use"
                        // passes 1 to InvalidByTask; otherwise 0 is passed.
                        if (InitCommonVars.g_BarcodeType.IndexOf('S') >= 0)
                        {
                            if (Form_popup.ShowDialog("原料是否继续使用还是报废?", "使用", "报废") == DialogResult.Yes)
                                resultTmp = 1;
                        }

                        // Both clearing calls run before either result is checked, and both are
                        // keyed by the task number in column 0.
                        bool itemRet = DataAccess.weight_info.clearInvalidData(myDataTable.Rows[GetCurrentRow()][0].ToString());
                        bool retRet = DataAccess.weight_info.InvalidByTask(myDataTable.Rows[GetCurrentRow()][0].ToString(), resultTmp);

                        // A failure stops the redo only when g_WeightFinished is "0"; with any
                        // other value, the process record is cleared anyway.
                        if (InitCommonVars.g_WeightFinished == "0")
                        {
                            if (!itemRet || !retRet)
                            {
                                Form_popup.ShowDialog("清除数据失败,无法重新做", POPUP_BUTTONS.OK);
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Only an explicit No shows the grade message; any other non-Yes result
                        // returns silently.
                        if (dr == DialogResult.No)
                        {
                            Form_popup.ShowDialog(LANG_ID.FORM_POPUP_REDO_GRADE, POPUP_BUTTONS.OK);
                        }
                        return;
                    }
                }
                // Clears by column 4, so the restart table must keep the instruction number in
                // that position. The log entry that follows names the grade user as the confirmer
                // and is sent online only when g_OnOffLineFlag is set.
                DataAccess.process_info.Clear(myDataTable.Rows[GetCurrentRow()][4].ToString());
                //保存日志
                DataAccess.log_info.Insert(new DataAccess.LogInfo("任务重做", string.Format("任务{0}重新做,{1}确认", myDataTable.Rows[GetCurrentRow()][0].ToString(), InitCommonVars.g_Select_Grade_User), InitCommonVars.g_Select_User, InitCommonVars.g_Select_Grade_User), true, InitCommonVars.g_OnOffLine == "Online" && InitCommonVars.g_OnOffLineFlag);
            }
        }
    }
}
