/*
 * Lets the operator load an inbound material bill, browse and filter its lines, set production
 * dates, finish the bill and print labels. All bill lines are held in the shared list
 * InitCommonVars.g_MaterialInBillList. GetMaterialBillTable turns that list into the grid's
 * DataTable and also stores it in myDataTable, so later edits to myDataTable rows show up in the
 * grid. While a material-code filter is active (check_flag with cur_item_code), grid rows no
 * longer line up with list positions, and GetListIndex maps them back. The soft-key handlers read
 * or reload the list through DataAccess.material_inventory. Button3_Func and Button7_Func close
 * the form with DialogResult.Yes, leaving the choice in SelectMaterialInBill or in g_printall.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Media;
using DataAccess;
using InitGlobalVars;
using MtControls;

namespace WELTADOR.Gui
{
    public partial class Form_material_in : Form_view
    {
        /// <summary>
        /// Line picked by Button3_Func or last handled by Button9_Func; it keeps its previous value
        /// when Button3_Func finds no matching list entry.
        /// </summary>
        public DataAccess.MaterialInBill SelectMaterialInBill = null;
        private DataTable myDataTable = null;
        /// <summary>
        /// Material-code substring of the active filter; only read while check_flag is true.
        /// </summary>
        private string cur_item_code = "";
        /// <summary>
        /// True only after Button2_Func has applied a filter; every handler that rebuilds the full
        /// table resets it.
        /// </summary>
        private bool check_flag = false;


        public Form_material_in()
        {
            AppFormSetSoftKeys(new string[]{"关闭.png","全部.PNG","查看.PNG","开始.PNG","结束.png",
                                            "选择.png","","全部打印.png","重置.png","打印.png"});
            // Built before the column styles so that the column count and names exist; with no
            // bill loaded the table has its columns and no rows.
            myDataTable = GetMaterialBillTable("");

            // Headers come from the language table, sized to the column count; any missing entry
            // falls back to the column name below.
            List<string> headList = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MATERIAL_IN_TABLE_CAPTION, myDataTable.Columns.Count);

            System.Windows.Forms.DataGridTableStyle booksStyle = new System.Windows.Forms.DataGridTableStyle();
            booksStyle.MappingName = myDataTable.TableName;
            for (int i = 0; i < myDataTable.Columns.Count; i++)
            {
                System.Windows.Forms.DataGridTextBoxColumn colTitle = new System.Windows.Forms.DataGridTextBoxColumn();
                // The first two columns are narrow; when g_HideWeight is not "0", the 物料名称 column
                // gets a negative width; all others are 150.
                if (i == 0 || i == 1) colTitle.Width = 60;
                else if (InitGlobalVars.InitCommonVars.g_HideWeight != "0" && myDataTable.Columns[i].ColumnName == "物料名称") colTitle.Width = -10;
                else colTitle.Width = 150;
                colTitle.MappingName = myDataTable.Columns[i].ColumnName;
                if (headList != null && i < headList.Count) colTitle.HeaderText = headList[i];
                else colTitle.HeaderText = colTitle.MappingName;
                booksStyle.GridColumnStyles.Add(colTitle);

            }
            SetTableStyle(booksStyle);

            ViewDataTable = myDataTable;
            setUncompleteRow();

        }

        public override void Button1_Func()
        {
            // Clearing the flag makes GetListIndex an identity mapping again, matching the
            // unfiltered table.
            check_flag = false;

            UpdateView(GetMaterialBillTable(""));
        }
        public override void Button2_Func()
        {
            // Only a non-empty code confirmed with Yes applies a filter; cancelling keeps the
            // current view and filter.
            if (Form_input.ShowDialog(InitGlobalVars.LANG_ID.FORM_INPUT_MATERIALCODE_CAPTION, true) == DialogResult.Yes && Form_input.ReturnString != "")
            {
                UpdateView(GetMaterialBillTable(Form_input.ReturnString));
                // Must be the same string the table was filtered with, since GetListIndex repeats
                // the same substring test to find list positions.
                cur_item_code = Form_input.ReturnString;
                check_flag = true;
            }
        }

        /// <summary>
        /// Maps a grid row to its position in g_MaterialInBillList. Unfiltered, the positions are
        /// equal. Filtered, it counts list entries whose Material_Code contains cur_item_code (the
        /// test GetMaterialBillTable uses) and returns the entry whose count reaches viewRow, or -1
        /// if too few match. Example: codes A1, B2, A3 with filter "A": view row 1 skips B2 and
        /// returns 2.
        /// </summary>
        private int GetListIndex(int viewRow)
        {
            if (!check_flag) return viewRow;
            int n = -1;
            for (int i = 0; i < InitGlobalVars.InitCommonVars.g_MaterialInBillList.Count; i++)
            {
                // Because of the && short-circuit, ++n runs only on a matching code, so n counts
                // matching entries only.
                if (InitGlobalVars.InitCommonVars.g_MaterialInBillList[i].Material_Code.IndexOf(cur_item_code) >= 0 && ++n == viewRow) return i;
            }
            return -1;
        }
        public override void Button3_Func()
        {
            // Does nothing without a loaded bill or without a selected grid row.
            if (InitGlobalVars.InitCommonVars.g_MaterialInBillList != null && InitGlobalVars.InitCommonVars.g_MaterialInBillList.Count > 0) {
                if (GetCurrentRow() < 0) return;

                if (check_flag && GetListIndex(GetCurrentRow()) >= 0)
                {
                    SelectMaterialInBill = InitGlobalVars.InitCommonVars.g_MaterialInBillList[GetListIndex(GetCurrentRow())];
                }
                if(!check_flag) {
                    SelectMaterialInBill = InitGlobalVars.InitCommonVars.g_MaterialInBillList[GetCurrentRow()];
                }
                
                // flag_quality "Y" is the value shown in the 待检 column; such a line cannot be
                // picked and the form stays open.
                if (SelectMaterialInBill.flag_quality == "Y")
                {
                    Form_popup.ShowDialog("该物料为待检状态,请选择其他物料", POPUP_BUTTONS.OK);
                }
                else
                {
                    // Status "1" is the finished state shown as √; picking a finished line needs
                    // an explicit confirmation.
                    if (SelectMaterialInBill.Status == "1")
                    {
                        if (Form_popup.ShowDialog("该物料入库已完成,是否继续", POPUP_BUTTONS.OKCancel) != DialogResult.Yes) return;
                    }
                    this.DialogResult = DialogResult.Yes;

                    this.Close();
                    check_flag = false;
                }
            }
        }

        public override void Button4_Func()
        {
            if (InitGlobalVars.InitCommonVars.g_MaterialInBillList != null && InitGlobalVars.InitCommonVars.g_MaterialInBillList.Count > 0)
            {
                // Reloads the bill's lines by the first line's MIOBillNo so that the checks below
                // see current database status rather than the cached list; myDataTable is rebuilt,
                // but the grid is not refreshed here.
                InitGlobalVars.InitCommonVars.g_MaterialInBillList = DataAccess.material_inventory.GetMaterialInBill(InitGlobalVars.InitCommonVars.g_MaterialInBillList[0].MIOBillNo);
                myDataTable = GetMaterialBillTable("");
                if (Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_INSTOREBILL_COMPLETE, POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                {
                    foreach (MaterialInBill i in InitGlobalVars.InitCommonVars.g_MaterialInBillList)
                    {
                        // Any line still awaiting inspection blocks completion outright, before
                        // the unfinished-line prompt.
                        if (i.flag_quality == "Y" )
                        {
                            Form_popup.ShowDialog("存在待检物料，无法结束", POPUP_BUTTONS.OK);
                            return;
                        }
                    }
                    foreach (MaterialInBill i in InitGlobalVars.InitCommonVars.g_MaterialInBillList)
                    {
                        // Unfinished lines (Status "0") prompt only once: the loop breaks after
                        // the first one, however many there are.
                        if (i.Status == "0")
                        {
                            if (Form_popup.ShowDialog("该物料还有物料未完成入库操作,是否结束", POPUP_BUTTONS.OKCancel) != DialogResult.Yes) return;
                            break;
                        }
                    }

                    // Labels are printed and the list is cleared only when completion succeeds;
                    // otherwise the bill stays loaded.
                    if (DataAccess.material_inventory.CompleteMaterialInBill(InitGlobalVars.InitCommonVars.g_MaterialInBillList[0].MIOBillNo) == true)
                    {
                        // Printing happens only when g_PrintLabel is not "0" and the first line
                        // has InStockType "4"; the loop reprints the whole list until the user
                        // declines.
                        if (InitGlobalVars.InitCommonVars.g_PrintLabel != "0" && InitGlobalVars.InitCommonVars.g_MaterialInBillList[0].InStockType == "4") 
                        {
                            while(true) {
                                InitGlobalVars.PrintProcess.ProcessPrintData(InitGlobalVars.InitCommonVars.g_MaterialInBillList);
                                if (Form_popup.ShowDialog("确认是否需要重新打印标签?", POPUP_BUTTONS.OKCancel) != DialogResult.Yes) break;
                            }
                        }
                        // With the shared list null, every handler that checks it does nothing
                        // until a bill is loaded again.
                        InitGlobalVars.InitCommonVars.g_MaterialInBillList = null;
                        myDataTable.Rows.Clear();
                        UpdateView(myDataTable);
                    }
                }
            }
        }
        /// <summary>
        /// Loads a bill either by scanning or typing its number, or by choosing it from the open
        /// bill heads.
        /// </summary>
        public override void Button5_Func()
        {
            string billNo = "";
            List<MaterialInBill> material_in_bills = DataAccess.material_inventory.GetMaterialInHead();
            DialogResult dr = DialogResult.Yes;
            // With no heads, dr stays Yes and the entry path runs directly, so the select branch,
            // which iterates material_in_bills, is only reached when that list is non-null.
            if (material_in_bills != null && material_in_bills.Count > 0)
            {
                dr = Form_popup.ShowDialog("扫描入库单号还是选择入库单号?", "扫描", "选择");
            }
            if (dr != DialogResult.Yes)
            {
                ArrayList list = new ArrayList();
                // Each entry is "MIOBillNo||var_supp"; splitting on '|' and taking element 0
                // yields the bill number, e.g. "B1||S" gives "B1".
                foreach (MaterialInBill b in material_in_bills) list.Add(b.MIOBillNo + "||" + b.var_supp);
                Form select = new Form_select(list, "入库单号");

                if (select.ShowDialog() != DialogResult.Yes || ((Form_select)select).SelectString1 == "") return;
                billNo = ((Form_select)select).SelectString1.Split('|')[0];
            }
            else
            {
                if (Form_input.ShowDialog(LANG_ID.FORM_INPUT_INSTOREBILL_CAPTION, true) != DialogResult.Yes
                    || Form_input.ReturnString == "") return;
                billNo = Form_input.ReturnString;
            }


            List<MaterialInBill> materials = DataAccess.material_inventory.GetMaterialInBill(billNo);

            // An unknown or empty bill shows a popup and leaves any previously loaded list
            // untouched.
            if (materials == null || materials.Count == 0)
            {
                Form_popup.ShowDialog(LANG_ID.FORM_POPUP_INSTOREBILL_NONE, POPUP_BUTTONS.OK);
                return;
            }

            InitGlobalVars.InitCommonVars.g_MaterialInBillList = materials;


            // A newly loaded bill is always shown unfiltered.
            check_flag = false;
            UpdateView(GetMaterialBillTable(""));
        }
        public override void Button6_Func()
        {
            if (InitGlobalVars.InitCommonVars.g_MaterialInBillList != null && InitGlobalVars.InitCommonVars.g_MaterialInBillList.Count > 0)
            {
                if (GetCurrentRow() < 0) return;
                // Sets the production date of the current line and derives its expiry from
                // ValidDays.
                if (Form_input.ShowDialog("输入生产日期", "", "格式:yyyyMMdd", true) == DialogResult.Yes && Form_input.ReturnString != "")
                {
                    DateTime res;
                    try
                    {
                        string inS = Form_input.ReturnString;
                        // An 8-character input without dashes is taken as yyyyMMdd and rewritten
                        // as yyyy-MM-dd for DateTime.Parse; other forms are parsed as typed, and a
                        // parse failure shows a popup and changes nothing.
                        if (inS.Length == 8 && inS.IndexOf("-") < 0) inS = inS.Substring(0, 4) + "-" + inS.Substring(4, 2) + "-" + inS.Substring(6);
                        res = DateTime.Parse(inS);

                    }
                    catch
                    {

                        Form_popup.ShowDialog("输入时间无效,请检查...", POPUP_BUTTONS.OK);

                        return;
                    }

                    // idx is the list position, while myDataTable rows below are addressed by grid
                    // row, because myDataTable is the table on screen.
                    int idx = GetListIndex(GetCurrentRow());
                    // If the line has no numeric ValidDays, the input is prefilled with "200" and
                    // the entry is stored only if numeric; the recheck below leaves without
                    // changes if it is still not numeric.
                    if (!InitGlobalVars.InitCommonVars.IsNumber(InitGlobalVars.InitCommonVars.g_MaterialInBillList[idx].ValidDays)) 
                    {
                        Form_input.ReturnString = "200";
                        if (Form_input.ShowDialog("输入有效天数", false, POPUP_BUTTONS.NO) == DialogResult.Yes
                            && InitGlobalVars.InitCommonVars.IsNumber(Form_input.ReturnString)) InitGlobalVars.InitCommonVars.g_MaterialInBillList[idx].ValidDays = Form_input.ReturnString;
                    }
                    if (!InitGlobalVars.InitCommonVars.IsNumber(InitGlobalVars.InitCommonVars.g_MaterialInBillList[idx].ValidDays)) return;

                    InitGlobalVars.InitCommonVars.g_MaterialInBillList[idx].MakeDate = res.ToString();
                    // Expiry is the production date plus ValidDays days, e.g. "200" puts it 200
                    // days after the entered date; both values are stored as DateTime.ToString
                    // text.
                    InitGlobalVars.InitCommonVars.g_MaterialInBillList[idx].Expire = res.AddDays(int.Parse(InitGlobalVars.InitCommonVars.g_MaterialInBillList[idx].ValidDays)).ToString();
                    myDataTable.Rows[GetCurrentRow()]["生产时间"] = InitGlobalVars.InitCommonVars.g_MaterialInBillList[idx].MakeDate;
                    myDataTable.Rows[GetCurrentRow()]["有效期"] = InitGlobalVars.InitCommonVars.g_MaterialInBillList[idx].Expire;
                    UpdateView();
                }
            }
        }
        public override void Button7_Func()
        {

            // Closes with Yes and the shared g_printall flag set; no line is picked.
            InitGlobalVars.InitCommonVars.g_printall = true;
            this.DialogResult = DialogResult.Yes;

            this.Close();

        }
        public override void Button8_Func()
        {
            if (InitGlobalVars.InitCommonVars.g_MaterialInBillList != null && InitGlobalVars.InitCommonVars.g_MaterialInBillList.Count > 0)
            {

                // Reloads the current bill by the first line's MIOBillNo; an empty result keeps
                // the cached list and view.
                List<MaterialInBill> materials = DataAccess.material_inventory.GetMaterialInBill(InitGlobalVars.InitCommonVars.g_MaterialInBillList[0].MIOBillNo);

                if (materials != null && materials.Count > 0)
                {

                    InitGlobalVars.InitCommonVars.g_MaterialInBillList = materials;
                    check_flag = false;
                    UpdateView(GetMaterialBillTable(""));
                }
            }
        }
        /// <summary>
        /// Uploads inventory records and queues labels without weighing, either for the current row
        /// or for every grid row.
        /// </summary>
        public override void Button9_Func()
        {
            if (InitGlobalVars.InitCommonVars.g_MaterialInBillList != null && InitGlobalVars.InitCommonVars.g_MaterialInBillList.Count > 0)
            {
                if (GetCurrentRow() < 0) return;

                // "全部" returns Yes and processes every grid row from row 0; "单条" processes only
                // the current row; Cancel aborts.
                DialogResult dr = Form_popup.ShowDialog("是否确认直接打印标签?", "全部", "单条");
                if (dr == DialogResult.Cancel) return;

                int cur = GetCurrentRow();
                if (dr == DialogResult.Yes) cur = 0;

                do
                {
                    DataRow row = this.ViewDataTable.Rows[cur];
                    // Grid row and list entry are matched through GetListIndex so that a filtered
                    // view acts on the right line.
                    SelectMaterialInBill = InitGlobalVars.InitCommonVars.g_MaterialInBillList[GetListIndex(cur)];
                    if (SelectMaterialInBill.Status == "1")
                    {
                        // Finished lines are skipped; in a do-while, continue jumps to the loop
                        // condition, which moves to the next row in all-rows mode and ends the run
                        // in single-row mode.
                        continue;
                    }

                    // A line with a positive SamplingRate needs per-package weighing, so the whole
                    // run stops at the first such line.
                    if (double.Parse(SelectMaterialInBill.SamplingRate) > 0)
                    {
                        Form_popup.ShowDialog("请该物料每个包装需重量抽检,无法直接打印", POPUP_BUTTONS.OK);
                        break;
                    }


                    // The progress popup opened here is closed by Form_popup.ShowClose at the end
                    // of each pass.
                    Form_popup.Show(LANG_ID.FORM_POPUP_PRINTLABEL_CAPTION);
                    DataAccess.MaterialInventory mi = new DataAccess.MaterialInventory();
                    mi.Material_Code = SelectMaterialInBill.Material_Code;
                    mi.Material_Name = SelectMaterialInBill.Material_Name;
                    mi.Position_Name = SelectMaterialInBill.Position_Name;
                    mi.Material_Batch = SelectMaterialInBill.Material_Batch;
                    // Expire is copied only when it lies in the future; otherwise the record
                    // carries no expiry.
                    if (!string.IsNullOrEmpty(SelectMaterialInBill.Expire) && DateTime.Parse(SelectMaterialInBill.Expire).CompareTo(DateTime.Now) > 0)
                        mi.Expire = DateTime.Parse(SelectMaterialInBill.Expire).ToString("yyyy-MM-dd");
                    mi.Supplier_Code = SelectMaterialInBill.Supplier_Code;
                    mi.Supplier_Name = SelectMaterialInBill.Supplier_Name;
                    mi.Store_Area = SelectMaterialInBill.SArea;
                    mi.Box_Weight = SelectMaterialInBill.BTag_Weight;
                    mi.Box_Tare = SelectMaterialInBill.BTare_Weight;
                    mi.Tare_Weight = SelectMaterialInBill.BTare_Weight;
                    mi.Net_Weight = SelectMaterialInBill.BTag_Weight;
                    // Gross is one bag's net plus tare, e.g. net 25 and tare 0.5 give 25.5.
                    mi.Gross_Weight = (DataAccess.weight_info_m.ChangeDataToD(mi.Net_Weight) + DataAccess.weight_info_m.ChangeDataToD(mi.Tare_Weight)).ToString();

                    mi.MUnit = SelectMaterialInBill.MUnit;
                    mi.BagType = SelectMaterialInBill.BagType;
                    mi.Remark = SelectMaterialInBill.BillDetailEid;
                    if (!string.IsNullOrEmpty(SelectMaterialInBill.MakeDate))
                        mi.Produce_Time = DateTime.Parse(SelectMaterialInBill.MakeDate).ToString("yyyy-MM-dd");
                    mi.Weight_Time = DateTime.Now.ToString();

                    mi.IO_Flag = "0";
                    mi.W_User = InitGlobalVars.InitCommonVars.g_Select_User;
                    mi.C_User = InitGlobalVars.InitCommonVars.g_Select_Check_User;
                    mi.BInfo1 = SelectMaterialInBill.BInfo1;
                    mi.BInfo2 = SelectMaterialInBill.BInfo2;
                    mi.BInfo3 = SelectMaterialInBill.BInfo3;
                    mi.BInfo4 = SelectMaterialInBill.BInfo4;
                    mi.BInfo5 = SelectMaterialInBill.BInfo5;
                    mi.Container_Code = "";

                    //has not in weight
                    if (double.Parse(SelectMaterialInBill.In_Weight) == 0 && double.Parse(SelectMaterialInBill.BagQty) > 0)
                    {
                        mi.Qty = (weight_info_m.ChangeDataToD(SelectMaterialInBill.BagQty) - weight_info_m.ChangeDataToD(SelectMaterialInBill.Rec_Qty)).ToString();
                        // Each record gets a fresh serial from GetCurrentSerialNum, used as both
                        // the material and the weight serial.
                        mi.Material_Serial = mi.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                        if (DataAccess.material_inventory.Upload(mi) > 0)
                        {
                            // Only after a successful Upload is the label queued and Rec_Qty
                            // advanced; Status becomes "1" once Rec_Qty reaches BagQty.
                            InitGlobalVars.PrintProcess.printProcess.AddPrintData(mi.Clone(), false);
                            SelectMaterialInBill.Rec_Qty = (weight_info_m.ChangeDataToD(SelectMaterialInBill.Rec_Qty) + weight_info_m.ChangeDataToD(mi.Qty)).ToString();
                            if (weight_info_m.ChangeDataToD(SelectMaterialInBill.Rec_Qty) >= weight_info_m.ChangeDataToD(SelectMaterialInBill.BagQty)) SelectMaterialInBill.Status = "1";
                            row["入库数量"] = SelectMaterialInBill.Rec_Qty;
                            if (SelectMaterialInBill.Status == "1") row["完成状态"] = "√";
                            UpdateView();
                        }
                        else
                        {
                            // A failed upload shows the database error and stops the whole run.
                            Form_popup.ShowDialog("入库失败:" + DataAccess.database.ErrorMessage, POPUP_BUTTONS.OK);
                            break;
                        }

                    }
                    else if (double.Parse(SelectMaterialInBill.In_Weight) > 0 && double.Parse(SelectMaterialInBill.BagQty) > 0)
                    {
                        //has in weight
                        bool upload_failed = false;
                        // Example: BagQty 3.5 and Rec_Qty 1 give records with Qty 1, 1, then 0.5
                        // at qty 3, because 3 + 1 exceeds 3.5.
                        for (decimal qty = weight_info_m.ChangeDataToD(SelectMaterialInBill.Rec_Qty); qty < weight_info_m.ChangeDataToD(SelectMaterialInBill.BagQty); qty += 1)
                        {
                            if (qty + 1 > weight_info_m.ChangeDataToD(SelectMaterialInBill.BagQty))
                                mi.Qty = (weight_info_m.ChangeDataToD(SelectMaterialInBill.BagQty) - qty).ToString();
                            else mi.Qty = "1";
                            mi.Tare_Weight = SelectMaterialInBill.BTare_Weight;
                            // Net weight scales the per-bag weight by Qty, so a fractional last
                            // bag gets a proportional net; tare stays one bag's tare.
                            mi.Net_Weight = (DataAccess.weight_info_m.ChangeDataToD(SelectMaterialInBill.BTag_Weight) * DataAccess.weight_info_m.ChangeDataToD(mi.Qty)).ToString();
                            mi.Gross_Weight = (DataAccess.weight_info_m.ChangeDataToD(mi.Net_Weight) + DataAccess.weight_info_m.ChangeDataToD(mi.Tare_Weight)).ToString();

                            mi.Material_Serial = mi.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                            if (DataAccess.material_inventory.Upload(mi) > 0)
                            {
                                // mi is rewritten on every pass of this loop; the value handed to
                                // the print queue is mi.Clone().
                                InitGlobalVars.PrintProcess.printProcess.AddPrintData(mi.Clone(), false);
                                SelectMaterialInBill.Rec_Qty = (weight_info_m.ChangeDataToD(SelectMaterialInBill.Rec_Qty) + weight_info_m.ChangeDataToD(mi.Qty)).ToString();
                                // Rec_Weight accumulates the net weight of each uploaded record,
                                // alongside Rec_Qty.
                                SelectMaterialInBill.Rec_Weight = (weight_info_m.ChangeDataToD(SelectMaterialInBill.Rec_Weight) + weight_info_m.ChangeDataToD(mi.Net_Weight)).ToString();

                                if (weight_info_m.ChangeDataToD(SelectMaterialInBill.Rec_Qty) >= weight_info_m.ChangeDataToD(SelectMaterialInBill.BagQty)) SelectMaterialInBill.Status = "1";
                                row["入库数量"] = SelectMaterialInBill.Rec_Qty;
                                row["入库重量"] = SelectMaterialInBill.Rec_Weight;
                                if (SelectMaterialInBill.Status == "1") row["完成状态"] = "√";
                                UpdateView();
                            }
                            else
                            {
                                Form_popup.ShowDialog("入库失败:" + DataAccess.database.ErrorMessage, POPUP_BUTTONS.OK);
                                upload_failed = true;
                                break;
                            }
                        }
                        // Also leaves the do-while, so an upload failure ends all-rows mode.
                        if (upload_failed) break;
                    }
                    Form_popup.ShowClose();
                } while (dr == DialogResult.Yes && (++cur) < this.ViewDataTable.Rows.Count);
            }
        }

        /// <summary>
        /// Builds a fresh table with 22 columns, stores it in myDataTable as well as returning it,
        /// and adds one row for each list line whose Material_Code contains filter; an empty filter
        /// keeps every line. With no bill loaded, it returns the columns with no rows.
        /// </summary>
        private DataTable GetMaterialBillTable(string filter)
        {
            myDataTable = new System.Data.DataTable();
            myDataTable.Columns.Add("编号");
            myDataTable.Columns.Add("完成状态");
            myDataTable.Columns.Add("物料编码");
            myDataTable.Columns.Add("物料名称");
            myDataTable.Columns.Add("物料批号");
            myDataTable.Columns.Add("供应商编码");
            myDataTable.Columns.Add("供应商名称");

            myDataTable.Columns.Add("生产时间");
            myDataTable.Columns.Add("有效期");

            myDataTable.Columns.Add("库位");
            myDataTable.Columns.Add("数量");
            myDataTable.Columns.Add("单包重量");
            myDataTable.Columns.Add("单位");

            myDataTable.Columns.Add("入库数量");
            myDataTable.Columns.Add("入库重量");
            myDataTable.Columns.Add("计划重量");

            myDataTable.Columns.Add("扩展1(批次)");
            myDataTable.Columns.Add("扩展2(catalog)");
            myDataTable.Columns.Add("扩展3");
            myDataTable.Columns.Add("扩展4");
            myDataTable.Columns.Add("扩展5");
            myDataTable.Columns.Add("待检");

            if (InitGlobalVars.InitCommonVars.g_MaterialInBillList == null) return myDataTable;

            foreach (MaterialInBill i in InitGlobalVars.InitCommonVars.g_MaterialInBillList)
            {
                if (filter != "" && i.Material_Code.IndexOf(filter) < 0) continue;
                DataRow row = myDataTable.NewRow();
                // Numbering counts shown rows from 1, so a filtered view is numbered 1..n rather
                // than by list position.
                row[0] = myDataTable.Rows.Count + 1;
                if (i.Status == "1") row[1] = "√"; else row[1] = "";
                row[2] = i.Material_Code;
                row[3] = i.Material_Name;

                row[4] = i.Material_Batch;
                row[5] = i.id_supp;
                row[6] = i.var_supp;

                row[7] = i.MakeDate;
                row[8] = i.Expire;

                row[9] = i.SArea;
                // BagQty, BTag_Weight, Rec_Qty, Rec_Weight and In_Weight go through double.Parse,
                // which throws on non-numeric text.
                row[10] = double.Parse(i.BagQty);
                row[11] = double.Parse(i.BTag_Weight);
                row[12] = i.MUnit;

                row[13] = double.Parse(i.Rec_Qty);
                row[14] = double.Parse(i.Rec_Weight);
                // The 计划重量 column shows In_Weight, the value Button9_Func uses to choose its
                // upload branch.
                row[15] = double.Parse(i.In_Weight);
                row[16] = i.BInfo1;
                row[17] = i.BInfo2;
                row[18] = i.BInfo3;
                row[19] = i.BInfo4;
                row[20] = i.BInfo5;
                row[21] = i.flag_quality;


                myDataTable.Rows.Add(row);
            }

            return myDataTable;
        }
    }
}
