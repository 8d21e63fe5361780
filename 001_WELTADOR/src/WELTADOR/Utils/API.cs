/*
 * Declares an empty API class with no members.
 */
using NativeWifi;
using System.Net.Sockets;

namespace WELTADOR.Utils
{
    public class API
    {
    }
}
