using System;
using System.Threading;

namespace InitGlobalVars
{
    public class ScaleProcess : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if(!disposed)
            {
                if(disposing)
                {
                    if (m_Client != null)
                    {
                        if (m_ClientConnected)
                            m_Client.DisconnectFromServer();
                        m_Client.Dispose();
                    }
                    if (ScaleThread != null)
                        ScaleThread.Abort();
                }
                disposed = true;
            }
        }
        ~ScaleProcess()
        {
            Dispose(false);
        }
        public IND880.Advance.APIClient.APIClient m_Client = null;
        public bool m_ClientConnected = false;
        public IND880.Advance.APIClient.Scale CurrentScale = null;
        public IND880.Advance.APIClient.APIServiceReference.ScaleWeightData CurrentWeightData = null;

        private Thread ScaleThread = null;
        private bool disposed = false;
        private readonly object enter_timer_lock = new object();

        public ScaleProcess()
        {
            ConnectServer();
            ScaleThread = new System.Threading.Thread(new System.Threading.ThreadStart(ScaleClientThread));
            ScaleThread.Priority = ThreadPriority.Lowest;
            ScaleThread.IsBackground = true;
            ScaleThread.Start();
        }
        private void ScaleClientThread()
        {
            while (true)
            {
                if (Monitor.TryEnter(enter_timer_lock))
                {
                    try
                    {
                        if (m_Client != null && m_ClientConnected)
                        {
                            CurrentScale = m_Client.Terminal.CurrentScale;
                            CurrentWeightData = m_Client.Terminal.CurrentScale.GetScaleWeight();
                        }
                    }
                    catch (Exception e)
                    {
                        InitCommonVars.WriteLog("ScaleProcess.ScaleClientThread", e.Message);
                    }
                    finally
                    {
                        Monitor.Exit(enter_timer_lock);
                    }
                }
                System.Threading.Thread.Sleep(50);
            }
        }
		private void ConnectServer()
        {
            int i = 60;
            while (true)
            {
                string serverAddrss = "127.0.0.1";
                int TCPPort = 19002;
                m_Client = new IND880.Advance.APIClient.APIClient(serverAddrss, TCPPort);
                m_Client.ServerConnectionFailed += new EventHandler(m_Client_ServerConnectionFailed);
                m_Client.ServerStopping += new EventHandler(m_Client_ServerStopping);
                bool re = m_Client.ConnectToServer("This is the fromal testing software provided by PELVOVEL.");
                if (!re)
                {
                    if (--i == 0)
                    {
                        m_ClientConnected = false;
                        return;
                    }
                    Thread.Sleep(1000);
                }
                else
                {
                    m_ClientConnected = true;
                    SetWeightWindowStatusToServer();
                    return;
                }
            }
		}
		public void DisconnectFromServer()
		{
			if(m_Client == null)
				return;
            if (!m_ClientConnected)
                return;
            m_Client.DisconnectFromServer();
			m_Client.Dispose();
            m_ClientConnected = false;
            m_Client = null;
		}
        public void ReconnectFromServer()
        {
            DisconnectFromServer();
            ConnectServer();
        }
        private void m_Client_ServerStopping(object sender, EventArgs e)
		{
			m_ClientConnected = false;
		}
		private void m_Client_ServerConnectionFailed(object sender, EventArgs e)
		{
            int i = 600;
            while (--i > 0)
            {
                if (m_Client != null)
                {
                    if (m_Client.ReConnectToServer())
                    {
                        m_ClientConnected = true;
                        break;
                    }
                    else
                        m_ClientConnected = false;
                }
                else
                {
                    m_ClientConnected = false;
                    break;
                }

                Thread.Sleep(100);
            }

            if (!m_ClientConnected)
            {
                m_ClientConnected = false;
            }
		}
        private void SetWeightWindowStatusToServer()
        {
            IND880.Advance.APIClient.APIServiceReference.WeightWindow window = new IND880.Advance.APIClient.APIServiceReference.WeightWindow();
            window.Size = IND880.Advance.APIClient.APIServiceReference.enumWeighingWindowSize.Small;
            window.DockStyle = IND880.Advance.APIClient.APIServiceReference.enumUIDockStyle.Dock_Left;
            if (m_Client == null)
                return;
            if (!m_Client.IsConnected)
                return;
            m_Client.Terminal.SetWeightWindowStatus(window);
        }

        public void DoScaleReflash()
        {
        }
        public bool DoScaleSelectCmd(int scale, Boolean errorPromptFlag)
        {
            bool result = false;
            Monitor.Enter(enter_timer_lock);
            if (m_Client != null && m_ClientConnected)
            {
                if (m_Client.Terminal.SwitchCurrentScale(scale) == IND880.Advance.APIClient.APIServiceReference.enumSwitchScaleResult.Success)
                    result = true;
            }
            Monitor.Exit(enter_timer_lock);
            return result;
        }

        public bool DoScaleSelectNextCmd(Boolean errorPromptFlag)
        {
            bool result = false;
            Monitor.Enter(enter_timer_lock);
            if (m_Client != null && m_ClientConnected)
            {
                int nextScaleNumber = m_Client.Terminal.CurrentScale.ScaleNumber;
                foreach (var item in m_Client.Terminal.Scales.Values)
                {
                    if (item.ScaleNumber > nextScaleNumber)
                    {
                        nextScaleNumber = item.ScaleNumber;
                        break;
                    }
                }
                if (nextScaleNumber == m_Client.Terminal.CurrentScale.ScaleNumber)
                {
                    foreach (var item in m_Client.Terminal.Scales.Values)
                    {
                        if (item.ScaleNumber < nextScaleNumber)
                            nextScaleNumber = item.ScaleNumber;
                    }
                }
                if (nextScaleNumber != m_Client.Terminal.CurrentScale.ScaleNumber)
                {
                    if (m_Client.Terminal.SwitchCurrentScale(nextScaleNumber) == IND880.Advance.APIClient.APIServiceReference.enumSwitchScaleResult.Success)
                        result = true;
                }
            }
            Monitor.Exit(enter_timer_lock);
            return result;
        }

        public bool DoScaleZeroCmd(int scaleNo,Boolean errorPromptFlag)
        {
            bool result = false;
            Monitor.Enter(enter_timer_lock);
            if (m_Client != null && m_ClientConnected)
            {
                if (m_Client.Terminal.Scale(scaleNo).ZeroScale(2000) == IND880.Advance.APIClient.APIServiceReference.enumZeroResult.Success)
                    result = true;
            }
            Monitor.Exit(enter_timer_lock);
            return result;
        }

        public bool DoScalePushButtonTare(int scaleNo,Boolean errorPromptFlag)
        {
            bool result = false;
            Monitor.Enter(enter_timer_lock);
            if (m_Client != null && m_ClientConnected)
            {
                if (m_Client.Terminal.Scale(scaleNo).TareScale(2000) == IND880.Advance.APIClient.APIServiceReference.enumTareResult.Success)
                    result = true;
            }
            Monitor.Exit(enter_timer_lock);
            return result;
        }
        public bool DoScaleKeyboardTare(string tare, Boolean errorPromptFlag)
        {
            bool result = false;
            Monitor.Enter(enter_timer_lock);
            if (m_Client != null && m_ClientConnected)
            {
                int scaleNumber = m_Client.Terminal.CurrentScale.ScaleNumber;
                IND880.Advance.APIClient.APIServiceReference.Weight _tareWeight = new IND880.Advance.APIClient.APIServiceReference.Weight();
                _tareWeight.Unit = IND880.Advance.APIClient.APIServiceReference.enumWeightUnit.kg;
                _tareWeight.WeightValue = double.Parse(tare);
                _tareWeight.Status = IND880.Advance.APIClient.APIServiceReference.enumWeightStatus.Ready;
                _tareWeight.Digitals = 2;
                if (m_Client.Terminal.Scale(scaleNumber).TareScale(_tareWeight) == IND880.Advance.APIClient.APIServiceReference.enumTareResult.Success)
                    result = true;
            }
            Monitor.Exit(enter_timer_lock);
            return result;
        }
        public bool DoScaleClearTare(int scaleNo, Boolean errorPromptFlag)
        {
            bool result = false;
            Monitor.Enter(enter_timer_lock);
            if (m_Client != null && m_ClientConnected)
            {
                if (m_Client.Terminal.Scale(scaleNo).ClearTare() == IND880.Advance.APIClient.APIServiceReference.enumTareResult.Success)
                    result = true;
            }
            Monitor.Exit(enter_timer_lock);
            return result;
        }
        public bool DoScaleDisplayBlankSwitch(bool blankDisplayFlag)
        {
            return false;
        }

        public int GetScaleCount()
        {
            int count = 1;
            Monitor.Enter(enter_timer_lock);
            if (m_Client != null && m_ClientConnected)
                count = m_Client.Terminal.Scales.Count;
            Monitor.Exit(enter_timer_lock);
            return count;;
        }

        public int GetActiveScaleNo()
        {
            int activeScaleNo = 0;
            Monitor.Enter(enter_timer_lock);
            if (m_Client != null && m_ClientConnected)
                activeScaleNo = m_Client.Terminal.GetTerminalSetting().CurrentScaleNo;
            Monitor.Exit(enter_timer_lock);
            return activeScaleNo;
        }

        public string GetScaleDisplayUint()
        {
            string unitStr = "";
            Monitor.Enter(enter_timer_lock);
            if (m_Client != null && m_ClientConnected && CurrentWeightData != null)
            {
                IND880.Advance.APIClient.APIServiceReference.enumWeightUnit unit;
                unit = CurrentWeightData.GrossWeight.Unit;
                if (unit == IND880.Advance.APIClient.APIServiceReference.enumWeightUnit.LB)
                {
                    unitStr = "lb";
                }
                else if (unit == IND880.Advance.APIClient.APIServiceReference.enumWeightUnit.kg)
                {
                    unitStr = "kg";
                }
                else if (unit == IND880.Advance.APIClient.APIServiceReference.enumWeightUnit.g)
                {
                    unitStr = "g";
                }
                else if (unit == IND880.Advance.APIClient.APIServiceReference.enumWeightUnit.t)
                {
                    unitStr = "t";
                }
                else if (unit == IND880.Advance.APIClient.APIServiceReference.enumWeightUnit.ton)
                {
                    unitStr = "ton";
                }
                else if (unit == IND880.Advance.APIClient.APIServiceReference.enumWeightUnit.ozt)
                {
                    unitStr = "ozt";
                }
                else if (unit == IND880.Advance.APIClient.APIServiceReference.enumWeightUnit.dwt)
                {
                    unitStr = "dwt";
                }
                else if (unit == IND880.Advance.APIClient.APIServiceReference.enumWeightUnit.oz)
                {
                    unitStr = "oz";
                }
                else
                {//Custom unit
                    unitStr = "custom";
                }
            }
            Monitor.Exit(enter_timer_lock);
            return unitStr;
        }
        public string GetScaleDisplayUint(int scaleNum)
        {
            string unitStr = "";
            Monitor.Enter(enter_timer_lock);
            if (m_Client != null && m_ClientConnected && CurrentWeightData != null)
            {
                IND880.Advance.APIClient.APIServiceReference.enumWeightUnit unit;
                unit = CurrentWeightData.GrossWeight.Unit;
                if (unit == IND880.Advance.APIClient.APIServiceReference.enumWeightUnit.LB)
                {
                    unitStr = "lb";
                }
                else if (unit == IND880.Advance.APIClient.APIServiceReference.enumWeightUnit.kg)
                {
                    unitStr = "kg";
                }
                else if (unit == IND880.Advance.APIClient.APIServiceReference.enumWeightUnit.g)
                {
                    unitStr = "g";
                }
                else if (unit == IND880.Advance.APIClient.APIServiceReference.enumWeightUnit.t)
                {
                    unitStr = "t";
                }
                else if (unit == IND880.Advance.APIClient.APIServiceReference.enumWeightUnit.ton)
                {
                    unitStr = "ton";
                }
                else if (unit == IND880.Advance.APIClient.APIServiceReference.enumWeightUnit.ozt)
                {
                    unitStr = "ozt";
                }
                else if (unit == IND880.Advance.APIClient.APIServiceReference.enumWeightUnit.dwt)
                {
                    unitStr = "dwt";
                }
                else if (unit == IND880.Advance.APIClient.APIServiceReference.enumWeightUnit.oz)
                {
                    unitStr = "oz";
                }
                else
                {//Custom unit
                    unitStr = "custom";
                }
            }
            Monitor.Exit(enter_timer_lock);
            return unitStr;
        }
        public string GetScaleResolution()
        {
            string resultStr = "F2";
            Monitor.Enter(enter_timer_lock);
            if (m_Client != null && m_ClientConnected && CurrentWeightData != null)
            {
                resultStr = "F" + CurrentWeightData.GrossWeight.Digitals.ToString();
            }
            Monitor.Exit(enter_timer_lock);
            return resultStr;
        }
        public string GetScaleDisplayGross()
        {
            string resultStr = "0";
            Monitor.Enter(enter_timer_lock);
            if (m_Client != null && m_ClientConnected && CurrentWeightData != null)
            {
                resultStr = CurrentWeightData.GrossWeight.WeightValue.ToString();
            }
            Monitor.Exit(enter_timer_lock);
            return resultStr;
        }
        public string GetScaleDisplayTare()
        {
            string resultStr = "0";
            Monitor.Enter(enter_timer_lock);
            if (m_Client != null && m_ClientConnected && CurrentWeightData != null)
            {
                resultStr = CurrentWeightData.TareWeight.WeightValue.ToString();
            }
            Monitor.Exit(enter_timer_lock);
            return resultStr;
        }
        public string GetScaleDisplayNet()
        {
            string resultStr = "0";
            Monitor.Enter(enter_timer_lock);
            if (m_Client != null && m_ClientConnected && CurrentWeightData != null)
            {
                resultStr = CurrentWeightData.NetWeight.WeightValue.ToString();
            }
            Monitor.Exit(enter_timer_lock);
            return resultStr;
        }
        public string[] GetScaleDisplayGNTUTSinfo()
        {
            string[] resultInfoArray = null;
            Monitor.Enter(enter_timer_lock);
            if (m_Client != null && m_ClientConnected)
            {
                resultInfoArray = new string[5];
                resultInfoArray[0] = GetScaleDisplayGross();
                resultInfoArray[1] = GetScaleDisplayNet();
                resultInfoArray[2] = GetScaleDisplayTare();
                resultInfoArray[3] = GetScaleDisplayUint();
                resultInfoArray[4] = "";
            }
            Monitor.Exit(enter_timer_lock);
            return resultInfoArray;
        }
        public void SetTargetWeight(float w1, float w2, float w3, string unit)
        {
        }
        public void SetAnalogParam(float target, float max, float min, float speed1, float speed2, float speed3)
        {
        }
        public bool IsScaleNetMode()
        {
            bool result = false;
            Monitor.Enter(enter_timer_lock);
            if (m_Client != null && m_ClientConnected && CurrentWeightData != null)
            {
                if (CurrentWeightData.ScaleWeighingMode == IND880.Advance.APIClient.APIServiceReference.enumScaleWeighingMode.Net)
                    result = true;
            }
            Monitor.Exit(enter_timer_lock);
            return result;
        }
        public bool IsScaleMotion()
        {
            bool result = true;
            Monitor.Enter(enter_timer_lock);
            if (m_Client != null && m_ClientConnected && CurrentWeightData != null)
            {
                if (CurrentWeightData.WeightStable)
                    result = false;
            }
            Monitor.Exit(enter_timer_lock);
            return result;
        }
        public bool IsScaleOverCapacity()
        {
            bool result = true;
            Monitor.Enter(enter_timer_lock);
            if (m_Client != null && m_ClientConnected && CurrentWeightData != null)
            {
                if (CurrentWeightData.ScaleStatus != IND880.Advance.APIClient.APIServiceReference.enumScaleStaus.Overflow)
                    result = false;
            }
            Monitor.Exit(enter_timer_lock);
            return result;
        }
        public bool IsScaleUnderZero()
        {
            bool result = true;
            Monitor.Enter(enter_timer_lock);
            if (m_Client != null && m_ClientConnected && CurrentWeightData != null)
            {
                if (CurrentWeightData.ScaleStatus != IND880.Advance.APIClient.APIServiceReference.enumScaleStaus.Underflow)
                    result = false;
            }
            Monitor.Exit(enter_timer_lock);
            return result;
        }
        public bool IsScaleInvalidStatus()
        {
            bool result = true;
            Monitor.Enter(enter_timer_lock);
            if (m_Client != null && m_ClientConnected && CurrentWeightData != null)
            {
                if (CurrentWeightData.ScaleStatus != IND880.Advance.APIClient.APIServiceReference.enumScaleStaus.Invalid)
                    result = false;
            }
            Monitor.Exit(enter_timer_lock);
            return result;
        }
        public bool IsScaleWeightDisplayBlank()
        {
            return false;
        }
        public bool CheckScaleCapacity()
        {
            return true;
        }
        public IND880.Advance.APIClient.LocalIOBoard GetLocalIOBoard(byte num)
        {
            IND880.Advance.APIClient.LocalIOBoard lb = null;
            Monitor.Enter(enter_timer_lock);
            if (m_Client != null && m_ClientConnected)
                lb = m_Client.IOManager.LocalIOBoard(num);
            Monitor.Exit(enter_timer_lock);
            return lb;
        }
    }
 }
