using System;
using JalbeNix.ExtensionTests;
using JalbeNix.ServiceRegistry;

namespace JalbeNix.OBLEDEXExtension.Tests
{
    /// <summary>
    /// The main program's part: registers the QLink connect stand-in, points the extension's
    /// settings at 127.0.0.1 and the test's simulation folder, and starts it. It lives in an AppDomain
    /// of its own, because under the xunit runner the service registry is per thread and the
    /// requests are served on other threads.
    /// </summary>
    public sealed class OBLEDEXHost : MarshalByRefObject
    {
        public QLinkConnectStandIn QLink { get; } = new QLinkConnectStandIn();

        public void Start(int port, string apiKey, string simulationPath, string obledexUrl)
        {
            QLink.Register();
            ServiceExtensions.Services.Initialize();
            OBLEDEXHttpServer.Settings.HostName = "127.0.0.1";
            OBLEDEXHttpServer.Settings.Port = port;
            OBLEDEXHttpServer.Settings.ApiKey = apiKey;
            OBLEDEXHttpServer.Settings.ObledexUrl = obledexUrl;
            OBLEDEXHttpServer.Settings.SimulationPath = simulationPath;
            OBLEDEXHttpServer.Settings.SimulationEnabled = true;
            OBLEDEXHttpServer.Initialize();
        }

        /// <summary>
        /// What the job request window does on Request (the window is WPF, which Mono lacks).
        /// </summary>
        public (bool Found, string Error) Simulate(string jobID)
        {
            var simulate = typeof(OBLEDEXHttpServer).Assembly.GetType("JalbeNix.OBLEDEXExtension.ObledexSimulator").GetMethod("Simulate");
            var args = new object[] { jobID, null };
            return ((bool)simulate.Invoke(null, args), (string)args[1]);
        }

        public void Stop() => OBLEDEXHttpServer.Uninitialize();

        public override object InitializeLifetimeService() => null;
    }
}
