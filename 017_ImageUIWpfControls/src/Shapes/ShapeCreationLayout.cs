/*
 * A layout with a transparent fill, a white-smoke stroke 0.8 wide, full opacity and a corner
 * radius of 10; each property is virtual and settable.
 */
using System.Drawing;
using System.Windows.Media;

namespace ImageUI.WpfControls.Shapes
{
    public class ShapeCreationLayout : IShapeLayout
    {
        public virtual System.Windows.Media.Brush Fill { get; set; } = System.Windows.Media.Brushes.Transparent;
        public virtual System.Windows.Media.Brush Stroke { get; set; } = System.Windows.Media.Brushes.WhiteSmoke;
        public virtual double StrokeThickness { get; set; } = 0.8;
        public virtual double Opacity { get; set; } = 1d;
        public virtual double CornerRadius { get; set; } = 10;
    }
}
