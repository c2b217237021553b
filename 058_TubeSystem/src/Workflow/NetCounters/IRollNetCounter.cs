using TubeContracts.QLink;

namespace TubeSystem.Workflow.NetCounters
{
    /// <summary>
    /// Provided to deliver all roll specific counters
    /// based on only a single roll. The internal implementation 
    /// is to be used to aggregate multiple rolls for orders.
    /// </summary>
    public interface IRollNetCounter : INetCounter
    {
        /// <summary>
        /// accessor to setup the global setting of the inspection mode
        /// </summary>
        bool InspectionOffAsDefect { get; set; }

        /// <summary>
        /// The single roll these counters belong to.
        /// </summary>
        IRollTicket Roll { get; }

        /// <summary>
        /// Number of all labels independent if they are good or defective
        /// </summary>
        long TotalLabels { get; }

        /// <summary>
        /// Updates the specific inspection counters for a specified roll based on the inspection settings.
        /// If a value is given, this specific setting is taken into account
        /// </summary>
        /// <param name="inspectionOffAsDefect"></param>
        void UpdateInspectionCounters ( bool? inspectionOffAsDefect );

        /// <summary>
        /// Recomputes the netto totals from the inspection counters, so call it after
        /// UpdateInspectionCounters or the values will be out of date.
        /// </summary>
        void UpdateNettoCounters();

        /// <summary>
        /// Updates teh webcounters of the underlying roll
        /// </summary>
        /// <param name="newCounter"></param>
        void UpdateWorkflowCounters ( WebNetCountersSupport newCounter );
    }
}
