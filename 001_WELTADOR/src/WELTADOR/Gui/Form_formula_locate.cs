/*
 * Builds a read-only grid with one row per entry of the global task list, showing its number,
 * material code, material name and bucket position, then styles the columns and hands the table to
 * the base view.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using DataAccess;

namespace WELTADOR.Gui
{
    public class Form_formula_locate : Form_view
    {
        public Form_formula_locate() 
        {           
			AppFormSetSoftKeys(new string[] { "关闭.PNG", "", "", "", "" });
            
            DataTable dt = new DataTable();
            dt.Columns.Add("编号");
            dt.Columns.Add("物料编码");
            dt.Columns.Add("物料名称");
            dt.Columns.Add("桶位");

            foreach(TaskInfo info in InitGlobalVars.InitCommonVars.g_TaskInfoArray)
            {
                DataRow myRow = dt.NewRow();
                myRow[0] = info.id_num;
                myRow[1] = info.material_code;
                myRow[2] = info.material_name;
                // A task with no position leaves the bucket cell empty instead of failing on the
                // null reference.
                if(info.position != null)
                    myRow[3] = info.position.position_id;                               
                dt.Rows.Add(myRow);
            }
            // Header captions come from the language table. If fewer captions than columns come
            // back, or none, the later columns show their Chinese column name instead.
            List<string> strArray = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_FORMULA_LOCATE_TABLE_CAPTION, dt.Columns.Count);
            DataGridTableStyle tabStyle = new DataGridTableStyle();
            tabStyle.MappingName = dt.TableName;
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                DataGridTextBoxColumn colStyle = new DataGridTextBoxColumn();
                // The material-name column gets a width of -1 only when g_HideWeight is "2" or
                // "4". All other columns after the first are 160 wide.
                if (i == 0)
                    colStyle.Width = 60;
                else if ((InitGlobalVars.InitCommonVars.g_HideWeight == "2" || InitGlobalVars.InitCommonVars.g_HideWeight == "4") && dt.Columns[i].ColumnName == "物料名称")
                    colStyle.Width = -1;
                else
                    colStyle.Width = 160;
                colStyle.MappingName = dt.Columns[i].ColumnName;
                if (strArray != null && i < strArray.Count) colStyle.HeaderText = strArray[i];
                else colStyle.HeaderText = colStyle.MappingName;
                tabStyle.GridColumnStyles.Add(colStyle);
            }
            SetTableStyle(tabStyle);
            ViewDataTable = dt;
        }
    }
}
