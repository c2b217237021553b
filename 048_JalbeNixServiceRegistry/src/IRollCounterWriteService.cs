using TubeContracts.Enums;
using TubeContracts.Inspection;
using TubeContracts.Inspection.RollCounter;

namespace JalbeNix.ServiceRegistry {
  /// <summary>
  /// Write access extends the read contract, so every writer is also a reader of the same counts.
  /// </summary>
  public interface IRollCounterWriteService : IRollCounterReadService, IRollCounterWrite {
    /// <summary>
    /// AddInspectedRepeat
    /// </summary>
    /// <param name="inspectionResults">Inspection Results</param>
    /// <param name="laneStates">Lane States</param>
    /// <param name="laneDefectMask">Lane Defect Mask</param>
    /// <param name="imageLineDefectDetected">Image Line Defect Detected</param>
    /// <param name="defectSizes">The defect sizes</param>
    /// <returns>Defect Detected</returns>
    bool AddInspectedRepeat(int[,] inspectionResults, ILane[] laneStates, ref LaneType laneDefectMask, bool[] imageLineDefectDetected, LaneDefectSize[] defectSizes);

    /// <summary>
    /// Duplicate the last repeat in the roll counter
    /// </summary>
    /// <returns>defect detected</returns>
    bool DuplicateLastRepeat(ref LaneType laneDefectMask, bool[] imageLineDefectDetected, ILaneDefectSizeClassification laneDefectSizeClassification);

    /// <summary>
    /// Adds a repeat as not inspected.
    /// </summary>
    /// <param name="laneStates">lane states</param>
    /// <returns>Defect detected</returns>
    bool AddNotInspectedRepeat(ILane[] laneStates);

    /// <summary>
    /// Returns a bool like the other repeat-adding calls in this contract.
    /// </summary>
    bool RestoreRepeat();

    /// <summary>
    /// Remove current repeat from the roll counter
    /// </summary>
    IRepeat RemoveRepeat();

    /// <summary>
    /// Swaps the current roll count for a new roll number (made active)
    /// </summary>
    /// <param name="resetRollNumber">Parameter to reset/retain the roll number</param>
    void Swap(bool resetRollNumber = false);
  }
}
