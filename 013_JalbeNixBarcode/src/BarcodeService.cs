/*
 * Runs barcode inspection over the zones held by ShapeControl.Instance, one parallel task per
 * zone, and turns their outcomes into a CSV row per repeat, roll-counter entries, lane defect
 * flags and the Inspected event. Initialize reads the zone and system settings and goes on only
 * when both exist, the base initialization succeeds and the licences allow it; only then does it
 * create debug images and subscribe to setting changes that push AutoDetectTiltedCodes into OBR.
 * The editor and result window exist only after StartUI runs while Enabled; before that, the
 * result-window calls that use ?. do nothing. Variable-data regions from the reference are turned
 * into inflated zone data, stored in the zone settings, and rebuilt into live zones when a
 * reference image is present.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using JalbeNix.Barcode.Configuration;
using JalbeNix.Barcode.Data;
using JalbeNix.Barcode.Logic;
using JalbeNix.Barcode.UI;
using JalbeNix.InspectionFeatureLogic;
using JalbeNix.InspectionFeatureLogic.Configuration;
using JalbeNix.InspectionFeatureLogic.Logic;
using JalbeNix.InspectionFeatureLogic.UI;
using JalbeNix.Lanes;
using JalbeNix.MxLib;
using JalbeNix.ServiceRegistry;
using Brilato.Core.Inspection;
using Brilato.Licensing;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Features;
using TubeContracts.Inspection.Features.Barcode;
using TubeContracts.Inspection.RollCounter;
using TubeContracts.QLink;

namespace JalbeNix.Barcode
{
    public class BarcodeService : InspectionFeatureService, IDisposable
    {
        /// <summary>
        /// Starts with an empty handler so raising it needs no subscriber; the arguments are the
        /// per-zone results, the running defect count and the summed processing time in ms.
        /// </summary>
        public event Action<ViewableInspectionResult[], int, double> Inspected = (b, e, i) => { };

        /// <summary>
        /// Maps each zone built from a VDP region to every content string of that region;
        /// OnNewVDPRegions clears and refills it, with the zone object itself as the key.
        /// </summary>
        private Dictionary<BarcodeZoneData, IEnumerable<string>> m_variableData = new Dictionary<BarcodeZoneData, IEnumerable<string>>();

        /// <summary>
        /// Read at construction and again in Initialize; the as cast yields null when the settings
        /// entry is of another type, and Initialize then stops early.
        /// </summary>
        private BarcodeZoneSettings m_barcodeZoneSettings = ServiceExtensions.Settings[SettingsType.BarcodeZones] as BarcodeZoneSettings;
        private BarcodeSystemSettings m_barcodeSystemSettings = ServiceExtensions.Settings[SettingsType.Barcode] as BarcodeSystemSettings;

        /// <summary>
        /// Map the reference data type identifier to the matching barcode type string
        /// </summary>
        private readonly Dictionary<string, string> m_barcodeTypeMapping = new Dictionary<string, string>
        {
            { "qr_code", "QRCode" },
            { "barcode:qr", "QRCode" },
            { "ean_13", "EAN 13" },
            { "barcode:ean13", "EAN 13" },
        };

        /// <summary>
        /// These keys are the same as those of m_barcodeTypeMapping, so each supported type has a
        /// mapping; BarcodeZoneFromVDPRegion lowercases the type before the lookup, and an unmapped
        /// type makes the indexer throw KeyNotFoundException.
        /// </summary>
        public override List<string> SupportedVDPTypes { get; protected set; } = new List<string>
        {
            "qr_code", "ean_13", "barcode:ean13", "barcode:qr"
        };
        private JalbeNix.Barcode.UI.BarcodeEditor m_editor = null;

        public override ServiceType ServiceType => ServiceType.Barcode;

        /// <summary>
        /// Evaluated on each access, so it reflects the current licence state; both the OCR and the
        /// Barcode feature must be enabled.
        /// </summary>
        public override bool Enabled => m_licenseService.IsLicenseFeatureEnabled(Licenses.OCR) && m_licenseService.IsLicenseFeatureEnabled(Licenses.Barcode);

        public override DebugImageStorage DebugImageControl { get; protected set; }
        protected override JalbeNix.InspectionFeatureLogic.Logic.ShapeControlBase ZoneControl => JalbeNix.Barcode.Logic.ShapeControl.Instance;
        protected override JalbeNix.InspectionFeatureLogic.UI.EditorWindowBase EditorWindow => m_editor;

        protected override InspectionFeatureSettingsBase Settings => m_barcodeSystemSettings;

        /// <summary>
        /// Builds a new list on each access, looking up the four header texts in
        /// CsvColumnHeaderNames by key.
        /// </summary>
        public override List<string> DynamicCsvColumns => new List<string>
        {
            CsvColumnHeaderNames["zoneid"],
            CsvColumnHeaderNames["errorid"],
            CsvColumnHeaderNames["data"],
            CsvColumnHeaderNames["grading"],
        };
        
        JalbeNix.Barcode.UI.BarcodeInspectionResultsWindow m_resultWindow = null;
        /// <summary>
        /// Guards the defect mask, time sum and defect flag that the Parallel.For in Inspect
        /// updates from several threads.
        /// </summary>
        private object m_ProcessingLock = new object();

        public override void Initialize()
        {
            // Read again here so Initialize works on the settings present at this call rather than
            // those seen at construction.
            m_barcodeZoneSettings = ServiceExtensions.Settings[SettingsType.BarcodeZones] as BarcodeZoneSettings;
            m_barcodeSystemSettings = ServiceExtensions.Settings[SettingsType.Barcode] as BarcodeSystemSettings;

            if (m_barcodeZoneSettings == null || m_barcodeSystemSettings == null)
            {
                return;
            }

            base.Initialize();
            // When the base leaves Initialized false, no debug images are created and no settings
            // subscription is made.
            if (!Initialized)
            {
                return;
            }

            if (!Enabled)
            {
                return;
            }
            DebugImageControl = new BarcodeDebugImages();

            // Syncs the current value once; later changes arrive through
            // OnBarcodeSystemSettingsPropertyChanged.
            OBR.AutoDetectTiltedCodes = m_barcodeSystemSettings.AutoDetectTiltedCodes;
            // Register to changes in the settings
            m_barcodeSystemSettings.PropertyChanged += OnBarcodeSystemSettingsPropertyChanged;
        }

        /// <summary>
        /// Inspects one repeat of the live image across all zones and returns true if any zone is a
        /// defect; it also writes the CSV line, updates the roll counter and lane flags on a
        /// defect, and raises Inspected.
        /// </summary>
        public bool Inspect(IntPtr liveImagePointer, int repeatIndex, IRollTicketInfo rollTicket, int registrationX, bool rotate, int numberOfUnusedPixelsPerLine, System.Drawing.Size imageSize, long topLine, long rowMask, IFeatureInspectionResults results, bool isInspectionDefect)
        {
            List<ZoneObject> zones = ShapeControl.Instance.Zones;

            bool hasDefect = false;
            var accumulatedTime = 0.0;
            var startIndex = 0;
            var stopIndex = zones.Count;
            // The CSV line uses the 1-based repeat number, so repeatIndex 0 is written as repeat
            // 1.
            StartCsvLineOnNewRepeat(repeatIndex + 1, isInspectionDefect);

            ViewableInspectionResult[] viewableResults = new ViewableInspectionResult[stopIndex];
            FlagedMasks<BarcodeDetectionErrorId> defectiveLanesMask = new FlagedMasks<BarcodeDetectionErrorId>();
            // Each task writes only its own slot of viewableResults, so the array needs no lock;
            // only the shared accumulators below are locked.
            Parallel.For(startIndex, stopIndex, i =>
            {
                // Zone IDs are 1-based: the zone at index 0 gets ID 1.
                var zoneResult = (viewableResults[i] = new ViewableInspectionResult { ID = i + 1 });
                zoneResult.Repeat = repeatIndex + 1;
                zoneResult.RollTicket = rollTicket;
                ZoneObject zoneObject = zones[i];
                zoneObject.ProcessLive(liveImagePointer, registrationX, rotate, numberOfUnusedPixelsPerLine, imageSize, topLine, rowMask, repeatIndex, zoneResult as IBarcodeInspectionResult);
                lock (m_ProcessingLock)
                {
                    if (zoneResult.IsDefect)
                    {
                        //mark the lane for the detection error
                        defectiveLanesMask.Or(zoneResult.DefectCode, zoneObject.LanesMask);
                    }
                    // This sums the per-zone times, so three zones of 10 ms each add up to 30 ms
                    // even when they ran at the same time.
                    accumulatedTime += zoneResult.ProcessingTime_ms;
                    hasDefect |= zoneResult.IsDefect;
                }
            });
            if (m_csvWriter != null)
            {
                // CSV text is appended after the parallel loop, in zone order, because tasks
                // finish in any order; index 0 is written with zone number 1.
                for (var zoneIndex = startIndex; zoneIndex < stopIndex; zoneIndex++)
                {
                    IFeatureInspectionResult barcodeSolution = viewableResults[zoneIndex];
                    m_csvEntryBuilder.Append(barcodeSolution.CreateCsvString(zoneIndex + 1));
                }
            }

            if (hasDefect)
            {
                // Counts defective repeats, not zones: a repeat with three defective zones adds
                // one.
                m_defectCount++;
                m_RollCounter.AddBarcodeResults(viewableResults, repeatIndex);
                // Set lane defect flags
                results.SetZoneResults<BarcodeDetectionErrorId>(viewableResults, stopIndex, defectiveLanesMask);
            }
            // Written for every repeat, with the defect flag passed along, and skipped when no
            // writer exists.
            m_csvWriter?.WriteEntry(m_csvEntryBuilder.ToString(), hasDefect);
            Inspected?.Invoke(viewableResults, m_defectCount, accumulatedTime);
            return hasDefect;
        }

        public void SetOfflineResults(IRollCounterReadService rollCounter, int repeat)
        {
            // The roll counter supplies the stored barcode defects for the given repeat.
            if (IsActive)
            {
                m_resultWindow.SetOfflineData(rollCounter.GetBarcodeDefects(repeat), repeat);
            }
        }

        public void SetOfflineResults(IInspectionResult res, int repeat)
        {
            if (IsActive)
            {
                m_resultWindow.SetOfflineData(res, repeat);
            }
        }

        public override void StopOffline()
        {
            if (Enabled)
            {
                m_resultWindow?.StopOffline();
            }
        }

        public override void SetResultWindowState(ResultWindowState state)
        {
            if (Enabled==false)
            {
                return;
            }
            // A Visible request becomes Hidden when no zones are configured, so the window is not
            // shown empty.
            if(state==ResultWindowState.Visible && BarcodeZoneSettings.Instance.Zones.Count==0)
            {
                state = ResultWindowState.Hidden;
            }

            m_resultWindow?.SetWindowState(state);
        }

        public override void OnRepeatSequenceDiscontinued()
        {
            // Clears every zone's evaluation strategy state; OnInspectionServiceInspectionChanged
            // also calls this.
            ShapeControl.Instance.Zones.ForEach(z => { z.CurrentEvaluationStrategy.Clear(); });
        }

        public override void ClearAllZones()
        {
            if (Enabled)
            {
                // Live zones are removed first; then the zone list in the settings is reset.
                ShapeControl.Instance.RemoveAllZones();
                //update zone list in Settings
                BarcodeZoneSettings.Instance.Zones = null;
            }
        }

        public override void StartUI()
        {
            if (Enabled)
            {
                m_editor = new JalbeNix.Barcode.UI.BarcodeEditor();
                m_resultWindow = new JalbeNix.Barcode.UI.BarcodeInspectionResultsWindow();
            }
        }

        #region IDisposable

        public void Dispose()
        {

            // Removes all zones from the shared ShapeControl.Instance but leaves the settings zone
            // list as it is, unlike ClearAllZones.
            ShapeControl.Instance.RemoveAllZones();
        }

        #endregion


        #region Reference image handling

        /// <summary>
        /// Handle the new VDP barcode zones
        /// </summary>
        protected override void OnNewVDPRegions(List<IVDPRegion> barcodeRegions)
        {
            if(Enabled)
            {
                var settingZones = new List<IBarcodeZoneData>();
                // Cleared first so it holds only the regions of the current reference.
                m_variableData.Clear();
                barcodeRegions.ForEach(b => { settingZones.Add(BarcodeZoneFromVDPRegion(b)); });
                // Replaces the whole zone list in the settings with the zones built from the
                // regions.
                m_barcodeZoneSettings.Zones = settingZones;

                // Without a reference image, the live zones are not rebuilt here.
                if(ReferenceWpf!=null)
                {
                    ShapeControl.Instance.ZonesFromSettings(ReferenceWpf, ReferenceWpfCalibrated);
                }
            }

        }

        private BarcodeZoneData BarcodeZoneFromVDPRegion(IVDPRegion region)
        {
            // Inflate grows every side by this amount: a 100×40 rect with inflate 5 becomes
            // 110×50, with its origin moved by −5, −5; scaledRect is a local struct copy, so
            // region.Rect keeps its size.
            var inflate = m_barcodeSystemSettings.VDPZoneInflate;
            Rect scaledRect = region.Rect;
            scaledRect.Inflate(inflate, inflate);
            var barcodeZone = new BarcodeZoneData
            {
                BarcodeType = m_barcodeTypeMapping[region.Type.ToLower()],
                ZoneRectangle = scaledRect,
                ZoneDataString = region.Content.FirstOrDefault(),
            };
            m_variableData.Add(barcodeZone, region.Content);
            return barcodeZone;
        }

        #endregion

        private void OnBarcodeSystemSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Enabled == false)
            {
                return;
            }
            switch (e.PropertyName)
            {
                case "AutoDetectBarcodeType":
                    //update zone evaluation in all barcode zones
                    ShapeControl.Instance.Zones?.ForEach(z => { z.ProcessReference(); });
                    break;
                case "AutoDetectTiltedCodes":
                    // Pushes the new value into OBR, the same way Initialize does at start.
                    OBR.AutoDetectTiltedCodes = m_barcodeSystemSettings.AutoDetectTiltedCodes;
                    break;
            }
        }

        protected override void OnInspectionServiceInspectionChanged(object sender, InspectionChangedEventArgs args)
        {
            OnRepeatSequenceDiscontinued();
        }

        protected override void CreateCsvWriter()
        {
            // The writer is created only when zones exist, and the number of configured zones is
            // passed with the column lists.
            if (Enabled && HasZones)
            {
                m_csvWriter = new CsvFileWriter(m_barcodeSystemSettings, FixedCsvColumns, DynamicCsvColumns, m_barcodeZoneSettings.Zones.Count);
            }
        }

        protected override void ClearHistory()
        {
            if(m_resultWindow != null)
            {
                m_resultWindow.ClearHistory();
            }
        }

        public override void RecalculateLaneMasks()
        {
            // Rebuilds each zone's lane mask from its inspection rectangle; Inspect ORs these
            // masks into the defect mask for defective zones.
            foreach(var zone in ShapeControl.Instance.Zones)
            {
                Rectangle inspectionRectangle = zone.InspectionRect;
                zone.LanesMask = MaskExtensions.ImageMaskFromRectangle(inspectionRectangle);
            }
        }

        protected override void ApplyCalibrationOnZoneData()
        {
            // Applies calibration to the configured zone data through the base helper.
            ApplyCalibrationToVariableZoneData<IBarcodeZoneData>(m_barcodeZoneSettings.Zones);
        }
    }
}
