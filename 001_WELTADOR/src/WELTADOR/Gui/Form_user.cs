/*
 * Manages user accounts: lists them and supports edit, add, delete, download, unlock and lock.
 * Form_user owns the DataTable, and hands either a row (Form_user_edit) or the whole table
 * (Form_user_add) to the dialogs. Those dialogs write their changes straight into the shared
 * table, so the list only needs a view refresh afterwards. Column 0 holds the user name and is the
 * key for lookups and single deletes. Changes that are saved are recorded through log_info.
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

    public class Form_user : Form_view
    {
        private DataTable myDataTable = null;

        public Form_user()
        {
            base.AppFormSetSoftKeys(new string[] { "关闭.png", "编辑.png", "新建.png", "删除.png", "下载.png", "解锁.PNG", "锁定.PNG" });
            user_info.Load(ref this.myDataTable);
            // All columns get a width of 150 and take their captions from the language list when
            // one is available.
            if (this.myDataTable.Columns.Count > 0)
            {
                DataGridTableStyle gridTableStyle = new DataGridTableStyle {
                    MappingName = this.myDataTable.TableName
                };
                List<string> list = LangString.Get(LANG_ID.FORM_USER_TABLE_CAPTION, this.myDataTable.Columns.Count);
                int num = 0;
                while (num < this.myDataTable.Columns.Count)
                {
                    DataGridTextBoxColumn column = new DataGridTextBoxColumn {
                        Width = 150,
                        MappingName = this.myDataTable.Columns[num].ColumnName
                    };
                    if ((list != null) && (num < list.Count))
                    {
                        column.HeaderText = list[num];
                    }
                    else
                    {
                        column.HeaderText = column.MappingName;
                    }
                    gridTableStyle.GridColumnStyles.Add(column);
                    num++;
                }
                base.SetTableStyle(gridTableStyle);
            }
            base.ViewDataTable = this.myDataTable;
        }

        public override void Button1_Func()
        {
            if (((this.myDataTable != null) && (this.myDataTable.Rows.Count > 0)) && (base.GetCurrentRow() >= 0))
            {
                Form form = new Form_user_edit(this.myDataTable.Rows[base.GetCurrentRow()]);
                form.ShowDialog();
                // Form_user_edit writes Grade and Locked back into this row, so a refresh is
                // enough.
                base.UpdateView(this.myDataTable);
            }
        }

        public override void Button2_Func()
        {
            // The add dialog appends its new row to this same table.
            Form form = new Form_user_add(this.myDataTable);
            form.ShowDialog();
            base.UpdateView(this.myDataTable);
        }

        public override void Button3_Func()
        {
            if (((this.myDataTable != null) && (this.myDataTable.Rows.Count > 0)) && (base.GetCurrentRow() >= 0))
            {
                // Yes removes every user and No removes the selected one. Form_select must then
                // confirm.
                DialogResult dialogResult = Form_popup.ShowDialog(LANG_ID.FORM_POPUP_DELETEUSER_CAPTION, LANG_ID.FORM_POPUP_DELETEALL_CAPTION, LANG_ID.FORM_POPUP_DELETEONE_CAPTION);
                Form form1 = new Form_select();
                if (form1.ShowDialog() == DialogResult.Yes)
                {
                    if (dialogResult == DialogResult.Yes)
                    {
                        user_info.Clear();
                        this.myDataTable.Clear();
                        base.UpdateView(this.myDataTable);
                    }
                    else if (dialogResult == DialogResult.No)
                    {
                        // A single user is deleted by name from column 0.
                        user_info.Clear(this.myDataTable.Rows[base.GetCurrentRow()][0].ToString());
                        this.myDataTable.Rows.RemoveAt(base.GetCurrentRow());
                        base.UpdateView(this.myDataTable);
                    }
                }
            }
        }

        public override void Button4_Func()
        {
            if (Form_popup.ShowDialog(LANG_ID.FORM_POPUP_DOWNLOADUSER_CONFIM, POPUP_BUTTONS.OKCancel, null) == DialogResult.Yes)
            {
                Form_popup.Show(LANG_ID.FORM_POPUP_DOWNLOADUSER_CAPTION);
                // Online mode needs a working network and at least one downloaded user before the
                // table is reloaded. Offline mode imports from UserInfo.mfs in MfsDirectory, but
                // only if StartDownload left that file there. Only the online branch reloads the
                // grid.
                if (InitCommonVars.g_OnOffLine == "Online")
                {
                    if (NetProcess.Test_Network() && (user_info.Download(InitCommonVars.g_CurrentIP) > 0))
                    {
                        user_info.Load(ref this.myDataTable);
                        base.UpdateView(this.myDataTable);
                    }
                }
                else
                {
                    string filename = "UserInfo.mfs";
                    InitCommonVars.StartDownload(filename);
                    if (System.IO.File.Exists(InitCommonVars.MfsDirectory + filename))
                    {
                        user_info.InsertFromFile(InitCommonVars.MfsDirectory + filename);
                    }
                }
                Form_popup.ShowClose();
            }
        }

        public override void Button5_Func()
        {
            if (((this.myDataTable != null) && (this.myDataTable.Rows.Count > 0)) && (base.GetCurrentRow() >= 0))
            {
                // The stored record is fetched by name so the lock state is checked against
                // storage, not only the grid.
                UserInfo info = user_info.Get(this.myDataTable.Rows[base.GetCurrentRow()][0].ToString());
                // Acts only on users whose Locked value is not "0"; an unknown name gives null and
                // nothing happens.
                if ((info != null) && (info.Locked != "0"))
                {
                    if (Form_popup.ShowDialog("是否确定解锁该用户", POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                    {
                        info.Locked = "0";
                        if (user_info.Set(info))
                        {
                            // The log entry is written only when user_info.Set succeeds.
                            log_info.Insert(new LogInfo("用户操作", info.Name + "用户被解锁", InitCommonVars.g_Select_Grade_User, InitCommonVars.g_Select_Grade_User), true, (InitCommonVars.g_OnOffLine == "Online") && InitCommonVars.g_OnOffLineFlag);
                        }
                        // The column named 锁定标志 is updated from info.Locked after the Set attempt.
                        this.myDataTable.Rows[base.GetCurrentRow()]["锁定标志"] = info.Locked;
                        base.UpdateView();
                    }
                }
            }
        }

        public override void Button6_Func()
        {
            if (((this.myDataTable != null) && (this.myDataTable.Rows.Count > 0)) && (base.GetCurrentRow() >= 0))
            {
                UserInfo info = user_info.Get(this.myDataTable.Rows[base.GetCurrentRow()][0].ToString());
                // The lock counterpart of Button5_Func: it acts only when Locked is not already
                // "1".
                if ((info != null) && (info.Locked != "1"))
                {
                    if (Form_popup.ShowDialog("是否确定锁定该用户", POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                    {
                        info.Locked = "1";
                        if (user_info.Set(info))
                        {
                            log_info.Insert(new LogInfo("用户操作", info.Name + "用户被锁定", InitCommonVars.g_Select_Grade_User, InitCommonVars.g_Select_Grade_User), true, (InitCommonVars.g_OnOffLine == "Online") && InitCommonVars.g_OnOffLineFlag);
                        }
                        this.myDataTable.Rows[base.GetCurrentRow()]["锁定标志"] = info.Locked;
                        base.UpdateView();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Edits the first three columns of one user row; the name in column 0 is read-only.
    /// </summary>
    public class Form_user_edit : Form_edit
    {
        private DataRow EditRow;

        public Form_user_edit(DataRow row)
        {
            base.AppFormSetSoftKeys("关闭.PNG", "选择.PNG", "保存.png", "", "");
            this.EditRow = row;
            base.EditData = new edit_struct[3];
            for (int i = 0; i < 3; i++)
            {
                base.EditData[i].label = row.Table.Columns[i].ColumnName;
                base.EditData[i].edit = row[i].ToString();
                base.EditData[i].edit_disable = false;
            }
            base.EditData[0].edit_disable = true;
            base.FormInfo = LangString.Get(LANG_ID.FORM_USER_EDIT_TITLE);
            base.FormTip = LangString.Get(LANG_ID.FORM_USER_EDIT_TIP);
        }

        public override void Button2_Func()
        {
            base.UpdateEditData();
            // Grade must be non-empty, and Locked must be exactly "0" or "1"; otherwise a popup
            // appears and the dialog stays open.
            if (base.EditData[1].edit == "")
            {
                Form_popup.ShowDialog("请输入权限等级", POPUP_BUTTONS.OK);
                return;
            }
            if ((base.EditData[2].edit != "0") && (base.EditData[2].edit != "1"))
            {
                Form_popup.ShowDialog("锁定标志为0(正常)或1(锁定)", POPUP_BUTTONS.OK);
                return;
            }
            // Password is not set here, so only Name, Grade and Locked come from the form.
            UserInfo info = new UserInfo { Name = base.EditData[0].edit, Grade = base.EditData[1].edit, Locked = base.EditData[2].edit };
            if (user_info.Set(info))
            {
                // The old grade comes from EditRow[1] before it is overwritten; the log records
                // only the grade change.
                log_info.Insert(new LogInfo("用户操作", string.Format("用户{0}权限由{1}改为{2}", info.Name, this.EditRow[1].ToString(), info.Grade), InitCommonVars.g_Select_Grade_User, InitCommonVars.g_Select_Grade_User), true, (InitCommonVars.g_OnOffLine == "Online") && InitCommonVars.g_OnOffLineFlag);
                this.EditRow[1] = info.Grade;
                this.EditRow[2] = info.Locked;
            }
            // The dialog closes even if Set fails, and in that case the row is left unchanged.
            base.Close();
        }
    }

    /// <summary>
    /// Dialog for a new user. It appends the saved user to the DataTable it is given, which is the
    /// one Form_user displays.
    /// </summary>
    public class Form_user_add : Form_edit
    {
        private DataTable myDataTable;

        public Form_user_add(DataTable table)
        {
            base.AppFormSetSoftKeys("关闭.PNG", "选择.PNG", "保存.png", "", "");
            this.myDataTable = table;
            // Four fields: three labelled from the table's columns and a password field. All are
            // editable because edit_disable keeps its default of false.
            base.EditData = new edit_struct[4];
            for (int i = 0; i < 3; i++)
                base.EditData[i].label = table.Columns[i].ColumnName;
            base.EditData[3].label = "密码";
            base.EditData[0].edit = base.EditData[3].edit = "";
            // New users default to grade 操作员 and Locked "0".
            base.EditData[1].edit = "操作员";
            base.EditData[2].edit = "0";
            base.FormInfo = LangString.Get(LANG_ID.FORM_USER_ADD_TITLE);
            base.FormTip = LangString.Get(LANG_ID.FORM_USER_EDIT_TIP);
        }

        public override void Button2_Func()
        {
            base.UpdateEditData();
            // The name is checked after trimming, and duplicates are rejected by looking up the
            // trimmed name.
            if (base.EditData[0].edit.Trim() == "")
            {
                Form_popup.ShowDialog("请输入用户名", POPUP_BUTTONS.OK);
                return;
            }
            if (user_info.Get(base.EditData[0].edit.Trim()) != null)
            {
                Form_popup.ShowDialog("用户名已存在", POPUP_BUTTONS.OK);
                return;
            }
            // Any Locked value other than "1" is stored as "0".
            UserInfo info = new UserInfo { Name = base.EditData[0].edit.Trim(), Grade = base.EditData[1].edit, Locked = base.EditData[2].edit == "1" ? "1" : "0", Password = base.EditData[3].edit };
            if (user_info.Insert(info))
            {
                log_info.Insert(new LogInfo("用户操作", "新增用户" + info.Name, InitCommonVars.g_Select_Grade_User, InitCommonVars.g_Select_Grade_User), true, (InitCommonVars.g_OnOffLine == "Online") && InitCommonVars.g_OnOffLineFlag);
                // The table row gets only the name, grade and lock flag; the password is not added
                // to the grid.
                this.myDataTable.Rows.Add(info.Name, info.Grade, info.Locked);
            }
            // Closes even when Insert fails, and in that case no row is added.
            base.Close();
        }
    }
}
