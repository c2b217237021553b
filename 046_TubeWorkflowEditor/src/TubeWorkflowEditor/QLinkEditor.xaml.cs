/*
 * Starts the QLink editor as a WPF application and wires up its windows. On startup it sets up
 * crash diagnostics and logging, parses the command line, and picks the UI language from a
 * settings file. It then shows a splash screen, registers every settings object, constructs and
 * initializes the services, and creates the main window, a message-only window and, if enabled, a
 * quick-link tab. The settings object that RegisterSettings stores in m_settings decides whether
 * the main window is shown directly. The splash is closed on the first of three events: the main
 * window finishing loading, the quick-link tab being shown, or a startup exception. On exit, crash
 * diagnostics are stopped only when the exit code is 0.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Windows;
using AuxiliaryFunctions;
using AuxiliaryFunctions.CommandLineParser;
using AuxiliaryFunctions.IO;
using Brilato.Core;
using Brilato.Core.InspectionConfig;
using Brilato.Core.Services;
using Brilato.Core.Services.SerialNumbers;
using Brilato.Core.SystemSettings;
using Brilato.Licensing;
using NLog;
using JalbeNix.QLink.Services;
using JalbeNix.QLink.Services.ProductionState;
using JalbeNix.QLink.Settings;
using JalbeNix.QLink.UI.Settings;
using JalbeNix.RollMap.Settings;
using JalbeNix.ServiceRegistry;
using JalbeNix.Vision.Services;
using JalbeNix.WaitScreen;
using JalbeNix.WaitScreen.Resources;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.IO;
using TubeContracts.MVVM;
using TubeSystem;
using TubeSystem.Workflow;
using TubeWpfControls.MVVM;
using PerformanceMonitoring;

#nullable enable

namespace TubeWorkflowEditor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Null until RegisterSettings runs inside InitializeServices. Application_Startup
        /// dereferences it with ! only after that call.
        /// </summary>
        private IQLinkEditorSettings? m_settings;
        private static readonly AssemblyResolver s_assemblyResolver = new AssemblyResolver();
        /// <summary>
        /// The splash created in Application_Startup. RegisterSettings and InitializeServices call
        /// ReportProgress on it with !, so it must be created before InitializeServices.
        /// </summary>
        private IWaitScreen? m_Splash;
        /// <summary>
        /// Stays null if startup throws before the logger is fetched, which is why the catch block
        /// logs through log?.
        /// </summary>
        private Logger? log;

        /// <summary>
        /// A failure anywhere in this method is caught below: the splash is closed and the
        /// exception is passed to the exception handler. The application is not shut down here.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // Paired with CrashDiagnostic.Stop in Application_Exit, which is called only on
                // exit code 0.
                CrashDiagnostic.Init(false);
                // Runs before the logger is fetched and before InitializeLanguage reads
                // Directories.PathConfig and PathAssembly.
                Directories.PreEvaluatePath(e.Args);
                log = LogManager.GetCurrentClassLogger();
                NLogArchiver.Archive();
                // This name is also passed to the exception handler as the source in the catch
                // block below.
                Dispatcher.Thread.Name = "QLinkEditor main thread";
                log.Info("QLinkEditor started.");
                log.Info($"Current local time: {DateTime.Now.ToString("HH:mm:ss")}.");
                log.Info($"Current UTC time: {DateTime.UtcNow.ToString("HH:mm:ss")}.");
                log.Info($"TubeScan Version: {nqTubeScanVersion.TubeScanVersion}");

                Brilato.Core.StandardXMLTypeMapping.InitializeTypeMappings();

                // Every argument must be declared before EvaluateArguments runs. Later code reads
                // them by name through the indexer, for example
                // Arguments.Instance["Metric"].Values[0]. Entries declared with 1 take one value.
                Arguments.Instance
                    .AddArgument("path", 1)
                    .AddArgument("configpath", 1)
                    .AddArgument("StartInvisible")
                    .AddArgument("StartFullScreen")
                    .AddArgument("simser", 1)
                    .AddArgument("usesim *(\\S+) *(\\d*) *(\\d*)") //Logik fuer loader/checker/server in einen hostnamen und Server Nachfolgenummer zusammengefasst
                    .AddArgument("Topmost")
                    .AddArgument("NoSplash")
                    .AddArgument("Metric", 1)
                    .EvaluateArguments(e.Args);
                Arguments.Instance.LogInformation(e.Args);

                // Runs before the splash exists, and uses only the configpath argument parsed
                // above and the Directories paths.
                InitializeLanguage();

                m_Splash = new WaitScreenService("QLink Editor").Splash;

                // Registers the settings, then builds and initializes the services. Throws if
                // service initialization fails, which lands in the catch block.
                InitializeServices();

                // starting invisible is just for debugging
                if (Arguments.Instance["StartInvisible"].IsSet)
                {
                    // m_settings is non-null here because InitializeServices has already run
                    // RegisterSettings.
                    m_settings!.StartInvisible = true;
                }

                // The Metric value is applied only when the UserIO settings implement
                // IUserIOSettings and the value parses as a bool. For example, "True" or "false"
                // is applied, while "1" or "yes" is ignored and the current setting is kept.
                var metricArg = Arguments.Instance["Metric"];
                if (metricArg.IsSet)
                {
                    if (ServiceExtensions.Settings[SettingsType.UserIO] is IUserIOSettings userIO)
                    {
                        if (bool.TryParse(metricArg.Values[0], out var metric))
                        {
                            userIO.Metric = metric;
                        }
                    }
                }

                // New window holds controls and starts up things
                var workflowEditorMainWindow = new WorkflowEditorMainWindow();
                // The splash closes when the main window loads; with the quick-link tab enabled it
                // closes once the tab is shown.
                workflowEditorMainWindow.Loaded += OnWorkflowEditorMainWindowLoaded;

                // This window just processes the Windows messages directed from QLink
                var msgWindow = new nqWpfMessageOnlyWindow();

                // Garantueed shutdown of TubeScan
                msgWindow.ShutDownMainWindow += workflowEditorMainWindow.TubeScanShutdown;

                // Reactive MainWindow
                msgWindow.ReactiveMainWindow += workflowEditorMainWindow.ReactiveMainWindow;

                // The quick link
                nqWpfWorkflowSceneTab? quickLink = null;
                // With this setting on, a quick-link tab stands in for the main window at startup.
                // Reactivation messages go to both the tab and the main window.
                if (m_settings!.ShowTabIfHidden)
                {
                    quickLink = new nqWpfWorkflowSceneTab();

                    // React the Quicklink by clicking SBC
                    msgWindow.ReactiveMainWindow += quickLink.ReactiveMainWindow;
                    // Hiding the main window notifies the tab, and activating the tab brings the
                    // main window back through ReactiveMainWindow.
                    workflowEditorMainWindow.HideMainWindow += quickLink.HideMainWindow;
                    quickLink.ActivateMainWindow += workflowEditorMainWindow.ReactiveMainWindow;
                }

                // The message-only window is shown in every branch, so the messages it handles
                // reach the main window even when the main window stays hidden.
                msgWindow.Show();
                // In tab mode this method never shows the main window. The Loaded handler is
                // removed and the splash is closed directly, because the main window may not load
                // until the tab activates it.
                if (m_settings!.ShowTabIfHidden)
                {
                    quickLink?.Show();
                    workflowEditorMainWindow.Loaded -= OnWorkflowEditorMainWindowLoaded;
                    m_Splash?.Close();
                }
                else if (!m_settings!.StartInvisible)
                {
                    // If StartInvisible is set and the tab is off, no window besides the message
                    // window is shown, and the splash stays open until the main window loads.
                    ShowMainWindow(workflowEditorMainWindow);
                }
            }
            catch (Exception exc)
            {
                // m_Splash is still null if the failure happened before the splash was created.
                m_Splash?.Close();
                nqExceptionHandler.HandleException(Dispatcher.Thread.Name, exc);
                log?.Error(exc);
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Crash diagnostics are stopped only on a zero exit code. Any other code skips the
            // Stop call.
            if (e.ApplicationExitCode == 0)
                CrashDiagnostic.Stop();
        }

        /// <summary>
        /// Subscribed only until startup decides on tab mode. In that case it is removed so the
        /// splash is not closed a second time.
        /// </summary>
        private void OnWorkflowEditorMainWindowLoaded(object sender, RoutedEventArgs e)
        {
            m_Splash!.Close();
        }

        /// <summary>
        /// Chooses the config folder in order: the configpath argument if it names an existing
        /// directory, otherwise Directories.PathConfig if that exists, otherwise the assembly
        /// folder. For example, a configpath pointing to a missing folder falls back to PathConfig.
        /// </summary>
        private void InitializeLanguage()
        {
            string? configPath;
            var argConfigPath = Arguments.Instance["configpath"];
            if (argConfigPath.IsSet && (argConfigPath.Values.Length > 0) && Directory.Exists(argConfigPath.Values[0]))
            {
                configPath = argConfigPath.Values[0];
            }
            else if (Directory.Exists(Directories.PathConfig))
            {
                configPath = Directories.PathConfig;
            }
            else
            {
                configPath = Directories.PathAssembly;
            }

            // Each tuple names a settings file and element holding the language; the editor's own
            // setting comes first, the UserIO setting only when that one cannot be read. Both
            // files come from the SaveAs attribute and throw if it is missing.
            if (!TubeScanLanguages.InitLanguageFromXml(
                (configPath, typeof(QLinkEditorSettings).GetCustomAttribute<SaveAsAttribute>(false)!.FileName, "settings", "Language")))
                TubeScanLanguages.InitLanguageFromXml(
                    (configPath, typeof(UserIOSettings).GetCustomAttribute<SaveAsAttribute>(false)!.FileName, "settings", "CurrentLanguage"));
        }

        /// <summary>
        /// Places the window at the top-left of the working area of AllScreens[1] when more than
        /// one screen exists, otherwise of AllScreens[0]. With StartFullScreen, the border is
        /// removed before positioning and the window is maximized after Top and Left are set, so it
        /// maximizes on the chosen screen.
        /// </summary>
        private void ShowMainWindow(WorkflowEditorMainWindow mw)
        {
            if (Arguments.Instance["StartFullScreen"].IsSet)
            {
                mw.WindowStyle = WindowStyle.None;
            }

            // If not start invisible, put the QLink on the second screen, when available
            if (System.Windows.Forms.Screen.AllScreens.Length > 1)
            {
                var rect = System.Windows.Forms.Screen.AllScreens[1].WorkingArea;
                mw.Top = rect.Top;
                mw.Left = rect.Left;
            }
            else
            {
                var rect = System.Windows.Forms.Screen.AllScreens[0].WorkingArea;
                mw.Top = rect.Top;
                mw.Left = rect.Left;
            }
            if (Arguments.Instance["StartFullScreen"].IsSet)
            {
                mw.WindowState = WindowState.Maximized;
            }
            mw.Show();
        }

        /// <summary>
        /// First we load all the settings for all the services we create
        /// </summary>
        private void InitializeServices()
        {
            // Settings are registered before any service is constructed, which matters for loading
            // according to the note inside RegisterSettings.
            this.RegisterSettings();

            m_Splash!.ReportProgress(Translations.LOADING_SERVICES);

            // Kept in a variable because Load is called at the end, after the services are
            // initialized and the views are registered. The other services are constructed only
            // for their side effects and are not kept here.
            Brilato.Core.Services.StorageService storageInstance = new StorageService();

            // Load Ticket/JobInfo from ticket file
            new RollTicketSourceInfoService();

            // Camera Service
            CameraService cameraService = new CameraService();

            // Serial Number Service
            SerialNumberService serialNumberSrv = new SerialNumberService();

            // License Service
            new LicenseService();

            // Service for converting user-I/O to internal units
            
            new UserIOConversion();

            new MVVMService(Dispatcher);

            new NullPerformanceMonitoringService();
            new JalbeNix.ServiceRegistry.NullDistortionService();

            new QLinkProductionService();
            new PopupMessageService();
            
            new NullOrderService();

            // Load Roll
            QLinkRollService rollService = new QLinkRollService();

            // Initialize returning false aborts startup with an exception, which
            // Application_Startup's catch block handles.
            if (!ServiceExtensions.Services.Initialize())
            {
                throw new System.Exception("Unable to initialize required services!");
            }

            // Views are registered on the settings objects before storage is loaded, and storage
            // is loaded last.
            this.RegisterViews();
            storageInstance.Load();
        }

        private void RegisterSettings()
        {
      
            // The splash already exists here because Application_Startup creates it before calling
            // InitializeServices.
            m_Splash!.ReportProgress(Translations.LOADING_SETTINGS);

            // if we register the settings before the services, the files will be auto loaded
            // if we register the settings after the services, we have to load them manually
            SettingsService.Register();

            ISettingsExtensions.Register(new PerformanceMonitoringSettings());

            ISettingsExtensions.Register(new DefectViewEnhancementSettings());
            ISettingsExtensions.Register(new DefectViewSettings());
            ISettingsExtensions.Register(new RollMapSettings());
            ISettingsExtensions.Register(new QLinkEditorRollMapSettings());

            ISettingsExtensions.Register(new QLinkConfiguration());
            ISettingsExtensions.Register(new RollManagementSettings());
            ISettingsExtensions.Register(new RollMapColorsSetting());
            ISettingsExtensions.Register(new HardwareSettings());
        
            ISettingsExtensions.Register(new InspectionSettings());
            ISettingsExtensions.Register(new LRDefectInspectionSettings());
            
            ISettingsExtensions.Register(new UserIOSettings());
            ISettingsExtensions.Register(new DefectCategoryFilterSettings());
            ISettingsExtensions.Register(new EnvironmentSettings());
            ISettingsExtensions.Register(new ZoneProcessingSettings());
            
            // QLinkEditorSettings is registered last and kept in m_settings. Startup reads
            // StartInvisible and ShowTabIfHidden from it.
            ISettingsExtensions.Register(new QlinkRewinderSettingsFake());
            var qlinkEditorSettings = new QLinkEditorSettings(true);
            ISettingsExtensions.Register(qlinkEditorSettings);
            m_settings = qlinkEditorSettings;
        }

        /// <summary>
        /// Binds settings view models to their views. The first three are looked up from the
        /// registered settings by type. The defect view settings view model is created fresh here
        /// rather than taken from the registry.
        /// </summary>
        private void RegisterViews()
        {
            (ServiceExtensions.Settings[SettingsType.QLinkEditor] as IViewModelBase).RegisterViewModel<QLinkEditorSettingsView>();
            (ServiceExtensions.Settings[SettingsType.QLinkEditorRollMap] as IViewModelBase).RegisterViewModel<QLinkRollMapSettingsView>();

            (ServiceExtensions.Settings[SettingsType.RollManagement] as IViewModelBase).RegisterViewModel<RollManagementSettingsView>();
            
            ((IViewModelBase)new QlinkDefectViewSettinsViewModel()).RegisterViewModel<QLinkDefectViewSettingsView>();
        }
    }
}
