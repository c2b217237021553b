/*
 * Inspection for one defect type, where Initialize receives the types already set up and Inspect
 * returns a step.
 */
using System.Collections.Generic;
using TubeContracts.Enums;

namespace TubeContracts.Inspection
{
    public interface IInspection
    {
        InspectionDefectType InspectionType { get; }
        bool Initialize(HashSet<InspectionDefectType> initializedInspections);
        IInspectionStep Inspect(IInspectionResult repeat);
    }
}
