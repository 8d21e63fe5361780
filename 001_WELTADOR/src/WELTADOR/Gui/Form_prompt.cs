/*
 * Shows a full-screen 1024x768 help window with the first image in ImageDirectory whose file name
 * contains the upper-cased form text after its first underscore. The window closes on a click or
 * on Esc, Enter or F1 without Ctrl.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace WELTADOR.Gui
{
    /// <summary>
    /// 帮助(Ctrl+F1)：全屏显示ImageDirectory下文件名含窗体名(Form_后的部分，大写)的帮助图片，Esc/Enter/F1或点击关闭
    /// </summary>
    public class Form_prompt : GuiBaseForm
    {
        public Form_prompt(string formText)
        {
            Text = Name = "Form_prompt";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(0, 0);
            ClientSize = new Size(1024, 768);
            TopMost = true;
            KeyPreview = true;

            // For example, "Form_receive" becomes "FORM_RECEIVE" and then "RECEIVE"; text without
            // an underscore is kept whole. IndexOf is case-sensitive, so the file name must
            // contain the upper-case form.
            string formname = formText.ToUpper();
            if (formname.IndexOf("_") >= 0)
                formname = formname.Substring(formname.IndexOf("_") + 1);
            PictureBox picture = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.White };
            // If the directory is missing or no file matches, the window stays plain white.
            if (Directory.Exists(InitGlobalVars.InitCommonVars.ImageDirectory))
                foreach (FileInfo file in new DirectoryInfo(InitGlobalVars.InitCommonVars.ImageDirectory).GetFiles())
                    if (file.Name.IndexOf(formname) >= 0)
                    {
                        picture.Image = new Bitmap(file.FullName);
                        break;
                    }
            picture.Click += (sender, e) => Close();
            Controls.Add(picture);
            KeyUp += (sender, e) =>
            {
                // F1 pressed with Ctrl does not close the window.
                if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Enter || (e.KeyCode == Keys.F1 && !e.Control))
                    Close();
            };
        }
    }
}
