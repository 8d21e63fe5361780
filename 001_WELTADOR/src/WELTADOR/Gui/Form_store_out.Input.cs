/*
 * Drives the weighing form's input side. A timer tick watches the scale, and once the net weight
 * holds above the material's box weight it fills and saves a record automatically. The mode in
 * g_StoreMode picks the soft-key layout, the Label11 caption and which bill list is shown and
 * updated. Input helpers normalize dates, check batch locks, suppliers, containers and store
 * areas, and copy text boxes into the shared MaterialInfo object. UpdateMaterialFromInput and the
 * UpdateCurrentMaterialInfo overloads must fill MaterialInfo before it is saved and before
 * UpdateMaterialBillState adds the weighing to the selected bill line.
 */
using MtControls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace WELTADOR.Gui
{
    public partial class Form_store_out : GuiBaseForm
    {
        /// <summary>
        /// Draws the shared background image at the top-left corner when one is loaded; otherwise
        /// only the default painting happens.
        /// </summary>
        private void Form_store_out_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            if (InitGlobalVars.InitCommonVars.BackImg != null)
                e.Graphics.DrawImage(InitGlobalVars.InitCommonVars.BackImg, new Point(0, 0));
        }

        /// <summary>
        /// Each tick runs a small state machine on SteadyState: 0 is armed, 1 is counting stable
        /// ticks, and -1 means a label was just printed.
        /// </summary>
        private void Timer1_Tick(object sender, EventArgs e)
        {
            // This runs on every tick, including ticks that the guard below skips.
            CheckLockEvent(Timer1);

            // Interlocked.Exchange sets the flag to 1 and returns the old value, so only a tick
            // that finds 0 enters the body. A tick that fires while an earlier one is still
            // inside, for example while a popup is pumping messages, is skipped instead of running
            // the save twice.
            if (System.Threading.Interlocked.Exchange(ref enter_timer_flag, 1) == 0)
            {
                //自动打印标签
                if (AutoPrintLabelFlag && !IsScaleMotion() && IsScaleNetMode() && CheckInputComplete())
                {
                    // Element 1 is parsed as the net reading and element 3 is compared with "g" as
                    // its unit.
                    string[] _Weight = GetScaleDisplayGNTUTSinfo();
                    if (InitGlobalVars.InitCommonVars.IsNumber(_Weight[1]))
                    {
                        decimal _NetWeight = DataAccess.weight_info_m.ChangeDataToD(_Weight[1]);
                        // Grams become kilograms, so a reading of 2500 g gives 2.5.
                        if (_Weight[3] == "g") _NetWeight /= 1000;
                        // Type 1, captioned "(去重模式)" in ShowCurrentStoreMode, negates the reading
                        // so that weight taken off the scale counts as positive; a display of -1.2
                        // becomes 1.2.
                        if (AutoPrintLabelType == 1) _NetWeight = -_NetWeight;

                        // The state returns to 0 only when the net reading is exactly zero, so
                        // after a print a new cycle can start only once the net reads zero again.
                        if (SteadyState != 0 && _NetWeight == 0) //重量值被清除
                        {
                            SteadyState = 0;
                        }
                        else if ((SteadyState == 0 && _NetWeight > DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Box_Weight)))
                        {
                            SteadyState = 1;
                            SteadyTimer = 0;
                        }
                        else if ((SteadyState == 1 && ++SteadyTimer >= 5))
                        {
                            // With -1, neither the arming branch nor the counting branch matches
                            // until the weight is cleared to zero.
                            SteadyState = -1;

                            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTLABEL_CAPTION);

                            // The same new serial is used as both the weighing serial and the
                            // material serial.
                            MaterialInfo.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                            MaterialInfo.Material_Serial = MaterialInfo.Weight_Serial;
                            MaterialInfo.Net_Weight = _NetWeight.ToString();
                            // The tare defaults to "0". It is replaced by the numeric Box_Tare of
                            // each g_MaterialList entry whose Position_Name matches, so the last
                            // match wins.
                            MaterialInfo.Tare_Weight = "0";
                            foreach (DataAccess.MaterialInfo Step in InitGlobalVars.InitCommonVars.g_MaterialList)
                            {
                                if (Step.Position_Name == MaterialInfo.Position_Name && InitGlobalVars.InitCommonVars.IsNumber(Step.Box_Tare))
                                    MaterialInfo.Tare_Weight = Step.Box_Tare;
                            }
                           
                            // Gross is net plus tare; for example, net 2.5 and tare 0.3 give
                            // "2.8".
                            MaterialInfo.Gross_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight) + DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                            MaterialInfo.IO_Flag = "0";

                            // Fills the default quantity and unit, the operator and terminal data,
                            // and the bill references before the record is saved.
                            UpdateCurrentMaterialInfo();

                            // Only a successful save clears the serial and tares the active scale.
                            // Taring with the load still on brings the net reading back to zero,
                            // which returns SteadyState to 0 for the next load.
                            if (SaveMaterialStore(MaterialInfo, true, false))
                            {
                                MaterialInfo.Material_Serial = "";
                                DoScalePushButtonTare(GetActiveScaleNo(), false);
                            }
                            // The progress popup is closed whether or not the save succeeded.
                            Form_popup.ShowClose();
                        }
                    }
                }

                // Releases the guard so later ticks can enter again.
                System.Threading.Interlocked.Exchange(ref enter_timer_flag, 0);
            }
        }

        /// <summary>
        /// Each layout is an 18-slot image list handed to the soft-key control with the same
        /// Form_store_out_KeyUp handler; an empty string leaves that slot blank.
        /// </summary>
        private void ShowCurrentSoftKey()
        {
            if (g_StoreMode == "入库")
            {
                // In "入库" the auto-print flag only changes slot 0 ("关闭" to "退出") and slot 9 ("开始"
                // to "结束").
                if (!AutoPrintLabelFlag)
                    softKeyControl1.SetFormSoftKeys(
                        new List<string>
                            { "关闭.PNG","", "清空.PNG", "下载.PNG", "清皮.PNG", "秤台.PNG", "清零.PNG", "去皮.PNG", "打印.PNG", "开始.PNG", "补打.PNG",
              "数字.PNG","输入.PNG","连打.PNG","包数.PNG","测试.PNG","设置.PNG","汇总.PNG" }, Form_store_out_KeyUp);
                else
                    softKeyControl1.SetFormSoftKeys(
                        new List<string>
                            { "退出.PNG","", "清空.PNG", "下载.PNG", "清皮.PNG", "秤台.PNG", "清零.PNG", "去皮.PNG", "打印.PNG", "结束.PNG", "补打.PNG",
              "数字.PNG","输入.PNG","连打.PNG","包数.PNG","测试.PNG","设置.PNG","汇总.PNG" }, Form_store_out_KeyUp);
            }
            else if (g_StoreMode == "领料")
            {
                // "领料" adds "选择" in slot 1 and leaves slots 13 and 14 blank.
                softKeyControl1.SetFormSoftKeys(
                    new List<string>
                        { "退出.PNG", "选择.PNG", "清空.PNG", "下载.PNG", "清皮.PNG", "秤台.PNG", "清零.PNG", "去皮.PNG", "打印.PNG", "开始.PNG", "补打.PNG",
          "数字.PNG","输入.PNG","","","测试.PNG","设置.PNG","汇总.PNG" }, Form_store_out_KeyUp);
            }
            else if (g_StoreMode == "盘库")
            {
                // "盘库" puts "库存" in slot 9 and "解锁" in slot 13.
                softKeyControl1.SetFormSoftKeys(
                    new List<string>
                        { "退出.PNG", "选择.PNG", "清空.PNG", "下载.PNG", "清皮.PNG", "秤台.PNG", "清零.PNG", "去皮.PNG", "打印.PNG", "库存.PNG", "补打.PNG",
          "数字.PNG","输入.PNG","解锁.PNG","","测试.PNG","设置.PNG","汇总.PNG" }, Form_store_out_KeyUp);
            }
            else
            {
                // Every other mode, "出库" included, gets this default layout.
                softKeyControl1.SetFormSoftKeys(
                    new List<string>
                        { "关闭.PNG", "", "清空.PNG", "下载.PNG", "清皮.PNG", "秤台.PNG", "清零.PNG", "去皮.PNG", "打印.PNG", "开始.PNG", "补打.PNG",
          "数字.PNG","输入.PNG","","","测试.PNG","设置.PNG","汇总.PNG" }, Form_store_out_KeyUp);
            }
        }

        /// <summary>
        /// Sets the Label11 caption for the current mode; a mode not listed leaves the previous
        /// text in place.
        /// </summary>
        private void ShowCurrentStoreMode()
        {
            if (g_StoreMode == "入库")
            {
                Label11.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_STORE_LABEL11_TEXT1);
                if (AutoPrintLabelFlag)
                {
                    // Only AutoPrintLabelType 0 and 1 add a suffix; any other value leaves the
                    // base caption.
                    if (AutoPrintLabelFlag && AutoPrintLabelType == 0)
                        Label11.Text += "(加重模式)";
                    else if (AutoPrintLabelFlag && AutoPrintLabelType == 1)
                        Label11.Text += "(去重模式)";
                }
            }
            else if (g_StoreMode == "出库")
            {
                // "出库" starts with an empty caption; ShowMaterialBillState may fill it from the
                // out-bill list.
                Label11.Text = "";
            }
            else if (g_StoreMode == "领料")
            {
                Label11.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_STORE_LABEL11_TEXT3);
            }
            else if (g_StoreMode == "盘库")
            {
                Label11.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_STORE_LABEL11_TEXT4);
            }
            else if (g_StoreMode == "分装")
            {
                Label11.Text = "仓库模式:分装";
            }
            else if (g_StoreMode == "上料")
            {
                Label11.Text = "仓库模式:上料";
            }
            else if (g_StoreMode == "脱包")
            {
                Label11.Text = "仓库模式:脱包";
            }
            else if (g_StoreMode == "零星出库")
            {
                Label11.Text = "仓库模式:零星出库";
            }

            // The bold font is applied for every mode, including ones that left the text
            // unchanged.
            Label11.Font = fontBold30;
        }

        /// <summary>
        /// For the three bill modes with a non-empty list, replaces the Label11 caption with
        /// progress text in the smaller font. The text shows the bill number from the first row,
        /// the count of rows with Status "1" over the total, and the selected line's quantity pair.
        /// With 3 rows, 1 done, and a selected Rec_Qty of "4" and BagQty of "10", it reads "物料:1/3
        /// 数量:4/10". An empty or null list leaves the caption unchanged.
        /// </summary>
        private void ShowMaterialBillState()
        {
            if (g_StoreMode == "入库")
            {
                if (InitGlobalVars.InitCommonVars.g_MaterialInBillList != null && InitGlobalVars.InitCommonVars.g_MaterialInBillList.Count > 0)
                {
                    int Sum = 0;
                    double QtySum = 0, BagQtySum = 0;
                    // double.Parse throws on an empty or non-numeric Rec_Qty or BagQty in any row,
                    // and nothing in this method catches it.
                    foreach (DataAccess.MaterialInBill Step in InitGlobalVars.InitCommonVars.g_MaterialInBillList)
                    {
                        if (Step.Status == "1") Sum++;

                        QtySum += double.Parse(Step.Rec_Qty);
                        BagQtySum += double.Parse(Step.BagQty);
                    }
                    Label11.Text = string.Format("入库单:{0} 物料:{1}/{2} 数量:{3}/{4}", InitGlobalVars.InitCommonVars.g_MaterialInBillList[0].MIOBillNo, Sum, InitGlobalVars.InitCommonVars.g_MaterialInBillList.Count, 
                        SelectMaterialInBill == null ? 0 : double.Parse(SelectMaterialInBill.Rec_Qty), SelectMaterialInBill == null ? 0 : double.Parse(SelectMaterialInBill.BagQty));

                    Label11.Font = fontRegular18;
                }
            }
            else if (g_StoreMode == "出库")
            {
                if (InitGlobalVars.InitCommonVars.g_MaterialOutBillList != null && InitGlobalVars.InitCommonVars.g_MaterialOutBillList.Count > 0)
                {
                    int Sum = 0;
                    double QtySum = 0, BagQtySum = 0;
                    foreach (DataAccess.MaterialOutBill Step in InitGlobalVars.InitCommonVars.g_MaterialOutBillList)
                    {
                        if (Step.Status == "1") Sum++;

                        QtySum += double.Parse(Step.Rec_Qty);
                        BagQtySum += double.Parse(Step.BagQty);
                    }
                    Label11.Text = string.Format("出库单:{0} 物料:{1}/{2} 数量:{3}/{4}", InitGlobalVars.InitCommonVars.g_MaterialOutBillList[0].MIOBillNo, Sum, InitGlobalVars.InitCommonVars.g_MaterialOutBillList == null ? 0 : InitGlobalVars.InitCommonVars.g_MaterialOutBillList.Count,
                        SelectMaterialOutBill == null ? 0 : double.Parse(SelectMaterialOutBill.Rec_Qty), SelectMaterialOutBill == null ? 0 : double.Parse(SelectMaterialOutBill.BagQty));
                    Label11.Font = fontRegular18;
                }
            }
            else if (g_StoreMode == "领料")
            {
                // Pick bills use Task_ID as the bill number and Out_Qty/Qty as the quantity pair.
                if (InitGlobalVars.InitCommonVars.g_MaterialBillList != null && InitGlobalVars.InitCommonVars.g_MaterialBillList.Count > 0)
                {
                    int Sum = 0;
                    double QtySum = 0, BagQtySum = 0;
                    foreach (DataAccess.MaterialBill Step in InitGlobalVars.InitCommonVars.g_MaterialBillList)
                    {
                        if (Step.Status == "1") Sum++;

                        QtySum += double.Parse(Step.Out_Qty);
                        BagQtySum += double.Parse(Step.Qty);
                    }
                    Label11.Text = string.Format("领库单:{0} 物料:{1}/{2} 数量:{3}/{4}", InitGlobalVars.InitCommonVars.g_MaterialBillList[0].Task_ID, Sum, InitGlobalVars.InitCommonVars.g_MaterialBillList.Count,
                        SelectMaterialBill == null ? 0 : double.Parse(SelectMaterialBill.Out_Qty), SelectMaterialBill == null ? 0 : double.Parse(SelectMaterialBill.Qty));
                    Label11.Font = fontRegular18;
                }
            }
        }

        /// <summary>
        /// With RefreshFlag true, reloads the whole bill list for the selected bill. Otherwise it
        /// adds this weighing to the selected line in memory and marks the line complete when its
        /// target is met. It returns true only when every row in the list has Status "1". It
        /// returns false when a row is open, the selection or MaterialInfo is null, or anything
        /// throws. Modes other than the three bill modes return true.
        /// </summary>
        private bool UpdateMaterialBillState(bool RefreshFlag)
        {
            bool ret = true;

            try
            {
                if (g_StoreMode == "入库")
                {
                    if (SelectMaterialInBill == null || MaterialInfo == null) return false;

                    if (RefreshFlag)
                        InitGlobalVars.InitCommonVars.g_MaterialInBillList = DataAccess.material_inventory.GetMaterialInBill(SelectMaterialInBill.MIOBillNo);
                    else
                    {
                        // Accumulates quantity and weight. Rec_Qty "2" plus Qty "1" gives "3", and
                        // the net weight is converted from MaterialInfo.MUnit into the line's
                        // MUnit before it is added to Rec_Weight.
                        SelectMaterialInBill.Rec_Qty = (DataAccess.weight_info_m.ChangeDataToD(SelectMaterialInBill.Rec_Qty) + DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Qty)).ToString();
                        SelectMaterialInBill.Rec_Weight = (DataAccess.weight_info_m.ChangeDataToD(SelectMaterialInBill.Rec_Weight) + InitGlobalVars.InitCommonVars.ConvertWeight(MaterialInfo.Net_Weight, MaterialInfo.MUnit, SelectMaterialInBill.MUnit)).ToString();

                        // A positive In_Weight makes the line complete once Rec_Weight reaches it;
                        // for example, 49.8 against 50 is still open. A zero In_Weight falls back
                        // to quantity, so BagQty 10 completes at Rec_Qty 10. A negative In_Weight
                        // matches neither rule.
                        if ((DataAccess.weight_info_m.ChangeDataToD(SelectMaterialInBill.In_Weight) > decimal.Zero &&
                            DataAccess.weight_info_m.ChangeDataToD(SelectMaterialInBill.Rec_Weight) >= DataAccess.weight_info_m.ChangeDataToD(SelectMaterialInBill.In_Weight)) ||
                            (DataAccess.weight_info_m.ChangeDataToD(SelectMaterialInBill.In_Weight) == decimal.Zero &&
                            DataAccess.weight_info_m.ChangeDataToD(SelectMaterialInBill.Rec_Qty) >= DataAccess.weight_info_m.ChangeDataToD(SelectMaterialInBill.BagQty)))
                            SelectMaterialInBill.Status = "1";
                    }

                    // The scan sees the new Status of the selected line only if that same object
                    // is in g_MaterialInBillList.
                    foreach (DataAccess.MaterialInBill Step in InitGlobalVars.InitCommonVars.g_MaterialInBillList)
                    {
                        if (Step.Status != "1")
                        {
                            ret = false;
                            break;
                        }
                    }

                    // A finished bill shows only the message. A finished line with the bill still
                    // open also calls DownloadMaterialInBill.
                    if (ret)
                    {
                        Form_popup.Show("该入库单已完成,请选择其它入库单入库", 0.5);
                    }
                    else if (SelectMaterialInBill.Status == "1")
                    {
                        Form_popup.Show("该物料已完成入库,请选择其它物料入库", 0.5);
                        DownloadMaterialInBill();
                    }
                }
                else if (g_StoreMode == "出库")
                {
                    // Out bills follow the same pattern, with Out_Weight as the weight target and
                    // BagQty as the quantity target.
                    if (SelectMaterialOutBill == null || MaterialInfo == null) return false;

                    if (RefreshFlag)
                        InitGlobalVars.InitCommonVars.g_MaterialOutBillList = DataAccess.material_inventory.GetMaterialOutBill(SelectMaterialOutBill.MIOBillNo);
                    else
                    {
                        SelectMaterialOutBill.Rec_Qty = (DataAccess.weight_info_m.ChangeDataToD(SelectMaterialOutBill.Rec_Qty) + DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Qty)).ToString();
                        SelectMaterialOutBill.Rec_Weight = (DataAccess.weight_info_m.ChangeDataToD(SelectMaterialOutBill.Rec_Weight) + InitGlobalVars.InitCommonVars.ConvertWeight(MaterialInfo.Net_Weight, MaterialInfo.MUnit, SelectMaterialOutBill.MUnit)).ToString();

                        if ((DataAccess.weight_info_m.ChangeDataToD(SelectMaterialOutBill.Out_Weight) > decimal.Zero &&
                            DataAccess.weight_info_m.ChangeDataToD(SelectMaterialOutBill.Rec_Weight) >= DataAccess.weight_info_m.ChangeDataToD(SelectMaterialOutBill.Out_Weight)) ||
                            (DataAccess.weight_info_m.ChangeDataToD(SelectMaterialOutBill.Out_Weight) == decimal.Zero &&
                            DataAccess.weight_info_m.ChangeDataToD(SelectMaterialOutBill.Rec_Qty) >= DataAccess.weight_info_m.ChangeDataToD(SelectMaterialOutBill.BagQty)))
                            SelectMaterialOutBill.Status = "1";
                    }

                    foreach (DataAccess.MaterialOutBill Step in InitGlobalVars.InitCommonVars.g_MaterialOutBillList)
                    {
                        if (Step.Status != "1")
                        {
                            ret = false;
                            break;
                        }
                    }

                    if (ret)
                    {
                        Form_popup.Show("该出库单已完成,请选择其它出库单出库", 0.5);
                    }
                    else if (SelectMaterialOutBill.Status == "1")
                    {
                        Form_popup.Show("该物料已完成出库,请选择其它物料出库", 0.5);
                        DownloadMaterialOutBill();
                    }
                }
                else if (g_StoreMode == "领料")
                {
                    // Pick bills accumulate into Out_Qty/Out_Weight and compare against
                    // Need_Weight, or against Qty when Need_Weight is zero.
                    if (SelectMaterialBill == null || MaterialInfo == null) return false;

                    if (RefreshFlag)
                        InitGlobalVars.InitCommonVars.g_MaterialBillList = DataAccess.material_inventory.GetBill(SelectMaterialBill.Task_ID);
                    else
                    {
                        SelectMaterialBill.Out_Qty = (DataAccess.weight_info_m.ChangeDataToD(SelectMaterialBill.Out_Qty) + DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Qty)).ToString();
                        SelectMaterialBill.Out_Weight = (DataAccess.weight_info_m.ChangeDataToD(SelectMaterialBill.Out_Weight) + InitGlobalVars.InitCommonVars.ConvertWeight(MaterialInfo.Net_Weight, MaterialInfo.MUnit, SelectMaterialBill.MUnit)).ToString();

                        if ((DataAccess.weight_info_m.ChangeDataToD(SelectMaterialBill.Need_Weight) > decimal.Zero &&
                            DataAccess.weight_info_m.ChangeDataToD(SelectMaterialBill.Out_Weight) >= DataAccess.weight_info_m.ChangeDataToD(SelectMaterialBill.Need_Weight)) ||
                            (DataAccess.weight_info_m.ChangeDataToD(SelectMaterialBill.Need_Weight) == decimal.Zero &&
                            DataAccess.weight_info_m.ChangeDataToD(SelectMaterialBill.Out_Qty) >= DataAccess.weight_info_m.ChangeDataToD(SelectMaterialBill.Qty)))
                            SelectMaterialBill.Status = "1";
                    }

                    foreach (DataAccess.MaterialBill Step in InitGlobalVars.InitCommonVars.g_MaterialBillList)
                    {
                        if (Step.Status != "1")
                        {
                            ret = false;
                            break;
                        }
                    }

                    if (ret)
                    {
                        Form_popup.Show("该领料单已完成,请选择其它领料单领料", 0.5);
                    }
                    else if (SelectMaterialBill.Status == "1")
                    {
                        Form_popup.Show("该物料领料完成,请选择其它物料领料", 0.5);
                        // After a finished pick line, the download runs only when g_PickMatch is
                        // not "0".
                        if (InitGlobalVars.InitCommonVars.g_PickMatch != "0")
                            DownloadMaterialBill(false);
                    }
                }
            }
            catch
            { ret = false; }

            return ret;
        }

        /// <summary>
        /// Returns the name of the first supplier whose code matches exactly. It returns "" when
        /// the list is null or empty or nothing matches.
        /// </summary>
        private string CheckMaterialSupplier(string supplier_code)
        {
            if (InitGlobalVars.InitCommonVars.g_SupplierList != null && InitGlobalVars.InitCommonVars.g_SupplierList.Count > 0)
            {
                foreach (DataAccess.SupplierInfo Step in InitGlobalVars.InitCommonVars.g_SupplierList)
                {
                    if (Step.Supplier_Code == supplier_code) return Step.Supplier_Name;
                }
            }
            return "";
        }

        /// <summary>
        /// Normalizes and validates an expiry date and returns it as yyyy-MM-dd, or "" when it is
        /// rejected. A date already in the past is read as a production date when the material has
        /// numeric ValidDays: it becomes Produce_Time and ValidDays are added to it. A null or
        /// empty input fails parsing and returns "" without a dialog.
        /// </summary>
        public string CheckMaterialExpire(string material_expire)
        {
            try
            {
                // An 8-character value without dashes, such as yyyyMMdd, is split into yyyy-MM-dd.
                // Other forms go straight to Convert.ToDateTime, which parses with the current
                // culture.
                if (material_expire.Length == 8 && material_expire.IndexOf("-") < 0)
                    material_expire = material_expire.Substring(0, 4) + "-" + material_expire.Substring(4, 2) + "-" + material_expire.Substring(6);
                DateTime Step_date = System.Convert.ToDateTime(material_expire);

                if (System.DateTime.Compare(Step_date, System.DateTime.Now) < 0)
                {
                    foreach (DataAccess.MaterialInfo Step in InitGlobalVars.InitCommonVars.g_MaterialList)
                    {
                        if (Step.Material_Code == MaterialInfo.Material_Code)
                        {
                            if (InitGlobalVars.InitCommonVars.IsNumber(Step.ValidDays))
                            {
                                MaterialInfo.Produce_Time = Step_date.ToString("yyyy-MM-dd");
                                Step_date = Step_date.AddDays(int.Parse(Step.ValidDays));
                            }
                            // The loop stops at the first entry with the same code even when its
                            // ValidDays is not numeric; the date then stays in the past and is
                            // rejected below.
                            break;
                        }
                    }
                }

                // Only a date strictly after now is accepted; an equal or earlier one shows the
                // invalid-expiry dialog and returns "".
                if (System.DateTime.Compare(Step_date, System.DateTime.Now) > 0)
                {
                    // Derives a missing production date as expiry minus ValidDays, but only when
                    // Produce_Time is empty and TextBox8 is hidden or blank. With ValidDays "365",
                    // the produce date is 365 days before expiry.
                    if (string.IsNullOrEmpty(MaterialInfo.Produce_Time) && (!TextBox8.Visible || TextBox8.Visible && TextBox8.Text == ""))
                    {
                        foreach (DataAccess.MaterialInfo Step in InitGlobalVars.InitCommonVars.g_MaterialList)
                        {
                            if (Step.Material_Code == MaterialInfo.Material_Code)
                            {
                                // Unlike the past-date branch, this one requires ValidDays to be
                                // positive.
                                if (InitGlobalVars.InitCommonVars.IsNumber(Step.ValidDays) && int.Parse(Step.ValidDays) > 0)
                                {
                                    TextBox8.Text = MaterialInfo.Produce_Time = Step_date.AddDays(-int.Parse(Step.ValidDays)).ToString("yyyy-MM-dd");
                                }
                                break;
                            }
                        }
                    }

                    // Warns when the expiry falls before now plus g_AheadExpire days. If
                    // g_AheadExpire is not numeric, double.Parse throws and the catch shows the
                    // format dialog instead.
                    if (System.DateTime.Compare(Step_date, System.DateTime.Now.AddDays(double.Parse(InitGlobalVars.InitCommonVars.g_AheadExpire))) < 0)
                    {
                        Form_popup.Show("有效期小于30天", 0.2);
                    }
                    // Only the date part is returned; any time of day in the input is dropped.
                    return Step_date.Date.ToString("yyyy-MM-dd");
                }
                else
                {
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_INVALIDEXPIRE_CAPTION, POPUP_BUTTONS.OK);
                }
            }
            catch
            {
                // A non-empty input that could not be handled shows the format dialog; an empty
                // one returns "" silently.
                if (!string.IsNullOrEmpty(material_expire))
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_EXPIREFORMAT_CAPTION, POPUP_BUTTONS.OK);
            }
            return "";
        }

        /// <summary>
        /// Normalizes a production date the same way as the expiry check and returns it as
        /// yyyy-MM-dd. When MaterialInfo.Expire is empty and the material has positive ValidDays,
        /// it also fills Expire and TextBox4 with the produce date plus ValidDays. Any parse
        /// failure returns "" with no dialog.
        /// </summary>
        public string CheckMaterialProduce(string produce_time)
        {
            try
            {
                if (produce_time.Length == 8 && produce_time.IndexOf("-") < 0)
                    produce_time = produce_time.Substring(0, 4) + "-" + produce_time.Substring(4, 2) + "-" + produce_time.Substring(6);

                if (string.IsNullOrEmpty(MaterialInfo.Expire))
                {
                    foreach (DataAccess.MaterialInfo Step in InitGlobalVars.InitCommonVars.g_MaterialList)
                    {
                        if (Step.Material_Code == MaterialInfo.Material_Code)
                        {
                            if (InitGlobalVars.InitCommonVars.IsNumber(Step.ValidDays) && int.Parse(Step.ValidDays) > 0)
                                TextBox4.Text = MaterialInfo.Expire = DateTime.Parse(produce_time).AddDays(int.Parse(Step.ValidDays)).ToString("yyyy-MM-dd");
                            break;
                        }
                    }
                }

                return DateTime.Parse(produce_time).ToString("yyyy-MM-dd");
            }
            catch { }
            return "";
        }

        /// <summary>
        /// Lock state "1" and "2" each show their own dialog and return ""; any other state returns
        /// the batch unchanged.
        /// </summary>
        public string CheckMaterialBatch(string material_code, string material_batch)
        {
            string material_lock = DataAccess.lock_info.CheckLockState(material_code, material_batch);

            if (material_lock == "1")
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALLOCKED_INUNABLE, POPUP_BUTTONS.OK);
            }
            else if (material_lock == "2")
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALBATCHLOCKED_INUNABLE, POPUP_BUTTONS.OK);
            }
            else return material_batch;

            return "";
        }

        /// <summary>
        /// The code and name are always required. Batch, expiry and produce date are required only
        /// while their text boxes are visible. The store area is required only for "入库" with a
        /// non-empty location list and g_StoreAreaControl "0". The timer checks this before it may
        /// auto-save.
        /// </summary>
        public bool CheckInputComplete()
        {
            if (MaterialInfo != null && !string.IsNullOrEmpty(MaterialInfo.Material_Code) && !string.IsNullOrEmpty(MaterialInfo.Material_Name)
              && (!TextBox3.Visible || !string.IsNullOrEmpty(MaterialInfo.Material_Batch)) && (!TextBox4.Visible || !string.IsNullOrEmpty(MaterialInfo.Expire))
              && (!TextBox7.Visible || !(g_StoreMode == "入库" && InitGlobalVars.InitCommonVars.g_LocationList != null && InitGlobalVars.InitCommonVars.g_LocationList.Count > 0 && string.IsNullOrEmpty(MaterialInfo.Store_Area) && InitGlobalVars.InitCommonVars.g_StoreAreaControl == "0"))
              && !(TextBox8.Visible && string.IsNullOrEmpty(MaterialInfo.Produce_Time)))
                return true;
            return false;
        }

        /// <summary>
        /// Asks for the tare first, prefilled with the current tare in the scale unit, and sends it
        /// to the scale right away. It then asks for the net weight. MaterialInfo changes only when
        /// both replies are confirmed and numeric; a cancelled net entry leaves the keyboard tare
        /// already sent.
        /// </summary>
        private bool KeyboardInputWeight()
        {
            Form_input.ReturnString = InitGlobalVars.InitCommonVars.ConvertWeight(MaterialInfo.Tare_Weight, MaterialInfo.MUnit, ScaleUnit).ToString();
            if (Form_input.ShowDialog(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_INPUT_TARE_CAPTION), ScaleUnit, false) == System.Windows.Forms.DialogResult.Yes
              && InitGlobalVars.InitCommonVars.IsNumber(Form_input.ReturnString))
            {
                // The tare reply is kept because ReturnString is overwritten with the net prefill
                // below.
                string _Tare_Weight = Form_input.ReturnString;
                DoScaleKeyboardTare(Form_input.ReturnString, false);

                Form_input.ReturnString = InitGlobalVars.InitCommonVars.ConvertWeight(MaterialInfo.Net_Weight, MaterialInfo.MUnit, ScaleUnit).ToString();
                if (Form_input.ShowDialog(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_INPUT_NET_CAPTION), ScaleUnit, false) == System.Windows.Forms.DialogResult.Yes
                  && InitGlobalVars.InitCommonVars.IsNumber(Form_input.ReturnString))
                {
                    // Both entries are converted from the scale unit back into the material's unit
                    // before gross is computed as their sum.
                    MaterialInfo.Tare_Weight = InitGlobalVars.InitCommonVars.ConvertWeight(_Tare_Weight, ScaleUnit, MaterialInfo.MUnit).ToString();
                    MaterialInfo.Net_Weight = InitGlobalVars.InitCommonVars.ConvertWeight(Form_input.ReturnString, ScaleUnit, MaterialInfo.MUnit).ToString();
                    MaterialInfo.Gross_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight) + DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight)).ToString();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns "" when there are no locations. Otherwise it offers the recommended location for
        /// the current serial, opening the picker if the operator chooses to reselect. With no
        /// recommendation it opens the picker directly. A cancelled picker returns the looked-up
        /// value unchanged, which may be null or empty.
        /// </summary>
        private string SelectStoreArea()
        {
            if (InitGlobalVars.InitCommonVars.g_LocationList == null || InitGlobalVars.InitCommonVars.g_LocationList.Count == 0) return "";

            string location = DataAccess.material_inventory_location.Get(MaterialInfo.Material_Serial);
            if (!string.IsNullOrEmpty(location))
            {
                if (Form_popup.ShowDialog(string.Format("'确认'重新选择,'取消'使用{0}推荐库位", location), POPUP_BUTTONS.OKCancel) == System.Windows.Forms.DialogResult.Yes)
                {
                    Form_tmp = new Form_select(InitGlobalVars.InitCommonVars.g_LocationList, "库位号");
                    if (Form_tmp.ShowDialog() == System.Windows.Forms.DialogResult.Yes)
                    {
                        location = ((Form_select)Form_tmp).SelectString1;
                    }
                }
            }
            else
            {
                Form_tmp = new Form_select(InitGlobalVars.InitCommonVars.g_LocationList, "库位号");
                if (Form_tmp.ShowDialog() == System.Windows.Forms.DialogResult.Yes)
                {
                    location = ((Form_select)Form_tmp).SelectString1;
                }
            }

            return location;
        }

        /// <summary>
        /// A g_PalletControl of "0" skips container entry and returns true. "1" makes entry
        /// mandatory, so an empty reply returns false. A container already holding a different
        /// material code or batch is rejected; the same material and batch may share it.
        /// </summary>
        private bool InputContainer()
        {
            if (InitGlobalVars.InitCommonVars.g_PalletControl != "0")
            {
                Form_input.ShowDialog("请输入托盘或容器编码", true, POPUP_BUTTONS.NO);
                if (InitGlobalVars.InitCommonVars.g_PalletControl == "1" && Form_input.ReturnString == "") return false;

                string container_code = CheckContainerBar(Form_input.ReturnString);
                if (container_code != "")
                {
                    DataAccess.MaterialInventoryState _store = DataAccess.material_inventory.GetState(container_code);
                    if (_store != null && (_store.Material_Code != MaterialInfo.Material_Code || _store.Material_Batch != MaterialInfo.Material_Batch))
                    {
                        Form_popup.ShowDialog(string.Format("该托盘或容器已存放{0},无法入库", _store.Material_Name), POPUP_BUTTONS.OK);
                        return false;
                    }
                }

                // The validated code is stored even when it is empty, which clears any previous
                // Container_Code.
                MaterialInfo.Container_Code = container_code;
            }
            return true;
        }

        /// <summary>
        /// Expiry is checked before the produce date on purpose. CheckMaterialProduce derives an
        /// expiry only when MaterialInfo.Expire is empty, so it fills one only if the expiry check
        /// returned "". A Produce_Time set by CheckMaterialExpire reaches TextBox8 and is
        /// normalized again here.
        /// </summary>
        private void UpdateMaterialFromInput()
        {
            MaterialInfo.Material_Code = TextBox1.Text;
            MaterialInfo.Material_Name = TextBox2.Text;
            MaterialInfo.Material_Batch = TextBox3.Text;

            string _addTime;
            TextBox4.Text = _addTime = CheckMaterialExpire(TextBox4.Text);
            MaterialInfo.Expire = _addTime;

            MaterialInfo.Supplier_Code = TextBox5.Text;
            MaterialInfo.Supplier_Name = TextBox6.Text;

            MaterialInfo.Store_Area = TextBox7.Text;

            TextBox8.Text = _addTime = CheckMaterialProduce(TextBox8.Text);
            MaterialInfo.Produce_Time = _addTime;
        }

        /// <summary>
        /// Fills defaults and stamps the record just before saving. Qty becomes "1" and MUnit comes
        /// from the scale unit when empty, and the terminal, scale, users, time and per-mode bill
        /// references are set. Upload is reset to "0".
        /// </summary>
        private void UpdateCurrentMaterialInfo()
        {
            if (string.IsNullOrEmpty(MaterialInfo.Qty))
                MaterialInfo.Qty = "1";
            if (string.IsNullOrEmpty(MaterialInfo.MUnit))
                MaterialInfo.MUnit = InitGlobalVars.InitCommonVars.ConvertUnit(ScaleUnit);
            MaterialInfo.Terminal_IP = InitGlobalVars.InitCommonVars.g_CurrentIP;
            MaterialInfo.Terminal_Name = "";
            // The scale code is "Scale" followed by the active scale number, for example "Scale1".
            MaterialInfo.Scale_Code = "Scale" + GetActiveScaleNo().ToString();
            MaterialInfo.W_User = InitGlobalVars.InitCommonVars.g_Select_User;
            MaterialInfo.C_User = InitGlobalVars.InitCommonVars.g_Select_Check_User;
            MaterialInfo.Weight_Time = InitGlobalVars.InitCommonVars.GetCurrentTime();

            // Each bill mode copies its selected line's references into Remark and BInfo5, while
            // "入库" copies BInfo1 to BInfo5. A bill mode without a selected line falls to the last
            // branch.
            if (g_StoreMode == "领料" && SelectMaterialBill != null)
            {
                MaterialInfo.Remark = SelectMaterialBill.BillDetailEid;
                MaterialInfo.BInfo5 = SelectMaterialBill.FlagType;
            }
            else if (g_StoreMode == "盘库")
            {
                MaterialInfo.Remark = MaterialInfo.Remark;
            }
            else if (g_StoreMode == "出库" && SelectMaterialOutBill != null)
            {
                MaterialInfo.BInfo5 = SelectMaterialOutBill.FlagType;
                MaterialInfo.Remark = SelectMaterialOutBill.BillDetailEid;
            }
            else if (g_StoreMode == "入库" && SelectMaterialInBill != null)
            {
                MaterialInfo.BInfo1 = SelectMaterialInBill.BInfo1;
                MaterialInfo.BInfo2 = SelectMaterialInBill.BInfo2;
                MaterialInfo.BInfo3 = SelectMaterialInBill.BInfo3;
                MaterialInfo.BInfo4 = SelectMaterialInBill.BInfo4;
                MaterialInfo.BInfo5 = SelectMaterialInBill.BInfo5;
                MaterialInfo.Remark = SelectMaterialInBill.BillDetailEid;
            }
            else if (g_StoreMode != "入库" || string.IsNullOrEmpty(MaterialInfo.Remark))
            {
                MaterialInfo.Remark = "";
            }
            MaterialInfo.Upload = "0";
        }

        /// <summary>
        /// Loads an inventory record into MaterialInfo. Its weights are taken only when tare equals
        /// net, for example both "0" before anything is weighed, so a live weighing is not
        /// overwritten. Bal_Weight becomes the net and gross is tare plus net.
        /// </summary>
        private void UpdateCurrentMaterialInfo(DataAccess.MaterialInventoryState material_store)
        {
            if (MaterialInfo == null) return;

            if (MaterialInfo.Tare_Weight == MaterialInfo.Net_Weight)
            {
                MaterialInfo.MUnit = material_store.MUnit;
                MaterialInfo.Tare_Weight = material_store.Tare_Weight;
                MaterialInfo.Net_Weight = material_store.Bal_Weight;
                MaterialInfo.Gross_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight) + DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight)).ToString();
            }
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
            // The record's MakeDate becomes the production date.
            MaterialInfo.Produce_Time = material_store.MakeDate;
            MaterialInfo.BagType = material_store.BagType;
            MaterialInfo.Container_Code = material_store.Container_Code;
            MaterialInfo.BInfo1 = material_store.BInfo1;
            MaterialInfo.BInfo2 = material_store.BInfo2;
            MaterialInfo.BInfo3 = material_store.BInfo3;
            MaterialInfo.BInfo4 = material_store.BInfo4;
            MaterialInfo.BInfo5 = material_store.BInfo5;
            // CountFlag is set to "1" when Tag_Weight is empty or zero; otherwise it is left as it
            // was.
            if (double.Parse(string.IsNullOrEmpty(material_store.Tag_Weight) ? "0" : material_store.Tag_Weight) == 0) MaterialInfo.CountFlag = "1";
        }
    }
}
