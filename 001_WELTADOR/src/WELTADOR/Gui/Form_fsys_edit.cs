/*
 * Edit dialog for one system parameter row passed in by Form_fsys. The first five columns become
 * fields, and only field 3, the value, can be changed. On save the value is checked against a few
 * per-parameter rules and stored through fsys.Set. If that succeeds, the change is logged, pushed
 * into the global variables and written back into the caller's DataRow, so the caller's grid shows
 * it.
 */
namespace WELTADOR.Gui
{
    using DataAccess;
    using InitGlobalVars;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    public class Form_fsys_edit : Form_edit
    {
        /// <summary>
        /// The caller's row; it is updated only after a successful save.
        /// </summary>
        private DataRow EditRow;

        public Form_fsys_edit(DataRow row)
        {
            base.AppFormSetSoftKeys("关闭.PNG", "选择.PNG", "保存.png", "", "");
            this.EditRow = row;
            // Fixed at five fields, so the row's table must have at least five columns.
            base.EditData = new edit_struct[5];
            for (int i = 0; i < 5; i++)
            {
                base.EditData[i].label = this.EditRow.Table.Columns[i].ColumnName;
                base.EditData[i].edit = row[i].ToString();
                base.EditData[i].edit_disable = true;
            }
            base.EditData[3].edit_disable = false;
            base.FormInfo = LangString.Get(LANG_ID.FORM_FSYS_EDIT_TITLE);
            // The tip ends with the value of the row's last column.
            base.FormTip = LangString.Get(LANG_ID.FORM_FSYS_EDIT_TIP) + row[row.Table.Columns.Count - 1].ToString();
        }

        public override void Button1_Func()
        {
            base.MoveToNextFocus();
        }

        public override void Button2_Func()
        {
            base.UpdateEditData();
            // Field 1 is the parameter name and field 3 the new value. OnOffline accepts only
            // "Offline" or "Online", and PrintBaud accepts only the listed baud rates. For
            // example, "4800" is rejected. Any other parameter name passes this check.
            if (((base.EditData[1].edit == "OnOffline") && ((base.EditData[3].edit != "Offline") && (base.EditData[3].edit != "Online"))) || ((base.EditData[1].edit == "PrintBaud") && ((new List<string> { "9600", "14400", "19200", "38400", "56000", "57600", "115200" }).IndexOf(base.EditData[3].edit) < 0)))
            {
                Form_popup.ShowDialog("参数错误,请重新输入", POPUP_BUTTONS.OK);
                return;
            }
            // This is only a warning: a non-zero Line1Setup is still saved even when g_BarcodeType
            // has no "C".
            if ((base.EditData[1].edit == "Line1Setup") && ((base.EditData[3].edit != "0") && (InitCommonVars.g_BarcodeType.IndexOf("C") < 0)))
            {
                Form_popup.ShowDialog("配置传送带,条码格式需配置物料编码", POPUP_BUTTONS.OK);
            }
            if (fsys.Set(base.EditData[1].edit, base.EditData[3].edit))
            {
                base.Close();
                // The old value is read from EditRow[3] before it is overwritten, so the log holds
                // both the old and the new value.
                log_info.Insert(new LogInfo("参数修改", string.Format("参数:{0}由{1}改为{2}", base.EditData[1].edit, this.EditRow[3].ToString(), base.EditData[3].edit), InitCommonVars.g_Select_Grade_User, InitCommonVars.g_Select_Grade_User), true, (InitCommonVars.g_OnOffLine == "Online") && InitCommonVars.g_OnOffLineFlag);
                InitCommonVars.UpdateCommonVars(base.EditData[1].edit, base.EditData[3].edit);
                this.EditRow[3] = base.EditData[3].edit;
                Form_popup.ShowDialog(LANG_ID.FORM_POPUP_FSYSSAVE_CAPTION, POPUP_BUTTONS.OK, null);
            }
        }
    }
}
