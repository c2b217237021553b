/*
 * Keeps one shared list of number-recognition zones, each either tied to an on-screen shape or
 * built only from reference images, and moves that list to and from the zone settings. Zones are
 * added through CreateZone or CreateZoneWithoutUI. The ZonesFromSettings overloads first empty the
 * list, then recreate every saved zone, recalculate the service's lane masks and rewrite the debug
 * images, while ZonesToSettings goes the other way. Selection lives on each zone's UI shape, and
 * most selection helpers read or set it there. AddZone, RemoveZone and RemoveAllZones raise
 * NumberOfZonesChanged, and result strings are drawn into a fresh overlay built from the stored
 * reference image and published through OverlayChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ImageUI.WpfControls;
using ImageUI.WpfControls.Shapes;
using Brilato.Core.ImageProcessing;
using JalbeNix.InspectionFeatureLogic.Logic;
using JalbeNix.NumberRecognition.Configuration;
using JalbeNix.NumberRecognition.UI;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Inspection.Features.OCR;

namespace JalbeNix.NumberRecognition.Logic
{
    public class ShapeControl : ShapeControlBase
    {
        /// <summary>
        /// The events start with empty handlers, so they can be raised without a null check.
        /// </summary>
        public event Action NumberOfZonesChanged = () => { };
        public event Action<WpfImage> OverlayChanged = b => { };
        public event Action NewFontSizeProcessedAction = () => { };

        /// <summary>
        /// Created on the first read of Instance and reused after that.
        /// </summary>
        private static ShapeControl instance;
        /// <summary>
        /// True only while SelectAll runs, so OnZoneSelected does not unselect the zones that
        /// SelectAll is marking one by one.
        /// </summary>
        private bool m_preventFromUnselect;
        /// <summary>
        /// The zone that was selected before SelectAll, which SelectSavedOrNone restores;
        /// RemoveSelected clears it.
        /// </summary>
        private ZoneObject m_selectedSaved;
        /// <summary>
        /// Template for the result overlay. Only the no-UI paths set it, and while it is null
        /// DrawResultStrings draws nothing.
        /// </summary>
        private WpfImage m_reference;
        protected List<ZoneObject> m_zones = new List<ZoneObject>();

        public static ShapeControl Instance
        {
            get
            {
                return instance ?? (instance = new ShapeControl());
            }
        }

        public List<ZoneObject> Zones
        {
            get { return m_zones; }
        }

        public ZoneObject Selected
        {
            get
            {
                // The first selected zone in list order, or null when none is selected.
                return m_zones.Where(z => z.UIZone.IsSelected).FirstOrDefault();
            }
        }

        public int NextID
        {
            get
            {
                // One more than the current count, for example 4 when three zones exist.
                return m_zones.Count + 1;
            }
        }

        public NumberRecognitionSystemSettings Settings
        {
            get
            {
                // The "as" cast gives null if the registered settings object is of a different
                // type.
                return ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.NumberRecognition] as NumberRecognitionSystemSettings;
            }
        }

        public NumberRecognitionZoneSettings ZoneSettings
        {
            get
            {
                return ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.NumberRecognitionZones] as NumberRecognitionZoneSettings;
            }
        }

        public bool IsSingleZoneSelected
        {
            get
            {
                return GetSelectedZones().Count == 1;
            }
        }
        public override int CurrentNumberOfZones
        {
            get
            {
                return m_zones.Count;
            }
        }

        public NumberRecognitionService Service
        {
            get
            {
                return ServiceAccess.NumberRecognitionService as NumberRecognitionService;
            }
        }

        public override bool HasOneSelectedZone
        {
            get
            {
                return m_zones.Count(z => z.UIZone.IsSelected) == 1;
            }
        }

        /// <summary>
        /// Dragging this shape moves every selected zone through MoveSelectedZones. Zone data is
        /// created only when none is given and doCreateZoneData is set. Afterwards the new zone
        /// stays selected if doSelect is set; otherwise every zone is unselected.
        /// </summary>
        public void CreateZone(ImageControl imageControl, NumberRecognitionZone uiZone, NumberRecognitionZoneData zoneData, bool doSelect = false, bool doCreateZoneData = false)
        {
            uiZone.Handler.OnMoveWithOffset = MoveSelectedZones;

            if (zoneData == null && doCreateZoneData)
            {
                zoneData = new NumberRecognitionZoneData();
            }

            AddZone(new ZoneObject(uiZone, zoneData, new WpfImage(imageControl.Source as System.Windows.Media.Imaging.WriteableBitmap)));

            UnselectZones(doSelect ? uiZone : null);
        }

        public void CreateZoneWithoutUI(WpfImage reference, WpfImage referenceCalibrated, NumberRecognitionZoneData zoneData)
        {
            m_reference = reference;
            AddZone(new ZoneObject(reference, referenceCalibrated, zoneData));
        }

        public void UpdateGridPositions()
        {
            m_zones.ForEach(s =>
            {
                var uiZone = s.UIZone;
                if (uiZone != null)
                {
                    uiZone.UpdateLabelPosition();
                    uiZone.PlaceGrips();
                }
            });
        }

        /// <summary>
        /// Lane masks are recalculated first. Each zone then refreshes its data before it is
        /// collected, and the whole settings list is replaced.
        /// </summary>
        public void ZonesToSettings()
        {
            Service.RecalculateLaneMasks();

            List<INumberRecognitionZoneData> settingsList = new List<INumberRecognitionZoneData>();

            m_zones.ForEach(z =>
            {
                z.UpdateZoneData();
                settingsList.Add(z.ZoneData);
            });

            CreateDebugImages();
            ZoneSettings.Zones = settingsList;
        }

        /// <summary>
        /// Each saved zone is rebuilt through the image control's own CreateZone, so it gets a
        /// shape. Labels and grips are placed after the rebuild.
        /// </summary>
        public override void ZonesFromSettings(ImageControl imageControl)
        {
            ZonesFromSettings(() =>
            {
                ZoneSettings.Zones.ForEach(z => (imageControl as NumberRecognitionControl).CreateZone(z as NumberRecognitionZoneData, false));
            });

            Service.RecalculateLaneMasks();
            DrawResultStrings();
            UpdateGridPositions();

            CreateDebugImages();
        }

        /// <summary>
        /// The reference is stored before the zones are rebuilt, so later DrawResultStrings calls
        /// have an image to draw on.
        /// </summary>
        public override void ZonesFromSettings(WpfImage referenceImage, WpfImage referenceImageCalibrated)
        {
            m_reference = referenceImage;
            ZonesFromSettings(() =>
            {
                ZoneSettings.Zones.ForEach(z => CreateZoneWithoutUI(referenceImage, referenceImageCalibrated, z as NumberRecognitionZoneData));
            });

            Service.RecalculateLaneMasks();
            CreateDebugImages();
        }

        /// <summary>
        /// Acts only when exactly one zone is selected: it sets the force flag and then reprocesses
        /// that zone's reference.
        /// </summary>
        public void ForceAutoFontSizeDetection()
        {
            if (HasOneSelectedZone)
            {
                ZoneObject zone = GetSelectedZones().First();
                zone.ForceAutoFontSizeDetection = true;
                zone.ProcessReference();
            }
        }

        public void MoveSelectedZones(Vector offset, FrameworkElementBase element)
        {
            var selectedZones = GetSelectedZones();

            if (selectedZones.Count == 0)
            {
                return;
            }

            List<Vector> validOffsets = new List<Vector>();
            selectedZones.ForEach(z => validOffsets.Add(z.UIZone.GetValidOffset(offset)));

            // find restrictive offset values, but direction-dependent
            var validXOffset = offset.X < 0 ? validOffsets.Max(v => v.X) : validOffsets.Min(v => v.X);
            var validYOffset = offset.Y < 0 ? validOffsets.Max(v => v.Y) : validOffsets.Min(v => v.Y);

            Vector validOffset = new Vector(validXOffset, validYOffset);
            selectedZones.ForEach(z => z.UIZone.Move(validOffset));
        }

        public int GetIndexOfZone(ZoneObject zoneObject)
        {
            return m_zones.IndexOf(zoneObject);
        }

        public List<ZoneObject> GetSelectedZones()
        {
            return m_zones.Where(z => z.UIZone.IsSelected).ToList();
        }

        public void ProcessSelected()
        {
            List<ZoneObject> selectedZones = GetSelectedZones();

            if (selectedZones.Count > 0)
            {
                // Result strings are redrawn even when nothing is selected.
                selectedZones.ForEach(z => z.NewFromReference());
            }

            DrawResultStrings();
        }
        public void DrawResultStrings()
        {
            if (m_reference != null)
            {
                // Each zone draws its result string onto a new empty image made from the
                // reference.
                var overlay = m_reference.NewEmpty(true);

                m_zones.ForEach(s => s.DrawResultStringToOverlay(overlay));
                OverlayChanged(overlay);
            }
        }

        public void OnNewFontSizeProcessed()
        {
            NewFontSizeProcessedAction?.Invoke();
        }

        private void HandleAllZonesSelectedButtonState()
        {
            int numberOfZones = Zones.Count();
            // True only when every zone is selected and there are at least two zones, so a single
            // selected zone gives false.
            ViewModel.Instance.HasAllZonesSelected = (Zones.Count(z => z.UIZone.IsSelected) == numberOfZones) && (numberOfZones > 1);
        }

        private void ZonesFromSettings(Action action)
        {
            // The list is cleared first so a reload does not duplicate zones. If the saved list is
            // null, the list stays empty and the action is skipped.
            RemoveAllZones();

            if (ZoneSettings.Zones == null)
            {
                return;
            }

            action?.Invoke();
        }

        public void RemoveAllZones()
        {
            // Zones are unselected, released and removed from the canvas when they have a shape.
            // The list is then cleared and one notification is raised.
            UnselectZones();
            m_zones.ForEach(z =>
            {
                z.Release();
                z.UIZone?.RemoveMySelf();
            });

            m_zones.Clear();
            NotifyNumberOfZonesChanged();
        }

        public void RemoveSelected(ImageControl imageControl)
        {
            // ToList takes a copy because RemoveZone changes m_zones during the loop.
            m_zones.Where(z => z.UIZone.IsSelected).ToList().ForEach(s =>
            {
                s.UIZone.RemoveMySelf();
                RemoveZone(s);
            });

            DrawResultStrings();
            m_selectedSaved = null;
        }

        public void SelectAll()
        {
            m_selectedSaved = Selected;
            m_preventFromUnselect = true;
            m_zones.ForEach(z => z.UIZone.IsSelected = true);
            m_preventFromUnselect = false;
        }

        public void SelectSavedOrNone()
        {
            UnselectZones(m_selectedSaved?.UIZone);
        }
        public void UnselectZones(NumberRecognitionZone zoneToKeepSelected = null)
        {
            m_zones.ForEach(z =>
            {
                if (z.UIZone != null)
                {
                    // Only the given zone stays selected, and null unselects all of them. Zones
                    // without a shape are skipped.
                    z.UIZone.IsSelected = (z.UIZone == zoneToKeepSelected);
                }
            });
        }

        protected void OnZoneSelected(IShape element)
        {
            if (!m_preventFromUnselect)
            {
                // Selecting one shape unselects the others, unless SelectAll is running.
                UnselectZones(element as NumberRecognitionZone);
            }
        }

        private void AddZone(ZoneObject zone)
        {
            m_zones.Add(zone);
            NotifyNumberOfZonesChanged();
        }
        private void RemoveZone(ZoneObject zone)
        {
            zone.Release();
            m_zones.Remove(zone);
            NotifyNumberOfZonesChanged();
        }

        private void NotifyNumberOfZonesChanged()
        {
            NumberOfZonesChanged();
        }

        private void CreateDebugImages()
        {
            // The directory is emptied before each zone writes its "Reference" image, so files
            // from removed zones do not remain.
            Service.DebugImageControl.Saver.ClearDirectory();
            m_zones.ForEach(z => z.SaveDebugImage("Reference"));
        }
    }
}
