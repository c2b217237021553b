/*
 * Observable settings for one digital I/O device: a device index, an enabled flag and its pin
 * configurations.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace TubeContracts.Configuration
{
  public interface IDigitalIOSettings : INotifyPropertyChanged
  {
    int DeviceIndex { get; set; }
    bool Enabled { get; set; }
    ObservableCollection<IPinConfig> PinConfigs { get; set; }

    /// <summary>
    /// Read-only set of Functions values.
    /// </summary>
    IEnumerable<Functions> AvailableFunctions { get; }
  }

}
