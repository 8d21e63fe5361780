/*
 * Shows network settings and saves only the server IP. The constructor fills five fields from
 * shared data and the system store. Every field except the server IP is read-only. Button2_Func
 * validates the edited server IP, asks for confirmation, writes it to the system store and closes
 * the form. The helpers read local interface addresses and the adapter MAC.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using System.Net;
using System.Net.NetworkInformation;
using System.Management;

using ShareData;

namespace WELTADOR.Gui
{
    public class Form_ip_setup : Form_edit
    {
        public Form_ip_setup()
        {
            AppFormSetSoftKeys("关闭.PNG", "选择.PNG", "保存.png", "", "");

            // Five fields in fixed order; setup_info supplies their labels.
            EditData = new edit_struct[5];
            List<string> setup_info = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_IP_SETUP_TABLE_CAPTION, EditData.Length);
            // If no labels come back, every EditData entry keeps its default values and no field
            // is filled.
            if (setup_info != null)
            {
                string strLocalIP = "";
                string strLocalMask = "";
                string strLocalGate = "";
                string strLocalMAC = "";

                GetLocalIP(ref strLocalIP, ref strLocalMask, ref strLocalGate);
                strLocalMAC = GetLocalMAC();

                EditData[0].label = setup_info[0];
                // Read-only values come from the shared-data server under fixed keys.
                EditData[0].edit = SDserver.GetSharedData("nt0101");
                EditData[0].edit_disable = true;

                EditData[1].label = setup_info[1];
                EditData[1].edit = SDserver.GetSharedData("nt0102");
                EditData[1].edit_disable = true;

                EditData[2].label = setup_info[2];
                // Index 2 is the only editable field, and Button2_Func validates and saves only
                // this one.
                EditData[2].edit = DataAccess.fsys.Get("ServerIP");
                EditData[2].edit_disable = false;

                EditData[3].label = setup_info[3];
                EditData[3].edit = SDserver.GetSharedData("nt0103");
                EditData[3].edit_disable = true;

                EditData[4].label = setup_info[4];
                EditData[4].edit = SDserver.GetSharedData("nt0104");
                EditData[4].edit_disable = true;
            }

            FormInfo = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_IP_SETUP_TITLE);
            FormTip = InitGlobalVars.LangString.Get(InitGlobalVars.LANG_ID.FORM_IP_SETUP_TIP);
        }

        //---------------------------------------------------
        // CheckIPValid
        //
        // Return Value: true -- vaild, false -- invaild
        //---------------------------------------------------
        private bool CheckIPValid(string srcString)
        {
            // Counts the dots; any character that is neither a dot nor a digit rejects the string
            // at once.
            int i = 0;

            // An empty string skips the scan, leaves the count at 0 and fails the three-dot check
            // below.
            if (srcString != "")
            {
                char[] temp = srcString.ToCharArray();
                for (int temCount = 0; temCount < srcString.Length; temCount++)
                {
                    if (temp[temCount] == '.')
                        i = i + 1;
                    else if (!(char.IsDigit(temp[temCount])))
                        return false;
                }
            }

            // Exactly three dots are required: "1.2.3" has two and fails.
            if (i != 3)
                return false;

            string[] SplitIP = srcString.Split('.');
            foreach (string strIP in SplitIP)
            {
                int part;
                if (!int.TryParse(strIP, out part) || part > 255)
                    return false;
            }

            return true;
        }

        //---------------------------------------------------
        // 获取PC端的IP地址
        //---------------------------------------------------
        private string GetLocalIP()
        {
            // Returns the last address in the host's DNS entry, or "" if the list is empty or the
            // lookup throws.
            string localIP = "";
            try
            {
                IPAddress[] addressList = Dns.GetHostEntry(Dns.GetHostName()).AddressList;

                for (int i = 0; i < addressList.Length; i++)
                {
                    localIP = addressList[i].ToString();
                }
            }
            catch (Exception ex)
            {
            }
            return localIP;
        }

        private void GetLocalIP(ref string localip, ref string netmask, ref string gateway)
        {
            // Each interface whose type name is "Ethernet" overwrites the outputs, so the last
            // match wins; with no match the ref arguments keep their incoming values.
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface n in networkInterfaces)
            {
                if (n.NetworkInterfaceType.ToString().Equals("Ethernet"))
                {
                    IPInterfaceProperties ipProperties = n.GetIPProperties();

                    if (ipProperties.UnicastAddresses.Count > 0)
                    {
                        // Takes the first unicast address and its IPv4 mask; the gateway is set
                        // separately, so the outputs can come from different interfaces.
                        localip = ipProperties.UnicastAddresses[0].Address.ToString();
                        netmask = ipProperties.UnicastAddresses[0].IPv4Mask.ToString();
                    }

                    if (ipProperties.GatewayAddresses.Count > 0)
                        gateway = ipProperties.GatewayAddresses[0].Address.ToString();

                    if (ipProperties.DnsAddresses.Count > 0)
                    {
                        string dns = ipProperties.DnsAddresses[0].ToString();
                        if (ipProperties.DnsAddresses.Count > 1)
                            dns += "," + ipProperties.DnsAddresses[1].ToString();

                    }
                }
            }
        }

        private string GetLocalMAC()
        {
            string localMAC = "";
            try
            {
                // Queries WMI for adapter configurations; any failure is swallowed and yields "".
                ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc = mos.Get();
                foreach (ManagementObject mo in moc)
                {
                    // Only IP-enabled adapters count, and a later one overwrites an earlier one.
                    if (mo["IPEnabled"].ToString() == "True")
                        localMAC = mo["MacAddress"].ToString();
                }
            }
            catch (Exception ex)
            {
            }
            return localMAC;
        }

        public override void Button1_Func()
        {
            MoveToNextFocus();
        }

        public override void Button2_Func()
        {
            UpdateEditData();

            // An invalid IP shows a message and leaves the form open for correction.
            if (!CheckIPValid(EditData[2].edit))
            {
                Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_NOVALIDIP_CAPTION, POPUP_BUTTONS.OK);
            }
            else
            {
                if (Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_SAVEIP_CAPTION, POPUP_BUTTONS.OKCancel) == DialogResult.Yes)
                {
                    // The server IP is saved only after the second confirmation, and the form
                    // closes only on this path.
                    DataAccess.fsys.Set("ServerIP", EditData[2].edit);
                    Form_popup.ShowDialog(InitGlobalVars.LANG_ID.FORM_POPUP_FSYSSAVE_CAPTION, POPUP_BUTTONS.OK);
                    Close();
                }
            }

        }
    }
}
