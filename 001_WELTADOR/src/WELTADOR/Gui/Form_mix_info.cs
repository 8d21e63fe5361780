/*
 * Displays a list of instruction strings as a numbered two-column read-only grid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace WELTADOR.Gui
{
    public class Form_mix_info : Form_view
    {
        public Form_mix_info(List<string> mix_info)
        {
            AppFormSetSoftKeys("关闭.png", "", "", "", "");

            DataTable myDataTable;
            myDataTable = new DataTable();

            myDataTable.Columns.Add("编号");
            myDataTable.Columns.Add("工艺说明");

            // Each string becomes one row numbered from 1 in list order; an empty list gives a
            // grid with headers only.
            foreach (string temp in mix_info)
            {
                DataRow row = myDataTable.NewRow();
                row[0] = myDataTable.Rows.Count + 1;
                row[1] =  temp;
                myDataTable.Rows.Add(row);
            }

            List<string> table_caption = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MIX_INFO_TABLE_CAPTION, myDataTable.Columns.Count);
            DataGridTableStyle ts1 = new DataGridTableStyle();
            
            ts1.MappingName = myDataTable.TableName;

            for (int i = 0; i < myDataTable.Columns.Count; i++)
            {
                // Create text box on anonymous object in GridColumnStyle  
                DataGridTextBoxColumn col1 = new DataGridTextBoxColumn();
                // The number column is 80 wide and the text column 1500, so long instructions are
                // not cut off.
                if (i == 0)
                    col1.Width = 80;
                else
                    col1.Width = 1500;
                col1.MappingName = myDataTable.Columns[i].ColumnName;

                // Missing captions fall back to the column names.
                if (table_caption != null && i < table_caption.Count)
                    col1.HeaderText = table_caption[i];
                else
                    col1.HeaderText = col1.MappingName;

                ts1.GridColumnStyles.Add(col1);
            }

            SetTableStyle(ts1);

            ViewDataTable = myDataTable;
        }
 
    }
}
