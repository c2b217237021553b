/*
 * Shared base for feature system settings: a zone count limit and zone colors held as strings.
 */
using System.ComponentModel;

namespace TubeContracts.Configuration
{
  public interface IInspectionFeatureSystemSettings : INotifyPropertyChanged
  {
    int MaximumNumberOfZones { get; set; }

    string ZoneColor { get; set; }

    string ZoneColorSelectedZone { get; set; }
  }
}
