/*
 * Observable light settings holding separate red, green and blue integer values for incident light
 * and for TransLight.
 */
using System.ComponentModel;

namespace TubeContracts.Configuration
{
  public interface ILightSettings : INotifyPropertyChanged
  {
    int IncidentLightSettingB { get; set; }
    int IncidentLightSettingG { get; set; }
    int IncidentLightSettingR { get; set; }
    int TransLightSettingB { get; set; }
    int TransLightSettingG { get; set; }
    int TransLightSettingR { get; set; }
  }
}
