/*
 * Modal single-line input dialog reached only through static ShowDialog overloads. They all call
 * one private overload, which can clear the shared ReturnString, then builds and shows the dialog.
 * The box starts with ReturnString's text. Confirming by button or Enter writes the text back to
 * ReturnString and returns Yes. Escape or Cancel return Cancel and leave ReturnString as it was.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using InitGlobalVars;

namespace WELTADOR.Gui
{
    /// <summary>
    /// 输入框：输入结果在ReturnString(确认返回Yes，Esc/取消返回Cancel)。
    /// clear为true时清空ReturnString重新输入，为false时编辑ReturnString中的预设值。
    /// unit显示在输入框后(单位)，tip显示在输入框下。POPUP_BUTTONS.NO时不显示按钮(Enter确认，Esc取消)。
    /// </summary>
    public class Form_input : GuiBaseForm
    {
        /// <summary>
        /// Static and shared across calls: it carries the preset in and the result out, so read it
        /// right after ShowDialog returns Yes.
        /// </summary>
        public static string ReturnString = "";
        private TextBox textInput;

        private Form_input(string caption, string unit, string tip, POPUP_BUTTONS buttons)
        {
            Text = Name = "Form_input";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(640, 320);
            ShowInTaskbar = false;
            TopMost = true;
            KeyPreview = true;

            Panel panel = new Panel { Dock = DockStyle.Fill, BorderStyle = BorderStyle.FixedSingle, BackColor = IndustrialColor.Card.Surface };
            Label labelTitle = new Label { Dock = DockStyle.Top, Height = 50, Text = caption, Font = fontBold15, Padding = new Padding(12, 0, 0, 0),
                TextAlign = ContentAlignment.MiddleLeft, ForeColor = Color.White, BackColor = IndustrialColor.Accent.Primary };
            textInput = new TextBox { Text = ReturnString, Font = fontRegular24 };
            textInput.SetBounds(40, 80, 440, 50);
            Label labelUnit = new Label { Text = unit, Font = fontRegular18, TextAlign = ContentAlignment.MiddleLeft };
            labelUnit.SetBounds(490, 80, 120, 50);
            Label labelTip = new Label { Text = tip, Font = fontRegular, ForeColor = IndustrialColor.Text.Secondary };
            labelTip.SetBounds(40, 140, 560, 40);
            panel.Controls.AddRange(new Control[] { labelTitle, textInput, labelUnit, labelTip });
            if (buttons != POPUP_BUTTONS.NO)
            {
                IndustrialButton buttonOK = new IndustrialButton { Text = LangString.Get(LANG_ID.FORM_POPUP_BUTTON1_TEXT), Font = fontBold15, IsPrimary = true };
                // A lone OK button is centered at x=240; when Cancel sits beside it at 350, OK
                // moves left to 130.
                buttonOK.SetBounds(buttons == POPUP_BUTTONS.OK ? 240 : 130, 220, 160, 56);
                buttonOK.Click += (sender, e) => InputOK();
                panel.Controls.Add(buttonOK);
            }
            // Only OKCancel adds a Cancel button; with NO neither button is shown.
            if (buttons == POPUP_BUTTONS.OKCancel)
            {
                IndustrialButton buttonCancel = new IndustrialButton { Text = LangString.Get(LANG_ID.FORM_POPUP_BUTTON2_TEXT), Font = fontBold15 };
                buttonCancel.SetBounds(350, 220, 160, 56);
                buttonCancel.Click += (sender, e) => DialogResult = DialogResult.Cancel;
                panel.Controls.Add(buttonCancel);
            }
            Controls.Add(panel);
            // Focuses the box and selects the preset text, so typing replaces it.
            ActiveControl = textInput;
            textInput.SelectAll();
            KeyUp += Form_input_KeyUp;
        }

        private void InputOK()
        {
            ReturnString = textInput.Text;
            // Setting DialogResult on a modal form closes it and makes ShowDialog return Yes.
            DialogResult = DialogResult.Yes;
        }

        private void Form_input_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter confirms on key release; because KeyPreview is on, this works whichever
            // control has focus.
            if (e.KeyCode == Keys.Enter)
                InputOK();
            else if (e.KeyCode == Keys.Escape)
                DialogResult = DialogResult.Cancel;
        }

        private static DialogResult ShowDialog(string caption, string unit, string tip, bool clear, POPUP_BUTTONS buttons)
        {
            // Clearing has to happen before construction, because the constructor copies
            // ReturnString into the box.
            if (clear)
                ReturnString = "";
            // The using block disposes the dialog once ShowDialog has returned its result.
            using (Form_input form = new Form_input(caption, unit, tip, buttons))
                return form.ShowDialog();
        }

        /// <summary>
        /// Caption comes from the language table, with no unit or tip, and OK and Cancel buttons.
        /// </summary>
        public static DialogResult ShowDialog(LANG_ID caption, bool clear)
        {
            return ShowDialog(LangString.Get(caption), "", "", clear, POPUP_BUTTONS.OKCancel);
        }

        public static DialogResult ShowDialog(string caption, bool clear, POPUP_BUTTONS buttons = POPUP_BUTTONS.OKCancel)
        {
            return ShowDialog(caption, "", "", clear, buttons);
        }

        public static DialogResult ShowDialog(string caption, string unit, bool clear)
        {
            return ShowDialog(caption, unit, "", clear, POPUP_BUTTONS.OKCancel);
        }

        public static DialogResult ShowDialog(string caption, string unit, string tip, bool clear)
        {
            return ShowDialog(caption, unit, tip, clear, POPUP_BUTTONS.OKCancel);
        }
    }
}
