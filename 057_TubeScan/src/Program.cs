/*
 * Starts the inspection application. Main parses the command line, sets up logging, crash
 * diagnostics and the UI language, and shows a wait screen. It then handles runs that only fix or
 * install performance counters, JIT-compiles referenced assemblies, registers settings and
 * services, checks settings versions and runs the main form. Shutdown work happens once the
 * message loop returns. The static splash and logger fields are shared by all helpers, so Main
 * must assign them before any helper that reports progress or logs is called.
 */
using Brilato.Core.Services;
using Brilato.Core.Services.SerialNumbers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using AuxiliaryFunctions;
using AuxiliaryFunctions.IO;
using Brilato.Core;
using Brilato.Core.DistanceMonitoring;
using Brilato.Core.SystemSettings;
using Brilato.Licensing;
using JalbeNix.Barcode;
using JalbeNix.Barcode.Configuration;
using JalbeNix.CameraLogic;
using JalbeNix.CameraLogic.I2c;
using JalbeNix.CameraStatus;
using JalbeNix.DefectQueue;
using JalbeNix.DeltaE;
using JalbeNix.DeltaE.Configuration;
using JalbeNix.EagleView.Settings;
using JalbeNix.EagleView.Settings.CameraImage;
using JalbeNix.EagleView.Settings.StepperMotor;
using JalbeNix.EnhancedZoneInspection;
using JalbeNix.EnhancedZoneInspection.Configuration;
using JalbeNix.InspectionFeatureLogic.Configuration;
using JalbeNix.Lanes;
using JalbeNix.LibraryLoader;
using JalbeNix.NumberRecognition;
using JalbeNix.NumberRecognition.Configuration;
using JalbeNix.PdfReport.Service;
using JalbeNix.PdfReport.Settings;
using JalbeNix.PdfValidation.BitmapMerge;
using JalbeNix.PdfValidation.Confirmation;
using JalbeNix.PdfValidation.HorizontalDistortion;
using JalbeNix.PdfValidation.PdfHandling;
using JalbeNix.PdfValidation.Validation;
using JalbeNix.QLink.Services;
using JalbeNix.QLink.Services.ProductionState;
using JalbeNix.RollCounter;
using JalbeNix.RollMap.Services;
using JalbeNix.RollMap.Settings;
using JalbeNix.Serialization.Xml;
using JalbeNix.ServiceRegistry;
using JalbeNix.Signaling.Interface;
using JalbeNix.VDPDatabase;
using JalbeNix.Vision.Services;
using JalbeNix.Vision.Settings;
using JalbeNix.WaitScreen;
using JalbeNix.WaitScreen.Resources;
using Brilato.Core.InspectionConfig;
using PerformanceMonitoring;
using TubeHardware;
using TubeLog;
using TubeRecorder;
using TubeScan.Services;
using TubeScan.Settings;
using TubeSystem.Workflow.Archiving;
using TubeUpdate;
using JalbeNix.QLink;
using JalbeNix.QLink.Settings;
using System.Windows.Threading;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using System.Diagnostics;
using TubeContracts.Enums;
using CommandLineParser = AuxiliaryFunctions.CommandLineParser;

namespace TubeScan
{
    internal static class Program
    {
        /// <summary>
        /// Cache for BuildDate. It stays null until the first read, and after that it is never
        /// recomputed.
        /// </summary>
        private static DateTime? s_buildDate = null;
        public static DateTime BuildDate
        {
            // The first read tries the "BuildDate" entry of the version info. It falls back to the
            // build date attribute of the executing assembly when that entry is missing, blank or
            // unparsable, so later reads always return a value.
            get
            {
                if (!s_buildDate.HasValue)
                {
                    var info = CommandLineParser.Arguments.GetVersionInfo();
                    const string key = "BuildDate";
                    if (info.ContainsKey(key) && !String.IsNullOrWhiteSpace(info[key]))
                    {
                        try
                        {
                            var buildDateString = info[key];
                            // The text is read as fixed-width digits: year at characters 0–3, then
                            // month, day, hour, minute and second as two characters each at
                            // offsets 4, 6, 8, 10 and 12. A value shorter than 14 characters, a
                            // non-digit or an impossible date throws, and the catch below turns
                            // that into the fallback.
                            var date = new DateTime(
                                Int32.Parse(buildDateString.Substring(0, 4)),
                                Int32.Parse(buildDateString.Substring(4, 2)),
                                Int32.Parse(buildDateString.Substring(6, 2)),
                                Int32.Parse(buildDateString.Substring(8, 2)),
                                Int32.Parse(buildDateString.Substring(10, 2)),
                                Int32.Parse(buildDateString.Substring(12, 2))
                            );
                            s_buildDate = date;
                        }
                        catch
                        { }
                    }
                    if (!s_buildDate.HasValue) s_buildDate = BuildDateAttribute.GetExecutingBuildDate();
                }
                return s_buildDate.Value;
            }
        }
        /// <summary>
        /// Assigned in Main before any logging, so LogVersionInfoText and the other helpers must
        /// not run earlier.
        /// </summary>
        private static NLog.Logger logger;
        /// <summary>
        /// Set in Main once the wait screen service exists. ReportProgress, CloseSplash and the
        /// precompile error path all use it without a null check.
        /// </summary>
        private static TubeContracts.Infrastructure.IWaitScreen m_Splash;

        /// <summary>
        /// Writes one log line per known version key, in a fixed order. Keys that are absent or
        /// hold only whitespace are skipped instead of being logged empty.
        /// </summary>
        public static void LogVersionInfoText()
        {
            var info = CommandLineParser.Arguments.GetVersionInfo();
            void LogLine(string key)
            {
                if (info.ContainsKey(key) && !String.IsNullOrWhiteSpace(info[key]))
                {
                    logger.Info($"{key}: {info[key]}");
                }
            }
            LogLine("Company");
            LogLine("Product");
            LogLine("Copyright");
            LogLine("Version");
            LogLine("BuildDate");
            LogLine("Hash");
            LogLine("Branch");
            LogLine("BuildJob");
            LogLine("BuildNumber");
            LogLine("BuildUrl");
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Receives the raw arguments before they are registered with the parser, so directory
            // resolution does not depend on the parser state set up below.
            Directories.PreEvaluatePath(args);

            NLog.LogManager.AutoShutdown = true;
            logger = NLog.LogManager.GetCurrentClassLogger();
            // Every argument name must be added before EvaluateArguments. The later
            // Instance["..."].IsSet lookups only see names registered here. Entries with a pattern
            // such as "CommandPort:(\\d+)" also capture values.
            CommandLineParser.Arguments.Instance
                .AddArgument("configpath", 1)
                .AddArgument("path", 1)
                .AddArgument("usesim *(\\S+) *(\\d*) *(\\d*)")
                .AddArgument("simser", 1)
                .AddArgument("TcGuiSimulation")
                .AddArgument("ForceUseRealTraversingCameraDuringSimulation")
                .AddArgument("QLinkRewinder")
                .AddArgument("SaveZoneEditingDebugImageFiles")
                .AddArgument("CommandPort:(\\d+)")
                .AddArgument("TelnetPort:(\\d+)")
                .AddArgument("ExtensionDir", 1)
                .AddArgument("FixPerformanceCounters")
                .AddArgument("InstallPerformanceCounters")
                .AddArgument("SuppressPerformanceCounters")
                .AddArgument("NoAutoHide")
                .AddArgument("Topmost")
                .AddArgument("NoDistortion")
                .AddArgument("NoSplash")
                .AddArgument("SuppressSingleInstanceCheck")
                .AddArgument("WriteSettingsCSV")
                .AddArgument("Help")
                .AddArgument("Version")
                .AddArgument("NoMIL:(.+)")
                .AddArgument("QuietUpdate")
                .AddArgument("LogUIInvokes")
                .AddArgument("qlinkip", 1)
                .EvaluateArguments(args);
            // The message returned here cannot be shown yet. It is kept until the splash exists
            // and is shown there if it is not blank.
            var crashDiagnosticMessage = CrashDiagnostic.Init(true);
            // The thread name is used again as the label for the dispatcher invoke logger when
            // LogUIInvokes is set.
            Thread.CurrentThread.Name = "Main";

            NLogArchiver.Archive();
            logger.Info("Starting TubeScan at {0}", DateTime.Now.ToString("HH:mm:ss"));
            CommandLineParser.Arguments.Instance.LogInformation(args);
            LogVersionInfoText();
            logger.Info("System TeamViewer ID: {0}", CrashDiagnostic.TeamViewerID);

            // A true result ends the process before any settings or services are touched.
            if (ThirdPartyUpdater.Update())
            {
                logger.Info("Runtime environement was updated. Stopping TubeScan. Probably reboot required");
                return;
            }

            // Must run before RegisterSettings loads any settings. Otherwise the XML zone data
            // interfaces would have no concrete types to deserialize into.
            InitializeTypeMappings();

            // The language is read straight from the UserIO settings file, located through the
            // storage file name, before the settings service exists, so the splash can already show
            // translated text. When this fails, initOk stays false and the language is set again
            // once the settings are loaded.
            var initOk = Brilato.Core.TubeScanLanguages.InitLanguageFromXml(
                (
                    Directories.PathConfig,
                    TubeContracts.IO.SaveAsAttribute.GetFileName(typeof(Brilato.Core.SystemSettings.UserIOSettings), TubeContracts.IO.StoreIn.System),
                    "settings",
                    "CurrentLanguage"
                )
            );

            // Created after the language attempt above, so its texts can already be in the user's
            // language.
            var service = new WaitScreenService("TubeScan");
            m_Splash = service.Splash;
            if (!String.IsNullOrWhiteSpace(crashDiagnosticMessage))
            {
                m_Splash.ShowAttentionMessage(crashDiagnosticMessage);
            }

            // Without admin rights, the same executable is started again with the same arguments
            // and awaited. That child sees the flag, takes the elevated branch and returns after
            // fixing. The non-elevated parent then carries on with a normal startup. Only a
            // non-zero child exit code is logged.
            if (CommandLineParser.Arguments.Instance["FixPerformanceCounters"].IsSet)
            {
                if (!IsElevated)
                {
                    var exitCode = Processes.RunAndWait(Assembly.GetEntryAssembly().Location, args, true);
                    if (exitCode != 0) logger.Warn("Elevation to admin returned exit code {0}", exitCode);
                }
                else
                {
                    PerformanceMonitoringService.FixPerformanceCounters();
                    return;
                }
            }
            // Same relaunch scheme as above, but the elevated run does the reduced service setup
            // in InstallPerformanceCounters and then ends.
            if (CommandLineParser.Arguments.Instance["InstallPerformanceCounters"].IsSet)
            {
                if (!IsElevated)
                {
                    var exitCode = Processes.RunAndWait(Assembly.GetEntryAssembly().Location, args, true);
                    if (exitCode != 0) logger.Warn("Elevation to admin returned exit code {0}", exitCode);
                }
                else
                {
                    InstallPerformanceCounters();
                    return;
                }
            }

            if (CommandLineParser.Arguments.Instance["LogUIInvokes"].IsSet)
            {
                // Tracks dispatcher invokes on this thread's dispatcher, labelled with the thread
                // name "Main" set earlier.
                var invokeLogger = new DispatcherInvokeLogger(System.Windows.Threading.Dispatcher.CurrentDispatcher, Thread.CurrentThread.Name);
            }

            // Every method in the referenced non-GAC assemblies is JIT-compiled up front, so that
            // first-use compile delays do not happen later during inspection.
            // Not on Mono: it has no WPF, whose types the referenced assemblies name.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                PreCompileAssemblies();

            // Exceptions from directory creation up to the end of the message loop all land in the
            // catch below, including the throw from InitializeServices.
            try
            {

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // Now Start Application
                CreateDirectories();

                // Ensure single Instance
                if (!CommandLineParser.Arguments.Instance["SuppressSingleInstanceCheck"].IsSet)
                {
                    Brilato.Core.nqSingleInstance.EnsureSingleInstance();
                }

                logger.Info("TubeScan start conditions checked.");

                // Both settings and services are registered and initialized here, so the settings
                // lookups further down (language, environment) depend on this call having
                // succeeded.
                InitializeServices();

                ReportProgress(Translations.CHECK_UPDATES);

                // A false result means the user cancelled in the newer-settings dialog. Libraries
                // are unloaded and the process ends before the main form is built.
                if (!CheckSettingsVersion())
                {
                    ServiceAccess.LibraryService?.UnloadLibraries();
                    return;
                }

                // Only two results change the flow. Required applies the updates and continues.
                // Rejected unloads libraries and ends. Any other value continues without changes.
                UpdateIntention compatUpdateIntention = CompatibilityUpdate.Check(Directories.PathConfig, "DEFAULT_JOB");
                switch (compatUpdateIntention)
                {
                    case UpdateIntention.Required:
                        ReportProgress(Translations.UPDATE_SETTINGS);
                        CompatibilityUpdate.ApplyUpdates();
                        break;

                    case UpdateIntention.Rejected:
                        ServiceAccess.LibraryService?.UnloadLibraries();
                        return;
                }

                // If language wasn't set from command line set it from configuration file.
                if (!initOk)
                {
                    // Runs only when the early XML read failed, and by now the settings service
                    // holds UserIOSettings.
                    Brilato.Core.TubeScanLanguages.InitLanguage((ServiceExtensions.Settings[SettingsType.UserIO] as Brilato.Core.SystemSettings.UserIOSettings).CurrentLanguage);
                }

                // Runs the startup steps that need the initialized services, and must come before
                // the main form is created.
                StartUp();

                RunMainForm();
            }
            catch (Exception ex)
            {
                // The splash is closed first so the error box is not hidden behind it. The
                // libraries are unloaded before the error is logged and shown.
                CloseSplash();
                ServiceAccess.LibraryService?.UnloadLibraries();
                logger.Error(ex, "TubeScan terminated by an error.");
                nqLogMessageBox.ShowException(ex, "TubeScan terminated by an error.");
            }
        }

        /// <summary>
        /// Runs the main form until it closes. Kept out of Main because the form holds WPF
        /// windows: where WPF is missing (Mono) only this method fails to load, not Main.
        /// </summary>
        private static void RunMainForm()
        {
            // Start UI
            TubeScanMain tubeScan = new TubeScanMain(m_Splash);
            // The splash stays up during form construction and loading, and is closed only once
            // the form is shown.
            tubeScan.Shown += TubeScan_Shown;
            tubeScan.FormClosed += TubeScan_FormClosed;

            Application.Run(tubeScan);
            // This is reached only after the message loop ends. An exception thrown during the
            // run skips shutdown and goes to the catch in Main.
            ShutDown(tubeScan);
        }

        /// <summary>
        /// Application.Current is null unless a WPF Application object was created in this process,
        /// so the check avoids a null call. When one exists, it is shut down as soon as the main
        /// form closes.
        /// </summary>
        private static void TubeScan_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (System.Windows.Application.Current != null)
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Compares the program version with the version recorded in the settings files. For
        /// example, program 3.2 with settings 3.4 gives a negative result and opens the dialog.
        /// Program 3.4 with settings 3.2 gives a positive result and archives without asking. Equal
        /// versions do nothing.
        /// </summary>
        private static bool CheckSettingsVersion()
        {
            bool doCancel = false;
            // A version string that Version cannot parse throws here, and the exception goes to
            // the catch in Main.
            Version tubeScanVersion = new Version(nqTubeScanVersion.TubeScanVersion);
            var settingsVersion = AuxiliaryFunctions.Configuration.SettingsChecker.VersionFromSettingsFiles(Directories.PathConfig);
            var intResult = tubeScanVersion.CompareTo(settingsVersion);

            if (intResult < 0)
            {
                // The positive action archives the current settings and startup continues. The
                // negative action sets the captured doCancel flag.
                var iWin = new TubeWpfControls.Utilities.InteractionWindow(
                    "Trying to start with configuration from newer version.\nThis might cause loss of data.\nPress cancel to exit TubeScan, otherwise the current settings will be overridden?",
                    positiveAction: () => SettingsArchiver.ArchiveBeforeSettingsUpdate(settingsVersion),
                    negativeAction: () => { doCancel = true; },
                    TubeContracts.Enums.InteractionWindowStatus.Active);
                // ShowDialog blocks until the window closes, so doCancel holds the user's choice
                // by the time it is returned below.
                iWin.ShowDialog();
            }
            else if (intResult > 0)
            { // There's a version mismatch so changes were MADE. Archive the 'old' setting files
                SettingsArchiver.ArchiveBeforeSettingsUpdate(settingsVersion);
            }

            return !doCancel;
        }

        private static void TubeScan_Shown(object sender, EventArgs e)
        {
            CloseSplash();
        }

        private static void CloseSplash()
        {
            m_Splash.Close();
        }

        private static void ReportProgress(string message)
        {
            m_Splash.ReportProgress(message);
        }

        private static void InitializeTypeMappings()
        {
            // The standard mappings are registered first. Each line below then maps one feature's
            // zone data interface to the concrete class that is created when that interface is
            // deserialized.
            StandardXMLTypeMapping.InitializeTypeMappings();

            // Settings for DeltaE

            CustomXmlDeserializer.AddTypeMapping<DeltaEZoneData>(typeof(TubeContracts.Inspection.Features.DeltaE.IDeltaEZoneData));

            // Settings for Barcode

            CustomXmlDeserializer.AddTypeMapping<BarcodeZoneData>(typeof(TubeContracts.Inspection.Features.Barcode.IBarcodeZoneData));

            // Settings for OCR

            CustomXmlDeserializer.AddTypeMapping<NumberRecognitionZoneData>(typeof(TubeContracts.Inspection.Features.OCR.INumberRecognitionZoneData));
        }

        /// <summary>
        /// Tests whether the current Windows identity is in the built-in Administrators role. Main
        /// uses this to choose between relaunching and doing the performance counter work directly.
        /// </summary>
        public static bool IsElevated
        {
            get { return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator); }
        }

        /// <summary>
        /// On the .NET Framework this attribute lets the catch below also receive corrupted-state
        /// exceptions raised during compilation. Any failure is logged and shown, and startup then
        /// continues.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        private static void PreCompileAssemblies()
        {
            try
            {
                JitAssemblyReferences();
            }
            catch (Exception ex)
            {
                // The splash is closed so the exception box is visible.
                m_Splash.Close();
                logger.Error(ex, nameof(Program) + "." + nameof(Program));
                nqLogMessageBox.ShowException(ex, nameof(Program) + "." + nameof(Program));
            }
        }

        /// <summary>
        /// Only the entry assembly's direct references are visited, and they are loaded now. An
        /// exception from loading, GetTypes or PrepareMethod ends the whole loop, and the caller
        /// reports it.
        /// </summary>
        private static void JitAssemblyReferences()
        {
            foreach (AssemblyName assemblyName in Assembly.GetEntryAssembly().GetReferencedAssemblies())
            {
                Assembly assembly = Assembly.Load(assemblyName);
                if (!assembly.GlobalAssemblyCache)
                {
                    foreach (Type type in assembly.GetTypes())
                    {
                        // Interfaces, open generic types and types with a static constructor are
                        // skipped. The GetConstructor call with Static flags and no parameters
                        // finds the type initializer, so a non-null result excludes the type.
                        if (!type.IsInterface && !type.IsGenericTypeDefinition && (type.GetConstructor(BindingFlags.Static |
                            BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null))
                            foreach (MethodInfo methodInfo in type.GetMethods(BindingFlags.Static | BindingFlags.Public |
                                BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                                if (!methodInfo.IsAbstract && !methodInfo.IsGenericMethodDefinition && !methodInfo.ContainsGenericParameters)
                                {
                                    // Methods with DllImport are skipped, so only managed bodies
                                    // are passed to PrepareMethod.
                                    object[] customAttributes = methodInfo.GetCustomAttributes(typeof(DllImportAttribute), false);
                                    if (customAttributes == null || customAttributes.Length == 0)
                                        System.Runtime.CompilerServices.RuntimeHelpers.PrepareMethod(methodInfo.MethodHandle);
                                }
                    }
                }
            }
        }
        /// <summary>
        /// Settings are registered first, then every service below is constructed, then the
        /// registry is initialized. Each object is created only for the effects of its constructor;
        /// none is kept here.
        /// </summary>
        private static void InitializeServices()
        {
            RegisterSettings();

            ReportProgress(Translations.LOADING_SERVICES);

            new CameraService();
            new SerialNumberService();
            new LicenseService();
            new AsyncEventQueueService();
            new QLinkConnectService();
            new UserIOConversion();
            new StorageService();
            new DistortionService();
            new RollTicketSourceInfoService();
            new DistortionUIService();
            new ReferenceValidationService();
            new TicketArchiver();
            new WasteRemovalDetection();
            new TubeScanStatusMessageService();
            new MeasuredLanesService();
            new CameraInfoService();
            new RollCounterService();
            new TubeWpfControls.MVVM.MVVMService(Dispatcher.CurrentDispatcher);
            new PdfReportService();
            new DefectFileService();
            new PerformanceMonitoringService();
            new QLinkSignalService();
            new InspectionService();
            new DeltaEService();
            new BarcodeService();
            new NumberRecognitionService();
            new PharmaService();
            new LibraryService();
            new DefectQueueService();
            new LaneService();
            new SnapshotLaneService();
            new EnhancedZoneInspectionService();
            new CameraStatusService();
            new VDPDatabaseService();
            new SettingsLogger();
            new UserControlScaleService();
            new DefectCategoryFilterService();
            new QLinkProductionService();
            new ReferenceImageService();
            new ZoneMapService();
            new OrderService();
            new StatisticsService();
            new ReplacementService();
            new IOControlService();
            new GlowManagerService();
            new JobService();
            new NextRollTicketService();
            new RollTicketService();
            new QLinkRollService();
            new ApplicationService();

            // Constructed last, after all the other services.
            new FactoryService();

            // Runs after every service above exists and before the registry initializes them.
            Initializer.RegisterServices();

            // On failure the libraries are unloaded, and the exception lists the uninitialized
            // services. Main's catch then shows it and unloads libraries again.
            if (!ServiceExtensions.Services.Initialize())
            {
                logger.Error("Couldn't initialize Registry");

                ServiceAccess.LibraryService?.UnloadLibraries();

                throw new Exception("Couldn't initialize Services: "
                    + ServiceExtensions.Services.UninitializedServices);
            }
        }

        /// <summary>
        /// SettingsService.Register must come first. Each Register call after it adds one settings
        /// object.
        /// </summary>
        static void RegisterSettings()
        {
            ReportProgress(Translations.LOADING_SETTINGS);

            SettingsService.Register();

            ISettingsExtensions.Register(new CameraDeviceSettings());
            ISettingsExtensions.Register(new CameraSettings());
            ISettingsExtensions.Register(new CylindersSettings());
            ISettingsExtensions.Register(new TraversingCameraCalibrationPositions());
            ISettingsExtensions.Register(new DefectViewEnhancementSettings());
            ISettingsExtensions.Register(new DistortionOffsetSettings());
            ISettingsExtensions.Register(new QLinkRewinderSettings());
            ISettingsExtensions.Register(new FlashOffDetectionSettings());
            ISettingsExtensions.Register(new IOControlSettings());
            ISettingsExtensions.Register(new AveragingSettings());
            ISettingsExtensions.Register(new RollMapSettings());
            ISettingsExtensions.Register(new PdfComparisonSettings());
            ISettingsExtensions.Register(new PdfReportSettings());
            ISettingsExtensions.Register(new RollSettings());
            ISettingsExtensions.Register(new PlacementSettings());
            ISettingsExtensions.Register(new LaneZoomToolSettings());
            ISettingsExtensions.Register(new RegistrationSettings());
            ISettingsExtensions.Register(new HardwareSettings());
            ISettingsExtensions.Register(new RollCounterSettings());
            ISettingsExtensions.Register(new DistanceMonitoringSettings());
            ISettingsExtensions.Register(new QLinkConfiguration());
            ISettingsExtensions.Register(new PerformanceMonitoringSettings());
            ISettingsExtensions.Register(new ScanModeInspectionSettings());
            ISettingsExtensions.Register(new DefectQueueSettings());
            ISettingsExtensions.Register(new ImageAcquisitionSettings());
            ISettingsExtensions.Register(new DeltaESystemSettings());
            ISettingsExtensions.Register(new DeltaEZoneSettings());
            ISettingsExtensions.Register(new BarcodeSystemSettings());
            ISettingsExtensions.Register(new BarcodeZoneSettings());
            ISettingsExtensions.Register(new NumberRecognitionSystemSettings());
            ISettingsExtensions.Register(new NumberRecognitionZoneSettings());
            ISettingsExtensions.Register(new ExtensionSettings());
            ISettingsExtensions.Register(new StripeCameraSettings());
            ISettingsExtensions.Register(new InspectionSettings());
            ISettingsExtensions.Register(new PdfComparisonInspectionSettings());
            ISettingsExtensions.Register(new PdfValidationSystemSettings());
            ISettingsExtensions.Register(new PdfValidationArticleSettings());
            ISettingsExtensions.Register(new PdfValidationSeparationsAndLayersSettings());
            ISettingsExtensions.Register(new PdfMaskSeparationsAndLayersSettings());
            ISettingsExtensions.Register(new AutoMatrixMagicWandToolSettings());
            ISettingsExtensions.Register(new AutoMatrixDetectionSettings());
            ISettingsExtensions.Register(new ZoneProcessingSettings());
            ISettingsExtensions.Register(new PdfConfirmationSettings());
            ISettingsExtensions.Register(new RollManagementSettings());
            ISettingsExtensions.Register(new RollMapColorsSetting());
            ISettingsExtensions.Register(new WebViewingSettings());
            ISettingsExtensions.Register(new GlobalInspectionFeatureSettings());
            ISettingsExtensions.Register(new MachineSpeedLogger());
            ISettingsExtensions.Register(new TextInspectionSettings());
            ISettingsExtensions.Register(new TextureInspectionSettings());
            ISettingsExtensions.Register(new ClearLabelInspectionSettings());
            ISettingsExtensions.Register(new LaneDividerSettings());
            ISettingsExtensions.Register(new CameraStatusSettings());
            ISettingsExtensions.Register(new EnvironmentSettings());
            ISettingsExtensions.Register(new UserIOSettings());
            ISettingsExtensions.Register(new UISettings());
            ISettingsExtensions.Register(new CameraBufferOverloadHandlerSettings());
            ISettingsExtensions.Register(new AutoWasteSettings());
            ISettingsExtensions.Register(new EagleViewViewWindowSettings());
            ISettingsExtensions.Register(new EagleViewCameraImageSettings());
            ISettingsExtensions.Register(new EagleViewStepperMotorSettings());
            ISettingsExtensions.Register(new EagleViewSyncLedsSettings());
            ISettingsExtensions.Register(new EagleViewUserInterfaceSettings());
            ISettingsExtensions.Register(new SnapshotRecordingSettings());
            ISettingsExtensions.Register(new IDSCameraSettings());
            ISettingsExtensions.Register(new HRColorInspectionSettings());
            ISettingsExtensions.Register(new HRDefectInspectionSettings());
            ISettingsExtensions.Register(new HRLightInspectionSettings());
            ISettingsExtensions.Register(new LRColorInspectionSettings());
            ISettingsExtensions.Register(new LRDefectInspectionSettings());
            ISettingsExtensions.Register(new LRLightInspectionSettings());
            ISettingsExtensions.Register(new HRDefectInspectionClearLabelSettings());
            ISettingsExtensions.Register(new HRDefectInspectionSecondarySettings());
            ISettingsExtensions.Register(new HRDefectInspectionMatrixSettings());
            ISettingsExtensions.Register(new CoatingQualityInspectionSettings());
            ISettingsExtensions.Register(new SizeInspectionSettings());
            ISettingsExtensions.Register(new SharpenVisualSettings());
            ISettingsExtensions.Register(new MeasurementSettings());
            ISettingsExtensions.Register(new EagleViewIlluminationSettings());
            ISettingsExtensions.Register(new StrobeIlluminationSettings());
            // The only settings object here built with a constructor argument.
            ISettingsExtensions.Register(new DefectCategoryFilterSettings(true));
            ISettingsExtensions.Register(new EdgeDetectionSettings());
            ISettingsExtensions.Register(new DefectViewSettings());
            ISettingsExtensions.Register(new ZoneSettings());
            ISettingsExtensions.Register(new BrakingCurveSettings());
            ISettingsExtensions.Register(new QLinkNetCounterSettings());
        }

        /// <summary>
        /// A reduced setup used by the elevated performance counter run. It registers only the
        /// settings and services listed here, with NullStatusMessageService in the status message
        /// role, and then initializes the registry. Main returns right after it, so no UI is
        /// started.
        /// </summary>
        public static void InstallPerformanceCounters()
        {
            SettingsService.Register();
            new CameraService();

            new SerialNumberService();

            ISettingsExtensions.Register(new EnvironmentSettings());
            new NullStatusMessageService();
            new StorageService();
            ISettingsExtensions.Register(new PerformanceMonitoringSettings());

            new PerformanceMonitoringService();

            if (!ServiceExtensions.Services.Initialize())
            {
                logger.Error("Couldn't initialize Registry");

                ServiceAccess.LibraryService?.UnloadLibraries();

                throw new Exception("Couldn't initialize Registry");
            }
        }

        /// <summary>
        /// Directory.CreateDirectory does nothing when the folder exists, so repeat starts are
        /// harmless.
        /// </summary>
        static void CreateDirectories()
        {
            ReportProgress(Translations.CHECK_FOLDERS);

            // Create Directory to store the PDF-files which no job is specified
            System.IO.Directory.CreateDirectory(Directories.PathConfig);
            // A NO_JOB folder beside the current no-job path is moved to the current path. If the
            // move fails, for example because the target already exists, only a warning is logged
            // and the old folder stays.
            var oldNoJobInJobsPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Directories.PathNoJobInJobs), "NO_JOB");
            if (System.IO.Directory.Exists(oldNoJobInJobsPath))
            {
                try
                {
                    System.IO.Directory.Move(oldNoJobInJobsPath, Directories.PathNoJobInJobs);
                }
                catch (Exception ex)
                {
                    logger.Warn(ex, "Couldn't remove obsolete NO_JOB directory");
                }
            }
            System.IO.Directory.CreateDirectory(Directories.PathNoJobInJobs);
            System.IO.Directory.CreateDirectory(Directories.PathReports);
            System.IO.Directory.CreateDirectory(Directories.PathLog);
            System.IO.Directory.CreateDirectory(Directories.PathDebug);
            System.IO.Directory.CreateDirectory(Directories.PathDebugDefectAreas);
            System.IO.Directory.CreateDirectory(Directories.PathDebugVDPAreas);
            System.IO.Directory.CreateDirectory(Directories.PathSnapshot);
            System.IO.Directory.CreateDirectory(Directories.PathRecordings);
            // Temporary files left over from a previous run are deleted on start
            ClearBeforeCreate(Directories.PathTemp);
        }

        /// <summary>
        /// Deletes the folder recursively and recreates it empty. If the delete fails partway, for
        /// example on a locked file, the create is skipped and only a warning is logged, so the
        /// folder may keep some of its old contents.
        /// </summary>
        static void ClearBeforeCreate(string path)
        {
            try
            {
                if (System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.Delete(path, true);
                }

                System.IO.Directory.CreateDirectory(path);
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Could not delete directory {0}, containing files/folders are probably obsolete.", path);
            }
        }

        /// <summary>
        /// A driver version mismatch is only logged as a warning; startup continues. This must run
        /// after InitializeServices, because it fetches the application and ticket archiver
        /// services from the registry.
        /// </summary>
        static void StartUp()
        {
            if (nqTubeScanVersion.HasVersionMismatch)
            {
                string message = string.Format("Version mismatch is detected between one or more\r\n\r\n" +
                    "loaded driver version(s) '{0}'\r\n" +
                    "and IDS DLL version '{1}'\r\n\r\n" +
                    " Please contact support.",
                    nqTubeScanVersion.VersionMismatchCameraDrivers, nqTubeScanVersion.IdsDllVersionString);
                logger.Warn(message);
            }

            // Called before the server connection is opened.
            TubeScanMain.StopHangingWorkflowEditor();
            TubeScanServer.Connect();

            // CommandServer
            var application = ServiceExtensions.Services[ServiceType.Application] as TubeContracts.Infrastructure.IApplicationService;
            // Both arguments are passed as -1, and their meaning is decided inside the application
            // service.
            application.StartCommandServer(-1, -1);

            // Stopped again when the main window closes.
            (ServiceExtensions.Services[ServiceType.TicketArchiver] as ITicketArchiver).Start();
        }

        /// <summary>
        /// Runs after the message loop ends. Crash diagnostics are stopped first, the exit reason
        /// is logged, and the log is flushed before the workflow application and server connection
        /// are shut down. That way the exit line is written even if those later steps fail.
        /// </summary>
        private static void ShutDown(TubeScanMain tubeScan)
        {
            CrashDiagnostic.Stop();
            if (!tubeScan.PowerLineDown)
            {
                logger.Info("TubeScan exits normally.");
            }
            else
            {
                logger.Warn("TubeScan exits by power line down.");
            }
            NLog.LogManager.Flush();
            TubeScanMain.ShutdownWorkflowApplication();
            TubeScanServer.Disconnect();

            // A power line shutdown also shuts down Windows, even when ShouldShutdownSystem is
            // false. The arguments for the shutdown command come from the environment settings, so
            // that service must still be reachable at this point.
            if (tubeScan.ShouldShutdownSystem || tubeScan.PowerLineDown)
            {
                logger.Info("TubeScan will now shutdown current windows session.");
                Process.Start("shutdown", ((EnvironmentSettings)ServiceExtensions.Settings[SettingsType.Environment]).ShutDownCommandString);
            }
        }

        static Dictionary<string, int> s_Invokes = new Dictionary<string, int>();
        /// <summary>
        /// Created with the class's static fields and kept for the life of the process. Nothing
        /// else in this class references it.
        /// </summary>
        private static readonly AssemblyResolver assemblyResolver = new AssemblyResolver();

    }
}
