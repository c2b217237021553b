/*
 * Active zones plus a defect mask flagged by enum T.
 */
using System;

namespace TubeContracts.Inspection.Features
{
    public interface IFeatureInspectionResultBase<T> where T : Enum
    {
        int ActiveZones { get; set; }
        FlagedMasks<T> DefectMask { get; set; }
    }
}
