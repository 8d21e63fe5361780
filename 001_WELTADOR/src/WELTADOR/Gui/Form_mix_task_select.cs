/*
 * Shows the mix tasks held in the shared InitCommonVars.g_MixTaskHeadList in a grid. On the start
 * soft key, it puts the picked task into SelectMixTask and g_cur_MixTask and closes with
 * DialogResult.Yes. The table is built once in the constructor, so later changes to the list are
 * not shown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Media;
using DataAccess;
using InitGlobalVars;
using MtControls;

namespace WELTADOR.Gui
{
    public partial class Form_mix_task_select : Form_view
    {
        public DataAccess.MixTask SelectMixTask = null;
        private DataTable myDataTable = null;
        private string cur_item_code = "";

        public Form_mix_task_select()
        {
            AppFormSetSoftKeys(new string[] { "关闭", "", "","开始", "", "", "", "", "", "" });
            myDataTable = GetMixTaskTable("");


            List<string> headList = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MIX_TASK_HEAD_TABLE_CAPTION, myDataTable.Columns.Count);


            System.Windows.Forms.DataGridTableStyle booksStyle = new System.Windows.Forms.DataGridTableStyle();
            booksStyle.MappingName = myDataTable.TableName;
            for (int i = 0; i < myDataTable.Columns.Count; i++)
            {
                System.Windows.Forms.DataGridTextBoxColumn colTitle = new System.Windows.Forms.DataGridTextBoxColumn();
                // The 任务批号 column (index 4) is widened to 450; the number column is narrow.
                if (i == 0) colTitle.Width = 50;
                else if (i == 4) colTitle.Width = 450;
                else colTitle.Width = 150;
                colTitle.MappingName = myDataTable.Columns[i].ColumnName;
                if (headList != null && i < headList.Count) colTitle.HeaderText = headList[i];
                else colTitle.HeaderText = colTitle.MappingName;
                booksStyle.GridColumnStyles.Add(colTitle);
            }
            SetTableStyle(booksStyle);

            ViewDataTable = myDataTable;
        }
        /// <summary>
        /// Numbers rows from 1 and keeps only tasks whose w01_var_task contains filter; an empty
        /// filter keeps all. The foreach needs g_MixTaskHeadList to be non-null when the form is
        /// built.
        /// </summary>
        private DataTable GetMixTaskTable(string filter)
        {
            myDataTable = new DataTable();


            myDataTable.Columns.Add("编号");
            myDataTable.Columns.Add("任务单据号");
            myDataTable.Columns.Add("产品编码");
            myDataTable.Columns.Add("产品名称");
            myDataTable.Columns.Add("任务批号");

            foreach (MixTask i in InitGlobalVars.InitCommonVars.g_MixTaskHeadList)
            {
                if (filter != "" && i.w01_var_task.IndexOf(filter) < 0) continue;
                DataRow row = myDataTable.NewRow();
                row[0] = myDataTable.Rows.Count + 1;
                row[1] = i.w01_var_task;
                row[2] = i.w01_id_prod;
                row[3] = i.w01_var_prod;
                row[4] = i.w01_var_batch;

                myDataTable.Rows.Add(row);
            }

            return myDataTable;
        }
        /// <summary>
        /// Finds the list entry whose task number and batch both equal columns 1 and 4 of the
        /// current grid row, records it in g_cur_MixTask and returns its index. With no match it
        /// returns 0 without touching g_cur_MixTask, so Button3_Func then picks the first task.
        /// </summary>
        int GetCurrentRow_item()
        {
            for (int i = 0; i < InitGlobalVars.InitCommonVars.g_MixTaskHeadList.Count; i++)
            {
                if (InitGlobalVars.InitCommonVars.g_MixTaskHeadList[i].w01_var_task == myDataTable.Rows[GetCurrentRow()][1].ToString() && InitGlobalVars.InitCommonVars.g_MixTaskHeadList[i].w01_var_batch == myDataTable.Rows[GetCurrentRow()][4].ToString())
                {
                    InitGlobalVars.InitCommonVars.g_cur_MixTask = InitGlobalVars.InitCommonVars.g_MixTaskHeadList[i];
                    return i;
                }
            }
            return 0;
        }
        public override void Button3_Func()
        {
            if (InitGlobalVars.InitCommonVars.g_MixTaskHeadList != null && InitGlobalVars.InitCommonVars.g_MixTaskHeadList.Count > 0)
            {
                // Without a selected grid row, nothing is picked and the form stays open.
                if (GetCurrentRow() < 0) return;
                SelectMixTask = InitGlobalVars.InitCommonVars.g_MixTaskHeadList[GetCurrentRow_item()];
                this.DialogResult = DialogResult.Yes;

                this.Close();
            }
        }
    }
}
