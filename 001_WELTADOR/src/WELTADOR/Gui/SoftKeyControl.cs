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
            KeyUp += (sender, e) => { if (KeyHandler != null && !ParentForm.KeyPreview) KeyHandler(this, e); };   // 有焦点时按键交给窗体(预览按键的窗体已自己收到)
        }

        protected override bool IsInputKey(Keys keyData)
        {
            return keyData == Keys.Up || keyData == Keys.Down || base.IsInputKey(keyData);     // 上下键切换软键行,不把焦点移到别的控件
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
            int first = SoftKeys.Count <= 10 ? 0 : Math.Max(0, Math.Min(_CurrentMenuList, (SoftKeys.Count - 1) / 9)) * 9;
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
                if (name.Trim() != "")
                {
                    Keys keyCode = Keys.F1 + i;
                    key.Click += (sender, e) => KeyClick(name, keyCode);
                }
                Controls.Add(key);
            }
            ResumeLayout();
        }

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
