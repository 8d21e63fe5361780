/*
 * Shows a borderless, topmost popup whose buttons each end the dialog with a fixed DialogResult.
 * The static ShowDialog overloads build a modal instance, while Show and ShowClose keep one
 * non-modal message without buttons in MessageForm. Buttons are always created in the order Yes,
 * No, Cancel, skipping any with null text, and ButtonResults keeps that order so Enter and F1, F2,
 * F3 give the same results as clicks. RestoreFocusOnClose hooks a form's Load, FormClosed and
 * Disposed events so keyboard focus goes back to the modal form underneath, with HandingBack
 * passing a pending focus target between forms that close and open in quick succession.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using InitGlobalVars;

namespace WELTADOR.Gui
{
    /// <summary>
    /// Passed to the public constructor: OK creates one button returning Yes, OKCancel adds a
    /// second that returns No, and NO creates no buttons at all, which also disables the keyboard
    /// shortcuts.
    /// </summary>
    public enum POPUP_BUTTONS { OK, OKCancel, NO }

    /// <summary>
    /// 提示框：ShowDialog等待确认(确认=Yes，取消=No，是/否=Yes/No)，Show显示不等待的提示(ShowClose关闭)。
    /// Enter=第一个按钮，F1-F3=按钮顺序，Esc=取消。
    /// </summary>
    public class Form_popup : GuiBaseForm
    {
        /// <summary>
        /// Holds at most one non-modal message at a time. Show reuses it while it is alive, and
        /// ShowClose disposes it and sets it back to null.
        /// </summary>
        private static Form_popup MessageForm = null;
        /// <summary>
        /// Set by the restore handler while its posted focus call is still waiting, and reset to
        /// null when that call runs. A form that loads in between takes this control as its focus
        /// target if the control belongs to the form underneath.
        /// </summary>
        private static Control HandingBack = null;     // 刚关闭的窗体还没还回焦点的控件
        private Label labelCaption;
        /// <summary>
        /// Stores the result of each created button in display order. Index 0 is used for Enter and
        /// index i for key F(i+1); the list is empty when no buttons were made.
        /// </summary>
        private List<DialogResult> ButtonResults = new List<DialogResult>();

        public Form_popup(LANG_ID caption, POPUP_BUTTONS buttons)
            : this(LangString.Get(caption), buttons)
        {
        }

        /// <summary>
        /// The tip and cancel texts are always null here, so this path never creates a Cancel
        /// button.
        /// </summary>
        public Form_popup(string caption, POPUP_BUTTONS buttons)
            : this(caption, null,
                   buttons == POPUP_BUTTONS.NO ? null : LangString.Get(LANG_ID.FORM_POPUP_BUTTON1_TEXT),
                   buttons == POPUP_BUTTONS.OKCancel ? LangString.Get(LANG_ID.FORM_POPUP_BUTTON2_TEXT) : null, null)
        {
        }

        /// <summary>
        /// A null text skips that button. The remaining buttons move left to fill the gap, so a
        /// button's position does not tell you which result it returns.
        /// </summary>
        private Form_popup(string caption, string tip, string yesText, string noText, string cancelText)
        {
            Text = Name = "Form_popup";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            // The button centering below is computed from this fixed 640 width.
            ClientSize = new Size(640, 320);
            ShowInTaskbar = false;
            TopMost = true;
            KeyPreview = true;

            Panel panel = new Panel { Dock = DockStyle.Fill, BorderStyle = BorderStyle.FixedSingle, BackColor = IndustrialColor.Card.Surface };
            labelCaption = new Label { Dock = DockStyle.Fill, Text = caption, Font = fontRegular18, TextAlign = ContentAlignment.MiddleCenter,
                ForeColor = IndustrialColor.Text.Primary };
            // When there is no tip, the label's height is 0, so the caption takes the space
            // instead.
            Label labelTip = new Label { Dock = DockStyle.Bottom, Height = string.IsNullOrEmpty(tip) ? 0 : 40, Text = tip, Font = fontRegular,
                TextAlign = ContentAlignment.MiddleCenter, ForeColor = IndustrialColor.Text.Secondary };
            Panel panelButtons = new Panel { Dock = DockStyle.Bottom, Height = 80 };
            Label labelTitle = new Label { Dock = DockStyle.Top, Height = 50, Text = LangString.Get(LANG_ID.FORM_POPUP_TITLE), Font = fontBold15, Padding = new Padding(12, 0, 0, 0),
                TextAlign = ContentAlignment.MiddleLeft, ForeColor = Color.White, BackColor = IndustrialColor.Accent.Primary };
            // Docking is applied to the most recently added control first. The title therefore
            // takes the top edge, the button panel the bottom edge, the tip sits just above the
            // buttons, and the caption fills whatever is left.
            panel.Controls.Add(labelCaption);
            panel.Controls.Add(labelTip);
            panel.Controls.Add(panelButtons);
            panel.Controls.Add(labelTitle);
            Controls.Add(panel);

            // The order is fixed as Yes, No, Cancel. A null entry is skipped, so ButtonResults may
            // be shorter than three.
            foreach (var button in new[] { Tuple.Create(yesText, DialogResult.Yes), Tuple.Create(noText, DialogResult.No), Tuple.Create(cancelText, DialogResult.Cancel) })
            {
                if (button.Item1 == null)
                    continue;
                // Only the first created button is marked primary, which matches the button Enter
                // triggers.
                IndustrialButton key = new IndustrialButton { Text = button.Item1, Font = fontBold15, IsPrimary = ButtonResults.Count == 0 };
                // Setting DialogResult on the modal form closes it, and ShowDialog then returns
                // this value. Each handler captures its own tuple from the loop.
                key.Click += (sender, e) => DialogResult = button.Item2;
                panelButtons.Controls.Add(key);
                ButtonResults.Add(button.Item2);
            }
            // Each button is 180 wide with a 20 gap, so the row spans count*200-20. For 2 buttons,
            // (640-400+20)/2 = 130, giving x = 130 and 330 and a right margin of 640-510 = 130.
            // For 3 buttons the start is x = 30.
            for (int i = 0; i < panelButtons.Controls.Count; i++)
                panelButtons.Controls[i].SetBounds((ClientSize.Width - panelButtons.Controls.Count * 200 + 20) / 2 + i * 200, 10, 180, 56);
            KeyUp += Form_popup_KeyUp;
        }

        /// <summary>
        /// KeyPreview lets the form receive these keys even while a button has focus.
        /// </summary>
        private void Form_popup_KeyUp(object sender, KeyEventArgs e)
        {
            // A popup without buttons ignores every key, and any combination with Ctrl is ignored.
            if (ButtonResults.Count == 0 || e.Control)
                return;
            // Escape returns Cancel even when no Cancel button exists. The F-key range depends on
            // the button count: with 2 buttons, F1 maps to index 0, F2 to index 1, and F3 is
            // ignored.
            if (e.KeyCode == Keys.Enter)
                DialogResult = ButtonResults[0];
            else if (e.KeyCode == Keys.Escape)
                DialogResult = DialogResult.Cancel;
            else if (e.KeyCode >= Keys.F1 && e.KeyCode < Keys.F1 + ButtonResults.Count)
                DialogResult = ButtonResults[e.KeyCode - Keys.F1];
        }

        public static DialogResult ShowDialog(LANG_ID caption, POPUP_BUTTONS buttons = POPUP_BUTTONS.OK, string tip = null)
        {
            return ShowDialog(LangString.Get(caption), buttons, tip);
        }

        public static DialogResult ShowDialog(string caption, POPUP_BUTTONS buttons, string tip = null)
        {
            // The first button is always supplied here, so POPUP_BUTTONS.NO still gets an OK
            // button. OKCancel adds a second button that returns No, and there is never a Cancel
            // button, although Esc can still return Cancel.
            using (Form_popup form = new Form_popup(caption, tip,
                LangString.Get(LANG_ID.FORM_POPUP_BUTTON1_TEXT),
                buttons == POPUP_BUTTONS.OKCancel ? LangString.Get(LANG_ID.FORM_POPUP_BUTTON2_TEXT) : null, null))
            {
                // Disposes any pending non-modal message before the modal popup opens, so both do
                // not stay on screen together.
                ShowClose();
                // Blocks until a button or key sets DialogResult. The using block then disposes
                // the form.
                return form.ShowDialog();
            }
        }

        /// <summary>
        /// 三选一：yesText=Yes，noText=No，取消=Cancel
        /// </summary>
        public static DialogResult ShowDialog(LANG_ID caption, LANG_ID yesText, LANG_ID noText)
        {
            return ShowDialog(LangString.Get(caption), LangString.Get(yesText), LangString.Get(noText));
        }

        /// <summary>
        /// Three buttons: yesText returns Yes, noText returns No, and the shared second-button text
        /// returns Cancel.
        /// </summary>
        public static DialogResult ShowDialog(string caption, string yesText, string noText)
        {
            using (Form_popup form = new Form_popup(caption, null, yesText, noText, LangString.Get(LANG_ID.FORM_POPUP_BUTTON2_TEXT)))
            {
                ShowClose();
                return form.ShowDialog();
            }
        }

        /// <summary>
        /// 显示提示(不等待)，seconds大于0时显示seconds秒后关闭，否则由ShowClose关闭
        /// </summary>
        public static void Show(LANG_ID caption, double seconds = 0)
        {
            Show(LangString.Get(caption), seconds);
        }

        /// <summary>
        /// An existing live instance is reused and only its caption changes. Because it is built
        /// with POPUP_BUTTONS.NO it has no buttons, ignores keys, and only ShowClose removes it.
        /// </summary>
        public static void Show(string caption, double seconds = 0)
        {
            if (MessageForm == null || MessageForm.IsDisposed)
                MessageForm = new Form_popup(caption, POPUP_BUTTONS.NO);
            MessageForm.labelCaption.Text = caption;
            MessageForm.Show();
            Application.DoEvents();     // 调用者接着做耗时操作，先显示出来
            // When seconds is greater than 0, the caller blocks inside ShowClose for that long and
            // the message is then removed.
            if (seconds > 0)
                ShowClose(seconds);
        }

        /// <summary>
        /// 窗体关闭后把键盘焦点还给打开它的窗体(Mono下没有窗口管理器时焦点不会自动恢复)，
        /// 即它下面的模态窗体(不是不等待的提示或模拟称窗口)
        /// </summary>
        internal static void RestoreFocusOnClose(Form form)
        {
            // Excludes one form and returns the last visible modal form found in
            // Application.OpenForms, or null if there is none.
            Func<Form, Form> topModal = except =>     // 最后打开的可见模态窗体
            {
                Form top = null;
                foreach (Form open in Application.OpenForms)
                    if (open != except && open.Modal && open.Visible)
                        top = open;
                return top;
            };
            // Declared as null first so the lambda can call itself. It searches depth-first and
            // returns the first control whose Focused is true.
            Func<Control, Control> hasFocus = null;     // 有键盘焦点的控件(Mono下Focus()软键栏不改变窗体的ActiveControl)
            hasFocus = parent =>
            {
                foreach (Control control in parent.Controls)
                {
                    Control found = control.Focused ? control : hasFocus(control);
                    if (found != null)
                        return found;
                }
                return null;
            };
            // Captured by both the Load handler and restore. They record the target when the form
            // opens and use it when the form goes away.
            Form previous = null;
            Control focused = null;
            form.Load += (sender, e) =>
            {
                // Runs at Load, before the new form takes focus, so the form underneath still
                // holds its focused control.
                previous = topModal(form);
                // Picks the target in order: the control that really has focus in previous, then
                // HandingBack if it belongs to previous, then previous.ActiveControl.
                focused = previous == null ? null : hasFocus(previous) ??     // 还给打开前有焦点的控件
                    (HandingBack != null && HandingBack.FindForm() == previous ? HandingBack : previous.ActiveControl);
            };
            EventHandler restore = (sender, e) =>
            {
                // With no modal form underneath, or one without a window handle, there is nothing
                // to post to.
                if (previous == null || !previous.IsHandleCreated)
                    return;
                // Published until the posted call runs, so a form that loads in the meantime can
                // pick up this target.
                HandingBack = focused;
                previous.BeginInvoke(new MethodInvoker(() =>     // 模态循环结束后
                {
                    HandingBack = null;
                    // Also stops if previous has been disposed in the meantime.
                    if (previous.IsDisposed || topModal(null) != previous)     // 之后打开的窗体收按键
                        return;
                    Control control = focused != null && focused.CanFocus ? focused : previous.ActiveControl;     // 它已隐藏时窗体自己收按键
                    (control != null && control.CanFocus ? control : previous).Focus();
                }));
            };
            // Both events lead to restore. A form that is closed and then disposed posts the focus
            // call twice, and both calls do the same thing.
            form.FormClosed += (sender, e) => restore(sender, e);
            form.Disposed += restore;      // ShowClose关闭的提示
        }

        /// <summary>
        /// 关闭Show显示的提示，seconds秒后关闭
        /// </summary>
        public static void ShowClose(double seconds = 0)
        {
            // Does nothing when no message is showing.
            if (MessageForm == null || MessageForm.IsDisposed)
                return;
            if (seconds > 0)
                Thread.Sleep((int)(seconds * 1000));
            MessageForm.Dispose();     // Mono下另一个模态窗体活动时或提示被禁用时不执行Close
            // Cleared so the next Show creates a new instance.
            MessageForm = null;
        }
    }
}
