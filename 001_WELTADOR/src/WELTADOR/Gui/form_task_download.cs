/*
 * Lists work to download, either as the material lines of one task (TaskInfo) or as task headers
 * (TaskHead), and returns the user's pick through SelectTaskInfo with DialogResult.Yes. The
 * constructor that is called decides the mode. Each constructor stores one list, builds a
 * DataTable and a matching grid style from it, and hands the table to the Form_view base. The
 * button handlers tell the two modes apart by which list is non-null and non-empty. Filtering
 * rebuilds the table from the stored list, and in material mode TaskDetailRows is rebuilt
 * alongside it so that a grid row index maps straight back to its TaskInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;

namespace WELTADOR.Gui
{
    public class Form_task_download : Form_view
    {
        /// <summary>
        /// Set only on a successful pick in Button3_Func: a TaskInfo in material mode, or a
        /// TaskHead in header mode. In header mode it stays null if no header matches the selected
        /// row's task number.
        /// </summary>
        public Object SelectTaskInfo = null;

        private System.Data.DataTable myDataTable = null;
        private List<DataAccess.TaskInfo> TaskDetailList = null;
        /// <summary>
        /// Runs parallel to the rows of the current material table: entry n is the TaskInfo shown
        /// in row n. It must therefore be rebuilt every time the table is.
        /// </summary>
        private List<DataAccess.TaskInfo> TaskDetailRows = new List<DataAccess.TaskInfo>();
        private List<DataAccess.TaskHead> TaskHeadList = null;

        public Form_task_download(List<DataAccess.TaskInfo> details)
        {
            AppFormSetSoftKeys(new String[] { "关闭.png", "全部.PNG", "查看.PNG", "开始.PNG", "" });
            TaskDetailList = details;
            myDataTable = GetTaskDetailTable("");

            DataGridTableStyle tab_style = new DataGridTableStyle();
            // The style binds to the table by name. The loop below gives the row number column a
            // width of 60 and every other column 120, with headers equal to the column names.
            tab_style.MappingName = myDataTable.TableName;

            for (int i = 0; i < myDataTable.Columns.Count; ++i)
            {
                DataGridTextBoxColumn col_style = new DataGridTextBoxColumn();
                if (i == 0)
                    col_style.Width = 60;
                else
                    col_style.Width = 120;
                col_style.MappingName = myDataTable.Columns[i].ColumnName;
                col_style.HeaderText = myDataTable.Columns[i].ColumnName;
                tab_style.GridColumnStyles.Add(col_style);
            }
            SetTableStyle(tab_style);

            ViewDataTable = myDataTable;
        }

        public Form_task_download(List<DataAccess.TaskHead> heads)
        {
            AppFormSetSoftKeys(new String[] { "EXIT.png", "TASK_ALL.PNG", "VIEW.PNG", "START.PNG", "" });
            TaskHeadList = heads;
            myDataTable = GetTaskHeadTable("");

            DataGridTableStyle tab_style = new DataGridTableStyle();
            tab_style.MappingName = myDataTable.TableName;

            for (int i = 0; i < myDataTable.Columns.Count; ++i)
            {
                DataGridTextBoxColumn col_style = new DataGridTextBoxColumn();
                // Column 0 is the row number. Columns 3 and 4 (process name and the joined product
                // batches) get the widest space.
                if (i == 0)
                    col_style.Width = 80;
                else if (i == 3 || i == 4)
                    col_style.Width = 320;
                else
                    col_style.Width = 150;
                col_style.MappingName = myDataTable.Columns[i].ColumnName;
                col_style.HeaderText = myDataTable.Columns[i].ColumnName;
                tab_style.GridColumnStyles.Add(col_style);
            }
            SetTableStyle(tab_style);

            ViewDataTable = myDataTable;
        }

        //重写父类Form_view的button1_Func()
        public override void Button1_Func()
        {
            // Shows the full list again by rebuilding with an empty filter; the first non-empty
            // list decides which table is built.
            if (TaskDetailList != null && TaskDetailList.Count > 0)
                UpdateView(GetTaskDetailTable(""));
            else if (TaskHeadList != null && TaskHeadList.Count > 0)
                UpdateView(GetTaskHeadTable(""));
        }

        //重写父类Form_view的button2_Func()
        public override void Button2_Func()
        {
            // Nothing changes unless the dialog returns Yes with non-empty text. The text is then
            // matched as a substring of the material code, or of the header's Formula_Code.
            if (Form_input.ShowDialog(InitGlobalVars.LANG_ID.FORM_INPUT_MATERIALCODE_CAPTION, true) == DialogResult.Yes && Form_input.ReturnString != "")
            {
                if (TaskDetailList != null && TaskDetailList.Count > 0)
                    UpdateView(GetTaskDetailTable(Form_input.ReturnString));
                else if (TaskHeadList != null && TaskHeadList.Count > 0)
                    UpdateView(GetTaskHeadTable(Form_input.ReturnString));
            }
        }

        //重写父类Form_view的button3_Func()
        public override void Button3_Func()
        {
            // Needs at least one shown row and a current selection. GetCurrentRow() indexes both
            // the table and TaskDetailRows, so it has to refer to the table built last.
            if (myDataTable == null || myDataTable.Rows.Count == 0 || GetCurrentRow() < 0)
                return;
            if (TaskDetailList != null && TaskDetailList.Count > 0)
            {
                if (Form_popup.ShowDialog("是否确认下载该物料配料信息?", POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                {
                    DataAccess.TaskInfo task = TaskDetailRows[GetCurrentRow()];
                    // Refuses the download while Load still returns entries for this task_id with
                    // the 0 argument, which the message reports as weighing not yet finished.
                    ArrayList a = DataAccess.task_info.Load(task.task_id, 0);
                    if(a != null && a.Count > 0)
                    {
                        Form_popup.ShowDialog("该任务单还未称量结束,请检查...", POPUP_BUTTONS.OK);
                        return;
                    }
                    // A positive result from DownloadById counts as success; only then is the line
                    // handed back and the form closed with Yes.
                    if (DataAccess.task_info.DownloadById(task.MTFTaskMaterialEid) > 0)
                    {
                        SelectTaskInfo = task;
                        this.DialogResult = DialogResult.Yes;
                        this.Close();
                    }
                    else
                        Form_popup.ShowDialog("下载任务失败,请检查...", POPUP_BUTTONS.OK);
                }
            }
            else if (TaskHeadList != null && TaskHeadList.Count > 0)
            {
                // Matches on the 任务单号 text of the selected row, and the first header with the same
                // Task_Id wins. The form closes with Yes even when no header matches.
                foreach (DataAccess.TaskHead task in TaskHeadList)
                {
                    if (task.Task_Id == myDataTable.Rows[GetCurrentRow()]["任务单号"].ToString())
                    {
                        SelectTaskInfo = task;
                        break;
                    }
                }
                this.DialogResult = DialogResult.Yes;
                this.Close();
            }
        }

        /// <summary>
        /// Rebuilds the six-column material table and replaces myDataTable and TaskDetailRows as a
        /// side effect. Numbers count only the kept lines: with filter "A1", lines coded "XA12",
        /// "B3" and "A15" give rows 1 and 2. A null list gives an empty table that still has its
        /// headers.
        /// </summary>
        private DataTable GetTaskDetailTable(string filter)
        {
            myDataTable = new DataTable();
            TaskDetailRows = new List<DataAccess.TaskInfo>();
            myDataTable.Columns.Add("编号");
            myDataTable.Columns.Add("物料编码");
            myDataTable.Columns.Add("物料名称");
            myDataTable.Columns.Add("物料重量");
            myDataTable.Columns.Add("正误差");
            myDataTable.Columns.Add("负误差");
            if (TaskDetailList == null)
                return myDataTable;
            foreach (DataAccess.TaskInfo task in TaskDetailList)
            {
                if (filter != "" && task.material_code.IndexOf(filter) < 0)
                    continue;
                DataRow temp = myDataTable.NewRow();
                temp[0] = myDataTable.Rows.Count + 1;
                temp[1] = task.material_code;
                temp[2] = task.material_name;
                temp[3] = task.material_weight;
                temp[4] = task.material_error_pos;
                temp[5] = task.material_error_neg;
                myDataTable.Rows.Add(temp);
                TaskDetailRows.Add(task);
            }
            return myDataTable;
        }

        /// <summary>
        /// Rebuilds the nine-column header table in myDataTable. It keeps headers whose
        /// Formula_Code contains the filter and always skips headers whose Mix_Batch is "-1".
        /// </summary>
        private DataTable GetTaskHeadTable(string filter)
        {
            myDataTable = new DataTable();
            myDataTable.Columns.Add("编号");
            myDataTable.Columns.Add("任务单号");
            myDataTable.Columns.Add("工艺编码");
            myDataTable.Columns.Add("工艺名称");
            myDataTable.Columns.Add("产品批号");
            myDataTable.Columns.Add("批次号");
            myDataTable.Columns.Add("计划投入量");
            myDataTable.Columns.Add("计划产出量");
            myDataTable.Columns.Add("产出单位");
            if (TaskHeadList == null)
                return myDataTable;
            foreach (DataAccess.TaskHead task in TaskHeadList)
            {
                if (filter != "" && task.Formula_Code.IndexOf(filter) < 0)
                    continue;
                if(task.Mix_Batch == "-1")
                {
                    continue;
                }
                DataRow temp = myDataTable.NewRow();
                temp[0] = myDataTable.Rows.Count + 1;
                temp[1] = task.Task_Id;
                temp[2] = task.Formula_Code;
                temp[3] = task.Formula_Name;
                // Product_Batch can hold several batches, which are shown comma-joined: B1 and B2
                // become "B1,B2".
                temp[4] = String.Join(",",task.Product_Batch.ToArray());
                temp[5] = task.Product_Qry;
                temp[6] = task.Product_Weight;
                temp[7] = task.MakeQty;
                temp[8] = task.MQUnit;
                myDataTable.Rows.Add(temp);
            }
            return myDataTable;
        }
    }
}
