using TubeContracts.Enums;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Features;
using TubeContracts.Inspection.VariableData;

namespace JalbeNix.InspectionFeatureLogic.ResultEvaluation
{
    /// <summary>
    /// Flow shared by all evaluation strategies. After Initialize and after every Clear (the repeat
    /// sequence was broken, e.g. the machine stopped) the next NumberOfRepeatsToSkipAfterResume
    /// results are not evaluated; sequence strategies only take their value as the new start.
    /// A failed check is added to the result's defect type as a DetectionLogicError bit.
    /// </summary>
    public abstract class ResultEvaluationStrategyBase : IResultEvaluationStrategy
    {
        private int m_numberOfRepeatsToSkip;
        private int m_repeatsToSkip;

        /// <summary>
        /// True once Initialize accepted the reference; Clear keeps it.
        /// </summary>
        public bool IsInitialized { get; private set; }

        public void Initialize(string referenceString, int numberOfRepeatsToSkipAfterResume, out DetectionLogicError error)
        {
            m_numberOfRepeatsToSkip = numberOfRepeatsToSkipAfterResume;
            error = InitializeReference(referenceString);
            IsInitialized = error == DetectionLogicError.Success;
            Clear();
        }

        /// <summary>
        /// Returns true when the result is a defect by this strategy's rule (a logic error or,
        /// for the database check, a database result other than Success).
        /// </summary>
        public bool Evaluate(IVariableDataZoneData zoneConfig, IViewableVariableDataInspectionResult result)
        {
            if (m_repeatsToSkip > 0)
            {
                m_repeatsToSkip--;
                Restart(result.Data);
                return false;
            }

            var error = Check(zoneConfig, result);
            result.DefectType |= (uint)error;
            return error != DetectionLogicError.Success || result.DatabaseResult != VDPAddResult.Success;
        }

        public void Clear()
        {
            m_repeatsToSkip = m_numberOfRepeatsToSkip;
            Restart(null);
        }

        /// <summary>
        /// Checks the reference reading; anything but Success leaves the strategy uninitialized.
        /// </summary>
        protected virtual DetectionLogicError InitializeReference(string referenceString)
        {
            return DetectionLogicError.Success;
        }

        /// <summary>
        /// Starts the sequence anew from <paramref name="data"/>; null forgets the last value.
        /// </summary>
        protected virtual void Restart(string data)
        {
        }

        protected abstract DetectionLogicError Check(IVariableDataZoneData zoneConfig, IViewableVariableDataInspectionResult result);
    }
}
