/*
 * An image editor for number-recognition zones. The XAML-backed class hands its named elements to
 * the inherited editor fields, and the logic class registers the zone layout and factory and sends
 * both creation paths through HandleNewZone into the shared ShapeControl. Zones drawn by the user
 * arrive through ShapeBasedZoneCreatedAction, which asks ShapeControl to create zone data. Zones
 * rebuilt from stored NumberRecognitionZoneData arrive through CreateZone. After zoom shifts and
 * layout passes, the grid positions held by ShapeControl are refreshed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using JalbeNix.InspectionFeatureLogic.UI;
using JalbeNix.InspectionFeatureLogic.Configuration;
using JalbeNix.NumberRecognition.Logic;
using JalbeNix.NumberRecognition.Configuration;
using TubeContracts.Enums;
using ImageUI.WpfControls;
using ImageUI.WpfControls.Shapes;

namespace JalbeNix.NumberRecognition.UI
{
    /// <summary>
    /// Interaction logic for NumberRecognitionControl.xaml
    /// </summary>
    public partial class NumberRecognitionControl : NumberRecognitionControlImpl
    {
        public NumberRecognitionControl()
        {
            // The zone layout is already registered by this point, because the
            // NumberRecognitionControlImpl constructor runs before this body.
            InitializeComponent();

            InitializeZoomTriangles(gridShiftTriangleTop, gridShiftTriangleRight, gridShiftTriangleBottom, gridShiftTriangleLeft);

            // These assignments copy XAML-named elements into fields the inherited editor code
            // works on, so they must follow InitializeComponent, which creates them.
            image = displayImage;
            grid = gridMain;
            canvas = canvasInner;
            viewbox = viewboxImage;
            translateTransformImage = imageTranslateTransform;
            translateTransformCanvas = canvasTranslateTransform;
            rotateTransformImage = imageRotateTransform;
            rotateTransformCanvas = canvasRotateTransform;
            scaleTransformImage = imageScaleTransform;
            scaleTransformCanvas = canvasScaleTransform;
            buttonToggleSize = imageButtonToggleSize;
            zoomTriangleMoveImageDivider = 4;
            imageButtonToggleSize.MouseLeftButtonDown += OnImageButtonToggleSize;

            // Setup an overlay image for the labels that matches the zoom
            overlayImage.RenderTransform = displayImage.RenderTransform;
        }
    }

    /// <summary>
    /// Logic for NumberRecognitionControl.xaml
    /// </summary>
    public class NumberRecognitionControlImpl : VariableDataEditorControl
    {
        /// <summary>
        /// Raised from HandleNewZone after the zone's label and ID are set, and before its handler
        /// is assigned and ShapeControl registers it.
        /// </summary>
        public event Action<NumberRecognitionZone> NumberRecognitionZoneCreated = delegate { };

        public NumberRecognitionControlImpl()
        {
            CurrentZoneType = ZoneType.NumberRecognition;
            DrawingMode = ZoneEditorDrawingMode.Rectangle;
            // The factory lets the editor build a NumberRecognitionZone whenever a shape is
            // created in this control's drawing mode.
            ZoneEditorControl.AddLayout(new NumberRecognitionZoneShapeLayout(), ZoneType.NumberRecognition, MyDrawingMode, (ic, handler) =>
            {
                return new NumberRecognitionZone(ic, handler, 0);
            });

            // Drawn shapes carry no stored data, so they are handled with zoneData null,
            // doUnselectAll false and doCreateZoneData true.
            ShapeBasedZoneCreatedAction = (zone) =>
            {
                HandleNewZone(zone as NumberRecognitionZone, null, false, true);
            };
        }

        private void OnSelectedZoneChanged(bool isSelected)
        {
            int totalZones = shapes.Count();
            int totalSelectedZones = shapes.Count((s) => { return s.IsSelected; });
            // The flag needs every shape selected and more than one shape: 3 of 3 selected gives
            // true, while 1 of 1 gives false.
            ViewModel.Instance.HasAllZonesSelected = (totalSelectedZones == totalZones) && (totalZones > 1);

            // Once nothing is selected, every shape may be resized again.
            if (totalSelectedZones == 0)
            {
                shapes.ForEach((s) => { s.CanResize = true; });
            }
        }

        public override ZoneEditorDrawingMode MyDrawingMode => ZoneEditorDrawingMode.NumberRecognitionZone;

        public NumberRecognitionZone CreateZone(NumberRecognitionZoneData zoneData, bool suppressUpdate = false)
        {
            NumberRecognitionZone zone = CreateNewShape(MyDrawingMode) as NumberRecognitionZone;
            // Forcing a layout pass gives the new shape its measured size before its layout is set
            // and it is moved to the calibrated rectangle.
            UpdateLayout();
            zone.Layout = new NumberRecognitionZoneShapeLayout();
            zone.Move(zoneData.ZoneRectangleCalibrated);

            if (!suppressUpdate)
            {
                UpdateLayout();
            }

            HandleNewZone(zone, zoneData, true);

            return zone;
        }

        protected void HandleNewZone(NumberRecognitionZone uiZone, NumberRecognitionZoneData zoneData = null, bool doUnselectAll = false, bool doCreateZoneData = false)
        {
            uiZone.LabelData = zoneData == null ? "" : zoneData.ZoneDataString;
            uiZone.ID = ShapeControl.Instance.NextID;
            NumberRecognitionZoneCreated?.Invoke(uiZone);
            uiZone.Handler = Handler;

            // All selections are cleared first; with doUnselectAll false, the new zone is then
            // passed to a second UnselectZones call, which is the path drawn zones take.
            ShapeControl.Instance.CreateZone(this, uiZone, zoneData, true, doCreateZoneData);
            ShapeControl.Instance.UnselectZones(null);

            if (!doUnselectAll)
            {
                ShapeControl.Instance.UnselectZones(uiZone);
            }

            // Zone creation is switched off after each new zone, whichever path created it.
            CanCreateZone = false;
        }

        protected void OnGridMainLayoutUpdated(object sender, EventArgs e)
        {
            ShapeControl.Instance.UpdateGridPositions();
        }

        protected override ZoneType ZoneTypeFromShapeLayout(ShapeBase shape)
        {
            // Every shape in this editor maps to the number-recognition type, whatever its layout.
            return ZoneType.NumberRecognition;
        }

        protected override void zoomShiftTriangleTop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.zoomShiftTriangleTop_MouseLeftButtonDown(sender, e);
            // Grid positions are refreshed only after the base handler has shifted the view, and
            // the other three triangle handlers follow the same order.
            ShapeControl.Instance.UpdateGridPositions();
        }

        protected override void zoomShiftTriangleRight_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.zoomShiftTriangleRight_MouseLeftButtonDown(sender, e);
            ShapeControl.Instance.UpdateGridPositions();
        }

        protected override void zoomShiftTriangleBottom_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.zoomShiftTriangleBottom_MouseLeftButtonDown(sender, e);
            ShapeControl.Instance.UpdateGridPositions();
        }

        protected override void zoomShiftTriangleLeft_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.zoomShiftTriangleLeft_MouseLeftButtonDown(sender, e);
            ShapeControl.Instance.UpdateGridPositions();
        }
    }
}
