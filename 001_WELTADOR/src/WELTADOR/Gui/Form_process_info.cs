/*
 * Lists process instruction records with query and delete support. The constructor loads every
 * record into myDataTable through a ref parameter and builds a grid style. Button1_Func replaces
 * the table with a filtered load built by Form_query. Button2_Func removes either all records or
 * the selected one, both from storage and from the local table. The view is then refreshed from
 * that table.
 */
namespace WELTADOR.Gui
{
    using DataAccess;
    using InitGlobalVars;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    public class Form_process_info : Form_view
    {
        private DataTable myDataTable = null;
        /// <summary>
        /// Three caption-to-column pairs offered in the query dialog: process_id, order_id and
        /// product_code.
        /// </summary>
        private List<QueryColumn> QueryColumnList = new List<QueryColumn>();

        public Form_process_info()
        {
            base.AppFormSetSoftKeys(new string[] { "关闭.PNG", "查看.png", "删除.png", "", "" });
            this.QueryColumnList.Add(new QueryColumn("指令单号", "process_id"));
            this.QueryColumnList.Add(new QueryColumn("指令单号", "order_id"));
            this.QueryColumnList.Add(new QueryColumn("配方编码", "product_code"));
            process_info.Load(ref this.myDataTable);
            if (this.myDataTable.Columns.Count > 0)
            {
                DataGridTableStyle gridTableStyle = new DataGridTableStyle {
                    MappingName = this.myDataTable.TableName
                };
                List<string> list = LangString.Get(LANG_ID.FORM_PROCESS_INFO_TABLE_CAPTION, this.myDataTable.Columns.Count);
                int num = 0;
                while (num < this.myDataTable.Columns.Count)
                {
                    DataGridTextBoxColumn column = new DataGridTextBoxColumn();
                    // The first column is 60 wide, the third is 200 and all others are 160.
                    if (num == 0)
                    {
                        column.Width = 60;
                    }
                    else if (num == 2)
                    {
                        column.Width = 200;
                    }
                    else
                    {
                        column.Width = 160;
                    }
                    column.MappingName = this.myDataTable.Columns[num].ColumnName;
                    if ((list != null) && (num < list.Count))
                    {
                        column.HeaderText = list[num];
                    }
                    else
                    {
                        column.HeaderText = column.MappingName;
                    }
                    gridTableStyle.GridColumnStyles.Add(column);
                    num++;
                }
                base.SetTableStyle(gridTableStyle);
            }
            base.ViewDataTable = this.myDataTable;
        }

        public override void Button1_Func()
        {
            Form_query form = new Form_query(LangString.Get(LANG_ID.FORM_PROCESS_QUERY_CAPTION), this.QueryColumnList);
            form.ShowDialog();
            // Reloads only when the dialog produced a non-empty filter.
            if (form.QueryString != "")
            {
                process_info.Load(ref this.myDataTable, form.QueryString);
                base.UpdateView(this.myDataTable);
            }
        }

        public override void Button2_Func()
        {
            if (((this.myDataTable != null) && (this.myDataTable.Rows.Count > 0)) && (base.GetCurrentRow() >= 0))
            {
                // The delete dialog returns Yes for all records and No for the selected one;
                // Form_select must then confirm.
                DialogResult dialogResult = Form_popup.ShowDialog(LANG_ID.FORM_POPUP_DELETEDATA_CAPTION, LANG_ID.FORM_POPUP_DELETEALL_CAPTION, LANG_ID.FORM_POPUP_DELETEONE_CAPTION);
                Form form1 = new Form_select();
                if (form1.ShowDialog() == DialogResult.Yes)
                {
                    if (dialogResult == DialogResult.Yes)
                    {
                        process_info.Clear();
                        this.myDataTable.Rows.Clear();
                        base.UpdateView(this.myDataTable);
                    }
                    else if (dialogResult == DialogResult.No)
                    {
                        // A single record is deleted by the value in column 1 of the selected row.
                        // The local row is then removed so the grid matches without a reload.
                        process_info.Clear(this.myDataTable.Rows[base.GetCurrentRow()][1].ToString());
                        this.myDataTable.Rows.RemoveAt(base.GetCurrentRow());
                        base.UpdateView(this.myDataTable);
                    }
                }
            }
        }
    }
}
