/*
 * Turns a server WeighRecordRespVO into a local WeighRecordDO by copying matching fields and
 * filling the rest with fixed defaults. Nullable values collapse through GetValueOrDefault, so a
 * missing weight or int becomes 0 and a missing flag becomes false. Ids the response does not
 * carry, such as productId, materialId, workstationId, taskBillId and taskBatchId, are set to 0 or
 * null. The materialComp and taskComp flags are always false in the result.
 */
using WELTADOR.Utils;
using System.Collections.Generic;

namespace WELTADOR.DataObject.weighRecord
{
    public class weighRecordConvert
    {
        /// <summary>
        /// Reads no globals and makes no server call; its only outside call is
        /// CommonUtils.convertUomDict, which supplies the actual unit text.
        /// </summary>
        public static WeighRecordDO ConvertToDO(WeighRecordRespVO vo)
        {
            // A null response yields null instead of throwing.
            if (vo == null) return null;

            // Within this initializer, strActUnit falls back to unit 2 when actUnit is null, while
            // actUnit itself falls back to 0. For a null unit the code is therefore 0, but the
            // text is whatever convertUomDict returns for 2. phase is cast from long to int,
            // formulaDetailId is 0 rather than null, and strStdUnit, strAttr and extraInfo are
            // empty strings.
            var weighData = new WeighRecordDO()
            {
                productId = 0,
                productCode = vo.productCode,
                productName = vo.productName,
                materialId = 0,
                materialCode = vo.materialCode,
                materialName = vo.materialName,
                stdWeight = vo.stdWeight.GetValueOrDefault(),
                stdUnit = vo.stdUnit.GetValueOrDefault(),
                strStdUnit = string.Empty,
                tareWeight = vo.tareWeight.GetValueOrDefault(),
                actWeight = vo.actWeight.GetValueOrDefault(),
                actUnit = vo.actUnit.GetValueOrDefault(),
                strActUnit = CommonUtils.convertUomDict(vo.actUnit.GetValueOrDefault(2)),
                workstationId = 0,
                workstationName = vo.workstationName,
                producerId = 0,
                producerCode = vo.producerCode,
                producerName = vo.producerName,
                supplierId = 0,
                supplierCode = vo.supplierCode,
                supplierName = vo.supplierName,

                balanceCode = vo.balanceCode,
                decimalNum = vo.decimalNum.GetValueOrDefault(),
                weighMode = vo.weighMode.GetValueOrDefault(),
                formulaDetailId = 0,
                standardWeight = vo.standardWeight.GetValueOrDefault(),
                negErrWeight = vo.negErrWeight.GetValueOrDefault(),
                posErrWeight = vo.posErrWeight.GetValueOrDefault(),
                errorWeight = vo.errorWeight.GetValueOrDefault(),
                phase = (int)vo.phase.GetValueOrDefault(0),
                strPhase = vo.phaseName,
                materialAttr = vo.materialAttr.GetValueOrDefault(),
                strAttr = string.Empty,
                taskDetailId = 0,
                taskWeighId = 0,
                taskBillId = null,
                taskBillNo = vo.taskBillNo,
                taskBatchId = null,
                taskBatchNo = vo.taskBatchNo,
                taskBatchIndex = vo.taskBatchIndex,
                weighSerialNo = vo.weighSerialNo,
                labelSerialNo = vo.labelSerialNo,
                materialSerialNo = vo.materialSerialNo,
                materialBatchNo = vo.materialBatchNo,
                produceDate = vo.produceDate,
                validDate = vo.validDate,
                containerNo = vo.containerNo,
                wholeLabelWeight = vo.wholeLabelWeight.GetValueOrDefault(),
                isValid = vo.isValid.GetValueOrDefault(),
                supplementary = vo.supplementary.GetValueOrDefault(),
                suppleTaskBillId = vo.suppleTaskBillId,
                suppleTaskBillNo = vo.suppleTaskBillNo,
                suppleTaskBatchNo = vo.suppleTaskBatchNo,
                isReceived = vo.isReceived.GetValueOrDefault(),
                isMixed = vo.isMixed.GetValueOrDefault(),
                createTime = vo.createTime,
                creator = vo.creator,
                creatorCode = vo.creatorCode,
                creatorName = vo.creatorName,
                checker = vo.checker,
                checkerCode = vo.checkerCode,
                checkerName = vo.checkerName,
                isLabel = vo.isLabel.GetValueOrDefault(),
                singleWsWeighComp = vo.singleWsWeighComp.GetValueOrDefault(),
                extraInfo = string.Empty,
                status = vo.status.GetValueOrDefault(),
                materialComp = false,
                taskComp = false
            };

            // A new object is returned, and the source response is not modified.
            return weighData;
        }
    }
}
