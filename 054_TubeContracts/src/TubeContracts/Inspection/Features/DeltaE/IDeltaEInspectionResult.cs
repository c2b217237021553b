/*
 * Result for one DeltaE zone: the measured value, defect code, inspected rectangle and lane mask,
 * with Assign taking values from another result.
 */
using System.Drawing;
using TubeContracts.Enums;

namespace TubeContracts.Inspection.Features.DeltaE
{
    public interface IDeltaEInspectionResult : IFeatureInspectionResult
    {
        double DeltaE { get; set; }
        DeltaEDefectType DefectCode { get; set; }
        Rectangle InspectedRect { get; set; }

        void Assign(IDeltaEInspectionResult source);

        LaneImageMask LaneMask { get; set; }
    }
}
