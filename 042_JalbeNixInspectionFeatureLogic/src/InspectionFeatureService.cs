/*
 * Base service for an inspection feature that manages CSV result output, debug image storage and
 * the reference image used for zone editing. Pipeline hooks drive it: job load and a new roll
 * reset the CSV file, activation may create a writer, and a new reference image is turned into
 * display images, optionally undistorted, before zones are rebuilt from settings. Derived classes
 * supply the writer, zone control, debug storage, history and settings. The reference images are
 * static, so all feature services share them.
 */
using Brilato.Core.Inspection;
using NLog;
using JalbeNix.InspectionFeatureLogic.Configuration;
using JalbeNix.InspectionFeatureLogic.Logic;
using JalbeNix.InspectionFeatureLogic.UI;
using JalbeNix.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.IO;
using Brilato.Core.ImageProcessing;
using static JalbeNix.ServiceRegistry.ServiceExtensions;
using Image = Brilato.Core.ImageProcessing.Image;

namespace JalbeNix.InspectionFeatureLogic
{
    public abstract partial class InspectionFeatureService : InspectionTaskService
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// StartCsvLineOnNewRepeat writes a literal ';' rather than reading this field.
        /// </summary>
        protected char m_csvSeparator = ';';
        /// <summary>
        /// Null when no writer exists; RemoveCsvFile disposes it and sets it back to null, and the
        /// CSV methods here skip their work while it is null.
        /// </summary>
        protected CsvFileWriter m_csvWriter;
        /// <summary>
        /// Reused for every repeat; StartCsvLineOnNewRepeat clears it and writes the repeat number
        /// and ok/nok as the first two fields.
        /// </summary>
        protected StringBuilder m_csvEntryBuilder = new StringBuilder();
        protected int m_defectCount = 0;

        /// <summary>
        /// Maps lowercase lookup keys to the header text written into the CSV.
        /// </summary>
        public static Dictionary<string, string> CsvColumnHeaderNames = new Dictionary<string, string>()
        {
            {"repeat", "Repeat"},
            {"inspection", "Inspection"},
            {"zoneid", "ZoneID"},
            {"errorid", "ErrorID"},
            {"data", "Data"},
            {"grading", "Grading" },
            {"deltae", "DeltaE" },
            {"distancemm", "Distance[mm]" }
        };

        /// <summary>
        /// Builds a new list on each call; these two headers match the two fields
        /// StartCsvLineOnNewRepeat writes first.
        /// </summary>
        public static List<string> FixedCsvColumns => new List<string>() { CsvColumnHeaderNames["repeat"], CsvColumnHeaderNames["inspection"] };

        public abstract List<string> DynamicCsvColumns { get; }

        protected abstract EditorWindowBase EditorWindow { get; }

        public abstract DebugImageStorage DebugImageControl { get; protected set; }

        protected abstract ShapeControlBase ZoneControl { get; }

        protected abstract void CreateCsvWriter();

        protected abstract InspectionFeatureSettingsBase Settings { get; }

        public override event Action ZonesAccepted = () => { };

        protected abstract void ClearHistory();

        /// <summary>
        /// Any one condition suffices: default-job storage enabled, production running, or a job
        /// loaded.
        /// </summary>
        public bool DoWriteCsvResults => GlobalSettings.StoreCsvResultsForDefaultJob || m_QLinkProductionService.IsInProduction || StorageService.JobIsLoaded;

        /// <summary>
        /// Static and compared by reference in OnNewReferenceImage to decide whether the cached
        /// display images must be rebuilt.
        /// </summary>
        protected static Bitmap Reference { get; private set; } = null;

        protected static WpfImage ReferenceWpf { get; private set; } = null;

        protected static WpfImage ReferenceWpfCalibrated { get; private set; } = null;

        public override bool HasZones => ZoneControl.CurrentNumberOfZones > 0;

        protected IGlobalInspectionFeatureSettings GlobalSettings => ServiceExtensions.Settings[SettingsType.GlobalInspectionFeature] as IGlobalInspectionFeatureSettings;

        protected IQLinkProductionService m_QLinkProductionService => Services[ServiceType.QLinkProduction] as IQLinkProductionService;

        protected static IStorageService StorageService => Services[ServiceType.Storage] as IStorageService;

        public override void CleanUpCsvDirectory()
        {
            CsvFileWriter.CleanUpDirectory(Path.Combine(CsvFileWriter.ResultsDirectory, Settings.CsvTag));
        }

        public override void RefreshDebugImageSaver()
        {
            DebugImageControl.Refresh();
        }

        public override void RemoveCsvFile()
        {
            if (m_csvWriter == null)
                return;

            try
            {
                m_csvWriter.Dispose();
            }
            catch (Exception ex)
            {
                // Dispose failures are logged rather than rethrown.
                logger.Error(ex, "Csv file dispose error");
            }
            finally
            {
                // Cleared in finally so even a failed dispose leaves no writer behind.
                m_csvWriter = null;
            }
        }

        public override void OnJobLoadFinished(bool doRefreshLiveView)
        {
            ResetCsvFile();
        }

        public override void OnNewRoll()
        {
            m_defectCount = 0;
            ResetCsvFile();
            ClearHistory();
        }

        public override void OnActivateInspection()
        {
            // In production this hook creates no writer; ResetCsvFile on job load or new roll can
            // still create one.
            if (DoWriteCsvResults && !m_QLinkProductionService.IsInProduction)
            {
                CreateCsvWriter();
            }
        }

        public override void OnNewReferenceImage(Bitmap newReference)
        {
            // A disabled feature ignores the new reference entirely, including the zone reload.
            if (!Enabled)
                return;

            Image reInt = null;

            ApplyCalibrationOnZoneData();

            // Reference equality: passing the same Bitmap object again reuses the cached WPF
            // images, while a new Bitmap with identical pixels counts as changed.
            bool referenceImageChanged = Reference != newReference;
            if (referenceImageChanged)
            {
                ReferenceWpf = new WpfImage(new Image(newReference, "temp"));
                // The calibrated view defaults to the uncalibrated one and is replaced only when
                // distortion calibration exists and the editor is set to use calibrated images.
                ReferenceWpfCalibrated = ReferenceWpf;

                if (m_distortionService.Calibrated && GlobalSettings.UseCalibratedImagesInEditor)
                {
                    reInt = new Image(m_distortionService.Undistort(newReference, true, true), "temp");
                    ReferenceWpfCalibrated = new WpfImage(reInt);
                }
                
                Reference = newReference;
            }

            // Zones are rebuilt against both images on every enabled call, changed or not.
            ZoneControl.ZonesFromSettings(ReferenceWpf, ReferenceWpfCalibrated);

            // Debug images are written only when the reference changed; reInt is non-null only if
            // an undistorted image was made in this call, and it is disposed after saving.
            if (DebugImageControl.Saver.DoSave & referenceImageChanged)
            {
                DebugImageControl.Save(newReference, "reference_uncalibrated.bmp");
                if (reInt != null)
                {
                    DebugImageControl.Save(reInt, "reference_calibrated.bmp");
                    reInt.Dispose();
                }
            }
        }

        protected void StartCsvLineOnNewRepeat(int repeatCount, bool isInspectionDefect)
        {
            if (m_csvWriter != null)
            {
                m_csvEntryBuilder.Clear();
                // For repeat 12 with a defect the line starts "12;nok", otherwise "12;ok".
                m_csvEntryBuilder.Append(isInspectionDefect ? string.Format("{0};nok", repeatCount) : string.Format("{0};ok", repeatCount));
            }
        }
        
        protected void ApplyCalibrationToVariableZoneData<T>(List<T> zoneData)
        {
            // Without distortion calibration the zones keep their current coordinates.
            if (!m_distortionService.Calibrated)
                return;
          
            zoneData.ForEach(zd =>
            {
                // Zones that do not implement ICalibratableZone, or already report IsCalibrated,
                // are skipped.
                if (zd is TubeContracts.Inspection.ICalibratableZone czd && !czd.IsCalibrated)
                    czd.SetMillimeterCoordinates();
            });
        }

        private void ResetCsvFile()
        {
            // Only an enabled feature with at least one zone touches the CSV file.
            if (Enabled && HasZones)
            {
                // A new writer is created only for a valid job; otherwise any existing writer is
                // just reset.
                if (CsvFileWriter.IsValidJob)
                {
                    CreateCsvWriter();
                }

                m_csvWriter?.Reset();
            }
        }
    }
}
