/*
 * Full-screen read-only text viewer. Callers set ShowTitle and ShowInfo before showing it. The
 * Load handler puts the title in the header and the paragraphs in a scrolling text box. F1, Escape
 * or the close soft key close it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace WELTADOR.Gui
{
    /// <summary>
    /// 信息显示(生产工艺等)：标题ShowTitle，正文ShowInfo逐段显示，F1/Esc关闭
    /// </summary>
    public class Form_info : GuiBaseForm
    {
        private Label Label1;
        private TextBox TextBox1;
        private SoftKeyControl softKeyControl1;

        public List<String> ShowInfo { get; set; }
        public String ShowTitle { get; set; }

        public Form_info()
        {
            Text = Name = "Form_info";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(0, 0);
            ClientSize = new Size(1024, 768);
            KeyPreview = true;
            BackColor = Color.FromArgb(9, 95, 168);

            Label1 = new Label { Dock = DockStyle.Top, Height = 60, Font = fontBold18, ForeColor = Color.White, TextAlign = ContentAlignment.MiddleCenter };
            TextBox1 = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Font = fontRegular18 };
            softKeyControl1 = new SoftKeyControl { Dock = DockStyle.Bottom, Height = 100 };
            Controls.Add(TextBox1);
            Controls.Add(Label1);
            Controls.Add(softKeyControl1);
            softKeyControl1.SetFormSoftKeys(new List<String>() { "关闭.PNG" }, Form_info_KeyUp);
            KeyUp += Form_info_KeyUp;
            Load += (sender, e) =>
            {
                Label1.Text = ShowTitle;
                // Paragraphs are separated by a blank line, and every line break, \r\n or \n, is
                // turned into the platform newline. For example, paragraphs "a" and "b" show as a,
                // an empty line, then b.
                TextBox1.Text = ShowInfo == null ? "" : String.Join(Environment.NewLine + Environment.NewLine, ShowInfo).Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
                // Puts the caret at the start with nothing selected, so the text opens at its top.
                TextBox1.Select(0, 0);
            };
        }

        private void Form_info_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Control) return;
            if (e.KeyCode == Keys.F1 || e.KeyCode == Keys.Escape)
                Close();
        }
    }
}
