/*
 * Runs number recognition zones against live images, gated by two license features, and feeds the
 * results to CSV output, the roll counter, the result window and the Inspected event. Zones come
 * either from the editor through ShapeControl or from VDP regions, which are inflated and turned
 * into zone settings. Initialize must succeed before inspection: it reloads both settings objects,
 * runs the base setup, then creates the debug image store and listens for system settings changes.
 * StartUI creates the editor and result window only when enabled, so the handlers that use them
 * check for null, for Enabled or for IsActive first.
 */
namespace JalbeNix.NumberRecognition
{
    using Configuration;
    using Data;
    using Logic;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;

    using InspectionFeatureLogic;
    using InspectionFeatureLogic.Configuration;
    using InspectionFeatureLogic.Logic;

    using Brilato.Core.Inspection;

    using Brilato.Licensing;

    using TubeContracts.Configuration;
    using TubeContracts.Inspection;
    using TubeContracts.Inspection.Features;
    using TubeContracts.Inspection.Features.OCR;
    using TubeContracts.Infrastructure;
    using TubeContracts.Enums;
    using TubeContracts.QLink;
	
    using ServiceRegistry;
    using Lanes;
	using UI;

	using InspectionFeatureLogic.UI;
	
    /// <summary>Number recognition service</summary>
    public class NumberRecognitionService : InspectionFeatureService, IDisposable
    {
        #region Members

        /// <summary>
        /// Guards the values shared by the parallel zone loop in Inspect: the defect lane mask, the
        /// summed time and the defect flag.
        /// </summary>
        private readonly object m_ProcessingLock = new object();

        #endregion

        #region Objects

        /// <summary>
        /// Maps each zone built from a VDP region to all of that region's content strings; it is
        /// emptied and refilled on every new set of regions.
        /// </summary>
        readonly Dictionary<NumberRecognitionZoneData, IEnumerable<string>> m_variableData = new Dictionary<NumberRecognitionZoneData, IEnumerable<string>>();
        /// <summary>
        /// Read once at construction and again in Initialize, which also stops initialization when
        /// either cast yields null.
        /// </summary>
        NumberRecognitionZoneSettings m_numberRecognitionZoneSettings = ServiceExtensions.Settings[SettingsType.NumberRecognitionZones] as NumberRecognitionZoneSettings;
        NumberRecognitionSystemSettings m_numberRecognitionSystemSettings = ServiceExtensions.Settings[SettingsType.NumberRecognition] as NumberRecognitionSystemSettings;

        NumberRecognitionEditor m_editor;
        NumberRecognitionResultsWindow m_resultWindow;

        #endregion

        #region Events

        /// <summary>Event is invoked after an image is processed</summary>
        public event Action<ViewableInspectionResult[], int, double> Inspected = (b, e, f) => { };

        /// <summary>Event is invoked when zones are accepted</summary>
        public override event Action ZonesAccepted = () => { };

        #endregion

        #region Properties

        /// <summary>Gets the service type</summary>
        public override ServiceType ServiceType
        {
            get
            {
                return ServiceType.NumberRecognition;
            }
        }

        /// <summary>Gets whether this service is enabled</summary>
        public override bool Enabled
        {
            get
            {
                // Both the number recognition and the live license features must be on; if either
                // is off, most public methods return early or do nothing.
                return m_licenseService.IsLicenseFeatureEnabled(Licenses.NumberRecognition)
                    && m_licenseService.IsLicenseFeatureEnabled(Licenses.Live);
            }
        }

        /// <summary>Gets the zone control</summary>
        protected override ShapeControlBase ZoneControl
        {
            get
            {
                return ShapeControl.Instance;
            }
        }

        /// <summary>Gets the editor window</summary>
        protected override EditorWindowBase EditorWindow
        {
            get
            {
                return m_editor;
            }
        }

        /// <summary>Gets the inspection feature service settings</summary>
        protected override InspectionFeatureSettingsBase Settings
        {
            get
            {
                return m_numberRecognitionSystemSettings;
            }
        }

        /// <summary>Get the supported vdp types</summary>
        public override List<string> SupportedVDPTypes { get; protected set; } = new List<string> { "text" };

        /// <summary>
        /// A new list on each get, holding the header names looked up under the keys zoneid,
        /// errorid and data.
        /// </summary>
        public override List<string> DynamicCsvColumns
        {
            get
            {
                return new List<string>()
                    {
                        CsvColumnHeaderNames["zoneid"],
                        CsvColumnHeaderNames["errorid"],
                        CsvColumnHeaderNames["data"]
                    };
            }
        }

        public override DebugImageStorage DebugImageControl { get; protected set; }

        #endregion

        #region Public
        
        public override void Initialize()
        {
            m_numberRecognitionZoneSettings = ServiceExtensions.Settings[SettingsType.NumberRecognitionZones] as NumberRecognitionZoneSettings;
            m_numberRecognitionSystemSettings = ServiceExtensions.Settings[SettingsType.NumberRecognition] as NumberRecognitionSystemSettings;

            // Returns before base initialization when either settings object is missing, so no
            // debug images or settings listener are set up.
            if (m_numberRecognitionZoneSettings == null || m_numberRecognitionSystemSettings == null) return;

            base.Initialize();

            // Base initialization may fail, or the license may be off; in both cases the service
            // stays without debug images or a settings listener.
            if (!Initialized || !Enabled)
                return;

            DebugImageControl = new NumberingDebugImages();

            // Lets changes to the result string display and to the blink interval reach the zone
            // drawings and the editor while the service runs.
            m_numberRecognitionSystemSettings.PropertyChanged += OnNumberRecognitionSystemSettingsPropertyChanged;
        }


        /// <summary>Inspects a live image</summary>
        /// <param name="liveImagePointer">Pointer to the live image buffer</param>
        /// <param name="repeatIndex">The current repeat index</param>
        /// <param name="rollTicket">The roll ticket info</param>
        /// <param name="registrationX">The registration value</param>
        /// <param name="rotate">Do the registration up/down?</param>
        /// <param name="numberOfUnusedPixelsPerLine">Number of unused pixels per line at the end of the image</param>
        /// <param name="imageSize">The size of the image</param>
        /// <param name="topLine">The top line of the image</param>
        /// <param name="rowMask">The row mask of the image</param>
        /// <param name="results">The inspection results for this image</param>
        /// <param name="isInspectionDefect">Inspection status for this image</param>
        /// <returns>The defect status</returns>
        public bool Inspect(
                            IntPtr liveImagePointer,
                            int repeatIndex,
                            IRollTicketInfo rollTicket,
                            int registrationX,
                            bool rotate,
                            int numberOfUnusedPixelsPerLine,
                            System.Drawing.Size imageSize,
                            long topLine,
                            long rowMask,
                            IFeatureInspectionResults results,
                            bool isInspectionDefect)
        {
            // Zone i in this list produces result i, and the result ID and CSV index are i + 1;
            // with no zones the loop runs zero times and the image counts as free of defects.
            var zones = ShapeControl.Instance.Zones;
            var hasDefect = false;
            double accumulatedTime = 0;

            var from = 0;
            var to = zones.Count;

            // Repeat numbers are 1-based in the CSV and in the results, hence the + 1 here and
            // below.
            StartCsvLineOnNewRepeat(repeatIndex + 1, isInspectionDefect);

            var viewableResults = new ViewableInspectionResult[to];
            var defectiveLanesMask = new FlagedMasks<NumberRecognitionErrorId>();

            // Each zone writes only its own slot in viewableResults, so the array needs no lock;
            // only the shared totals below do.
            Parallel.For(from,
                         to,
                         i =>
                         {
                             viewableResults[i] = new ViewableInspectionResult { ID = i + 1 };
                             var curResult = viewableResults[i];
                             curResult.Repeat = repeatIndex + 1;
                             curResult.RollTicket = rollTicket;
                             var zone = zones[i];
                             zone.ProcessLive(liveImagePointer,
                                              registrationX,
                                              rotate,
                                              numberOfUnusedPixelsPerLine,
                                              imageSize,
                                              topLine,
                                              rowMask,
                                              repeatIndex,
                                              curResult);

                             // The lock makes the mask OR and the two updates atomic across zones.
                             // The time is a sum of per-zone times, not wall time: zones taking 4,
                             // 5 and 6 ms give 15 ms even if they ran at once.
                             lock (m_ProcessingLock)
                             {
                                 if (curResult.IsDefect)
                                 {
                                     // Adds the zone's lane mask under its defect code, so the
                                     // combined mask shows which lanes failed and with which
                                     // error.
                                     defectiveLanesMask.Or(curResult.DefectCode, zone.LanesMask);
                                 }

                                 accumulatedTime += curResult.ProcessingTime_ms;
                                 hasDefect |= curResult.IsDefect;
                             }
                         });

            // CSV text is built after the parallel loop so zones are appended in ascending order
            // whatever order the threads finished in.
            if (m_csvWriter != null)
            {
                for (int i = from; i < to; i++)
                {
                    INumberRecognitionResult curResult = viewableResults[i];
                    m_csvEntryBuilder.Append(curResult.CreateCsvString(i + 1));
                }
            }

            // The defect count rises by one per defective image, not per defective zone; roll
            // counter and inspection results are only fed when at least one zone failed.
            if (hasDefect)
            {
                m_defectCount++;
                m_RollCounter.AddNumberRecognitionResults(viewableResults, repeatIndex);
                results.SetZoneResults(viewableResults, to, defectiveLanesMask);
            }

            // The line is written for every image; the defect flag is passed along with it.
            m_csvWriter?.WriteEntry(m_csvEntryBuilder.ToString(), hasDefect);
            // Raised after every image, defective or not, with all zone results, the running
            // defect count and the summed zone time.
            Inspected?.Invoke(viewableResults, m_defectCount, accumulatedTime);
            return hasDefect;
        }

        public void SetOfflineResults(IRollCounterReadService rollCounter, int repeat)
        {
            // Loads the defects stored in the roll counter for this repeat into the result window;
            // nothing happens unless the service is active.
            if (this.IsActive)
            {
                m_resultWindow.SetOfflineData(rollCounter.GetNumberRecognitionDefects(repeat), repeat);
            }
        }

        public void SetOfflineResults(IInspectionResult res, int repeat)
        {
            if (this.IsActive)
            {
                // Same as the other overload, but the results come directly from an inspection
                // result.
                m_resultWindow.SetOfflineData(res, repeat);
            }
        }

        public override void StopOffline()
        {
            if(Enabled)
            {
                // The window may still be null when StartUI has not created it, hence the null
                // check.
                m_resultWindow?.StopOffline();
            }
        }

        #region IInspector

        /// <summary>Sets the result window state</summary>
        /// <param name="state">The state</param>
        public override void SetResultWindowState(ResultWindowState state)
        {
            if (!Enabled) return;

            // A visible request with no configured zones is turned into hidden, so an empty result
            // window is never shown.
            if (state == ResultWindowState.Visible && NumberRecognitionZoneSettings.Instance.Zones.Count == 0)
                state = ResultWindowState.Hidden;

            m_resultWindow?.SetWindowState(state);
        }

        /// <summary>Removes all zones and clears the settings</summary>
        public override void ClearAllZones()
        {
            ShapeControl.Instance.RemoveAllZones();
            // Zones are set to null rather than to an empty list after the shapes are removed.
            NumberRecognitionZoneSettings.Instance.Zones = null;
        }

        /// <summary>Called when repeat sequence is discontinued</summary>
        public override void OnRepeatSequenceDiscontinued()
        {
            // Clears each zone's evaluation state so the next image does not build on results from
            // a broken repeat sequence.
            foreach (var z in ShapeControl.Instance.Zones)
                z.CurrentEvaluationStrategy.Clear();
        }
        public override void StartUI()
        {
            if (Enabled)
            {
                // Editor and result window exist only when enabled; otherwise EditorWindow returns
                // null and the window-related methods do nothing.
                m_editor = new NumberRecognitionEditor();
                m_resultWindow = new NumberRecognitionResultsWindow();
            }
        }
        #endregion

        /// <summary>Removes all zones</summary>
        public void Dispose()
        {
            ShapeControl.Instance.RemoveAllZones();
        }

        #endregion

        #region Protected

        protected override void OnNewVDPRegions(List<IVDPRegion> numberingRegions)
        {
            if (Enabled)
            {
                // Rebuilds the whole zone list from the regions, replacing the previous zone
                // settings and the region content map together.
                var settingZones = new List<INumberRecognitionZoneData>();
                m_variableData.Clear();
                numberingRegions.ForEach(b => settingZones.Add(NumberingZoneFromVDPRegion(b)));
                m_numberRecognitionZoneSettings.Zones = settingZones;
                // Without a reference image the settings are updated but the drawn zones are not
                // rebuilt from them.
                if (ReferenceWpf != null)
                {
                    ShapeControl.Instance.ZonesFromSettings(ReferenceWpf, ReferenceWpfCalibrated);
                }
            }
        }

        private NumberRecognitionZoneData NumberingZoneFromVDPRegion(IVDPRegion region)
        {
            // The region rectangle is grown by the configured inflate value in both directions
            // before it becomes the zone area.
            var inflate = m_numberRecognitionSystemSettings.VDPZoneInflate;
            var rect = region.Rect;
            rect.Inflate(inflate, inflate);
            var z = new NumberRecognitionZoneData()
            {
                ZoneRectangle = rect,
                ZoneDataString = region.Content.FirstOrDefault()
            };
            m_variableData.Add(z, region.Content);
            return z;
        }
        #endregion

        #region Private
        private void OnNumberRecognitionSystemSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Enabled)
                return;

            switch (e.PropertyName)
            {
                // Redraws the result strings on all zones when their visibility setting changes.
                case nameof(NumberRecognitionSystemSettings.ShowResultString):
                    {
                        ShapeControl.Instance.DrawResultStrings();
                        break;
                    }
                case nameof(NumberRecognitionSystemSettings.ResultStringBlinkInterval_ms):
                    {
                        // Forwards the new blink interval to the editor.
                        m_editor.SetBlinkInterveral(m_numberRecognitionSystemSettings.ResultStringBlinkInterval_ms);
                        break;
                    }
            }
        }
        public override void OnActivateInspection()
        {
            // Refreshes each zone's decoding image info before the base activation runs.
            ShapeControl.Instance.Zones.ForEach(z => z.UpdateDecodingImageInfo());
            base.OnActivateInspection();
        }
        protected override void OnInspectionServiceInspectionChanged(object sender, InspectionChangedEventArgs args)
        {
            // A change of inspection is handled like a broken repeat sequence: every zone's
            // evaluation state is cleared.
            OnRepeatSequenceDiscontinued();
        }

        protected override void CreateCsvWriter()
        {
            // No writer is created when disabled or without zones; Inspect then skips all CSV work
            // because m_csvWriter stays null.
            if (Enabled && HasZones)
            {
                m_csvWriter = new CsvFileWriter(
                    m_numberRecognitionSystemSettings,
                    FixedCsvColumns,
                    DynamicCsvColumns,
                    m_numberRecognitionZoneSettings.Zones.Count);
            }
        }

        protected override void ClearHistory()
        {
            if (m_resultWindow != null)
                m_resultWindow.ClearHistory();
        }
        protected override void ApplyCalibrationOnZoneData()
        {
            // Applies calibration to the zone data held in the zone settings.
            ApplyCalibrationToVariableZoneData(m_numberRecognitionZoneSettings.Zones);
        }

        public override void RecalculateLaneMasks()
        {
            foreach (var zone in ShapeControl.Instance.Zones)
            {
                var rect = zone.InspectionRect;
                // Lane masks come from each zone's inspection rectangle; Inspect uses them to mark
                // defective lanes, so call this after zone rectangles change.
                zone.LanesMask = MaskExtensions.ImageMaskFromRectangle(rect);
            }
        }
        #endregion
    }
}
