/*
 * Stores the bounds of the defect image window as a WPF Rect.
 */
using System.Windows;

namespace TubeContracts.Configuration
{
    public interface IDefectImageViewControllerConfig
    {
        Rect DefectImageWindowBounds { get; set; }
    }
}
