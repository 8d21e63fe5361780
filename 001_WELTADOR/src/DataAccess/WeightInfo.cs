/*
 * Weighing record built on RecordInfo: the shared columns come from the base class, and the
 * properties here name the slots whose meaning differs from check records. Clone gives an
 * independent copy, including the manufacturer code kept outside the array.
 */
namespace DataAccess
{
    /// <summary>
    /// 称量数据，info 与 weight_info.QueryStr 的列一一对应
    /// </summary>
    public class WeightInfo : RecordInfo
    {
        /// <summary>
        /// The array length comes from weight_info.FIELD_COUNT; properties here reach index 47, so
        /// that count must be at least 48.
        /// </summary>
        public WeightInfo() : base(weight_info.FIELD_COUNT)
        {
        }

        public string container
        {
            get { return info[26]; }
            set { info[26] = value; }
        }
        public string u_material_batch
        {
            get { return info[29]; }
            set { info[29] = value; }
        }
        public string weight_time
        {
            get { return info[33]; }
            set { info[33] = value; }
        }
        /// <summary>
        /// From index 38 the layout is one slot later than in CheckInfo, because istatus sits where
        /// CheckInfo keeps remark: remark is at 39 here and at 38 there.
        /// </summary>
        public string istatus
        {
            get { return info[38]; }
            set { info[38] = value; }
        }
        public string remark
        {
            get { return info[39]; }
            set { info[39] = value; }
        }
        public string Serials
        {
            get { return info[40]; }
            set { info[40] = value; }
        }
        public string MTFTaskBomEid
        {
            get { return info[41]; }
            set { info[41] = value; }
        }
        public string MTFTaskMaterialEid
        {
            get { return info[42]; }
            set { info[42] = value; }
        }
        public string BagQty
        {
            get { return info[43]; }
            set { info[43] = value; }
        }
        public string BagType
        {
            get { return info[44]; }
            set { info[44] = value; }
        }
        public string MGroup
        {
            get { return info[45]; }
            set { info[45] = value; }
        }
        public string act_unit
        {
            get { return info[46]; }
            set { info[46] = value; }
        }
        public string expire
        {
            get { return info[47]; }
            set { info[47] = value; }
        }
        //生产商
        public string code_manufacturer;

        /// <summary>
        /// Copies element by element into the new record's own array, so later writes to either
        /// record's slots do not affect the other.
        /// </summary>
        public WeightInfo Clone()
        {
            WeightInfo info = new WeightInfo();
            for (int i = 0; i < this.info.Length; ++i)
            {
                info.info[i] = this.info[i];
            }
            info.code_manufacturer = this.code_manufacturer;
            return info;
        }

    }
}
