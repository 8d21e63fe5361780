/*
 * Body of weightApi.uploadWeightRcd, holding the records, the global workstation's code and two
 * completion flags.
 */
using System.Collections.Generic;

namespace WELTADOR.DataObject.weighRecord
{
    public class WeighRecordSaveReqVO
    {
        public List<WeighRecordDO> weighRcdList;
        public string workStationCode;
        /// <summary>
        /// 物料称重是否完成（该物料目标称重量是否已达成）
        /// </summary>
        public bool weighDetailComp;
        /// <summary>
        /// 生产任务单是否完成
        /// </summary>
        public bool singleTaskComp;
    }
}
