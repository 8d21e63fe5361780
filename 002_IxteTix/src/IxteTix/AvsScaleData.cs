/*
 * Holds per-scale readings and infrared text from one avs query.
 */
using System.Collections.Generic;

namespace IxteTix
{
    public class AvsScaleData
    {
        public  List<scaleDatas> list_scaleDatas = new List<scaleDatas>();
        public string str_infrared;  //infrared string
    }
}
