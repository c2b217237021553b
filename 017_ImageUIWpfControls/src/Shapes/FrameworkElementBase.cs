/*
 * Base for interactive shapes drawn on an ImageControl canvas. It wraps one FrameworkElement, adds
 * it to the canvas and turns its mouse events into drag-and-select behaviour. A left press
 * captures the mouse, snapshots the bounding box and asks Handler.OnStartMove whether to select.
 * Moves then go either to Handler.OnMoveWithOffset or, when Handler.OnMove allows it, to the
 * subclass's Move, and release ends the capture. Subclasses supply Move, IsValidShape and grip
 * placement, while this class keeps the shared grip collection, layout, optional side marker line
 * and a coloured ID label on the control's grid.
 */
using AuxiliaryFunctions.Extensions;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TubeContracts.Enums;
using TubeContracts.Pattern;

namespace ImageUI.WpfControls.Shapes {
    public abstract class FrameworkElementBase : Disposable, IShape {
        public const int DefaultLabelHeight = 22;

        /// <summary>
        /// Owner whose Canvas holds the element and grips and whose Grid holds the label.
        /// </summary>
        public readonly ImageControl m_imageControl;
        /// <summary>
        /// Optional line drawn along one edge of the box; it is null unless the constructor got
        /// useSideMarker true, and every side-marker method returns early on null.
        /// </summary>
        protected SimpleLine m_sideMarker;

        /// <summary>
        /// The constructor replaces a null handler with an empty ShapeActions, so the event code
        /// checks only the individual callbacks.
        /// </summary>
        public ShapeActions Handler { get; set; }
        protected IShapeLayout layout;

        /// <summary>
        /// Mouse position inside the element at the left press; MouseMove subtracts it from the
        /// current element-relative position to get the drag offset.
        /// </summary>
        protected Point startPointMove;

        // das markierte, zu ändernde Objekt
        protected FrameworkElement element;

        protected bool selected;

        public abstract bool IsValidShape { get; }

        /// <summary>
        /// Snapshot taken by PrepareStartPosition at the left press; IsValidShift and
        /// AddShiftToBoundingBox measure shifts from it, not from the current position.
        /// </summary>
        protected Rect m_boundingBoxBeforeMove;
        public abstract Vector Move(Vector shapeOffset);
        public abstract void Move(Rect newBoundingBox);

        /// <summary>
        /// Grips are keyed by caller-chosen objects; AddNewGrip refuses duplicate keys, and
        /// selection, SetTop and removal act on all of them.
        /// </summary>
        protected GripCollection<object, Grip> grips = new GripCollection<object, Grip>();

        public bool CanResize { get; set; } = true;

        /// <summary>
        /// The layout is applied before the element joins the canvas, and the label is created
        /// afterwards; an id below 1 creates no label.
        /// </summary>
        public FrameworkElementBase(FrameworkElement shape, ImageControl imageControl, ShapeActions handler, int id, bool useSideMarker) {
            element = shape;
            m_imageControl = imageControl;
            Handler = handler ?? new ShapeActions();
            m_id = id;
            ApplyLayout(LayoutCreation);
            shape.Visibility = Visibility.Visible;

            shape.MouseLeftButtonDown += Shape_MouseLeftButtonDown;
            shape.MouseMove += Shape_MouseMove;
            shape.MouseLeftButtonUp += Shape_MouseLeftButtonUp;
            shape.MouseRightButtonUp += Shape_MouseRightButtonUp;
            shape.LayoutUpdated += Shape_LayoutUpdated;
            imageControl.Canvas.Children.Add(shape);

            // after applying layout...
            CreateLabel(id);
            if (useSideMarker) {
                m_sideMarker = new SimpleLine(imageControl, null);
            }
        }

        /// <summary>
        /// Background colours for ID labels, picked by id modulo the list size in LabelBrushFromID.
        /// </summary>
        private static readonly List<System.Windows.Media.Color> labelColors = new List<Color>()
            { (Color) ColorConverter.ConvertFromString("Tomato"), (Color) ColorConverter.ConvertFromString("GreenYellow"), (Color) ColorConverter.ConvertFromString("Gold"),
                (Color) ColorConverter.ConvertFromString("Turquoise"), (Color) ColorConverter.ConvertFromString("GreenYellow"), (Color) ColorConverter.ConvertFromString("Chocolate"),
                (Color) ColorConverter.ConvertFromString("LightPink"), (Color) ColorConverter.ConvertFromString("LightBlue"), (Color) ColorConverter.ConvertFromString("Orchid")};

        private SideMarkerOrientation m_sideMarkerOrientation;
        public SideMarkerOrientation SideMarkerOrientation {
            get { return m_sideMarkerOrientation; }
            // Repositions the side marker at once; BoundingBox is cast to Rect, so the element
            // needs Canvas.Left and Canvas.Top set before this is assigned.
            set {
                m_sideMarkerOrientation = value;
                ApplySideMarkerOrientation((Rect)BoundingBox);
            }
        }

        public bool UnlimitedSize { get; set; }

        public bool LimitCenter { get; set; }

        public bool Visible {
            get { return element.Visibility == Visibility.Visible; }
            // Hidden rather than Collapsed, so the element keeps its place in layout while
            // invisible.
            set { element.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }

        public IShapeLayout Layout {
            get { return layout; }
            // Goes through ApplyLayout so border brushes, opacity and the side marker stroke
            // update together.
            set { ApplyLayout(value); }
        }

        /// <summary>
        /// Places the marker 5 units inside the chosen edge and 8 units short of both corners; for
        /// rect (0,0,100,50) and Left it runs from (5,8) to (5,42). Bottom and any other
        /// orientation use the default branch.
        /// </summary>
        protected void ApplySideMarkerOrientation(Rect rect) {
            if (m_sideMarker == null) {
                return;
            }

            Vector v1;
            Vector v2;

            switch (SideMarkerOrientation) {
            case SideMarkerOrientation.Left: {
                    v1 = new Vector(rect.Left + 5, rect.Top + 8);
                    v2 = new Vector(rect.Left + 5, rect.Bottom - 8);
                    break;
                }
            case SideMarkerOrientation.Top: {
                    v1 = new Vector(rect.Left + 8, rect.Top + 5);
                    v2 = new Vector(rect.Right - 8, rect.Top + 5);
                    break;
                }
            case SideMarkerOrientation.Right: {
                    v1 = new Vector(rect.Right - 5, rect.Top + 8);
                    v2 = new Vector(rect.Right - 5, rect.Bottom - 8);
                    break;
                }
            default: {
                    v1 = new Vector(rect.Left + 8, rect.Bottom - 5);
                    v2 = new Vector(rect.Right - 8, rect.Bottom - 5);
                    break;
                }
            }
            m_sideMarker.V1 = v1;
            m_sideMarker.V2 = v2;
        }

        /// <summary>
        /// Lower bound for width and height in GetValidRectangle, so a zero-sized element still
        /// reports a 2 by 2 box.
        /// </summary>
        protected virtual int MinimumSize { get { return 2; } }

        /// <param name="layout"> z. B. ShapeLayout.Blue, ShapeLayout.Red, oder ShapeLayout.Green aus IShapeExtensions</param>
        public void ChangeLayout(string layout) {
            // Looks up the shared static Layouts dictionary; an unknown key throws
            // KeyNotFoundException from the indexer.
            ApplyLayout(Layouts[layout]);
        }

        protected static readonly ShapeCreationLayout LayoutCreation = new ShapeCreationLayout();
        /// <summary>
        /// Static, so every shape shares the same named layouts.
        /// </summary>
        public static IDictionary<string, IShapeLayout> Layouts { get; set; } = new Dictionary<string, IShapeLayout>();

        public virtual void PlaceGrips() { }

        /// <summary>
        /// Removing and re-adding the element moves it to the end of Children, drawing it above
        /// siblings of equal ZIndex; grips are raised after it so they stay above it.
        /// </summary>
        public void SetTop() {
            m_imageControl.Canvas.Children.Remove(element);
            m_imageControl.Canvas.Children.Add(element);
            foreach (var grip in grips) {
                grip.Value.SetTop();
            }
        }

        /// <summary>
        /// Deselects first so selection callbacks fire and grips hide. The side marker and grips
        /// are removed only when the element is found on the canvas, and the loop stops at that
        /// match; the label is removed from the grid either way.
        /// </summary>
        public void RemoveMySelf() {
            IsSelected = false;
            foreach (var child in m_imageControl.Canvas.Children) {
                if (child == element) {
                    m_imageControl.Canvas.Children.Remove(element);
                    if (m_sideMarker != null) {
                        m_sideMarker.RemoveMySelf();
                    }

                    foreach(var grip in grips) {
                        grip.Value.RemoveFromCanvas();
                    }
                    break;
                }
            }
            if (m_label != null) {
                m_imageControl.Grid.Children.Remove(m_label);
            }
        }

        protected virtual void Shape_LayoutUpdated(object sender, EventArgs e) {

        }
        protected virtual void OnGripCenterChanged(Grip sender, System.Windows.Point center) { }
        protected virtual void OnBeforeGripCenterChanging(Grip sender, System.Windows.Point center) { }
        protected virtual void OnAfterGripCenterChanging(Grip sender, System.Windows.Point center) { }

        protected void RemoveGrips() {
            foreach (var element in grips) {
                element.Value.RemoveFromCanvas();
            }
        }

        public virtual void RefreshLayout() {
            ApplyLayout(Layout);
        }

        /// <summary>
        /// Only a Border element gets stroke, fill, thickness and corner radius here; other element
        /// types get just opacity unless a subclass overrides this.
        /// </summary>
        protected virtual void ApplyLayout(IShapeLayout newLayout) {
            layout = newLayout;

            Border border = element as Border;
            if (border != null) {
                border.BorderBrush = layout.Stroke;
                border.BorderThickness = new Thickness(layout.StrokeThickness);
                border.Background = layout.Fill;
                border.CornerRadius = new CornerRadius(layout.CornerRadius);
            }

            ApplySideMarkerLayout(newLayout);

            element.Opacity = layout.Opacity;
        }

        /// <summary>
        /// Uses the layout's stroke for the marker and a fixed thickener of 3.
        /// </summary>
        protected virtual void ApplySideMarkerLayout(IShapeLayout newLayout) {
            if (m_sideMarker == null) {
                return;
            }
            m_sideMarker.Shape.Stroke = layout.Stroke;
            m_sideMarker.StrokeThickener = 3;
        }

        /// <summary>
        /// Unhooks all five mouse and layout handlers the constructor attached; a second call does
        /// nothing because disposed is already true.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (!disposed) {
                if (disposing) {
                    m_imageControl.Canvas.Children.Remove(element);
                    RemoveGrips();
                    element.MouseLeftButtonDown -= Shape_MouseLeftButtonDown;
                    element.MouseMove -= Shape_MouseMove;
                    element.MouseLeftButtonUp -= Shape_MouseLeftButtonUp;
                    element.LayoutUpdated -= Shape_LayoutUpdated;
                    element.MouseRightButtonUp -= Shape_MouseRightButtonUp;
                }
            }
            disposed = true; // Note disposing has been done.
        }

        /// <summary>
        /// Reports the stop only for a drag this element started, that is while it holds mouse
        /// capture, and passes the canvas position before releasing capture.
        /// </summary>
        protected virtual void Shape_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if(!element.IsMouseCaptured) {
                return;
            }
            Handler.OnStopMove?.Invoke(e.GetPosition(m_imageControl.Canvas));

            element.ReleaseMouseCapture();
        }

        private void Shape_MouseRightButtonUp(object sender, MouseButtonEventArgs e) {
            Handler.OnRightUp?.Invoke(e.GetPosition(m_imageControl.Canvas));
        }

        /// <summary>
        /// Acts only during a capture from the left press. If OnMoveWithOffset is set it receives
        /// the offset and this shape, and Move is skipped; otherwise Move runs only when OnMove
        /// returned true, so a missing OnMove blocks the move. The label is repositioned in both
        /// cases.
        /// </summary>
        protected virtual void Shape_MouseMove(object sender, MouseEventArgs e) {
            if(!element.IsMouseCaptured) {
                return;
            }

            var mayMove = Handler.OnMove?.Invoke(e.GetPosition(m_imageControl.Canvas));
            // Offset in the element's own coordinates: pressing at (10,10) and now pointing at
            // (25,4) gives (15,-6).
            Vector distanceFromStart = e.GetPosition(element) - startPointMove;
            if (Handler.OnMoveWithOffset != null) {
                Handler.OnMoveWithOffset?.Invoke(distanceFromStart, this);
            }
            else if(mayMove == true) {
                Move(distanceFromStart);
            }

            // Label-Behandlung
            UpdateLabelPosition();

        }

        // Lablel ist recht klein, da diese nur zur Unterscheidung verwendet werden
        protected const int MaxHeightLabel = DefaultLabelHeight;
        protected Label m_label;

        protected int m_id;
        public int ID {
            get { return m_id; }
            set {
                // A label is created only for a positive id when none exists yet; setting 0 later
                // keeps the existing label.
                if (value > 0 && m_label == null) {
                    CreateLabel(value);
                }
                m_id = value;
                SetLabelContent();
            }
        }

        private string m_labelData;
        public string LabelData {
            get {
                return m_labelData;
            }
            set {
                m_labelData = value;
                SetLabelContent();
            }
        }

        /// <summary>
        /// Writes "ID: n" into the label's AccessText, which CreateLabel put there; it does nothing
        /// without a label.
        /// </summary>
        private void SetLabelContent() {
            if (m_label == null) {
                return;
            }

            AccessText accessText = m_label.Content as AccessText;
            var labelTitel = string.Format("ID: {0}", m_id);
            accessText.TextWrapping = TextWrapping.NoWrap;
            m_label.MaxHeight = MaxHeightLabel;
            accessText.Text = labelTitel.ToString();
        }

        /// <summary>
        /// The static overload builds the label, and it is added to the grid only when it was
        /// created, that is for an id of 1 or more.
        /// </summary>
        private void CreateLabel(int id) {
            if (CreateLabel(id, out m_label)) {
                m_imageControl.Grid.Children.Add(m_label);
            }
        }

        /// <summary>
        /// Takes the element's top-left in grid coordinates, subtracts half the grid size and
        /// doubles the result for the margin: a grid 800 wide and an element at x 500 give a left
        /// margin of (500 - 400) * 2 = 200.
        /// </summary>
        public virtual void UpdateLabelPosition() {
            if (m_label == null) {
                return;
            }
            Size grid = m_imageControl.Grid.ActualSize();
            int m_factorMarginFromCenter = 2;
            Point locationOfCenter = element.TransformToAncestor(m_imageControl.Grid).Transform(new Point(0, 0));

            var newLeftPosition = locationOfCenter.X;
            var newTopPosition = locationOfCenter.Y;

            m_label.Margin = new Thickness((newLeftPosition - grid.Width / 2) * m_factorMarginFromCenter,
                                           (newTopPosition - grid.Height / 2) * m_factorMarginFromCenter, 0, 0);

        }

        /// <summary>
        /// The snapshot is skipped when Canvas.Left or Top is unset, which leaves the previous box
        /// in place.
        /// </summary>
        public virtual void PrepareStartPosition() {
            if (BoundingBox == null) {
                return;
            }

            m_boundingBoxBeforeMove = (Rect)BoundingBox;
        }

        /// <summary>
        /// Same size as the snapshot, moved by shift; PrepareStartPosition must have run first.
        /// </summary>
        public Rect AddShiftToBoundingBox(Vector shift) {
            Rect startrect = m_boundingBoxBeforeMove;
            return new Rect(startrect.Left + shift.X, startrect.Top + shift.Y, startrect.Width, startrect.Height);
        }

        public virtual Rect? BoundingBox {
            get {
                return GetValidRectangle(Canvas.GetLeft(element), Canvas.GetTop(element), element.ActualWidth, element.ActualHeight);
            }
        }

        /// <summary>
        /// Returns early when the value is unchanged, so callbacks fire only on real changes.
        /// OnSelectedChanged fires in both directions, OnSelected only on selecting, and grips show
        /// only when the shape is selected and CanResize is true.
        /// </summary>
        public virtual bool IsSelected {
            get { return selected; }
            set {
                if (selected == value) { return; }
                selected = value;
                Handler.OnSelectedChanged?.Invoke(value);
                if (selected) {
                    Handler.OnSelected?.Invoke(this);
                }
                SetGripVisibility(CanResize && selected);
            }
        }

        // prüfen, ob verschoben werden darf
        public bool IsValidShift(System.Windows.Vector shift) {
            // Checks the snapshot box moved by shift against the canvas size: start (10,10,50,50)
            // with shift (-15,0) gives left -5 and fails, while edges lying exactly on the canvas
            // border pass.
            Rect startrect = m_boundingBoxBeforeMove;
            Rect rect = new Rect(startrect.Left + shift.X, startrect.Top + shift.Y, startrect.Width, startrect.Height);
            Canvas c = m_imageControl.Canvas;

            // Linke Kante des Bildes
            if (rect.Left < 0) { return false; }
            // Obere Kante des Bildes
            if (rect.Top < 0) { return false; }
            // Rechte Kante des Bildes
            if (rect.Right > c.ActualWidth) { return false; }
            // Untere Kante des Bildes
            if (rect.Bottom > c.ActualHeight) { return false; }
            return true;
        }

        /// <summary>
        /// Captures the mouse so later move and up events reach this element even off it, then
        /// records the grab point and snapshot before asking OnStartMove; only a true answer
        /// selects and places grips, while null or false leaves the selection unchanged.
        /// </summary>
        protected virtual void Shape_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            element.CaptureMouse();
            startPointMove = e.GetPosition(element);
            PrepareStartPosition();
            bool? mayselect = Handler.OnStartMove?.Invoke(e.GetPosition(m_imageControl.Canvas));
            if(mayselect == true) {
                IsSelected = true;
                PlaceGrips();
            }
        }

        protected void SetGripVisibility(bool visible) {
            foreach (var gripi in grips) {
                gripi.Value.Visible = visible;
            }
        }

        /// <summary>
        /// Canvas.GetLeft and GetTop return NaN when unset, which yields null; otherwise width and
        /// height are raised to MinimumSize.
        /// </summary>
        protected System.Windows.Rect? GetValidRectangle(double left, double top, double width, double height) {
            if (Double.IsNaN(left) || Double.IsNaN(top) || Double.IsNaN(width) || Double.IsNaN(height)) {
                return null;
            }
            else {
                return new Rect(left, top, Math.Max(MinimumSize, width), Math.Max(MinimumSize, height));
            }
        }

        /// <summary>
        /// Each new grip reports centre changes to the three virtual hooks and carries its key in
        /// Tag; an existing key returns false and adds nothing.
        /// </summary>
        protected virtual bool AddNewGrip(object key) {
            if (grips.ContainsKey(key)) {
                return false;
            }
            grips.Add(key, new Grip(m_imageControl, this) {
                CenterPositionChanged = OnGripCenterChanged,
                BeforeCenterPositionChanging = OnBeforeGripCenterChanging,
                AfterCenterPositionChanging = OnAfterGripCenterChanging,
                Tag = key
            });
            return true;
        }

        public int StrokeThickener {
            get; set;
        }


        public static System.Windows.Media.Brush LabelBrushFromID(int id) {
            // Math.Max keeps negative ids at index 0, since % keeps the sign: id 10 gives index 1,
            // id -3 gives index 0.
            return new System.Windows.Media.SolidColorBrush(labelColors[Math.Max(0, id % labelColors.Count)]);
        }

        /// <summary>
        /// Ids below 1 yield no label. Width grows with the digit count: 56 for 1 to 9, 68 for 10
        /// to 99 and 96 from 100.
        /// </summary>
        public static bool CreateLabel(int id, out System.Windows.Controls.Label label) {
            if (id < 1) {
                label = null;
                return false;
            }

            double width = 56;
            if (id > 9)
                width = 68;
            if (id > 99)
                width = 96;

            label = new Label {
                Background = LabelBrushFromID(id),
                Foreground = System.Windows.Media.Brushes.Black,
                BorderBrush = System.Windows.Media.Brushes.Red,
                FontFamily = new FontFamily("Courier New"),
                FontSize = 12,
                FontWeight = FontWeights.Bold,
                Content = new AccessText {
                    TextWrapping = TextWrapping.Wrap,
                    Text = id.ToString()
                },

                MinWidth = width,
                Width = width,
                Height = DefaultLabelHeight
            };
            return true;
        }

    }
}
