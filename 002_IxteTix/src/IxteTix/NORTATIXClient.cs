using System;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using System.Reflection;

namespace IxteTix
{
    public class NORTATIXClient 
    {
        private int enter_timer_flag_io = 0;
        private int enter_timer_flag_prt = 0;
        private int _connecting = 0;
        private Socket _newclient;

        private Socket _newclient_prt;

        private Thread myThread;
        private int _scalescount = -1;//scale count
        private int _currentscale = 1;//current scale
        private int _err_count = 0;
        private scaleDatas _sd = new scaleDatas();
        private scaleDatas _sd2 = new scaleDatas();
        private byte[] data = new byte[2048];
        public string[] scaleNames;//Scale Names
        
        private IPEndPoint ie;
        private IPEndPoint ie_prt;
        private string _ip;
        private int _port;

        private void reconnects()
        {
            try
            {
            bool blockingState = _newclient.Blocking;
            
            bool part1 = _newclient.Poll(1000, SelectMode.SelectRead);
            bool part2 = (_newclient.Available == 0);
            bool part3 = (_newclient.Connected);
            if ((part1 && part2) || !part3)
            {
                if (!_newclient.Connected && Interlocked.Exchange(ref _connecting, 1) == 0)
                {

                    Console.WriteLine("Socket reconnect.....");
                    _newclient.Close();
                    _newclient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    _newclient.ReceiveTimeout = 3000;
                    _newclient.SendTimeout = 3000;
                    try
                    {
                        _newclient.BeginConnect(ie, new AsyncCallback(reconnect), null);
                    }
                    catch (Exception ex)
                    {
                        Interlocked.Exchange(ref _connecting, 0);
                    }
                }
            }
            }
            catch (Exception ex)
            {
            }
        }

        private void reconnect(IAsyncResult ar)
        {
            try
            {
                _newclient.EndConnect(ar);
            }
            catch (Exception ex)
            {
                Logs.WriteLog("reconnent error:" + ex.Message);
            }
            Interlocked.Exchange(ref _connecting, 0);
            if (_newclient.Connected)
            {
                try
                {
                    getScaleCount();
                }
		        catch (SocketException ex)  
				{  
					Logs.WriteLog("reconnent error:" + ex.Message);  
				} 
            }
        }



        /// <summary>
        /// init function
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        public NORTATIXClient(string ip, int port)
        {
            StringBuilder sb = new StringBuilder();
            string str;
            str = System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase;// Get path
            str = Path.GetDirectoryName(str);
            sb.Append(Path.Combine(str, "log4net.Config"));
            str = sb.ToString().Substring(6);//去掉file：//
            if (System.IO.File.Exists(str))
                log4net.Config.XmlConfigurator.Configure(new System.IO.FileInfo(str));
            _ip = ip;
            _port = port;
            byte[] buffer = new byte[1024];
            _newclient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _newclient_prt = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _newclient.ReceiveTimeout = 3000;
            _newclient.SendTimeout = 3000;
            _newclient_prt.ReceiveTimeout = 3000;
            _newclient_prt.SendTimeout = 3000;
            ie_prt = new IPEndPoint(IPAddress.Parse(ip), 19202);
            ie = new IPEndPoint(IPAddress.Parse(ip), port);
            
            try
            {
                _newclient_prt.Connect(ie_prt);//print data
                _newclient.Connect(ie);//scale data read and cmd set
                getScaleCount();


            }
            catch (SocketException er)
            {
                Logs.WriteLog("Socket connect error:" + er.Message);
            }
        }
        /// <summary>
        /// Get scale Count
        /// </summary>
        /// <returns></returns>
        public int GetScaleCount()
        {
            int any = 0;
            if (_scalescount == -1)
            {
                getScaleCount();
            }
            any = _scalescount;
            return any;
        }


        /// <summary>
        /// selecct scale
        /// </summary>
        /// <param name="scale"></param>
        /// <returns></returns>
        public bool DoScaleSelectCmd(int scale)
        {

            int timeout = 0;
	    while (Interlocked.Exchange(ref enter_timer_flag_io, 1) != 0)
            {
                Thread.Sleep(50);
                timeout++;
                if (timeout > 10)
                {
                    return false;
                }
            }
            _currentscale = scale;
            Interlocked.Exchange(ref enter_timer_flag_io, 0);
            return true;
        }
        public int DoScaleSelectNextCmd()
        {
            bool ret = false;
            if (_scalescount == -1)
            {
                getScaleCount();
            }
            int timeout = 0;
            while (Interlocked.Exchange(ref enter_timer_flag_io, 1) != 0)
            {
                timeout++;
                Thread.Sleep(5);
                if (timeout > 40)
                {
                    return -1;
                }
            }
            int current = _currentscale;
            current++;
            _currentscale = current > _scalescount ? 1 : current;
            Interlocked.Exchange(ref enter_timer_flag_io, 0);
            Thread.Sleep(100);
            return _currentscale;


        }

        /// <summary>
        /// clear tare 
        /// </summary>
        /// <param name="scaleno"></param>
        /// <returns></returns>
        public bool DoClearTare(int scaleno)
        {
            if (scaleno == -1)
            {
                scaleno = _currentscale > scaleNames.Count() ? 1 : _currentscale;
            }
            return sendRequest("SCALE;" + scaleno.ToString() + ";cleartare;");
        }

        /// <summary>
        /// Zero
        /// </summary>
        /// <param name="scaleno"></param>
        /// <returns></returns>
        public bool DoScaleZero(int scaleno)
        {
            if (scaleno == -1)
            {
                scaleno = _currentscale > scaleNames.Count() ? 1 : _currentscale;
            }
            return sendRequest("SCALE;" + scaleno.ToString() + ";zero;");

        }

        /// <summary>
        /// setting a standard weight of scaleno
        /// </summary>
        /// <param name="scaleno">scale number</param>
        /// <param name="weight">the weight calibrated</param>
        /// <returns></returns>
        public bool scaleWeightStd(int scaleno, float weight)
        {
            if (scaleno == -1)
            {
                scaleno = _currentscale - 1;
            }
            return sendRequest("SCALE;" + (scaleno+1).ToString()+ ";setweistd;" + weight.ToString());
        }
        /// <summary>
        /// Setting scale std,std is Digital Increment
        /// </summary>
        /// <param name="scaleno"></param>
        /// <param name="std"></param>
        /// <returns></returns>
        public bool setScaleStd(int scaleno,string std)
        {
            if (scaleno == -1)
            {
                scaleno = (_currentscale > scaleNames.Count() ? 1 : _currentscale) - 1;
            }
            return sendRequest("SCALE;" + (scaleno+1).ToString()+";setstd;" + std);
        }

        /// <summary>
        /// tare with a digital number
        /// </summary>
        /// <param name="scaleno"></param>
        /// <param name="tare"></param>
        /// <returns></returns>
        public bool DoTareDigital(int scaleno, string tare)
        {
            if (scaleno == -1)
            {
                scaleno = _currentscale > scaleNames.Count() ? 1 : _currentscale;
            }
            return sendRequest("SCALE;" + scaleno.ToString() + ";taredigital;" + tare + ";");
        }
        public bool DoTare(int scaleno)
        {
            if (scaleno == -1)
            {
                scaleno = _currentscale > scaleNames.Count() ? 1 : _currentscale;
            }
            return sendRequest("SCALE;" + scaleno.ToString() + ";tare;");
        }

        /// <summary>
        /// get back scale std
        /// </summary>
        /// <param name="scaleno"></param>
        /// <returns></returns>
        public string getScaleStd(int scaleno)
        {
            int timeout = 0;
	       while (Interlocked.Exchange(ref enter_timer_flag_io, 1) != 0)
            {
                Thread.Sleep(50);
                timeout++;
                if (timeout > 40)
                {
                    return "";
                }
            }
            try
            {
                byte[] send_buffer = System.Text.Encoding.ASCII.GetBytes("SCALE;" + (scaleno+1).ToString()+";getstd;");
                _newclient.Send(send_buffer);
                int i = _newclient.Receive(data);
                Interlocked.Exchange(ref enter_timer_flag_io, 0);
                string reply = "";
                reply = System.Text.Encoding.UTF8.GetString(data, 0, i);
                string[] tmp = reply.Split('|');
                string[] tmp1 = tmp[0].Split(';');
                if (tmp1[1] == "ok")
                {
                    return tmp1[2];
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                Interlocked.Exchange(ref enter_timer_flag_io, 0);
                return "";
            }
        }

        /// <summary>
        /// want to get scaledatas
        /// </summary>
        /// <param name="scaleno"></param>
        /// <returns></returns>
        public scaleDatas getDatas(int ? scaleno)
        {
            if ((scaleno == null) || (scaleno == -1))
            {
                scaleno = scaleNames != null && _currentscale > scaleNames.Count() ? 1 : _currentscale;
            }
            string reply = "";
            reconnects();
            int timeout = 0;
            while (Interlocked.Exchange(ref enter_timer_flag_io, 1) == 1)
            {
                timeout++;
                Thread.Sleep(10);
                if (timeout > 10)
                    return _sd;
            }
            try
            {
                byte[] send_buffer = System.Text.Encoding.ASCII.GetBytes("SCALE;" + scaleno.ToString() + ";all;");
                _newclient.Send(send_buffer);
                int i = _newclient.Receive(data);
                reply = System.Text.Encoding.UTF8.GetString(data, 0, i);

                string[] tmp = reply.Split('|');
                string[] tmp1 = tmp[0].Split(';');
                if (tmp1.Length < 9)
                {
                    Interlocked.Exchange(ref enter_timer_flag_io, 0);
                    _sd.iserr = true;
                    return _sd;
                }
                if (tmp1.Length < 2)
                {
                    Interlocked.Exchange(ref enter_timer_flag_io, 0);
                    _sd.iserr = true;
                    return _sd;
                }
                if (tmp1[1] != "ok")
                {
                    Interlocked.Exchange(ref enter_timer_flag_io, 0);
                    _sd.iserr = true;
                    return _sd;
                }
                _sd.iserr = false;
                _sd.gross = tmp1[2];
                _sd.tare = tmp1[3];
                _sd.net = tmp1[4];
                _sd.unit = tmp1[5];
                _sd.isStable = tmp1[6] == "1";
                _sd.OVERLOAD = tmp1[7] == "1";
                _sd.UNDERLOAD = tmp1[8] == "1";
                _sd.scaleno = _currentscale;
                try
                {
		    _sd.Increment = Double.Parse(tmp1[9]);
                    _sd.Digitals = int.Parse(tmp1[10]);

                    _sd.counts = int.Parse(tmp1[11]);
                }
                catch
                { }
                _sd.counts = _sd.counts;
            }
            catch (Exception ex)
            {
                Interlocked.Exchange(ref enter_timer_flag_io, 0);
                _sd.iserr = true;
                return _sd;
            }
            Interlocked.Exchange(ref enter_timer_flag_io, 0);
            return _sd;
        }

        /// <summary>
        /// get scale1 data and scale2 data
        /// </summary>
        /// <returns></returns>
        public AvsScaleData getAvsDatas()
        {
            AvsScaleData asd = new AvsScaleData();
            string reply = "";
            string infrared = "";
            if (Interlocked.Exchange(ref enter_timer_flag_io, 1) == 0)
            {
                try
                {
                    byte[] send_buffer = System.Text.Encoding.ASCII.GetBytes("SCALE;1;avs;");
                    _newclient.Send(send_buffer);
                    int i = _newclient.Receive(data);
                    reply = System.Text.Encoding.UTF8.GetString(data, 0, i);
                    string[] tmp = reply.Split(new char[] { '!' });
                    string[] tmp1 = tmp[0].Split(new char[] { '|' });
                    string[] scalet11 = tmp1[0].Split(';');
                    string[] tmp2 = tmp[1].Split(new char[] { '|' });
                    string[] scalet2 = tmp2[0].Split(';');
                    string[] tmp3 = tmp[2].Split(new char[] { '#' });
                    infrared = tmp3[1];
                    asd.str_infrared = infrared;

                    if (scalet11.Length < 9 || scalet2.Length < 9)
                    {
                        Interlocked.Exchange(ref enter_timer_flag_io, 0);
                        _sd.iserr = true;
                        return asd;
                    }
                    if (scalet11.Length < 2 || scalet2.Length < 2)
                    {
                        Interlocked.Exchange(ref enter_timer_flag_io, 0);
                        _sd.iserr = true;
                        return asd;
                    }
                    if (scalet11[1] != "ok" || scalet2[1] != "ok")
                    {
                        Interlocked.Exchange(ref enter_timer_flag_io, 0);
                        _sd.iserr = true;
                        return asd;
                    }
                    _sd.iserr = false;
                    _sd.gross = scalet11[2];
                    _sd.tare = scalet11[3];
                    _sd.net = scalet11[4];
                    _sd.unit = scalet11[5];
                    _sd.isStable = scalet11[6] == "1";
                    _sd.OVERLOAD = scalet11[7] == "1";
                    _sd.UNDERLOAD = scalet11[8] == "1";
                    _sd.scaleno = _currentscale;
                    try
                    {
                        _sd.Increment = double.Parse(scalet11[9]);
                        _sd.Digitals = int.Parse(scalet11[10]);

                        _sd.counts = int.Parse(scalet11[11]);
                    }
                    catch
                    { }
                    _sd.counts = _sd.counts;
                    asd.list_scaleDatas.Add(_sd);


                    _sd2.iserr = false;
                    _sd2.gross = scalet2[2];
                    _sd2.tare = scalet2[3];
                    _sd2.net = scalet2[4];
                    _sd2.unit = scalet2[5];
                    _sd2.isStable = scalet2[6] == "1";
                    _sd2.OVERLOAD = scalet2[7] == "1";
                    _sd2.UNDERLOAD = scalet2[8] == "1";
                    _sd2.scaleno = _currentscale;

                    try
                    {
                        _sd2.Increment = double.Parse(scalet2[9]);
                        _sd2.Digitals = int.Parse(scalet2[10]);

                        _sd2.counts = int.Parse(scalet2[11]);
                    }
                    catch
                    { }
                    _sd2.counts = _sd2.counts;
                    asd.list_scaleDatas.Add(_sd2);
                }
                catch (Exception ex)
                {
                    Interlocked.Exchange(ref enter_timer_flag_io, 0);
                    _sd.iserr = true;
                    return asd;
                }
		Interlocked.Exchange(ref enter_timer_flag_io, 0);
            }
            return asd;
        }
        /// <summary>
        /// get infared 
        /// </summary>
        /// <returns></returns>
        public string GetInfrared()
        {
            string reply = "";
            string infrared = "";
            if (Interlocked.Exchange(ref enter_timer_flag_io, 1) == 0)
            {
                try
                {
                    byte[] send_buffer = System.Text.Encoding.ASCII.GetBytes("Infrared;all;");
                    _newclient.Send(send_buffer);
                    int i = _newclient.Receive(data);
                    reply = System.Text.Encoding.UTF8.GetString(data, 0, i);
                    string[] tmp = reply.Split(new char[] { '#' });
                    string[] tmp1 = tmp[1].Split(new char[] { ';' });
                    infrared = tmp1[0];
                }
                catch (Exception ex)
                {
                    Interlocked.Exchange(ref enter_timer_flag_io, 0);
                    return infrared;
                }
		Interlocked.Exchange(ref enter_timer_flag_io, 0);
            }
            return infrared;
        }

        public string getBattery()
        {
            string battery = "0";
            string tmpdata = "";
            int timeout = 0;
            while (Interlocked.Exchange(ref enter_timer_flag_io, 1) != 0)
            {
                Thread.Sleep(50);
                timeout++;
                if (timeout > 40)
                {
                    return battery;
                }
            }

            try
            {
                byte[] send_buffer = System.Text.Encoding.ASCII.GetBytes("Battery;");
                _newclient.Send(send_buffer);
                int i = _newclient.Receive(data);
                tmpdata = System.Text.Encoding.UTF8.GetString(data, 0, i);
                string[] tmp = tmpdata.Split('|');
                string[] tmp1 = tmp[0].Split(';');
                battery  = tmp1[2];

            }
            catch (Exception ex)
            {
                Interlocked.Exchange(ref enter_timer_flag_io, 0);
                return battery;
            }
	    Interlocked.Exchange(ref enter_timer_flag_io, 0);
            return battery;
        }
        public int getCounts(int? scaleno)
        {
            if ((scaleno == null) || (scaleno == -1))
            {
                scaleno = scaleNames != null && _currentscale > scaleNames.Count() ? 1 : _currentscale;
            }
            string reply = "";
            reconnects();
            int timeout = 0;
            while (Interlocked.Exchange(ref enter_timer_flag_io, 1) != 0)
            {
                Thread.Sleep(10);
                timeout++;
                if (timeout > 40)
                {
                    return -1;
                }
            }
            try
            {
                byte[] send_buffer = System.Text.Encoding.ASCII.GetBytes("SCALE;" + scaleno.ToString() + ";all;");
                _newclient.Send(send_buffer);
                int i = _newclient.Receive(data);
                reply = System.Text.Encoding.UTF8.GetString(data, 0, i);

                string[] tmp = reply.Split('|');
                string[] tmp1 = tmp[0].Split(';');

                Interlocked.Exchange(ref enter_timer_flag_io, 0);

                return int.Parse(tmp1[11]);
            }
            catch (Exception ex) 
            {
                Interlocked.Exchange(ref enter_timer_flag_io, 0);
                _sd.iserr = true;
                return -1;
            }

        }
        public bool sendPlcData(PlcDatas p)
        {
            return sendRequest("Plc" + ";" + p.flag_type + ";" + p.location + ";" + p.next_location);
        }

        /// <summary>
        /// Send Lifting Poker  data to Scale
        /// </summary>
        /// <param name="pos">"Both","Left","Right"</param>
        /// <param name="flag">"Off","On"</param>
        /// <returns></returns>
        public bool setLiftingPoker(string pos, string flag)
        {
            return sendRequest_liftingPoker("LiftingPoker;" + pos + ";" + flag + ";");
        }
        /// <summary>
        /// /Set light flash in your spec times
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public bool setLightState(string state)
        {
            return sendRequest("Light;" + state + ";");
        }
        /// <summary>
        /// setled Red
        /// </summary>
        /// <returns></returns>
        public bool setWarningRed()
        {
            return sendRequest("Lamp;" + "red" + ";");
        }
        /// <summary>
        /// setled green
        /// </summary>
        /// <returns></returns>
        public bool setWarningGreen()
        {
            return sendRequest("Lamp;" + "green" + ";");
        }
        /// <summary>
        /// setled blue
        /// </summary>
        /// <returns></returns>
        public bool setWarningBlue()
        {
            return sendRequest("Lamp;" + "blue" + ";");
        }
        /// <summary>
        /// red led flash when user scaned the wrong box id
        /// </summary>
        /// <returns></returns>
        public bool setWarninglocker()
        {
            return sendRequest("Lamp;" + "locker" + ";");
        }
        /// <summary>
        /// Setting led off
        /// </summary>
        /// <returns></returns>
        public bool setWarningOff()
        {
            return sendRequest("Lamp;" + "Off" + ";");
        }

        private bool sendRequest_liftingPoker(string req)
        {
            int timeout = 0;
            while (Interlocked.Exchange(ref enter_timer_flag_io, 1) != 0)
            {
                Thread.Sleep(10);
                timeout++;
                if (timeout > 400)
                {
                    return false;
                }
            }
            try
            {
                string reply = "";
                byte[] send_buffer = System.Text.Encoding.UTF8.GetBytes(req);
                _newclient.Send(send_buffer);
                int i = _newclient.Receive(data);
                Interlocked.Exchange(ref enter_timer_flag_io, 0);
                reply = System.Text.Encoding.UTF8.GetString(data, 0, i);
                string[] tmp = reply.Split('|');
                string[] tmp1 = tmp[0].Split(';');
                if (tmp1[1] == "ok")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Interlocked.Exchange(ref enter_timer_flag_io, 0);
                return false;
            }
        }

        private bool sendRequest(string req)
        {
            int timeout = 0;
            while (Interlocked.Exchange(ref enter_timer_flag_io, 1) != 0)
            {
                Thread.Sleep(50);
                timeout++;
                if (timeout > 40)
                {
                    return false;
                }
            }
            try
            {
                string reply = "";
                byte[] send_buffer = System.Text.Encoding.UTF8.GetBytes(req);
                _newclient.Send(send_buffer);
                int i = _newclient.Receive(data);
                Interlocked.Exchange(ref enter_timer_flag_io, 0);
                reply = System.Text.Encoding.UTF8.GetString(data, 0, i);
                string[] tmp = reply.Split('|');
		        Logs.WriteLog("dataRec", reply);
                string[] tmp1 = tmp[0].Split(';');
                if (reply.Contains("ok"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Interlocked.Exchange(ref enter_timer_flag_io, 0);
                return false;
            }
        }

        /// <summary>
        /// get Scale Increment
        /// </summary>
        /// <param name="scaleno"></param>
        /// <returns></returns>
        public string getScaleIncrement(int scaleno)
        {
            int timeout = 0;
            while (Interlocked.Exchange(ref enter_timer_flag_io, 1) != 0)
            {
                Thread.Sleep(50);
                timeout++;
                if (timeout > 40)
                {
                    return "-1";
                }
            }
            try
            {
                byte[] send_buffer = System.Text.Encoding.ASCII.GetBytes("SCALE;" + scaleno.ToString() + ";increment;");
                _newclient.Send(send_buffer);
                int i = _newclient.Receive(data);
                Interlocked.Exchange(ref enter_timer_flag_io, 0);
                string reply = "";
                reply =System.Text.Encoding.UTF8.GetString(data, 0, i);
                string[] tmp = reply.Split('|');
                string[] tmp1 = tmp[0].Split(';');
                if (tmp1[1] == "ok")
                {
                    return tmp1[2];
                }
                else
                {
                    return "-1";
                }
            }
            catch (Exception ex)
            {
                Interlocked.Exchange(ref enter_timer_flag_io, 0);
                return "-1";
            }
        }

        /// <summary>
        /// get serverScales counts
        /// </summary>
        /// <returns></returns>
        private bool getScaleCount()
        {
            int timeout = 0;
            while (Interlocked.Exchange(ref enter_timer_flag_io, 1) != 0)
            {
                Thread.Sleep(50);
                timeout++;
                if (timeout > 40)
                {
                    return false;
                }
            }
            try
            {
                byte[] send_buffer = System.Text.Encoding.ASCII.GetBytes("SCALE;" + "1" + ";counts;");
                _newclient.Send(send_buffer);
                int i = _newclient.Receive(data);
                string  reply  = Encoding.UTF8.GetString(data, 0, i);

                string[] tmp = reply.Split('|');
                string[] tmp1 = tmp[0].Split(';');
                if (tmp1[1] == "ok")
                {
                    _scalescount = int.Parse(tmp1[2]);

                    scaleNames = new string[_scalescount];
                    for (int j = 0; j < _scalescount; j++)
                    {
                        scaleNames[j] = tmp1[2 + j + 1];
                    }
                    Interlocked.Exchange(ref enter_timer_flag_io, 0);
                    return true;
                }
                else
                {
                    Interlocked.Exchange(ref enter_timer_flag_io, 0);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Interlocked.Exchange(ref enter_timer_flag_io, 0);
                return false;
            }
        }

        public void DoPrint(string prints)
        {
            int old_n = prints.Length;
            bool issuccess=false;
 
            int timeout = 0;
	        string tmpstr=GZipUtil.CompressString(prints);
            while (Interlocked.Exchange(ref enter_timer_flag_prt, 1) != 0)
            {
                Thread.Sleep(50);
                timeout++;
                if (timeout > 140)
                {
                    return;
                }
            }
            issuccess = sendPrint("Print;" + tmpstr);
            Interlocked.Exchange(ref enter_timer_flag_prt, 0);
        }

        private bool sendRequests(string req)
        {
            int timeout = 0;
            try
            {
	        string reply = "";
                byte[] send_buffer = System.Text.Encoding.UTF8.GetBytes(req);
		        _newclient.Send(send_buffer);
		        int i = _newclient.Receive(data);
		        reply = System.Text.Encoding.UTF8.GetString(data, 0, i);
                string[] tmp = reply.Split('|');
                string[] tmp1 = tmp[0].Split(';');
		        if (tmp1[1].TrimStart().TrimEnd()== "ok")
                {
                      return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        private bool sendPrint(string req)
        {
            	int timeout = 0;

            	try
            	{
                	string reply = "";

                	byte[] send_buffer = System.Text.Encoding.UTF8.GetBytes(req);
                	_newclient_prt.Send(send_buffer);
                	int i = _newclient_prt.Receive(data);
                	reply = System.Text.Encoding.UTF8.GetString(data, 0, i);

                	string[] tmp = reply.Split('|');
                	string[] tmp1 = tmp[0].Split(';');
                	if (tmp1[1].TrimStart().TrimEnd()== "ok")
                	{
                      		return true;
                	}
                	else
                	{
                    		return false;
                	}
            	}
            	catch (Exception ex)
            	{
			        Logs.WriteLog("sendPrint Data error:" + ex.Message);
                	return false;
            	}
        }
    }
}
