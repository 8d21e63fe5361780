/*
 * Shared base for weighing and check records: one string array holds a whole table row, and named
 * properties map the columns both kinds share to fixed indexes. Subclasses pass their column count
 * to the constructor. They add properties for the indexes this class leaves out (0, 26, 29, 33 and
 * 38 upward), because those slots mean different things in each table. Every value stays a string,
 * so numeric columns are parsed by the code that uses them.
 */
namespace DataAccess
{
    /// <summary>
    /// 称量记录与投料复核记录共有的字段：两者的 info 在这些列上一一对应（见 weight_info.QueryStr 与 check_info.QueryStr）
    /// </summary>
    public abstract class RecordInfo
    {
        /// <summary>
        /// Public so the table classes can fill and read it by position; an index outside the count
        /// given to the constructor throws IndexOutOfRangeException.
        /// </summary>
        public string[] info;

        /// <summary>
        /// All slots start null; loaders overwrite each slot with the column text, and
        /// check_info.Insert sends null slots as empty strings.
        /// </summary>
        protected RecordInfo(int fieldCount)
        {
            info = new string[fieldCount];
        }

        /// <summary>
        /// Index 1 is the OrdNo column, not the identity ID at index 0, which no property exposes.
        /// </summary>
        public string id_num
        {
            get { return info[1]; }
            set { info[1] = value; }
        }
        public string task_id
        {
            get { return info[2]; }
            set { info[2] = value; }
        }
        public string process_code
        {
            get { return info[3]; }
            set { info[3] = value; }
        }
        public string process_name
        {
            get { return info[4]; }
            set { info[4] = value; }
        }
        public string peifang_code
        {
            get { return info[5]; }
            set { info[5] = value; }
        }
        public string peifang_name
        {
            get { return info[6]; }
            set { info[6] = value; }
        }
        public string material_code
        {
            get { return info[7]; }
            set { info[7] = value; }
        }
        public string material_name
        {
            get { return info[8]; }
            set { info[8] = value; }
        }
        public string position_name
        {
            get { return info[9]; }
            set { info[9] = value; }
        }
        public string material_batch
        {
            get { return info[10]; }
            set { info[10] = value; }
        }
        public string standar_weight
        {
            get { return info[11]; }
            set { info[11] = value; }
        }
        public string standar_p_err
        {
            get { return info[12]; }
            set { info[12] = value; }
        }
        public string standar_n_err
        {
            get { return info[13]; }
            set { info[13] = value; }
        }
        public string box_weight
        {
            get { return info[14]; }
            set { info[14] = value; }
        }
        public string weigh_mode
        {
            get { return info[15]; }
            set { info[15] = value; }
        }
        /// <summary>
        /// Reads the MUnit column, an int in check_info; check_info.Post converts it for the server
        /// through task_info.reconvertUnit.
        /// </summary>
        public string unit
        {
            get { return info[16]; }
            set { info[16] = value; }
        }
        public string terminal_ip
        {
            get { return info[17]; }
            set { info[17] = value; }
        }
        public string terminal_name
        {
            get { return info[18]; }
            set { info[18] = value; }
        }
        /// <summary>
        /// Maps to the Scale_Code column.
        /// </summary>
        public string used_scale
        {
            get { return info[19]; }
            set { info[19] = value; }
        }
        public string material_prop
        {
            get { return info[20]; }
            set { info[20] = value; }
        }
        public string material_phase
        {
            get { return info[21]; }
            set { info[21] = value; }
        }
        public string product_qry
        {
            get { return info[22]; }
            set { info[22] = value; }
        }
        public string product_batch
        {
            get { return info[23]; }
            set { info[23] = value; }
        }
        public string process_prop
        {
            get { return info[24]; }
            set { info[24] = value; }
        }
        public string material_serial
        {
            get { return info[25]; }
            set { info[25] = value; }
        }
        /// <summary>
        /// Index 26 is skipped here because it is Can_Code in check records and container in weight
        /// records.
        /// </summary>
        public string process_id
        {
            get { return info[27]; }
            set { info[27] = value; }
        }
        public string weight_serial
        {
            get { return info[28]; }
            set { info[28] = value; }
        }
        public string material_tare
        {
            get { return info[30]; }
            set { info[30] = value; }
        }
        public string material_weight
        {
            get { return info[31]; }
            set { info[31] = value; }
        }
        public string material_error
        {
            get { return info[32]; }
            set { info[32] = value; }
        }
        public string w_user
        {
            get { return info[34]; }
            set { info[34] = value; }
        }
        public string c_user
        {
            get { return info[35]; }
            set { info[35] = value; }
        }
        public string status
        {
            get { return info[36]; }
            set { info[36] = value; }
        }
        /// <summary>
        /// Upload flag kept as text: check_info marks a sent row by setting it to '1' and finds
        /// pending rows with upload = '0'.
        /// </summary>
        public string upload
        {
            get { return info[37]; }
            set { info[37] = value; }
        }
    }
}
