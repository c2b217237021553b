/*
 * Defect inspection parameters with change notification: a grid size in X and Y, a search radius,
 * and a count of defects within that radius.
 */
using System.ComponentModel;

namespace TubeContracts.Configuration
{
    public interface IDefectInspectionSetting : INotifyPropertyChanged
    {
        int DefectsInRadius { get; set; }
        int GridX { get; set; }
        int GridY { get; set; }
        int SearchRadius { get; set; }
    }
}
