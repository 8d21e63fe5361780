using InitGlobalVars;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;

namespace WELTADOR.Gui
{
    public class Form_task_info : Form_view
    {
        DataTable myDataTable = null;
        List<QueryColumn> QueryColumnList = new List<QueryColumn>();

        public Form_task_info()
        {
            AppFormSetSoftKeys(new String[] { "关闭.PNG", "查看 .png", "编辑.png", "新建.png", "删除.png" });
            QueryColumnList.Add(new QueryColumn("任务单号", "task_id"));
            QueryColumnList.Add(new QueryColumn("配方编码", "process_code"));
            QueryColumnList.Add(new QueryColumn("配方名称", "process_name"));
            QueryColumnList.Add(new QueryColumn("物料编码", "material_code"));
            QueryColumnList.Add(new QueryColumn("物料名称", "material_name"));
            DataAccess.task_info.Load(ref myDataTable);

            if (myDataTable.Columns.Count > 0)
            {
                List<String> strList = LangString.Get(LANG_ID.FORM_TASK_INFO_TABLE_CAPTION, myDataTable.Columns.Count);
                DataGridTableStyle myGridTableStyle = new DataGridTableStyle();
                myGridTableStyle.MappingName = myDataTable.TableName;
                for (int i = 0; i < myDataTable.Columns.Count; i++)
                {
                    DataGridTextBoxColumn myDataGridTextBoxColumn = new DataGridTextBoxColumn();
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
                if (InitCommonVars.g_HideWeight == "2"||InitCommonVars.g_HideWeight=="4")
                    return;
                Form Form_tmp = new Form_taskinfo_edit(myDataTable.Rows[GetCurrentRow()], InitCommonVars.g_OnOffLine == "Online" ? false : true);
                Form_tmp.ShowDialog();
                UpdateView(myDataTable);
            }
        }
        public override void Button3_Func()
        {
            if (InitCommonVars.g_OnOffLine == "Online")
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_OFFLINEFUNC_CAPTION, POPUP_BUTTONS.OK);
                return;
            }
            //新增
            Form Form_tmp = new Form_taskinfo_add(myDataTable);
            Form_tmp.ShowDialog();
            UpdateView(myDataTable);
        }
        public override void Button4_Func()
        {
            if (myDataTable != null && myDataTable.Rows.Count > 0)
            {
                if (GetCurrentRow() < 0)
                    return;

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
                        DataAccess.task_info.Clear(Convert.ToInt32(myDataTable.Rows[GetCurrentRow()][0]));
                        myDataTable.Rows.RemoveAt(GetCurrentRow());
                        UpdateView(myDataTable);
                    }
                }
            }
        }
    }
}
