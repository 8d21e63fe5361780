/*
 * Lists recorded feeding checks and lets the user query, delete, reprint labels and upload them.
 * The constructor loads all records and builds column styles. Depending on the global
 * weight-hiding setting, some columns get width -10 instead of 150. Button1_Func reloads the same
 * table through Form_query using QueryColumnList. Reprinting first reloads the selected record
 * from storage and sends it to the print routine in a form that depends on the global MFS mode.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace WELTADOR.Gui
{
    public class Form_check_info : Form_view
    {
        DataTable myDataTable = null;
        /// <summary>
        /// Query fields offered to Form_query, each pairing a display label with a storage column;
        /// only the time field is given the "DateTime" type.
        /// </summary>
        List<QueryColumn> QueryColumnList = new List<QueryColumn>();

        public Form_check_info()
        {
            AppFormSetSoftKeys("关闭.PNG", "查看.png", "删除.png", "重新打印.png", "上传.png");

            QueryColumnList.Add(new QueryColumn("投料时间", "weight_time", "DateTime"));
            QueryColumnList.Add(new QueryColumn("任务单号", "task_id"));
            QueryColumnList.Add(new QueryColumn("配方编码", "process_code"));
            QueryColumnList.Add(new QueryColumn("物料编码", "material_code"));
            QueryColumnList.Add(new QueryColumn("投料人员", "w_user"));

            DataAccess.check_info.Load(ref myDataTable);

            if (myDataTable.Columns.Count > 0)
            {
                List<string> table_caption = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_CHECK_INFO_TABLE_CAPTION, myDataTable.Columns.Count);
                DataGridTableStyle ts1 = new DataGridTableStyle();
                ts1.MappingName = myDataTable.TableName;

                for (int i = 0; i < myDataTable.Columns.Count; i++)
                {
                    // Create text box on anonymous object in GridColumnStyle  
                    DataGridTextBoxColumn col1 = new DataGridTextBoxColumn();

                    // Setting "2" or "4" gives the material-name column width -10, and "4" also
                    // does so for the two weight columns; any other value leaves all columns at
                    // 150.
                    if((InitGlobalVars.InitCommonVars.g_HideWeight == "2" || 
                        InitGlobalVars.InitCommonVars.g_HideWeight == "4") &&
                        myDataTable.Columns[i].ColumnName == "物料名称")
                        col1.Width = -10;
                    else if(InitGlobalVars.InitCommonVars.g_HideWeight == "4" &&
                        (myDataTable.Columns[i].ColumnName == "标准重量" ||
                        myDataTable.Columns[i].ColumnName == "称重重量") )
                        col1.Width = -10;
                   else
                        col1.Width = 150;
                    col1.MappingName = myDataTable.Columns[i].ColumnName;

                    if (table_caption != null && i < table_caption.Count)
                        col1.HeaderText = table_caption[i];
                    else
                        col1.HeaderText = col1.MappingName;

                    ts1.GridColumnStyles.Add(col1);
                }

                SetTableStyle(ts1);
            }

            ViewDataTable = myDataTable;
        }

        public override void Button1_Func()
        {
            Form_query f = new Form_query("投料数据查询菜单", QueryColumnList);
            f.ShowDialog();

            // An empty QueryString leaves the current table untouched; otherwise the table is
            // reloaded with that filter.
            if (f.QueryString != "")
            {
                DataAccess.check_info.Load(ref myDataTable, f.QueryString);
                UpdateView(myDataTable);
            }

        }

        public override void Button2_Func()
        {
            if (myDataTable != null && myDataTable.Rows.Count > 0 && GetCurrentRow() >= 0)
            {
                DialogResult res = Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_DELETEDATA_CAPTION, InitGlobalVars.LANG_ID.FORM_POPUP_DELETEALL_CAPTION, InitGlobalVars.LANG_ID.FORM_POPUP_DELETEONE_CAPTION);
                Form f = new Form_select();

                if (f.ShowDialog() == System.Windows.Forms.DialogResult.Yes)
                {
                    if (res == DialogResult.Yes)
                    {
                        DataAccess.check_info.Clear();
                        myDataTable.Rows.Clear();
                        UpdateView(myDataTable);
                    }
                    else if (res == DialogResult.No)
                    {
                        // Single deletes are keyed by the column named 复核流水号, not by position, so
                        // the loaded table must contain that column.
                        DataAccess.check_info.Clear(myDataTable.Rows[GetCurrentRow()]["复核流水号"].ToString());
                        myDataTable.Rows.RemoveAt(GetCurrentRow());
                        UpdateView(myDataTable);
                    }
                }
            }
        }

        public override void Button3_Func()
        {
            if(myDataTable != null && myDataTable.Rows.Count > 0 && GetCurrentRow() >= 0)
            {
                Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTLABEL_CAPTION);
                if (InitGlobalVars.InitCommonVars.g_MfsType == InitGlobalVars.MFS.MIX)
                {
                    // In MIX mode the record is reloaded by the id in column 0. Single quotes are
                    // doubled inside the quoted literal, so a'b becomes a''b. The first result is
                    // printed.
                    System.Collections.ArrayList arraylist = DataAccess.check_info.Load(string.Format("id='{0}'", myDataTable.Rows[GetCurrentRow()][0].ToString().Replace("'", "''")));
                    InitGlobalVars.PrintProcess.ProcessPrintData((DataAccess.CheckInfo)arraylist[0], true);
                }
                else if (InitGlobalVars.InitCommonVars.g_MfsType == InitGlobalVars.MFS.TURN)
                {
                    // In TURN mode every record with the task id from column 2 is loaded and
                    // wrapped in a MixProcess with an empty first list before printing.
                    System.Collections.ArrayList arraylist = DataAccess.check_info.Load(string.Format("Task_id='{0}'", myDataTable.Rows[GetCurrentRow()][2].ToString().Replace("'", "''")));
                    InitGlobalVars.MixProcess mix = new InitGlobalVars.MixProcess(new System.Collections.ArrayList(), arraylist);
                    InitGlobalVars.PrintProcess.ProcessPrintData(mix, true);
                }
                Form_popup.ShowClose();

            }
        }

        public override void Button4_Func()
        {
            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_UPLOADDATA_CAPTION);
            // Upload runs only when CheckUnupload reports pending records; otherwise a "nothing to
            // upload" message is shown.
            if (!DataAccess.check_info.CheckUnupload())
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_UPLOADDATA_NONE, POPUP_BUTTONS.OK);
            }
            else
            {
                DataAccess.check_info.Upload();
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_UPLOADDATA_OK, POPUP_BUTTONS.OK);
            }
        }

    }
}
