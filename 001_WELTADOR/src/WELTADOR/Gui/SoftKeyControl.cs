/*
 * SetFormSoftKeys stores the key names and the form's handler, and ShowSoftKeys rebuilds one row
 * of picture or label controls. Each click, and each F key pressed while the bar has focus, ends
 * in KeyClick or in the handler with a Keys code. Key images are loaded once per name and kept in
 * a static cache shared by all bars.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace WELTADOR.Gui
{
    /// <summary>
    /// 软键栏：一行触摸键，点击第i个键时按对应的F键调用窗体的按键函数。
    /// 超过10个键时每行9个(F1-F9)，CurrentMenuList选择显示的行(第2行由窗体把F1-F9加12)。
    /// 键名为InitCommonVars.ImageDirectory下的图片文件名，没有图片时显示键名。
    /// 软键栏有焦点时左右键切换行(上下键由窗体使用)，F键同点击显示的对应键。
    /// </summary>
    public class SoftKeyControl : UserControl
    {
        private static Dictionary<string, Image> KeyImages = new Dictionary<string, Image>();
        private static Font KeyFont = new Font("Microsoft YaHei", 15f, FontStyle.Bold);
        private List<string> SoftKeys = new List<string>();
        private KeyEventHandler KeyHandler = null;
        private int _CurrentMenuList = 0;

        public int CurrentMenuList
        {
            get { return _CurrentMenuList; }
            set { _CurrentMenuList = value; ShowSoftKeys(); }
        }

        /// <summary>
        /// 键名到键码的映射(可为null)，有映射的键按映射的键码调用
        /// </summary>
        public Dictionary<string, byte> SoftkeyMap { get; set; }

        public SoftKeyControl()
        {
            BackColor = IndustrialColor.Background.Secondary;
            Resize += (sender, e) => ShowSoftKeys();
            KeyUp += SoftKeyControl_KeyUp;
        }

        private void SoftKeyControl_KeyUp(object sender, KeyEventArgs e)
        {
            // Up to 10 keys fit in one row; more are split nine per row. For example, 11 keys give
            // (11+8)/9 = 2 rows and 19 keys give 3.
            int rows = SoftKeys.Count <= 10 ? 1 : (SoftKeys.Count + 8) / 9;
            // F1 gives 0. Since at most 10 keys are shown, only F1 to F10 can give an index inside
            // the row.
            int index = e.KeyCode - Keys.F1;
            // Arrow keys are tested before the KeyPreview check, so rows switch even on previewing
            // forms. Right adds 1 and Left adds rows-1, both modulo rows: with 3 rows, Left on row
            // 0 goes to 2. A stale value past the last row is clamped first.
            if ((e.KeyCode == Keys.Left || e.KeyCode == Keys.Right) && rows > 1)
                CurrentMenuList = (Math.Min(_CurrentMenuList, rows - 1) + (e.KeyCode == Keys.Right ? 1 : rows - 1)) % rows;
            else if (KeyHandler == null || ParentForm.KeyPreview)     // 预览按键的窗体已自己收到
                return;
            else if (index >= 0 && index < Controls.Count && SoftkeyMap != null && Controls[index].Tag != null && SoftkeyMap.ContainsKey((string)Controls[index].Tag))
                KeyClick((string)Controls[index].Tag, e.KeyCode);
            else
                KeyHandler(this, e);       // 有焦点时按键交给窗体
        }

        protected override bool IsInputKey(Keys keyData)
        {
            return keyData == Keys.Up || keyData == Keys.Down || keyData == Keys.Left || keyData == Keys.Right || base.IsInputKey(keyData);     // 方向键切换软键行,不把焦点移到别的控件
        }

        public void SetFormSoftKeys(List<string> images, KeyEventHandler handler)
        {
            SoftKeys = images ?? new List<string>();
            KeyHandler = handler;
            ShowSoftKeys();
        }

        private void ShowSoftKeys()
        {
            int perRow = SoftKeys.Count <= 10 ? SoftKeys.Count : 9;
            // This is the first shown index. With 20 keys and CurrentMenuList 1 it is 9, showing
            // keys 9-17. A value of 5 is clamped to the last row, (20-1)/9 = 2, giving 18 and two
            // keys.
            int first = SoftKeys.Count <= 10 ? 0 : Math.Max(0, Math.Min(_CurrentMenuList, (SoftKeys.Count - 1) / 9)) * 9;
            // Dividing by at least 9 keeps short rows at nine-key width. For example, one key on a
            // 1024-px bar is 113 px wide.
            int width = Width / Math.Max(perRow, 9);

            SuspendLayout();
            while (Controls.Count > 0)
                Controls[0].Dispose();
            for (int i = 0; i < perRow && first + i < SoftKeys.Count; i++)
            {
                string name = SoftKeys[first + i] ?? "";
                Image image = GetKeyImage(name);
                Control key;
                if (image != null)
                    key = new PictureBox { Image = image, SizeMode = PictureBoxSizeMode.StretchImage };
                else
                    key = new Label
                    {
                        Text = Path.GetFileNameWithoutExtension(name).Trim(),
                        TextAlign = ContentAlignment.MiddleCenter,
                        Font = KeyFont,
                        ForeColor = IndustrialColor.Button.PrimaryText,
                        BackColor = name.Trim() == "" ? IndustrialColor.Background.BrandDark : IndustrialColor.Button.PrimaryBg,
                        BorderStyle = BorderStyle.FixedSingle
                    };
                key.SetBounds(i * width + 2, 2, width - 4, Height - 4);
                // Blank names become dark filler labels with no click handler and no Tag, so the
                // SoftkeyMap check in SoftKeyControl_KeyUp skips them.
                if (name.Trim() != "")
                {
                    Keys keyCode = Keys.F1 + i;
                    key.Click += (sender, e) => KeyClick(name, keyCode);
                    key.Tag = name;
                }
                Controls.Add(key);
            }
            ResumeLayout();
        }

        /// <summary>
        /// A SoftkeyMap entry replaces the F-key code; for example, a name mapped to 13 sends
        /// Keys.Enter. Without a handler, the click does nothing.
        /// </summary>
        private void KeyClick(string name, Keys keyCode)
        {
            byte mapCode;
            if (SoftkeyMap != null && SoftkeyMap.TryGetValue(name, out mapCode))
                keyCode = (Keys)mapCode;
            if (KeyHandler != null)
                KeyHandler(this, new KeyEventArgs(keyCode));
        }

        private static Image GetKeyImage(string name)
        {
            Image image;
            if (name.Trim() == "")
                return null;
            // Names with no matching file are cached as null too, so the folder is scanned only
            // once per name. The file-name match ignores case.
            if (!KeyImages.TryGetValue(name, out image))
            {
                if (Directory.Exists(InitGlobalVars.InitCommonVars.ImageDirectory))
                    foreach (string file in Directory.GetFiles(InitGlobalVars.InitCommonVars.ImageDirectory))
                        if (string.Equals(Path.GetFileName(file), name, StringComparison.OrdinalIgnoreCase))
                            image = new Bitmap(file);
                KeyImages[name] = image;
            }
            return image;
        }
    }
}
