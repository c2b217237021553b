/*
 * Stands for a matrix without defects. Every category returns the shared read-only `Empty`
 * instance, so writes through the indexer or `Or` throw `InvalidOperationException`.
 */
using TubeContracts.Enums;

namespace TubeContracts.Inspection
{
    public class NullLaneImageDefectMatrix : ILaneImageDefectMatrix
    {
        /// <summary>
        /// One shared instance serves every use.
        /// </summary>
        public static readonly NullLaneImageDefectMatrix Instance = new NullLaneImageDefectMatrix();

        public InspectionDefectType DefectTypes => InspectionDefectType.NoDefect;

        public FlagedMasks<nqDefectBlobFlags> Inspection => FlagedMasks<nqDefectBlobFlags>.Empty;

        public FlagedMasks<DeltaEDefectType> DeltaE => FlagedMasks<DeltaEDefectType>.Empty;

        public FlagedMasks<BarcodeDetectionErrorId> Barcode => FlagedMasks<BarcodeDetectionErrorId>.Empty;

        public FlagedMasks<NumberRecognitionErrorId> NumberRecognition => FlagedMasks<NumberRecognitionErrorId>.Empty;

        public FlagedMasks<MeasurementFailure> Measurement => FlagedMasks<MeasurementFailure>.Empty;
    }
}
