/*
 * Keeps a shape's element in an axis-aligned box, with Canvas.Left/Top giving its corner and
 * Width/Height its size. Eight grips, one per GripId value, sit on the corners and edge midpoints.
 * Moving by a vector clamps the offset so the box stays on the canvas, or only its center when
 * LimitCenter is set, unless UnlimitedSize is set. Dragging a grip rebuilds the box from that
 * grip's edges and clamps it to the canvas. Between the Before and After grip events, the box is
 * also clipped to the rectangle returned by Handler.BeforeResize. Every change re-places all
 * grips.
 */
using AuxiliaryFunctions;
using AuxiliaryFunctions.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;

namespace ImageUI.WpfControls.Shapes
{
    public abstract class RectangleBasedShape : ShapeBase
    {
        /// <summary>
        /// Shared by all instances: a box narrower or lower than this many units is not valid, so
        /// width 4 fails at the default of 5.
        /// </summary>
        public static int MinimumSizeInPixel { get; set; } = 5;
        // during resizing the minimum and maximum dimensions of the bounding box are known
        // I set values to this variable when resizing started and nullify it when resizing is finished
        private Rect? m_MaxBoundingBox = null;
        protected List<FrameworkElementBase> elements = new List<FrameworkElementBase>();
        public RectangleBasedShape(System.Windows.FrameworkElement shape, ImageControl imageControl, ShapeActions handler, int id, bool useSideMarker = false) :
            base(shape, imageControl, handler, id, useSideMarker)
        {
                // PlaceGrips indexes grips by each named GripId, so one grip is created here for
                // every enum value.
                foreach (GripId e in Enum.GetValues(typeof(GripId)))
                    AddNewGrip(e);
            // Grips start hidden.
            SetGripVisibility(false);
        }

        public override bool IsValidShape
        {
            get
            {
                if (!BoundingBox.HasValue)
                    return false;
                var r = BoundingBox.Value;
                var MinimumSize = MinimumSizeInPixel;
                if (r.Width < MinimumSize || r.Height < MinimumSize)
                    return false;
                return true;
            }
        }

        protected override void Shape_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.Shape_MouseLeftButtonDown(sender, e);
        }

        public void SetBoundingBox(Rect rect)
        {
            Canvas.SetLeft(element, rect.Left);
            Canvas.SetTop(element, rect.Top);
            element.Width = rect.Width;
            element.Height = rect.Height;
            element.InvalidateVisual();
            // Without a side marker, only the element is moved and sized.
            if (m_sideMarker == null)
                return;
            ApplySideMarkerOrientation(rect);
        }

        public override void PrepareStartPosition()
        {
            base.PrepareStartPosition();
        }

        public Vector GetValidOffset(Vector shapeOffset)
        {
            var bb = BoundingBox;
            // No bounding box means no movement, so a zero vector is returned.
            if (!bb.HasValue)
                return new Vector();
            // Now bb doesn't refer to the actual bounding rectangle but to the point at which shape rotation happens
            // this is required to prevent shapes size changing during rotation
            var shapeRectangle = LimitCenter ? new Rect(BoundingBox.Value.Center(), new Size()) : BoundingBox.Value;
            var c = m_imageControl.Canvas;
            // The limits come from the canvas's actual rendered size.
            if (!UnlimitedSize)
                return GraphicCalculationsWpf.KeepRectInsideBoundaries(shapeRectangle, new Size(c.ActualWidth, c.ActualHeight), shapeOffset);
            else
                return shapeOffset;
        }

        /// <summary>
        /// bounding rectangle is a required parameter here
        /// </summary>
        /// <param name="newBoundingBox"></param>
        public override void Move(Rect newBoundingBox)
        {
            // Takes the rectangle as given, with no clamping.
            SetBoundingBox(newBoundingBox);
            PlaceGrips();
        }

        public override Vector Move(Vector shapeOffset)
        {
            var validVector = GetValidOffset(shapeOffset);
            // Read after GetValidOffset; if there is no bounding box, .Value throws here.
            var boundingBoxBeforeMoving = BoundingBox.Value;
            SetBoundingBox(new Rect(boundingBoxBeforeMoving.Left + validVector.X, boundingBoxBeforeMoving.Top + validVector.Y, boundingBoxBeforeMoving.Width, boundingBoxBeforeMoving.Height));
            PlaceGrips();
            // Returns the clamped offset, which may be shorter than shapeOffset.
            return validVector;
        }

        protected override void OnBeforeGripCenterChanging(Grip sender, Point center)
        {
            if (!CanResize || !BoundingBox.HasValue)
                return;
            // A null delegate or a null result leaves resizing unclipped.
            m_MaxBoundingBox = Handler.BeforeResize?.Invoke();
        }

        protected override void OnAfterGripCenterChanging(Grip sender, Point center)
        {
            if (!CanResize || !BoundingBox.HasValue)
                return;
            // The limit is cleared only after AfterResize runs, so grip moves outside a drag are
            // not clipped.
            Handler.AfterResize?.Invoke();
            m_MaxBoundingBox = null;
        }


        protected override void OnGripCenterChanged(Grip sender, Point center)
        {
            if (!CanResize)
                return;
            var parent = m_imageControl.Canvas;
            // The grip's Tag holds the GripId it was created with, and that decides which edges
            // follow the pointer.
            var opType = (GripId)sender.Tag;
            var bb = BoundingBox;
            if (!bb.HasValue)
                return;
            Rect boundingBox = bb.Value;
            Rect initialBoundingBox = boundingBox;
            // Edges not chosen below keep their old values.
            double l = boundingBox.Left, r = boundingBox.Right, t = boundingBox.Top, b = boundingBox.Bottom, cx = center.X, cy = center.Y;
            bool moveLeft = false, moveRight = false, moveTop = false, moveBottom = false;
            switch (opType)
            {
                case GripId.NorthWest: 
                    moveLeft = true; moveTop = true; 
                    break;
                case GripId.North:     
                    moveTop = true; 
                    break;
                case GripId.NorthEast: 
                    moveRight = true; moveTop = true; 
                    break;
                case GripId.East:      
                    moveRight = true; 
                    break;
                case GripId.SouthEast: 
                    moveRight = true; moveBottom = true; 
                    break;
                case GripId.South:     
                    moveBottom = true; 
                    break;
                case GripId.SouthWest: 
                    moveLeft = true; moveBottom = true; 
                    break;
                case GripId.West:      
                    moveLeft = true; 
                    break;
            }
            double max1, max2, min;
            // MaxValue and MinValue make the clamping in ExtensionFromCoordinates have no effect.
            if (UnlimitedSize)
            {
                max1 = max2 = double.MaxValue;
                min = double.MinValue;
            }
            else
            {
                max1 = parent.ActualWidth;
                max2 = parent.ActualHeight;
                min = 0;
            }
            // must know in which direction to expand
            if (moveLeft) 
            {
                // Example: a box from l = 10 to r = 50 with the West grip dragged to cx = 70. The
                // values are swapped to 50 and 70, giving X = 50 and Width = 20, so the box flips
                // past its old right edge.
                boundingBox.Width = ExtensionFromCoordinates(ref cx, ref r, min, max1);
                boundingBox.X = cx;
            }
            else if (moveRight)
            {
                // Example: on a canvas 200 wide, an East grip at cx = 250 is clamped to 200,
                // giving Width = 200 - l.
                boundingBox.Width = ExtensionFromCoordinates(ref l, ref cx, min, max1);
                boundingBox.X = l;
            }
            if (moveTop) 
            {
                boundingBox.Height = ExtensionFromCoordinates(ref cy, ref b, min, max2);
                boundingBox.Y = cy;
            }
            else if (moveBottom)
            {
                boundingBox.Height = ExtensionFromCoordinates(ref t, ref cy, min, max2);
                boundingBox.Y = t;
            }
            // Clips the box to the limit rectangle captured when this grip drag began.
            if (m_MaxBoundingBox.HasValue)
                boundingBox.Intersect(m_MaxBoundingBox.Value);
            SetBoundingBox(boundingBox);
            PlaceGrips();
            // OnResize fires only when the box really changed, for example not while a clamped
            // grip sits at the canvas edge.
            if(boundingBox != initialBoundingBox)
                Handler.OnResize?.Invoke();
        }

        /// <summary>
        /// Clamps both coordinates into the range, puts them in ascending order, writes them back
        /// through the ref parameters and returns the non-negative distance between them.
        /// </summary>
        private double ExtensionFromCoordinates(ref double c1, ref double c2, double extensionMin, double extensionMax)
        {
            c1 = Math.Max(extensionMin, Math.Min(extensionMax, c1));
            c2 = Math.Max(extensionMin, Math.Min(extensionMax, c2));
            if (c1 > c2)
            {
                var temp = c1;
                c1 = c2; c2 = temp;
            }
            c1 = Math.Max(extensionMin, c1);
            c2 = Math.Min(extensionMax, c2);
            return c2 - c1;
        }

        public override void PlaceGrips()
        {
            var bb_ = BoundingBox;
            // Without a box, or when resizing is off, the grips are left where they are.
            if (!bb_.HasValue || !CanResize)
                return;
            Rect bb = bb_.Value; 
            // Example: box (10, 20) of size 40 by 60 puts North at (30, 20), East at (50, 50) and
            // SouthEast at (50, 80).
            double xc = bb.Left + bb.Width / 2, yc = bb.Top + bb.Height / 2, right = bb.Left + bb.Width, bottom = bb.Top + bb.Height;
            // SetCenterPosition keeps its default of false here, so no CenterPositionChanged fires
            // while the grips follow the box.
            grips[GripId.NorthWest].SetCenterPosition(bb.Location);
            grips[GripId.North].SetCenterPosition(new Point(xc, bb.Top));
            grips[GripId.NorthEast].SetCenterPosition(new Point(right, bb.Top));
            grips[GripId.East].SetCenterPosition(new Point(right, yc));
            grips[GripId.SouthEast].SetCenterPosition(new Point(right, bottom));
            grips[GripId.South].SetCenterPosition(new Point(xc, bottom));
            grips[GripId.SouthWest].SetCenterPosition(new Point(bb.Left, bottom));
            grips[GripId.West].SetCenterPosition(new Point(bb.Left, yc));
        }
    }
}
