// Stand-in for ShareData.SDserver, the client of the Mettler-Toledo terminal's Shared Data Server,
// which can't be had here. Nothing in the program connects it, so sds stays null as on a machine
// without that server, and no shared data is held: GetSharedData answers "", SetSharedData false.
namespace ShareData
{
    public class SDserver
    {
        public static SDserver sds = null;

        public static string GetSharedData(string name) { return ""; }
        public static bool SetSharedData(string name, string value) { return false; }
    }
}
