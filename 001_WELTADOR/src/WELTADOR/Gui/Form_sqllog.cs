/*
 * Reads the application's text log file in gb2312 into a three-column grid of running number, date
 * text and error message. The file is parsed line by line, and the delete key calls CreateLogFile
 * and empties the grid. A missing file gives an empty but styled grid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace WELTADOR.Gui
{
    public class Form_sqllog : Form_view
    {
        private DataTable myDataTable = null;
        public Form_sqllog()
        {
			AppFormSetSoftKeys(new string[] { "关闭.PNG", "删除.png", "", "", "" });

            myDataTable = new DataTable();
            myDataTable.Columns.Add("编号");
            myDataTable.Columns.Add("日期");
            myDataTable.Columns.Add("错误信息");
           
            if (File.Exists(InitGlobalVars.InitCommonVars.LogFilePath))
            {
                using (StreamReader reader = new StreamReader(InitGlobalVars.InitCommonVars.LogFilePath, Encoding.GetEncoding("gb2312")))
                {
                    string line = "";
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Only lines longer than 2 characters with a tab after the first character
                        // are kept. Text before the first tab becomes the date and the rest,
                        // including any later tabs, becomes the message. For example, "a\tb\tc"
                        // gives date "a" and message "b\tc".
                        if (line.Length > 2 && line.IndexOf("\t") > 0)
                        {
                            DataRow aRow = myDataTable.NewRow();
                            // The number counts accepted lines from 1, so skipped lines leave no
                            // gaps in the numbering.
                            aRow[0] = (myDataTable.Rows.Count + 1).ToString();
                            aRow[1] = line.Substring(0, line.IndexOf("\t"));
                            aRow[2] = line.Substring(line.IndexOf("\t") + "\t".Length);
                            myDataTable.Rows.Add(aRow);
                        }
                    }
                }
            }
            // Exactly three captions are requested, one per column. Missing captions fall back to
            // the Chinese column names.
            List<string> strArray = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_SQLLOG_TABLE_CAPTION, 3);
            DataGridTableStyle tabStyle = new DataGridTableStyle();
            tabStyle.MappingName = myDataTable.TableName;
            for (int i = 0; i < myDataTable.Columns.Count; i++)
            {
                DataGridTextBoxColumn colStyle = new DataGridTextBoxColumn();
                if (i == 0)
                    colStyle.Width = 100;
                else if (i == 1)
                    colStyle.Width = 200;
                else
                    colStyle.Width = 700;
                colStyle.MappingName = myDataTable.Columns[i].ColumnName;
                if (strArray != null && i < strArray.Count) colStyle.HeaderText = strArray[i];
                else colStyle.HeaderText = colStyle.MappingName;
                tabStyle.GridColumnStyles.Add(colStyle);
            }
            SetTableStyle(tabStyle);
            ViewDataTable = myDataTable;
        }



        //删除
        public override void Button1_Func()
        {
            // With an empty grid, CreateLogFile is not called at all.
            if (myDataTable.Rows.Count > 0)
            {
                InitGlobalVars.InitCommonVars.CreateLogFile();
                myDataTable.Clear();
                UpdateView(myDataTable);
            }
        }




    }
}
