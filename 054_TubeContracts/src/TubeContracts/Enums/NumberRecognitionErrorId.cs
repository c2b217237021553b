using System;
using System.Xml.Serialization;

namespace TubeContracts.Enums
{
    /// <summary>
    /// NotFound, Timeout and Unknown are single bits, and 256 and 512 match DetectionLogicError.
    /// </summary>
    [Flags]
    public enum NumberRecognitionErrorId
    {
        /// <summary>
        /// NoError is 0, so any set flag means an error or a severity.
        /// </summary>
        NoError = 0,
        NotFound = 1,
        Timeout = 2,
        /// <summary>
        /// Unknown is bit 7, which leaves bits 2 to 6 unused.
        /// </summary>
        Unknown = 128,
        NumberConversionFailed = 256,
        EvaluationFailed = 512,

        /// <summary>
        /// A Failure with severity minor.
        /// </summary>
        SEVERITY_MINOR = (1 << 25),

        /// <summary>
        /// A Failure with severity skip roll major.
        /// </summary>
        SEVERITY_MAJOR = (1 << 26),

        /// <summary>
        /// A Failure with severity major.
        /// </summary>
        SEVERITY_CRITICAL = (1 << 27),

        /// <summary>
        /// Any severity.
        /// </summary>
        [XmlIgnore]
        ANY_DEFECT = SEVERITY_CRITICAL | SEVERITY_MAJOR | SEVERITY_MINOR | NotFound | Timeout | Unknown | NumberConversionFailed | EvaluationFailed,

        /// <summary>
        /// The zone's evaluation has no reference reading yet, so nothing was processed.
        /// </summary>
        OCRProcessNotConfigured = 4,
    }
}
