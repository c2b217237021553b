/*
 * Contract for number recognition zone settings: settings types, a replaceable zone list, change
 * notification and a check of configured font names.
 */
using TubeContracts.Configuration;
using TubeContracts.Inspection.Features.OCR;

namespace JalbeNix.ServiceRegistry
{
  using System.Collections.Generic;
  using System.ComponentModel;

  public interface INumberRecognitionZoneSettings : INotifyPropertyChanged
  {
    IEnumerable<SettingsType> Types { get; }
    List<INumberRecognitionZoneData> Zones { get; set; }
    void CheckValidFontNames();
  }
}
