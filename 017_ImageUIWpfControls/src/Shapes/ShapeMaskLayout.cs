/*
 * Gives zone layouts a solid fill built from a System.Drawing colour. ZoneTypeLayout converts the
 * colour and keeps it next to a brush made from it, and each subclass only picks the colour: cyan,
 * yellow or purple. Setting FillColor rebuilds the brush, while setting Fill replaces the brush
 * alone and leaves FillColor as it was. Stroke, thickness and opacity keep ShapeLayout's defaults.
 */
using System.Drawing;
using System.Windows.Media;

namespace ImageUI.WpfControls.Shapes
{
    public abstract class ZoneTypeLayout : ShapeLayout
    {
        protected System.Windows.Media.Color fillColor;
        protected System.Windows.Media.Brush fillBrush;

        public ZoneTypeLayout(System.Drawing.Color color)
        {
            fillColor = FromGdiColor(color);
            fillBrush = new System.Windows.Media.SolidColorBrush(fillColor);
        }

        public System.Windows.Media.Color FillColor
        {
            get
            {
                return fillColor;
            }
            set
            {
                fillColor = value;
                // This makes a new brush instead of changing the old one, so a brush already
                // handed to a shape keeps its colour.
                this.fillBrush = new System.Windows.Media.SolidColorBrush(fillColor);
            }
        }

        public override System.Windows.Media.Brush Fill 
        {
            get 
            { 
                return fillBrush; 
            } 
            set
            {
                fillBrush = value;
            }
        }
    }

    public class ShapeMatrixLayout : ZoneTypeLayout
    {
        public ShapeMatrixLayout() : base(System.Drawing.Color.Cyan) {}
    }

    public class ShapeMaskLayout : ZoneTypeLayout
    {
        public ShapeMaskLayout() : base(System.Drawing.Color.Yellow) {}
    }

    /// <summary>
    /// Secondary zones are purple.
    /// </summary>
    public class ShapeSecondaryLayout : ZoneTypeLayout
    {
        public ShapeSecondaryLayout() : base(System.Drawing.Color.Purple) {}
    }
}
