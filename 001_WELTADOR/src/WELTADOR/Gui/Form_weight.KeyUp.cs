/*
 * Handles key releases on the weighing form. Each function key runs one step of a weighing task:
 * exiting, switching scale or material, zeroing, taring, clearing the tare, recording and printing
 * a weight, changing a package or container, and scanning a material or batch barcode with Enter.
 * Most cases first build a list of FORMULA_WARNING conditions and stop when AssertWarning returns
 * true. They then read and write shared state in InitCommonVars: the target g_MaterialWeight and
 * its tolerances, the actual values g_InfactNet, g_InfactTare and g_InfactError, and the match
 * flags, together with the task held by g_TaskProcess. A weighing is stored by filling the
 * g_Infact values and then calling WeightComplete, so they must be set before that call. Flags
 * such as change_package_flag, OverloadFlag, ChangeContainerFlag and g_MaterialMatchFlag carry
 * state between key presses, and some cases send synthetic F4 or F9 presses to reuse other cases.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using WELTADOR;
using InitGlobalVars;

namespace WELTADOR.Gui
{
    public partial class Form_weight : GuiBaseForm
    {
        /// <summary>
        /// Dispatches on e.KeyCode. Most cases leave through break. Some paths use return, which
        /// ends the whole handler at once; they skip the rest of the case but otherwise behave the
        /// same here, since nothing follows the switch. Ctrl+Up calls this method again with an F23
        /// event.
        /// </summary>
        protected virtual void Form_weight_KeyUp(object sender, KeyEventArgs e)
        {
            // The base form's KeyUp handler runs before the switch for every key, including keys
            // that no case below handles.
            GuiBaseForm_KeyUp(sender, e);

            // All locals are declared at method scope because the switch sections share one scope.
            // In the print and material-switch cases, warnings and warnings1 refer to the same
            // list object.
            List<InitGlobalVars.FORMULA_WARNING> warnings;
            string[] vals;
            decimal factwt, lastwt;
            Int32 cnt;
            decimal curwt, packagewt;
            DialogResult ret;
            List<InitGlobalVars.FORMULA_WARNING> warnings1;
            DialogResult ret2;

            switch (e.KeyCode)
            {
                // F1 and Escape both request an exit. With Ctrl held, the key does nothing here.
                case Keys.F1:
                case Keys.Escape:
                    if (e.Control == true)
                    {
                        break;
                    }
                    // Exit is refused while a batch change, a package break or an automatic
                    // formula is in progress. AssertWarning returning false means none of these
                    // conditions blocks the exit.
                    warnings1 = new List<InitGlobalVars.FORMULA_WARNING>();
                    warnings1.Add(InitGlobalVars.FORMULA_WARNING.IN_CHANGE_BATCH);
                    warnings1.Add(InitGlobalVars.FORMULA_WARNING.IN_BREAK_PACKAGE);
                    warnings1.Add(InitGlobalVars.FORMULA_WARNING.IN_AUTO_FORMULA);
                    if (!AssertWarning(warnings1, InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_SAVEUNABLE_CAPTION)))
                    {
                        ret = DialogResult.Yes;
                        // Non-mix formulas ask the operator to confirm saving and exiting. Mix
                        // formulas skip that prompt, so ret stays Yes. Once some material weight
                        // has been finished, however, they need an authorised user from
                        // Form_select; without one the exit is refused with a message that the
                        // bulk material is not fully weighed.
                        if (FormulaType != FORMULA.MIX)
                        {
                            ret = Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_SAVEEXIT_CAPTION, POPUP_BUTTONS.OKCancel);
                        }
                        else
                        {
                            if (g_TaskProcess.GetFinishMaterialWeight(ScaleUnit) > 0)
                            {
                                Form_tmp = new Form_select();
                                if (Form_tmp.ShowDialog() != DialogResult.Yes)
                                {
                                    Form_popup.ShowDialog("大料还未称量完毕,不能退出", POPUP_BUTTONS.OK);
                                    break;
                                }
                            }
                        }
                        // F14 sets change_package_flag when a package change starts, and exit
                        // stays blocked until an F15 container change clears it. This check also
                        // runs when the confirmation above was declined.
                        if (change_package_flag == true)
                        {
                            Form_popup.ShowDialog("换包中,不能退出", POPUP_BUTTONS.OK);
                            break;
                        }
                        // On confirmation, pending uploads are checked and the form closes with
                        // DialogResult.No.
                        if (ret == DialogResult.Yes)
                        {
                            // The saved process record is cleared only for a formula that is
                            // neither a sub-formula nor a mix and whose task has not begun.
                            // Sub-formulas, mix formulas and started tasks keep their record.
                            if (!g_TaskProcess.CheckTaskBegin() && FormulaType != FORMULA.SUB_FORMULA && FormulaType != FORMULA.MIX) DataAccess.process_info.Clear(InitCommonVars.g_ProcessId);
                            CheckUnupload();
                            DialogResult = DialogResult.No;
                            this.Close();
                        }
                    }
                    break;
                // F19 changes the repeat-weighing mode. It is blocked when the material is
                // matched, during a batch change or package break, or on a user grade error. It
                // does nothing when g_RepeatWeightGrade is "2".
                case Keys.F19:
                    warnings1 = new List<InitGlobalVars.FORMULA_WARNING>();
                    warnings1.Add(InitGlobalVars.FORMULA_WARNING.MATERIAL_MATCH_OK);
                    warnings1.Add(InitGlobalVars.FORMULA_WARNING.IN_CHANGE_BATCH);
                    warnings1.Add(InitGlobalVars.FORMULA_WARNING.IN_BREAK_PACKAGE);
                    warnings1.Add(InitGlobalVars.FORMULA_WARNING.USER_GRADE_ERROR);
                    if (AssertWarning(warnings1, InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_REPEATUNABLE_CAPTION))) break;
                    if (InitCommonVars.g_RepeatWeightGrade == "2") break;
                    // The mode steps through the cycle "0", "1", "2", "3" and back to "0". For
                    // example, "1" becomes "2" and "3" becomes "0". A value outside that set is
                    // left unchanged but still passed on below.
                    if (InitCommonVars.g_SingleRepeatWeight == "0") InitCommonVars.g_SingleRepeatWeight = "1";
                    else if (InitCommonVars.g_SingleRepeatWeight == "1") InitCommonVars.g_SingleRepeatWeight = "2";
                    else if (InitCommonVars.g_SingleRepeatWeight == "2") InitCommonVars.g_SingleRepeatWeight = "3";
                    else if (InitCommonVars.g_SingleRepeatWeight == "3") InitCommonVars.g_SingleRepeatWeight = "0";
                    // Label6 shows the text for the new mode before the dependent settings are
                    // adjusted.
                    Label6.Text = InitCommonVars.GetRepeatWeightStr();
                    // Entering mode "2" turns a ChangeBatch of "1" into "2". Any other mode
                    // reloads ChangeBatch from the system settings through fsys, so the override
                    // lasts only while mode "2" is active.
                    if (InitCommonVars.g_SingleRepeatWeight == "2" && InitCommonVars.g_ChangeBatch == "1") InitCommonVars.g_ChangeBatch = "2";
                    else if (InitCommonVars.g_SingleRepeatWeight != "2") InitCommonVars.g_ChangeBatch = DataAccess.fsys.Get("ChangeBatch");

                    // The task process receives the new mode. When NextOnly returns true, the
                    // current material line is redrawn before the repeat weight is shown.
                    g_TaskProcess.SetMode(InitCommonVars.g_SingleRepeatWeight);
                    if (g_TaskProcess.NextOnly()) ShowCurrentProcess();
                    ShowRepeatWeight();
                    break;
                // F20 completes the current material without weighing it, as material preparation.
                // The whole case is skipped when g_PrepareType is "2" or an in-progress formula
                // renewal is flagged.
                case Keys.F20:
                    if (InitCommonVars.g_PrepareType != "2")
                    {
                        warnings1 = new List<InitGlobalVars.FORMULA_WARNING>();
                        warnings1.Add(InitGlobalVars.FORMULA_WARNING.IN_RENEW_FORMULA);
                        if (AssertWarning(warnings1, InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_BEILIAOUNABLE_CAPTION))) break;
                        ret2 = DialogResult.Yes;
                        // A material drawn from stock (mlevel not "0") must have its barcode
                        // matched before it can be prepared.
                        if (InitCommonVars.g_MaterialMatchFlag == false && g_TaskProcess.CurrentTaskData.mlevel != "0")
                        {
                            Form_popup.ShowDialog("该物料需要扫描条码,无法备料", POPUP_BUTTONS.OK);
                            break;
                        }
                        // Prepare types "0" and "3" need an authorised user from Form_select.
                        // Other types keep ret2 as Yes and go straight to the confirmation. A
                        // result of No shows the grade message; any other result ends the case
                        // silently.
                        if (InitCommonVars.g_PrepareType == "0" || InitCommonVars.g_PrepareType == "3")
                        {
                            Form_tmp = new Form_select();
                            ret2 = Form_tmp.ShowDialog();
                        }
                        if (ret2 == DialogResult.Yes)
                        {
                            if (Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_BEILIAO_CAPTION, POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                            {
                                // A batch from the task data fills g_MaterialBatch only when no
                                // batch was scanned. Without a barcode match the serial is
                                // cleared, so the record carries no serial from an earlier scan.
                                if (g_TaskProcess.CurrentTaskData.material_batch != "" && InitCommonVars.g_MaterialBatch == "") InitCommonVars.g_MaterialBatch = g_TaskProcess.CurrentTaskData.material_batch;
                                if (InitCommonVars.g_MaterialMatchFlag == false) InitCommonVars.g_MaterialSerial = "";
                                InitCommonVars.g_InfactTare = "0";
                                // With prepare type "3" and a label mode other than "0" or "4",
                                // the operator may type the tare of the prepared material. A
                                // non-numeric entry or a cancel leaves the tare at "0".
                                if (InitCommonVars.g_PrepareType == "3" && (InitCommonVars.g_PrintLabel != "0" && InitCommonVars.g_PrintLabel != "4"))
                                {
                                    if (Form_input.ShowDialog("请输入备料皮重:", true, POPUP_BUTTONS.NO) == DialogResult.Yes)
                                    {
                                        if (InitCommonVars.IsNumber(Form_input.ReturnString)) InitCommonVars.g_InfactTare = Form_input.ReturnString;
                                    }
                                }
                                // The recorded net starts as the target weight. The branches below
                                // set the final net, error and tare.
                                InitCommonVars.g_InfactNet = InitCommonVars.g_MaterialWeight;
                                // During a package break, g_BreakWeight lists the target of each
                                // piece and g_BreakPackageCount is the 1-based number of the
                                // current piece. The error is the actual net minus the still
                                // unfinished weight; for example, 9.8 against 10 unfinished gives
                                // -0.2.
                                if (InitCommonVars.g_BreakPackageCount > 0)
                                {
                                    InitCommonVars.g_InfactError = (DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_InfactNet) - g_TaskProcess.GetUnfinishMaterialWeight(ScaleUnit)).ToString();
                                    // On the last piece the material is completed and the break
                                    // state is reset. On an earlier piece a partial record is
                                    // written, the count advances and the next target is taken
                                    // from g_BreakWeight[count-1]. With three pieces and count 1,
                                    // the next target is g_BreakWeight[1].
                                    if (InitCommonVars.g_BreakPackageCount == InitCommonVars.g_BreakWeight.GetLength(0))
                                    {
                                        if (WeightComplete(true, true, false, false))
                                        {
                                            InitCommonVars.g_BreakPackageCount = 0;
                                            InitCommonVars.g_BreakWeight = null;
                                        }
                                    }
                                    else
                                    {
                                        if (WeightComplete(false, true, false, false))
                                        {
                                            InitCommonVars.g_BreakPackageCount++;
                                            InitCommonVars.g_MaterialWeight = InitCommonVars.g_BreakWeight[InitCommonVars.g_BreakPackageCount - 1].ToString();
                                            ShowCurrentWeight();
                                            ResetMaterialMatch(true);
                                        }
                                    }
                                    
                                }
                                else if (InitCommonVars.g_ChangeBatchFlag)
                                {
                                    // During a batch change the remaining unfinished weight is
                                    // recorded as the net with zero error. The batch-change flag
                                    // is cleared only when WeightComplete succeeds, so a failed
                                    // record leaves the batch change open.
                                    InitCommonVars.g_InfactNet = g_TaskProcess.GetUnfinishMaterialWeight(ScaleUnit).ToString();
                                    InitCommonVars.g_InfactError = "0";
                                    if (WeightComplete(true, true, false, false)) InitCommonVars.g_ChangeBatchFlag = false;
                                }
                                else
                                {
                                    // In the normal case the net equals the target weight, with
                                    // zero error and zero tare.
                                    InitCommonVars.g_InfactNet = InitCommonVars.g_MaterialWeight;
                                    InitCommonVars.g_InfactError = "0";
                                    InitCommonVars.g_InfactTare = "0";
                                    // Every F20 record passes true as the second argument of
                                    // WeightComplete, as mode "3" below also does. Weighed records
                                    // from the print and scan paths pass false.
                                    WeightComplete(true, true, false, false);
                                }
                            }
                        }
                        else if (ret2 == DialogResult.No)
                        {
                            Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_BEILIAO_GRADE, POPUP_BUTTONS.OK);
                        }
                    }
                    break;
                // F4 has two roles. For an unmatched material in free-quantity mode "5" it asks
                // for a target. Otherwise it applies a keyboard tare to the active scale.
                case Keys.F4:
                    if (InitCommonVars.g_WeighMode == "5" && InitCommonVars.g_MaterialMatchFlag == false)
                    {
                        // sumWeight collects the target entered in either sub-branch below.
                        decimal sumWeight = (decimal)0;
                        // With no scale connected, the operator enters a package count instead of
                        // a weight. A cancel or an empty entry ends the case without change.
                        if (GetScaleCount() == 0)
                        {
                            if (Form_input.ShowDialog("请输入包数", true, POPUP_BUTTONS.NO) == DialogResult.Yes && Form_input.ReturnString != "")
                            {
                                if (!InitCommonVars.IsNumber(Form_input.ReturnString)) { Form_popup.ShowDialog("输入包数无效", POPUP_BUTTONS.OK); break; }
                                // The count is parsed as float and truncated toward zero. "2.7"
                                // gives 2, and "0.5" gives 0, which is treated as skipping the
                                // material.
                                Int32 count = (Int32)float.Parse(Form_input.ReturnString);
                                if (count == 0)
                                {
                                    // After confirmation the material is completed with net, tare
                                    // and error all set to "0". Without confirmation nothing
                                    // changes.
                                    if (Form_popup.ShowDialog("该物料是否确定不称量?", POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                                    {
                                        string zero = "0";
                                        InitCommonVars.g_InfactTare = InitCommonVars.g_InfactError = InitCommonVars.g_InfactNet = zero;
                                        WeightComplete(true, true, false, false);
                                    }
                                    break;
                                }
                                // The target is the count times box_weight. A positive
                                // material_weight is the upper limit: 3 packages of 25 give 75,
                                // which is refused when material_weight is 60. A material_weight
                                // of 0 or less disables the limit.
                                sumWeight = count * (decimal)double.Parse(g_TaskProcess.CurrentTaskData.box_weight);
                                if ((decimal)double.Parse(g_TaskProcess.CurrentTaskData.material_weight) > 0 && sumWeight > (decimal)double.Parse(g_TaskProcess.CurrentTaskData.material_weight))
                                {
                                    Form_popup.ShowDialog("输入包数超出最大限值", POPUP_BUTTONS.OK);
                                    break;
                                }
                                // The material then switches to whole-package mode "4", so the
                                // next Enter scan goes through that mode's package comparison.
                                InitCommonVars.g_MaterialWeight = sumWeight.ToString();
                                InitCommonVars.g_WeighMode = "4";
                                Label5.Text = "该物料整包去重,请复核整包物料";
                                ShowCurrentWeight();
                            }
                        }
                        else
                        {
                            // With a scale connected, one or more target weights may be entered,
                            // separated by "-". For example, "10-5.5" gives a sum of 15.5.
                            if (Form_input.ShowDialog("请输入目标重量", true, POPUP_BUTTONS.NO) == DialogResult.Yes && Form_input.ReturnString != "")
                            {
                                string[] weights = Form_input.ReturnString.Split('-');                                
                                
                                foreach (string wt in weights)
                                {
                                    // Any part that is not a number greater than zero shows a
                                    // message and returns from the whole handler, so no part of
                                    // the entry is applied.
                                    if (!InitCommonVars.IsNumber(wt) || (decimal)double.Parse(wt) <= 0)
                                    {
                                        Form_popup.ShowDialog("输入重量无效", POPUP_BUTTONS.OK);
                                        return;
                                    }
                                    sumWeight += (decimal)double.Parse(wt);
                                }
                                if (sumWeight == 0)
                                {
                                    if (Form_popup.ShowDialog("该物料是否确定不称量?", POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                                    {
                                        string zero = "0";
                                        InitCommonVars.g_InfactTare = InitCommonVars.g_InfactError = InitCommonVars.g_InfactNet = zero;
                                        WeightComplete(true, true, false, false);
                                    }
                                    break;
                                }
                                // A positive material_weight caps the summed target, as in the
                                // package-count branch.
                                if ((decimal)double.Parse(g_TaskProcess.CurrentTaskData.material_weight) > 0 && sumWeight > (decimal)double.Parse(g_TaskProcess.CurrentTaskData.material_weight))
                                {
                                    Form_popup.ShowDialog("输入重量超出最大限值", POPUP_BUTTONS.OK);
                                    break;
                                }
                                // The sum is converted between the scale unit and the task unit.
                                // On a kg scale with task unit "0" it is multiplied by 1000, so
                                // 1.5 becomes 1500. On a g scale with task unit "1" it is divided
                                // by 1000. Any other pairing keeps the number.
                                if (ScaleUnit == "kg" && g_TaskProcess.CurrentTaskData.unit == "0") InitCommonVars.g_MaterialWeight = (sumWeight * 1000).ToString();
                                else if (ScaleUnit == "g" && g_TaskProcess.CurrentTaskData.unit == "1") InitCommonVars.g_MaterialWeight = (sumWeight / 1000).ToString();
                                else
                                {
                                    InitCommonVars.g_MaterialWeight = sumWeight.ToString();
                                }
                                // Several parts are handled as whole packages in mode "4". A
                                // single value switches the material to normal weighing mode "0",
                                // whose Enter scan ends in the automatic tare.
                                if (weights.Length > 1)
                                {
                                    InitCommonVars.g_WeighMode = "4";
                                    Label5.Text = "该物料整包去重,请复核整包物料";
                                }
                                else
                                {
                                    InitCommonVars.g_WeighMode = "0";
                                    Label5.Text = LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL5_NORMAL);
                                }
                                ShowCurrentWeight();
                            }
                        }
                    }
                    else
                    {
                        // Keyboard tare is blocked during a batch change or an automatic formula,
                        // or when the material barcode match has failed. A digital grade other
                        // than "0" also needs an authorised user.
                        warnings1 = new List<FORMULA_WARNING>();
                        warnings1.Add(FORMULA_WARNING.IN_CHANGE_BATCH);
                        warnings1.Add(FORMULA_WARNING.MATERIAL_MATCH_FAIL);
                        warnings1.Add(FORMULA_WARNING.IN_AUTO_FORMULA);
                        if (AssertWarning(warnings1, LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_TAREUNABLE_CAPTION))) break;
                        if (InitCommonVars.g_DigitalGrade != "0")
                        {
                            Form_tmp = new Form_select();
                            if (Form_tmp.ShowDialog() != DialogResult.Yes) break;
                        }
                        // The tare is entered in the scale unit. A cancel or an empty entry ends
                        // the case.
                        if (Form_input.ShowDialog(LangString.Get(InitGlobalVars.LANG_ID.FORM_INPUT_TARE_CAPTION), ScaleUnit, true) == DialogResult.Yes && Form_input.ReturnString != "")
                        {
                            // A numeric entry is used as the tare directly. Any other entry is
                            // treated as a container code. Its record is loaded locally or, if it
                            // is absent, downloaded, and the tare becomes the tare now on the
                            // scale plus the container's MinTare converted to the scale unit. If
                            // no record is found, tare is still empty when it is handed to the
                            // scale.
                            string tare = "";
                            if (InitCommonVars.IsNumber(Form_input.ReturnString))
                            {
                                tare = Form_input.ReturnString;
                            }
                            else
                            {
                                DataAccess.BucketInfo bi = DataAccess.bucket_info.Load(Form_input.ReturnString);
                                if (bi == null) bi = DataAccess.bucket_info.Download(Form_input.ReturnString);
                                if (bi != null)
                                {
                                    float minTareW = (float)InitCommonVars.ConvertWeight(bi.MinTare, bi.WUnit, ScaleUnit);
                                    tare = (float.Parse(GetScaleDisplayTare()) + minTareW).ToString();
                                }
                            }
                            // After the scale accepts the tare, a DigitalTare signer setting of
                            // "1" needs an authorised user, and the action is written to the
                            // operation log with the material code and the approver.
                            if (DoScaleKeyboardTare(tare, false))
                            {
                                if (InitGlobalVars.SignerConfig.Get("DigitalTare") == "1")
                                {
                                    Form_tmp = new Form_select();
                                    if (Form_tmp.ShowDialog() != DialogResult.Yes) break;
                                    DataAccess.log_info.Insert(new DataAccess.LogInfo(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_DIGITALPEEL_CAPTION),
                                        String.Format(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_MATERIAL_CAPTION) + "{0}" + LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_DIGITALPEEL_CAPTION)+",{1}" + LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_BUTTON1_TEXT), g_TaskProcess.CurrentTaskData.material_code, InitCommonVars.g_Select_Grade_User), InitCommonVars.g_Select_User, InitCommonVars.g_Select_Check_User),
                                        true, InitCommonVars.g_OnOffLine == "Online" && InitCommonVars.g_OnOffLineFlag);
                                }
                                // In repeat modes "0" and "1", a failed capacity check asks for
                                // confirmation. Declining clears both match flags, so the material
                                // has to be scanned again.
                                if ((InitCommonVars.g_SingleRepeatWeight == "0" || InitCommonVars.g_SingleRepeatWeight == "1") && !CheckScaleCapacity())
                                {
                                    if (Form_popup.ShowDialog(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_WEIGHTSCALE_CAPTION), POPUP_BUTTONS.OKCancel) != DialogResult.Yes) 
                                    {
                                        InitCommonVars.g_MaterialMatchFlag = InitCommonVars.g_MaterialBatchMatchFlag = false;
                                        break;
                                    }
                                }
                                // The tare now on the scale is saved with the task line and the
                                // scale number. Under digital grade "2" it is also stored as the
                                // preset tare that the Enter scan applies to later materials.
                                InitCommonVars.SaveCurrentTaskPara(InitCommonVars.g_TaskId, g_TaskProcess.PeiliaoInfoArray_raw, g_TaskProcess.PeiliaoInfoArray_col, GetActiveScaleNo(), float.Parse(GetScaleDisplayTare()));
                                if (InitCommonVars.g_DigitalGrade == "2") InitCommonVars.SavePresetTare(GetScaleDisplayTare());
                                Label5.Text = LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL5_ADD);
                            }
                        }
                    }
                    break;
                // Back and F5 clear the tare. When a text box has focus and holds text, Backspace
                // is left for editing and nothing happens here.
                case Keys.Back:
                case Keys.F5:
                    if ((TextBox1.Focused && TextBox1.Text.Length > 0) || (TextBox2.Focused && TextBox2.Text.Length > 0)) break;
                    warnings1 = new List<FORMULA_WARNING>();
                    warnings1.Add(FORMULA_WARNING.IN_CHANGE_BATCH);
                    warnings1.Add(FORMULA_WARNING.SCALE_CAPACITY_OVER);
                    warnings1.Add(FORMULA_WARNING.SCALE_ZERO_UNDER);
                    warnings1.Add(FORMULA_WARNING.SCALE_STATUS_INVALID);
                    // Clearing is refused during a batch change, or when the scale is over
                    // capacity, under zero or reports an invalid status.
                    if (AssertWarning(warnings1, LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_CLEARUNABLE_CAPTION))) break;
                    // The tare is cleared only when the displayed net contains a minus sign, that
                    // is, when it is negative. A zero or positive net shows the refusal message
                    // instead.
                    if (GetScaleDisplayNet().IndexOf("-") < 0)
                    {
                        Form_popup.ShowDialog(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_CLEARUNABLE_CAPTION), POPUP_BUTTONS.OK);
                    }
                    else if (DoScaleClearTare(GetActiveScaleNo(), true))
                    {
                        Label5.Text = LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL5_CLEAR);
                    }
                    break;
                // F6 selects the next scale. It is refused during a batch change or package break,
                // when the material is already matched, for counting materials in mode "100", and
                // when g_AutoScale is "2".
                case Keys.F6:
                    warnings1 = new List<FORMULA_WARNING>();
                    warnings1.Add(FORMULA_WARNING.IN_CHANGE_BATCH);
                    warnings1.Add(FORMULA_WARNING.IN_BREAK_PACKAGE);
                    warnings1.Add(FORMULA_WARNING.MATERIAL_MATCH_OK);
                    if (AssertWarning(warnings1, LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_SCALEUNABLE_CAPTION))) break;
                    if (InitCommonVars.g_WeighMode == "100")
                    {
                        Form_popup.ShowDialog("计数物料禁止手动切换秤台", POPUP_BUTTONS.OK);
                    }
                    else if (InitCommonVars.g_AutoScale == "2")
                    {
                        Form_popup.ShowDialog(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_AUTOSCALEUNABLE_CAPTION), POPUP_BUTTONS.OK);
                    }
                    else if (DoScaleSelectNextCmd(true))
                    {
                        // When the new scale shows a different unit, the target and both
                        // tolerances are rescaled by 1000: 2.5 kg becomes 2500 g, and 0.05 kg
                        // becomes 50 g. For a unit other than g or kg, ScaleUnit changes but the
                        // values are kept.
                        if (ScaleUnit != GetScaleDisplayUint())
                        {
                            ScaleUnit = GetScaleDisplayUint();
                            if (ScaleUnit == "g")
                            {
                                InitCommonVars.g_MaterialWeight = (DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialWeight) * 1000).ToString().Trim();
                                InitCommonVars.g_MaterialErrorPos = (DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialErrorPos) * 1000).ToString().Trim();
                                InitCommonVars.g_MaterialErrorNeg = (DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialErrorNeg) * 1000).ToString().Trim();
                            }
                            else if (ScaleUnit == "kg")
                            {
                                InitCommonVars.g_MaterialWeight = (DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialWeight) / 1000).ToString().Trim();
                                InitCommonVars.g_MaterialErrorPos = (DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialErrorPos) / 1000).ToString().Trim();
                                InitCommonVars.g_MaterialErrorNeg = (DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialErrorNeg) / 1000).ToString().Trim();
                            }
                        }
                        ShowCurrentWeight();
                    }
                    break;
                // F7 zeroes the active scale unless a batch change is running or the material is
                // already matched.
                case Keys.F7:
                    warnings1 = new List<FORMULA_WARNING>();
                    warnings1.Add(FORMULA_WARNING.IN_CHANGE_BATCH);
                    warnings1.Add(FORMULA_WARNING.MATERIAL_MATCH_OK);
                    if (AssertWarning(warnings1, LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_ZEROUNABLE_CAPTION))) break;
                    DoScaleZeroCmd(GetActiveScaleNo(), true);
                    break;
                // F8 and Cancel take a push-button tare. Any listed condition blocks it, including
                // an unmatched material, a target already reached, a tare already taken, or a
                // scale fault.
                case Keys.F8:
                case Keys.Cancel:
                    warnings1 = new List<FORMULA_WARNING>();
                    warnings1.Add(FORMULA_WARNING.IN_CHANGE_BATCH);
                    warnings1.Add(FORMULA_WARNING.IN_AUTO_FORMULA);
                    warnings1.Add(FORMULA_WARNING.MATERIAL_MATCH_FAIL);
                    warnings1.Add(FORMULA_WARNING.REACH_TARGET_OK);
                    warnings1.Add(FORMULA_WARNING.SCALE_TARE_OK);
                    warnings1.Add(FORMULA_WARNING.SCALE_CAPACITY_OVER);
                    warnings1.Add(FORMULA_WARNING.SCALE_ZERO_UNDER);
                    warnings1.Add(FORMULA_WARNING.SCALE_STATUS_INVALID);
                    if (AssertWarning(warnings1, LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_TAREUNABLE_CAPTION))) break;
                    if (DoScalePushButtonTare(GetActiveScaleNo(), true))
                    {
                        // 检查皮重
                        Int32 result = g_TaskProcess.CheckBucketTare(GetScaleDisplayTare(), InitCommonVars.g_MaterialWeight, ScaleUnit);
                        // CheckBucketTare returns 0 when the container is not recognised and 2
                        // when it is rejected. In both cases the tare is cleared again, so the
                        // operator has to tare with a valid container. Any other result continues.
                        if (result == 0)
                        {
                            Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_CONTAINER_NONE, POPUP_BUTTONS.OK);
                            DoScaleClearTare(GetActiveScaleNo(), false);
                            break;
                        }
                        else if (result == 2)
                        {
                            Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_CONTAINER_INVALID, POPUP_BUTTONS.OK);
                            DoScaleClearTare(GetActiveScaleNo(), false);
                            break;
                        }
                        // In repeat modes "0" and "1", a failed capacity check needs confirmation.
                        // Declining resets the match flags but keeps the tare.
                        if ((InitCommonVars.g_SingleRepeatWeight == "0" || InitCommonVars.g_SingleRepeatWeight == "1") && !CheckScaleCapacity())
                        {
                            if (Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_WEIGHTSCALE_CAPTION, POPUP_BUTTONS.OKCancel) != DialogResult.Yes)
                            {
                                InitCommonVars.g_MaterialMatchFlag = InitCommonVars.g_MaterialBatchMatchFlag = false;
                                break;
                            }
                        }
                        // The accepted tare is saved with the task line and the scale number.
                        InitCommonVars.SaveCurrentTaskPara(InitCommonVars.g_TaskId, g_TaskProcess.PeiliaoInfoArray_raw, g_TaskProcess.PeiliaoInfoArray_col, GetActiveScaleNo(), float.Parse(GetScaleDisplayTare()));
                        // With label mode "4" or container control active, the tare of a container
                        // that is still new is kept as g_ContainerTare.
                        if ((InitCommonVars.g_PrintLabel == "4" || InitCommonVars.g_ContainerControl != "0") && g_TaskProcess.IsNewContainer(InitCommonVars.g_ContainerNum)) InitCommonVars.g_ContainerTare = GetScaleDisplayTare();
						Label5.Text = LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL5_ADD);
                    }
                    break;
                // F9, F21 and Print record the current weighing and print its label. The key is
                // ignored while the progress bar Label21 has zero width.
                case Keys.F9:
                case Keys.F21:
                case Keys.Print:
                    if (Label21.Width == 0) break;
                    warnings1 = new List<FORMULA_WARNING>();
                    warnings1.Add(FORMULA_WARNING.IN_AUTO_FORMULA);
                    warnings1.Add(FORMULA_WARNING.MATERIAL_MATCH_FAIL);
                    warnings1.Add(FORMULA_WARNING.SCALE_TARE_FAIL);
                    warnings1.Add(FORMULA_WARNING.SCALE_IS_MOTION);
                    warnings1.Add(FORMULA_WARNING.SCALE_CAPACITY_OVER);
                    warnings1.Add(FORMULA_WARNING.SCALE_ZERO_UNDER);
                    warnings1.Add(FORMULA_WARNING.SCALE_STATUS_INVALID);
                    // warnings is the same list as warnings1, so the conditions added below extend
                    // the same check.
                    warnings = warnings1;
                    // When overload is allowed (g_OverloadType not "0"), a matched, stable,
                    // net-mode weight shown in the overweight colour GetProgressBarColor(2) shows
                    // a lock message. The authorisation dialog then repeats until it returns Yes,
                    // and OverloadFlag records that this weighing was unlocked.
                    if (InitCommonVars.g_OverloadType != "0")
                    {
                        if (InitCommonVars.g_MaterialMatch != "0" && InitCommonVars.g_MaterialMatchFlag && IsScaleNetMode() && !IsScaleMotion() && Label21.BackColor == InitCommonVars.GetProgressBarColor(2))
                        {
                            if (OverloadFlag == false)
                            {
                                OverloadFlag = true;
                                Form_popup.ShowDialog(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_OVERLOCK_CAPTION), POPUP_BUTTONS.OK);
                                DialogResult result = DialogResult.No;
                                while (result != DialogResult.Yes)
                                {
                                    Form_tmp = new Form_select();
                                    result = Form_tmp.ShowDialog();
                                }
                            }
                        }
                    }
                    // Except in mode "6", an under-target weight always blocks printing. An
                    // over-target weight blocks it unless an overload was unlocked or overload is
                    // allowed. Mode "6" instead sets the bar to the in-range colour
                    // GetProgressBarColor(1), which the checks below treat as target reached.
                    if (InitCommonVars.g_WeighMode != "6")
                    {
                        warnings.Add(FORMULA_WARNING.REACH_TARGET_UNDER);
                        if (InitCommonVars.g_OverloadType == "0" || OverloadFlag==false) warnings.Add(FORMULA_WARNING.REACH_TARGET_OVER);
                    }
                    else
                    {
                        Label21.BackColor = InitCommonVars.GetProgressBarColor(1);
                    }
                    if (AssertWarning(warnings, LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTUNABLE_CAPTION))) break;
                    // vals[1] holds the displayed net and vals[2] the displayed tare.
                    vals = GetScaleDisplayGNTUTSinfo();
                    // In add-tare modes "2" and "3", the first character of the net (its minus
                    // sign) is dropped and the tare is recorded as 0.1.
                    if (InitCommonVars.g_SingleRepeatWeight == "2" || InitCommonVars.g_SingleRepeatWeight == "3")	// 加皮模式
                    {
                        InitCommonVars.g_InfactTare = "0.1";
                        InitCommonVars.g_InfactNet = vals[1].Substring(1);
                    }
                    else
                    {
                        InitCommonVars.g_InfactTare = vals[2];
                        InitCommonVars.g_InfactNet = vals[1];
                    }
                    // A net of zero or less cannot be printed, except for counting materials in
                    // mode "100", whose amount is total_count.
                    if (double.Parse(InitCommonVars.g_InfactNet) <= 0 && InitCommonVars.g_WeighMode != "100")
                    {
                        Form_popup.ShowDialog(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_UNPRINT_CAPTION), POPUP_BUTTONS.OK);
                        break;
                    }
					// curwt is the counted quantity in mode "100" and the scale net otherwise.
					if (InitCommonVars.g_WeighMode == "100")
					{
						curwt = total_count;
					}
					else
					{
						curwt = decimal.Parse(GetScaleDisplayNet());
					}
                    // 换包后第一包的重量小于等于上一包的秤台重量，提示不能称量
                    if (MaterialStateList != null && (MaterialStateList.Count > 1))
                    {
                        // The second-to-last state entry holds the reading taken before the last
                        // package change. A current value at or below it, such as 11.5 after 12.0,
                        // is refused.
                        if (curwt <= decimal.Parse(MaterialStateList[MaterialStateList.Count - 2].factWeight))
                        {
                            Form_popup.ShowDialog("此包称量重量小于等于换包前秤台重量,不能打印", POPUP_BUTTONS.OK);
                            break;
                        }
                    }
                    // With net-weight matching on, a recorded tare of zero or less blocks printing
                    // for weighed materials. The popup is shown and the case ends without a
                    // record.
                    if (InitCommonVars.g_NetWeightMatch != "0" && double.Parse(InitCommonVars.g_InfactTare) <= 0 && InitCommonVars.g_WeighMode != "100")
                    {
                        Form_popup.ShowDialog(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_UNPRINT_CAPTION), POPUP_BUTTONS.OK);
                    }
                    else
                    {
                        // When the bar shows the in-range colour, outside mode "6", the net must
                        // lie between the target minus ErrorNeg (held in infactNet) and the target
                        // plus ErrorPos (held in infactTare). For a target of 10, ErrorNeg 0.1 and
                        // ErrorPos 0.2 the range is 9.9 to 10.2, so 10.3 is refused. Counting
                        // materials skip the range test.
                        if (Label21.BackColor == InitCommonVars.GetProgressBarColor(1) && InitCommonVars.g_WeighMode != "6")
                        {
                            decimal infactNet;
                            decimal infactTare;

                            infactNet = DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialWeight) - DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialErrorNeg);
                            infactTare = DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialWeight) + DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialErrorPos);
                            if (InitCommonVars.g_WeighMode != "100" && (DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_InfactNet) < infactNet || DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_InfactNet) > infactTare))	// 称量料批重量不在目标重量
                            {
                                Form_popup.ShowDialog(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_UNPRINT_TIP), POPUP_BUTTONS.OK);
                                break;
                            }

                            // Each state entry whose serial equals InBarcode, the last scanned
                            // barcode, receives the current reading or count as factWeight. The
                            // package checks below and later keys read these values.
                            if (MaterialStateList != null && MaterialStateList.Count > 0)
                            {
                                foreach (DataAccess.MaterialInventoryState msr in MaterialStateList)
                                {
                                    if (msr.Material_Serial == InBarcode)
                                        msr.factWeight = InitCommonVars.g_WeighMode == "100" ? total_count.ToString() : GetScaleDisplayNet();
                                }
                            }
                            if (g_TaskProcess.CurrentTaskData.mlevel != "0")	// 库存物料一次性取用物料
                            {
                                // lastweight is the amount taken from the latest package. It is
                                // the difference of the last two factWeight readings, else the
                                // single reading, else the recorded net. For readings 5.0 and 30.0
                                // it is 25.0; with a package net (gross minus tare) of 20, that
                                // exceeds one package.
                                decimal lastweight;
                                Int32 len = (MaterialStateList == null || MaterialStateList.Count <= 0) ? 0 : MaterialStateList.Count();
                                if (len > 1)
                                {
                                    lastweight = DataAccess.weight_info_m.ChangeDataToD(MaterialStateList[len - 1].factWeight) - DataAccess.weight_info_m.ChangeDataToD(MaterialStateList[len - 2].factWeight);
                                }
                                else
                                {
                                    lastweight = DataAccess.weight_info_m.ChangeDataToD(len > 0 ? MaterialStateList[0].factWeight : InitCommonVars.g_InfactNet);
                                }
                                decimal netpackage = InitCommonVars.g_PackageGross - InitCommonVars.g_PackageTare;

                                // For counting materials with task unit "0", the amount is divided
                                // by 1000 before the package comparison. All other cases keep it.
                                lastweight = InitCommonVars.g_WeighMode == "100" ? g_TaskProcess.CurrentTaskData.unit == "0" ? (lastweight / 1000) : lastweight : lastweight;

                                // Outside mix formulas, taking more than one package's net needs
                                // an administrator unlock.
                                if (lastweight > netpackage && FormulaType != InitGlobalVars.FORMULA.MIX)
                                {
                                    // The unlock dialog is shown once. Yes writes a log entry and
                                    // leaves the loop; any other result returns from the handler
                                    // without recording the weight.
                                    Form_popup.ShowDialog("该物料中途未换包,需管理员解锁", POPUP_BUTTONS.OK);
                                    while (true)
                                    {
                                        Form_tmp = new Form_select();
                                        if (Form_tmp.ShowDialog() == DialogResult.Yes)
                                        {
                                            DataAccess.log_info.Insert(new DataAccess.LogInfo(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_UNCHANGEBATCH_CAPTION),
                                                String.Format(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_UNCHANGEBATCHWEIGH_CAPTION) + "{0}" + LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_BUTTON1_TEXT), InitCommonVars.g_Select_Grade_User), InitCommonVars.g_Select_User, InitCommonVars.g_Select_Check_User),
                                                true, InitCommonVars.g_OnOffLine == "Online" && InitCommonVars.g_OnOffLineFlag);
                                            break;
                                        }
                                        else
                                        {
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                        // In a package break the error is the net minus the unfinished weight. The
                        // last piece completes the material and clears the break state. An earlier
                        // piece is written as partial, and the tolerances then absorb its
                        // deviation before the next piece's target is loaded.
                        if (InitCommonVars.g_BreakPackageCount > 0)
                        {
                            InitCommonVars.g_InfactError = (DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_InfactNet) - g_TaskProcess.GetUnfinishMaterialWeight(ScaleUnit)).ToString();
                            if (InitCommonVars.g_BreakPackageCount == InitCommonVars.g_BreakWeight.GetLength(0))
                            {
                                if (WeightComplete(true, false, false, false))
                                {
                                    InitCommonVars.g_BreakPackageCount = 0;
                                    InitCommonVars.g_BreakWeight = null;
                                }
                            }
                            else
                            {
                                if (WeightComplete(false, false, false, false))
                                {
                                    InitCommonVars.g_BreakPackageCount++;
                                    // ErrorPos becomes ErrorPos plus target minus net, and
                                    // ErrorNeg becomes ErrorNeg minus target plus net. A target of
                                    // 10, a net of 9.8 and tolerances of 0.2 give ErrorPos 0.4 and
                                    // ErrorNeg 0.0.
                                    InitCommonVars.g_MaterialErrorPos = (DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialErrorPos) + DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialWeight) - DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_InfactNet)).ToString();
                                    InitCommonVars.g_MaterialErrorNeg = (DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialErrorNeg) - DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialWeight) + DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_InfactNet)).ToString();
                                    InitCommonVars.g_MaterialWeight = InitCommonVars.g_BreakWeight[InitCommonVars.g_BreakPackageCount - 1].ToString();
                                    ShowCurrentWeight();
                                    ResetMaterialMatch(true);
                                }
                            }
                            
                        }
                        else if (InitCommonVars.g_ChangeBatchFlag)
                        {
                            // 按扫描结束批次处理时,实际称量重量减去已完成的重量
                            if (InitCommonVars.g_ChangeBatch == "1") InitCommonVars.g_InfactNet = (DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_InfactNet) - g_TaskProcess.GetFinishMaterialWeight(ScaleUnit)).ToString();
                            // With ChangeBatch "1", a scale reading of 15 and 10 already finished
                            // leave a net of 5; with 6 unfinished, the error is -1. The
                            // batch-change flag is cleared once the record succeeds.
                            InitCommonVars.g_InfactError = (DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_InfactNet) - g_TaskProcess.GetUnfinishMaterialWeight(ScaleUnit)).ToString();
                            if (WeightComplete(true, false, false, false)) InitCommonVars.g_ChangeBatchFlag = false;
                        }
                        else
                        {
                            // The previous weigh mode decides the net. After mode 3 the net is
                            // kept. After modes 4 or 5, with some weight finished and ChangeBatch
                            // "1", the finished weight is subtracted first. Every path then sets
                            // the error to the net minus the unfinished weight.
                            decimal finishWeight = g_TaskProcess.GetFinishMaterialWeight(ScaleUnit);
                            if (finishWeight > 0 && InitCommonVars.g_LastWeighMode == 3)
                            { InitCommonVars.g_InfactError = (DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_InfactNet) - g_TaskProcess.GetUnfinishMaterialWeight(ScaleUnit)).ToString(); }
                            else if (finishWeight > 0 && (InitCommonVars.g_LastWeighMode == 4 || InitCommonVars.g_LastWeighMode == 5))
                            {
                                if (InitCommonVars.g_ChangeBatch == "1") InitCommonVars.g_InfactNet = (DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_InfactNet) - finishWeight).ToString();
                                InitCommonVars.g_InfactError = (DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_InfactNet) - g_TaskProcess.GetUnfinishMaterialWeight(ScaleUnit)).ToString();
                            }
                            else
                            {
                                InitCommonVars.g_InfactError = (DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_InfactNet) - g_TaskProcess.GetUnfinishMaterialWeight(ScaleUnit)).ToString();
                            }
                            // If this weighing was unlocked as overweight and the bar still shows
                            // the overweight colour, the flag is cleared and the overload policy
                            // applies. Type "1" asks for confirmation and, when the FormulaOver
                            // signer setting is "1", also an authorised user and a log entry.
                            // Declining either one ends the case without a record.
                            if (OverloadFlag && Label21.BackColor == InitCommonVars.GetProgressBarColor(2))
                            {
                                OverloadFlag = false;
                                if (InitCommonVars.g_OverloadType == "1")
                                {
                                    if (Form_popup.ShowDialog(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_WEIGHTOVER_CAPTION), POPUP_BUTTONS.OKCancel) != DialogResult.Yes) break;
                                    if (InitGlobalVars.SignerConfig.Get("FormulaOver") == "1")
                                    {
                                        Form_tmp = new Form_select();
                                        if (Form_tmp.ShowDialog() != DialogResult.Yes) break;
                                        DataAccess.log_info.Insert(new DataAccess.LogInfo(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_OVERWEIGHTF_CAPTION),
                                            String.Format(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_OVERWEIGHTF_CAPTION) + "{0}" + LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_OVERWEIGHTW_CAPTION)+",{1}" + LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_BUTTON1_TEXT), g_TaskProcess.CurrentTaskData.material_code, InitCommonVars.g_Select_Grade_User), InitCommonVars.g_Select_User, InitCommonVars.g_Select_Check_User),
                                            true, InitCommonVars.g_OnOffLine == "Online" && InitCommonVars.g_OnOffLineFlag);
                                    }
                                }
                                else if (InitCommonVars.g_OverloadType == "2")
                                {
                                    // Type "2" offers three answers. Cancel ends the case. Both
                                    // other answers may need authorisation, and Yes also re-rates
                                    // the task to the weighed amount.
                                    DialogResult dr = Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_RERATETASK_CAPTION, InitGlobalVars.LANG_ID.FORM_POPUP_RERATETASK_YES, InitGlobalVars.LANG_ID.FORM_POPUP_RERATETASK_NO);
                                    if (dr == DialogResult.Cancel) break;
                                    else
                                    {
                                        if (InitGlobalVars.SignerConfig.Get("FormulaOver") == "1")
                                        {
                                            Form_tmp = new Form_select();
                                            if (Form_tmp.ShowDialog() != DialogResult.Yes) break;
                                            DataAccess.log_info.Insert(new DataAccess.LogInfo(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_OVERWEIGHTF_CAPTION),
                                                String.Format(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_OVERWEIGHTF_CAPTION) + "{0}" + LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_OVERWEIGHTW_CAPTION) + ",{1}" + LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_BUTTON1_TEXT), g_TaskProcess.CurrentTaskData.material_code, InitCommonVars.g_Select_Grade_User), InitCommonVars.g_Select_User, InitCommonVars.g_Select_Check_User),
                                                true, InitCommonVars.g_OnOffLine == "Online" && InitCommonVars.g_OnOffLineFlag);
                                        }
                                        if (dr == DialogResult.Yes)
                                        {
                                            // The rate is derived from the actual net. Online, the
                                            // re-rated task lines are downloaded, and a null or
                                            // empty result ends the case. Offline, the lines are
                                            // re-rated locally. The batch then restarts, and the
                                            // saved process record stores the new rate.
                                            float rate = g_TaskProcess.GetRate(double.Parse(InitCommonVars.g_InfactNet), ScaleUnit);
                                            if (InitCommonVars.g_OnOffLine == "Online")
                                            {
                                                ArrayList aryTaskInfo = DataAccess.task_info.DownloadByTask(InitCommonVars.g_TaskId, g_TaskProcess.PeiliaoInfoArray_col, rate);
                                                if (aryTaskInfo == null || aryTaskInfo.Count == 0)
                                                {
                                                    Form_popup.ShowDialog(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_DOWNLOADLINEARTASK_FAIL), POPUP_BUTTONS.OK);
                                                    break;
                                                }
                                                g_TaskProcess.RateTaskInfoArray = aryTaskInfo;
                                            }
                                            else
                                            {
                                                g_TaskProcess.RerateTaskInfo(rate);
                                            }
                                            g_TaskProcess.ResetBatch();
                                            DataAccess.process_info.Update(InitCommonVars.g_ProcessId, rate, g_TaskProcess.PeiliaoInfoArray_raw);
                                        }
                                    }
                                }
                                // After an accepted overweight, the bar shows the in-range colour
                                // again.
                                Label21.BackColor = InitCommonVars.GetProgressBarColor(1);
                            }
                            // OverloadFlag is reset only when the record succeeds, so a failed
                            // record keeps the unlock for the next attempt.
                            if (WeightComplete(true, false, false, false)) OverloadFlag = false;
                        }
                        // The stock weight display is reset to 0 once the recording branches have
                        // run.
                        label16.Text = "库存重量:0";
                    }
                    break;
                case Keys.F13:
                    // F13 shows the progress of all material lines of the task.
                    Form_tmp = new Form_progress(g_TaskProcess.PeiliaoInfoArray);
                    Form_tmp.ShowDialog();
                    break;
                // F14 starts a package change for a stock material.
                case Keys.F14:
                    #region F14

                    // Each refusal below shows its reason and leaves the package-change state
                    // unchanged. A change needs change-batch mode "3" or "4", a stock material and
                    // a barcode match. The weight must still be under target, showing neither the
                    // in-range nor the overweight colour.
                    if (InitCommonVars.g_ChangeBatch != "3" && InitCommonVars.g_ChangeBatch != "4")
                    {
                        Form_popup.ShowDialog("当前模式无法进行换包", POPUP_BUTTONS.OK);
                        break;
                    }
                    if (g_TaskProcess.CurrentTaskData.mlevel == "0")	// 非库存物料无须换包
                    {
                        Form_popup.ShowDialog("非库存物料无法换包", POPUP_BUTTONS.OK);
                        break;
                    }
                    if (InitCommonVars.g_MaterialMatchFlag == false)
                    {
                        Form_popup.ShowDialog("请先复核物料", POPUP_BUTTONS.OK);
                        break;
                    }
                    if (Label21.BackColor == InitCommonVars.GetProgressBarColor(1))
                    {
                        Form_popup.ShowDialog("已达到目标重量范围,不能换包", POPUP_BUTTONS.OK);
                        break;
                    }
                    if (Label21.BackColor == InitCommonVars.GetProgressBarColor(2))
                    {
                        Form_popup.ShowDialog("超重,不能换包", POPUP_BUTTONS.OK);
                        break;
                    }

					// The reading, or the count in mode "100", must be positive and above the
					// reading stored before the previous package change.
					if (InitCommonVars.g_WeighMode == "100")
					{
						factwt = total_count;
					}
					else 
					{
						factwt = decimal.Parse(this.GetScaleDisplayNet());
					}
                    if (factwt <= 0)
                    {
                        Form_popup.ShowDialog("称量重量小于等于0,不能换包", POPUP_BUTTONS.OK);
                        break;
                    }
                    // 换包后第一包的重量小于等于上一包的秤台重量，提示不能称量
                    if (MaterialStateList != null && (MaterialStateList.Count > 1))
                    {
                        if (factwt <= decimal.Parse(MaterialStateList[MaterialStateList.Count - 2].factWeight))
                        {
                            Form_popup.ShowDialog("此包称量重量小于等于换包前秤台重量,不能换包", POPUP_BUTTONS.OK);
                            break;
                        }
                    }
                    
                    // The match and the barcode field are cleared, so the next package has to be
                    // scanned. Label5 tells the operator how the current weigh mode continues.
                    InitCommonVars.g_MaterialMatchFlag = false;
                    TextBox1.Clear();
                    if (InitCommonVars.g_WeighMode == "1")
                        Label5.Text = string.Format("该物料整取一包免称量({0}/{1}),请先复核物料", g_TaskProcess.CountFinished(), g_TaskProcess.CountTotal());
                    else if (InitCommonVars.g_WeighMode == "2")
                        Label5.Text = LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL5_DIGIT);
                    else if (InitCommonVars.g_WeighMode == "4")
                        Label5.Text = "该物料整包去重,请复核整包物料";
                    else if (InitCommonVars.g_WeighMode == "5")
                    {
                        Label5.Text = "该物料不定量,按F4输入称量重量";
                        // Mode "5" also sends an F4 key press, the key of the F4 case, so the
                        // target input follows.
                        InitCommonVars.SendVirtualKey_Down(Constants.VK_F4);
                        InitCommonVars.SendVirtualKey_Up(Constants.VK_F4);
                    }
                    else if (InitCommonVars.g_WeighMode == "6")
                        Label5.Text = "该物料复核物料后,直接称重";
                    else if (InitCommonVars.g_WeighMode == "7")
                        Label5.Text = "该物料扫描去重,请复核物料";
                    else if (InitCommonVars.g_WeighMode == "100")
                        Label5.Text = "该物料计数,直接扫描";
                    else
                        Label5.Text = LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL5_NORMAL);
                    // The current reading is stored on the entry of the scanned barcode. This loop
                    // uses MaterialStateList without a null test, so the list is expected to exist
                    // at this point.
                    foreach (DataAccess.MaterialInventoryState msr in MaterialStateList)
                    {
                        if (msr.Material_Serial == InBarcode)
                            msr.factWeight = InitCommonVars.g_WeighMode == "100" ? total_count.ToString() : GetScaleDisplayNet();
                    }
                    // With no state entries, mode "0" ends here without setting the package-change
                    // flag. Modes "1" and "2" also clear the match flags.
                    cnt = MaterialStateList.Count();
                    if (InitCommonVars.g_SingleRepeatWeight == "0" && cnt == 0)		// 循环分批
                    {
                        break;
                    }
                    if ((InitCommonVars.g_SingleRepeatWeight == "1" || InitCommonVars.g_SingleRepeatWeight == "2") && cnt == 0)		// 累加称量
                    {
                        InitCommonVars.g_MaterialMatchFlag = InitCommonVars.g_MaterialBatchMatchFlag = false;
                        break;
                    }
                    
                    // The same one-package check as on printing applies. The amount taken since
                    // the previous reading may not exceed package gross minus tare without an
                    // administrator unlock, and declining returns from the handler.
                    if (cnt > 1)
                    {
                        lastwt = DataAccess.weight_info_m.ChangeDataToD(MaterialStateList[cnt - 1].factWeight) - DataAccess.weight_info_m.ChangeDataToD(MaterialStateList[cnt - 2].factWeight);
                    }
                    else
                    {
                        lastwt = DataAccess.weight_info_m.ChangeDataToD(cnt > 0 ? MaterialStateList[0].factWeight : InitCommonVars.g_InfactNet);
                    }
                    packagewt = InitCommonVars.g_PackageGross - InitCommonVars.g_PackageTare;

                    lastwt = InitCommonVars.g_WeighMode == "100" ? g_TaskProcess.CurrentTaskData.unit == "0" ? (lastwt / 1000) : lastwt : lastwt;

                    if (lastwt > packagewt)
                    {
                        Form_popup.ShowDialog("该物料中途未换包,需管理员解锁", POPUP_BUTTONS.OK);
                        while (true)
                        {
                            Form_tmp = new Form_select();
                            if (Form_tmp.ShowDialog() == DialogResult.Yes)
                            {
                                DataAccess.log_info.Insert(new DataAccess.LogInfo(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_UNCHANGEBATCH_CAPTION),
                                    String.Format(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_UNCHANGEBATCHWEIGH_CAPTION) + "{0}" + LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_BUTTON1_TEXT), InitCommonVars.g_Select_Grade_User), InitCommonVars.g_Select_User, InitCommonVars.g_Select_Check_User),
                                    true, InitCommonVars.g_OnOffLine == "Online" && InitCommonVars.g_OnOffLineFlag);
                                break;
                            }
                            else
                            {
                                return;
                            }
                        }
                    }
                    // change_package_flag blocks exit and barcode material switching, and it skips
                    // the automatic tare after the next scan until an F15 container change clears
                    // it.
                    change_package_flag = true;
                    #endregion
                    break;
                case Keys.F15:	// 换容器
                    // A container change has three variants, chosen by configuration: container
                    // number checking (g_check_container "1"), label mode "4", and otherwise a
                    // variant based on ChangeBatch.
                    if (InitCommonVars.g_check_container == "1")
                    {
                        // The material must be matched and not overweight.
                        if (InitCommonVars.g_MaterialMatchFlag == false)
                        {
                            Form_popup.ShowDialog("请先复核物料", POPUP_BUTTONS.OK);
                            break;
                        }
                        if (Label21.BackColor == InitCommonVars.GetProgressBarColor(2))
                        {
                            Form_popup.ShowDialog("物料超重,不能更换容器", POPUP_BUTTONS.OK);
                            break;
                        }
						// The reading or count must be positive and above the reading stored
						// before the last package change, as for F14.
						if (InitCommonVars.g_WeighMode == "100")
						{
							factwt = total_count;
						}
						else 
						{
							factwt = decimal.Parse(this.GetScaleDisplayNet());
						}
                        if (factwt <= 0)
                        {
                            Form_popup.ShowDialog("称量重量小于等于0,不能换容器", POPUP_BUTTONS.OK);
                            break;
                        }
                        // 换包后第一包的重量小于等于上一包的秤台重量，提示不能称量
                        if (MaterialStateList != null && (MaterialStateList.Count > 1))
                        {
                            if (factwt <= decimal.Parse(MaterialStateList[MaterialStateList.Count - 2].factWeight))
                            {
                                Form_popup.ShowDialog("此包称量重量小于等于换包前秤台重量,不能换容器", POPUP_BUTTONS.OK);
                                break;
                            }
                        }
                        // The current reading (or count) and tare become the record, and the
                        // package change started by F14 ends here.
                        InitCommonVars.g_InfactNet = InitCommonVars.g_WeighMode == "100" ? total_count.ToString() : GetScaleDisplayNet();
                        InitCommonVars.g_InfactTare = GetScaleDisplayTare();

                        change_package_flag = false;
                        if (MaterialStateList != null && MaterialStateList.Count > 0)
                        {
                            foreach (DataAccess.MaterialInventoryState msr in MaterialStateList)
                            {
                                if (msr.Material_Serial == InBarcode)
                                    msr.factWeight = InitCommonVars.g_WeighMode == "100" ? total_count.ToString() : GetScaleDisplayNet();
                            }
                        }
                        // Stock materials go through the same one-package check and administrator
                        // unlock as the print case.
                        if (g_TaskProcess.CurrentTaskData.mlevel != "0")	// 库存物料一次性取用物料
                        {
                            decimal lastweight;
                            Int32 len = (MaterialStateList == null || MaterialStateList.Count <= 0) ? 0 : MaterialStateList.Count();
                            if (len > 1)
                            {
                                lastweight = DataAccess.weight_info_m.ChangeDataToD(MaterialStateList[len - 1].factWeight) - DataAccess.weight_info_m.ChangeDataToD(MaterialStateList[len - 2].factWeight);
                            }
                            else
                            {
                                lastweight = DataAccess.weight_info_m.ChangeDataToD(len > 0 ? MaterialStateList[0].factWeight : InitCommonVars.g_InfactNet);
                            }
                            decimal netpackage = InitCommonVars.g_PackageGross - InitCommonVars.g_PackageTare;

                            lastweight = InitCommonVars.g_WeighMode == "100" ? g_TaskProcess.CurrentTaskData.unit == "0" ? (lastweight / 1000) : lastweight : lastweight;

                            if (lastweight > netpackage)
                            {
                                Form_popup.ShowDialog("该物料中途未换包,需管理员解锁", POPUP_BUTTONS.OK);
                                while (true)
                                {
                                    Form_tmp = new Form_select();
                                    if (Form_tmp.ShowDialog() == DialogResult.Yes)
                                    {
                                        DataAccess.log_info.Insert(new DataAccess.LogInfo(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_UNCHANGEBATCH_CAPTION),
                                            String.Format(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_UNCHANGEBATCHWEIGH_CAPTION) + "{0}" + LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_BUTTON1_TEXT), InitCommonVars.g_Select_Grade_User), InitCommonVars.g_Select_User, InitCommonVars.g_Select_Check_User),
                                            true, InitCommonVars.g_OnOffLine == "Online" && InitCommonVars.g_OnOffLineFlag);
                                        break;
                                    }
                                    else
                                    {
                                        return;
                                    }
                                }
                            }
                        }
                        // The error is the net minus the unfinished weight. The record is final
                        // only when the bar shows the in-range colour; otherwise it is a partial
                        // record for this container.
                        InitCommonVars.g_InfactError = (DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_InfactNet) - g_TaskProcess.GetUnfinishMaterialWeight(ScaleUnit)).ToString();
                        bool complete = Label21.BackColor == InitCommonVars.GetProgressBarColor(1) ? true : false;
                        if (WeightComplete(complete, false, true, true))
                        {
                            // After a successful record the match resets and the unfinished weight
                            // becomes the new target for the next container.
                            ResetMaterialMatch(true);

                            InitCommonVars.g_MaterialWeight = g_TaskProcess.GetUnfinishMaterialWeight(ScaleUnit).ToString();
                            ShowCurrentWeight();
                            Label5.Text = LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL5_CHGTANK);

                            if (InitCommonVars.g_check_container == "1")
                            {
                                // A new container number must be entered. The dialog repeats until
                                // it receives a non-empty number that is not yet in ls_con, and
                                // that number becomes cur_container.
                                while (true)
                                {
                                    if (Form_input.ShowDialog("请输入容器号", true, POPUP_BUTTONS.NO) == DialogResult.Yes && !String.IsNullOrEmpty(Form_input.ReturnString))
                                    {
                                        if (ls_con.Exists(m => m == Form_input.ReturnString))
                                        {
                                            Form_popup.Show("该容器已使用", 1);
                                        }
                                        else
                                        {
                                            cur_container = Form_input.ReturnString;
                                            ls_con.Add(cur_container);
                                            break;
                                        }
                                    }
                                }
                                
                                ShowCurrentContainer();
                            }

                        }
                    }
                    else if (InitCommonVars.g_PrintLabel == "4")
                    {
                        // In label mode "4" without a completed match (where matching is
                        // configured), the container is changed after confirmation without
                        // recording a weight.
                        if ((!InitCommonVars.g_MaterialMatchFlag && InitCommonVars.g_MaterialMatch != "0") ||
                            (!InitCommonVars.g_MaterialBatchMatchFlag && InitCommonVars.g_MaterialBatchMatch != "0"))
                        {
                            if (Form_popup.ShowDialog(LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_CHANGECONTAINER_CONFIRM), POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                            {
                                if (InitCommonVars.g_check_container == "1")
                                {
                                    while (true)
                                    {
                                        if (Form_input.ShowDialog("请输入容器号", true, POPUP_BUTTONS.NO) == DialogResult.Yes && !String.IsNullOrEmpty(Form_input.ReturnString))
                                        {
                                            if (ls_con.Exists(m => m == Form_input.ReturnString))
                                            {
                                                Form_popup.Show("该容器已使用", 1);
                                            }
                                            else
                                            {
                                                cur_container = Form_input.ReturnString;
                                                ls_con.Add(cur_container);
                                                break;
                                            }
                                        }
                                    }
                                }

                                // The current container number is cleared. Without container
                                // control, the collected weight records are printed unless
                                // container numbers are checked, and the next container number is
                                // generated.
                                InitCommonVars.g_ContainerNum = "";
                                if (InitCommonVars.g_ContainerControl == "0")
                                {
                                    if (InitCommonVars.g_check_container != "1") InitGlobalVars.PrintProcess.printProcess.AddPrintData(InitCommonVars.g_WeightInfoArray, false, -1);
                                    InitCommonVars.g_ContainerNum = g_TaskProcess.GetNextContainer(false);
                                }
                                // When expand output "D4" is configured, output 4 is switched on
                                // for g_ExpandOutputSec seconds. Thread.Sleep blocks the form's
                                // thread for that time.
                                if (InitCommonVars.g_ExpandOutput.IndexOf("D4") >= 0)
                                {
                                    SetExpandOutput(4, true);
                                    System.Threading.Thread.Sleep((int)(double.Parse(InitCommonVars.g_ExpandOutputSec) * 1000));
                                    SetExpandOutput(4, false);
                                }
                                ShowCurrentContainer();
                            }
                        }
                        else
                        {
                            // For a matched material the scale must be stable, tared, within zero
                            // and capacity, and not over target before the container can change.
                            warnings1 = new List<FORMULA_WARNING>();
                            warnings1.Add(FORMULA_WARNING.IN_AUTO_FORMULA);
                            warnings1.Add(FORMULA_WARNING.MATERIAL_MATCH_FAIL);
                            warnings1.Add(FORMULA_WARNING.SCALE_TARE_FAIL);
                            warnings1.Add(FORMULA_WARNING.SCALE_ZERO_UNDER);
                            warnings1.Add(FORMULA_WARNING.SCALE_CAPACITY_OVER);
                            warnings1.Add(FORMULA_WARNING.SCALE_IS_MOTION);	// 秤必须空闲
                            warnings1.Add(FORMULA_WARNING.REACH_TARGET_OVER);

                            if (AssertWarning(warnings1, LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_CONTAINER_UNABLE))) break;

                            // Under target (GetProgressBarColor(0)) during a batch change, the
                            // container cannot change.
                            if (Label21.BackColor == InitCommonVars.GetProgressBarColor(0) && InitCommonVars.g_ChangeBatchFlag)
                            {
                                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_CONTAINER_CHANGEBATCH, POPUP_BUTTONS.OK);
                            }
                            else
                            {
                                if (Label21.BackColor == InitCommonVars.GetProgressBarColor(0))
                                {
                                    // Under target, the net must be positive; in add-tare modes
                                    // "2" and "3" its sign is flipped first, because the scale
                                    // shows a negative net there.
                                    decimal scalenet = DataAccess.weight_info_m.ChangeDataToD(GetScaleDisplayNet());
                                    if (InitCommonVars.g_SingleRepeatWeight == "2" || InitCommonVars.g_SingleRepeatWeight == "3") scalenet = -scalenet;
                                    if (scalenet <= 0)
                                    {
                                        Form_popup.ShowDialog(LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_CHANGECONTAINER_UNCHANGE), POPUP_BUTTONS.OK);
                                        break;
                                    }
                                }
                                if (Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_CONTAINER_CONFIRM, POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                                {
                                    if (InitCommonVars.g_check_container == "1")
                                    {
                                        while (true)
                                        {
                                            if (Form_input.ShowDialog("请输入容器号", true, POPUP_BUTTONS.NO) == DialogResult.Yes && !String.IsNullOrEmpty(Form_input.ReturnString))
                                            {
                                                if (ls_con.Exists(m => m == Form_input.ReturnString))
                                                {
                                                    Form_popup.Show("该容器已使用", 1);
                                                }
                                                else
                                                {
                                                    cur_container = Form_input.ReturnString;
                                                    ls_con.Add(cur_container);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    // Under target, the current content is written as a partial
                                    // record with ChangeContainerFlag set.
                                    if (Label21.BackColor == InitCommonVars.GetProgressBarColor(0))
                                    {
                                        if (InitCommonVars.g_SingleRepeatWeight == "2" || InitCommonVars.g_SingleRepeatWeight == "3")
                                        {
                                            InitCommonVars.g_InfactTare = "0";
                                            InitCommonVars.g_InfactNet = GetScaleDisplayNet().Substring(1);	// 去掉负号
                                        }
                                        else
                                        {
                                            InitCommonVars.g_InfactNet = GetScaleDisplayNet();
                                            InitCommonVars.g_InfactTare = GetScaleDisplayTare();
                                        }
                                        InitCommonVars.g_InfactError = (DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_InfactNet) - g_TaskProcess.GetUnfinishMaterialWeight(ScaleUnit)).ToString();
                                        ChangeContainerFlag = true;
                                        if (WeightComplete(false, false, false, true))
                                        {
                                            // The remaining amount becomes the new target: with 10
                                            // unfinished and a net of 4, the error is -6, so the
                                            // target becomes 6. The tare is then cleared, and in
                                            // mode "3" the match is reset as well.
                                            InitCommonVars.g_MaterialWeight = (-DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_InfactError)).ToString();
                                            ShowCurrentWeight();
                                            ShowCurrentContainer();
                                            DoScaleClearTare(GetActiveScaleNo(), false);
                                            if (InitCommonVars.g_SingleRepeatWeight == "3")
                                            {
                                                InitCommonVars.g_MaterialMatchFlag = InitCommonVars.g_MaterialBatchMatchFlag = false;
                                                Label5.Text = LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL5_NORMAL);
                                            }
                                            else
                                            {
                                                Label5.Text = LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL5_TARE);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // In range, ChangeContainerFlag is set and an F9 key down
                                        // and up is sent, the key of the print case, so the
                                        // container change ends with a normal record.
                                        ChangeContainerFlag = true;
                                        InitCommonVars.SendVirtualKey_Down(Constants.VK_F9);
                                        InitCommonVars.SendVirtualKey_Up(Constants.VK_F9);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // The ChangeBatch-based variant needs a match and a positive reading above
                        // the one stored before the last package change.
                        if (InitCommonVars.g_MaterialMatchFlag == false)
                        {
                            Form_popup.ShowDialog("请先复核物料", POPUP_BUTTONS.OK);
                            break;
                        }
						if (InitCommonVars.g_WeighMode == "100")
						{
							curwt = total_count;
						}
						else 
						{
							curwt = decimal.Parse(this.GetScaleDisplayNet());
						}
                        if (curwt <= 0)
                        {
                            Form_popup.ShowDialog("称量重量小于等于0,不能换容器", POPUP_BUTTONS.OK);
                            break;
                        }
                        // 换包后第一包的重量小于等于上一包的秤台重量，提示不能称量
                        if (MaterialStateList != null && (MaterialStateList.Count > 1))
                        {
                            if (curwt <= decimal.Parse(MaterialStateList[MaterialStateList.Count - 2].factWeight))
                            {
                                Form_popup.ShowDialog("此包称量重量小于等于换包前秤台重量,不能换容器", POPUP_BUTTONS.OK);
                                break;
                            }
                        }
                        // It acts only when ChangeBatch is not "0". The scale conditions are
                        // checked before the confirmation and again after it, because the reading
                        // can change while the dialog is open.
                        if (InitCommonVars.g_ChangeBatch != "0")
                        {
                            warnings1 = new List<FORMULA_WARNING>();
                            warnings1.Add(FORMULA_WARNING.MATERIAL_MATCH_FAIL);
                            warnings1.Add(FORMULA_WARNING.SCALE_TARE_FAIL);
                            warnings1.Add(FORMULA_WARNING.SCALE_ZERO_UNDER);
                            warnings1.Add(FORMULA_WARNING.SCALE_CAPACITY_OVER);
                            warnings1.Add(FORMULA_WARNING.SCALE_IS_MOTION);
                            warnings1.Add(FORMULA_WARNING.REACH_TARGET_OK);
                            warnings1.Add(FORMULA_WARNING.REACH_TARGET_OVER);
                            if (AssertWarning(warnings1, LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_CHGTANKUNABLE_CAPTION))) break;
                            if (Form_popup.ShowDialog(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_CONTAINER_CONFIRM), POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                            {
                                warnings1 = new List<FORMULA_WARNING>();
                                warnings1.Add(FORMULA_WARNING.SCALE_ZERO_UNDER);
                                warnings1.Add(FORMULA_WARNING.SCALE_CAPACITY_OVER);
                                warnings1.Add(FORMULA_WARNING.SCALE_IS_MOTION);
                                warnings1.Add(FORMULA_WARNING.REACH_TARGET_OK);
                                warnings1.Add(FORMULA_WARNING.REACH_TARGET_OVER);
                                if (AssertWarning(warnings1, LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_CHGTANKUNABLE_CAPTION))) break;
                                // In add-tare modes "2" and "3", the minus sign is dropped from
                                // the net for the finished-weight comparison.
                                if (InitCommonVars.g_SingleRepeatWeight == "2" || InitCommonVars.g_SingleRepeatWeight == "3")
                                {
                                    InitCommonVars.g_InfactNet = GetScaleDisplayNet().Substring(1);	// 去掉负号
                                    InitCommonVars.g_InfactTare = "0";
                                }
                                else
                                {
                                    InitCommonVars.g_InfactNet = GetScaleDisplayNet();
                                    InitCommonVars.g_InfactTare = GetScaleDisplayTare();
                                }
                                // With ChangeBatch "1", the reading must exceed the weight already
                                // finished in earlier batches; otherwise nothing is recorded.
                                if (InitCommonVars.g_ChangeBatch == "1" && g_TaskProcess.GetFinishMaterialWeight(ScaleUnit) >= DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_InfactNet))
                                {
                                    // 当前秤的实际称量小于等于批次完成重量,不能完成或换容器
                                    Form_popup.ShowDialog(LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_CHANGECONTAINER_UNCHANGE), POPUP_BUTTONS.OK);
                                    break;
                                }
                                // The package change ends. The net and tare are read again from
                                // the display (the count in mode "100") and replace the values
                                // used in the comparison above.
                                change_package_flag = false;
                                InitCommonVars.g_InfactNet = InitCommonVars.g_WeighMode == "100" ? total_count.ToString() : GetScaleDisplayNet();
                                InitCommonVars.g_InfactTare = GetScaleDisplayTare();
                                if (MaterialStateList != null && MaterialStateList.Count > 0)
                                {
                                    foreach (DataAccess.MaterialInventoryState msr in MaterialStateList)
                                    {
                                        if (msr.Material_Serial == InBarcode)
                                            msr.factWeight = InitCommonVars.g_WeighMode == "100" ? total_count.ToString() : GetScaleDisplayNet();
                                    }
                                }
                                // Stock materials go through the same one-package check and
                                // administrator unlock as the print case.
                                if (g_TaskProcess.CurrentTaskData.mlevel != "0")	// 库存物料一次性取用物料
                                {
                                    decimal lastweight;
                                    Int32 len = (MaterialStateList == null || MaterialStateList.Count <= 0) ? 0 : MaterialStateList.Count();
                                    if (len > 1)
                                    {
                                        lastweight = DataAccess.weight_info_m.ChangeDataToD(MaterialStateList[len - 1].factWeight) - DataAccess.weight_info_m.ChangeDataToD(MaterialStateList[len - 2].factWeight);
                                    }
                                    else
                                    {
                                        lastweight = DataAccess.weight_info_m.ChangeDataToD(len > 0 ? MaterialStateList[0].factWeight : InitCommonVars.g_InfactNet);
                                    }
                                    decimal netpackage = InitCommonVars.g_PackageGross - InitCommonVars.g_PackageTare;

                                    lastweight = InitCommonVars.g_WeighMode == "100" ? g_TaskProcess.CurrentTaskData.unit == "0" ? (lastweight / 1000) : lastweight : lastweight;

                                    if (lastweight > netpackage)
                                    {
                                        Form_popup.ShowDialog("该物料中途未换包,需管理员解锁", POPUP_BUTTONS.OK);
                                        while (true)
                                        {
                                            Form_tmp = new Form_select();
                                            if (Form_tmp.ShowDialog() == DialogResult.Yes)
                                            {
                                                DataAccess.log_info.Insert(new DataAccess.LogInfo(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_UNCHANGEBATCH_CAPTION),
                                                    String.Format(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_UNCHANGEBATCHWEIGH_CAPTION) + "{0}" + LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_BUTTON1_TEXT), InitCommonVars.g_Select_Grade_User), InitCommonVars.g_Select_User, InitCommonVars.g_Select_Check_User),
                                                    true, InitCommonVars.g_OnOffLine == "Online" && InitCommonVars.g_OnOffLineFlag);
                                                break;
                                            }
                                            else
                                            {
                                                return;
                                            }
                                        }
                                    }
                                }
                                // With ChangeBatch "1", the finished weight is subtracted before
                                // the error is derived. After a successful partial record the
                                // match resets and the unfinished weight becomes the next target.
                                if (InitCommonVars.g_ChangeBatch == "1") InitCommonVars.g_InfactNet = (DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_InfactNet) - g_TaskProcess.GetFinishMaterialWeight(ScaleUnit)).ToString();
                                InitCommonVars.g_InfactError = (DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_InfactNet) - g_TaskProcess.GetUnfinishMaterialWeight(ScaleUnit)).ToString();
                                if (WeightComplete(false, false, true, true))
                                {
                                    ResetMaterialMatch(true);

                                    InitCommonVars.g_MaterialWeight = g_TaskProcess.GetUnfinishMaterialWeight(ScaleUnit).ToString();
                                    ShowCurrentWeight();
                                    Label5.Text = LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL5_CHGTANK);
                                }
                            }
                        }
                    }
                    break;
                case Keys.F16:
                    // F16 opens the weight detail form after an authorised user has been selected.
                    Form_tmp = new Form_select();
                    ret2 = Form_tmp.ShowDialog();
                    if (ret2 == DialogResult.Yes)
                    {
                        Form_tmp = new Form_weight_detail();
                        Form_tmp.ShowDialog();
                    }
                    else
                    {
                        break;
                    }
                    break;
                case Keys.F18:
                    // F18 opens the locate form for the current material line when g_Line1Setup is
                    // "1".
                    if (InitCommonVars.g_Line1Setup == "1")
                    {
                        Form_tmp = new Form_locate(g_TaskProcess.CurrentTaskData);
                        Form_tmp.ShowDialog();
                    }
                    else
                    {
                        break;
                    }
                    break;
                case Keys.F23:	// 显示当前任务单原料清单
                    string curstr = LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_CURRENTTASK_CAPTION);
                    // Up to three "%s" markers in the caption are replaced in turn by the task id,
                    // the process code and the process name, each followed by a line break. A
                    // caption with fewer markers fills only the first ones.
                    if (curstr.IndexOf("%s") >= 0) curstr = curstr.Substring(0, curstr.IndexOf("%s")) + InitCommonVars.g_TaskId + "\r\n" + curstr.Substring(curstr.IndexOf("%s") + 2);
                    if (curstr.IndexOf("%s") >= 0) curstr = curstr.Substring(0, curstr.IndexOf("%s")) + InitCommonVars.g_ProcessCode + "\r\n" + curstr.Substring(curstr.IndexOf("%s") + 2);
                    if (curstr.IndexOf("%s") >= 0) curstr = curstr.Substring(0, curstr.IndexOf("%s")) + InitCommonVars.g_ProcessName + "\r\n" + curstr.Substring(curstr.IndexOf("%s") + 2);
                    Form_popup.Show(curstr, 2);
                    break;
                case Keys.F17:
                    // F17 reprints the label of the last weight record when container checking is
                    // off. With no last record, it reports that there is nothing to print.
                    if (weight_info_last == null)
                    {
                        Form_popup.ShowDialog(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTDATA_NONE), POPUP_BUTTONS.OK);
                    }
                    else
                    {
                        if (InitCommonVars.g_check_container == "0")
                        {
                            Form_popup.Show(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTLABEL_CAPTION));
                            ArrayList arraytmp = new ArrayList();
                            arraytmp.Add(weight_info_last);
                            InitGlobalVars.PrintProcess.printProcess.AddPrintData(arraytmp, true, -1);
                            Form_popup.ShowClose();
                        }
                    }
                    break;
                case Keys.F22:
                    // F22 is accepted without any action.
                    break;
                case Keys.F3:
                    // F3 moves to the next material line and F2 to the previous one. Both are off
                    // when g_MaterialSwitch is "0". They are blocked during a batch change or
                    // package break, after a completed match, and in mix formulas while the
                    // current line is the mix material in progress.
                    if (InitCommonVars.g_MaterialSwitch == "0") break;
                    warnings1 = new List<FORMULA_WARNING>();
                    warnings1.Add(FORMULA_WARNING.IN_CHANGE_BATCH);
                    warnings1.Add(FORMULA_WARNING.IN_BREAK_PACKAGE);
                    warnings1.Add(FORMULA_WARNING.MATERIAL_MATCH_OK);
                    warnings = warnings1;
                    if (AssertWarning(warnings, LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_SWITCHUNABLE_CAPTION))) break;
                    if (FormulaType == InitGlobalVars.FORMULA.MIX && InitCommonVars.g_CurrentMixMaterial == g_TaskProcess.CurrentTaskData.material_code) break;
                    // When no further line exists, a message says so and the current line stays.
                    if (g_TaskProcess.Next())
                    {
                        ShowCurrentProcess();
                    }
                    else
                    {
                        Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_NEXTMATERIAL_NONE, POPUP_BUTTONS.OK);
                    }
                    break;
                case Keys.F2:
                    #region MaterialSwitch
                    if (InitCommonVars.g_MaterialSwitch == "0") break;
                    warnings1 = new List<FORMULA_WARNING>();
                    warnings1.Add(FORMULA_WARNING.IN_CHANGE_BATCH);
                    warnings1.Add(FORMULA_WARNING.IN_BREAK_PACKAGE);
                    warnings1.Add(FORMULA_WARNING.MATERIAL_MATCH_OK);
                    warnings = warnings1;
                    if (AssertWarning(warnings, LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_SWITCHUNABLE_CAPTION))) break;
                    if (FormulaType == InitGlobalVars.FORMULA.MIX && InitCommonVars.g_CurrentMixMaterial == g_TaskProcess.CurrentTaskData.material_code) break;
                    if (g_TaskProcess.Prev())
                    {
                        ShowCurrentProcess();
                    }
                    else
                    {
                        Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_PREVMATERIAL_NONE, POPUP_BUTTONS.OK);
                    }
                    #endregion
                    break;
                case Keys.Up:
                    // Ctrl+Up calls this handler again as F23 to show the task summary. Plain Up
                    // and Down select soft-key menu page 0 or 1 when neither text box has focus.
                    if (e.Control == true)
                    {
                        Form_weight_KeyUp(sender, new KeyEventArgs(Keys.F23));
                    }
                    else if (!TextBox1.Focused && !TextBox2.Focused)
                        softKeyControl1.CurrentMenuList = 0;
                    break;
                case Keys.Down:
                    if ((!TextBox1.Focused) && (!TextBox2.Focused))
                        softKeyControl1.CurrentMenuList = 1;
                    break;
                case Keys.Enter:	// 条码扫描回车或重量格式化输入回车
                    // The display values are read first because the container check below uses the
                    // net in vals[1].
                    vals = GetScaleDisplayGNTUTSinfo();
                    // A material barcode was entered in TextBox1. With step lock on and a scale
                    // connected, the scale must be within capacity and zero range and report a
                    // valid status.
                    if (TextBox1.Focused && TextBox1.Text != "")
                    {
                        if (InitCommonVars.g_StepLock != "0" && GetScaleCount() > 0)
                        {
                            warnings1 = new List<FORMULA_WARNING>();
                            warnings1.Add(FORMULA_WARNING.SCALE_CAPACITY_OVER);
                            warnings1.Add(FORMULA_WARNING.SCALE_ZERO_UNDER);
                            warnings1.Add(FORMULA_WARNING.SCALE_STATUS_INVALID);
                            if (AssertWarning(warnings1, LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_CHECKUNABLE_CAPTION))) break;
                        }
                        try
                        {
                            // A zero net means no container is on the scale. It blocks the scan
                            // except in modes "1", "2" and "100", which do not weigh on the scale.
                            // A parse exception is ignored and the scan goes on.
                            if (float.Parse(vals[1]) == 0 && (InitCommonVars.g_WeighMode != "2" && InitCommonVars.g_WeighMode != "1" && InitCommonVars.g_WeighMode != "100"))
                            {
                                ShowWarningLed(WARNLED.LED_RED);
                                Form_popup.ShowDialog("请先放置容器", POPUP_BUTTONS.OK);
                                TextBox1.Clear();
                                break;
                            }
                        }
                        catch (System.Exception)
                        {

                        }

                        TextBox1.SelectAll();
                        InBarcode = TextBox1.Text;
                        // CheckBarcode receives InBarcode by reference and may change it. Its
                        // second argument is true when barcode-driven material switching is off
                        // ("0" or "1").
                        bool ok = CheckBarcode(ref InBarcode, InitCommonVars.g_MaterialSwitch == "0" || InitCommonVars.g_MaterialSwitch == "1");
                        // 切换物料条码
                        if (InBarcode != "" && ok == false && !InitCommonVars.g_ChangeBatchFlag && change_package_flag == false &&
                            (InitCommonVars.g_MaterialSwitch == "2" || InitCommonVars.g_MaterialSwitch == "3"))
                        {
                            // A barcode that does not match the current line can select another
                            // task line in switch modes "2" and "3", outside batch and package
                            // changes. Barcode types starting with "S" take the material code from
                            // the task's inventory state; other types extract it from the barcode.
                            string strcode = "";
                            if (InitCommonVars.g_BarcodeType.IndexOf("S") == 0)
                            {
                                DataAccess.MaterialInventoryState ms = DataAccess.material_inventory.GetState(g_TaskProcess.CurrentTaskData.task_id, InBarcode, g_TaskProcess.CurrentTaskData.MTFTaskMaterialEid);
                                if (ms != null)
                                {
                                    strcode = ms.Material_Code;
                                }
                            }
                            else
                            {
                                strcode = InitCommonVars.GetMaterialCodeFromBarcode(InBarcode);
                            }
                            // If the task has no line for that code, a message says so and the
                            // current line stays.
                            if (g_TaskProcess.Search(strcode))
                            {
                                ShowCurrentProcess();
                            }
                            else
                            {
                                Form_popup.ShowDialog("当前任务单无该物料信息", POPUP_BUTTONS.OK);
                            }
                        }

                        if (ok)
                        {
                            // On a match, the position name replaces the barcode text, and the
                            // batch field shows the matched batch.
                            if (InitCommonVars.g_MaterialMatch != "0" && InitCommonVars.g_MaterialMatchFlag)
                            {
                                Label9.Text = LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL9_OK);
                                Label9.Visible = true;
                                TextBox1.Text = g_TaskProcess.CurrentTaskData.position_name;
                            }
                            if (InitCommonVars.g_MaterialBatchMatch != "0" && InitCommonVars.g_MaterialBatchMatchFlag)
                            {
                                Label10.Text = LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL9_OK);
                                Label10.Visible = true;
                                TextBox2.Text = InitCommonVars.g_MaterialBatch;
                            }

                            // Non-stock materials (mlevel "0") are marked matched here. For stock
                            // materials both flags keep their current values.
                            if (g_TaskProcess.CurrentTaskData.mlevel == "0")	// 不是从库存记录中调出
                            {
                                InitCommonVars.g_MaterialMatchFlag = true;
                                InitCommonVars.g_MaterialBatchMatchFlag = true;
                            }
                        }
                        else
                        {
                            // A failed match resets both flags. The failure popup is skipped for
                            // serial ("S") barcode types.
                            if (InitCommonVars.g_BarcodeType.IndexOf("S") < 0)
                                Form_popup.ShowDialog(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_WEIGHTMATCH1_FAIL), POPUP_BUTTONS.OK);
                            Label9.Text = LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL9_FAIL);
                            Label10.Text = LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL9_FAIL);
                            InitCommonVars.g_MaterialMatchFlag = InitCommonVars.g_MaterialBatchMatchFlag = false;
                        }
                    }
                    else if (TextBox2.Focused && TextBox2.Text != "")
                    {
                        // A batch barcode was entered in TextBox2. Without a split character and
                        // with a "C" in the barcode type, the batch is extracted with the same
                        // type pattern, in which "C" is replaced by "B".
                        string batchstr = TextBox2.Text;
                        if (string.IsNullOrEmpty(InitCommonVars.g_BarcodeSplit) && InitCommonVars.g_BarcodeType.IndexOf("C") >= 0)
                        {
                            string batstr = InitCommonVars.g_BarcodeType.Replace("C", "B");
                            batchstr = InitCommonVars.GetMaterialBatchFromBarcode(batchstr, batstr);
                        }
                        // Batch match mode "1" always validates the batch against the task, and
                        // mode "2" does so except during a batch change. A rejected batch leaves
                        // the field as typed and the batch flag unchanged.
                        if ((InitCommonVars.g_MaterialBatchMatch == "1" || (InitCommonVars.g_MaterialBatchMatch == "2" && !InitCommonVars.g_ChangeBatchFlag))
                            && !g_TaskProcess.CheckMaterialBatch(batchstr))
                        {
                            Form_popup.ShowDialog(LANG_ID.FORM_POPUP_BATCHMISMATCH_CAPTION, POPUP_BUTTONS.OK);
                            break;
                        }
                        // The accepted batch, possibly extracted, replaces the field text and is
                        // stored as g_MaterialBatch.
                        InitCommonVars.g_MaterialBatch = TextBox2.Text = batchstr;
                        InitCommonVars.g_MaterialBatchMatchFlag = true;
                        Label10.Text = LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL9_OK);
                        Label10.Visible = true;
                    }
                    else
                    {
                        // Enter does nothing when neither field has focus or the focused field is
                        // empty.
                        break;
                    }
                    // A failed material match lights the red LED, logs the scanned text and
                    // returns focus to the barcode field, unless testScale is "Y".
                    if (InitCommonVars.g_MaterialMatch != "0" && !InitCommonVars.g_MaterialMatchFlag)
                    {
                        ShowWarningLed(WARNLED.LED_RED);
                        DataAccess.log_info.Insert(new DataAccess.LogInfo(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_CONTROLF_CAPTION),
                            String.Format("{0}" + LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_WEIGHTMATCH1_FAIL), TextBox1.Text), InitCommonVars.g_Select_User, InitCommonVars.g_Select_Check_User),
                            true, InitCommonVars.g_OnOffLine == "Online" && InitCommonVars.g_OnOffLineFlag);
                        if (testScale != "Y") TextBox1.Focus();
                        TextBox1.Text = "";
                    }
                    else if (InitCommonVars.g_MaterialBatchMatch != "0" && !InitCommonVars.g_MaterialBatchMatchFlag)
                    {
                        if (testScale != "Y") TextBox2.Focus();
                        TextBox2.Text = "";
                    }
                    else
                    {
                        // For stock materials, serial ("S") barcode types need both a batch and a
                        // serial; without them the match is reset without a message.
                        if (InitCommonVars.g_BarcodeType.IndexOf('S') >= 0 && (g_TaskProcess.CurrentTaskData.mlevel != "0" && (string.IsNullOrEmpty(InitCommonVars.g_MaterialBatch) || string.IsNullOrEmpty(InitCommonVars.g_MaterialSerial))))
                        {
                            InitCommonVars.g_MaterialMatchFlag = InitCommonVars.g_MaterialBatchMatchFlag = false;
                            break;
                        }
                        // The green LED confirms the match. What follows depends on g_WeighMode.
                        ShowWarningLed(WARNLED.LED_GREEN);
                        // Mode "1" takes a whole package without weighing. In label mode "4" it
                        // needs a new container, and with container control the container number
                        // is cleared first.
                        if (InitCommonVars.g_WeighMode == "1")
                        {
                            if (InitCommonVars.g_PrintLabel == "4" && !g_TaskProcess.IsNewContainer(InitCommonVars.g_ContainerNum))
                            {
                                Form_popup.ShowDialog(LangString.Get(LANG_ID.FORM_POPUP_CHANGETOPRINT_CAPTION), POPUP_BUTTONS.OK);
                                InitCommonVars.g_MaterialMatchFlag = InitCommonVars.g_MaterialBatchMatchFlag = false;
                                break;
                            }
                            
                            if (InitCommonVars.g_ContainerControl != "0")
                            {
                                InitCommonVars.g_ContainerNum = "";
                            }
                            // Without package data (gross equal to tare), the target weight is
                            // taken as the package net with zero tare.
                            if (InitCommonVars.g_PackageGross == InitCommonVars.g_PackageTare)
                            {
                                InitCommonVars.g_PackageGross = DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialWeight);
                                InitCommonVars.g_PackageTare = 0;
                            }
                            double mweight = double.Parse(InitCommonVars.g_MaterialWeight);
                            double merr = double.Parse(InitCommonVars.g_MaterialErrorPos);
                            double mnet = (double)(InitCommonVars.g_PackageGross - InitCommonVars.g_PackageTare);
                            // FreeWeigh compares the package net with the target and fills merr. A
                            // result of false shows the deviation message and resets the match.
                            if (!g_TaskProcess.FreeWeigh(mweight, mnet, ref merr))
                            {
                                InitCommonVars.g_MaterialMatchFlag = InitCommonVars.g_MaterialBatchMatchFlag = false;
                                Form_popup.ShowDialog(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_DEVILARGE_CAPTION), POPUP_BUTTONS.OK);
                                break;
                            }
                            // The package tare, the package net and the returned error become the
                            // record.
                            InitCommonVars.g_InfactTare = InitCommonVars.g_PackageTare.ToString();
                            InitCommonVars.g_InfactNet = mnet.ToString();
                            InitCommonVars.g_InfactError = merr.ToString();
                            // In label mode "4" the next container is assigned. When the current
                            // number is "0", it is replaced only if the next number differs;
                            // otherwise the next number is taken. Both paths mark a container
                            // change.
                            if (InitCommonVars.g_PrintLabel == "4")
                            {
                                if (InitCommonVars.g_ContainerNum == "0")
                                {
                                    if (g_TaskProcess.GetNextContainer(false) != InitCommonVars.g_ContainerNum) InitCommonVars.g_ContainerNum = g_TaskProcess.GetNextContainer(false);
                                    ChangeContainerFlag = true;
                                }
                                else
                                {
                                    InitCommonVars.g_ContainerNum = g_TaskProcess.GetNextContainer(false);
                                    ChangeContainerFlag = true;
                                }
                            }
                            // After recording, the package data and match flags are reset, so the
                            // next package needs a new scan.
                            WeightComplete(true, false, false, false);
                            InitCommonVars.g_PackageGross = InitCommonVars.g_PackageTare = 0;
                            InitCommonVars.g_MaterialMatchFlag = InitCommonVars.g_MaterialBatchMatchFlag = false;
                        }
                        else if (InitCommonVars.g_WeighMode == "2")	// 需要手动输入皮重和重量
                        {
                            // Formula materials ask for the tare and abort on a cancel or a
                            // non-numeric entry. Other materials record a tare of 0.1.
                            if (InitCommonVars.g_MfsType == InitGlobalVars.MFS.FORMULA)
                            {
                                if (Form_input.ShowDialog(LangString.Get(InitGlobalVars.LANG_ID.FORM_INPUT_TARE_CAPTION), ScaleUnit, true) != DialogResult.Yes || !InitCommonVars.IsNumber(Form_input.ReturnString))
                                {
                                    InitCommonVars.g_MaterialMatchFlag = InitCommonVars.g_MaterialBatchMatchFlag = false;
                                    break;
                                }
                                InitCommonVars.g_InfactTare = Form_input.ReturnString;
                            }
                            else
                            {
                                InitCommonVars.g_InfactTare = "0.1";	// 小料秤输入重量时将皮重设为0.1
                            }
                            // The net input is prefilled with the target.
                            Form_input.ReturnString = InitCommonVars.g_MaterialWeight;
                            if (Form_input.ShowDialog(LangString.Get(InitGlobalVars.LANG_ID.FORM_INPUT_NET_CAPTION), ScaleUnit, false) == DialogResult.Yes && InitCommonVars.IsNumber(Form_input.ReturnString))
                            {
                                decimal mweight = DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialWeight);
                                decimal merr = DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialErrorPos);
                                decimal mnet = DataAccess.weight_info_m.ChangeDataToD(Form_input.ReturnString);
                                DialogResult confirm = DialogResult.Yes;
                                // An entry outside tolerance (FreeWeigh false) needs explicit
                                // confirmation. The package-break handling then works as in the
                                // print case.
                                if (!g_TaskProcess.FreeWeigh(mweight, mnet, ref merr))
                                {
                                    confirm = Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_DIGITWEIGHT_CAPTION, POPUP_BUTTONS.OKCancel);
                                }
                                if (confirm == DialogResult.Yes)
                                {
                                    InitCommonVars.g_InfactNet = mnet.ToString();
                                    InitCommonVars.g_InfactError = merr.ToString();

                                    if (InitCommonVars.g_BreakPackageCount > 0)
                                    {
                                        InitCommonVars.g_InfactError = (DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_InfactNet) - g_TaskProcess.GetUnfinishMaterialWeight(ScaleUnit)).ToString();
                                        if (InitCommonVars.g_BreakPackageCount == InitCommonVars.g_BreakWeight.GetLength(0))
                                        {
                                            if (WeightComplete(true, false, false, false))
                                            {
                                                InitCommonVars.g_BreakPackageCount = 0;
                                                InitCommonVars.g_BreakWeight = null;
                                            }
                                        }
                                        else
                                        {
                                            if (WeightComplete(false, false, false, false))
                                            {
                                                InitCommonVars.g_BreakPackageCount++;
                                                InitCommonVars.g_MaterialErrorPos = (DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialErrorPos) + DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialWeight) - DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_InfactNet)).ToString();
                                                InitCommonVars.g_MaterialErrorNeg = (DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialErrorNeg) - DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialWeight) + DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_InfactNet)).ToString();
                                                InitCommonVars.g_MaterialWeight = InitCommonVars.g_BreakWeight[InitCommonVars.g_BreakPackageCount - 1].ToString();
                                                ShowCurrentWeight();
                                                ResetMaterialMatch(true);
                                            }
                                        }
                                        
                                    }
                                    else
                                    {
                                        WeightComplete(true, false, false, false);
                                    }
                                }
                            }
                            // Mode "2" resets the match after every entry, whether or not a record
                            // was written.
                            InitCommonVars.g_MaterialMatchFlag = InitCommonVars.g_MaterialBatchMatchFlag = false;
                        }
                        else if (InitCommonVars.g_WeighMode == "3")	// 不称重量,皮重和总量相同,实际称量重量为差值
                        {
                            // Mode "3" records the unfinished weight as the net, with zero tare
                            // and error, without reading the scale.
                            InitCommonVars.g_InfactNet = g_TaskProcess.GetUnfinishMaterialWeight(ScaleUnit).ToString();
                            InitCommonVars.g_InfactError = "0";
                            InitCommonVars.g_InfactTare = "0";
                            WeightComplete(true, true, false, false);
                        }
                        else if (InitCommonVars.g_WeighMode == "4")	// 整包才称量,超装或少装的情况单独计算
                        {
                            // Mode "4" compares the package net, or box_weight when no package
                            // data exists, with the tolerance band.
                            decimal actweight = DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialWeight);
                            decimal minweight = actweight - DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialErrorNeg);
                            decimal maxweight = actweight + DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialErrorPos);
                            decimal infactweight = InitCommonVars.g_PackageGross - InitCommonVars.g_PackageTare;
                            if (infactweight == 0)
                            {
                                infactweight = DataAccess.weight_info_m.ChangeDataToD(g_TaskProcess.CurrentTaskData.box_weight);
                            }
                            // Below the lower limit the package is recorded as partial and lowers
                            // the target. With a target of 50, ErrorNeg 0.5 and a 25 package, 49.5
                            // > 25, so 25 is recorded and 25 becomes the new target.
                            if (minweight > infactweight)	// 称量重量超装
                            {
                                InitCommonVars.g_InfactNet = infactweight.ToString();
                                InitCommonVars.g_InfactTare = InitCommonVars.g_PackageTare.ToString();
                                InitCommonVars.g_InfactError = (infactweight - actweight).ToString();
                                if (WeightComplete(false, false, false, false))
                                {
                                    InitCommonVars.g_MaterialWeight = (actweight - infactweight).ToString();
                                    ShowCurrentWeight();
                                    ResetMaterialMatch(true);
                                }
                                InitCommonVars.g_MaterialMatchFlag = InitCommonVars.g_MaterialBatchMatchFlag = false;
                            }
                            else if (actweight == infactweight || (infactweight >= minweight && infactweight <= maxweight))	// 称量重量合格
                            {
                                InitCommonVars.g_InfactNet = infactweight.ToString();
                                InitCommonVars.g_InfactTare = InitCommonVars.g_PackageTare.ToString();
                                InitCommonVars.g_InfactError = (infactweight - actweight).ToString();
                                WeightComplete(true, false, false, false);
                                InitCommonVars.g_MaterialMatchFlag = InitCommonVars.g_MaterialBatchMatchFlag = false;
                            }
                            else	// 扫描整包脚本
                            {
                                // A package above the upper limit switches the material to normal
                                // mode "0", which then runs the tare logic below in the same key
                                // press.
                                InitCommonVars.g_WeighMode = "0";
                                Label5.Text = LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL5_NORMAL);
                            }
                        }
                        else if (InitCommonVars.g_WeighMode == "7")	// 扫描去重
                        {
                            // Mode "7" uses the package net without a box_weight fallback, and its
                            // tare is 0.
                            decimal actweight = DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialWeight);
                            decimal minweight = actweight - DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialErrorNeg);
                            decimal maxweight = actweight + DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialErrorPos);
                            decimal infactweight = InitCommonVars.g_PackageGross - InitCommonVars.g_PackageTare;
                            // Below the lower limit, the package is recorded as partial and lowers
                            // the target by its weight.
                            if (minweight > infactweight)	// 称量重量不足
                            {
                                InitCommonVars.g_InfactNet = infactweight.ToString();
                                InitCommonVars.g_InfactTare = "0";
                                InitCommonVars.g_InfactError = (DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_InfactNet) - g_TaskProcess.GetUnfinishMaterialWeight(ScaleUnit)).ToString();
                                if (WeightComplete(false, false, false, false))
                                {
                                    InitCommonVars.g_MaterialWeight = (actweight - infactweight).ToString();
                                    ShowCurrentWeight();
                                    ResetMaterialMatch(true);
                                }
                            }
                            else	// 称量重量合格
                            {
                                // Otherwise the full target weight is recorded as the net, not the
                                // package weight, and the material completes.
                                InitCommonVars.g_InfactNet = actweight.ToString();
                                InitCommonVars.g_InfactTare = "0";
                                InitCommonVars.g_InfactError = (DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_InfactNet) - g_TaskProcess.GetUnfinishMaterialWeight(ScaleUnit)).ToString();
                                WeightComplete(true, false, false, false);
                            }
                            InitCommonVars.g_MaterialMatchFlag = InitCommonVars.g_MaterialBatchMatchFlag = false;
                        }
                        else if (InitCommonVars.g_WeighMode == "100")	// 扫描计数
                        {
                            // Mode "100" counts items. The unit shown is act_unit for task unit
                            // "4", or otherwise the unit name converted from the task unit.
                            string counttype = g_TaskProcess.CurrentTaskData.unit == "4" ? g_TaskProcess.CurrentTaskData.act_unit : DataAccess.task_info.reconvertUnit(g_TaskProcess.CurrentTaskData.unit);
                            if (Form_input.ShowDialog("请输入数量", counttype, "", true) == DialogResult.Yes && InitCommonVars.IsNumber(Form_input.ReturnString))
                            {
                                double merr = double.Parse(InitCommonVars.g_MaterialErrorPos);
                                double merrn = double.Parse(InitCommonVars.g_MaterialErrorNeg);
                                double minweight = double.Parse(Form_input.ReturnString);
                                double actweight = double.Parse(InitCommonVars.g_MaterialWeight);
                                // The entered quantity may exceed the remaining count (target
                                // minus total_count) by at most ErrorPos. With a target of 100, 90
                                // counted and ErrorPos 2, up to 12 is allowed; 15 is refused, the
                                // last state entry is dropped and the match is reset.
                                decimal totalweight = DataAccess.weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialWeight) - total_count;
                                if (minweight > double.Parse(totalweight.ToString()) + merr)
                                {
                                    Form_popup.ShowDialog("请输入正确范围内的数量", POPUP_BUTTONS.OK);
                                    if (MaterialStateList != null && MaterialStateList.Count > 0)
                                    {
                                        MaterialStateList.Remove(MaterialStateList[MaterialStateList.Count() - 1]);
                                    }
                                    ResetMaterialMatch(true);
                                    break;
                                }
                                double curweight = double.Parse(InitCommonVars.g_MaterialWeight) - minweight;
                                // An accepted quantity is added to total_count and recorded as the
                                // net. No record is written here; completion comes through the
                                // print case, which reads total_count.
                                total_count = total_count + (decimal)minweight;
                                if (curweight > 0)
                                {
                                    InitCommonVars.g_InfactNet = minweight.ToString();
                                }
                                else
                                {
                                    InitCommonVars.g_InfactNet = minweight.ToString();
                                }
                            }
                        }
                        // Normal weighing mode "0", including materials just switched to it by
                        // mode "4" or F4, continues with tare handling.
                        if (InitCommonVars.g_WeighMode == "0")
                        {
                            if (InitCommonVars.g_SingleRepeatWeight == "3")	// 换料重复称重
                            {
                                // For serial barcodes the serial joins RepeatList, and the number
                                // of packages on the scale is the net divided by box_weight,
                                // truncated.
                                if (InitCommonVars.g_BarcodeType.IndexOf("S") >= 0 && InitCommonVars.g_MaterialSerial != "")
                                {
                                    g_TaskProcess.RepeatList.Add(InitCommonVars.g_MaterialSerial);
                                    // A net of 75 with a box of 25 gives 3, so two more barcodes
                                    // are requested. Each accepted barcode whose current
                                    // g_MaterialSerial is not yet in RepeatList is added and
                                    // lowers the count, and the dialog repeats until the count
                                    // reaches 0.
                                    int remain = (int)(double.Parse(GetScaleDisplayNet()) / double.Parse(g_TaskProcess.CurrentTaskData.box_weight));
                                    if (remain > 1)
                                    {
                                        remain--;
                                        while (remain > 0)
                                        {
                                            if (Form_input.ShowDialog("请输入其它包装条码:", "", "剩余数量:" + remain.ToString(), true) == System.Windows.Forms.DialogResult.Yes && Form_input.ReturnString != "")
                                            {
                                                string sendstr = Form_input.ReturnString;
                                                if (CheckBarcode(ref sendstr, true))
                                                {
                                                    bool flg = false;
                                                    foreach (string s in g_TaskProcess.RepeatList)
                                                    {
                                                        if (s == InitCommonVars.g_MaterialSerial)
                                                        {
                                                            flg = true;
                                                            break;
                                                        }
                                                    }
                                                    if (!flg)
                                                    {
                                                        g_TaskProcess.RepeatList.Add(InitCommonVars.g_MaterialSerial);
                                                        remain--;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // The scale net is added to RepeatWeight. Yes resets the match for
                                // the next material. No applies the whole accumulated weight as a
                                // keyboard tare and asks for the empty container to be placed on
                                // the scale.
                                g_TaskProcess.RepeatWeight = g_TaskProcess.RepeatWeight + double.Parse(GetScaleDisplayNet());
                                ShowRepeatWeight();
                                if (Form_popup.ShowDialog("是否还需要累加重量?", POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                                {
                                    InitCommonVars.g_MaterialMatchFlag = InitCommonVars.g_MaterialBatchMatchFlag = false;
                                    Label5.Text = "先移除原料更换新原料";
                                }
                                else
                                {
                                    if (!DoScaleKeyboardTare(g_TaskProcess.RepeatWeight.ToString(), false))
                                    {
                                        Form_popup.ShowDialog("累加重量超出秤体称量范围", POPUP_BUTTONS.OK);
                                    }
                                    Label5.Text = "倒料完毕将空容器放置秤体,复核皮重";
                                }
                                break;
                            }
                            Label5.Text = LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL5_ADD);
                            // After a restore, the current tare is saved for the task line and the
                            // scan ends without a new tare.
                            if (RestoreFlag)	// 恢复之前固定皮重
                            {
                                InitCommonVars.SaveCurrentTaskPara(InitCommonVars.g_TaskId, g_TaskProcess.PeiliaoInfoArray_raw, g_TaskProcess.PeiliaoInfoArray_col, GetActiveScaleNo(), float.Parse(GetScaleDisplayTare()));
                                RestoreFlag = false;
                                break;
                            }
                            // After mode 4 the previous tare is applied again. The automatic tare
                            // below is skipped during a ChangeBatch "1" batch change or a package
                            // change.
                            if (InitCommonVars.g_LastWeighMode == 4) // 累加称量保持之前的皮重
                            {
                                DoScaleKeyboardTare(g_TaskProcess.GetLastTare(), false);
                            }
                            else if (!(InitCommonVars.g_ChangeBatch == "1" && InitCommonVars.g_ChangeBatchFlag) && change_package_flag == false)
                            {
                                // Digital grade "2" applies the preset tare stored by the F4
                                // keyboard tare.
                                if (InitCommonVars.g_DigitalGrade == "2")	// 称量预设置皮重
                                {
                                    DoScaleKeyboardTare(InitCommonVars.GetPresetTare(), false);
                                }
                                else if (InitCommonVars.g_StepLock != "0")	// 扣皮时检查秤是否稳定,超时不做扣皮
                                {
                                    // With step lock, hide modes "3" and "4" reset the hidden
                                    // display value to "0%" before taring.
                                    if (InitCommonVars.g_HideWeight == "3" || InitCommonVars.g_HideWeight == "4") InitCommonVars.g_HideWeightValue = "0%";
                                    int tmp = 5;
                                    // The push-button tare is tried up to four times, with tmp
                                    // counting 4, 3, 2 and 1. Each accepted tare is followed by
                                    // 250 ms and a net-mode check.
                                    while (--tmp > 0)
                                    {
                                        if (DoScalePushButtonTare(GetActiveScaleNo(), false))
                                        {
                                            System.Threading.Thread.Sleep(250);
                                            if (IsScaleNetMode()) break;
                                        }
                                    }
                                    // If the scale never reaches net mode, tmp ends at 0. The tare
                                    // is cleared, a failure message is shown and the operator is
                                    // asked to tare again.
                                    if (tmp == 0)
                                    {
                                        DoScaleClearTare(GetActiveScaleNo(), false);
                                        Form_popup.Show(LANG_ID.FORM_POPUP_TAREFAIL_CAPTION, 2);
                                        Label5.Text = LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_LABEL5_RETARE);
                                        break;
                                    }
                                }

                                // In repeat modes "0" and "1", a failed capacity check needs
                                // confirmation, and declining resets the match.
                                if ((InitCommonVars.g_SingleRepeatWeight == "0" || InitCommonVars.g_SingleRepeatWeight == "1") && !CheckScaleCapacity())
                                {
                                    if (Form_popup.ShowDialog(LangString.Get(InitGlobalVars.LANG_ID.FORM_POPUP_WEIGHTSCALE_CAPTION), POPUP_BUTTONS.OKCancel) != DialogResult.Yes)
                                    {
                                        InitCommonVars.g_MaterialMatchFlag = InitCommonVars.g_MaterialBatchMatchFlag = false;
                                        break;
                                    }
                                }

                                // The tare now on the scale is saved with the task line and the
                                // scale number.
                                InitCommonVars.SaveCurrentTaskPara(InitCommonVars.g_TaskId, g_TaskProcess.PeiliaoInfoArray_raw, g_TaskProcess.PeiliaoInfoArray_col, GetActiveScaleNo(), float.Parse(GetScaleDisplayTare()));

                                // 备料容器处理
                                if ((InitCommonVars.g_PrintLabel == "1" || InitCommonVars.g_PrintLabel == "6") && InitCommonVars.g_ContainerControl != "0")
                                {
                                    // 采购物料按照每包物料增加容器,其它物料复核后整料按照第一辅料容器牛状图信息确认是否换容器
                                    if (InitCommonVars.g_ContainerMProp == "" || InitCommonVars.g_ContainerMProp.IndexOf(g_TaskProcess.CurrentTaskData.material_prop) >= 0)
                                    {
                                        // The next container must exist. Under container control
                                        // "2", a container already used is refused.
                                        string nextContainer = g_TaskProcess.GetNextContainer();
                                        if (string.IsNullOrEmpty(nextContainer))
                                        {
                                            InitCommonVars.g_MaterialMatchFlag = InitCommonVars.g_MaterialBatchMatchFlag = false;
                                            break;
                                        }
                                        if (InitCommonVars.g_ContainerControl == "2" && !g_TaskProcess.IsNewContainer(nextContainer))
                                        {
                                            Form_popup.ShowDialog("该容器已使用", POPUP_BUTTONS.OK);
                                            InitCommonVars.g_MaterialMatchFlag = InitCommonVars.g_MaterialBatchMatchFlag = false;
                                            break;
                                        }
                                        // Control "3" downloads the container record and needs
                                        // Status "0". A tare outside the container's limits is
                                        // refused. A net outside its limits shows a warning, and
                                        // any answer other than Yes rejects the container.
                                        if (InitCommonVars.g_ContainerControl == "3")
                                        {
                                            DataAccess.BucketInfo b = DataAccess.bucket_info.Download(nextContainer);
                                            if (b == null || b.Status != "0")
                                            {
                                                Form_popup.ShowDialog("该容器无法使用:" + DataAccess.database.ErrorMessage, POPUP_BUTTONS.OK);
                                                InitCommonVars.g_MaterialMatchFlag = InitCommonVars.g_MaterialBatchMatchFlag = false;
                                                break;
                                            }
                                            Bucket_Status bucketStatus = g_TaskProcess.CheckBucketTare(GetScaleDisplayTare(), InitCommonVars.g_MaterialWeight, ScaleUnit, b);
                                            if (bucketStatus == Bucket_Status.Bucket_Tare_Light || bucketStatus == Bucket_Status.Bucket_Tare_Heavy)
                                            {
                                                // 容器皮重不合格,不能使用
                                                Form_popup.ShowDialog("容器皮重不匹配,请检查...", POPUP_BUTTONS.OK);
                                                InitCommonVars.g_MaterialMatchFlag = InitCommonVars.g_MaterialBatchMatchFlag = false;
                                                break;
                                            }
                                            else if (bucketStatus == Bucket_Status.Bucket_Net_Light || bucketStatus == Bucket_Status.Bucket_Net_Heavy)
                                            {
                                                if (Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_CONTAINER_INVALID, POPUP_BUTTONS.OK) != DialogResult.Yes)
                                                {
                                                    InitCommonVars.g_MaterialMatchFlag = InitCommonVars.g_MaterialBatchMatchFlag = false;
                                                    break;
                                                }
                                            }
                                        }
                                        // 外部IO设备控制容器到位
                                        if (InitCommonVars.g_ExpandOutput.IndexOf("A1") >= 0)	// 直接输出
                                        {
                                            // Output "A1" switches output 1 on for
                                            // g_ExpandOutputSec seconds.
                                            SetExpandOutput(1, true);
                                            System.Threading.Thread.Sleep((int)(double.Parse(InitCommonVars.g_ExpandOutputSec) * 1000));
                                            SetExpandOutput(1, false);
                                        }
                                        else if (InitCommonVars.g_ExpandOutput.IndexOf("A2") >= 0)	// 延时检测输入
                                        {
                                            // Output "A2" also pulses output 1 and then polls
                                            // input 4 every 100 ms for up to 499 rounds, about 50
                                            // seconds. If the input never appears, tmp reaches 0
                                            // and the match is reset.
                                            int tmp = 500;
                                            Form_popup.Show("容器复核成功,等待容器到位...");
                                            SetExpandOutput(1, true);
                                            System.Threading.Thread.Sleep((int)(double.Parse(InitCommonVars.g_ExpandOutputSec) * 1000));
                                            SetExpandOutput(1, false);
                                            while (--tmp > 0)
                                            {
                                                if (GetExpandInput(4)) break;
                                                System.Threading.Thread.Sleep(100);
                                            }
                                            if (tmp == 0)
                                            {
                                                Form_popup.Show("容器到位失败,请检查...", 1);
                                                InitCommonVars.g_MaterialMatchFlag = InitCommonVars.g_MaterialBatchMatchFlag = false;
                                                break;
                                            }
                                            else
                                            {
                                                Form_popup.Show("容器到位成功", 1);
                                            }
                                        }
                                        // The accepted container and the current tare become the
                                        // active container.
                                        InitCommonVars.g_ContainerNum = nextContainer;
                                        InitCommonVars.g_ContainerTare = GetScaleDisplayTare();
                                        ShowCurrentContainer();
                                    }
                                    else
                                    {
                                        // Materials whose property is not in g_ContainerMProp use
                                        // no container.
                                        InitCommonVars.g_ContainerNum = "";	// 不使用
                                    }
                                }
                                else if (InitCommonVars.g_PrintLabel == "4")
                                {
                                    // In label mode "4" without container control, the tare of a
                                    // new container is recorded.
                                    if (InitCommonVars.g_ContainerControl == "0")
                                    {
                                        if (g_TaskProcess.IsNewContainer(InitCommonVars.g_ContainerNum)) InitCommonVars.g_ContainerTare = GetScaleDisplayTare();
                                    }
                                    else
                                    {
                                        // With container control, a container is assigned only
                                        // when none is set, so one container serves the material
                                        // across line switches.
                                        if (string.IsNullOrEmpty(InitCommonVars.g_ContainerNum))	// 物料切换时整料使用同一容器
                                        {
                                            string nextContainer = g_TaskProcess.GetNextContainer();
                                            if (string.IsNullOrEmpty(nextContainer))
                                            {
                                                InitCommonVars.g_MaterialMatchFlag = InitCommonVars.g_MaterialBatchMatchFlag = false;
                                                break;
                                            }
                                            if (InitCommonVars.g_ContainerControl == "3")
                                            {
                                                // A new container is checked as above and kept in
                                                // g_ContainerInfo with its tare. For a used
                                                // container, the cached record is reloaded when it
                                                // is missing or belongs to another code.
                                                if (g_TaskProcess.IsNewContainer(nextContainer))
                                                {
                                                    DataAccess.BucketInfo b = DataAccess.bucket_info.Download(nextContainer);
                                                    if (b == null || b.Status != "0")
                                                    {
                                                        Form_popup.ShowDialog("该容器无法使用:" + DataAccess.database.ErrorMessage, POPUP_BUTTONS.OK);
                                                        InitCommonVars.g_MaterialMatchFlag = InitCommonVars.g_MaterialBatchMatchFlag = false;
                                                        break;
                                                    }
                                                    Bucket_Status bucketStatus = g_TaskProcess.CheckBucketTare(GetScaleDisplayTare(), InitCommonVars.g_MaterialWeight, ScaleUnit, b);
                                                    if (bucketStatus == Bucket_Status.Bucket_Tare_Light || bucketStatus == Bucket_Status.Bucket_Tare_Heavy)
                                                    {
                                                        // 容器皮重不合格,不能使用
                                                        Form_popup.ShowDialog("容器皮重不匹配,请检查...", POPUP_BUTTONS.OK);
                                                        InitCommonVars.g_MaterialMatchFlag = InitCommonVars.g_MaterialBatchMatchFlag = false;
                                                        break;
                                                    }
                                                    else if (bucketStatus == Bucket_Status.Bucket_Net_Light || bucketStatus == Bucket_Status.Bucket_Net_Heavy)
                                                    {
                                                        if (Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_CONTAINER_INVALID, POPUP_BUTTONS.OK) != DialogResult.Yes)
                                                        {
                                                            InitCommonVars.g_MaterialMatchFlag = InitCommonVars.g_MaterialBatchMatchFlag = false;
                                                            break;
                                                        }
                                                    }
                                                    InitCommonVars.g_ContainerInfo = b;
                                                    InitCommonVars.g_ContainerTare = GetScaleDisplayTare();
                                                }
                                                else
                                                {
                                                    if (InitCommonVars.g_ContainerInfo == null || InitCommonVars.g_ContainerInfo.BCode != nextContainer) InitCommonVars.g_ContainerInfo = DataAccess.bucket_info.Download(nextContainer);
                                                }
                                            }
                                            // 外部IO设备控制容器到位
                                            if (InitCommonVars.g_ExpandOutput.IndexOf("A1") >= 0)	// 直接输出
                                            {
                                                SetExpandOutput(1, true);
                                                System.Threading.Thread.Sleep((int)(double.Parse(InitCommonVars.g_ExpandOutputSec) * 1000));
                                                SetExpandOutput(1, false);
                                            }
                                            else if (InitCommonVars.g_ExpandOutput.IndexOf("A2") >= 0)	// 延时检测输入
                                            {
                                                int tmp = 500;
                                                Form_popup.Show("容器复核成功,等待容器到位...");
                                                SetExpandOutput(1, true);
                                                System.Threading.Thread.Sleep((int)(double.Parse(InitCommonVars.g_ExpandOutputSec) * 1000));
                                                SetExpandOutput(1, false);
                                                while (--tmp > 0)
                                                {
                                                    if (GetExpandInput(4)) break;
                                                    System.Threading.Thread.Sleep(100);
                                                }
                                                if (tmp == 0)
                                                {
                                                    Form_popup.Show("容器到位失败,请检查...", 1);
                                                    InitCommonVars.g_MaterialMatchFlag = InitCommonVars.g_MaterialBatchMatchFlag = false;
                                                    break;
                                                }
                                                else
                                                {
                                                    Form_popup.Show("容器到位成功", 1);
                                                }
                                            }
                                            InitCommonVars.g_ContainerNum = nextContainer;
                                            ShowCurrentContainer();
                                        }

                                        // 使用完当前容器计算容器净重
                                        if (InitCommonVars.g_ContainerControl == "3" && !g_TaskProcess.IsNewContainer(InitCommonVars.g_ContainerNum))
                                        {
                                            // For a container already in use, the target weight is
                                            // checked against the container's net limits. A
                                            // warning not answered with Yes resets the match, but
                                            // the container stays assigned.
                                            Bucket_Status bucketStatus = g_TaskProcess.CheckBucketNet(InitCommonVars.g_MaterialWeight, ScaleUnit, InitCommonVars.g_ContainerInfo);
                                            if (bucketStatus == Bucket_Status.Bucket_Net_Light || bucketStatus == Bucket_Status.Bucket_Net_Heavy)
                                            {
                                                if (Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_CONTAINER_INVALID, POPUP_BUTTONS.OK) != DialogResult.Yes)
                                                    InitCommonVars.g_MaterialMatchFlag = InitCommonVars.g_MaterialBatchMatchFlag = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
                default:
                    // Keyboard shortcuts work when the barcode field does not have focus and the
                    // material is matched.
                    if (!TextBox1.Focused)
                    {
                        if (InitCommonVars.g_MaterialMatchFlag)
                        {
                            // "S" arms a two-key sequence. A following "2" or "3" sends virtual
                            // key 125 or 126, and any other second key just disarms the sequence.
                            if (e.KeyCode == Keys.S && ShortcutFlag == false)
                            {
                                ShortcutFlag = true;
                            }
                            else if (ShortcutFlag == true)
                            {
                                if (e.KeyCode == Keys.D2)
                                {
                                    InitCommonVars.SendVirtualKey_Down(125);
                                    InitCommonVars.SendVirtualKey_Up(125);
                                }
                                else if (e.KeyCode == Keys.D3)
                                {
                                    InitCommonVars.SendVirtualKey_Down(126);
                                    InitCommonVars.SendVirtualKey_Up(126);
                                }
                                ShortcutFlag = false;
                            }
                            else if (e.KeyCode == Keys.T)	// 皮重复核
                            {
                                // "T" sends an F4 press, the key of the F4 case, to reach the tare
                                // handling.
                                InitCommonVars.SendVirtualKey_Down(Constants.VK_F4);
                                InitCommonVars.SendVirtualKey_Up(Constants.VK_F4);
                            }
                        }
                    }
                    break;
            }
        }
    }
}
