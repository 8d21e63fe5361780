/*
 * Handles the material label and store-mode logic of the store-out form. MaterialOffPackage and
 * the two PrintStoreLabel overloads follow the same path. They check the scanned or weighed
 * material held in MaterialInfo against the current g_StoreMode, scale readings and package
 * tolerance, then stamp serials and flags and hand the record to SaveMaterialStore. A non-modal
 * Form_popup is shown while work runs and is closed or replaced by a dialog on the way out. The
 * static helpers build and cycle the mode map that sets g_StoreMode, and AssertWarning runs a list
 * of pre-checks before storing.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;
using DataAccess;
using InitGlobalVars;

namespace WELTADOR.Gui
{
    public partial class Form_store_out
    {
        #region MacterialHandle
        /// <summary>
        /// Returns true only after an unpack record is saved or a label for the stored state is
        /// queued. The state code from CheckBarcode decides the path. The first test reads as
        /// (state 1 outside "入库"/"领料") or state 0 or (state 3 outside "入库"), because &amp;&amp;
        /// binds tighter than ||. Only state 2 goes on. Any other state, including 1 in "入库"/"领料"
        /// and 3 in "入库", falls to the final else and returns false without a message.
        /// </summary>
        bool MaterialOffPackage()
        {
            int state = CheckBarcode(TextBox1.Text);
            // The busy popup is opened first, so every exit below either replaces it with a dialog
            // or calls ShowClose.
            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_GETMATERIAL_CAPTION);
            if (state == 1 && g_StoreMode != "入库" && g_StoreMode != "领料" || state == 0 || state == 3 && g_StoreMode != "入库")
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_INVALIDDATA_CAPTION, POPUP_BUTTONS.OK);
                return false;
            }
            else if (state == 2)
            {
                // The stored inventory state is looked up by the serial already in MaterialInfo. A
                // null result or an empty MState counts as no stock.
                MaterialInventoryState tmp_info = material_inventory.GetState(MaterialInfo.Material_Serial);
                if (tmp_info == null || tmp_info.MState == "")
                {
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_NOMATERIAL_CAPTION, POPUP_BUTTONS.OK);
                    return false;
                }
                // The position check runs only when the current record names a position, and it
                // compares case-insensitively.
                if (!string.IsNullOrEmpty(MaterialInfo.Position_Name) && (String.Compare(tmp_info.Position_Name, MaterialInfo.Position_Name, true) != 0))
                {
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALMISMATCH_CAPTION, POPUP_BUTTONS.OK);
                    return false;
                }
                Form_popup.ShowClose();

                // The current record is refreshed from the stored state before weighing, so the
                // Box_Weight and MUnit read below come from after this refresh.
                UpdateCurrentMaterialInfo(tmp_info);
                UpdateAllInput();

                // Reweighing needs g_OffPackageType other than "0" and at least one scale. Without
                // these, or without a positive numeric Box_Weight and a numeric g_PackageError,
                // control falls through to queueing a label at the end.
                if (InitGlobalVars.InitCommonVars.g_OffPackageType != "0" && ScaleCount != 0)
                {
                    if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Box_Weight) && double.Parse(MaterialInfo.Box_Weight) > 0 && InitGlobalVars.InitCommonVars.IsNumber(InitGlobalVars.InitCommonVars.g_PackageError))
                    {
                        // The tare prompt is prefilled with the scale's displayed tare. If it is
                        // cancelled or not numeric, Net_Weight keeps its earlier value and is
                        // still checked below.
                        Form_input.ReturnString = GetScaleDisplayTare();
                        if (Form_input.ShowDialog(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_INPUT_TARE_CAPTION), ScaleUnit, false) == DialogResult.Yes && InitGlobalVars.InitCommonVars.IsNumber(Form_input.ReturnString))
                        {
                            MaterialInfo.Tare_Weight = Form_input.ReturnString;
                            MaterialInfo.Gross_Weight = GetScaleDisplayGross();
                            // Net is gross read from the scale minus the confirmed tare. The same
                            // tare is then sent to the scale as a keyboard tare.
                            MaterialInfo.Net_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                            DoScaleKeyboardTare(MaterialInfo.Tare_Weight, false);
                        }
                        decimal package_weight = (decimal)double.Parse(MaterialInfo.Box_Weight);
                        decimal net_weight = (decimal)double.Parse(MaterialInfo.Net_Weight);
                        // When MUnit is "0" the box weight is multiplied by 1000 before
                        // comparison, so Box_Weight 25 becomes 25000.
                        if (!string.IsNullOrEmpty(MaterialInfo.MUnit) && MaterialInfo.MUnit == "0") //  带单位KG
                            package_weight *= 1000;

                        // The accepted band is ±g_PackageError percent of the box weight. With
                        // 25000 and an error of 2, a net from 24500 to 25500 passes and anything
                        // outside is a mismatch.
                        if (net_weight > package_weight * (1 + (decimal)double.Parse(InitGlobalVars.InitCommonVars.g_PackageError) / 100) || net_weight < package_weight * (1 - (decimal)double.Parse(InitGlobalVars.InitCommonVars.g_PackageError) / 100))
                        {
                            // Type "1" blocks the unpack outright. Type "2" lets the operator
                            // confirm and continue. Any other non-zero type ignores the mismatch.
                            if (InitGlobalVars.InitCommonVars.g_OffPackageType == "1")
                            {
                                Form_popup.ShowDialog("净重与整包重量不符,无法脱包", POPUP_BUTTONS.OK);
                                return false;
                            }
                            if (InitGlobalVars.InitCommonVars.g_OffPackageType == "2")
                            {
                                if (Form_popup.ShowDialog("净重与整包重量不符,无法脱包", POPUP_BUTTONS.OKCancel) != DialogResult.Yes)
                                    return false;
                            }
                        }
                        // A fresh weight serial is taken for each unpack. Tag_Flag "0" and IO_Flag
                        // "2" mark the saved record.
                        MaterialInfo.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                        MaterialInfo.Tag_Flag = "0";
                        MaterialInfo.IO_Flag = "2";    // 脱包
                        UpdateCurrentMaterialInfo();
                        SaveMaterialStore(MaterialInfo, true, false);
                        return true;
                    }
                }
                // No reweigh took place, so the label for the stored state is queued as it is.
                InitGlobalVars.PrintProcess.printProcess.AddPrintData(tmp_info, false, false);
                return true;
            }
            else
            {
                Form_popup.ShowClose();
                return false;
            }
        }

        /// <summary>
        /// FirstStoreIn true gives the material a new serial equal to its new weight serial. False
        /// keeps Material_Serial and only takes a new Weight_Serial. Returns false with error_tip
        /// set on most validation failures.
        /// </summary>
        bool PrintStoreLabel(bool FirstStoreIn)     // 默认情况下, 单标签
        {
            // For counted material the weights are zeroed and Tag_Flag is set to "1". Qty must be
            // numeric, and it must be above zero only on a first store-in.
            if (MaterialInfo.CountFlag == "1")   // 计数物料
            {
                if (!InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Qty))
                {
                    Form_popup.ShowDialog("请先输入入库数量", POPUP_BUTTONS.OK);
                    error_tip = "请先输入入库数量";
                    return false;
                }
                if (FirstStoreIn && double.Parse(MaterialInfo.Qty) <= 0)
                {
                    Form_popup.ShowDialog("入库数量不能小于等于0", POPUP_BUTTONS.OK);
                    error_tip = "入库数量不能小于等于0";
                    return false;
                }
                MaterialInfo.Net_Weight = MaterialInfo.Tare_Weight = MaterialInfo.Gross_Weight = "0";
                MaterialInfo.Tag_Flag = "1";
            }
            else
            {
                decimal net_weight = 0;
                // The array is read as gross, net, tare and unit at indexes 0 to 3, as in the
                // assignments further down.
                string[] tmp_GrossTare = GetScaleDisplayGNTUTSinfo();
                // The scale net is used when the entered net equals gross (nothing tared), is not
                // positive, or the in-bill sampling rate is "200". Otherwise the entered net is
                // kept.
                if ((MaterialInfo.Net_Weight == MaterialInfo.Gross_Weight || double.Parse(MaterialInfo.Net_Weight) <= 0) ||
                    (SelectMaterialInBill != null
                        && (SelectMaterialInBill.SamplingRate == "200")))  // 优先取规格称, 皮重可能不准
                    net_weight = weight_info_m.ChangeDataToD(tmp_GrossTare[1]);
                else
                    net_weight = weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight);

                // A negative net is always rejected. A zero net is rejected only on a first
                // store-in.
                if (net_weight < 0 || (net_weight == 0 && FirstStoreIn))
                {
                    Form_popup.ShowDialog(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_NETWEIGHT_NEG) + InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTUNABLE_CAPTION), POPUP_BUTTONS.OK);
                    error_tip = "净重为负值，不能打印";
                    return false;
                }
                if (g_StoreMode == "盘库")
                {
                    // In stock-taking, g_CheckStore "1" asks for a reason when net is zero, and
                    // "2" asks when net differs from the entered Net_Weight. Reasons come from the
                    // comma-separated g_CheckSelect.
                    if ((InitGlobalVars.InitCommonVars.g_CheckStore == "1" && net_weight == 0) || (InitGlobalVars.InitCommonVars.g_CheckStore == "2" && net_weight != (decimal)double.Parse(MaterialInfo.Net_Weight)))
                    {
                        var tmp_array = new ArrayList(InitGlobalVars.InitCommonVars.g_CheckSelect.Split(','));
                        Form_tmp = new Form_select(tmp_array, "盘盈盘亏理由");
                        if (Form_tmp.ShowDialog() == DialogResult.Yes)
                        {
                            var tmp_reason_form = (Form_select)Form_tmp;
                            // With the "InventoryCheck" signer setting at "1", a second
                            // Form_select must confirm. Cancelling it aborts, and confirming logs
                            // the graded user. If the reason dialog itself is cancelled, the label
                            // proceeds without a Remark.
                            if (InitGlobalVars.SignerConfig.Get("InventoryCheck") == "1")
                            {
                                Form_tmp = new Form_select();
                                if (Form_tmp.ShowDialog() != DialogResult.Yes)
                                    return false;
                                log_info.Insert(new LogInfo("库房盘库", string.Format("物料'{0}'盘盈盘亏,{1}确认", MaterialInfo.Material_Serial, InitGlobalVars.InitCommonVars.g_Select_Grade_User),
                                    InitGlobalVars.InitCommonVars.g_Select_User, InitGlobalVars.InitCommonVars.g_Select_Check_User)
                                    , true, InitGlobalVars.InitCommonVars.g_OnOffLine == "Online" && InitGlobalVars.InitCommonVars.g_OnOffLineFlag);
                            }
                            MaterialInfo.Remark = tmp_reason_form.SelectString1;
                        }
                    }
                }
                else if (g_StoreMode == "入库" && FirstStoreIn)
                {
                    if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Box_Weight) && double.Parse(MaterialInfo.Box_Weight) > 0 && InitGlobalVars.InitCommonVars.IsNumber(InitGlobalVars.InitCommonVars.g_PackageError))
                    {
                        decimal box_weight = (decimal)double.Parse(MaterialInfo.Box_Weight);
                        // With Qty above 1 the net is divided to give a per-package weight. Net
                        // 100 with Qty 4 gives 25. Against a box of 24 and an error of 5 the limit
                        // is 25.2, so it passes.
                        if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Qty) && double.Parse(MaterialInfo.Qty) > 1)       // 计量物料
                            net_weight /= (decimal)double.Parse(MaterialInfo.Qty);
                        // Only the upper limit is checked here, so a light package never triggers
                        // the mismatch prompt.
                        if (net_weight > box_weight * (1 + (decimal)double.Parse(InitGlobalVars.InitCommonVars.g_PackageError) / 100))
                        {
                            if (Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_WEIGHTMISMATCH_CAPTION, POPUP_BUTTONS.OKCancel) != DialogResult.Yes)
                            {
                                error_tip = "净重与整包重量不符";
                                return false;
                            }
                            // With the "PackageUnmatch" signer setting at "1", the accepted
                            // mismatch also needs a second confirmation and is logged.
                            if (InitGlobalVars.SignerConfig.Get("PackageUnmatch") == "1")
                            {
                                Form_tmp = new Form_select();
                                if (Form_tmp.ShowDialog() != DialogResult.Yes)
                                    return false;
                                log_info.Insert(new LogInfo("库房入库", string.Format("物料'{0}'整包重量不符,{1}确认", MaterialInfo.Material_Code, InitGlobalVars.InitCommonVars.g_Select_Grade_User),
                                    InitGlobalVars.InitCommonVars.g_Select_User, InitGlobalVars.InitCommonVars.g_Select_Check_User)
                                    , true, InitGlobalVars.InitCommonVars.g_OnOffLine == "Online" && InitGlobalVars.InitCommonVars.g_OnOffLineFlag);
                            }
                        }
                    }
                }
                // When the entered weights look unusable (net equals gross, gross not positive, or
                // net not positive on first store-in), all four values are replaced by the scale
                // reading. Tag_Flag becomes "0". With no scale this is an error.
                if ((MaterialInfo.Net_Weight == MaterialInfo.Gross_Weight || double.Parse(MaterialInfo.Gross_Weight) <= 0
                    || (double.Parse(MaterialInfo.Net_Weight) <= 0 && FirstStoreIn)))
                {
                    if (ScaleCount == 0)
                    {
                        Form_popup.ShowDialog("重量无效,请重新输入", POPUP_BUTTONS.OK);
                        error_tip = "重量无效";
                        return false;
                    }
                    MaterialInfo.Gross_Weight = tmp_GrossTare[0];
                    MaterialInfo.Net_Weight = tmp_GrossTare[1];
                    MaterialInfo.Tare_Weight = tmp_GrossTare[2];
                    MaterialInfo.MUnit = InitGlobalVars.InitCommonVars.ConvertUnit(tmp_GrossTare[3]);
                    MaterialInfo.Tag_Flag = "0";
                }
                else
                {
                    // Entered weights keep any existing Tag_Flag and default it to "1" only when
                    // it is empty.
                    if (string.IsNullOrEmpty(MaterialInfo.Tag_Flag))
                        MaterialInfo.Tag_Flag = "1";
                }
            }
            if (FirstStoreIn)
            {
                MaterialInfo.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                MaterialInfo.Material_Serial = MaterialInfo.Weight_Serial;
            }
            else
            {
                MaterialInfo.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
            }
            UpdateCurrentMaterialInfo();
            // From here on, every return closes the print popup.
            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTLABEL_CAPTION);
            // IO_Flag is chosen by mode. "出库" and "领料" give "1", "盘库" gives "2", "分装" gives "3",
            // and all others give "0". A "抽检出库" out-bill and "分装" both move the previous material
            // serial into M_Serial and give the record the new weight serial.
            if (g_StoreMode == "出库")
            {
                MaterialInfo.IO_Flag = "1";
                if (SelectMaterialOutBill != null && SelectMaterialOutBill.FlagType == "抽检出库")
                {
                    MaterialInfo.M_Serial = MaterialInfo.Material_Serial;
                    MaterialInfo.Material_Serial = MaterialInfo.Weight_Serial;
                    MaterialInfo.IO_Flag = "3";
                }     
            }
            else if (g_StoreMode == "领料")
                 MaterialInfo.IO_Flag = "1";
            else if (g_StoreMode == "盘库")
                MaterialInfo.IO_Flag = "2";
            else if (g_StoreMode == "分装")
            {
                MaterialInfo.M_Serial = MaterialInfo.Material_Serial;
                MaterialInfo.Material_Serial = MaterialInfo.Weight_Serial;
                MaterialInfo.IO_Flag = "3";
                MaterialInfo.BInfo5 = "分装";
            }
            else
                MaterialInfo.IO_Flag = "0";
            // A failed save closes the popup and returns false without setting error_tip.
            if (!SaveMaterialStore(MaterialInfo, true, false))
            {
                Form_popup.ShowClose();
                return false;
            }
            if (g_StoreMode == "分装")
            {
                // After a split, the operator may reprint the parent's label, found by M_Serial.
                // Nothing is printed if it is not found.
                if (Form_popup.ShowDialog("是否重新打印原有标签?", POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                {
                    MaterialInventoryState tmp_info = material_inventory.GetState(MaterialInfo.M_Serial);
                    if (tmp_info != null)
                        InitGlobalVars.PrintProcess.printProcess.AddPrintData(tmp_info, false, false);
                }
            }
            else if (!FirstStoreIn)
            {
                // On a relabel the replacement notice replaces the print popup and is then closed
                // by the next line.
                Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_REPLACELABEL_CAPTION);
            }
            Form_popup.ShowClose();
            return true;
        }

        /// <summary>
        /// Prints LabelCount labels, each saved as its own new material. Weight validation runs
        /// only when CountFlag is "0", and an empty Material_Serial is treated as a first store-in.
        /// A LabelCount of 0 saves nothing and returns true.
        /// </summary>
        bool PrintStoreLabel(int LabelCount)
        {
            if (MaterialInfo.CountFlag == "0")   // 计量物料
            {
                decimal net_weight = 0;
                string[] tmp_GrossTare = GetScaleDisplayGNTUTSinfo();
                // Same choice of net as the single-label overload but without the sampling-rate
                // case. The scale net is used when the entered net equals gross or is not
                // positive.
                if ((MaterialInfo.Net_Weight == MaterialInfo.Gross_Weight || double.Parse(MaterialInfo.Net_Weight) <= 0))
                    net_weight = weight_info_m.ChangeDataToD(tmp_GrossTare[1]);
                else
                    net_weight = weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight);

                // A zero net is only rejected when no serial exists yet, which mirrors the
                // FirstStoreIn rule of the other overload.
                if (net_weight < 0 || (net_weight == 0 && string.IsNullOrEmpty(MaterialInfo.Material_Serial)))
                {
                    Form_popup.ShowDialog(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_NETWEIGHT_NEG) + InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTUNABLE_CAPTION), POPUP_BUTTONS.OK);
                    return false;
                }
                if (string.IsNullOrEmpty(MaterialInfo.Material_Serial))
                {
                    if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Box_Weight) && double.Parse(MaterialInfo.Box_Weight) > 0 && InitGlobalVars.InitCommonVars.IsNumber(InitGlobalVars.InitCommonVars.g_PackageError))
                    {
                        decimal box_weight = (decimal)double.Parse(MaterialInfo.Box_Weight);
                        // Qty above 1 turns the net into a per-package weight before the
                        // upper-tolerance check, as in the single-label path.
                        if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Qty) && double.Parse(MaterialInfo.Qty) > 1)       // 计量物料
                            net_weight /= (decimal)double.Parse(MaterialInfo.Qty);
                        if (net_weight > box_weight * (1 + (decimal)double.Parse(InitGlobalVars.InitCommonVars.g_PackageError) / 100))
                        {
                            if (Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_WEIGHTMISMATCH_CAPTION, POPUP_BUTTONS.OKCancel) != DialogResult.Yes)
                                return false;
                            if (InitGlobalVars.SignerConfig.Get("PackageUnmatch") == "1")
                            {
                                Form_tmp = new Form_select();
                                if (Form_tmp.ShowDialog() != DialogResult.Yes)
                                    return false;
                                log_info.Insert(new LogInfo("库房入库", string.Format("物料'{0}'整包重量不符,{1}确认", MaterialInfo.Material_Code, InitGlobalVars.InitCommonVars.g_Select_Grade_User),
                                    InitGlobalVars.InitCommonVars.g_Select_User, InitGlobalVars.InitCommonVars.g_Select_Check_User),
                                    true, InitGlobalVars.InitCommonVars.g_OnOffLine == "Online" && InitGlobalVars.InitCommonVars.g_OnOffLineFlag);
                            }
                        }
                    }
                }
                // Unusable entered weights are replaced by the scale reading, and with no scale
                // the call fails. Unlike the single-label path, Tag_Flag is set to "1" for every
                // label regardless.
                if ((MaterialInfo.Net_Weight == MaterialInfo.Gross_Weight || double.Parse(MaterialInfo.Net_Weight) <= 0))
                {
                    if (ScaleCount == 0)
                    {
                        Form_popup.ShowDialog("重量无效,请重新输入", POPUP_BUTTONS.OK);
                        return false;
                    }
                    MaterialInfo.Gross_Weight = tmp_GrossTare[0];
                    MaterialInfo.Net_Weight = tmp_GrossTare[1];
                    MaterialInfo.Tare_Weight = tmp_GrossTare[2];
                    MaterialInfo.MUnit = InitGlobalVars.InitCommonVars.ConvertUnit(tmp_GrossTare[3]);
                }
            }
            MaterialInfo.Tag_Flag = "1";
            UpdateCurrentMaterialInfo();
            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTLABEL_CAPTION);
            // Each label is a clone of MaterialInfo with its own serial, time and IO_Flag "0".
            var tmp_array = new MaterialInventory[LabelCount];
            for (int i = 0; i < tmp_array.Length; ++i)
            {
                tmp_array[i] = MaterialInfo.Clone();
                tmp_array[i].Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                tmp_array[i].Material_Serial = tmp_array[i].Weight_Serial;
                tmp_array[i].Weight_Time = InitGlobalVars.InitCommonVars.GetCurrentTime();
                tmp_array[i].IO_Flag = "0"; 
                // A failed save stops the loop, and labels saved before it stay saved.
                if (!SaveMaterialStore(tmp_array[i], true, false))
                {
                    Form_popup.ShowClose();
                    return false;
                }
                // With pallet control on, the container code from each saved label is copied back
                // into MaterialInfo.
                if (InitGlobalVars.InitCommonVars.g_PalletControl != "0")
                    MaterialInfo.Container_Code = tmp_array[i].Container_Code;
                // The one-second pause follows every label, so ten labels take at least ten
                // seconds.
                System.Threading.Thread.Sleep(1000);
            }
            Form_popup.ShowClose();
            return true;
        }

        /// <summary>
        /// With no previous label the choice prompt is skipped and barcode entry starts at once.
        /// Yes loops on barcode input until that input is cancelled. No reprints the last label
        /// once, and any other result does nothing.
        /// </summary>
        internal static void ReprintStoreLabel(MaterialInventory LastMaterialInfo)
        {
            var result = System.Windows.Forms.DialogResult.Yes;
            if (LastMaterialInfo != null)
            {
                result = Form_popup.ShowDialog("确定根据袋号补打标签,取消补打上一张", POPUP_BUTTONS.OKCancel);
            }
            if (result == System.Windows.Forms.DialogResult.Yes)
            {
                while (Form_input.ShowDialog(InitGlobalVars.LANG_ID.FORM_INPUT_REPRINTMATERIAL_CAPTION, true) == DialogResult.Yes)
                {
                    string tmp_barcode = Form_input.ReturnString;
                    // A '-' at index (Length-1)/2 splits the input into two halves that are passed
                    // to GetStateList. In "A100-A105", length 9 gives index 4, so the halves are
                    // "A100" and "A105". Any other input is treated as one barcode.
                    if (tmp_barcode.IndexOf("-") == (tmp_barcode.Length - 1) / 2)
                    {
                        string tmp_str = Form_input.ReturnString;
                        var result_list = material_inventory.GetStateList(tmp_str.Substring(0, tmp_str.IndexOf('-')), tmp_str.Substring(tmp_str.IndexOf('-') + 1));
                        // A null or empty list reports no barcode, and the loop then asks for the
                        // next barcode.
                        if (result_list == null || result_list.Count == 0)
                        {
                            Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_BARCODE_NONE, POPUP_BUTTONS.OK);
                        }
                        else
                        {
                            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTLABEL_CAPTION);
                            InitGlobalVars.PrintProcess.printProcess.AddPrintData(result_list, false, false);
                            Form_popup.ShowClose(0.1);
                        }
                    }
                    else
                    {
                        // A single barcode is reduced to its material serial before lookup.
                        var result_m = material_inventory.GetStates(InitGlobalVars.InitCommonVars.GetMaterialSerialFromBarcode(tmp_barcode));
                        if (result_m == null)
                        {
                            Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_BARCODE_NONE, POPUP_BUTTONS.OK);
                        }
                        else
                        {
                            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTLABEL_CAPTION);
                            InitGlobalVars.PrintProcess.printProcess.AddPrintData(result_m, false, false);
                            Form_popup.ShowClose(0.1);
                        }
                    }
                }
            }
            else if (result == System.Windows.Forms.DialogResult.No)
            {
                Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTLABEL_CAPTION);
                InitGlobalVars.PrintProcess.printProcess.AddPrintData(LastMaterialInfo, false);
                Form_popup.ShowClose(0.1);
            }
        }
        #endregion

        #region StoreModel
        /// <summary>
        /// The map must arrive empty, because Dictionary.Add throws on a duplicate key. Several
        /// keys share one mode name, so a name stands for a group of modes.
        /// </summary>
        internal static void InitStoreMode(Dictionary<STORE_MODE, string> g_StoreModeMap, ref string g_StoreMode, Action ShowCurrentStoreMode)
        {
            g_StoreModeMap.Add(InitGlobalVars.STORE_MODE.IN_MANU, "入库");
            g_StoreModeMap.Add(InitGlobalVars.STORE_MODE.IN_BILL, "入库");
            g_StoreModeMap.Add(InitGlobalVars.STORE_MODE.IN_THE, "入库");
            g_StoreModeMap.Add(InitGlobalVars.STORE_MODE.IN_SCAN, "入库");
            g_StoreModeMap.Add(InitGlobalVars.STORE_MODE.IN_BACK, "入库");
            g_StoreModeMap.Add(InitGlobalVars.STORE_MODE.IN_FEED, "入库");
            g_StoreModeMap.Add(InitGlobalVars.STORE_MODE.OUT_SCAN, "出库");
            g_StoreModeMap.Add(InitGlobalVars.STORE_MODE.OUT_BILL, "出库");
            g_StoreModeMap.Add(InitGlobalVars.STORE_MODE.OUT_FEFO, "领料");
            g_StoreModeMap.Add(InitGlobalVars.STORE_MODE.OUT_DKK, "领料");
            g_StoreModeMap.Add(InitGlobalVars.STORE_MODE.OUT_SPLIT, "分装");
            g_StoreModeMap.Add(InitGlobalVars.STORE_MODE.OFF_BAG, "脱包");
            g_StoreModeMap.Add(InitGlobalVars.STORE_MODE.CHECK_SCAN, "盘库");
            g_StoreModeMap.Add(InitGlobalVars.STORE_MODE.CHECK_CYCLE, "盘库");

            // StockMode is a per-terminal mask where the character at index i controls the enum
            // value i, and '0' removes it. An empty or all-'0' mask keeps every mode and leaves
            // g_StoreMode untouched.
            if (InitGlobalVars.InitCommonVars.g_CurrentTerminal != null && !string.IsNullOrEmpty(InitGlobalVars.InitCommonVars.g_CurrentTerminal.StockMode.Trim('0')))
            {
                for (int i = 0; i < InitGlobalVars.InitCommonVars.g_CurrentTerminal.StockMode.Length; i++)
                {
                    if (InitGlobalVars.InitCommonVars.g_CurrentTerminal.StockMode[i] == '0')
                        g_StoreModeMap.Remove((InitGlobalVars.STORE_MODE)i);
                }
                // The first key yielded by enumeration of the remaining map sets the starting mode
                // name.
                foreach (var item in g_StoreModeMap.Keys)
                {
                    g_StoreMode = g_StoreModeMap[item];
                    break;
                }
            }
            ShowCurrentStoreMode();
        }
        /// <summary>
        /// In "入库" with auto-print enabled, a switch toggles AutoPrintLabelType instead of changing
        /// mode. 0 becomes 1, and any other value becomes 0.
        /// </summary>
        internal static void SwitchStoreMode(Dictionary<STORE_MODE, string> g_StoreModeMap, ref string g_StoreMode, bool AutoPrintLabelFlag, ref int AutoPrintLabelType, Action ShowCurrentStoreMode)
        {
            bool flag = false;
            if (g_StoreMode == "入库" && AutoPrintLabelFlag)
            {
                AutoPrintLabelType = (AutoPrintLabelType == 0) ? 1 : 0;
                ShowCurrentStoreMode();
            }
            else
            {
                // Walks the keys and moves to the first key whose name differs, once the current
                // name has been seen. From "入库" the six "入库" keys are passed and "出库" is chosen.
                foreach (var item in g_StoreModeMap.Keys)
                {
                    if (g_StoreModeMap[item] == g_StoreMode)
                        flag = true;
                    else if (flag)
                    {
                        g_StoreMode = g_StoreModeMap[item];
                        flag = false;
                        break;
                    }
                }
                // If the current name belonged to the last keys, or is not in the map, the mode
                // wraps to the first key's name.
                if (flag || !g_StoreModeMap.ContainsValue(g_StoreMode))
                {
                    foreach (var item in g_StoreModeMap.Keys)
                    {
                        g_StoreMode = g_StoreModeMap[item];
                        break;
                    }
                }
                ShowCurrentStoreMode();
            }
        }
        /// <summary>
        /// Tests whether the map still contains the given mode, for example after the terminal mask
        /// removed it.
        /// </summary>
        internal static bool CheckStoreMode(Dictionary<STORE_MODE, string> g_StoreModeMap, InitGlobalVars.STORE_MODE mode)
        {
            foreach (var item in g_StoreModeMap.Keys)
            {
                if (item == mode)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the listed checks in order and stops at the first one that produces text. A warning
        /// turns the LED red, shows a dialog, logs it and returns true. No warning, including an
        /// empty list, turns the LED green and returns false.
        /// </summary>
        internal static bool AssertWarning(GuiBaseForm form, Func<bool> CheckInputComplete, MaterialInventory MaterialInfo, string g_StoreMode,
            MaterialBill SelectMaterialBill, MaterialInBill SelectMaterialInBill, int ScaleCount, List<STORE_WARNING> warning, string tip)
        {
            string warning_str = "";
            foreach (var item in warning)
            {
                switch (item)
                {
                    case STORE_WARNING.INFO_NOT_COMPLETE:
                        if (!CheckInputComplete())
                            warning_str = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_NOINPUT_CAPTION) + tip;
                        break;
                    case STORE_WARNING.BARCODE_INVALID:
                        // Material_Code must not contain g_BarcodeSplit when g_BarcodeType
                        // contains 'C', 'B' or 'S'. The check is skipped when the separator is
                        // empty.
                        if (MaterialInfo != null && !string.IsNullOrEmpty(InitGlobalVars.InitCommonVars.g_BarcodeSplit) && ((InitGlobalVars.InitCommonVars.g_BarcodeType.IndexOf('C') >= 0 && MaterialInfo.Material_Code.IndexOf(InitGlobalVars.InitCommonVars.g_BarcodeSplit) >= 0)
                            || (InitGlobalVars.InitCommonVars.g_BarcodeType.IndexOf('B') >= 0 && MaterialInfo.Material_Code.IndexOf(InitGlobalVars.InitCommonVars.g_BarcodeSplit) >= 0) || (InitGlobalVars.InitCommonVars.g_BarcodeType.IndexOf('S') >= 0 && MaterialInfo.Material_Code.IndexOf(InitGlobalVars.InitCommonVars.g_BarcodeSplit) >= 0)))
                            warning_str = "输入信息不能包含分隔符," + tip;
                        break;
                    // This case produces no warning.
                    case STORE_WARNING.NO_CHECKOUT:
                        break;
                    case STORE_WARNING.NO_REQUISITION:
                        // Requisition mode requires a selected bill.
                        if (g_StoreMode == "领料" && SelectMaterialBill == null)
                            warning_str = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_SELECTBILL_CAPTION) + tip;
                        break;
                    case STORE_WARNING.CHECK_SAMPLERATE:
                        // A sampling rate of 100 forces a warning. With no in-bill, the rate comes
                        // from the first g_MaterialList entry whose code matches
                        // case-insensitively.
                        if (SelectMaterialInBill != null && InitGlobalVars.InitCommonVars.IsNumber(SelectMaterialInBill.SamplingRate) && double.Parse(SelectMaterialInBill.SamplingRate) == 100)
                            warning_str = "该物料需要全部重量检查," + tip;
                        else if (SelectMaterialInBill == null)
                        {
                            foreach (MaterialInfo item_t in InitGlobalVars.InitCommonVars.g_MaterialList)
                            {
                                if (String.Compare(item_t.Material_Code, MaterialInfo.Material_Code, true) == 0)
                                {
                                    if (InitGlobalVars.InitCommonVars.IsNumber(item_t.SamplingRate) && double.Parse(item_t.SamplingRate) == 100)
                                        warning_str = "该物料需要全部重量检查," + tip;
                                    break;
                                }
                            }
                        }
                        break;
                    case STORE_WARNING.SCALE_NONE:
                        // Only metered material with no scale and no tared weight, where net
                        // equals gross, is flagged.
                        if (ScaleCount == 0 && MaterialInfo.CountFlag == "0" && MaterialInfo.Net_Weight == MaterialInfo.Gross_Weight)
                            warning_str = "无秤体,请使用数字称量" + tip;
                        break;
                    case STORE_WARNING.SCALE_TARE_FAIL:
                        // The remaining cases ask the form for live scale status.
                        if (!form.IsScaleNetMode())
                            warning_str = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_NOTARE_CAPTION) + tip;
                        break;
                    case STORE_WARNING.SCALE_IS_MOTION:
                        if (form.IsScaleMotion())
                            warning_str = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_SCALEMOTION_CAPTION) + tip;
                        break;
                    case STORE_WARNING.SCALE_CAPACITY_OVER:
                        if (form.IsScaleOverCapacity())
                            warning_str = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_SCALEOVER_CAPTION) + tip;
                        break;
                    case STORE_WARNING.SCALE_ZERO_UNDER:
                        if (form.IsScaleUnderZero())
                            warning_str = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_SCALEUNDERZERO_CAPTION) + tip;
                        break;
                    case STORE_WARNING.SCALE_STATUS_INVALID:
                        if (form.IsScaleInvalidStatus())
                            warning_str = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_SCALEINVALID_CAPTION) + tip;
                        break;
                    default:
                        break;
                }
                if (!string.IsNullOrEmpty(warning_str))
                    break;
            }
            if (!string.IsNullOrEmpty(warning_str))
            {
                form.ShowWarningLed(InitGlobalVars.WARNLED.LED_RED);
                Form_popup.ShowDialog(warning_str, POPUP_BUTTONS.OK);
                log_info.Insert(new LogInfo("仓库管理", string.Format("{0},{1}", warning_str, tip),
                    InitGlobalVars.InitCommonVars.g_Select_User, InitGlobalVars.InitCommonVars.g_Select_Check_User)
                    , true, InitGlobalVars.InitCommonVars.g_OnOffLine == "Online" && InitGlobalVars.InitCommonVars.g_OnOffLineFlag);
                return true;
            }

            form.ShowWarningLed(InitGlobalVars.WARNLED.LED_GREEN);
            return false;
        }
        #endregion

        void Label12_Click(object sender, EventArgs e)
        {

        }

        #region Disposing
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases the designer components before the base form disposes itself.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
