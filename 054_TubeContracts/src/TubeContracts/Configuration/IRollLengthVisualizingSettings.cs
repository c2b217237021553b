/*
 * Read-only flags for showing roll length and images.
 */
using System.ComponentModel;

namespace TubeContracts.Configuration
{
  public interface IRollLengthVisualizingSettings : INotifyPropertyChanged
  {
    bool ShowLength { get; }
    bool ShowImages { get; }
  }
}
