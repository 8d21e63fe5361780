/*
 * Plain mutable container pairing an integer code and message with an untyped payload.
 */
namespace WELTADOR.Server
{
    public class JResult
    {
        public int code;
        public string msg;
        public object data;
    }
}
