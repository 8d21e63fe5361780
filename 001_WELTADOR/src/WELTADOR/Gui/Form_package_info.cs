/*
 * Loads the stored package records through pack_info.Load into a grid. Its keys let the operator
 * jump to a record by container code, delete one or all records, reprint the current record's
 * label, and upload records not yet sent. The container column "容器号" is the key for lookup, single
 * delete and reprint.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WELTADOR.Gui {
    //称重单据
    public class Form_package_info : Form_view {
        private DataTable myDataTable = new DataTable();
        public Form_package_info() {
            AppFormSetSoftKeys(new string[] {
                "关闭.PNG",
                "查看.png",
                "删除.png",
                "补打.PNG",
                "上传.png"
            });
            //加载托数据
            DataAccess.pack_info.Load(ref myDataTable);
            // Column styling is applied only when Load produced columns. The widths are 60 for the
            // first column, -10 for the second and 250 for the rest.
            if (myDataTable.Columns.Count > 0) {
                List<String> l = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.
                    FORM_WEIGHT_INFO_TABLE_CAPTION, myDataTable.Columns.Count);

                DataGridTableStyle tablestyle = new DataGridTableStyle();
                tablestyle.MappingName = myDataTable.TableName;
                for (int i = 0; i < myDataTable.Columns.Count; i++) {
                    DataGridTextBoxColumn columnstyle = new DataGridTextBoxColumn();
                    if (i == 0)
                        columnstyle.Width = 60;
                    else if(i == 1)
                        columnstyle.Width = -10;
                    else
                        columnstyle.Width =250;
                    columnstyle.MappingName = myDataTable.Columns[i].ColumnName;
                    if (l != null && i < l.Count)
                        columnstyle.HeaderText = l[i];
                    else
                        columnstyle.HeaderText = columnstyle.MappingName;
                    tablestyle.GridColumnStyles.Add(columnstyle);
                }
                SetTableStyle(tablestyle);
            }
            ViewDataTable = myDataTable;
        }
        public override void Button1_Func() {
            if ((myDataTable != null) && (myDataTable.Rows.Count > 0)) {
                if ((Form_input.ShowDialog("请输入箱码",true,POPUP_BUTTONS.NO) == DialogResult.Yes) && (Form_input.ReturnString != "")) {
                    // Jumps to the first row whose container code matches the entry exactly; if no
                    // row matches, nothing changes.
                    for (int i = 0; i < myDataTable.Rows.Count; i++) {
                        if (myDataTable.Rows[i]["容器号"].ToString() == Form_input.ReturnString) {
                            UpdateView(myDataTable,i);
                            break;
                        }
                    }
                }
            }
        }
        public override void Button2_Func() {
            if ((myDataTable != null) && (myDataTable.Rows.Count > 0) && GetCurrentRow() >= 0) {
                // Three answers are possible: Yes deletes all records, No deletes the current one,
                // and Cancel stops here.
                DialogResult Result = Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_DELETEDATA_CAPTION, 
                    InitGlobalVars.LANG_ID.FORM_POPUP_DELETEALL_CAPTION, InitGlobalVars.LANG_ID.FORM_POPUP_DELETEONE_CAPTION);
                if (Result == DialogResult.Cancel)
                    return;

                Form selectform = new Form_select();

                // A second dialog, Form_select, must also return Yes before anything is removed.
                if (selectform.ShowDialog() == DialogResult.Yes) {
                    if (Result == DialogResult.Yes) {
                        DataAccess.pack_info.Clear();
                        myDataTable.Rows.Clear();
                        UpdateView(myDataTable);
                    }
                    else if (Result == DialogResult.No) {
                        // The record is removed from storage by its container code, then from the
                        // table at the same index, so the grid and the store stay aligned.
                        DataAccess.pack_info.Clear(myDataTable.Rows[GetCurrentRow()]["容器号"].ToString());
                        myDataTable.Rows.RemoveAt(GetCurrentRow());
                        UpdateView(myDataTable);
                    } 
                }
            }
        }
        public override void Button3_Func() {
            if ((myDataTable != null) && (myDataTable.Rows.Count > 0) && GetCurrentRow() >= 0) {
                // The popup stays up while the label is printed and is closed afterwards.
                Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_PRINTLABEL_CAPTION);
                int currentrow = GetCurrentRow();
                DataAccess.PackInfo pack = DataAccess.pack_info.Get(myDataTable.Rows[GetCurrentRow()]["容器号"].ToString());
                InitGlobalVars.PrintProcess.ProcessPrintData(pack, true);
                Form_popup.ShowClose();
            }
        }
        public override void Button4_Func() {
            Form_popup.Show(InitGlobalVars.LANG_ID.FORM_POPUP_UPLOADDATA_CAPTION);
            // Uploads only when CheckUnupload reports pending records; otherwise it shows the
            // "nothing to upload" message.
            if (!DataAccess.pack_info.CheckUnupload()) {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_UPLOADDATA_NONE,POPUP_BUTTONS.OK);
            }
            else
            {
                DataAccess.pack_info.Upload();
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_UPLOADDATA_OK,POPUP_BUTTONS.OK);
            }
        }
    }
}
