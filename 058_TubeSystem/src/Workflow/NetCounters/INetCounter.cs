using TubeSystem.Objects.Orders;
namespace TubeSystem.Workflow.NetCounters
{
    /// <summary>
    /// Contains only the information about the netcounter - can be a single roll one or
    /// multiple rolls (Orders)
    /// </summary>
    public interface INetCounter
    {
        /// <summary>
        /// A ratio of bad material to total. Implementations must guard against a zero total, or an
        /// empty roll gives a division by zero.
        /// </summary>
        double DefectRate { get; }

        string Description { get; }

        /// <summary>
        /// Total number of repeats in defective ards
        /// </summary>
        long InspectionDefectiveRepeatCounter { get; }

        /// <summary>
        /// Number of all labels marked as "do not count" independet of inspection state
        /// </summary>
        long InspectionDisabledLabelCounter { get; }

        /// <summary>
        /// Number of all repeats marked as "do not count" independet of inspection state
        /// </summary>
        long InspectionDisabledRepeatCounter { get; }

        /// <summary>
        /// The total number of good labels in the Inspection
        /// </summary>
        long InspectionGoodLabelCounter { get; }

        /// <summary>
        /// The total number of good repeats in the Inspection - take into account lane
        /// potential disabling
        /// </summary>
        long InspectionGoodRepeatCounter { get; }

        /// <summary>
        /// Total number of repeats
        /// </summary>
        long TotalRepeatCounter { get; }

        /// <summary>
        /// Netto labels are the labels which passed the inspection
        /// </summary>
        long NettoLabelCounter { get; }

        /// <summary>
        /// Netto repeats are the repeats which passed the inspection
        /// </summary>
        long NettoRepeatCounter { get; }

        /// <summary>
        /// Part of the counter identity. Reset sets it back as well.
        /// </summary>
        int RollNumber { get;  }

        /// <summary>
        /// Total Meters of good material
        /// </summary>
        double GoodLength_m { get; }

        /// <summary>
        /// The total number of meters for the workflow, including defects
        /// </summary>
        double TotalLength_m { get; }

        /// <summary>
        /// The lane is an index into the per-lane counters, not a physical position; see
        /// UpdateLaneCounterIndices.
        /// </summary>
        long GetInspectionLabelCounter(int lane);

        long GetNettoLabelCounter(int lane);
        
        /// <summary>
        /// Resets all counters - start from scratch. Year and rollnumber as well!
        /// </summary>
        void Reset();
        
        /// <summary>
        /// The argument order is value first, then lane, which is easy to swap when calling.
        /// </summary>
        void SetInspectionCounter ( long value, int lane );

        void SetNettoCounter(long value, int lane);

        /// <summary>
        /// Can be called for display purposes
        /// </summary>
        /// <param name="value"></param>
        void SetNettoLabelCounter(long value);

        /// <summary>
        /// Can be called for display purposes
        /// </summary>
        /// <param name="value"></param>
        void SetNettoRepeatCounter(long value);

        /// <summary>
        /// Counter indices hold the index of the lane - this
        /// method updates the current index of the lane for the current roll (NettoCounter)to the
        /// actual lane position for the target lane(InspectionCounter)
        /// </summary>
        void UpdateLaneCounterIndices();
    }
}
