/*
 * Request body listing balance ids and the inspection frequency setting string.
 */
using System.Collections.Generic;

namespace WELTADOR.DataObject.scaleInspectionRecord
{
    public class ScaleInspectionCheckRecordReqVO
    {
        public List<long> balanceIdS;
        public string checkScaleFrequency;
    }
}
