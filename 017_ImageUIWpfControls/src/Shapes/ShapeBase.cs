/*
 * A base for shapes whose element is a WPF Shape. ApplyLayout copies stroke, stroke thickness,
 * fill and opacity from the layout and passes the layout on to the side marker. Non-Shape
 * elements, such as a Border, fall back to the base behaviour. On each layout pass the stroke
 * thickness is divided by the canvas scale factor, so it shrinks in canvas units as the factor
 * grows.
 */
using System;
using System.Windows;
using System.Windows.Media.Effects;

namespace ImageUI.WpfControls.Shapes
{
    public abstract class ShapeBase : FrameworkElementBase
    {
        public ShapeBase(System.Windows.FrameworkElement shape, ImageControl imageControl, ShapeActions handler, int id, bool useSideMarker)
            : base(shape, imageControl, handler, id, useSideMarker) {}

        public System.Windows.Shapes.Shape Shape 
        {
            get { return element as System.Windows.Shapes.Shape; }
        }
        protected override void ApplyLayout(IShapeLayout newLayout)
        {
            if(Shape == null)
            {
                base.ApplyLayout(newLayout);
                return;
            }
            layout = newLayout;
            Shape.Stroke = layout.Stroke;
            Shape.StrokeThickness = layout.StrokeThickness;
            Shape.Fill = layout.Fill;

            Shape.Opacity = layout.Opacity;
            ApplySideMarkerLayout(newLayout);
        }
        protected override void Shape_LayoutUpdated(object sender, EventArgs e)
        {
            SuppressScaling();
        }

        protected void SuppressScaling()
        {
            if (Shape == null)
                return;
            var scaleFactor = m_imageControl.GridToCanvasScaling.X;
            // Example: a layout thickness of 2 plus a thickener of 1 at factor 3 gives a stroke of
            // 1.
            Shape.StrokeThickness = (layout.StrokeThickness + StrokeThickener) / scaleFactor;
        }
    }
}
