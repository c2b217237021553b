/*
 * Per-zone DeltaE results, with the active-zone count and defect mask from the base.
 */
using TubeContracts.Enums;
using TubeContracts.Inspection.Features.DeltaE;

namespace TubeContracts.Inspection.Features
{
    public interface IDeltaEInspectionResults : IFeatureInspectionResultBase<DeltaEDefectType>
    {
        IDeltaEInspectionResult[] Results { get; set; }
    }
}
