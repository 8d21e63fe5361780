/*
 * Builds a SQL condition string for one column chosen from the caller's list, exposed through
 * QueryString once the form closes. Each column becomes a button. DateTime columns take a
 * yymmdd-yymmdd range, and all others take a substring match. Cancelled, empty or unparsable input
 * leaves the string as it was, initially empty.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace WELTADOR.Gui
{
    /// <summary>
    /// 查询条件框
    /// </summary>
    public class Form_query : Form_func
    {
        /// <summary>
        /// 返回查询串
        /// </summary>
        public string QueryString { get { return query_string; } }
        //存放表头列表
        private List<QueryColumn> QueryColumnList = null;
        //查询返回的字符
        private string query_string = "";
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="title"></param>
        /// <param name="list"></param>
        public Form_query(string title, List<QueryColumn> list)
        {
            QueryColumnList = list;
            MenuInfo = title;
            // Entry i corresponds to column i, which lets Button_Func index QueryColumnList
            // directly with the button id.
            MenuData = new menu_struct[QueryColumnList.Count];
            for (int i = 0; i < QueryColumnList.Count; i++)
                MenuData[i].info = String.Format("按{0}查询", QueryColumnList[i].ColumnCaption);
        }
        /// <summary>
        /// 菜单内容被点击触发事件函数
        /// </summary>
        /// <param name="btn_id"></param>
        public override void Button_Func(int btn_id)
        {
            if (btn_id >= MenuData.Length) return;
            // The column type must equal "DateTime" exactly for the range branch to apply.
            if ((QueryColumnList[btn_id].ColumnType == "DateTime"))
            {
                //020101-020228
                if (Form_input.ShowDialog("请输入" + QueryColumnList[btn_id].ColumnCaption + "范围", "", InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_INPUT_TIME_TIP), true) == System.Windows.Forms.DialogResult.Yes && Form_input.ReturnString != "")
                {
                    string value;
                    DateTime start;
                    DateTime end;
                    value = Form_input.ReturnString;
                    try
                    {
                        // Each half gets "20" prefixed: "020101-020228" yields 20020101 and
                        // 20020228. Input without a dash makes Substring(0, -1) throw, which lands
                        // in the catch and shows the time-error popup.
                        start = DateTime.ParseExact("20" + value.Substring(0, value.IndexOf("-")), "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture);
                        end = DateTime.ParseExact("20" + value.Substring(value.IndexOf("-") + 1), "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture);
                        // The range runs from midnight of the start day to the last second of the
                        // end day, so both end dates are included.
                        query_string = "weight_time >= '" + start.ToString("yyyyMMdd 00:00:00") + "' and weight_time <='" + end.ToString("yyyyMMdd 23:59:59") + "'";
                    }
                    catch
                    {
                        Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_TIME_ERROR, POPUP_BUTTONS.OK);
                    }
                }
            }
            else
            {
                if (Form_input.ShowDialog("请输入" + QueryColumnList[btn_id].ColumnCaption, true, POPUP_BUTTONS.NO) == System.Windows.Forms.DialogResult.Yes && Form_input.ReturnString != "")
                {
                    // Single quotes are doubled, so O'Neil becomes O''Neil inside the literal. The
                    // % on both sides makes it a contains match.
                    query_string = String.Format("{0} like '%{1}%'", QueryColumnList[btn_id].ColumnName, Form_input.ReturnString.Replace("'", "''"));
                }
            }

            // The form closes after every click, whether or not a condition was built. The caller
            // then reads QueryString.
            Show();
            Close();
        }
    }
}
