/*
 * Shows task records in a grid and lets the user query, view or edit, add and delete them through
 * the soft-key buttons. The constructor loads the table once and hands it to the base view;
 * Button1_Func to Button4_Func then reload, edit or trim that same DataTable and refresh the grid.
 * Form_taskinfo_edit and Form_taskinfo_add share the EditColumns order, so EditData index 0 is the
 * task number, 3 the material code, and 5 to 7 the weight and its two error bounds. ToTaskInfo
 * turns those indices into a TaskInfo. Editing and adding work only offline; online the detail
 * form opens read-only.
 */
using InitGlobalVars;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;

namespace WELTADOR.Gui
{
    public class Form_task_info : Form_view
    {
        /// <summary>
        /// Filled by DataAccess.task_info.Load through ref and shared by reference with the add
        /// form, which refills it in place so that UpdateView shows new rows.
        /// </summary>
        DataTable myDataTable = null;
        /// <summary>
        /// Search fields offered by Button1_Func; each pairs a displayed caption with the database
        /// column it filters on.
        /// </summary>
        List<QueryColumn> QueryColumnList = new List<QueryColumn>();

        public Form_task_info()
        {
            AppFormSetSoftKeys(new String[] { "关闭.PNG", "查看 .png", "编辑.png", "新建.png", "删除.png" });
            QueryColumnList.Add(new QueryColumn("任务单号", "task_id"));
            QueryColumnList.Add(new QueryColumn("配方编码", "process_code"));
            QueryColumnList.Add(new QueryColumn("配方名称", "process_name"));
            QueryColumnList.Add(new QueryColumn("物料编码", "material_code"));
            QueryColumnList.Add(new QueryColumn("物料名称", "material_name"));
            // Columns is read right after this call without a null check, so the code relies on
            // Load assigning a table.
            DataAccess.task_info.Load(ref myDataTable);

            if (myDataTable.Columns.Count > 0)
            {
                // Captions come back by column position; when the list is null or shorter than the
                // table, the loop falls back to the column name. For example, with 8 columns and 6
                // captions, columns 6 and 7 show their own names.
                List<String> strList = LangString.Get(LANG_ID.FORM_TASK_INFO_TABLE_CAPTION, myDataTable.Columns.Count);
                DataGridTableStyle myGridTableStyle = new DataGridTableStyle();
                myGridTableStyle.MappingName = myDataTable.TableName;
                for (int i = 0; i < myDataTable.Columns.Count; i++)
                {
                    DataGridTextBoxColumn myDataGridTextBoxColumn = new DataGridTextBoxColumn();
                    // The first three columns get widths by position, and later columns by name.
                    // With g_HideWeight "4", both the material-name and material-weight columns
                    // get width -1; with "2", only the material-name column does.
                    if (i == 0)
                        myDataGridTextBoxColumn.Width = 60;
                    else if (i == 1)
                        myDataGridTextBoxColumn.Width = -10;
                    else if (i == 2)
                        myDataGridTextBoxColumn.Width = 200;
                    else if (((InitCommonVars.g_HideWeight == "2")||(InitCommonVars.g_HideWeight=="4")) && (myDataTable.Columns[i].ColumnName == "物料名称"))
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
            // An empty QueryString leaves the current rows as they are; otherwise the table is
            // reloaded with that filter.
            Form_query QueryForm = new Form_query(LangString.Get(LANG_ID.FORM_TASK_QUERY_CAPTION), QueryColumnList);
            QueryForm.ShowDialog();
            if (QueryForm.QueryString != "")
            {
                DataAccess.task_info.Load(ref myDataTable, QueryForm.QueryString);
                UpdateView(myDataTable);
            }
        }
        public override void Button2_Func()
        {
            if (myDataTable != null && myDataTable.Rows.Count > 0)
            {
                if (GetCurrentRow() < 0)
                    return;
                // With g_HideWeight "2" or "4", the detail form never opens, even when a row is
                // selected.
                if (InitCommonVars.g_HideWeight == "2"||InitCommonVars.g_HideWeight=="4")
                    return;
                // The second argument allows editing only when g_OnOffLine is not "Online". The
                // DataRow itself is passed so the edit form can write saved values straight into
                // it.
                Form Form_tmp = new Form_taskinfo_edit(myDataTable.Rows[GetCurrentRow()], InitCommonVars.g_OnOffLine == "Online" ? false : true);
                Form_tmp.ShowDialog();
                UpdateView(myDataTable);
            }
        }
        public override void Button3_Func()
        {
            if (InitCommonVars.g_OnOffLine == "Online")
            {
                // Adding is refused online with an OK popup.
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_OFFLINEFUNC_CAPTION, POPUP_BUTTONS.OK);
                return;
            }
            //新增
            Form Form_tmp = new Form_taskinfo_add(myDataTable);
            Form_tmp.ShowDialog();
            // After a successful insert, the add form refills myDataTable in place, so this
            // refresh picks up the new row.
            UpdateView(myDataTable);
        }
        public override void Button4_Func()
        {
            if (myDataTable != null && myDataTable.Rows.Count > 0)
            {
                if (GetCurrentRow() < 0)
                    return;

                // The first popup picks the scope: Yes deletes all rows and No deletes only the
                // current row. Form_select must then return Yes before anything is removed; any
                // other result leaves the data untouched.
                DialogResult dr = Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_DELETEDATA_CAPTION, InitGlobalVars.LANG_ID.FORM_POPUP_DELETEALL_CAPTION, InitGlobalVars.LANG_ID.FORM_POPUP_DELETEONE_CAPTION);
                Form Form_tmp = new Form_select();
                if (Form_tmp.ShowDialog() == DialogResult.Yes)
                {
                    if (dr == DialogResult.Yes)
                    {
                        DataAccess.task_info.Clear();
                        myDataTable.Rows.Clear();
                        UpdateView(myDataTable);
                    }
                    else if (dr == DialogResult.No)
                    {
                        // Deletes the database record keyed by the row's first column converted to
                        // int, then drops the same row from the local table so the grid matches
                        // the store.
                        DataAccess.task_info.Clear(Convert.ToInt32(myDataTable.Rows[GetCurrentRow()][0]));
                        myDataTable.Rows.RemoveAt(GetCurrentRow());
                        UpdateView(myDataTable);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Detail form for one task row; in view mode every field is disabled and the save key is
    /// blank.
    /// </summary>
    public class Form_taskinfo_edit : Form_edit
    {
        //可编辑的列：任务单号、配方、物料、物料重量和正负误差
        public static readonly string[] EditColumns = { "任务单号", "配方编码", "配方名称", "物料编码", "物料名称", "物料重量", "正误差", "负误差" };
        private DataRow EditRow;

        /// <summary>
        /// edit为false(联网)时只查看，任务明细以服务器为准
        /// </summary>
        public Form_taskinfo_edit(DataRow row, bool edit)
        {
            AppFormSetSoftKeys("关闭.PNG", "选择.PNG", edit ? "保存.png" : "", "", "");
            EditRow = row;
            EditData = new edit_struct[EditColumns.Length];
            for (int i = 0; i < EditColumns.Length; i++)
            {
                EditData[i].label = EditColumns[i];
                EditData[i].edit = row[EditColumns[i]].ToString();
                // Index 0, the task number, is never editable; with edit false, every field is
                // disabled.
                EditData[i].edit_disable = !edit || i == 0;
            }
            FormInfo = "任务明细" + (edit ? "编辑" : "查看");
            FormTip = edit ? "提示:离线时修改任务明细" : "提示:联网时任务明细由服务器下达,不能修改";
        }

        public override void Button2_Func()
        {
            UpdateEditData();
            // Field 1 is disabled only in view mode, so saving does nothing there.
            if (EditData[1].edit_disable)
                return;
            if (EditData[3].edit == "")
            {
                Form_popup.ShowDialog(LANG_ID.FORM_POPUP_MATERIALCODE_NONE);
                return;
            }
            // The weight and both error bounds must pass IsNumber before the record is built.
            if (!InitCommonVars.IsNumber(EditData[5].edit) || !InitCommonVars.IsNumber(EditData[6].edit) || !InitCommonVars.IsNumber(EditData[7].edit))
            {
                Form_popup.ShowDialog(LANG_ID.FORM_POPUP_INPUTNUMBER_CAPTION, POPUP_BUTTONS.OK);
                return;
            }
            DataAccess.TaskInfo ti = ToTaskInfo(EditData);
            // The update key is the row's first column, not the task-number field.
            ti.id = EditRow[0].ToString();
            // The local row is overwritten only when the database update reports success; the form
            // closes either way.
            if (DataAccess.task_info.Update(ti))
            {
                for (int i = 0; i < EditColumns.Length; i++)
                    EditRow[EditColumns[i]] = EditData[i].edit;
            }
            Close();
        }

        /// <summary>
        /// Also used by Form_taskinfo_add. The material code fills both material_code and
        /// position_name.
        /// </summary>
        public static DataAccess.TaskInfo ToTaskInfo(edit_struct[] data)
        {
            DataAccess.TaskInfo ti = new DataAccess.TaskInfo();
            ti.task_id = data[0].edit;
            ti.process_code = data[1].edit;
            ti.process_name = data[2].edit;
            ti.material_code = ti.position_name = data[3].edit;
            ti.material_name = data[4].edit;
            ti.material_weight = data[5].edit;
            ti.material_error_pos = data[6].edit;
            ti.material_error_neg = data[7].edit;
            return ti;
        }
    }

    public class Form_taskinfo_add : Form_edit
    {
        private DataTable myDataTable;

        public Form_taskinfo_add(DataTable table)
        {
            AppFormSetSoftKeys("关闭.PNG", "选择.PNG", "保存.png", "", "");
            myDataTable = table;
            EditData = new edit_struct[Form_taskinfo_edit.EditColumns.Length];
            for (int i = 0; i < EditData.Length; i++)
            {
                EditData[i].label = Form_taskinfo_edit.EditColumns[i];
                // Weight and the error bounds start as "0" so they pass the number check if left
                // untouched; the text fields start empty.
                EditData[i].edit = i >= 5 ? "0" : "";
            }
            FormInfo = "任务明细新增";
            FormTip = "提示:离线时新增任务明细";
        }

        public override void Button2_Func()
        {
            UpdateEditData();
            // Unlike in the edit form, the task number must be entered here.
            if (EditData[0].edit == "")
            {
                Form_popup.ShowDialog("请输入任务单号", POPUP_BUTTONS.OK);
                return;
            }
            if (EditData[3].edit == "")
            {
                Form_popup.ShowDialog(LANG_ID.FORM_POPUP_MATERIALCODE_NONE);
                return;
            }
            if (!InitCommonVars.IsNumber(EditData[5].edit) || !InitCommonVars.IsNumber(EditData[6].edit) || !InitCommonVars.IsNumber(EditData[7].edit))
            {
                Form_popup.ShowDialog(LANG_ID.FORM_POPUP_INPUTNUMBER_CAPTION, POPUP_BUTTONS.OK);
                return;
            }
            DataAccess.TaskInfo ti = Form_taskinfo_edit.ToTaskInfo(EditData);
            // id_num is the current row count plus one, e.g. "4" when the list holds 3 rows. unit
            // and product_qry start at "1", and status and closed at "0".
            ti.id_num = (myDataTable.Rows.Count + 1).ToString();
            ti.unit = "1";
            ti.product_qry = "1";
            ti.status = ti.closed = "0";
            ti.terminal_ip = InitCommonVars.g_CurrentIP;
            ti.terminal_name = DataAccess.database.TerminalCode;
            if (DataAccess.task_info.Insert(ti))
            {
                DataTable table = null;
                // The whole table is reloaded into a temporary table and copied row by row into
                // the caller's table. This keeps the same DataTable object that the list form
                // displays.
                DataAccess.task_info.Load(ref table);
                myDataTable.Rows.Clear();
                foreach (DataRow row in table.Rows)
                    myDataTable.ImportRow(row);
            }
            Close();
        }
    }
}
