/*
 * An overlay canvas that draws a rubber-band selection rectangle for its nqWPFCustomTickBar
 * parent. Input reaches it through the public MouseDown, MouseMove, MouseUp and OnKeyDown methods,
 * and points come from the parent's GetSelectionPoint. A press records the origin, a move beyond
 * DragThreshold starts the drag, and later moves resize the SelectionRectangle. The release raises
 * RegionDefined with the rectangle and the parent's size, or MaybeRegionChangeConfirmed when no
 * drag took place. Holding LeftShift marks the selection as an inverse zoom.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


using TubeWpfControls;

namespace JalbeNix.RollMap
{
    internal class nqWPFSelectionCanvas : Canvas
    {
        /// <summary>
        /// Measured in the parent's selection coordinates. A press at (10,10) and a move to (13,14)
        /// is exactly 5 away and does not start a drag, while (14,14), about 5.66 away, does.
        /// </summary>
        private readonly static double DragThreshold = 5;
        /// <summary>
        /// Stays collapsed until a press with dragging enabled. Its left, top, width and height are
        /// what MouseUp reports.
        /// </summary>
        internal SelectionRectangle dragSelectionBorder = new SelectionRectangle() { Visibility = Visibility.Collapsed, };
        private readonly StreamGeometry streamGeometry = new StreamGeometry();
        private nqWPFCustomTickBar mParent;
        private IWpfRollMapControlState mControlState;

        private bool isDraggingEnabled = false;
        private bool isLeftMouseButtonDownOnWindow = false;
        private bool isDraggingSelectionRect = false;
        private Point origMouseDownPoint;
        /// <summary>
        /// Set for the whole of MouseUp, and cleared in a finally block, so MouseMove returns at
        /// once and cannot start or resize a drag while the events are raised.
        /// </summary>
        private bool InProcessMouseUp = false;
        /// <summary>
        /// Last normalized drag extent, kept separately from the border's own size.
        /// </summary>
        private double x, y, width, height;

        /// <summary>
        /// Empty delegates let both events be raised without null checks.
        /// </summary>
        public event DefinitionEventHandler RegionDefined = delegate { };
        public event DefinitionEventHandler MaybeRegionChangeConfirmed = delegate { };
        public nqWPFSelectionCanvas(nqWPFCustomTickBar parent, IWpfRollMapControlState controlState, SelectionSymbol selectionSymbol)
        {
            Children.Add(dragSelectionBorder);

            mParent = parent;
            mControlState = controlState;

            dragSelectionBorder.Symbol = selectionSymbol;
        }

        /// <summary>
        /// Only the first LeftShift press switches the symbol and redraws at once. Releasing Shift
        /// changes nothing until the next move, where UpdateDragSelectionRect picks the symbol
        /// again.
        /// </summary>
        protected internal void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.IsDown && (e.Key == Key.LeftShift) && e.IsRepeat == false)
            {
                dragSelectionBorder.SymbolMode = SelectionSymbolMode.Single;
                dragSelectionBorder.InvalidateVisual();
            }
        }

        public bool FillWidth
        {
            get; set;
        }
        public bool FillHeight
        {
            get; set;
        }
        public bool IsDraggingEnabled
        {
            get { return isDraggingEnabled; }
            set { isDraggingEnabled = value; }
        }

        public bool IsDraggingSelectionRect
        {
            // A drag counts only while dragging is enabled, so turning IsDraggingEnabled off
            // mid-drag sends MouseUp down the non-drag branch.
            get { return (isDraggingSelectionRect && isDraggingEnabled); }
        }

        public void MouseDown(MouseButtonEventArgs e)
        {
            // The pending-press flag and origin are set even with dragging disabled, so
            // ReleaseMouse still resets later. Only the visibility and the capture depend on
            // IsDraggingEnabled.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                isLeftMouseButtonDownOnWindow = true;
                origMouseDownPoint = mParent.GetSelectionPoint(e);
                if (isDraggingEnabled)
                {
                    Visibility = Visibility.Visible;
                    dragSelectionBorder.Visibility = Visibility.Visible;
                    CaptureMouse();
                }
            }
        }
        public void MouseUp(MouseButtonEventArgs e)
        {
            try
            {
                InProcessMouseUp = true;
                Point mouseUpPt = mParent.GetSelectionPoint(e);
                // Checks the left button's current state, not which button changed, so this runs
                // whenever the left button is up.
                if (e.LeftButton == MouseButtonState.Released)
                {
                    if (IsDraggingSelectionRect)
                    {
                        ApplyDragSelectionRect();
                        Visibility = Visibility.Collapsed;
                        dragSelectionBorder.Visibility = Visibility.Hidden;
                        var left = Canvas.GetLeft(dragSelectionBorder);
                        var top = Canvas.GetTop(dragSelectionBorder);
                        var width = dragSelectionBorder.Width;
                        var height = dragSelectionBorder.Height;
                        // Reports the border as drawn, after any fill mode, together with the
                        // parent's actual size. LeftShift is read at release, so Shift's state at
                        // that moment decides InverseZoom.
                        RegionDefined(new DefinitionEventArgs(left, top, width, height,
                            mParent.ActualWidth, mParent.ActualHeight, Keyboard.IsKeyDown(Key.LeftShift)));
                    }
                    else
                    {
                        // No drag took place, so the border still holds its earlier position, with
                        // zero width and height if any earlier press has been released.
                        var left = Canvas.GetLeft(dragSelectionBorder);
                        var top = Canvas.GetTop(dragSelectionBorder);
                        var width = dragSelectionBorder.Width;
                        var height = dragSelectionBorder.Height;
                        MaybeRegionChangeConfirmed(new DefinitionEventArgs(left, top, width, height,
                            mParent.ActualWidth, mParent.ActualHeight, Keyboard.IsKeyDown(Key.LeftShift)));
                    }
                    // Runs after the event has read the border, because it zeroes the border's
                    // size.
                    ReleaseMouse();

                }
            }
            finally
            {
                InProcessMouseUp = false;
            }
        }
        /// <summary>
        /// Capture and size are reset only while a press is pending, so a second call only clears
        /// the drag flag again.
        /// </summary>
        public void ReleaseMouse()
        {
            isDraggingSelectionRect = false;
            if (isLeftMouseButtonDownOnWindow)
            {
                isLeftMouseButtonDownOnWindow = false;
                this.ReleaseMouseCapture();
                dragSelectionBorder.Width = dragSelectionBorder.Height = 0;
            }
        }

        public void MouseMove(MouseEventArgs e)
        {
            if (InProcessMouseUp)
                return;
            // With dragging disabled, moves are ignored, so the threshold check never turns a
            // press into a drag.
            if (!IsDraggingEnabled)
                return;
            if (isDraggingSelectionRect)
            {
                Point curMouseDownPoint = mParent.GetSelectionPoint(e);
                UpdateDragSelectionRect(origMouseDownPoint, curMouseDownPoint, Keyboard.IsKeyDown(Key.LeftShift));
                e.Handled = true;
            }
            else if (isLeftMouseButtonDownOnWindow)
            {
                Point mouseXY = mParent.GetSelectionPoint(e);
                if (Math.Abs((mouseXY - origMouseDownPoint).Length) > DragThreshold)
                {                    
                    isDraggingSelectionRect = true;
                    InitDragSelectionRect(origMouseDownPoint, mouseXY, Keyboard.IsKeyDown(Key.LeftShift));
                }
            }
        }
        private void InitDragSelectionRect(Point pt1, Point pt2, bool inverseZoom)
        {
            UpdateDragSelectionRect(pt1, pt2, inverseZoom);
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Normalizes the two corners so width and height are never negative. For example, pt1
        /// (100,50) and pt2 (40,80) give x 40, width 60, y 50, height 30.
        /// </summary>
        private void UpdateDragSelectionRect(Point pt1, Point pt2, bool inverseZoom)
        {
            if (pt2.X < pt1.X)
            {
                x = pt2.X;
                width = pt1.X - pt2.X;
            }
            else
            {
                x = pt1.X;
                width = pt2.X - pt1.X;
            }

            if (pt2.Y < pt1.Y)
            {
                y = pt2.Y;
                height = pt1.Y - pt2.Y;
            }
            else
            {
                y = pt1.Y;
                height = pt2.Y - pt1.Y;
            }
            // Plus for a normal selection, Single for inverse zoom. The flag is re-read on every
            // move.
            if (!inverseZoom)
            {
                dragSelectionBorder.SymbolMode = SelectionSymbolMode.Plus;
            }
            else
                dragSelectionBorder.SymbolMode = SelectionSymbolMode.Single;

            // FillWidth is tested first, so with both fill flags set the border spans the full
            // width and follows the drag vertically.
            if (!FillWidth && !FillHeight)
            {
                Canvas.SetLeft(dragSelectionBorder, x);
                Canvas.SetTop(dragSelectionBorder, y);
                dragSelectionBorder.Width = width;
                dragSelectionBorder.Height = height;
            }
            else if (FillWidth)
            {
                // The border runs from 0 across the whole ViewRect width, keeping the dragged top
                // and height.
                Rect rc = mParent.ViewRect;
                Canvas.SetLeft(dragSelectionBorder, 0);
                Canvas.SetTop(dragSelectionBorder, y);
                dragSelectionBorder.Width = rc.Width;
                dragSelectionBorder.Height = height;
            }
            else if (FillHeight)
            {
                // The border runs from 0 to one less than the view height, and the canvas itself
                // is resized to the dragged width and height.
                Rect rc = mParent.ViewRect;
                Canvas.SetLeft(dragSelectionBorder, x);
                Canvas.SetTop(dragSelectionBorder, 0);
                this.Width = width;
                this.Height = height;
                dragSelectionBorder.Width = width;
                dragSelectionBorder.Height = rc.Height - 1;
            }
        }

        protected internal double Top
        {
            get { return Canvas.GetTop(dragSelectionBorder); }
        }
        protected internal double Bottom
        {
            get { return Canvas.GetTop(dragSelectionBorder) + height; }
        }
        protected internal double Left
        {
            get { return Canvas.GetLeft(dragSelectionBorder); }
        }
        /// <summary>
        /// Adds the dragged width, not the border's size. In FillWidth mode with a drag from x 40
        /// to 100, Left is 0 but Right is 60.
        /// </summary>
        protected internal double Right
        {
            get { return Canvas.GetLeft(dragSelectionBorder) + width; }
        }

        private void ApplyDragSelectionRect()
        {
            // Collapses the canvas before MouseUp reads the border, which keeps its values.
            Visibility = Visibility.Collapsed;
            var left = Canvas.GetLeft(dragSelectionBorder);
            var top = Canvas.GetTop(dragSelectionBorder);
            var width = dragSelectionBorder.Width;
            var height = dragSelectionBorder.Height;
            Rect rect = new Rect(left, top, width, height);
            // Grows the rectangle by a tenth of its size on each side. For example, 200×100 at
            // (10,10) becomes 240×120 at (−10,0).
            rect.Inflate(width / 10, height / 10);
        }
    }
}
