using System;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Signals;

namespace JalbeNix.ServiceRegistry
{
  /// <summary>
  /// Interface for the class, which fires the signals after an Repeat is marked for production.
  /// It just knows in each state as in the projects and buffered inspection result, which signals
  /// are defined and which are due within missed, current and future repeats.
  /// </summary>
  public interface IQLinkSignalService
  {
      /// <summary>
      /// Timing of signals for repeats marked for production.
      /// </summary>
      event Action ClearSignalsRequested;
      event Action<IQLinkSignal[], int, IRepeatConfig> SignalsCreatedAfterSync;
      void Clear();
      /// <summary>
      /// Finds the first signal after the position.
      /// </summary>
      IQLinkSignal FindNextSignal(double position);
      bool HasSignal(double position);
      void LogSignals();
      /// <summary>
      /// Suppresses the signal for that defect position.
      /// </summary>
      void Skip(double defectPosition);
  }
}
