/*
 * Turns scanned barcodes into a MaterialInventory record held in the form's MaterialInfo field,
 * shows it in the input controls, and saves finished records locally and, when online, to the
 * server. CheckBarcode builds MaterialInfo from a bare position code, a container code or a
 * delimited barcode laid out by InitCommonVars.g_BarcodeType or g_InBarcodeType, looking positions
 * up in g_MaterialList. UpdateCurrentMaterialInfo then overlays stock data, and UpdateAllInput
 * copies the result into the text boxes and tares the scale. ClearAllInput sets MaterialInfo to
 * null, so UpdateAllInput, which reads it without a null check, must come after a CheckBarcode
 * call. SaveMaterialStore uploads and inserts a record and can queue a label; DownloadStoreInfo
 * refreshes the shared master lists.
 */
using System;
using System.Windows.Forms;
using InitGlobalVars;
using DataAccess;

namespace WELTADOR.Gui
{
    public partial class Form_store : GuiBaseForm
    {
		/// <summary>
		/// Copies stock details from material_store into MaterialInfo and does nothing when
		/// MaterialInfo is null. Weights and units are taken over only while Tare_Weight equals
		/// Net_Weight (both the same string, or both null), so differing weights already read from
		/// a barcode are kept. Every identity, batch, supplier and bill field below is overwritten
		/// whatever material_store holds, null included.
		/// </summary>
		private void UpdateCurrentMaterialInfo(MaterialInventoryState material_store)
        {
            if (MaterialInfo == null)
                return;

            // flag_count "Y" maps to CountFlag "1"; any other value, null included, gives "0".
            MaterialInfo.CountFlag = (material_store.flag_count == "Y") ? "1" : "0";
            if (MaterialInfo.Tare_Weight == MaterialInfo.Net_Weight)
            {
                MaterialInfo.MUnit = material_store.MUnit;
                MaterialInfo.act_unit = material_store.act_unit;
                MaterialInfo.Tare_Weight = material_store.Tare_Weight;
                MaterialInfo.Net_Weight = material_store.Bal_Weight;
                // For counted goods gross is the balance alone with no tare added; otherwise gross
                // is tare plus balance, e.g. tare "0.5" and balance "12" give 12.5.
                if (MaterialInfo.CountFlag == "1")
                    MaterialInfo.Gross_Weight = MaterialInfo.Net_Weight;
                else
                    MaterialInfo.Gross_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight) + weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight)).ToString();
            }

            // Box_Weight is filled from Tag_Weight and Produce_Time from MakeDate; the two types
            // name these fields differently.
            MaterialInfo.Box_Weight = material_store.Tag_Weight;
            MaterialInfo.Material_Code = material_store.Material_Code;
            MaterialInfo.Material_Name = material_store.Material_Name;
            MaterialInfo.Position_Name = material_store.Position_Name;
            MaterialInfo.Material_Batch = material_store.Material_Batch;
            MaterialInfo.Material_Serial = material_store.Material_Serial;
            MaterialInfo.Expire = material_store.Expire;
            MaterialInfo.Supplier_Code = material_store.Supplier_Code;
            MaterialInfo.Supplier_Name = material_store.Supplier_Name;
            MaterialInfo.Store_Area = material_store.Store_Area;
            MaterialInfo.Tag_Flag = material_store.Tag_Flag;
            MaterialInfo.BagCount = material_store.BagCount;
            MaterialInfo.Produce_Time = material_store.MakeDate;
            MaterialInfo.BagType = material_store.BagType;
            MaterialInfo.Container_Code = material_store.Container_Code;
			MaterialInfo.BInfo1 = material_store.BInfo1;
			MaterialInfo.BInfo2 = material_store.BInfo2;
			MaterialInfo.BInfo3 = material_store.BInfo3;
			MaterialInfo.BInfo4 = material_store.BInfo4;
			MaterialInfo.BInfo5 = material_store.BInfo5;
            MaterialInfo.id_supp = material_store.id_supp;
            MaterialInfo.var_supp = material_store.var_supp;
            MaterialInfo.date_bill = material_store.date_bill;
            MaterialInfo.var_bill = material_store.var_bill;
            MaterialInfo.var_store = material_store.var_store;
        }

        /// <summary>
        /// Resets the form for a new scan: drops MaterialInfo, then blanks and re-enables each
        /// TextBox and ComboBox held directly in the form's Controls collection (controls nested in
        /// containers are not visited), and finally empties TextBox9's item list and text.
        /// </summary>
        private void ClearAllInput()
        {
            MaterialInfo = null;
            foreach (Control o in Controls)
            {
                if (o is TextBox || o is ComboBox)
                {
                    o.Text = "";
                    o.Enabled = true;
                }
            }
            TextBox9.Items.Clear();
            TextBox9.Text = "";
        }

        /// <summary>
        /// Fills the input controls from MaterialInfo, which must not be null, locks or hides the
        /// visible numbered combo boxes and applies the record's tare to the scale.
        /// </summary>
        private void UpdateAllInput()
        {
            TextBox1.Text = MaterialInfo.Material_Code;
            TextBox2.Text = MaterialInfo.Material_Name;
            TextBox3.Text = MaterialInfo.Material_Batch;
            TextBox4.Text = MaterialInfo.Expire;
            TextBox5.Text = MaterialInfo.Supplier_Code;
            TextBox6.Text = MaterialInfo.Supplier_Name;

            // TextBox7 takes the record's store area if its current text already contains that
            // area (e.g. text "A1-A2" and area "A1" gives "A1"), or in "分装" and "盘库" modes
            // regardless; otherwise it is blanked. IsNullOrEmpty is tested first so IndexOf never
            // receives a null area.
            if (!string.IsNullOrEmpty(MaterialInfo.Store_Area) && TextBox7.Text.IndexOf(MaterialInfo.Store_Area)>=0)
                TextBox7.Text = MaterialInfo.Store_Area;
            else if (!string.IsNullOrEmpty(MaterialInfo.Store_Area) && g_StoreMode == "分装")
                TextBox7.Text = MaterialInfo.Store_Area;
            else if (!string.IsNullOrEmpty(MaterialInfo.Store_Area) && g_StoreMode == "盘库")
                TextBox7.Text = MaterialInfo.Store_Area;
            else
                TextBox7.Text = "";

            TextBox8.Text = MaterialInfo.Produce_Time;            

            // Each visible ComboBox other than one named TextBox1 must be named "ComboBox" plus a
            // number, since int.Parse reads the suffix and throws on anything else. E.g.
            // "ComboBox3" yields 3: numbers up to FuncCount are disabled, higher ones hidden.
            foreach (Control o in Controls)
            {
                if (o is ComboBox && o.Name != "TextBox1" && ((ComboBox)o).Visible)
                {
                    int nfunc = int.Parse(o.Name.Substring(o.Name.IndexOf("ComboBox") + 8));
                    if (nfunc <= FuncCount)
                        ((ComboBox)o).Enabled = false;
                    else
                        ((ComboBox)o).Visible = false;
                }
            }

            // Only in "入库" mode does the store area stay editable after filling.
            if (g_StoreMode == "入库")
                TextBox7.Enabled = true;

            // Counted goods pass the tare through unchanged; weighed goods convert it from the
            // record's MUnit to ScaleUnit first.
            string sUnit = "0";
            if (MaterialInfo.CountFlag == "1")
                sUnit = MaterialInfo.Tare_Weight;
            else
                sUnit = InitCommonVars.ConvertWeight(MaterialInfo.Tare_Weight, MaterialInfo.MUnit, ScaleUnit).ToString();

            DoScaleKeyboardTare(sUnit, false);
            
        }

        /// <summary>
        /// Returns the part marked 'I' in g_ContainerBarType when barcode splits into exactly as
        /// many parts as that layout, else an empty string. A part marked 'C' must equal
        /// MaterialInfo.Position_Name ignoring case, otherwise a popup is shown and an empty string
        /// returned at once; with MaterialInfo null that check is skipped. An 'I' marker with a
        /// numeric suffix also demands that length, e.g. "I8" accepts only an 8-character part,
        /// while a bare "I" accepts any length.
        /// </summary>
        private string CheckContainerBar(string barcode)
        {
            string ContainerBarCode = "";
            // Both strings are split on every character of g_ContainerBarSplit, not on the string
            // as a whole.
            string[] barcodelist = barcode.Split((InitCommonVars.g_ContainerBarSplit).ToCharArray());
            string[] containerbarlist = (InitCommonVars.g_ContainerBarType).Split((InitCommonVars.g_ContainerBarSplit).ToCharArray());

            // The part-count check sits in the loop condition, so a mismatch skips the loop
            // entirely and yields an empty string.
            for (int i = 0; (barcodelist.Length == containerbarlist.Length) && (i < barcodelist.Length); i++)
            {
                if (containerbarlist[i].IndexOf('C') >= 0)
                {
                    if ((MaterialInfo != null) && (string.Compare(MaterialInfo.Position_Name, barcodelist[i], true) != 0))
                    { 
                        // 库位不匹配
                        Form_popup.ShowDialog("该容器与物料不匹配", POPUP_BUTTONS.OK);
                        return "";
                    }                        
                }
                else if (containerbarlist[i].IndexOf('I') >= 0)
                {
                    if ((containerbarlist[i].Length > 1 && InitCommonVars.IsNumber(containerbarlist[i].Substring(1)) && int.Parse(containerbarlist[i].Substring(1)) == barcodelist[i].Length)
                        || (containerbarlist[i].Length == 1))
                        ContainerBarCode = barcodelist[i];
                        
                }
            }
            return ContainerBarCode;
        }
        /// <summary>
        /// Parses barcode into a new MaterialInfo and returns 0 when nothing matched or a position
        /// check failed, 1 for a known position code or a g_InBarcodeType barcode, and 2 for a
        /// container code or a g_BarcodeType barcode. MaterialInfo is replaced even when 0 is
        /// returned, so callers then see an empty or partly filled record.
        /// </summary>
        private int CheckBarcode(string barcode)
        {
            int ReVal = 0;
            MaterialInfo = new MaterialInventory();

            // A barcode with no separators is first tried as a position name in g_MaterialList,
            // ignoring case; the first match wins and returns 1.
            if (InitCommonVars.CountSepNum(barcode) == 0)
            {                
                foreach (MaterialInfo bar in InitCommonVars.g_MaterialList)
                {
                    if (string.Compare(bar.Position_Name, barcode, true) == 0)
                    {
                        MaterialInfo.Material_Code = bar.Material_Code;
                        MaterialInfo.Material_Name = bar.Material_Name;
                        MaterialInfo.Position_Name = bar.Position_Name;
                        MaterialInfo.Box_Weight = bar.Box_Weight;
                        MaterialInfo.Box_Tare = bar.Box_Tare;
                        MaterialInfo.BagType = bar.BagType;

                        // A non-numeric box weight or tare sets both to "0", which then marks the
                        // item as counted below.
                        if (!InitCommonVars.IsNumber(MaterialInfo.Box_Weight) || !InitCommonVars.IsNumber(MaterialInfo.Box_Tare))
                        {
                            MaterialInfo.Box_Tare = MaterialInfo.Box_Weight = "0";
                        }
                                                
                        // Weights are set here from the master box data, converted from kg to
                        // ScaleUnit, only when there is no scale or the sampling rate is zero;
                        // otherwise they are not set by this branch.
                        if (ScaleCount==0 || (InitCommonVars.IsNumber(bar.SamplingRate) && Double.Parse(bar.SamplingRate) == 0))
                        {
                            MaterialInfo.Net_Weight = InitCommonVars.ConvertWeight(MaterialInfo.Box_Weight, "kg", ScaleUnit).ToString();
                            MaterialInfo.Tare_Weight = InitCommonVars.ConvertWeight(MaterialInfo.Box_Tare, "kg", ScaleUnit).ToString();
                            MaterialInfo.Gross_Weight = (weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight) + weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                            MaterialInfo.MUnit = InitCommonVars.ConvertUnit(ScaleUnit);

                            if (MaterialInfo.MUnit == "0")
                                MaterialInfo.act_unit = "g";
                            else if (MaterialInfo.MUnit == "1")
                                MaterialInfo.act_unit = "kg";
                        }
                        // Zero box weight and tare mark a counted item; otherwise, with a scale
                        // present, a nonzero box tare is sent to the scale as its tare.
                        if (MaterialInfo.Box_Weight == "0" && MaterialInfo.Box_Tare == "0")
                            MaterialInfo.CountFlag = "1";
                        else if (ScaleCount > 0 && MaterialInfo.Box_Tare != "0")
                            DoScaleKeyboardTare(MaterialInfo.Box_Tare, true);

                        return 1;
                    }
                }
            }
            
            // When the position lookup fails, a valid container code stores the whole barcode as
            // the serial and returns 2.
            if (CheckContainerBar(barcode) != "")
            {
                MaterialInfo.Material_Serial = barcode;
                return 2;
            }

            // With fewer separators than g_BarcodeType, the operator is asked for a serial, which
            // is appended after g_BarcodeSplit so the count may then match; a cancel or an empty
            // answer leaves barcode unchanged and it falls through to the layout checks.
            if (InitCommonVars.CountSepNum(barcode) < InitCommonVars.CountSepNum(InitCommonVars.g_BarcodeType))
            {
                //该货标无唯一性，需要输入序列号
                if (Form_input.ShowDialog(LANG_ID.FORM_INPUT_MATERIALSERIAL_CAPTION, true) == DialogResult.Yes)
                {
                    if (Form_input.ReturnString != "")
                        barcode = barcode + InitCommonVars.g_BarcodeSplit + Form_input.ReturnString;
                }
                
            }
            // Parts are assigned by position from the g_BarcodeType layout; each layout part goes
            // to the first branch whose letter it contains, tested in the order C, B, T, G, S, E,
            // and parts with none of these letters are ignored.
            if (InitCommonVars.CountSepNum(barcode) == InitCommonVars.CountSepNum(InitCommonVars.g_BarcodeType))
            {
                // barcodelist and barcodetype are indexed together, relying on the equal separator
                // counts just checked.
                string [] barcodelist = barcode.Split((InitCommonVars.g_BarcodeSplit).ToCharArray());
                string [] barcodetype = (InitCommonVars.g_BarcodeType).Split((InitCommonVars.g_BarcodeSplit).ToCharArray());

                ReVal = 2;

                for (int i = 0; i <= InitCommonVars.CountSepNum(barcode); i++)
                {
                    if (barcodetype[i].IndexOf('C')>=0)
                    {
                        // 库位号
                        if (InitCommonVars.g_BarcodeType.IndexOf('S')>=0)
                        {
                            MaterialInfo.Material_Code = barcodelist[i];
                            MaterialInfo.Position_Name = barcodelist[i];
                        }
                        else
                        {
                            foreach (MaterialInfo bar in InitCommonVars.g_MaterialList)
                            {
                                if (string.Compare(bar.Position_Name, barcodelist[i], true) == 0)
                                {
                                    MaterialInfo.Material_Code = bar.Material_Code;
                                    MaterialInfo.Material_Name = bar.Material_Name;
                                    MaterialInfo.Position_Name = bar.Position_Name;
                                    MaterialInfo.Box_Weight = bar.Box_Weight;
                                    MaterialInfo.BagType = bar.BagType;
                                    break;
                                }
                            }
                            // A position absent from g_MaterialList leaves Position_Name without a
                            // matching value, so the result becomes 0 and the remaining parts are
                            // not read.
                            if (string.Compare(MaterialInfo.Position_Name, barcodelist[i], true) != 0)
                            {
                                // 库位不匹配
                                ReVal = 0;
                                break;
                            }
                        }
                    }
                    else if (barcodetype[i].IndexOf('B') >=0)
                    {
                        // 批号
                        MaterialInfo.Material_Batch = barcodelist[i];
                    }
                    else if (barcodetype[i].IndexOf('T')>=0 && InitCommonVars.g_BarcodeType.IndexOf('S') < 0)
                    {
                        // 皮重
                        MaterialInfo.Tare_Weight = barcodelist[i];
                    }
                    else if (barcodetype[i].IndexOf('G')>=0 && InitCommonVars.g_BarcodeType.IndexOf('S') < 0)
                    {
                        // 毛重
                        MaterialInfo.Gross_Weight = barcodelist[i];
                    }
                    else if (barcodetype[i].IndexOf('S')>=0)
                    {
                        // 序列号
                        MaterialInfo.Material_Serial = barcodelist[i];
                    }
                    else if (barcodetype[i].IndexOf('E')>=0)
                    {
                        // A six-character expiry gets "20" prepended, giving eight characters;
                        // other lengths are stored as scanned.
                        if (barcodelist[i].Length == 6)
                            barcodelist[i] = "20" + barcodelist[i];
                        // 过期时间
                        MaterialInfo.Expire = barcodelist[i];
                    }
                }
            }
            else if (InitCommonVars.CountSepNum(barcode) == InitCommonVars.CountSepNum(InitCommonVars.g_InBarcodeType))
            {
                // Tried only when the g_BarcodeType count did not match; this layout returns 1,
                // reads the box tare from the master list and may carry a net weight.
                string[] barcodelist = barcode.Split((InitCommonVars.g_BarcodeSplit).ToCharArray());
                string[] barcodetype = (InitCommonVars.g_InBarcodeType).Split((InitCommonVars.g_BarcodeSplit).ToCharArray());
                
                ReVal = 1;

                for (int i = 0; i <= InitCommonVars.CountSepNum(barcode); i++)
                {
                    if (barcodetype[i].IndexOf('C') >= 0)
                    {
                        // 库位条码
                        foreach (MaterialInfo bar in InitCommonVars.g_MaterialList)
                        {
                            if (string.Compare(bar.Position_Name, barcodelist[i], true) == 0)
                            {
                                MaterialInfo.Material_Code = bar.Material_Code;
                                MaterialInfo.Material_Name = bar.Material_Name;
                                MaterialInfo.Position_Name = bar.Position_Name;
                                MaterialInfo.Box_Weight = bar.Box_Weight;
                                // Here the master box tare becomes Tare_Weight, which a later 'T'
                                // part can overwrite and the 'N' branch converts.
                                MaterialInfo.Tare_Weight = bar.Box_Tare;
                                MaterialInfo.BagType = bar.BagType;
                                break;
                            }
                        }

                        if (string.Compare(MaterialInfo.Position_Name, barcodelist[i], true) != 0)
                        {
                            // 库位不匹配
                            ReVal = 0;
                            break;
                        }
                    }
                    else if (barcodetype[i].IndexOf('B') >= 0)
                    {
                        // 批号
                        MaterialInfo.Material_Batch = barcodelist[i];
                    }
                    else if (barcodetype[i].IndexOf('T') >= 0 && InitCommonVars.g_InBarcodeType.IndexOf('S') < 0)
                    {
                        // 皮重
                        MaterialInfo.Tare_Weight = barcodelist[i];
                    }
                    else if (barcodetype[i].IndexOf('G') >= 0 && InitCommonVars.g_InBarcodeType.IndexOf('S') < 0)
                    {
                        // 毛重
                        MaterialInfo.Gross_Weight = barcodelist[i];
                    }
                    else if (barcodetype[i].IndexOf('N') >= 0 && InitCommonVars.g_InBarcodeType.IndexOf('S') < 0)
                    {
                        // 净重
                        if (InitCommonVars.IsNumber(barcodelist[i]))
                        {
                            // The net weight is used only when numeric. A non-numeric tare falls
                            // back to "0.5" unconverted, a numeric one is converted from
                            // g_InBarcodeUnit to ScaleUnit; e.g. tare "0.5" and net "10" in scale
                            // units give gross 10.5.
                            if (!InitCommonVars.IsNumber(MaterialInfo.Tare_Weight))
                                MaterialInfo.Tare_Weight = "0.5";
                            else
                                MaterialInfo.Tare_Weight = InitCommonVars.ConvertWeight(MaterialInfo.Tare_Weight, InitCommonVars.g_InBarcodeUnit, ScaleUnit).ToString();

                            MaterialInfo.Net_Weight = InitCommonVars.ConvertWeight(barcodelist[i], InitCommonVars.g_InBarcodeUnit, ScaleUnit).ToString();
                            MaterialInfo.Gross_Weight =  (weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight) + weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();                            
                            MaterialInfo.MUnit = InitCommonVars.ConvertUnit(ScaleUnit);

                            // MUnit "0" pairs with act_unit "g" and "1" with "kg"; other values
                            // leave act_unit as it was.
                            if (MaterialInfo.MUnit == "0")
                                MaterialInfo.act_unit = "g";
                            else if (MaterialInfo.MUnit == "1")
                                MaterialInfo.act_unit = "kg";

                        }
                    }
                    else if (barcodetype[i].IndexOf('S') >= 0)
                    {
                        // 序列号
                        MaterialInfo.Material_Serial = barcodelist[i];
                    }
                    else if (barcodetype[i].IndexOf('E') >= 0)
                    {
                        if (barcodelist[i].Length == 6)
                            barcodelist[i] = "20" + barcodelist[i];
                        // 过期时间
                        MaterialInfo.Expire = barcodelist[i];
                    }
                }
            }

            // Stays 0 when neither layout matched the separator count.
            return ReVal;
        }

        /// <summary>
        /// Saves material_in and returns true in every case; failures only show popups. Online and
        /// not in MFS.LABEL mode it uploads first, marks Upload "1" on success and then inserts
        /// locally either way; otherwise it only inserts, marking Upload "1" in label mode. Each
        /// local insert is tried up to twice. With PrintLabel the Clone() result is stored as
        /// LastMaterialInfo and queued for printing, and the bill state is refreshed and shown
        /// last.
        /// </summary>
        private bool SaveMaterialStore(MaterialInventory material_in, bool PrintLabel, bool RefreshFlag = false)
        {
            if (InitCommonVars.g_OnOffLine == "Online" && (InitCommonVars.g_MfsType != MFS.LABEL))
            {
                int retry = 3;
                AccessResult result = AccessResult.FAIL;

                if (g_StoreMode == "入库")
                {
                    // In "入库" mode a null bill number becomes empty and the bill time is stamped
                    // with the current local time before saving.
                    material_in.var_bill = (material_in.var_bill == null) ? "" : material_in.var_bill;
                    material_in.date_bill = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                }

                // Pre-decrementing from 3 allows at most two upload attempts; a timeout shows a
                // popup before the next try, while other failures retry without one.
                while (--retry > 0 && result != AccessResult.SUCCESS)
                {
                    result = material_inventory.Upload(material_in);

                    if (result == AccessResult.TIMEOUT)
                    {
                        Form_popup.ShowDialog("上传数据超时,按'确定'再次上传", POPUP_BUTTONS.OK);
                    }
                }

                if(result != AccessResult.SUCCESS)
                {
                    Form_popup.Show("无法执行该操作:" + database.ErrorMessage, 3);
                }
                else
                    material_in.Upload = "1";
                // The local insert runs whether or not the upload succeeded, so a failed upload
                // leaves Upload as it was in the stored row.
                if (!material_inventory.Insert(material_in))
                {
                    if (!material_inventory.Insert(material_in))
                    {
                        // 保存失败
                        Form_popup.Show(LANG_ID.FORM_POPUP_SAVEDATA_FAIL, 1);
                    }
                }
            }
            else
            {
                if (g_StoreMode == "入库")
                {
                    material_in.var_bill = (material_in.var_bill == null) ? "" : material_in.var_bill;
                    material_in.date_bill = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                }

                if (InitCommonVars.g_MfsType == MFS.LABEL)
                    material_in.Upload = "1";
                if (!material_inventory.Insert(material_in))
                {
                    if (!material_inventory.Insert(material_in))
                    {
                        // 保存失败
                        Form_popup.Show(LANG_ID.FORM_POPUP_SAVEDATA_FAIL, 1);
                    }
                }
            }
            if (PrintLabel)
            {

                // The Clone() result, not material_in itself, is kept and handed to the print
                // queue.
                LastMaterialInfo = material_in.Clone();
                PrintProcess.printProcess.AddPrintData(LastMaterialInfo, false);


            }
            UpdateMaterialBillState(RefreshFlag);
            ShowMaterialBillState();
            return true;
        }

        /// <summary>
        /// After confirmation and a network test, downloads material, supplier, location and lock
        /// data, then reloads the first three into the shared InitCommonVars lists that
        /// CheckBarcode reads. A failed network test shows an error and returns before ShowClose,
        /// leaving the lists as they were.
        /// </summary>
        private void DownloadStoreInfo()
        {
            if (Form_popup.ShowDialog(LANG_ID.FORM_POPUP_DOWNLOADSTORE_CONFIRM, POPUP_BUTTONS.OKCancel, null) == DialogResult.Yes)
            {
                Form_popup.Show(LANG_ID.FORM_POPUP_DOWNLOADSTORE_CAPTION);
                if (!NetProcess.Test_Network())
                {
                    // 网络未连接
                    Form_popup.ShowDialog(LANG_ID.FORM_POPUP_NETWORKERROR_CAPTION, POPUP_BUTTONS.OK, null);
                    return;
                }
                material_info.Download();
                supplier_info.Download();
                material_inventory_location.Download("");
                lock_info.Download("");
                
                
                // The lists are reloaded only after all four downloads; the lock data is
                // downloaded but not loaded into a shared list here.
                InitCommonVars.g_MaterialList = material_info.Load();
                InitCommonVars.g_SupplierList = supplier_info.Load();
                InitCommonVars.g_LocationList = material_inventory_location.Load();

                Form_popup.ShowClose();
            }
        }
    }
}
