/*
 * Contract for pharma mode. It exposes its state and raises StateChanged. It decides for each
 * repeat index whether inspection may run, and toggles acceptance, returning a nullable bool. It
 * reports rewinding and waiting for resync, and it can reset after a delay.
 */
using System;
using TubeContracts.Inspection;
using TubeContracts.Pharma;
using TubeContracts.Pattern;

namespace JalbeNix.ServiceRegistry
{
  public interface IPharmaService
  {
    event Action<object, TypedEventArgs<PharmaState>> StateChanged;
    event Action<InspectedRepeatInfo, long> OnRewindStart;
    event Action<InspectedRepeatInfo, long> OnRewindStop;
    event Action<int> RollMapReset;
    bool Enabled { get; }
    PharmaState PharmaState { get; }
    uint NotFlashedStripesCount { get; }
    bool CanInspect(int repeatIndex);
    bool Rewinding { get; }
    bool WaitingForReSync { get; }
    bool? ToggleAccept(int repeatIndex);
    void DelayedReset(bool resetAll = true);
  }
}
