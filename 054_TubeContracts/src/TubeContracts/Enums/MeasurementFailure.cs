using System;
using System.Xml.Serialization;

namespace TubeContracts.Enums
{
    /// <summary>
    /// A flag type that encapsulates ones or more of possible measurement defects.
    /// </summary>
    [Flags]
    public enum MeasurementFailure
    {
        /// <summary>
        /// Success is 0, so a value has no failure only when no flag is set.
        /// </summary>
        Success = 0,

        /// <summary>
        /// Measurement was ok but out of tolarance
        /// </summary>
        [XmlIgnore]
        OutOfToleranceOld = 1,

        /// <summary>
        /// Failed to find the partner edges (in EgdeBased mode).
        /// </summary>
        [XmlIgnore]
        PartnerEdgesNotFoundOld = 2,

        /// <summary>
        /// Failed to find one or multiple edges (in EgdeBased mode).
        /// </summary>
        [XmlIgnore]
        EdgesNotFoundOld = 3,

        /// <summary>
        /// Failed to find one or both icons (IconBased mode).
        /// </summary>
        [XmlIgnore]
        IncompleteOld = 4,

        /// <summary>
        /// The icon-based registration failed (Icon based mode).
        /// </summary>
        [XmlIgnore]
        IconBasedRegistrationFailedOld = 5,

        /// <summary>
        /// The icon-based registration res to hard (Icon based mode).
        /// </summary>
        [XmlIgnore]
        IconBasedRegistrationQualityTooBadOld = 6,

        /// <summary>
        /// The old values 1 to 6 are plain numbers, not flags, so the current flags start at 1
        /// &lt;&lt; 3 to stay clear of them.
        /// </summary>
        OutOfTolerance = 1 << 3,

        /// <summary>
        /// Failed to find the partner edges (in EgdeBased mode).
        /// </summary>
        PartnerEdgesNotFound = 1 << 4,

        /// <summary>
        /// Failed to find one or multiple edges (in EgdeBased mode).
        /// </summary>
        EdgesNotFound = 1 << 5,

        /// <summary>
        /// Failed to find one or both icons (IconBased mode).
        /// </summary>
        Incomplete = 1 << 6,

        /// <summary>
        /// The icon-based registration failed (Icon based mode).
        /// </summary>
        IconBasedRegistrationFailed = 1 << 7,

        /// <summary>
        /// The icon-based registration res to hard (Icon based mode).
        /// </summary>
        IconBasedRegistrationQualityTooBad = 1 << 8,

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
        ANY_DEFECT = SEVERITY_CRITICAL | SEVERITY_MAJOR | SEVERITY_MINOR | OutOfTolerance | PartnerEdgesNotFound | EdgesNotFound | Incomplete | IconBasedRegistrationFailed | IconBasedRegistrationQualityTooBad,
    }
}
