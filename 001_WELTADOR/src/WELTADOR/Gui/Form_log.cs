/*
 * Shows stored log records in a grid, optionally limited to one log type, and lets the user reload
 * by a date range or delete records. The parameterless constructor loads every record and builds
 * the column style once. The typed constructor runs it first through this(), then reloads with a
 * type filter. log_type is kept so that later date queries and clears stay within that type.
 * myDataTable is the shared table that log_info.Load refills by ref and that both button handlers
 * change and redraw.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Globalization;
using DataAccess;

namespace WELTADOR.Gui
{
    public class Form_log : Form_view
    {
        private DataTable myDataTable = null;
        /// <summary>
        /// An empty value means no type filter. Both handlers test it with IsNullOrEmpty before
        /// adding the l_type clause.
        /// </summary>
        private string log_type = "";// 查看指定类型的日志

        public Form_log(string l_type)
            : this()
        {
            log_type = l_type;
            // Single quotes are doubled so the type stays inside the SQL string literal, and a
            // null type becomes an empty literal. The grid style built by this() came from the
            // unfiltered load, so the filtered table must have the same columns.
            log_info.Load(ref myDataTable,"l_type='" + (log_type ?? "").Replace("'", "''") + "'");            
            UpdateView(myDataTable);
        }
                
        public Form_log()
        {            
            AppFormSetSoftKeys(new string[] { "关闭.PNG", "查看.png", "删除.png", "", "" });
            log_info.Load(ref myDataTable);           
            // The column style is only built when the load returned columns. Otherwise the grid
            // shows the table with no custom style.
            if (myDataTable.Columns.Count > 0)
            {
                List<string> strArray = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_LOG_TABLE_CAPTION, myDataTable.Columns.Count);
                DataGridTableStyle tabStyle = new DataGridTableStyle();
                tabStyle.MappingName = myDataTable.TableName;
                for (int i = 0; i < myDataTable.Columns.Count; i++)
                {
                    DataGridTextBoxColumn colStyle = new DataGridTextBoxColumn();
                    // Column 0 is 80 wide, column 4 is 400 wide, and every other column is 180
                    // wide.
                    if (i == 0)
                        colStyle.Width = 80;
                    else if (i == 4)
                        colStyle.Width = 400;
                    else
                        colStyle.Width = 180;
                    colStyle.MappingName = myDataTable.Columns[i].ColumnName;
                    if (strArray != null && i < strArray.Count) colStyle.HeaderText = strArray[i];
                    else colStyle.HeaderText = colStyle.MappingName;
                    tabStyle.GridColumnStyles.Add(colStyle);
                }
                SetTableStyle(tabStyle);
            }
            ViewDataTable = myDataTable;
        }

        //查看
        public override void Button1_Func()
        {
            // Continues only when the dialog returns Yes with non-empty text. Any other result
            // does nothing.
            if (Form_input.ShowDialog(InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_INPUT_TIME_CAPTION), "", InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_INPUT_TIME_TIP), true) == DialogResult.Yes && Form_input.ReturnString != "")
            {
                string day_text = Form_input.ReturnString;
                // Input is expected as two yyMMdd values joined by '-', which is 6+1+6 = 13
                // characters. Text without '-' or shorter than 13 characters is rejected before
                // parsing.
                if (day_text.IndexOf('-') < 0 || day_text.Length < 13)
                {
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_TIME_ERROR, POPUP_BUTTONS.OK);
                }
                else
                {
                    try
                    {
                        // Prefixing "20" turns each six-digit part into a yyyyMMdd value. A part
                        // that does not parse, such as text holding a second '-', throws and is
                        // caught below as a time error.
                        DateTime day_begin = DateTime.ParseExact("20" + day_text.Substring(0, day_text.IndexOf('-')), "yyyyMMdd", CultureInfo.CurrentCulture);
                        DateTime day_end = DateTime.ParseExact("20" + day_text.Substring(day_text.IndexOf('-') + 1), "yyyyMMdd", CultureInfo.CurrentCulture);
                        // The time part of each bound is fixed text, so the range covers the start
                        // day from midnight through the end of the end day.
                        string condition = "l_time >= '" + day_begin.ToString("yyyyMMdd 00:00:00") + "' and l_time <='" + day_end.ToString("yyyyMMdd 23:59:59") + "'";
                        if (!String.IsNullOrEmpty(log_type))
                            condition += " and l_type='" + log_type.Replace("'", "''") + "'";
                        log_info.Load(ref myDataTable,condition);
                        // Column names are copied from the table the grid currently shows, because
                        // the grid style maps columns by name.
                        for (int i = 0; i < ViewDataTable.Columns.Count; i++)
                            myDataTable.Columns[i].ColumnName = ViewDataTable.Columns[i].ColumnName;
                        UpdateView(myDataTable);

                    }
                    catch (Exception)
                    {
                        Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_TIME_ERROR, POPUP_BUTTONS.OK);
                    }
                }
            }
        }

        //删除
        public override void Button2_Func()
        {
            // Does nothing while the table is empty.
            if (myDataTable.Rows.Count > 0)
            {
                // This three-way prompt decides the action: Yes clears all, Cancel aborts, and any
                // other answer deletes only the current row.
                DialogResult choice = Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_DELETEDATA_CAPTION, InitGlobalVars.LANG_ID.FORM_POPUP_DELETEALL_CAPTION, InitGlobalVars.LANG_ID.FORM_POPUP_DELETEONE_CAPTION);
                if (choice == DialogResult.Cancel) return;
                // The Form_select dialog must also return Yes, otherwise nothing is deleted.
                Form form = new Form_select();
                if (form.ShowDialog() == DialogResult.Yes)
                {
                    if (choice == DialogResult.Yes)//清空
                    {
                        // With a type filter, clear-all only removes records of that type. Without
                        // one, every log record is cleared.
                        if (!String.IsNullOrEmpty(log_type))
                            log_info.Clear("l_type='" + log_type.Replace("'", "''") + "'");
                        else
                            log_info.Clear();
                        myDataTable.Rows.Clear();
                        UpdateView(myDataTable);
                    }
                    else
                    {
                        // The row's "编号" value is read and deleted from storage before the row is
                        // removed from the table, since RemoveAt would shift the index.
                        log_info.Clear(String.Format("id='{0}'", myDataTable.Rows[GetCurrentRow()]["编号"].ToString().Replace("'", "''")));
                        myDataTable.Rows.RemoveAt(GetCurrentRow());
                        UpdateView(myDataTable);
                    }
                }
            }
        }
    }
}
