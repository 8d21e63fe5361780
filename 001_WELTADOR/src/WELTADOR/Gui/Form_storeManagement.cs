/*
 * Validates scanned or weighed material and writes it to stock for several warehouse operations:
 * piecemeal issue, unpacking, and label printing for store-in, stocktake, repacking and issue. The
 * methods share the form's MaterialInfo record, the g_StoreMode string and the scale readings.
 * Each method checks its inputs, fills MaterialInfo fields, draws serial numbers from
 * GetCurrentSerialNum and persists through SaveMaterialStore. Each returns true to let the caller
 * go on or false after showing a popup, and some failures also set error_tip. Form_popup.Show
 * opens a progress message before the work, and ShowClose or a ShowDialog message ends it.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace WELTADOR.Gui
{
    #region Form_store

    public partial class Form_store : GuiBaseForm
    {
        /// <summary>
        /// 零星出库
        /// </summary>
        /// <returns></returns>
        private bool MaterialOutStore4()
        {
            // Piecemeal issue for a scanned package. The network is checked first, then the
            // barcode type; only type 2 reaches the stock lookup. That path then needs a matching
            // position, scan-stocktake permission and an original quantity of at most 1. On
            // success MaterialInfo holds fresh serials and zero weights, and the method returns
            // true.
            int BarcodeType;

            BarcodeType = CheckBarcode(TextBox1.Text);

            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_GETMATERIAL_CAPTION);

            // Both the online flag and a successful Test_Connect are required. Because this runs
            // before the barcode filter, an offline terminal shows the network message even for an
            // invalid code.
            if (!InitGlobalVars.InitCommonVars.g_OnOffLineFlag || !InitGlobalVars.NetProcess.Test_Connect())
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_STORENETWORK_CAPTION, POPUP_BUTTONS.OK);
                return false;
            }

            // Type 0 is always rejected, type 3 passes only in 入库 mode, and type 1 only in 入库 or
            // 领料 mode. Any type other than 2 that passes this filter still falls through to the
            // final ShowClose and returns false.
            if (BarcodeType == 0 || (BarcodeType == 3 && g_StoreMode != "入库") || (BarcodeType == 1 && g_StoreMode != "入库" && g_StoreMode != "领料"))
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_INVALIDDATA_CAPTION, POPUP_BUTTONS.OK);
                return false;
            }
            else if (BarcodeType == 2)
            {
                // Looks up stock by the serial currently held in MaterialInfo. A null result or an
                // empty MState both count as not in stock.
                DataAccess.MaterialInventoryState TmpMaterialInfo_state = DataAccess.material_inventory.GetState(MaterialInfo.Material_Serial);

                if (TmpMaterialInfo_state == null || TmpMaterialInfo_state.MState == "")
                {
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_NOMATERIAL_CAPTION, POPUP_BUTTONS.OK);
                    return false;
                }

                // The position must match only when MaterialInfo carries one, and case is ignored,
                // so "A01" and "a01" match.
                if (!string.IsNullOrEmpty(MaterialInfo.Position_Name) && string.Compare(TmpMaterialInfo_state.Position_Name, MaterialInfo.Position_Name, true) != 0)
                {
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALMISMATCH_CAPTION, POPUP_BUTTONS.OK);
                    return false;
                }
                if (!CheckStoreMode(InitGlobalVars.STORE_MODE.CHECK_SCAN))
                {
                    Form_popup.ShowDialog("该终端无扫描盘库权限", POPUP_BUTTONS.OK);
                    return false;
                }
                Form_popup.ShowClose();
                // Loads the stored state into MaterialInfo and refreshes the inputs. The BInfo5
                // and serial assignments that follow are applied after this load.
                UpdateCurrentMaterialInfo(TmpMaterialInfo_state);
                UpdateAllInput();
                MaterialInfo.BInfo5 = "零星出库";
                // One GetCurrentSerialNum call feeds both serial fields, so they end up equal.
                MaterialInfo.Weight_Serial = MaterialInfo.Material_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();

                // IsNumber is tested first, so a non-numeric Ori_Qty skips the limit. "1" and
                // "0.5" pass, while "2" is refused.
                if (InitGlobalVars.InitCommonVars.IsNumber(TmpMaterialInfo_state.Ori_Qty) && (double.Parse(TmpMaterialInfo_state.Ori_Qty) > 1))
                {
                    Form_popup.ShowDialog("数量大于1，禁止零星出库", POPUP_BUTTONS.OK);
                    return false;
                }
                else
                {
                    // All three weights become the string "0" for a piecemeal issue.
                    MaterialInfo.Tare_Weight = MaterialInfo.Gross_Weight = MaterialInfo.Net_Weight = "0";
                }
                return true;
            }

            Form_popup.ShowClose();
            return false;
        }

        /// <summary>
        /// 脱包
        /// </summary>
        /// <returns></returns>
        private bool MaterialOffPackage()
        {
            // Unpacking uses the same barcode filter, stock lookup and position check as
            // MaterialOutStore4, without the network or permission checks. It then either weighs
            // the opened package against its box weight or saves straight away. Only the
            // non-weighing path reaches the log entry and reprint at the end.
            int BarcodeType;

            BarcodeType = CheckBarcode(TextBox1.Text);

            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_GETMATERIAL_CAPTION);

            if (BarcodeType == 0 || (BarcodeType == 3 && g_StoreMode != "入库") || (BarcodeType == 1 && g_StoreMode != "入库" && g_StoreMode != "领料"))
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_INVALIDDATA_CAPTION, POPUP_BUTTONS.OK);
                return false;
            }
            else if (BarcodeType == 2)
            {
                DataAccess.MaterialInventoryState TmpMaterialInfo_state = DataAccess.material_inventory.GetState(MaterialInfo.Material_Serial);

                if (TmpMaterialInfo_state == null || TmpMaterialInfo_state.MState == "")
                {
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_NOMATERIAL_CAPTION, POPUP_BUTTONS.OK);
                    return false;
                }

                if (!string.IsNullOrEmpty(MaterialInfo.Position_Name) && string.Compare(TmpMaterialInfo_state.Position_Name, MaterialInfo.Position_Name, true) != 0)
                {
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALMISMATCH_CAPTION, POPUP_BUTTONS.OK);
                    return false;
                }

                Form_popup.ShowClose();
                UpdateCurrentMaterialInfo(TmpMaterialInfo_state);
                UpdateAllInput();

                // Weighing applies only when g_OffPackageType is not "0", ScaleCount is nonzero,
                // Box_Weight is a positive number and g_PackageError is numeric. Otherwise the
                // else branch saves without weighing.
                if (InitGlobalVars.InitCommonVars.g_OffPackageType != "0" && ScaleCount != 0
                    && InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Box_Weight) && (double.Parse(MaterialInfo.Box_Weight) > 0)
                    && InitGlobalVars.InitCommonVars.IsNumber(InitGlobalVars.InitCommonVars.g_PackageError))
                {
                    if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Box_Weight) && (double.Parse(MaterialInfo.Box_Weight) > 0)
                        && InitGlobalVars.InitCommonVars.IsNumber(InitGlobalVars.InitCommonVars.g_PackageError))
                    {
                        decimal BoxWeight = (decimal)double.Parse(MaterialInfo.Box_Weight);
                        decimal NetWeight;
                        // Pre-fills the tare input with the scale's displayed tare, so confirming
                        // without typing keeps that value.
                        Form_input.ReturnString = GetScaleDisplayTare();

                        // Only a Yes with a numeric entry updates the weights. On cancel or
                        // non-numeric input, Net_Weight keeps the value loaded from the stock
                        // state and the check below uses it unchanged.
                        if (Form_input.ShowDialog(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_INPUT_TARE_CAPTION), ScaleUnit, false) == DialogResult.Yes)
                        {
                            if (InitGlobalVars.InitCommonVars.IsNumber(Form_input.ReturnString))
                            {
                                MaterialInfo.Tare_Weight = Form_input.ReturnString;
                                MaterialInfo.Gross_Weight = GetScaleDisplayGross();

                                // Net is gross minus the entered tare; for example, gross 26.0 and
                                // tare 1.0 give 25.0.
                                MaterialInfo.Net_Weight = ((DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight)
                                                                - DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString());


                                DoScaleKeyboardTare(MaterialInfo.Tare_Weight, false);
                            }
                        }

                        // Net_Weight must parse as a number here, otherwise double.Parse throws.
                        NetWeight = (decimal)double.Parse(MaterialInfo.Net_Weight);

                        // MUnit "0" multiplies the box weight by 1000 before comparing, matching
                        // the act_unit "g" this class sets for that code. For example, Box_Weight
                        // 25 becomes 25000.
                        if (!String.IsNullOrEmpty(MaterialInfo.MUnit) && MaterialInfo.MUnit == "0")
                            BoxWeight = BoxWeight * 1000;

                        // Net must lie within plus or minus g_PackageError percent of the box
                        // weight. BoxWeight 25000 and g_PackageError "2" give a band of 24500 to
                        // 25500, so 25600 fails.
                        if (NetWeight > BoxWeight * (1 + (decimal)double.Parse(InitGlobalVars.InitCommonVars.g_PackageError) / 100) || NetWeight < BoxWeight * (1 - (decimal)double.Parse(InitGlobalVars.InitCommonVars.g_PackageError) / 100))
                        {
                            // On a mismatch, g_OffPackageType "1" always blocks, "2" lets the
                            // operator continue by answering Yes, and any other value ignores the
                            // mismatch.
                            if (InitGlobalVars.InitCommonVars.g_OffPackageType == "1")
                            {
                                Form_popup.ShowDialog("净重与整包重量不符,无法脱包", POPUP_BUTTONS.OK);
                                return false;
                            }
                            else if (InitGlobalVars.InitCommonVars.g_OffPackageType == "2")
                            {
                                if (!(Form_popup.ShowDialog("净重与整包重量不符,无法脱包", POPUP_BUTTONS.OKCancel) == DialogResult.Yes))
                                    return false;
                            }
                        }
                        //新入库流水号
                        MaterialInfo.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();

                        // 标签标志为预包标签
                        MaterialInfo.Tag_Flag = "0";

                        //脱包流程中
                        MaterialInfo.IO_Flag = "2";

                        // Before saving, the record gets a new Weight_Serial, Tag_Flag "0",
                        // IO_Flag "2" and BInfo5 "脱包".
                        MaterialInfo.BInfo5 = "脱包";

                        UpdateCurrentMaterialInfo();
                        // The weighing path returns right after this save, so it never writes the
                        // log entry or queues the reprint below.
                        SaveMaterialStore(MaterialInfo, true);
                        return true;
                    }
                }
                else
                {
                    //新入库流水号
                    MaterialInfo.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                    // 标签标志为预包标签
                    MaterialInfo.Tag_Flag = "0";
                    //脱包打印标签中
                    MaterialInfo.IO_Flag = "2";

                    MaterialInfo.BInfo5 = "脱包";

                    UpdateCurrentMaterialInfo();
                    // This path saves with false and then goes on to the log and reprint whatever
                    // SaveMaterialStore returns.
                    SaveMaterialStore(MaterialInfo, false);
                }

                // The log names the serial and g_Select_Grade_User. Its final flag is true only
                // when g_OnOffLine is "Online" and g_OnOffLineFlag is set.
                DataAccess.log_info.Insert(new DataAccess.LogInfo("脱包打印标签", string.Format("流水号{0}进行脱包打印,{1}确认", MaterialInfo.Material_Serial,
                                            InitGlobalVars.InitCommonVars.g_Select_Grade_User),
                                            InitGlobalVars.InitCommonVars.g_Select_User, InitGlobalVars.InitCommonVars.g_Select_Check_User),
                                            true, (InitGlobalVars.InitCommonVars.g_OnOffLine == "Online") && InitGlobalVars.InitCommonVars.g_OnOffLineFlag);

                // The reprint is queued from TmpMaterialInfo_state, the object read at the lookup,
                // not from MaterialInfo.
                InitGlobalVars.PrintProcess.printProcess.AddPrintData(TmpMaterialInfo_state, false, true);
                return true;
            }

            Form_popup.ShowClose();
            return false;
        }

        /// <summary>
        /// 打印单个带入库有关操作的标签，包括盘盈盘亏、包装重量检查等
        /// </summary>
        /// <param name="FirstStoreIn">首次打印标签</param>
        /// <returns></returns>
        private bool PrintStoreLabel(bool FirstStoreIn)
        {
            // Checks and saves the current material for a single label. CountFlag "1" items skip
            // every weight and mode check: a non-numeric Qty becomes "1", and on a first store-in
            // a Qty of 0 or less is refused. Any other CountFlag goes through the weight path
            // below.
            if (MaterialInfo.CountFlag == "1")
            {
                if (!InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Qty))
                {
                    MaterialInfo.Qty = "1";
                }
                else
                {
                    if (FirstStoreIn && (double.Parse(MaterialInfo.Qty) <= 0))
                    {
                        Form_popup.ShowDialog("入库数量不能小于等于0", POPUP_BUTTONS.OK);
                        error_tip = "入库数量不能小于等于0";
                        return false;
                    }
                }
                MaterialInfo.Tag_Flag = "1";
            }
            else
            {
                /* 第一次打印标签时，需计算包装重量是否符合要求 */
                decimal CheckWeight = 0;
                // ScaleInfo holds gross, net, tare and unit at indices 0 to 3, as the fallback
                // assignments further down read them.
                string[] ScaleInfo;

                ScaleInfo = GetScaleDisplayGNTUTSinfo();

                // CheckWeight comes from the live scale net in three cases: stored net equals
                // stored gross as strings, stored net is 0 or less, or the inbound bill's
                // SamplingRate is "200". Otherwise it comes from the stored Net_Weight. For
                // example, stored net "0" with a scale net of 12.5 gives 12.5.
                if (MaterialInfo.Net_Weight == MaterialInfo.Gross_Weight || double.Parse(MaterialInfo.Net_Weight) <= 0
                    || (SelectMaterialInBill != null && SelectMaterialInBill.SamplingRate == "200"))
                {
                    CheckWeight = DataAccess.weight_info_m.ChangeDataToD(ScaleInfo[1]);
                }
                else
                {
                    CheckWeight = DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight);
                }

                // When SamplingRate is "0", CheckWeight is recomputed from TextBox9, and
                // Net_Weight and Tare_Weight are scaled by Qty.
                if ((SelectMaterialInBill != null && SelectMaterialInBill.SamplingRate == "0"))
                {
                    CheckWeight = DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight);

                    #region 盘库256 号规则二次称重
                    // Any exception inside this block is caught and ignored. CheckWeight and the
                    // weight fields keep whatever values they held when it stopped.
                    try
                    {
                        // Takes the text before the first space in TextBox9, so "10.5 kg" yields
                        // 10.5.
                        CheckWeight = DataAccess.weight_info_m.ChangeDataToD(TextBox9.Text.Split(' ')[0]);
                        if (SelectMaterialInBill.patterns != "")
                        {
                            // patterns is a ";"-separated list of "weight,tare" pairs, and the
                            // first pair whose weight equals CheckWeight sets Tare_Weight. For
                            // example, "10,0.5;20,0.8" with CheckWeight 20 sets the tare to "0.8".
                            string[] pattern_yies = SelectMaterialInBill.patterns.Split(';');
                            foreach (string j in pattern_yies)
                            {
                                if (j != "")
                                {
                                    string[] tmpsts = j.Split(',');
                                    if (CheckWeight == DataAccess.weight_info_m.ChangeDataToD(tmpsts[0]))
                                    {
                                        MaterialInfo.Tare_Weight = tmpsts[1];
                                        break; ;
                                    }
                                }
                            }
                        }
                        MaterialInfo.Net_Weight = TextBox9.Text.Split(' ')[0];
                        // Net and tare are both multiplied by Qty: TextBox9 "10 kg", tare 0.5 and
                        // Qty 3 give net 30 and tare 1.5. A non-numeric Qty throws here and is
                        // caught below.
                        MaterialInfo.Net_Weight = (double.Parse(MaterialInfo.Net_Weight) * double.Parse(MaterialInfo.Qty)).ToString();
                        MaterialInfo.Tare_Weight = (double.Parse(MaterialInfo.Tare_Weight) * double.Parse(MaterialInfo.Qty)).ToString();
                    }
                    catch
                    {

                    }
                    #endregion
                }

                // A negative weight always blocks. Zero blocks only on a first store-in, so a
                // relabel may carry zero.
                if ((CheckWeight < 0) || (CheckWeight == 0 && FirstStoreIn))
                {
                    Form_popup.ShowDialog(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_NETWEIGHT_NEG) + InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTUNABLE_CAPTION), POPUP_BUTTONS.OK);
                    error_tip = "净重为负值";
                    return false;
                }

                if (g_StoreMode == "盘库")
                {
                    #region 库房盘盈盘亏
                    // A reason is asked for in two cases: g_CheckStore is "1" and the weight is
                    // zero, or g_CheckStore is "2" and the weight differs from the stored
                    // Net_Weight. The choices come from g_CheckSelect split on commas.
                    if ((InitGlobalVars.InitCommonVars.g_CheckStore == "1" && CheckWeight == 0)
                        || InitGlobalVars.InitCommonVars.g_CheckStore == "2" && CheckWeight != (decimal)double.Parse(MaterialInfo.Net_Weight))
                    {
                        ArrayList array = new ArrayList(InitGlobalVars.InitCommonVars.g_CheckSelect.Split(','));

                        Form_tmp = new Form_select(array, "盘盈盘亏理由");

                        if (Form_tmp.ShowDialog() == DialogResult.Yes)
                        {
                            Form_select ReasonForm = (Form_select)Form_tmp;
                            // When SignerConfig InventoryCheck is "1", a second Form_select must
                            // also return Yes or the print is abandoned. A passed confirmation is
                            // logged.
                            if (InitGlobalVars.SignerConfig.Get("InventoryCheck") == "1")
                            {
                                Form_tmp = new Form_select();

                                if (Form_tmp.ShowDialog() != DialogResult.Yes)
                                    return false;
                                DataAccess.log_info.Insert(new DataAccess.LogInfo("库房盘库", string.Format("物料'{0}'盘盈盘亏,{1}确认", MaterialInfo.Material_Serial,
                                            InitGlobalVars.InitCommonVars.g_Select_Grade_User),
                                            InitGlobalVars.InitCommonVars.g_Select_User, InitGlobalVars.InitCommonVars.g_Select_Check_User),
                                            true, (InitGlobalVars.InitCommonVars.g_OnOffLine == "Online") && InitGlobalVars.InitCommonVars.g_OnOffLineFlag);
                            }
                            // Remark is set only when the reason dialog returns Yes. If that
                            // dialog is cancelled, the print continues without a remark.
                            MaterialInfo.Remark = ReasonForm.SelectString1;
                        }
                    }
                    #endregion
                }
                else if (g_StoreMode == "入库" && FirstStoreIn)
                {
                    #region 整包重量检测
                    /* 整包重量检查 */
                    if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Box_Weight) && (double.Parse(MaterialInfo.Box_Weight) > 0)
                        && InitGlobalVars.InitCommonVars.IsNumber(InitGlobalVars.InitCommonVars.g_PackageError))
                    {
                        // The check compares per-package weight. With Qty above 1 the total is
                        // divided by Qty, so 100 over Qty 4 gives 25. With BoxWeight 25 and
                        // g_PackageError "2", 25 lies inside the band of 24.5 to 25.5.
                        decimal BoxWeight = (decimal)double.Parse(MaterialInfo.Box_Weight);

                        if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Qty) && double.Parse(MaterialInfo.Qty) > 1)
                           CheckWeight = CheckWeight / (decimal)double.Parse(MaterialInfo.Qty);

                        if ((CheckWeight > BoxWeight * (1 + (decimal)double.Parse(InitGlobalVars.InitCommonVars.g_PackageError) / 100))
                           || (CheckWeight < BoxWeight * (1 - (decimal)double.Parse(InitGlobalVars.InitCommonVars.g_PackageError) / 100)))
                        {
                            // A mismatch can be overridden with Yes. When SignerConfig
                            // PackageUnmatch is "1", a Form_select confirmation is also required
                            // and is logged.
                            if (!(Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_WEIGHTMISMATCH_CAPTION, POPUP_BUTTONS.OKCancel) == DialogResult.Yes))
                            {
                                error_tip = "净重与整包重量不符";
                                return false;
                            }
                            else
                            {
                                if (InitGlobalVars.SignerConfig.Get("PackageUnmatch") == "1")
                                {
                                    Form_tmp = new Form_select();
                                    if (Form_tmp.ShowDialog() != DialogResult.Yes)
                                        return false;
                                    DataAccess.log_info.Insert(new DataAccess.LogInfo("库房入库", string.Format("物料'{0}'整包重量不符,{1}确认", MaterialInfo.Material_Code,
                                                                InitGlobalVars.InitCommonVars.g_Select_Grade_User),
                                                                InitGlobalVars.InitCommonVars.g_Select_User, InitGlobalVars.InitCommonVars.g_Select_Check_User),
                                                                true, (InitGlobalVars.InitCommonVars.g_OnOffLine == "Online") && InitGlobalVars.InitCommonVars.g_OnOffLineFlag);
                                }
                            }
                        }
                    }
                    #endregion
                }
                else if (g_StoreMode == "分装")
                {
                    // Repacking refuses zero as well as negative weight, whatever FirstStoreIn is.
                    if (CheckWeight <= 0)
                    {
                        Form_popup.ShowDialog(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_NETWEIGHT_NEG) + InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTUNABLE_CAPTION), POPUP_BUTTONS.OK);
                        error_tip = "净重为负值";
                        return false;
                    }
                }

                // Weights fall back to the scale in three cases: stored net equals gross, gross is
                // 0 or less, or a first store-in has net 0 or less. With ScaleCount 0 this is an
                // error instead. Gross_Weight must parse as a number, otherwise double.Parse
                // throws.
                if (MaterialInfo.Net_Weight == MaterialInfo.Gross_Weight || (double.Parse(MaterialInfo.Gross_Weight) <= 0)
                    || (double.Parse(MaterialInfo.Net_Weight) <= 0 && FirstStoreIn))
                {
                    if (ScaleCount == 0)
                    {
                        Form_popup.ShowDialog("重量无效,请重新输入", POPUP_BUTTONS.OK);
                        error_tip = "重量无效,请重新输入";
                        return false;
                    }
                    else
                    {
                        MaterialInfo.Gross_Weight = ScaleInfo[0];
                        MaterialInfo.Net_Weight = ScaleInfo[1];
                        MaterialInfo.Tare_Weight = ScaleInfo[2];
                        // MUnit "0" sets act_unit to "g" and "1" sets "kg"; other codes leave
                        // act_unit as it was. Weights taken from the scale mark Tag_Flag "0".
                        MaterialInfo.MUnit = InitGlobalVars.InitCommonVars.ConvertUnit(ScaleInfo[3]);
                        if (MaterialInfo.MUnit == "0") MaterialInfo.act_unit = "g";
                        else if (MaterialInfo.MUnit == "1") MaterialInfo.act_unit = "kg";
                        MaterialInfo.Tag_Flag = "0";
                    }
                }
                else
                {
                    // An existing Tag_Flag is kept, and only an empty one becomes "1".
                    if (string.IsNullOrEmpty(MaterialInfo.Tag_Flag))
                        MaterialInfo.Tag_Flag = "1";
                }

                #region 判断超收
                // The over-receipt check runs only for 入库 against a bill whose BInfo5 is "采购入库",
                // and only when g_purchase_limit is not "0". It triggers when the bill's received
                // weight plus this net exceeds In_Weight: Rec_Weight 90 plus net 15 exceeds
                // In_Weight 100.
                if (SelectMaterialInBill != null && g_StoreMode == "入库")
                {
                    if (SelectMaterialInBill.BInfo5 == "采购入库")
                    {
                        if (InitGlobalVars.InitCommonVars.g_purchase_limit != "0")
                        {
                            if ((DataAccess.weight_info_m.ChangeDataToD(SelectMaterialInBill.Rec_Weight)
                                 + DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight)) >
                               DataAccess.weight_info_m.ChangeDataToD(SelectMaterialInBill.In_Weight))
                            {
                                // g_purchase_limit "1" allows an overrun after Yes and a
                                // Form_select confirmation, with no log entry. Any other value
                                // besides "0" refuses it.
                                if (InitGlobalVars.InitCommonVars.g_purchase_limit == "1")
                                {
                                    if (!(Form_popup.ShowDialog("已超重，请管理员复核", POPUP_BUTTONS.OKCancel) == DialogResult.Yes))
                                    {
                                        return false;
                                    }
                                    else
                                    {
                                        Form_tmp = new Form_select();
                                        if (Form_tmp.ShowDialog() != DialogResult.Yes)
                                            return false;
                                    }
                                }
                                else
                                {
                                    Form_popup.ShowDialog("禁止超收", POPUP_BUTTONS.OK);
                                    error_tip = "禁止超收";
                                    return false;
                                }
                            }
                        }
                    }
                }
                #endregion
            }

            // A first store-in uses one new serial for both serial fields. A relabel refreshes
            // only Weight_Serial and keeps the existing Material_Serial.
            if (FirstStoreIn)
            {
                //创建新的入库流水号
                MaterialInfo.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                MaterialInfo.Material_Serial = MaterialInfo.Weight_Serial;
            }
            else
            {
                //创建临时流水号
                MaterialInfo.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
            }

            UpdateCurrentMaterialInfo();
            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTLABEL_CAPTION);

            // IO_Flag is set by mode: "1" for 出库 and 领料, "2" for 盘库 and "0" for anything else.
            // 抽检出库 issues and 分装 repacks instead get IO_Flag "3", move the old Material_Serial
            // into M_Serial and take Weight_Serial as their own serial.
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
            if (!SaveMaterialStore(MaterialInfo, true))
            {
                Form_popup.ShowClose();
                return false;
            }
            else
            {
                if (g_StoreMode == "分装")
                {
                    // After a repack the operator may reprint the source package's label, found by
                    // the M_Serial set above. If no state is found, the reprint is skipped.
                    if (Form_popup.ShowDialog("是否重新打印原有标签?", POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                    {
                        DataAccess.MaterialInventoryState TmpMatInfo = DataAccess.material_inventory.GetState(MaterialInfo.M_Serial);
                        if (TmpMatInfo != null)
                            InitGlobalVars.PrintProcess.printProcess.AddPrintData(TmpMatInfo, false);
                    }
                }
                else if (!FirstStoreIn)
                {
                    #region 更新标签包装重量，未首次打印时
            
                    // On a relabel, the replace-label message is shown and then closed just below.
                    Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_REPLACELABEL_CAPTION);
                    #endregion
                }

                Form_popup.ShowClose();
                return true;
            }
        }

        /// <summary>
        /// 打印单个带入库有关操作的标签，包括盘盈盘亏、包装重量检查等
        /// </summary>
        /// <param name="FirstStoreIn">首次打印标签</param>
        /// <returns></returns>
        private bool PrintStoreLabel_all(bool FirstStoreIn)
        {
            // A single-label save with fewer checks. It takes CheckWeight the same way as
            // PrintStoreLabel(bool), then runs only the first store-in box-weight check and the
            // scale fallback, and always saves with IO_Flag "0". There is no CountFlag branch, so
            // Net_Weight must parse as a number.
            decimal CheckWeight = 0;
            string[] ScaleInfo;

            ScaleInfo = GetScaleDisplayGNTUTSinfo();

            if (MaterialInfo.Net_Weight == MaterialInfo.Gross_Weight || double.Parse(MaterialInfo.Net_Weight) <= 0
                 || (SelectMaterialInBill != null && SelectMaterialInBill.SamplingRate == "200"))
            {
                CheckWeight = DataAccess.weight_info_m.ChangeDataToD(ScaleInfo[1]);
            }
            else
            {
                CheckWeight = DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight);
            }

            if (g_StoreMode == "入库" && FirstStoreIn)
            {
                #region 整包重量检测
                /* 整包重量检查 */ 
                if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Box_Weight) && (double.Parse(MaterialInfo.Box_Weight) > 0)
                    && InitGlobalVars.InitCommonVars.IsNumber(InitGlobalVars.InitCommonVars.g_PackageError))
                {
                    decimal BoxWeight = (decimal)double.Parse(MaterialInfo.Box_Weight);
                    // When Qty is above 1, CheckWeight becomes a per-package figure before the
                    // plus-or-minus g_PackageError percent band is applied.
                    if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Qty) && double.Parse(MaterialInfo.Qty) > 1)
                        CheckWeight = CheckWeight / (decimal)double.Parse(MaterialInfo.Qty);

                    if (CheckWeight > BoxWeight * (1 + (decimal)double.Parse(InitGlobalVars.InitCommonVars.g_PackageError) / 100)
                        || (CheckWeight < BoxWeight * (1 - (decimal)double.Parse(InitGlobalVars.InitCommonVars.g_PackageError) / 100)))
                    {
                        if (!(Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_WEIGHTMISMATCH_CAPTION, POPUP_BUTTONS.OKCancel) == DialogResult.Yes))
                        {
                            error_tip = "净重与整包重量不符";
                            return false;
                        }
                        else
                        {
                            if (InitGlobalVars.SignerConfig.Get("PackageUnmatch") == "1")
                            {
                                Form_tmp = new Form_select();
                                if (Form_tmp.ShowDialog() != DialogResult.Yes)
                                    return false;
                                DataAccess.log_info.Insert(new DataAccess.LogInfo("库房入库", string.Format("物料'{0}'整包重量不符,{1}确认", MaterialInfo.Material_Code,
                                                            InitGlobalVars.InitCommonVars.g_Select_Grade_User),
                                                            InitGlobalVars.InitCommonVars.g_Select_User, InitGlobalVars.InitCommonVars.g_Select_Check_User),
                                                            true, (InitGlobalVars.InitCommonVars.g_OnOffLine == "Online") && InitGlobalVars.InitCommonVars.g_OnOffLineFlag);
                            }
                        }
                    }
                }
                #endregion
            }

            // The same scale fallback as the single-label path; weights taken from the scale mark
            // Tag_Flag "0".
            if (MaterialInfo.Net_Weight == MaterialInfo.Gross_Weight ||
                (double.Parse(MaterialInfo.Gross_Weight) <= 0) ||
                (double.Parse(MaterialInfo.Net_Weight) <= 0 && FirstStoreIn))
            {
                if (ScaleCount == 0)
                {
                    Form_popup.ShowDialog("重量无效,请重新输入", POPUP_BUTTONS.OK);
                    error_tip = "重量无效,请重新输入";
                    return false;
                }
                else
                {
                    MaterialInfo.Gross_Weight = ScaleInfo[0];
                    MaterialInfo.Net_Weight = ScaleInfo[1];
                    MaterialInfo.Tare_Weight = ScaleInfo[2];
                    MaterialInfo.MUnit = InitGlobalVars.InitCommonVars.ConvertUnit(ScaleInfo[3]);
                    if (MaterialInfo.MUnit == "0") MaterialInfo.act_unit = "g";
                    else if (MaterialInfo.MUnit == "1") MaterialInfo.act_unit = "kg";
                    MaterialInfo.Tag_Flag = "0";
                }
            }
            else
            {
                if (string.IsNullOrEmpty(MaterialInfo.Tag_Flag))
                    MaterialInfo.Tag_Flag = "1";
            }

            // 第一次打印标签，需要创建新的入库、出库流水号
            if (FirstStoreIn)
            {
                //创建新的入库流水号
                MaterialInfo.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                // A first print shares one new serial between both fields, while a relabel
                // refreshes only Weight_Serial.
                MaterialInfo.Material_Serial = MaterialInfo.Weight_Serial;
            }
            else
            {
                //创建临时流水号
                MaterialInfo.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
            }

            UpdateCurrentMaterialInfo();
            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTLABEL_CAPTION);

            // Every record saved here is marked IO_Flag "0", whatever g_StoreMode is.
            MaterialInfo.IO_Flag = "0";

            if (!SaveMaterialStore(MaterialInfo, true))
            {
                Form_popup.ShowClose();
                return false;
            }
            else
            {
                Form_popup.ShowClose();
                return true;
            }
        }

        /// <summary>
        /// 打印多个入库有关操作的标签，包括盘盈盘亏、包装重量检查等
        /// </summary>
        /// <param name="LabelCount"></param>
        /// <returns></returns>
        private bool PrintStoreLabel(int LabelCount)
        {
            // Saves LabelCount records that copy the current material. Only CountFlag "0" runs the
            // weight checks, and any other value goes straight to saving. The checks below that
            // apply only to a first print test for an empty Material_Serial.
            if (MaterialInfo.CountFlag == "0")
            {
                /* 第一次打印标签时，需计算包装重量是否符合要求 */
                string[] ScaleInfo = GetScaleDisplayGNTUTSinfo();
                // Uses the scale net when stored net equals gross or is 0 or less, and otherwise
                // the stored net.
                decimal CheckWeight = MaterialInfo.Net_Weight == MaterialInfo.Gross_Weight || double.Parse(MaterialInfo.Net_Weight) <= 0 ?
                   DataAccess.weight_info_m.ChangeDataToD(ScaleInfo[1])
                   : DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight);

                // A negative weight always blocks. Zero blocks only when Material_Serial is empty.
                if (CheckWeight < 0 || (CheckWeight == 0 && string.IsNullOrEmpty(MaterialInfo.Material_Serial)))
                {
                    Form_popup.ShowDialog(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_NETWEIGHT_NEG) + InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTUNABLE_CAPTION), POPUP_BUTTONS.OK);
                    return false;
                }

                /* 首次打印标签时，需计算包装重量是否符合要求 */
                if (string.IsNullOrEmpty(MaterialInfo.Material_Serial))
                {
                    /* 整包重量检查 */
                    if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Box_Weight) && (double.Parse(MaterialInfo.Box_Weight) > 0)
                        && InitGlobalVars.InitCommonVars.IsNumber(InitGlobalVars.InitCommonVars.g_PackageError))
                    {
                        decimal BoxWeight = (decimal)double.Parse(MaterialInfo.Box_Weight);

                        if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Qty) && double.Parse(MaterialInfo.Qty) > 1)
                            CheckWeight = CheckWeight / (decimal)double.Parse(MaterialInfo.Qty);

                        // Only the upper bound is tested here. With BoxWeight 25 and
                        // g_PackageError "2", 25.6 prompts but 20 passes.
                        if (CheckWeight > BoxWeight * (1 + (decimal)double.Parse(InitGlobalVars.InitCommonVars.g_PackageError) / 100))
                        {
                            if (!(Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_WEIGHTMISMATCH_CAPTION, POPUP_BUTTONS.OKCancel) == DialogResult.Yes))
                                return false;
                            else
                            {
                                if (InitGlobalVars.SignerConfig.Get("PackageUnmatch") == "1")
                                {
                                    Form_tmp = new Form_select();
                                    if (Form_tmp.ShowDialog() != DialogResult.Yes)
                                        return false;
                                    DataAccess.log_info.Insert(new DataAccess.LogInfo("库房入库", string.Format("物料'{0}'整包重量不符,{1}确认", MaterialInfo.Material_Code,
                                                                InitGlobalVars.InitCommonVars.g_Select_Grade_User),
                                                                InitGlobalVars.InitCommonVars.g_Select_User, InitGlobalVars.InitCommonVars.g_Select_Check_User),
                                                                true, (InitGlobalVars.InitCommonVars.g_OnOffLine == "Online") && InitGlobalVars.InitCommonVars.g_OnOffLineFlag);
                                }
                            }
                        }
                    }
                }
                
                // Falls back to the scale when stored net equals gross or is 0 or less. Gross is
                // not tested here, and Tag_Flag is left alone because it is set to "1" just below.
                if (MaterialInfo.Net_Weight == MaterialInfo.Gross_Weight ||
                    (double.Parse(MaterialInfo.Net_Weight) <= 0))
                {
                    if (ScaleCount == 0)
                    {
                        Form_popup.ShowDialog("重量无效,请重新输入", POPUP_BUTTONS.OK);
                        return false;
                    }
                    else
                    {
                        MaterialInfo.Gross_Weight = ScaleInfo[0];
                        MaterialInfo.Net_Weight = ScaleInfo[1];
                        MaterialInfo.Tare_Weight = ScaleInfo[2];
                        MaterialInfo.MUnit = InitGlobalVars.InitCommonVars.ConvertUnit(ScaleInfo[3]);
                        if (MaterialInfo.MUnit == "0") MaterialInfo.act_unit = "g";
                        else if (MaterialInfo.MUnit == "1") MaterialInfo.act_unit = "kg";
                    }
                }
            }

            MaterialInfo.Tag_Flag = "1";
            UpdateCurrentMaterialInfo();
            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTLABEL_CAPTION);

            // One clone is made per label. A LabelCount of 0 saves nothing and returns true, and a
            // negative count throws OverflowException when the array is created.
            DataAccess.MaterialInventory[] MaterialInfoArray = new DataAccess.MaterialInventory[LabelCount];
            for (int i = 0; i < MaterialInfoArray.Length; i++)
            {
                MaterialInfoArray[i] = MaterialInfo.Clone();
                // Each clone gets its own serial and time, with Material_Serial equal to
                // Weight_Serial.
                MaterialInfoArray[i].Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                MaterialInfoArray[i].Material_Serial = MaterialInfoArray[i].Weight_Serial;
                MaterialInfoArray[i].Weight_Time = InitGlobalVars.InitCommonVars.GetCurrentTime();
                MaterialInfoArray[i].IO_Flag = "0";

                // A failed save stops the loop. Records saved in earlier iterations are not undone
                // here.
                if (!SaveMaterialStore(MaterialInfoArray[i], true))
                {
                    Form_popup.ShowClose();
                    return false;
                }
                // When g_PalletControl is not "0", the just-saved clone's Container_Code is copied
                // back onto MaterialInfo, so later clones start with it.
                if (InitGlobalVars.InitCommonVars.g_PalletControl != "0")
                    MaterialInfo.Container_Code = MaterialInfoArray[i].Container_Code;

                // Pauses one second after each label, so ten labels take about ten seconds.
                System.Threading.Thread.Sleep(1000);
            }

            Form_popup.ShowClose();
            return true;
        }

        /// <summary>
        /// 打印圆盘材料标签，方式二，先称总重量，然后输入个数计算单包重量(铝业生产使用)
        /// </summary>
        /// <returns></returns>
        private bool PrintStoreLabel_2(bool flag_digital = false)
        {
            // Records a batch as one entry. Whole packages counted in textBox11 are valued at
            // Box_Weight each, plus any remainder weighed on the scale, or taken from Net_Weight
            // when flag_digital is true.
            string[] ScaleInfo;

            ScaleInfo = GetScaleDisplayGNTUTSinfo();
            decimal CheckWeight = 0;
            decimal count = 0;
            decimal net_weight = 0;
            CheckWeight = DataAccess.weight_info_m.ChangeDataToD(ScaleInfo[1]);
            if (flag_digital)
            {
                CheckWeight = DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight);
            }
            // An empty textBox11 leaves count at 0.
            if (!string.IsNullOrEmpty(textBox11.Text))
            {
                count = DataAccess.weight_info_m.ChangeDataToD(textBox11.Text);
            }
            MaterialInfo.Tag_Flag = "1";
            // Store_Area is read from TextBox7 before UpdateCurrentMaterialInfo runs.
            MaterialInfo.Store_Area = TextBox7.Text;
            UpdateCurrentMaterialInfo();
            // Net_Weight is count times Box_Weight, plus CheckWeight when that is positive.
            // Box_Weight 2.5, count 10 and a remainder of 1.2 give 26.2; with no remainder the
            // result is 25.
            if (CheckWeight <= 0)
            {
                MaterialInfo.Net_Weight = (
                   DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Box_Weight) * count).ToString();
            }
            else
            {
                MaterialInfo.Net_Weight = (
                     DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Box_Weight) * count + CheckWeight).ToString();
            }

            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTLABEL_CAPTION);

            // The saved record is a clone with its own serial, time and IO_Flag "2".
            DataAccess.MaterialInventory MaterialInfo_m = new DataAccess.MaterialInventory();
            MaterialInfo_m = MaterialInfo.Clone();
            MaterialInfo_m.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
            MaterialInfo_m.Weight_Time = InitGlobalVars.InitCommonVars.GetCurrentTime();
            MaterialInfo_m.IO_Flag = "2";
            // Qty counts a positive remainder as one more piece, so 10 packages plus a remainder
            // give Qty 11.
            MaterialInfo_m.Qty = (CheckWeight > 0 ? count + 1 : count).ToString();
            if (!SaveMaterialStore(MaterialInfo_m, true))
            {
                Form_popup.ShowClose();
                return false;
            }
            else
            {
                Form_popup.ShowClose();
                return true;
            }
        }
    }
    #endregion
}
