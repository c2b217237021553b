/*
 * Manages the deltaE zones on a reference image. Each zone pairs an interactive UI shape with the
 * image processing object that measures it. Zones are built either on an image control or, without
 * a UI, from stored centres. Their UI positions and reference colours are written back to the zone
 * settings. Selection stays single unless SelectAll is used, moving applies one common offset to
 * every selected zone, and removal rebuilds the shapes numbered from 1. The class is used through
 * a lazily created static instance.
 */
using Brilato.Core.ImageProcessing;
using JalbeNix.DeltaE.Configuration;
using JalbeNix.DeltaE.UI;
using JalbeNix.InspectionFeatureLogic.Logic;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using AuxiliaryFunctions.Convert;
using ImageUI.WpfControls;
using ImageUI.WpfControls.Shapes;
using ImagingCore;
using ImagingCore.Contracts;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Features.DeltaE;
using Tuple = System.ValueTuple<double, double>;

namespace JalbeNix.DeltaE.Logic
{
	public class ShapeControl : ShapeControlBase
	{
		private static ShapeControl instance;
		/// <summary>
		/// The default handler lets every move start; with several subscribers, OnStartMove gets
		/// the result of the last one invoked.
		/// </summary>
		public event Func<Point, bool> ZoneStartMoving = b => true;

		public static ShapeControl Instance => instance ?? (instance = new ShapeControl());

		protected List<ZoneObject> m_Zones = new List<ZoneObject>();
		private bool m_PreventFromUnselect;
		private ZoneObject m_SelectedSaved;

		public List<ZoneObject> Zones => m_Zones;
		public ZoneObject Selected => m_Zones.Where(z => z.UIZone.IsSelected).FirstOrDefault();

		/// <summary>
		/// The next number assumes the zones are numbered 1 to Count; RecreateUI restores that
		/// numbering after removals.
		/// </summary>
		protected int NextID => m_Zones.Count + 1;

		public DeltaESystemSettings Settings => ServiceExtensions.Settings[SettingsType.DeltaE] as DeltaESystemSettings;
		public DeltaEZoneSettings ZoneSettings => ServiceExtensions.Settings[SettingsType.DeltaEZones] as DeltaEZoneSettings;
		public override int CurrentNumberOfZones => m_Zones.Count;
        public DeltaEService Service => ServiceExtensions.Services[ServiceType.DeltaE] as DeltaEService;

        public override bool HasOneSelectedZone => m_Zones.Count(z => z.UIZone.IsSelected) == 1;

        public void CreateZoneForUI(ImageControl imageControl, Point center, bool doSelect = false)
        {
            // The zone is added before the unselect pass, so when doSelect is true it is the one
            // left selected; otherwise every zone ends unselected.
            DeltaEZone uiZone = CreateUiZone(imageControl, center, NextID);
            AddZone(new ZoneObject(uiZone, new WpfImage(imageControl.Source as WriteableBitmap)));
            UnselectZones(doSelect ? uiZone : null); // let the zone stay selected
        }

        public void CreateZoneWithoutUI(WpfImage reference, WpfImage referenceCalibrated, Point center)
        {
            // No UIZone is set here, so methods that read UIZone, such as ZonesToSettings,
            // MoveSelectedZones and SelectAll, need zones built with a UI.
            AddZone(new ZoneObject(reference, referenceCalibrated, center, Settings.ProcessingAreaSize_pixel));
        }

        public void UpdateLabelPositions()
        {
            m_Zones.ForEach(s => s.UIZone?.UpdateLabelPosition());
        }

        public void ZonesToSettings()
        {
            // Lane masks are recalculated before the zone data is captured and stored.
            Service.RecalculateLaneMasks();

            var zones = new List<IDeltaEZoneData>();
            // Each entry stores the UI centre as the calibrated centre, together with the
            // reference colour as RGB hex and as Lab text.
            m_Zones.ForEach(z => zones.Add(new DeltaEZoneData
            {
                CenterCalibrated = z.UIZone.Center,
                ProcessingColorOnReferenceImage = z.ReferenceColor.ToHexString(),
                ProcessingLabColorOnReferenceImage = z.ReferenceLabColor
            }));

            CreateDebugImages();

            ZoneSettings.Zones = zones;
        }

        public override void ZonesFromSettings(ImageControl imageControl)
        {
            // The UI path places zones at CenterCalibrated, while the path without a UI below uses
            // Center.
            ZonesFromSettings(() => ZoneSettings.Zones.ForEach(z => CreateZoneForUI(imageControl, z.CenterCalibrated)));
            Service.RecalculateLaneMasks();

            CreateDebugImages();
        }
        
        public override void ZonesFromSettings(WpfImage referenceImage, WpfImage referenceImageCalibrated)
        {
            ZonesFromSettings(() => ZoneSettings.Zones.ForEach(z =>
                CreateZoneWithoutUI(referenceImage, referenceImageCalibrated, z.Center)));

            Service.RecalculateLaneMasks();

            CreateDebugImages();
        }

        public void MoveSelectedZones(Vector offset, FrameworkElementBase element)
        {
            var zones = GetSelectedZones();
            if (zones.Count == 0)
            {
                return;
            }

            List<Vector> validOffsets = new List<Vector>();
            zones.ForEach(z => validOffsets.Add(z.UIZone.GetValidOffset(offset)));

            // Each axis takes the most restrictive valid offset: for X = 10 with zones allowing 10
            // and 4, Min gives 4; for X = -10 with -10 and -3, Max gives -3; a zero offset uses
            // Min.
            var ox = offset.X < 0 ? validOffsets.Max(v => v.X) : validOffsets.Min(v => v.X);
            var oy = offset.Y < 0 ? validOffsets.Max(v => v.Y) : validOffsets.Min(v => v.Y);
            var validOffset = new Vector(ox, oy);

            // One shared offset keeps the selected zones in their relative layout, and
            // NewFromReference then rebuilds each zone's region and processing object at the new
            // place.
            zones.ForEach(z =>
                {
                    z.UIZone.Move(validOffset);
                    z.NewFromReference();
                });
        }

        private void CreateDebugImages()
        {
            // Old debug files are cleared before each zone writes its reference crop.
            Service.DebugImageControl.Saver.ClearDirectory();
            m_Zones.ForEach(z => z.CreateReferenceDebugImage());
        }

        private void OnSelectedZoneChanged(bool isSelected)
        {
            HandleAllZonesSelectedButtonState();
        }

        private void HandleAllZonesSelectedButtonState()
        {
            var numberOfZones = Zones.Count();
            // True only when every zone is selected and there are at least two; one zone, even
            // when selected, gives false.
            ViewModel.Instance.HasAllZonesSelected = Zones.Count(z => z.UIZone.IsSelected) == numberOfZones && numberOfZones > 1;
        }

        public int GetIndexOfZone(ZoneObject zoneObject)
        {
            // Returns -1 for a zone not in the list; the index is used in debug image file names.
            return m_Zones.IndexOf(zoneObject);
        }

        private List<ZoneObject> GetSelectedZones()
        {
            return m_Zones.Where(z => z.UIZone.IsSelected).ToList();
        }

        private DeltaEZone CreateUiZone(ImageControl imageControl, Point center, int nextID, bool suppressUpdate = false)
        {
            // The callbacks connect the shape to OnZoneSelected, OnStartMove, MoveSelectedZones
            // and OnSelectedZoneChanged.
            DeltaEZone zone = new DeltaEZone(imageControl,
                new ShapeActions(OnZoneSelected, OnStartMove, null, null, MoveSelectedZones, OnSelectedZoneChanged),
                nextID);

            var (left, top) = TopLeftFromCenter(imageControl, center);

            // The zone is a square of ZoneSize_pixel placed at the clamped top-left corner.
            zone.Move(new Rect(left, top, Settings.ZoneSize_pixel, Settings.ZoneSize_pixel));

            // RecreateUI passes suppressUpdate, so the layout is not updated once for every
            // rebuilt zone.
            if (!suppressUpdate)
            {
                imageControl.UpdateLayout();
            }

            return zone;
        }

        private bool OnStartMove(Point p)
        {
            return (bool)ZoneStartMoving?.Invoke(p);
        }

        private void ZonesFromSettings(Action action)
        {
            // Existing zones are removed first, so when no zones are stored the control ends up
            // empty.
            RemoveAllZones();
            if (ZoneSettings.Zones == null)
            {
                return;
            }

            action?.Invoke();
        }

        // call from ui thread and before pulling gui
        public void RemoveAllZones()
        {
            UnselectZones();
            m_Zones.ForEach(z => z.UIZone?.RemoveMySelf());
            m_Zones.Clear();
        }

        // call from ui thread and before pulling gui
        public void RemoveSelected(ImageControl imageControl)
        {
            // ToList copies the selection before the loop, because RemoveZone changes m_Zones
            // inside it.
            m_Zones
                .Where(z => z.UIZone.IsSelected).ToList()
                .ForEach(s =>
                {
                    s.UIZone.RemoveMySelf();
                    RemoveZone(s);
                });
            // The saved selection may refer to a removed zone, so it is dropped.
            m_SelectedSaved = null;
            RecreateUI(imageControl);
        }

        public void RecreateUI(ImageControl imageControl)
        {
            // Only zones with a UI take a number, so the rebuilt shapes are numbered 1, 2, 3 in
            // list order with no gaps.
            var id = 0;
            m_Zones.ForEach(z =>
            {
                if (z.UIZone != null)
                {
                    var center = z.UIZone.Center;
                    z.UIZone.RemoveMySelf();
                    z.UIZone = CreateUiZone(imageControl, center, ++id, true);
                    z.RefreshUILayout();
                }
            });
        }

        public void SelectAll()
        {
            // Remembers the first selected zone so that SelectSavedOrNone can restore it.
            m_SelectedSaved = Selected;
            // While this flag is set, OnZoneSelected does nothing, so selecting one zone cannot
            // unselect the others.
            m_PreventFromUnselect = true;
            m_Zones.ForEach(z => z.UIZone.IsSelected = true);
            m_PreventFromUnselect = false;
        }

        public void SelectSavedOrNone()
        {
            UnselectZones(m_SelectedSaved?.UIZone);
        }

        public void UnselectZones(DeltaEZone zoneToKeepSelected = null)
        {
            m_Zones.ForEach(z =>
           {
               if (z.UIZone != null)
               {
                   // With a null argument, every zone ends unselected.
                   z.UIZone.IsSelected = z.UIZone == zoneToKeepSelected;
               }
           });
        }

        protected void OnZoneSelected(IShape element)
        {
            if (!m_PreventFromUnselect)
            {
                UnselectZones(element as DeltaEZone);
            }
        }

        private Tuple TopLeftFromCenter(ImageControl imageControl, Point center)
        {
            // Integer division: a zone size of 51 gives a half size of 25. For the clamp, a canvas
            // width of 500, a size of 50 and a centre X of 490 give Min(450, 465) = 450.
            double halfSize = Settings.ZoneSize_pixel / 2;
            // The top-left corner is clamped to the canvas, so a centre near the edge moves the
            // zone inward. The clamp also keeps the far edge inside the canvas.
            return (left: Math.Max(0, Math.Min(imageControl.Canvas.ActualWidth - Settings.ZoneSize_pixel, center.X - halfSize)),
                top: Math.Max(0, Math.Min(imageControl.Canvas.ActualHeight - Settings.ZoneSize_pixel, center.Y - halfSize)));
        }

        private void AddZone(ZoneObject zone)
        {
            m_Zones.Add(zone);
        }

        private void RemoveZone(ZoneObject zone)
        {
            m_Zones.Remove(zone);
        }
    }
}
