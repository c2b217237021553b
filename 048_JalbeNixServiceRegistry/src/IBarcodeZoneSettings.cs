/*
 * Contract for barcode zone settings: the settings types covered and a replaceable list of zone
 * data, with property change notification.
 */
using TubeContracts.Configuration;
using TubeContracts.Inspection.Features.Barcode;

namespace JalbeNix.ServiceRegistry
{
  using System.Collections.Generic;
  using System.ComponentModel;

  public interface IBarcodeZoneSettings : INotifyPropertyChanged
  {
      IEnumerable<SettingsType> Types { get; }
      List<IBarcodeZoneData> Zones { get; set; }
  }
}
