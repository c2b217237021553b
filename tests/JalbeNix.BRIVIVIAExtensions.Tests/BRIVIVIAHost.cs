using System;
using JalbeNix.BRIVIVIAExtensions;
using JalbeNix.ExtensionTests;
using JalbeNix.ServiceRegistry;

namespace JalbeNix.BRIVIVIAExtensions.Tests
{
    /// <summary>
    /// The main program's part: registers the QLink connect stand-in, points the extension's
    /// settings at 127.0.0.1 and starts it. It lives in an AppDomain of its own, because under the
    /// xunit runner the service registry is per thread and the requests are served on other threads.
    /// </summary>
    public sealed class BRIVIVIAHost : MarshalByRefObject
    {
        public QLinkConnectStandIn QLink { get; } = new QLinkConnectStandIn();

        public void Start(int port, string apiKey)
        {
            QLink.Register();
            ServiceExtensions.Services.Initialize();
            BRIVIVIAHttpServer.Settings.HostName = "127.0.0.1";
            BRIVIVIAHttpServer.Settings.Port = port;
            BRIVIVIAHttpServer.Settings.ApiKey = apiKey;
            BRIVIVIAHttpServer.Initialize();
        }

        public void Stop() => BRIVIVIAHttpServer.Uninitialize();

        public override object InitializeLifetimeService() => null;
    }
}
