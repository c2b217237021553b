/*
 * Holds the optional callbacks a shape reports to: selection, the start, moves and stop of a drag,
 * offset moves, right-button release and resizing. Each slot may be null and can be set through
 * the constructor or later through its property; the shown callers use ?.Invoke. The rectangle
 * returned by BeforeResize clips grip resizing until AfterResize, and OnResize fires after each
 * real size change.
 */
using System;
using System.Windows;

namespace ImageUI.WpfControls.Shapes
{
    public class ShapeActions
    {
        public ShapeActions(Action<IShape> onSelected = null, Func<Point, bool> onStartMove = null, Func<Point, bool> onMove = null,
            Action<Point> onStopMove = null, Action<Vector, FrameworkElementBase> onMoveWithVector = null, Action<bool> onSelectedChanged = null,
            Action onResize = null, Func<Rect?> beforeResize = null, Action afterResize = null, Action<Point> onRightUp = null)
        {
            OnSelected = onSelected;
            OnStartMove = onStartMove;
            OnMove = onMove;
            OnStopMove = onStopMove;
            // The onMoveWithVector argument is stored as OnMoveWithOffset.
            OnMoveWithOffset = onMoveWithVector;
            OnSelectedChanged = onSelectedChanged;
            OnResize = onResize;
            BeforeResize = beforeResize;
            AfterResize = afterResize;
            OnRightUp = onRightUp;
        }

        public Action<IShape> OnSelected { get; set; }
        public Func<Point, bool> OnStartMove { get; set; }
        public Func<Point, bool> OnMove { get; set; }
        public Action<Point> OnStopMove { get; set; }
        public Action<Point> OnRightUp { get; set; }
        public Action<Vector, FrameworkElementBase> OnMoveWithOffset { get; set; }
        public Action<bool> OnSelectedChanged { get; set; }
        public Action OnResize { get; set; }
        public Func<Rect?> BeforeResize { get; set; }
        public Action AfterResize { get; set; }
    }
}
