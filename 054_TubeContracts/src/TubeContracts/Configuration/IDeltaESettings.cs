using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using TubeContracts.Inspection.Features.DeltaE;

namespace TubeContracts.Configuration
{
  /// <summary>
  /// System-wide DeltaE settings. They inherit the zone count and zone colours from
  /// IInspectionFeatureSystemSettings and add limits for the threshold slider.
  /// </summary>
  public interface IDeltaESystemSettings : IInspectionFeatureSystemSettings, INotifyPropertyChanged
  {
    /// <summary>
    /// Border distance in millimetres. The unit is carried in the name.
    /// </summary>
    double BorderDistance_mm { get; set; }

    /// <summary>
    /// DeltaEDefectThresholdMinimum and DeltaEDefectThresholdMaximum set the slider range for this
    /// value.
    /// </summary>
    double DeltaEDefectThreshold { get; set; }

    /// <summary>
    /// Max. Deltae Value defines the upper range of user definable threshold
    /// in this case max. is 15.00. Can be used to define the user range of the
    /// deltae defect threshold slider.
    /// </summary>
    double DeltaEDefectThresholdMaximum { get; set; }

    /// <summary>
    /// Min. Deltae Value defines the lower range of user definable threshold
    /// in this case min. is 0.1. Can be used to define the user range of the
    /// deltae defect threshold slider.
    /// </summary>
    double DeltaEDefectThresholdMinimum { get; set; }

    /// <summary>
    /// WPF colour, unlike the string colours held by IInspectionFeatureSystemSettings.
    /// </summary>
    Color DeltaEZoneColor { get; set; }

    Color DeltaEZoneColorSelected { get; set; }

    /// <summary>
    /// pixel processing area size, calibrated and in mm
    /// </summary>
    double ProcessingAreaSize_mm { get; set; }

    /// <summary>
    /// Get ProcessingAreaSize_mm in Pixel
    /// </summary>
    int ProcessingAreaSize_pixel { get; }

    /// <summary>
    /// Read-only refresh period in milliseconds.
    /// </summary>
    int ResultsWindowUpdateTimerInterval_ms { get; }
    Point ResultWindowLocation { get; set; }
  }

  /// <summary>
  /// Holds the zone list for a job. The list can be replaced as a whole through the setter.
  /// </summary>
  public interface IDeltaEZoneSettings
  {
    List<IDeltaEZoneData> Zones { get; set; }
  }
}
