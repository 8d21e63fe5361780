/*
 * Shows the records loaded through pr041s in a grid, with only the reprint and upload keys
 * labelled. Reprint looks up the current row by its first column and prints only when getprint
 * finds a record. Upload hands the work to pr041s.checkupload, with a popup shown around it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace WELTADOR.Gui
{
	public class Form_package_info_new : Form_view
	{
		private DataTable myDataTable = new DataTable();

		public Form_package_info_new()
		{
			AppFormSetSoftKeys(new string[5]
			{
				"关闭.PNG",
				"",
				"",
				"补打.PNG",
				"上传.png"
			});
			DataAccess.pr041s.Load(ref myDataTable);
			// Styles columns only when Load produced any. The first column here is 250 wide,
			// unlike the 60 used in Form_package_info.
			if (myDataTable.Columns.Count > 0)
			{
				List<string> list = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_WEIGHT_INFO_TABLE_CAPTION_NEW, myDataTable.Columns.Count);
				DataGridTableStyle dataGridTableStyle = new DataGridTableStyle();
				dataGridTableStyle.MappingName = myDataTable.TableName;
				for (int i = 0; i < myDataTable.Columns.Count; i++)
				{
					DataGridTextBoxColumn dataGridTextBoxColumn = new DataGridTextBoxColumn();
					if (i == 0)
					{
						dataGridTextBoxColumn.Width = 250;
					}
					else if (i == 1)
					{
						dataGridTextBoxColumn.Width = -10;
					}
					else
					{
						dataGridTextBoxColumn.Width = 250;
					}
					dataGridTextBoxColumn.MappingName = myDataTable.Columns[i].ColumnName;
					if (list != null && i < list.Count)
					{
						dataGridTextBoxColumn.HeaderText = list[i];
					}
					else
					{
						dataGridTextBoxColumn.HeaderText = dataGridTextBoxColumn.MappingName;
					}
					dataGridTableStyle.GridColumnStyles.Add(dataGridTextBoxColumn);
				}
				SetTableStyle(dataGridTableStyle);
			}
			base.ViewDataTable = myDataTable;
		}

		public override void Button3_Func()
		{
            if (myDataTable != null && myDataTable.Rows.Count > 0 && GetCurrentRow() >= 0)
            {
                Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTLABEL_CAPTION);
                int currentRow = GetCurrentRow();
                // The first column's value is the lookup key; when no record is found, nothing is
                // printed but the popup still closes.
                DataAccess.PackInfo packInfo = DataAccess.pr041s.getprint(myDataTable.Rows[GetCurrentRow()][0].ToString());
                if (packInfo!=null)
                {
                    InitGlobalVars.PrintProcess.ProcessPrintData(packInfo, true);
                }
                Form_popup.ShowClose();
            }
		}
		public override void Button4_Func()
		{
			Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_UPLOADDATA_CAPTION);
			DataAccess.pr041s.checkupload();
			Form_popup.ShowClose();
			
		}
	}
}
