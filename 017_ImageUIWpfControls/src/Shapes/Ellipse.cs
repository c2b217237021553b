/*
 * Ellipse shape for the image control, which passes a WPF ellipse to RectangleBasedShape without a
 * side marker.
 */
using System.Windows;
using TubeContracts.Enums;

namespace ImageUI.WpfControls.Shapes {
    public class Ellipse : RectangleBasedShape {
        public Ellipse(ImageControl imageControl, ShapeActions handler, int id = 0) : base(new System.Windows.Shapes.Ellipse(), imageControl, handler, id, false) {
            // do nothing, all stuff in RectangleBasedShape
        }
    }
}
