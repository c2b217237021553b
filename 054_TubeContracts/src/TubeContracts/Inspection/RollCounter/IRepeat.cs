/*
 * Summarizes one repeat with defect flags, counts and detail tuples for measurement, DeltaE,
 * barcode and number recognition, plus image and label counts. Its defect queries filter by
 * LaneDefectSize and can count not-inspected parts as defective.
 */
using System;
using TubeContracts.Enums;

namespace TubeContracts.Inspection.RollCounter
{
    public interface IRepeat
    {
        bool HasMeasurementDefect { get; }
        bool HasDeltaEDefect { get; }
        bool HasBarcodeDefect { get; }
        bool HasNumberRecognitionDefect { get; }

        int ImageCount { get; }
        int ImageCountPerLane { get; }

        bool Inspected { get; }
        int LabelCount { get; }
        int MeasurementDefectCount { get; }
        int DeltaEDefectCount { get; }
        int BarcodeDefectCount { get; }
        int NumberRecognitionDefectCount { get; }

        (double, int)[] MeasurementDefects { get; }

        (double, int)[] DeltaEDefects { get; }

        (string, string, int)[] BarcodeDefects { get; }
        (string, int)[] NumberRecognitionDefects { get; }

        /// <summary>
        /// A call without arguments uses LaneDefectSize.Small with defectForNotInspected false, and
        /// GetDefectiveLabelCount has the same defaults.
        /// </summary>
        int GetDefectiveImageCount(LaneDefectSize size = LaneDefectSize.Small, bool defectForNotInspected = false);

        int GetDefectiveLabelCount(LaneDefectSize size = LaneDefectSize.Small, bool defectForNotInspected = false);

        /// <summary>
        /// Unlike the two counts above, this method has no defaults, and its flag comes before the
        /// size filter.
        /// </summary>
        int GetDefectiveImageCountPerLane(int laneID, bool inspectionOffAsDefect, LaneDefectSize sizeFilter);

        (int, int, LaneDefectSize)[] GetDefects(Nullable<LaneDefectSize> sizeFilter);

        int GetNotInspectedImageCount();

        int GetNotInspectedLabelCount();

        /// <summary>
        /// Each feature flag chooses whether that feature's defects count toward the result, in
        /// addition to the size and not-inspected choices.
        /// </summary>
        bool IsDefective(LaneDefectSize size,
                        bool defectForNotInspected,
                        bool measurementAsDefect,
                        bool deltaEAsDefect,
                        bool numberingAsDefect,
                        bool barcodeAsDefect);

        bool HasInspectionDefect(LaneDefectSize size, bool defectForNotInspected);

        bool LaneInspected(int lane);
    }
}
