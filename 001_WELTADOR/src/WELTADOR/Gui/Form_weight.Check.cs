/*
 * Handles the weighing form's task switching, material barcode checks, reminders about unsent
 * weighing records and reaction to a lock signal. JumpToTask fills the shared InitCommonVars
 * globals for the chosen task and its process record. It then reloads the form and moves
 * g_TaskProcess to a step. CheckBarcode reads and writes many of the same globals (batch, serial,
 * expiry, package tare and gross, match flags) and the form's MaterialStateList, so callers take
 * its results from InitCommonVars after it returns. CheckLockSymbol may call CheckUnupload before
 * it closes the form with DialogResult.No.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using InitGlobalVars;

using DataAccess;

namespace WELTADOR.Gui
{
    public partial class Form_weight : GuiBaseForm
    {
        #region 方法

        /// <summary>
        /// Resumes a saved process when one is passed (FormulaType CONTINUE), or creates and
        /// inserts a new process record (FormulaType NEW). taskList must hold at least one
        /// TaskInfo, because its first entry supplies the process code, name and default batch
        /// count.
        /// </summary>
        private void JumpToTask(string task_id, string position_name, ArrayList taskList, ProcessInfo process)
        {
            InitCommonVars.g_TaskId = task_id;
            InitCommonVars.g_TaskInfoArray = taskList;
            // The cast uses "as", so a first entry that is not a TaskInfo gives null and throws
            // here.
            InitCommonVars.g_ProcessCode = (InitCommonVars.g_TaskInfoArray[0] as TaskInfo).process_code;
            InitCommonVars.g_ProcessName = (InitCommonVars.g_TaskInfoArray[0] as TaskInfo).process_name;
            // Task defaults: the batch count comes from the task's product_qry and the rate is 1.
            // Both are replaced below when a saved process is resumed. int.Parse throws if
            // product_qry is not an integer.
            InitCommonVars.g_TaskTotalBatch = int.Parse((InitCommonVars.g_TaskInfoArray[0] as TaskInfo).product_qry);
            InitCommonVars.g_TaskSetRate = 1f;

            if (process != null)
            {
                InitCommonVars.g_ProcessInfo = process;
                InitCommonVars.g_ProcessId = process.process_id;
                // The saved process stores count and rate as strings, so non-numeric values throw
                // here before FormulaType is set.
                InitCommonVars.g_TaskTotalBatch = int.Parse(process.product_count);
                InitCommonVars.g_TaskSetRate = float.Parse(process.product_rate);
                FormulaType = FORMULA.CONTINUE;
            }
            else
            {
                InitCommonVars.g_ProcessInfo = new ProcessInfo();
                // The chained assignment gives the global and the new record the same freshly
                // generated process id.
                InitCommonVars.g_ProcessInfo.process_id = InitCommonVars.g_ProcessId = InitCommonVars.GetNewProcessId();
                InitCommonVars.g_ProcessInfo.order_id = InitCommonVars.g_TaskId;
                InitCommonVars.g_ProcessInfo.product_code = InitCommonVars.g_ProcessCode;
                InitCommonVars.g_ProcessInfo.product_name = InitCommonVars.g_ProcessName;
                // g_ProductBatch is not set in this method, so the record takes whatever value an
                // earlier step left there.
                InitCommonVars.g_ProcessInfo.product_batch = InitCommonVars.g_ProductBatch;
                InitCommonVars.g_ProcessInfo.product_count = InitCommonVars.g_TaskTotalBatch.ToString();
                InitCommonVars.g_ProcessInfo.product_rate = InitCommonVars.g_TaskSetRate.ToString();
                // The new record is inserted before the form load handler runs below, while count
                // and rate are stored as their string forms.
                process_info.Insert(InitCommonVars.g_ProcessInfo);
                FormulaType = FORMULA.NEW;
            }

            // Jumping to a task leaves batch-change mode. The duplicate-batch and duplicate-serial
            // checks in CheckBarcode only apply while this flag is set.
            if (InitCommonVars.g_ChangeBatchFlag) InitCommonVars.g_ChangeBatchFlag = false;
            // Runs the form's load handler directly, with null sender and arguments, after all
            // globals above are in place.
            this.Form_weight_Load(null, null);

            // With a position name, the handler moves to the step that Search finds. Without one,
            // it moves to the first step. The step is shown only when that move succeeds.
            if ((!string.IsNullOrEmpty(position_name) && g_TaskProcess.Search(position_name)) || (string.IsNullOrEmpty(position_name) && g_TaskProcess.First()))
                ShowCurrentProcess();
        }

        /// <summary>
        /// Checks a scanned barcode against the current task step. Fields are split by
        /// g_BarcodeSplit and read by the letter in the same position of the barcode type: C code,
        /// B batch, E expiry, S serial (inventory lookup), T tare, G gross. The barcode is passed
        /// by ref because operator input may be appended to it. Any failed check returns false.
        /// Otherwise the result is g_MaterialMatchFlag. flag_tip only silences the
        /// position-mismatch popup.
        /// </summary>
        private bool CheckBarcode(ref string barcode, bool flag_tip = true)
        {
            string barcodeType = InitCommonVars.g_BarcodeType;
            // Clears the per-scan results so values from an earlier scan cannot carry into this
            // one.
            InitCommonVars.g_MaterialBatch = InitCommonVars.g_MaterialExpire = InitCommonVars.g_MaterialSerial = "";
            InitCommonVars.g_PackageTare = InitCommonVars.g_PackageGross = 0M;
            // When the configured type has a serial field but the step's mlevel is "0", no
            // inventory lookup is done. The type is narrowed to a code field, plus a batch field
            // when batch matching is on.
            if (InitCommonVars.g_BarcodeType.IndexOf("S") >= 0 && g_TaskProcess.CurrentTaskData.mlevel == 0.ToString())
            {
                // With separator "," and batch matching enabled, the type becomes "C,B". Otherwise
                // it is just "C".
                if (InitCommonVars.g_MaterialBatchMatch != "0" && !string.IsNullOrEmpty(InitCommonVars.g_BarcodeSplit))
                    barcodeType = string.Format("C{0}B", InitCommonVars.g_BarcodeSplit);
                else barcodeType = "C";

                // A barcode without separators is compared whole with the step's position name. On
                // a match, a minimal inventory entry using the barcode as serial is recorded in
                // MaterialStateList.
                if (InitCommonVars.CountSepNum(barcode) == 0)
                {
                    if (barcode == g_TaskProcess.CurrentTaskData.position_name)
                    {
                        InitCommonVars.g_MaterialMatchFlag = true;
                        MaterialInventoryState msInfo = new MaterialInventoryState();
                        msInfo.act_unit = g_TaskProcess.CurrentTaskData.act_unit;
                        msInfo.Material_Code = g_TaskProcess.CurrentTaskData.material_code;
                        msInfo.Material_Name = g_TaskProcess.CurrentTaskData.material_name;
                        msInfo.MUnit = g_TaskProcess.CurrentTaskData.unit;
                        msInfo.Position_Name = g_TaskProcess.CurrentTaskData.position_name;
                        msInfo.Material_Serial = barcode;
                        MaterialStateList.Add(msInfo);
                    }
                    else
                    {
                        InitCommonVars.g_MaterialMatchFlag = false;
                        Form_popup.ShowDialog(LangString.Get(LANG_ID.FORM_POPUP_WEIGHTMATCH1_FAIL), POPUP_BUTTONS.OK);
                    }
                    return InitCommonVars.g_MaterialMatchFlag;
                }
            }

            //补充解析条码不全的问题，需要强行输入
            while (InitCommonVars.CountSepNum(barcode) < InitCommonVars.CountSepNum(barcodeType))
            {
                if (Form_input.ShowDialog(LANG_ID.FORM_INPUT_MATERIALSERIAL_CAPTION, true) == DialogResult.Yes && Form_input.ReturnString != "")
                {
                    barcode += InitCommonVars.g_BarcodeSplit + Form_input.ReturnString;
                }
            }

            //条码类型与二维码类型一致
            if (InitCommonVars.CountSepNum(barcode) == InitCommonVars.CountSepNum(barcodeType))
            {
                // Both strings split on every character of g_BarcodeSplit, so field i of the
                // barcode pairs with letter field i of the type.
                string[] barSplit = barcode.Split(InitCommonVars.g_BarcodeSplit.ToCharArray());
                string[] typeSplit = barcodeType.Split(InitCommonVars.g_BarcodeSplit.ToCharArray());

                for (int index = 0; index < barSplit.GetLength(0); index++)
                {
                    // C and B may appear anywhere in a type field, but E, S, T and G must start
                    // it. C is tested first, so a field holding both C and B is treated as code.
                    if (typeSplit[index].IndexOf('C') >= 0)
                    {
                        // The code is taken from the whole barcode rather than this field. A
                        // case-insensitive mismatch with the position name returns false without a
                        // popup.
                        barSplit[index] = InitCommonVars.GetMaterialCodeFromBarcode(barcode);
                        if (string.Compare(barSplit[index], g_TaskProcess.CurrentTaskData.position_name, true) != 0) return false;
                        InitCommonVars.g_MaterialMatchFlag = true;
                    }
                    else if (typeSplit[index].IndexOf('B') >= 0)
                    {
                        barSplit[index] = InitCommonVars.GetMaterialBatchFromBarcode(barcode);

                        // A lock state of "1" or "2" rejects the scan with the material-locked or
                        // batch-locked message.
                        string lockStateStr = lock_info.CheckLockState(g_TaskProcess.CurrentTaskData.material_code, barSplit[index]);
                        if (lockStateStr == "1")
                        {
                            Form_popup.ShowDialog(LANG_ID.FORM_POPUP_MATERIALLOCKED_CAPTION, POPUP_BUTTONS.OK);
                            return false;
                        }
                        else if (lockStateStr == "2")
                        {
                            Form_popup.ShowDialog(LANG_ID.FORM_POPUP_MATERIALBATCHLOCKED_CAPTION, POPUP_BUTTONS.OK);
                            return false;
                        }

                        InitCommonVars.g_MaterialBatch = barSplit[index];
                        // In batch-change mode without serial fields, this rejects a batch already
                        // weighed for the same material row, id_num and product count.
                        if (InitCommonVars.g_ChangeBatchFlag && InitCommonVars.g_BarcodeType.IndexOf('S') < 0)
                        {
                            foreach (WeightInfo weightInfo in InitCommonVars.g_WeightInfoArray)
                            {
                                if (weightInfo.MTFTaskMaterialEid == g_TaskProcess.CurrentTaskData.MTFTaskMaterialEid
                                    && weightInfo.id_num == g_TaskProcess.CurrentTaskData.id_num
                                    && weightInfo.product_qry == g_TaskProcess.PeiliaoInfoArray_raw.ToString()
                                    && string.Compare(weightInfo.material_batch, InitCommonVars.g_MaterialBatch, true) == 0)
                                {
                                    Form_popup.ShowDialog("请使用不同物料批号的物料", POPUP_BUTTONS.OK);
                                    return false;
                                }
                            }
                        }
                        InitCommonVars.g_MaterialBatchMatchFlag = true;
                    }
                    else if (typeSplit[index].IndexOf('E') == 0)
                    {
                        try
                        {
                            // An eight-character date without dashes in yyyyMMdd form is rewritten
                            // as yyyy-MM-dd before parsing. Any parse failure, including a
                            // non-numeric g_AheadExpire, lands in the catch below.
                            if (barSplit[index].Length == 8 && barSplit[index].IndexOf("-") < 0) barSplit[index] = barSplit[index].Substring(0, 4) + "-" + barSplit[index].Substring(4, 2) + "-" + barSplit[index].Substring(6);
                            DateTime date = Convert.ToDateTime(barSplit[index]);
                            // A date before today rejects the scan. A date within g_AheadExpire
                            // days only shows a non-blocking warning and the check continues.
                            if (DateTime.Compare(date.Date, DateTime.Now.Date) < 0)
                            {
                                Form_popup.ShowDialog(LANG_ID.FORM_POPUP_OUTEXPIRE_CAPTION, POPUP_BUTTONS.OK);
                                return false;
                            }
                            else if (DateTime.Compare(date.Date, DateTime.Now.AddDays(double.Parse(InitCommonVars.g_AheadExpire)).Date) < 0)
                            {
                                Form_popup.Show(LANG_ID.FORM_POPUP_REACHEXPIRE_CAPTION, 1);
                            }
                        }
                        catch
                        {
                            Form_popup.ShowDialog("有效期不符合时间格式,请检查...", POPUP_BUTTONS.OK);
                            return false;
                        }
                    }
                    else if (typeSplit[index].IndexOf('S') == 0)
                    {
                        // Looks up inventory by task, serial and material row. When MFS_TEST is
                        // above zero, it falls back to a lookup by serial alone.
                        MaterialInventoryState msInfo = material_inventory.GetState(g_TaskProcess.CurrentTaskData.task_id, barSplit[index], g_TaskProcess.CurrentTaskData.MTFTaskMaterialEid);

                        if (InitCommonVars.MFS_TEST > 0 && msInfo == null)
                            msInfo = material_inventory.GetState(barSplit[index]);

                        if (msInfo == null)
                        {
                            Form_popup.ShowDialog(LangString.Get(LANG_ID.FORM_POPUP_WEIGHTMATCH1_FAIL), POPUP_BUTTONS.OK);
                            return false;
                        }
                        else 
                        {
                            // A state of "0" is rejected as having no picking record unless the
                            // level is "3". Inventory must also carry flag_check "Y".
                            if(msInfo.MState == "0" && msInfo.MLevel != 3.ToString())
                            {
                                Form_popup.ShowDialog("无领料记录", POPUP_BUTTONS.OK);
                                return false;
                            }

                            if (msInfo.flag_check != 'Y'.ToString()) 
                            {
                                Form_popup.ShowDialog("物料非合格", POPUP_BUTTONS.OK);
                                return false;
                            }

                            string ss = msInfo.Expire;
                            // This is a string comparison with today's date as yyyy-MM-dd, so it
                            // relies on Expire using that layout. A null Expire throws here.
                            if(ss.CompareTo(DateTime.Now.ToString("yyyy-MM-dd")) < 0)
                            {
                                Form_popup.ShowDialog("物料已过期", POPUP_BUTTONS.OK);
                                return false;
                            }
                        }

                        // The inventory position must match the step's position, ignoring case.
                        // With flag_tip false the caller gets false without a popup.
                        if (string.Compare(msInfo.Position_Name, g_TaskProcess.CurrentTaskData.position_name, true) != 0)
                        {
                            if (flag_tip)
                            {
                                Form_popup.ShowDialog(LANG_ID.FORM_POPUP_MATERIALMISMATCH_CAPTION, POPUP_BUTTONS.OK);
                            }
                            return false;
                        }

                        // The supplier is only checked when the step names a vendor.
                        if (!string.IsNullOrEmpty(g_TaskProcess.CurrentTaskData.vendor))
                        {
                            if (msInfo.Supplier_Code != g_TaskProcess.CurrentTaskData.vendor)
                            {
                                Form_popup.ShowDialog("非指定生产商", POPUP_BUTTONS.OK);
                                return false;
                            }
                        }

                        // Unit "0" is shown as g and every other unit as kg.
                        string unitss = msInfo.MUnit == "0" ? "g" : "kg";
                        label16.Text = "库存重量:" + weight_info_m.ChangeDataToD(msInfo.Bal_Weight).ToString("0.#####") + unitss;

                        InitCommonVars.g_MaterialSerial = msInfo.Material_Serial;
                        InitCommonVars.g_MaterialMatchFlag = true;

                        // Without an E field, expiry comes from inventory and gets the same
                        // expired and near-expiry checks. DateTime.Parse is not guarded here.
                        if (barcodeType.IndexOf("E") < 0) //条码类型有效期参数
                        {
                            InitCommonVars.g_MaterialExpire = msInfo.Expire;
                            if (DateTime.Compare(DateTime.Parse(msInfo.Expire).Date, DateTime.Now.Date) < 0)
                            {
                                Form_popup.ShowDialog(LANG_ID.FORM_POPUP_OUTEXPIRE_CAPTION, POPUP_BUTTONS.OK);
                                return false;
                            }
                            else if (DateTime.Compare(DateTime.Parse(msInfo.Expire).Date, DateTime.Now.AddDays(double.Parse(InitCommonVars.g_AheadExpire)).Date) < 0)
                            {
                                Form_popup.Show(LANG_ID.FORM_POPUP_REACHEXPIRE_CAPTION, 1);
                            }
                        }

                        // Without a B field, the batch comes from the inventory record and counts
                        // as matched.
                        if (barcodeType.IndexOf("B") < 0) //条码类型批号参数
                        {
                            InitCommonVars.g_MaterialBatch = msInfo.Material_Batch;
                            InitCommonVars.g_MaterialBatchMatchFlag = true;
                        }

                        // Without T or G fields, package weights come from inventory. An empty
                        // unit defaults to "1" before conversion.
                        if (barcodeType.IndexOf("G") < 0 && barcodeType.IndexOf("T") < 0)               //条码类型皮重和毛重参数
                        {
                            if (string.IsNullOrEmpty(msInfo.MUnit)) msInfo.MUnit = '1'.ToString();
                            // In modes 1 and 4 with more than one piece, the weights are per
                            // piece. Example: tare 2, balance 48, qty 10 gives tare 0.2 and gross
                            // 5.0. Mode 1 also requires the tag weight to equal the step's box
                            // weight once both are in the scale unit.
                            if ((InitCommonVars.g_WeighMode == 1.ToString() || InitCommonVars.g_WeighMode == 4.ToString()) && InitCommonVars.IsNumber(msInfo.Qty) && double.Parse(msInfo.Qty) > 1)     //增加库存单件重量模式
                            {
                                InitCommonVars.g_PackageGross = InitCommonVars.g_PackageTare = weight_info_m.ChangeDataToD(msInfo.Tare_Weight) / weight_info_m.ChangeDataToD(msInfo.Qty);
                                InitCommonVars.g_PackageGross += weight_info_m.ChangeDataToD(msInfo.Bal_Weight) / weight_info_m.ChangeDataToD(msInfo.Qty);
                                if (InitCommonVars.g_WeighMode == 1.ToString() && InitCommonVars.ConvertWeight(msInfo.Tag_Weight, msInfo.MUnit, ScaleUnit) != InitCommonVars.ConvertWeight(g_TaskProcess.CurrentTaskData.box_weight, g_TaskProcess.CurrentTaskData.unit, ScaleUnit))
                                {
                                    Form_popup.ShowDialog("包装规格不同无法用于整包免称", POPUP_BUTTONS.OK);
                                    return false;
                                }
                            }
                            else
                            {
                                InitCommonVars.g_PackageTare = weight_info_m.ChangeDataToD(msInfo.Tare_Weight);
                                InitCommonVars.g_PackageGross = weight_info_m.ChangeDataToD(msInfo.Bal_Weight) + weight_info_m.ChangeDataToD(msInfo.Tare_Weight);
                            }

                            // Tare and gross end up converted from the inventory unit to the scale
                            // unit, so later comparisons use scale units.
                            InitCommonVars.g_PackageTare = InitCommonVars.ConvertWeight(InitCommonVars.g_PackageTare, msInfo.MUnit, ScaleUnit);
                            InitCommonVars.g_PackageGross = InitCommonVars.ConvertWeight(InitCommonVars.g_PackageGross, msInfo.MUnit, ScaleUnit);
                        }

                        // In batch-change mode, unless container checking is "1", this rejects a
                        // serial already weighed for the same row and product count.
                        if (InitCommonVars.g_ChangeBatchFlag && InitCommonVars.g_check_container != "1")
                        {
                            foreach (WeightInfo weightInfo in InitCommonVars.g_WeightInfoArray)
                            {
                                if (weightInfo.MTFTaskMaterialEid == g_TaskProcess.CurrentTaskData.MTFTaskMaterialEid
                                    && weightInfo.id_num == g_TaskProcess.CurrentTaskData.id_num
                                    && weightInfo.product_qry == g_TaskProcess.PeiliaoInfoArray_raw.ToString()
                                    && string.Compare(weightInfo.material_serial, InitCommonVars.g_MaterialSerial, true) == 0)
                                {
                                    Form_popup.ShowDialog("请使用不同物料袋号的物料", POPUP_BUTTONS.OK);
                                    return false;
                                }
                            }
                        }

                        // With ChangeBatch "3" or "4" and packages already listed, the stock
                        // checks are skipped and the package is not added. Modes 0, 2, 7 and 100
                        // compare remaining stock with the target weight. Other modes only refuse
                        // an empty package.
                        if ((InitCommonVars.g_ChangeBatch == "3" || InitCommonVars.g_ChangeBatch == "4") && MaterialStateList.Count > 0) { }
                        else if (InitCommonVars.g_WeighMode == 0.ToString() ||
                                 InitCommonVars.g_WeighMode == 2.ToString() ||
                                 InitCommonVars.g_WeighMode == 7.ToString() ||
                                 InitCommonVars.g_WeighMode == 100.ToString())        //基于称台和双称台模式无法免称
                        {
                            double slTotal = (double)(InitCommonVars.g_PackageGross - InitCommonVars.g_PackageTare);
                            double scTotal = double.Parse(InitCommonVars.g_MaterialWeight);

                            // With ChangeBatch "1" during a batch change, the target is reduced by
                            // what is already weighed: total_count in mode 100, otherwise the
                            // scale's displayed net.
                            if (InitCommonVars.g_ChangeBatch == "1" && InitCommonVars.g_ChangeBatchFlag)
                                scTotal -= double.Parse(InitCommonVars.g_WeighMode == 100.ToString() ? total_count.ToString() : GetScaleDisplayNet());

                            // In mode 100 with step unit "0", stock is multiplied by 1000.
                            // Example: 0.5 becomes 500 and is then compared with the target.
                            double stockLeft = InitCommonVars.g_WeighMode == 100.ToString() ?
                                (g_TaskProcess.CurrentTaskData.unit == "0" ? slTotal * 1000 : slTotal) : slTotal;

                            // Stock at or below zero asks whether to continue, except in MIX
                            // formulas. With InventoryAlarm "1", Form_select must also return Yes,
                            // and the confirmation is logged.
                            if (slTotal <= 0 && FormulaType != FORMULA.MIX)
                            {
                                if (Form_popup.ShowDialog("剩余库存已小于0,是否继续", POPUP_BUTTONS.OKCancel) != DialogResult.Yes) return false;
                                else if (SignerConfig.Get("InventoryAlarm") == '1'.ToString())
                                {
                                    Form_tmp = new Form_select();
                                    if (Form_tmp.ShowDialog() != DialogResult.Yes)
                                        return false;
                                    log_info.Insert(new LogInfo("库存不足报警", string.Format("物料{0}剩余已小于0,{1}确认", InitCommonVars.g_MaterialSerial, InitCommonVars.g_Select_Grade_User), InitCommonVars.g_Select_User, InitCommonVars.g_Select_Check_User), true, InitCommonVars.g_OnOffLine == "Online" && InitCommonVars.g_OnOffLineFlag);
                                }
                            }
                            else if (stockLeft < scTotal)
                            {
                                Form_popup.Show("剩余库存已小于称量重量,请注意", 1);
                            }

                            // When splitting packages, the package is not added here. The branch
                            // below adds it after its own duplicate check.
                            if (!change_package_flag) MaterialStateList.Add(msInfo);
                        }
                        else
                        {
                            if (((InitCommonVars.g_WeighMode == 1.ToString() || InitCommonVars.g_WeighMode == 4.ToString()) && InitCommonVars.g_PackageGross - InitCommonVars.g_PackageTare <= 0))
                            {
                                Form_popup.ShowDialog("剩余库存已经小于0,无法整包免称", POPUP_BUTTONS.OK);
                                return false;
                            }
                        }

                        // When splitting packages, a serial already in MaterialStateList is
                        // rejected as used up. The package is added before the empty-package test,
                        // so it stays listed even when that test returns false.
                        if (change_package_flag)//分料,则要取最后一个包
                        {
                            foreach (MaterialInventoryState mms in MaterialStateList)
                            {
                                if (mms.Material_Serial == msInfo.Material_Serial)
                                {
                                    Form_popup.ShowDialog("该物料已用完", POPUP_BUTTONS.OK);
                                    return false;
                                }
                            }

                            MaterialStateList.Add(msInfo);
                            if ((InitCommonVars.g_WeighMode == 1.ToString() || InitCommonVars.g_WeighMode == 4.ToString()) && InitCommonVars.g_PackageGross - InitCommonVars.g_PackageTare <= 0)
                            {
                                Form_popup.ShowDialog("剩余库存已经小于0,无法整包免称", POPUP_BUTTONS.OK);
                                return false;
                            }

                            double slTotal2 = (double)(InitCommonVars.g_PackageGross - InitCommonVars.g_PackageTare);
                            double scTotal2 = double.Parse(InitCommonVars.g_MaterialWeight);

                            // Unlike the check above, this branch always subtracts the weight
                            // already weighed from the target.
                            scTotal2 -= double.Parse(InitCommonVars.g_WeighMode == 100.ToString() ? total_count.ToString() : GetScaleDisplayNet());

                            double stockLeft2 = InitCommonVars.g_WeighMode == 100.ToString() ?
                                (g_TaskProcess.CurrentTaskData.unit == "0" ? slTotal2 * 1000 : slTotal2) : slTotal2;
                            //剩下的库存重量核对
                            if (slTotal2 <= 0)
                            {
                                if (Form_popup.ShowDialog("剩余库存已小于0,是否继续", POPUP_BUTTONS.OKCancel) != DialogResult.Yes) return false;
                                else if (SignerConfig.Get("InventoryAlarm") == '1'.ToString())
                                {
                                    Form_tmp = new Form_select();
                                    if (Form_tmp.ShowDialog() != DialogResult.Yes) return false;
                                    log_info.Insert(new LogInfo("库存不足报警", string.Format("物料{0}剩余已小于0,{1}确认", InitCommonVars.g_MaterialSerial, InitCommonVars.g_Select_Grade_User), InitCommonVars.g_Select_User, InitCommonVars.g_Select_Check_User), true, InitCommonVars.g_OnOffLine == "Online" && InitCommonVars.g_OnOffLineFlag);
                                }
                            }
                            else if (stockLeft2 < scTotal2)
                            {
                                Form_popup.Show("剩余库存已小于称量重量,请注意", 1);
                            }
                        }

                        // If the inventory material code differs from the step's, the step takes
                        // the inventory code, name and position for the rest of the weighing.
                        if (string.Compare(msInfo.Material_Code, g_TaskProcess.CurrentTaskData.material_code, true) != 0)
                        {
                            g_TaskProcess.CurrentTaskData.material_code = msInfo.Material_Code;
                            g_TaskProcess.CurrentTaskData.material_name = msInfo.Material_Name;
                            g_TaskProcess.CurrentTaskData.position_name = msInfo.Position_Name;
                        }

                        // A usage rate between 0 and 100 raises the target to target*100/rate,
                        // rounded by GetScaleIncrement. Example: target 10 at rate 80 gives 12.5
                        // before rounding.
                        if(msInfo.AssUseRate > 0 && msInfo.AssUseRate < 100)
                        {
                            InitCommonVars.g_MaterialWeight = GetScaleIncrement(weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialWeight) * 100 / msInfo.AssUseRate).ToString();
                            ShowCurrentWeight();
                        }
                    }
                    else if (typeSplit[index].IndexOf('T') == 0)
                    {
                        // A numeric tare field is converted from g_InBarcodeUnit to the scale
                        // unit. A non-numeric field leaves tare at its earlier value.
                        if (InitCommonVars.IsNumber(barSplit[index]))
                            InitCommonVars.g_PackageTare = InitCommonVars.ConvertWeight(
                                weight_info_m.ChangeDataToD(barSplit[index]),
                                InitCommonVars.g_InBarcodeUnit, ScaleUnit);
                    }
                    else if (typeSplit[index].IndexOf('G') == 0)
                    {
                        // Gross follows the same rule as tare: it is converted only when numeric.
                        if (InitCommonVars.IsNumber(barSplit[index]))
                            InitCommonVars.g_PackageGross = InitCommonVars.ConvertWeight(
                                weight_info_m.ChangeDataToD(barSplit[index]),
                                InitCommonVars.g_InBarcodeUnit, ScaleUnit);
                    }
                }
            }

            // Reached when every field passed. The result is whatever the C or S fields set, or
            // the value the flag already had.
            return InitCommonVars.g_MaterialMatchFlag;
        }

        /// <summary>
        /// Works only online. It finds the first record not yet uploaded and asks once. On Yes, and
        /// when the online flag and a network test both pass, it uploads every pending record. The
        /// break after the first pending record means at most one prompt per call.
        /// </summary>
        private void CheckUnupload()
        {
            if (InitCommonVars.g_OnOffLine != "Online")
                return;

            foreach (WeightInfo wInfo in InitCommonVars.g_WeightInfoArray)
            {
                if (wInfo.upload == '0'.ToString())
                {
                    if (Form_popup.ShowDialog(LANG_ID.FORM_POPUP_UPLOADTASKDATA_CONFIRM, POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                    {
                        if (InitCommonVars.g_OnOffLineFlag && NetProcess.Test_Network())
                        {
                            foreach (WeightInfo wInfo2 in InitCommonVars.g_WeightInfoArray)
                            {
                                if (wInfo2.upload == '0'.ToString())
                                {
                                    // Pending records are sent with status "0". Only a positive
                                    // result from Upload marks a record as uploaded, so failures
                                    // stay pending for a later call.
                                    wInfo2.status = '0'.ToString();
                                    // MIX formulas send g_ProductQry as the product count for the
                                    // upload only, then reset the record to "0".
                                    if (FormulaType == FORMULA.MIX) wInfo2.product_qry = InitCommonVars.g_ProductQry;
                                    if ((int)weight_info.Upload(wInfo2) > 0)
                                        wInfo2.upload = '1'.ToString();
                                    if (FormulaType == FORMULA.MIX) wInfo2.product_qry = "0";
                                }
                            }
                        }
                        else
                        {
                            Form_popup.ShowDialog(LANG_ID.FORM_POPUP_UPLOADTASKDATA_CAPTION, POPUP_BUTTONS.OK);
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Reacts to a "Lock" symbol set for this machine's IP. If the operator agrees and the lock
        /// list downloads, the symbol is cleared and the task's materials are checked. Any lock
        /// shows a message, offers to upload pending records, closes the form with No and returns
        /// true. In every other case it returns false, and a declined or failed download leaves the
        /// symbol set.
        /// </summary>
        private bool CheckLockSymbol()
        {
            if (system.GetSymbol(InitCommonVars.g_CurrentIP, "Lock"))
            {
                if (Form_popup.ShowDialog(LANG_ID.FORM_POPUP_NEWLOCK_CAPTION, POPUP_BUTTONS.OKCancel) == DialogResult.Yes && lock_info.Download(""))
                {
                    system.ClearSymbol(InitCommonVars.g_CurrentIP, "Lock");

                    string lockMsg = lock_info.CheckLockState(g_TaskProcess.TaskInfoArray);
                    if (lockMsg != "")
                    {
                        Form_popup.ShowDialog(lockMsg + LangString.Get(LANG_ID.FORM_POPUP_LOCKED_CAPTION), POPUP_BUTTONS.OK);
                        CheckUnupload();
                        this.DialogResult = DialogResult.No;
                        this.Close();
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

    }

}
