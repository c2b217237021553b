using TubeContracts.Enums;
using TubeContracts.Inspection.Features;
using TubeContracts.Inspection.VariableData;

namespace JalbeNix.InspectionFeatureLogic.ResultEvaluation
{
    /// <summary>
    /// Every repeat must carry exactly the code read from the reference.
    /// </summary>
    public class StaticCodeStrategy : ResultEvaluationStrategyBase
    {
        private string m_referenceCode;

        /// <summary>
        /// Nothing read on the reference leaves nothing to compare with.
        /// </summary>
        protected override DetectionLogicError InitializeReference(string referenceString)
        {
            m_referenceCode = referenceString;
            return string.IsNullOrEmpty(referenceString) ? DetectionLogicError.EvaluationFailed : DetectionLogicError.Success;
        }

        protected override DetectionLogicError Check(IVariableDataZoneData zoneConfig, IViewableVariableDataInspectionResult result)
        {
            return result.Data == m_referenceCode ? DetectionLogicError.Success : DetectionLogicError.EvaluationFailed;
        }
    }
}
