/*
 * Shows the lines of the material-out bill held in the shared g_MaterialOutBillList as a grid.
 * myViewBills is kept in step with the grid rows, so a selected row index maps back to its bill.
 * Button5 loads a bill, scanned or picked from a list, into the shared list; Button1 and Button2
 * rebuild the view, either all lines or filtered by material code. Button3 takes the current row's
 * bill, works out which batch to issue and closes with Yes, leaving the choice in
 * SelectMaterialOutBill. Button4 completes the bill and clears the shared list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;

namespace WELTADOR.Gui {
    public class Form_material_out : Form_view {
        //[Out] 出库单数据
        public DataAccess.MaterialOutBill SelectMaterialOutBill = null;
        private DataTable myDataTable = null;
        //当前视图中各行对应的出库单数据
        private List<DataAccess.MaterialOutBill> myViewBills = new List<DataAccess.MaterialOutBill>();
        public Form_material_out() {
            AppFormSetSoftKeys(new string[] {
                "关闭.png",
                "全部.PNG",
                "查看.PNG",
                "开始.PNG",
                "停止.png",
                "选择.png"
            });
            // GetMaterialBillTable also stores the new table in myDataTable itself. Column
            // captions come from the material-in table caption set.
            myDataTable = GetMaterialBillTable("");
            List<String> l = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.
                FORM_MATERIAL_IN_TABLE_CAPTION, myDataTable.Columns.Count);

            //初始化列值,columnstyle主要用于列展示
            DataGridTableStyle tablestyle = new DataGridTableStyle();
            tablestyle.MappingName = myDataTable.TableName;
            for (int i = 0; i < myDataTable.Columns.Count; i++) {
                DataGridTextBoxColumn columnstyle = new DataGridTextBoxColumn();
                // The first column is 40 wide and the rest 150. When g_HideWeight is anything
                // other than "0", the material name column gets width -1 instead.
                if (i == 0)
                    columnstyle.Width = 40;
                else if (InitGlobalVars.InitCommonVars.g_HideWeight != "0" && myDataTable.Columns[i].ColumnName == "物料名称")
                    columnstyle.Width = -1;
                else
                    columnstyle.Width = 150;
                columnstyle.MappingName = myDataTable.Columns[i].ColumnName;
                // Falls back to the raw column name when the caption list is missing or shorter
                // than the column count.
                if (l != null && i < l.Count)
                    columnstyle.HeaderText = l[i];
                else
                    columnstyle.HeaderText = columnstyle.MappingName;
                tablestyle.GridColumnStyles.Add(columnstyle);
            }
            SetTableStyle(tablestyle);
            ViewDataTable = myDataTable;
            setUncompleteRow();
        }
        //全部
        public override void Button1_Func() {
            UpdateView(GetMaterialBillTable(""));
        }
        //查看物料
        public override void Button2_Func() {
            // Keeps only lines whose material code contains the entered text, so "A1" matches
            // "XA12".
            if ((Form_input.ShowDialog(InitGlobalVars.LANG_ID.FORM_INPUT_MATERIALCODE_CAPTION, true) == DialogResult.Yes) && (Form_input.ReturnString != "")) {
                UpdateView(GetMaterialBillTable(Form_input.ReturnString));
            }
        }
        //出库
        public override void Button3_Func() {
            // Does nothing until a bill has been loaded and a row is selected.
            if ((InitGlobalVars.InitCommonVars.g_MaterialOutBillList != null)
                && (InitGlobalVars.InitCommonVars.g_MaterialOutBillList.Count > 0)) {
                if (GetCurrentRow() < 0)
                    return;

                if ((Form_popup.ShowDialog("是否确认执行出库操作?", POPUP_BUTTONS.OKCancel) == DialogResult.Yes)) {
                    // Relies on myViewBills matching the grid rows, including when the view is
                    // filtered.
                    SelectMaterialOutBill = myViewBills[GetCurrentRow()];
                    // When MustFEFO is "0", the form closes with no batch guidance and FefoBatch
                    // is left unset.
                    if (SelectMaterialOutBill.MustFEFO == "0") {
                        DialogResult = DialogResult.Yes;
                        Close();
                        return;
                    }

                    //选择指定批次物料
                    if (!String.IsNullOrEmpty(SelectMaterialOutBill.Material_Batch)) {

                        SelectMaterialOutBill.Material_Batch = SelectMaterialOutBill.Material_Batch;
                        Form_popup.ShowDialog(String.Format("请先领用该批次物料:{0}", SelectMaterialOutBill.Material_Batch), POPUP_BUTTONS.OK);
                        DialogResult = DialogResult.Yes;
                        Close();
                        return;
                    }
                    //依据fefo判断领用该批次物料
                    ArrayList billList = DataAccess.material_inventory.GetBill(SelectMaterialOutBill.BillDetailEid, SelectMaterialOutBill.Material_Code, "", SelectMaterialOutBill.cata);

                    // Two passes over the candidates in the order GetBill returns them. The first
                    // entry with a serial (a part bag) wins outright. Only if no entry has a
                    // serial does the first entry with a batch number win. Either way its value
                    // goes into FefoBatch.
                    if ((billList != null) && (billList.Count > 0)) {
                        foreach (DataAccess.MaterialBill databill in billList) {
                            if (databill.Material_Serial != "") {
                                SelectMaterialOutBill.FefoBatch = databill.Material_Serial;
                                Form_popup.ShowDialog(String.Format("请先领用半袋物料:{0},{1}", databill.Material_Serial, databill.SArea), POPUP_BUTTONS.OK);
                                DialogResult = DialogResult.Yes;
                                Close();
                                return;
                            }
                        }
                        foreach (DataAccess.MaterialBill databill in billList) {
                            if (databill.Material_Batch != "") {
                                SelectMaterialOutBill.FefoBatch = databill.Material_Batch;
                                Form_popup.ShowDialog(String.Format("请先领用该批次物料:{0},{1}", databill.Material_Batch, databill.SArea), POPUP_BUTTONS.OK);
                                DialogResult = DialogResult.Yes;
                                Close();
                                return;
                            }
                        }
                    }
                    else
                    {
                        Form_popup.ShowDialog("该物料无推荐的批次", POPUP_BUTTONS.OK);
                    }

                    // Reached when there are no candidates or none has a serial or batch. The form
                    // still closes with Yes, and FefoBatch keeps whatever it held before.
                    DialogResult = DialogResult.Yes;
                    Close();
                }
            }
        }
        //完成
        public override void Button4_Func() {

            if ((InitGlobalVars.InitCommonVars.g_MaterialOutBillList != null)
                && (InitGlobalVars.InitCommonVars.g_MaterialOutBillList.Count > 0)) {
                // Completion uses the bill number of the first line in the shared list. The shared
                // list, the table and the view are then emptied, so Button3 and Button4 do nothing
                // until another bill is loaded.
                if (Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_INSTOREBILL_COMPLETE,
                    POPUP_BUTTONS.OKCancel) == DialogResult.Yes) {
                    DataAccess.material_inventory.CompleteMaterialOutBill(InitGlobalVars.
                        InitCommonVars.g_MaterialOutBillList[0].MIOBillNo);
                    InitGlobalVars.InitCommonVars.g_MaterialOutBillList = null;
                    myDataTable.Rows.Clear();
                    UpdateView(myDataTable);
                }
            }
        }
        //选择出库单号
        public override void Button5_Func() {
            String Mio_bill_no = "";

            //可以通过扫描单号,也可以选择
            List<DataAccess.MaterialOutBill> list = DataAccess.material_inventory.GetMaterialOutHead();
            DialogResult selectresults = DialogResult.Yes;
            // With no bill heads available the scan/select question is skipped and selectresults
            // stays Yes, so the operator goes straight to typing the number.
            if (list != null && list.Count > 0) {
                selectresults = Form_popup.ShowDialog("扫描出库单号还是选择出库单号?", "扫描", "选择");
            }
            if (selectresults == DialogResult.Yes) {
                if ((Form_input.ShowDialog("请输入出库单号", true, POPUP_BUTTONS.NO) != DialogResult.Yes) || (Form_input.ReturnString == ""))
                    return;

                Mio_bill_no = Form_input.ReturnString;
            } else {
                // Any answer other than Yes takes the list path, which offers the bill numbers of
                // all heads.
                ArrayList billList = new ArrayList();
                foreach (DataAccess.MaterialOutBill b in list)
                    billList.Add(b.MIOBillNo);

                Form_select selectform = new Form_select(billList, "出库单号");
                if ((selectform.ShowDialog() != DialogResult.Yes) || (selectform.SelectString1 == ""))
                    return;

                Mio_bill_no = selectform.SelectString1;
            }

            //依据扫描结果更新账单
            List<DataAccess.MaterialOutBill> datalist = DataAccess.material_inventory.GetMaterialOutBill(Mio_bill_no);
            // When the bill has no lines, the previously loaded list and view stay as they were.
            if ((datalist == null) || (datalist.Count == 0)) {
                Form_popup.ShowDialog("该出库单无物料出库信息,请检查...", POPUP_BUTTONS.OK);
            } else {
                InitGlobalVars.InitCommonVars.g_MaterialOutBillList = datalist;
                UpdateView(GetMaterialBillTable(""));
            }
        }
        //[In] 物料条码过滤
        private DataTable GetMaterialBillTable(String filter) {
            // Every call replaces myDataTable and clears myViewBills. The cells below are filled
            // by column position, so the order of these Add calls matters.
            myDataTable = new DataTable();
            myViewBills.Clear();
            myDataTable.Columns.Add("编号");
            myDataTable.Columns.Add("完成状态");
            myDataTable.Columns.Add("物料编码");
            myDataTable.Columns.Add("物料名称");
            myDataTable.Columns.Add("物料批号");
            myDataTable.Columns.Add("需求重量");
            myDataTable.Columns.Add("已出重量");
            myDataTable.Columns.Add("需求包数");
            myDataTable.Columns.Add("已出包数");

            // Without a loaded bill the result is an empty table that still has all nine columns.
            if (InitGlobalVars.InitCommonVars.g_MaterialOutBillList == null)
                return myDataTable;

            foreach (DataAccess.MaterialOutBill stuMio in InitGlobalVars.InitCommonVars.g_MaterialOutBillList) {
                if (filter != "") {
                    if (stuMio.Material_Code.IndexOf(filter) < 0)
                        continue;
                }

                DataRow myDataRow = myDataTable.NewRow();
                // Numbering counts only the lines kept by the filter, so the rows shown are always
                // 1, 2, 3 and so on.
                myDataRow[0] = myDataTable.Rows.Count + 1;
                // A Status of "1" shows a check mark; any other value leaves the cell blank.
                if (stuMio.Status == "1")
                    myDataRow[1] = "√";
                else
                    myDataRow[1] = "";
                myDataRow[2] = stuMio.Material_Code;
                myDataRow[3] = stuMio.Material_Name;
                myDataRow[4] = stuMio.Material_Batch;
                // The weight and quantity strings are parsed with Double.Parse, so a non-numeric
                // value throws while the table is being built.
                myDataRow[5] = Double.Parse(stuMio.Out_Weight);
                myDataRow[6] = Double.Parse(stuMio.Rec_Weight);
                myDataRow[7] = Double.Parse(stuMio.BagQty);
                myDataRow[8] = Double.Parse(stuMio.Rec_Qty);
                myDataTable.Rows.Add(myDataRow);
                myViewBills.Add(stuMio);
            }
            return myDataTable;
        }
    }
}
