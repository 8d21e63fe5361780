/*
 * Handles a scanned barcode on the store screen in one of three ways: picking material out of
 * stock against a requisition bill, splitting a package into new labelled packages, or a
 * stock-taking scan. Each handler classifies TextBox1 with CheckBarcode, shows a "getting
 * material" popup, rejects scan kinds its mode does not allow, then loads the inventory state with
 * material_inventory.GetState and checks the bin position. All of them work on the shared
 * MaterialInfo. UpdateCurrentMaterialInfo(ms) loads it from the inventory state, and
 * SaveMaterialStore persists it. Error paths show a dialog and return false. Some paths return
 * true with all weights set to "0" and save nothing.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections;
using InitGlobalVars;

using System.Net.NetworkInformation;
using DataAccess;
using Newtonsoft.Json.Linq;

namespace WELTADOR.Gui
{
    public partial class Form_store
    {
        /// <summary>
        /// 领无批次物料(例如玻璃棒等等出库),显示物料当前批次,可选择当前批次
        /// </summary>
        private bool MaterialOutStore2()
        {
            // 1:物料  2:物料实际条码 3:批次
            int i = CheckBarcode(TextBox1.Text);
                // The popup stays open during the lookups below; success paths close it with
                // ShowClose.
                Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_GETMATERIAL_CAPTION);
                // Kind 0 is always rejected. A batch scan (3) is allowed only in 入库 mode, and a
                // material-code scan (1) only in 入库 or 领料 mode. For example, kind 1 in any other
                // mode is rejected here. A batch scan that passes still reaches the final else and
                // returns false, because this method handles only kinds 1 and 2.
                if (i == 0 || ((i == 3 && this.g_StoreMode != "入库") || (i == 1 && this.g_StoreMode != "入库" && this.g_StoreMode != "领料")))  //非法输入
                {
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_INVALIDDATA_CAPTION, POPUP_BUTTONS.OK);
                    return false;
                }
                else if (i == 1)
                {
                    //获得物料的批次
                    ArrayList al = DataAccess.material_inventory.GetMaterialBatch(this.MaterialInfo.Material_Code);
                    // Builds a comma-joined list of the material's batches for display. For
                    // example, ["A","B"] becomes "A,B," and then "A,B".
                    if (al.Count > 0)
                    {
                        string sBatchs = "";
                        foreach (string batch in al)
                            sBatchs += batch + ",";
                        // Drops the trailing comma. The string is never empty here because Count >
                        // 0.
                        sBatchs = sBatchs.Substring(0, sBatchs.Length - 1);
                        TextBox3.Text = sBatchs;
                    }
                    else
                    {
                        // The placeholder text means "no selectable batch"; nothing is saved for a
                        // material-code scan.
                        TextBox3.Text = "无可选批次";
                    }
                    Form_popup.ShowClose();
                    // A material-code scan only shows batches and returns true without any stock
                    // movement.
                    return true;
                }
                else if (i == 2) //条码
                {
                    MaterialInventoryState ms = null;
                    // This first lookup, without a bill, is used only for its material code, which
                    // picks the requisition bill below; a missing record ends the scan.
                    ms = DataAccess.material_inventory.GetState(this.MaterialInfo.Material_Serial);
                    if (ms == null)
                    {
                        Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_NOMATERIAL_CAPTION, POPUP_BUTTONS.OK);
                        return false;
                    }
                    // A bill is auto-selected only when exactly one line in the global bill list
                    // has this material code. With zero or several matches, SelectMaterialBill
                    // keeps whatever value it already had, possibly null.
                    if (InitGlobalVars.InitCommonVars.g_MaterialBillList != null && InitGlobalVars.InitCommonVars.g_MaterialBillList.Count > 0 && InitGlobalVars.InitCommonVars.g_MaterialBillList.Where(f=>f.Material_Code == ms.Material_Code).Count() == 1)
                    {
                        // Because exactly one line matches, the first match found is that line.
                        foreach (MaterialBill b in InitGlobalVars.InitCommonVars.g_MaterialBillList)
                        {
                            if (b.Material_Code == ms.Material_Code)
                            {
                                this.SelectMaterialBill = b;
                                break;
                            }
                        }
                    }
                    //需要获得批次,供应商信息
                    ms = DataAccess.material_inventory.GetState(this.MaterialInfo.Material_Serial, this.SelectMaterialBill);
                    // The second lookup passes the selected bill so the state carries batch and
                    // supplier details. An empty MState or MState "1" is treated as no usable
                    // stock.
                    if (ms == null || ms.MState == "" || ms.MState == "1")
                    {
                        Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_NOMATERIAL_CAPTION, POPUP_BUTTONS.OK);
                        return false;
                    }
                    //出库的物料的货位需要与到达的货位一致,否则报错.
                    if (!String.IsNullOrEmpty(this.MaterialInfo.Position_Name) && String.Compare(ms.Position_Name, this.MaterialInfo.Position_Name, true) != 0)
                    {
                        // The position check runs only when MaterialInfo already has a position
                        // name, and the comparison ignores case.
                        Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALMISMATCH_CAPTION, POPUP_BUTTONS.OK);
                        return false;
                    }
                    // Expiry is compared as strings against today in yyyy-MM-dd form. This
                    // ordering is correct only when Expire uses the same zero-padded layout.
                    // Material expiring today compares equal and is allowed.
                    if (ms.Expire.CompareTo(DateTime.Now.ToString("yyyy-MM-dd")) < 0)
                    {
                        Form_popup.ShowDialog("过期物料不能领料", POPUP_BUTTONS.OK);
                        return false;
                    }
                    // Material must belong to the warehouse of the current terminal.
                    if (ms.wh != InitGlobalVars.InitCommonVars.g_CurrentTerminal.wh)
                    {
                        Form_popup.ShowDialog("非当前仓库物料", POPUP_BUTTONS.OK);
                        return false;
                    }
                    // The bill check comes after auto-selection, so it fails only when no bill was
                    // chosen earlier and none could be auto-selected.
                    if (this.SelectMaterialBill == null)
                    {
                        Form_popup.ShowDialog("请先选择领料单,不能领料", POPUP_BUTTONS.OK);
                        return false;
                    }
                    // The scanned material must match the bill's material code, ignoring case.
                    if (String.Compare(this.SelectMaterialBill.Material_Code, ms.Material_Code, true) != 0)
                    {
                        Form_popup.ShowDialog("该物料与所领物料不符,不能领料", POPUP_BUTTONS.OK);
                        return false;
                    }
                    // A bill with Status "1" blocks picking only when the global g_PickMatch flag
                    // is also "1".
                    if (this.SelectMaterialBill.Status == "1" && InitGlobalVars.InitCommonVars.g_PickMatch == "1")
                    {
                        Form_popup.ShowDialog("该物料已经领料完成,不能领料", POPUP_BUTTONS.OK);
                        return false;
                    }

                    // The lock state is checked per material code and batch. Per the comments
                    // below, "1" means a material lock and "2" a batch lock; any other value lets
                    // the scan continue.
                    string sLockFlag = DataAccess.lock_info.CheckLockState(ms.Material_Code, ms.Material_Batch);
                    if (sLockFlag == "1")    //mater lock
                    {
                        Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALLOCKED_OUTUNABLE, POPUP_BUTTONS.OK);
                        return false;
                    }
                    if (sLockFlag == "2")    //batter lock
                    {
                        Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALBATCHLOCKED_OUTUNABLE, POPUP_BUTTONS.OK);
                        return false;
                    }

                    // After validation, the popup is closed before any further question dialogs
                    // appear.
                    Form_popup.ShowClose();
                    // Loads MaterialInfo from the inventory state. All weight arithmetic below
                    // reads the Gross, Tare, Net and Qty values set here.
                    this.UpdateCurrentMaterialInfo(ms);
                    this.UpdateAllInput();

                    // FEFO ordering is enforced unless the global g_FefoDisable flag is "1". The
                    // bill's batch or catalogue-number rules below also turn it off.
                    bool noFefo = false;
                    if (InitGlobalVars.InitCommonVars.g_FefoDisable == "1") noFefo = true;

                    //先入先出
                    if (!String.IsNullOrEmpty(this.SelectMaterialBill.Material_Batch))
                    {
                        // This is a substring test, so a bill batch text listing several batches
                        // accepts any of them. For example, bill "B1,B2" accepts batch B2.
                        if (this.SelectMaterialBill.Material_Batch.IndexOf(ms.Material_Batch) < 0)
                        {
                            Form_popup.ShowDialog(String.Format("不符合指定批次({0}),请检查...", this.SelectMaterialBill.Material_Batch), POPUP_BUTTONS.OK);
                            return false;
                        }
                        // An explicit batch on the bill replaces the recommended-batch ordering.
                        noFefo = true;
                    }
                    if (!String.IsNullOrEmpty(this.SelectMaterialBill.cata))
                    {
                        // The catalogue number on the bill must equal BInfo2 of the stock item
                        // exactly.
                        if (this.SelectMaterialBill.cata != ms.BInfo2)
                        {
                            Form_popup.ShowDialog(String.Format("货号不符合({0}),请检查...", this.SelectMaterialBill.cata), POPUP_BUTTONS.OK);
                            return false;
                        }
                        // An explicit catalogue number also bypasses the recommended-batch
                        // ordering.
                        noFefo = true;
                    }
                    if (!String.IsNullOrEmpty(this.SelectMaterialBill.Suppliers))
                    {
                        // The supplier check is also a substring test. Unlike batch and catalogue
                        // number, a supplier restriction keeps FEFO active.
                        if (this.SelectMaterialBill.Suppliers.IndexOf(ms.Supplier_Code) < 0)
                        {
                            Form_popup.ShowDialog(String.Format("不符合指定供应商({0}),请检查...", this.SelectMaterialBill.Suppliers), POPUP_BUTTONS.OK);
                            return false;
                        }
                    }
                    if (!noFefo)
                    {
                        // GetBill returns the recommended inventory rows for this bill, filtered
                        // by material, suppliers and catalogue number. An empty result blocks
                        // picking.
                        ArrayList alInvs = DataAccess.material_inventory.GetBill(this.SelectMaterialBill.Task_ID, this.SelectMaterialBill.Material_Code, this.SelectMaterialBill.Suppliers, this.SelectMaterialBill.cata);
                        if (alInvs.Count == 0)
                        {
                            Form_popup.ShowDialog("该物料无推荐批次,请检查库存", POPUP_BUTTONS.OK);
                            return false;
                        }
                        // Rows with a serial are partly used bags, per the message shown. Any such
                        // bag other than the scanned one must be picked first. This check runs
                        // before the batch check below.
                        foreach (MaterialBill r in alInvs)
                            if (r.Material_Serial != "" && r.Material_Serial != ms.Material_Serial)
                            {
                                Form_popup.ShowDialog("请先领用半袋物料:" + r.Material_Serial, POPUP_BUTTONS.OK);
                                return false;
                            }

                        // Rows without a serial name recommended batches. The scanned item must be
                        // in the batch of each such row, otherwise the first differing batch is
                        // shown.
                        foreach (MaterialBill r in alInvs)
                        {
                            if (r.Material_Batch != ms.Material_Batch && r.Material_Serial == "")
                            {
                                Form_popup.ShowDialog("请先领用该批次物料:" + r.Material_Batch, POPUP_BUTTONS.OK);
                                return false;
                            }
                        }
                    }

                    # region 大包的情况

                    // This branch handles a container holding several packages (CBCount > 1). Each
                    // package becomes its own outbound record with IO_Flag "1" and a fresh weight
                    // serial.
                    if (ms.IsContainer == "1" && InitGlobalVars.InitCommonVars.IsNumber(ms.CBCount) && Double.Parse(ms.CBCount) > 1)
                    {
                        // For example, CBCount "3" saves three records, with the popup showing
                        // package 1, 2 and 3 in turn.
                        for (int li = 0; li < Int32.Parse(ms.CBCount); li++)
                        {
                            Form_popup.Show(String.Format("第{0}包正出库中...", li + 1));
                            // Net weight is recalculated as gross minus tare only when both are
                            // numeric.
                            if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Tare_Weight)) MaterialInfo.Net_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();

                            MaterialInfo.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                            MaterialInfo.IO_Flag = "1";
                            UpdateCurrentMaterialInfo();
                            // A failed save ends the loop early, but the method still clears input
                            // and returns true.
                            if (!SaveMaterialStore(MaterialInfo, false, true))
                            {
                                break;
                            }
                            // Reloads MaterialInfo from the same state so the next package starts
                            // from identical values.
                            UpdateCurrentMaterialInfo(ms);
                        }
                        Form_popup.ShowClose();
                        ClearAllInput();
                        return true;
                    }
                    # endregion

                    // This branch covers a stock item that holds more than one package. The
                    // operator chooses between taking everything and taking some packages.
                    if (InitGlobalVars.InitCommonVars.IsNumber(ms.Qty) && Double.Parse(ms.Qty) > 1)
                    {
                        DialogResult result = DialogResult.Yes;

                        // The question is asked only when the container code differs from the
                        // serial. Otherwise result stays Yes and everything is taken.
                        if (this.MaterialInfo.Container_Code != this.MaterialInfo.Material_Serial)
                        {
                            // Yes corresponds to "全部" (all) and No to "多包" (several packages).
                            result = Form_popup.ShowDialog("是否全部出库还是多包出库?", "全部", "多包");
                        }
                        //赋值出库信息
                        if (result == DialogResult.Yes)
                        {
                            // Counted items (CountFlag "1") keep their stored net weight. Others
                            // get net = gross − tare.
                            if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Tare_Weight) && MaterialInfo.CountFlag != "1") MaterialInfo.Net_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();

                            this.UpdateCurrentMaterialInfo();
                            MaterialInfo.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                            MaterialInfo.Qty = ms.Qty; //需要出库的数量,需要确认
                            MaterialInfo.IO_Flag = "1";
                            // A whole outbound is saved with IO_Flag "1", while the split paths
                            // below use "3".
                            this.SaveMaterialStore(MaterialInfo, false);
                        }
                        else if (result == DialogResult.No)
                        {
                            //多包情况

                            Form_input.ReturnString = Double.Parse(ms.Qty).ToString();
                            // The default package count is the bill's remaining quantity (Qty −
                            // Out_Qty). For example, Qty 10 and Out_Qty 4 give 6. If parsing
                            // throws, the default stays the stock quantity.
                            if (SelectMaterialBill!=null)
                            {
                                try
                                {
                                    Form_input.ReturnString =(Double.Parse(SelectMaterialBill.Qty) - Double.Parse(SelectMaterialBill.Out_Qty)).ToString();
                                }
                                catch (Exception)
                                {
                                    
                                }
                            }
                            
                            // Cancelling the input or entering a non-numeric value stops without
                            // saving.
                            if (Form_input.ShowDialog("请输入出库的包数", false, POPUP_BUTTONS.NO) != DialogResult.Yes || !InitGlobalVars.InitCommonVars.IsNumber(Form_input.ReturnString))
                            {
                                return false;
                            }
                            double dQty = Double.Parse(Form_input.ReturnString);
                            // For example, asking for 5 packages when the item holds 3 is refused
                            // and the input is cleared.
                            if (dQty > Double.Parse(ms.Qty))
                            {
                                Form_popup.ShowDialog("领用包数大于剩余包数", POPUP_BUTTONS.OK);
                                ClearAllInput();
                                return false;
                            }

                            // With printOne true, the code saves one record per package. It
                            // becomes false only when dQty > 1 and the operator answers Yes
                            // ("一张"), which saves a single record with Qty = dQty.
                            bool printOne = true;
                            //如果参数大于1,需要重新计算重量以及打印标签处理
                            if (dQty >1)
                            {
                                // With dQty of 1 no question is asked and printOne stays true.
                                if (Form_popup.ShowDialog("打印一张还是每张标签", "一张", "多张") == DialogResult.Yes) printOne = false;
                            }

                            if (printOne)
                            {       
                                //新条码,新数量
                                if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Tare_Weight)) {
                                    // This gives per-package weights. For example, gross 50 and
                                    // tare 5 over Qty 5 give 10 and 1, so net is 9. Counted items
                                    // instead divide their stored net by Qty.
                                    MaterialInfo.Gross_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) / DataAccess.weight_info_m.ChangeDataToD(ms.Qty)).ToString();
                                    MaterialInfo.Tare_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight) / DataAccess.weight_info_m.ChangeDataToD(ms.Qty)).ToString();
                                
                                    if (MaterialInfo.CountFlag == "1")  MaterialInfo.Net_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight) / DataAccess.weight_info_m.ChangeDataToD(ms.Qty)).ToString();
                                    else MaterialInfo.Net_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                                }

                                // The source serial is kept as M_Serial before the loop overwrites
                                // Material_Serial, so each new record points back to the package
                                // it came from.
                                MaterialInfo.M_Serial = this.MaterialInfo.Material_Serial;
                                // For a whole number dQty, the loop saves dQty records, each with
                                // Qty "1" and the per-package weights computed above.
                                for (int li = 0; li < dQty; li++)
                                {
                                    // MaterialInfo is refreshed before every record.
                                    this.UpdateCurrentMaterialInfo();
                                    // Each new serial is used as both the weight serial and the
                                    // material serial, so every new package gets its own barcode.
                                    MaterialInfo.Weight_Serial = MaterialInfo.Material_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                                    MaterialInfo.Qty = "1";
                                    // IO_Flag "3" marks split outbound records, which
                                    // SaveMaterialStore receives with true as its second argument.
                                    MaterialInfo.IO_Flag = "3";
                                    this.SaveMaterialStore(MaterialInfo, true);
                                }
                            }
                            else
                            {
                                if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Tare_Weight))
                                {
                                    // Weights are scaled to the share taken. For example, gross 50
                                    // over Qty 5 with dQty 2 gives 20.
                                    MaterialInfo.Gross_Weight = ((Decimal)dQty * DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) / DataAccess.weight_info_m.ChangeDataToD(ms.Qty)).ToString();
                                    MaterialInfo.Tare_Weight = ((Decimal)dQty * DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight) / DataAccess.weight_info_m.ChangeDataToD(ms.Qty)).ToString();
                                    if (MaterialInfo.CountFlag == "1") MaterialInfo.Net_Weight = ((Decimal)dQty * DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight) / DataAccess.weight_info_m.ChangeDataToD(ms.Qty)).ToString();
                                    else MaterialInfo.Net_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                                }
                                // The single new record keeps the source serial as its parent, as
                                // in the per-package branch.
                                MaterialInfo.M_Serial = this.MaterialInfo.Material_Serial;
                                this.UpdateCurrentMaterialInfo();
                                MaterialInfo.Weight_Serial = MaterialInfo.Material_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                                // One record carries the whole requested package count.
                                MaterialInfo.Qty = dQty.ToString();
                                MaterialInfo.IO_Flag = "3";
                                this.SaveMaterialStore(MaterialInfo, true);
                            }
                        }
                        //两个选择都没有选择,则取消出库
                        ClearAllInput();
                        // Returns true after any of the paths in this branch, including when no
                        // save was made.
                        return true;
                    }
                    else if (ms.Bal_Weight == "0")
                    {
                        // A balance of exactly "0" means the item has already gone out. The text
                        // comparison does not catch other zero forms, such as "0.0".
                        Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_ALREADYOUT_OUTUNABLE, POPUP_BUTTONS.OK);
                        return false;
                    }
                    else
                    {
                        // Items in DEDUST or MIX bins must be weighed. The weights are zeroed and
                        // true is returned without saving.
                        if (ms.MLevel == STORE_BIN_TYPE.DEDUST.ToString() || ms.MLevel == STORE_BIN_TYPE.MIX.ToString())
                        {
                            MaterialInfo.Gross_Weight = MaterialInfo.Tare_Weight = MaterialInfo.Net_Weight = "0";
                            Form_popup.ShowDialog("该物料需要称量出库,请将物料放置秤体...", POPUP_BUTTONS.OK);
                            return true;
                        }


                        //内控品余量称量判断.
                        if (Double.Parse(ms.Bal_Weight) <= 0)
                        {
                            // Handles a non-positive balance. It continues only if the dialog
                            // returns Yes; any other result returns false.
                            DialogResult r = Form_popup.ShowDialog("该物料库存小于0,需要称量出库...", POPUP_BUTTONS.OK); ;
                            if (r == DialogResult.Yes)
                            {
                                // When the signer config "InventoryOutLow" is "1", a second user
                                // must confirm in Form_select before continuing. A log entry then
                                // records the serial and the selected users. The last argument is
                                // true only when the mode is "Online" and the online flag is set.
                                if (InitGlobalVars.SignerConfig.Get("InventoryOutLow") == "1")
                                {
                                    this.Form_tmp = new Form_select();
                                    if (Form_tmp.ShowDialog() != DialogResult.Yes)
                                    {
                                        return false;
                                    }
                                    else
                                    {
                                        log_info.Insert(new LogInfo("库房出库",
                                               String.Format("物料'{0}'库存为0出库,{1}确认", ms.Material_Serial, InitGlobalVars.InitCommonVars.g_Select_Grade_User),
                                               InitGlobalVars.InitCommonVars.g_Select_User,
                                               InitGlobalVars.InitCommonVars.g_Select_Check_User),
                                               true,
                                               InitGlobalVars.InitCommonVars.g_OnOffLine == "Online" && InitGlobalVars.InitCommonVars.g_OnOffLineFlag);
                                    }
                                }
                                // Zeroes the weights and returns true without saving a record.
                                MaterialInfo.Gross_Weight = MaterialInfo.Tare_Weight = MaterialInfo.Net_Weight = "0";
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // Handles a partial outbound from a positive balance. It recalculates
                            // net unless the item is counted, then saves one record with IO_Flag
                            // "1".
                            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_BILLSUCCESS_CAPTION);

                            if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Tare_Weight) && MaterialInfo.CountFlag != "1")
                            
                                MaterialInfo.Net_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();


                            //拆零出库或领料
                            MaterialInfo.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                            MaterialInfo.IO_Flag = "1";
                            // The weight serial is assigned before this refresh.
                            this.UpdateCurrentMaterialInfo();
                            this.SaveMaterialStore(MaterialInfo, false);
                            Form_popup.ShowClose();
                            ClearAllInput();
                            return true;
                        }
                    }

                }

                else
                {
                    // Batch scans that passed the first check end here with false.
                    Form_popup.ShowClose();
                    return false;
                }
        }

        /// <summary>
        /// 拆分出库
        /// </summary>
        private bool MaterialOutStore3()
        {

            // 1:物料  2:物料实际条码 3:批次
            int i = CheckBarcode(TextBox1.Text);
            // The popup opens before the network check, so a failed check leaves the network error
            // dialog as the last message.
            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_GETMATERIAL_CAPTION);

            // Splitting needs the online flag and a working connection test. This check comes
            // before the scan-kind check.
            if (!InitGlobalVars.InitCommonVars.g_OnOffLineFlag || !InitGlobalVars.NetProcess.Test_Connect())
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_STORENETWORK_CAPTION, POPUP_BUTTONS.OK);
                return false;
            }

            // The same scan-kind rule as for picking applies. Only barcode scans (kind 2) continue
            // past the branch below.
            if (i == 0 || ((i == 3 && this.g_StoreMode != "入库") || (i == 1 && this.g_StoreMode != "入库" && this.g_StoreMode != "领料")))  //非法输入
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_INVALIDDATA_CAPTION, POPUP_BUTTONS.OK);
                return false;
            }
            if (i == 2) //条码
            {
                MaterialInventoryState ms = null;
                ms = DataAccess.material_inventory.GetState(this.MaterialInfo.Material_Serial);
                // Unlike picking, only an empty MState is rejected here, so MState "1" can still
                // be split.
                if (ms == null ||ms.MState == "")
                {
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_NOMATERIAL_CAPTION, POPUP_BUTTONS.OK);
                    return false;
                }
                //出库的物料的货位需要与到达的货位一致,否则报错.
                if (!String.IsNullOrEmpty(this.MaterialInfo.Position_Name) && String.Compare(ms.Position_Name, this.MaterialInfo.Position_Name, true) != 0)
                {
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALMISMATCH_CAPTION, POPUP_BUTTONS.OK);
                    return false;
                }
                // The terminal must have the OUT_SPLIT store mode, checked after the stock and
                // position checks.
                if (!CheckStoreMode(InitGlobalVars.STORE_MODE.OUT_SPLIT))
                {
                    Form_popup.ShowDialog("该终端无扫描拆分出库权限", POPUP_BUTTONS.OK);
                    return false;
                }


                // Loads MaterialInfo from the state before the popup closes. Every branch below
                // reads its weights and quantity.
                this.UpdateCurrentMaterialInfo(ms);
                Form_popup.ShowClose();

                # region  需要拆分

                // For a stock item with several packages, the default split count is the full
                // package count.
                if (InitGlobalVars.InitCommonVars.IsNumber(ms.Qty) && Double.Parse(ms.Qty) > 1)
                {
                    Form_input.ReturnString = Double.Parse(ms.Qty).ToString();
                    // Cancelling the input or entering a non-numeric value stops without saving.
                    if (Form_input.ShowDialog("请输入拆分的包数", false, POPUP_BUTTONS.NO) != DialogResult.Yes || !InitGlobalVars.InitCommonVars.IsNumber(Form_input.ReturnString))
                    {
                        return false;
                    }
                    double dQty = Double.Parse(Form_input.ReturnString);
                    // For example, asking to split 4 packages from 3 is refused and the input is
                    // cleared.
                    if (dQty > Double.Parse(ms.Qty))
                    {
                        Form_popup.ShowDialog("拆分包数大于剩余包数", POPUP_BUTTONS.OK);
                        ClearAllInput();
                        return false;
                    }

                    bool printOne = true;
                    //如果参数大于1,需要重新计算重量以及打印标签处理
                    if (dQty > 1)
                    {
                        // Yes ("一张") sets printOne false and saves one record for all dQty
                        // packages. Otherwise there is one record per package.
                        if (Form_popup.ShowDialog("打印一张还是每张标签", "一张", "多张") == DialogResult.Yes) printOne = false;
                    }

                    if (printOne)
                    {
                        //新条码,新数量
                        if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Tare_Weight))
                        {
                            // Per-package weights are formed by dividing by the stock quantity.
                            // For example, gross 30 over Qty 3 gives 10.
                            MaterialInfo.Gross_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) / DataAccess.weight_info_m.ChangeDataToD(ms.Qty)).ToString();
                            MaterialInfo.Tare_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight) / DataAccess.weight_info_m.ChangeDataToD(ms.Qty)).ToString();
                            if (MaterialInfo.CountFlag == "1")  //固体类的表面误差计算无意义.
                                MaterialInfo.Net_Weight = MaterialInfo.Gross_Weight;
                            else MaterialInfo.Net_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                        }
                        // The parent serial is kept before the loop assigns new serials.
                        MaterialInfo.M_Serial = this.MaterialInfo.Material_Serial;
                        // Each iteration saves one package with a new barcode, Qty "1", IO_Flag
                        // "3" and BInfo5 "分装" to mark split records.
                        for (int li = 0; li < dQty; li++)
                        {
                            this.UpdateCurrentMaterialInfo();
                            MaterialInfo.Weight_Serial = MaterialInfo.Material_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                            MaterialInfo.Qty = "1";
                            MaterialInfo.IO_Flag = "3";
                            MaterialInfo.BInfo5 = "分装";
                            this.SaveMaterialStore(MaterialInfo, true);
                        }

                    }
                    else
                    {
                        //新条码,新数量
                        if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Tare_Weight))
                        {
                            // Weights are scaled by dQty / Qty. For example, gross 30, Qty 3 and
                            // dQty 2 give 20.
                            MaterialInfo.Gross_Weight = ((Decimal)dQty * DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) / DataAccess.weight_info_m.ChangeDataToD(ms.Qty)).ToString();
                            MaterialInfo.Tare_Weight = ((Decimal)dQty * DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight) / DataAccess.weight_info_m.ChangeDataToD(ms.Qty)).ToString();
                            if (MaterialInfo.CountFlag == "1")  //固体类的表面误差计算无意义.
                                MaterialInfo.Net_Weight = MaterialInfo.Gross_Weight;
                            else MaterialInfo.Net_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                        }
                        MaterialInfo.M_Serial = this.MaterialInfo.Material_Serial;
                        this.UpdateCurrentMaterialInfo();
                        MaterialInfo.Weight_Serial = MaterialInfo.Material_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                        MaterialInfo.Qty = dQty.ToString();
                        MaterialInfo.IO_Flag = "3";
                        MaterialInfo.BInfo5 = "分装";
                        // One split record carries all dQty packages.
                        this.SaveMaterialStore(MaterialInfo, true);
                    }
                    // Returns true after saving the split records.
                    Form_popup.ShowClose();
                    return true;
                }
                # endregion
                else if (InitGlobalVars.InitCommonVars.IsNumber(ms.Qty) && Double.Parse(ms.Qty) <= 1
                    &&  MaterialInfo.CountFlag == "1")
                {
                    // For a single counted item, Bal_Weight holds the remaining piece count, which
                    // is offered as the default.
                    Form_input.ReturnString = Double.Parse(ms.Bal_Weight).ToString();
                    if (Form_input.ShowDialog("请输入拆分的件数", false, POPUP_BUTTONS.NO) != DialogResult.Yes || !InitGlobalVars.InitCommonVars.IsNumber(Form_input.ReturnString))
                    {
                        return false;
                    }
                    double dQty = Double.Parse(Form_input.ReturnString);
                    // The split must leave at least one piece. For example, with a balance of 10,
                    // entering 10 is refused and 9 is accepted.
                    if (dQty >= Double.Parse(ms.Bal_Weight))
                    {
                        Form_popup.ShowDialog("拆分件数大于等于剩余件数", POPUP_BUTTONS.OK);
                        ClearAllInput();
                        return false;
                    }
                    // For counted pieces, gross and net both equal the piece count. Tare keeps its
                    // loaded value.
                    MaterialInfo.Gross_Weight = dQty.ToString();

                    MaterialInfo.Net_Weight = MaterialInfo.Gross_Weight;

                    MaterialInfo.M_Serial = this.MaterialInfo.Material_Serial;
                    // Tag_Flag is set to "0" for this record before saving.
                    MaterialInfo.Tag_Flag = "0";
                    this.UpdateCurrentMaterialInfo();
                    MaterialInfo.Weight_Serial = MaterialInfo.Material_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                    MaterialInfo.IO_Flag = "3";
                    MaterialInfo.BInfo5 = "分装";
                    this.SaveMaterialStore(MaterialInfo, true);
                    // Optionally reprints the source package's label. Its state is reloaded by
                    // M_Serial, the parent serial, after the split is saved.
                    if (Form_popup.ShowDialog("是否重新打印原有标签?", POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                    {
                        MaterialInventoryState ms_t = DataAccess.material_inventory.GetState(MaterialInfo.M_Serial);
                        // Nothing is queued for printing if the reload returns null.
                        if (ms_t != null) InitGlobalVars.PrintProcess.printProcess.AddPrintData(ms_t, false, false);
                    }
                    Form_popup.ShowClose();
                    return true;
                }
                else if (Double.Parse(ms.Bal_Weight) <= 0)
                {
                    // A non-numeric or non-positive balance ends the split here. This check runs
                    // only after the two numeric branches above.
                    Form_popup.ShowDialog("该物料库存小于0,无法拆分...", POPUP_BUTTONS.OK);
                    return false;
                }
                else
                {
                    // Any remaining item (one package, not counted, positive balance) only has its
                    // inputs filled and weights zeroed. It returns true without a save.
                    Form_popup.ShowClose();
                    UpdateAllInput();
                    MaterialInfo.Gross_Weight = MaterialInfo.Tare_Weight = MaterialInfo.Net_Weight = "0";
                    return true;
                }

            }
            else
            {
                // Material-code and batch scans that pass the first check end here with false.
                Form_popup.ShowClose();
                return false;
            }
        }

        /// <summary>
        /// 盘点库存
        /// </summary>
        private bool MaterialCheckStore()
        {

            // 1:物料  2:物料实际条码 3:批次
            int i = CheckBarcode(TextBox1.Text);
            // Stock-taking follows the same opening checks as splitting: the popup, the network
            // test, then the scan kind.
            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_GETMATERIAL_CAPTION);

            // Stock-taking also requires the online flag and a successful connection test.
            if (!InitGlobalVars.InitCommonVars.g_OnOffLineFlag || !InitGlobalVars.NetProcess.Test_Connect())
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_STORENETWORK_CAPTION, POPUP_BUTTONS.OK);
                return false;
            }

            // Only barcode scans (kind 2) continue past the branch below.
            if (i == 0 || ((i == 3 && this.g_StoreMode != "入库") || (i == 1 && this.g_StoreMode != "入库" && this.g_StoreMode != "领料")))  //非法输入
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_INVALIDDATA_CAPTION, POPUP_BUTTONS.OK);
                return false;
            }
            if (i == 2) //条码
            {
                MaterialInventoryState ms = null;
                ms = DataAccess.material_inventory.GetState(this.MaterialInfo.Material_Serial);
                // As in splitting, only a missing state or an empty MState is rejected.
                if (ms == null || ms.MState == "")
                {
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_NOMATERIAL_CAPTION, POPUP_BUTTONS.OK);
                    return false;
                }
                //出库的物料的货位需要与到达的货位一致,否则报错.
                if (!String.IsNullOrEmpty(this.MaterialInfo.Position_Name) && String.Compare(ms.Position_Name, this.MaterialInfo.Position_Name, true) != 0)
                {
                    // The same case-insensitive position check applies when a position is set.
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALMISMATCH_CAPTION, POPUP_BUTTONS.OK);
                    return false;
                }
                // The terminal must have the CHECK_SCAN store mode.
                if (!CheckStoreMode(InitGlobalVars.STORE_MODE.CHECK_SCAN))
                {
                    Form_popup.ShowDialog("该终端无扫描盘库权限", POPUP_BUTTONS.OK);
                    return false;
                }

                Form_popup.ShowClose();

                // Loads MaterialInfo from the state and refreshes the inputs.
                this.UpdateCurrentMaterialInfo(ms);
                this.UpdateAllInput();

                // BInfo5 "盘点" marks this record as a stock-take.
                MaterialInfo.BInfo5 = "盘点";

                // TextBox9 is reset to "0" along with all three weights.
                TextBox9.Text = "0";
                MaterialInfo.Gross_Weight = MaterialInfo.Tare_Weight = MaterialInfo.Net_Weight = "0";

                // Returns true without saving any record.
                return true;
            }
            else
            {
                Form_popup.ShowClose();
                return false;
            }
        }

    }
}
