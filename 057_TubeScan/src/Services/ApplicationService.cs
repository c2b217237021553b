/*
 * Application-wide actions, exposed as a service that registers itself in the service registry
 * when constructed. Exit sets the shutdown flags in production data and closes the main form.
 * StartCommandServer opens the command and telnet listeners once and creates the remote commands.
 * ChangeScanMode switches the selected scan-mode settings and, when vision needs a reload, either
 * restarts at once or asks the user. Restoring a settings backup and saving with restart both go
 * through RequestRestart, which starts UpdateTask.exe with the current command line and then
 * exits. The static properties look up their services and settings in the registry on every
 * access.
 */
using System;
using System.Windows;
using AuxiliaryFunctions;
using AuxiliaryFunctions.Configuration;
using AuxiliaryFunctions.IO;
using Brilato.Core;
using Brilato.Core.InspectionConfig;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using JalbeNix.TelnetCommandServer;
using JalbeNix.TelnetCommandServer.Commands;
using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.IO;
using TubeHardware;
using TubeResources;
using CommandLineParser = AuxiliaryFunctions.CommandLineParser;

namespace TubeScan.Services
{
    internal class ApplicationService : IApplicationService, IService
    {
        public ApplicationService()
        {
            // After construction, the instance can be found in the registry under
            // ServiceType.Application.
            ServiceExtensions.Register(this);
        }

        /// <summary>
        /// This must be set before Exit runs, because Exit calls the form directly.
        /// </summary>
        internal TubeScanMain TubeScanMainForm { get; set; }

        public bool CommandServerRunning { get; private set; }

        public ServiceType ServiceType => ServiceType.Application;

        private static IStorageService StorageService => ServiceExtensions.Services[ServiceType.Storage] as IStorageService;
        private static ICameraSettings CameraSettings => ServiceExtensions.Settings[SettingsType.Camera] as ICameraSettings;
        private static ScanModeInspectionSettings ScanModeInspectionSettings => ServiceExtensions.Settings[SettingsType.ScanModeInspection] as ScanModeInspectionSettings;
        private static IInspectionService InspectionService => ServiceExtensions.Services[ServiceType.Inspection] as IInspectionService;
        private static IJobService JobService => ServiceExtensions.Services[ServiceType.Job] as IJobService;
        private static IStatusMessageService StatusMessageService => ServiceExtensions.Services[ServiceType.StatusMessage] as IStatusMessageService;
        private static uEyeThreadClass MyVision => (uEyeThreadClass)Vision.Instance;


        public void Exit(bool exitWindows = false)
        {
            // The two flags are always opposite: true allows a PC shutdown, while false returns to
            // the operating system instead.
            tsProductionData.Instance.GotoOSOnExit = !exitWindows;
            tsProductionData.Instance.PCShutdownAllowed = exitWindows;
            TubeScanMainForm.exitWindow_CloseProgram();
        }

        public bool StartCommandServer(int commandPort = -1, int telnetPort = -1)
        {
            // Once the server runs, later calls return false without starting anything.
            if (!CommandServerRunning)
            {
                // A command-line port is used only when the caller passed no positive port, so
                // explicit arguments win. For example, a call with (-1, -1) and "CommandPort:5000"
                // on the command line starts only the command listener, on port 5000.
                if (CommandLineParser.Arguments.Instance["CommandPort:(\\d+)"].IsSet || CommandLineParser.Arguments.Instance["TelnetPort:(\\d+)"].IsSet)
                {
                    if (CommandLineParser.Arguments.Instance["CommandPort:(\\d+)"].IsSet && commandPort <= 0)
                    {
                        commandPort = int.Parse(CommandLineParser.Arguments.Instance["CommandPort:(\\d+)"].Values[0]);
                    }

                    if (CommandLineParser.Arguments.Instance["TelnetPort:(\\d+)"].IsSet && telnetPort <= 0)
                    {
                        telnetPort = int.Parse(CommandLineParser.Arguments.Instance["TelnetPort:(\\d+)"].Values[0]);
                    }
                }

                // If neither port is positive, the method returns false and CommandServerRunning
                // stays false.
                if (commandPort > 0 || telnetPort > 0)
                {
                    if (commandPort > 0)
                    {
                        CommandServer.Start(System.Net.IPAddress.Any, commandPort);
                    }

                    if (telnetPort > 0)
                    {
                        // The extra true argument tells this listener apart from the command
                        // listener started above.
                        CommandServer.Start(System.Net.IPAddress.Any, telnetPort, true);
                    }

                    // The commands are created only after the listeners are started, and only on
                    // this path.
                    var settingsCommand = new SettingsCommand();
                    var licCommand = new LicenseCommand();
                    var changeStateCommand = new Commands.ChangeStateCommand();
                    var loadJobCommand = new Commands.LoadJobCommand();
                    var defectCommand = new Commands.AddDefectCommand();
                    var getPaddingCommand = new Commands.GetPaddingCommand();
                    var getCountersCommand = new Commands.GetCountersCommand();
                    var lanesCommand = new Commands.LanesCommand();
                    var restartCommand = new Commands.RestartCommand();
                    var exitCommand = new Commands.ExitCommand();
                    var dirInfoCommand = new Commands.DirInfoCommand();
                    var pauseCameraCommand = new Commands.PauseCameraCommand();
                    var resumeCameraCommand = new Commands.ResumeCameraCommand();
                    var bayerFilterCommand = new Commands.BayerFilterCommand();
                    var overwriteResultCommand = new TubeHardware.OverwriteCameraResultCommand();
                    var checkRefCommand = new Commands.CheckReferenceCommand();
                    var controllerCommand = new Commands.ControllerCommand();
                    // The flag is set only here, so a call that started no listener can be
                    // retried.
                    CommandServerRunning = true;
                    return true;
                }
            }

            return false;
        }

        public void ShowSettingsBackupRestoreWindow()
        {
            var w = new UI.BackupRestoreWindow();
            // A cancelled dialog returns false, so a restart is requested only on confirmation.
            // The archive path of the chosen backup becomes the restart's -s argument, and the
            // live config directory becomes its -t argument.
            if (w.ShowDialog().Value)
            {
                var source = w.SelectedBackupPath;
                var target = System.IO.Path.Combine(Directories.PathConfigArchive, source);
                var sourceRel = Directories.PathConfig;
                RequestRestart(target, sourceRel);
            }
        }

        public bool ChangeScanMode(System.Windows.Forms.Form window, System.Windows.Forms.ComboBox comboBox, EventHandler selectedIndexChangedHandler)
        {
            var scanModeKey = (comboBox as TubeControls.nqComboBox).SelectedKey;

            // The keys are compared without regard to case. If they match, nothing changes and the
            // method returns false.
            if (ScanModeInspectionSettings.SelectedSettingsKey.ToUpper() == scanModeKey.ToUpper())
            {
                // nothing to do
                return false;
            }

            var oldScanMode = ScanModeInspectionSettings.SelectedSettingsKey;

            // The new key is set before the reload check, so a save or restart below already uses
            // it. Declining the popup restores oldScanMode.
            ScanModeInspectionSettings.SelectedSettingsKey = scanModeKey;

            // When vision is off or needs no reload, the key change alone is enough and the method
            // returns true.
            if (CameraSettings.UseVision && MyVision.RequiresReload)
            {
                if ((ServiceExtensions.Settings[SettingsType.Environment] as IEnvironmentSettings).AllowRestartAfterScanModeChange)
                {
                    SaveSettingsAndRestart();
                }
                else
                {
                    // On confirmation, settings are saved, inspection is deactivated, the window
                    // is hidden and the job reload is queued on the current dispatcher. On
                    // decline, the old key is restored in the settings and in the combo box.
                    StatusMessageService.PopupMessage(UserMessages.SAVE_BEFORE_SCAN_MODE, () =>
                    {
                        StorageService.Save();
                        InspectionService.DeactivateInspection("ScanMode changed");
                        window.Hide();
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeAsync(() => JobService.LoadJob(true));
                    }, () =>
                    {
                        ScanModeInspectionSettings.SelectedSettingsKey = oldScanMode;
                        TubeControls.VisualHelper.SetSelectedKeyProgrammatically(comboBox as TubeControls.nqComboBox, selectedIndexChangedHandler, oldScanMode.ToUpper());
                    });
                    // The method returns false at once because the outcome depends on the user's
                    // later choice in the popup.
                    return false;
                }
            }

            return true;
        }

        public void SaveSettingsAndRestart()
        {
            StorageService.Save();
            // The 30 is passed as the -w argument. The default of int.MaxValue leaves -w out.
            RequestRestart(null, null, 30);
        }

        /// <summary>
        /// Requests a restart of TubeScan
        /// </summary>
        private void RequestRestart(string source = null, string target = null, int waitBeforeKillSeconds = int.MaxValue)
        {
            try
            {
                // For example, a source of "X" and a wait of 30 produce "-c '<command line>' -s
                // 'X' -w '30'".
                var argument = new System.Text.StringBuilder($"-c '{Environment.CommandLine}'");

                if (!string.IsNullOrEmpty(source))
                {
                    argument = argument.Append($" -s '{source}'");
                }

                if (!string.IsNullOrEmpty(target))
                {
                    argument = argument.Append($" -t '{target}'");
                }

                if (waitBeforeKillSeconds != int.MaxValue)
                {
                    argument = argument.Append($" -w '{waitBeforeKillSeconds}'");
                }

                System.Diagnostics.Process.Start("UpdateTask.exe", argument.ToString());

                System.Threading.Thread.Sleep(200);

                // Exit runs with its default, so the program returns to the operating system and
                // does not allow a PC shutdown.
                Exit();
            }
            catch (Exception ex)
            {
                // If starting the updater throws, the error is shown and the program keeps
                // running.
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }
        }
    }
}
