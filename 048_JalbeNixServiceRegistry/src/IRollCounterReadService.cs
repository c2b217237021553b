/*
 * Extends the roll counter read and object-query contracts with reset events, image and repeat
 * counts (defective and not inspected too), a repeat index and a per-roll counter lookup.
 */
using System;
using TubeContracts.Inspection;
using TubeContracts.Inspection.RollCounter;

namespace JalbeNix.ServiceRegistry {
  public interface IRollCounterReadService : IRollCounterRead, IRollCounterObjectQueries {
    event Action BeforeReset;
    event Action<int> AfterReset;
    int DefectiveImageCount { get; }
    int DefectiveRepeatCount { get; }
    int ImageCount { get; }
    int NotInspectedImageCount { get; }
    int NotInspectedRepeats { get; }
    int RepeatCount { get; }
    int RepeatIndex { get; }
    IRollCounterRead GetCounter(bool currentRoll);
  }
}
