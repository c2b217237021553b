/*
 * Barcode zone editor: registers the barcode shape layout and factory with the base editor, and
 * routes each new zone, whether drawn by the user or created from saved zone data, through
 * HandleNewZone. HandleNewZone labels the zone, gives it the next ID from ShapeControl.Instance,
 * raises BarcodeZoneCreated and registers it with ShapeControl. Zoom-shift clicks and grid layout
 * updates are followed by UpdateGridPositions so the shape positions follow the view.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using JalbeNix.Barcode.Configuration;
using JalbeNix.Barcode.Logic;
using JalbeNix.InspectionFeatureLogic.UI;
using TubeContracts.Enums;
using TubeContracts.Inspection.Features.Barcode;

using ImageUI.WpfControls.Shapes;

using ImageUI.WpfControls;
using ImageUI.WpfControls.Shapes;

using Rectangle = System.Drawing.Rectangle;

namespace JalbeNix.Barcode.UI
{
    public class BarcodeControlImpl : VariableDataEditorControl
    {
        public event Action<BarcodeZone> BarcodeZoneCreated = b => { };

        public BarcodeControlImpl() : base()
        {
            CurrentZoneType = ZoneType.Barcode;
            DrawingMode = ZoneEditorDrawingMode.Drag;

            // The factory makes every shape drawn in MyDrawingMode a BarcodeZone bound to the
            // given handler.
            AddLayout(new BarcodeZoneShapeLayout(), ZoneType.Barcode, MyDrawingMode, (ic, handler) => new BarcodeZone(ic, handler));

            // User-drawn zones come without zone data, so doCreateZoneData asks ShapeControl to
            // create it.
            ShapeBasedZoneCreatedAction = zone => HandleNewZone(zone as BarcodeZone, doCreateZoneData: true);
        }

        private void OnSelectedZoneChanged(bool isSelected)
        {
            //update select all button state
            var numZones = shapes.Count(); 
            var selectedZones = shapes.Count(s => s.IsSelected);
            // True only when more than one zone exists and all of them are selected; a single
            // selected zone does not count.
            ViewModel.Instance.HasAllZonesSelected = (selectedZones == numZones && numZones>1);
            if(selectedZones == 0)
            {
                // Eine Zone wurde abgewählt und andere Zonen können jetzt wieder verändert werden
                shapes.ForEach(s => s.CanResize = true);
            }
        }

        public override ZoneEditorDrawingMode MyDrawingMode => ZoneEditorDrawingMode.BarcodeZone;

        public BarcodeZone CreateZone(BarcodeZoneData zoneData)
        {
            BarcodeZone zone = CreateNewShape(MyDrawingMode) as BarcodeZone;
            UpdateLayout();
            zone.Layout = new BarcodeZoneShapeLayout();
            // Placed at the calibrated rectangle from the zone data, between the two layout
            // updates.
            zone.Move(zoneData.ZoneRectangleCalibrated);
            UpdateLayout();

            HandleNewZone(zone, zoneData, true);
            return zone;
        }

        protected void HandleNewZone(BarcodeZone uiZone, BarcodeZoneData zoneData = null, bool doUnselectAll = false, bool doCreateZoneData = false)
        {
            // An empty label is used when no zone data is given.
            uiZone.LabelData = zoneData == null ? "" : zoneData.ZoneDataString;
            // The ID is taken before ShapeControl registers the zone.
            uiZone.ID = ShapeControl.Instance.NextID;
            BarcodeZoneCreated?.Invoke(uiZone);
            uiZone.Handler = Handler;
            ShapeControl.Instance.CreateZone(this, uiZone, zoneData,true, doCreateZoneData);
            ShapeControl.Instance.UnselectZones();

            if (doUnselectAll==false)
            {
                ShapeControl.Instance.UnselectZones(uiZone);
            }
            CanCreateZone = false;
        }

        protected void OnGridMainLayoutUpdated(object sender, EventArgs e)
        {
            ShapeControl.Instance.UpdateGridPositions();
        }

        protected override ZoneType ZoneTypeFromShapeLayout(ShapeBase shape)
        {
            // Every shape counts as a barcode zone, whatever its layout.
            return ZoneType.Barcode;
        }

        protected override void zoomShiftTriangleTop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each of the four triangle overrides keeps the base shift and then refreshes the grid
            // positions.
            base.zoomShiftTriangleTop_MouseLeftButtonDown(sender, e);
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
