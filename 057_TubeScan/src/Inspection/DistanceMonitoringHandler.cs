/*
 * Couples the DistanceMonitoring singleton to the inspection lifecycle. It starts measurement and
 * CSV logging when inspection is activated and stops them on deactivation. On a new roll it resets
 * the CSV file and the result history, and for each repeat it runs a measurement and passes any
 * result to the main object's repeat inspection. All these methods share the ResultsWindow, which
 * CreateResultsWindow must create before monitoring is enabled, because Inspect, StopOffline and
 * ShowMeasurementResults use it without a null check.
 */
using AuxiliaryFunctions;
using Brilato.Core.DistanceMonitoring;
using Brilato.Core.Inspection;
using JalbeNix.InspectionFeatureLogic;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeForms;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace TubeScan.Inspection
{
    class DistanceMonitoringHandler
    {
        // ################# Fields ##############################################

        private readonly DistanceMonitoring                 m_distanceMonitoring = DistanceMonitoring.Instance;
        private readonly MeasurementSettings                m_MeasurementSettings =
                                                                ServiceExtensions.Settings[SettingsType.Measurement] as MeasurementSettings;
        private readonly IRollCounterWriteService           m_RollCounter;
        private readonly TubeScanMain                       m_tubeScan;

        // ################# Constructors ########################################

        public DistanceMonitoringHandler(TubeScanMain tubeScan)
        {
            m_tubeScan = tubeScan;
            m_RollCounter = ServiceExtensions.Services[ServiceType.RollCounter] as IRollCounterWriteService;
        }

        // ################# Properties ##########################################

        
        public nqMeasurementResults ResultsWindow { get; private set; }


        public bool IsActive => m_distanceMonitoring.IsActive;

        /// <summary>
        /// Builds a new list on every get from three header names looked up by key; Start and
        /// ResetCsvFile both receive it, so a reset file keeps the same columns.
        /// </summary>
        public static List<string> DynamicCsvColumns => new List<string>
                {
                    InspectionFeatureService.CsvColumnHeaderNames["zoneid"],
                    InspectionFeatureService.CsvColumnHeaderNames["errorid"],
                    InspectionFeatureService.CsvColumnHeaderNames["distancemm"]
                };


        private List<MeasurementData> Zones => m_MeasurementSettings.MeasurementZones;

        // ################# Methods #############################################

        public void CreateResultsWindow()
        {
            // Disposes any earlier window before replacing it, so calling this again does not
            // leave the old window alive.
            ResultsWindow?.Dispose();
            ResultsWindow = new nqMeasurementResults(271, nqConst.MinimizedWindowIconTop, 64);
        }

        public void OnNewRoll()
        {
            m_distanceMonitoring.ResetCsvFile(InspectionFeatureService.FixedCsvColumns, DynamicCsvColumns);
            if (ResultsWindow != null) 
                ResultsWindow.ClearHistory();
        }

        /// <summary>
        /// The window is first shown through ShowMeasurementResults and then hidden again when
        /// keepWindowState is true.
        /// </summary>
        public void OnActivateInspection(Form owner, System.Action refreshMeasurementDataAction, bool keepWindowState)
        {
            m_distanceMonitoring.Start(InspectionFeatureService.FixedCsvColumns, DynamicCsvColumns);
            ShowMeasurementResults(owner, true, refreshMeasurementDataAction);
            if (keepWindowState) 
                ResultsWindow?.Hide();
        }

       
        public void StopOffline()
        {
            // Leaves the window untouched while monitoring is disabled.
            if (m_distanceMonitoring.Enabled)
                ResultsWindow.Offline = false;
        }

        
        public void RemoveCsvFile()
        {
            m_distanceMonitoring.RemoveCsvFile();
        }

        public void OnDeactivateInspection()
        {
            // Stopping and disabling the window happen only while monitoring is enabled; otherwise
            // this call does nothing.
            if (m_distanceMonitoring.Enabled)
            {
                m_distanceMonitoring.Stop();
                ResultsWindow?.Disable();
            }
        }

        public void CleanUpCsvDirectory()
        {
            // Cleans only the subdirectory named by the distance-monitoring CSV tag under the
            // results directory.
            CsvFileWriter.CleanUpDirectory(Path.Combine(CsvFileWriter.ResultsDirectory , Brilato.Core.SystemSettings.DistanceMonitoringCsvWriterSettings.Instance.CsvTag));
        }

        /// <summary>
        /// Returns true only when a measurement result was produced and forwarded; it returns false
        /// when monitoring is disabled or no result is set.
        /// </summary>
        public bool Inspect(TubeContracts.Inspection.IRepeatSettings repeatSettings,
                            TubeContracts.Inspection.Buffers.IExclusiveNativeSnapshotBuffer liveImage,
                            int repeatIndex, int registrationX, bool isInspectionDefect,
                            TubeContracts.Inspection.Features.IFeatureInspectionResults featureResults)
        {
            if (!DistanceMonitoring.Instance.Enabled)
                return false;

            ResultsWindow.HideDefects = false;
            ResultsWindow.CurrentRepeat = repeatIndex;

            var result = DistanceMonitoring.Instance.DoMeasure(liveImage, repeatIndex, registrationX,
                                                               isInspectionDefect, featureResults);
            if (result.IsSet())
                {
                    // The forwarded results come from featureResults.Measurement, which DoMeasure
                    // received, not from the returned result.
                    m_tubeScan.m_RepeatInspection.OutputMeasurementResult(repeatSettings, featureResults.Measurement.Results,
                                                                      isInspectionDefect, repeatIndex);
                    return true;
                }

                // With no result, an empty mask replaces the defect mask so no measurement failure
                // stays flagged for this repeat, and the window's defect count is synced from the
                // roll counter.
                featureResults.Measurement.DefectMask = new TubeContracts.Inspection.FlagedMasks<TubeContracts.Enums.MeasurementFailure>();
                ResultsWindow.MeasurementDefectCount = m_RollCounter.MeasurementDefectCount;

            return false;
        }

        private void ShowMeasurementResults(Form owner, bool drawMeasurementDataOnReferenceImage, System.Action refreshMeasurementDataAction)
        {
            if (!m_distanceMonitoring.Enabled)
                return;

            var zones = Zones;
            // Returns early when the window is already visible or no zones are configured, so
            // Enable runs at most once per showing.
            if (ResultsWindow.Visible || zones == null || zones.Count < 1)
                return;

            ResultsWindow.Enable(owner);

            // The refresh action runs only after the window is enabled; OnActivateInspection
            // always passes true for the drawing flag.
            if (drawMeasurementDataOnReferenceImage && refreshMeasurementDataAction != null)
                refreshMeasurementDataAction();
        }
    }
}
