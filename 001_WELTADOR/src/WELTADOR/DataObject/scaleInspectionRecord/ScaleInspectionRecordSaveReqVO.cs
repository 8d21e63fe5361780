/*
 * Body posted to create a scale inspection record; its fields mirror ScaleInspectionRecordDO
 * without checkedCount and balanceNo.
 */
namespace WELTADOR.DataObject.scaleInspectionRecord
{
    public class ScaleInspectionRecordSaveReqVO
    {
        public long workstationId;
        public long balanceId;
        public int checkType;
        public decimal weightsWeight;
        public decimal inspectionError;
        public string checkWeight;
        public int decimalNum;
        public int balanceUnit;
        public string checker;
        public string creator;
    }
}
