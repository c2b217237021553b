using TubeContracts.Enums;
using TubeContracts.Inspection.Features;
using TubeContracts.Inspection.VariableData;

namespace JalbeNix.InspectionFeatureLogic.ResultEvaluation
{
    /// <summary>
    /// The data is read and shown, but never judged.
    /// </summary>
    public class NoInspectionStrategy : ResultEvaluationStrategyBase
    {
        protected override DetectionLogicError Check(IVariableDataZoneData zoneConfig, IViewableVariableDataInspectionResult result)
        {
            return DetectionLogicError.Success;
        }
    }
}
