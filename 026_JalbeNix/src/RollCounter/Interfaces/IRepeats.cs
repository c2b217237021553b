using TubeContracts.Enums;
using TubeContracts.Inspection;
using TubeContracts.Inspection.RollCounter;

namespace RollCounter.Interfaces
{
	internal interface IRepeats : IRollCounterWrite, IRollCounterRead, IRollCounterObjectQueries
	{
		int Count { get; }

		IRepeat LastHandledRepeat { get; }

		IRepeat AddInspectedRepeat(LaneDefectSize[] laneDefects, int imageCount, ref LaneType laneDefectMask, int[,] inspectionResults, ILane[] laneStates, bool[] imageLineDefectDetected);

		/// <summary>
		/// Adds a repeat carrying the last repeat's lane results, updating the lane defect mask and
		/// per-image line flags passed by reference.
		/// </summary>
		IRepeat DuplicateLast(ref LaneType laneDefectMask, bool[] imageLineDefectDetected, ILaneDefectSizeClassification maxLaneDefectSize);

		IRepeat AddNotInspectedRepeat(int imageCount, int laneCount, LaneType laneNotInspectedMask);

		/// <summary>
		/// Restores a repeat that was soft deleted before via <see cref="RemoveRepeat"/>.
		/// </summary>
		IRepeat RestoreRepeat();

		/// <summary>
		/// Soft deletes a repeat.
		/// <see cref="RestoreRepeat"/> allows restoring the deleted part.
		/// </summary>
		IRepeat RemoveRepeat();

		/// <summary>
		/// Removes all stored repeats.
		/// </summary>
		void Clear();
	}
}
