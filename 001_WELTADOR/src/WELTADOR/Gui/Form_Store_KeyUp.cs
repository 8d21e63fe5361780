/*
 * Handles key releases on the store form and turns function keys, arrows, Backspace, Enter and T
 * into warehouse actions: leaving the form, switching store mode, downloading bills, scale
 * commands, printing labels, keyboard weights and field entry. The behaviour of most keys depends
 * on the shared string g_StoreMode, the current MaterialInfo record, the selected bill objects and
 * global settings in InitCommonVars. F1–F9 have a second meaning as F13–F21 when the soft-key bar
 * shows its second menu page. F16 and F17 call this same handler again as F12 and F11. Successful
 * label printing either clears the inputs or, for a first-time store-in, keeps them for the next
 * package.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using InitGlobalVars;
using DataAccess;
namespace WELTADOR.Gui
{
    public partial class Form_store : GuiBaseForm
    {
        /// <summary>
        /// 快捷键处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form_store_KeyUp(object sender, KeyEventArgs e)
        {
            // The base form's key handling runs first for every key, before the store-specific
            // switch below.
            GuiBaseForm_KeyUp(sender, e);
            // Only F1–F9 are remapped. F10–F12 keep their own meaning on both soft-key pages.
            if (e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F9)
            {
                // On any menu page other than 0, the key is shifted by 12 in the Keys enumeration,
                // so F1 becomes F13 and F9 becomes F21. The new KeyEventArgs carries only the key
                // code, so modifier state is dropped for remapped keys.
                if (softKeyControl1.CurrentMenuList != 0)
                    e = new KeyEventArgs((Keys)((int)e.KeyCode + 12));
            }
            // Set only by the F4 branch, which assigns it before reading it.
            DialogResult dr;
            // Each case reads the possibly remapped key code, so one physical key can reach two
            // different cases depending on softKeyControl1.CurrentMenuList.
            switch (e.KeyCode)
            {
                // Escape and the first-page F1 share the same exit path.
                case Keys.Escape:
                case Keys.F1://F1退出
                    {
                        // For the MIX system type, leaving requires an explicit confirmation. Any
                        // answer other than Yes stays on the form.
                        if (InitCommonVars.g_MfsType == MFS.MIX)
                        {
                            if (Form_popup.ShowDialog("是否确认退出产出入库?", POPUP_BUTTONS.OKCancel) != System.Windows.Forms.DialogResult.Yes)
                                break;
                        }
                        // In "领料" mode, a second confirmation is asked when CheckPickListComplete
                        // reports the pick list as unfinished. Both checks must pass before
                        // closing.
                        if (g_StoreMode == "领料" && !CheckPickListComplete())
                        {
                            if (Form_popup.ShowDialog("当前领料单未完成,是否退出?", POPUP_BUTTONS.OKCancel) != System.Windows.Forms.DialogResult.Yes)
                                break;
                        }
                        // The timer is stopped before Close so its tick does not run against a
                        // form that is shutting down.
                        if (Timer1 != null)
                            Timer1.Enabled = false;
                        Close();
                        break;
                    }
                // Switches to the next store mode and resets the screen and all bill state tied to
                // the previous mode.
                case Keys.F2://切换库房作业类型
                    {
                        // LABEL-type terminals have no mode switching.
                        if (InitCommonVars.g_MfsType == MFS.LABEL)
                            break;
                        // SwitchStoreMode changes g_StoreMode, and the visibility logic below
                        // reads the new value.
                        SwitchStoreMode();
                        if (g_StoreMode == "入库")
                        {
                            // In "入库" mode, Label9 and TextBox9 are both shown.
                            Label9.Visible = true;
                            TextBox9.Visible = true;
                        }
                        else if (g_StoreMode == "盘库")
                        {
                            // In "盘库" mode, textBox11 is shown in place of TextBox9, styled and
                            // sized like TextBox7, and Label9 is relabelled. TextBox9's visibility
                            // is left as it was.
                            Label9.Visible = true;
                            textBox11.Visible = true;
                            textBox11.Font = TextBox7.Font;
                            textBox11.ForeColor = TextBox7.ForeColor;
                            textBox11.Width = TextBox7.Width;
                            textBox11.Height = TextBox7.Height;
                            Label9.Text = "包数";
                        }
                        else
                        {
                            // All other modes hide the extra field.
                            Label9.Visible = false;
                            TextBox9.Visible = false;
                        }

                        // The soft-key captions are refreshed for the new mode before the inputs
                        // are cleared.
                        ShowCurrentSoftKey();
                        ClearAllInput();

                        // The shared feed list, the three downloaded bill lists and the three
                        // selected bills are reset, so no bill or fed material from the previous
                        // mode carries over.
                        InitCommonVars.g_FeedMaterial.Clear();
                        InitCommonVars.g_MaterialInBillList = null;
                        InitCommonVars.g_MaterialOutBillList = null;
                        InitCommonVars.g_MaterialBillList = null;

                        SelectMaterialInBill = null;
                        SelectMaterialOutBill = null;
                        SelectMaterialBill = null;
                        break;
                    }
                // Clears the entered material data without changing the mode.
                case Keys.F3://F3清除全部数据
                    {
                        ClearAllInput();
                        break;
                    }
                // Which bill type is downloaded depends on the mode and on the STORE_MODE rights
                // that CheckStoreMode grants to this terminal.
                case Keys.F4://F4下载单据信息
                    {
                        // In "领料" mode, a material bill is downloaded only when OUT_FEFO is
                        // permitted.
                        if (g_StoreMode == "领料" && CheckStoreMode(STORE_MODE.OUT_FEFO))
                        {
                            DownloadMaterialBill(false);
                        }
                        else if (g_StoreMode == "入库")
                        {
                            // LABEL terminals cannot download store-in bills.
                            if (InitCommonVars.g_MfsType == MFS.LABEL)
                                break;

                            // Cancel is the default, so when neither IN_BILL nor IN_BACK is
                            // permitted, neither download below runs.
                            dr = DialogResult.Cancel;
                            // With no store-in bill selected yet, the user chooses the bill type.
                            // If only one type is permitted, that choice is made without asking.
                            if (SelectMaterialInBill == null)
                            {
                                // When both rights are present, a two-button popup decides. A Yes
                                // result leads to DownloadSemiBill and a No result to
                                // DownloadMaterialInBill.
                                if (CheckStoreMode(STORE_MODE.IN_BILL) && CheckStoreMode(STORE_MODE.IN_BACK))
                                {
                                    dr = Form_popup.ShowDialog("中间体还是入库单?", "中间体单", "入库单");
                                }
                                else if (CheckStoreMode(STORE_MODE.IN_BACK))
                                {
                                    // Only IN_BACK is permitted, which is treated as the Yes
                                    // choice.
                                    dr = DialogResult.Yes;
                                }
                                else if (CheckStoreMode(STORE_MODE.IN_BILL))
                                {
                                    // Only IN_BILL is permitted, which is treated as the No
                                    // choice.
                                    dr = DialogResult.No;
                                }
                            }
                            else
                                dr = DialogResult.No;
                            // When a store-in bill is already selected, dr is No, so the material
                            // in-bill download always runs again.
                            if (dr == DialogResult.Yes)
                                DownloadSemiBill(true);
                            else if (dr == DialogResult.No)
                                DownloadMaterialInBill();
                        }
                        else if (g_StoreMode == "出库" && CheckStoreMode(STORE_MODE.OUT_BILL))
                            DownloadMaterialOutBill();
                        // In "出库" mode, the out-bill download needs the OUT_BILL right.
                        break;
                    }
                case Keys.F5://F5清除皮重
                    {
                        // Clears the tare on whichever scale GetActiveScaleNo reports as active.
                        DoScaleClearTare(GetActiveScaleNo(), true);
                        break;
                    }
                case Keys.F6://F6切换称量单位
                    {
                        // ScaleUnit is re-read from the scale only when the select-next command
                        // reports success, so the displayed unit stays consistent with the scale.
                        if (DoScaleSelectNextCmd(true))
                            ScaleUnit = GetScaleDisplayUint();
                        break;
                    }
                case Keys.F7://F7置零
                    {
                        // Zeroes the active scale.
                        DoScaleZeroCmd(GetActiveScaleNo(), true);
                        break;
                    }
                case Keys.F8://F8按键去皮
                    {
                        // Takes the current load on the active scale as tare.
                        DoScalePushButtonTare(GetActiveScaleNo(), true);
                        break;
                    }
                // Prints a store label. The exact flow differs for "上料", "盘库" and all other modes.
                case Keys.F9://F9打印标签
                    {
                        // Force marks a first-time store-in, meaning a "入库" record with no
                        // Material_Serial yet.
                        bool Force = false;
                        if (g_StoreMode == "入库" && MaterialInfo != null && string.IsNullOrEmpty(MaterialInfo.Material_Serial))
                            Force = true;
                        // For a first-time store-in, the whole record is refreshed from the input
                        // boxes. Otherwise only the storage area is taken from TextBox7.
                        if (Force)
                            UpdateMaterialFromInput();
                        else
                            if (MaterialInfo != null)
                            MaterialInfo.Store_Area = TextBox7.Text;


                        // These warnings are always checked before printing.
                        List<STORE_WARNING> l = new List<STORE_WARNING>{
                            STORE_WARNING.INFO_NOT_COMPLETE,
                            STORE_WARNING.BARCODE_INVALID,
                            STORE_WARNING.NO_CHECKOUT,
                            STORE_WARNING.NO_REQUISITION,
                            STORE_WARNING.SCALE_NONE};

                        // Scale warnings apply only when scales exist and the material is counted
                        // by weight (CountFlag "0").
                        if (ScaleCount > 0 && MaterialInfo != null && MaterialInfo.CountFlag == "0")
                        {
                            // SCALE_TARE_FAIL is checked only while Tag_Flag is "0". F12 and F18
                            // set Tag_Flag to "1" after a keyboard weight, and the tare check is
                            // then skipped.
                            if (MaterialInfo.Tag_Flag == "0")
                            {
                                l.AddRange(new List<STORE_WARNING>{
                                    STORE_WARNING.SCALE_TARE_FAIL,
                                    STORE_WARNING.SCALE_IS_MOTION,
                                    STORE_WARNING.SCALE_CAPACITY_OVER,
                                    STORE_WARNING.SCALE_ZERO_UNDER,
                                    STORE_WARNING.SCALE_STATUS_INVALID});
                            }
                            else
                            {
                                l.AddRange(new List<STORE_WARNING>{
                                    STORE_WARNING.SCALE_IS_MOTION,
                                    STORE_WARNING.SCALE_CAPACITY_OVER,
                                    STORE_WARNING.SCALE_ZERO_UNDER,
                                    STORE_WARNING.SCALE_STATUS_INVALID});
                            }
                        }

                        // When AssertWarning reports a blocking warning, the handler returns at
                        // once, which also skips the repaint at the end.
                        if (AssertWarning(l, LangString.Get(LANG_ID.FORM_POPUP_PRINTUNABLE_CAPTION)))
                            return;
                        // A g_PrintConfirm value other than "0" requires the user to confirm the
                        // print.
                        if (InitCommonVars.g_PrintConfirm != "0" && Form_popup.ShowDialog("是否确认执行打印操作?", POPUP_BUTTONS.OKCancel) != DialogResult.Yes)
                            return;
                        // In "上料" mode, each scanned feed material is saved as its own inventory
                        // record instead of being printed through PrintStoreLabel.
                        if (g_StoreMode == "上料")
                        {
                            // Nothing to save until at least one material has been scanned into
                            // g_FeedMaterial.
                            if (InitCommonVars.g_FeedMaterial == null || InitCommonVars.g_FeedMaterial.Count == 0)
                            {
                                Form_popup.ShowDialog("请先扫描上料的物料", POPUP_BUTTONS.OK);
                                break;
                            }

                            string container = "";
                            // When pallet control is on, a container code is required, and an
                            // empty or cancelled input aborts the whole save. CheckContainerBar
                            // processes the entered code before it is stored in each record.
                            if (InitCommonVars.g_PalletControl != "0")
                            {
                                if (Form_input.ShowDialog("请输入容器号:", true, POPUP_BUTTONS.NO) != DialogResult.Yes || Form_input.ReturnString == "")
                                    break;
                                container = CheckContainerBar(Form_input.ReturnString);
                            }

                            // The material serial is fetched once outside the loop, so every
                            // record saved in this pass shares it.
                            string sSerialNum = InitCommonVars.GetCurrentSerialNum();//本次保存卷标流水号必须相同
                            // Copies identity, batch, expiry, supplier and tare from each fed
                            // item. The remaining balance weight becomes the net weight.
                            foreach (MaterialInventoryState matInfo in InitCommonVars.g_FeedMaterial)
                            {
                                MaterialInventory minfo = new MaterialInventory();

                                minfo.Material_Code = matInfo.Material_Code;
                                minfo.Material_Name = matInfo.Material_Name;
                                minfo.Position_Name = matInfo.Position_Name;
                                minfo.Material_Batch = matInfo.Material_Batch;
                                minfo.Expire = matInfo.Expire;
                                minfo.Supplier_Code = matInfo.Supplier_Code;
                                minfo.Supplier_Name = matInfo.Supplier_Name;
                                minfo.Tare_Weight = matInfo.Tare_Weight;
                                minfo.Net_Weight = matInfo.Bal_Weight;
                                // Gross weight is tare plus net. For example, tare 0.5 and balance
                                // 10 give gross 10.5.
                                minfo.Gross_Weight = (DataAccess.weight_info_m.ChangeDataToD(minfo.Tare_Weight) + DataAccess.weight_info_m.ChangeDataToD(minfo.Net_Weight)).ToString();
                                minfo.Material_Serial = sSerialNum;
                                // Unlike Material_Serial, the weight serial is fetched per item,
                                // so each record gets its own.
                                minfo.Weight_Serial = InitCommonVars.GetCurrentSerialNum();

                                minfo.C_User = minfo.W_User = InitCommonVars.g_Select_User;
                                minfo.Weight_Time = System.DateTime.Now.ToString();
                                minfo.Produce_Time = matInfo.MakeDate;
                                minfo.BagCount = matInfo.BagCount;
                                minfo.Container_Code = container;
                                // The fed item's own serial is kept in M_Serial, while
                                // Material_Serial holds the shared serial for this pass.
                                minfo.M_Serial = matInfo.Material_Serial;
                                // Every record saved here is tagged with IO_Flag "4".
                                minfo.IO_Flag = "4";
                                minfo.id_supp = matInfo.id_supp;
                                minfo.var_supp = matInfo.var_supp;
                                SaveMaterialStore(minfo, false, false);
                            }

                            // After all records are saved, the feed list and the inputs are
                            // cleared so the same materials are not saved twice.
                            InitCommonVars.g_FeedMaterial.Clear();
                            ClearAllInput();
                            break;
                        }
                        else if (g_StoreMode == "盘库")
                        {
                            // "盘库" mode prints through PrintStoreLabel_2(false). F12 uses the same
                            // call with true after a keyboard weight.
                            if (PrintStoreLabel_2(false))
                            {
                                // On success the LED turns blue and the inputs are cleared for the
                                // next item.
                                ShowWarningLed(WARNLED.LED_BLUE);
                                ClearAllInput();
                            }
                            else
                            {
                                // On failure the LED turns red and a log entry records the serial
                                // and error_tip. The log flag passed to Insert is true only when
                                // the terminal is online.
                                ShowWarningLed(WARNLED.LED_RED);
                                log_info.Insert(new LogInfo("仓库管理", string.Format("{0}打印标签失败,{1}", MaterialInfo.Material_Serial, error_tip),
                                    InitCommonVars.g_Select_User, InitCommonVars.g_Select_Check_User), true, InitCommonVars.g_OnOffLine == "Online" && InitCommonVars.g_OnOffLineFlag);
                            }
                        }
                        else
                        {
                            // The storage-area check applies only to first-time store-ins and only
                            // when g_StoreAreaControl is not "0".
                            if (InitCommonVars.g_StoreAreaControl != "0" && Force)
                            {
                                // When no area was entered, a recommended location for this
                                // material code and batch is required. Printing stops if none
                                // exists or if the user declines it.
                                if (string.IsNullOrEmpty(MaterialInfo.Store_Area))
                                {
                                    string strArea = material_inventory_location.Get(MaterialInfo.Material_Code, MaterialInfo.Material_Batch);
                                    if (string.IsNullOrEmpty(strArea))
                                    {
                                        Form_popup.ShowDialog("无推荐库位", POPUP_BUTTONS.OK);
                                        break;
                                    }
                                    if (Form_popup.ShowDialog(string.Format("确认是否使用{0}库位", strArea), POPUP_BUTTONS.OKCancel) != DialogResult.Yes)
                                        break;
                                    MaterialInfo.Store_Area = strArea;
                                }
                                else
                                {
                                    // When an area was entered but differs from the
                                    // recommendation, the user may switch to it. Declining stops
                                    // the print, and the entered area is kept. Without a
                                    // recommendation, the entered area is used as is.
                                    string strArea = material_inventory_location.Get(MaterialInfo.Material_Code, MaterialInfo.Material_Batch);
                                    if (!string.IsNullOrEmpty(strArea) && strArea != MaterialInfo.Store_Area)
                                    {
                                        if (Form_popup.ShowDialog(string.Format("{0}库位不符合推荐要求,是否使用推荐库位{1}", MaterialInfo.Store_Area, strArea), POPUP_BUTTONS.OKCancel) != DialogResult.Yes)
                                            break;
                                        MaterialInfo.Store_Area = strArea;
                                    }
                                }
                            }

                            // A container code must be entered for a first-time store-in, or
                            // whenever the serial differs from the container code. InputContainer
                            // returning false aborts the print.
                            if ((Force || (MaterialInfo.Material_Serial != MaterialInfo.Container_Code)) && !InputContainer())
                                break;

                            // PrintStoreLabel receives Force, so it knows whether this is a
                            // first-time store-in.
                            if (PrintStoreLabel(Force))
                            {
                                ShowWarningLed(WARNLED.LED_BLUE);
                                // After a first-time store-in under area control, TextBox7 is
                                // refilled with the recommended location for the next package.
                                if (Force && InitCommonVars.g_StoreAreaControl != "0")
                                {
                                    string strArea = material_inventory_location.Get(MaterialInfo.Material_Code, MaterialInfo.Material_Batch);
                                    if (!string.IsNullOrEmpty(strArea))
                                        TextBox7.Text = strArea;
                                }
                                // For a first-time store-in the inputs are kept so the next
                                // package of the same material can be printed without re-entering
                                // them.
                                if (g_StoreMode == "入库" && Force)
                                {
                                    // Weights are reset only for scale-weighed records (Tag_Flag
                                    // "0" with scales present), so the next package is weighed
                                    // afresh. Keyboard-entered weights are kept for reuse.
                                    if (MaterialInfo.Tag_Flag == "0" && ScaleCount != 0)
                                        MaterialInfo.Net_Weight = MaterialInfo.Gross_Weight = MaterialInfo.Tare_Weight = "0";
                                    // Clearing the serial keeps Force true on the next F9, so each
                                    // package becomes a new first-time record.
                                    MaterialInfo.Material_Serial = "";
                                }
                                else
                                    ClearAllInput();
                            }
                            else
                            {
                                // Failure handling matches the "盘库" branch: red LED and a log
                                // entry with serial and error_tip.
                                ShowWarningLed(WARNLED.LED_RED);
                                log_info.Insert(new LogInfo("仓库管理", string.Format("{0}打印标签失败,{1}", MaterialInfo.Material_Serial, error_tip),
                                    InitCommonVars.g_Select_User, InitCommonVars.g_Select_Check_User), true, InitCommonVars.g_OnOffLine == "Online" && InitCommonVars.g_OnOffLineFlag);
                            }
                        }
                        break;
                    }
                case Keys.F10:
                    {
                        // F10 is never remapped, so it downloads store information on either
                        // soft-key page.
                        DownloadStoreInfo();
                        break;
                    }
                case Keys.F11://连打标签
                    {
                        // Ctrl+F11 sets how many labels each print produces. (int)float.Parse
                        // truncates, so "2.7" gives 2. F17 cannot reach this branch, because its
                        // KeyEventArgs carries no Control modifier.
                        if (e.Control)
                        {
                            if (Form_input.ShowDialog("请输入单次标签数量:", true, POPUP_BUTTONS.NO) == DialogResult.Yes
                                && InitCommonVars.IsNumber(Form_input.ReturnString))
                                PrintProcess.SetPrintLabelCount((int)float.Parse(Form_input.ReturnString));
                        }
                        else if (g_StoreMode == "入库")
                        {
                            // Batch printing is only for a first-time store-in, meaning a record
                            // that exists but has no serial yet.
                            if (MaterialInfo == null || !string.IsNullOrEmpty(MaterialInfo.Material_Serial))
                            {
                                Form_popup.ShowDialog("非初次入库,无法批量打印", POPUP_BUTTONS.OK);
                                break;
                            }
                            UpdateMaterialFromInput();
                            // Unlike F9, the sampling-rate check and SCALE_NONE apply here for
                            // weight-counted materials. Scale state is checked only when scales
                            // exist.
                            List<STORE_WARNING> l = new List<STORE_WARNING>{
                                    STORE_WARNING.INFO_NOT_COMPLETE};

                            if (MaterialInfo != null && MaterialInfo.CountFlag == "0")
                            {
                                l.AddRange(new List<STORE_WARNING>{
                                        STORE_WARNING.CHECK_SAMPLERATE,
                                        STORE_WARNING.SCALE_NONE});
                                if (ScaleCount > 0)
                                {
                                    l.AddRange(new List<STORE_WARNING>{
                                            STORE_WARNING.SCALE_TARE_FAIL,
                                            STORE_WARNING.SCALE_IS_MOTION,
                                            STORE_WARNING.SCALE_CAPACITY_OVER,
                                            STORE_WARNING.SCALE_ZERO_UNDER,
                                            STORE_WARNING.SCALE_STATUS_INVALID});
                                }
                            }

                            if (AssertWarning(l, LangString.Get(LANG_ID.FORM_POPUP_PRINTUNABLE_CAPTION)))
                                return;
                            if (InitCommonVars.g_PrintConfirm != "0" && Form_popup.ShowDialog("是否确认执行打印操作?", POPUP_BUTTONS.OKCancel) != DialogResult.Yes)
                                return;

                            // The default print count shown in the input dialog is computed from
                            // the selected bill's remaining packages (BagQty minus Rec_Qty). It
                            // stays empty when there is no bill or nothing remains.
                            Form_input.ReturnString = "";
                            if (SelectMaterialInBill != null && Convert.ToDouble(SelectMaterialInBill.BagQty) - Convert.ToDouble(SelectMaterialInBill.Rec_Qty) > 0)
                            {
                                // With a sampling rate of 0, the remainder is divided by the
                                // per-label Qty when Qty is numeric. For example, BagQty 20,
                                // Rec_Qty 8 and Qty 4 give (20−8)/4 = 3.
                                if (Convert.ToDouble(SelectMaterialInBill.SamplingRate) == 0)
                                {
                                    if (InitCommonVars.IsNumber(MaterialInfo.Qty))
                                        Form_input.ReturnString = ((Convert.ToDouble(SelectMaterialInBill.BagQty) - Convert.ToDouble(SelectMaterialInBill.Rec_Qty)) / Convert.ToDouble(MaterialInfo.Qty)).ToString();
                                    else 
                                        Form_input.ReturnString = (Convert.ToDouble(SelectMaterialInBill.BagQty) - Convert.ToDouble(SelectMaterialInBill.Rec_Qty)).ToString();
                                }
                                else
                                {
                                    // With sampling, one interval is 100/SamplingRate packages,
                                    // and the default is the smaller of that and the remainder.
                                    // For example, rate 25 gives 4, so 12 remaining suggests 4
                                    // while 3 remaining suggests 3.
                                    double LeftQty = Convert.ToDouble(SelectMaterialInBill.BagQty) - Convert.ToDouble(SelectMaterialInBill.Rec_Qty);
                                    double SamplingQty = 100.0 / Convert.ToDouble(SelectMaterialInBill.SamplingRate);
                                    if (LeftQty < SamplingQty)
                                        Form_input.ReturnString = LeftQty.ToString();
                                    else
                                        Form_input.ReturnString = SamplingQty.ToString();
                                }
                            }

                            // The entered count must pass IsInteger. Any other input, or
                            // cancelling, skips printing.
                            if (Form_input.ShowDialog(LANG_ID.FORM_INPUT_PRINTCOUNT_CAPTION, false) == DialogResult.Yes
                                && InitCommonVars.IsInteger(Form_input.ReturnString))
                            {
                                int n = (int)float.Parse(Form_input.ReturnString);

                                // Zero or a negative count is rejected with a message.
                                if (n <= 0)
                                {
                                    Form_popup.ShowDialog("请输入有效包数", POPUP_BUTTONS.OK);
                                    return;
                                }
                                if (SelectMaterialInBill != null)
                                {
                                    // Printing past the bill total needs confirmation. For
                                    // example, Rec_Qty 8 plus n 15 exceeds BagQty 20.
                                    if (Convert.ToDouble(SelectMaterialInBill.Rec_Qty) + n > Convert.ToDouble(SelectMaterialInBill.BagQty))
                                    {
                                        if (Form_popup.ShowDialog("包数大于入库包数,是否继续", POPUP_BUTTONS.OKCancel) != DialogResult.Yes)
                                            return;
                                    }
                                    // For the same material with a sampling rate of 100 or more,
                                    // the user is reminded that every package needs weighing and
                                    // may cancel.
                                    if (SelectMaterialInBill.Material_Code == MaterialInfo.Material_Code && Convert.ToDouble(SelectMaterialInBill.SamplingRate) >= 100)
                                    {
                                        if (Form_popup.ShowDialog("请注意该物料每个包装都需称重", POPUP_BUTTONS.OKCancel) != DialogResult.Yes)
                                            return;
                                    }
                                }
                                // The storage-area recommendation check here mirrors the one in F9
                                // but is not limited to Force, since this path only runs for
                                // first-time store-ins.
                                if (InitCommonVars.g_StoreAreaControl != "0")
                                {
                                    if (string.IsNullOrEmpty(MaterialInfo.Store_Area))
                                    {
                                        string strArea = material_inventory_location.Get(MaterialInfo.Material_Code, MaterialInfo.Material_Batch);
                                        if (string.IsNullOrEmpty(strArea))
                                        {
                                            Form_popup.ShowDialog("无推荐库位", POPUP_BUTTONS.OK);
                                            break;
                                        }
                                        if (Form_popup.ShowDialog(string.Format("确认是否使用{0}库位", strArea), POPUP_BUTTONS.OK) != DialogResult.Yes)
                                            break;
                                        MaterialInfo.Store_Area = strArea;
                                    }
                                    else
                                    {
                                        string strArea = material_inventory_location.Get(MaterialInfo.Material_Code, MaterialInfo.Material_Batch);
                                        if (!string.IsNullOrEmpty(strArea) && strArea != MaterialInfo.Store_Area)
                                        {
                                            if (Form_popup.ShowDialog(string.Format("{0}库位不符合推荐要求,是否使用推荐库位{1}", MaterialInfo.Store_Area, strArea), POPUP_BUTTONS.OKCancel) != DialogResult.Yes)
                                                break;
                                            MaterialInfo.Store_Area = strArea;
                                        }
                                    }
                                }
                                // Here a container code is required only when g_PalletControl is
                                // exactly "1".
                                if (InitCommonVars.g_PalletControl == "1" && !InputContainer())
                                    break;

                                // PrintStoreLabel(n) prints n labels in one call, and the result
                                // drives the LED colour.
                                if (PrintStoreLabel(n))
                                {
                                    ShowWarningLed(WARNLED.LED_BLUE);
                                }
                                else
                                {
                                    ShowWarningLed(WARNLED.LED_RED);
                                    // Failed batch prints are logged under a separate category
                                    // from single prints, without error_tip.
                                    log_info.Insert(new LogInfo("标签打印", string.Format("{0}连续打印标签失败", MaterialInfo.Material_Serial),
                                        InitCommonVars.g_Select_User, InitCommonVars.g_Select_Check_User), true, InitCommonVars.g_OnOffLine == "Online" && InitCommonVars.g_OnOffLineFlag);
                                }
                            }
                        }
                        else if (g_StoreMode == "盘库")
                        {
                            // In "盘库" mode, F11 opens Form_bucket as a modal dialog.
                            Form_tmp = new Form_bucket();
                            Form_tmp.ShowDialog();
                        }
                        break;
                    }
                // Enters a weight from the keyboard instead of the scale, in the modes listed
                // below.
                case Keys.F12://称重
                    {
                        if (g_StoreMode == "入库"
                        || g_StoreMode == "出库"
                        || g_StoreMode == "盘库"
                        || g_StoreMode == "分装")
                        {
                            List<STORE_WARNING> l = new List<STORE_WARNING>{
                            STORE_WARNING.INFO_NOT_COMPLETE};

                            // Materials counted by quantity (CountFlag "1") take no weight at all.
                            if (MaterialInfo != null && MaterialInfo.CountFlag == "1")
                            {
                                Form_popup.ShowDialog("该物料无需输入重量", POPUP_BUTTONS.OK);
                                return;
                            }
                            if (g_StoreMode == "入库")
                            {
                                // Keyboard weights for store-in need the IN_THE right on this
                                // terminal.
                                if (!CheckStoreMode(STORE_MODE.IN_THE))
                                {
                                    Form_popup.ShowDialog("该终端无理论重量入库权限", POPUP_BUTTONS.OK);
                                    break;
                                }
                                // For a first-time store-in, the record is refreshed from the
                                // inputs and the sampling rate is checked as well.
                                if (MaterialInfo != null && string.IsNullOrEmpty(MaterialInfo.Material_Serial))
                                {
                                    UpdateMaterialFromInput();
                                    l.Add(STORE_WARNING.CHECK_SAMPLERATE);
                                }
                            }
                            if (AssertWarning(l, LangString.Get(LANG_ID.FORM_POPUP_DIGITALWEIGHT_UNABLE)))
                                return;

                            // Before the keyboard dialog, a first-time store-in is pre-filled with
                            // the material's theoretical box tare and box weight, converted from
                            // MUnit into the current scale unit.
                            if (g_StoreMode == "入库")
                            {
                                if (string.IsNullOrEmpty(MaterialInfo.Material_Serial))
                                {
                                    MaterialInfo.Tare_Weight = InitCommonVars.ConvertWeight(MaterialInfo.Box_Tare, MaterialInfo.MUnit, ScaleUnit).ToString();
                                    MaterialInfo.Net_Weight = InitCommonVars.ConvertWeight(MaterialInfo.Box_Weight, MaterialInfo.MUnit, ScaleUnit).ToString();
                                    // Gross is rebuilt as the sum of the converted tare and net
                                    // values.
                                    MaterialInfo.Gross_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight) + DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight)).ToString();
                                    // MUnit is overwritten only after both conversions, since they
                                    // still need the original unit. Unit codes "0" and "1" set
                                    // act_unit to "g" and "kg".
                                    MaterialInfo.MUnit = InitCommonVars.ConvertUnit(ScaleUnit);
                                    if (MaterialInfo.MUnit == "0")
                                        MaterialInfo.act_unit = "g";
                                    else if (MaterialInfo.MUnit == "1")
                                        MaterialInfo.act_unit = "kg";
                                }
                            }
                            // The multiplication and Tag_Flag below run only when
                            // KeyboardInputWeight reports success.
                            if (KeyboardInputWeight())
                            {
                                //重量乘以数量
                                if (InitCommonVars.IsNumber(MaterialInfo.Qty) && Convert.ToDouble(MaterialInfo.Qty) > 1)
                                {
                                    // Weights are scaled by Qty when it is numeric and above 1.
                                    // For example, net 2.5 with Qty 4 gives 10. Qty values of 1 or
                                    // less leave the weights unchanged.
                                    MaterialInfo.Net_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight)
                                                                    * DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Qty)).ToString();
                                    MaterialInfo.Tare_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)
                                                                    * DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Qty)).ToString();
                                    MaterialInfo.Gross_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight)
                                                                    * DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Qty)).ToString();
                                }
                                // Tag_Flag "1" marks a keyboard-entered weight. F9 then skips the
                                // tare-fail check and keeps the weight for the next package.
                                MaterialInfo.Tag_Flag = "1";
                                if (g_StoreMode == "盘库")
                                {
                                    // "盘库" mode prints straight away after a keyboard weight,
                                    // using the same success and failure handling as its F9
                                    // branch.
                                    if (PrintStoreLabel_2(true))
                                    {
                                        ShowWarningLed(WARNLED.LED_BLUE);
                                        ClearAllInput();
                                    }
                                    else
                                    {
                                        ShowWarningLed(WARNLED.LED_RED);
                                        log_info.Insert(new LogInfo("仓库管理", string.Format("{0}打印标签失败,{1}", MaterialInfo.Material_Serial, error_tip),
                                            InitCommonVars.g_Select_User, InitCommonVars.g_Select_Check_User), true, InitCommonVars.g_OnOffLine == "Online" && InitCommonVars.g_OnOffLineFlag);
                                    }
                                }
                            }
                        }
                        break;
                    }
                // F13 is reached as F1 on the second soft-key page.
                case Keys.F13:
                    {
                        if (InitCommonVars.g_MfsType == MFS.LABEL)
                            break;
                        // The branches below need at least one scale.
                        if (GetScaleCount() == 0)
                            break;
                        if (g_StoreMode == "入库")
                        {
                            // In "入库" mode, this toggles automatic printing. The steady-weight
                            // tracking is reset to -1 and 0 so detection starts fresh, and the
                            // display is refreshed to show the new state.
                            AutoPrintLabelFlag = !AutoPrintLabelFlag;
                            SteadyState = -1;
                            SteadyTimer = 0;
                            ShowCurrentSoftKey();
                            ShowCurrentStoreMode();
                        }
                        else if (g_StoreMode == "盘库" && CheckStoreMode(STORE_MODE.CHECK_CYCLE))
                        {
                            // In "盘库" mode with the CHECK_CYCLE right, this opens the material
                            // check form instead.
                            Form_tmp = new Form_material_check();
                            Form_tmp.ShowDialog();
                        }
                        break;
                    }
                case Keys.F14://重新打印
                    {
                        // F14, or F2 on the second page, reprints a store label.
                        ReprintStoreLabel();
                        break;
                    }
                case Keys.F15://输入皮重
                    {
                        // A numeric entry is used as the tare value directly. Any other non-empty
                        // entry is treated as a bucket code.
                        if (Form_input.ShowDialog(LangString.Get(LANG_ID.FORM_INPUT_TARE_CAPTION), ScaleUnit, true) == DialogResult.Yes && Form_input.ReturnString != "")
                        {
                            if (InitCommonVars.IsNumber(Form_input.ReturnString))
                                DoScaleKeyboardTare(Form_input.ReturnString, true);
                            else
                            {
                                // The bucket is looked up locally first and downloaded only if not
                                // found. An unknown bucket changes nothing.
                                BucketInfo info = bucket_info.Load(Form_input.ReturnString);
                                if (info == null)
                                    info = bucket_info.Download(Form_input.ReturnString);
                                if (info != null)
                                {
                                    // The bucket's MinTare is converted into the scale unit and
                                    // added to the tare already shown. For example, 1.2 displayed
                                    // plus 0.8 gives a keyboard tare of 2.0.
                                    Decimal tare = InitCommonVars.ConvertWeight(info.MinTare, info.WUnit, ScaleUnit);
                                    DoScaleKeyboardTare((DataAccess.weight_info_m.ChangeDataToD(GetScaleDisplayTare()) + tare).ToString(), true);
                                }
                            }
                        }
                        break;
                    }
                case Keys.F16:
                    {
                        // F16 re-enters this handler as F12. The base handler runs again, F12 is
                        // not remapped, and no modifiers are passed on.
                        Form_store_KeyUp(this, new KeyEventArgs(Keys.F12));
                        break;
                    }
                case Keys.F17:
                    {
                        // F17 re-enters this handler as F11 without Control, so it always takes
                        // the batch-print or bucket branch.
                        Form_store_KeyUp(this, new KeyEventArgs(Keys.F11));
                        break;
                    }
                case Keys.F18://输入包数
                    {
                        // Entering a package count is allowed only for a first-time store-in.
                        if (g_StoreMode == "入库")
                        {
                            if (MaterialInfo == null || !string.IsNullOrEmpty(MaterialInfo.Material_Serial))
                            {
                                Form_popup.ShowDialog("非初次入库,无法输入包数", POPUP_BUTTONS.OK);
                                break;
                            }
                            UpdateMaterialFromInput();
                            List<STORE_WARNING> l = new List<STORE_WARNING>{
                                STORE_WARNING.INFO_NOT_COMPLETE};

                            // Weight-counted materials also get the sampling-rate check.
                            if (MaterialInfo.CountFlag == "0")
                                l.Add(STORE_WARNING.CHECK_SAMPLERATE);

                            if (AssertWarning(l, "不能输入包数"))
                                return;

                            // The default package count is the selected bill's remainder (BagQty
                            // minus Rec_Qty). Without a bill it is empty.
                            Form_input.ReturnString = "";
                            if (SelectMaterialInBill != null)
                                Form_input.ReturnString = (Convert.ToDouble(SelectMaterialInBill.BagQty) - Convert.ToDouble(SelectMaterialInBill.Rec_Qty)).ToString();
                            // The count must be numeric and greater than 0, but unlike F11 it need
                            // not be an integer.
                            if (Form_input.ShowDialog("请输入包数", false, POPUP_BUTTONS.NO) == DialogResult.Yes
                               && InitCommonVars.IsNumber(Form_input.ReturnString) && Convert.ToDouble(Form_input.ReturnString) > 0)
                            {
                                MaterialInfo.Qty = Form_input.ReturnString;
                                // Weights are derived from per-box values only when there are no
                                // scales, or the bill's sampling rate is 0, and both box values
                                // are numeric. For example, box tare 0.2, box weight 5 and Qty 10
                                // give tare 2, net 50 and gross 52.
                                if ((ScaleCount == 0 || (SelectMaterialInBill != null && Convert.ToDouble(SelectMaterialInBill.SamplingRate) == 0))
                                    && InitCommonVars.IsNumber(MaterialInfo.Box_Tare) && InitCommonVars.IsNumber(MaterialInfo.Box_Weight))
                                {
                                    MaterialInfo.Tare_Weight = ((DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Box_Tare)) * DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Qty)).ToString();
                                    MaterialInfo.Net_Weight = ((DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Box_Weight)) * DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Qty)).ToString();
                                    MaterialInfo.Gross_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight) + DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight)).ToString();
                                    // Marks the derived weight as keyboard-entered, with the same
                                    // effect on F9 as after F12.
                                    MaterialInfo.Tag_Flag = "1";
                                }
                            }
                        }
                        else if (g_StoreMode == "出库")
                        {
                            // In "出库" mode, this key opens Form_store_out instead.
                            Form_tmp = new Form_store_out();
                            Form_tmp.ShowDialog();
                        }
                        break;
                    }
                case Keys.F19:
                    {
                        Form_tmp = new Form_test();
                        Form_tmp.ShowDialog();
                        break;
                    }
                case Keys.F20:
                    {
                        DialogResult dialog = DialogResult.Yes;
                        // An operator selection dialog is shown first only when MFS_TEST is 0 and
                        // g_OperatorLimit is "0". Otherwise dialog stays Yes and the menu opens
                        // directly.
                        if (InitCommonVars.MFS_TEST == 0 && InitCommonVars.g_OperatorLimit == "0")
                        {
                            Form_tmp = new Form_select();
                            dialog = Form_tmp.ShowDialog();
                        }

                        // The menu form opens only after a Yes from the selection dialog, or when
                        // that dialog was skipped.
                        if (dialog == DialogResult.Yes)
                        {
                            Form_tmp = new Form_menu();
                            Form_tmp.ShowDialog();
                        }
                        break;
                    }
                case Keys.F21:
                    {
                        DialogResult dialog = DialogResult.Yes;
                        // The same operator gate as F20 guards the totals form.
                        if (InitCommonVars.MFS_TEST == 0 && InitCommonVars.g_OperatorLimit == "0")
                        {
                            Form_tmp = new Form_select();
                            dialog = Form_tmp.ShowDialog();
                        }
                        if (dialog == DialogResult.Yes)
                        {
                            Form_tmp = new Form_total();
                            Form_tmp.ShowDialog();
                        }
                        break;
                    }
                // Left and Right do nothing here, apart from the repaint after the switch.
                case Keys.Left://左方向键
                    {
                        break;
                    }
                case Keys.Right://右方向键
                    {

                        break;
                    }
                case Keys.Up:
                    {
                        // Up selects soft-key page 0, unless the barcode or name box has focus.
                        // This page value drives the F1–F9 remapping at the top of the handler.
                        if (!TextBox1.Focused && !TextBox2.Focused)
                            softKeyControl1.CurrentMenuList = 0;
                        break;
                    }
                case Keys.Down:
                    {
                        // Down selects page 1 under the same focus condition, making F1–F9 act as
                        // F13–F21.
                        if (!TextBox1.Focused && !TextBox2.Focused)
                            softKeyControl1.CurrentMenuList = 1;
                        break;
                    }
                case Keys.Back:
                    {
                        // Backspace clears the active scale's tare, the same as first-page F5.
                        DoScaleClearTare(GetActiveScaleNo(), true);
                        break;
                    }
                case Keys.Return:
                    {
                        // Enter in TextBox1 with text present processes a scanned barcode
                        // according to the current mode.
                        if (TextBox1.Focused && TextBox1.Text != "")//扫描条码
                        {
                            // Because && and || short-circuit, only the handler for the current
                            // mode runs. In modes not listed, failed stays false and the mode
                            // checks below decide.
                            bool failed = (g_StoreMode == "入库" && !MaterialInStore())
                                || (g_StoreMode == "出库" && !MaterialOutStore())
                                || (g_StoreMode == "领料" && !MaterialOutStore2())
                                || (g_StoreMode == "盘库" && !MaterialCheckStore());
                            // A failed scan in the four validated modes clears all inputs.
                            if (failed)
                            {
                                ClearAllInput();
                            }
                            else if (g_StoreMode == "分装")
                            {
                                // In "分装" mode, the scan is processed by MaterialOutStore3 and the
                                // inputs are left as they are.
                                MaterialOutStore3();//分装出库
                            }
                            else if (g_StoreMode == "上料")
                            {
                                // In "上料" mode, MaterialInStore2 processes the scan.
                                MaterialInStore2();//上料入库
                            }
                            else if (g_StoreMode == "脱包")
                            {
                                // In "脱包" mode, the inputs are cleared after every scan, whatever
                                // MaterialOffPackage does.
                                MaterialOffPackage();//脱包
                                ClearAllInput();
                            }
                            else if (g_StoreMode == "零星出库")
                            {
                                // In "零星出库" mode, the inputs are cleared only when
                                // MaterialOutStore4 fails.
                                if (!MaterialOutStore4())//零星出库
                                    ClearAllInput();
                            }
                        }
                        else if (Label2.Focused && MaterialInfo == null)
                        {
                            // With no material loaded, Enter on Label2 opens a material picker,
                            // but only in "入库" mode with g_HideWeight "0".
                            if (g_StoreMode == "入库" && InitCommonVars.g_HideWeight == "0")
                            {
                                Form_tmp = new Form_select("material");
                                if (Form_tmp.ShowDialog() == DialogResult.Yes)
                                {
                                    // SelectString2 fills the barcode box and SelectString1 the
                                    // second box, then CheckBarcode loads the material as if it
                                    // had been scanned.
                                    TextBox1.Text = ((Form_select)Form_tmp).SelectString2;
                                    TextBox2.Text = ((Form_select)Form_tmp).SelectString1;
                                    CheckBarcode(TextBox1.Text);
                                }
                            }
                        }
                        else if (TextBox3.Focused && MaterialInfo != null)
                        {
                            // The batch is validated against the barcode, and the result is
                            // written both to the box and to the record.
                            TextBox3.Text = CheckMaterialBatch(TextBox1.Text, TextBox3.Text);
                            MaterialInfo.Material_Batch = TextBox3.Text;
                        }
                        else if (TextBox4.Focused && MaterialInfo != null)
                        {
                            // The expiry is validated and normalised before it is stored.
                            TextBox4.Text = CheckMaterialExpire(TextBox4.Text);
                            MaterialInfo.Expire = TextBox4.Text;
                        }
                        else if (TextBox5.Focused && MaterialInfo != null)
                        {
                            // The supplier code is looked up to fill in the name, and both are
                            // copied into the record.
                            TextBox6.Text = CheckMaterialSupplier(TextBox5.Text);
                            MaterialInfo.Supplier_Code = TextBox5.Text;
                            MaterialInfo.Supplier_Name = TextBox6.Text;
                        }
                        else if ((Label6.Focused || TextBox6.Focused) && MaterialInfo != null)
                        {
                            // Enter on Label6 with a loaded supplier list opens a picker of
                            // supplier names. Enter on TextBox6 takes the typed values instead.
                            if (InitCommonVars.g_SupplierList != null && InitCommonVars.g_SupplierList.Count > 0 && Label6.Focused)
                            {
                                ArrayList label = new ArrayList();
                                foreach (DataAccess.SupplierInfo info in InitCommonVars.g_SupplierList)
                                    label.Add(info.Supplier_Name);

                                Form_tmp = new Form_select(label, "生产商");
                                if (Form_tmp.ShowDialog() == DialogResult.Yes)
                                {
                                    // The picked name is matched against the list and the first
                                    // equal name wins. If none matches, the record keeps its
                                    // previous supplier, and the boxes are refreshed from it.
                                    foreach (DataAccess.SupplierInfo info in InitCommonVars.g_SupplierList)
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
                                // The typed supplier code and name are copied into the record as
                                // entered, without lookup.
                                MaterialInfo.Supplier_Code = TextBox5.Text;
                                MaterialInfo.Supplier_Name = TextBox6.Text;
                            }
                        }
                        else if ((Label7.Focused || TextBox7.Focused) && MaterialInfo != null)
                        {
                            // Enter on Label7 with a loaded location list opens a location picker.
                            // Enter on TextBox7 takes the typed area.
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
                            // The production date is validated, then stored in both the record and
                            // the box.
                            TextBox8.Text = MaterialInfo.Produce_Time = CheckMaterialProduce(TextBox8.Text);
                        }
                        break;
                    }
                default:
                    {
                        // Single-letter shortcuts apply only when no text box or combo box has
                        // focus, so typing text is not intercepted.
                        if (!TextboxOrComboxFocused)
                        {
                            if (e.KeyCode == Keys.T)
                            {
                                // T sends a virtual F15 press and release, so it acts as the
                                // keyboard-tare key.
                                InitCommonVars.SendVirtualKey_Down((int)Keys.F15);
                                InitCommonVars.SendVirtualKey_Up((int)Keys.F15);
                            }
                        }
                        break;
                    }
            }

            // The check uses the possibly remapped key, so only first-page F1–F5 and Left/Right
            // trigger a repaint. Cases that return early also skip it.
            if ((e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F5) || e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
                this.Invalidate();
        }
    }
}
