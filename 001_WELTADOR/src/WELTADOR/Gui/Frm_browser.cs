/*
 * Fills the screen at 1024x768 with no border. The URL sits in a label on top, an embedded browser
 * fills the middle, and a soft-key bar runs along the bottom. The bar's one close key closes the
 * form, as F1 or Escape without Ctrl does.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace WELTADOR.Gui
{
    /// <summary>
    /// 网页界面(铁水跟单等)：全屏打开url，F1/Esc关闭
    /// </summary>
    public class Frm_browser : GuiBaseForm
    {
        private Label Label1;
        private WebBrowser webBrowser1;
        private SoftKeyControl softKeyControl1;

        public Frm_browser(string url)
        {
            Text = Name = "Frm_browser";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(0, 0);
            ClientSize = new Size(1024, 768);
            // With KeyPreview on, the form gets keys first. SoftKeyControl sees this and leaves
            // such keys to the form, so they are not handled twice.
            KeyPreview = true;
            BackColor = Color.White;

            Label1 = new Label { Dock = DockStyle.Top, Height = 32, Font = fontRegular, Text = url, TextAlign = ContentAlignment.MiddleLeft };
            softKeyControl1 = new SoftKeyControl { Dock = DockStyle.Bottom, Height = 100 };
            try
            {
                webBrowser1 = new WebBrowser { Dock = DockStyle.Fill, ScriptErrorsSuppressed = true };
                Controls.Add(webBrowser1);
                webBrowser1.Navigate(url);
            }
            catch (Exception ex)    // 没有浏览器内核时只显示地址
            {
                InitGlobalVars.InitCommonVars.WriteLog("Frm_browser", ex.Message);
            }
            Controls.Add(Label1);
            Controls.Add(softKeyControl1);
            // The single key sits in the first column, so clicking it calls Frm_browser_KeyUp with
            // F1, which closes the form.
            softKeyControl1.SetFormSoftKeys(new List<string>() { "关闭.PNG" }, Frm_browser_KeyUp);
            KeyUp += Frm_browser_KeyUp;
        }

        private void Frm_browser_KeyUp(object sender, KeyEventArgs e)
        {
            if (!e.Control && (e.KeyCode == Keys.F1 || e.KeyCode == Keys.Escape))
                Close();
        }
    }
}
