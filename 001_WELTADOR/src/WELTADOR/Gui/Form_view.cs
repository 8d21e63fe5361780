/*
 * Provides the base list screen that subclasses fill: a full-screen, read-only DataGrid above a
 * 100 px soft key bar. Subclasses supply data through ViewDataTable or UpdateView and override
 * Button1_Func–Button9_Func and MouseClick_Func. Every highlight goes through SelectRow, which
 * tracks the row in SelectedRow. SelectRow re-applies the highlight after grid cursor moves and
 * defers it until the grid's handle exists. KeyPreview sends keys to Form_view_KeyUp, which maps
 * F1/Esc to close and F2–F10 to the button hooks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace WELTADOR.Gui
{
    /// <summary>
    /// 列表界面：表格显示ViewDataTable，下方软键。
    /// 软键0(F1/Esc)关闭，软键1-9(F2-F10)调用Button1_Func-Button9_Func。
    /// </summary>
    public class Form_view : GuiBaseForm
    {
        private DataGrid dataGrid1;
        private SoftKeyControl softKeyControl1;
        private DataTable _ViewDataTable = null;
        /// <summary>
        /// Holds the highlighted row, or the row waiting to be selected before the handle exists;
        /// -1 means none.
        /// </summary>
        private int SelectedRow = -1;

        public DataTable ViewDataTable
        {
            get { return _ViewDataTable; }
            set
            {
                _ViewDataTable = value;
                // When exactly one custom style exists, its mapping name follows the new table so
                // the style keeps applying.
                if (value != null && dataGrid1.TableStyles.Count == 1)
                    dataGrid1.TableStyles[0].MappingName = value.TableName;
                dataGrid1.DataSource = null;    // 同一张表增删行后重新绑定,表格才更新行数
                dataGrid1.DataSource = value != null && value.Rows.Count == 0 ? value.Clone() : value;     // 空表给表格一个副本：Mono的DataGrid在绑定的空表加行时出错,之后不再移动行
                dataGrid1.TabStop = value != null && value.Rows.Count > 0;     // Mono的DataGrid在空表获得焦点时出错
                if (dataGrid1.TabStop && softKeyControl1.Focused)
                    dataGrid1.Focus();      // 空表时焦点在软键栏，有了行由表格收按键
                // Each assignment resets the selection to row 0; UpdateView(table, row) then moves
                // it.
                SelectRow(0);
            }
        }

        public Form_view()
        {
            Text = Name = GetType().Name;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(0, 0);
            ClientSize = new Size(1024, 768);
            KeyPreview = true;

            dataGrid1 = new DataGrid
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowSorting = false,
                CaptionVisible = false,
                RowHeadersVisible = false,
                Font = fontRegular,
                CaptionFont = fontBold15,
                PreferredRowHeight = 32,
                BackgroundColor = IndustrialColor.Background.Primary
            };
            dataGrid1.CurrentCellChanged += (sender, e) => SelectRow(dataGrid1.CurrentRowIndex);
            dataGrid1.MouseUp += (sender, e) =>
            {
                SelectRow(dataGrid1.CurrentRowIndex);
                // X and Y are relative to the grid.
                MouseClick_Func(e.X, e.Y);
            };
            softKeyControl1 = new SoftKeyControl { Dock = DockStyle.Bottom, Height = 100 };
            softKeyControl1.GotFocus += (sender, e) =>
            {
                if (dataGrid1.TabStop)
                    dataGrid1.Focus();      // 弹出窗口把焦点还给软键栏时，表格有行由表格收按键
            };
            Controls.Add(dataGrid1);
            Controls.Add(softKeyControl1);
            KeyUp += Form_view_KeyUp;
        }

        protected void AppFormSetSoftKeys(params string[] names)
        {
            // The soft keys feed the same handler as the keyboard.
            softKeyControl1.SetFormSoftKeys(new List<string>(names), Form_view_KeyUp);
        }

        /// <summary>
        /// Replaces any existing style. The edit-box hooks attach only to column styles already in
        /// the style, so columns must be added before this call.
        /// </summary>
        protected void SetTableStyle(DataGridTableStyle style)
        {
            style.RowHeadersVisible = false;
            style.PreferredRowHeight = 32;
            style.AlternatingBackColor = IndustrialColor.Card.SurfaceDark;
            style.SelectionBackColor = IndustrialColor.Accent.Blue;
            foreach (DataGridColumnStyle column in style.GridColumnStyles)
            {
                TextBox editBox = column is DataGridTextBoxColumn ? ((DataGridTextBoxColumn)column).TextBox : null;
                if (editBox != null)    // 只读列表：不进入单元格编辑，整行显示选中色
                    editBox.VisibleChanged += (sender, e) =>
                    {
                        if (editBox.Visible)
                            dataGrid1.EndEdit(column, dataGrid1.CurrentRowIndex, true);
                    };
            }
            dataGrid1.TableStyles.Clear();
            dataGrid1.TableStyles.Add(style);
        }

        /// <summary>
        /// 当前行，没有选中行时返回-1
        /// </summary>
        protected int GetCurrentRow()
        {
            // Before the handle exists, the pending SelectedRow is used. Rows outside the table
            // give -1; for example, row 3 of a 3-row table returns -1.
            int row = dataGrid1.IsHandleCreated ? dataGrid1.CurrentRowIndex : SelectedRow;
            if (_ViewDataTable == null || row < 0 || row >= _ViewDataTable.Rows.Count)
                return -1;
            return row;
        }

        protected void UpdateView()
        {
            dataGrid1.Refresh();
        }

        protected void UpdateView(DataTable table)
        {
            // The current row carries over to the new table. If it is out of range there,
            // SelectRow ignores it and row 0 from the setter remains.
            UpdateView(table, GetCurrentRow());
        }

        protected void UpdateView(DataTable table, int row)
        {
            ViewDataTable = table;
            SelectRow(row);
        }

        /// <summary>
        /// 表格标题栏显示信息
        /// </summary>
        protected void UpdateView(string info)
        {
            dataGrid1.CaptionText = info;
            // An empty string hides the caption bar.
            dataGrid1.CaptionVisible = info != "";
        }

        /// <summary>
        /// 选中第一个未完成(完成状态不是"√")的行
        /// </summary>
        protected void setUncompleteRow()
        {
            // Does nothing when the column is missing or every row is complete.
            if (_ViewDataTable == null || !_ViewDataTable.Columns.Contains("完成状态"))
                return;
            for (int i = 0; i < _ViewDataTable.Rows.Count; i++)
            {
                if (_ViewDataTable.Rows[i]["完成状态"].ToString() != "√")
                {
                    SelectRow(i);
                    return;
                }
            }
        }

        private void SelectRow(int row)
        {
            // Out-of-range rows, including -1, are ignored and leave the selection unchanged.
            if (_ViewDataTable == null || row < 0 || row >= _ViewDataTable.Rows.Count)
                return;
            if (!dataGrid1.IsHandleCreated)
            {
                SelectedRow = row;      // 表格创建后(OnLoad)选中
                return;
            }
            // The old highlight is cleared only if it is still within the table, which may have
            // shrunk.
            if (SelectedRow >= 0 && SelectedRow < _ViewDataTable.Rows.Count)
                dataGrid1.UnSelect(SelectedRow);
            SelectedRow = row;
            // CurrentRowIndex is set only when it differs, so a call coming from
            // CurrentCellChanged does not set it again.
            if (dataGrid1.CurrentRowIndex != row)
                dataGrid1.CurrentRowIndex = row;
            dataGrid1.Select(row);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Applies the selection stored before the handle existed.
            SelectRow(SelectedRow);
        }

        private void Form_view_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.PageUp || e.KeyCode == Keys.PageDown)
                SelectRow(dataGrid1.CurrentRowIndex);   // 表格移动光标时清除了选中行
            // With Ctrl held, only the reselection above runs; the soft key actions are skipped.
            if (e.Control)
                return;
            if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.F1)
                Close();
            else if (e.KeyCode == Keys.F2) Button1_Func();
            else if (e.KeyCode == Keys.F3) Button2_Func();
            else if (e.KeyCode == Keys.F4) Button3_Func();
            else if (e.KeyCode == Keys.F5) Button4_Func();
            else if (e.KeyCode == Keys.F6) Button5_Func();
            else if (e.KeyCode == Keys.F7) Button6_Func();
            else if (e.KeyCode == Keys.F8) Button7_Func();
            else if (e.KeyCode == Keys.F9) Button8_Func();
            else if (e.KeyCode == Keys.F10) Button9_Func();
        }

        /// <summary>
        /// These hooks do nothing by default; subclasses override the ones their soft keys use.
        /// </summary>
        public virtual void Button1_Func() { }
        public virtual void Button2_Func() { }
        public virtual void Button3_Func() { }
        public virtual void Button4_Func() { }
        public virtual void Button5_Func() { }
        public virtual void Button6_Func() { }
        public virtual void Button7_Func() { }
        public virtual void Button8_Func() { }
        public virtual void Button9_Func() { }

        /// <summary>
        /// 点击表格，x、y为表格内的坐标
        /// </summary>
        public virtual void MouseClick_Func(int x, int y) { }
    }
}
