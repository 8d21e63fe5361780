/*
 * Holds a single entry as public virtual string properties with no logic; unlike PackInfo it
 * carries one unnumbered Material_Serial with its own Weight_Serial, Material_Weight,
 * Material_Tare and WUnit, and records both W_User and C_User.
 */
using System.Data.SqlClient;
using System.Windows.Forms;

namespace DataAccess
{
    public class SinglePackInfo
    {
        public virtual string Eid { get; set; }
        public virtual string Task_Name { get; set; }
        public virtual string Product_Code { get; set; }
        public virtual string Product_Name { get; set; }
        public virtual string BatchNo { get; set; }
        public virtual string ProductNo { get; set; }
        public virtual string Container_Code { get; set; }

        public virtual string Material_Serial{ get; set; }
        public virtual string Weight_Serial { get; set; }
        /// <summary>
        /// Weight and tare are strings, so arithmetic on them needs parsing first.
        /// </summary>
        public virtual string Material_Weight { get; set; }
        public virtual string Material_Tare { get; set; }
        public virtual string WUnit { get; set; }

        public virtual string W_User { get; set; }
        public virtual string C_User { get; set; }
        public virtual string W_Date { get; set; }
        public virtual string Upload { get; set; }
    }
}
