/*
 * Base full-screen menu form. Subclasses set MenuInfo and MenuData. OnLoad lays out one numbered
 * button per entry, each with a tip label below it. Clicks, number keys and function keys all go
 * through Button_Func to the four virtual Button*_Func handlers. GetConfigMenus builds MenuData
 * from a comma-separated configuration value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace WELTADOR.Gui
{
    /// <summary>
    /// 菜单界面：MenuInfo为标题，MenuData每项一个按钮(下面显示提示)。
    /// 点击按钮或按F1-F9/数字键1-9调用Button_Func(序号)，Esc/数字键0/关闭键关闭。
    /// </summary>
    public class Form_func : GuiBaseForm
    {
        public struct menu_struct
        {
            public string info;
            public string tip;
        }

        protected string MenuInfo = "";
        protected menu_struct[] MenuData = null;

        private Label labelInfo;
        private Panel panelMenu;
        private SoftKeyControl softKeyControl1;

        public Form_func()
        {
            Text = Name = GetType().Name;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(0, 0);
            ClientSize = new Size(1024, 768);
            KeyPreview = true;

            panelMenu = new Panel { Dock = DockStyle.Fill, BackColor = IndustrialColor.Background.Primary };
            labelInfo = new Label { Dock = DockStyle.Top, Height = 70, Font = fontBold18, Padding = new Padding(30, 0, 0, 0),
                TextAlign = ContentAlignment.MiddleLeft, ForeColor = Color.White, BackColor = IndustrialColor.Accent.Primary };
            softKeyControl1 = new SoftKeyControl { Dock = DockStyle.Bottom, Height = 100 };
            // The close soft key closes the form directly instead of going through the key
            // handler.
            softKeyControl1.SetFormSoftKeys(new List<string> { "关闭.PNG" }, (sender, e) => Close());
            Controls.Add(panelMenu);
            Controls.Add(labelInfo);
            Controls.Add(softKeyControl1);
            KeyUp += Form_func_KeyUp;
        }

        protected override void OnLoad(EventArgs e)
        {
            labelInfo.Text = MenuInfo;
            int count = MenuData == null ? 0 : MenuData.Length;
            // More than six items switch to two columns, filled top to bottom. For example, 9
            // items give 2 columns of 5 rows: items 0–4 on the left and 5–8 on the right.
            int columns = count > 6 ? 2 : 1;
            // Max(1, ...) keeps rows at least 1, so the height division below never divides by
            // zero when MenuData is empty.
            int rows = Math.Max(1, (count + columns - 1) / columns);
            int cellWidth = panelMenu.Width / columns;
            // Row height is capped at 110 pixels; the button takes 6/10 of it and the tip the
            // other 4/10.
            int cellHeight = Math.Min(110, (panelMenu.Height - 20) / rows);
            for (int i = 0; i < count; i++)
            {
                int index = i;
                int x = (i / rows) * cellWidth + 60;
                int y = (i % rows) * cellHeight + 20;
                IndustrialButton button = new IndustrialButton { IsPrimary = true, Font = fontBold18,
                    Text = string.Format("{0}. {1}", i + 1, MenuData[i].info) };
                // The 60-pixel left inset and the width reduced by 120 leave a 60-pixel margin on
                // both sides of each cell.
                button.SetBounds(x, y, cellWidth - 120, cellHeight * 6 / 10);
                button.Click += (sender, args) => Button_Func(index);
                Label tip = new Label { Text = MenuData[i].tip, Font = fontRegular, ForeColor = IndustrialColor.Text.Secondary };
                tip.SetBounds(x, y + cellHeight * 6 / 10, cellWidth - 120, cellHeight * 4 / 10);
                panelMenu.Controls.Add(button);
                panelMenu.Controls.Add(tip);
            }
            base.OnLoad(e);
        }

        /// <summary>
        /// 读取MFS.cfg中的菜单配置(逗号分隔的菜单项)，没有配置时返回null
        /// </summary>
        protected menu_struct[] GetConfigMenus(string key)
        {
            string menus = InitGlobalVars.MFSConfig.Get(key);
            if (string.IsNullOrEmpty(menus))
                return null;
            // Empty items are dropped, but whitespace-only items are kept and trim to empty
            // labels.
            string[] items = menus.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            menu_struct[] data = new menu_struct[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                data[i].info = items[i].Trim();
                data[i].tip = "";
            }
            return data;
        }

        private void Form_func_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Control)
                return;
            int index = -1;
            // F1–F9, top-row digits 1–9 and numpad digits 1–9 each map to zero-based indexes 0–8;
            // for example, F3 or 3 gives index 2.
            if (e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F9)
                index = e.KeyCode - Keys.F1;
            else if (e.KeyCode >= Keys.D1 && e.KeyCode <= Keys.D9)
                index = e.KeyCode - Keys.D1;
            else if (e.KeyCode >= Keys.NumPad1 && e.KeyCode <= Keys.NumPad9)
                index = e.KeyCode - Keys.NumPad1;
            else if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.D0 || e.KeyCode == Keys.NumPad0)
                Close();
            // Indexes past the menu length are ignored, so pressing 7 on a five-item menu does
            // nothing.
            if (index >= 0 && MenuData != null && index < MenuData.Length)
                Button_Func(index);
        }

        /// <summary>
        /// 菜单按钮：第btn_id项(从0起)调用Button{btn_id+1}_Func
        /// </summary>
        public virtual void Button_Func(int btn_id)
        {
            // Only the first four items have handlers here. Later items are shown, but nothing
            // happens for them unless a subclass overrides Button_Func.
            if (btn_id == 0) Button1_Func();
            else if (btn_id == 1) Button2_Func();
            else if (btn_id == 2) Button3_Func();
            else if (btn_id == 3) Button4_Func();
        }

        public virtual void Button1_Func() { }
        public virtual void Button2_Func() { }
        public virtual void Button3_Func() { }
        public virtual void Button4_Func() { }
    }
}
