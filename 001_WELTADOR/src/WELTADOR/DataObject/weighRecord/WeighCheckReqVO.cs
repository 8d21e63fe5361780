/*
 * Body for weightApi.checkMaterialForWeight, filled from the global task head.
 */
namespace WELTADOR.DataObject.weighRecord
{
    public class WeighCheckReqVO
    {
        /// <summary>
        /// 是否补单
        /// </summary>
        public int flagSupple;
        public long taskId;
        public long materialId;
    }
}
