/*
 * Holds one query field: the caption shown, the database column name, and a type string. The
 * two-argument constructor leaves the type as an empty string.
 */
namespace WELTADOR.Gui
{
    /// <summary>
    /// 查询列：标题、数据库列名、类型("DateTime"按日期范围查询)
    /// </summary>
    public class QueryColumn
    {
        public string ColumnCaption { get; set; }
        public string ColumnName { get; set; }
        public string ColumnType { get; set; }

        public QueryColumn(string caption, string column)
            : this(caption, column, "")
        {
        }

        public QueryColumn(string caption, string column, string type)
        {
            ColumnCaption = caption;
            ColumnName = column;
            ColumnType = type;
        }
    }
}
