/*
 * Holds one reason record as two public string fields, intid and reason.
 */
namespace DataAccess
{
    public class Remark
    {
        public string intid;
        public string reason;
    }
}
