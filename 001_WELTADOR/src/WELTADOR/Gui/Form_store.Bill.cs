using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using DataAccess;

namespace WELTADOR.Gui
{
    public partial class Form_store : WELTADOR.Gui.GuiBaseForm
    {
        /// <summary>
        /// 下载入库单
        /// </summary>
        private void DownloadMaterialInBill()
        {
            // Reset before the picker opens. The print-all pass at the end runs only if this
            // becomes true while Form_material_in is shown.
            InitGlobalVars.InitCommonVars.g_printall = false;
            // The bill list is cached globally. It is only downloaded when the cache is null or
            // empty, so later calls go straight to the line picker with the same bill.
            if (InitGlobalVars.InitCommonVars.g_MaterialInBillList == null || InitGlobalVars.InitCommonVars.g_MaterialInBillList.Count == 0)
            {
                string inbillno = "";

                //有入库单表头时让用户选择, 否则输入入库单号
                var billheads = DataAccess.material_inventory.GetMaterialInHead();
                if (billheads != null && billheads.Count > 0)
                {
                    ArrayList arylist = new ArrayList();
                    foreach (var item in billheads)
                        arylist.Add(item.MIOBillNo + "|" + item.var_supp);
                    Form_tmp = new Form_select(arylist, "入库单号");
                    if (Form_tmp.ShowDialog() == DialogResult.Yes && ((Form_select)Form_tmp).SelectString1 != "")
                    {
                        // Each option was built as "billno|supplier", so the text before the first
                        // '|' is the bill number.
                        inbillno = ((Form_select)Form_tmp).SelectString1.Split('|')[0];
                    }
                    else return;
                }
                else
                {
                    if (Form_input.ShowDialog(InitGlobalVars.LANG_ID.FORM_INPUT_INSTOREBILL_CAPTION, true) == DialogResult.Yes && Form_input.ReturnString != "")
                    {
                        inbillno = Form_input.ReturnString;
                    }
                    else return;
                }

                //下载入库单
                InitGlobalVars.InitCommonVars.g_MaterialInBillList = DataAccess.material_inventory.GetMaterialInBill(inbillno);
                if (InitGlobalVars.InitCommonVars.g_MaterialInBillList == null || InitGlobalVars.InitCommonVars.g_MaterialInBillList.Count == 0)
                {
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_INSTOREBILL_NONE, POPUP_BUTTONS.OK, null);
                    return;
                }
            }


            Form_tmp = new Form_material_in();
            if (Form_tmp.ShowDialog() == DialogResult.Yes && ((Form_material_in)Form_tmp).SelectMaterialInBill != null)
            {
                try
                {
                    //遍历出选中的入库单
                    DataAccess.MaterialInBill selectbill = ((Form_material_in)Form_tmp).SelectMaterialInBill;
                    foreach (DataAccess.MaterialInBill item in InitGlobalVars.InitCommonVars.g_MaterialInBillList)
                    {
                        // The dialog's choice is matched back by BillDetailEid, so
                        // SelectMaterialInBill refers to the entry held in the cached list.
                        if (item.BillDetailEid == selectbill.BillDetailEid)
                        {
                            SelectMaterialInBill = item;
                            break;
                        }
                    }


                    ClearAllInput();
                    
                    // Lines with InStockType "4" only show the material name and refresh the
                    // state. No MaterialInfo is built and no weights are set for them.
                    if (SelectMaterialInBill.InStockType == "4")
                    {
                        TextBox2.Text = SelectMaterialInBill.Material_Name;
                        ShowMaterialBillState();
                        return;
                    }

                    //物料基本信息
                    MaterialInfo = new DataAccess.MaterialInventory();
                    TextBox1.Text = MaterialInfo.Material_Code = SelectMaterialInBill.Material_Code;
                    TextBox2.Text = MaterialInfo.Material_Name = SelectMaterialInBill.Material_Name;
                    MaterialInfo.var_store = SelectMaterialInBill.var_store;
                    MaterialInfo.Position_Name = SelectMaterialInBill.Position_Name;                 
                    MaterialInfo.var_bill = SelectMaterialInBill.MIOBillNo == null ? "" : SelectMaterialInBill.MIOBillNo;
                    MaterialInfo.act_unit = SelectMaterialInBill.act_unit;


                    TextBox1.Enabled = TextBox2.Enabled = false;
                                        
                    //批次号
                    if (!string.IsNullOrEmpty(SelectMaterialInBill.Material_Batch))
                    {
                        TextBox3.Text = MaterialInfo.Material_Batch = SelectMaterialInBill.Material_Batch;
                        // g_InBillModify "0" locks fields that the bill prefilled. Any other value
                        // leaves them editable.
                        TextBox3.Enabled = InitGlobalVars.InitCommonVars.g_InBillModify=="0" ? false : true;
                    }

                    //失效日期
                    try
                    {
                        // Expiry is taken only if it parses and lies in the future. A value that
                        // fails to parse is swallowed here, so the remaining fields still load.
                        if (!string.IsNullOrEmpty(SelectMaterialInBill.Expire) && DateTime.Parse(SelectMaterialInBill.Expire).CompareTo(DateTime.Now) > 0)
                        {
                            TextBox4.Text = MaterialInfo.Expire = DateTime.Parse(SelectMaterialInBill.Expire).ToString("yyyy-MM-dd");
                            TextBox4.Enabled = InitGlobalVars.InitCommonVars.g_InBillModify == "0" ? false : true;
                        }
                    }
                    catch
                    {
                    }


                    if (!string.IsNullOrEmpty(SelectMaterialInBill.Supplier_Code))
                    {
                        TextBox5.Text = MaterialInfo.Supplier_Code = SelectMaterialInBill.Supplier_Code;
                        TextBox6.Text = MaterialInfo.Supplier_Name = SelectMaterialInBill.Supplier_Name;
                        TextBox5.Enabled = TextBox6.Enabled = InitGlobalVars.InitCommonVars.g_InBillModify == "0" ? false : true;
                    }

                    //库位
                    TextBox7.Text = MaterialInfo.Store_Area = SelectMaterialInBill.SArea;


                    //生产日期
                    if (!string.IsNullOrEmpty(SelectMaterialInBill.MakeDate) && !(DateTime.Parse(SelectMaterialInBill.MakeDate).CompareTo(DateTime.Now) > 0))
                    {
                        // Production date is taken only if it is not in the future. A MakeDate
                        // that fails to parse is not caught locally; it reaches the outer catch
                        // and the remaining fields stay unset.
                        TextBox8.Text = (MaterialInfo.Produce_Time = DateTime.Parse(SelectMaterialInBill.MakeDate).ToString("yyyy-MM-dd"));
                        TextBox8.Enabled = InitGlobalVars.InitCommonVars.g_InBillModify == "0" ? false : true;
                    }


                    MaterialInfo.Remark = SelectMaterialInBill.MIOBillNo;

                    MaterialInfo.BagType = SelectMaterialInBill.BagType;
                    // Flag_count "Y" means counted by piece (CountFlag "1"). Any other value is
                    // treated as weighed (CountFlag "0").
                    MaterialInfo.CountFlag = (SelectMaterialInBill.Flag_count == "Y" ? "1" : "0");
                    if (MaterialInfo.CountFlag == "1")//计件
                    {
                        MaterialInfo.Box_Weight = SelectMaterialInBill.BTag_Weight;
                        MaterialInfo.Box_Tare = SelectMaterialInBill.BTare_Weight;
                        MaterialInfo.MUnit = SelectMaterialInBill.MUnit; ;
                        MaterialInfo.Net_Weight = SelectMaterialInBill.BTag_Weight;
                        MaterialInfo.Tare_Weight = SelectMaterialInBill.BTare_Weight;
                        // In piece mode gross equals net, with no tare added. This differs from
                        // the weighed path below, where gross is tare plus net.
                        MaterialInfo.Gross_Weight = MaterialInfo.Net_Weight;
                        MaterialInfo.Tag_Flag = "1";

                        //加载包装物料保留小数组合框
                        TextBox9.Items.Clear();
                        // The first choice is the bill's net weight with its unit. Parsing drops
                        // trailing zeros, so "25.000" with act_unit "kg" becomes "25 kg".
                        TextBox9.Items.Add(double.Parse(MaterialInfo.Net_Weight).ToString()+" "+MaterialInfo.act_unit);
                        if (!string.IsNullOrEmpty(SelectMaterialInBill.patterns))
                        {

                            // patterns is a ';'-separated list whose entries are ','-separated,
                            // and only the first field of each entry becomes a choice. For
                            // example, "5,x;10,y;" adds "5 kg" and "10 kg", and the empty tail
                            // after the last ';' is skipped.
                            var arrPatterns = SelectMaterialInBill.patterns.Split(';');          
                            
                            List<string> list = new List<string>();
                            foreach (var item in arrPatterns)
                            {
                                if (item != "")
                                {
                                    var s1 = item.Split(',');
                                    list.Add(s1[0].ToString()+" "+MaterialInfo.act_unit);
                                    TextBox9.Items.Add(s1[0].ToString() + " " + MaterialInfo.act_unit);
                                }
                            }
                        }


                        TextBox9.Text = double.Parse(MaterialInfo.Net_Weight).ToString() + " " + MaterialInfo.act_unit;
                    }
                    else
                    {
                        // A SamplingRate of 0 keeps the bill's weights and unit as they are. Any
                        // other rate converts them to the scale's unit via ScaleUnit.
                        MaterialInfo.Box_Weight = double.Parse(SelectMaterialInBill.SamplingRate) == 0 ? SelectMaterialInBill.BTag_Weight : InitGlobalVars.InitCommonVars.ConvertWeight(SelectMaterialInBill.BTag_Weight, SelectMaterialInBill.MUnit, ScaleUnit).ToString();
                        MaterialInfo.Box_Tare = double.Parse(SelectMaterialInBill.SamplingRate) == 0 ? SelectMaterialInBill.BTare_Weight : InitGlobalVars.InitCommonVars.ConvertWeight(SelectMaterialInBill.BTare_Weight, SelectMaterialInBill.MUnit, ScaleUnit).ToString();
                        MaterialInfo.MUnit = double.Parse(SelectMaterialInBill.SamplingRate) == 0 ? SelectMaterialInBill.MUnit : InitGlobalVars.InitCommonVars.ConvertUnit(ScaleUnit);
                        // MUnit "0" maps to g and "1" maps to kg. Any other code leaves act_unit
                        // as copied from the bill.
                        switch(MaterialInfo.MUnit)
                        {  
                            case "0":
                                MaterialInfo.act_unit = "g";
                                break;
                            case "1":
                                MaterialInfo.act_unit = "kg";
                                break;

                        }
                        // With no scale, or with sampling off, the bill's weights become the label
                        // weights. Gross is tare plus net, so a tare of 0.5 and a net of 25 give
                        // 25.5.
                        if (ScaleCount == 0 || double.Parse(SelectMaterialInBill.SamplingRate) == 0)
                        {
                            MaterialInfo.Net_Weight = SelectMaterialInBill.BTag_Weight;
                            MaterialInfo.Tare_Weight = SelectMaterialInBill.BTare_Weight;
                            MaterialInfo.Gross_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight) + DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight)).ToString();
                            MaterialInfo.Tag_Flag = "1";
                        }
                        if (ScaleCount != 0)
                        {
                            // When a scale is present, the bill's tare is converted to the scale
                            // unit and applied as a keyboard tare.
                            DoScaleKeyboardTare(InitGlobalVars.InitCommonVars.ConvertWeight(SelectMaterialInBill.BTare_Weight, SelectMaterialInBill.MUnit, ScaleUnit).ToString(), false);
                        }
                    }
                    // This runs after the batch is set, because the location lookup is keyed on
                    // both material code and batch. It is skipped when the bill already names an
                    // area or when g_StoreAreaControl is "0".
                    if (string.IsNullOrEmpty(MaterialInfo.Store_Area) && InitGlobalVars.InitCommonVars.g_StoreAreaControl != "0")
                    {
                        TextBox7.Text = MaterialInfo.Store_Area = DataAccess.material_inventory_location.Get(MaterialInfo.Material_Code, MaterialInfo.Material_Batch);
                    }
                    if (MaterialInfo.CountFlag == "0")
                    {
                        //根据抽样设置提示信息
                        if (double.Parse(SelectMaterialInBill.SamplingRate) >= 100)
                        {
                            Form_popup.Show("请注意该物料每个包装都需称重", 0.5);
                        }
                        else
                        {
                            // The bags to weigh are BagQty × SamplingRate / 100, truncated toward
                            // zero. For example, 20 bags at 15% gives 3, while 5 bags at 10% gives
                            // 0.5, which becomes 0.
                            if ((int)(double.Parse(SelectMaterialInBill.BagQty) * double.Parse(SelectMaterialInBill.SamplingRate) / 100) > 0)
                                Form_popup.Show(String.Format("请注意该物料需称重{0}个包装", (int)(double.Parse(SelectMaterialInBill.BagQty) * double.Parse(SelectMaterialInBill.SamplingRate) / 100)), 0.5);
                            else
                            {
                                Form_popup.Show("该物料每个包装无需称重", 0.5);
                                // When no bag needs weighing, the weight choices are rebuilt just
                                // as in piece mode, so the bill's net weight can be used directly.
                                TextBox9.Items.Clear();
                                TextBox9.Items.Add(double.Parse(MaterialInfo.Net_Weight).ToString() + " " + MaterialInfo.act_unit);
                                if (!string.IsNullOrEmpty(SelectMaterialInBill.patterns))
                                {

                                    var arrPatterns = SelectMaterialInBill.patterns.Split(';');

                                    List<string> list = new List<string>();
                                    foreach (var item in arrPatterns)
                                    {
                                        if (item != "")
                                        {
                                            var s1 = item.Split(',');
                                            list.Add(s1[0].ToString() + " " + MaterialInfo.act_unit);
                                            TextBox9.Items.Add(s1[0].ToString() + " " + MaterialInfo.act_unit);
                                        }
                                    }
                                }


                                TextBox9.Text = double.Parse(MaterialInfo.Net_Weight).ToString() + " " + MaterialInfo.act_unit;

                            }
                        }                        ;
                    }

                }
                catch { }
                // This runs even when the setup above stopped partway through, because the catch
                // is empty.
                ShowMaterialBillState();
            }
            // Print-all is taken only when the picker closed with no single line chosen and
            // g_printall was set. It walks every cached line instead of filling the input boxes.
            if (((Form_material_in)Form_tmp).SelectMaterialInBill == null && InitGlobalVars.InitCommonVars.g_printall)
            {
                try
                {
                    for (int k = 0; k < InitGlobalVars.InitCommonVars.g_MaterialInBillList.Count; k++)
                    {
                        SelectMaterialInBill = InitGlobalVars.InitCommonVars.g_MaterialInBillList[k];

                        // Type "4" lines produce no labels. They only leave their name in
                        // TextBox2.
                        if (SelectMaterialInBill.InStockType == "4")
                        {
                            TextBox2.Text = SelectMaterialInBill.Material_Name;
                            continue;
                        }

                        //物料基本信息
                        MaterialInfo = new DataAccess.MaterialInventory();

                        MaterialInfo.Material_Code = SelectMaterialInBill.Material_Code;
                        MaterialInfo.Material_Name = SelectMaterialInBill.Material_Name;
                        MaterialInfo.var_store = SelectMaterialInBill.var_store;
                        MaterialInfo.Position_Name = SelectMaterialInBill.Position_Name;
                        MaterialInfo.var_bill = SelectMaterialInBill.MIOBillNo == null ? "" : SelectMaterialInBill.MIOBillNo;
                        MaterialInfo.act_unit = SelectMaterialInBill.act_unit;

                        // Bag count and total inbound weight are kept separately, because the loop
                        // below uses both to size the last label.
                        string BagQty = SelectMaterialInBill.BagQty;
                        string windWeight = SelectMaterialInBill.In_Weight;


                        //批次号
                        if (!string.IsNullOrEmpty(SelectMaterialInBill.Material_Batch))
                        {
                            MaterialInfo.Material_Batch = SelectMaterialInBill.Material_Batch;
                        }

                        //失效日期
                        try
                        {
                            if (!string.IsNullOrEmpty(SelectMaterialInBill.Expire) && DateTime.Parse(SelectMaterialInBill.Expire).CompareTo(DateTime.Now) > 0)
                            {
                                MaterialInfo.Expire = DateTime.Parse(SelectMaterialInBill.Expire).ToString("yyyy-MM-dd");
                            }
                        }
                        catch
                        {
                        }

                        if (!string.IsNullOrEmpty(SelectMaterialInBill.Supplier_Code))
                        {
                            MaterialInfo.Supplier_Code = SelectMaterialInBill.Supplier_Code;
                            MaterialInfo.Supplier_Name = SelectMaterialInBill.Supplier_Name;
                        }

                        //库位
                        MaterialInfo.Store_Area = SelectMaterialInBill.SArea;

                        //生产日期
                        if (!string.IsNullOrEmpty(SelectMaterialInBill.MakeDate) && !(DateTime.Parse(SelectMaterialInBill.MakeDate).CompareTo(DateTime.Now) > 0))
                        {
                            MaterialInfo.Produce_Time = DateTime.Parse(SelectMaterialInBill.MakeDate).ToString("yyyy-MM-dd");
                        }


                        MaterialInfo.Remark = SelectMaterialInBill.MIOBillNo;


                        MaterialInfo.BagType = SelectMaterialInBill.BagType;
                        MaterialInfo.CountFlag = (SelectMaterialInBill.Flag_count == "Y" ? "1" : "0");
                        if (MaterialInfo.CountFlag == "1")//计件
                        {
                            MaterialInfo.Box_Weight = SelectMaterialInBill.BTag_Weight;
                            MaterialInfo.Box_Tare = SelectMaterialInBill.BTare_Weight;
                            MaterialInfo.MUnit = SelectMaterialInBill.MUnit; ;
                            MaterialInfo.Net_Weight = SelectMaterialInBill.BTag_Weight;
                            MaterialInfo.Tare_Weight = SelectMaterialInBill.BTare_Weight;
                            MaterialInfo.Gross_Weight = MaterialInfo.Net_Weight;
                            MaterialInfo.Tag_Flag = "1";
                        }
                        else
                        {
                            // Unlike the single-line path, no keyboard tare is sent to the scale
                            // here. When a scale is present and sampling is on, the weights come
                            // only from Box_Weight in the loop below.
                            MaterialInfo.Box_Weight = double.Parse(SelectMaterialInBill.SamplingRate) == 0 ? SelectMaterialInBill.BTag_Weight : InitGlobalVars.InitCommonVars.ConvertWeight(SelectMaterialInBill.BTag_Weight, SelectMaterialInBill.MUnit, ScaleUnit).ToString();
                            MaterialInfo.Box_Tare = double.Parse(SelectMaterialInBill.SamplingRate) == 0 ? SelectMaterialInBill.BTare_Weight : InitGlobalVars.InitCommonVars.ConvertWeight(SelectMaterialInBill.BTare_Weight, SelectMaterialInBill.MUnit, ScaleUnit).ToString();
                            MaterialInfo.MUnit = double.Parse(SelectMaterialInBill.SamplingRate) == 0 ? SelectMaterialInBill.MUnit : InitGlobalVars.InitCommonVars.ConvertUnit(ScaleUnit);
                            switch (MaterialInfo.MUnit)
                            {
                                case "0":
                                    MaterialInfo.act_unit = "g";
                                    break;
                                case "1":
                                    MaterialInfo.act_unit = "kg";
                                    break;
                            }
                            if (ScaleCount == 0 || double.Parse(SelectMaterialInBill.SamplingRate) == 0)
                            {
                                MaterialInfo.Net_Weight = SelectMaterialInBill.BTag_Weight;
                                MaterialInfo.Tare_Weight = SelectMaterialInBill.BTare_Weight;
                                MaterialInfo.Gross_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight) + DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight)).ToString();
                                MaterialInfo.Tag_Flag = "1";
                            }
                        }

                        if (string.IsNullOrEmpty(MaterialInfo.Store_Area) && InitGlobalVars.InitCommonVars.g_StoreAreaControl != "0")
                        {
                            MaterialInfo.Store_Area = DataAccess.material_inventory_location.Get(MaterialInfo.Material_Code, MaterialInfo.Material_Batch);
                        }


                        // One label is printed per bag, each carrying Box_Weight. The last bag
                        // takes the remainder In_Weight − Box_Weight × (BagQty − 1). For example,
                        // BagQty 4, In_Weight 98 and Box_Weight 25 give labels of 25, 25, 25 and
                        // 23. A BagQty of 0 prints nothing for the line.
                        for (int q = 0; q < DataAccess.weight_info_m.ChangeDataToD(BagQty); q++)
                        {
                            MaterialInfo.Net_Weight = MaterialInfo.Box_Weight;
                            MaterialInfo.Qty = "1";
                            // Only the final iteration overrides Net_Weight. Every other bag keeps
                            // the Box_Weight set just above it.
                            if (q == DataAccess.weight_info_m.ChangeDataToD(BagQty) - 1)
                            {
                                MaterialInfo.Net_Weight = (DataAccess.weight_info_m.ChangeDataToD(windWeight) - (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Box_Weight)) * q).ToString();
                            }
                            if (PrintStoreLabel_all(true))
                            {
                            }
                            else
                            {
                                // A failed label turns the LED red and writes a log entry, then
                                // the loop carries on with the next bag. The last log argument is
                                // true only when g_OnOffLine is "Online" and g_OnOffLineFlag is
                                // set.
                                ShowWarningLed(InitGlobalVars.WARNLED.LED_RED);
                                DataAccess.log_info.Insert(new DataAccess.LogInfo("仓库管理", String.Format("{0}打印标签失败,{1}", MaterialInfo.Material_Serial, error_tip), InitGlobalVars.InitCommonVars.g_Select_User, InitGlobalVars.InitCommonVars.g_Select_Check_User), true, InitGlobalVars.InitCommonVars.g_OnOffLine == "Online" && InitGlobalVars.InitCommonVars.g_OnOffLineFlag);
                            }
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// 下载出库单
        /// </summary>
        private void DownloadMaterialOutBill()
        {
            // The same global caching as for inbound bills applies: the list is downloaded only
            // when the cache is empty.
            if (InitGlobalVars.InitCommonVars.g_MaterialOutBillList == null || InitGlobalVars.InitCommonVars.g_MaterialOutBillList.Count == 0)
            {
                string outbillno = "";

                //有出库单表头时让用户选择, 否则输入出库单号
                var billheads = DataAccess.material_inventory.GetMaterialOutHead();
                if (billheads != null && billheads.Count > 0)
                {
                    ArrayList arylist = new ArrayList();
                    foreach (var item in billheads)
                        arylist.Add(item.MIOBillNo);
                    Form_tmp = new Form_select(arylist, "出库单号");
                    if (Form_tmp.ShowDialog() == DialogResult.Yes && ((Form_select)Form_tmp).SelectString1 != "")
                    {
                        outbillno = ((Form_select)Form_tmp).SelectString1;
                    }
                    else return;
                }
                else
                {
                    if (Form_input.ShowDialog("请输入出库单号",true,POPUP_BUTTONS.NO) == DialogResult.Yes && Form_input.ReturnString != "")
                    {
                        outbillno = Form_input.ReturnString;
                    }
                    else return;
                }

                //下载出库单
                InitGlobalVars.InitCommonVars.g_MaterialOutBillList = DataAccess.material_inventory.GetMaterialOutBill(outbillno);
                if (InitGlobalVars.InitCommonVars.g_MaterialOutBillList == null || InitGlobalVars.InitCommonVars.g_MaterialOutBillList.Count == 0)
                {
                    Form_popup.ShowDialog("该出库单无物料出库信息,请检查...", POPUP_BUTTONS.OK);
                    return;
                }
            }


            Form_tmp = new Form_material_out();
            if (Form_tmp.ShowDialog() == DialogResult.Yes && ((Form_material_out)Form_tmp).SelectMaterialOutBill != null)
            {
                try
                {
                    //遍历出选中的出库单
                    DataAccess.MaterialOutBill selectbill = ((Form_material_out)Form_tmp).SelectMaterialOutBill;
                    // The selection is resolved against the cached list by BillDetailEid.
                    foreach (DataAccess.MaterialOutBill item in InitGlobalVars.InitCommonVars.g_MaterialOutBillList)
                    {
                        if (item.BillDetailEid == selectbill.BillDetailEid)
                        {
                            SelectMaterialOutBill = item;
                            break;
                        }
                    }

                    // Outbound lines only fill the display boxes. No MaterialInfo is built for
                    // them.
                    TextBox2.Text = SelectMaterialOutBill.Material_Name;
                    TextBox3.Text = SelectMaterialOutBill.Material_Batch;
                    TextBox5.Text = SelectMaterialOutBill.Supplier_Code;
                    TextBox6.Text = SelectMaterialOutBill.Supplier_Name;
                }
                catch { }
            }
            // This runs whether or not a line was picked, including after a cancelled dialog.
            ShowMaterialBillState();
        }



        /// <summary>
        /// 下载领料单
        /// </summary>
        private void DownloadMaterialBill(bool IsBack)
        {
            if (InitGlobalVars.InitCommonVars.g_MaterialBillList == null || InitGlobalVars.InitCommonVars.g_MaterialBillList.Count == 0)
            {
                string billtaskid = "";
                //获取用户输入的领料单号
                if (Form_popup.ShowDialog("扫描入库单号还是选择入库单号?","扫描","选择") !=DialogResult.Yes)
                {
                    var billheads = DataAccess.material_inventory.GetBillHead();
                    ArrayList arylist = new ArrayList();
                    foreach (var item in billheads)
                        arylist.Add(item.Task_ID);
                    Form_tmp= new Form_select(arylist, "领料单号");
                    if (Form_tmp.ShowDialog() == DialogResult.Yes && ((Form_select)Form_tmp).SelectString1 != "")
                    {
                        billtaskid = ((Form_select)Form_tmp).SelectString1;
                    }
                    else return;
                }
                else
                {
                    if (Form_input.ShowDialog("请输入领料单号", true, POPUP_BUTTONS.NO) == DialogResult.Yes && Form_input.ReturnString != "")
                    {
                        billtaskid = Form_input.ReturnString;
                    }
                    else return;
                }

                //下载领料单
                InitGlobalVars.InitCommonVars.g_MaterialBillList = DataAccess.material_inventory.GetBill(billtaskid);
                if (InitGlobalVars.InitCommonVars.g_MaterialBillList.Count == 0)
                {
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_NOTASKBILL_CAPTION, POPUP_BUTTONS.OK, null);
                    return;
                }
            }


            Form_tmp = new Form_material_bill(IsBack);
            // In back mode the dialog is still shown, but its selection is not copied into
            // SelectMaterialBill or the input boxes.
            if (Form_tmp.ShowDialog() == DialogResult.Yes && !IsBack)
            {
                //遍历出选中的领料单
                DataAccess.MaterialBill selectbill = ((Form_material_bill)Form_tmp).SelectMaterialBill;
                foreach (DataAccess.MaterialBill item in InitGlobalVars.InitCommonVars.g_MaterialBillList)
                {
                    if (item.BillDetailEid == selectbill.BillDetailEid)
                    {
                        SelectMaterialBill = item;
                        break;
                    }
                }

                TextBox2.Text = SelectMaterialBill.Material_Name;
                // The batch box shows FefoBatch for requisition lines, not Material_Batch.
                TextBox3.Text = SelectMaterialBill.FefoBatch;
                TextBox7.Text = SelectMaterialBill.SArea;

            }
            ShowMaterialBillState();
        }
    }
}
