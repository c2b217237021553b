/*
 * Observable environment settings: a shutdown command string, a SaveTicks value and a restart
 * permission.
 */
using System.ComponentModel;

namespace TubeContracts.Configuration
{
  public interface IEnvironmentSettings : INotifyPropertyChanged
  {
    string ShutDownCommandString { get; set; }

    long SaveTicks { get; set; }

    bool AllowRestartAfterScanModeChange { get; set; }
  }
}
