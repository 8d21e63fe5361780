/*
 * Shows a batch-by-material matrix. Each row is one index of the array's first dimension, labeled
 * "第n批", and each column "物料n" is one index of the second dimension. A cell holds "√" only where
 * the value is exactly 1. For example, info[1,0] == 1 marks row "第2批" under "物料1".
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace WELTADOR.Gui
{
    public class Form_progress : Form_view
    {
        public Form_progress(Int32[,] info)
        {            
			AppFormSetSoftKeys(new string[] { "关闭.PNG", "", "", "", "" });

            DataTable dt = new DataTable();
            dt.Columns.Add("批数");
            for (int j = 0; j < info.GetLength(1); j++)
                dt.Columns.Add("物料" + (j + 1).ToString());

            for (int i = 0; i < info.GetLength(0); i++)
            {
                DataRow aRow = dt.NewRow();
                for (int k = 0; k < info.GetLength(1); k++)
                {
                    if (info[i, k] == 1)
                        aRow["物料" + (k + 1).ToString()] = "√";
                }
                aRow["批数"] = "第" + (i + 1).ToString() + "批";
                dt.Rows.Add(aRow);
            }
            ViewDataTable = dt;
        }
    }
}
