/*
 * Lets the user pick one weighing task from the given list. The constructor builds the table
 * through GetMixTaskTable, styles it with localized headers, and keeps the list in tasks.
 * Button3_Func maps the current grid row back to an entry in tasks, stores it in SelectWeightTask,
 * and closes with DialogResult.Yes.
 */
using System;
using System.Windows.Forms;
using MtControls;
using System.Data;
using System.Collections.Generic;

namespace WELTADOR.Gui
{
    public class Form_weight_task_select : Form_view
    {
        /// <summary>
        /// Assigned only at the end of the constructor. Until then Button3_Func sees null and does
        /// nothing.
        /// </summary>
        private List<DataAccess.TaskHead_New> tasks=null;
        public DataAccess.TaskHead_New SelectWeightTask = null;
        private DataTable myDataTable = null;
        private string cur_item_code = "";

        public Form_weight_task_select(List<DataAccess.TaskHead_New> info)
        {
            AppFormSetSoftKeys(new string[] { "关闭", "", "", "选择", "", "", "", "", "", "" });

            // The constructor passes an empty filter, so every task gets a row.
            myDataTable = GetMixTaskTable(info, "");

            List<string> captionList = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MIX_TASK_HEAD_TABLE_CAPTION, myDataTable.Columns.Count);
            DataGridTableStyle ts1 = new DataGridTableStyle();
            ts1.MappingName = myDataTable.TableName;
            for (int i = 0; i < myDataTable.Columns.Count; i++)
            {
                DataGridTextBoxColumn TextCol = new DataGridTextBoxColumn();
                // Bill number, product name and batch (indexes 1, 3 and 4) get the wide 450 width.
                // Index 0 gets 50 and the product code gets 150.
                if (i == 0)
                    TextCol.Width = 50;
                else if (i == 1)
                    TextCol.Width = 450;
                else if (i == 3)
                    TextCol.Width = 450;
                else if (i == 4)
                    TextCol.Width = 450;
                else
                    TextCol.Width = 150;

                TextCol.MappingName = myDataTable.Columns[i].ColumnName;
                if (captionList != null && i < captionList.Count)
                    TextCol.HeaderText = captionList[i];
                else
                    TextCol.HeaderText = TextCol.MappingName;
                ts1.GridColumnStyles.Add(TextCol);
            }
            SetTableStyle(ts1);
            ViewDataTable = myDataTable;
            tasks = info;
        }

        /// <summary>
        /// Rebuilds myDataTable with one row per task whose bill_no contains filter, numbered from
        /// 1 over the kept rows, and returns it. An empty filter keeps all tasks.
        /// </summary>
        private DataTable GetMixTaskTable(List<DataAccess.TaskHead_New> info, string filter)
        {
            myDataTable = new DataTable();
            myDataTable.Columns.Add("编号");
            myDataTable.Columns.Add("任务单据号");
            myDataTable.Columns.Add("产品编码");
            myDataTable.Columns.Add("产品名称");
            myDataTable.Columns.Add("任务批号");

            foreach (DataAccess.TaskHead_New t in info)
            {
                if (filter != "" && t.bill_no.IndexOf(filter) < 0)
                {
                    continue;
                }
                DataRow myDataRow = myDataTable.NewRow();
                myDataRow[0] = myDataTable.Rows.Count + 1;
                myDataRow[1] = t.bill_no;
                myDataRow[2] = t.id_product;
                myDataRow[3] = t.var_product;
                myDataRow[4] = t.var_batches;
                myDataTable.Rows.Add(myDataRow);
            }
            return myDataTable;
        }

        /// <summary>
        /// Looks through tasks for the entry whose bill number and batch compare equal to cells 1
        /// and 4 of the current row, instead of using the row index directly. It returns 0 when no
        /// entry matches, so the first task is chosen.
        /// </summary>
        private int GetCurrentRow_item()
        {
            for (int i = 0; i < tasks.Count; i++)
            {
                if (tasks[i].bill_no == myDataTable.Rows[GetCurrentRow()][1] && tasks[i].var_batches == myDataTable.Rows[GetCurrentRow()][4])
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// A selection needs a non-empty list and a current row.
        /// </summary>
        public override void Button3_Func()
        {
            if (tasks != null && tasks.Count > 0)
            {
                if (GetCurrentRow() >= 0)
                {
                    SelectWeightTask = tasks[GetCurrentRow_item()];
                    DialogResult = DialogResult.Yes;
                    this.Close();
                }
            }
        }
    }
}
