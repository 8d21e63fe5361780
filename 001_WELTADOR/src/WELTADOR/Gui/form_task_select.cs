/*
 * Shows the task orders currently being weighed and lets the user pick one. The pick is written to
 * the global g_TaskId and the form closes with DialogResult.Yes. TaskFilter rebuilds the shared
 * myDataTable from a task table loaded through DataAccess and a separate list of task numbers. The
 * buttons call it with a query from Form_query, or with no filter when toggling the
 * unfinished-only view.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;

namespace WELTADOR.Gui
{
    public class Form_task_select : Form_view
    {
        private System.Data.DataTable myDataTable = null;
        /// <summary>
        /// Pairs of display name and database column offered by the query dialog.
        /// </summary>
        private List<QueryColumn> QueryColumnList = new List<QueryColumn>();
        /// <summary>
        /// Read by TaskFilter itself to decide whether rows without process info are kept;
        /// Button2_Func flips it.
        /// </summary>
        private bool undone_flag = false;

        public Form_task_select()
        {
            AppFormSetSoftKeys(new String[] { "关闭.PNG", "查看.png", "未完成.png", "开始.png", "" });

            QueryColumnList.Add(new QueryColumn("任务单号", "task_id"));
            QueryColumnList.Add(new QueryColumn("配方编码", "process_code"));
            QueryColumnList.Add(new QueryColumn("配方名称", "process_name"));

            myDataTable = new DataTable();
            myDataTable.Columns.Add("编号");
            myDataTable.Columns.Add("任务单号");
            myDataTable.Columns.Add("工艺编码");
            myDataTable.Columns.Add("工艺名称");
            myDataTable.Columns.Add("产品批号");
            myDataTable.Columns.Add("配置批数");
            myDataTable.Columns.Add("配置倍率");
            myDataTable.Columns.Add("状态");
            // Localized headers. When the list is null or shorter than the column count, the
            // remaining headers fall back to the column names.
            List<string> temp = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TASK_SELECT_TABLE_CAPTION, myDataTable.Columns.Count);
            DataGridTableStyle tab_style = new DataGridTableStyle();
            tab_style.MappingName = myDataTable.TableName;

            for (int i = 0; i < myDataTable.Columns.Count; ++i)
            {
                DataGridTextBoxColumn col_style = new DataGridTextBoxColumn();
                if (i == 0)
                    col_style.Width = 60;
                else if (i == 1 || i == 3)
                    col_style.Width = 160;
                else
                    col_style.Width = 120;
                col_style.MappingName = myDataTable.Columns[i].ColumnName;
                if (temp != null && i < temp.Count)
                    col_style.HeaderText = temp[i];
                else
                    col_style.HeaderText = col_style.MappingName;
                tab_style.GridColumnStyles.Add(col_style);
            }
            SetTableStyle(tab_style);

            ViewDataTable = myDataTable;
        }

        //重写父类Form_view的button1_Func()
        public override void Button1_Func()
        {
            //物品过滤
            Form_query f = new Form_query(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_TASK_QUERY_CAPTION), QueryColumnList);
            f.ShowDialog();
            // An empty query string leaves the view unchanged. Row inclusion inside TaskFilter
            // follows the undone_flag field.
            if (f.QueryString != "")
            {
                TaskFilter(f.QueryString, false);
                UpdateView(myDataTable);
            }
        }

        //重写父类Form_view的button2_Func()
        public override void Button2_Func()
        {
            // Each press switches between all tasks and unfinished tasks only, swaps the soft key
            // images to offer the other view, and reloads without a query filter.
            undone_flag = !undone_flag;
            if (undone_flag)
                AppFormSetSoftKeys(new String[] { "EXIT.PNG", "VIEW.png", "TASK_ALL.png", "START.png", "" });
            else
                AppFormSetSoftKeys(new String[] { "EXIT.PNG", "VIEW.png", "TASK_UNDONE.png", "START.png", "" });
            TaskFilter("", undone_flag);
            UpdateView(myDataTable);
        }

        //重写父类Form_view的button3_Func()
        public override void Button3_Func()
        {
            if (myDataTable == null || myDataTable.Rows.Count <= 0 || GetCurrentRow() < 0)
                return;
            // Column 1 holds the task number copied from the loaded table.
            InitGlobalVars.InitCommonVars.g_TaskId = myDataTable.Rows[GetCurrentRow()][1].ToString();
            this.DialogResult = DialogResult.Yes;
            this.Close();
        }

        //任务过滤器，处理"未完成"情况下，同一个任务单出现多个物料配置的情景
        private void TaskFilter(string filter, bool undone)
        {
            // Rows come out in the order of the task numbers from the parameterless Load, not in
            // the order of the loaded table. Loaded rows whose task number is not in that list are
            // never shown.
            System.Data.DataTable temp = null;
            if (filter == "")
                DataAccess.task_info.Load(ref temp);
            else
                DataAccess.task_info.Load(ref temp, filter);
            //取出称量中的任务单
            List<string> lt = DataAccess.task_info.Load();
            myDataTable.Rows.Clear();
            //根据称量状态整合表格内容
            foreach (String ss in lt)
            {
                // Only the first loaded row whose column 2 matches is used, because of the break
                // below. Each listed task therefore appears at most once, even when it has several
                // material lines.
                for (int i = 0; i < temp.Rows.Count; ++i)
                {
                    if (ss == temp.Rows[i][2].ToString())
                    {
                        DataRow dr = myDataTable.NewRow();
                        dr[0] = myDataTable.Rows.Count + 1;
                        dr[1] = temp.Rows[i][2];
                        dr[2] = temp.Rows[i][3];
                        dr[3] = temp.Rows[i][4];
                        // Columns 3, 4 and 23 of the loaded table fill the process code, process
                        // name and product batch columns.
                        dr[4] = temp.Rows[i][23];

                        // A task with process info is shown as 未完成, with that info's batch count
                        // and rate, in both views. Without process info, the batch count comes
                        // from column 22, the rate is 1 and the status stays empty. Such rows are
                        // dropped while the unfinished-only view is on.
                        DataAccess.ProcessInfo pi = DataAccess.process_info.Get(dr[1].ToString());
                        if (pi != null)
                        {
                            dr[5] = pi.product_count;
                            dr[6] = pi.product_rate;
                            dr[7] = "未完成";
                            myDataTable.Rows.Add(dr);
                        }
                        else
                        {
                            dr[5] = temp.Rows[i][22];
                            dr[6] = 1;
                            if (!undone_flag)
                                myDataTable.Rows.Add(dr);
                        }
                        break;
                    }
                }
            }
        }
    }
}
