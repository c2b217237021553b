using System.Collections.Generic;
using TubeContracts.Enums;
using TubeContracts.Inspection;

namespace TubeScan
{
    /// <summary>
    /// The inspections a repeat runs through, in the order they were registered. Each step's
    /// result is kept in the repeat's inspection result under the step's inspection type.
    /// </summary>
    public class InspectionRegistry
    {
        private readonly List<IInspection> m_Inspections = new List<IInspection>();
        private readonly HashSet<InspectionDefectType> m_Initialized = new HashSet<InspectionDefectType>();

        public void Register(IInspection inspection)
        {
            m_Inspections.Add(inspection);
        }

        /// <summary>
        /// Initializes the inspections in order; each one sees which types are already up, so it
        /// can check what it depends on.
        /// </summary>
        public void Initialize()
        {
            m_Initialized.Clear();
            foreach (var inspection in m_Inspections)
            {
                if (inspection.Initialize(m_Initialized))
                {
                    m_Initialized.Add(inspection.InspectionType);
                }
            }
        }

        /// <summary>
        /// Runs the initialized inspections on the repeat and returns its new inspection result.
        /// </summary>
        public IInspectionResult Inspect(IRegisteredRepeat registeredRepeat)
        {
            var result = new Brilato.Core.InspectionResult(registeredRepeat, new WasteState[registeredRepeat.RepeatSettings.Lanes.Length]);
            foreach (var inspection in m_Inspections)
            {
                if (m_Initialized.Contains(inspection.InspectionType))
                {
                    result.InspectionSteps[inspection.InspectionType] = inspection.Inspect(result);
                }
            }
            return result;
        }
    }
}
