using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;

namespace WELTADOR.Gui {
    /// <summary>
    /// Cycle inventory check: pick a check bill, then scan material barcodes against it.
    /// </summary>
    public class Form_material_check : Form_view {
        private DataTable myDataTable = new DataTable();
        private String CheckBill = "";
        public Form_material_check() {
            AppFormSetSoftKeys(new String[] { 
                "关闭.png",
                "开始.png",
                "",
                "",
                "输入.png"
            });

            myDataTable.Columns.Add("编号");
            myDataTable.Columns.Add("物料编码");
            myDataTable.Columns.Add("物料名称");
            myDataTable.Columns.Add("物料条码");
            myDataTable.Columns.Add("库存重量");

            DataGridTableStyle tablestyle = new DataGridTableStyle();
            tablestyle.MappingName = myDataTable.TableName;
            for (int i = 0; i < myDataTable.Columns.Count; i++) {
                DataGridTextBoxColumn columnstyle = new DataGridTextBoxColumn();
                if (i == 0)
                    columnstyle.Width = 80;
                else if (InitGlobalVars.InitCommonVars.g_HideWeight != "0" && myDataTable.Columns[i].ColumnName == "物料名称")
                    columnstyle.Width = -10;
                else
                    columnstyle.Width = 200;
                columnstyle.MappingName = myDataTable.Columns[i].ColumnName;
                columnstyle.HeaderText = myDataTable.Columns[i].ColumnName;

                tablestyle.GridColumnStyles.Add(columnstyle);
            }
            SetTableStyle(tablestyle);
            ViewDataTable = myDataTable;
        }
        //扫描
        public override void Button1_Func() {
            // Scanning needs a bill number, which only Button4 sets.
            if (CheckBill == "") {
                Form_popup.ShowDialog("请先输入周期盘库单号", POPUP_BUTTONS.OK);
                return;
            }
            // Keeps prompting after each scan until the user cancels. Any other result or an empty
            // entry just prompts again.
            while (true) {
                DialogResult Result = Form_input.ShowDialog("请输入物料条码:", true, POPUP_BUTTONS.NO);
                if ((Result == DialogResult.Yes) && (Form_input.ReturnString != "")) {
                    String Material_Serial = InitGlobalVars.InitCommonVars.GetMaterialSerialFromBarcode(Form_input.ReturnString);
                    DataAccess.MaterialInventoryState mis = DataAccess.material_inventory.GetState(Material_Serial);
                    // A row is added only when the material is found and InsertCycleCheck accepts
                    // it for this bill. Otherwise the error popup shows and scanning continues.
                    if ((mis != null) && (DataAccess.material_inventory.InsertCycleCheck(CheckBill, mis.Material_Serial))) {
                        DataRow myDataRow = myDataTable.NewRow();
                        // Row numbers start at 1 and follow the count of rows already shown.
                        myDataRow["编号"] = myDataTable.Rows.Count + 1;
                        myDataRow["物料编码"] = mis.Material_Code;
                        myDataRow["物料名称"] = mis.Material_Name;
                        myDataRow["物料条码"] = mis.Material_Serial;
                        myDataRow["库存重量"] = mis.Bal_Weight;
                        myDataTable.Rows.Add(myDataRow);
                        UpdateView(myDataTable);
                    }
                    else
                    {
                        //盘库失败
                        Form_popup.ShowDialog("该物料盘库失败,请检查...", POPUP_BUTTONS.OK);
                    }
                }
                else if (Result == DialogResult.Cancel) {
                    return;
                }

            }
        }
        //确认
        public override void Button2_Func() {
            // Without a selected bill there is nothing to confirm, so no prompt is shown.
            if (CheckBill == "")
                return;

            if (Form_popup.ShowDialog("是否确认完成该周期盘库?", POPUP_BUTTONS.OKCancel) == DialogResult.Yes) {
                if (DataAccess.material_inventory.ConfirmCycleCheck(CheckBill)) {
                    Form_popup.ShowDialog("周期盘库确认成功", POPUP_BUTTONS.OK);
                }
                else
                {
                    Form_popup.ShowDialog("周期盘库确认失败", POPUP_BUTTONS.OK);
                }
            }
        }
        //切换盘库单
        public override void Button4_Func() {
            ArrayList billList = DataAccess.material_inventory.GetCycleCheck();

            //若为空,则使用键
            if ((billList == null) || (billList.Count == 0)) {
                DialogResult Result = Form_input.ShowDialog("请输入周期盘库单号:", true,POPUP_BUTTONS.NO);
                if ((Result == DialogResult.Yes) && (Form_input.ReturnString != ""))
                    CheckBill = Form_input.ReturnString;
            }
            else
            {
                Form_select selectform = new Form_select(billList, "周期盘库单号");
                if ((selectform.ShowDialog() == DialogResult.Yes) && (selectform.SelectString1 != ""))
                    CheckBill = selectform.SelectString1;
            }
            // Runs even when the selection was cancelled, so the header always shows the current
            // CheckBill.
            UpdateView(String.Format("周期盘库单号:{0}", CheckBill));
        }
    }
}
