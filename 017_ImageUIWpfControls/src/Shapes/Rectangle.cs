/*
 * An axis-aligned rectangle shape: RectangleBasedShape driving a WPF Rectangle element, with the
 * side marker chosen per instance.
 */
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace ImageUI.WpfControls.Shapes
{
    public class Rectangle : RectangleBasedShape
    {
        public Rectangle(ImageControl imageControl, ShapeActions handler, int id = 0, bool useSideMarker = false) : 
            base(new System.Windows.Shapes.Rectangle(), imageControl, handler, id, useSideMarker)
        {
        }
    }
}
