/*
 * Contract for a rewinder link: reports Synced, raises RollLoaded with a repeat config and a flag,
 * and gives sync info as a repeat offset, a sync position and a repeat index.
 */
using System;
using System.ComponentModel;
using TubeContracts.Infrastructure;

namespace JalbeNix.ServiceRegistry
{
  using TubeContracts.Inspection;
  using TubeContracts.Pharma;
  using JalbeNix.ServiceRegistry.ServiceContracts;

  public interface IQLinkRewinder : IService, INotifyPropertyChanged
  {
    event Action<IRepeatConfig, bool> RollLoaded;
    IQLinkRewinderSyncInfo SyncInfo { get; }
    bool Synced { get; }
  }

  public interface IQLinkRewinderSyncInfo
  {
    double RepeatOffset { get; }
    int SyncPosition { get; }
    int TubeScanRepeatIndex { get; }
  }
}
