/*
 * A rectangle-based shape drawn by a WPF Border, which is not a Shape, so ShapeBase's stroke
 * handling defers to its base.
 */
namespace ImageUI.WpfControls.Shapes
{
    public class RoundedRectangle : RectangleBasedShape
    {
        public RoundedRectangle(ImageControl imageControl, ShapeActions handler, int id = 0) :
            base(new System.Windows.Controls.Border(), imageControl, handler, id, false)
        {
        }
    }
}
