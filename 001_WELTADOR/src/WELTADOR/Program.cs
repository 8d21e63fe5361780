/*
 * Starts the desktop client: installs exception logging, exits if another copy is running, applies
 * optional database login values from the command line, and opens the login form.
 */
using DataAccess;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace WELTADOR
{
    static class Program
    {
        [STAThread]
        static void Main(string[] argc)
        {
            // Runs before any form is created; CatchException sends UI-thread exceptions to
            // Application_ThreadException instead of ending the process.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            // A non-null process means another copy is already running, and Main then returns
            // without showing anything.
            Process instance = WELTADOR.Common.InstanceManager.RunningInstance();
            if (instance == null)
            {
                // Arguments are positional: user and password are both required, then an optional
                // data source and database name. With fewer than two arguments, none are applied.
                if (argc != null && argc.Length >= 2)
                {
                    database.DataSourceUser = argc[0];
                    database.DataSourcePassword = argc[1];
                    if (argc.Length >= 3)
                        database.DatabaseSource = argc[2];
                    if (argc.Length >= 4)
                        database.DatabaseName = argc[3];
                }
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new WELTADOR.Gui.Form_login());
            }
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Logs the exception object with a timestamp; the handler does not stop the process
            // from ending.
            Log.WriteLog("", "未捕获的异常 " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + e.ExceptionObject.ToString());
        }

        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Log.WriteLog("", "UI主线程异常 " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " Message：" + e.Exception.Message + " StackTrace：" + e.Exception.StackTrace);
        }
    }
}
