/*
 * Barcode detection results as bit flags, so one value can carry several errors plus a severity
 * bit. NoError is zero, the error bits take positions 0 to 10 and 13 to 15, and the severity bits
 * take 25 to 27. ANY_DEFECT ORs together all 17 nonzero members and is marked XmlIgnore.
 */
namespace TubeContracts.Enums
{
    using System;
    using System.Xml.Serialization;

    [Flags]
    public enum BarcodeDetectionErrorId
    {
        NoError = 0,
        GradeFailed = 1 << 0,
        QuietZone = 1 << 1,
        NotFound = 1 << 2, // no barcode found
        Timeout = 1 << 3,
        NoResult = 1 << 4,
        EncodingError = 1 << 5,
        EncodingUnknown = 1 << 6,
        ErrorCorrectionUnknown = 1 << 7,
        GradingNotAccepted = 1 << 10,
        NoScanLines = 1 << 13,
        NoResultAvailable = 1 << 14,
        Unknown = 1 << 15,
        /// <summary>
        /// NumberConversionFailed and EvaluationFailed are declared after Unknown but take bits 8
        /// and 9, because the explicit shifts set the values, not the declaration order.
        /// </summary>
        NumberConversionFailed = 1 << 8,
        EvaluationFailed = 1 << 9,
        /// <summary>
        /// Severity bits sit far above the error bits. For example, NotFound | SEVERITY_MAJOR is 4
        /// + 67108864 = 67108868, and masking with the severity bits recovers the level.
        /// </summary>
        SEVERITY_MINOR = 1 << 25,
        SEVERITY_MAJOR = 1 << 26,
        SEVERITY_CRITICAL = 1 << 27,

        // --> changes to TSV tables must be reflected here!
        [XmlIgnore]
        ANY_DEFECT = GradeFailed |
                        QuietZone |
                        NotFound |
                        Timeout |
                        NoResult |
                        EncodingError |
                        EncodingUnknown |
                        ErrorCorrectionUnknown |
                        NumberConversionFailed |
                        EvaluationFailed |
                        GradingNotAccepted |
                        NoScanLines |
                        NoResultAvailable |
                        Unknown |
                        SEVERITY_MINOR |
                        SEVERITY_MAJOR |
                        SEVERITY_CRITICAL
    }
}
