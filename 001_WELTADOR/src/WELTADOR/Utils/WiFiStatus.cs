/*
 * Reports the Wi-Fi signal of the connected wireless interface as a level string from "0" to "4",
 * read through the NativeWifi WlanClient.
 */
using NativeWifi;
using System;

namespace WELTADOR.Utils
{
    public class WiFiStatus
    {
        /// <summary>
        /// Created once, when the class is first used, and shared by every call.
        /// </summary>
        public static WlanClient wlanClient = new WlanClient();
        //
        // 获取WIFI状态
        //
        public static string GetWlanStatus()
        {
            NetworkStatus status = NetworkStatus.WifiWithError; ;
            try
            {
                foreach (WlanClient.WlanInterface wlanIface in wlanClient.Interfaces)
                {
                    // Only the first interface that is connected, by both its own state and its
                    // current connection, is examined; the break below ends the scan after it.
                    if (wlanIface.InterfaceState == Wlan.WlanInterfaceState.Connected && wlanIface.CurrentConnection.isState == Wlan.WlanInterfaceState.Connected)
                    {
                        Wlan.WlanAvailableNetwork[] networks = wlanIface.GetAvailableNetworkList(0);
                        foreach (Wlan.WlanAvailableNetwork network in networks)
                        {
                            if (network.profileName == wlanIface.CurrentConnection.profileName)
                            {
                                // Signal quality runs from 0 to 100; integer division by 25 gives
                                // 0 to 4, e.g. 80 gives 3 and 100 gives 4.
                                uint lel = network.wlanSignalQuality / 25;
                                return lel.ToString();
                            }
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Returned when no interface is connected, when no listed network matches the current
            // profile, or after a swallowed exception.
            return "0";
        }
    }
}
