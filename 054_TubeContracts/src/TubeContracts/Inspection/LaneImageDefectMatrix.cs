using TubeContracts.Enums;

namespace TubeContracts.Inspection
{
    /// <summary>
    /// Per-lane, per-image defect flags of one repeat, kept separately for each inspection kind.
    /// </summary>
    public class LaneImageDefectMatrix : ILaneImageDefectMatrix
    {
        public InspectionDefectType DefectTypes => this.GetDefectTypes();

        public FlagedMasks<nqDefectBlobFlags> Inspection { get; set; }

        public FlagedMasks<DeltaEDefectType> DeltaE { get; set; }

        public FlagedMasks<BarcodeDetectionErrorId> Barcode { get; set; }

        public FlagedMasks<NumberRecognitionErrorId> NumberRecognition { get; set; }

        public FlagedMasks<MeasurementFailure> Measurement { get; set; }
    }
}
