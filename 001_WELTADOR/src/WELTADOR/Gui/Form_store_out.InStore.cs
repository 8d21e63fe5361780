/*
 * Validates a scanned or typed code and moves the matching material into stock, or, in
 * MaterialInStore2, onto a shared feed list. Both methods classify the input with CheckBarcode and
 * show a progress popup. Each stops with a dialog and returns false at the first failed check:
 * network, store mode, lookup, lock state or terminal permission. The surviving branch fills the
 * form and MaterialInfo, recomputes weights, stamps a new weight serial and IO_Flag "0", and calls
 * UpdateCurrentMaterialInfo before SaveMaterialStore. Packages, quantities, returns and unweighed
 * items each take their own save path.
 */
using System.Windows.Forms;
using DataAccess;
using WELTADOR.Gui;


namespace WELTADOR.Gui
{
    public partial class Form_store_out : GuiBaseForm
    {
        /// <summary>
        /// Returns true when the input was accepted, even if the user later declined to save. It
        /// returns false when a check rejected it or the scan type is not one of 1, 2 or 3.
        /// </summary>
        bool MaterialInStore()
        {
            // The scan type chooses the branch below: 0 is rejected outright, and 1, 2 and 3 each
            // have their own handling.
            int l_Scan_Type = CheckBarcode(TextBox1.Text);
            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_GETMATERIAL_CAPTION);
            //这里判断一下网络状态即可
            if ((InitGlobalVars.InitCommonVars.g_MfsType != InitGlobalVars.MFS.LABEL) && (!InitGlobalVars.InitCommonVars.g_OnOffLineFlag || !InitGlobalVars.NetProcess.Test_Connect()))
            {
                // The network check is skipped when g_MfsType is LABEL. Otherwise the offline flag
                // or a failed connection test stops the operation here, before any lookup is made.
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_STORENETWORK_CAPTION, POPUP_BUTTONS.OK, null);
                return false;
            }
            // Type 3 is accepted only in "入库" mode, type 1 only in "入库" or "领料" mode, and type 0
            // never.
            if ((l_Scan_Type == 3 && g_StoreMode != "入库") || l_Scan_Type == 0 || (l_Scan_Type == 1 && (g_StoreMode != "入库" && g_StoreMode != "领料")))
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_INVALIDDATA_CAPTION, POPUP_BUTTONS.OK, null);
                return false;
            }
            if (l_Scan_Type == 1)
            {
                // Type 1 takes its values from MaterialInfo rather than from an inventory record,
                // so it needs the IN_MANU store mode on this terminal.
                if (!CheckStoreMode(InitGlobalVars.STORE_MODE.IN_MANU))
                {
                    Form_popup.ShowDialog("该终端无手工输入入库权限", POPUP_BUTTONS.OK);
                    return false;
                }
                // Only direct children of the form are walked, so a ComboBox nested inside a panel
                // or group box keeps its state.
                foreach (Control l_Control in this.Controls)
                {
                    if (l_Control is System.Windows.Forms.ComboBox)
                    {
                        ((System.Windows.Forms.ComboBox)l_Control).Enabled = true;
                        ((System.Windows.Forms.ComboBox)l_Control).Text = "";
                    }
                }
                this.TextBox1.Text = MaterialInfo.Material_Code;
                this.TextBox2.Text = MaterialInfo.Material_Name;
                this.TextBox3.Text = MaterialInfo.Material_Batch;
                this.TextBox4.Text = MaterialInfo.Expire;
                // A store area is pre-filled only when exactly one location is configured. With
                // none or several, TextBox7 is left for the operator.
                if (InitGlobalVars.InitCommonVars.g_LocationList != null && InitGlobalVars.InitCommonVars.g_LocationList.Count == 1)
                {
                    string l_TmpStr = this.TextBox7.Text = MaterialInfo.Store_Area = InitGlobalVars.InitCommonVars.g_LocationList[0].ToString();
                }
                this.TextBox2.Enabled = false;
                // The lock check passes an empty batch, so only the material-level lock value "1"
                // is tested here. The batch-lock value "2" is not handled on this path.
                string l_LockState = lock_info.CheckLockState(MaterialInfo.Material_Code, "");
                if (l_LockState == "1")
                {
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALLOCKED_INUNABLE, POPUP_BUTTONS.OK, null);
                    return false;
                }
                Form_popup.ShowClose();
                return true;
            }
            else if (l_Scan_Type == 2)
            {
                // The inventory state is looked up by serial with GetState_back. A null result or
                // an empty MState means no usable record exists.
                MaterialInventoryState l_MaterialPositonInfo = material_inventory.GetState_back(MaterialInfo.Material_Serial);
                if (l_MaterialPositonInfo == null || l_MaterialPositonInfo.MState == "")
                {
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_NOMATERIAL_CAPTION, POPUP_BUTTONS.OK, null);
                    return false;
                }
                // The position check runs only when MaterialInfo already carries a position name.
                // The comparison ignores case, so "a1" matches "A1".
                if (!string.IsNullOrEmpty(MaterialInfo.Position_Name) && string.Compare(l_MaterialPositonInfo.Position_Name, MaterialInfo.Position_Name, true) != 0)
                {
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALMISMATCH_CAPTION, POPUP_BUTTONS.OK, null);
                    return false;
                }
                // Lock value "1" blocks the whole material and "2" blocks this batch. Any other
                // value lets the scan continue.
                string l_LockState = lock_info.CheckLockState(l_MaterialPositonInfo.Material_Code, l_MaterialPositonInfo.Material_Batch);
                if (l_LockState == "1")
                {
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALLOCKED_INUNABLE, POPUP_BUTTONS.OK, null);
                    return false;
                }
                else if (l_LockState == "2")
                {
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALBATCHLOCKED_INUNABLE, POPUP_BUTTONS.OK, null);
                    return false;
                }
                // The permission needed depends on the record's state: MState "1" needs IN_SCAN
                // and "2" needs IN_BACK. Because these are else-if branches, the in-bill check
                // below runs only when neither permission test failed. It then requires a selected
                // bill whenever a bill list is loaded.
                if (l_MaterialPositonInfo.MState == "1" && !CheckStoreMode(InitGlobalVars.STORE_MODE.IN_SCAN))
                {
                    Form_popup.ShowDialog("该终端无扫描入库权限", POPUP_BUTTONS.OK);
                    return false;
                }
                else if (l_MaterialPositonInfo.MState == "2" && !CheckStoreMode(InitGlobalVars.STORE_MODE.IN_BACK))
                {
                    Form_popup.ShowDialog("该终端无退料权限", POPUP_BUTTONS.OK);
                    return false;
                }
                else if (InitGlobalVars.InitCommonVars.g_MaterialInBillList != null && SelectMaterialInBill == null)
                {
                    Form_popup.ShowDialog("请先选择入库单,然后再入库", POPUP_BUTTONS.OK);
                    return false;
                }
                Form_popup.ShowClose();
                // The form is refreshed from the inventory record before any branch edits
                // MaterialInfo, so every save path starts from the stored values.
                UpdateCurrentMaterialInfo(l_MaterialPositonInfo);
                UpdateAllInput();
                // A container whose CBCount is numeric and greater than 1 is stored one package at
                // a time, and the method returns before the quantity branches are reached.
                if (l_MaterialPositonInfo.IsContainer == "1" && InitGlobalVars.InitCommonVars.IsNumber(l_MaterialPositonInfo.CBCount) && double.Parse(l_MaterialPositonInfo.CBCount) > 1)
                {
                    // The store area is chosen once and reused for every package in the loop.
                    string l_StorageArea = this.SelectStoreArea();
                    // For example, CBCount "3" runs three iterations, and the popup shows packages
                    // 1, 2 and 3 in turn.
                    for (int i = 0; i < int.Parse(l_MaterialPositonInfo.CBCount); ++i)
                    {
                        Form_popup.Show(string.Format("第{0}包正入库中...", i + 1));
                        // The net weight is recomputed only when both gross and tare are numeric.
                        // For example, gross "12.5" and tare "0.5" give "12".
                        if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Tare_Weight))
                            MaterialInfo.Net_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                        MaterialInfo.Store_Area = l_StorageArea;
                        MaterialInfo.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                        MaterialInfo.IO_Flag = "0";
                        UpdateCurrentMaterialInfo();
                        // The third argument is true only on this per-package path. A failed save
                        // stops the loop, so the packages after it are not stored.
                        if (!SaveMaterialStore(MaterialInfo, false, true))
                        {
                            break;
                        }
                        // MaterialInfo is reset from the inventory record after each save, so the
                        // next package starts from the stored values rather than from the saved
                        // copy.
                        UpdateCurrentMaterialInfo(l_MaterialPositonInfo);
                    }
                    Form_popup.ShowClose();
                    ClearAllInput();
                    return true;
                }
                // A numeric quantity greater than 1 is stored in one save with that quantity, and
                // no scale reading is asked for.
                if (InitGlobalVars.InitCommonVars.IsNumber(l_MaterialPositonInfo.Qty) && double.Parse(l_MaterialPositonInfo.Qty) > 1) //有数量且数量大于1,直接入库
                {
                    // When the serial differs from the container code, InputContainer must succeed
                    // first. If it does not, the method returns false with this popup still shown.
                    Form_popup.Show(string.Format("该物料有{0}个包装,直接入库", double.Parse(l_MaterialPositonInfo.Qty)));
                    //确定CT数量
                    if (MaterialInfo.Material_Serial != MaterialInfo.Container_Code && !InputContainer())
                        return false;

                    MaterialInfo.Store_Area = this.SelectStoreArea();
                    if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Tare_Weight))
                        MaterialInfo.Net_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                    MaterialInfo.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                    MaterialInfo.IO_Flag = "0";
                    MaterialInfo.Qty = l_MaterialPositonInfo.Qty;
                    UpdateCurrentMaterialInfo();
                    // The result of SaveMaterialStore is not checked here, so this branch falls
                    // through to return true even if the save fails.
                    SaveMaterialStore(MaterialInfo, false, false);
                    ClearAllInput();
                    Form_popup.ShowClose();
                }
                else
                {
                    // States "1" and "0" are stored without weighing when the serial is its own
                    // container or no scale is connected. Otherwise the operator is asked whether
                    // to store without a weight.
                    if (l_MaterialPositonInfo.MState == "1" || l_MaterialPositonInfo.MState == "0")
                    {
                        DialogResult l_Ret = DialogResult.Cancel;
                        // l_Ret starts as Cancel, so a negative ScaleCount with differing codes
                        // skips both assignments and takes the else branch.
                        if (MaterialInfo.Container_Code == MaterialInfo.Material_Serial || ScaleCount == 0)
                            l_Ret = DialogResult.Yes;
                        else if (ScaleCount > 0)
                        {
                            l_Ret = Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_NOWEIGHT_INABLE, POPUP_BUTTONS.OKCancel, null);
                        }

                        // Only Yes stores immediately. Any other answer leaves the item on the
                        // form for weighing.
                        if (l_Ret == DialogResult.Yes)//入库的时候，如果没有称重则清空称重的值
                        {
                            //确定CT数量
                            if (MaterialInfo.Material_Serial != MaterialInfo.Container_Code && !InputContainer())
                                return false;

                            MaterialInfo.Store_Area = this.SelectStoreArea();
                            if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Tare_Weight))
                                MaterialInfo.Net_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                            MaterialInfo.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                            MaterialInfo.IO_Flag = "0";
                            MaterialInfo.Qty = l_MaterialPositonInfo.Qty;
                            UpdateCurrentMaterialInfo();
                            SaveMaterialStore(MaterialInfo, false, false);
                            ClearAllInput();
                        }
                        else
                        {
                            // When declined, the store area is looked up from the serial's saved
                            // location, provided any locations are configured. The weights are
                            // then zeroed so that the weighing that follows starts clean.
                            if (InitGlobalVars.InitCommonVars.g_LocationList != null && InitGlobalVars.InitCommonVars.g_LocationList.Count > 0)
                                this.TextBox7.Text = MaterialInfo.Store_Area = material_inventory_location.Get(MaterialInfo.Material_Serial);
                            MaterialInfo.Gross_Weight = MaterialInfo.Tare_Weight = MaterialInfo.Net_Weight = "0";
                        }
                    }
                    else if (l_MaterialPositonInfo.MState == "2") //退库物料径称重入库
                    {
                        //有包装数量不能称
                        if (MaterialInfo.CountFlag == "1")
                        {
                            // For returned items counted by quantity, the entered text becomes
                            // Qty. A non-numeric entry or a cancelled dialog skips the save, but
                            // the form is still cleared and the method returns true.
                            if (Form_input.ShowDialog("请输入剩余数量", true, POPUP_BUTTONS.NO) == DialogResult.Yes)
                            {
                                if (InitGlobalVars.InitCommonVars.IsNumber(Form_input.ReturnString))
                                {
                                    if (MaterialInfo.Material_Serial != MaterialInfo.Container_Code && !InputContainer())
                                        return false;

                                    MaterialInfo.Store_Area = this.SelectStoreArea();
                                    MaterialInfo.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                                    MaterialInfo.IO_Flag = "0";
                                    MaterialInfo.Qty = Form_input.ReturnString;
                                    UpdateCurrentMaterialInfo();
                                    SaveMaterialStore(MaterialInfo, false, false);
                                }
                            }
                            ClearAllInput();
                            return true;
                        }
                        else
                        {
                            // A returned item weighed by weight can be stored with its remaining
                            // net weight only when no scale is connected and that weight is
                            // positive. Otherwise the weights are zeroed and the method returns
                            // true with the item on the form for weighing.
                            if (ScaleCount == 0 && double.Parse(MaterialInfo.Net_Weight) > 0)
                            {
                                if (Form_popup.ShowDialog(string.Format("无秤体,是否以剩余重量({0})直接入库?", MaterialInfo.Net_Weight), POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                                {
                                    //确定CT数量
                                    if (MaterialInfo.Material_Serial != MaterialInfo.Container_Code && !InputContainer())
                                        return false;

                                    MaterialInfo.Store_Area = this.SelectStoreArea();
                                    if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Tare_Weight))
                                        MaterialInfo.Net_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                                    MaterialInfo.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                                    MaterialInfo.IO_Flag = "0";
                                    MaterialInfo.Qty = l_MaterialPositonInfo.Qty;
                                    UpdateCurrentMaterialInfo();
                                    SaveMaterialStore(MaterialInfo, false, false);
                                    ClearAllInput();
                                    return true;
                                }
                            }
                            MaterialInfo.Gross_Weight = MaterialInfo.Tare_Weight = MaterialInfo.Net_Weight = "0";
                        }
                    }
                }
                return true;
            }
            else if (l_Scan_Type == 3)
            {
                // Type 3 looks up the record by the raw input text. That text is kept in Remark
                // before TextBox1 is overwritten with the material code.
                MaterialInventoryState l_WeightInfo = material_inventory.Get(this.TextBox1.Text);
                if (l_WeightInfo != null)
                {
                    this.MaterialInfo.Material_Serial = l_WeightInfo.Material_Serial;
                    this.MaterialInfo.Remark = this.TextBox1.Text;
                    this.TextBox1.Text = MaterialInfo.Material_Code = l_WeightInfo.Material_Code;
                    this.TextBox2.Text = MaterialInfo.Material_Name = l_WeightInfo.Material_Name;
                    this.TextBox3.Text = MaterialInfo.Material_Batch = l_WeightInfo.Material_Batch;
                    this.TextBox4.Text = MaterialInfo.Expire = l_WeightInfo.Expire;
                    this.TextBox5.Text = MaterialInfo.Supplier_Code = l_WeightInfo.Supplier_Code;
                    this.TextBox6.Text = MaterialInfo.Supplier_Name = l_WeightInfo.Supplier_Name;
                    // Position and box weight come from the first g_MaterialList entry with the
                    // same material code. If none matches, the values already in MaterialInfo
                    // stay.
                    foreach (MaterialInfo l_MaterialInfo in InitGlobalVars.InitCommonVars.g_MaterialList)
                    {
                        if (l_MaterialInfo.Material_Code == MaterialInfo.Material_Code)
                        {
                            MaterialInfo.Position_Name = l_MaterialInfo.Position_Name;
                            MaterialInfo.Box_Weight = l_MaterialInfo.Box_Weight;
                            break;
                        }
                    }
                    Form_popup.ShowClose();
                }
                else
                {
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_NOWEIGHTDATA_CAPTION, POPUP_BUTTONS.OK, null);
                    return false;
                }
                // The gross weight is rebuilt as tare plus balance, and the balance becomes the
                // net weight. For example, tare 1.2 and balance 3.3 give gross 4.5 and net 3.3.
                MaterialInfo.Gross_Weight = (weight_info_m.ChangeDataToD(l_WeightInfo.Tare_Weight) + weight_info_m.ChangeDataToD(l_WeightInfo.Bal_Weight)).ToString();
                MaterialInfo.Tare_Weight = l_WeightInfo.Tare_Weight;
                MaterialInfo.Net_Weight = l_WeightInfo.Bal_Weight;
                MaterialInfo.MUnit = l_WeightInfo.MUnit;
                // The save happens only if KeyboardInputWeight returns true and the operator then
                // answers Yes. Every other outcome just clears the form and returns true.
                if (KeyboardInputWeight())
                {
                    if (Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_RETURNMATERIAL_CAPTION, POPUP_BUTTONS.OKCancel, null) == DialogResult.Yes)
                    {
                        // The original scanned text is read from Remark before the save, because
                        // it is the key later passed to weight_info.Invalid.
                        string l_Code = MaterialInfo.Remark;
                        Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTLABEL_CAPTION);
                        MaterialInfo.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                        MaterialInfo.IO_Flag = "0";
                        UpdateCurrentMaterialInfo();
                        // This is the only save in the method whose second argument is true. The
                        // weight record is marked with "2" only when this save succeeds.
                        if (SaveMaterialStore(MaterialInfo, true, false))
                        {
                            weight_info.Invalid(l_Code, "2", 0);
                        }
                        Form_popup.ShowClose();
                    }
                }
                ClearAllInput();
                return true;
            }
            else
            {
                // Any scan type other than 0 to 3 ends here with the popup closed and false
                // returned.
                Form_popup.ShowClose();
                return false;
            }
        }

        /// <summary>
        /// Adds one scanned item to the shared g_FeedMaterial list after it passes network, mode,
        /// state, lock and consistency checks. Unlike MaterialInStore, it checks the network
        /// whatever g_MfsType is, and it accepts only scan type 2. Types 1 and 3 that pass the mode
        /// check fall into the final else and return false.
        /// </summary>
        bool MaterialInStore2()
        {
            int l_Scan_Type = CheckBarcode(TextBox1.Text);
            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_GETMATERIAL_CAPTION);
            //这里判断一下网络状态即可
            if (!InitGlobalVars.InitCommonVars.g_OnOffLineFlag || !InitGlobalVars.NetProcess.Test_Connect())
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_STORENETWORK_CAPTION, POPUP_BUTTONS.OK, null);
                return false;
            }
            // The mode rules match those in MaterialInStore, but only type 2 goes on to a lookup.
            if ((l_Scan_Type == 3 && g_StoreMode != "入库") || l_Scan_Type == 0 || (l_Scan_Type == 1 && (g_StoreMode != "入库" && g_StoreMode != "领料")))
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_INVALIDDATA_CAPTION, POPUP_BUTTONS.OK, null);
                return false;
            }
            else if (l_Scan_Type == 2)
            {
                // This path uses GetState, not the GetState_back call used in MaterialInStore.
                MaterialInventoryState l_MaterialPositonInfo = material_inventory.GetState(MaterialInfo.Material_Serial);
                if ((l_MaterialPositonInfo == null) || l_MaterialPositonInfo.MState == "")
                {
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_NOMATERIAL_CAPTION, POPUP_BUTTONS.OK, null);
                    return false;
                }
                else if (!string.IsNullOrEmpty(MaterialInfo.Position_Name) && string.Compare(l_MaterialPositonInfo.Position_Name, MaterialInfo.Position_Name, true) != 0)
                {
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALMISMATCH_CAPTION, POPUP_BUTTONS.OK, null);
                    return false;
                }
                else if (l_MaterialPositonInfo.MState == "0")
                {
                    // A record in state "0" is rejected here, whereas MaterialInStore accepts
                    // state "0".
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_NOOUTSTORE_INUNABLE, POPUP_BUTTONS.OK, null);
                    return false;
                }
                else
                {
                    string l_LockState = lock_info.CheckLockState(l_MaterialPositonInfo.Material_Code, l_MaterialPositonInfo.Material_Batch);
                    if (l_LockState == "1")
                    {
                        Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALLOCKED_INUNABLE, POPUP_BUTTONS.OK, null);
                        return false;
                    }
                    else if (l_LockState == "2")
                    {
                        Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALBATCHLOCKED_INUNABLE, POPUP_BUTTONS.OK, null);
                        return false;
                    }
                    else
                    {
                        // The first list entry sets the material code and batch that every later
                        // item must match. For example, after adding a bag of batch B1, a bag of
                        // batch B2 is refused. A serial already in the list is refused as a
                        // duplicate.
                        if (InitGlobalVars.InitCommonVars.g_FeedMaterial.Count > 0)
                        {
                            if (InitGlobalVars.InitCommonVars.g_FeedMaterial[0].Material_Code != l_MaterialPositonInfo.Material_Code)
                            {

                                Form_popup.ShowDialog("上料物料型号不一致", POPUP_BUTTONS.OK);
                                return false;

                            }
                            if (InitGlobalVars.InitCommonVars.g_FeedMaterial[0].Material_Batch != l_MaterialPositonInfo.Material_Batch)
                            {

                                Form_popup.ShowDialog("上料物料批号不一致", POPUP_BUTTONS.OK);
                                return false;

                            }
                            foreach (MaterialInventoryState l_info in InitGlobalVars.InitCommonVars.g_FeedMaterial)
                            {
                                if (l_info.Material_Serial == l_MaterialPositonInfo.Material_Serial)
                                {
                                    Form_popup.ShowDialog("该袋物料已存在", POPUP_BUTTONS.OK);
                                    return false;
                                }
                            }
                        }
                        Form_popup.ShowClose();
                        // The item is appended to the global list before the form is refreshed, so
                        // the list grows across calls until other code clears it.
                        InitGlobalVars.InitCommonVars.g_FeedMaterial.Add(l_MaterialPositonInfo);
                        UpdateCurrentMaterialInfo(l_MaterialPositonInfo);
                        UpdateAllInput();
                        return true;
                    }
                }


            }
            else
            {
                Form_popup.ShowClose();
                return false;
            }


        }
    }
}
