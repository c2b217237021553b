using System.ComponentModel;
using TubeContracts.Inspection.Features;

namespace TubeContracts.Configuration
{
  /// <summary>
  /// This interface does not inherit INotifyPropertyChanged. It declares the PropertyChanged event
  /// itself.
  /// </summary>
  public interface IFlashOffDetectionSettings
  {
    int BlackThreshold { get; set; }

    bool MeasureThreshold { get; set; }
    /// <summary>
    /// Minimum registration precision, as a double.
    /// </summary>
    double MinRegistrationPrecision { get; set; }

    /// <summary>
    /// required for binding to ListBoxItems in System Settings
    /// </summary>
    event PropertyChangedEventHandler PropertyChanged;

  }
}
