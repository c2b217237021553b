using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using ImageUI.Shapes;

namespace ImageUI
{
    /// <summary>
    /// Shows an image with a transparent overlay, shapes and the selected area in a picture box.
    /// The left mouse button draws a new selected area, or moves a shape it is pressed on (sizes
    /// it at its bottom right corner); a click without moving reports the image point.
    /// </summary>
    public class DrawingContextImageProcessingTool
    {
        private const int GripSize = 6;

        private readonly PictureBox pictureBox;
        private Bitmap image;
        private float? scale;
        private ImageUI.Shapes.Rectangle selection;
        private Shape activeShape;
        private Shape dragStart;
        private Point dragOrigin;
        private bool resizing;
        private bool dragging;

        public DrawingContextImageProcessingTool(PictureBox pictureBox)
        {
            this.pictureBox = pictureBox;
            pictureBox.Paint += OnPaint;
            pictureBox.MouseDown += OnMouseDown;
            pictureBox.MouseMove += OnMouseMove;
            pictureBox.MouseUp += OnMouseUp;
            pictureBox.Resize += (s, e) => Redraw();
        }

        /// <summary>
        /// The user changed the selected area, or it was set with notification.
        /// </summary>
        public event Action SelectedAreaChanged;

        /// <summary>
        /// A click without moving, in image coordinates.
        /// </summary>
        public event Action<Point> ImagePointClicked;

        /// <summary>
        /// The mouse is over this image pixel of this color.
        /// </summary>
        public event Action<Point, Color> PixelPointed;

        /// <summary>
        /// The image shown. A new size gives a new empty overlay and drops the selected area.
        /// </summary>
        public Bitmap Image
        {
            get
            {
                return image;
            }
            set
            {
                if (value != null && (image == null || image.Size != value.Size))
                {
                    Overlay?.Dispose();
                    Overlay = new Bitmap(value.Width, value.Height, PixelFormat.Format32bppArgb);
                    selection = null;
                }
                image = value;
            }
        }

        /// <summary>
        /// A transparent 32 bit layer of the image's size drawn over it.
        /// </summary>
        public Bitmap Overlay { get; private set; }

        public List<Shape> Shapes { get; } = new List<Shape>();

        /// <summary>
        /// The selected area in image coordinates; empty when there is none.
        /// </summary>
        public System.Drawing.Rectangle SelectedArea => selection?.BoundingBox ?? System.Drawing.Rectangle.Empty;

        public Shape CreateNewRectangle(System.Drawing.Rectangle boundingBox)
        {
            var shape = new ImageUI.Shapes.Rectangle(boundingBox);
            Shapes.Add(shape);
            Redraw();
            return shape;
        }

        /// <summary>
        /// The shape last pressed on, else the selected area; null when there is neither.
        /// </summary>
        public Shape GetActiveShape()
        {
            return activeShape != null && (activeShape == selection || Shapes.Contains(activeShape)) ? activeShape : selection;
        }

        public void SetSelectedArea(System.Drawing.Rectangle area, bool notify)
        {
            selection = area.IsEmpty ? null : new ImageUI.Shapes.Rectangle(area);
            activeShape = selection;
            Redraw();
            if (notify)
                SelectedAreaChanged?.Invoke();
        }

        /// <summary>
        /// true halves, false doubles the scale; null fits the image into the picture box.
        /// </summary>
        public void Zoom(bool? zoomOut)
        {
            scale = zoomOut == null ? (float?)null : Scale * (zoomOut.Value ? 0.5f : 2f);
            Redraw();
        }

        public void Redraw()
        {
            pictureBox.Invalidate();
        }

        private float Scale
        {
            get
            {
                if (scale != null || image == null)
                    return scale ?? 1f;
                return Math.Max(0.01f, Math.Min((float)pictureBox.ClientSize.Width / image.Width, (float)pictureBox.ClientSize.Height / image.Height));
            }
        }

        private System.Drawing.Rectangle ToScreen(System.Drawing.Rectangle area)
        {
            return new System.Drawing.Rectangle((int)(area.X * Scale), (int)(area.Y * Scale), (int)(area.Width * Scale), (int)(area.Height * Scale));
        }

        private Point ToImage(Point screen)
        {
            return new Point((int)Math.Floor(screen.X / Scale), (int)Math.Floor(screen.Y / Scale));
        }

        private void OnPaint(object sender, PaintEventArgs e)
        {
            if (image == null)
                return;
            e.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            e.Graphics.PixelOffsetMode = PixelOffsetMode.Half;
            var target = ToScreen(new System.Drawing.Rectangle(Point.Empty, image.Size));
            e.Graphics.DrawImage(image, target);
            e.Graphics.DrawImage(Overlay, target);
            foreach (var shape in Shapes)
                shape.Draw(e.Graphics, ToScreen, shape == activeShape);
            selection?.Draw(e.Graphics, ToScreen, true);
        }

        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (image == null || e.Button != MouseButtons.Left)
                return;
            var point = ToImage(e.Location);
            dragOrigin = point;
            dragging = false;
            activeShape = Shapes.Concat(new Shape[] { selection }).Where(s => s != null).LastOrDefault(s => Grip(s).Contains(e.Location) || s.BoundingBox.Contains(point));
            if (activeShape == null)
            {
                selection = new ImageUI.Shapes.Rectangle(new System.Drawing.Rectangle(point, System.Drawing.Size.Empty));
                activeShape = selection;
                resizing = true;
            }
            else
            {
                resizing = Grip(activeShape).Contains(e.Location) && activeShape.ChangeAbility.HasFlag(ShapeChangeAbility.Sizable);
            }
            dragStart = activeShape.Clone();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (image == null)
                return;
            var point = ToImage(e.Location);
            if (point.X >= 0 && point.Y >= 0 && point.X < image.Width && point.Y < image.Height)
                PixelPointed?.Invoke(point, image.GetPixel(point.X, point.Y));
            if (dragStart == null || point == dragOrigin && !dragging)
                return;
            dragging = true;
            var offset = new Point(point.X - dragOrigin.X, point.Y - dragOrigin.Y);
            if (resizing)
            {
                var box = dragStart.BoundingBox;
                activeShape.BoundingBox = System.Drawing.Rectangle.FromLTRB(Math.Min(box.Left, box.Right + offset.X), Math.Min(box.Top, box.Bottom + offset.Y),
                    Math.Max(box.Left, box.Right + offset.X), Math.Max(box.Top, box.Bottom + offset.Y));
            }
            else
            {
                activeShape.Move(offset, dragStart, false);
            }
            Redraw();
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            if (dragStart == null)
                return;
            dragStart = null;
            if (!dragging)
            {
                if (selection != null && selection.BoundingBox.IsEmpty)
                    selection = null;
                Redraw();
                ImagePointClicked?.Invoke(dragOrigin);
                return;
            }
            if (activeShape == selection)
                SelectedAreaChanged?.Invoke();
            else
                activeShape.OnShapeChanged?.Invoke(activeShape);
            Redraw();
        }

        private System.Drawing.Rectangle Grip(Shape shape)
        {
            var box = ToScreen(shape.BoundingBox);
            return new System.Drawing.Rectangle(box.Right - GripSize, box.Bottom - GripSize, 2 * GripSize, 2 * GripSize);
        }
    }
}
