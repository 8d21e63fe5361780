/*
 * Shows tasks in a grid where the operator marks which ones to ignore, then saves the marks. The
 * constructor builds a DataTable with one row per task, in list order, and styles its columns. A
 * click in the second column flips both the row's check mark and the matching task's
 * material_batch flag, so the table and the task list stay in step. Confirming passes the whole
 * list to task_info.SetTaskIgnoreFlag and closes with DialogResult.Yes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using IND880.Advance.APIClient;
using DataAccess;


namespace WELTADOR.Gui
{
    public class Form_weight_task_ignore : Form_view
    {
        /// <summary>
        /// Task list passed in by the caller; the ignore toggles change its items in place.
        /// </summary>
        private List<TaskHead_New> tasks = null;
        public TaskHead_New SelectWeightTask = null;
        private DataTable myDataTable = null;
        private String cur_item_code = "";

        public Form_weight_task_ignore(List<TaskHead_New> info)
        {
            AppFormSetSoftKeys(new string[] { "关闭", "", "", "确定", "", "", "", "", "", "" });
            tasks = info;

            myDataTable = GetMixTaskTable();
            // Header captions are looked up for as many columns as the table has; any missing
            // caption falls back to the column name.
            List<string> lan = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MIX_TASK_HEAD_TABLE_CAPTION, myDataTable.Columns.Count);
            DataGridTableStyle my = new DataGridTableStyle();
            my.MappingName = myDataTable.TableName;
            for (int i = 0; i < myDataTable.Columns.Count; i++)
            {
                DataGridTextBoxColumn TextCol = new DataGridTextBoxColumn();
                // The number and ignore columns are 50 px wide each, so the ignore column spans x
                // 50 to 100, the range MouseClick_Func tests; the batch column gets 450 px.
                if (i == 0 || i == 1)
                    TextCol.Width = 50;
                else if (i == 5)
                    TextCol.Width = 450;
                else
                    TextCol.Width = 150;
                TextCol.MappingName = myDataTable.Columns[i].ColumnName;
                if (lan != null && i < lan.Count)
                    TextCol.HeaderText = lan[i];
                else
                    TextCol.HeaderText = TextCol.MappingName;
                my.GridColumnStyles.Add(TextCol);
            }
            SetTableStyle(my);
            ViewDataTable = myDataTable;
        }

        private DataTable GetMixTaskTable()
        {
            //初始化DATATABLE
            myDataTable = new DataTable();
            myDataTable.Columns.Add("编号");
            myDataTable.Columns.Add("忽略项");
            myDataTable.Columns.Add("任务单据号");
            myDataTable.Columns.Add("产品编码");
            myDataTable.Columns.Add("产品名称");
            myDataTable.Columns.Add("任务批号");
            //添加行内容
            foreach (TaskHead_New item in tasks)
            {
                DataRow item_row = myDataTable.NewRow();
                // Numbering starts at 1, because the first task is added while the table is still
                // empty.
                item_row[0] = myDataTable.Rows.Count + 1;
                // Only a material_batch of "1" counts as ignored and shows a check.
                if (item.material_batch == "1")
                    item_row[1] = "√";
                else
                    item_row[1] = "";
                item_row[2] = item.bill_no;
                item_row[3] = item.id_product;
                item_row[4] = item.var_product;
                item_row[5] = item.var_batches;
                myDataTable.Rows.Add(item_row);
            }
            return myDataTable;
        }

        /// <summary>
        /// Finds the task whose bill number and batch match the selected row; if none matches it
        /// returns 0.
        /// </summary>
        private int GetCurrentRow_item()
        {
            for (int i = 0; i < tasks.Count; i++)
            {
                if ((object)tasks[i].bill_no == myDataTable.Rows[GetCurrentRow()][2] && (object)tasks[i].var_batches == myDataTable.Rows[GetCurrentRow()][5])
                {
                    return i;
                }
            }
            return 0;
        }

        public override void Button3_Func()
        {
            // With no tasks, the confirm key does nothing and the form stays open.
            if (tasks != null && tasks.Count > 0)
            {
                task_info.SetTaskIgnoreFlag(tasks);
                DialogResult = DialogResult.Yes;
                Close();
            }
        }

        public override void MouseClick_Func(int x, int y)
        {
            int select_row = GetCurrentRow();
            if (select_row == -1)
                return;
            if (x < 50 || x > 100)
                return;
            // Rows are taken as 32 px high below a 32 px header, so with 3 tasks only clicks with
            // y from 32 to 128 count.
            if (y < 32 || y > (tasks.Count + 1) * 32)
                return;
            myDataTable.Rows[select_row][1] = myDataTable.Rows[select_row][1].ToString() == "√" ? "" : "√";
            // select_row indexes tasks directly, which relies on rows having been added in list
            // order.
            tasks[select_row].material_batch = tasks[select_row].material_batch == "1" ? "" : "1";
            UpdateView();
        }

    }
}
