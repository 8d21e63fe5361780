/*
 * Login screen and startup sequence. On load it checks the hardware key against the first
 * non-loopback MAC address. It creates and seeds the database if the system table is empty, loads
 * shared settings and print setup, and downloads users when online and none are stored. Login
 * looks up the user and rejects unknown, locked or wrong-password entries. It then stores the user
 * globally and shows the main form modally until it closes.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows.Forms;
using DataAccess;
using InitGlobalVars;

namespace WELTADOR.Gui
{
    /// <summary>
    /// 登录界面：校验加密狗、装载参数、下载用户、校验用户密码后打开终端类型对应的主界面
    /// </summary>
    public class Form_login : GuiBaseForm
    {
        private Label Label1;
        private Label Label2;
        private Label Label3;
        private Label LabelInfo;
        private TextBox TextBox1;
        private TextBox TextBox2;
        private Button Button1;

        public Form_login()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Label1 = new Label() { Location = new Point(40, 120), Size = new Size(944, 60), TextAlign = ContentAlignment.MiddleCenter, Font = fontBold30 };
            Label2 = new Label() { Location = new Point(220, 260), Size = new Size(180, 40), Text = "用户名:", Font = fontRegular18 };
            Label3 = new Label() { Location = new Point(220, 330), Size = new Size(180, 40), Text = "密码:", Font = fontRegular18 };
            TextBox1 = new TextBox() { Name = "TextBox1", Location = new Point(400, 255), Size = new Size(380, 40), Font = fontRegular18 };
            TextBox2 = new TextBox() { Name = "TextBox2", Location = new Point(400, 325), Size = new Size(380, 40), Font = fontRegular18, PasswordChar = '*' };
            Button1 = new Button() { Name = "Button1", Location = new Point(400, 400), Size = new Size(380, 60), Text = "登录", Font = fontRegular18 };
            LabelInfo = new Label() { Name = "LabelInfo", Location = new Point(40, 490), Size = new Size(944, 40), TextAlign = ContentAlignment.MiddleCenter, Font = fontRegular18, ForeColor = Color.Red };
            Button1.Click += (s, e) => Login();
            TextBox1.KeyUp += (s, e) => { if (e.KeyCode == Keys.Enter) TextBox2.Focus(); };
            TextBox2.KeyUp += (s, e) => { if (e.KeyCode == Keys.Enter) Login(); };
            Controls.AddRange(new Control[] { Label1, Label2, Label3, TextBox1, TextBox2, Button1, LabelInfo });
            BackColor = Color.WhiteSmoke;
            ClientSize = new Size(1024, 768);
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(0, 0);
            Name = "Form_login";
            Text = "Form_login";
            Load += Form_login_Load;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
        }

        private void Form_login_Load(object sender, EventArgs e)
        {
            if (!MFSVersion.CheckIButton(GetLocalMAC()))
            {
                Form_popup.ShowDialog("加密狗校验失败，程序退出", POPUP_BUTTONS.OK);
                Close();
                return;
            }
            Label1.Text = LangString.Get(InitCommonVars.g_MfsType == MFS.STORE ? LANG_ID.FORM_LOGIN_LABEL1_TEXT1 : LANG_ID.FORM_LOGIN_LABEL1_TEXT);
            LabelInfo.Text = LangString.Get(LANG_ID.FORM_LOGIN_LOADING);
            // Lets the loading message paint before the slow steps below block the UI thread.
            Application.DoEvents();
            // An empty system table is treated as a fresh install: the database is created and the
            // table filled before settings are loaded.
            if (fsys.Load(FSYS_TYPE.ALL).Rows.Count == 0)
            {
                database.CreateDataBase();
                InitCommonVars.InitfsysTable();
            }
            InitCommonVars.LoadCommonVars();
            PrintProcess.Init();
            System.Data.DataTable users = null;
            user_info.Load(ref users);
            // Users are downloaded only when online and only when none are stored locally.
            if (InitCommonVars.g_OnOffLine == "Online" && users.Rows.Count == 0)
                user_info.Download("");
            LabelInfo.Text = LangString.Get(LANG_ID.FORM_LOGIN_LOADED);
            TextBox1.Focus();
        }

        /// <summary>
        /// 校验用户与密码，成功后打开主界面
        /// </summary>
        private void Login()
        {
            UserInfo user = user_info.Get(TextBox1.Text.Trim());
            if (user == null)
            {
                LabelInfo.Text = LangString.Get(LANG_ID.FORM_LOGIN_USER_NONE);
                return;
            }
            if (user.Locked == "1")
            {
                LabelInfo.Text = "该用户已锁定";
                return;
            }
            if (user.Password != TextBox2.Text)
            {
                LabelInfo.Text = LangString.Get(LANG_ID.FORM_LOGIN_PASSWORD_ERROR);
                return;
            }
            InitCommonVars.g_Select_User = user.Name;
            InitCommonVars.g_UserGrade = user.Grade;
            LabelInfo.Text = LangString.Get(LANG_ID.FORM_LOGIN_LOADMAIN);
            Application.DoEvents();

            Form main = CreateMainForm();
            // The login form hides while the main form runs modally, then closes when it returns,
            // which ends the login flow.
            Hide();
            main.ShowDialog();
            main.Dispose();
            Close();
        }

        /// <summary>
        /// 终端类型对应的主界面；MFS.cfg 的 FormMain 可指定其它主界面（如配料工艺线的 Form_main_mix）
        /// </summary>
        public static Form CreateMainForm()
        {
            string formname = MFSConfig.Get("FormMain");
            // The configured name is looked up by reflection in this assembly, so it must be a
            // full type name; an unknown name returns null.
            if (!string.IsNullOrEmpty(formname))
                return (Form)Assembly.GetExecutingAssembly().CreateInstance(formname);
            if (InitCommonVars.g_MfsType == MFS.STORE)
                return new Form_store(STORE_MODE.IN_BILL);
            return new Form_main_v_test();
        }

        /// <summary>
        /// 上传本地未上传的数据
        /// </summary>
        public static void CheckUpload()
        {
            // Does nothing offline. Online, it uploads weighing, check and inventory records, in
            // that order.
            if (InitCommonVars.g_OnOffLine != "Online")
                return;
            weight_info.Upload();
            check_info.Upload();
            material_inventory.Upload();
        }

        private static string GetLocalMAC()
        {
            // Takes the first non-loopback interface that has a hardware address, or returns an
            // empty string when there is none.
            NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetPhysicalAddress().GetAddressBytes().Length > 0);
            return nic == null ? "" : nic.GetPhysicalAddress().ToString();
        }
    }
}
