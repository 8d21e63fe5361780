/*
 * Lists material inventory records for one IO direction and supports querying, deleting,
 * relabeling and uploading them. The constructor stores io_flag, loads the matching rows into
 * myDataTable and builds the grid style. The query and whole-table delete reuse IO_Flag, so they
 * stay within the same direction. Single-row actions use base.GetCurrentRow() to index
 * myDataTable, which relies on the grid rows and the table rows staying in the same order.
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

    public class Form_material_inventory : Form_view
    {
        /// <summary>
        /// Passed to every material_inventory.Load call and to the delete-all Clear.
        /// </summary>
        public int IO_Flag;
        private DataTable myDataTable = null;
        /// <summary>
        /// Pairs each display caption with its database column name for Form_query.
        /// </summary>
        private List<QueryColumn> QueryColumnList = new List<QueryColumn>();

        public Form_material_inventory(int io_flag)
        {
            base.AppFormSetSoftKeys(new string[] { "关闭.PNG", "查看.png", "删除.png", "补打.PNG", "上传.png" });
            this.QueryColumnList.Add(new QueryColumn("物料编码", "material_code"));
            this.QueryColumnList.Add(new QueryColumn("物料名称", "material_name"));
            this.QueryColumnList.Add(new QueryColumn("物料批号", "material_batch"));
            this.QueryColumnList.Add(new QueryColumn("物料流水", "material_serial"));
            this.IO_Flag = io_flag;
            // The table is filled through the ref parameter.
            material_inventory.Load(this.IO_Flag, ref this.myDataTable);
            if (this.myDataTable.Columns.Count > 0)
            {
                DataGridTableStyle gridTableStyle = new DataGridTableStyle {
                    MappingName = this.myDataTable.TableName
                };
                List<string> list = LangString.Get(LANG_ID.FORM_MATERIAL_INVENTORY_TABLE_CAPTION, this.myDataTable.Columns.Count);
                int num = 0;
                while (num < this.myDataTable.Columns.Count)
                {
                    DataGridTextBoxColumn column = new DataGridTextBoxColumn();
                    // The first column is 60 wide and the others 200. When g_HideWeight is "2" or
                    // "4", the column named 物料名称 gets width -1 instead.
                    if (num == 0)
                    {
                        column.Width = 60;
                    }
                    else if (((InitCommonVars.g_HideWeight == "2") || (InitCommonVars.g_HideWeight == "4")) && (this.myDataTable.Columns[num].ColumnName == "物料名称"))
                    {
                        column.Width = -1;
                    }
                    else
                    {
                        column.Width = 200;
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
            Form_query form = new Form_query(LangString.Get(LANG_ID.FORM_INVENTORY_QUERY_CAPTION), this.QueryColumnList);
            form.ShowDialog();
            // An empty QueryString leaves the current rows unchanged.
            if (form.QueryString != "")
            {
                material_inventory.Load(this.IO_Flag, ref this.myDataTable, form.QueryString);
                base.UpdateView(this.myDataTable);
            }
        }

        public override void Button2_Func()
        {
            if (((this.myDataTable != null) && (this.myDataTable.Rows.Count > 0)) && (base.GetCurrentRow() >= 0))
            {
                // Yes means delete all and No means delete the selected row. The Form_select
                // confirmation is shown afterwards whatever was chosen here.
                DialogResult dialogResult = Form_popup.ShowDialog(LANG_ID.FORM_POPUP_DELETEDATA_CAPTION, LANG_ID.FORM_POPUP_DELETEALL_CAPTION, LANG_ID.FORM_POPUP_DELETEONE_CAPTION);
                Form form1 = new Form_select();
                if (form1.ShowDialog() == DialogResult.Yes)
                {
                    if (dialogResult == DialogResult.Yes)
                    {
                        // Clears only records for this IO_Flag, then empties the local table to
                        // match.
                        material_inventory.Clear(this.IO_Flag);
                        this.myDataTable.Rows.Clear();
                        base.UpdateView(this.myDataTable);
                    }
                    else if (dialogResult == DialogResult.No)
                    {
                        // A single record is deleted by the value in column 3 of the selected row.
                        material_inventory.Clear(this.myDataTable.Rows[base.GetCurrentRow()][3].ToString());
                        this.myDataTable.Rows.RemoveAt(base.GetCurrentRow());
                        base.UpdateView(this.myDataTable);
                    }
                }
            }
        }

        public override void Button3_Func()
        {
            if (((this.myDataTable != null) && (this.myDataTable.Rows.Count > 0)) && (base.GetCurrentRow() >= 0))
            {
                // Uses the same Yes=all, No=selected-row choice as the delete dialog.
                DialogResult dialogResult = Form_popup.ShowDialog(LANG_ID.FORM_POPUP_REPRINTLABEL_CONFIRM, LANG_ID.FORM_POPUP_DELETEALL_CAPTION, LANG_ID.FORM_POPUP_DELETEONE_CAPTION);
                if (dialogResult == DialogResult.Yes)
                {
                    Form_popup.Show(LANG_ID.FORM_POPUP_PRINTLABEL_CAPTION);
                    // Each row in the current table, which may be a query result, is converted and
                    // queued.
                    for (int i = 0; i < this.myDataTable.Rows.Count; i++)
                    {
                        MaterialInventory mi = material_inventory.Get(this.myDataTable, i);
                        // Tag_Flag is set to "1" on each record before it is queued for printing.
                        mi.Tag_Flag = "1";
                        if (mi != null)
                        {
                            InitGlobalVars.PrintProcess.printProcess.AddPrintData(mi, true);
                        }
                    }
                    // Closes the progress popup opened above once all records are queued.
                    Form_popup.ShowClose();
                }
                else if (dialogResult == DialogResult.No)
                {
                    Form_popup.Show(LANG_ID.FORM_POPUP_PRINTLABEL_CAPTION);
                    MaterialInventory minventory = material_inventory.Get(this.myDataTable, base.GetCurrentRow());
                    minventory.Tag_Flag = "1";
                    if (minventory != null)
                    {
                        InitGlobalVars.PrintProcess.printProcess.AddPrintData(minventory, true);
                    }
                    Form_popup.ShowClose();
                }
            }
        }

        public override void Button4_Func()
        {
            Form_popup.Show(LANG_ID.FORM_POPUP_UPLOADDATA_CAPTION);
            // The "none" message is shown only when there is nothing left to upload. Otherwise the
            // upload runs and reports success.
            if (!material_inventory.CheckUnupload())
            {
                Form_popup.ShowDialog(LANG_ID.FORM_POPUP_UPLOADDATA_NONE, POPUP_BUTTONS.OK, null);
            }
            else
            {
                material_inventory.Upload();
                Form_popup.ShowDialog(LANG_ID.FORM_POPUP_UPLOADDATA_OK, POPUP_BUTTONS.OK, null);
            }
        }
    }
}
