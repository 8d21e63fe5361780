/*
 * Runs the store screen of a weighing terminal. It draws the background and picks the soft keys
 * and mode label for the current `g_StoreMode`. A timer drives an automatic weigh-and-save cycle.
 * The code tracks progress against the selected in, out or picking bill, and checks expiry dates,
 * production dates, batch locks and container codes. The form's `MaterialInfo` record is filled
 * first from the text boxes (`UpdateMaterialFromInput`), then from terminal, user and bill data
 * (`UpdateCurrentMaterialInfo`), and then saved. `CheckInputComplete` gates the automatic cycle,
 * and `UpdateMaterialBillState` afterwards adds the saved weighing to the selected bill line.
 */
using System;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;

namespace WELTADOR.Gui
{
	public partial class Form_store : GuiBaseForm
	{
        /// <summary>
        /// Draws the shared background image at the form's top-left corner on every paint. If no
        /// image is loaded, nothing is drawn and the default form background shows.
        /// </summary>
        private void Form_store_Paint(object sender, PaintEventArgs e)
        {
            if (InitGlobalVars.InitCommonVars.BackImg != null)
                e.Graphics.DrawImage((Image)InitGlobalVars.InitCommonVars.BackImg, new Point(0, 0));
        }

        /// <summary>
        /// Each tick drives a small state machine over `SteadyState`. State 0 waits for a load
        /// heavier than the box weight. State 1 counts ticks. State -1 means the item was already
        /// saved, and the cycle waits until the scale reads exactly zero. The weight is not
        /// re-checked while counting, so any non-zero reading for five more ticks triggers the
        /// save.
        /// </summary>
        private void Timer1_Tick(object sender, System.EventArgs e)
        {
            // Runs on every tick, even when the tick body below is skipped because a previous tick
            // is still inside it.
            CheckLockEvent(Timer1);
            // Guards against re-entry. If an earlier tick is still running (for example while a
            // popup pumps messages), the exchange returns 1 and this tick does nothing. The flag
            // is only cleared at the end of the guarded block.
            if (Interlocked.Exchange(ref enter_timer_flag, 1) == 0)
            {
                // Weighs automatically only when all of these hold: auto print is on, the scale is
                // not in motion, the scale shows a net value, and every required field is filled.
                if (AutoPrintLabelFlag && !IsScaleMotion() && IsScaleNetMode() && CheckInputComplete())
                {
                    // Index 1 of the returned array is treated as the numeric weight and index 3
                    // as its unit text.
                    string[] result = GetScaleDisplayGNTUTSinfo();
                    if (InitGlobalVars.InitCommonVars.IsNumber(result[1]))
                    {
                        decimal weight = DataAccess.weight_info_m.ChangeDataToD(result[1]);
                        // Normalises grams to kilograms before any comparison. For example, a
                        // reading of 1200 with unit "g" becomes 1.2.
                        if (result[3] == "g")
                            weight = weight / new decimal(1000);
                        // In this mode the load is taken off the scale, so the negative net
                        // reading is flipped to a positive weight. For example, -0.8 becomes 0.8.
                        if (AutoPrintLabelType == 1) //去重模式
                            weight = -weight;

                        // An exactly zero reading in state 1 or -1 resets to 0. Removing the load
                        // before the count ends cancels the cycle, and after a save it arms the
                        // next one.
                        if (SteadyState != 0 && weight == decimal.Zero)
                        {
                            SteadyState = 0;
                        }
                        else if (SteadyState == 0 && weight > DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Box_Weight))
                        {
                            // Worked example: with a box weight of 0.5, a weight of 1.2 moves the
                            // state to 1 and restarts the tick count.
                            SteadyState = 1;
                            SteadyTimer = 0;
                        }
                        else if (SteadyState == 1 && ++SteadyTimer >= 5)
                        {
                            // Setting -1 before the slow save work means later ticks cannot reach
                            // this branch again until the weight returns to zero.
                            SteadyState = -1;//防止此处超时可重入


                            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTLABEL_CAPTION);

                            //设置称重信息
                            MaterialInfo.Weight_Serial = InitGlobalVars.InitCommonVars.GetCurrentSerialNum();
                            // The material serial reuses the weighing serial just generated, so
                            // both fields carry the same value for this record.
                            MaterialInfo.Material_Serial = MaterialInfo.Weight_Serial;
                            MaterialInfo.Net_Weight = weight.ToString();
                            // Tare defaults to "0". Only a matching position with a numeric
                            // `Box_Tare` replaces it.
                            MaterialInfo.Tare_Weight = ("0");
                            //获取去皮
                            foreach (DataAccess.MaterialInfo list in InitGlobalVars.InitCommonVars.g_MaterialList)
                            {
                                // The whole list is scanned without stopping, so when several
                                // entries share the position name, the last one with a numeric
                                // tare wins.
                                if (list.Position_Name == MaterialInfo.Position_Name)
                                {
                                    if (InitGlobalVars.InitCommonVars.IsNumber(list.Box_Tare))
                                        MaterialInfo.Tare_Weight = list.Box_Tare;
                                }
                            }
                            // Gross is rebuilt as net plus tare. For example, net 1.2 with tare
                            // 0.3 gives gross 1.5.
                            MaterialInfo.Gross_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight) + DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight)).ToString();
                            MaterialInfo.IO_Flag = "0";
                            // Fills the default quantity, unit, terminal, user, time and bill-link
                            // fields before the record is saved.
                            UpdateCurrentMaterialInfo();

                            // On a successful save the serial is cleared, and a tare is issued on
                            // the active scale. The popup is closed whether or not the save
                            // succeeded.
                            if (SaveMaterialStore(MaterialInfo, true, false))
                            {
                                MaterialInfo.Material_Serial = "";
                                DoScalePushButtonTare(GetActiveScaleNo(), false);
                            }
                            Form_popup.ShowClose();
                        }
                    }
                }
                Interlocked.Exchange(ref enter_timer_flag, 0);
            }
        }

        /// <summary>
        /// Each list holds 18 image names in slot order, and every key routes to
        /// `Form_store_KeyUp`. An empty string leaves that slot blank. The "领料" mode and unknown
        /// modes blank slots 14 and 15. The "盘库" mode puts "库存" in slot 10 and "解锁" in slot 14, and
        /// blanks slot 15.
        /// </summary>
        private void ShowCurrentSoftKey()
        {
            if (g_StoreMode == "入库")
            {
                if (AutoPrintLabelFlag)
                    softKeyControl1.SetFormSoftKeys(new System.Collections.Generic.List<string>() { "关闭.PNG", "选择.PNG", "清空.PNG", "下载.PNG", "清皮.PNG", "秤台.PNG", "清零.PNG", "去皮.PNG", "打印.PNG", "开始.PNG", "补打.PNG", "数字.PNG", "输入.PNG", "连打.PNG", "包数.PNG","测试.PNG", "设置.PNG","汇总.PNG" }, new KeyEventHandler(Form_store_KeyUp));
                else
                    softKeyControl1.SetFormSoftKeys(new System.Collections.Generic.List<string>() { "关闭.PNG", "选择.PNG", "清空.PNG", "下载.PNG", "清皮.PNG", "秤台.PNG", "清零.PNG", "去皮.PNG", "打印.PNG", "开始.PNG", "补打.PNG", "数字.PNG", "输入.PNG", "连打.PNG", "包数.PNG", "测试.PNG", "设置.PNG", "汇总.PNG" }, new KeyEventHandler(Form_store_KeyUp));
            }
            else if (g_StoreMode == "领料")
            {
                softKeyControl1.SetFormSoftKeys(new System.Collections.Generic.List<string>() { "关闭.PNG", "选择.PNG", "清空.PNG", "下载.PNG", "清皮.PNG", "秤台.PNG", "清零.PNG", "去皮.PNG", "打印.PNG", "开始.PNG", "补打.PNG", "数字.PNG", "输入.PNG", "", "", "测试.PNG", "设置.PNG","汇总.PNG" }, new KeyEventHandler(Form_store_KeyUp));
            }
            else if (g_StoreMode == "盘库")
            {
                softKeyControl1.SetFormSoftKeys(new System.Collections.Generic.List<string>() { "关闭.PNG", "选择.PNG", "清空.PNG", "下载.PNG", "清皮.PNG", "秤台.PNG", "清零.PNG", "去皮.PNG", "打印.PNG", "库存.PNG", "补打.PNG", "数字.PNG", "输入.PNG", "解锁.PNG", "", "测试.PNG", "设置.PNG","汇总.PNG" }, new KeyEventHandler(Form_store_KeyUp));
            }
            else
            {
                softKeyControl1.SetFormSoftKeys(new System.Collections.Generic.List<string>() { "关闭.PNG", "选择.PNG", "清空.PNG", "下载.PNG", "清皮.PNG", "秤台.PNG", "清零.PNG", "去皮.PNG", "打印.PNG", "开始.PNG", "补打.PNG", "数字.PNG", "输入.PNG", "", "", "测试.PNG", "设置.PNG","汇总.PNG" }, new KeyEventHandler(Form_store_KeyUp));
            }
        }

        /// <summary>
        /// The first four modes take their label text from the language table; the other modes use
        /// fixed text. An unrecognised mode leaves the label text unchanged, but the bold font is
        /// still applied.
        /// </summary>
        private void ShowCurrentStoreMode()
        {
            if (g_StoreMode == "入库")
            {
                Label11.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_STORE_LABEL11_TEXT1);
                // The weighing-style suffix is added only in "入库" with auto print on.
                // `AutoPrintLabelType` values other than 0 and 1 add no suffix.
                if (AutoPrintLabelFlag)
                {
                    if(AutoPrintLabelFlag&&AutoPrintLabelType == 0)
                        Label11.Text += "(加重模式)";
                    else if(AutoPrintLabelFlag && AutoPrintLabelType == 1)
                        Label11.Text += "(去重模式)";
                }
            }
            else if (g_StoreMode == "出库")
                Label11.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_STORE_LABEL11_TEXT2);
            else if (g_StoreMode == "领料")
                Label11.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_STORE_LABEL11_TEXT3);
            else if(g_StoreMode == "盘库")
                Label11.Text = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_STORE_LABEL11_TEXT4);
            else if (g_StoreMode == "分装")
                Label11.Text = "仓库模式:分装";
            else if (g_StoreMode == "上料")
                Label11.Text = "仓库模式:上料";
            else if (g_StoreMode == "脱包")
                Label11.Text = "仓库模式:脱包";
            else if (g_StoreMode == "零星出库")
                Label11.Text = "仓库模式:零星出库";
            Label11.Font = fontBold30;
        }

        /// <summary>
        /// Replaces the mode label with progress for the loaded bill. This happens only when the
        /// current mode's bill list is non-empty; otherwise the label keeps what
        /// `ShowCurrentStoreMode` set. The smaller font makes room for the longer text.
        /// </summary>
        private void ShowMaterialBillState()
        {
            if (g_StoreMode == "入库" && InitGlobalVars.InitCommonVars.g_MaterialInBillList != null && InitGlobalVars.InitCommonVars.g_MaterialInBillList.Count > 0)
            {
                // Counts the lines whose `Status` is "1" (finished). For example, a bill with 3
                // lines, 2 of them finished, shows "2/3". The quantities shown after that belong
                // only to the selected line.
                int inbill = 0;
                double inbill_rec_qty=0;
                double inbill_qty = 0;
                foreach (DataAccess.MaterialInBill list in InitGlobalVars.InitCommonVars.g_MaterialInBillList)
                {
                    if (list.Status == "1")
                        inbill += 1;
                    inbill_rec_qty += double.Parse(list.Rec_Qty);
                    inbill_qty += double.Parse(list.BagQty);
                }
                // The bill number is taken from the first list entry. The selected line's figures
                // show as 0 when no line is selected.
                Label11.Text = string.Format("入库单:{0} 物料:{1}/{2} 数量:{3}/{4} 重量:{5}/{6}",
                    InitGlobalVars.InitCommonVars.g_MaterialInBillList[0].MIOBillNo,
                    inbill,
                    InitGlobalVars.InitCommonVars.g_MaterialInBillList == null ? 0 : InitGlobalVars.InitCommonVars.g_MaterialInBillList.Count,
                    SelectMaterialInBill == null ? 0 : double.Parse(SelectMaterialInBill.Rec_Qty),
                    SelectMaterialInBill == null ? 0 : double.Parse(SelectMaterialInBill.BagQty),
                    SelectMaterialInBill == null ? 0 : double.Parse(SelectMaterialInBill.Rec_Weight),
                    SelectMaterialInBill == null ? 0 : double.Parse( SelectMaterialInBill.In_Weight));
                Label11.Font = fontRegular18;
            }
            else if (g_StoreMode == "出库" && InitGlobalVars.InitCommonVars.g_MaterialOutBillList != null && InitGlobalVars.InitCommonVars.g_MaterialOutBillList.Count > 0)
            {
                int outbill = 0;
                double outbill_rec_qty = 0;
                double outbill_qty = 0;
                foreach (DataAccess.MaterialOutBill list in InitGlobalVars.InitCommonVars.g_MaterialOutBillList)
                {
                    if (list.Status == "1")
                        outbill += 1;
                    outbill_rec_qty += double.Parse(list.Rec_Qty);
                    outbill_qty += double.Parse(list.BagQty);
                }
                Label11.Text = string.Format("出库单:{0} 物料:{1}/{2} 数量:{3}/{4}",
                    InitGlobalVars.InitCommonVars.g_MaterialOutBillList[0].MIOBillNo,
                    outbill,
                    InitGlobalVars.InitCommonVars.g_MaterialOutBillList == null ? 0 : InitGlobalVars.InitCommonVars.g_MaterialOutBillList.Count,
                    SelectMaterialOutBill == null ? 0 : double.Parse(SelectMaterialOutBill.Rec_Qty),
                    SelectMaterialOutBill == null ? 0 : double.Parse(SelectMaterialOutBill.BagQty));
                Label11.Font = fontRegular18;
            }
            else if (g_StoreMode == "领料" && InitGlobalVars.InitCommonVars.g_MaterialBillList != null && InitGlobalVars.InitCommonVars.g_MaterialBillList.Count > 0)
            {
                // Same counting as the "入库" branch. Here the pick list is keyed by `Task_ID`, and
                // the quantities are `Out_Qty` against `Qty`.
                int materialbill = 0;
                double materialbill_rec_qty = 0;
                double materialbill_qty = 0;
                foreach (DataAccess.MaterialBill list in InitGlobalVars.InitCommonVars.g_MaterialBillList)
                {
                    if (list.Status == "1")
                        materialbill += 1;
                    materialbill_rec_qty += double.Parse(list.Out_Qty);
                    materialbill_qty += double.Parse(list.Qty);
                }
                Label11.Text = string.Format("领库单:{0} 物料:{1}/{2} 数量:{3}/{4}",
                    InitGlobalVars.InitCommonVars.g_MaterialBillList[0].Task_ID,
                    materialbill,
                    InitGlobalVars.InitCommonVars.g_MaterialBillList == null ? 0 : InitGlobalVars.InitCommonVars.g_MaterialBillList.Count,
                    SelectMaterialBill == null ? 0 : double.Parse(SelectMaterialBill.Out_Qty),
                    SelectMaterialBill == null ? 0 : double.Parse(SelectMaterialBill.Qty));
                Label11.Font = fontRegular18;
            }
        }

        /// <summary>
        /// Returns true only when every line of the current mode's bill list has `Status` "1". It
        /// returns false when no line or no `MaterialInfo` is selected, when the mode has no bill,
        /// or when anything throws. With `RefreshFlag` the list is reloaded from storage. Without
        /// it, the latest weighing is added in memory to the selected line, and that line may be
        /// marked finished.
        /// </summary>
        private bool UpdateMaterialBillState(bool RefreshFlag)
        {
            // Starts true, so an empty bill list counts as complete.
            bool finish_flag = true;

            try
            {
                if (g_StoreMode == "入库")
                {
                    if (SelectMaterialInBill == null || MaterialInfo == null)
                        return false;

                    if (RefreshFlag)
                        InitGlobalVars.InitCommonVars.g_MaterialInBillList = DataAccess.material_inventory.GetMaterialInBill(SelectMaterialInBill.MIOBillNo);
                    else
                    {
                        // Adds this weighing's count and net weight to the line's received totals.
                        // The weight is first converted from the material's unit to the bill
                        // line's unit.
                        SelectMaterialInBill.Rec_Qty = (DataAccess.weight_info_m.ChangeDataToD(SelectMaterialInBill.Rec_Qty) + DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Qty)).ToString();
                        SelectMaterialInBill.Rec_Weight = (DataAccess.weight_info_m.ChangeDataToD(SelectMaterialInBill.Rec_Weight) + InitGlobalVars.InitCommonVars.ConvertWeight(MaterialInfo.Net_Weight, MaterialInfo.MUnit, SelectMaterialInBill.MUnit)).ToString();

                        // The line is finished by weight when a planned weight is set, and by bag
                        // count when the planned weight is zero. Example: planned weight 0,
                        // `BagQty` 10, received count 9 plus `Qty` 1 gives 10 >= 10, so `Status`
                        // becomes "1".
                        if ((DataAccess.weight_info_m.ChangeDataToD(SelectMaterialInBill.In_Weight) > decimal.Zero&&  DataAccess.weight_info_m.ChangeDataToD(SelectMaterialInBill.Rec_Weight) >= DataAccess.weight_info_m.ChangeDataToD(SelectMaterialInBill.In_Weight)) ||
                            (DataAccess.weight_info_m.ChangeDataToD(SelectMaterialInBill.In_Weight) == decimal.Zero&&DataAccess.weight_info_m.ChangeDataToD(SelectMaterialInBill.Rec_Qty) >= DataAccess.weight_info_m.ChangeDataToD(SelectMaterialInBill.BagQty)))
                        {
                            SelectMaterialInBill.Status = "1";
                        }
                    }

                    foreach (DataAccess.MaterialInBill list in InitGlobalVars.InitCommonVars.g_MaterialInBillList)
                    {
                        if (list.Status != "1")
                        {
                            finish_flag = false;
                            break;
                        }
                    }
                    if (finish_flag)
                    {
                        Form_popup.Show("该入库单已完成,请选择其它入库单入库",0.5);
                    }
                    else if (SelectMaterialInBill.Status == "1")
                    {
                        Form_popup.Show("该物料已完成入库,请选择其它物料入库",0.5);
                        if(!InitGlobalVars.InitCommonVars.g_printall)
                        {
                            DownloadMaterialInBill();
                        }
                    }
                }
                else if (g_StoreMode == "出库")
                {
                    if (SelectMaterialOutBill == null || MaterialInfo == null)
                        return false;

                    if (RefreshFlag)
                        InitGlobalVars.InitCommonVars.g_MaterialOutBillList = DataAccess.material_inventory.GetMaterialOutBill(SelectMaterialOutBill.MIOBillNo);
                    else
                    {
                        // Same accumulation as for an in-bill, using `Out_Weight` as the planned
                        // weight.
                        SelectMaterialOutBill.Rec_Qty = (DataAccess.weight_info_m.ChangeDataToD(SelectMaterialOutBill.Rec_Qty) + DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Qty)).ToString();
                        SelectMaterialOutBill.Rec_Weight = (DataAccess.weight_info_m.ChangeDataToD(SelectMaterialOutBill.Rec_Weight) + InitGlobalVars.InitCommonVars.ConvertWeight(MaterialInfo.Net_Weight, MaterialInfo.MUnit, SelectMaterialOutBill.MUnit)).ToString();

                        if ((DataAccess.weight_info_m.ChangeDataToD(SelectMaterialOutBill.Out_Weight) > decimal.Zero && DataAccess.weight_info_m.ChangeDataToD(SelectMaterialOutBill.Rec_Weight) >= DataAccess.weight_info_m.ChangeDataToD(SelectMaterialOutBill.Out_Weight)) ||
                            (DataAccess.weight_info_m.ChangeDataToD(SelectMaterialOutBill.Out_Weight) == decimal.Zero && DataAccess.weight_info_m.ChangeDataToD(SelectMaterialOutBill.Rec_Qty) >= DataAccess.weight_info_m.ChangeDataToD(SelectMaterialOutBill.BagQty)))
                        {
                            SelectMaterialOutBill.Status = "1";
                        }
                    }

                    foreach (DataAccess.MaterialOutBill list in InitGlobalVars.InitCommonVars.g_MaterialOutBillList)
                    {
                        if (list.Status != "1")
                        {
                            finish_flag = false;
                            break;
                        }
                    }
                    if (finish_flag)
                    {
                        Form_popup.Show("该出库单已完成,请选择其它出库单出库",0.5);
                    }
                    else if (SelectMaterialOutBill.Status == "1")
                    {
                        Form_popup.Show("该物料已完成出库,请选择其它物料出库",0.5);
                        DownloadMaterialOutBill();
                    }
                }
                else if (g_StoreMode == "领料")
                {
                    if (SelectMaterialBill == null || MaterialInfo == null)
                        return false;

                    if (RefreshFlag)
                        InitGlobalVars.InitCommonVars.g_MaterialBillList = DataAccess.material_inventory.GetBill(SelectMaterialBill.Task_ID);
                    else
                    {
                        // Pick lines accumulate into `Out_Qty` and `Out_Weight`. Completion is
                        // measured against `Need_Weight`, or against `Qty` when `Need_Weight` is
                        // zero.
                        SelectMaterialBill.Out_Qty = (DataAccess.weight_info_m.ChangeDataToD(SelectMaterialBill.Out_Qty) + DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Qty)).ToString();
                        SelectMaterialBill.Out_Weight = (DataAccess.weight_info_m.ChangeDataToD(SelectMaterialBill.Out_Weight) + InitGlobalVars.InitCommonVars.ConvertWeight(MaterialInfo.Net_Weight, MaterialInfo.MUnit, SelectMaterialBill.MUnit)).ToString();

                        if ((DataAccess.weight_info_m.ChangeDataToD(SelectMaterialBill.Need_Weight) > decimal.Zero && DataAccess.weight_info_m.ChangeDataToD(SelectMaterialBill.Out_Weight) >= DataAccess.weight_info_m.ChangeDataToD(SelectMaterialBill.Need_Weight)) ||
                            (DataAccess.weight_info_m.ChangeDataToD(SelectMaterialBill.Need_Weight) == decimal.Zero && DataAccess.weight_info_m.ChangeDataToD(SelectMaterialBill.Out_Qty) >= DataAccess.weight_info_m.ChangeDataToD(SelectMaterialBill.Qty)))
                        {
                            SelectMaterialBill.Status = "1";
                        }
                    }

                    foreach (DataAccess.MaterialBill list in InitGlobalVars.InitCommonVars.g_MaterialBillList)
                    {
                        if (list.Status != "1")
                        {
                            finish_flag = false;
                            break;
                        }
                    }
                    if (finish_flag)
                    {
                        Form_popup.Show("该领料单已完成,请选择其它领料单领料",0.5);
                    }
                    else if (SelectMaterialBill.Status == "1")
                    {
                        Form_popup.Show("该物料领料完成,请选择其它物料领料",0.5);
                        // The pick list is downloaded again only when `g_PickMatch` is not "0".
                        if(InitGlobalVars.InitCommonVars.g_PickMatch!="0")
                            DownloadMaterialBill(false);
                    }
                }
            }
            catch { finish_flag = false; }
            return finish_flag;
        }

        /// <summary>
        /// Looks up the supplier name by exact code match. Returns "" when the list is null or
        /// empty or the code is not found.
        /// </summary>
        private string CheckMaterialSupplier(string supplier_code)
        {
            //获取供应商
            if (InitGlobalVars.InitCommonVars.g_SupplierList != null && InitGlobalVars.InitCommonVars.g_SupplierList.Count > 0)
            {
                foreach (DataAccess.SupplierInfo list in InitGlobalVars.InitCommonVars.g_SupplierList)
                {
                    if (list.Supplier_Code == supplier_code)
                        return list.Supplier_Name;
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the normalised expiry date as "yyyy-MM-dd", or "" when it is invalid or
        /// unparseable. A date already in the past is treated as a production date: the material's
        /// `ValidDays` is added to it, and the original date is kept as `Produce_Time`. When no
        /// production date is known, one is back-calculated from the expiry. The method may write
        /// `MaterialInfo.Produce_Time` and `TextBox8`.
        /// </summary>
        public string CheckMaterialExpire(string material_expire)
        {
            try
            {
                // An 8-character value without hyphens, such as yyyyMMdd, gets hyphens after the
                // fourth and sixth characters so that `Convert.ToDateTime` can parse it.
                if (material_expire.Length == 8 && material_expire.IndexOf("-") < 0)
                    material_expire = material_expire.Substring(0, 4) + "-" + material_expire.Substring(4, 2) + "-" + material_expire.Substring(6);
                DateTime time = Convert.ToDateTime(material_expire);
                // The comparison is against the current time of day, so a date equal to today
                // counts as already past.
                if (DateTime.Compare(time, DateTime.Now) < 0)
                {
                    // Only the first entry matching the material code is used. If its `ValidDays`
                    // is not numeric, the date stays in the past and falls through to the
                    // invalid-expiry dialog.
                    foreach (DataAccess.MaterialInfo list in InitGlobalVars.InitCommonVars.g_MaterialList)
                    {
                        if (list.Material_Code == MaterialInfo.Material_Code)
                        {
                            if (InitGlobalVars.InitCommonVars.IsNumber(list.ValidDays))
                            {
                                MaterialInfo.Produce_Time = time.ToString("yyyy-MM-dd");
                                // Example: a past date plus 180 valid days becomes the expiry, as
                                // long as the result lies in the future.
                                time = time.AddDays(int.Parse(list.ValidDays));
                            }
                            break;
                        }
                    }
                }
                if (DateTime.Compare(time, DateTime.Now) > 0)
                {
                    // Back-fills the production date only when neither the record nor a visible
                    // production box already holds one. Example: expiry minus 180 valid days.
                    if (string.IsNullOrEmpty(MaterialInfo.Produce_Time) && (!TextBox8.Visible || (TextBox8.Visible && TextBox8.Text == "")))
                    {
                        foreach (DataAccess.MaterialInfo list in InitGlobalVars.InitCommonVars.g_MaterialList)
                        {
                            if (list.Material_Code == MaterialInfo.Material_Code)
                            {
                                if (InitGlobalVars.InitCommonVars.IsNumber(list.ValidDays) && int.Parse(list.ValidDays) > 0)
                                {
                                    TextBox8.Text =MaterialInfo.Produce_Time = time.AddDays(-int.Parse(list.ValidDays)).ToString("yyyy-MM-dd");
                                }
                                break;
                            }
                        }
                    }
                    // Warns when the expiry falls within `g_AheadExpire` days from now. The date
                    // is still accepted.
                    if (DateTime.Compare(time, DateTime.Now.AddDays(double.Parse(InitGlobalVars.InitCommonVars.g_AheadExpire))) < 0)
                    {
                        Form_popup.Show("有效期小于30天",0.2);
                    }
                    return time.Date.ToString("yyyy-MM-dd");
                }
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_INVALIDEXPIRE_CAPTION, POPUP_BUTTONS.OK);
            }
            catch
            {
                // Parse failures and null input land here. An empty value returns "" silently,
                // with no dialog.
                if(!string.IsNullOrEmpty(material_expire))
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_EXPIREFORMAT_CAPTION, POPUP_BUTTONS.OK);
            }
            return "";
        }

        /// <summary>
        /// Normalises a production date the same way as the expiry date. When no expiry is set yet,
        /// it fills the expiry as production date plus a positive `ValidDays`, into both the record
        /// and `TextBox4`. A parse failure returns "" with no message.
        /// </summary>
        public string CheckMaterialProduce(string produce_time)
        {
            try
            {
                if (produce_time.Length == 8 && produce_time.IndexOf("-") < 0)
                    produce_time = produce_time.Substring(0, 4) + "-" + produce_time.Substring(4, 2) + "-" + produce_time.Substring(6);
                if (string.IsNullOrEmpty(MaterialInfo.Expire))
                {
                    foreach (DataAccess.MaterialInfo list in InitGlobalVars.InitCommonVars.g_MaterialList)
                    {
                        if (list.Material_Code == MaterialInfo.Material_Code)
                        {
                            if (InitGlobalVars.InitCommonVars.IsNumber(list.ValidDays) && int.Parse(list.ValidDays) > 0)
                            {
                                TextBox4.Text = MaterialInfo.Expire = DateTime.Parse(produce_time).AddDays(int.Parse(list.ValidDays)).ToString("yyyy-MM-dd");
                            }
                            break;
                        }
                    }
                }
                return DateTime.Parse(produce_time).ToString("yyyy-MM-dd");
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// A lock state of "1" (material locked) or "2" (batch locked) shows a dialog and returns
        /// "". Any other state returns the batch unchanged. The empty result then blocks
        /// `CheckInputComplete` while the batch box is visible.
        /// </summary>
        public string CheckMaterialBatch(string material_code,string material_batch)
        {
           string flag = DataAccess.lock_info.CheckLockState(material_code, material_batch);
           if (flag == "1")
           {
               Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALLOCKED_INUNABLE, POPUP_BUTTONS.OK);
           }
           else if (flag == "2")
           {
               Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIALBATCHLOCKED_INUNABLE, POPUP_BUTTONS.OK);
           }
           else
               return material_batch;
           return "";
        }
	    
		/// <summary>
		/// Lists the fields a record must have before it can be saved. Code and name are always
		/// required. Batch, expiry and production date are required only while their text boxes are
		/// visible. Store area is required only in "入库" mode, when locations are loaded and
		/// `g_StoreAreaControl` is "0".
		/// </summary>
		public bool CheckInputComplete()
		{
            if (MaterialInfo == null || string.IsNullOrEmpty(MaterialInfo.Material_Code) || string.IsNullOrEmpty(MaterialInfo.Material_Name) ||
                (TextBox3.Visible && string.IsNullOrEmpty(MaterialInfo.Material_Batch)) ||
                (TextBox4.Visible && string.IsNullOrEmpty(MaterialInfo.Expire)) ||
                (TextBox7.Visible && g_StoreMode == "入库" && InitGlobalVars.InitCommonVars.g_LocationList != null && InitGlobalVars.InitCommonVars.g_LocationList.Count > 0 && string.IsNullOrEmpty(MaterialInfo.Store_Area)&& InitGlobalVars.InitCommonVars.g_StoreAreaControl=="0") ||
                (TextBox8.Visible && string.IsNullOrEmpty(MaterialInfo.Produce_Time)))
                return false;
            return true;
		}

        /// <summary>
        /// Asks for tare and then net weight, each prefilled with the current value converted to
        /// the scale unit. The tare is sent to the scale as soon as the first dialog is confirmed.
        /// `MaterialInfo` changes only when the second dialog is also confirmed with a number.
        /// </summary>
        private bool KeyboardInputWeight()
        {
            Form_input.ReturnString = InitGlobalVars.InitCommonVars.ConvertWeight(MaterialInfo.Tare_Weight, MaterialInfo.MUnit, ScaleUnit).ToString();
            if (Form_input.ShowDialog(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_INPUT_TARE_CAPTION), ScaleUnit, false) == DialogResult.Yes && InitGlobalVars.InitCommonVars.IsNumber((Form_input.ReturnString)))
            {
                string tare = Form_input.ReturnString;
                DoScaleKeyboardTare(Form_input.ReturnString, false);
                Form_input.ReturnString = InitGlobalVars.InitCommonVars.ConvertWeight(MaterialInfo.Net_Weight, MaterialInfo.MUnit, ScaleUnit).ToString();
                if (Form_input.ShowDialog(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_INPUT_NET_CAPTION), ScaleUnit, false) == DialogResult.Yes && InitGlobalVars.InitCommonVars.IsNumber((Form_input.ReturnString)))
                {
                    // Both entries are converted back from the scale unit to the material unit,
                    // and gross is their sum. For example, tare 0.3 plus net 1.2 gives gross 1.5.
                    MaterialInfo.Tare_Weight = InitGlobalVars.InitCommonVars.ConvertWeight(tare, ScaleUnit, MaterialInfo.MUnit).ToString();
                    MaterialInfo.Net_Weight = InitGlobalVars.InitCommonVars.ConvertWeight(Form_input.ReturnString, ScaleUnit, MaterialInfo.MUnit).ToString();
                    MaterialInfo.Gross_Weight = (DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Tare_Weight) + DataAccess.weight_info_m.ChangeDataToD(MaterialInfo.Net_Weight)).ToString();


                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns "" when no locations are loaded. A location already recorded for this serial is
        /// offered as the default. Confirming reopens the selector. Cancelling either dialog keeps
        /// the current value, which is the recommended location or "".
        /// </summary>
        private string SelectStoreArea()
        {
            if (InitGlobalVars.InitCommonVars.g_LocationList == null || InitGlobalVars.InitCommonVars.g_LocationList.Count == 0)
                return "";
            //首先判断是否已选择过存储区
            string store_area = DataAccess.material_inventory_location.Get(MaterialInfo.Material_Serial);
            if (!string.IsNullOrEmpty(store_area))
            {
                if (Form_popup.ShowDialog(string.Format("'确认'重新选择,'取消'使用{0}推荐库位",store_area),POPUP_BUTTONS.OKCancel) == System.Windows.Forms.DialogResult.Yes)
                {
                    // `Form_tmp` is reused, and it is cast back to `Form_select` to read the
                    // chosen entry.
                    Form_tmp = new Form_select(InitGlobalVars.InitCommonVars.g_LocationList, "库位号");
                    if (Form_tmp.ShowDialog() == System.Windows.Forms.DialogResult.Yes)
                    {
                        store_area = ((Form_select)Form_tmp).SelectString1;
                    }
                }
            }
            else
            {
                Form_tmp = new Form_select(InitGlobalVars.InitCommonVars.g_LocationList, "库位号");
                if (Form_tmp.ShowDialog() == System.Windows.Forms.DialogResult.Yes)
                {
                    store_area = ((Form_select)Form_tmp).SelectString1;
                }
            }
            return store_area;
        }

        /// <summary>
        /// Does nothing when `g_PalletControl` is "0". When it is "1", a container code is
        /// mandatory; any other value makes it optional. A container that already holds a different
        /// material or batch is rejected. Returns true when input may continue.
        /// </summary>
        private bool InputContainer()
        {
            if (InitGlobalVars.InitCommonVars.g_PalletControl != "0")
            {
                Form_input.ShowDialog("请输入托盘或容器编码", true, POPUP_BUTTONS.NO);
                if ((InitGlobalVars.InitCommonVars.g_PalletControl == "1" && Form_input.ReturnString == ""))
                    return false;
                // An empty checked code skips the occupancy test. It is still stored, which clears
                // `Container_Code`.
                string checkContainer = CheckContainerBar(Form_input.ReturnString);
                if (checkContainer != "")
                {
                    DataAccess.MaterialInventoryState materialstate = DataAccess.material_inventory.GetState(checkContainer);
                    if (materialstate != null)
                    {
                        // The same material and batch may share a container that already holds
                        // stock.
                        if (materialstate.Material_Code != MaterialInfo.Material_Code ||
                            materialstate.Material_Batch != MaterialInfo.Material_Batch)
                        {
                            Form_popup.ShowDialog(string.Format("该托盘或容器已存放{0},无法入库",materialstate.Material_Name), POPUP_BUTTONS.OK);
                            return false;
                        }
                    }
                }
                MaterialInfo.Container_Code = checkContainer;
            }
            return true;
        }

        /// <summary>
        /// Copies the text boxes into the record. Expiry and production date are validated in that
        /// order and written back to their boxes, so the user sees the normalised or cleared value.
        /// Running the expiry check first lets the production check fill an expiry that came back
        /// empty.
        /// </summary>
        private void UpdateMaterialFromInput()
        {
            MaterialInfo.Material_Code = TextBox1.Text;
            MaterialInfo.Material_Name = TextBox2.Text;
            MaterialInfo.Material_Batch = TextBox3.Text;
            TextBox4.Text = MaterialInfo.Expire = CheckMaterialExpire(TextBox4.Text);
            MaterialInfo.Supplier_Code = TextBox5.Text;
            MaterialInfo.Supplier_Name = TextBox6.Text;
            MaterialInfo.Store_Area = TextBox7.Text;
            TextBox8.Text = MaterialInfo.Produce_Time = CheckMaterialProduce(TextBox8.Text);
        }

        /// <summary>
        /// Fills default and context fields on the record just before a save. It sets a quantity of
        /// "1" and a unit taken from the scale when none is set. It also sets terminal, scale,
        /// users and time, and links the record to the selected bill line for the current mode.
        /// </summary>
        private void UpdateCurrentMaterialInfo()
        {
            if (string.IsNullOrEmpty(MaterialInfo.Qty))
                MaterialInfo.Qty = "1";
            if (string.IsNullOrEmpty(MaterialInfo.MUnit))
            {
                MaterialInfo.MUnit = InitGlobalVars.InitCommonVars.ConvertUnit(ScaleUnit);
                // Unit code "0" maps to "g" and "1" to "kg". Any other code leaves `act_unit`
                // untouched.
                if (MaterialInfo.MUnit == "0")
                    MaterialInfo.act_unit = "g";
                else if (MaterialInfo.MUnit == "1")
                    MaterialInfo.act_unit = "kg";
            }
            MaterialInfo.Terminal_IP = InitGlobalVars.InitCommonVars.g_CurrentIP;
            MaterialInfo.Terminal_Name = "";
            // The scale code is "Scale" followed by the active scale number, for example "Scale1".
            MaterialInfo.Scale_Code = "Scale" + GetActiveScaleNo().ToString();
            MaterialInfo.W_User = InitGlobalVars.InitCommonVars.g_Select_User;
            MaterialInfo.C_User = InitGlobalVars.InitCommonVars.g_Select_Check_User;

            MaterialInfo.Weight_Time = InitGlobalVars.InitCommonVars.GetCurrentTime();
            if (g_StoreMode == "领料" && SelectMaterialBill!=null)
            {
                MaterialInfo.Remark = SelectMaterialBill.BillDetailEid;
                MaterialInfo.BInfo5 = SelectMaterialBill.FlagType;
            }
            else if (g_StoreMode == "盘库")
                MaterialInfo.Remark = MaterialInfo.Remark;
            else if (g_StoreMode == "出库" && SelectMaterialOutBill!=null)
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
                MaterialInfo.id_supp = SelectMaterialInBill.id_supp;
                MaterialInfo.var_supp = SelectMaterialInBill.var_supp;
            }
            else if (g_StoreMode != "入库" || string.IsNullOrEmpty(MaterialInfo.Remark))
                MaterialInfo.Remark = "";
            // `Upload` is reset to "0" on every call, so each saved record starts with the same
            // upload flag.
            MaterialInfo.Upload = "0";
        }
	}
}
