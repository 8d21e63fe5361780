/*
 * Holds a supplier's code and name as two public text fields.
 */
using System.Data.SqlClient;
using System.Windows.Forms;

namespace DataAccess
{
    public class SupplierInfo
    {
        public string Supplier_Code;
        public string Supplier_Name;
    }
}
