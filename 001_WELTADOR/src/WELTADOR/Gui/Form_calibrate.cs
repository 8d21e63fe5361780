/*
 * Scale verification screen built on the edit form. The user enters a test weight. On save the
 * stable net reading is compared with it, within a percentage tolerance, and the outcome is
 * logged. A verification sheet is then printed, and the form closes only on a pass. The static
 * check uses the last logged verification to decide whether one is still needed today.
 */
using System;
using System.Windows.Forms;
using InitGlobalVars;

namespace WELTADOR.Gui
{
    /// <summary>
    /// 秤体检验：放置砝码，实际重量与砝码重量之差在允许误差(fsys CalibrateError，砝码重量的百分比)内为合格，
    /// 记入日志并打印检验单；当天没有合格的检验时开始称量前需检验
    /// </summary>
    public class Form_calibrate : Form_edit
    {
        public Form_calibrate()
        {
            AppFormSetSoftKeys("关闭.PNG", "选择.PNG", "保存.png", "", "");
            EditData = new edit_struct[3];
            EditData[0].label = "秤号";
            EditData[0].edit = GetActiveScaleNo().ToString();
            EditData[0].edit_disable = true;
            EditData[1].label = "砝码重量(" + GetScaleDisplayUint() + ")";
            EditData[1].edit = "";
            EditData[2].label = "允许误差(%)";
            EditData[2].edit = InitCommonVars.g_CalibrateError;
            EditData[2].edit_disable = true;
            FormInfo = "秤体检验";
            FormTip = "提示:秤台上放置砝码,稳定后保存";
            AddTestScaleKey();
        }

        public override void Button2_Func()
        {
            UpdateEditData();
            decimal std, error;
            if (!decimal.TryParse(EditData[1].edit, out std) || std <= 0 || !decimal.TryParse(EditData[2].edit, out error))
            {
                Form_popup.ShowDialog(LANG_ID.FORM_POPUP_INPUTNUMBER_CAPTION, POPUP_BUTTONS.OK);
                return;
            }
            if (IsScaleMotion())
            {
                Form_popup.ShowDialog("秤台不稳定,请稍候", POPUP_BUTTONS.OK);
                return;
            }
            int scale = GetActiveScaleNo() - 1;     // 秤号从1起，检验单按下标
            string net = GetScaleDisplayNet();
            // Passes when |net − std| ≤ std × error / 100. For example, std 20 with error 0.5
            // allows 0.1, so a net of 20.08 passes and 20.12 fails.
            bool pass = Math.Abs(DataAccess.weight_info_m.ChangeDataToD(net) - std) <= std * error / 100;
            DataAccess.log_info.Insert(new DataAccess.LogInfo("秤体检验", string.Format("秤{0}砝码重量{1},实际重量{2},{3}", scale + 1, std, net, pass ? "合格" : "不合格"),
                InitCommonVars.g_Select_User, InitCommonVars.g_Select_Check_User), true, InitCommonVars.g_OnOffLine == "Online" && InitCommonVars.g_OnOffLineFlag);
            // The array has scale + 1 rows, and only the row for this scale is filled; earlier
            // rows stay null.
            string[,] info = new string[scale + 1, 3];
            info[scale, 0] = std.ToString();
            info[scale, 1] = GetScaleDisplayUint();
            info[scale, 2] = net;
            // The sheet is printed whether or not the check passed; only a pass closes the form.
            PrintProcess.ProcessPrintData(scale, info, InitCommonVars.GetCurrentTime(), InitCommonVars.g_Select_User, InitCommonVars.g_Select_Check_User, false);
            if (!pass)
            {
                Form_popup.ShowDialog("实际重量超出允许误差,秤体检验不合格", POPUP_BUTTONS.OK);
                return;
            }
            Close();
        }

        /// <summary>
        /// 当天没有合格的秤体检验时需要检验
        /// </summary>
        public static bool IsAllowScaleCalibrate()
        {
            DataAccess.LogInfo log = DataAccess.log_info.GetLast("秤体检验");
            // Verification is needed when there is no log, the last log is not from today, or its
            // text ends with the fail word written by Button2_Func.
            return log == null || Convert.ToDateTime(log.time).Date != DateTime.Now.Date || log.info.EndsWith("不合格");
        }
    }
}
