using System.Windows.Media;

namespace ImageUI.WpfControls
{
    /// <summary>
    /// Look of a shape: outline, fill, corner radius of a rounded shape and opacity. Stroke and
    /// Opacity are changed on a shape's layout at run time, e.g. on selection.
    /// </summary>
    public interface IShapeLayout
    {
        Brush Stroke { get; set; }
        double StrokeThickness { get; }
        Brush Fill { get; }
        double CornerRadius { get; }
        double Opacity { get; set; }
    }
}
