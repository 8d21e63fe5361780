/*
 * Shows a read-only grid of the task detail lines passed in by the caller: one row per detail with
 * a running number, bill number, batch, item code, item name and check flag. The constructor
 * builds the DataTable first, then a matching column style, and hands both to the Form_view base
 * through SetTableStyle and ViewDataTable. Button1_Func only closes the form.
 */
using System;
using System.Windows.Forms;
using MtControls;
using System.Data;
using System.Collections.Generic;

namespace WELTADOR.Gui
{
    public class Form_filling_info : Form_view
    {
        List<DataAccess.task_detail> cur_task_details = null;

        public Form_filling_info(List<DataAccess.task_detail> task_details)
        {
            AppFormSetSoftKeys(new string[] { "关闭.PNG", "", "", "", "" });

            DataTable myDataTable = new DataTable();
            myDataTable.Columns.Add("编号");
            myDataTable.Columns.Add("任务单据号");
            myDataTable.Columns.Add("任务批号");
            myDataTable.Columns.Add("物料编码");
            myDataTable.Columns.Add("物料名称");
            myDataTable.Columns.Add("复核状态");
            cur_task_details = task_details;

            // A null or empty list still gives a table with all six columns and no rows.
            if (cur_task_details != null && cur_task_details.Count > 0)
            {
                foreach (DataAccess.task_detail detail in cur_task_details)
                {
                    DataRow myDataRow = myDataTable.NewRow();
                    // Row numbers come from the rows already added, so the third detail gets 3.
                    myDataRow[0] = myDataTable.Rows.Count + 1;
                    myDataRow[1] = detail.pr09_bill_no;
                    myDataRow[2] = detail.pr09_var_batch;
                    myDataRow[3] = detail.pr091_id_item;
                    myDataRow[4] = detail.pr091_var_item;
                    myDataRow[5] = detail.pr091_flag_checked;
                    myDataTable.Rows.Add(myDataRow);
                }

            }

            // Asks for one caption per column. Any column past the end of the returned list, or
            // every column if the list is null, uses its own column name as the header.
            List<string> captionList = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_FILLING_INFO_CAPTION, myDataTable.Columns.Count);
            DataGridTableStyle ts1 = new DataGridTableStyle();
            ts1.MappingName = myDataTable.TableName;
            for (int i = 0; i < myDataTable.Columns.Count; i++)
            {
                DataGridTextBoxColumn TextCol = new DataGridTextBoxColumn();
                // The six widths follow the column order added above, so adding or moving a column
                // means changing these indexes too.
                if (i == 0)
                    TextCol.Width = 80;
                else if (i == 1 || i == 2)
                {
                    TextCol.Width = 160;
                }
                else if (i == 3)
                    TextCol.Width = 90;
                else if (i == 4)
                    TextCol.Width = 240;
                else if (i == 5)
                    TextCol.Width = 100;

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

        public override void Button1_Func()
        {
            this.Close();
        }
    }

}
