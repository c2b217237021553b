/*
 * A line shape whose two endpoints, V1 and V2, are the WPF Line's X1/Y1 and X2/Y2. Move(Vector)
 * shifts both endpoints by one offset, clamped so each endpoint stays within the canvas's Width
 * and Height, and returns that offset; Move(Rect) does nothing. Every line counts as valid,
 * whatever its length.
 */
using AuxiliaryFunctions;
using System.Windows;
using System.Windows.Controls;

namespace ImageUI.WpfControls.Shapes
{
    public class SimpleLine : ShapeBase
    {
        public SimpleLine(ImageControl imageControl, ShapeActions handler, int id = 0) : base(new System.Windows.Shapes.Line(), imageControl, handler, id, false) { }

        public override bool IsValidShape => true;

        protected System.Windows.Shapes.Line Line
        {
            get
            {
                return element as System.Windows.Shapes.Line;
            }
        }
        public Vector V1 
        { 
            get { return new Vector(Line.X1, Line.Y1); } 
            set { var div = Line; div.X1 = value.X; div.Y1 = value.Y; }
        }
        public Vector V2 
        {
            get { return new Vector(Line.X2, Line.Y2); }
            set { var div = Line; div.X2 = value.X; div.Y2 = value.Y; }
        }

        public override Vector Move(Vector shapeOffset)
        {
            var line = Line;
            // The endpoints are shifted by the clamped offset, which is also returned.
            var validOffset = GetValidOffset(shapeOffset);
            line.X1 += validOffset.X;
            line.X2 += validOffset.X;
            line.Y1 += validOffset.Y;
            line.Y2 += validOffset.Y;
            return validOffset;
        }

        protected Vector GetValidOffset(Vector desiredOffset)
        {
            var line = Line;
            // Uses the canvas's set Width and Height, not its actual rendered size as the other
            // shapes do.
            Size parentSize = new Size(m_imageControl.Canvas.Width, m_imageControl.Canvas.Height);
            // The offset is clamped for the first endpoint, and that result is then clamped again
            // for the second endpoint.
            Vector offset = GraphicCalculationsWpf.KeepPointInsideBoundaries(new Point(line.X1, line.Y1), parentSize, desiredOffset);
            offset = GraphicCalculationsWpf.KeepPointInsideBoundaries(new Point(line.X2, line.Y2), parentSize, offset);
            return offset;
        }

        /// <summary>
        /// Resizing by rectangle is not supported for lines, so this call has no effect.
        /// </summary>
        public override void Move(Rect newBoundingBox)
        {
        }
    }
}
