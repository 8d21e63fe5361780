/*
 * In online mode, one lowest-priority background thread polls every 100 ms. About every 5 seconds
 * it tries a TCP connection to the configured server and stores the result in
 * InitCommonVars.g_OnOffLineFlag, which Test_Connect reads back. When an extra key type is set,
 * the thread also reads two local IO inputs and sends a virtual key press and release when their
 * state changes. Init creates one shared instance, and Deinit disposes it, which aborts the
 * thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Timers;

namespace InitGlobalVars
{
    public class NetProcess : IDisposable
    {
        /// <summary>
        /// Stays null when offline, so Dispose has no thread to abort.
        /// </summary>
        private System.Threading.Thread NetThread = null;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

        }

        private bool disposed = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (NetThread != null)
                        NetThread.Abort();
                }
                this.disposed = true;
            }
        }

        ~NetProcess()
        {
            // Finalizer calls Dispose(false)  
            Dispose(false);
        }

        /// <summary>
        /// Set at construction, so the first connection test runs only once more than 5 seconds
        /// have passed; for example, a tick at 5.1 s triggers it.
        /// </summary>
        DateTime NetTime = System.DateTime.Now;
        public NetProcess()
        {
            if (InitCommonVars.g_OnOffLine == "Online")
            {
                NetThread = new System.Threading.Thread(NetworkThread);
                NetThread.Priority = System.Threading.ThreadPriority.Lowest;
                NetThread.IsBackground = true;
                NetThread.Start();
            }

        }

        private void NetworkThread()
        {
            do
            {
                TimeSpan sp = System.DateTime.Now.Subtract(NetTime);
                if (sp.TotalSeconds > 5)
                {
                    NetTime = System.DateTime.Now;

                    if (Test_Network())
                        InitCommonVars.g_OnOffLineFlag = true;
                    else
                        InitCommonVars.g_OnOffLineFlag = false;
                }

                if (InitCommonVars.g_ExtraKeyType != "0")
                {
                    EXTRAKEY flg = GetExtraKey();
                    // Keys are sent only on a state change, so a held input gives a single press,
                    // and a return to KEY_NONE just records the new state.
                    if (InitCommonVars.g_ExtraKey != flg)
                    {
                        InitCommonVars.g_ExtraKey = flg;
                        if (InitCommonVars.g_ExtraKey == EXTRAKEY.KEY_TARE)
                        {
                            InitCommonVars.SendVirtualKey_Down(3);
                            InitCommonVars.SendVirtualKey_Up(3);

                        }
                        else if (InitCommonVars.g_ExtraKey == EXTRAKEY.KEY_ENTER)
                        {
                            InitCommonVars.SendVirtualKey_Down(42);
                            InitCommonVars.SendVirtualKey_Up(42);
                        }
                    }
                }

                System.Threading.Thread.Sleep(100);
            } while (true);

        }

        public static bool Test_Network()
        {
            TcpClient server = new TcpClient();
            try
            {

                // A bad IP or port string, or a refused connection, throws here and is reported as
                // false.
                IPEndPoint p = new IPEndPoint(IPAddress.Parse(InitCommonVars.g_ServerIP), int.Parse(InitCommonVars.g_ServerPort));

                server.Connect(p);

            }
            catch
            {
                return false;
            }
            finally
            {

                // Runs on both success and failure, so the client is closed either way.
                server.Close();
            }
            return true;
        }

        public static bool Test_Connect()
        {

            // Returns the last polled result rather than testing now, and keeps its prior value
            // until the thread has run a test.
            return InitCommonVars.g_OnOffLineFlag;



        }

        static NetProcess netProcess;
        public static void Init()
        {
            // Repeated calls keep the first instance.
            if (netProcess == null)
                netProcess = new NetProcess();
        }

        public static void Deinit()
        {
            // The field is not cleared, so calling Init after Deinit will not start a new thread.
            if (netProcess != null)
                netProcess.Dispose();

        }

        public EXTRAKEY GetExtraKey()
        {

            // Input 1 is checked before input 2, so if both are down, KEY_TARE is returned.
            if (WELTADOR.Gui.Form_scale.formScale.GetLocalIOLevel(3, 1) == IND880.Advance.APIClient.APIServiceIOReference.enumElectricalLevel.KEY_DOWN)            
                return EXTRAKEY.KEY_TARE;
            else if (WELTADOR.Gui.Form_scale.formScale.GetLocalIOLevel(3, 2) == IND880.Advance.APIClient.APIServiceIOReference.enumElectricalLevel.KEY_DOWN)
                return EXTRAKEY.KEY_ENTER;
            else
                return EXTRAKEY.KEY_NONE;

        }

    }
}
