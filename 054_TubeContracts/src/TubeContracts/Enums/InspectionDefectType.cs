using System;

namespace TubeContracts.Enums
{
    /// <summary>
    /// Represents the main categories of defects or special states of markings that can occur during inspection.
    /// This enum is a bitfield to allow combinations of different defect categories.
    /// </summary>
    [Flags]
    public enum InspectionDefectType : Int32
    {
        /// <summary>
        /// No defect found during inspection.
        /// </summary>
        NoDefect = 0,

        /// <summary>
        /// The defect results from general surface inspection.
        /// </summary>
        InspectionDefect = 1 << 0,

        /// <summary>
        /// The defect results from the measurement inspector (e.g. out of tolerances).
        /// </summary>
        MeasurementDefect = 1 << 1,

        /// <summary>
        /// The defect results from the delta E inspector (e.g. out of tolerances).
        /// </summary>
        DeltaEDefect = 1 << 2,

        /// <summary>
        /// The defect results from the barcode inspector.
        /// </summary>
        BarcodeDefect = 1 << 3,

        /// <summary>
        /// The defect results from the number recognition.
        /// </summary>
        OCRDefect = 1 << 4,

        /// <summary>
        /// Q-Link defect from a previous version (PDF conform two dimensional barcode detection).
        /// Please consider <see cref="SignalTypes.QLinkDefect"/> for integer based defect storage.
        /// </summary>
        QLink = 1 << 5,

        /// <summary>
        /// The marking was marked for skipping during the viewing process.
        /// </summary>
        SkipViewing = 1 << 6,

        /// <summary>
        /// Mask for detecting any type of feature-related defect (measurement, barcode, delta E, OCR).
        /// </summary>
        FeatureDefectMask = MeasurementDefect
                            | BarcodeDefect
                            | DeltaEDefect
                            | OCRDefect,

        /// <summary>
        /// The repeat gave no results to evaluate.
        /// </summary>
        NoResults = 1 << 7,
        Matrix = 1 << 8,
        Streak = 1 << 9,
        SlowTriggeredWebAutoWastePseudoDefectRepeat = 1 << 10,
        Keyed = 1 << 11,
        Overload = 1 << 12,
        InspectionError = 1 << 13,
        FastAutoWasteSkippedInspection = 1 << 14,
        Registration = 1 << 15,
        WebBreak = 1 << 16,
        SplicePlus = 1 << 17,
        SpliceMinus = 1 << 18,
        TemporarySplice = 1 << 19,
        EndOfWeb = 1 << 20,

        /// <summary>
        /// Defects inside user ignore zones, and the licensed one-row and edge-indent defect
        /// types: the roll map shows them when their licence feature is enabled.
        /// </summary>
        Ignore = 1 << 21,
        Onerow = 1 << 22,
        Indent = 1 << 23,
    }
}
