/*
 * Typed view over one local check_info row: each property reads or writes a fixed slot of the
 * inherited info array. The ten process control values travel beside the row in ControlValue.
 * check_info.Load fills both parts from one reader row, and check_info.Insert writes them back in
 * that same column order.
 */
namespace DataAccess
{
    /// <summary>
    /// 投料复核数据，info 与 check_info.QueryStr 的列一一对应
    /// </summary>
    public class CheckInfo : RecordInfo
    {
        /// <summary>
        /// Sizes info to 44 slots, one per column of check_info.QueryStr, so indexes 0 to 43 are
        /// valid.
        /// </summary>
        public CheckInfo() : base(check_info.FIELD_COUNT)
        {
        }

        public string can_code
        {
            get { return info[26]; }
            set { info[26] = value; }
        }
        public string check_serial
        {
            get { return info[29]; }
            set { info[29] = value; }
        }
        /// <summary>
        /// Slot 33 is the Weight_Time column, so the check time is stored under that column name.
        /// </summary>
        public string check_time
        {
            get { return info[33]; }
            set { info[33] = value; }
        }
        public string remark
        {
            get { return info[38]; }
            set { info[38] = value; }
        }
        public string Serials
        {
            get { return info[39]; }
            set { info[39] = value; }
        }
        public string MTFTaskBomEid
        {
            get { return info[40]; }
            set { info[40] = value; }
        }
        public string MTFTaskMaterialEid
        {
            get { return info[41]; }
            set { info[41] = value; }
        }
        public string BagQty
        {
            get { return info[42]; }
            set { info[42] = value; }
        }
        public string BagType
        {
            get { return info[43]; }
            set { info[43] = value; }
        }
        //工艺控制值 1-10
        public string[] ControlValue = new string[10];

    }
}
