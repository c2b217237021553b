/*
 * Evaluates variable-data results against a reference. Initialize takes the reference string and a
 * skip count and reports errors through an out value; then Evaluate checks each zone result, and
 * Clear resets it.
 */
using TubeContracts.Enums;
using TubeContracts.Inspection.Features;
using TubeContracts.Inspection.VariableData;

namespace TubeContracts.Inspection
{
    public interface IResultEvaluationStrategy
    {
        bool IsInitialized { get; }
        void Initialize(string referenceString, int numberOfRepeatsToSkipAfterResume, out DetectionLogicError error);
        bool Evaluate(IVariableDataZoneData zoneConfig, IViewableVariableDataInspectionResult result);
        void Clear();
    }
}
