/*
 * Lets the user pick a work order from the list given to the constructor. GetWorkOrderTable builds
 * the grid table together with myShownOrders, and Button2_Func can narrow both by product code.
 * Button3_Func returns the order behind the current row in SelectWorkOrder and closes with
 * DialogResult.Yes.
 */
using System;
using System.Windows.Forms;
using MtControls;
using System.Data;
using System.Collections.Generic;

namespace WELTADOR.Gui
{
    public class Form_work_order : Form_view
    {
        private DataTable myDataTable=null;
        private List<DataAccess.WorkOrder> myWorkOrder=null;
        /// <summary>
        /// Parallel to myDataTable rows after each rebuild: entry i is the order shown in row i.
        /// </summary>
        private List<DataAccess.WorkOrder> myShownOrders = new List<DataAccess.WorkOrder>();
        public DataAccess.WorkOrder SelectWorkOrder = null;

        public Form_work_order(List<DataAccess.WorkOrder> orders)
        {
            AppFormSetSoftKeys(new string[] { "关闭.png", "全部.PNG", "查看.PNG", "开始.PNG", "" });
            myWorkOrder=orders;
            // Sets myDataTable as a side effect, which the style loop below needs. A null list
            // passed in throws here.
            GetWorkOrderTable("");

            DataGridTableStyle ts1 = new DataGridTableStyle();
            ts1.MappingName = myDataTable.TableName;
            for (int i = 0; i < myDataTable.Columns.Count; i++)
            {
                DataGridTextBoxColumn TextCol = new DataGridTextBoxColumn();
                if (i == 0)
                    TextCol.Width = 40;
                else
                    TextCol.Width = 120;

                TextCol.MappingName = myDataTable.Columns[i].ColumnName;
                // Headers are the column names themselves, with no language lookup.
                TextCol.HeaderText = myDataTable.Columns[i].ColumnName;
                ts1.GridColumnStyles.Add(TextCol);
            }
            SetTableStyle(ts1);
            ViewDataTable = myDataTable;
        }

        public override void Button1_Func()
        {
            UpdateView(GetWorkOrderTable(""));
        }

        public override void Button2_Func()
        {
            // Filters on Product_Code containing the entered text. An empty entry or a cancelled
            // dialog keeps the current view.
            if (Form_input.ShowDialog(InitGlobalVars.LANG_ID.FORM_INPUT_MATERIALCODE_CAPTION, true) == DialogResult.Yes && Form_input.ReturnString != "")
                UpdateView(GetWorkOrderTable(Form_input.ReturnString));
        }

        public override void Button3_Func()
        {
            if (myDataTable != null && myDataTable.Rows.Count > 0)
            {
                if (GetCurrentRow() >= 0)
                {
                    SelectWorkOrder = myShownOrders[GetCurrentRow()];
                    DialogResult = DialogResult.Yes;
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Rebuilds the table and myShownOrders together, so the two stay aligned after filtering.
        /// </summary>
        private DataTable GetWorkOrderTable(string filter)
        {
            myDataTable = new DataTable();
            myShownOrders = new List<DataAccess.WorkOrder>();
            myDataTable.Columns.Add("编号");
            myDataTable.Columns.Add("物料编码");
            myDataTable.Columns.Add("物料名称");
            myDataTable.Columns.Add("物料批号");
            myDataTable.Columns.Add("状态");

            int index=0;
            foreach (DataAccess.WorkOrder workorder in myWorkOrder)
            {
                if (filter != "" && workorder.Product_Code.IndexOf(filter) < 0)
                {
                    continue;
                }
                DataRow myDataRow = myDataTable.NewRow();
                // index counts only the kept orders, so numbering has no gaps. For example, two
                // matches out of five are numbered 1 and 2.
                myDataRow[0] = index+1;
                myDataRow[1] = workorder.Product_Code;
                myDataRow[2] = workorder.Product_Name;
                myDataRow[3] = workorder.Product_Batch;
                myDataRow[4] = workorder.WorkStatus;
                myDataTable.Rows.Add(myDataRow);
                myShownOrders.Add(workorder);
                index++;
            }

            return myDataTable;
        }
    }
}
