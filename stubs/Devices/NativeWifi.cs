// Stand-in for the Managed Wifi API (NativeWifi, a wrapper of Windows' wlanapi), which
// can't be had here: the members WiFiStatus calls, for a machine with no Wi-Fi interfaces.
namespace NativeWifi
{
    public class Wlan
    {
        public enum WlanInterfaceState { NotReady, Connected, Disconnected }

        public struct WlanAvailableNetwork
        {
            public string profileName;
            public uint wlanSignalQuality;
        }

        public struct WlanConnectionAttributes
        {
            public WlanInterfaceState isState;
            public string profileName;
        }
    }

    public class WlanClient
    {
        public class WlanInterface
        {
            public Wlan.WlanInterfaceState InterfaceState { get { return Wlan.WlanInterfaceState.NotReady; } }
            public Wlan.WlanConnectionAttributes CurrentConnection { get { return new Wlan.WlanConnectionAttributes(); } }
            public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(int flags) { return new Wlan.WlanAvailableNetwork[0]; }
        }

        public WlanInterface[] Interfaces { get { return new WlanInterface[0]; } }
    }
}
