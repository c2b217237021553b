/*
 * Outcome of one inspection type within a result: inspected and defective flags, error, defect
 * count and typed areas, repeat flags, defect matrices, and an async wait.
 */
using System;
using System.Collections.Generic;
using TubeContracts.Enums;

namespace TubeContracts.Inspection
{
    public interface IInspectionStep
    {
        bool Inspected { get; }
        bool IsDefective { get; }
        Exception InspectionError { get; }
        int DefectCount { get; }
        IEnumerable<TypedInspectionRect> GetTypedDefectAreas();
        InspectionDefectType DefectType { get; }
        uint RepeatFlags { get; }
        DefectMask DefectMatrix { get; }
        FlagedMasksBase FlaggedDefectMatrix { get; }
        void WaitForAsyncOperationsToBeFinsished();
    }
}
