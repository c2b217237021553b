using System;

namespace TubeContracts.Inspection
{
    /// <summary>
    /// Severity bits shared with the algorithm's defect flags; the same values appear in
    /// nqDefectBlobFlags.
    /// </summary>
    [Flags]
    public enum SharedInspectionFlags : int
    {
        SEVERITY_MINOR = 1 << 25, //see the definition in algorithm DefectFlags.h
        SEVERITY_MAJOR = 1 << 26, //see the definition in algorithm DefectFlags.h
        SEVERITY_CRITICAL = 1 << 27, //see the definition in algorithm DefectFlags.h
    }
}
