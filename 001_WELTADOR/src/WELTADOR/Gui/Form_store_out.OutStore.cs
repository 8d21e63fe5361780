/*
 * Handles one outbound scan on a warehouse terminal. The barcode in TextBox1 is classified, and
 * the material's stored state is checked against the selected out-bill, the terminal's warehouse,
 * the position and the user's rights. The stock is then written out through SaveMaterialStore as a
 * whole, as a chosen number of split packages, or package by package for a container. Otherwise
 * the record is left with zeroed weights for weighing on the scale. MaterialInfo is the working
 * record that the checks read and every save path fills in, and SelectMaterialOutBill, when set,
 * drives the bill and FEFO rules.
 */
using System;
using System.Windows.Forms;
using InitGlobalVars;
using System.Collections.Generic;
using System.Collections;

namespace WELTADOR.Gui
{
    public partial class Form_store_out : GuiBaseForm
    {
        /// <summary>
        /// Holds the scanned barcode text that CheckBarcode classifies.
        /// </summary>
        ComboBox TextBox1;
        /// <summary>
        /// Warehouse list downloaded the first time a destination is needed and reused afterwards;
        /// it stays null until then.
        /// </summary>
        List<DataAccess.WarehouseInfo> WarehouseList;
        /// <summary>
        /// Out-bill picked by the user; null means a scan without a bill, which turns on the
        /// terminal permission check and the destination prompt.
        /// </summary>
        DataAccess.MaterialOutBill SelectMaterialOutBill = null;
        /// <summary>
        /// Working record of the current material; weights, serials, quantity and flags are written
        /// here before each SaveMaterialStore call.
        /// </summary>
        DataAccess.MaterialInventory MaterialInfo = null;
        string g_StoreMode;
        /// <summary>
        /// Last dialog form opened here (confirmation or destination choice), kept so its selection
        /// can be read after ShowDialog returns.
        /// </summary>
        System.Windows.Forms.Form Form_tmp = null;
        /// <summary>
        /// When zero, outbound stock is saved without asking to weigh.
        /// </summary>
        int ScaleCount;
        /// <summary>
        /// Returns true when the scan was written out or the record was set up for weighing with
        /// weights of "0", and false on a failed check, lost network or cancelled prompt.
        /// </summary>
        private bool MaterialOutStore()
        {
            System.Windows.Forms.DialogResult LowReturn;
            // A CheckBarcode result of 2 is the only one that reaches the outbound path; 1 and 3
            // can pass the mode test below but end in the final else with false.
            int CheckNum = CheckBarcode(TextBox1.Text);

            Form_popup.Show(LANG_ID.FORM_POPUP_GETMATERIAL_CAPTION);

            // Both the online flag and a live connection are needed; short-circuiting means
            // Test_Connect is not called when the flag is off.
            if (!(InitCommonVars.g_OnOffLineFlag && NetProcess.Test_Connect()))
            {
                Form_popup.ShowDialog(LANG_ID.FORM_POPUP_STORENETWORK_CAPTION, POPUP_BUTTONS.OK);
                return false;
            }

            // && binds tighter than ||, so code 0 is always rejected, code 3 is accepted only in
            // mode "入库", and code 1 only in "入库" or "领料".
            if (CheckNum == 0 || (CheckNum == 3 && g_StoreMode != "入库") || CheckNum == 1 && (g_StoreMode != "入库"&&g_StoreMode!="领料"))
            {
                Form_popup.ShowDialog(LANG_ID.FORM_POPUP_INVALIDDATA_CAPTION, POPUP_BUTTONS.OK);
                return false;
            }

            if (CheckNum == 2)
            {
                // The state is looked up by serial together with the selected bill, which may be
                // null; a null result or an empty MState both count as no stock record.
                DataAccess.MaterialInventoryState tmp_MaterialArchives = DataAccess.material_inventory.GetState(MaterialInfo.Material_Serial, SelectMaterialOutBill);
                if (tmp_MaterialArchives == null || tmp_MaterialArchives.MState == "")
                {
                    Form_popup.ShowDialog(LANG_ID.FORM_POPUP_NOMATERIAL_CAPTION, POPUP_BUTTONS.OK);
                    return false;
                }
                // The position is compared case-insensitively, and only when the working record
                // carries a position name.
                if (!string.IsNullOrEmpty(MaterialInfo.Position_Name) && String.Compare(tmp_MaterialArchives.Position_Name, MaterialInfo.Position_Name, true) != 0)
                {
                    Form_popup.ShowDialog(LANG_ID.FORM_POPUP_MATERIALMISMATCH_CAPTION, POPUP_BUTTONS.OK);
                    return false;
                }
                if (tmp_MaterialArchives.wh != InitCommonVars.g_CurrentTerminal.wh)
                {
                    Form_popup.ShowDialog("非当前仓库物料", POPUP_BUTTONS.OK);
                    return false;
                }
                // Scanning out without a bill also requires the OUT_SCAN store mode on this
                // terminal.
                if (SelectMaterialOutBill == null)
                {
                    if (!CheckStoreMode(InitGlobalVars.STORE_MODE.OUT_SCAN))
                    {
                        Form_popup.ShowDialog("该终端无扫描出库权限", POPUP_BUTTONS.OK);
                        return false;
                    }
                }
                // Out-store type "0" needs a bill with a matching material code and, when MustFEFO
                // is "1", a matching batch; type "1" needs the administrator grade; any other
                // value skips both checks.
                if (InitGlobalVars.InitCommonVars.g_OutStoreType == "0")//无单出库检查单据和是否是FEFO出库，用户权限出库不检查单据和FEFO
                {
                    if (SelectMaterialOutBill == null)//没有出库单也不允许出库
                    {
                        Form_popup.ShowDialog("请先选择出库单,然后再出库", POPUP_BUTTONS.OK);
                        return false;
                    }
                    if (string.Compare(tmp_MaterialArchives.Material_Code, SelectMaterialOutBill.Material_Code, true) != 0)
                    {
                        Form_popup.ShowDialog("出库物料不符,请检查...", POPUP_BUTTONS.OK);
                        return false;
                    }
                    if (SelectMaterialOutBill.MustFEFO == "1")
                    {
                        if (!string.IsNullOrEmpty(SelectMaterialOutBill.Material_Batch))//判断出库单批号，是多个批号进行比较
                        {
                            // The bill's batch text can hold several batches, so this is a
                            // substring test: with "B01,B02", archive batch "B02" passes and "B03"
                            // fails.
                            if (SelectMaterialOutBill.Material_Batch.IndexOf(tmp_MaterialArchives.Material_Batch) < 0)
                            {
                                Form_popup.ShowDialog(string.Format("不符合指定批次({0}),请检查...", SelectMaterialOutBill.Material_Batch), POPUP_BUTTONS.OK);
                                return false;
                            }
                        }
                        else
                        {
                            // Without listed batches, the bill's FEFO batch must equal either the
                            // archive batch or the material serial.
                            if (SelectMaterialOutBill.FefoBatch != tmp_MaterialArchives.Material_Batch && SelectMaterialOutBill.FefoBatch != tmp_MaterialArchives.Material_Serial)
                            {
                                Form_popup.ShowDialog("批次不符合", POPUP_BUTTONS.OK);
                                return false;
                            }
                        }
                    }
                }
                else if (InitGlobalVars.InitCommonVars.g_OutStoreType == "1")//用户权限
                {
                    if (InitGlobalVars.InitCommonVars.g_UserGrade != "管理员")
                    {
                        Form_popup.ShowDialog("用户无此操作权限,请检查...", POPUP_BUTTONS.OK);
                        return false;
                    }
                }

                // The progress popup closes, and UpdateCurrentMaterialInfo receives the archive
                // record before any of the weight maths below reads MaterialInfo.
                Form_popup.ShowClose();
                UpdateCurrentMaterialInfo(tmp_MaterialArchives);
                UpdateAllInput();
                // A sample-check bill accepts only a single package; its weights are zeroed and
                // nothing is saved here, so the save is left to the weighing step.
                if (SelectMaterialOutBill != null && SelectMaterialOutBill.FlagType == "抽检出库")
                {
                    if (InitGlobalVars.InitCommonVars.IsNumber(tmp_MaterialArchives.Qty) && double.Parse(tmp_MaterialArchives.Qty) > 1)
                    {
                        Form_popup.ShowDialog("多包禁止抽检出库，请先分装到单包...", POPUP_BUTTONS.OK);
                        return false;
                    }
                    else
                    {
                        MaterialInfo.Net_Weight = MaterialInfo.Tare_Weight = MaterialInfo.Gross_Weight = "0";
                        Form_popup.ShowDialog("抽检出库，需要称量,请将物料放置秤体...", POPUP_BUTTONS.OK);
                        return true;
                    }
                }
                // A container with more than one sub-package is written out one package per pass,
                // each with a fresh weight serial. A failed save stops the loop, and
                // UpdateCurrentMaterialInfo gets the archive record again before the next pass.
                if (tmp_MaterialArchives.IsContainer == "1" && InitGlobalVars.InitCommonVars.IsNumber(tmp_MaterialArchives.CBCount) && double.Parse(tmp_MaterialArchives.CBCount) > 1)
                {
                    for (int i=0; i < int.Parse(tmp_MaterialArchives.CBCount); i++)
                    {
                        Form_popup.Show(string.Format("第{0}包正出库中...", i + 1));
                        if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Tare_Weight))
                            MaterialInfo.Net_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                        MaterialInfo.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                        MaterialInfo.IO_Flag = "1";
                        UpdateCurrentMaterialInfo();
                        if (!SaveMaterialStore(MaterialInfo, false, true))
                        {
                            break;
                        }
                        UpdateCurrentMaterialInfo(tmp_MaterialArchives);
                    }
                    Form_popup.ShowClose();
                    ClearAllInput();
                    return true;
                }
                // A non-container record with more than one package can go out whole or in part.
                if (InitGlobalVars.InitCommonVars.IsNumber(tmp_MaterialArchives.Qty) && double.Parse(tmp_MaterialArchives.Qty) > 1)
                {
                    DialogResult Result = DialogResult.Yes;
                    // When the container code equals the material serial, the record counts as a
                    // whole container and goes out entirely without the prompt.
                    if (MaterialInfo.Container_Code != MaterialInfo.Material_Serial)
                    {
                        Result = Form_popup.ShowDialog("是否全部出库还是多包出库?", "全部", "多包");
                    }
                    if (Result == DialogResult.Yes)
                    {
                        if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Tare_Weight))
                            MaterialInfo.Net_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                        UpdateCurrentMaterialInfo();
                        MaterialInfo.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                        MaterialInfo.Qty = tmp_MaterialArchives.Qty;
                        MaterialInfo.IO_Flag = "1";
                        // The whole quantity leaves under the existing serial with IO_Flag "1".
                        SaveMaterialStore(MaterialInfo, false, false);//整容器出库
                    }
                    else if (Result == DialogResult.No)
                    {
                        // The input is prefilled with the remaining package count; for example,
                        // Qty "4.0" is shown as "4".
                        Form_input.ReturnString = double.Parse(tmp_MaterialArchives.Qty).ToString();
                        if (Form_input.ShowDialog("请输入出库的包数", false, POPUP_BUTTONS.NO) != DialogResult.Yes)
                            return false;
                        if (!InitGlobalVars.InitCommonVars.IsNumber(Form_input.ReturnString))
                            return false;
                        double tmp_number = double.Parse(Form_input.ReturnString);
                        // Asking for more packages than remain is refused and the inputs are
                        // cleared; non-numeric input or a cancelled dialog returns false without
                        // clearing.
                        if(tmp_number > double.Parse(tmp_MaterialArchives.Qty))
                        {
                            Form_popup.ShowDialog("领用包数大于剩余包数", POPUP_BUTTONS.OK);
                            ClearAllInput();
                            return false;
                        }
                        bool flag = true;
                        // For a single package the label question is skipped and flag stays true,
                        // so one labelled package is written.
                        if (tmp_number > 1)
                        {
                            if (Form_popup.ShowDialog("打印一张还是每张标签", "一张", "多张") == DialogResult.Yes)
                                flag = false;
                        }
                        if (flag)
                        {
                            if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Tare_Weight))
                            {
                                // Weights are scaled to one package: gross 12, tare 2 and Qty 4
                                // give gross 3, tare 0.5 and net 2.5 per package.
                                MaterialInfo.Gross_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) / DataAccess.weight_info_m.ChangeDataToD(tmp_MaterialArchives.Qty)).ToString();
                                MaterialInfo.Tare_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight) / DataAccess.weight_info_m.ChangeDataToD(tmp_MaterialArchives.Qty)).ToString();
                                MaterialInfo.Net_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                            }
                            // M_Serial has to take the source serial before the loop, because each
                            // pass overwrites Material_Serial with a new serial.
                            MaterialInfo.M_Serial = MaterialInfo.Material_Serial;
                            // Each pass saves one package with Qty "1", IO_Flag "3" and its own
                            // new serial, giving one label per package.
                            for (int i = 0; i < tmp_number; i++)
                            {
                                UpdateCurrentMaterialInfo();
                                MaterialInfo.Weight_Serial = MaterialInfo.Material_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                                MaterialInfo.Qty = "1";
                                MaterialInfo.IO_Flag = "3";
                                SaveMaterialStore(MaterialInfo, true, false);//分包出库

                            }
                        }
                        else
                        {
                            if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Tare_Weight))
                            {
                                // Weights are scaled to the share taken: 3 of Qty 4 with gross 12
                                // and tare 2 gives gross 9, tare 1.5 and net 7.5, saved as one
                                // record.
                                MaterialInfo.Gross_Weight = ((decimal)tmp_number * DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) / DataAccess.weight_info_m.ChangeDataToD(tmp_MaterialArchives.Qty)).ToString();
                                MaterialInfo.Tare_Weight = ((decimal)tmp_number * DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight) / DataAccess.weight_info_m.ChangeDataToD(tmp_MaterialArchives.Qty)).ToString();
                                MaterialInfo.Net_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                            }
                            MaterialInfo.M_Serial = MaterialInfo.Material_Serial;
                            UpdateCurrentMaterialInfo();
                            // The weight serial and the material serial share one new value, while
                            // M_Serial, set just above, keeps the source serial.
                            MaterialInfo.Weight_Serial = MaterialInfo.Material_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                            MaterialInfo.Qty = tmp_number.ToString();
                            MaterialInfo.IO_Flag = "3";
                            SaveMaterialStore(MaterialInfo, true, false);//分包出库
                        }
                    }
                    ClearAllInput();
                    return true;
                }
                // Tagged materials at the STALL or LYOCELL level always go out by weighing, so
                // their weights are zeroed and true is returned without saving.
                if (tmp_MaterialArchives.Tag_Flag == "1" && (tmp_MaterialArchives.MLevel == ((int)WEIGHT_LEVEL.STALL).ToString() || tmp_MaterialArchives.MLevel == ((int)WEIGHT_LEVEL.LYOCELL).ToString()))
                {
                    MaterialInfo.Net_Weight = MaterialInfo.Tare_Weight = MaterialInfo.Gross_Weight = "0";
                    Form_popup.ShowDialog("该物料需要称量出库,请将物料放置秤体...", POPUP_BUTTONS.OK);
                    return true;
                }
                // A zero or negative balance weight also forces weighing; the flow goes on only if
                // the popup returns Yes.
                if (double.Parse(tmp_MaterialArchives.Bal_Weight) <= 0)
                {
                    if (Form_popup.ShowDialog("该物料库存小于0,需要称量出库...", POPUP_BUTTONS.OK) == DialogResult.Yes)
                    {
                        // When the InventoryOutLow setting is "1", a second person must confirm in
                        // Form_select, and the confirmation is logged with the selected users. The
                        // last log argument is true only when the mode is "Online" and the online
                        // flag is set.
                        if (InitGlobalVars.SignerConfig.Get("InventoryOutLow") == "1")
                        {
                            Form_tmp = new Form_select();
                            if (Form_tmp.ShowDialog() != DialogResult.Yes) return false;
                            DataAccess.log_info.Insert(new DataAccess.LogInfo("库房出库"
                                , string.Format("物料'{0}'库存为0出库,{1}确认", tmp_MaterialArchives.Material_Serial, InitCommonVars.g_Select_Grade_User)
                                , InitGlobalVars.InitCommonVars.g_Select_User
                                , InitCommonVars.g_Select_Check_User)
                                , true
                                , InitCommonVars.g_OnOffLine == "Online" && InitCommonVars.g_OnOffLineFlag);
                        }
                        MaterialInfo.Net_Weight = MaterialInfo.Tare_Weight = MaterialInfo.Gross_Weight = "0";
                        return true;
                    }
                    return false;
                }
                {
                    // With no bill and destination checks on (any value but "0"), the user is
                    // asked for a destination. It is typed freely when no warehouse list is
                    // available and otherwise picked from the warehouse names; cancelling leaves
                    // ToWarehouse_Code unchanged.
                    if (InitGlobalVars.InitCommonVars.g_OutDestination != "0")//0不卡去向
                    {
                        if (SelectMaterialOutBill == null)
                        {
                            if (WarehouseList == null)
                                WarehouseList = DataAccess.warehouse_info.Download();
                            if (WarehouseList == null || WarehouseList.Count <= 0)//无法下载或者下载没有仓库名称，则让其进行手动输入
                            {
                                if (Form_input.ShowDialog("输入出库去向", true, POPUP_BUTTONS.NO) == DialogResult.Yes)
                                    MaterialInfo.ToWarehouse_Code = Form_input.ReturnString;
                            }
                            else
                            {
                                ArrayList tmp_sl = new ArrayList();
                                foreach (DataAccess.WarehouseInfo tmp in WarehouseList)
                                    tmp_sl.Add(tmp.WarehouseName);
                                Form_tmp = new Form_select(tmp_sl, "出库去向");

                                if (Form_tmp.ShowDialog() == DialogResult.Yes)
                                    MaterialInfo.ToWarehouse_Code = ((Form_select)Form_tmp).SelectString1;
                            }
                        }
                    }
                    // When OutStoreWeigh is "1" the user decides. Any value other than "0" or "1"
                    // keeps No, so the record waits for weighing unless one of the skip conditions
                    // holds.
                    LowReturn = DialogResult.No;
                    //App 出库不用称，多包单据不用称， ScaleCount == 0
                    if(MaterialInfo.Container_Code == MaterialInfo.Material_Serial || InitGlobalVars.InitCommonVars.g_OutStoreWeigh=="0" || ScaleCount == 0)
                        LowReturn = DialogResult.Yes;
                    else if (InitGlobalVars.InitCommonVars.g_OutStoreWeigh == "1")//必须称量才能出库
                    {
                        LowReturn = Form_popup.ShowDialog(LANG_ID.FORM_POPUP_NOWEIGHT_OUTABLE, POPUP_BUTTONS.OKCancel);
                    }
                    // On Yes the current weights are saved as a normal outbound record with
                    // IO_Flag "1"; otherwise all three weights are zeroed so a scale reading can
                    // fill them in.
                    if (LowReturn == DialogResult.Yes)
                    {
                        if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Tare_Weight))
                            MaterialInfo.Net_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                        MaterialInfo.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                        MaterialInfo.IO_Flag = "1";
                        UpdateCurrentMaterialInfo();
                        SaveMaterialStore(MaterialInfo, false, false);
                        ClearAllInput();
                    }
                    else
                    {
                        MaterialInfo.Tare_Weight = MaterialInfo.Gross_Weight = MaterialInfo.Net_Weight = "0";
                    }
                }
                return true;
            }
            else
            {
                // Barcode codes 1 and 3 that passed the mode check end here: the progress popup is
                // closed and nothing is written.
                Form_popup.ShowClose();
                return false;
            }
        }
    }
}
