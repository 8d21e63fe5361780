/*
 * w04 records a material code, position, batch and terminal together with a decimal w04_info2.
 * w04_model carries a List of them plus a table name and the btn string.
 */
using System.Collections.Generic;

namespace WELTADOR.Server
{
    /// <summary>
    /// 料位余量
    /// </summary>
    public class w04
    {
        public string w04_id;
        public string w04_flag_state;
        public string w04_code_material;
        public string w04_id_position;
        public string w04_var_batch;
        public string w04_id_terminal;
        public decimal w04_info2;
    }
    public class w04_model
    {
        public string table;
        public List<w04> rows;
        //保存/提交
        public string btn;
    }
}
