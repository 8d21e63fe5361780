/*
 * Body posted by stockApi.checkStockData4Weigh; a null producerId is sent as JSON null.
 */
using System.Collections.Generic;

namespace WELTADOR.DataObject.stock
{
    public class TerminalCheckStockData4WeighReqVO
    {
        public long materialId;
        public long taskBillId;
        public long? producerId;
        public string serialNo;
        public List<string> usedSerialS;
    }
}
