/*
 * Wraps a List of i22 rows with a table name and btn.
 */
using System.Collections.Generic;

namespace WELTADOR.Server
{
    public class i22_model
    {
        public string table;
        public List<i22> rows;
        //保存/提交
        public string btn;
    }
}
