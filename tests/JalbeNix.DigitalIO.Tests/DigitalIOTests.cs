/*
 * Builds one machine shared by all tests of the class. It registers recording proxies for the
 * services DigitalIO asks for, configures pins, initializes DigitalIO on the UI thread and starts
 * the command server on a free loopback port. Tests drive pins either by raising the board's
 * interrupt event through reflection or by sending fakeinputsignal lines through Ask. They then
 * flush the UI thread with an empty Ui.Run and look at the calls the proxies recorded. Pins
 * configured by one test stay configured for the next, so each test works on its own channel.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Reflection;
using Automation.BDaq;
using Brilato.Licensing;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using JalbeNix.Serialization.Xml;
using JalbeNix.Signaling.Interface;
using JalbeNix.TelnetCommandServer;
using TubeContracts.Configuration;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeRecorder;
using Xunit;

namespace JalbeNix.DigitalIO.Tests
{
    /// <summary>
    /// The program's side as DigitalIO meets it: the services it asks for (recorders) registered on
    /// the UI thread, ten stored pins with pin 0 set to reset the defect queue on a falling edge,
    /// then DigitalIO.Initialize on the stand-in board (eight interrupt channels), and the command
    /// port on 127.0.0.1.
    /// </summary>
    public class Machine
    {
        /// <summary>
        /// Assigned inside the lambda on the UI thread, and readable afterwards because Ui.Run
        /// waits for the lambda to finish.
        /// </summary>
        public Recorder DefectQueue, Inspection, QLink;
        /// <summary>
        /// Static so that the static Ask can reach it. Each Machine built overwrites it.
        /// </summary>
        private static int s_Port;

        public Machine()
        {
            // Registrations and DigitalIO.Initialize share one thread, so DigitalIO finds the
            // proxies in that thread's registry.
            Ui.Run(() =>
            {
                new StartedDefectFileService();
                DefectQueue = Recorder.Service(ServiceType.DefectQueue, typeof(IDefectQueueService));
                Inspection = Recorder.Service(ServiceType.Inspection, typeof(IInspectionService));
                QLink = Recorder.Service(ServiceType.QLinkConnect, typeof(IQLinkConnectService));
                // Registered but not kept, since no test inspects their calls.
                Recorder.Service(ServiceType.CameraInfo, typeof(ICameraInfoService));
                Recorder.Service(ServiceType.Application, typeof(IApplicationService));
                Recorder.Settings(SettingsType.SignalQueue, typeof(ISignalQueueSettings));

                // Adds ten pins, for channels 0 to 9. After Initialize the first test expects
                // eight.
                for (int channel = 0; channel < 10; channel++)
                    DigitalIO.Settings.PinConfigs.Add(new PinConfig(channel));
                var pin = (PinConfig)DigitalIO.Settings.PinConfigs[0];
                pin.FunctionConfigText = "ResetDefectQueue";
                pin.Trigger = Triggers.FallingEdge;
                pin.Enabled = true;
                DigitalIO.Initialize();
            });
            // Port 0 lets the system pick a free port. The listener is stopped at once so that the
            // command server can bind the same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            s_Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            CommandServer.Start(IPAddress.Loopback, s_Port);
        }

        /// <summary>
        /// One command line to the command port; the answer without the prompt.
        /// </summary>
        public static string Ask(string line)
        {
            // Opens a new connection for each command. The server greets with a prompt before it
            // reads a line.
            using (var client = new TcpClient("127.0.0.1", s_Port))
            {
                var stream = client.GetStream();
                // Makes a silent server fail the read after 20 seconds instead of hanging the
                // test.
                stream.ReadTimeout = 20000;
                // Discards the greeting up to and including the first prompt.
                ReadUntil(stream, ">");
                var bytes = Encoding.ASCII.GetBytes(line + "\r\n");
                stream.Write(bytes, 0, bytes.Length);
                // The reply ends in a line break and a new prompt. For example, "result: { true
                // }\r\n>" comes back as "result: { true }".
                return ReadUntil(stream, "\r\n>").Trim();
            }
        }

        private static string ReadUntil(NetworkStream stream, string end)
        {
            var text = new StringBuilder();
            // Reads one byte at a time and takes each byte as one ASCII character, so the loop
            // stops exactly after the marker and nothing beyond it is read.
            while (!text.ToString().EndsWith(end))
            {
                int b = stream.ReadByte();
                // At the end of the stream the loop stops even though the marker was not seen.
                if (b < 0) break;
                text.Append((char)b);
            }
            // Cuts the marker off the end of the text read.
            return text.ToString().Substring(0, text.Length - end.Length);
        }

        /// <summary>
        /// Reads DigitalIO's private static board field by reflection. It holds what Initialize put
        /// there, or null before that.
        /// </summary>
        public static InstantDiCtrl Board() =>
            (InstantDiCtrl)typeof(DigitalIO).GetField("s_DigitalIOControl", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>
        /// Sets up the pin on the UI thread, as the settings view would.
        /// </summary>
        public static void Pin(int channel, string function, int debouncingMS = 0) => Ui.Run(() =>
        {
            var pin = (PinConfig)DigitalIO.Settings.PinConfigs[channel];
            pin.FunctionConfigText = function;
            // Each call overwrites the debouncing time, so the default of 0 also replaces a value
            // that an earlier call left on that channel.
            pin.DebouncingTimeoutMS = debouncingMS;
            pin.Enabled = true;
        });
    }

    /// <summary>
    /// The defect file service as the registry offers it once started, without the 1 GiB blob
    /// buffer its own start opens (DigitalIO only asks that it is there).
    /// </summary>
    public class StartedDefectFileService : DefectFileService, IInitializableService
    {
        /// <summary>
        /// Reports itself initialized and does nothing on Initialize, so the registry counts it as
        /// started.
        /// </summary>
        bool IInitializableService.Initialized => true;
        void IInitializableService.Initialize() { }
    }

    public class DigitalIOTests : IClassFixture<Machine>
    {
        private readonly Machine m_Machine;

        /// <summary>
        /// xUnit hands every test of this class the same Machine instance.
        /// </summary>
        public DigitalIOTests(Machine machine)
        {
            m_Machine = machine;
        }

        [Fact]
        public void BoardInterrupt_RunsThePinFunctionOnTheUiThread()
        {
            InstantDiCtrl board = null;
            int pins = 0;
            Ui.Run(() => { board = Machine.Board(); pins = DigitalIO.Settings.PinConfigs.Count; });
            // Machine added ten pins, but after Initialize eight are expected, one per interrupt
            // channel of the board.
            Assert.Equal(8, pins);
            Assert.True(board.Snapping);
            Assert.True(board.DiintChannels[0].Enabled);
            Assert.Equal(ActiveSignal.FallingEdge, board.DiintChannels[0].TrigEdge);
            Assert.False(board.DiintChannels[1].Enabled);

            // Raised from this thread, as the driver raises it from its own.
            var interrupt = (EventHandler<DiSnapEventArgs>)typeof(InstantDiCtrl)
                .GetField("Interrupt", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(board);
            // C# lets only the declaring class raise an event, so the backing delegate is read by
            // reflection and invoked directly. The arguments give channel 0.
            interrupt(board, new DiSnapEventArgs(0, new byte[] { 0 }));
            // An empty body runs only after the work queued before it, so the pin function
            // dispatched by the interrupt has finished before the assertion.
            Ui.Run(() => { });

            // Recorded calls read as name plus arguments joined by commas, so the bool argument
            // true shows as "True".
            Assert.Contains("ResetQueue(True)", m_Machine.DefectQueue.Calls);
        }

        [Fact]
        public void FakeInputSignalCommand_TriggersTheConfiguredPin()
        {
            Machine.Pin(1, "InspectionOff");

            var reply = Machine.Ask("fakeinputsignal 1 1");
            // The test expects false because only eight pins remain after Initialize and channel 9
            // has none.
            var noPin = Machine.Ask("fakeinputsignal 9 1");
            Ui.Run(() => { });

            Assert.Equal("result: { true }", reply);
            Assert.Equal("result: { false }", noPin);
            Assert.Contains("DeactivateInspection(Digital input)", m_Machine.Inspection.Calls);
        }

        [Fact]
        public void Settings_SurviveTheXmlFile()
        {
            // A unique name keeps parallel or repeated runs from sharing a file.
            var file = Path.Combine(Path.GetTempPath(), "DigitalIOSettings_" + Guid.NewGuid().ToString("N") + ".xml");
            var settings = new DigitalIOSettings { DeviceIndex = 2, Enabled = false };
            settings.PinConfigs.Add(new PinConfig(5) { FunctionConfigText = "StartNewRoll;12.5", Trigger = Triggers.BothEdges, Enabled = true, DebouncingTimeoutMS = 40 });
            // Lets the deserializer create PinConfig objects for list entries declared as
            // IPinConfig.
            CustomXmlDeserializer.AddTypeMapping<PinConfig>(typeof(IPinConfig));

            CustomXmlSerializer.SerializeToFile(settings, file, 1, "DigitalIOSettings", FileOptions.None);
            var loaded = CustomXmlDeserializer.DeserializeTypeFile<DigitalIOSettings>(file);
            File.Delete(file);

            Assert.Equal(2, loaded.DeviceIndex);
            Assert.False(loaded.Enabled);
            var pin = Assert.Single(loaded.PinConfigs);
            // The loaded pin is a new object, so this passes through PinConfig's equality and not
            // its identity.
            Assert.Equal(settings.PinConfigs[0], pin);
            Assert.Equal(40, pin.DebouncingTimeoutMS);
            // The text after the semicolon, 12.5, is expected back as the distance of the parsed
            // function config.
            Assert.Equal(12.5, ((IDistanceConfig)pin.FunctionConfig).DistanceMM);
        }

        [Fact]
        public void SecondEdgeWithinDebouncingTime_IsIgnored()
        {
            // With 2000 ms of debouncing, the second of two commands sent straight after each
            // other falls inside the window.
            Machine.Pin(2, "SkipNextDefect", debouncingMS: 2000);

            Machine.Ask("fakeinputsignal 2 1");
            Machine.Ask("fakeinputsignal 2 1");
            Ui.Run(() => { });

            // Requires exactly one matching call. Calls recorded by other tests have other names,
            // so they do not count.
            Assert.Single(m_Machine.DefectQueue.Calls, c => c.StartsWith("SkipNextDefectToBePlaced("));
        }

        [Fact]
        public void ChangedPinTrigger_ReprogramsItsChannel()
        {
            InstantDiCtrl board = null;
            Ui.Run(() =>
            {
                board = Machine.Board();
                // Enabled is set before Trigger. The board is then read from the test thread after
                // Ui.Run has returned.
                DigitalIO.Settings.PinConfigs[3].Enabled = true;
                DigitalIO.Settings.PinConfigs[3].Trigger = Triggers.BothEdges;
            });

            Assert.True(board.DiintChannels[3].Enabled);
            Assert.Equal(ActiveSignal.BothEdge, board.DiintChannels[3].TrigEdge);
            Assert.True(board.Snapping);
        }

        [Fact]
        public void AvailableFunctions_FollowTheLicence()
        {
            DigitalIOSettings settings = null;
            Ui.Run(() =>
            {
                // The Func answers per call: a feature counts as enabled only when the first
                // argument is Licenses.DIGITALIO.
                Recorder.Service(ServiceType.License, typeof(ILicenseService))
                    .Returns("IsLicenseFeatureEnabled", new Func<object[], object>(a => (Licenses)a[0] == Licenses.DIGITALIO));
                // Fresh settings, separate from DigitalIO.Settings, so the licence answer above
                // decides their functions.
                settings = new DigitalIOSettings();
                settings.Initialize();
            });

            Assert.True(settings.Initialized);
            Assert.Equal(
                new[] { Functions.StartNewRoll, Functions.ShutDown, Functions.SkipNextDefect, Functions.ResetDefectQueue,
                        Functions.InsertRedFlag, Functions.InsertYellowFlag, Functions.InsertGreenFlag },
                settings.AvailableFunctions.ToArray());
        }

        [Fact]
        public void UnknownFunctionText_FallsBackToANewRollThatStartsAtOnce()
        {
            // Only the function name is unknown here. The test expects a default SpliceRequest to
            // be sent, whatever follows the semicolon.
            Machine.Pin(4, "NoSuchFunction;7");

            Machine.Ask("fakeinputsignal 4 1");
            Ui.Run(() => { });

            Assert.Contains("Splice(" + new SpliceRequest() + ")", m_Machine.QLink.Calls);
        }
    }
}
