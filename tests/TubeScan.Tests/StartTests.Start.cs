using System;
using System.IO;
using AuxiliaryFunctions.IO;
using Brilato.Core;
using Brilato.Core.DistanceMonitoring;
using Brilato.Core.InspectionConfig;
using Brilato.Core.Services;
using Brilato.Core.Services.SerialNumbers;
using Brilato.Core.SystemSettings;
using JalbeNix.Barcode.Configuration;
using JalbeNix.CameraLogic.I2c;
using JalbeNix.CameraStatus;
using JalbeNix.DeltaE.Configuration;
using JalbeNix.EagleView.Settings;
using JalbeNix.EagleView.Settings.CameraImage;
using JalbeNix.EagleView.Settings.StepperMotor;
using JalbeNix.EnhancedZoneInspection.Configuration;
using JalbeNix.InspectionFeatureLogic.Configuration;
using JalbeNix.Lanes;
using JalbeNix.LibraryLoader;
using JalbeNix.NumberRecognition.Configuration;
using JalbeNix.PdfReport.Service;
using JalbeNix.PdfReport.Settings;
using JalbeNix.PdfValidation.BitmapMerge;
using JalbeNix.PdfValidation.Confirmation;
using JalbeNix.PdfValidation.HorizontalDistortion;
using JalbeNix.PdfValidation.PdfHandling;
using JalbeNix.PdfValidation.Validation;
using JalbeNix.QLink;
using JalbeNix.QLink.Services;
using JalbeNix.QLink.Settings;
using JalbeNix.RollMap.Settings;
using JalbeNix.ServiceRegistry;
using JalbeNix.Vision.Services;
using JalbeNix.Vision.Settings;
using PerformanceMonitoring;
using TubeContracts.Configuration;
using TubeHardware;
using TubeScan.Services;
using TubeScan.Settings;
using TubeSystem.Workflow.Archiving;
using CommandLineParser = AuxiliaryFunctions.CommandLineParser;

namespace TubeScan.Tests
{
    /// <summary>
    /// TubeScan's start on an empty config folder, shared with the tests of TubeScan's output folder (TubeScan.Plugins.Tests).
    /// </summary>
    public partial class StartTests
    {
        /// <summary>
        /// As Main and InitializeServices do, with the settings and services that can run under Mono:
        /// left out are those holding WPF types (DefectQueue, DeltaESystem, RollMapColors, DefectCategoryFilter,
        /// BarcodeSystem, NumberRecognitionSystem and ZoneProcessing settings; DistortionUI, ReferenceValidation, MVVM, DeltaE, Barcode,
        /// NumberRecognition, DefectQueue, EnhancedZoneInspection and QLinkProduction services),
        /// InspectionService (its image buffers) and the services and signal classes waiting on these.
        /// The licence read, without a licence, takes a minute under Mono (4096-bit keys); withLicense
        /// false leaves the LicenseService out for tests that don't need it.
        /// </summary>
        internal static void StartOnEmptyConfig(bool withLicense = true)
        {
            // The base path is kept for the whole process; each start gets a configuration folder of its own.
            if (!CommandLineParser.Arguments.Instance["path"].IsSet)
            {
                CommandLineParser.Arguments.Instance.AddArgument("path", 1).EvaluateArguments(new[] { "/path", Path.Combine(Path.GetTempPath(), "TubeScanStart") });
            }
            Directories.SetConfigPath(Path.Combine(Directories.PathBase, Guid.NewGuid().ToString("N"), "RENLATIXConfig"));
            Directory.CreateDirectory(Directories.PathConfig);
            // Main creates the no-job folder; the default order's folder (the roll log's) is taken as present.
            Directory.CreateDirectory(Directories.PathNoJobInJobs);
            Directory.CreateDirectory(Directories.PathDefaultOrder);

            CrashDiagnostic.Init(false);

            SettingsService.Register();
            foreach (var settings in new ISettings[] {
                new CameraDeviceSettings(), new CameraSettings(), new CylindersSettings(),
                new TraversingCameraCalibrationPositions(), new DefectViewEnhancementSettings(), new DistortionOffsetSettings(),
                new QLinkRewinderSettings(), new FlashOffDetectionSettings(), new IOControlSettings(), new AveragingSettings(),
                new RollMapSettings(), new PdfComparisonSettings(), new PdfReportSettings(), new RollSettings(),
                new PlacementSettings(), new LaneZoomToolSettings(), new RegistrationSettings(), new HardwareSettings(),
                new RollCounterSettings(), new DistanceMonitoringSettings(), new QLinkConfiguration(),
                new PerformanceMonitoringSettings(), new ScanModeInspectionSettings(), new ImageAcquisitionSettings(),
                new DeltaEZoneSettings(), new BarcodeZoneSettings(), new NumberRecognitionZoneSettings(),
                new ExtensionSettings(), new StripeCameraSettings(), new InspectionSettings(),
                new PdfComparisonInspectionSettings(), new PdfValidationSystemSettings(), new PdfValidationArticleSettings(),
                new PdfValidationSeparationsAndLayersSettings(), new PdfMaskSeparationsAndLayersSettings(),
                new AutoMatrixMagicWandToolSettings(), new AutoMatrixDetectionSettings(),
                new PdfConfirmationSettings(), new RollManagementSettings(), new WebViewingSettings(),
                new GlobalInspectionFeatureSettings(), new MachineSpeedLogger(), new TextInspectionSettings(),
                new TextureInspectionSettings(), new ClearLabelInspectionSettings(), new LaneDividerSettings(),
                new CameraStatusSettings(), new EnvironmentSettings(), new UserIOSettings(), new UISettings(),
                new CameraBufferOverloadHandlerSettings(), new AutoWasteSettings(), new EagleViewViewWindowSettings(),
                new EagleViewCameraImageSettings(), new EagleViewStepperMotorSettings(), new EagleViewSyncLedsSettings(),
                new EagleViewUserInterfaceSettings(), new SnapshotRecordingSettings(), new IDSCameraSettings(),
                new HRColorInspectionSettings(), new HRDefectInspectionSettings(), new HRLightInspectionSettings(),
                new LRColorInspectionSettings(), new LRDefectInspectionSettings(), new LRLightInspectionSettings(),
                new HRDefectInspectionClearLabelSettings(), new HRDefectInspectionSecondarySettings(),
                new HRDefectInspectionMatrixSettings(), new SharpenVisualSettings(), new MeasurementSettings(),
                new EagleViewIlluminationSettings(), new StrobeIlluminationSettings(), new EdgeDetectionSettings(),
                new DefectViewSettings(), new ZoneSettings(), new BrakingCurveSettings(), new QLinkNetCounterSettings()
            })
            {
                settings.Register();
            }
            GC.KeepAlive(new object[] {
                new CameraService(), new SerialNumberService(), withLicense ? new LicenseService() : null, new AsyncEventQueueService(),
                new QLinkConnectService(), new UserIOConversion(), new StorageService(), new DistortionService(),
                new RollTicketSourceInfoService(), new TicketArchiver(), new WasteRemovalDetection(),
                new TubeScanStatusMessageService(), new PdfReportService(), new PerformanceMonitoringService(),
                new LibraryService(), new LaneService(), new SnapshotLaneService(), new CameraStatusService(),
                new UserControlScaleService(), new ZoneMapService(), new StatisticsService(), new ReplacementService(),
                new IOControlService(), new GlowManagerService(), new RollTicketService(), new QLinkRollService(),
                new ApplicationService(), new FactoryService()
            });
        }
    }
}
