/*
 * Checks a list of weighing warnings against shared settings in InitCommonVars and the scale's
 * state, and reports the first one that applies in a popup, a log entry and a red LED; if none
 * applies it shows a green LED. It also fills two labels with storage-location strings for the
 * current and next task's material, which it fetches from a server query and turns into text. The
 * warnings are checked in the order the caller lists them, so that list order decides which
 * message wins.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.OleDb;
using DataAccess;
using WELTADOR.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WELTADOR.Server;
using InitGlobalVars;

namespace WELTADOR.Gui
{
    public partial class Form_weight : GuiBaseForm
    {
        /// <summary>
        /// Returns true when one of the listed warnings applies and false otherwise, including for
        /// an empty list; tip is added to the end of whichever message is chosen.
        /// </summary>
        bool AssertWarning(List<FORMULA_WARNING> warning, string tip)
        {
            // 异常信息提示
            string message = "";
            // The check at the end of each pass stops the loop at the first warning whose
            // condition holds, so later warnings are never looked at.
            foreach (FORMULA_WARNING one in warning)
            {
                switch (one)
                {
                    case FORMULA_WARNING.MATERIAL_MATCH_OK:
                        // A match setting of "0" turns material matching off; this warning needs
                        // matching on and the match flag already set.
                        if (InitCommonVars.g_MaterialMatch != "0" && InitCommonVars.g_MaterialMatchFlag)
                            message = LangString.Get(LANG_ID.FORM_POPUP_MATERIALCHECKED_CAPTION) + tip;
                        break;
                    case FORMULA_WARNING.MATERIAL_MATCH_FAIL:
                        // The batch check is reached only when the material branch does not apply,
                        // so a failed material match takes priority over a failed batch match.
                        if (!InitCommonVars.g_MaterialMatchFlag && InitCommonVars.g_MaterialMatch != "0")
                            message = LangString.Get(LANG_ID.FORM_POPUP_MATERIALUNCHECK_CAPTION) + tip;
                        else if (!InitCommonVars.g_MaterialBatchMatchFlag && InitCommonVars.g_MaterialBatchMatch != "0")
                            message = LangString.Get(LANG_ID.FORM_POPUP_BATCHUNCHECK_CAPTION) + tip;
                        break;
                    case FORMULA_WARNING.IN_CHANGE_BATCH:
                        if (InitCommonVars.g_ChangeBatchFlag && InitCommonVars.g_ChangeBatch == "1")
                            message = LangString.Get(LANG_ID.FORM_POPUP_INCHANGEBATCH_CAPTION) + tip;
                        break;
                    case FORMULA_WARNING.IN_BREAK_PACKAGE:
                        // && binds tighter than ||, so there are two cases: mode "1" with any
                        // count above zero, or mode "2" with a weight array whose length differs
                        // from the count, e.g. length 3 and count 2.
                        if ((InitCommonVars.g_BreakPackage == "1") && (InitCommonVars.g_BreakPackageCount > 0) ||
                            (InitCommonVars.g_BreakPackage == "2") && (InitCommonVars.g_BreakWeight != null) && (InitCommonVars.g_BreakPackageCount != InitCommonVars.g_BreakWeight.Length))
                            message = LangString.Get(LANG_ID.FORM_POPUP_INBREAKPACKAGE_CAPTION) + tip;
                        break;
                    case FORMULA_WARNING.IN_RENEW_FORMULA:
                        if (this.FormulaType == InitGlobalVars.FORMULA.RENEW)
                            message = LangString.Get(LANG_ID.FORM_POPUP_INREFORMULA_CAPTION) + tip;
                        break;
                    // This case never sets a message, so the loop goes on to the next warning.
                    case FORMULA_WARNING.IN_AUTO_FORMULA:
                        break;
                    case FORMULA_WARNING.CHANGE_BATCH_OVER:
                        // IsNumber is checked first so int.Parse does not throw, and "0" turns the
                        // limit off; e.g. max "5" with count 5 warns.
                        if (InitCommonVars.g_ChangeBatchMaxCount != "0" && InitCommonVars.IsNumber(InitCommonVars.g_ChangeBatchMaxCount))
                            if (InitCommonVars.g_ChangeBatchCount >= int.Parse(InitCommonVars.g_ChangeBatchMaxCount.Trim()))
                                message = LangString.Get(LANG_ID.FORM_POPUP_CHANGEBATCH_MAX) + tip;
                        break;
                    case FORMULA_WARNING.USER_GRADE_ERROR:
                        // The grade is compared with a fixed literal string, and only when the
                        // repeat-weigh grade setting is "1".
                        if (InitCommonVars.g_UserGrade != "管理员" && InitCommonVars.g_RepeatWeightGrade == "1")
                            message = LangString.Get(LANG_ID.FORM_POPUP_GRADEERROR_CAPTION) + tip;
                        break;
                    case FORMULA_WARNING.REACH_TARGET_OK:
                        // The progress label's back colour stands for the weighing state: index 1
                        // is compared here, 2 for over target and 0 for under target.
                        if (((InitCommonVars.g_MaterialMatch != "0" && InitCommonVars.g_MaterialMatchFlag) ||
                            (InitCommonVars.g_MaterialBatchMatch != "0" && InitCommonVars.g_MaterialBatchMatchFlag)) && IsScaleNetMode() && Label21.BackColor == InitCommonVars.GetProgressBarColor(1))
                            message = LangString.Get(LANG_ID.FORM_POPUP_REACHTARGET_CAPTION) + tip;
                        break;
                    case FORMULA_WARNING.REACH_TARGET_OVER:
                        if (Label21.BackColor == InitCommonVars.GetProgressBarColor(2))
                            message = LangString.Get(LANG_ID.FORM_POPUP_OVERTARGET_CAPTION) + tip;
                        break;
                    case FORMULA_WARNING.REACH_TARGET_UNDER:
                        if (Label21.BackColor == InitCommonVars.GetProgressBarColor(0))
                            message = LangString.Get(LANG_ID.FORM_POPUP_UNDERTARGET_CAPTION) + tip;
                        break;
                    case FORMULA_WARNING.SCALE_TARE_FAIL:
                        // Makeup weighing is left out, and weigh_mode is compared with the enum
                        // member's name as text.
                        if (!IsScaleNetMode() &&
                            g_TaskProcess.CurrentTaskData.weigh_mode != WEIGH_MODE.MAKEUP_WEIGH.ToString())
                            message = LangString.Get(LANG_ID.FORM_POPUP_NOTARE_CAPTION) + tip;
                        break;
                    case FORMULA_WARNING.SCALE_TARE_OK:
                        if (IsScaleNetMode())
                            message = "已去皮重," + tip;
                        break;
                    case FORMULA_WARNING.SCALE_IS_MOTION:
                        if (IsScaleMotion())
                            message = LangString.Get(LANG_ID.FORM_POPUP_SCALEMOTION_CAPTION) + tip;
                        break;
                    case FORMULA_WARNING.SCALE_CAPACITY_OVER:
                        if (IsScaleOverCapacity())
                            message = LangString.Get(LANG_ID.FORM_POPUP_SCALEOVER_CAPTION) + tip;
                        break;
                    case FORMULA_WARNING.SCALE_ZERO_UNDER:
                        if (IsScaleUnderZero())
                            message = LangString.Get(LANG_ID.FORM_POPUP_SCALEUNDERZERO_CAPTION) + tip;
                        break;
                    case FORMULA_WARNING.SCALE_STATUS_INVALID:
                        if (IsScaleInvalidStatus())
                            message = LangString.Get(LANG_ID.FORM_POPUP_SCALEINVALID_CAPTION) + tip;
                        break;
                    case FORMULA_WARNING.IS_PACKAGE_WEIGH:
                        // The weigh mode is stored as text and compared with the enum names; the
                        // two package modes give different messages.
                        if (InitCommonVars.g_WeighMode == WEIGH_MODE.PACKAGE_WEIGH.ToString())
                            message = LangString.Get(LANG_ID.FORM_POPUP_INPACKAGEWEIGH_CAPTION) + tip;
                        else if (InitCommonVars.g_WeighMode == WEIGH_MODE.XUPACKAGEWEIGH.ToString())
                            message = "整包去重中," + tip;
                        break;
                }
                if (!string.IsNullOrEmpty(message))
                    break;
            }
            if (!string.IsNullOrEmpty(message))
            {
                // warning
                ShowWarningLed(WARNLED.LED_RED);
                // The dialog is modal, so the log entry below is written only after the user
                // closes it.
                Form_popup.ShowDialog(message, POPUP_BUTTONS.OK);
                // message already ends with tip, so the logged text carries tip twice; the last
                // argument is true only when the mode is "Online" and the online flag is set.
                DataAccess.log_info.Insert(new LogInfo("配料管理", string.Format("{0},{1}", message, tip), InitCommonVars.g_Select_User, InitCommonVars.g_Select_Check_User), true, "Online" == InitCommonVars.g_OnOffLine && InitCommonVars.g_OnOffLineFlag);
                return true;
            }
            else
            {
                // A green LED is also shown when the list is empty or no condition held.
                ShowWarningLed(WARNLED.LED_GREEN);
                return false;
            }
        }

        private void softKeyControl1_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Fills lb_curmat for the current task and lb_nextmat for the next task, or clears
        /// lb_nextmat when there is no next task; any exception clears both labels and is logged.
        /// </summary>
        private void showMat()
        {
            try
            {
                var materialCode = g_TaskProcess.CurrentTaskData.material_code; 
                // list handles its own failures and returns what it has collected, so a failed
                // query shows as an empty or partial label.
                List<string> wh = list(materialCode);
                lb_curmat.Text = "";
                for (int i=0;i<wh.Count;i++)
                {
                    if(i == wh.Count-1)
                    {
                        lb_curmat.Text += wh[i];
                    }
                    else
                    {
                        // A separator goes after every entry except the last, e.g. ["A","B"]
                        // becomes "A|B".
                        lb_curmat.Text += wh[i] + '|';
                    }  
                }

                if(g_TaskProcess.NextTaskData == null)
                {
                    lb_nextmat.Text = "";
                }
                else
                {
                    var materialCodenx = g_TaskProcess.NextTaskData.material_code;
                    List<string> whnx = list(materialCodenx);
                    lb_nextmat.Text = "";
                    for (int i = 0; i < whnx.Count; i++)
                    {
                        if (i == whnx.Count - 1)
                        {
                            lb_nextmat.Text += whnx[i];
                        }
                        else
                        {
                            lb_nextmat.Text += whnx[i] + '|';
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                lb_curmat.Text = "";
                lb_nextmat.Text = "";
                DataAccess.Log.WriteLog("显示库位失败", ex.ToString());
            }
        }

        //库存优先级
        private List<string> list(string code)
        {
            // Returns location strings in the order the server sends them, with runs of equal
            // neighbouring entries reduced to one.
            List<string> wh = new List<string>();
            try
            {
                string item_name, wh_code, loc, temp;
                bool half;

                // Builds the form body "id_qry=inv21_order_wh&id_item=<code>"; code is inserted as
                // it is, without encoding.
                string id_qry = string.Format("id_qry={0}", "inv21_order_wh");
                string id_item = string.Format("id_item={0}", code);
                string param = id_qry + '&' + id_item;
                string jsonStr = HttpUtils.HttpPost("sys/queryInterface", param);

                RetResult result = JsonConvert.DeserializeObject<RetResult>(jsonStr);
                string _value = "";
                string _value_temp = "";
                // If data is not a JArray, the cast gives null and the foreach throws, so the
                // catch returns an empty list.
                foreach (JToken item in result.data as JArray)
                {
                    // Fields that are missing become empty strings, so each row still produces an
                    // entry.
                    wh_code = item["c103_var_wh"] == null ? "" : item["c103_var_wh"].ToString();
                    loc = item["i21_id_loc"] == null ? "" : item["i21_id_loc"].ToString();
                    // half is true only when the flag text is exactly "Y"; a missing or any other
                    // value counts as false.
                    half = (item["i21_flag_half"] == null ? 0 : (item["i21_flag_half"].ToString() == "Y" ? 1 : 0)) == 1 ? true : false;
                    item_name = item["i21_var_serial"] == null ? "" : item["i21_var_serial"].ToString();
                    temp = item["i21_var_batch"] == null ? "" : item["i21_var_batch"].ToString();
                    // For example, warehouse "W1" with no location, half "Y" and serial "S9" gives
                    // "W1-无库位-(半包)S9"; without the half flag the batch is shown after "(批号)".
                    _value = wh_code + "-" + (string.IsNullOrEmpty(loc) ? "无库位" : loc) + "-" + ((half == true) ? ("(半包)" + item_name) : ("(批号)" + temp));
                    if (_value != "")
                    {
                        // Only the previous entry is compared, so A, A, B, A gives A, B, A.
                        if (_value != _value_temp)
                        {
                            wh.Add(_value);
                            _value_temp = _value;
                        }
                    }
                }    
                return wh;
            }
            catch (Exception ex)
            {
                DataAccess.Log.WriteLog("仓库优先级获取数据失败", ex.ToString());
                // Entries added before the failure are still returned.
                return wh;
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Calls showtest on the shared formScale instance first with false and then with true,
            // passing this form both times.
            WELTADOR.Gui.Form_scale.formScale.showtest(false, this);
            WELTADOR.Gui.Form_scale.formScale.showtest(true, this);
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the designer's component container only on an explicit dispose, before the
            // base form cleans up.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
