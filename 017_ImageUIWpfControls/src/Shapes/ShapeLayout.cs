/*
 * A base layout whose subclasses must supply Fill. It defaults to a blue stroke 2 wide, opacity
 * 0.5 and corner radius 10, and converts System.Drawing colours to WPF colours channel by channel.
 */
using System.Windows.Media;

namespace ImageUI.WpfControls.Shapes
{
    public abstract class ShapeLayout : IShapeLayout
    {
        public abstract Brush Fill { get; set; }
        public static System.Windows.Media.Color FromGdiColor(System.Drawing.Color color) => 
            System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        public const double DefaultZoneOpacity = 0.5;
        public virtual Brush Stroke { get; set; } = System.Windows.Media.Brushes.Blue;
        public virtual double StrokeThickness { get; set; } = 2;
        public virtual double Opacity { get; set; } = DefaultZoneOpacity;
        public virtual double CornerRadius { get; set; } = 10;
    }

}
