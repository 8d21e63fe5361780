/*
 * Shows a modal picker that closes with DialogResult.Yes and hands back one or two strings, in one
 * of two layouts: a credential panel (user number and password checked against the user record) or
 * a filterable list. The constructor picks the layout. Type "material" and the (items, caption)
 * constructor fill Items and call InitList; any other type string builds the credential panel.
 * Both layouts go through InitFrame, which sets up the borderless window, title bar, OK/Cancel
 * buttons and Enter/Escape handling. SelectOK is the one commit path for the OK button, Enter and
 * a list double-click, and it tells the layouts apart by whether listItems was created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using InitGlobalVars;

namespace WELTADOR.Gui
{
    /// <summary>
    /// 选择框，选中返回Yes：
    /// ()          管理员授权：工号+密码，权限为管理员，授权人记入InitCommonVars.g_Select_Grade_User；
    /// ("user")    操作工登录(锁定界面)：工号+密码，SelectString1=工号，SelectString2=姓名；
    /// ("material") 选择物料(InitCommonVars.g_MaterialList)：SelectString1=物料名称，SelectString2=物料号；
    /// (items, caption) 从列表中选择一项：SelectString1=选中项。
    /// 列表上方输入框可扫描/输入过滤。
    /// </summary>
    public class Form_select : GuiBaseForm
    {
        /// <summary>
        /// These are set only on a Yes result, and what they hold depends on the mode described in
        /// the summary; on Cancel they keep whatever they held before.
        /// </summary>
        public string SelectString1 = "";
        public string SelectString2 = "";

        /// <summary>
        /// "" means administrator authorization. Any other credential-panel value skips the
        /// administrator grade check and uses the login password message. "material" and "list"
        /// mark the list layouts.
        /// </summary>
        private string SelectType = "";
        private TextBox textUser;
        private TextBox textPassword;
        private TextBox textFilter;
        private ListBox listItems;
        /// <summary>
        /// Items holds the full set. ShownItems holds the filtered subset, and its indices line up
        /// one-for-one with listItems rows, which SelectOK relies on when it reads the selected
        /// row.
        /// </summary>
        private List<string[]> Items = new List<string[]>();    // {SelectString1, SelectString2, 显示文本}
        private List<string[]> ShownItems = new List<string[]>();

        public Form_select()
            : this("")
        {
        }

        public Form_select(string type)
        {
            SelectType = type;
            // Each material shows its code, two spaces, then its name. For example, code "M01" and
            // name "Salt" display as "M01  Salt", so the filter matches either part. The name goes
            // to SelectString1 and the code to SelectString2.
            if (type == "material")
            {
                // A null material list leaves Items empty, so the list shows no rows and OK does
                // nothing.
                if (InitCommonVars.g_MaterialList != null)
                    foreach (DataAccess.MaterialInfo material in InitCommonVars.g_MaterialList)
                        Items.Add(new string[] { material.Material_Name, material.Material_Code, material.Material_Code + "  " + material.Material_Name });
                InitList(LangString.Get(LANG_ID.FORM_SELECT_MATERIAL_TITLE));
                // Returning here skips the credential panel, so textUser and textPassword stay
                // null; SelectOK checks listItems first for exactly this reason.
                return;
            }

            // Only "user" gets the login title; "" and any other value get the authorization
            // title.
            Panel panel = InitFrame(type == "user" ? LangString.Get(LANG_ID.FORM_SELECT_USER_TITLE) : "管理员授权", 640, 360);
            Label labelUser = new Label { Text = LangString.Get(LANG_ID.FORM_SELECT_USER_LABEL1), Font = fontRegular18, TextAlign = ContentAlignment.MiddleRight };
            labelUser.SetBounds(20, 80, 160, 50);
            textUser = new TextBox { Font = fontRegular24 };
            textUser.SetBounds(200, 80, 380, 50);
            Label labelPassword = new Label { Text = "密    码", Font = fontRegular18, TextAlign = ContentAlignment.MiddleRight };
            labelPassword.SetBounds(20, 160, 160, 50);
            textPassword = new TextBox { Font = fontRegular24, PasswordChar = '*' };
            textPassword.SetBounds(200, 160, 380, 50);
            panel.Controls.AddRange(new Control[] { labelUser, textUser, labelPassword, textPassword });
            // Focus starts on the user number box so a scan or typing fills it first.
            ActiveControl = textUser;
        }

        /// <summary>
        /// ToString() of each item serves as both the returned value and the display text, and
        /// SelectString2 stays "" in this mode.
        /// </summary>
        public Form_select(IList items, string caption)
        {
            SelectType = "list";
            foreach (object item in items)
                Items.Add(new string[] { item.ToString(), "", item.ToString() });
            InitList(LangString.Get(LANG_ID.FORM_SELECT_TITLE) + caption);
        }

        /// <summary>
        /// InitFrame must run before any control is added to the returned panel. The buttons are
        /// centred on the width: for width 640, OK sits at x=130 and Cancel at x=350, both 80 px
        /// above the bottom edge.
        /// </summary>
        private Panel InitFrame(string title, int width, int height)
        {
            Text = Name = "Form_select";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(width, height);
            ShowInTaskbar = false;
            TopMost = true;
            // KeyPreview lets the form's KeyUp see Enter and Escape even while a text box has
            // focus.
            KeyPreview = true;

            Panel panel = new Panel { Dock = DockStyle.Fill, BorderStyle = BorderStyle.FixedSingle, BackColor = IndustrialColor.Card.Surface };
            Label labelTitle = new Label { Dock = DockStyle.Top, Height = 50, Text = title, Font = fontBold15, Padding = new Padding(12, 0, 0, 0),
                TextAlign = ContentAlignment.MiddleLeft, ForeColor = Color.White, BackColor = IndustrialColor.Accent.Primary };
            IndustrialButton buttonOK = new IndustrialButton { Text = LangString.Get(LANG_ID.FORM_POPUP_BUTTON1_TEXT), Font = fontBold15, IsPrimary = true };
            buttonOK.SetBounds(width / 2 - 190, height - 80, 160, 56);
            buttonOK.Click += (sender, e) => SelectOK();
            IndustrialButton buttonCancel = new IndustrialButton { Text = LangString.Get(LANG_ID.FORM_POPUP_BUTTON2_TEXT), Font = fontBold15 };
            buttonCancel.SetBounds(width / 2 + 30, height - 80, 160, 56);
            buttonCancel.Click += (sender, e) => DialogResult = DialogResult.Cancel;
            panel.Controls.AddRange(new Control[] { labelTitle, buttonOK, buttonCancel });
            Controls.Add(panel);
            KeyUp += Form_select_KeyUp;
            return panel;
        }

        private void InitList(string title)
        {
            Panel panel = InitFrame(title, 800, 600);
            textFilter = new TextBox { Font = fontRegular18 };
            textFilter.SetBounds(20, 65, 760, 40);
            textFilter.TextChanged += (sender, e) => FillList();
            // Up and Down in the filter box move the list selection without moving focus, stopping
            // at the first and last rows.
            textFilter.KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Up && listItems.SelectedIndex > 0)
                    listItems.SelectedIndex--;
                else if (e.KeyCode == Keys.Down && listItems.SelectedIndex < listItems.Items.Count - 1)
                    listItems.SelectedIndex++;
            };
            listItems = new ListBox { Font = fontRegular18, IntegralHeight = false };
            listItems.SetBounds(20, 115, 760, 390);
            listItems.DoubleClick += (sender, e) => SelectOK();
            panel.Controls.AddRange(new Control[] { textFilter, listItems });
            ActiveControl = textFilter;
            // The initial fill runs with an empty filter, so every item is shown.
            FillList();
        }

        private void FillList()
        {
            // This is a case-insensitive substring match on the display text. An empty filter
            // matches every item because IndexOf of "" returns 0.
            ShownItems = Items.FindAll(item => item[2].IndexOf(textFilter.Text, StringComparison.OrdinalIgnoreCase) >= 0);
            listItems.BeginUpdate();
            listItems.Items.Clear();
            foreach (string[] item in ShownItems)
                listItems.Items.Add(item[2]);
            // Selecting the first match means Enter right after a scan picks the top row. When
            // nothing matches, SelectedIndex stays -1.
            if (listItems.Items.Count > 0)
                listItems.SelectedIndex = 0;
            listItems.EndUpdate();
        }

        private void SelectOK()
        {
            if (listItems != null)
            {
                // With no row selected (an empty filtered list), OK and Enter are ignored.
                if (listItems.SelectedIndex < 0)
                    return;
                SelectString1 = ShownItems[listItems.SelectedIndex][0];
                SelectString2 = ShownItems[listItems.SelectedIndex][1];
                DialogResult = DialogResult.Yes;
                return;
            }

            // The first Enter after typing a user number only moves focus to an empty password
            // box. Enter pressed inside the password box goes on to the lookup even when the box
            // is empty.
            if (textPassword.Focused == false && textPassword.Text == "")
            {
                ActiveControl = textPassword;
                return;
            }
            DataAccess.UserInfo user = DataAccess.user_info.Get(textUser.Text.Trim());
            // The checks run in order: unknown user, locked ("1"), wrong password, then the grade
            // check, which applies to authorization mode only. Every failure shows a popup and
            // falls through to clearing the password.
            if (user == null)
                Form_popup.ShowDialog(LANG_ID.FORM_LOGIN_USER_NONE);
            else if (user.Locked == "1")
                Form_popup.ShowDialog("该用户已锁定", POPUP_BUTTONS.OK);
            else if (user.Password != textPassword.Text)
                Form_popup.ShowDialog(SelectType == "" ? LANG_ID.FORM_POPUP_PWDCONFIM_ERROR : LANG_ID.FORM_LOGIN_PASSWORD_ERROR);
            else if (SelectType == "" && user.Grade != "管理员")
                Form_popup.ShowDialog("该用户不是管理员,无法授权", POPUP_BUTTONS.OK);
            else
            {
                SelectString1 = textUser.Text.Trim();
                SelectString2 = user.Name;
                // Only authorization mode writes the authorizer's name to the shared global.
                if (SelectType == "")
                    InitCommonVars.g_Select_Grade_User = user.Name;
                DialogResult = DialogResult.Yes;
                return;
            }
            // On failure, only the password is cleared and refocused; the user number is kept for
            // a retry.
            textPassword.Text = "";
            ActiveControl = textPassword;
        }

        private void Form_select_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
                SelectOK();
            else if (e.KeyCode == Keys.Escape)
                DialogResult = DialogResult.Cancel;
        }
    }
}
