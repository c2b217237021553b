/*
 * Starts the calibration application. Outside a try it archives logs and enforces a single
 * instance. Inside the try it initializes crash diagnostics and XML type mappings, parses command
 * line arguments, registers settings objects and constructs services, reporting any failure in a
 * message box. TestRun, RunController and RunPC build an in-memory link between two
 * LinkLayerSocketManager ends, cross-wiring two ring buffers through two Slip instances and
 * running each end's receive loop as a task. AppSettings reads two application configuration
 * values, and CalibrationToolOverloadHandlerSettings supplies overload-handler settings that are
 * registered with the others.
 */
namespace TubeCalibration
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
    using Brilato.Core;
    using Brilato.Core.Services;
    using Brilato.Core.SystemSettings;
    using JalbeNix.CameraLogic;
    using JalbeNix.CameraLogic.I2c;
    using JalbeNix.CameraStatus;
    using JalbeNix.Controller.V4;
    using JalbeNix.EagleView.Settings;
    using JalbeNix.EagleView.Settings.CameraImage;
    using JalbeNix.EagleView.Settings.StepperMotor;
    using JalbeNix.ServiceRegistry;
    using JalbeNix.ServiceRegistry.NullServices;
    using JalbeNix.Vision.Contracts;
    using JalbeNix.Vision.Services;
    using JalbeNix.Vision.Settings;
    using Brilato.Core.InspectionConfig;
    using JalbeNix.CameraLogic.CameraControl;
    using JalbeNix.Vision;
    using TubeContracts.Configuration;
    using TubeHardware;
    using PerformanceMonitoring;
    using AuxiliaryFunctions;
    using AuxiliaryFunctions.CommandLineParser;
    using TubeCalibration.Services;

    public partial class App : Application
    {
        /// <summary>
        /// Counts the 96-byte blocks RunController has sent since the last 0x00 command on source
        /// 3; only that loop reads and writes it.
        /// </summary>
        private int blockCount;

        /// <summary>
        /// Carries bytes written by the controller end's Slip to the PC end's Slip, as wired in
        /// TestRun.
        /// </summary>
        private RingBuffer txController;

        /// <summary>
        /// Carries bytes written by the PC end's Slip to the controller end's Slip.
        /// </summary>
        private RingBuffer rxController;

        private Slip slipController;

        private Slip slipPC;

        /// <summary>
        /// Polled by RunController; the pc manager below is its counterpart, used by RunPC.
        /// </summary>
        private LinkLayerSocketManager controller;

        private LinkLayerSocketManager pc;


        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Runs before the try, so an exception from log archiving or the single-instance check
            // is not caught by the message box handler below.
            NLogArchiver.Archive();
            nqSingleInstance.EnsureSingleInstance();
            try
            {
                CrashDiagnostic.Init(true);
                StandardXMLTypeMapping.InitializeTypeMappings();

                // Arguments are parsed first, then settings are registered, then services are
                // built; InitializeServices throws when service initialization fails, and that
                // exception ends up in the catch below.
                InitArguments();
                RegisterSettings();
                InitializeServices();
            }
            catch (Exception exc)
            {
                MessageBox.Show("An unhandled exception occured.\r\n" + exc.ToString());
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // CrashDiagnostic.Stop is skipped for any nonzero exit code.
            if (e.ApplicationExitCode == 0)
                CrashDiagnostic.Stop();
        }

        /// <summary>
        /// Registers the recognized arguments on the shared Arguments instance and evaluates the
        /// process command line in the same chained call; the usesim entry is a pattern taking a
        /// non-space token and two optional digit groups.
        /// </summary>
        private void InitArguments()
        {
            // configure parsing of command line arguments
            Arguments.Instance
                .AddArgument("configpath", 1)
                .AddArgument("ForceUseRealTraversingCameraDuringSimulation")
                .AddArgument("simser", 1)
                .AddArgument("usesim *(\\S+) *(\\d*) *(\\d*)")

                // extract command line arguments
                .EvaluateArguments(Environment.GetCommandLineArgs());
        }

        /// <summary>
        /// Each service is only constructed, with no reference kept here;
        /// ServiceExtensions.Services.Initialize must then report success, otherwise the thrown
        /// exception names the services still uninitialized.
        /// </summary>
        private static void InitializeServices()
        {
            new CameraService();
            new Brilato.Core.Services.SerialNumbers.SerialNumberService();
            new StorageService();
            new IOControlService();
            new CameraStatusService();
            new StatisticsService();
            new CameraInfoService();
            new NullCameraInfoService();
            new NullWasteRemovalDetection();
            new NullEnhancedZoneInspectionService();
            new PopupMessageService();
            new NullInspectionService();
            new NullPerformanceMonitoringService();
            new NullRollTicketSourceInfoService();
            new NullISnapshotLaneService();
            new TubeCalibration.Services.LicenseService();

            if (!ServiceExtensions.Services.Initialize())
                throw new Exception("Couldn't initialize Services: " + ServiceExtensions.Services.UninitializedServices);
        }

        private static void RegisterSettings()
        {
            // SettingsService.Register runs before any settings object registers itself.
            SettingsService.Register();

            new CameraDeviceSettings().Register();
            new CameraSettings().Register();
            new FlashOffDetectionSettings().Register();
            new ScanModeInspectionSettings().Register();
            new RollSettings().Register();
            new StripeCameraSettings().Register();
            new HardwareSettings().Register();
            new WebViewingSettings().Register();
            new ImageAcquisitionSettings().Register();
            new InspectionSettings().Register();

            new CameraStatusSettings().Register();
            new CalibrationToolOverloadHandlerSettings().Register();

            new JalbeNix.EagleView.Settings.EagleViewViewWindowSettings().Register();
            new EagleViewCameraImageSettings().Register();
            new EagleViewStepperMotorSettings().Register();

            new JalbeNix.EagleView.Settings.EagleViewSyncLedsSettings().Register();
            new JalbeNix.EagleView.Settings.EagleViewUserInterfaceSettings().Register();

            new IDSCameraSettings().Register();

            new CylindersSettings().Register();
            new RegistrationSettings().Register();
            new EagleViewIlluminationSettings().Register();
            new StrobeIlluminationSettings().Register();
            new IOControlSettings().Register();
            new QLinkRewinderSettings().Register();
            new EnvironmentSettings().Register();

            new PlacementSettings().Register();
            new DefectViewSettings().Register();
            new LRDefectInspectionSettings().Register();
        }

        private void TestRun()
        {
            this.txController = new RingBuffer(200);
            this.rxController = new RingBuffer(200);

            // The controller's Slip reads rx and writes tx, while the PC's Slip reads tx and
            // writes rx, so each end's input is the other end's output.
            this.slipController = new Slip(this.rxController.HasByte, this.txController.AppendByte);
            this.slipPC = new Slip(this.txController.HasByte, this.rxController.AppendByte);

            this.controller = new LinkLayerSocketManager(this.slipController, 0);
            this.pc = new LinkLayerSocketManager(this.slipPC, 0);

            // Both receive loops run on thread-pool tasks and never return; the loop below keeps
            // TestRun itself from returning.
            Task.Run(new Action(this.RunController));
            Task.Run(new Action(this.RunPC));

            while (true)
            {
            }
        }

        private void RunController()
        {
            byte[] buffer = null;
            while (true)
            {
                // A null socket means no message was taken in this pass, and the loop polls again.
                LinkLayerSocket socket = this.controller.Receive(out buffer);

                if (socket != null)
                {
                    if (socket.Src == 1)
                    {
                        // A payload from source 1 is echoed back unchanged.
                        socket.Send(buffer);
                    }

                    if (socket.Src == 2)
                    {
                        // Source 2 gets each byte incremented, wrapping 0xFF to 0x00, before the
                        // echo; for example 01 02 FF comes back as 02 03 00.
                        for (int i = 0; i < buffer.Length; i++)
                        {
                            buffer[i]++;
                        }

                        socket.Send(buffer);
                    }

                    if (socket.Src == 5)
                    {
                    }

                    if (socket.Src == 6)
                    {
                    }

                    if (socket.Src == 3)
                    {
                        if (buffer != null)
                        {
                            // Command 0x00 restarts the simulated transfer: the block count resets
                            // and a four-byte reply is sent whose first byte is 50. The leading
                            // bytes 0x00 and 0x01 match those UploadHandler sends to start an
                            // upload and to carry each block.
                            if (buffer[0] == 0x00)
                            {
                                this.blockCount = 0;

                                socket.Send(new byte[] { 50, 0, 0, 0 });
                            }

                            if (buffer[0] == 0x01)
                            {
                                // A 0x01 command is answered with a 96-byte block of 0x01 values
                                // while blockCount is at most 50, so counts 0 through 50 give 51
                                // blocks; after that, each 0x01 gets an empty reply.
                                if (blockCount > 50)
                                {
                                    socket.Send(new byte[] { });
                                }
                                else
                                {
                                    byte[] block = Enumerable.Repeat((byte)0x01, 96).ToArray();
                                    socket.Send(block);
                                    blockCount++;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void RunPC()
        {
            // The PC end opens two sockets and, before polling, sends a single 0x00 byte on the
            // second and UTF-8 text on the first.
            LinkLayerSocket socket = this.pc.Open(0x01, 0x00);
            LinkLayerSocket binary = this.pc.Open(0x03, 0x00);
            binary.Send(new byte[] { 0x00 });

            socket.Send(Encoding.UTF8.GetBytes("Hallo"));
            byte[] buffer = null;
            while (true)
            {
                LinkLayerSocket rcvd = this.pc.Receive(out buffer);

                if (rcvd != null)
                {
                    // Sources 1 and 2 are handled as in RunController, but only when a payload is
                    // present.
                    if (rcvd.Src == 1 && buffer != null)
                    {
                        rcvd.Send(buffer);
                    }

                    if (rcvd.Src == 2 && buffer != null)
                    {
                        for (int i = 0; i < buffer.Length; i++)
                        {
                            buffer[i]++;
                        }

                        rcvd.Send(buffer);
                    }

                    if (rcvd.Src == 10)
                    {
                    }

                    if (rcvd.Src == 9)
                    {
                    }

                    // A non-empty payload from source 0x21 triggers one 0x01 byte on the second
                    // socket; null or empty payloads send nothing.
                    if (rcvd.Src == 0x21)
                    {
                        if (buffer != null)
                        {
                            if (buffer.Length != 0)
                            {
                                binary.Send(new byte[] { 0x01 });
                            }
                        }
                    }
                }
            }
        }
    }

    internal static class AppSettings
    {
        public static int NumberOfImageBuffers
        {
            get
            {
                // Reads the configuration value on every access; int.Parse throws when the key is
                // missing or not an integer.
                return int.Parse(System.Configuration.ConfigurationManager.AppSettings["NumberOfImageBuffers"]);
            }
        }

        public static double SoftwareTriggerMaxThroughputInMBPerSecond
        {
            get
            {
                // Invariant culture makes a value such as 12.5 parse the same under every system
                // locale.
                return double.Parse(System.Configuration.ConfigurationManager.AppSettings["SoftwareTriggerMaxThroughputInMBPerSecond"], CultureInfo.InvariantCulture);
            }
        }
    }

    internal class CalibrationToolOverloadHandlerSettings : ISettings, INotifyPropertyChanged, JalbeNix.Vision.Contracts.IOverloadHandlerSettings
    {
        public IEnumerable<SettingsType> Types
        {
            get
            {
                // The single settings type under which this object is registered.
                return new[] { SettingsType.CameraBufferOverloadHandler };
            }
        }
        /// <summary>
        /// Starts with a no-op handler, so raising the event never needs a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (x, y) => { };

        public bool DriverSkipOverloadFramesEnabled
        {
            get
            {
                // Always true, with no setter.
                return true;
            }
        }

        /// <summary>
        /// Defaults to an overload status check every 3 stripes.
        /// </summary>
        public int CheckOverloadStatusEverySoManyStripes { get; set; } = 3;
        /// <summary>
        /// Determines upper bound to camera buffer fill level (serves as ratio ex: 0.1 = 10% of camera buffers).
        /// </summary>
        public double MaximumCameraBufferFillStatusPercentageBeforeStopProcessingImages { get; set; } = 0.1;

        /// <summary>
        /// Determines maximum number of requests allowed to remain in use before
        /// image processing is allowed to restart after processing was stopped due to an overload condition.
        /// </summary>
        public int MaximumNumberOfRequestsInUseBeforeStartProcessingImagesAgain { get; set; } = 2;
    }
}
