/*
 * Adds zone editing on top of an image control. Mouse and touch input goes to base panning in Drag
 * mode, to a magic-wand callback, to pen or eraser strokes reported through callbacks, to a
 * contour line, or to creating and changing shapes kept in the shapes list. A press sets
 * startPoint through StartUserInteraction. Each move clamps the point and calls OnMove. Release
 * calls OnMoveEnd, which finishes the gesture and clears startPoint, and move handlers act only
 * while it is set. The layouts registry and shapeFactory are static, so registrations made by the
 * static constructor, AddLayout or ApplySettings affect every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ImageUI.WpfControls.Shapes;
using TubeContracts.Configuration;
using TubeContracts.Configuration.Inspection;
using TubeContracts.Enums;
using TubeContracts.Enums.Inspection;
using WindowsPoint = System.Windows.Point;
using JalbeNix.ServiceRegistry;
using AuxiliaryFunctions;
using WindowsRect = System.Windows.Rect;

namespace ImageUI.WpfControls
{
  /// <summary>
  /// Image control that lets the user draw, select and move inspection zones, and that reports its
  /// results through the public Action fields rather than changing image data itself.
  /// </summary>
  public class ZoneEditorControl : ImageControl
  {
    #region constants          ************************************

    /// <summary>
    /// Added to every shape's StrokeThickener while MoveAllShapes is on; the setter puts it back to
    /// 0 when the mode is turned off.
    /// </summary>
    protected const int StrokeThicknessChangeMoveAll = 2;
    /// <summary>
    /// Thickness in screen pixels; ScreenInvariantDrawingIndicatorThickness divides it by the
    /// canvas zoom so the outline looks the same at any zoom.
    /// </summary>
    protected const double UnscaledDrawingIndicatorThickness = 6;

    #endregion constants      ************************************

    #region fields, members    ************************************

    /// <summary>
    /// Shared by all instances; CreateNewShape indexes it with DrawingMode, so a shape-based mode
    /// with no entry makes the dictionary indexer throw KeyNotFoundException.
    /// </summary>
    protected static IDictionary<ZoneEditorDrawingMode, CreateShape> shapeFactory = new Dictionary<ZoneEditorDrawingMode, CreateShape>();

    public Action<LineStruct> NewEdgeDrawnAction;
    /// <summary>
    /// Arguments are the segment with brush size, true for Pen and false for Eraser, and the
    /// current zone type.
    /// </summary>
    public Action<DrawingLineInfo, bool, ZoneType> NewPixelBasedStrokeDrawnAction;
    public Action PixelBasedDrawingFinishedAction;
    public Action<ShapeBase> ShapeBasedZoneCreatedAction;
    public Action<ZoneType> ZoneTypeChangedAction;
    public Action<WindowsPoint> AllZonesMovingAction;
    /// <summary>
    /// Raised by OnSetMovingStartPoint each time a gesture or shape move records its anchor.
    /// </summary>
    public Action<WindowsPoint> StartPointSetAction;
    public Action<WindowsPoint, WindowsPoint> DebugStartAndMovePointAction;
    public Action<WindowsPoint> MagicWandImageTouchDownAction;

    /// <summary>
    /// Start, stop and resize callbacks are reached only through the handler built by
    /// EnhancedInspectionShapeActions.
    /// </summary>
    public Action EnhancedInspectionZoneStartMove;
    public Action EnhancedInspectionZoneStopMove;
    public Action EnhancedInspectionZoneResize;

    protected System.Windows.Controls.Image m_overlay;
    /// <summary>
    /// While true, pointer moves report AllZonesMovingAction instead of drawing, and Drag-mode
    /// panning is disabled.
    /// </summary>
    protected bool moveAllShapes;
    /// <summary>
    /// Pen and eraser size marker. It is not assigned in this class, so members that use it check
    /// for null.
    /// </summary>
    protected System.Windows.Shapes.Rectangle drawingIndicator;
    /// <summary>
    /// Added to the canvas once on load; OnMoveEnd reads its end points after hiding it.
    /// </summary>
    protected System.Windows.Shapes.Line contourLine = new System.Windows.Shapes.Line() { StrokeThickness = 2, Stroke = Brushes.Lime };
    /// <summary>
    /// Gesture anchor in canvas coordinates, set on press and cleared in OnMoveEnd; pen and eraser
    /// moves advance it to the last point so that each stroke segment joins the previous one.
    /// </summary>
    protected WindowsPoint? startPoint;
    /// <summary>
    /// Set by ResizeImage and consumed by the next grid_LayoutUpdated, so grips are placed only
    /// after layout has applied the new zoom.
    /// </summary>
    protected bool placeGripsOnUpdate;

    protected List<FrameworkElementBase> shapes = new List<FrameworkElementBase>();
    protected ZoneType currentZoneType = ZoneType.Matrix;

    #endregion fields, members ************************************

    /// <summary>
    /// Runs once for the type, registering the three standard zone layouts under their ZoneType
    /// names and creators for the three basic shape modes.
    /// </summary>
    static ZoneEditorControl()
    {
      FrameworkElementBase.Layouts.Add(ZoneType.Secondary.ToString(), new ShapeSecondaryLayout());
      FrameworkElementBase.Layouts.Add(ZoneType.Mask.ToString(), new ShapeMaskLayout());
      FrameworkElementBase.Layouts.Add(ZoneType.Matrix.ToString(), new ShapeMatrixLayout());

      shapeFactory[ZoneEditorDrawingMode.Rectangle] = (imageControl, handler) => new Rectangle(imageControl, handler);
      shapeFactory[ZoneEditorDrawingMode.Ellipse] = (imageControl, handler) => new Ellipse(imageControl, handler);
      shapeFactory[ZoneEditorDrawingMode.Polygon] = (imageControl, handler) => new Polygon(imageControl, handler);
    }

    /// <summary>
    /// Looked up from the service registry on each access; the `as` cast gives null if the
    /// registered object has another type.
    /// </summary>
    private static ITextInspectionSettings TextInspectionSettings
    {
      get => ServiceExtensions.Settings[SettingsType.TextInspection] as ITextInspectionSettings;
    }

    private static ITextureInspectionSettings TextureInspectionSettings
    {
      get => ServiceExtensions.Settings[SettingsType.TextureInspection] as ITextureInspectionSettings;
    }

    private static bool EnhancedInspectionIsEnabled => TextInspectionSettings.IsEnabled || TextureInspectionSettings.IsEnabled;

    /// <summary>
    /// True only for a Rectangle drawn as a Secondary zone while texture inspection is enabled.
    /// </summary>
    public bool TextureRectangleIsActive => TextureInspectionSettings.IsEnabled && DrawingMode == ZoneEditorDrawingMode.Rectangle && CurrentZoneType == ZoneType.Secondary;

    public System.Windows.Media.ImageSource OverlaySource
    {
      get => m_overlay.Source;
      set { m_overlay.Source = value; }
    }

    /// <summary>
    /// The layout is stored only if its zone type has none yet, but the factory entry for
    /// drawingMode is always replaced, for every instance.
    /// </summary>
    public static void AddLayout(IShapeLayout layout, ZoneType zoneType, ZoneEditorDrawingMode drawingMode, CreateShape shapeCreator)
    {
      if (!FrameworkElementBase.Layouts.ContainsKey(zoneType.ToString()))
      {
        FrameworkElementBase.Layouts.Add(zoneType.ToString(), layout);
      }
      shapeFactory[drawingMode] = shapeCreator;
    }

    /// <summary>
    /// The casts expect all three standard layouts to be ZoneTypeLayout instances; the minimum
    /// rectangle size is set globally on RectangleBasedShape.
    /// </summary>
    public static void ApplySettings(IZoneProcessingSystemSettings settings)
    {
      (FrameworkElementBase.Layouts[ZoneType.Secondary.ToString()] as ZoneTypeLayout).FillColor = ShapeLayout.FromGdiColor(settings.SecondaryZoneColor);
      (FrameworkElementBase.Layouts[ZoneType.Mask.ToString()] as ZoneTypeLayout).FillColor = ShapeLayout.FromGdiColor(settings.MaskColor);
      (FrameworkElementBase.Layouts[ZoneType.Matrix.ToString()] as ZoneTypeLayout).FillColor = ShapeLayout.FromGdiColor(settings.MatrixColor);
      RectangleBasedShape.MinimumSizeInPixel = settings.MinimumRectangleBasedShapeSizeInPixel;
    }

    public List<FrameworkElementBase> Shapes => shapes;

    /// <summary>
    /// Setting it clears selection; OnShapeSelected writes the field directly instead, so selecting
    /// a shape does not unselect it again.
    /// </summary>
    public ZoneType CurrentZoneType
    {
      get { return currentZoneType; }
      set
      {
        currentZoneType = value;
        UnselectAllShapes();
      }
    }

    /// <summary>
    /// The setter unselects everything, hides shapes while the mode is on, thickens or resets their
    /// strokes, then redraws.
    /// </summary>
    public bool MoveAllShapes
    {
      get
      {
        return moveAllShapes;
      }
      set
      {
        this.moveAllShapes = value;
        this.UnselectAllShapes();
        this.SetShapesVisibility(!this.moveAllShapes);
        this.Shapes.ForEach(x =>
        {
          x.StrokeThickener = moveAllShapes ? StrokeThicknessChangeMoveAll : 0;
        });
        this.Redraw();
      }
    }

    /// <summary>
    /// The getter returns the rendered width, which WPF updates only after layout, so the setter
    /// passes the new value on to ShowDrawingIndicatorAtCenter instead of relying on the getter.
    /// </summary>
    public double DrawingIndicatorSize
    {
      get
      {
        if (this.drawingIndicator != null)
        {
          return this.drawingIndicator.ActualWidth;
        }
        return 0;
      }
      set {
        this.drawingIndicator.Width = value;
        this.drawingIndicator.Height = value;
        this.ShowDrawingIndicatorAtCenter(value);
      }
    }

    public FrameworkElementBase SelectedShape => shapes.Where(x => x.IsSelected).FirstOrDefault();

    public ZoneEditorDrawingMode DrawingMode { get; set; }

    /// <summary>
    /// Example: with ScaleX 2 the stroke is 3 canvas units, which still shows as 6 screen pixels.
    /// </summary>
    protected double ScreenInvariantDrawingIndicatorThickness => UnscaledDrawingIndicatorThickness / scaleTransformCanvas.ScaleX;

    protected bool IsPixelBasedDrawingActive
    {
      get
      {
        return (DrawingMode == ZoneEditorDrawingMode.Pen || DrawingMode == ZoneEditorDrawingMode.Eraser);
      }
    }

    protected bool IsShapeBasedDrawingActive
    {
      get
      {
        return (DrawingMode == ZoneEditorDrawingMode.Rectangle || DrawingMode == ZoneEditorDrawingMode.Ellipse || DrawingMode == ZoneEditorDrawingMode.Polygon || DrawingMode == ZoneEditorDrawingMode.SecondaryZoneMatrixMaskGeneralizedHoughTransformBasedDrawing || DrawingMode == ZoneEditorDrawingMode.SecondaryZoneMaskTextureImageBasedDrawing || DrawingMode == ZoneEditorDrawingMode.SecondaryZoneMatrixTextureImageBasedDrawing || DrawingMode == ZoneEditorDrawingMode.BarcodeZone || DrawingMode == ZoneEditorDrawingMode.NumberRecognitionZone);
      }
    }

    /// <summary>
    /// First shape with a ShapeCreationLayout; OnMove and OnMoveEnd use it as the rectangle-based
    /// shape being drawn.
    /// </summary>
    protected FrameworkElementBase CreationShape
    {
      get
      {
        return shapes.Where(x => x.Layout is ShapeCreationLayout).FirstOrDefault();
      }
    }

    protected bool AllowDragging
    {
      get
      {
        return DrawingMode == ZoneEditorDrawingMode.Drag && !moveAllShapes;
      }
    }

    /// <summary>
    /// Builds a new handler on each access; shapes created here get selection, start-move and
    /// moving callbacks only.
    /// </summary>
    protected ShapeActions DefaultShapeActions
    {
      get
      {
        return new ShapeActions(this.OnShapeSelected, this.OnShapeStartMove, this.OnShapeMoving);
      }
    }

    /// <summary>
    /// Same as the default handler, but start-move, stop-move and resize go to the enhanced
    /// inspection callbacks.
    /// </summary>
    protected ShapeActions EnhancedInspectionShapeActions
    {
      get
      {
        return new ShapeActions(this.OnShapeSelected, this.OnEnhancedInspectionZoneStartMove, this.OnShapeMoving, this.OnEnhancedInspectionZoneStopMove, null, null, this.OnEnhancedInspectionZoneResize);
      }
    }

    public void DeleteSelectedShape()
    {
      var shape = this.SelectedShape;
      if (shape != null)
      {
        this.shapes.Remove(shape);
        shape.Dispose();
      }
    }

    public void DeleteAllShapes()
    {
      this.shapes.ForEach(x => x.Dispose());
      this.shapes.Clear();
    }

    /// <summary>
    /// Only rectangles get ApplyTextInspectionSettings, which matches TreatAsEnhancedInspectionZone
    /// accepting only Rectangle shapes.
    /// </summary>
    public void AddRectangle(WindowsRect rect, ZoneType zoneType)
    {
      var shape = (new Rectangle(this, this.DefaultShapeActions));
      shape.ChangeLayout(zoneType.ToString());
      shape.SetBoundingBox(rect);

      this.ApplyTextInspectionSettings(shape);

      this.shapes.Add(shape);

      this.ShapeBasedZoneCreatedAction?.Invoke(shape);
    }

    public void AddEllipse(WindowsRect rect, ZoneType zoneType)
    {
      var shape = (new Ellipse(this, this.DefaultShapeActions));
      shape.ChangeLayout(zoneType.ToString());
      shape.SetBoundingBox(rect);

      this.shapes.Add(shape);

      this.ShapeBasedZoneCreatedAction?.Invoke(shape);
    }

    /// <summary>
    /// Vertices are added in list order and no start or selection callbacks are triggered.
    /// </summary>
    public void AddPolygon(List<System.Windows.Point> pl, ZoneType zoneType)
    {
      var shape = (new Polygon(this, this.DefaultShapeActions));
      shape.ChangeLayout(zoneType.ToString());
      foreach (var p in pl)
      {
        shape.AddPoint(p);
      }
      this.shapes.Add(shape);

      this.ShapeBasedZoneCreatedAction?.Invoke(shape);
    }

    /// <summary>
    /// Passing null to OnShapeSelected deselects every shape and prepares each start position.
    /// </summary>
    public void UnselectAllShapes()
    {
      this.OnShapeSelected(null);
    }

    /// <summary>
    /// Swaps DrawingMode only for the factory lookup and then puts the caller's mode back.
    /// </summary>
    protected ShapeBase CreateNewShape(ZoneEditorDrawingMode drawingMode)
    {
      ZoneEditorDrawingMode standaloneShapeAction = DrawingMode;
      DrawingMode = drawingMode;
      ShapeBase shape = CreateNewShape();
      DrawingMode = standaloneShapeAction;
      return shape;
    }

    /// <summary>
    /// Returns null without adding anything when DrawingMode is not shape-based; otherwise the new
    /// shape is stored in shapes before it is returned.
    /// </summary>
    protected ShapeBase CreateNewShape()
    {
      if (!this.IsShapeBasedDrawingActive)
      {
        return null;
      }
      var shape = shapeFactory[this.DrawingMode](this, this.DefaultShapeActions) as ShapeBase;
      this.shapes.Add(shape);
      return shape;
    }

    /// <summary>
    /// Any other layout, including a creation layout, maps to Matrix.
    /// </summary>
    protected virtual ZoneType ZoneTypeFromShapeLayout(ShapeBase shape)
    {
      if (shape.Layout is ShapeMaskLayout)
      {
        return ZoneType.Mask;
      }
      if (shape.Layout is ShapeSecondaryLayout)
      {
        return ZoneType.Secondary;
      }
      return ZoneType.Matrix;
    }

    /// <summary>
    /// Raises the start notification, then behaves like OnShapeMoving, so no start point is
    /// recorded on this path.
    /// </summary>
    protected bool OnEnhancedInspectionZoneStartMove(WindowsPoint p)
    {
      this.EnhancedInspectionZoneStartMove?.Invoke();
      return this.OnShapeMoving(p);
    }

    protected void OnEnhancedInspectionZoneResize()
    {
      this.EnhancedInspectionZoneResize?.Invoke();
    }

    protected virtual void OnEnhancedInspectionZoneStopMove(WindowsPoint p)
    {
      this.EnhancedInspectionZoneStopMove?.Invoke();
    }

    /// <summary>
    /// Records the anchor; the returned value, false while all shapes move together, goes back to
    /// the shape's handler.
    /// </summary>
    protected virtual bool OnShapeStartMove(WindowsPoint p)
    {
      OnSetMovingStartPoint(p);
      return !this.MoveAllShapes;
    }

    protected virtual bool OnShapeMoving(WindowsPoint p)
    {
      if (MoveAllShapes)
      {
        OnMove(p);
      }
      return !this.MoveAllShapes; 
    }

    #region Move Functinos

    /// <summary>
    /// Every shape gets the same shift after KeepInBoundaries has processed it against the combined
    /// box; returns false when there is no box.
    /// </summary>
    public bool MoveShapes(System.Windows.Vector shift)
    {
      var boundary = this.BoundingBoxOfAllShapes();
      if (!boundary.HasValue)
      {
        return false;
      }
      var boundedShift = this.KeepInBoundaries(shift, boundary.Value);

      foreach (var shape in shapes)
      {
        var newPosition = shape.AddShiftToBoundingBox(boundedShift);
        shape.Move(newPosition);
      }

      return true;
    }

    /// <summary>
    /// Unlike DeleteAllShapes, each shape is asked to remove itself rather than being disposed.
    /// </summary>
    public void RemoveAllShapes()
    {
      this.Shapes?.ForEach(s => s.RemoveMySelf());
      this.Shapes?.Clear();
    }

    /// <summary>
    /// Example: boxes (10,10,20,20) and (50,5,10,10) give min (10,5) and max (60,30), so the result
    /// is (10,5,50,25). With no shapes maxX stays 0 and null is returned.
    /// </summary>
    protected WindowsRect? BoundingBoxOfAllShapes()
    {
      double minX = double.MaxValue;
      double minY = double.MaxValue;
      double maxX = 0;
      double maxY = 0;
      foreach (var shape in shapes)
      {
        var r = shape.BoundingBox.Value;
        minX = Math.Min(minX, r.Left);
        minY = Math.Min(minY, r.Top);
        maxX = Math.Max(maxX, r.Right);
        maxY = Math.Max(maxY, r.Bottom);
      }
      if (maxX == 0 || maxY == 0)
      {
        return null;
      }
      return new WindowsRect(minX, minY, maxX - minX, maxY - minY);
    }

    protected void NotifyAllZonesMoved(WindowsPoint currentPosition)
    {
      this.AllZonesMovingAction?.Invoke(currentPosition);
    }

    #endregion Move Functinos

    protected void SetShapesVisibility(bool visible)
    {
      foreach (var shape in this.shapes)
      {
        shape.Visible = visible;
      }
    }

    /// <summary>
    /// Deselects every shape except the chosen one, brings that one to the top and, when its layout
    /// implies another zone type, updates currentZoneType and raises ZoneTypeChangedAction.
    /// </summary>
    protected virtual void OnShapeSelected(IShape elem)
    {
      ShapeBase shape = elem as ShapeBase;
      foreach (var sh in this.shapes)
      {
        if (sh != shape)
        {
          sh.PrepareStartPosition();
          sh.IsSelected = false;
        }
      }

      if (shape == null)
      {
        return;
      }

      shape.SetTop();

      ZoneType zoneType = ZoneTypeFromShapeLayout(shape);
      if (zoneType != this.CurrentZoneType)
      {
        this.currentZoneType = zoneType;
        this.ZoneTypeChangedAction?.Invoke(zoneType);
      }
    }

    /// <summary>
    /// Selection is cleared and the indicator hidden only when the mode actually changes.
    /// </summary>
    public void SetDrawingMode(ZoneEditorDrawingMode mode)
    {
      var needToUnselected = this.DrawingMode != mode;
      this.DrawingMode = mode;
      if (!needToUnselected)
      {
        return;
      }
      this.UnselectAllShapes();
      this.drawingIndicator.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// The shape argument is ignored; zooming is centred using the currently selected shape, if
    /// any.
    /// </summary>
    public override void ZoomIn(System.Windows.Point? center = null, IShape shape = null)
    {
      base.ZoomIn(center, this.shapes.Where(s => s.IsSelected).FirstOrDefault());
    }

    public override void ZoomOut(WindowsPoint? center = null, IShape shape = null)
    {
      base.ZoomOut(center, this.shapes.Where(s => s.IsSelected).FirstOrDefault());
    }

    public bool TreatAsEnhancedInspectionZone(ShapeBase shape)
    {
      return EnhancedInspectionIsEnabled && shape is Rectangle && shape.Layout is ShapeSecondaryLayout;
    }

    #region image_ events

    /// <summary>
    /// Magic wand only reports the point and marks the event handled. m_suppressMouseMove is true
    /// only while CaptureMouse runs.
    /// </summary>
    protected override void image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (DrawingMode == ZoneEditorDrawingMode.MagicWand)
      {
        this.MagicWandImageTouchDownAction?.Invoke(e.GetPosition(this.canvas));
        e.Handled = true;
        return;
      }
      m_suppressMouseMove = true;
      image.CaptureMouse();
      m_suppressMouseMove = false;

      // Drag mode hands the press to base panning and skips drawing.
      if (this.AllowDragging)
      {
        base.image_MouseLeftButtonDown(sender, e);
        this.UnselectAllShapes();
        return;
      }
      this.StartUserInteraction(e.GetPosition(this.canvas));
      this.image.InvalidateVisual();
    }

    protected override void image_TouchDown(object sender, TouchEventArgs e)
    {
      if (DrawingMode == ZoneEditorDrawingMode.MagicWand)
      {
        this.MagicWandImageTouchDownAction?.Invoke(e.GetTouchPoint(this.canvas).Position);
        e.Handled = true;
        return;
      }
      image.CaptureTouch(e.TouchDevice);

      if (this.AllowDragging)
      {
        base.image_TouchDown(sender, e);
        this.UnselectAllShapes();
        return;
      }
      this.StartUserInteraction(e.GetTouchPoint(this.canvas).Position);
      this.image.InvalidateVisual();
    }

    /// <summary>
    /// The clamped press point becomes startPoint; then one of three paths runs: move all, pixel
    /// stroke, or shape creation and polygon editing.
    /// </summary>
    private void StartUserInteraction(System.Windows.Point canvasPosition)
    {
      this.OnSetMovingStartPoint(ValidPoint(canvasPosition));
      if (this.moveAllShapes)
      {
        this.shapes.ForEach(x => x.PrepareStartPosition());
        return;
      }
      if (this.IsPixelBasedDrawingActive)
      {
        var p = this.startPoint.Value.ToGdiPoint();
        // Reports a zero-length segment at the press point, so a press without movement is still
        // sent as a stroke.
        this.NewPixelBasedStrokeDrawnAction?.Invoke(new DrawingLineInfo(p.X, p.Y, p.X, p.Y, (int)this.DrawingIndicatorSize), DrawingMode == ZoneEditorDrawingMode.Pen, currentZoneType);
        this.PrepareDrawingIndicator(this.startPoint.Value);
        drawingIndicator.Visibility = Visibility.Visible;
        this.UnselectAllShapes();
        return;
      }

      // In Polygon mode a selected polygon gets another vertex; otherwise a new shape comes from
      // the factory for the current mode.
      Polygon poly = null;
      Polygon selectedPolygon = this.SelectedShape as Polygon;
      if (selectedPolygon != null && DrawingMode == ZoneEditorDrawingMode.Polygon)
      {
        poly = selectedPolygon;
      }
      else
      {
        poly = this.CreateNewShape() as Polygon;
      }
      // When the cast yields null, any shape CreateNewShape made stays in shapes; only the
      // selection is cleared.
      if (poly == null)
      {
        this.UnselectAllShapes();
        return;
      }
      poly.AddPoint(this.startPoint.Value);
      poly.ChangeLayout(this.CurrentZoneType.ToString());
      poly.IsSelected = true;
    }

    protected override void image_TouchUp(object sender, TouchEventArgs e)
    {
      touching = false;
      base.image_TouchUp(sender, e);

      if (sender is System.Windows.Controls.Image image)
      {
        if (e.TouchDevice.Captured == image)
        {
          image.ReleaseTouchCapture(e.TouchDevice);
        }
      }

      this.OnMoveEnd();
    }

    /// <summary>
    /// A pinch that changes scale while dragging goes to base zoom handling.
    /// </summary>
    protected override void image_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
    {
      if (e.DeltaManipulation.Scale.X != 1 && AllowDragging)
      {
        base.image_ManipulationDelta(sender, e);
        return;
      }
      if (!startPoint.HasValue)
      {
        return;
      }

      // Pen and eraser advance startPoint on each move, so they add the delta; other modes add the
      // cumulative translation to a fixed anchor. Example: anchor (100,100) and cumulative
      // (30,-10) give (130,90).
      WindowsPoint translation =
        IsPixelBasedDrawingActive
        && DrawingMode != ZoneEditorDrawingMode.Drag
        && !MoveAllShapes
        ? new WindowsPoint(e.DeltaManipulation.Translation.X, e.DeltaManipulation.Translation.Y)
        : new WindowsPoint(e.CumulativeManipulation.Translation.X, e.CumulativeManipulation.Translation.Y);

      if (translation.X == 0 && translation.Y == 0)
      {
        return;
      }

      var movePoint = new WindowsPoint(startPoint.Value.X + translation.X, startPoint.Value.Y + translation.Y);
      this.ValidatePointAndMove(movePoint);
    }
    #endregion image_ events

    /// <summary>
    /// The Contains check keeps the contour line from being added twice when the control is loaded
    /// again.
    /// </summary>
    protected override void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      base.UserControl_Loaded(sender, e);

      this.HideDrawingObjects();
      if (!this.canvas.Children.Contains(contourLine))
      {
        this.canvas.Children.Add(contourLine);
      }
    }

    /// <summary>
    /// Keeps the indicator outline screen-invariant and defers grip placement until the next layout
    /// pass.
    /// </summary>
    protected override void ResizeImage(double newZoom, System.Windows.Point? center, IShape shape)
    {
      base.ResizeImage(newZoom, center, shape);
      placeGripsOnUpdate = true;

      if (this.drawingIndicator != null)
      {
        this.drawingIndicator.StrokeThickness = ScreenInvariantDrawingIndicatorThickness;
      }
    }

    protected override void AfterZoomShiftTriangleLeftButtonDown(System.Windows.Vector offset)
    {
      base.AfterZoomShiftTriangleLeftButtonDown(offset);
      this.ShowDrawingIndicatorAtCenter();
    }

    protected override void grid_LayoutUpdated(object sender, EventArgs e)
    {
      base.grid_LayoutUpdated(sender, e);

      // Only the first layout update after a resize places grips; the flag stops later updates
      // from repeating it.
      if (placeGripsOnUpdate)
      {
        PlaceShapeGrips();
        placeGripsOnUpdate = false;
      }
    }

    protected void PlaceShapeGrips()
    {
      this.shapes.ForEach(s => s.PlaceGrips());
    }

    protected void HideDrawingObjects()
    {
      if (contourLine != null)
      {
        contourLine.Visibility = Visibility.Collapsed;
      }
      if (drawingIndicator != null)
      {
        drawingIndicator.Visibility = Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Outside Drag mode an active gesture consumes the move; otherwise base panning handles it.
    /// </summary>
    protected override void image_TouchMove(object sender, TouchEventArgs e)
    {
      if (!AllowDragging && startPoint.HasValue)
      {
        ValidatePointAndMove(e.GetTouchPoint(this.canvas).Position);
        return;
      }
      base.image_TouchMove(sender, e);
    }

    /// <summary>
    /// Mouse moves also need the left button pressed, so hovering after a missed release does not
    /// draw.
    /// </summary>
    protected override void image_MouseMove(object sender, MouseEventArgs e)
    {
      if (!AllowDragging && startPoint.HasValue && e.LeftButton == MouseButtonState.Pressed)
      {
        ValidatePointAndMove(e.GetPosition(this.canvas));
        return;
      }
      base.image_MouseMove(sender, e);
    }

    /// <summary>
    /// Returns the clamped point that was passed to OnMove.
    /// </summary>
    protected WindowsPoint ValidatePointAndMove(WindowsPoint uncheckedPoint)
    {
      WindowsPoint finalPoint = ValidPoint(uncheckedPoint);
      OnMove(finalPoint);
      return finalPoint;
    }

    /// <summary>
    /// While all shapes move, only AllZonesMovingAction is raised; the shapes are not moved here.
    /// </summary>
    protected virtual void OnMove(WindowsPoint currentPoint)
    {
      if (moveAllShapes)
      {
        var shift = currentPoint - startPoint.Value;
        NotifyAllZonesMoved(currentPoint);
        return;
      }

      switch (DrawingMode)
      {
        case ZoneEditorDrawingMode.ContourLines:
          contourLine.Visibility = Visibility.Visible;
          contourLine.X1 = startPoint.Value.X;
          contourLine.Y1 = startPoint.Value.Y;
          contourLine.X2 = currentPoint.X;
          contourLine.Y2 = currentPoint.Y;
          break;
        case ZoneEditorDrawingMode.Eraser:
        case ZoneEditorDrawingMode.Pen:
          // Coordinates are cast to int, which cuts off fractions; the segment runs from the
          // previous point to the current one.
          this.NewPixelBasedStrokeDrawnAction?.Invoke(new DrawingLineInfo((int)startPoint.Value.X, (int)startPoint.Value.Y, (int)currentPoint.X, (int)currentPoint.Y, (int)this.DrawingIndicatorSize), DrawingMode == ZoneEditorDrawingMode.Pen, currentZoneType);
          startPoint = currentPoint;
          PrepareDrawingIndicator(currentPoint);
          break;
        case ZoneEditorDrawingMode.Rectangle:
        case ZoneEditorDrawingMode.Ellipse:
        case ZoneEditorDrawingMode.SecondaryZoneMatrixMaskGeneralizedHoughTransformBasedDrawing:
        case ZoneEditorDrawingMode.SecondaryZoneMaskTextureImageBasedDrawing:
        case ZoneEditorDrawingMode.SecondaryZoneMatrixTextureImageBasedDrawing:
        case ZoneEditorDrawingMode.BarcodeZone:
        case ZoneEditorDrawingMode.NumberRecognitionZone:
          // Example: start (50,40) and current (20,70) give box (20,40,30,30), so dragging in any
          // direction works.
          if (this.CreationShape is RectangleBasedShape rbs)
          {
            rbs.Shape.Visibility = Visibility.Visible;
            rbs.SetBoundingBox(new WindowsRect(Math.Min(startPoint.Value.X, currentPoint.X),
              Math.Min(startPoint.Value.Y, currentPoint.Y), Math.Abs(startPoint.Value.X - currentPoint.X),
              Math.Abs(startPoint.Value.Y - currentPoint.Y)));
          }
          break;
      }
    }

    /// <summary>
    /// Updates the field before notifying, so listeners see the same value the control uses.
    /// </summary>
    protected void OnSetMovingStartPoint(WindowsPoint startPoint)
    {
      this.startPoint = startPoint;
      this.StartPointSetAction?.Invoke(startPoint);
    }

    protected void SetShapePosition(System.Windows.Shapes.Shape shape, double left, double top, double width, double height)
    {
      Canvas.SetLeft(shape, left);
      Canvas.SetTop(shape, top);
      shape.Width = width;
      shape.Height = height;
    }

    /// <summary>
    /// Centres the square on p. Example: size 20 at (100,100) puts its top-left corner at (90,90).
    /// </summary>
    protected void PrepareDrawingIndicator(WindowsPoint p, double? radius = null)
    {
      if (this.drawingIndicator == null)
      {
        return;
      }
      var r = radius.HasValue ? radius.Value : DrawingIndicatorSize / 2;
      Canvas.SetLeft(this.drawingIndicator, p.X - r);
      Canvas.SetTop(this.drawingIndicator, p.Y - r);
      drawingIndicator.StrokeThickness = ScreenInvariantDrawingIndicatorThickness;
    }

    /// <summary>
    /// With no size the radius falls back to half of DrawingIndicatorSize inside
    /// PrepareDrawingIndicator.
    /// </summary>
    protected void ShowDrawingIndicatorAtCenter(double? size = null)
    {
      if (drawingIndicator == null)
      {
        return;
      }
      var r = size.HasValue ? size / 2 : null;
      PrepareDrawingIndicator(this.ControlCenterImage, r);
      drawingIndicator.Visibility = Visibility.Visible;
    }

    protected override void image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      base.image_MouseLeftButtonUp(sender, e);
      if (sender is System.Windows.Controls.Image image)
      {
        if (e.MouseDevice.Captured == image)
        {
          image.ReleaseMouseCapture();
        }
      }
      this.OnMoveEnd();
    }

    /// <summary>
    /// Hides drawing helpers and clears the anchor before choosing how to finish the gesture by
    /// mode.
    /// </summary>
    protected void OnMoveEnd()
    {
      this.HideDrawingObjects();
      startPoint = null;
      if (this.DrawingMode == ZoneEditorDrawingMode.MagicWand)
      {
        return;
      }
      if (this.IsPixelBasedDrawingActive)
      {
        this.PixelBasedDrawingFinishedAction?.Invoke();
      }
      else if (this.DrawingMode == ZoneEditorDrawingMode.Rectangle || this.DrawingMode == ZoneEditorDrawingMode.Ellipse
        || DrawingMode == ZoneEditorDrawingMode.SecondaryZoneMatrixMaskGeneralizedHoughTransformBasedDrawing
        || DrawingMode == ZoneEditorDrawingMode.SecondaryZoneMaskTextureImageBasedDrawing
        || DrawingMode == ZoneEditorDrawingMode.SecondaryZoneMatrixTextureImageBasedDrawing
        || DrawingMode == ZoneEditorDrawingMode.BarcodeZone || DrawingMode == ZoneEditorDrawingMode.NumberRecognitionZone)
      {
        // A shape too small to be valid is removed from the canvas, the list and memory.
        var rbs = this.CreationShape as RectangleBasedShape;
        if (rbs == null)
        {
          return;
        }
        if (!rbs.IsValidShape)
        {
          rbs.RemoveMySelf();
          this.shapes.Remove(rbs);
          rbs.Dispose();
          return;
        }
        // A valid shape gets the current zone's layout and enhanced settings, and is then selected
        // before the creation callback is raised.
        rbs.ChangeLayout(this.CurrentZoneType.ToString());
        this.ApplyTextInspectionSettings(rbs);
        rbs.IsSelected = true;
        this.PlaceShapeGrips();

        this.ShapeBasedZoneCreatedAction?.Invoke(rbs);
      }
      else if (this.DrawingMode == ZoneEditorDrawingMode.Polygon || this.DrawingMode == ZoneEditorDrawingMode.Drag)
      {
        return;
      }
      else
      {
        // Gestures in move-all mode report nothing on release.
        if (moveAllShapes)
        {
          return;
        }

        // Any other mode, such as ContourLines, reports the contour line; contourLine was
        // already hidden above, but its coordinates remain from the last move.
        this.NewEdgeDrawnAction?.Invoke(new LineStruct((int)contourLine.X1, (int)contourLine.Y1, (int)contourLine.X2, (int)contourLine.Y2));
      }
    }

    /// <summary>
    /// When texture inspection is enabled its opacity wins over text inspection. Example:
    /// ZoneOpacity 40 becomes 0.4.
    /// </summary>
    protected void ApplyTextInspectionSettings(ShapeBase shape)
    {
      if (this.TreatAsEnhancedInspectionZone(shape))
      {
        shape.Handler = this.EnhancedInspectionShapeActions;
        shape.Layout.Opacity = TextureInspectionSettings.IsEnabled ? TextureInspectionSettings.ZoneOpacity / 100.0 : TextInspectionSettings.ZoneOpacity / 100.0;
        shape.RefreshLayout();
      }
    }

    /// <summary>
    /// Applies to every secondary-layout shape, not only rectangles. Here text inspection takes
    /// precedence over texture. A texture overlay image hides zones with opacity 0, and with
    /// neither enabled the opacity is 0.5 with default handlers.
    /// </summary>
    public void UpdateSecondaryZones()
    {
      this.shapes.Where(s => s.Layout is ShapeSecondaryLayout).ToList().ForEach(s =>
      {
        if (TextInspectionSettings.IsEnabled)
        {
          s.Layout.Opacity = TextInspectionSettings.ZoneOpacity / 100.0;
          s.Handler = this.EnhancedInspectionShapeActions;
        }
        else if (TextureInspectionSettings.IsEnabled)
        {
          s.Layout.Opacity = TextureInspectionSettings.SelectedOverlayImage == SelectedTextureInspectionOverlayImage.None ? TextureInspectionSettings.ZoneOpacity / 100.0 : 0.0;
          s.Handler = this.EnhancedInspectionShapeActions;
        }
        else
        {
          s.Layout.Opacity = 0.5;
          s.Handler = this.DefaultShapeActions;
        }
        s.RefreshLayout();
      });
    }

    /// <summary>
    /// Clamps to pixel indices of the image. Example: width 640 maps x 700 to 639 and x -5 to 0.
    /// </summary>
    protected WindowsPoint ValidPoint(WindowsPoint point)
    {
      return new WindowsPoint(Math.Max(0, Math.Min(image.ActualWidth - 1, point.X)), Math.Max(0, Math.Min(image.ActualHeight - 1, point.Y)));
    }

    /// <summary>
    /// Signature of the entries in shapeFactory, given the owning control and the handler for the
    /// new shape.
    /// </summary>
    public delegate FrameworkElementBase CreateShape(ImageControl imageControl, ShapeActions handler);
  }
}
