using TubeContracts.Enums;
using TubeContracts.Inspection.Features;
using TubeContracts.Inspection.VariableData;

namespace JalbeNix.InspectionFeatureLogic.ResultEvaluation
{
    /// <summary>
    /// Each repeat must carry the previous repeat's code moved on by one step. The first code
    /// after a (re)start only sets the start. A wrong code becomes the new start, so one misprint
    /// is one defect; an unreadable code keeps the sequence going as if it had been right.
    /// </summary>
    public abstract class SequenceStrategyBase : ResultEvaluationStrategyBase
    {
        private object m_last;

        protected override DetectionLogicError InitializeReference(string referenceString)
        {
            return Parse(referenceString) == null ? DetectionLogicError.NumberConversionFailed : DetectionLogicError.Success;
        }

        protected override void Restart(string data)
        {
            m_last = data == null ? null : Parse(data);
        }

        protected override DetectionLogicError Check(IVariableDataZoneData zoneConfig, IViewableVariableDataInspectionResult result)
        {
            var current = Parse(result.Data);
            if (m_last == null)
            {
                m_last = current;
                return current == null ? DetectionLogicError.NumberConversionFailed : DetectionLogicError.Success;
            }

            var expected = Next(m_last);
            if (current == null)
            {
                m_last = expected;
                return DetectionLogicError.NumberConversionFailed;
            }

            m_last = current;
            return Equals(current, expected) ? DetectionLogicError.Success : DetectionLogicError.EvaluationFailed;
        }

        /// <summary>
        /// The value of a code, or null when it is not one.
        /// </summary>
        protected abstract object Parse(string data);

        /// <summary>
        /// The code expected on the repeat after <paramref name="last"/>.
        /// </summary>
        protected abstract object Next(object last);
    }
}
