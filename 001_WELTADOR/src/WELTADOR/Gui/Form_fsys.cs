/*
 * Shows the system parameter table as a grid and lets the user edit, reload, reset or upload those
 * parameters. The constructor chooses which parameter group to load from the global
 * InitCommonVars.g_MfsType and builds a column style for it. The soft-key handlers all work on the
 * shared myDataTable, which is also what the base view displays. Editing opens Form_fsys_edit on
 * the selected row, and that form writes the new value back into the same row. After each action
 * the view is refreshed from the table.
 */
namespace WELTADOR.Gui
{
    using DataAccess;
    using InitGlobalVars;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    public class Form_fsys : Form_view
    {
        /// <summary>
        /// Only created in InitializeComponent; no handler in this class uses it.
        /// </summary>
        private BackgroundWorker backgroundWorker1;
        /// <summary>
        /// Holds the loaded parameters; it is replaced by Button2_Func and edited in place by
        /// Form_fsys_edit.
        /// </summary>
        private DataTable myDataTable = null;

        public Form_fsys()
        {
            base.AppFormSetSoftKeys(new string[] { "关闭.PNG", "编辑.png", "加载更多.png", "", "上传.PNG" });
            // Any MFS value other than the four listed falls through to loading every parameter
            // group.
            if (InitCommonVars.g_MfsType == MFS.STORE)
            {
                this.myDataTable = fsys.Load(FSYS_TYPE.STORE);
            }
            else if (InitCommonVars.g_MfsType == MFS.FORMULA)
            {
                this.myDataTable = fsys.Load(FSYS_TYPE.FORMULA);
            }
            else if (InitCommonVars.g_MfsType == MFS.MIX)
            {
                this.myDataTable = fsys.Load(FSYS_TYPE.MIX);
            }
            else if (InitCommonVars.g_MfsType == MFS.PACKAGE)
            {
                this.myDataTable = fsys.Load(FSYS_TYPE.PACKAGE);
            }
            else
            {
                this.myDataTable = fsys.Load(FSYS_TYPE.ALL);
            }
            // With zero columns no table style is set, and the base view gets the bare table.
            if (this.myDataTable.Columns.Count > 0)
            {
                DataGridTableStyle gridTableStyle = new DataGridTableStyle {
                    MappingName = this.myDataTable.TableName
                };
                // Asks for one caption per column; the list can be null or shorter, so each column
                // checks it before use.
                List<string> list = LangString.Get(LANG_ID.FORM_FSYS_TABLE_CAPTION, this.myDataTable.Columns.Count);
                int num = 0;
                while (num < this.myDataTable.Columns.Count)
                {
                    DataGridTextBoxColumn column = new DataGridTextBoxColumn();
                    // Widths go by position: the first is 100, the last is 400 and the rest are
                    // 160. With five columns that gives 100,160,160,160,400. A single column
                    // counts as the first and gets 100.
                    if (num == 0)
                    {
                        column.Width = 100;
                    }
                    else if (num == (this.myDataTable.Columns.Count - 1))
                    {
                        column.Width = 400;
                    }
                    else
                    {
                        column.Width = 160;
                    }
                    column.MappingName = this.myDataTable.Columns[num].ColumnName;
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
            // Needs a non-empty table and a selected row. Rows whose second column holds
            // "WeightSerial" cannot be edited from here.
            if (((this.myDataTable != null) && (this.myDataTable.Rows.Count > 0)) && ((base.GetCurrentRow() >= 0) && (this.myDataTable.Rows[base.GetCurrentRow()][1].ToString() != "WeightSerial")))
            {
                Form form = new Form_fsys_edit(this.myDataTable.Rows[base.GetCurrentRow()]);
                form.ShowDialog();
                // The edit form writes into the same DataRow, so redrawing shows the saved value.
                base.UpdateView(this.myDataTable);
            }
        }

        public override void Button2_Func()
        {
            // Always reloads every group, even if the constructor loaded only one.
            this.myDataTable = fsys.Load(FSYS_TYPE.ALL);
            for (int i = 0; i < this.myDataTable.Columns.Count; i++)
            {
                // Copies the displayed column names onto the new table so the existing table style
                // still maps to it. This assumes the view table has at least as many columns as
                // the reloaded one.
                this.myDataTable.Columns[i].ColumnName = base.ViewDataTable.Columns[i].ColumnName;
            }
            base.UpdateView(this.myDataTable);
        }

        public override void Button3_Func()
        {
            if (Form_popup.ShowDialog("是否确定参数恢复至出厂设置?", POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
            {
                Form form = new Form_select();
                // A second confirmation through Form_select is needed; anything other than Yes
                // aborts before the log and the reset.
                if (form.ShowDialog() != DialogResult.Yes)
                {
                    return;
                }
                // The last argument is true only when g_OnOffLine is "Online" and g_OnOffLineFlag
                // is set.
                log_info.Insert(new LogInfo("重置操作", "重置所有参数到出厂设置", InitCommonVars.g_Select_Grade_User, InitCommonVars.g_Select_Grade_User), true, (InitCommonVars.g_OnOffLine == "Online") && InitCommonVars.g_OnOffLineFlag);
                // Clears the stored parameters, then rebuilds the parameter table from defaults;
                // the grid is not refreshed here.
                fsys.Clear();
                InitCommonVars.InitfsysTable();
            }
        }

        public override void Button4_Func()
        {
            if (Form_popup.ShowDialog("是否确定上传参数?", POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
            {
                fsys.Upload();
            }
        }

        private void InitializeComponent()
        {
            this.backgroundWorker1 = new BackgroundWorker();
            base.SuspendLayout();
            base.AutoScaleDimensions = new SizeF(96f, 96f);
            base.ClientSize = new Size(0x400, 0x2dd);
            base.Location = new Point(0, 0);
            base.Margin = new Padding(2);
            base.Name = "Form_fsys";
            base.ResumeLayout(false);
        }
    }
}
