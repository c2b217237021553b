/*
 * Selects defect masks by category. For each of the five categories it holds a flag set, and a
 * zero value leaves that category out. `CreateFilter` builds a filter from an
 * `InspectionDefectType`, and the static properties hand out fixed presets. The flag sets are
 * compared with the stored flags by a shared bit.
 */
using TubeContracts.Enums;

namespace TubeContracts.Inspection
{
    public struct ImageDefectMatrixFilter
    {
        /// <summary>
        /// The private setters confine changes to this struct's own code, such as the object
        /// initializers below.
        /// </summary>
        public nqDefectBlobFlags Inspection { get; private set; }
        public DeltaEDefectType DeltaE { get; private set; }
        public BarcodeDetectionErrorId Barcode { get; private set; }
        public NumberRecognitionErrorId NumberRecognition { get; private set; }
        public MeasurementFailure Measurement { get; private set; }

        public static ImageDefectMatrixFilter CreateFilter(InspectionDefectType defectTypes)
        {
            var result = new ImageDefectMatrixFilter();
            // Each category is checked on its own. InspectionDefect|OCRDefect set only
            // `Inspection` and `NumberRecognition` to `ANY_DEFECT` and leave the other three at 0,
            // which excludes them.
            if (defectTypes.HasFlag(InspectionDefectType.InspectionDefect))
            {
                result.Inspection = nqDefectBlobFlags.ANY_DEFECT;
            }

            if (defectTypes.HasFlag(InspectionDefectType.BarcodeDefect))
            {
                result.Barcode = BarcodeDetectionErrorId.ANY_DEFECT;
            }

            if (defectTypes.HasFlag(InspectionDefectType.DeltaEDefect))
            {
                result.DeltaE = DeltaEDefectType.ANY_DEFECT;
            }

            if (defectTypes.HasFlag(InspectionDefectType.MeasurementDefect))
            {
                result.Measurement = MeasurementFailure.ANY_DEFECT;
            }

            if (defectTypes.HasFlag(InspectionDefectType.OCRDefect))
            {
                result.NumberRecognition = NumberRecognitionErrorId.ANY_DEFECT;
            }
            return result;
        }

        /// <summary>
        /// All five categories are enabled.
        /// </summary>
        private static readonly ImageDefectMatrixFilter s_Any = new ImageDefectMatrixFilter()
        {
            Inspection = nqDefectBlobFlags.ANY_DEFECT, DeltaE = DeltaEDefectType.ANY_DEFECT, Barcode = BarcodeDetectionErrorId.ANY_DEFECT, NumberRecognition = NumberRecognitionErrorId.ANY_DEFECT,
            Measurement = MeasurementFailure.ANY_DEFECT
        };

        /// <summary>
        /// Every category except `Inspection`, which stays 0 and is therefore left out.
        /// </summary>
        private static readonly ImageDefectMatrixFilter s_AnyFeature = new ImageDefectMatrixFilter()
        {
            Barcode = BarcodeDetectionErrorId.ANY_DEFECT,
            DeltaE = DeltaEDefectType.ANY_DEFECT,
            Measurement = MeasurementFailure.ANY_DEFECT,
            NumberRecognition = NumberRecognitionErrorId.ANY_DEFECT
        };

        private static readonly ImageDefectMatrixFilter s_Inspection = new ImageDefectMatrixFilter()
        {
            Inspection = nqDefectBlobFlags.ANY_DEFECT
        };

        /// <summary>
        /// Combines a blob-size flag with a severity flag. A stored flag matches when it shares a
        /// bit with either one.
        /// </summary>
        private static readonly ImageDefectMatrixFilter s_InspectionMinor = new ImageDefectMatrixFilter()
        {
            Inspection = nqDefectBlobFlags.dbfBlobDefectSmall | nqDefectBlobFlags.SEVERITY_MINOR
        };
        /// <summary>
        /// Matches stored inspection flags sharing a bit with the medium-blob flag or
        /// `SEVERITY_MAJOR`.
        /// </summary>
        private static readonly ImageDefectMatrixFilter s_InspectionMajor = new ImageDefectMatrixFilter()
        {
            Inspection = nqDefectBlobFlags.dbfBlobDefectMedium | nqDefectBlobFlags.SEVERITY_MAJOR
        };
        /// <summary>
        /// Matches stored inspection flags sharing a bit with the large-blob flag or
        /// `SEVERITY_CRITICAL`.
        /// </summary>
        private static readonly ImageDefectMatrixFilter s_InspectionCritical = new ImageDefectMatrixFilter()
        {
            Inspection = nqDefectBlobFlags.dbfBlobDefectLarge | nqDefectBlobFlags.SEVERITY_CRITICAL
        };

        private static readonly ImageDefectMatrixFilter s_DeltaE = new ImageDefectMatrixFilter()
        {
            DeltaE = DeltaEDefectType.ANY_DEFECT
        };

        private static readonly ImageDefectMatrixFilter s_Barcode = new ImageDefectMatrixFilter()
        {
            Barcode = BarcodeDetectionErrorId.ANY_DEFECT
        };

        private static readonly ImageDefectMatrixFilter s_OCR = new ImageDefectMatrixFilter()
        {
            NumberRecognition = NumberRecognitionErrorId.ANY_DEFECT
        };

        private static readonly ImageDefectMatrixFilter s_Measurement = new ImageDefectMatrixFilter()
        {
            Measurement = MeasurementFailure.ANY_DEFECT
        };

        /// <summary>
        /// Returns a copy of the struct, and its setters are private, so callers cannot change the
        /// shared presets.
        /// </summary>
        public static ImageDefectMatrixFilter ANY => s_Any;

        public static ImageDefectMatrixFilter ANYFEATURE => s_AnyFeature;

        public static ImageDefectMatrixFilter INSPECTION => s_Inspection;

        public static ImageDefectMatrixFilter INSPECTION_MINOR => s_InspectionMinor;
        public static ImageDefectMatrixFilter INSPECTION_MAJOR => s_InspectionMajor;
        public static ImageDefectMatrixFilter INSPECTION_CRITICAL => s_InspectionCritical;

        public static ImageDefectMatrixFilter DELTAE => s_DeltaE;
        public static ImageDefectMatrixFilter BARCODE => s_Barcode;
        public static ImageDefectMatrixFilter OCR => s_OCR;
        public static ImageDefectMatrixFilter MEASUREMENT => s_Measurement;
    }
}
