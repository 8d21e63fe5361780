using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Collections;

namespace WELTADOR.Gui
{
    public partial class Form_store_out : Gui.GuiBaseForm
    {
        private bool MaterialOutStore2()
        {
            int nCheckBarcodeRet = CheckBarcode(TextBox1.Text);
            Gui.Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_GETMATERIAL_CAPTION);
            if ((nCheckBarcodeRet == 0 || (nCheckBarcodeRet == 3 && g_StoreMode != "入库")) || (nCheckBarcodeRet == 1 && g_StoreMode != "入库" && g_StoreMode != "领料")) 
            {
                Gui.Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_INVALIDDATA_CAPTION, Gui.POPUP_BUTTONS.OK, null);
                return false;
            }
            if (nCheckBarcodeRet == 1)
            {
                 ArrayList Batch = DataAccess.material_inventory.GetMaterialBatch(MaterialInfo.Material_Code);
                 if (Batch.Count > 0)
                 {
                     String BatchStr = "";
                     foreach (String var in Batch)
                     {
                         BatchStr = BatchStr + var + ",";
                     }
                     BatchStr = BatchStr.Substring(0, BatchStr.Length - 1);
                     TextBox3.Text = BatchStr;
                 }
                 else
                 {
                     TextBox3.Text = "无可选批次";
                 }
                Gui.Form_popup.ShowClose();
                return true;
            }
            if (nCheckBarcodeRet == 2)
            {
                DataAccess.MaterialInventoryState material_store_1 = DataAccess.material_inventory.GetState(MaterialInfo.Material_Serial);
                if (material_store_1 != null && InitGlobalVars.InitCommonVars.g_MaterialBillList != null && InitGlobalVars.InitCommonVars.g_MaterialBillList.Count > 0 && InitGlobalVars.InitCommonVars.g_MaterialBillList.Where(f => f.Material_Code == material_store_1.Material_Code).Count() == 1)
                {
                   
                    foreach (DataAccess.MaterialBill MaterialBill in InitGlobalVars.InitCommonVars.g_MaterialBillList)
                    {
                        if(MaterialBill.Material_Code == material_store_1.Material_Code)
                        {
                            SelectMaterialBill = MaterialBill;
                            break;
                        }
                    }
                }
                material_store_1 = DataAccess.material_inventory.GetState(MaterialInfo.Material_Serial, SelectMaterialBill);
                if (material_store_1 == null || material_store_1.MState == "")
                {
                    Gui.Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_NOMATERIAL_CAPTION, Gui.POPUP_BUTTONS.OK, null);
                    return false;
                }
                if (!string.IsNullOrEmpty(MaterialInfo.Position_Name) && (String.Compare(material_store_1.Position_Name,MaterialInfo.Position_Name,true) != 0))
                {
                    Gui.Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALMISMATCH_CAPTION, Gui.POPUP_BUTTONS.OK, null);
                    return false;
                }
                if (material_store_1.Expire.CompareTo(DateTime.Now.ToString("yyyy-MM-dd")) < 0)
                {
                    Gui.Form_popup.ShowDialog("过期物料不能领料", Gui.POPUP_BUTTONS.OK);
                    return false;
                }
                if (SelectMaterialBill == null)
                {
                    Gui.Form_popup.ShowDialog("请先选择领料单,不能领料", Gui.POPUP_BUTTONS.OK);
                    return false;
                }
                if (String.Compare(SelectMaterialBill.Material_Code, material_store_1.Material_Code, true) != 0)
                {
                    Gui.Form_popup.ShowDialog("该物料与所领物料不符,不能领料", Gui.POPUP_BUTTONS.OK);
                    return false;
                }
                if (SelectMaterialBill.Status == "1" && InitGlobalVars.InitCommonVars.g_PickMatch == "1")
                {
                    Gui.Form_popup.ShowDialog("该物料已经领料完成,不能领料", Gui.POPUP_BUTTONS.OK);
                    return false;
                }
                
                String lockCheck = DataAccess.lock_info.CheckLockState(material_store_1.Material_Code, material_store_1.Material_Batch);
                if (lockCheck == "1")
                {
                    Gui.Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALLOCKED_OUTUNABLE, Gui.POPUP_BUTTONS.OK, null);
                    return false;
                }
                if (lockCheck == "2")
                {
                    Gui.Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALBATCHLOCKED_OUTUNABLE, Gui.POPUP_BUTTONS.OK, null);
                    return false;
                }

                Gui.Form_popup.ShowClose();
                UpdateCurrentMaterialInfo(material_store_1);
                UpdateAllInput();

                    Boolean haveSameMaterial = false;
                    if (InitGlobalVars.InitCommonVars.g_FefoDisable == "1")
                        haveSameMaterial = true;
                    //支持指定批次
                    if(!string.IsNullOrEmpty(SelectMaterialBill.Material_Batch))
                    {
                        if(SelectMaterialBill.Material_Batch.IndexOf(material_store_1.Material_Batch) < 0)
                        {
                            Gui.Form_popup.ShowDialog(String.Format("不符合指定批次({0}),请检查...",SelectMaterialBill.Material_Batch), Gui.POPUP_BUTTONS.OK);
                            return false;
                        }
                        haveSameMaterial = true;
                    }
                    //支持指定货号
                    if(!string.IsNullOrEmpty(SelectMaterialBill.cata))
                    {
                        if(SelectMaterialBill.cata != material_store_1.BInfo2)
                        {
                            Gui.Form_popup.ShowDialog(String.Format("货号不符合({0}),请检查...",SelectMaterialBill.cata), Gui.POPUP_BUTTONS.OK);
                            return false;
                        }
                        haveSameMaterial = true;
                    }
                    if(!string.IsNullOrEmpty(SelectMaterialBill.Suppliers))
                    {
                        if (SelectMaterialBill.Suppliers.IndexOf(material_store_1.Supplier_Code) < 0)
                        {
                            Gui.Form_popup.ShowDialog(String.Format("不符合指定供应商({0}),请检查...",SelectMaterialBill.Suppliers), Gui.POPUP_BUTTONS.OK);
                            return false;
                        }
                    }
                    if (!haveSameMaterial)
                    {
                        ArrayList arryLst = DataAccess.material_inventory.GetBill(SelectMaterialBill.Task_ID, SelectMaterialBill.Material_Code, SelectMaterialBill.Suppliers, SelectMaterialBill.cata);
                        if (arryLst.Count == 0)
                        {
                            Gui.Form_popup.ShowDialog("该物料无推荐批次,请检查库存", Gui.POPUP_BUTTONS.OK);
                            return false;
                        }
                        foreach (DataAccess.MaterialBill materialBill in arryLst)
                        {
                            if (materialBill.Material_Serial != "")
                            {
                                if(materialBill.Material_Serial != material_store_1.Material_Serial)
                                {
                                    Gui.Form_popup.ShowDialog("请先领用半袋物料:" + materialBill.Material_Serial, Gui.POPUP_BUTTONS.OK);
                                    return false;
                                }
                            }
                            
                        }


                        foreach (DataAccess.MaterialBill materialBill in arryLst)
                        {

                            if ((materialBill.Material_Batch != material_store_1.Material_Batch) && (materialBill.Material_Serial == ""))
                            {
                                Gui.Form_popup.ShowDialog("请先领用该批次物料:" + materialBill.Material_Batch, Gui.POPUP_BUTTONS.OK);
                                return false;
                            }

                        }
                    }

                if (material_store_1.IsContainer == "1" && InitGlobalVars.InitCommonVars.IsNumber(material_store_1.CBCount) && double.Parse(material_store_1.CBCount) > 1)
                {
                    for (int i = 0; i < int.Parse(material_store_1.CBCount); i++)
                    {
                        Gui.Form_popup.Show(string.Format("第{0}包正出库中...", i+1));
                        if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Tare_Weight)) MaterialInfo.Net_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                        MaterialInfo.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                        MaterialInfo.IO_Flag = "1";
                        UpdateCurrentMaterialInfo();
                        if (SaveMaterialStore(MaterialInfo, false, true) == false)
                        {
                            break;
                        }


                        UpdateCurrentMaterialInfo(material_store_1);
                    }
                    Gui.Form_popup.ShowClose();
                    ClearAllInput();
                    return true;
                }

                if (InitGlobalVars.InitCommonVars.IsNumber(material_store_1.Qty) && double.Parse(material_store_1.Qty) > 1)
                {
                        DialogResult resultSd = DialogResult.Yes;
                        if (MaterialInfo.Container_Code != MaterialInfo.Material_Serial)
                        {
                            resultSd = Gui.Form_popup.ShowDialog("是否全部出库还是多包出库?", "全部", "多包");
                        }
                        
                        if (resultSd == DialogResult.Yes)
                        {
                            if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Tare_Weight)) MaterialInfo.Net_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();

                            UpdateCurrentMaterialInfo();
                            MaterialInfo.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                            MaterialInfo.Qty = material_store_1.Qty;
                            MaterialInfo.IO_Flag = "1";
                            SaveMaterialStore(MaterialInfo, false, false);
                        }
                        else if (resultSd == DialogResult.No)
                        {
                            Gui.Form_input.ReturnString = double.Parse(material_store_1.Qty).ToString();
                            if (Gui.Form_input.ShowDialog("请输入出库的包数", false, POPUP_BUTTONS.NO) != DialogResult.Yes || !InitGlobalVars.InitCommonVars.IsNumber(Gui.Form_input.ReturnString))
                            {
                                return false;
                            }

                            double outStoreNum = double.Parse(Gui.Form_input.ReturnString);
                            if (outStoreNum > double.Parse(material_store_1.Qty))
                            {
                                Gui.Form_popup.ShowDialog("领用包数大于剩余包数", Gui.POPUP_BUTTONS.OK);
                                ClearAllInput();
                                return false;
                            }

                            bool mutiTryStore = true;

                            if (outStoreNum > 1)
                            {
                               if(Gui.Form_popup.ShowDialog("打印一张还是每张标签", "一张", "多张") == DialogResult.Yes) mutiTryStore = false;
                            }

                            
                            if (mutiTryStore)
                            {
                                if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Tare_Weight))
                                {
                                    MaterialInfo.Gross_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) / DataAccess.weight_info_m.ChangeDataToD(material_store_1.Qty)).ToString();
                                    MaterialInfo.Tare_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight) / DataAccess.weight_info_m.ChangeDataToD(material_store_1.Qty)).ToString();
                                    MaterialInfo.Net_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                                }
                                MaterialInfo.M_Serial = MaterialInfo.Material_Serial;
                                for (int idx = 0; idx < outStoreNum; idx++)
                                {
                                    UpdateCurrentMaterialInfo();
                                    MaterialInfo.Weight_Serial = MaterialInfo.Material_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                                    MaterialInfo.Qty = "1";
                                    MaterialInfo.IO_Flag = "3";
                                    SaveMaterialStore(MaterialInfo, true, false);
                                }
                            }
                            else
                            {
                                if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Tare_Weight))
                                {
                                    MaterialInfo.Gross_Weight = (((decimal)outStoreNum * DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight)) / DataAccess.weight_info_m.ChangeDataToD(material_store_1.Qty)).ToString();
                                    MaterialInfo.Tare_Weight = (((decimal)outStoreNum * DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)) / DataAccess.weight_info_m.ChangeDataToD(material_store_1.Qty)).ToString();
                                    
                                    MaterialInfo.Net_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                                }
                                MaterialInfo.M_Serial = MaterialInfo.Material_Serial;
                                UpdateCurrentMaterialInfo();
                                MaterialInfo.Weight_Serial = MaterialInfo.Material_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                                MaterialInfo.Qty = outStoreNum.ToString();
                                MaterialInfo.IO_Flag = "3";
                                SaveMaterialStore(MaterialInfo, true, false);
                            }
                            

                        }
                        
                    ClearAllInput();
                    return true;
                }
                {
                    if(material_store_1.Tag_Flag == "1" && (material_store_1.MLevel == (1.ToString()) || material_store_1.MLevel == (8.ToString())))
                    {
                        MaterialInfo.Net_Weight = MaterialInfo.Tare_Weight = MaterialInfo.Gross_Weight = "0";;
                        Gui.Form_popup.ShowDialog("该物料需要称量出库,请将物料放置秤体...", Gui.POPUP_BUTTONS.OK);
                        return true;
                    }
                    if (double.Parse(material_store_1.Bal_Weight) <= 0)
                    {
                        if (Gui.Form_popup.ShowDialog("该物料库存小于0,需要称量出库...", Gui.POPUP_BUTTONS.OK) == DialogResult.Yes)
                        {
                            if (InitGlobalVars.SignerConfig.Get("InventoryOutLow") == "1")
                            {
                                Form_tmp = new Gui.Form_select();
                                if (Form_tmp.ShowDialog() != DialogResult.Yes) return false;
                                DataAccess.log_info.Insert(new DataAccess.LogInfo("库房出库", string.Format("物料'{0}'库存为0出库,{1}确认", material_store_1.Material_Serial, InitGlobalVars.InitCommonVars.g_Select_Grade_User), InitGlobalVars.InitCommonVars.g_Select_User, InitGlobalVars.InitCommonVars.g_Select_Check_User), true, InitGlobalVars.InitCommonVars.g_OnOffLine == "Online" && InitGlobalVars.InitCommonVars.g_OnOffLineFlag);
                            }
                            MaterialInfo.Net_Weight = MaterialInfo.Tare_Weight = MaterialInfo.Gross_Weight = "0";
                            return true;
                        }
                        return false;
                    }
                }
                Gui.Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_BILLSUCCESS_CAPTION);
                if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Tare_Weight)) MaterialInfo.Net_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                    MaterialInfo.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                    MaterialInfo.IO_Flag = "1";
                    UpdateCurrentMaterialInfo();
                    SaveMaterialStore(MaterialInfo, false, false);
                    Gui.Form_popup.ShowClose();
                    ClearAllInput();
                    return true;

               
            }
            Gui.Form_popup.ShowClose();
            return false;
        }
        private bool MaterialOutStore3()
        {
            int nCheckBarcodeRet = CheckBarcode(TextBox1.Text);
            Gui.Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_GETMATERIAL_CAPTION);
            if (!InitGlobalVars.InitCommonVars.g_OnOffLineFlag || !InitGlobalVars.NetProcess.Test_Connect())
            {
                Gui.Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_STORENETWORK_CAPTION, Gui.POPUP_BUTTONS.OK, null);
                return false;
            }

            if ((nCheckBarcodeRet == 0 || (nCheckBarcodeRet == 3 && g_StoreMode != "入库")) || (nCheckBarcodeRet == 1 && g_StoreMode != "入库" && g_StoreMode != "领料"))
            {
                Gui.Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_INVALIDDATA_CAPTION, Gui.POPUP_BUTTONS.OK, null);
                return false;
            }

            if (nCheckBarcodeRet == 2)
            {
                DataAccess.MaterialInventoryState material_store_1 = DataAccess.material_inventory.GetState(MaterialInfo.Material_Serial);
                if (material_store_1 == null || material_store_1.MState == "")
                {
                    Gui.Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_NOMATERIAL_CAPTION, Gui.POPUP_BUTTONS.OK, null);
                    return false;
                }
                if (!string.IsNullOrEmpty(MaterialInfo.Position_Name) && (String.Compare(material_store_1.Position_Name,MaterialInfo.Position_Name,true) != 0))
                {
                    Gui.Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALMISMATCH_CAPTION, Gui.POPUP_BUTTONS.OK, null);
                    return false;
                }


                if (!CheckStoreMode(InitGlobalVars.STORE_MODE.OUT_SPLIT))
                {
                    Gui.Form_popup.ShowDialog("该终端无扫描拆分出库权限", Gui.POPUP_BUTTONS.OK);
                    return false;
                }
                UpdateCurrentMaterialInfo(material_store_1);

                Gui.Form_popup.ShowClose();
                if (InitGlobalVars.InitCommonVars.IsNumber(material_store_1.Qty) && double.Parse(material_store_1.Qty) > 1)
                {
                    Gui.Form_input.ReturnString = double.Parse(material_store_1.Qty).ToString();
                    if (Gui.Form_input.ShowDialog("请输入拆分的包数",false,POPUP_BUTTONS.NO) != DialogResult.Yes || !InitGlobalVars.InitCommonVars.IsNumber(Gui.Form_input.ReturnString))
                    {
                        return false;
                    }

                    double outStoreNum = double.Parse(Gui.Form_input.ReturnString);
                    if (outStoreNum > double.Parse(material_store_1.Qty))
                    {
                        Gui.Form_popup.ShowDialog("拆分包数大于剩余包数", Gui.POPUP_BUTTONS.OK);
                        ClearAllInput();
                        return false;
                    }
                    
                    bool mutiTryStore = true;
                    if(outStoreNum > 1)
                    {
                        if(Gui.Form_popup.ShowDialog("打印一张还是每张标签", "一张", "多张") == DialogResult.Yes) mutiTryStore = false;
                    }

                    if (mutiTryStore)
                    {
                        if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Tare_Weight))
                        {
                            MaterialInfo.Gross_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) / DataAccess.weight_info_m.ChangeDataToD(material_store_1.Qty)).ToString();
                            MaterialInfo.Tare_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight) / DataAccess.weight_info_m.ChangeDataToD(material_store_1.Qty)).ToString();
                            MaterialInfo.Net_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                        }
                        MaterialInfo.M_Serial = MaterialInfo.Material_Serial;
                        for (int idx = 0; idx < outStoreNum; idx++)
                        {
                            UpdateCurrentMaterialInfo();
                            MaterialInfo.Weight_Serial = MaterialInfo.Material_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                            MaterialInfo.Qty = "1";
                            MaterialInfo.IO_Flag = "3";
                            MaterialInfo.BInfo5 = "分装";
                            SaveMaterialStore(MaterialInfo, true, false);
                        }
                    }
                    else
                    {
                        if (InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Gross_Weight) && InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Tare_Weight))
                        {
                            MaterialInfo.Gross_Weight = (((decimal)outStoreNum * DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight)) / DataAccess.weight_info_m.ChangeDataToD(material_store_1.Qty)).ToString();
                            MaterialInfo.Tare_Weight = (((decimal)outStoreNum * DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)) / DataAccess.weight_info_m.ChangeDataToD(material_store_1.Qty)).ToString();
                            MaterialInfo.Net_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Gross_Weight) - DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                        }
                        MaterialInfo.M_Serial = MaterialInfo.Material_Serial;
                        UpdateCurrentMaterialInfo();
                        MaterialInfo.Weight_Serial = MaterialInfo.Material_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                        MaterialInfo.Qty = outStoreNum.ToString();
                        MaterialInfo.IO_Flag = "3";
                        MaterialInfo.BInfo5 = "分装";
                        SaveMaterialStore(MaterialInfo, true, false);
                    }
                    Gui.Form_popup.ShowClose();
                    return true;
                }
                else
                {
                    if (double.Parse(material_store_1.Bal_Weight) <= 0)
                    {
                        Gui.Form_popup.ShowDialog("该物料库存小于0,无法拆分...", Gui.POPUP_BUTTONS.OK);
                        return false;
                    }
                }
                Gui.Form_popup.ShowClose();
                UpdateAllInput();
                MaterialInfo.Net_Weight = MaterialInfo.Tare_Weight = MaterialInfo.Gross_Weight = "0";
                return true;
            }
            Gui.Form_popup.ShowClose();
            return false;
        }
        private bool MaterialCheckStore()
        {
            int nCheckBarcodeRet = CheckBarcode(TextBox1.Text);
            Gui.Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_GETMATERIAL_CAPTION);
            if (!InitGlobalVars.InitCommonVars.g_OnOffLineFlag || !InitGlobalVars.NetProcess.Test_Connect())
            {
                Gui.Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_STORENETWORK_CAPTION, Gui.POPUP_BUTTONS.OK, null);
                return false;
            }

            if ((nCheckBarcodeRet == 0 || (nCheckBarcodeRet == 3 && g_StoreMode != "入库")) || (nCheckBarcodeRet == 1 && g_StoreMode != "入库" && g_StoreMode != "领料"))
            {
                Gui.Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_INVALIDDATA_CAPTION, Gui.POPUP_BUTTONS.OK, null);
                return false;
            }

            if (nCheckBarcodeRet == 2)
            {
                DataAccess.MaterialInventoryState material_store_1 = DataAccess.material_inventory.GetState(MaterialInfo.Material_Serial);
                if (material_store_1 == null || material_store_1.MState == "")
                {
                    Gui.Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_NOMATERIAL_CAPTION, Gui.POPUP_BUTTONS.OK, null);
                    return false;
                }
                if (!string.IsNullOrEmpty(MaterialInfo.Position_Name) && (String.Compare(material_store_1.Position_Name, MaterialInfo.Position_Name, true) != 0))
                {
                    Gui.Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALMISMATCH_CAPTION, Gui.POPUP_BUTTONS.OK, null);
                    return false;
                }


                //盘库就不要在判断是否为人工盘库权限或者系统盘库权限
                if (!CheckStoreMode(InitGlobalVars.STORE_MODE.CHECK_SCAN))
                {
                    Gui.Form_popup.ShowDialog("该终端无扫描盘库权限", Gui.POPUP_BUTTONS.OK);
                    return false;
                }
                Gui.Form_popup.ShowClose();
                UpdateCurrentMaterialInfo(material_store_1);
                UpdateAllInput();
                MaterialInfo.BInfo5 = "盘点";
                if (InitGlobalVars.InitCommonVars.IsNumber(material_store_1.Ori_Qty) && double.Parse(material_store_1.Ori_Qty) > 1 && DataAccess.weight_info_m.ChangeDataToD(material_store_1.Qty) != 0)
                {
                    Gui.Form_input.ReturnString = double.Parse(material_store_1.Qty).ToString();
                    if (Gui.Form_input.ShowDialog("输入包装数量",false,POPUP_BUTTONS.NO) == DialogResult.Yes && InitGlobalVars.InitCommonVars.IsNumber(Gui.Form_input.ReturnString))
                    {

                        decimal Qty = DataAccess.weight_info_m.ChangeDataToD(Gui.Form_input.ReturnString);
                        MaterialInfo.Net_Weight = (DataAccess.weight_info_m.ChangeDataToD(material_store_1.Bal_Weight) / DataAccess.weight_info_m.ChangeDataToD(material_store_1.Qty) * Qty).ToString();
                        MaterialInfo.Tare_Weight = (DataAccess.weight_info_m.ChangeDataToD(material_store_1.Tare_Weight) / DataAccess.weight_info_m.ChangeDataToD(material_store_1.Qty) * Qty).ToString();
                        MaterialInfo.Gross_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight) + DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                        MaterialInfo.Qty = Qty.ToString();
                        MaterialInfo.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                        MaterialInfo.IO_Flag = "2";
                        UpdateCurrentMaterialInfo();
                        SaveMaterialStore(MaterialInfo, false, false);
                    }
                    ClearAllInput();
                    
                    return true;
                       
                }
                {
                    MaterialInfo.Net_Weight = MaterialInfo.Tare_Weight = MaterialInfo.Gross_Weight = "0";//根据计量方式，盘点时候全部设置为0
                }

                return true;
            }
            Gui.Form_popup.ShowClose();
            return false;
        }

        private bool MaterialOutStore4()
        {
            int nCheckBarcodeRet = CheckBarcode(TextBox1.Text);
            Gui.Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_GETMATERIAL_CAPTION);
            if (!InitGlobalVars.InitCommonVars.g_OnOffLineFlag || !InitGlobalVars.NetProcess.Test_Connect())
            {
                Gui.Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_STORENETWORK_CAPTION, Gui.POPUP_BUTTONS.OK, null);
                return false;
            }

            if ((nCheckBarcodeRet == 0 || (nCheckBarcodeRet == 3 && g_StoreMode != "入库")) || (nCheckBarcodeRet == 1 && g_StoreMode != "入库" && g_StoreMode != "领料"))
            {
                Gui.Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_INVALIDDATA_CAPTION, Gui.POPUP_BUTTONS.OK, null);
                return false;
            }

            if (nCheckBarcodeRet == 2)
            {
                DataAccess.MaterialInventoryState material_store_1 = DataAccess.material_inventory.GetState(MaterialInfo.Material_Serial);
                if (material_store_1 == null || material_store_1.MState == "")
                {
                    Gui.Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_NOMATERIAL_CAPTION, Gui.POPUP_BUTTONS.OK, null);
                    return false;
                }
                if (!string.IsNullOrEmpty(MaterialInfo.Position_Name) && (String.Compare(material_store_1.Position_Name, MaterialInfo.Position_Name, true) != 0))
                {
                    Gui.Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALMISMATCH_CAPTION, Gui.POPUP_BUTTONS.OK, null);
                    return false;
                }


                //盘库就不要在判断是否为人工盘库权限或者系统盘库权限
                if (!CheckStoreMode(InitGlobalVars.STORE_MODE.CHECK_SCAN))
                {
                    Gui.Form_popup.ShowDialog("该终端无扫描盘库权限", Gui.POPUP_BUTTONS.OK);
                    return false;
                }
                Gui.Form_popup.ShowClose();
                UpdateCurrentMaterialInfo(material_store_1);
                UpdateAllInput();
                MaterialInfo.BInfo5 = "零星出库";
                MaterialInfo.Weight_Serial = MaterialInfo.Material_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                if (InitGlobalVars.InitCommonVars.IsNumber(material_store_1.Ori_Qty) && double.Parse(material_store_1.Ori_Qty) > 1)
                {
                    Gui.Form_popup.ShowDialog("数量大于1，禁止零星出库", Gui.POPUP_BUTTONS.OK);
                    return false; 
                }
                {
                    MaterialInfo.Net_Weight = MaterialInfo.Tare_Weight = MaterialInfo.Gross_Weight = "0";//根据计量方式，零星出库时候全部设置为0
                }

                return true;
            }
            Gui.Form_popup.ShowClose();
            return false;
        }
    }
}
