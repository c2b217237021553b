/*
 * Adds an enable flag and change notification to the erosion and dilation radii.
 */
namespace TubeContracts.Configuration.Inspection
{
    using System.ComponentModel;

    public interface IClearLabelInspectionSettings : IErosionDilationSettings, INotifyPropertyChanged
    {
        bool IsEnabled { get; set; }
    }
}
