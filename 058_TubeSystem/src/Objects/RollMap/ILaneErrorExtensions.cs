/*
 * Classifies a lane entry for defect searches: acceptance takes priority over waste-zone overlap,
 * and anything else counts as NotAccepted; a null workflow passes a null zone collection to
 * Intersects.
 */
using TubeSystem.Workflow;

namespace TubeSystem.Objects.RollMap
{
    public static class ILaneErrorExtensions
    {
        public static DefectSearchTypes GetDefectState(this LaneError laneError, DefectWorkflowData workflow)
        {
            if (laneError.Accepted)
            {
                return DefectSearchTypes.Accepted;
            }

            if (laneError.Intersects(workflow?.UserWasteZoneCollection))
            {
                return DefectSearchTypes.Waste;
            }

            return DefectSearchTypes.NotAccepted;
        }
    }
}
