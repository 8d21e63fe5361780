/*
 * Describes one packing task as public virtual string properties with no logic; counts, weights,
 * tolerances and units are all text.
 */
using System.Data.SqlClient;
using System.Windows.Forms;

namespace DataAccess
{
    public class PackTask
    {
        public virtual string Eid { get; set; }

        public virtual string Product_Version { get; set; }
        public virtual string Task_Name { get; set; }
        public virtual string Product_Code { get; set; }
        public virtual string Product_Name { get; set; }
        public virtual string RecBagQty { get; set; }
        public virtual string BagQty { get; set; }
        public virtual string BagType { get; set; }
        public virtual string Remark { get; set; }
        public virtual string ProductNo { get; set; }

        /// <summary>
        /// Std and Make properties come in parallel pairs for bag quantity, bag type and material
        /// weight, and the weight's negative and positive tolerances are kept as two separate
        /// strings; any comparison between them needs parsing by the caller.
        /// </summary>
        public virtual string StdBagQty { get; set; }
        public virtual string StdBagType { get; set; }
        public virtual string MakeBagQty { get; set; }
        public virtual string MakeBagType { get; set; }
        public virtual string StdMaterial_Weight { get; set; }
        public virtual string StdMaterialErrorNeg { get; set; }
        public virtual string StdMaterialErrorPos { get; set; }
        public virtual string MakeMaterial_Weight { get; set; }
        public virtual string WUnit { get; set; }
    }
}
