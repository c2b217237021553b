/*
 * Each count method reads counter.GetRepeatCount() and passes it as the last argument of the
 * matching IRollCounterRead overload, so callers never give a repeat count themselves. IsDefective
 * forwards only the lane defect size and the not-inspected choice to IRepeat.IsDefective.
 */
using TubeContracts.Enums;
using TubeContracts.Inspection.RollCounter;

namespace TubeContracts.Extensions
{
    /// <summary>
    /// Short forms of the roll counter queries: the counts run over all repeats counted so far, and
    /// a repeat is judged by its lane inspection alone.
    /// </summary>
    public static class RollCounterExtensions
    {
        public static bool IsDefective(this IRepeat repeat, LaneDefectSize size, bool defectForNotInspected)
        {
            // The four trailing flags are always passed as false, so no other inspection kind can
            // make the repeat defective through this shortcut.
            return repeat.IsDefective(size, defectForNotInspected, false, false, false, false);
        }

        public static int GetImageCount(this IRollCounterRead counter) => counter.GetImageCount(counter.GetRepeatCount());

        public static int GetImageCountOfLane(this IRollCounterRead counter) => counter.GetImageCountOfLane(counter.GetRepeatCount());

        public static int GetNotInspectedRepeatCount(this IRollCounterRead counter) => counter.GetNotInspectedRepeatCount(counter.GetRepeatCount());

        public static int GetNotInspectedImageCount(this IRollCounterRead counter) => counter.GetNotInspectedImageCount(counter.GetRepeatCount());

        /// <summary>
        /// Example: a counter with 40 repeats counted so far gives the defective repeats among
        /// those 40 that pass the filter.
        /// </summary>
        public static int GetDefectiveRepeatCount(this IRollCounterRead counter, bool inspectionOffAsDefect, LaneDefectSize filter)
        {
            return counter.GetDefectiveRepeatCount(inspectionOffAsDefect, filter, counter.GetRepeatCount());
        }

        public static int GetDefectiveImageCount(this IRollCounterRead counter, bool inspectionOffAsDefect, LaneDefectSize filter)
        {
            return counter.GetDefectiveImageCount(inspectionOffAsDefect, filter, counter.GetRepeatCount());
        }

        public static int GetDefectiveImageCountOfLane(this IRollCounterRead counter, int lane, bool inspectionOffAsDefect, LaneDefectSize filter)
        {
            return counter.GetDefectiveImageCountOfLane(lane, inspectionOffAsDefect, filter, counter.GetRepeatCount());
        }
    }
}
