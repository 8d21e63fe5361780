/*
 * Holds one dictionary entry: its type, display label and value.
 */
namespace WELTADOR.Server
{
    /// <summary>
    /// 字典数据
    /// </summary>
    public class dictData
    {
        public string dictType;
        public string label;
        public string value;
    }
}
