/*
 * Base full-screen form for field editing. Subclasses fill EditData, FormInfo and FormTip in their
 * constructors. OnLoad turns each entry into a label and a text box, read-only where the entry is
 * disabled. Soft keys and the keyboard both lead to Button1_Func, which moves focus to the next
 * editable box, and to Button2_Func, which subclasses override to save after UpdateEditData copies
 * the text back. Text boxes and EditData entries stay paired by index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace WELTADOR.Gui
{
    /// <summary>
    /// 编辑界面：按EditData显示标签和输入框(edit_disable的只读)，下方软键。
    /// 软键0(F1/Esc)关闭，软键1(F2)调用Button1_Func(选择下一项)，软键2(F3)调用Button2_Func(保存)。
    /// </summary>
    public class Form_edit : GuiBaseForm
    {
        public struct edit_struct
        {
            public string label;
            public string edit;
            public bool edit_disable;
        }

        /// <summary>
        /// Must be filled before the form loads; entries added later get no text box.
        /// </summary>
        protected edit_struct[] EditData = null;
        protected string FormInfo = "";
        protected string FormTip = "";

        private Label labelInfo;
        private Label labelTip;
        private Panel panelEdit;
        private SoftKeyControl softKeyControl1;
        private List<TextBox> EditBoxes = new List<TextBox>();
        /// <summary>
        /// Index of the box that last got focus. It starts at -1, so the first move checks box 0
        /// first.
        /// </summary>
        private int FocusIndex = -1;

        public Form_edit()
        {
            Text = Name = GetType().Name;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(0, 0);
            ClientSize = new Size(1024, 768);
            KeyPreview = true;

            panelEdit = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = IndustrialColor.Background.Primary };
            labelInfo = new Label { Dock = DockStyle.Top, Height = 70, Font = fontBold18, Padding = new Padding(30, 0, 0, 0),
                TextAlign = ContentAlignment.MiddleLeft, ForeColor = Color.White, BackColor = IndustrialColor.Accent.Primary };
            labelTip = new Label { Dock = DockStyle.Bottom, Height = 50, Font = fontRegular, Padding = new Padding(30, 0, 0, 0),
                TextAlign = ContentAlignment.MiddleLeft, ForeColor = IndustrialColor.Text.Secondary, BackColor = IndustrialColor.Background.Primary };
            softKeyControl1 = new SoftKeyControl { Dock = DockStyle.Bottom, Height = 100 };
            Controls.Add(panelEdit);
            Controls.Add(labelInfo);
            Controls.Add(labelTip);
            Controls.Add(softKeyControl1);
            KeyUp += Form_edit_KeyUp;
        }

        protected override void OnLoad(EventArgs e)
        {
            labelInfo.Text = FormInfo;
            labelTip.Text = FormTip;
            for (int i = 0; EditData != null && i < EditData.Length; i++)
            {
                // Copies the loop variable so each Enter handler records its own box index.
                int index = i;
                TextBox edit = new TextBox { Text = EditData[i].edit, Font = fontRegular18, ReadOnly = EditData[i].edit_disable,
                    TabStop = !EditData[i].edit_disable };
                // Rows are 60 pixels apart starting at y=30, so the fifth entry (i=4) sits at
                // y=270.
                edit.SetBounds(350, 30 + i * 60, 600, 44);
                Label label = new Label { Text = EditData[i].label, Font = fontRegular18, TextAlign = ContentAlignment.MiddleRight,
                    ForeColor = IndustrialColor.Text.Primary };
                label.SetBounds(30, 30 + i * 60, 300, edit.Height);
                edit.Enter += (sender, args) => FocusIndex = index;
                panelEdit.Controls.Add(label);
                panelEdit.Controls.Add(edit);
                EditBoxes.Add(edit);
            }
            base.OnLoad(e);
            // Focus goes to the first editable box; if no box is editable, nothing is focused.
            MoveToNextFocus();
        }

        protected void AppFormSetSoftKeys(params string[] names)
        {
            // The soft key control is given Form_edit_KeyUp, the same handler the keyboard uses.
            softKeyControl1.SetFormSoftKeys(new List<string>(names), Form_edit_KeyUp);
        }

        /// <summary>
        /// 模拟称键(testScale为Y时)，同称量界面：打开模拟称窗口，其中输入的重量为秤的读数
        /// </summary>
        protected void AddTestScaleKey()
        {
            Button bt_scale = new Button { Text = "模拟称", Font = fontRegular18, Location = new Point(860, 13), Size = new Size(150, 44), BackColor = Color.White,
                Visible = System.Configuration.ConfigurationManager.AppSettings["testScale"] == "Y", TabStop = false };
            bt_scale.Click += (s, e) => { Form_scale.formScale.showtest(false, this); Form_scale.formScale.showtest(true, this); };
            Controls.Add(bt_scale);
            bt_scale.BringToFront();
        }

        /// <summary>
        /// 把输入框内容写回EditData[].edit
        /// </summary>
        protected void UpdateEditData()
        {
            // Loops over the boxes rather than EditData, so it does nothing before OnLoad has
            // built them.
            for (int i = 0; i < EditBoxes.Count; i++)
                EditData[i].edit = EditBoxes[i].Text;
        }

        /// <summary>
        /// 焦点移到下一个可编辑的输入框
        /// </summary>
        protected void MoveToNextFocus()
        {
            for (int i = 1; i <= EditBoxes.Count; i++)
            {
                // Wraps around, starting after the current box. With 4 boxes and FocusIndex 3 it
                // checks 0, 1, 2 and then 3. Read-only boxes are skipped, and if all of them are
                // read-only focus stays where it is.
                TextBox edit = EditBoxes[(FocusIndex + i + EditBoxes.Count) % EditBoxes.Count];
                if (!edit.ReadOnly)
                {
                    ActiveControl = edit;
                    edit.SelectAll();
                    FocusIndex = EditBoxes.IndexOf(edit);
                    return;
                }
            }
        }

        private void Form_edit_KeyUp(object sender, KeyEventArgs e)
        {
            // Key combinations that include Ctrl are ignored.
            if (e.Control)
                return;
            if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.F1)
                DialogResult = DialogResult.Cancel;     // Mono下另一个模态窗体活动时不执行Close
            else if (e.KeyCode == Keys.F2)
                Button1_Func();
            else if (e.KeyCode == Keys.F3)
                Button2_Func();
        }

        /// <summary>
        /// 选择：下一个输入框
        /// </summary>
        public virtual void Button1_Func()
        {
            MoveToNextFocus();
        }

        /// <summary>
        /// 保存：子类保存EditData
        /// </summary>
        public virtual void Button2_Func()
        {
            // Overrides that don't call this must call UpdateEditData themselves, as the
            // subclasses shown here do.
            UpdateEditData();
        }
    }
}
