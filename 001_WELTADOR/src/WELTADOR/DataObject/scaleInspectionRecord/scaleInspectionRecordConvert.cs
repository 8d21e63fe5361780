/*
 * Copies a ScaleInspectionRecordDO field by field into the save request that
 * scaleInspectionRecordApi.createRecord posts.
 */
namespace WELTADOR.DataObject.scaleInspectionRecord
{
    public class scaleInspectionRecordConvert
    {
        public static ScaleInspectionRecordSaveReqVO ConvertToSaveReqVO(ScaleInspectionRecordDO recordDO)
        {
            // A null record yields null instead of throwing.
            if (recordDO == null) return null;

            // checkedCount and balanceNo are not copied, so this path never sends them to the
            // server.
            var vo = new ScaleInspectionRecordSaveReqVO()
            {
                workstationId = recordDO.workstationId,
                balanceId = recordDO.balanceId,
                checkType = recordDO.checkType,
                weightsWeight = recordDO.weightsWeight,
                inspectionError = recordDO.inspectionError,
                checkWeight = recordDO.checkWeight,
                decimalNum = recordDO.decimalNum,
                balanceUnit = recordDO.balanceUnit,
                checker = recordDO.checker,
                creator = recordDO.creator
            };

            return vo;
        }
    }
}
