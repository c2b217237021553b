/*
 * Contract for a defect record that ties an inspection result to its registered repeat, repeat ID
 * and line counts. Rewound has no setter here, so SetRewound, which takes a camera signal line, is
 * this interface's way to change it.
 */
using TubeContracts.Enums;
using TubeContracts.Inspection;

namespace JalbeNix.ServiceRegistry
{
  public interface IDefect
  {
      IInspectionResult InspectionResult { get; }
      IRegisteredRepeat RegisteredRepeat { get; }
      int RepeatID { get; }
      long ProcessedLines { get; }
      long SignalLine { get; }
      bool Rewound { get; }
      bool InRingbuffer { get; set; }
      bool Skipped { get; set; }
      InspectionDefectType InspectionDefectType { get; set; }
      bool Remove { get; set; }
      void SetRewound(long cameraSignalLine);
  }

}
