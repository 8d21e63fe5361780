/*
 * Handles key releases on the store form. The key first goes to the base form's handler; F1–F9 are
 * then shifted to F13–F21 when the second soft-key page is showing. The result is dispatched by
 * key and by the store mode in g_StoreMode (the literals cover inbound, outbound, requisition,
 * stock check, feeding, repacking, unpacking and sporadic outbound). Function keys drive bill
 * downloads, scale commands, label printing, keyboard weight and pack-count entry and sub-dialogs,
 * while Enter commits whichever input box has focus. The cases share MaterialInfo,
 * SelectMaterialInBill, ScaleUnit and the feed list in InitCommonVars; after a successful
 * first-inbound print, F9 and F11 empty MaterialInfo.Material_Serial so the next print is again
 * treated as a first inbound.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using Newtonsoft.Json.Linq;

using InitGlobalVars;
using DataAccess;


namespace WELTADOR.Gui
{
    public partial class Form_store_out : GuiBaseForm
    {
        /// <summary>
        /// Runs the shared base-form key handling before anything here. The F16 and F17 cases call
        /// this method again with a synthetic key, so that key passes through GuiBaseForm_KeyUp a
        /// second time.
        /// </summary>
        private void Form_store_out_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)//键盘处理事件
        {
            GuiBaseForm_KeyUp(sender, e);
            // Soft-key paging: on any page other than 0, a physical F1–F9 is replaced by the key
            // twelve codes higher, so F1 becomes F13 and F9 becomes F21. One switch therefore
            // serves both pages.
            if (e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F9)
            {
                if (softKeyControl1.CurrentMenuList != 0) e = new KeyEventArgs((Keys)((int)e.KeyCode + 12));
            }
            switch (e.KeyCode)
            {
                case Keys.F1:
                case Keys.Escape:
                    // In the MIX system type, leaving needs confirmation, and any answer but Yes
                    // breaks out and keeps the form open. Timer1 is disabled before Close so it
                    // stops ticking once the form is gone.
                    if (InitCommonVars.g_MfsType == MFS.MIX)
                    {
                        if (Form_popup.ShowDialog("是否确认退出产出入库?", POPUP_BUTTONS.OKCancel) != DialogResult.Yes) break;
                    }
                    if (Timer1 != null) Timer1.Enabled = false;
                    Close();
                    break;
                case Keys.F2:
                case Keys.F3:
                    // F2 and F3 share one action, ClearAllInput, with no confirmation.
                    ClearAllInput();
                    break;
                case Keys.F4:
                    // F4 downloads the bill matching the mode. Requisition needs OUT_FEFO and
                    // fetches with false, outbound needs OUT_BILL, and inbound is resolved below;
                    // other modes do nothing.
                    if (g_StoreMode == "领料" && CheckStoreMode(STORE_MODE.OUT_FEFO))
                    {
                        DownloadMaterialBill(false);
                    }
                    else if (g_StoreMode == "入库")
                    {
                        // The LABEL system type skips inbound bill download. The result starts as
                        // Cancel, so a terminal with neither IN_BILL nor IN_BACK rights falls
                        // through without downloading anything.
                        if (InitCommonVars.g_MfsType == MFS.LABEL) break;
                        DialogResult result = DialogResult.Cancel;
                        // With no inbound bill selected, the user chooses a return bill (Yes,
                        // downloaded with true) or an inbound bill (No) when both rights exist;
                        // otherwise the only permitted kind is taken. Once a bill is selected, No
                        // is forced and DownloadMaterialInBill is used.
                        if (SelectMaterialInBill == null)
                        {
                            if (CheckStoreMode(STORE_MODE.IN_BILL) && CheckStoreMode(STORE_MODE.IN_BACK))
                            {
                                result = Form_popup.ShowDialog("选择领料退库单还是入库单?", "领料退库单", "入库单");
                            }
                            else if (CheckStoreMode(STORE_MODE.IN_BACK))
                            {
                                result = DialogResult.Yes;
                            }
                            else if (CheckStoreMode(STORE_MODE.IN_BILL))
                            {
                                result = DialogResult.No;
                            }
                        }
                        else
                        {
                            result = DialogResult.No;
                        }
                        if (result == DialogResult.Yes) DownloadMaterialBill(true);
                        else if (result == DialogResult.No) DownloadMaterialInBill();
                    }
                    else if (g_StoreMode == "出库" && CheckStoreMode(STORE_MODE.OUT_BILL))
                    {
                        DownloadMaterialOutBill();
                    }
                    break;
                case Keys.F5:
                    // F5, F7 and F8 send clear-tare, zero and push-button tare to the active
                    // scale; Backspace repeats the F5 clear-tare.
                    DoScaleClearTare(GetActiveScaleNo(), true);
                    break;
                case Keys.F6:
                    // ScaleUnit is refreshed only when switching to the next scale succeeds, so
                    // later unit conversions use the display unit of the newly active scale.
                    if (DoScaleSelectNextCmd(true)) ScaleUnit = GetScaleDisplayUint();
                    break;
                case Keys.F7:
                    DoScaleZeroCmd(GetActiveScaleNo(), true);
                    break;
                case Keys.F8:
                    DoScalePushButtonTare(GetActiveScaleNo(), true);
                    break;
                case Keys.F9:
                {
                    // A first inbound means inbound mode and a loaded material with no serial yet.
                    // In that case the material is rebuilt from the input boxes; otherwise only
                    // the storage area from TextBox7 is copied into it.
                    bool updateMaterial_Already_Check = false;//当前物料是否修改
                    if (g_StoreMode == "入库" && MaterialInfo != null && string.IsNullOrEmpty(MaterialInfo.Material_Serial))
                    {
                        updateMaterial_Already_Check = true;
                    }
                    if (updateMaterial_Already_Check)
                    {
                        UpdateMaterialFromInput();
                    }
                    else
                    {
                        if (MaterialInfo != null) MaterialInfo.Store_Area = TextBox7.Text;
                    }
                    // These warning kinds are passed to AssertWarning, and a true result aborts
                    // printing under the print-unable caption. The five listed here are included
                    // on every F9.
                    List<STORE_WARNING> notCheckWarnings = new List<STORE_WARNING>() { STORE_WARNING.INFO_NOT_COMPLETE, STORE_WARNING.BARCODE_INVALID, STORE_WARNING.NO_CHECKOUT, STORE_WARNING.NO_REQUISITION, STORE_WARNING.SCALE_NONE };
                    // Scale-state kinds are added only when a scale exists and the material needs
                    // a weight (CountFlag "0"). SCALE_TARE_FAIL is added only while Tag_Flag is
                    // "0", so a weight keyed in through F12 or F18 (Tag_Flag "1") skips the tare
                    // check.
                    if (ScaleCount > 0 && MaterialInfo != null && MaterialInfo.CountFlag == "0")
                    {
                        if (MaterialInfo.Tag_Flag == "0")
                            notCheckWarnings.AddRange(new List<STORE_WARNING>() { STORE_WARNING.SCALE_TARE_FAIL, STORE_WARNING.SCALE_IS_MOTION, STORE_WARNING.SCALE_CAPACITY_OVER, STORE_WARNING.SCALE_ZERO_UNDER, STORE_WARNING.SCALE_STATUS_INVALID });
                        else
                            notCheckWarnings.AddRange(new List<STORE_WARNING>() { STORE_WARNING.SCALE_IS_MOTION, STORE_WARNING.SCALE_CAPACITY_OVER, STORE_WARNING.SCALE_ZERO_UNDER, STORE_WARNING.SCALE_STATUS_INVALID });
                    }
                    if (AssertWarning(notCheckWarnings, InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTUNABLE_CAPTION))) return;
                    // Unless g_PrintConfirm is "0", the user must answer Yes before printing. This
                    // prompt comes after the warnings, so a blocked print never asks.
                    if (InitCommonVars.g_PrintConfirm != "0" && Form_popup.ShowDialog("是否确认执行打印操作?", POPUP_BUTTONS.OKCancel) != DialogResult.Yes) return;
                    if (g_StoreMode == "上料")
                    {
                        // Feeding mode saves each scanned feed entry as its own record in one
                        // pass; an empty or missing feed list only shows a prompt.
                        if (InitCommonVars.g_FeedMaterial == null || InitCommonVars.g_FeedMaterial.Count == 0)
                        {
                            Form_popup.ShowDialog("请先扫描上料的物料", POPUP_BUTTONS.OK);
                        }
                        else
                        {
                            string nowContainer = "";
                            // When pallet control is on, a container code must be entered.
                            // Cancelling or leaving it empty breaks out of the switch before
                            // anything is saved; otherwise the text goes through
                            // CheckContainerBar.
                            if (InitCommonVars.g_PalletControl != "0")
                            {
                                if (Form_input.ShowDialog("请输入容器号:", true, POPUP_BUTTONS.NO) != DialogResult.Yes || Form_input.ReturnString == "")
                                {
                                    break;
                                }
                                else
                                {
                                    nowContainer = CheckContainerBar(Form_input.ReturnString);
                                }
                            }
                            // One serial is taken before the loop and shared as Material_Serial by
                            // all records of this feed. Each record gets its own Weight_Serial
                            // from a fresh GetCurrentSerialNum call.
                            string newMsn = InitCommonVars.GetCurrentSerialNum();
                            foreach (MaterialInventoryState state in InitCommonVars.g_FeedMaterial)
                            {
                                MaterialInventory material = new MaterialInventory();
                                material.Material_Code = state.Material_Code;
                                material.Material_Name = state.Material_Name;
                                material.Position_Name = state.Position_Name;
                                material.Material_Batch = state.Material_Batch;
                                material.Expire = state.Expire;
                                material.Supplier_Code = state.Supplier_Code;
                                material.Supplier_Name = state.Supplier_Name;
                                material.Tare_Weight = state.Tare_Weight;
                                material.Net_Weight = state.Bal_Weight;
                                // Net weight is the entry's balance weight, and gross is tare plus
                                // net; for example, tare 0.5 and balance 12.3 give gross 12.8.
                                material.Gross_Weight = (weight_info_m.ChangeDataToD(material.Tare_Weight) + weight_info_m.ChangeDataToD(material.Net_Weight)).ToString();
                                material.Material_Serial = newMsn;
                                material.Weight_Serial = InitCommonVars.GetCurrentSerialNum();
                                material.C_User = material.W_User = InitCommonVars.g_Select_User;
                                material.Weight_Time = DateTime.Now.ToString();
                                material.Produce_Time = state.MakeDate;
                                material.BagCount = state.BagCount;
                                material.Container_Code = nowContainer;
                                // M_Serial keeps the serial of the source entry, and IO_Flag "4"
                                // tags records written by this feed path.
                                material.M_Serial = state.Material_Serial;
                                material.IO_Flag = "4";
                                SaveMaterialStore(material, false, false);
                            }
                            // The feed list is emptied only after all entries are saved, so a
                            // repeated F9 finds it empty and does not save them twice.
                            InitCommonVars.g_FeedMaterial.Clear();
                            ClearAllInput();
                        }
                    }
                    else//出入库
                    {
                        // Storage-area control applies only on a first inbound. An empty area is
                        // filled, after confirmation, with the location recommended for the code
                        // and batch. A typed area that differs from the recommendation can be
                        // swapped for it. With an empty area and no recommendation, or when the
                        // user declines, the switch is left before printing.
                        if (InitCommonVars.g_StoreAreaControl != "0"&updateMaterial_Already_Check)
                        {
                            if (string.IsNullOrEmpty(MaterialInfo.Store_Area))
                            {
                                String recArea=material_inventory_location.Get(MaterialInfo.Material_Code,MaterialInfo.Material_Batch);
                                if (string.IsNullOrEmpty(recArea))
                                {
                                    Form_popup.ShowDialog("无推荐库位", POPUP_BUTTONS.OK);
                                    break;
                                }
                                if (Form_popup.ShowDialog(String.Format("确认是否使用{0}库位", recArea), POPUP_BUTTONS.OKCancel)==DialogResult.Yes)
                                {
                                    MaterialInfo.Store_Area = recArea;
                                }
                                else
                                {
                                    break;
                                }
                            }
                            else
                            {
                                String recArea = material_inventory_location.Get(MaterialInfo.Material_Code, MaterialInfo.Material_Batch);
                                if (!string.IsNullOrEmpty(recArea) && recArea!=MaterialInfo.Store_Area)
                                {
                                    if (Form_popup.ShowDialog(String.Format("{0}库位不符合推荐要求,是否使用推荐库位{1}", MaterialInfo.Store_Area, recArea), POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                                    {
                                        MaterialInfo.Store_Area = recArea;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        // A container is asked for on a first inbound, or when the serial differs
                        // from the container code; if InputContainer returns false, the print is
                        // abandoned.
                        if (((updateMaterial_Already_Check) || (MaterialInfo.Material_Serial != MaterialInfo.Container_Code))
                            && !InputContainer()) break;
                        // This PrintStoreLabel call takes the first-inbound flag. Success lights
                        // the blue LED; failure lights the red LED and writes a log entry.
                        if (PrintStoreLabel(updateMaterial_Already_Check))
                        {
                            ShowWarningLed(WARNLED.LED_BLUE);
                            // After a first-inbound print, the recommended location is put back
                            // into TextBox7 for the next label of the same material.
                            if (updateMaterial_Already_Check && InitCommonVars.g_StoreAreaControl != "0")
                            {
                                String recArea = material_inventory_location.Get(MaterialInfo.Material_Code, MaterialInfo.Material_Batch);
                                if (!string.IsNullOrEmpty(recArea)) TextBox7.Text = recArea;
                            }
                            // A first inbound keeps the material on screen and only empties its
                            // serial, so the next F9 again counts as a first inbound. Weights are
                            // zeroed when they came from a scale (Tag_Flag "0" with scales
                            // present), so the next label does not reuse them. Every other
                            // successful print clears all input.
                            if (g_StoreMode == "入库" & updateMaterial_Already_Check)
                            {
                                if (MaterialInfo.Tag_Flag == "0" && ScaleCount != 0)
                                {
                                    MaterialInfo.Tare_Weight = MaterialInfo.Net_Weight = MaterialInfo.Gross_Weight = "0";
                                }
                                MaterialInfo.Material_Serial = "";
                            }
                            else ClearAllInput();
                        }
                        else
                        {
                            ShowWarningLed(WARNLED.LED_RED);
                            // The last log argument is true only when g_OnOffLine is "Online" and
                            // g_OnOffLineFlag is set.
                            log_info.Insert(new LogInfo("仓库管理", String.Format("{0}打印标签失败,{1}", MaterialInfo.Material_Serial, error_tip),
                                    InitCommonVars.g_Select_User, InitCommonVars.g_Select_Check_User), true, InitCommonVars.g_OnOffLine == "Online" && InitCommonVars.g_OnOffLineFlag);
                        }
                    }
                    break;
                }
                case Keys.F10:
                    DownloadStoreInfo();
                    break;
                case Keys.F11:
                    // Ctrl+F11 sets how many labels PrintProcess prints per job. The entry must be
                    // numeric and parse as an int; otherwise nothing changes.
                    if (e.Control)//控制批量打印标签数量
                    {
                        int labelCount;
                        if (Form_input.ShowDialog("请输入单次标签数量:", true, POPUP_BUTTONS.NO) == DialogResult.Yes && InitCommonVars.IsNumber(Form_input.ReturnString) && int.TryParse(Form_input.ReturnString, out labelCount))
                            PrintProcess.SetPrintLabelCount(labelCount);
                    }
                    else if (g_StoreMode == "入库")
                    {
                        // Batch printing is only for a first inbound, so a missing material or one
                        // that already has a serial is refused.
                        if (MaterialInfo == null || !string.IsNullOrEmpty(MaterialInfo.Material_Serial))
                        {
                            Form_popup.ShowDialog("非初次入库,无法批量打印", POPUP_BUTTONS.OK);
                            break;
                        }
                        UpdateMaterialFromInput();
                        // Batch printing checks fewer warnings than F9. Sample-rate and no-scale
                        // checks are added only when CountFlag is "0", and the scale-state checks
                        // only when a scale exists as well.
                        List<STORE_WARNING> notCheckWarnings = new List<STORE_WARNING>() { STORE_WARNING.INFO_NOT_COMPLETE };
                        if (MaterialInfo != null && MaterialInfo.CountFlag == "0")
                        {
                            notCheckWarnings.AddRange(new List<STORE_WARNING>() { STORE_WARNING.CHECK_SAMPLERATE, STORE_WARNING.SCALE_NONE });
                            if (ScaleCount > 0)
                            {
                                notCheckWarnings.AddRange(new List<STORE_WARNING>() { STORE_WARNING.SCALE_TARE_FAIL, STORE_WARNING.SCALE_IS_MOTION, STORE_WARNING.SCALE_CAPACITY_OVER, STORE_WARNING.SCALE_ZERO_UNDER, STORE_WARNING.SCALE_STATUS_INVALID });
                            }
                        }
                        if (AssertWarning(notCheckWarnings, InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTUNABLE_CAPTION))) return;
                        if (InitCommonVars.g_PrintConfirm != "0" && Form_popup.ShowDialog("是否确认执行打印操作?", POPUP_BUTTONS.OKCancel) != DialogResult.Yes) return;
                        // The count prompt starts empty and is prefilled from the selected bill
                        // only while packs remain. BagQty, Rec_Qty and SamplingRate must parse as
                        // numbers, since double.Parse throws otherwise.
                        Form_input.ReturnString = "";
                        if (SelectMaterialInBill != null && double.Parse(SelectMaterialInBill.BagQty) - double.Parse(SelectMaterialInBill.Rec_Qty) > 0)
                        {
                            // With a zero sampling rate, the default is remaining packs divided by
                            // Qty when Qty is numeric: BagQty 20, Rec_Qty 5 and Qty 3 give 5. With
                            // a non-numeric Qty, the default is the 15 remaining packs.
                            if (double.Parse(SelectMaterialInBill.SamplingRate) == 0)
                            {
                                if (InitCommonVars.IsNumber(MaterialInfo.Qty))
                                    Form_input.ReturnString = ((double.Parse(SelectMaterialInBill.BagQty) - double.Parse(SelectMaterialInBill.Rec_Qty))/double.Parse(MaterialInfo.Qty)).ToString();//剩余包装数/标签数量
                                else
                                    Form_input.ReturnString = (double.Parse(SelectMaterialInBill.BagQty) - double.Parse(SelectMaterialInBill.Rec_Qty)).ToString();//剩余包装数
                            }
                            else
                            {
                                // With a sampling rate set, the default is the smaller of the
                                // remaining packs and 100 divided by the rate. Rate 10 gives 10,
                                // so 15 remaining yields 10; rate 25 gives 4.
                                double stillPackage=double.Parse(SelectMaterialInBill.BagQty) - double.Parse(SelectMaterialInBill.Rec_Qty);
                                double samplePackage=100/ double.Parse(SelectMaterialInBill.SamplingRate);
                                if (stillPackage<samplePackage)
                                    Form_input.ReturnString = stillPackage.ToString();
                                else
                                    Form_input.ReturnString = samplePackage.ToString();// 100/抽样频率
                            }

                        }
                        // The entry must pass IsInteger, is parsed as a float and truncated to
                        // int, and counts of zero or below are refused.
                        if (Form_input.ShowDialog(InitGlobalVars.LANG_ID.FORM_INPUT_PRINTCOUNT_CAPTION, false) == DialogResult.Yes && InitCommonVars.IsInteger(Form_input.ReturnString))
                        {
                            int printCount = (int)float.Parse(Form_input.ReturnString);
                            if (printCount <= 0)
                            {
                                Form_popup.ShowDialog("请输入有效包数", POPUP_BUTTONS.OK);
                                return;
                            }
                            if (SelectMaterialInBill != null)
                            {
                                // Exceeding the bill's bag count needs confirmation, e.g. Rec_Qty
                                // 18 plus 5 labels against BagQty 20. For the bill's own material,
                                // a sampling rate of 100 or more asks the user to acknowledge that
                                // each pack is weighed.
                                if (double.Parse(SelectMaterialInBill.Rec_Qty) + printCount > double.Parse(SelectMaterialInBill.BagQty))
                                {
                                    if (Form_popup.ShowDialog("包数大于入库包数,是否继续", POPUP_BUTTONS.OKCancel) != DialogResult.Yes) return;
                                }
                                if (SelectMaterialInBill.Material_Code == MaterialInfo.Material_Code && double.Parse(SelectMaterialInBill.SamplingRate) >= 100)
                                {
                                    if (Form_popup.ShowDialog("请注意该物料每个包装都需称重", POPUP_BUTTONS.OKCancel) != DialogResult.Yes) return;
                                }
                            }
                            // The recommended-location check from F9 runs again here. An empty
                            // area with no recommendation, or a declined suggestion, breaks out
                            // before printing.
                            if(InitGlobalVars.InitCommonVars.g_StoreAreaControl != "0")
                            {
                                if (string.IsNullOrEmpty(MaterialInfo.Store_Area))
                                {
                                    String recArea = material_inventory_location.Get(MaterialInfo.Material_Code, MaterialInfo.Material_Batch);
                                    if (string.IsNullOrEmpty(recArea))
                                    {
                                        Form_popup.ShowDialog("无推荐库位", POPUP_BUTTONS.OK);
                                        break;
                                    }
                                    if (Form_popup.ShowDialog(String.Format("确认是否使用{0}库位", recArea), POPUP_BUTTONS.OK) == DialogResult.Yes)
                                    {
                                        MaterialInfo.Store_Area = recArea;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    String recArea = material_inventory_location.Get(MaterialInfo.Material_Code, MaterialInfo.Material_Batch);
                                    if (!string.IsNullOrEmpty(recArea) && recArea != MaterialInfo.Store_Area)
                                    {
                                        if (Form_popup.ShowDialog(String.Format("{0}库位不符合推荐要求,是否使用推荐库位{1}", MaterialInfo.Store_Area, recArea), POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                                        {
                                            MaterialInfo.Store_Area = recArea;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                            // Here a container is asked for only when g_PalletControl is exactly
                            // "1"; a false InputContainer result abandons the batch.
                            if (InitGlobalVars.InitCommonVars.g_PalletControl == "1" &&!InputContainer()) break;
                            // The int argument selects the PrintStoreLabel overload that takes the
                            // label count.
                            if (PrintStoreLabel(printCount))
                            {
                                ShowWarningLed(WARNLED.LED_BLUE);
                                // After a successful batch, declining to continue clears
                                // everything. Continuing keeps the material, restores the
                                // recommended area in TextBox7, empties the serial so the next
                                // batch is again a first inbound, and zeroes scale-derived
                                // weights.
                                if (Form_popup.ShowDialog("是否继续该物料入库打印?", POPUP_BUTTONS.OKCancel) != DialogResult.Yes)
                                {
                                    ClearAllInput();
                                    break;
                                }
                                if (InitGlobalVars.InitCommonVars.g_StoreAreaControl != "0")
                                {
                                    String recArea = material_inventory_location.Get(MaterialInfo.Material_Code, MaterialInfo.Material_Batch);
                                    if (!string.IsNullOrEmpty(recArea)) TextBox7.Text = recArea;
                                }
                                MaterialInfo.Material_Serial = "";
                                if (MaterialInfo.Tag_Flag == "0" && ScaleCount != 0)
                                {
                                    MaterialInfo.Tare_Weight = MaterialInfo.Net_Weight = MaterialInfo.Gross_Weight = "0";
                                }
                            }
                            else
                            {
                                ShowWarningLed(WARNLED.LED_RED);
                                log_info.Insert(new LogInfo("标签打印", String.Format("{0}连续打印标签失败", MaterialInfo.Material_Serial),
                                        InitCommonVars.g_Select_User, InitCommonVars.g_Select_Check_User), true, InitCommonVars.g_OnOffLine == "Online" && InitCommonVars.g_OnOffLineFlag);
                            }
                        }
                    }
                    else if (g_StoreMode == "盘库")
                    {
                        // In stock-check mode, F11 opens the bucket form modally.
                        Form_tmp = new Form_bucket();
                        Form_tmp.ShowDialog();
                    }
                    break;
                case Keys.F12:
                    // F12 takes a keyboard weight in inbound, outbound, stock-check and repacking
                    // modes. Materials with CountFlag "1" are refused, since they need no weight.
                    if (g_StoreMode == "入库" || g_StoreMode == "出库" || g_StoreMode == "盘库" ||g_StoreMode == "分装")
                    {
                        List<STORE_WARNING> notCheckWarnings = new List<STORE_WARNING>() { STORE_WARNING.INFO_NOT_COMPLETE };
                        if (MaterialInfo != null && MaterialInfo.CountFlag == "1")
                        {
                            Form_popup.ShowDialog("该物料无需输入重量", POPUP_BUTTONS.OK);
                            return;
                        }
                        if (g_StoreMode == "入库")
                        {
                            // Inbound requires the IN_THE right. On a first inbound, the material
                            // is rebuilt from the input boxes and the sample-rate warning joins
                            // the checks.
                            if (!CheckStoreMode(STORE_MODE.IN_THE))
                            {
                                Form_popup.ShowDialog("该终端无理论重量入库权限", POPUP_BUTTONS.OK);
                                break;
                            }
                            if (MaterialInfo != null && string.IsNullOrEmpty(MaterialInfo.Material_Serial))
                            {
                                UpdateMaterialFromInput();
                                notCheckWarnings.Add(STORE_WARNING.CHECK_SAMPLERATE);
                            }
                        }
                        if (AssertWarning(notCheckWarnings, InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_DIGITALWEIGHT_UNABLE))) return;
                        // On a first inbound, the weights are seeded from the per-box tare and
                        // weight, converted from the material unit to the scale unit, with gross
                        // as their sum. MUnit is then switched to the scale unit so later values
                        // agree.
                        if (g_StoreMode == "入库" && string.IsNullOrEmpty(MaterialInfo.Material_Serial))
                        {
                            MaterialInfo.Tare_Weight = InitCommonVars.ConvertWeight(MaterialInfo.Box_Tare, MaterialInfo.MUnit, ScaleUnit).ToString();
                            MaterialInfo.Net_Weight = InitCommonVars.ConvertWeight(MaterialInfo.Box_Weight, MaterialInfo.MUnit, ScaleUnit).ToString();
                            MaterialInfo.Gross_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight) + weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight)).ToString();
                            MaterialInfo.MUnit = InitCommonVars.ConvertUnit(ScaleUnit);
                        }
                        if (KeyboardInputWeight())
                        {
                            // When Qty is above 1, all three weights are multiplied by it; for
                            // example, net 2.5 with Qty 4 becomes 10. Tag_Flag "1" then drops
                            // SCALE_TARE_FAIL from the F9 checks and stops F9 from zeroing these
                            // weights after printing.
                            if (InitCommonVars.IsNumber(MaterialInfo.Qty) && double.Parse(MaterialInfo.Qty) > 1)
                            {
                                MaterialInfo.Net_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight) * weight_info_m.ChangeDataToD(MaterialInfo.Qty)).ToString();
                                MaterialInfo.Tare_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight) * weight_info_m.ChangeDataToD(MaterialInfo.Qty)).ToString();
                                MaterialInfo.Gross_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) * weight_info_m.ChangeDataToD(MaterialInfo.Qty)).ToString();
                            }
                            MaterialInfo.Tag_Flag = "1";
                        }
                    }
                    break;
                case Keys.F13:
                    // F13 needs a non-LABEL system type and at least one scale. In inbound mode it
                    // toggles AutoPrintLabelFlag, restarts the steady tracking (SteadyState -1,
                    // SteadyTimer 0), and redraws the soft keys and mode display.
                    if (InitGlobalVars.InitCommonVars.g_MfsType == MFS.LABEL) break;
                    if (GetScaleCount() == 0) break;
                    if (g_StoreMode == "入库")
                    {
                        AutoPrintLabelFlag = !AutoPrintLabelFlag;
                        SteadyState = -1;
                        SteadyTimer = 0;
                        ShowCurrentSoftKey();
                        ShowCurrentStoreMode();
                    }
                    else if (g_StoreMode == "盘库" && CheckStoreMode(STORE_MODE.CHECK_CYCLE))
                    {
                        Form_tmp = new Form_material_check();
                        Form_tmp.ShowDialog();
                    }
                    break;
                case Keys.F14:
                    ReprintStoreLabel();
                    break;
                case Keys.F15:
                    // F15 sets a keyboard tare. A numeric entry is sent as the tare itself.
                    // Anything else is treated as a bucket code, loaded locally or downloaded if
                    // absent. The bucket's MinTare, converted to the scale unit, is then added to
                    // the displayed tare: 0.5 shown plus 0.2 sends 0.7. An unknown bucket changes
                    // nothing.
                    if (Form_input.ShowDialog(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_INPUT_TARE_CAPTION), ScaleUnit, true) == DialogResult.Yes && Form_input.ReturnString != "")
                    {
                        if (InitCommonVars.IsNumber(Form_input.ReturnString))
                            DoScaleKeyboardTare(Form_input.ReturnString, true);
                        else
                        {
                            BucketInfo bucket = bucket_info.Load(Form_input.ReturnString);
                            if (bucket == null) bucket = bucket_info.Download(Form_input.ReturnString);
                            if (bucket != null)
                            {
                                decimal minTare = InitCommonVars.ConvertWeight(bucket.MinTare, bucket.WUnit, ScaleUnit);
                                DoScaleKeyboardTare((weight_info_m.ChangeDataToD(GetScaleDisplayTare()) + minTare).ToString(), true);
                            }
                        }
                    }
                    break;
                case Keys.F16:
                    // F16 re-enters as F12 and F17 as F11. These synthetic keys lie outside F1–F9,
                    // so no page shift applies. The new event carries no modifiers, so F17 never
                    // takes the Ctrl branch of F11.
                    Form_store_out_KeyUp(this, new KeyEventArgs(Keys.F12));
                    break;
                case Keys.F17:
                    Form_store_out_KeyUp(this, new KeyEventArgs(Keys.F11));
                    break;
                case Keys.F18:
                    // F18 sets the pack count of a first inbound. The prompt is prefilled with the
                    // bill's remaining packs, and only a number above zero is accepted into Qty.
                    if (g_StoreMode == "入库")
                    {
                        if (MaterialInfo == null || !string.IsNullOrEmpty(MaterialInfo.Material_Serial))
                        {
                            Form_popup.ShowDialog("非初次入库,无法输入包数", POPUP_BUTTONS.OK);
                            break;
                        }
                        UpdateMaterialFromInput();
                        List<STORE_WARNING> notCheckWarnings = new List<STORE_WARNING>() { STORE_WARNING.INFO_NOT_COMPLETE };
                        if (MaterialInfo.CountFlag == "0") notCheckWarnings.Add(STORE_WARNING.CHECK_SAMPLERATE);
                        if (AssertWarning(notCheckWarnings, "不能输入包数")) return;
                        Form_input.ReturnString = "";
                        if (SelectMaterialInBill != null) Form_input.ReturnString = (double.Parse(SelectMaterialInBill.BagQty) - double.Parse(SelectMaterialInBill.Rec_Qty)).ToString();
                        if (Form_input.ShowDialog("请输入包数", false, POPUP_BUTTONS.NO) == DialogResult.Yes && InitCommonVars.IsNumber(Form_input.ReturnString) && double.Parse(Form_input.ReturnString) > 0)
                        {
                            MaterialInfo.Qty = Form_input.ReturnString;
                            // Without a scale, or for a bill with zero sampling rate, weights come
                            // from the per-box values when both are numeric. Box_Tare 0.3,
                            // Box_Weight 5 and Qty 4 give tare 1.2, net 20 and gross 21.2, and
                            // Tag_Flag becomes "1" as in F12.
                            if ((ScaleCount == 0 || (SelectMaterialInBill != null && double.Parse(SelectMaterialInBill.SamplingRate) == 0)) &&
                                InitCommonVars.IsNumber(MaterialInfo.Box_Tare) && InitCommonVars.IsNumber(MaterialInfo.Box_Weight))
                            {
                                MaterialInfo.Tare_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Box_Tare) * weight_info_m.ChangeDataToD(MaterialInfo.Qty)).ToString();
                                MaterialInfo.Net_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Box_Weight) * weight_info_m.ChangeDataToD(MaterialInfo.Qty)).ToString();
                                MaterialInfo.Gross_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight) + weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight)).ToString();
                                MaterialInfo.Tag_Flag = "1";
                            }
                        }
                    }
                    break;
                case Keys.F19:
                    // F19 opens the test form modally.
                    Form_tmp = new Form_test();
                    Form_tmp.ShowDialog();
                    break;
                case Keys.F20:
                    {
                        DialogResult rTmp = DialogResult.Yes;
                        // F20 and F21 guard the menu and totals forms: with MFS_TEST 0 and
                        // g_OperatorLimit "0", the selection form must return Yes first; otherwise
                        // the target opens directly.
                        if (InitCommonVars.MFS_TEST == 0 && InitCommonVars.g_OperatorLimit == "0")
                        {
                            Form_tmp = new Form_select();
                            rTmp = Form_tmp.ShowDialog();
                        }
                        if (rTmp == DialogResult.Yes)
                        {
                            Form_tmp = new Form_menu();
                            Form_tmp.ShowDialog();
                        }
                    }
                    break;
                case Keys.F21:
                    {
                        DialogResult rTmp = DialogResult.Yes;
                        if (InitCommonVars.MFS_TEST == 0 && InitCommonVars.g_OperatorLimit == "0")
                        {
                            Form_tmp = new Form_select();
                            rTmp = Form_tmp.ShowDialog();
                        }
                        if (rTmp == DialogResult.Yes)
                        {
                            Form_tmp = new Form_total();
                            Form_tmp.ShowDialog();
                        }
                    }
                    break;
                // Left and Right take no action here but still reach the repaint at the end.
                case Keys.Left:
                case Keys.Right:
                    break;
                case Keys.Up:
                    // Up and Down set the soft-key page to 0 or 1, which controls the F1–F9 shift
                    // above. They are ignored while TextBox1 or TextBox2 has focus.
                    if (!TextBox1.Focused && !TextBox2.Focused) softKeyControl1.CurrentMenuList = 0;
                    break;
                case Keys.Down:
                    if (!TextBox1.Focused && !TextBox2.Focused) softKeyControl1.CurrentMenuList = 1;
                    break;
                case Keys.Back:
                    DoScaleClearTare(GetActiveScaleNo(), true);
                    break;
                case Keys.Return:
                    // Enter in a non-empty TextBox1 passes the scan to the handler for the current
                    // mode. For inbound, outbound, requisition and stock check, a false result
                    // clears all input. Repacking and feeding ignore their handler's result,
                    // unpacking always clears afterwards, and sporadic outbound clears only on
                    // false.
                    if (TextBox1.Focused && TextBox1.Text != "")
                    {
                        if ((g_StoreMode == "入库" && !MaterialInStore()) ||
                            (g_StoreMode == "出库" && !MaterialOutStore()) ||
                            (g_StoreMode == "领料" && !MaterialOutStore2()) ||
                            (g_StoreMode == "盘库" && !MaterialCheckStore()))
                            ClearAllInput();
                        else if (g_StoreMode == "分装")
                            MaterialOutStore3();
                        else if (g_StoreMode == "上料")
                            MaterialInStore2();
                        else if (g_StoreMode == "脱包")
                        {
                            MaterialOffPackage();
                            ClearAllInput();
                        }
                        else if (g_StoreMode == "零星出库")
                        {
                            if (!MaterialOutStore4())
                            {
                                ClearAllInput();
                            }
                        }
                    }
                    else if(Label2.Focused && MaterialInfo == null)
                    {
                        // With no material loaded, Enter on Label2 in inbound mode (g_HideWeight
                        // "0") opens a material picker. Its two chosen strings fill TextBox1 and
                        // TextBox2, and TextBox1 is then checked as a barcode.
                        if (g_StoreMode == "入库" && InitCommonVars.g_HideWeight == "0")
                        {
                            Form_tmp = new Form_select("material");
                            if (Form_tmp.ShowDialog() == DialogResult.Yes)
                            {
                                TextBox1.Text = ((Form_select)Form_tmp).SelectString2;
                                TextBox2.Text = ((Form_select)Form_tmp).SelectString1;
                                CheckBarcode(TextBox1.Text);
                            }
                        }
                    }
                    else if (TextBox3.Focused && MaterialInfo != null)
                    {
                        // Enter in the batch, expiry or production-date box runs the matching
                        // check, writes the returned text back into the box and copies it into
                        // MaterialInfo.
                        TextBox3.Text = CheckMaterialBatch(TextBox1.Text, TextBox3.Text);
                        MaterialInfo.Material_Batch = TextBox3.Text;
                    }
                    else if (TextBox4.Focused && MaterialInfo != null)
                    {
                        TextBox4.Text = CheckMaterialExpire(TextBox4.Text);
                        MaterialInfo.Expire = TextBox4.Text;
                    }
                    else if (TextBox5.Focused && MaterialInfo != null)
                    {
                        // A supplier code typed in TextBox5 is resolved to a name shown in
                        // TextBox6, and both are stored on the material.
                        TextBox6.Text = CheckMaterialSupplier(TextBox5.Text);
                        MaterialInfo.Supplier_Code = TextBox5.Text;
                        MaterialInfo.Supplier_Name = TextBox6.Text;
                    }
                    else if ((Label6.Focused || TextBox6.Focused) && MaterialInfo != null)
                    {
                        // Enter on Label6 with a supplier list picks by name, and the first list
                        // entry with that name supplies code and name. Enter in a non-empty
                        // TextBox6 stores both boxes as typed.
                        if (InitCommonVars.g_SupplierList != null && InitCommonVars.g_SupplierList.Count > 0 && Label6.Focused)
                        {
                            var list = new ArrayList();
                            foreach (SupplierInfo info in InitCommonVars.g_SupplierList) list.Add(info.Supplier_Name);
                            Form_tmp = new Form_select(list, "供应商");
                            if (Form_tmp.ShowDialog() == DialogResult.Yes)
                            {
                                foreach (SupplierInfo info in InitCommonVars.g_SupplierList)
                                {
                                    if (((Form_select)Form_tmp).SelectString1 == info.Supplier_Name)
                                    {
                                        MaterialInfo.Supplier_Code = info.Supplier_Code;
                                        MaterialInfo.Supplier_Name = info.Supplier_Name;
                                        break;
                                    }
                                }
                                TextBox5.Text = MaterialInfo.Supplier_Code;
                                TextBox6.Text = MaterialInfo.Supplier_Name;
                            }
                        }
                        else if (TextBox6.Focused && TextBox6.Text != "")
                        {
                            MaterialInfo.Supplier_Code = TextBox5.Text;
                            MaterialInfo.Supplier_Name = TextBox6.Text;
                        }
                    }
                    else if ((Label7.Focused || TextBox7.Focused) && MaterialInfo != null)
                    {
                        // Locations follow the same pattern: Label7 picks from g_LocationList, and
                        // a non-empty TextBox7 is stored as typed.
                        if (InitCommonVars.g_LocationList != null && InitCommonVars.g_LocationList.Count > 0 && Label7.Focused)
                        {
                            Form_tmp = new Form_select(InitCommonVars.g_LocationList, "库位号");
                            if (Form_tmp.ShowDialog() == DialogResult.Yes)
                            {
                                TextBox7.Text = ((Form_select)Form_tmp).SelectString1;
                                MaterialInfo.Store_Area = TextBox7.Text;
                            }
                        }
                        else if (TextBox7.Focused && TextBox7.Text != "")
                        {
                            MaterialInfo.Store_Area = TextBox7.Text;
                        }
                    }
                    else if (TextBox8.Focused && MaterialInfo != null)
                    {
                        TextBox8.Text = MaterialInfo.Produce_Time = CheckMaterialProduce(TextBox8.Text);
                    }
                    break;
                default:
                    // Only when no text or combo box has focus is T turned into a press and
                    // release of virtual key 126, so typing T in a field is left alone.
                    if (!TextboxOrComboxFocused && e.KeyCode == Keys.T)
                    {
                        InitCommonVars.SendVirtualKey_Down(126);
                        InitCommonVars.SendVirtualKey_Up(126);
                    }
                    break;
            }
            // The repaint test uses the key after the page shift. F1–F5 redraw only on page 0,
            // since on page 1 they became F13–F17, and Escape never redraws.
            if ((e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F5) || e.KeyCode == Keys.Left || e.KeyCode == Keys.Right) this.Invalidate();
        }
    }
}
