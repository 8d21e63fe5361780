/*
 * Drives the login form in-process. A helper shows the form and fills the user and password boxes.
 * Each test then clicks the login button and inspects the open forms, the info label or the user
 * table. In the successful case, a timer looks for the main screen while the click is still
 * running, records its name and closes it so the click can return.
 */
using System.Windows.Forms;
using DataAccess;
using InitGlobalVars;
using WELTADOR.Gui;
using Xunit;

namespace WELTADOR.Tests
{
    [Collection("database")]
    public class LoginTests
    {
        /// <summary>
        /// Show and one DoEvents pass let the form load before the boxes are filled.
        /// Controls["name"] searches only the form's direct children, so the boxes and the button
        /// must sit on the form itself.
        /// </summary>
        static Form_login ShowLogin(string user, string password)
        {
            Form_login login = new Form_login();
            login.Show();
            Application.DoEvents();
            login.Controls["TextBox1"].Text = user;
            login.Controls["TextBox2"].Text = password;
            return login;
        }

        [Fact]
        public void A_seeded_user_logs_in_and_the_main_screen_of_the_terminal_type_opens()
        {
            Form_login login = ShowLogin("张伟", "123456");
            string opened = null;
            // This is a Windows Forms timer, so Tick runs on this UI thread inside whatever
            // message loop the click starts. Every 300 ms it scans the open forms.
            Timer timer = new Timer() { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                    if (f.Name == "Form_main") { opened = f.Name; f.Close(); break; }
            };
            timer.Start();
            ((Button)login.Controls["Button1"]).PerformClick();
            timer.Stop();

            Assert.Equal("Form_main", opened);
            // A successful login also leaves the chosen user in the global selected-user variable.
            Assert.Equal("张伟", InitCommonVars.g_Select_User);
        }

        [Fact]
        public void A_wrong_password_and_an_unknown_user_are_refused_with_their_texts()
        {
            // The same user is tried with a wrong password, then a name that is not in the table.
            // Each refusal must show the exact language string in the info label.
            Form_login login = ShowLogin("张伟", "000000");
            ((Button)login.Controls["Button1"]).PerformClick();
            Assert.Equal(LangString.Get(LANG_ID.FORM_LOGIN_PASSWORD_ERROR), login.Controls["LabelInfo"].Text);

            login.Controls["TextBox1"].Text = "nobody";
            ((Button)login.Controls["Button1"]).PerformClick();
            Assert.Equal(LangString.Get(LANG_ID.FORM_LOGIN_USER_NONE), login.Controls["LabelInfo"].Text);
            login.Close();
        }

        [Fact]
        public void The_login_screen_downloads_the_users_only_into_an_empty_user_table()
        {
            // Starting from an empty user table, just showing the login screen must fill it,
            // bringing the seeded user back with its grade.
            user_info.Clear();
            ShowLogin("", "").Close();
            Assert.Equal("管理员", user_info.Get("张伟").Grade);

            // With a locally added user in the table, showing the screen again must keep that
            // user, so the non-empty table is left as it is.
            user_info.Insert(new UserInfo { Name = "本机用户", Grade = "操作员", Locked = "0", Password = "1" });
            ShowLogin("", "").Close();
            Assert.NotNull(user_info.Get("本机用户"));
            user_info.Clear("本机用户");
        }
    }
}
