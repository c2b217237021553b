using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Threading;
using Brilato.Licensing;
using JalbeNix.ServiceRegistry;
using JalbeNix.TelnetCommandServer.Commands;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.Pattern;

[assembly: AssemblyProduct("TubeScan")]
[assembly: AssemblyInformationalVersion("3.2.1+abc123")]

namespace JalbeNix.TelnetCommandServer.Tests
{
    /// <summary>
    /// The program as the tests run it, started in an AppDomain of its own: in the test host's domain
    /// the service registry is per thread (xunit's runner is loaded there), while the servers answer
    /// on socket threads. Main does what the main program's ApplicationService does: the services are
    /// registered, the command port and the telnet port start (here also a telnet port with login and
    /// password), and SettingsCommand and LicenseCommand are made on the thread that runs the
    /// dispatcher, as the main program's UI thread.
    /// </summary>
    internal static class TestProgram
    {
        /// <summary>args: command port, telnet port, telnet port with login, licence folder.</summary>
        private static void Main(string[] args)
        {
            new CameraSettings().Register();
            // No licence file in the folder: the licence service is unlicensed.
            new LicenseService(LicenseFactory.ReadLicense(Path.Combine(args[3], "TubeScanLicense.txt"))).Register();

            var servers = new List<CommandServer>
            {
                CommandServer.Start(IPAddress.Loopback, int.Parse(args[0])),
                CommandServer.Start(IPAddress.Loopback, int.Parse(args[1]), true),
                CommandServer.Start(IPAddress.Loopback, int.Parse(args[2]), true, "admin", "secret"),
            };
            var settingsCommand = new SettingsCommand();
            var licCommand = new LicenseCommand();

            AppDomain.CurrentDomain.SetData(nameof(ProgramState), new ProgramState(Dispatcher.CurrentDispatcher));
            Dispatcher.Run();
            servers.ForEach(s => s.Stop());
        }
    }

    /// <summary>
    /// What the tests ask the program's domain: a settings value as the settings service holds it.
    /// </summary>
    public class ProgramState : MarshalByRefObject
    {
        private readonly Dispatcher m_Dispatcher;

        public ProgramState(Dispatcher dispatcher)
        {
            m_Dispatcher = dispatcher;
        }

        public int Exposure => ((CameraSettings)ServiceExtensions.Settings[SettingsType.Camera]).Exposure;

        public void Shutdown() => m_Dispatcher.InvokeShutdown();
    }

    public class CameraSettings : NotifyPropertyChanged, ISettings
    {
        private int m_Exposure = 100;

        public IEnumerable<SettingsType> Types { get; } = new[] { SettingsType.Camera };

        public int Exposure { get => m_Exposure; set => SetProperty(ref m_Exposure, value); }

        public string Label { get; set; }
    }

    /// <summary>
    /// The licence read at start, registered as the licence service.
    /// </summary>
    public class LicenseService : LicenseServiceImpl, IService
    {
        public LicenseService(ILicense lic)
            : base(lic)
        {
        }

        public ServiceType ServiceType => ServiceType.License;
    }
}
