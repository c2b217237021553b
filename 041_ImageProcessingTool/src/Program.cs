/*
 * Starts the image processing tool. It parses the command-line options, registers the settings and
 * services, and then runs the main form until that form closes. After the form closes it unloads
 * libraries through the library service. All registration and initialization finish before
 * FormMain is constructed, because RegisterServices runs before Application.Run is evaluated.
 */
using System;
using System.Windows.Forms;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.NullServices;
using Brilato.Core.SystemSettings;
using Brilato.Core;
using PerformanceMonitoring;
using Brilato.Core.InspectionConfig;
using Brilato.Core.Services;
using JalbeNix.CameraLogic.I2c;
using JalbeNix.CameraStatus;
using JalbeNix.LibraryLoader;
using JalbeNix.PdfValidation.HorizontalDistortion;
using JalbeNix.Vision.Services;
using JalbeNix.Vision.Settings;
using AuxiliaryFunctions.CommandLineParser;
using JalbeNix.EagleView.Settings;
using JalbeNix.EagleView.Settings.CameraImage;
using JalbeNix.EagleView.Settings.StepperMotor;

namespace ImageProcessingTool
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Options are declared before EvaluateArguments, so the arguments are parsed against
            // these two names.
            Arguments.Instance
                .AddArgument("configpath", 1)
                .AddArgument("NoDistortion")
                .EvaluateArguments(args);

            // SetCompatibleTextRenderingDefault must be called before the first window of the
            // application is created; otherwise WinForms throws. That is why both calls come
            // before FormMain.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            RegisterServices();

            Application.Run(new FormMain());

            // This runs only after the main form has closed and Application.Run has returned
            // normally.
            ServiceAccess.LibraryService.UnloadLibraries();
        }

        /// <summary>
        /// The settings and services the tool and its cameras read.
        /// </summary>
        internal static void RegisterServices()
        {
            // The settings service is registered before any settings object is added through
            // ISettingsExtensions.
            SettingsService.Register();
            ISettingsExtensions.Register(new HardwareSettings());
            ISettingsExtensions.Register(new CameraSettings());
            ISettingsExtensions.Register(new EagleViewViewWindowSettings());
            ISettingsExtensions.Register(new EagleViewCameraImageSettings());
            ISettingsExtensions.Register(new EagleViewStepperMotorSettings());
            ISettingsExtensions.Register(new EagleViewSyncLedsSettings());
            ISettingsExtensions.Register(new EagleViewUserInterfaceSettings());
            ISettingsExtensions.Register(new EnvironmentSettings());
            ISettingsExtensions.Register(new ImageAcquisitionSettings());
            ISettingsExtensions.Register(new StrobeIlluminationSettings());
            ISettingsExtensions.Register(new Brilato.Core.InspectionConfig.EagleViewIlluminationSettings());
            ISettingsExtensions.Register(new ScanModeInspectionSettings());
            ISettingsExtensions.Register(new RollSettings());
            ISettingsExtensions.Register(new CylindersSettings());
            ISettingsExtensions.Register(new PerformanceMonitoringSettings());
            // The constructed objects are not stored, so they stay reachable only through whatever
            // registration their constructors perform.
            new CameraService();
            new StorageService();
            new LicenseService();
            new LibraryService();
            new NullSerialNumberService();
            new NullStatusMessageService();
            new PerformanceMonitoringService("TubeScan");
            new DistortionService();
            // The camera thread's services, as TubeScan and TubeCalibration register them; the
            // Null services fill what this tool does without.
            new IOControlService();
            new CameraStatusService();
            new NullCameraInfoService();
            new NullEnhancedZoneInspectionService();
            ISettingsExtensions.Register(new CameraDeviceSettings());
            ISettingsExtensions.Register(new DistortionOffsetSettings());
            ISettingsExtensions.Register(new StripeCameraSettings());
            ISettingsExtensions.Register(new HardwareSettings());
            ISettingsExtensions.Register(new WebViewingSettings());
            ISettingsExtensions.Register(new TubeHardware.IDSCameraSettings());
            // Initialize runs once, after every setting and service has been added. If Initialized
            // is still false afterwards, the exception ends startup before any form is shown.
            ServiceExtensions.Services.Initialize();
            if (!ServiceExtensions.Services.Initialized) { throw new System.Exception("Couldn't initialize Services."); }
        }
    }
}
