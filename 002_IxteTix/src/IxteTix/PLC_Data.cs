using System;

namespace IxteTix
{
    /// <summary>
    /// sendPlcData joins these fields with ';' and sends them unchanged, so a ';' inside a value
    /// would shift the fields the device reads.
    /// </summary>
    public class PlcDatas
    {
        /// <summary>
        /// 1 Data request
        /// 2 Tray request new tray
        /// 3 Put Request
        /// </summary>
        public string flag_type;     //operation Type（1/2/3）
        /// <summary>
        /// LDX LDY LDZ take pos of tray Available pos（for put, take）
        /// </summary>
        public string location;      //location on tray
        /// <summary>
        /// Recomend location when tray changed（for put, take）
        /// </summary>
        public string next_location; //next location on new tray to do operation

        
    }
    /// <summary>
    /// Plain property bag; all values are text except pos.
    /// </summary>
    public class PrtModel
    {
        public string data { get; set;}
        /// <summary>
        /// Template Number
        /// </summary>
        public string template { get; set; }
        public string eqiupname { get; set; }
        /// <summary>
        /// replace string number
        /// </summary>
        public int pos { get; set; }
        /// <summary>
        /// replace string
        /// </summary>
        public string replace { get; set; }
        public string offPack { get; set; }
    }
}
