/*
 * Read-only registration zoom tool values: zone-to-border distance, window size and the
 * registration zone rectangle in image pixels.
 */
using System.ComponentModel;
using System.Windows;

namespace TubeContracts.Configuration
{
  public interface IRegistrationZoomToolSettings : INotifyPropertyChanged
  {
    int ZoneToBorderDistanceInImagePixel { get; }
    int WindowSize { get; }
    Rect RegistrationZoneInImagePixel { get; }
  }
}
