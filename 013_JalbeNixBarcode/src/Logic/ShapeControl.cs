/*
 * Keeps one shared list of barcode zones and coordinates their selection, group movement and
 * saving to and loading from settings. Each zone pairs configuration data and a reference image
 * with an on-screen shape, which may be absent. Zones are built either from an image control with
 * a shape or from reference images without one, and both paths go through AddZone, which raises
 * NumberOfZonesChanged. Loading from settings removes every zone, recreates them, recalculates
 * lane masks and rewrites debug images, while saving writes each zone's refreshed data back into
 * the zone settings. Selection state is held in each shape's IsSelected flag, not in this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ImageUI.WpfControls;
using ImageUI.WpfControls.Shapes;
using Brilato.Core.ImageProcessing;
using JalbeNix.Barcode.Configuration;
using JalbeNix.Barcode.UI;
using JalbeNix.InspectionFeatureLogic.Logic;
using JalbeNix.ServiceRegistry;
using TubeContracts.Inspection.Features.Barcode;

namespace JalbeNix.Barcode.Logic
{
    public class ShapeControl : JalbeNix.InspectionFeatureLogic.Logic.ShapeControlBase
    {
        /// <summary>
        /// List order sets the indexes returned by GetIndexOfZone and the order in which zone data
        /// is written back to settings.
        /// </summary>
        protected List<ZoneObject> m_Zones = new List<ZoneObject>();

        /// <summary>
        /// Starts with an empty handler, so raising the event with no subscribers still runs
        /// without a null delegate.
        /// </summary>
        public event Action NumberOfZonesChanged = new Action(() => { });
        public event Action<bool> OnSelectedZonesChanged = new Action<bool>((bool b) => { });

        /// <summary>
        /// Set only while SelectAll runs, so that OnZoneSelected does not narrow the selection down
        /// to a single zone in the meantime.
        /// </summary>
        private bool m_PreventFromUnselect;
        /// <summary>
        /// The zone that was selected before SelectAll, which SelectSavedOrNone restores;
        /// RemoveSelected clears it because that zone may have just been removed.
        /// </summary>
        private ZoneObject m_SelectedSaved;

        private static ShapeControl instance;

        public static ShapeControl Instance
        {
            get
            {
                // Created on first access and reused after that.
                return instance ?? (instance = new ShapeControl());
            }
        }

        #region Access

        public List<ZoneObject> Zones
        {
            get
            {
                return m_Zones;
            }
        }

        public ZoneObject Selected
        {
            get
            {
                // Returns the first selected zone in list order, or null when none is selected.
                return m_Zones.Where((z) => {
                    return z.UIZone.IsSelected;
                }).FirstOrDefault<ZoneObject>();
            }
        }

        public int NextID
        {
            get
            {
                // Count plus one, so with 3 zones the next ID is 4.
                return m_Zones.Count + 1;
            }
        }

        public BarcodeSystemSettings Settings
        {
            get
            {
                // The as cast yields null when the registry entry is not BarcodeSystemSettings.
                return ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.Barcode] as BarcodeSystemSettings;
            }
        }

        public BarcodeZoneSettings ZoneSettings
        {
            get
            {
                return ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.BarcodeZones] as BarcodeZoneSettings;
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
                return m_Zones.Count;
            }
        }

        public BarcodeService Service
        {
            get
            {
                return ServiceAccess.BarcodeService as BarcodeService;
            }
        }

        public override bool HasOneSelectedZone
        {
            get
            {
                return m_Zones.Count((z) => {
                    return z.UIZone.IsSelected;
                }) == 1;
            }
        }

        #endregion

        #region Set and Get

        public void CreateZone(ImageControl imageControl, JalbeNix.Barcode.UI.BarcodeZone uiZone, JalbeNix.Barcode.Configuration.BarcodeZoneData zoneData, bool doSelect = false, bool doCreateZoneData = false)
        {
            // Lets a drag on one shape move every selected zone through MoveSelectedZones.
            uiZone.Handler.OnMoveWithOffset = new Action<System.Windows.Vector, FrameworkElementBase>(MoveSelectedZones);

            // New data is made only when none is passed and creation is requested; otherwise a
            // null zoneData passes through unchanged.
            if (zoneData == null && doCreateZoneData)
                zoneData = new JalbeNix.Barcode.Configuration.BarcodeZoneData();

            // The reference image wraps the control's current source, read as a WriteableBitmap.
            var zone = new ZoneObject(uiZone, zoneData, new WpfImage(imageControl.Source as System.Windows.Media.Imaging.WriteableBitmap));

            AddZone(zone);

            // With doSelect the new zone becomes the only selected one; without it every zone is
            // unselected.
            UnselectZones(doSelect == false ? null : uiZone);
        }

        public void CreateZoneWithoutUI(WpfImage reference, WpfImage referenceCalibrated, BarcodeZoneData zoneData)
        {
            var zone = new ZoneObject(reference, referenceCalibrated, zoneData);

            AddZone(zone);
        }

        public void UpdateGridPositions()
        {
            m_Zones.ForEach((s) => {
                s.UIZone?.UpdateLabelPosition();
                s.UIZone?.PlaceGrips();
            });
        }

        public void ZonesToSettings()
        {
            // Lane masks are recalculated before each zone refreshes its data.
            Service.RecalculateLaneMasks();

            var zones = new List<IBarcodeZoneData>();
            m_Zones.ForEach((z) =>
            {
                z.UpdateZoneData();
                zones.Add(z.ZoneData);
            });

            CreateDebugImages();

            // Replaces the stored zone list as a whole, in m_Zones order.
            ZoneSettings.Zones = zones;
        }

        public override void ZonesFromSettings(ImageControl imageControl)
        {
            // Each zone is created through BarcodeControl.CreateZone, so imageControl is cast to
            // BarcodeControl here.
            ZonesFromSettings(() =>
            {
                ZoneSettings.Zones.ForEach((z) => {
                    (imageControl as Barcode.UI.BarcodeControl).CreateZone(z as JalbeNix.Barcode.Configuration.BarcodeZoneData);
                });
            });

            Service.RecalculateLaneMasks();

            // Labels and grips are placed only after all zones exist.
            UpdateGridPositions();

            CreateDebugImages();
        }

        public override void ZonesFromSettings(WpfImage referenceImage, WpfImage referenceImageCalibrated)
        {
            ZonesFromSettings(() =>
            {
                ZoneSettings.Zones.ForEach((z) => {
                    CreateZoneWithoutUI(referenceImage, referenceImageCalibrated, z as JalbeNix.Barcode.Configuration.BarcodeZoneData);
                });
            });

            Service.RecalculateLaneMasks();

            CreateDebugImages();
        }

        public void MoveSelectedZones(System.Windows.Vector offset, FrameworkElementBase element)
        {
            var selected = GetSelectedZones();
            if (selected.Count == 0)
                return;

            var validOffsets = new System.Collections.Generic.List<System.Windows.Vector>();
            selected.ForEach((z) => {
                validOffsets.Add(z.UIZone.GetValidOffset(offset));
            });

            // The most restrictive zone sets the offset for the whole group. Example: for a
            // requested X of 10 where zones allow 10 and 4, Min gives 4. For -10 where zones allow
            // -10 and -3, Max gives -3.
            var validOffsetX = (offset.X < 0) ?
                validOffsets.Max(v => v.X) :
                validOffsets.Min(v => v.X);

            var validOffsetY = (offset.Y < 0) ?
                validOffsets.Max(v => v.Y) :
                validOffsets.Min(v => v.Y);

            var validOffset = new System.Windows.Vector(validOffsetX, validOffsetY);

            // Move all selected zones with the one valid offset
            selected.ForEach((z) => {
                z.UIZone.Move(validOffset);
            });
        }

        public int GetIndexOfZone(ZoneObject zoneObject)
        {
            return m_Zones.IndexOf(zoneObject);
        }

        public List<ZoneObject> GetSelectedZones()
        {
            return m_Zones.Where((z) => {
                return z.UIZone.IsSelected;
            }).ToList();
        }

        public void ProcessSelected()
        {
            var selectedZones = GetSelectedZones();
            if (selectedZones.Count > 0)
            {
                selectedZones.ForEach((z) => {
                    z.NewFromReference(false);
                });
            }
        }

        #endregion

        #region GUI

        private void HandleAllZonesSelectedButtonState()
        {
            var allZonesCount = Zones.Count();
            var allZonesSelectedCount = Zones.Count((z) =>
            {
                return z.UIZone.IsSelected;
            });

            // True only when every zone is selected and there are at least two zones, so 1 of 1
            // selected gives false.
            ViewModel.Instance.HasAllZonesSelected = allZonesSelectedCount == allZonesCount && allZonesCount > 1 ? true : false;
        }

        private void ZonesFromSettings(Action action)
        {
            // Zones are cleared first, so null settings leave the list empty rather than stale.
            RemoveAllZones();

            if (ZoneSettings.Zones == null)
                return;

            action?.Invoke();          
        }

        public void RemoveAllZones()
        {
            // Selection is cleared before the zones are released and their shapes removed.
            UnselectZones();

            m_Zones.ForEach((z) => {
                z.Release();
                z.UIZone?.RemoveMySelf();
            });

            m_Zones.Clear();

            NotifyNumberOfZonesChanged();
        }

        public void RemoveSelected(ImageControl imageControl)
        {
            // ToList takes a copy first, because RemoveZone changes m_Zones while the loop runs.
            m_Zones.Where((z) => {
                return z.UIZone.IsSelected;
            }).ToList()
            .ForEach((s) =>
            {
                s.UIZone.RemoveMySelf();
                RemoveZone(s);
            });

            m_SelectedSaved = null;
        }

        public void SelectAll()
        {
            // Remembers the single selected zone before everything is selected, for
            // SelectSavedOrNone.
            m_SelectedSaved = Selected;

            m_PreventFromUnselect = true;

            m_Zones.ForEach((z) => {
                z.UIZone.IsSelected = true;
            });

            m_PreventFromUnselect = false;
        }

        public void SelectSavedOrNone()
        {
            // When nothing was saved, null is passed and every zone ends up unselected.
            UnselectZones(m_SelectedSaved?.UIZone);
        }

        public void UnselectZones(JalbeNix.Barcode.UI.BarcodeZone zoneToKeepSelected = null)
        {
            m_Zones.ForEach((z) => {

                if (z.UIZone != null)
                    z.UIZone.IsSelected = z.UIZone == zoneToKeepSelected ? true : false;
            });
        }

        protected void OnZoneSelected(IShape element)
        {
            if (m_PreventFromUnselect == false)
                UnselectZones(element as JalbeNix.Barcode.UI.BarcodeZone);
        }

        #endregion

        #region Private

        private void AddZone(ZoneObject zone)
        {
            m_Zones.Add(zone);

            NotifyNumberOfZonesChanged();
        }

        private void RemoveZone(ZoneObject zone)
        {
            // The zone is released before it leaves the list and listeners are told the count
            // changed.
            zone.Release();

            m_Zones.Remove(zone);

            NotifyNumberOfZonesChanged();
        }

        private void NotifyNumberOfZonesChanged()
        {
            NumberOfZonesChanged?.Invoke();
        }

        private void CreateDebugImages()
        {
            // The debug directory is emptied, then one "Reference" image is saved for each current
            // zone.
            Service.DebugImageControl.Saver.ClearDirectory();

            m_Zones.ForEach((z) => {
                z.SaveDebugImage("Reference");
            });
        }

        #endregion
    }
}
