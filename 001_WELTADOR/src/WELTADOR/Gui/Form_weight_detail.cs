/*
 * Lists each distinct task and material pair from the global task list. The constructor copies the
 * list into weight_detail, keeping only the first entry for each task_id and material_code pair in
 * the original order. GetWeightDetailTable then turns those entries into a six-column table with
 * running numbers. Headers use the mix-task caption set, column 0 is 50 wide, and the rest are 192
 * wide.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Collections;
using DataAccess;

namespace WELTADOR.Gui
{
    public class Form_weight_detail : Form_view
    {
        private DataTable myDataTable = null;

        /// <summary>
        /// Holds the deduplicated TaskInfo references that GetWeightDetailTable reads.
        /// </summary>
        private ArrayList weight_detail = new ArrayList();

        public Form_weight_detail()
        {
            // 去除重复项
            for(int i=0;i<InitGlobalVars.InitCommonVars.g_TaskInfoArray.Count;i++)
            {
                TaskInfo item1 = (TaskInfo)InitGlobalVars.InitCommonVars.g_TaskInfoArray[i];
                Boolean b_same = false;
                // Each task entry is compared with every entry kept so far. For example, (T1,M1),
                // (T1,M2), (T1,M1) keeps the first two.
                for (int j = 0; j < weight_detail.Count;j++ )
                {
                    TaskInfo item2 = (TaskInfo)weight_detail[j];
                    if(item1.task_id == item2.task_id && item1.material_code == item2.material_code)
                    {
                        b_same = true;
                        break;
                    }
                }
                if(!b_same)
                {
                    weight_detail.Add(item1);
                }
            }

            AppFormSetSoftKeys(new string[] { "关闭", "", "", "", "", "", "", "", "", "" });

            myDataTable = GetWeightDetailTable();            
            List<string> strArray = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_MIX_TASK_HEAD_TABLE_CAPTION, myDataTable.Columns.Count);
            DataGridTableStyle tabStyle = new DataGridTableStyle();
            tabStyle.MappingName = myDataTable.TableName;
            for (int i = 0; i < myDataTable.Columns.Count; i++)
            {
                DataGridTextBoxColumn colStyle = new DataGridTextBoxColumn();
                if (i == 0)
                    colStyle.Width = 50;
                else
                    colStyle.Width = 192;
                colStyle.MappingName = myDataTable.Columns[i].ColumnName;
                if (strArray != null && i < strArray.Count) colStyle.HeaderText = strArray[i];
                else colStyle.HeaderText = colStyle.MappingName;
                tabStyle.GridColumnStyles.Add(colStyle);
            }
            SetTableStyle(tabStyle);
            ViewDataTable = myDataTable;            
        }
        
        //构造称量详情表格
        private DataTable GetWeightDetailTable()
        {
            // Assigns the field as well as returning the table, so the constructor's assignment
            // refers to the same object.
            myDataTable = new DataTable();
            myDataTable.Columns.Add("编号");
            myDataTable.Columns.Add("任务单据号");
            myDataTable.Columns.Add("产品编码");
            myDataTable.Columns.Add("产品名称");
            myDataTable.Columns.Add("物料编码");
            myDataTable.Columns.Add("物料名称");
            foreach (TaskInfo item in weight_detail)
            {
                DataRow aRow = myDataTable.NewRow();                
                // The row number is the count before Add plus one, giving 1, 2, 3 and so on.
                aRow[0] = myDataTable.Rows.Count + 1;
                aRow[1] = item.task_id;
                aRow[2] = item.process_code;
                aRow[3] = item.process_name;
                aRow[4] = item.material_code;
                aRow[5] = item.material_name;
                myDataTable.Rows.Add(aRow);
            }
            return myDataTable;
        }
    }
}
