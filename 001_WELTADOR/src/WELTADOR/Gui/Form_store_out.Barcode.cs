/*
 * Handles scanned barcodes and document selection for a stock-handling form, and fills the form's
 * input boxes and the shared MaterialInfo record from them. CheckBarcode resets MaterialInfo, then
 * tries a plain material code, then a container barcode through CheckContainerBar, then the
 * configured field layouts; UpdateAllInput copies the result into the boxes and presets the scale
 * tare. SaveMaterialStore uploads or queues a filled record, stores it locally and optionally
 * prints it. The three Download…Bill methods cache a document's lines in InitCommonVars globals
 * and load only when that cache is empty. They show a picker and copy the chosen line onto the
 * form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using InitGlobalVars;
using DataAccess;

namespace WELTADOR.Gui
{
    public partial class Form_store_out : GuiBaseForm
    {
        /// <summary>
        /// Resets the form for a new entry by dropping the current record and blanking every
        /// ComboBox. Only the form's direct children are visited, so combo boxes placed inside a
        /// panel or group box keep their text and enabled state.
        /// </summary>
        void ClearAllInput()
        {
            MaterialInfo = null;

            // Text is cleared and Enabled restored here because UpdateAllInput and
            // DownloadMaterialInBill disable boxes once they hold record values.
            foreach (Control tmpc in Controls)
            {
                if (tmpc is System.Windows.Forms.ComboBox)
                {
                    tmpc.Text = "";
                    tmpc.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Requires MaterialInfo to be non-null, since every line dereferences it. It copies the
        /// record into TextBox1 to TextBox8 and then locks or hides the remaining combo boxes.
        /// </summary>
        void UpdateAllInput()
        {
            TextBox1.Text = MaterialInfo.Material_Code;
            TextBox2.Text = MaterialInfo.Material_Name;
            TextBox3.Text = MaterialInfo.Material_Batch;
            TextBox4.Text = MaterialInfo.Expire;
            TextBox5.Text = MaterialInfo.Supplier_Code;
            TextBox6.Text = MaterialInfo.Supplier_Name;
            // The store area is shown only if it is one of TextBox7's list items; an unknown or
            // empty area leaves the box blank rather than showing a value the list cannot select.
            if (!String.IsNullOrEmpty(MaterialInfo.Store_Area) && TextBox7.Items.IndexOf(MaterialInfo.Store_Area) >= 0) TextBox7.Text = MaterialInfo.Store_Area;
            else TextBox7.Text = "";
            TextBox8.Text = MaterialInfo.Produce_Time;

            foreach (Control tmpc in Controls)
            {
                // TextBox1 and already hidden boxes are skipped, so a hidden box never comes back
                // into view here.
                if (tmpc is System.Windows.Forms.ComboBox && tmpc.Name != "TextBox1" && ((System.Windows.Forms.ComboBox)tmpc).Visible )
                {
                    // When the name lacks "ComboBox", IndexOf gives -1 and the start is 7, the
                    // length of "TextBox". For "TextBox5" that is Substring(7) = "5", index 5.
                    // Every visible combo box other than TextBox1 must therefore end in digits, or
                    // Int32.Parse throws.
                    int index = Int32.Parse(tmpc.Name.Substring(tmpc.Name.IndexOf("ComboBox")+8));
                    // Boxes numbered up to FuncCount stay visible but read-only; higher numbers
                    // are hidden. With FuncCount 6, TextBox6 is disabled and TextBox7 is hidden.
                    if( index <= FuncCount) ((System.Windows.Forms.ComboBox)tmpc).Enabled = false;
                    else ((System.Windows.Forms.ComboBox)tmpc).Visible = false;
                }
            }

            // In the "入库" store mode the store area stays editable even though the loop above may
            // have disabled it.
            if (g_StoreMode == "入库") TextBox7.Enabled = true;

            string str;
           // The record's tare is converted from its own unit (MUnit) to the scale's unit before
           // it is applied, so a tare stored in one unit is not read as a value in another.
           str = InitGlobalVars.InitCommonVars.ConvertWeight(MaterialInfo.Tare_Weight, MaterialInfo.MUnit, ScaleUnit).ToString();
		   DoScaleKeyboardTare(str,false);
           
        }

        /// <summary>
        /// Splits barcode and g_ContainerBarType on any character of g_ContainerBarSplit and pairs
        /// the pieces by position. It returns the container identifier, or "" when the piece counts
        /// differ, no 'I' field fits, or a 'C' field contradicts the current material.
        /// </summary>
        string CheckContainerBar(string barcode)
        {
            string container_bar = "";
            string[] bar_strs = barcode.Split(InitGlobalVars.InitCommonVars.g_ContainerBarSplit.ToCharArray());
            string[] bar_type = InitGlobalVars.InitCommonVars.g_ContainerBarType.Split(InitGlobalVars.InitCommonVars.g_ContainerBarSplit.ToCharArray());
            // The length test is part of the loop condition, so a barcode whose piece count
            // differs from the layout's runs no iterations and yields "".
            for (int i = 0; bar_strs.Length == bar_type.Length && i < bar_strs.Length; i++)
            {
                // 'C' is tested before 'I', so a layout token holding both letters is treated only
                // as a material check.
                if (bar_type[i].IndexOf('C') >= 0)
                {
                    // A material field must match the current MaterialInfo.Position_Name, ignoring
                    // case. On a mismatch the user is told, and "" is returned at once even if an
                    // identifier piece was already accepted.
                    if ((MaterialInfo != null) && String.Compare(MaterialInfo.Position_Name, bar_strs[i], true) != 0)
                    {
                        Form_popup.ShowDialog("该容器与物料不匹配", POPUP_BUTTONS.OK);
                        return "";
                    }
                }
                else if (bar_type[i].IndexOf('I') >= 0)
                {
                    // An 'I' token alone accepts any piece. 'I' followed by a number requires the
                    // piece to be that long: with token "I6", "AB1234" is accepted and "AB123" is
                    // not. When several pieces qualify, the last one wins.
                    if (((bar_type[i].Length > 1) && (InitCommonVars.IsNumber(bar_type[i].Substring(1))) && 
						(Int32.Parse(bar_type[i].Substring(1)) == bar_strs[i].Length)) || bar_type[i].Length ==1) 
                        container_bar = bar_strs[i];
                }
            }
            return container_bar;
        }

        /// <summary>
        /// Returns 0 when nothing matched, 1 for a plain material code or a match on the
        /// g_InBarcodeType layout, and 2 for a container barcode or a match on the g_BarcodeType
        /// layout. MaterialInfo is replaced with a fresh record first, so no earlier scan leaks
        /// into this result.
        /// </summary>
        int CheckBarcode(string barcode)
        {
            int result = 0;

            MaterialInfo = new MaterialInventory();

            // A barcode with no separators is first tried as a material code against
            // Position_Name, ignoring case. If no material matches, it falls through to the
            // container and layout checks below.
            if (InitGlobalVars.InitCommonVars.CountSepNum(barcode) == 0)
            {
                foreach (MaterialInfo material in InitGlobalVars.InitCommonVars.g_MaterialList)
                {
                    if (String.Compare(material.Position_Name, barcode, true) == 0)
                    {
                        MaterialInfo.Material_Code = material.Material_Code;
                        MaterialInfo.Material_Name = material.Material_Name;
                        MaterialInfo.Position_Name = material.Position_Name;
                        MaterialInfo.Box_Weight = material.Box_Weight;
						MaterialInfo.Box_Tare = material.Box_Tare;
						MaterialInfo.BagType = material.BagType;
                        // When either box value is not numeric, both become "0", so later
                        // arithmetic and the "0" tests below only ever see numbers.
                        if (!InitGlobalVars.InitCommonVars.IsNumber(material.Box_Weight) || !InitGlobalVars.InitCommonVars.IsNumber(material.Box_Tare)) 
                            MaterialInfo.Box_Tare = MaterialInfo.Box_Weight = "0";
                        // Without a scale, or with a sampling rate of 0, the weights come from the
                        // material's fixed box values. These are taken as kilograms and converted
                        // to the scale unit. Gross is net plus tare: 20 net and 0.5 tare give
                        // 20.5.
                        if (ScaleCount == 0 || (InitGlobalVars.InitCommonVars.IsNumber(material.SamplingRate) && Double.Parse(material.SamplingRate) == 0))
                        {
                            MaterialInfo.Net_Weight = InitGlobalVars.InitCommonVars.ConvertWeight(MaterialInfo.Box_Weight, "kg", ScaleUnit).ToString();
                            MaterialInfo.Tare_Weight = InitGlobalVars.InitCommonVars.ConvertWeight(MaterialInfo.Box_Tare, "kg", ScaleUnit).ToString();
                            MaterialInfo.Gross_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight) + weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                            MaterialInfo.MUnit = InitGlobalVars.InitCommonVars.ConvertUnit(ScaleUnit);
                        }
                        // Both box values being exactly the text "0" marks the material as counted
                        // rather than weighed. Otherwise, with a scale and a non-zero box tare,
                        // the tare is preset on the scale.
                        if (MaterialInfo.Box_Weight == "0" && MaterialInfo.Box_Tare == "0")
                            MaterialInfo.CountFlag = "1";
						else if (ScaleCount > 0 && MaterialInfo.Box_Tare != "0")
						{
							DoScaleKeyboardTare(MaterialInfo.Box_Tare,true);	
						}
                        return 1;
                    }
                }
            }

            // Before this check CheckContainerBar sees the freshly created MaterialInfo, so any
            // 'C' field is compared against that new record's Position_Name.
            if (CheckContainerBar(barcode) != "")
            {
                MaterialInfo.Material_Serial = barcode;
                return 2;
            }


            // A barcode with fewer fields than g_BarcodeType asks the user for the missing serial
            // and appends it with g_BarcodeSplit. With layout "C,B,S" and scan "M1,B7", typing
            // "42" gives "M1,B7,42". A cancelled or empty answer leaves the barcode short.
            if (InitGlobalVars.InitCommonVars.CountSepNum(barcode) < InitGlobalVars.InitCommonVars.CountSepNum(InitGlobalVars.InitCommonVars.g_BarcodeType))
            {
                if (Form_input.ShowDialog(LANG_ID.FORM_INPUT_MATERIALSERIAL_CAPTION, true)
                    == System.Windows.Forms.DialogResult.Yes && Form_input.ReturnString != "")
                    barcode = barcode + InitGlobalVars.InitCommonVars.g_BarcodeSplit + Form_input.ReturnString;
            }

            // The full layout is tried before the incoming layout, so if both have the same
            // separator count the g_BarcodeType branch always wins.
            if (InitGlobalVars.InitCommonVars.CountSepNum(barcode) == InitGlobalVars.InitCommonVars.CountSepNum(InitGlobalVars.InitCommonVars.g_BarcodeType))
            {
                string[] bar_strs = barcode.Split(InitGlobalVars.InitCommonVars.g_BarcodeSplit.ToCharArray());
                string[] bar_type = InitGlobalVars.InitCommonVars.g_BarcodeType.Split(InitGlobalVars.InitCommonVars.g_BarcodeSplit.ToCharArray());

                result = 2;
                // The checks run in the order C, B, T, G, S, E, and the first letter found in a
                // token decides that field.
                for (int i = 0; i < InitGlobalVars.InitCommonVars.CountSepNum(barcode) + 1; i++)
                {
                    if (bar_type[i].IndexOf('C') >= 0)
                    {
                        // When the layout contains 'S' anywhere, the material field is taken
                        // as-is, with no lookup in g_MaterialList, and T and G fields are ignored.
                        if (InitGlobalVars.InitCommonVars.g_BarcodeType.IndexOf('S') >= 0)
                        {
                            MaterialInfo.Material_Code = bar_strs[i];
                            MaterialInfo.Position_Name = bar_strs[i];
                        }
                        else
                        {
                            foreach (MaterialInfo material in InitGlobalVars.InitCommonVars.g_MaterialList)
                            {
                                if (String.Compare(material.Position_Name, bar_strs[i], true) == 0)
                                {
                                    MaterialInfo.Material_Code = material.Material_Code;
                                    MaterialInfo.Material_Name = material.Material_Name;
                                    MaterialInfo.Position_Name = material.Position_Name;
                                    MaterialInfo.Box_Weight = material.Box_Weight;
                                    MaterialInfo.BagType = material.BagType;
                                    break;
                                }
                            }
                            // If the lookup found nothing, Position_Name still differs from the
                            // scanned piece, so the result drops to 0 and the remaining fields are
                            // not parsed.
                            if (String.Compare(MaterialInfo.Position_Name, bar_strs[i], true) != 0)
                            {
                                result = 0;
                                break;
                            }
                        }
                    }
                    else if (bar_type[i].IndexOf('B') >= 0)
                        MaterialInfo.Material_Batch = bar_strs[i];
                    else if (bar_type[i].IndexOf('T') >= 0 && InitGlobalVars.InitCommonVars.g_BarcodeType.IndexOf('S') < 0)
                        MaterialInfo.Tare_Weight = bar_strs[i];
                    else if (bar_type[i].IndexOf('G') >= 0 && InitGlobalVars.InitCommonVars.g_BarcodeType.IndexOf('S') < 0)
                        MaterialInfo.Gross_Weight = bar_strs[i];
                    else if (bar_type[i].IndexOf('S') >= 0)
                        MaterialInfo.Material_Serial = bar_strs[i];
                    else if (bar_type[i].IndexOf('E') >= 0)
                    {
                        // A 6-character expiry gets "20" prefixed so it becomes 8 characters; any
                        // other length is stored unchanged.
                        if (bar_strs[i].Length == 6) bar_strs[i] = "20" + bar_strs[i];
                        MaterialInfo.Expire = bar_strs[i];
                    }
                }
            }
            else if (InitGlobalVars.InitCommonVars.CountSepNum(barcode) == InitGlobalVars.InitCommonVars.CountSepNum(InitGlobalVars.InitCommonVars.g_InBarcodeType))
            {
                // Pieces come from splitting on g_BarcodeSplit, but the layout is g_InBarcodeType;
                // both must therefore use the same separator characters.
                string[] bar_strs = barcode.Split(InitGlobalVars.InitCommonVars.g_BarcodeSplit.ToCharArray());
                string[] bar_type = InitGlobalVars.InitCommonVars.g_InBarcodeType.Split(InitGlobalVars.InitCommonVars.g_BarcodeSplit.ToCharArray());

                result = 1;
                for (int i = 0; i < InitGlobalVars.InitCommonVars.CountSepNum(barcode) + 1; i++)
                {
                    if (bar_type[i].IndexOf('C') >= 0)
                    {
                        foreach (MaterialInfo material in InitGlobalVars.InitCommonVars.g_MaterialList)
                        {
                            if (String.Compare(material.Position_Name, bar_strs[i], true) == 0)
                            {
                                MaterialInfo.Material_Code = material.Material_Code;
                                MaterialInfo.Material_Name = material.Material_Name;
                                MaterialInfo.Position_Name = material.Position_Name;
                                MaterialInfo.Box_Weight = material.Box_Weight;
                                // Unlike the branch above, a matched material also supplies its
                                // box tare as Tare_Weight. A later 'N' field can use it, and a
                                // later 'T' field would overwrite it.
                                MaterialInfo.Tare_Weight = material.Box_Tare;
                                MaterialInfo.BagType = material.BagType;
                                break;
                            }
                        }
                        if (String.Compare(MaterialInfo.Position_Name, bar_strs[i], true) != 0)
                        {
                            result = 0;
                            break;
                        }
                    }
                    else if (bar_type[i].IndexOf('B') >= 0)
                        MaterialInfo.Material_Batch = bar_strs[i];
                    else if (bar_type[i].IndexOf('T') >= 0 && InitGlobalVars.InitCommonVars.g_InBarcodeType.IndexOf('S') < 0)
                        MaterialInfo.Tare_Weight = bar_strs[i];
                    else if (bar_type[i].IndexOf('G') >= 0 && InitGlobalVars.InitCommonVars.g_InBarcodeType.IndexOf('S') < 0)
                        MaterialInfo.Gross_Weight = bar_strs[i];
                    else if (bar_type[i].IndexOf('N') >= 0 && InitGlobalVars.InitCommonVars.g_InBarcodeType.IndexOf('S') < 0)
                    {
                        // A numeric net-weight field fills all three weights. The tare defaults to
                        // "0.5" when no numeric tare was set by an earlier field. Otherwise it is
                        // converted from g_InBarcodeUnit to the scale unit like the net weight.
                        // Net 10 and a default tare give gross 10.5, since the 0.5 is not
                        // converted.
                        if (InitGlobalVars.InitCommonVars.IsNumber(bar_strs[i]))
                        {
                            if (!InitGlobalVars.InitCommonVars.IsNumber(MaterialInfo.Tare_Weight)) MaterialInfo.Tare_Weight = "0.5";
                            else MaterialInfo.Tare_Weight = InitGlobalVars.InitCommonVars.ConvertWeight(MaterialInfo.Tare_Weight, InitGlobalVars.InitCommonVars.g_InBarcodeUnit, ScaleUnit).ToString();
                            MaterialInfo.Net_Weight = InitGlobalVars.InitCommonVars.ConvertWeight(bar_strs[i], InitGlobalVars.InitCommonVars.g_InBarcodeUnit, ScaleUnit).ToString();
                            MaterialInfo.Gross_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight) + weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                            MaterialInfo.MUnit = InitGlobalVars.InitCommonVars.ConvertUnit(ScaleUnit);
                        }
                    }
                    else if (bar_type[i].IndexOf('S') >= 0)
                        MaterialInfo.Material_Serial = bar_strs[i];
                    else if (bar_type[i].IndexOf('E') >= 0)
                    {
                        if (bar_strs[i].Length == 6) bar_strs[i] = "20" + bar_strs[i];
                        MaterialInfo.Expire = bar_strs[i];
                    }
                }
            }

            return result;
        }

		/// <summary>
		/// Stores one record and always returns true; failures are only reported by popups. Online
		/// with a document system other than LABEL, it uploads first and adds a row to
		/// dataGridView1; otherwise it only stores locally. It then optionally queues a label and
		/// refreshes the document state.
		/// </summary>
		bool SaveMaterialStore( MaterialInventory material_in, bool PrintLabel,bool RefreshFlag=false)
        {
            int i;
            if (InitGlobalVars.InitCommonVars.g_OnOffLine == "Online" && InitGlobalVars.InitCommonVars.g_MfsType != MFS.LABEL)
            {
                // Because the counter is pre-decremented, 3 allows at most two uploads: 3→2 and
                // 2→1 run, 1→0 stops. A timeout shows a modal message before the loop goes on,
                // including after the last try.
                int retry = 3;
                AccessResult result = AccessResult.FAIL;
                while (--retry > 0 && result != AccessResult.SUCCESS)
                {
                    result = material_inventory.Upload(material_in);
                    if (result == AccessResult.TIMEOUT)
                        Form_popup.ShowDialog("上传数据超时,按'确定'再次上传", POPUP_BUTTONS.OK);
                }

                if (result != AccessResult.SUCCESS)
                {
                    Form_popup.Show("无法执行该操作:" + database.ErrorMessage, 3);
                }

                // Only a successful upload sets Upload to "1". The record is inserted locally
                // whatever the upload result, so an unsent record keeps its earlier Upload value.
                if (result == AccessResult.SUCCESS) material_in.Upload = "1";
                // The local insert is tried twice before the save-failure popup appears.
                if (!material_inventory.Insert(material_in))
                    if (!material_inventory.Insert(material_in))
                    {
                        Form_popup.Show(LANG_ID.FORM_POPUP_SAVEDATA_FAIL, 1);
                    }

                i = dataGridView1.Rows.Add();
                dataGridView1.Rows[i].Cells["id"].Value = material_in.Material_Serial;
                dataGridView1.Rows[i].Cells["weight"].Value = material_in.Net_Weight;
                dataGridView1.Rows[i].Cells["print"].Value = "Y";
            }
            else
            {
                // In LABEL mode the record is marked uploaded before the insert even though no
                // upload is made. In offline mode the Upload value is left as it was.
                if (InitGlobalVars.InitCommonVars.g_MfsType == MFS.LABEL) material_in.Upload = "1";

                if (!material_inventory.Insert(material_in))
                    if (!material_inventory.Insert(material_in))
                    {
                        Form_popup.Show(LANG_ID.FORM_POPUP_SAVEDATA_FAIL, 1);
                    }
            }

            if (PrintLabel)
            {
                // A clone is queued and kept as LastMaterialInfo, so the label data is held apart
                // from material_in.
                LastMaterialInfo = material_in.Clone();
                InitGlobalVars.PrintProcess.printProcess.AddPrintData(LastMaterialInfo,false);
            }

			// RefreshFlag is passed to UpdateMaterialBillState, and the bill state is then shown
			// after each save.
			UpdateMaterialBillState(RefreshFlag);
            ShowMaterialBillState();

            return true;
        }

        /// <summary>
        /// Asks for confirmation, checks the network, and then downloads the material, supplier,
        /// location and lock tables. Afterwards it reloads the material, supplier and location
        /// lists into the InitCommonVars globals that CheckBarcode and the other forms read.
        /// </summary>
        void DownloadStoreInfo()
        {
            if (Form_popup.ShowDialog(LANG_ID.FORM_POPUP_DOWNLOADSTORE_CONFIRM, POPUP_BUTTONS.OKCancel, null) == System.Windows.Forms.DialogResult.Yes)
            {
                Form_popup.Show(LANG_ID.FORM_POPUP_DOWNLOADSTORE_CAPTION);

                // If the network test fails the method returns before any download, so the cached
                // lists stay as they were.
                if (!InitGlobalVars.NetProcess.Test_Network())
                {
                    Form_popup.ShowDialog(LANG_ID.FORM_POPUP_NETWORKERROR_CAPTION, POPUP_BUTTONS.OK, null);
                    return;
                }

                material_info.Download();
                supplier_info.Download();
                material_inventory_location.Download("");
                lock_info.Download("");

                InitCommonVars.g_MaterialList = material_info.Load();
                InitCommonVars.g_SupplierList = supplier_info.Load();
                InitCommonVars.g_LocationList = material_inventory_location.Load();

                Form_popup.ShowClose();
            }
        }


        /// <summary>
        /// A new in-document is fetched only when the global line list is null or empty; otherwise
        /// the cached lines are reused until something clears that list.
        /// </summary>
        void DownloadMaterialInBill()
        {
            if (InitGlobalVars.InitCommonVars.g_MaterialInBillList == null || InitGlobalVars.InitCommonVars.g_MaterialInBillList.Count == 0)
            {
                string Bill_Number = "";
                List<MaterialInBill> nbills = material_inventory.GetMaterialInHead();
                // When document headers exist the user picks a number from a list; when there are
                // none the number must be typed. Cancelling either way, or giving an empty value,
                // ends the method with nothing changed.
                if (nbills != null && nbills.Count > 0)
                {
                    ArrayList nbillarr = new ArrayList();
                    foreach (MaterialInBill nbill in nbills) nbillarr.Add(nbill.MIOBillNo);
                    Form_tmp = new Form_select(nbillarr, "入库单号");
                    if (Form_tmp.ShowDialog() != System.Windows.Forms.DialogResult.Yes || ((Form_select)Form_tmp).SelectString1 == "") return;
                    Bill_Number = ((Form_select)Form_tmp).SelectString1;
                }
                else
                {
                    if (Form_input.ShowDialog(LANG_ID.FORM_INPUT_INSTOREBILL_CAPTION, true) != System.Windows.Forms.DialogResult.Yes || Form_input.ReturnString == "")
                        return;
                    Bill_Number = Form_input.ReturnString;
                }
                InitGlobalVars.InitCommonVars.g_MaterialInBillList = material_inventory.GetMaterialInBill(Bill_Number);
                if (InitGlobalVars.InitCommonVars.g_MaterialInBillList == null || InitGlobalVars.InitCommonVars.g_MaterialInBillList.Count == 0)
                {
                    Form_popup.ShowDialog(LANG_ID.FORM_POPUP_INSTOREBILL_NONE, POPUP_BUTTONS.OK, null);
                    return;
                }
            }

            Form_tmp = new Form_material_in();

            // The picker returns its own line object, which is matched back by BillDetailEid to
            // the instance in the global list. The form then works on the cached line. If no line
            // matches, SelectMaterialInBill keeps its earlier value.
            if (Form_tmp.ShowDialog() == System.Windows.Forms.DialogResult.Yes && ((Form_material_in)Form_tmp).SelectMaterialInBill != null)
            {

                try
                {
                    MaterialInBill Form_MaterialInBill = ((Form_material_in)Form_tmp).SelectMaterialInBill;
                    foreach (MaterialInBill materialIn in InitGlobalVars.InitCommonVars.g_MaterialInBillList)
                    {
                        if (materialIn.BillDetailEid == Form_MaterialInBill.BillDetailEid)
                        {
                            SelectMaterialInBill = materialIn;
                            break;
                        }
                    }

                    ClearAllInput();

                    // For InStockType "4" only the material name is shown, and
                    // ShowMaterialBillState is called here because the return skips the call at
                    // the end of the method.
                    if (SelectMaterialInBill.InStockType == "4")
                    {
                        TextBox2.Text = SelectMaterialInBill.Material_Name;
                        ShowMaterialBillState();
                        return;
                    }
                    MaterialInfo = new MaterialInventory();

                    string MaterialInBill_Info;
                    TextBox1.Text = MaterialInfo.Material_Code = MaterialInBill_Info = SelectMaterialInBill.Material_Code;
                    TextBox2.Text = MaterialInfo.Material_Name = MaterialInBill_Info = SelectMaterialInBill.Material_Name;
                    MaterialInfo.Position_Name = SelectMaterialInBill.Position_Name;
                    TextBox1.Enabled = TextBox2.Enabled = false;

                    // Each optional value is copied only when present. The box is read-only when
                    // g_InBillModify is "0" and editable for any other value.
                    if (!String.IsNullOrEmpty(SelectMaterialInBill.Material_Batch))
                    {
                        TextBox3.Text = MaterialInfo.Material_Batch = MaterialInBill_Info = SelectMaterialInBill.Material_Batch;
                        TextBox3.Enabled = InitGlobalVars.InitCommonVars.g_InBillModify == "0" ? false : true;
                    }

                    // An expiry is used only if it lies in the future and a production date only
                    // if it is not in the future. Other dates leave their box blank, as
                    // ClearAllInput left it.
                    if (!String.IsNullOrEmpty(SelectMaterialInBill.Expire) && DateTime.Parse(SelectMaterialInBill.Expire).CompareTo(DateTime.Now) > 0)
                    {
                        TextBox4.Text = MaterialInfo.Expire = MaterialInBill_Info = DateTime.Parse(SelectMaterialInBill.Expire).ToString("yyyy-MM-dd");
                        TextBox4.Enabled = InitGlobalVars.InitCommonVars.g_InBillModify == "0" ? false : true;
                    }

                    if (!String.IsNullOrEmpty(SelectMaterialInBill.Supplier_Code))
                    {
                        TextBox5.Text = MaterialInfo.Supplier_Code = MaterialInBill_Info = SelectMaterialInBill.Supplier_Code;
                        TextBox6.Text = MaterialInfo.Supplier_Name = MaterialInBill_Info = SelectMaterialInBill.Supplier_Name;
                        TextBox5.Enabled = TextBox6.Enabled = InitGlobalVars.InitCommonVars.g_InBillModify == "0" ? false : true;
                    }

                    TextBox7.Text = MaterialInfo.Store_Area = MaterialInBill_Info = SelectMaterialInBill.SArea;

                    if (!String.IsNullOrEmpty(SelectMaterialInBill.MakeDate) && DateTime.Parse(SelectMaterialInBill.MakeDate).CompareTo(DateTime.Now) <= 0)
                    {
                        TextBox8.Text = MaterialInfo.Produce_Time = MaterialInBill_Info = DateTime.Parse(SelectMaterialInBill.MakeDate).ToString("yyyy-MM-dd");
                        TextBox8.Enabled = InitGlobalVars.InitCommonVars.g_InBillModify == "0" ? false : true;
                    }

                    MaterialInfo.Remark = SelectMaterialInBill.MIOBillNo;
                    MaterialInfo.BagType = SelectMaterialInBill.BagType;

                    // Bill weights are in the bill's own unit (MUnit) and are converted to the
                    // scale unit. The record's MUnit then names the scale unit to match.
                    MaterialInfo.Box_Weight = InitCommonVars.ConvertWeight(SelectMaterialInBill.BTag_Weight, SelectMaterialInBill.MUnit, ScaleUnit).ToString();
					MaterialInfo.Box_Tare = InitCommonVars.ConvertWeight(SelectMaterialInBill.BTare_Weight, SelectMaterialInBill.MUnit, ScaleUnit).ToString();
                    MaterialInfo.MUnit = InitCommonVars.ConvertUnit(ScaleUnit);

                    // Without a scale, or with a sampling rate of 0, the document's nominal
                    // weights become the actual weights and Tag_Flag is set to "1". With a scale
                    // present, the document tare is preset on the scale.
                    if (ScaleCount == 0 || Double.Parse(SelectMaterialInBill.SamplingRate) == 0)
                    {
                        MaterialInfo.Net_Weight = InitGlobalVars.InitCommonVars.ConvertWeight(SelectMaterialInBill.BTag_Weight, SelectMaterialInBill.MUnit, ScaleUnit).ToString();
                        MaterialInfo.Tare_Weight = InitGlobalVars.InitCommonVars.ConvertWeight(SelectMaterialInBill.BTare_Weight, SelectMaterialInBill.MUnit, ScaleUnit).ToString();
                        MaterialInfo.Gross_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight) + weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight)).ToString();
                        MaterialInfo.Tag_Flag = "1";
                    }
					if( ScaleCount != 0)
					{
						DoScaleKeyboardTare(InitGlobalVars.InitCommonVars.ConvertWeight(SelectMaterialInBill.BTare_Weight, SelectMaterialInBill.MUnit, ScaleUnit).ToString(),false);	
					}

                    // An empty document store area is filled from the stored location for this
                    // material and batch, unless g_StoreAreaControl is "0".
                    if (String.IsNullOrEmpty(MaterialInfo.Store_Area) && InitGlobalVars.InitCommonVars.g_StoreAreaControl != "0")
                    {
                        TextBox7.Text = MaterialInfo.Store_Area = MaterialInBill_Info = material_inventory_location.Get(MaterialInfo.Material_Code, MaterialInfo.Material_Batch);
                    }

                    // A line with zero incoming weight and zero nominal bag weight is handled by
                    // count rather than by weight.
                    if (Double.Parse(SelectMaterialInBill.In_Weight) == 0 && Double.Parse(SelectMaterialInBill.BTag_Weight) == 0) MaterialInfo.CountFlag = "1";
                    if (MaterialInfo.CountFlag == "0")
                    {
                        if (Double.Parse(SelectMaterialInBill.SamplingRate) >= 100)
                        {
                            Form_popup.Show("请注意该物料每个包装都需称重", 0.5);
                        }
                        else
                        {
                            // The number of bags to weigh is BagQty times the sampling rate
                            // divided by 100, truncated. 25 bags at 10% gives 2.5, so 2 bags; 4
                            // bags at 10% gives 0.4, so none.
                            int i = (int)(Double.Parse(SelectMaterialInBill.BagQty) * Double.Parse(SelectMaterialInBill.SamplingRate) / 100);
                            if (i > 0) Form_popup.Show(String.Format("请注意该物料需称重{0}个包装", i), 0.5);
                            else Form_popup.Show("该物料每个包装无需称重", 0.5);
                        }
                    }
                }
                catch { }
            }
            // Any exception in the block above, such as a non-numeric weight or sampling rate,
            // ends the filling silently and control reaches this refresh with the form partly
            // filled.
            ShowMaterialBillState();
        }
        /// <summary>
        /// Follows the same fetch-once, pick-a-line pattern as DownloadMaterialInBill for
        /// out-documents. The chosen line only sets the name and batch boxes, and MaterialInfo is
        /// left untouched.
        /// </summary>
        void DownloadMaterialOutBill()
        {
            if (InitGlobalVars.InitCommonVars.g_MaterialOutBillList == null || InitGlobalVars.InitCommonVars.g_MaterialOutBillList.Count == 0)
            {
                string Bill_Number = "";
                List<MaterialOutBill> nbills = material_inventory.GetMaterialOutHead();
                if (nbills != null && nbills.Count > 0)
                {
                    ArrayList nbillarr = new ArrayList();
                    foreach (MaterialOutBill nbill in nbills) nbillarr.Add(nbill.MIOBillNo);
                    Form_tmp = new Form_select(nbillarr, "出库单号");
                    if (Form_tmp.ShowDialog() != System.Windows.Forms.DialogResult.Yes || ((Form_select)Form_tmp).SelectString1 == "") return;
                    Bill_Number = ((Form_select)Form_tmp).SelectString1;
                }
                else
                {
                    // The typed-number prompt is used only when GetMaterialOutHead returns no
                    // headers.
                    if (Form_input.ShowDialog("请输入出库单号", true, POPUP_BUTTONS.NO) != System.Windows.Forms.DialogResult.Yes || Form_input.ReturnString == "")
                        return;
                    Bill_Number = Form_input.ReturnString;
                }
                InitGlobalVars.InitCommonVars.g_MaterialOutBillList = material_inventory.GetMaterialOutBill(Bill_Number);
                if (InitGlobalVars.InitCommonVars.g_MaterialOutBillList == null || InitGlobalVars.InitCommonVars.g_MaterialOutBillList.Count == 0)
                {
                    Form_popup.ShowDialog("该出库单无物料出库信息,请检查...", POPUP_BUTTONS.OK);
                    return;
                }
            }
            Form_tmp = new Form_material_out();
            if (Form_tmp.ShowDialog() == System.Windows.Forms.DialogResult.Yes && ((Form_material_out)Form_tmp).SelectMaterialOutBill != null)
            {
                try
                {
                    MaterialOutBill Form_MaterialOutBill = ((Form_material_out)Form_tmp).SelectMaterialOutBill;
                    foreach (MaterialOutBill materialOut in InitGlobalVars.InitCommonVars.g_MaterialOutBillList)
                    {
                        if (materialOut.BillDetailEid == Form_MaterialOutBill.BillDetailEid)
                        {
                            SelectMaterialOutBill = materialOut;
                            break;
                        }
                    }
                    TextBox2.Text = SelectMaterialOutBill.Material_Name;
                    TextBox3.Text = SelectMaterialOutBill.Material_Batch;
                }
                catch { }
            }
            
            ShowMaterialBillState();
        }
        /// <summary>
        /// Loads a requisition document once into g_MaterialBillList and opens the line picker.
        /// With IsBack set, the picker is shown but its selection is not copied onto the form.
        /// </summary>
        void DownloadMaterialBill( bool IsBack )
        {
            if (InitGlobalVars.InitCommonVars.g_MaterialBillList == null || InitGlobalVars.InitCommonVars.g_MaterialBillList.Count == 0)
            {
                string Bill_Number = "";
                // A Yes result from the first button leads to typing the number; any other result
                // lists the headers from GetBillHead by Task_ID.
                if (Form_popup.ShowDialog("扫描入库单号还是选择入库单号?", "扫描", "选择") != System.Windows.Forms.DialogResult.Yes)
                {
                    List<MaterialBill> nbills = material_inventory.GetBillHead();
                    ArrayList nbillarr = new ArrayList();
                    foreach (MaterialBill nbill in nbills) nbillarr.Add(nbill.Task_ID);
                    Form_tmp = new Form_select(nbillarr, "领料单号");
                    if (Form_tmp.ShowDialog() != System.Windows.Forms.DialogResult.Yes || ((Form_select)Form_tmp).SelectString1 == "") return;
                    Bill_Number = ((Form_select)Form_tmp).SelectString1;
                }
                else
                {
                    if (Form_input.ShowDialog("请输入领料单号", true, POPUP_BUTTONS.NO) != System.Windows.Forms.DialogResult.Yes || Form_input.ReturnString == "")
                        return;
                    Bill_Number = Form_input.ReturnString;
                }
                InitGlobalVars.InitCommonVars.g_MaterialBillList = material_inventory.GetBill(Bill_Number);
                // The count is read directly, so this path relies on GetBill returning a list
                // rather than null.
                if (InitGlobalVars.InitCommonVars.g_MaterialBillList.Count == 0)
                {
                    Form_popup.ShowDialog(LANG_ID.FORM_POPUP_NOTASKBILL_CAPTION, POPUP_BUTTONS.OK, null);
                    return;
                }
            }

            Form_tmp = new Form_material_bill(IsBack);

            if (Form_tmp.ShowDialog() == System.Windows.Forms.DialogResult.Yes && IsBack == false )
            {
                MaterialBill Form_MaterialBill = ((Form_material_bill)Form_tmp).SelectMaterialBill;
                foreach (MaterialBill materialBill in InitGlobalVars.InitCommonVars.g_MaterialBillList)
                {
                    if (materialBill.BillDetailEid == Form_MaterialBill.BillDetailEid)
                    {
                        SelectMaterialBill = materialBill;
                        break;
                    }
                }
                
                // The form shows the line's name, its FefoBatch value and its store area;
                // MaterialInfo is not changed here.
                TextBox2.Text = SelectMaterialBill.Material_Name;
                TextBox3.Text = SelectMaterialBill.FefoBatch;
                TextBox7.Text = SelectMaterialBill.SArea;
            }

            ShowMaterialBillState();
        } 

    }
}
