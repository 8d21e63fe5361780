/*
 * Handles a barcode scanned for stock-out on the store form and decides whether the item can leave
 * the warehouse and how its weight records are written. MaterialOutStore classifies the code with
 * CheckBarcode, requires an online connection, and only continues for inside (material label)
 * codes. It then looks up the item's inventory state and checks it against the form, the
 * terminal's warehouse and permissions, and the selected out-bill (SelectMaterialOutBill). Finally
 * it either saves out-records through SaveMaterialStore, or zeroes the weights and returns true so
 * the item is weighed on the scale first.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing.Imaging;
using DataAccess;
using System.Drawing.Printing;
using InitGlobalVars;

namespace WELTADOR.Gui
{
    public partial class Form_store : GuiBaseForm
    {
        /// <summary>
        /// Returns true when the scan was accepted: either records were saved or the weights were
        /// zeroed for weighing. Returns false on any rejection or cancel. It reads and mutates the
        /// shared MaterialInfo, and several paths clear the form inputs before returning.
        /// </summary>
        private bool MaterialOutStore()
        {
            int return_int;

            // The code type is taken before the connection check, but it is only acted on
            // afterwards.
            return_int = CheckBarcode(this.TextBox1.Text);

            Form_popup.Show(LANG_ID.FORM_POPUP_GETMATERIAL_CAPTION); // 获取物料信息

            // Stock-out needs the server, so the call fails if the app is flagged offline or the
            // connection test fails, whatever the code type.
            if (!InitCommonVars.g_OnOffLineFlag || !NetProcess.Test_Connect())
            {
                Form_popup.ShowDialog(LANG_ID.FORM_POPUP_STORENETWORK_CAPTION, POPUP_BUTTONS.OK, null);
                return false;
            }

            // Outside codes are accepted only in "入库" mode, and carton codes only in "入库" or "领料"
            // mode. Even when accepted, they do not match the INSIDE branch and end in the final
            // else, which returns false.
            if (return_int == (int)GlobalVars.BILL_TYPE.NO_EFFECT || (return_int == (int)GlobalVars.BILL_TYPE.OUTSIDE && g_StoreMode != "入库")
                || (return_int == (int)GlobalVars.BILL_TYPE.CARTON && g_StoreMode != "入库" && g_StoreMode != "领料"))  //无效码  外部码
            {
                Form_popup.ShowDialog(LANG_ID.FORM_POPUP_INVALIDDATA_CAPTION, POPUP_BUTTONS.OK, null);
                return false;
            }
            else if (return_int == (int)GlobalVars.BILL_TYPE.INSIDE)//标准码(物料标签)
            {
                // The state lookup is passed the selected bill, which may be null when scanning
                // without a bill.
                MaterialInventoryState temp_state = material_inventory.GetState(this.MaterialInfo.Material_Serial, SelectMaterialOutBill);
                // A missing state, an empty MState or an MState of "1" is all treated as no
                // material available.
                if (temp_state == null || temp_state.MState == "" || temp_state.MState == "1")
                {
                    Form_popup.ShowDialog(LANG_ID.FORM_POPUP_NOMATERIAL_CAPTION, POPUP_BUTTONS.OK, null);
                    return false;
                }
                else if (!String.IsNullOrEmpty(this.MaterialInfo.Position_Name) && String.Compare(temp_state.Position_Name, this.MaterialInfo.Position_Name, true) != 0)
                {
                    Form_popup.ShowDialog(LANG_ID.FORM_POPUP_MATERIALMISMATCH_CAPTION, POPUP_BUTTONS.OK);
                    return false;
                }

                // The item's warehouse must equal the current terminal's warehouse.
                if (temp_state.wh != InitCommonVars.g_CurrentTerminal.wh)
                {
                    Form_popup.ShowDialog("非当前仓库物料", POPUP_BUTTONS.OK);
                    return false;
                }

                // Scanning without a selected bill needs the OUT_SCAN store mode on this terminal.
                if (SelectMaterialOutBill == null && !CheckStoreMode(STORE_MODE.OUT_SCAN))
                {
                    Form_popup.ShowDialog("该终端无扫描出库权限", POPUP_BUTTONS.OK);
                    return false;
                }

                // Out-store type "0" requires a bill and enforces it. Type "1" only demands the
                // admin grade. Any other value skips both checks.
                if (InitCommonVars.g_OutStoreType == "0")
                {
                    {
                        if (SelectMaterialOutBill == null)
                        {
                            Form_popup.ShowDialog("请先选择出库单,然后再出库", POPUP_BUTTONS.OK);
                            return false;
                        }
                        // The material code must equal the bill's code, ignoring case.
                        if (String.Compare(temp_state.Material_Code, SelectMaterialOutBill.Material_Code, true) != 0)
                        {
                            Form_popup.ShowDialog("出库物料不符,请检查...", POPUP_BUTTONS.OK);
                            return false;
                        }

                        // With MustFEFO "1", a bill that names batches accepts any batch contained
                        // in that string. For example, bill batch "A01,A02" and scanned batch
                        // "A02" gives IndexOf 4, so it passes. Without named batches, the scanned
                        // batch or serial must equal FefoBatch exactly.
                        if (SelectMaterialOutBill.MustFEFO == "1")
                        {
                            if (!String.IsNullOrEmpty(SelectMaterialOutBill.Material_Batch))
                            {
                                if (SelectMaterialOutBill.Material_Batch.IndexOf(temp_state.Material_Batch) < 0)
                                {
                                    Form_popup.ShowDialog(String.Format("不符合指定批次({0}),请检查...", SelectMaterialOutBill.Material_Batch), POPUP_BUTTONS.OK);
                                    return false;
                                }
                            }
                            else
                            {
                                if (SelectMaterialOutBill.FefoBatch != temp_state.Material_Batch && SelectMaterialOutBill.FefoBatch != temp_state.Material_Serial)
                                {
                                    Form_popup.ShowDialog("批次不符合", POPUP_BUTTONS.OK);
                                    return false;
                                }
                            }
                        }
                    }
                }
                else if (InitCommonVars.g_OutStoreType == "1")    //强制出库
                {
                    if (InitCommonVars.g_UserGrade != "管理员")
                    {
                        Form_popup.ShowDialog("用户无此操作权限,请检查...", POPUP_BUTTONS.OK);
                        return false;
                    }
                }

                if (SelectMaterialOutBill != null)
                {
                    // Transfer-out and sales-out bills only release items whose flag_check is "Y".
                    if (SelectMaterialOutBill.FlagType == "调拨出库" || SelectMaterialOutBill.FlagType == "销售出库")
                    {
                        if (temp_state.flag_check != "Y")
                        {
                            Form_popup.ShowDialog("非合格物料禁止出库", POPUP_BUTTONS.OK);
                            return false;
                        }
                    }
                }

                // From here on the checks have passed. The state is loaded into MaterialInfo and
                // the input controls, and the branches below read from them.
                Form_popup.ShowClose();
                this.UpdateCurrentMaterialInfo(temp_state);
                UpdateAllInput();

                // Sampling out must be a single package. The weights are zeroed and true is
                // returned without saving, so the item goes on the scale.
                if (SelectMaterialOutBill != null && SelectMaterialOutBill.FlagType == "抽检出库")
                {
                    if (InitCommonVars.IsNumber(temp_state.Qty) && double.Parse(temp_state.Qty) > 1)
                    {
                        Form_popup.ShowDialog("多包禁止抽检出库，请先分装到单包...", POPUP_BUTTONS.OK);
                        return false;
                    }
                    string temp_weight = "0";
                    MaterialInfo.Gross_Weight = MaterialInfo.Tare_Weight = MaterialInfo.Net_Weight = temp_weight;
                    Form_popup.ShowDialog("抽检出库，需要称量,请将物料放置秤体...", POPUP_BUTTONS.OK);
                    return true;
                }
                else if (temp_state.IsContainer == "1" && InitCommonVars.IsNumber(temp_state.CBCount) && double.Parse(temp_state.CBCount) > 1)//混包出库
                {
                    for (int i = 0; i < int.Parse(temp_state.CBCount); i++)
                    {
                        Form_popup.Show(String.Format("第{0}包正出库中...", i + 1));
                        if (InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitCommonVars.IsNumber(MaterialInfo.Tare_Weight))
                            MaterialInfo.Net_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                        MaterialInfo.Weight_Serial = InitCommonVars.GetCurrentSerialNum();
                        MaterialInfo.IO_Flag = "1";
                        this.UpdateCurrentMaterialInfo();
                        
                        if (SaveMaterialStore(MaterialInfo, false, true) == false)
                        {
                            break;
                        }
                        UpdateCurrentMaterialInfo(temp_state);
                    }
                    Form_popup.ShowClose();
                    this.ClearAllInput();
                    return true;
                }
                else if (InitCommonVars.IsNumber(temp_state.Qty) && double.Parse(temp_state.Qty) > 1)//多包出库
                {
                    DialogResult result = DialogResult.Yes;
                    if(MaterialInfo.Container_Code != MaterialInfo.Material_Serial)
                    {
                        result = Form_popup.ShowDialog("是否全部出库还是多包出库?", "全部", "多包");
                    }
                    if (result == DialogResult.Yes)//全部
                    {
                        // Net is recalculated as gross minus tare only when CountFlag is not "1".
                        // With "1", the stored net is kept.
                        if (InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitCommonVars.IsNumber(MaterialInfo.Tare_Weight)
							&& MaterialInfo.CountFlag != "1")
                            MaterialInfo.Net_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                        this.UpdateCurrentMaterialInfo();
                        MaterialInfo.Weight_Serial = InitCommonVars.GetCurrentSerialNum();
                        MaterialInfo.Qty = temp_state.Qty;
                        MaterialInfo.IO_Flag = "1";
                        SaveMaterialStore(MaterialInfo, false);
                    }
                    else if (result == DialogResult.No)//多包
                    {
                        // The package-count prompt is prefilled with the remaining quantity.
                        // Cancel or non-numeric input aborts with false.
                        Form_input.ReturnString = double.Parse(temp_state.Qty).ToString();
                        if (Form_input.ShowDialog("请输入出库的包数", false, POPUP_BUTTONS.NO) != DialogResult.Yes || !InitCommonVars.IsNumber(Form_input.ReturnString))
                            return false;
                        double count = double.Parse(Form_input.ReturnString);
                        // More packages than remain is rejected. A count of 0 passes this check,
                        // and the per-label loop below then saves nothing.
                        if (count > double.Parse(temp_state.Qty))
                        {
                            Form_popup.ShowDialog("领用包数大于剩余包数", POPUP_BUTTONS.OK);
                            this.ClearAllInput();
                            return false;
                        }
                        bool flag = true;
                        // Asking about labels only makes sense for more than one package. flag
                        // true means one label and one record per package.
                        if (count > 1)
                        {
                            result = Form_popup.ShowDialog("打印一张还是每张标签", "一张", "多张");
                            if (result == DialogResult.Yes)//一张标签
                                flag = false;
                        }
                        if (flag == true)
                        {
                            // Per-package weights are the totals divided by the remaining
                            // quantity. For example, gross 50, tare 5 and Qty 5 give gross 10 and
                            // tare 1, so net is 9 (or net divided by 5 when CountFlag is "1").
                            if (InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitCommonVars.IsNumber(MaterialInfo.Tare_Weight))
                            {
                                MaterialInfo.Gross_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) / weight_info_m.ChangeDataToD(temp_state.Qty)).ToString();
                                MaterialInfo.Tare_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight) / weight_info_m.ChangeDataToD(temp_state.Qty)).ToString();
                                if(MaterialInfo.CountFlag == "1")
                                    MaterialInfo.Net_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight) / weight_info_m.ChangeDataToD(temp_state.Qty)).ToString();
                                else
                                    MaterialInfo.Net_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                            }
                            // M_Serial keeps the source serial before each record receives its own
                            // new serial below.
                            MaterialInfo.M_Serial = MaterialInfo.Material_Serial;
                            for (int i = 0; i < count; i++)
                            {
                                this.UpdateCurrentMaterialInfo();
                                // Each package record gets a new serial as both weight and
                                // material serial, with Qty "1" and IO_Flag "3".
                                MaterialInfo.Weight_Serial = MaterialInfo.Material_Serial = InitCommonVars.GetCurrentSerialNum();
                                MaterialInfo.Qty = "1";
                                MaterialInfo.IO_Flag = "3";

                                SaveMaterialStore(MaterialInfo, true); //多包出库，出剩余是反向出库
                            }
                        }
                        else
                        {
                            if (InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitCommonVars.IsNumber(MaterialInfo.Tare_Weight))
                            {
                                // A single record for count packages scales the totals by
                                // count/Qty. For example, gross 50, tare 5, Qty 5 and count 2 give
                                // gross 20 and tare 2, so net is 18.
                                MaterialInfo.Gross_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) * (decimal)count / weight_info_m.ChangeDataToD(temp_state.Qty)).ToString();
                                MaterialInfo.Tare_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight) * (decimal)count / weight_info_m.ChangeDataToD(temp_state.Qty)).ToString();
                                if (MaterialInfo.CountFlag == "1")
                                    MaterialInfo.Net_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight) * (decimal)count / weight_info_m.ChangeDataToD(temp_state.Qty)).ToString();
                                else
                                    MaterialInfo.Net_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                            }
                            MaterialInfo.M_Serial = MaterialInfo.Material_Serial;
                            this.UpdateCurrentMaterialInfo();
                            MaterialInfo.Weight_Serial = MaterialInfo.Material_Serial = InitCommonVars.GetCurrentSerialNum();
                            MaterialInfo.Qty = count.ToString();
                            MaterialInfo.IO_Flag = "3";

                            SaveMaterialStore(MaterialInfo, true);//多包出库，出剩余是反向出库
                        }
                    }
                    // Both the whole and partial paths clear the form and report success once the
                    // branch has run.
                    this.ClearAllInput();
                    return true;
                }
                else  //普通一托单包出库
                {
                    // A sales-out bill for an item with flag_sale_out "1" forces weighing: the
                    // weights are zeroed and true is returned without saving.
                    if (SelectMaterialOutBill != null && SelectMaterialOutBill.FlagType == "销售出库")
                    {
                                if (temp_state.flag_sale_out == "1")
                                {
                                    string temp_weight = "0";
                                    MaterialInfo.Gross_Weight = MaterialInfo.Tare_Weight = MaterialInfo.Net_Weight = temp_weight;
                                    Form_popup.ShowDialog("该物料需要称量出库,请将物料放置秤体...", POPUP_BUTTONS.OK);
                                    return true;
                                }
                    }
                    // Tag_Flag "1" with MLevel "1" or "8" also forces weighing in the same way.
                    if (temp_state.Tag_Flag == "1" && (temp_state.MLevel == (1).ToString() || temp_state.MLevel == (8).ToString()))
                    {
                        string temp_weight = "0";
                        MaterialInfo.Gross_Weight = MaterialInfo.Tare_Weight = MaterialInfo.Net_Weight = temp_weight;
                        Form_popup.ShowDialog("该物料需要称量出库,请将物料放置秤体...", POPUP_BUTTONS.OK);
                        return true;
                    }

                    // A balance weight of zero or less can only leave by weighing. Declining the
                    // popup returns false.
                    if (double.Parse(temp_state.Bal_Weight) <= 0) //出现0库存出库
                    {
                        if (Form_popup.ShowDialog("该物料库存小于0,需要称量出库...", POPUP_BUTTONS.OK) == DialogResult.Yes)
                        {
                            // When config InventoryOutLow is "1", a confirmation dialog must
                            // succeed before continuing. The log then records the users chosen in
                            // it, and is sent online only when the app is online and flagged as
                            // such.
                            if (SignerConfig.Get("InventoryOutLow") == "1")
                            {
                                Form_tmp = new Form_select();
                                if (Form_tmp.ShowDialog() != DialogResult.Yes)
                                    return false;
                                log_info.Insert(new LogInfo("库房出库", String.Format("物料'{0}'库存为0出库,{1}确认", temp_state.Material_Serial, InitCommonVars.g_Select_Grade_User), InitCommonVars.g_Select_User, InitCommonVars.g_Select_Check_User), true, InitCommonVars.g_OnOffLine == "Online" && InitCommonVars.g_OnOffLineFlag);
                            }
                            string temp_weight = "0";
                            MaterialInfo.Gross_Weight = MaterialInfo.Tare_Weight = MaterialInfo.Net_Weight = temp_weight;
                            return true;
                        }
                        return false;
                    }

                // Without a bill, and when g_OutDestination is not "0", a destination is chosen.
                // The warehouse list is downloaded once and cached in WarehouseList. An empty list
                // or failed download falls back to free text. Cancelling leaves ToWarehouse_Code
                // unchanged.
                if (InitCommonVars.g_OutDestination != "0" && SelectMaterialOutBill == null)
                    {
                        if (WarehouseList == null)
                            WarehouseList = warehouse_info.Download();
                        if (WarehouseList == null || WarehouseList.Count == 0)
                        {
                            if (Form_input.ShowDialog("输入出库去向", true, POPUP_BUTTONS.NO) == DialogResult.Yes)
                                MaterialInfo.ToWarehouse_Code = Form_input.ReturnString;
                        }
                        else
                        {
                            ArrayList temp_list = new ArrayList();
                            foreach (WarehouseInfo item in WarehouseList)
                                temp_list.Add(item.WarehouseName);
                            // The picker lists warehouse names, and the selection string it
                            // returns is stored as the destination.
                            Form_tmp = new Form_select(temp_list, "出库去向");
                            if (Form_tmp.ShowDialog() == DialogResult.Yes)
                                MaterialInfo.ToWarehouse_Code = ((Form_select)Form_tmp).SelectString1;
                        }
                    }
                    {
                        // The item is saved without weighing (Yes) when its container code equals
                        // its serial, when g_OutStoreWeigh is "0", or when no scale is counted.
                        // Otherwise, "1" asks the user, and any other value leaves No, which means
                        // weigh first.
                        DialogResult result = DialogResult.No;
                        if (!(MaterialInfo.Container_Code == MaterialInfo.Material_Serial || InitCommonVars.g_OutStoreWeigh == "0") && ScaleCount != 0)
                        {
                            if (InitCommonVars.g_OutStoreWeigh == "1")
                            {
                                result = Form_popup.ShowDialog(LANG_ID.FORM_POPUP_NOWEIGHT_OUTABLE, POPUP_BUTTONS.OKCancel, null);
                            }
                        }
                        else
                            result = DialogResult.Yes;
                        // On Yes, one record is saved with a new serial and IO_Flag "1", and the
                        // form is cleared.
                        if (result == DialogResult.Yes)
                        {
                            if (InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitCommonVars.IsNumber(MaterialInfo.Tare_Weight)
								&& MaterialInfo.CountFlag != "1")
                                MaterialInfo.Net_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                            MaterialInfo.Weight_Serial = InitCommonVars.GetCurrentSerialNum();
                            MaterialInfo.IO_Flag = "1";
                            this.UpdateCurrentMaterialInfo();
                            SaveMaterialStore(MaterialInfo, false);
                            this.ClearAllInput();
                        }
                        else
                        {
                            // On No, the weights are zeroed and the form keeps the item, so it can
                            // be weighed before saving.
                            string temp_weight = "0";
                            MaterialInfo.Gross_Weight = MaterialInfo.Tare_Weight = MaterialInfo.Net_Weight = temp_weight;
                        }
                        return true;
                    }
                }
            }
            else
            {
                // Every code type that is not INSIDE and was not rejected above ends here: the
                // busy popup closes and false is returned.
                Form_popup.ShowClose();
                return false;
            }
        }
    }
}
