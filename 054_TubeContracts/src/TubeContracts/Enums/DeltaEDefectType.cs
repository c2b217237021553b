/*
 * Delta E result flags: Success is zero, OutOfTolerance is bit 0, and the severities are bits 25
 * to 27. ANY_DEFECT ORs all four nonzero members, so value & ANY_DEFECT is nonzero for any flagged
 * result.
 */
namespace TubeContracts.Enums
{
    using System;
    using System.Xml.Serialization;

    [Flags]
    public enum DeltaEDefectType
    {
        Success = 0,
        OutOfTolerance = 1 << 0,
        SEVERITY_MINOR = 1 << 25,
        SEVERITY_MAJOR = 1 << 26,
        SEVERITY_CRITICAL = 1 << 27,
        [XmlIgnore]
        ANY_DEFECT = OutOfTolerance |
                        SEVERITY_MINOR |
                        SEVERITY_MAJOR |
                        SEVERITY_CRITICAL
    }
}
