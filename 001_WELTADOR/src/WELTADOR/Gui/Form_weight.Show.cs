/*
 * Refreshes the weighing screen for the task that g_TaskProcess currently points at.
 * ShowCurrentProcess first selects the scale the task needs and reads its display unit. It then
 * converts the target weight and tolerances into that unit and writes them into InitCommonVars
 * globals, which the Show* helpers read back to fill the labels. After that it prompts for
 * container changes, saves the task position for resuming, and drives the line valves.
 * RestoreCurrentProcess goes the other way: it reads the saved position, scale and tare from
 * shared data and moves the task and scale back to them. Because the helpers take their inputs
 * from the globals, ShowCurrentWeight has to run after the target and tolerances have been
 * computed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MtControls;
using DataAccess;
using InitGlobalVars;

namespace WELTADOR.Gui
{
    public partial class Form_weight : GuiBaseForm
    {

        /// <summary>
        /// Must run after g_TaskProcess has moved to a new task. Everything here reads
        /// CurrentTaskData, and PrevTaskData and NextTaskData decide whether the scale, labels,
        /// containers and line valves change.
        /// </summary>
        protected void ShowCurrentProcess()
        {
            string sDispBuf;
            #region 切换秤体
            // The scale is only handled when scales are configured and the material differs from
            // the previous task, or when there is no previous task.
            if (GetScaleCount() != 0
                && (g_TaskProcess.PrevTaskData == null || g_TaskProcess.PrevTaskData.MTFTaskMaterialEid != g_TaskProcess.CurrentTaskData.MTFTaskMaterialEid))
            {
                // When g_AutoScale is "0" no scale is selected; the else branch only reads the
                // display unit of whichever scale is active.
                if (!RestoreFlag && InitCommonVars.g_AutoScale != "0")
                {
                    //RestoreFlag要求:优化前台配方任务查询后启动页面逻辑(MT157700)
                    //在有恢复状态的情况下，该秤体值(ScaleUnit)由任务完成返回来调用的pGui.InvokeMethod(pGui.pAssemblyActiveForm, "SetScaleReady", ref args);
                    //"SetScaleReady"方法中调用，该方法中执行了RestoreCurrentProcess方法，固此处秤体切换不进行
                    int times1 = 10, iScaleNo = 1;
                    // Any used_scale value other than "Scale1".."Scale4", including null, leaves
                    // the default scale 1.
                    if (g_TaskProcess.CurrentTaskData.used_scale == "Scale1") iScaleNo = 1;
                    else if (g_TaskProcess.CurrentTaskData.used_scale == "Scale2") iScaleNo = 2;
                    else if (g_TaskProcess.CurrentTaskData.used_scale == "Scale3") iScaleNo = 3;
                    else if (g_TaskProcess.CurrentTaskData.used_scale == "Scale4") iScaleNo = 4;

                    // The pre-decrement runs the body at most 9 times, with 10 counted down to 1.
                    // A break leaves times1 above zero; running out leaves it at exactly 0, which
                    // the check below relies on.
                    for (; (times1 = times1 - 1) > 0; )
                    {
                        // The unit is read only once the wanted scale reports itself active. The
                        // 400 ms wait gives the display time to settle before ScaleUnit is taken;
                        // an empty unit counts as not ready and the loop goes on.
                        if (GetActiveScaleNo() == iScaleNo)
                        {
                            Thread.Sleep(400);
                            ScaleUnit = GetScaleDisplayUint();
                            if (ScaleUnit != "")
                                break;
                        }
                        else
                            DoScaleSelectCmd(iScaleNo, false);
                        Thread.Sleep(50);
                    }
                    // This is only reached with times1 == 0, meaning the wanted scale never became
                    // active with a non-empty unit. The operator is told to switch by hand and
                    // processing carries on.
                    if (times1 == 0)
                    {
                        Form_popup.ShowDialog("自动切换秤体失败,请手工切换秤体", POPUP_BUTTONS.OK);
                    }
                }
                else
                {
                    int times1 = 10;
                    // Polls the unit up to 9 times with no wait in between. ScaleUnit can stay
                    // empty, and then none of the unit conversions below apply.
                    while ((times1 = times1 - 1) > 0)
                    {
                        ScaleUnit = GetScaleDisplayUint();
                        if (ScaleUnit != "")
                            break;
                    }
                }
            }
            #endregion

            #region 配置更新后的处理
            // These globals are shared with the rest of the weighing flow. They are overwritten on
            // every refresh, so they always describe the current task.
            InitCommonVars.g_LastWeighMode = g_TaskProcess.GetLastWeighMode();
            InitCommonVars.g_WeighMode = g_TaskProcess.CurrentTaskData.weigh_mode;
            #region weigh_mode:100计数,21定比
            // Weight mode "100" is counting. Every other mode computes a target weight with
            // tolerances, in the scale's unit.
            if (InitCommonVars.g_WeighMode != 100.ToString())
            {
                InitCommonVars.g_MaterialWeight = g_TaskProcess.GetMaterialWeight().ToString();     //配料重
                // Trailing zeros are trimmed only when there is a dot, so "12.500" becomes "12.5"
                // and "12.0" becomes "12". Without the check, "100" would lose its zeros.
                if (InitCommonVars.g_MaterialWeight.IndexOf('.') > 0)
                {
                    InitCommonVars.g_MaterialWeight = InitCommonVars.g_MaterialWeight.TrimEnd('0');
                    InitCommonVars.g_MaterialWeight = InitCommonVars.g_MaterialWeight.TrimEnd('.');
                }
                InitCommonVars.g_MaterialErrorPos = weight_info_m.ChangeDataToD(g_TaskProcess.CurrentTaskData.material_error_pos).ToString();//正偏差
                InitCommonVars.g_MaterialErrorNeg = weight_info_m.ChangeDataToD(g_TaskProcess.CurrentTaskData.material_error_neg).ToString();//负偏差
                // Recipe unit "1" on a gram scale multiplies target and both tolerances by 1000;
                // recipe unit "0" on a kilogram scale divides them by 1000. Any other pair,
                // including an empty ScaleUnit, leaves the values unchanged.
                if (g_TaskProcess.CurrentTaskData.unit == "1" && ScaleUnit == "g")
                {
                    InitCommonVars.g_MaterialWeight = (weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialWeight) * 1000).ToString().Trim();
                    InitCommonVars.g_MaterialErrorPos = (weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialErrorPos) * 1000).ToString().Trim();
                    InitCommonVars.g_MaterialErrorNeg = (weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialErrorNeg) * 1000).ToString().Trim();
                }
                else if (g_TaskProcess.CurrentTaskData.unit == "0" && ScaleUnit == "kg")
                {
                    InitCommonVars.g_MaterialWeight = (weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialWeight) / 1000).ToString().Trim();
                    InitCommonVars.g_MaterialErrorPos = (weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialErrorPos) / 1000).ToString().Trim();
                    InitCommonVars.g_MaterialErrorNeg = (weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialErrorNeg) / 1000).ToString().Trim();
                }
                // With g_precision "1", the converted target is passed through GetScaleIncrements,
                // so the displayed target follows the scale's increment.
                if (InitCommonVars.g_precision == "1")    //按秤精度取整1kg
                {
                    InitCommonVars.g_MaterialWeight = GetScaleIncrements(weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialWeight)).ToString();
                }
                // g_offset "1" or "3" applies the positive tolerance rule and "2" or "3" the
                // negative one. With other values, the unit-converted recipe tolerances above are
                // kept.
                if (InitCommonVars.g_offset == "1" || InitCommonVars.g_offset == "3")   //取配方偏差正负控制
                {
                    // The null check short-circuits float.Parse. A missing or zero recipe
                    // tolerance falls back to the active scale's increment.
                    if (g_TaskProcess.CurrentTaskData.material_error_pos == null || float.Parse(g_TaskProcess.CurrentTaskData.material_error_pos) == 0)    //偏差为0,"例,配方偏差为0时,使用按每秤最小单位值"
                    {
                        InitCommonVars.g_MaterialErrorPos = GetScaleIncrement(GetActiveScaleNo()).ToString();
                    }   //原语句注释:根据每秤精度显示3/5/10
                    else
                    {
                        // The recipe tolerance, in recipe units, is compared with the scale
                        // increment converted to recipe units by convertUnit. Example: recipe unit
                        // "0", scale "g", increment 5 gives a factor of 1.0, so a recipe tolerance
                        // of 2 becomes "5", while 10 is kept and then unit-converted below.
                        if (float.Parse(g_TaskProcess.CurrentTaskData.material_error_pos) < GetScaleIncrement(GetActiveScaleNo()) * convertUnit(g_TaskProcess.CurrentTaskData.unit, ScaleUnit))        //配方的正偏差小于每秤最小的单位值
                        {
                            InitCommonVars.g_MaterialErrorPos = GetScaleIncrement(GetActiveScaleNo()).ToString();
                        }
                        else
                        {
                            // The recipe value is converted again here and not taken from the
                            // result above, because g_MaterialErrorPos may already hold the
                            // converted value. Converting from the raw recipe string avoids
                            // scaling it twice.
                            InitCommonVars.g_MaterialErrorPos = ((decimal)Convert.ToDouble(g_TaskProcess.CurrentTaskData.material_error_pos)).ToString();   //配方的正偏差大于每秤最小的单位值,则正偏差取配方值
                            if (g_TaskProcess.CurrentTaskData.unit == "1" && ScaleUnit == "g")   //单位的切换
                            {
                                InitCommonVars.g_MaterialErrorPos = (weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialErrorPos) * 1000).ToString().Trim();
                            }
                            else if (g_TaskProcess.CurrentTaskData.unit == "0" && ScaleUnit == "kg")
                            {
                                InitCommonVars.g_MaterialErrorPos = (weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialErrorPos) / 1000).ToString().Trim();
                            }
                        }
                    }
                }
                if (InitCommonVars.g_offset == "2" || InitCommonVars.g_offset == "3")
                {
                    // Same rule as for the positive side: a missing or zero negative tolerance
                    // falls back to the scale increment, and one below the increment is raised to
                    // it.
                    if (g_TaskProcess.CurrentTaskData.material_error_neg == null || float.Parse(g_TaskProcess.CurrentTaskData.material_error_neg) == 0)
                    {
                        InitCommonVars.g_MaterialErrorNeg = GetScaleIncrement(GetActiveScaleNo()).ToString();
                    }   //原语句注释:根据每秤精度显示3/5/10
                    else
                    {
                        if (float.Parse(g_TaskProcess.CurrentTaskData.material_error_neg) < GetScaleIncrement(GetActiveScaleNo()) * convertUnit(g_TaskProcess.CurrentTaskData.unit, ScaleUnit))        //配方的负偏差小于每秤最小的单位值
                        {
                            InitCommonVars.g_MaterialErrorNeg = GetScaleIncrement(GetActiveScaleNo()).ToString();
                        }
                        else
                        {
                            // As on the positive side, the raw recipe value is reconverted so the
                            // unit factor is applied only once.
                            InitCommonVars.g_MaterialErrorNeg = ((decimal)Convert.ToDouble(g_TaskProcess.CurrentTaskData.material_error_neg)).ToString();   //配方的负偏差大于每秤最小的单位值,则负偏差取配方值
                            if (g_TaskProcess.CurrentTaskData.unit == "1" && ScaleUnit == "g")   //单位的切换
                            {
                                InitCommonVars.g_MaterialErrorNeg = (weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialErrorNeg) * 1000).ToString().Trim();
                            }
                            else if (g_TaskProcess.CurrentTaskData.unit == "0" && ScaleUnit == "kg")
                            {
                                InitCommonVars.g_MaterialErrorNeg = (weight_info_m.ChangeDataToD(InitCommonVars.g_MaterialErrorNeg) / 1000).ToString().Trim();
                            }
                        }
                    }
                }
            }
            #endregion
            else//计数:界面显示为输入的计数值
            {
                //目前计数只支持按袋计数
                InitCommonVars.g_MaterialWeight = g_TaskProcess.GetMaterialBagQty().ToString();
                // A count target has no tolerance, so both sides are forced to "0".
                // ShowCurrentWeight then shows "-0"/"+0", or limits equal to the count.
                InitCommonVars.g_MaterialErrorPos = "0";
                InitCommonVars.g_MaterialErrorNeg = "0";
            }
            #region g_wh_loc
            // Location display applies only when g_wh_loc is "0"; otherwise the two labels keep
            // their current visibility.
            if (InitCommonVars.g_wh_loc == "0")
            {
                lb_curmat.Visible = true;
                lb_nextmat.Visible = true;
                showMat();
            }
            #endregion
            #region g_MaterialDisplay显示名称扩展
            // An empty g_MaterialDisplay uses the built-in format. Any other value is a template
            // that GetMaterialDisplayInfo expands for both the current and the next material.
            if (InitCommonVars.g_MaterialDisplay == "")
            {
                // g_HideWeight "0" shows code, name and phase; any other value shows the code
                // only.
                if (InitCommonVars.g_HideWeight == "0")
                {
                    String Label11  = LangString.Get(LANG_ID.FORM_WEIGHT_LABEL1_TEXT) + g_TaskProcess.CurrentTaskData.material_code + "(" + g_TaskProcess.CurrentTaskData.material_name + ")";
                    if (!String.IsNullOrEmpty(g_TaskProcess.CurrentTaskData.material_phase))
                        Label11 = LangString.Get(LANG_ID.FORM_WEIGHT_LABEL1_TEXT) + g_TaskProcess.CurrentTaskData.material_code + "(" + g_TaskProcess.CurrentTaskData.material_name + ")-" + g_TaskProcess.CurrentTaskData.material_phase;
                    this.Label1.Text = Label11;
                }
                else
                {
                    this.Label1.Text = LangString.Get(LANG_ID.FORM_WEIGHT_LABEL1_TEXT) + g_TaskProcess.CurrentTaskData.material_code;
                }
                // When there is no next task, Label2 shows the "none" text instead of a material.
                if (g_TaskProcess.NextTaskData == null)
                {
                    this.Label2.Text = LangString.Get(LANG_ID.FORM_WEIGHT_LABEL2_NONE);
                }
                else
                {
                    if (InitCommonVars.g_HideWeight == "0")
                    {
                        if (String.IsNullOrEmpty(g_TaskProcess.NextTaskData.material_phase))
                            this.Label2.Text = LangString.Get(LANG_ID.FORM_WEIGHT_LABEL2_TEXT) + g_TaskProcess.NextTaskData.material_code + "(" + g_TaskProcess.NextTaskData.material_name + ")";
                        else
                            this.Label2.Text = LangString.Get(LANG_ID.FORM_WEIGHT_LABEL2_TEXT) + g_TaskProcess.NextTaskData.material_code + "(" + g_TaskProcess.NextTaskData.material_name + ")-" + g_TaskProcess.NextTaskData.material_phase;
                    }
                    else
                        this.Label2.Text = LangString.Get(LANG_ID.FORM_WEIGHT_LABEL2_TEXT) + g_TaskProcess.NextTaskData.material_code;
                }
            }
            else
            {
                this.Label1.Text = LangString.Get(LANG_ID.FORM_WEIGHT_LABEL1_TEXT) + GetMaterialDisplayInfo(g_TaskProcess.CurrentTaskData);
                if (g_TaskProcess.NextTaskData == null)
                    this.Label2.Text = LangString.Get(LANG_ID.FORM_WEIGHT_LABEL2_NONE);
                else
                    this.Label2.Text = LangString.Get(LANG_ID.FORM_WEIGHT_LABEL2_TEXT) + GetMaterialDisplayInfo(g_TaskProcess.NextTaskData);
            }
            #endregion
            #region 分批显示
            String Form_Weight_LABEL3 = LangString.Get(LANG_ID.FORM_WEIGHT_LABEL3_TEXT);
            // Each of these three lines replaces the first remaining "%d", in order: column+1 "/"
            // array length, then row+1, then the total batch count. Example: "A%d B%d C%d" with
            // col 0, length 5, raw 2 and total 4 gives "A1/5 B3 C4". A template with fewer
            // placeholders leaves the rest untouched.
            Form_Weight_LABEL3 = Form_Weight_LABEL3.IndexOf("%d") < 0 ? Form_Weight_LABEL3 : Form_Weight_LABEL3.Substring(0, Form_Weight_LABEL3.IndexOf("%d")) + (g_TaskProcess.PeiliaoInfoArray_col + 1) + "/" + g_TaskProcess.PeiliaoInfoArray.Length + Form_Weight_LABEL3.Substring(Form_Weight_LABEL3.IndexOf("%d") + 2);
            Form_Weight_LABEL3 = Form_Weight_LABEL3.IndexOf("%d") < 0 ? Form_Weight_LABEL3 : Form_Weight_LABEL3.Substring(0, Form_Weight_LABEL3.IndexOf("%d")) + (g_TaskProcess.PeiliaoInfoArray_raw + 1) + Form_Weight_LABEL3.Substring(Form_Weight_LABEL3.IndexOf("%d") + 2);
            Form_Weight_LABEL3 = Form_Weight_LABEL3.IndexOf("%d") < 0 ? Form_Weight_LABEL3 : Form_Weight_LABEL3.Substring(0, Form_Weight_LABEL3.IndexOf("%d")) + InitCommonVars.g_TaskTotalBatch + Form_Weight_LABEL3.Substring(Form_Weight_LABEL3.IndexOf("%d") + 2);
            this.Label3.Text = Form_Weight_LABEL3;
            #endregion
            // These helpers read the globals set above, so they must come after the weight,
            // tolerance and unit handling.
            ShowProductBatch();
            ShowCurrentWeight();
            ShowRepeatWeight();
            ShowCurrentContainer();
            #endregion

            #region 显示容器更换信息
            // Container-change prompts are only shown when g_PrintLabel is "4".
            if (InitCommonVars.g_PrintLabel == "4")
            {
                // The first condition is a change of phase, judged by the first character of
                // material_phase. It needs a previous task and non-empty phases on both tasks.
                // With the next container different from the current one, it leads to a container
                // change.
                if (g_TaskProcess.PrevTaskData != null
                    && g_TaskProcess.CurrentTaskData.material_phase.Length > 0
                    && g_TaskProcess.PrevTaskData.material_phase.Length > 0
                    && g_TaskProcess.CurrentTaskData.material_phase.Substring(0, 1) != g_TaskProcess.PrevTaskData.material_phase.Substring(0, 1)
                    && g_TaskProcess.GetNextContainer(false) != InitCommonVars.g_ContainerNum)
                {
                    // result starts as Yes. When g_ContainerControl is not "0" the popup only has
                    // OK, so the change always goes ahead; with "0" the operator may decline.
                    DialogResult result = DialogResult.Yes;
                    if (InitCommonVars.g_ContainerControl == "0")
                    {
                        result = Form_popup.ShowDialog("相不一致,请确认是否更换容器?", POPUP_BUTTONS.OKCancel);
                    }
                    else
                    {
                        Form_popup.ShowDialog("相不一致,请务必更换容器!", POPUP_BUTTONS.OK);
                    }
                    if (result == DialogResult.Yes)
                    {
                        // The current container is cleared first. Only with g_ContainerControl "0"
                        // is a label queued (unless g_check_container is "1") and the next
                        // container taken. Otherwise g_ContainerNum stays empty.
                        InitCommonVars.g_ContainerNum = "";
                        if (InitCommonVars.g_ContainerControl == "0")
                        {
                            if (InitCommonVars.g_check_container != "1")//写标签
                                PrintProcess.printProcess.AddPrintData(InitCommonVars.g_WeightInfoArray, false, -1);
                            InitCommonVars.g_ContainerNum = g_TaskProcess.GetNextContainer(false);
                        }
                        if (InitCommonVars.g_ExpandOutput.IndexOf("D4") >= 0)//报警:容器不对，请检查
                        {
                            SetExpandOutput(4, true);
                            // Expansion output 4 is held on for g_ExpandOutputSec seconds, for
                            // example "1.5" gives 1500 ms. The wait blocks the calling thread, so
                            // the screen does not respond during it.
                            Thread.Sleep((int)(double.Parse(InitCommonVars.g_ExpandOutputSec) * 1000));
                            SetExpandOutput(4, false);
                        }
                        ShowCurrentContainer();
                    }
                }
                else if (InitCommonVars.g_Mix_Type == "2" || InitCommonVars.g_Mix_Type == "12")//复合料弹幕策略2:， 同一容器内的单色物料必须同分组否则y换桶提示
                {
                    // Used only when the phase rule did not fire: a change of material group
                    // between consecutive tasks suggests a new container, and the operator may
                    // decline.
                    if (g_TaskProcess.PrevTaskData != null && g_TaskProcess.CurrentTaskData.MGroup != g_TaskProcess.PrevTaskData.MGroup)
                    {
                        DialogResult result = DialogResult.Yes;
                        result = Form_popup.ShowDialog("建议换桶?", POPUP_BUTTONS.OKCancel);
                        if (result == DialogResult.Yes)
                        {
                            InitCommonVars.g_ContainerNum = "";
                            if (InitCommonVars.g_ContainerControl == "0")
                            {
                                if (InitCommonVars.g_check_container != "1")//写标签
                                    PrintProcess.printProcess.AddPrintData(InitCommonVars.g_WeightInfoArray, false, -1);
                                InitCommonVars.g_ContainerNum = g_TaskProcess.GetNextContainer(false);
                            }
                            if (InitCommonVars.g_ExpandOutput.IndexOf("D4") >= 0)//报警:容器不对，请检查
                            {
                                SetExpandOutput(4, true);
                                Thread.Sleep((int)(double.Parse(InitCommonVars.g_ExpandOutputSec) * 1000));
                                SetExpandOutput(4, false);
                            }
                            ShowCurrentContainer();
                        }
                    }
                }
            }
            #endregion

            #region 记录当前任务参数
            // Saves task id, row, column, active scale and tare in the same order that
            // RestoreCurrentProcess checks its keys ar0101–ar0105. RENEW and MIX formulas are not
            // saved.
            if (FormulaType != FORMULA.RENEW && FormulaType != FORMULA.MIX)
                InitCommonVars.SaveCurrentTaskPara(InitCommonVars.g_TaskId
                    , g_TaskProcess.PeiliaoInfoArray_raw
                    , g_TaskProcess.PeiliaoInfoArray_col
                    , GetActiveScaleNo(), float.Parse(GetScaleDisplayTare()));
            #endregion

            // On a restore, the material match is reset with false instead of true.
            if (RestoreFlag)
                ResetMaterialMatch(false);
            else
                ResetMaterialMatch(true);

            #region 线体相关动作
            bool line1 = false, line2 = false;
            // Line valves are only switched when the material code changes, or on the first task.
            if (g_TaskProcess.PrevTaskData == null || g_TaskProcess.PrevTaskData.material_code != g_TaskProcess.CurrentTaskData.material_code)//换配料与上一次配料不一致重新切换
            {
                if (InitCommonVars.g_Line1Setup == "1" && g_TaskProcess.CurrentTaskData.position != null)
                {
                    String pos = PlcProcess.Line1Position(g_TaskProcess.CurrentTaskData.position.position_id);
                    PlcProcess.LineSendCmd(pos, "001");//线体1切换阀门
                    if (InitCommonVars.g_line_bucket == "1")
                    {
                        float[] bucketInfo = new float[4];
                        position_info.Get(g_TaskProcess.CurrentTaskData.position.position_id, ref bucketInfo[0], ref bucketInfo[1], ref bucketInfo[2], ref bucketInfo[3]);
                        // bucketInfo[1] is compared with the converted target: when it is smaller,
                        // line1 is set and the "bucket short" text is added. A positive
                        // getUnSafe() sets line2, which adds the "safety stock short" text.
                        if (bucketInfo[1] < float.Parse(InitCommonVars.g_MaterialWeight)) line1 = true;
                        if (position_info.getUnSafe() > 0) line2 = true;
                    }
                    if (InitCommonVars.g_Line2Setup != "0" && raw_bak != g_TaskProcess.PeiliaoInfoArray_raw)
                        Thread.Sleep(500);
                }
            }
            if (InitCommonVars.g_Line2Setup != "0" && raw_bak != g_TaskProcess.PeiliaoInfoArray_raw)
            {
                raw_bak = g_TaskProcess.PeiliaoInfoArray_raw;
                PlcProcess.LineSendCmd((raw_bak + 1).ToString().PadLeft(3, '0'), "002");//线体2切换阀门
            }
            #endregion

            #region 显示半自动工艺提示
            if (g_TaskProcess.CurrentTaskData.process_prop == "2")
            {
                // Label5 is set only for process_prop "2"; otherwise it keeps its current text.
                // The shortage texts below are appended to whatever Label5 holds.
                Label5.Text = LangString.Get(LANG_ID.FORM_WEIGHT_LABEL5_SEMIAUTO1);
            }
            String textLackLine = "/当前桶位不足";
            String textLackSafe = "/安全库存不足";
            // Language "1" replaces the built-in texts with UI strings, but only where those
            // strings are not empty.
            if (InitCommonVars.g_Language == "1")
            {
                String tmpText = LangString.GetUi("weight.containlack");
                if (!String.IsNullOrEmpty(tmpText))
                {
                    textLackLine = tmpText;
                }
                tmpText = LangString.GetUi("weight.safelack");
                if (!String.IsNullOrEmpty(tmpText))
                {
                    textLackSafe = tmpText;
                }
            }
            this.Label5.Text += line1 ? textLackLine : "";
            this.Label5.Text += line2 ? textLackSafe : "";
            #endregion
            // The material inventory state list is replaced with an empty one at the end of each
            // refresh.
            MaterialStateList = new List<MaterialInventoryState>();


        }
        /// <summary>
        /// Returns the factor that turns a value in the scale's unit into the recipe's unit. Recipe
        /// unit "0" with scale "kg" (any case) gives 1000. Any other recipe unit with scale "g"
        /// gives 0.001. Every other pair, or an empty or null argument, gives 1.0.
        /// </summary>
        private double convertUnit(String unit1, String unit2)
        {
            if (String.IsNullOrEmpty(unit1) || String.IsNullOrEmpty(unit2))
            {
                return 1.0;
            }
            else
            {
                switch (unit1)
                {
                    case "0":
                        if (unit2.ToLower() == "kg")
                        {
                            return 1000.0;
                        }
                        break;
                    default:
                        if (unit2.ToLower() == "g")
                        {
                            return 0.001;
                        }
                        break;
                }
                return 1.0;
            }
        }
        /// <summary>
        /// Expands the g_MaterialDisplay template letter by letter: C code, M name, P phase, B
        /// batch, N weight, T cata. Other characters are copied as they are, so "C-M" gives
        /// "code-name". A null task gives an empty string.
        /// </summary>
        private string GetMaterialDisplayInfo(TaskInfo task)
        {
            char[] ss = InitCommonVars.g_MaterialDisplay.ToCharArray();
            String str = "";
            if (task != null)
            {
                foreach (char c in ss)
                {
                    if (c == 'C') str += task.material_code;
                    else if (c == 'M') str += task.material_name;
                    else if (c == 'P') str += task.material_phase;
                    else if (c == 'B') str += task.material_batch;
                    else if (c == 'N') str += task.material_weight;
                    else if (c == 'T') str += task.cata;
                    else str += c;
                }
            }
            return str;
        }
        #region ShowProductBatch
        /// <summary>
        /// When called off the UI thread, it queues itself with BeginInvoke and returns at once.
        /// The labels are then updated later on the UI thread, not before the caller continues.
        /// </summary>
        private void ShowProductBatch()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new ShowProductBatchDelegate(ShowProductBatch));
                return;
            }
            // With no batch on the task line, the batch comes from the task head. The head's list
            // is indexed by the current row only when it holds at least TaskTotalBatch entries;
            // otherwise g_ProductBatch keeps its previous value.
            if (string.IsNullOrEmpty(this.g_TaskProcess.CurrentTaskData.product_batch) && InitCommonVars.g_CurrentTaskHead != null)
            {
                if (this.FormulaType == FORMULA.MIX && InitCommonVars.g_CurrentTaskHead.Product_Batch.Count > int.Parse(InitCommonVars.g_ProductQry))
                {
                    InitCommonVars.g_ProductBatch = InitCommonVars.g_cur_MixTask.w01_var_batch;
                }
                else
                {
                    if (InitCommonVars.g_CurrentTaskHead.Product_Batch.Count >= this.g_TaskProcess.TaskTotalBatch)
                    {
                        InitCommonVars.g_ProductBatch = InitCommonVars.g_CurrentTaskHead.Product_Batch[this.g_TaskProcess.PeiliaoInfoArray_raw].Trim();
                    }
                }
            }
            else
            {
                // For non-MIX formulas, a comma-separated batch list (comma not at position 0) is
                // split after removing CRLF. The row-th entry is taken when there are at least
                // TaskTotalBatch entries: "B1,B2,B3" with raw 1 and total 3 gives "B2".
                if (this.FormulaType != InitGlobalVars.FORMULA.MIX)
                {
                    InitCommonVars.g_ProductBatch = this.g_TaskProcess.CurrentTaskData.product_batch;
                    if (InitCommonVars.g_ProductBatch.IndexOf(",") > 0)
                    {
                        string[] product_batchArr = InitCommonVars.g_ProductBatch.Replace("\r\n", "").Split(new char[] { ',' });
                        if (this.FormulaType == InitGlobalVars.FORMULA.MIX && product_batchArr.GetLength(0) > int.Parse(InitCommonVars.g_ProductQry))
                        {
                            InitCommonVars.g_ProductBatch = product_batchArr[int.Parse(InitCommonVars.g_ProductQry)];
                        }
                        else
                        {
                            if (product_batchArr.GetLength(0) >= this.g_TaskProcess.TaskTotalBatch)
                            {
                                InitCommonVars.g_ProductBatch = product_batchArr[this.g_TaskProcess.PeiliaoInfoArray_raw].Trim();
                            }
                        }
                    }
                }
            }
            // For MIX formulas, the mix task's batch always wins, whichever branch ran above.
            if (this.FormulaType == InitGlobalVars.FORMULA.MIX)
            {
                InitCommonVars.g_ProductBatch = InitCommonVars.g_cur_MixTask.w01_var_batch;
            }
            this.Label4.Text = "任务单号:" + InitCommonVars.g_TaskId;
            this.Label18.Text = InitCommonVars.g_ProcessName;
        }
        #endregion
        /// <summary>
        /// Fills the target label (Label12) and the lower and upper labels (Label11, Label13) from
        /// the globals computed in ShowCurrentProcess. The tolerances must already be in the
        /// scale's unit.
        /// </summary>
        protected void ShowCurrentWeight()
        {
            string weight_display_mode = InitCommonVars.GetWeightDisplayMode();
            // g_HideWeight "3" or "4" hides the exact target and shows only an upper bound,
            // "<limit".
            if (InitCommonVars.g_HideWeight == "3" || InitCommonVars.g_HideWeight == "4")
            {
                double weight_limit = double.Parse(InitCommonVars.g_MaterialWeight);
                // For gram scales, or targets of 10 kg or more in the scale's unit, the limit is
                // about 1.2 times the target, rounded up at the target's leading digit. Example:
                // 250 is divided to 0.25 with 3 digits, 0.25 × 12 = 3, ceil 3 × 10² = 300, shown
                // as "<300". A target of 37 gives ceil(4.44) × 10 = 50.
                if (ScaleUnit == "g" || weight_limit >= InitCommonVars.ConvertWeight(10, "kg", ScaleUnit))
                {
                    double digit_num = 0;
                    while (weight_limit >= 1)
                    {
                        weight_limit /= 10;
                        digit_num += 1;
                    }
                    weight_limit = Math.Ceiling(weight_limit * 12) * Math.Pow(10, digit_num - 1);
                }
                else
                {   //10kg以下的称量范围，以小于12为标准
                    // Below 10 kg the limit steps up through 1, 3, 5 and 10 kg, all in the scale's
                    // unit via ConvertWeight. Example: 4 kg is at least 3 kg, so the limit is 5
                    // kg.
                    if (weight_limit >= InitCommonVars.ConvertWeight(5, "kg", ScaleUnit))
                        weight_limit = InitCommonVars.ConvertWeight(10, "kg", ScaleUnit);
                    else if (weight_limit >= InitCommonVars.ConvertWeight(3, "kg", ScaleUnit))
                        weight_limit = InitCommonVars.ConvertWeight(5, "kg", ScaleUnit);
                    else if (weight_limit >= InitCommonVars.ConvertWeight(1, "kg", ScaleUnit))
                        weight_limit = InitCommonVars.ConvertWeight(3, "kg", ScaleUnit);
                    else
                        weight_limit = InitCommonVars.ConvertWeight(1, "kg", ScaleUnit);
                }
                Label12.Text = string.Format("<{0}", weight_limit);
                Label11.Text = "-" + InitCommonVars.g_MaterialErrorNeg;
                Label13.Text = "+" + InitCommonVars.g_MaterialErrorPos;
                // A positive integer display mode hides the bound label while the tolerance labels
                // stay visible.
                if (InitCommonVars.IsInteger(weight_display_mode) && int.Parse(weight_display_mode) > 0)
                    Label12.Visible = false;
                else
                    Label12.Visible = true;
            }
            else
            {
                // A positive integer display mode shows absolute limits: target 100 with
                // tolerances 2 and 3 shows 98 and 103. Otherwise the tolerances are shown as
                // relative "-2" and "+3". double.Parse needs numeric globals here.
                if (InitCommonVars.IsInteger(weight_display_mode) && int.Parse(weight_display_mode) > 0)
                {
                    Label12.Text = InitCommonVars.g_MaterialWeight;
                    this.Label11.Text = (double.Parse(InitCommonVars.g_MaterialWeight)
                        - double.Parse(InitCommonVars.g_MaterialErrorNeg)).ToString();
                    this.Label13.Text = (double.Parse(InitCommonVars.g_MaterialWeight)
                        + double.Parse(InitCommonVars.g_MaterialErrorPos)).ToString();
                }
                else
                {
                    Label12.Text = InitCommonVars.g_MaterialWeight;
                    Label11.Text = "-" + InitCommonVars.g_MaterialErrorNeg;
                    Label13.Text = "+" + InitCommonVars.g_MaterialErrorPos;
                }
            }
        }
        /// <summary>
        /// Visibility is only toggled when it differs from what g_SingleRepeatWeight "3" asks for.
        /// The running total text is refreshed on every call.
        /// </summary>
        protected void ShowRepeatWeight()
        {
            if (InitCommonVars.g_SingleRepeatWeight == "3" && Label15.Visible == false)
                Label15.Visible = true;
            else if (InitCommonVars.g_SingleRepeatWeight != "3" && Label15.Visible == true)
                Label15.Visible = false;
            Label15.Text = string.Format("累计总重:{0}", g_TaskProcess.RepeatWeight);
        }
        /// <summary>
        /// The container label is shown when g_PrintLabel is "4" or container control is on, and
        /// hidden when neither holds.
        /// </summary>
        protected void ShowCurrentContainer()
        {
            if ((InitCommonVars.g_PrintLabel == "4" || InitCommonVars.g_ContainerControl != "0") && Label14.Visible == false)
                Label14.Visible = true;
            else if (InitCommonVars.g_PrintLabel != "4" && InitCommonVars.g_ContainerControl == "0" && Label14.Visible == true)
                Label14.Visible = false;
            string containerNum = "当前容器:{0}";
            if (InitCommonVars.g_Language == "1")
            {
                String tmpText = LangString.GetUi("weight.contain");
                if (!String.IsNullOrEmpty(tmpText))
                {
                    containerNum = tmpText;
                }
            }
            Label14.Text = string.Format(containerNum, InitCommonVars.g_ContainerNum);
            // g_check_container "1" forces the label visible and shows the form's cur_container
            // instead of the global container number.
            if (InitCommonVars.g_check_container == "1")
            {
                Label14.Visible = true;
                Label14.Text = string.Format(containerNum, this.cur_container);
            }
        }
        /// <summary>
        /// The built-in key list has 18 entries. A non-empty "Form_weight:Key" config value
        /// replaces it completely, split on commas.
        /// </summary>
        protected void ShowCurrentSoftKey()
        {
            List<string> softKeyArray = new List<string>() { "关闭.PNG", "上一个.PNG", "下一个.PNG", "数字.PNG", "清皮.PNG", "秤台.PNG", "清零.PNG", "去皮.PNG",
                    "打印.PNG", "信息.PNG", "换包.PNG", "换容器.PNG", "详情", "补打.PNG", "", "选择.PNG", "备料.PNG","打印.PNG"};
            string tmp = MFSConfig.Get("Form_weight:Key");
            if (!string.IsNullOrEmpty(tmp))
                softKeyArray = tmp.Split(',').ToList();
            // With g_PrintLabel "4", any "BREAKPACKAGE.PNG" key is renamed "TONG_REPLACE.PNG".
            // That name is mapped to the same code as "换容器.PNG", so it acts as the
            // container-change key.
            if (InitCommonVars.g_PrintLabel == "4")//弹幕显示切换到弹幕处理
            {
                for (int i = 0; i < softKeyArray.Count; i++)
                {
                    if (softKeyArray[i] == "BREAKPACKAGE.PNG")
                        softKeyArray[i] = "TONG_REPLACE.PNG";
                }
            }
            softKeyControl1.SetFormSoftKeys(softKeyArray, this.Form_weight_KeyUp);
            // Each key image name is mapped to the byte code the control reports. "详情" and
            // "PROGRESSBAR.PNG" share 127, and the empty entry in the default list has no code.
            softKeyControl1.SoftkeyMap = new Dictionary<string, byte>()
            {
                {"关闭.PNG",112},
                {"上一个.PNG",113},
                {"下一个.PNG",114},
                {"数字.PNG",115},
                {"清皮.PNG",116},
                {"秤台.PNG",117},
                {"清零.PNG",118},
                {"去皮.PNG",119},
                {"打印.PNG",120},
                {"信息.PNG",124},
                {"换包.PNG",125},
                {"换容器.PNG",126},
                {"PROGRESSBAR.PNG",127},
                {"详情",127},
                {"补打.PNG",128},
                {"学习.PNG",129},
                {"选择.PNG",130},
                {"备料.PNG",131},
                {"库存.PNG",132},
                {"TONG_REPLACE.PNG",126}
            };
        }
        /// <summary>
        /// Returns true only when the saved task id equals g_TaskId, the four saved values are
        /// numeric and Goto accepts the saved row and column. Otherwise nothing is changed and it
        /// returns false.
        /// </summary>
        private bool RestoreCurrentProcess()
        {
            string ar0101 = GetSharedData("ar0101");
            string ar0102 = GetSharedData("ar0102");
            string ar0103 = GetSharedData("ar0103");
            string ar0104 = GetSharedData("ar0104");
            string ar0105 = GetSharedData("ar0105");
            if (ar0101 == InitCommonVars.g_TaskId && InitCommonVars.IsNumber(ar0102) && InitCommonVars.IsNumber(ar0103)
                && InitCommonVars.IsNumber(ar0104) && InitCommonVars.IsNumber(ar0105))
            {
                if (g_TaskProcess.Goto(int.Parse(ar0102), int.Parse(ar0103)))
                {
                    // The saved scale is selected only when it differs from the active one. The
                    // wait then polls every 50 ms and gives up after 20 polls, about 1 s.
                    if (int.Parse(ar0104) != GetActiveScaleNo())
                    {
                        DoScaleSelectCmd(int.Parse(ar0104), false);
                        int times1 = 20;
                        for (; int.Parse(ar0104) != GetActiveScaleNo(); )
                        {
                            Thread.Sleep(50);
                            if ((times1 = times1 - 1) == 0)
                                break;
                        }
                    }
                    // The saved tare is applied even if the scale switch timed out, so it goes to
                    // whichever scale is active at that point.
                    DoScaleKeyboardTare(ar0105, false);
                    return true;
                }
            }
            return false;
        }
    }
}
