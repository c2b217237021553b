/*
 * Per-channel light tolerances; red, green and blue are writable, while the gray tolerance is
 * read-only.
 */
using System.ComponentModel;

namespace TubeContracts.Configuration
{
  public interface ILightInspectionSetting : INotifyPropertyChanged
  {
    double LightToleranceBlue { get; set; }
    double LightToleranceGray { get; }
    double LightToleranceGreen { get; set; }
    double LightToleranceRed { get; set; }
  }
}
