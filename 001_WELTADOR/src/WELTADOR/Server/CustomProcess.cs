/*
 * Declares customProcess, which holds four strings: range, label, value and actualValue.
 */
namespace WELTADOR.Server
{
    class customProcess
    {
        public string range;
        public string label;
        public string value;
        public string actualValue;
    }
}
