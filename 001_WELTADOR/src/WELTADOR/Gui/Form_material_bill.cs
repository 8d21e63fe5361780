/*
 * Lists the material lines held in the shared InitCommonVars.g_MaterialBillList as a grid, either
 * as an issue view or as a return view, chosen once by the constructor flag. GetMaterialBillTable
 * rebuilds both the grid table and myBillList from that shared list. The two are kept
 * index-aligned, so a grid row number picks the matching bill. The button handlers filter or
 * reload the list, load a different bill by its number, recommend a batch or serial for the
 * selected line, or post a manual pick against it. The handlers that pick a line close the form
 * with DialogResult.Yes and leave the chosen bill in SelectMaterialBill, with FefoBatch set for
 * the caller.
 */
using System;
using System.Windows.Forms;
using MtControls;
using System.Data;
using System.Collections;
using System.Collections.Generic;

namespace WELTADOR.Gui
{
    public class Form_material_bill : Form_view
    {
        /// <summary>
        /// Fixed by the constructor. Every rebuild passes it on, so the column layout stays the
        /// same for the life of the form.
        /// </summary>
        public bool IsBack;
        private DataTable myDataTable = null;
        /// <summary>
        /// Set by Button3_Func and Button7_Func to the bill behind the current grid row. It is the
        /// form's result for the caller after a Yes close.
        /// </summary>
        public DataAccess.MaterialBill SelectMaterialBill = null;
        /// <summary>
        /// Parallel to myDataTable rows: entry i is the bill shown in row i, because
        /// GetMaterialBillTable adds the row and the bill together.
        /// </summary>
        private List<DataAccess.MaterialBill> myBillList = new List<DataAccess.MaterialBill>();

        /// <summary>
        /// The return view gets only two active soft keys, while the issue view gets more.
        /// </summary>
        public Form_material_bill(bool isBack)
        {
            if (!isBack)
                AppFormSetSoftKeys(new string[] { "关闭.png", "全部.PNG", "查看.PNG", "开始.PNG", "选择.png", "", "", "打印.PNG", "重置.png" });
            else
                AppFormSetSoftKeys(new string[] { "关闭.png", "", "", "", "选择.png", "", "", "", "重置.png" });

            IsBack = isBack;

            // Fills myDataTable before the column styles are built, because the loop below reads
            // its column count and names. A null g_MaterialBillList throws here.
            GetMaterialBillTable("", IsBack);

            // Headers come from the language table by position, and fall back to the column name
            // when no caption exists for that index.
            List<string> captionList = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_PROGRESS_STORE_TABLE_CAPTION, myDataTable.Columns.Count);
            DataGridTableStyle ts1 = new DataGridTableStyle();
            ts1.MappingName = myDataTable.TableName;
            for (int i = 0; i < myDataTable.Columns.Count; i++)
            {
                DataGridTextBoxColumn TextCol = new DataGridTextBoxColumn();
                // Conditions are checked in order, so the first two columns always keep their
                // width even when a hide setting would match them.
                if (i == 0)
                    TextCol.Width = 80;
                else if (i == 1)
                    TextCol.Width = 100;
                else if (InitGlobalVars.InitCommonVars.g_HideWeight != "0" && myDataTable.Columns[i].ColumnName == "物料名称")
                    TextCol.Width = -10;
                else if ((InitGlobalVars.InitCommonVars.g_HideWeight == "3" || InitGlobalVars.InitCommonVars.g_HideWeight == "4") && myDataTable.Columns[i].ColumnName == "领用信息")
                    TextCol.Width = -10;
                else if (IsBack && (i == 4 || i == 5))
                    TextCol.Width = -10;
                else if (i == 10 || i == 11)
                    TextCol.Width = 200;
                else
                    TextCol.Width = 150;

                TextCol.MappingName = myDataTable.Columns[i].ColumnName;
                if (captionList != null && i < captionList.Count)
                    TextCol.HeaderText = captionList[i];
                else
                    TextCol.HeaderText = TextCol.MappingName;
                ts1.GridColumnStyles.Add(TextCol);
            }
            SetTableStyle(ts1);
            ViewDataTable = myDataTable;
            setUncompleteRow();
        }

        /// <summary>
        /// Rebuilds the grid from the whole shared list with no filter, which undoes a code search.
        /// </summary>
        public override void Button1_Func()
        {
            UpdateView(GetMaterialBillTable("", IsBack));
        }

        /// <summary>
        /// Keeps only lines whose material code contains the entered text, for example "A1" matches
        /// "XA12". An empty entry or a cancelled dialog leaves the view unchanged.
        /// </summary>
        public override void Button2_Func()
        {
            if (Form_input.ShowDialog(InitGlobalVars.LANG_ID.FORM_INPUT_MATERIALCODE_CAPTION, true) == DialogResult.Yes && Form_input.ReturnString != "")
            {
                UpdateView(GetMaterialBillTable(Form_input.ReturnString, IsBack));
            }
        }

        /// <summary>
        /// Finds the batch to take for the selected line and returns it through
        /// SelectMaterialBill.FefoBatch. When a batch is found, the form closes with Yes after
        /// telling the user which one.
        /// </summary>
        public override void Button3_Func()
        {
            if (myDataTable != null && myDataTable.Rows.Count > 0)
            {
                if (GetCurrentRow() >= 0)
                {
                    SelectMaterialBill = myBillList[GetCurrentRow()];
                    // Lines with MLevel "3" or "6" need confirmation first. After confirming, they
                    // skip the bill's own batch check and go straight to the lookup below.
                    if (SelectMaterialBill.MLevel == "3" || SelectMaterialBill.MLevel == "6")
                    {
                        if (Form_popup.ShowDialog("该物料无需领料,是否确认",POPUP_BUTTONS.OKCancel) != DialogResult.Yes)
                        {
                            return;
                        }

                    }
                    else if (!string.IsNullOrEmpty(SelectMaterialBill.Material_Batch))
                    {
                        SelectMaterialBill.FefoBatch = SelectMaterialBill.Material_Batch;
                        Form_popup.ShowDialog(string.Format("请先领用该批次物料:{0}", SelectMaterialBill.Material_Batch), POPUP_BUTTONS.OK);
                        DialogResult = System.Windows.Forms.DialogResult.Yes;
                        this.Close();
                        return;
                    }
                    // The lookup uses the first bill's Task_ID and the row's code, supplier and
                    // item number. The last two columns exist only in the issue view, so in the
                    // return view this lookup would fail on the missing columns.
                    ArrayList tempArray = DataAccess.material_inventory.GetBill(InitGlobalVars.InitCommonVars.g_MaterialBillList[0].Task_ID, myDataTable.Rows[GetCurrentRow()]["物料编码"].ToString(), myDataTable.Rows[GetCurrentRow()]["供应商"].ToString(), myDataTable.Rows[GetCurrentRow()]["货号"].ToString());
                    if (tempArray != null && tempArray.Count > 0)
                    {
                        //先领半桶
                        foreach (DataAccess.MaterialBill temp in tempArray)
                        {
                            if (temp.Material_Serial != "")
                            {
                                SelectMaterialBill.FefoBatch = temp.Material_Serial;
                                Form_popup.ShowDialog(string.Format("请先领用半袋物料:{0},{1}", temp.Material_Serial,temp.SArea), POPUP_BUTTONS.OK);
                                DialogResult = System.Windows.Forms.DialogResult.Yes;
                                this.Close();
                                return;
                            }
                        }
                        // Runs only when no entry has a serial. If no entry has a batch either,
                        // the method ends with no message and the form stays open.
                        foreach (DataAccess.MaterialBill temp in tempArray)
                        {
                            if (temp.Material_Batch != "")
                            {
                                SelectMaterialBill.FefoBatch = temp.Material_Batch;
                                Form_popup.ShowDialog(string.Format("请先领用该批次物料:{0},{1}", temp.Material_Batch, temp.SArea), POPUP_BUTTONS.OK);
                                DialogResult = System.Windows.Forms.DialogResult.Yes;
                                this.Close();
                                return;
                            }
                        }
                    }
                    else
                    {
                        Form_popup.ShowDialog("该物料无推荐的批次", POPUP_BUTTONS.OK);
                    }
                }
            }
        }

        /// <summary>
        /// Loads another material bill into the shared list. The user either scans or types its
        /// number, or picks it from the available bill heads.
        /// </summary>
        public override void Button4_Func()
        {
            string code = "";

            List<DataAccess.MaterialBill> headList = DataAccess.material_inventory.GetBillHead();

            DialogResult result = DialogResult.Yes;
            // With no heads available, result stays Yes and the typed entry is the only path, so
            // the select branch never meets a null or empty headList.
            if (headList != null && headList.Count > 0)
            {
                result = Form_popup.ShowDialog("扫描领料单号还是选择领料单号?", "扫描", "选择");
            }

            if (result == DialogResult.Yes)
            {
                if (Form_input.ShowDialog("请输入领料单号", true, POPUP_BUTTONS.NO) != DialogResult.Yes || Form_input.ReturnString == "")
                    return;
                code = Form_input.ReturnString;
            }
            else
            {
                ArrayList taskList = new ArrayList();
                foreach (DataAccess.MaterialBill head in headList)
                    taskList.Add(head.Task_ID);
                Form form = new Form_select(taskList, "领料单号");
                if (form.ShowDialog() != DialogResult.Yes || ((Form_select)form).SelectString1 == "")
                    return;
                code = ((Form_select)form).SelectString1;
            }

            // An unknown number leaves the shared list and the grid as they were and only shows a
            // message.
            List<DataAccess.MaterialBill> tempList = DataAccess.material_inventory.GetBill(code);
            if (tempList == null || tempList.Count == 0)
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_NOTASKBILL_CAPTION, POPUP_BUTTONS.OK, null);
            }
            else
            {
                // Replaces the shared list for every screen that reads it, then rebuilds with no
                // filter.
                InitGlobalVars.InitCommonVars.g_MaterialBillList = tempList;
                UpdateView(GetMaterialBillTable("", IsBack));
            }
        }

        /// <summary>
        /// Posts a manual pick: the user chooses one stocked serial of the selected line's
        /// material, and it is uploaded as an outgoing inventory record.
        /// </summary>
        public override void Button7_Func()
        {
            if (myDataTable != null && myDataTable.Rows.Count > 0)
            {
                if (GetCurrentRow() >= 0)
                {
                    SelectMaterialBill = myBillList[GetCurrentRow()];

                    // The current row is reused for the write-back further down, so the grid
                    // selection must not change while the dialogs are open.
                    List<string> serialList = DataAccess.material_inventory.GetMaterialSerial(SelectMaterialBill.Material_Code);
                    if (serialList == null || serialList.Count == 0)
                    {
                        Form_popup.ShowDialog("该物料无推荐的批次", POPUP_BUTTONS.OK);
                        return;
                    }

                    Form form = new Form_select(new ArrayList(serialList.ToArray()), "物料流水号");
                    if (form.ShowDialog() == DialogResult.Yes && ((Form_select)form).SelectString1 != "")
                    {
                        // A serial with no stock state ends the action silently.
                        DataAccess.MaterialInventoryState tempState = DataAccess.material_inventory.GetState(((Form_select)form).SelectString1);
                        if (tempState != null)
                        {
                            DataAccess.MaterialInventory tempInventory = new DataAccess.MaterialInventory();
                            tempInventory.Material_Batch = tempState.Material_Batch;
                            tempInventory.Material_Serial = tempState.Material_Serial;
                            tempInventory.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                            tempInventory.Material_Code = tempState.Material_Code;
                            tempInventory.Material_Name = tempState.Material_Name;
                            tempInventory.Position_Name = tempState.Position_Name;
                            tempInventory.Qty = tempState.Qty;
                            tempInventory.BagType = tempState.BagType;
                            // Gross is tare plus balance, for example "1.5" and "23.5" give "25".
                            // Either field being non-numeric throws.
                            tempInventory.Gross_Weight = (float.Parse(tempState.Tare_Weight) + float.Parse(tempState.Bal_Weight)).ToString();
                            tempInventory.Tare_Weight = tempState.Tare_Weight;
                            tempInventory.Net_Weight = tempState.Bal_Weight;
                            tempInventory.MUnit = tempState.MUnit;
                            tempInventory.Expire = tempState.Expire;
                            tempInventory.Box_Weight = "0";
                            tempInventory.Supplier_Code = tempState.Supplier_Code;
                            tempInventory.Supplier_Name = tempState.Supplier_Name;
                            tempInventory.Terminal_IP = InitGlobalVars.InitCommonVars.g_CurrentIP;
                            tempInventory.Terminal_Name = "";
                            tempInventory.Scale_Code = "Scale1";
                            tempInventory.W_User = InitGlobalVars.InitCommonVars.g_Select_User;
                            tempInventory.C_User = InitGlobalVars.InitCommonVars.g_Select_Check_User;
                            tempInventory.Weight_Time = InitGlobalVars.InitCommonVars.GetCurrentTime();
                            // The bill detail id goes into Remark, which ties the uploaded record
                            // to this bill line.
                            tempInventory.Remark = SelectMaterialBill.BillDetailEid;
                            tempInventory.Store_Area = tempState.Store_Area;
                            tempInventory.Tag_Flag = "0";
                            tempInventory.Upload = "0";
                            tempInventory.IO_Flag = "1";

                            // Only a positive upload result updates the in-memory bill and the
                            // grid. Otherwise nothing changes and no message is shown.
                            if ((int)DataAccess.material_inventory.Upload(tempInventory) > 0)
                            {
                                Form_popup.ShowDialog("该物料领料成功", POPUP_BUTTONS.OK);
                                // Adds the picked quantity and net weight to the bill's running
                                // totals. For example, Out_Weight "30" plus Net_Weight "20" gives
                                // "50".
                                SelectMaterialBill.Out_Qty = (double.Parse(SelectMaterialBill.Out_Qty) + double.Parse(tempInventory.Qty)).ToString();
                                SelectMaterialBill.Out_Weight = (double.Parse(SelectMaterialBill.Out_Weight) + double.Parse(tempInventory.Net_Weight)).ToString();
                                // With Need_Weight "50", the total of 50 above reaches it, so
                                // Status becomes "1" and the row gets the check mark. Below the
                                // need, Status is left unchanged.
                                if (double.Parse(SelectMaterialBill.Out_Weight) >= double.Parse(SelectMaterialBill.Need_Weight))
                                    SelectMaterialBill.Status = "1";
                                // Writes to the issue-view column names, so this path needs the
                                // table built with isBack false.
                                myDataTable.Rows[GetCurrentRow()]["已领包数"] = SelectMaterialBill.Out_Qty;
                                myDataTable.Rows[GetCurrentRow()]["已领重量"] = SelectMaterialBill.Out_Weight;
                                if (SelectMaterialBill.Status == "1")
                                    myDataTable.Rows[GetCurrentRow()]["完成状态"] = "√";
                                UpdateView();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the current bill from the data source by the first entry's Task_ID. An empty
        /// reload keeps the old list and grid.
        /// </summary>
        public override void Button8_Func()
        {
            if (InitGlobalVars.InitCommonVars.g_MaterialBillList != null && InitGlobalVars.InitCommonVars.g_MaterialBillList.Count > 0)
            {
                List<DataAccess.MaterialBill> billList = DataAccess.material_inventory.GetBill(InitGlobalVars.InitCommonVars.g_MaterialBillList[0].Task_ID);
                if (billList != null && billList.Count > 0)
                {
                    InitGlobalVars.InitCommonVars.g_MaterialBillList = billList;
                    UpdateView(GetMaterialBillTable("", IsBack));
                }
            }
        }

        /// <summary>
        /// Rebuilds myDataTable and myBillList from g_MaterialBillList, keeping only lines whose
        /// Material_Code contains filter. Pass "" to keep all lines. The table is stored in the
        /// field and also returned, so callers can pass it to UpdateView.
        /// </summary>
        private DataTable GetMaterialBillTable(string filter, bool isBack)
        {
            // Cleared together with the new table so both indexes stay aligned after filtering.
            myBillList = new List<DataAccess.MaterialBill>();
            if (!isBack)
            {
                myDataTable = new DataTable();
                myDataTable.Columns.Add("编号");
                myDataTable.Columns.Add("完成状态");
                myDataTable.Columns.Add("物料编码");
                myDataTable.Columns.Add("物料名称");
                myDataTable.Columns.Add("物料流水号");
                myDataTable.Columns.Add("物料批号");
                myDataTable.Columns.Add("需领总重");
                myDataTable.Columns.Add("已领重量");
                myDataTable.Columns.Add("需领包数");
                myDataTable.Columns.Add("已领包数");
                myDataTable.Columns.Add("领用信息");
                myDataTable.Columns.Add("库房信息");
                myDataTable.Columns.Add("库位号");
                myDataTable.Columns.Add("供应商");
                myDataTable.Columns.Add("货号");

                foreach (DataAccess.MaterialBill materialBill in InitGlobalVars.InitCommonVars.g_MaterialBillList)
                {
                    if (filter != "" && materialBill.Material_Code.IndexOf(filter) < 0)
                    {
                        continue;
                    }
                    DataRow myDataRow = myDataTable.NewRow();
                    // Numbering follows the kept rows, so filtered output is still 1, 2, 3 with no
                    // gaps.
                    myDataRow[0] = myDataTable.Rows.Count + 1;
                    if (materialBill.Status == "1")
                        myDataRow[1] = "√";
                    else
                        myDataRow[1] = "";
                    myDataRow[2] = materialBill.Material_Code;
                    myDataRow[3] = materialBill.Material_Name;
                    myDataRow[4] = materialBill.Material_Serial;
                    myDataRow[5] = materialBill.Material_Batch;
                    // These four fields are parsed without a check, so a non-numeric value throws
                    // and stops the whole rebuild.
                    myDataRow[6] = double.Parse(materialBill.Need_Weight);
                    myDataRow[7] = double.Parse(materialBill.Out_Weight);
                    myDataRow[8] = double.Parse(materialBill.Qty);
                    myDataRow[9] = double.Parse(materialBill.Out_Qty);
                    myDataRow[10] = materialBill.Terminal_Name;
                    myDataRow[11] = materialBill.Warehouse_Name;
                    myDataRow[12] = materialBill.SArea;
                    myDataRow[13] = materialBill.Suppliers;
                    myDataRow[14] = materialBill.cata;
                    myDataTable.Rows.Add(myDataRow);
                    myBillList.Add(materialBill);
                }
            }
            else
            {
                myDataTable = new DataTable();
                myDataTable.Columns.Add("编号");
                myDataTable.Columns.Add("物料编码");
                myDataTable.Columns.Add("物料名称");
                myDataTable.Columns.Add("物料流水号");
                myDataTable.Columns.Add("物料批号");
                myDataTable.Columns.Add("已领重量");
                myDataTable.Columns.Add("应退重量");
                myDataTable.Columns.Add("实退重量");
                myDataTable.Columns.Add("已领包数");
                myDataTable.Columns.Add("应退包数");
                myDataTable.Columns.Add("实退包数");
                foreach (DataAccess.MaterialBill materialBill in InitGlobalVars.InitCommonVars.g_MaterialBillList)
                {
                    if (filter != "" && materialBill.Material_Code.IndexOf(filter) < 0)
                    {
                        continue;
                    }
                    DataRow myDataRow = myDataTable.NewRow();
                    myDataRow[0] = myDataTable.Rows.Count + 1;
                    myDataRow[1] = materialBill.Material_Code;
                    myDataRow[2] = materialBill.Material_Name;
                    myDataRow[3] = materialBill.Material_Serial;
                    myDataRow[4] = materialBill.Material_Batch;
                    // Out_Weight and Out_Qty are parsed directly. The balance and returned fields
                    // fall back to 0 when IsNumber rejects them.
                    myDataRow[5] = double.Parse(materialBill.Out_Weight);
                    if (InitGlobalVars.InitCommonVars.IsNumber(materialBill.Bal_Weight))
                        myDataRow[6] = double.Parse(materialBill.Bal_Weight);
                    else
                        myDataRow[6] = 0;
                    if (InitGlobalVars.InitCommonVars.IsNumber(materialBill.Back_Weight))
                        myDataRow[7] = double.Parse(materialBill.Back_Weight);
                    else
                        myDataRow[7] = 0;
                    myDataRow[8] = double.Parse(materialBill.Out_Qty);
                    if (InitGlobalVars.InitCommonVars.IsNumber(materialBill.Bal_Qty))
                        myDataRow[9] = double.Parse(materialBill.Bal_Qty);
                    else
                        myDataRow[9] = 0;
                    if (InitGlobalVars.InitCommonVars.IsNumber(materialBill.Back_Qty))
                        myDataRow[10] = double.Parse(materialBill.Back_Qty);
                    else
                        myDataRow[10] = 0;
                    myDataTable.Rows.Add(myDataRow);
                    myBillList.Add(materialBill);
                }
            }

            return myDataTable;
        }

    }
}
