/*
 * Holds one warehouse's code and name as public strings.
 */
namespace DataAccess
{
    /// <summary>
    /// 仓库信息
    /// </summary>
    public class WarehouseInfo
    {
        public string WarehouseCode;
        public string WarehouseName;
    }
}
