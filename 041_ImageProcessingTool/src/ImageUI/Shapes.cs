using System;
using System.Drawing;

namespace ImageUI.Shapes
{
    [Flags]
    public enum ShapeChangeAbility
    {
        None = 0,
        Moveable = 1,
        Sizable = 2
    }

    /// <summary>
    /// A shape drawn over the image, in image coordinates.
    /// </summary>
    public abstract class Shape
    {
        private System.Drawing.Rectangle boundingBox;

        public System.Drawing.Rectangle BoundingBox
        {
            get { return boundingBox; }
            set { boundingBox = value; }
        }

        /// <summary>
        /// Called after the user moved or sized the shape.
        /// </summary>
        public Action<Shape> OnShapeChanged { get; set; }

        public ShapeChangeAbility ChangeAbility { get; set; } = ShapeChangeAbility.Moveable | ShapeChangeAbility.Sizable;

        public abstract Shape Clone();

        /// <summary>
        /// Places the shape at the bounding box of <paramref name="origin"/> moved by
        /// <paramref name="offset"/>; <paramref name="raiseChanged"/> calls <see cref="OnShapeChanged"/>.
        /// A shape that is not moveable stays.
        /// </summary>
        public void Move(Point offset, Shape origin, bool raiseChanged)
        {
            if (!ChangeAbility.HasFlag(ShapeChangeAbility.Moveable))
                return;
            var box = origin.BoundingBox;
            box.Offset(offset);
            BoundingBox = box;
            if (raiseChanged)
                OnShapeChanged?.Invoke(this);
        }

        /// <summary>
        /// Draws the shape; <paramref name="toScreen"/> turns image into screen coordinates.
        /// </summary>
        public abstract void Draw(Graphics graphics, Func<System.Drawing.Rectangle, System.Drawing.Rectangle> toScreen, bool active);
    }

    public class Rectangle : Shape
    {
        public Rectangle(System.Drawing.Rectangle boundingBox)
        {
            BoundingBox = boundingBox;
        }

        public override Shape Clone()
        {
            return new Rectangle(BoundingBox) { OnShapeChanged = OnShapeChanged, ChangeAbility = ChangeAbility };
        }

        public override void Draw(Graphics graphics, Func<System.Drawing.Rectangle, System.Drawing.Rectangle> toScreen, bool active)
        {
            using (var pen = new Pen(active ? Color.Red : Color.LimeGreen) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
            {
                graphics.DrawRectangle(pen, toScreen(BoundingBox));
            }
        }
    }
}
