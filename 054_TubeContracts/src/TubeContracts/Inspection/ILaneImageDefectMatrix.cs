/*
 * Defect types found, with a flagged mask for each of blob inspection, DeltaE, barcode, number
 * recognition and measurement. Each mask is typed by its own flag enum.
 */
using TubeContracts.Enums;

namespace TubeContracts.Inspection
{
    public interface ILaneImageDefectMatrix
    {
        InspectionDefectType DefectTypes { get; }
        FlagedMasks<nqDefectBlobFlags> Inspection { get; }
        FlagedMasks<DeltaEDefectType> DeltaE { get; }
        FlagedMasks<BarcodeDetectionErrorId> Barcode { get; }
        FlagedMasks< NumberRecognitionErrorId> NumberRecognition { get; }
        FlagedMasks<MeasurementFailure> Measurement { get; }
    }
}
