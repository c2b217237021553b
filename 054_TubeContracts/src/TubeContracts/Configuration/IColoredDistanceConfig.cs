/*
 * Combines distance and function configuration with change notification and adds a WPF display
 * colour.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace TubeContracts.Configuration
{
    public interface IColoredDistanceConfig : IDistanceConfig, IFunctionConfig, INotifyPropertyChanged
    {
        Color Color { get; set; }
    }
}
