/*
 * Handles the inbound side of the store form: picking an inbound-bill line to prefill the form,
 * and checking a scanned code before material is put into stock. DownloadSemiBill loads the shared
 * bill list in InitCommonVars when it is empty. It then lets the operator pick one line, which it
 * copies into SelectMaterialInBill and a fresh MaterialInfo, and it fills the weight choices in
 * TextBox9. MaterialInStore classifies TextBox1 with CheckBarcode and, for each result, fills the
 * inputs, checks lock state and terminal rights, and saves through SaveMaterialStore. It refuses
 * scanned bags while a bill list is loaded but no line has been picked. MaterialInStore2 accepts
 * only the CheckBarcode result 2 and appends each accepted bag to the shared g_FeedMaterial list
 * instead of saving it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using InitGlobalVars;
using DataAccess;

namespace WELTADOR.Gui
{
    public partial class Form_store : GuiBaseForm
    {
        /// <summary>
        /// Lets the operator choose one inbound-bill line and preloads the form and MaterialInfo
        /// from it. When the global bill list already holds entries, the scan and lookup are
        /// skipped and the line picker opens at once. The cached list is reused across calls, so
        /// later calls go straight to the picker.
        /// </summary>
        private void DownloadSemiBill(bool IsBack)
        {
            if (InitCommonVars.g_MaterialInBillList == null || InitCommonVars.g_MaterialInBillList.Count == 0)
            {
                string val = "";
                // A cancelled dialog or an empty scan returns without touching the cached list or
                // the form.
                if (Form_input.ShowDialog("请扫描获取入库单", true, POPUP_BUTTONS.NO) != DialogResult.Yes || Form_input.ReturnString == "")
                    return;
                val = Form_input.ReturnString;

                List<MaterialInBill> listOld = material_inventory.SemiBill(val);
                InitCommonVars.g_MaterialInBillList = material_inventory.SemiBill(val);

                // An empty lookup result leaves the global list empty, so the next call prompts
                // for a scan again.
                if (InitCommonVars.g_MaterialInBillList.Count == 0)
                {
                    Form_popup.ShowDialog("无该入库单信息", POPUP_BUTTONS.OK);
                    return;
                }

                // Each line contributes its MIOBillNo, so a bill with several lines shows its
                // number once per line. Cancelling the selection, or choosing an empty entry, ends
                // the method before the line picker opens.
                if (listOld != null && listOld.Count > 0)
                {
                    ArrayList listTmp = new ArrayList();
                    foreach (MaterialInBill mb in listOld)
                        listTmp.Add(mb.MIOBillNo);
                    Form_tmp = new Form_select(listTmp, "入库单号");
                    if ((Form_tmp.ShowDialog()) != DialogResult.Yes || ((Form_select)Form_tmp).SelectString1 == "")
                        return;
                }
            }

            // Nothing is changed unless Form_material_in returns Yes with a selected line.
            Form_tmp = new Form_material_in();
            if ((Form_tmp.ShowDialog()) == DialogResult.Yes && ((Form_material_in)Form_tmp).SelectMaterialInBill != null)
            {
                try
                {
                    MaterialInBill mb = ((Form_material_in)Form_tmp).SelectMaterialInBill;
                    // The picked line is matched by BillDetailEid to the instance held in the
                    // global list, so SelectMaterialInBill refers to the cached object. When
                    // nothing matches, SelectMaterialInBill keeps its earlier value.
                    foreach (MaterialInBill mib in InitCommonVars.g_MaterialInBillList)
                    {
                        if (mib.BillDetailEid == mb.BillDetailEid)
                        {
                            SelectMaterialInBill = mib;
                            break;
                        }
                    }

                    // Inputs are cleared first, because each field below is only set when the bill
                    // line carries a value for it.
                    ClearAllInput();
                    // Lines with InStockType "4" only show the material name and the bill state;
                    // MaterialInfo is not rebuilt for them.
                    if (SelectMaterialInBill.InStockType == "4")
                    {
                        this.TextBox2.Text = SelectMaterialInBill.Material_Name;
                        ShowMaterialBillState();
                        return;
                    }

                    // A new MaterialInventory replaces the previous one, so the record built below
                    // starts from this bill line alone.
                    MaterialInfo = new MaterialInventory();

                    this.TextBox1.Text = MaterialInfo.Material_Code = SelectMaterialInBill.Material_Code;
                    this.TextBox2.Text = MaterialInfo.Material_Name = SelectMaterialInBill.Material_Name;
                    MaterialInfo.var_store = SelectMaterialInBill.var_store;
                    MaterialInfo.Position_Name = SelectMaterialInBill.Position_Name;
                    // A null bill number becomes an empty string in var_bill, while Remark below
                    // takes MIOBillNo as it stands.
                    MaterialInfo.var_bill = SelectMaterialInBill.MIOBillNo == null ? "" : SelectMaterialInBill.MIOBillNo;

                    this.TextBox1.Enabled = this.TextBox2.Enabled = false;

                    if (!string.IsNullOrEmpty(SelectMaterialInBill.Material_Batch))
                    {
                        this.TextBox3.Text = MaterialInfo.Material_Batch = SelectMaterialInBill.Material_Batch;
                        // Batch, expiry, supplier and production date stay editable unless
                        // g_InBillModify is "0".
                        this.TextBox3.Enabled = InitCommonVars.g_InBillModify == "0" ? false : true;
                    }

                    // An expiry is taken only when it lies after the current time; a past expiry
                    // leaves TextBox4 empty. Parse errors in the expiry are swallowed by this
                    // inner catch, so they do not stop the rest of the fill.
                    try
                    {
                        if (!string.IsNullOrEmpty(SelectMaterialInBill.Expire) && DateTime.Parse(SelectMaterialInBill.Expire).CompareTo(DateTime.Now) > 0)
                        {
                            this.TextBox4.Text = MaterialInfo.Expire = DateTime.Parse(SelectMaterialInBill.Expire).ToString("yyyy-MM-dd");
                            this.TextBox4.Enabled = InitCommonVars.g_InBillModify == "0" ? false : true;
                        }
                    }
                    catch { }
                    if (!string.IsNullOrEmpty(SelectMaterialInBill.Supplier_Code))
                    {
                        this.TextBox5.Text = MaterialInfo.Supplier_Code = SelectMaterialInBill.Supplier_Code;
                        this.TextBox6.Text = MaterialInfo.Supplier_Name = SelectMaterialInBill.Supplier_Name;
                        this.TextBox5.Enabled = this.TextBox6.Enabled = InitCommonVars.g_InBillModify == "0" ? false : true;
                    }
                    this.TextBox7.Text = MaterialInfo.Store_Area = SelectMaterialInBill.SArea;
                    // A production date is taken only when it is not in the future. It has no
                    // inner try, so an unparsable date falls to the outer catch and ends the fill
                    // at this point.
                    if (!string.IsNullOrEmpty(SelectMaterialInBill.MakeDate) && DateTime.Parse(SelectMaterialInBill.MakeDate).CompareTo(DateTime.Now) <= 0)
                    {
                        this.TextBox8.Text = MaterialInfo.Produce_Time = DateTime.Parse(SelectMaterialInBill.MakeDate).ToString("yyyy-MM-dd");
                        this.TextBox8.Enabled = InitCommonVars.g_InBillModify == "0" ? false : true;
                    }

                    MaterialInfo.Remark = SelectMaterialInBill.MIOBillNo;
                    MaterialInfo.BagType = SelectMaterialInBill.BagType;

                    // Bill weights are stated in the bill's MUnit and are converted into the
                    // scale's ScaleUnit before being kept as strings.
                    MaterialInfo.Box_Weight = InitCommonVars.ConvertWeight(SelectMaterialInBill.BTag_Weight, SelectMaterialInBill.MUnit, ScaleUnit).ToString();
                    MaterialInfo.Box_Tare = InitCommonVars.ConvertWeight(SelectMaterialInBill.BTare_Weight, SelectMaterialInBill.MUnit, ScaleUnit).ToString();

                    MaterialInfo.MUnit = InitCommonVars.ConvertUnit(ScaleUnit);
                    // MUnit "0" shows as g and "1" as kg; any other code leaves act_unit as it
                    // was.
                    if (MaterialInfo.MUnit == "0") MaterialInfo.act_unit = "g";
                    else if (MaterialInfo.MUnit == "1") MaterialInfo.act_unit = "kg";

                    // With no scale, or with a sampling rate of 0, the bill's tag weights stand in
                    // for the weighed values and gross is tare plus net: net 20 with tare 0.5
                    // gives gross 20.5. Tag_Flag becomes "1". SamplingRate must parse as a number,
                    // or the outer catch ends the fill.
                    if (ScaleCount == 0 || double.Parse(SelectMaterialInBill.SamplingRate) == 0)
                    {
                        MaterialInfo.Net_Weight = InitCommonVars.ConvertWeight(SelectMaterialInBill.BTag_Weight, SelectMaterialInBill.MUnit, ScaleUnit).ToString();
                        MaterialInfo.Tare_Weight = InitCommonVars.ConvertWeight(SelectMaterialInBill.BTare_Weight, SelectMaterialInBill.MUnit, ScaleUnit).ToString();
                        MaterialInfo.Gross_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight) + weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight)).ToString();
                        MaterialInfo.Tag_Flag = "1";
                    }

                    if (ScaleCount != 0)
                    {
                        // When a scale is attached, the bill's converted tare is applied as a
                        // keyboard tare.
                        DoScaleKeyboardTare(InitCommonVars.ConvertWeight(SelectMaterialInBill.BTare_Weight, SelectMaterialInBill.MUnit, ScaleUnit).ToString(), false);
                    }

                    // An empty store area is looked up by material code and batch, unless
                    // g_StoreAreaControl is "0".
                    if (string.IsNullOrEmpty(MaterialInfo.Store_Area) && InitCommonVars.g_StoreAreaControl != "0")
                        this.TextBox7.Text = MaterialInfo.Store_Area = material_inventory_location.Get(MaterialInfo.Material_Code, MaterialInfo.Material_Batch);

                    // A line whose in-weight and tag weight are both zero is switched to counting
                    // (CountFlag "1").
                    if (double.Parse(SelectMaterialInBill.In_Weight) == 0 && double.Parse(SelectMaterialInBill.BTag_Weight) == 0)
                        MaterialInfo.CountFlag = "1";

                    if (SelectMaterialInBill != null)
                    {
                        // Lines flagged "Y" for counting list the net weight first, then the first
                        // comma field of each non-empty ';'-separated patterns entry, each
                        // followed by the display unit. For example, patterns "5,a;10,b;" with kg
                        // adds "5 kg" and "10 kg". The net weight is preselected.
                        if (SelectMaterialInBill.Flag_count == "Y")
                        {
                            MaterialInfo.CountFlag = "1";
                            this.TextBox9.Items.Clear();
                            this.TextBox9.Items.Add((double.Parse(MaterialInfo.Net_Weight)).ToString() + " " + MaterialInfo.act_unit);
                            if (!string.IsNullOrEmpty(SelectMaterialInBill.patterns))
                            {
                                string[] units = SelectMaterialInBill.patterns.Split(new char[] { ';' });
                                List<string> unitList = new List<string>();
                                foreach (string str in units)
                                {
                                    if (str != "")
                                    {
                                        string[] unit = str.Split(new char[] { ',' });
                                        unitList.Add(unit[0] + " " + MaterialInfo.act_unit);
                                        this.TextBox9.Items.Add(unit[0] + " " + MaterialInfo.act_unit);
                                    }
                                }
                            }
                            this.TextBox9.Text = double.Parse(MaterialInfo.Net_Weight).ToString() + " " + MaterialInfo.act_unit;
                        }
                    }
                    // In weighing mode the number of bags to weigh is BagQty × SamplingRate / 100,
                    // truncated toward zero. For example, 40 bags at a rate of 5 give 2, and a
                    // rate of 100 or more means every bag is weighed.
                    if (MaterialInfo.CountFlag == "0")
                    {
                        if (double.Parse(SelectMaterialInBill.SamplingRate) >= 100)
                        {
                            Form_popup.Show("请注意该物料每个包装都需称重", 0.5);
                        }
                        else
                        {
                            int SampleNo = (int)(double.Parse(SelectMaterialInBill.BagQty) * double.Parse(SelectMaterialInBill.SamplingRate) / 100);
                            if (SampleNo > 0)
                                Form_popup.Show(string.Format("请注意该物料需称重{0}个包装", SampleNo), 0.5);
                            else
                            {
                                // When the sample count truncates to 0, the list offers "net,tare"
                                // pairs instead. It starts with the bill's own values and then
                                // adds the raw patterns entries unchanged, including an empty
                                // entry left by a trailing ';'.
                                Form_popup.Show("该物料每个包装无需称重", 0.5);
                                this.TextBox9.Items.Clear();
                                this.TextBox9.Items.Add((double.Parse(MaterialInfo.Net_Weight)).ToString() + "," + double.Parse(MaterialInfo.Tare_Weight).ToString());
                                if (!string.IsNullOrEmpty(SelectMaterialInBill.patterns))
                                {
                                    string[] units = SelectMaterialInBill.patterns.Split(new char[] { ';' });
                                    this.TextBox9.Items.AddRange(units);

                                }
                                this.TextBox9.Text = double.Parse(MaterialInfo.Net_Weight).ToString() + "," + double.Parse(MaterialInfo.Tare_Weight).ToString();
                            }
                        }
                    }

                }
                catch { }


            }
            // Runs whether the picker was cancelled, the fill returned normally, or an exception
            // was swallowed.
            ShowMaterialBillState();

        }

        /// <summary>
        /// Classifies the TextBox1 text with CheckBarcode and runs the matching inbound path. It
        /// returns false when the operator is stopped with a message, and true when the path
        /// finished or left the form ready to be completed by weighing. CheckBarcode runs before
        /// the network check, so it also runs on an offline terminal.
        /// </summary>
        private bool MaterialInStore()
        {
            int RetVal = CheckBarcode(this.TextBox1.Text);

            Form_popup.Show(LANG_ID.FORM_POPUP_GETMATERIAL_CAPTION);
            // Terminals of MFS type LABEL skip the online check; every other type needs the online
            // flag and a successful connection test.
            if (InitCommonVars.g_MfsType != MFS.LABEL && (!InitCommonVars.g_OnOffLineFlag || !NetProcess.Test_Connect()))
            {
                Form_popup.ShowDialog(LANG_ID.FORM_POPUP_STORENETWORK_CAPTION, POPUP_BUTTONS.OK);
                return false;
            }

            // && binds tighter than ||, so result 0 is always rejected, result 3 is rejected
            // outside the 入库 mode, and result 1 is rejected outside both 入库 and 领料.
            if (RetVal == 0 || RetVal == 3 && g_StoreMode != "入库" || RetVal == 1 && g_StoreMode != "入库" && g_StoreMode != "领料")
            {
                Form_popup.ShowDialog(LANG_ID.FORM_POPUP_INVALIDDATA_CAPTION, POPUP_BUTTONS.OK);
                return false;
            }

            // Result 1 needs the manual-input right. It re-enables and blanks every ComboBox
            // directly on the form, then shows the code, name, batch and expiry already held in
            // MaterialInfo.
            if (RetVal == 1)
            {
                if (!CheckStoreMode(STORE_MODE.IN_MANU))
                {
                    Form_popup.ShowDialog("该终端无手工输入入库权限", POPUP_BUTTONS.OK);
                    return false;
                }
                foreach (Control control in this.Controls)
                {
                    if (control is ComboBox)
                    {
                        ((ComboBox)control).Enabled = true;
                        ((ComboBox)control).Text = "";
                    }
                }

                this.TextBox1.Text = MaterialInfo.Material_Code;
                this.TextBox2.Text = MaterialInfo.Material_Name;
                this.TextBox3.Text = MaterialInfo.Material_Batch;
                this.TextBox4.Text = MaterialInfo.Expire;
                // The store area is preset only when exactly one location is configured.
                if (InitCommonVars.g_LocationList != null && InitCommonVars.g_LocationList.Count == 1)
                    this.TextBox7.Text = MaterialInfo.Store_Area = InitCommonVars.g_LocationList[0].ToString();
                TextBox2.Enabled = false;

                // The lock is checked by material code with an empty batch, and only state "1"
                // blocks at this point.
                string LockFlag = lock_info.CheckLockState(MaterialInfo.Material_Code, "");
                if (LockFlag == "1")
                {
                    Form_popup.ShowDialog(LANG_ID.FORM_POPUP_MATERIALLOCKED_INUNABLE, POPUP_BUTTONS.OK);
                    return false;
                }
                Form_popup.ShowClose();
                return true;
            }
            else if (RetVal == 2)
            {
                // Result 2 reads the bag's status for the serial held in MaterialInfo. The checks
                // run in order and each failure returns false with its own message: missing state,
                // position mismatch, a transfer-inbound bag whose warehouse is this terminal's,
                // material or batch lock, and the terminal right for the bag's state.
                MaterialInventoryState mis = material_inventory.GetState_back(MaterialInfo.Material_Serial);

                if (mis == null || mis.MState == "")
                {
                    Form_popup.ShowDialog(LANG_ID.FORM_POPUP_NOMATERIAL_CAPTION, POPUP_BUTTONS.OK);
                    return false;
                }
                else if (!string.IsNullOrEmpty(MaterialInfo.Position_Name) && string.Compare(mis.Position_Name, MaterialInfo.Position_Name, true) != 0)
                {
                    Form_popup.ShowDialog(LANG_ID.FORM_POPUP_MATERIALMISMATCH_CAPTION, POPUP_BUTTONS.OK);
                    return false;
                }
                else if (mis.BInfo5 == "移库入库" && mis.wh == InitCommonVars.g_CurrentTerminal.wh)
                {
                    Form_popup.ShowDialog(LANG_ID.FORM_STORE_TRANS_SAMEWH, POPUP_BUTTONS.OK);
                    return false;
                }

                string LockFlag = lock_info.CheckLockState(mis.Material_Code, mis.Material_Batch);
                if (LockFlag == "1")
                {
                    Form_popup.ShowDialog(LANG_ID.FORM_POPUP_MATERIALLOCKED_INUNABLE, POPUP_BUTTONS.OK);
                    return false;
                }
                else if (LockFlag == "2")
                {
                    Form_popup.ShowDialog(LANG_ID.FORM_POPUP_MATERIALBATCHLOCKED_INUNABLE, POPUP_BUTTONS.OK);
                    return false;
                }

                if (mis.MState == "1" && !CheckStoreMode(STORE_MODE.IN_SCAN))
                {
                    Form_popup.ShowDialog("该终端无扫描入库权限", POPUP_BUTTONS.OK);
                    return false;
                }
                if (mis.MState == "2" && !CheckStoreMode(STORE_MODE.IN_BACK))
                {
                    Form_popup.ShowDialog("该终端无退料权限", POPUP_BUTTONS.OK);
                    return false;
                }
                // While a bill list is loaded, a line must first have been picked through
                // DownloadSemiBill.
                if (InitCommonVars.g_MaterialInBillList != null && SelectMaterialInBill == null)
                {
                    Form_popup.ShowDialog("请先选择入库单,然后再入库", POPUP_BUTTONS.OK);
                    return false;
                }

                Form_popup.ShowClose();
                // MaterialInfo is refreshed from the status record before the container and weight
                // branches read it.
                UpdateCurrentMaterialInfo(mis);
                UpdateAllInput();

                // A container holding more than one bag is stored bag by bag. The store area is
                // chosen once, each pass gets its own weight serial and IO_Flag "0" and is saved,
                // and MaterialInfo is reloaded from mis before the next pass. For example, CBCount
                // "3" makes up to three saves; a failed save stops the loop, and the method still
                // returns true.
                if (mis.IsContainer == "1" && InitCommonVars.IsNumber(mis.CBCount) && double.Parse(mis.CBCount) > 1)
                {

                    string Store_Area = SelectStoreArea();
                    for (int ii = 0; ii < int.Parse(mis.CBCount); ii++)
                    {
                        Form_popup.Show(string.Format("第{0}包正入库中...", ii + 1));

                        if (InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitCommonVars.IsNumber(MaterialInfo.Tare_Weight))
                            MaterialInfo.Net_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();

                        MaterialInfo.Store_Area = Store_Area;
                        MaterialInfo.Weight_Serial = InitCommonVars.GetCurrentSerialNum();
                        MaterialInfo.IO_Flag = "0";
                        UpdateCurrentMaterialInfo();
                        if (!SaveMaterialStore(MaterialInfo, false, true))
                        {
                            break;
                        }
                        UpdateCurrentMaterialInfo(mis);
                    }
                    Form_popup.ShowClose();
                    ClearAllInput();
                    return true;
                }

                // States "0" and "1" store without asking when the serial equals the container
                // code or there is no scale. Serials ending in "fill" (any case), and bags marked
                // as transfer or packing inbound, also skip the prompt. Otherwise, with a scale,
                // the operator must confirm storing without weighing.
                if (mis.MState == "1" || mis.MState == "0")
                {
                    bool retFlag = false;
                    bool retFlag2 = false;
                    // The length guard keeps Substring from throwing on serials shorter than four
                    // characters.
                    if (mis.Material_Serial.Length >= 4)
                    {
                        string tempstr = mis.Material_Serial.Substring(mis.Material_Serial.Length - 4, 4);
                        if (tempstr.ToLower() == "fill")
                            retFlag = true;
                    }
                    if (mis.BInfo5 == "移库入库" || mis.BInfo5 == "包装入库")
                        retFlag2 = true;
                    DialogResult with_11 = DialogResult.Cancel;
                    if (MaterialInfo.Container_Code == MaterialInfo.Material_Serial || ScaleCount == 0)
                        with_11 = DialogResult.Yes;
                    else if (ScaleCount > 0 && !retFlag && !retFlag2)
                    {
                        with_11 = Form_popup.ShowDialog(LANG_ID.FORM_POPUP_NOWEIGHT_INABLE, POPUP_BUTTONS.OKCancel);
                    }

                    if (retFlag || retFlag2)
                        with_11 = DialogResult.Yes;

                    if (with_11 == DialogResult.Yes)
                    {
                        // A bag whose serial differs from its container code needs a container
                        // entered first; cancelling that input returns false.
                        if (MaterialInfo.Material_Serial != MaterialInfo.Container_Code && !InputContainer())
                            return false;
                        MaterialInfo.Store_Area = SelectStoreArea();

                        if (InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitCommonVars.IsNumber(MaterialInfo.Tare_Weight))
                            MaterialInfo.Net_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();

                        // For state "1" bags that are not transfer or packing inbound, the sum
                        // from getW01Sum for BInfo4 is subtracted from net: net 25 minus 5 leaves
                        // 20 to store. A result of 0 or less is not saved. Instead the weights are
                        // zeroed so the bag can be weighed, and the method returns true.
                        if (mis.MState == "1" && !retFlag2)
                        {
                            decimal w01sum = material_inventory.getW01Sum(mis.BInfo4);
                            MaterialInfo.Net_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight) - w01sum).ToString();
                            if (weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight) <= 0)
                            {
                                Form_popup.ShowDialog("理论重量小于等于0，请称量", POPUP_BUTTONS.OK);
                                if (InitCommonVars.g_LocationList != null && InitCommonVars.g_LocationList.Count > 0)
                                    this.TextBox7.Text = MaterialInfo.Store_Area = material_inventory_location.Get(MaterialInfo.Material_Serial);
                                MaterialInfo.Gross_Weight = MaterialInfo.Tare_Weight = MaterialInfo.Net_Weight = "0";
                                return true;
                            }
                        }

                        MaterialInfo.Weight_Serial = InitCommonVars.GetCurrentSerialNum();
                        MaterialInfo.IO_Flag = "0";
                        MaterialInfo.Qty = mis.Qty;
                        UpdateCurrentMaterialInfo();
                        SaveMaterialStore(MaterialInfo, false, false);
                        ClearAllInput();
                    }
                    else
                    {
                        // Declining the prompt leaves the bag on the form with zero weights, ready
                        // to be weighed. When locations exist, its store area is looked up by
                        // serial.
                        if (InitCommonVars.g_LocationList != null && InitCommonVars.g_LocationList.Count > 0)
                            this.TextBox7.Text = MaterialInfo.Store_Area = material_inventory_location.Get(MaterialInfo.Material_Serial);
                        MaterialInfo.Gross_Weight = MaterialInfo.Tare_Weight = MaterialInfo.Net_Weight = "0";
                        return true;
                    }
                }
                else if (mis.MState == "2")
                {
                    // State "2" sets CountFlag to "1", so the operator types the remaining
                    // quantity, which becomes both Qty and Net_Weight with a tare of 0. A cancel
                    // or a non-numeric entry saves nothing, but the inputs are still cleared and
                    // true is returned.
                    MaterialInfo.CountFlag = "1";
                    if (MaterialInfo.CountFlag == "1")
                    {
                        if (Form_input.ShowDialog("请输入剩余数量", true, POPUP_BUTTONS.NO) == DialogResult.Yes)
                        {
                            if (InitCommonVars.IsNumber(Form_input.ReturnString))
                            {
                                if (MaterialInfo.Material_Serial != MaterialInfo.Container_Code && !InputContainer())
                                    return false;
                                MaterialInfo.Store_Area = SelectStoreArea();
                                MaterialInfo.Weight_Serial = InitCommonVars.GetCurrentSerialNum();
                                MaterialInfo.IO_Flag = "0";
                                MaterialInfo.Qty = Form_input.ReturnString;
                                MaterialInfo.Net_Weight = MaterialInfo.Qty;
                                MaterialInfo.Tare_Weight = "0";
                                UpdateCurrentMaterialInfo();
                                SaveMaterialStore(MaterialInfo, false, false);
                            }
                        }
                        ClearAllInput();
                        return true;
                    }
                    if (ScaleCount == 0 && double.Parse(MaterialInfo.Net_Weight) > 0)
                    {
                        if (Form_popup.ShowDialog(string.Format("无秤体,是否以剩余重量({0})直接入库?", MaterialInfo.Net_Weight), POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                        {
                            if (MaterialInfo.Material_Serial != MaterialInfo.Container_Code && !InputContainer())
                                return false;
                            MaterialInfo.Store_Area = SelectStoreArea();

                            if (InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitCommonVars.IsNumber(MaterialInfo.Tare_Weight))
                                MaterialInfo.Net_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();

                            MaterialInfo.Weight_Serial = InitCommonVars.GetCurrentSerialNum();
                            MaterialInfo.IO_Flag = "0";
                            MaterialInfo.Qty = mis.Qty;
                            UpdateCurrentMaterialInfo();

                            SaveMaterialStore(MaterialInfo, false, false);
                            ClearAllInput();
                            return true;
                        }
                    }
                    MaterialInfo.Gross_Weight = MaterialInfo.Tare_Weight = MaterialInfo.Net_Weight = "0";
                }

                return true;
            }
            else if (RetVal == 3)
            {
                // Result 3 looks the stock record up by the raw TextBox1 text. That text is kept
                // in Remark before TextBox1 is overwritten with the material code, and it is used
                // later to invalidate the earlier weight record.
                MaterialInventoryState mis = material_inventory.Get(TextBox1.Text);

                if (mis != null)
                {
                    MaterialInfo.Material_Serial = mis.Material_Serial;
                    MaterialInfo.Remark = TextBox1.Text;
                    this.TextBox1.Text = MaterialInfo.Material_Code = mis.Material_Code;
                    this.TextBox2.Text = MaterialInfo.Material_Name = mis.Material_Name;
                    this.TextBox3.Text = MaterialInfo.Material_Batch = mis.Material_Batch;
                    this.TextBox4.Text = MaterialInfo.Expire = mis.Expire;
                    this.TextBox5.Text = MaterialInfo.Supplier_Code = mis.Supplier_Code;
                    this.TextBox6.Text = MaterialInfo.Supplier_Name = mis.Supplier_Name;

                    // Position and box weight come from the first entry in the global material
                    // list with the same code; without a match they keep their previous values.
                    foreach (MaterialInfo mb in InitCommonVars.g_MaterialList)
                    {
                        if (mb.Material_Code == MaterialInfo.Material_Code)
                        {
                            MaterialInfo.Position_Name = mb.Position_Name;
                            MaterialInfo.Box_Weight = mb.Box_Weight;
                            break;
                        }
                    }

                    Form_popup.ShowClose();
                }
                else
                {
                    Form_popup.ShowDialog(LANG_ID.FORM_POPUP_NOWEIGHTDATA_CAPTION, POPUP_BUTTONS.OK);
                    return false;
                }

                // Gross is rebuilt as the stored tare plus the balance, so tare 0.5 and balance 3
                // give 3.5, while net takes the balance itself.
                MaterialInfo.Gross_Weight = (weight_info_m.ChangeDataToD(mis.Tare_Weight) + weight_info_m.ChangeDataToD(mis.Bal_Weight)).ToString();
                MaterialInfo.Tare_Weight = mis.Tare_Weight;
                MaterialInfo.Net_Weight = mis.Bal_Weight;
                MaterialInfo.MUnit = mis.MUnit;
                if (MaterialInfo.MUnit == "0") MaterialInfo.act_unit = "g";
                else if (MaterialInfo.MUnit == "1") MaterialInfo.act_unit = "kg";

                // The record is saved only after the weight has been entered and the return
                // confirmed. After a successful save, the earlier record named by bill is passed
                // to weight_info.Invalid.
                if (KeyboardInputWeight())
                {
                    if (Form_popup.ShowDialog(LANG_ID.FORM_POPUP_RETURNMATERIAL_CAPTION, POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                    {
                        string bill = MaterialInfo.Remark;
                        Form_popup.Show(LANG_ID.FORM_POPUP_PRINTLABEL_CAPTION);
                        MaterialInfo.Weight_Serial = InitCommonVars.GetCurrentSerialNum();
                        MaterialInfo.IO_Flag = "0";
                        UpdateCurrentMaterialInfo();
                        if (SaveMaterialStore(MaterialInfo, true, false))
                        {
                            weight_info.Invalid(bill, "2", 0);
                        }
                        Form_popup.ShowClose();
                    }
                }
                ClearAllInput();
                return true;
            }
            else
            {
                Form_popup.ShowClose();
                return false;
            }
        }

        /// <summary>
        /// Accepts only the CheckBarcode result 2, requires the network whatever the MFS type, and
        /// rejects bags in state "0". Instead of saving, it appends the bag's status to
        /// g_FeedMaterial. Every bag in that list must share the first bag's material code and
        /// batch, and each serial may appear only once.
        /// </summary>
        private bool MaterialInStore2()
        {
            int RetVal = CheckBarcode(this.TextBox1.Text);

            Form_popup.Show(LANG_ID.FORM_POPUP_GETMATERIAL_CAPTION);

            if (!InitCommonVars.g_OnOffLineFlag || !NetProcess.Test_Connect())
            {
                Form_popup.ShowDialog(LANG_ID.FORM_POPUP_STORENETWORK_CAPTION, POPUP_BUTTONS.OK);
                return false;
            }

            if (RetVal == 0 || RetVal == 3 && g_StoreMode != "入库" || RetVal == 1 && g_StoreMode != "入库" && g_StoreMode != "领料")
            {
                Form_popup.ShowDialog(LANG_ID.FORM_POPUP_INVALIDDATA_CAPTION, POPUP_BUTTONS.OK);
                return false;
            }

            if (RetVal == 2)
            {
                // Reads the status with GetState, while MaterialInStore uses GetState_back.
                MaterialInventoryState mis = material_inventory.GetState(MaterialInfo.Material_Serial);

                if (mis == null || mis.MState == "")
                {
                    Form_popup.ShowDialog(LANG_ID.FORM_POPUP_NOMATERIAL_CAPTION, POPUP_BUTTONS.OK);
                    return false;
                }
                else if (!string.IsNullOrEmpty(MaterialInfo.Position_Name) && string.Compare(mis.Position_Name, MaterialInfo.Position_Name, true) != 0)
                {
                    Form_popup.ShowDialog(LANG_ID.FORM_POPUP_MATERIALMISMATCH_CAPTION, POPUP_BUTTONS.OK);
                    return false;
                }
                else if (mis.MState == "0")
                {
                    Form_popup.ShowDialog(LANG_ID.FORM_POPUP_NOOUTSTORE_INUNABLE, POPUP_BUTTONS.OK);
                    return false;
                }

                string LockFlag = lock_info.CheckLockState(mis.Material_Code, mis.Material_Batch);
                if (LockFlag == "1")
                {
                    Form_popup.ShowDialog(LANG_ID.FORM_POPUP_MATERIALLOCKED_INUNABLE, POPUP_BUTTONS.OK);
                    return false;
                }
                else if (LockFlag == "2")
                {
                    Form_popup.ShowDialog(LANG_ID.FORM_POPUP_MATERIALBATCHLOCKED_INUNABLE, POPUP_BUTTONS.OK);
                    return false;
                }

                // g_FeedMaterial must not be null; its first entry sets the code and batch that
                // every later bag has to match.
                if (InitCommonVars.g_FeedMaterial.Count > 0)
                {
                    if (InitCommonVars.g_FeedMaterial[0].Material_Code != mis.Material_Code)
                    {
                        Form_popup.ShowDialog("上料物料型号不一致", POPUP_BUTTONS.OK);
                        return false;
                    }
                    if (InitCommonVars.g_FeedMaterial[0].Material_Batch != mis.Material_Batch)
                    {
                        Form_popup.ShowDialog("上料物料批号不一致", POPUP_BUTTONS.OK);
                        return false;
                    }
                    foreach (MaterialInventoryState mis1 in InitCommonVars.g_FeedMaterial)
                    {
                        if (mis1.Material_Serial == mis.Material_Serial)
                        {
                            Form_popup.ShowDialog("该袋物料已存在", POPUP_BUTTONS.OK);
                            return false;
                        }
                    }
                }

                Form_popup.ShowClose();

                // The bag is added only after every check has passed, and it is then shown on the
                // form.
                InitCommonVars.g_FeedMaterial.Add(mis);
                UpdateCurrentMaterialInfo(mis);
                UpdateAllInput();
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
