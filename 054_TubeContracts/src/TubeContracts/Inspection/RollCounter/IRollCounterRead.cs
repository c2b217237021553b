/*
 * Forms the read side of the roll counter, adding a roll number to the interval and defect
 * lookups. It also gives label, image and repeat counts split into good, defective and
 * not-inspected, either overall or for one lane. Most counting methods take a repeatCount, and
 * most good or defective counts also take a not-inspected flag and a LaneDefectSize filter.
 */
using TubeContracts.Enums;

namespace TubeContracts.Inspection.RollCounter
{
    public interface IRollCounterRead : IRollCounterObjectQueries
    {
        int RollNumber { get; set; }
        int GetLabelCount(int repeatCount);
        int GetLabelCountOfLane(int lane, int repeatCount);

        /// <summary>
        /// The good and defective counts take the same three arguments, so passing matching values
        /// keeps their results comparable.
        /// </summary>
        int GetDefectiveRepeatCount(bool inspectionOffAsDefect, LaneDefectSize filter, int repeatCount);

        /// <summary>
        /// Here the bool and the size come in the opposite order from GetDefectiveRepeatCount.
        /// </summary>
        int GetDefectiveLabelCount(bool defectForNotInspected, LaneDefectSize size, int repeatCount);

        int GetGoodRepeatCount(bool inspectionOffAsDefect, LaneDefectSize filter, int repeatCount);

        int GetGoodImageCount(bool inspectionOffAsDefect, LaneDefectSize filter, int repeatCount);

        int GetGoodImageCountOfLane(int lane, bool inspectionOffAsDefect, LaneDefectSize filter, int repeatCount);

        int GetNotInspectedLabelCount(int repeatCount);

        int GetNotInspectedRepeatCount(int repeatCount);

        int GetNotInspectedImageCount(int repeatCount);

        int GetNotInspectedImageCountOfLane(int lane, int repeatCount);

        bool LastRepeatInspected { get; }

        int GetRollNumber(bool currentRoll);

        int GetRepeatCount();

        int GetImageCountOfLane(int repeatCount);
        int GetImageCount(int repeatCount);
        int MeasurementDefectCount { get; }

        int GetDefectiveImageCount(bool inspectionOffAsDefect, LaneDefectSize filter, int repeatCount);


        int GetDefectiveImageCountOfSize(LaneDefectSize size, int repeatCount);
        int GetDefectiveImageCountOfLane(int lane, bool inspectionOffAsDefect, LaneDefectSize filter, int repeatCount);
        int GetDefectiveImageCountOfLaneOfSize(int lane, LaneDefectSize small, int repeatCount);
    }
}
