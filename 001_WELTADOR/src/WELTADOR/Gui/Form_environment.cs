/*
 * Builds one editable field for each comma-separated label in g_CheckEnvironment2. On save it can
 * check the entries against per-field rules, then logs every label:value pair under one log type
 * and closes with Yes. Checking runs only when g_CheckEnvironment1 is "3" and g_CheckEnvironment3
 * is set. IsRequire reads the latest record of that same log type and asks for a new entry unless
 * one was made today.
 */
using System;
using System.Windows.Forms;

namespace WELTADOR.Gui {
    public class Form_environment : Form_edit {
        public Form_environment() {
            AppFormSetSoftKeys("关闭.PNG", "选择.PNG", "保存.png","","");

            // Each comma-separated item becomes one field label, in order; an empty setting still
            // splits into one item, giving a single field with an empty label.
            String[] g_CheckEnvironment = InitGlobalVars.InitCommonVars.g_CheckEnvironment2.Split(new Char[] { ',' });
            if (g_CheckEnvironment.Length == 0)
                return;
            EditData = new edit_struct[g_CheckEnvironment.Length];
            for (int i = 0; i < g_CheckEnvironment.Length; i++) {
                EditData[i].label = g_CheckEnvironment[i];
                // Every field starts enabled, so the operator can type into all of them.
                EditData[i].edit_disable = false;
            }

            FormInfo = "检验环境条件";
            FormTip = "";
        }
        public override void Button1_Func() {
            MoveToNextFocus();
        }
        public override void Button2_Func() {
            // Copies what was typed into EditData[i].edit before the values are checked and
            // logged.
            UpdateEditData();

            if ((InitGlobalVars.InitCommonVars.g_CheckEnvironment1 == "3") && (!String.IsNullOrEmpty(InitGlobalVars.InitCommonVars.g_CheckEnvironment3))) {
                String[] psetting = InitGlobalVars.InitCommonVars.g_CheckEnvironment3.Split(new char[] { ',' });
                // Rules are checked only when the rule count equals the field count; otherwise the
                // loop body never runs and any input is accepted.
                for (int i = 0; (i < psetting.Length) && (psetting.Length == EditData.Length); i++) {
                    bool valid = false;
                    // A rule such as "61-65" gives min 61 and max 65, so "63.5" passes and "66" or
                    // "abc" fails. Because the dash must sit after position 0, a rule like "-5"
                    // falls through to the exact text comparison.
                    if (psetting[i].IndexOf("-") > 0) {    //61-65
                        float min = float.Parse(psetting[i].Substring(0, psetting[i].IndexOf("-")));    // "61-65".substr(0,2)
                        float max = float.Parse(psetting[i].Substring(psetting[i].IndexOf("-") + 1)); //"61-65".substr(3,4)
                        float value;
                        if (float.TryParse(EditData[i].edit, out value) && (value >= min) && (value <= max))
                            valid = true;
                    }
                    else {
                        if (EditData[i].edit == psetting[i])
                            valid = true;
                    }
                    // The first failing field stops the save with a popup naming its label; the
                    // form stays open and nothing is logged.
                    if (!valid) {
                        Form_popup.ShowDialog(String.Format("输入{0}不符合范围", EditData[i].label),POPUP_BUTTONS.OK);
                        return;
                    }
                }
            }

            String content = "";
            // Joins every field as label:value with a trailing comma, e.g. "A:1,B:2,".
            for (int i = 0; i < EditData.Length; i++)
                content += String.Format("{0}:{1},", EditData[i].label, EditData[i].edit);

            // The log type string here must match the one IsRequire passes to GetLast. The last
            // argument is true only when g_OnOffLine is "Online" and g_OnOffLineFlag is set.
            DataAccess.log_info.Insert(new DataAccess.LogInfo("检验环境条件",content
                , InitGlobalVars.InitCommonVars.g_Select_User,
                InitGlobalVars.InitCommonVars.g_Select_Check_User), true, InitGlobalVars.
                InitCommonVars.g_OnOffLine == "Online" && InitGlobalVars.InitCommonVars.g_OnOffLineFlag);
            DialogResult = DialogResult.Yes;
            Close();
        }
        /// <summary>
        /// Returns false only when the latest record of this log type has today's date. Having no
        /// such record, or one from an earlier day, returns true.
        /// </summary>
        public static bool IsRequire() {
            DataAccess.LogInfo stu_log = DataAccess.log_info.GetLast("检验环境条件");
            if (stu_log != null) {
                DateTime last_time = Convert.ToDateTime(stu_log.time);
                if (DateTime.Compare(DateTime.Now.Date, last_time.Date) == 0)
                    return false;
            }
            return true;
        }
    }
}
