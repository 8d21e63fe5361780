/*
 * Data holder for one box record with no behaviour of its own: every member is a public virtual
 * string auto-property, so quantities, weights and dates such as BagQty, W_Tare and W_Date are
 * kept as text, and any parsing or checking falls to the code that fills or reads an instance.
 */
using System.Data.SqlClient;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;


namespace DataAccess
{
    public class BoxInfo
    {
        public virtual string Eid { get; set; }
        public virtual string Task_Name { get; set; }
        public virtual string Customer_Name { get; set; }
        public virtual string Product_Code { get; set; }
        public virtual string Product_Name { get; set; }
        public virtual string BatchNo { get; set; }
        public virtual string ProductNo { get; set; }
        public virtual string Container_Code { get; set; }

        public virtual string BagQty { get; set; }
        public virtual string BagType { get; set; }

        /// <summary>
        /// Nine fixed slots, one per property, instead of a collection; code that fills them by
        /// position has to pick the property name for each index itself.
        /// </summary>
        public virtual string Material_Serial1 { get; set; }
        public virtual string Material_Serial2 { get; set; }
        public virtual string Material_Serial3 { get; set; }
        public virtual string Material_Serial4 { get; set; }
        public virtual string Material_Serial5 { get; set; }
        public virtual string Material_Serial6 { get; set; }
        public virtual string Material_Serial7 { get; set; }
        public virtual string Material_Serial8 { get; set; }
        public virtual string Material_Serial9 { get; set; }

        public virtual string Lists { get; set; }

        public virtual string W_User { get; set; }
        public virtual string W_Date { get; set; }
        public virtual string Upload { get; set; }

        public virtual string W_Tare { get; set; }
        public virtual string W_Data { get; set; }

        public virtual string unit { get; set; }
        public virtual string used_scale { get; set; }



    }
}
