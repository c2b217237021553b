using System;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;
using System.Threading.Tasks;
using AuxiliaryFunctions.CommandLineParser;
using AuxiliaryFunctions.IO;
using Brilato.Core.SystemSettings;
using Brilato.Core.Services;
using JalbeNix.PdfReport.Settings;
using JalbeNix.QLink;
using JalbeNix.QLink.Services.ProductionState;
using JalbeNix.ServiceRegistry;
using PerformanceMonitoring;
using RemotableObjects.WcfClient;
using RemotableObjects.WcfService.Interface;
using TubeContracts.Configuration;
using TubeContracts.Enums.QLink;
using TubeContracts.Infrastructure;
using TubeRecorder;
using TubeScan.Services;
using TubeSystem.Objects.Orders;
using Xunit;

namespace TubeScan.Tests
{
    /// <summary>
    /// The station as TubeScan starts it, run as the program of an AppDomain of its own (under the
    /// xunit runner the registry is per thread, and WCF answers on other threads; performance
    /// monitoring names its category after the entry assembly): its settings and services are
    /// registered, then TubeScanServer opens its hosts on named pipes of this machine.
    /// </summary>
    public static class Station
    {
        /// <summary>
        /// Stand-in for the services whose classes can't run here (WPF), need the whole start
        /// (cameras, inspection) or take minutes here (the licence makes RSA keys in managed code):
        /// initialized, answering the one value given, defaults otherwise.
        /// </summary>
        private sealed class StandIn : RealProxy, IRemotingTypeInfo
        {
            private readonly ServiceType m_type;
            private readonly string m_member;
            private readonly object m_value;
            public StandIn(ServiceType type, string member = null, object value = null) : base(typeof(IService)) => (m_type, m_member, m_value) = (type, member, value);
            public string TypeName { get; set; }
            public bool CanCastTo(Type fromType, object o) => true;

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var type = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                object value = call.MethodName == "get_ServiceType" ? m_type : call.MethodName == "get_Initialized" ? (object)true : call.MethodName == m_member ? m_value
                    : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>args: the base folder, the base address.</summary>
        private static void Main(string[] args)
        {
            var (folder, baseAddress) = (args[0], args[1]);
            Arguments.Instance.AddArgument("path", 1);
            Arguments.Instance.EvaluateArguments(new[] { "/path", folder });
            Directory.CreateDirectory(Directories.PathTemp);
            SettingsService.Register();
            new RollSettings { ImagesPerLane = 4, MaxRepeatsPerRoll = 500 }.Register();
            new RollMapSettings().Register();
            new RollCounterSettings().Register();
            var report = new PdfReportSettings();
            report.RecentOperators.Add("Anna");
            report.Register();
            new PerformanceMonitoringSettings { Recreate = false }.Register();
            new StorageService();
            new FactoryService();
            new AsyncEventQueueService();
            new PerformanceMonitoringService("TubeScanTests");
            new DefectFileService();
            new OrderService();
            foreach (var standIn in new[] { new StandIn(ServiceType.License, "get_LicenseSystemSN", "SN-1"), new StandIn(ServiceType.Lane), new StandIn(ServiceType.Pharma), new StandIn(ServiceType.RollCounter),
                new StandIn(ServiceType.QLinkProduction, "get_CurrentState", ProductionStates.MakeReady) })
                ((IService)standIn.GetTransparentProxy()).Register();
            Assert.True(ServiceExtensions.Services.Initialize(), ServiceExtensions.Services.UninitializedServices);
            ((OrderService)ServiceExtensions.Services[ServiceType.Order]).CurrentRollTicket = new RollTicket { RollID = "R-7", ArticleID = "A-1" };

            TubeScanServer.Connect(baseAddress);
        }
    }

    public class ServerTests
    {
        private static T Channel<T>(string address) => new ChannelFactory<T>(
            new NetNamedPipeBinding(NetNamedPipeSecurityMode.None) { TransferMode = TransferMode.Streamed, MaxReceivedMessageSize = long.MaxValue },
            new EndpointAddress(address)).CreateChannel();

        [Fact]
        public void EditorReadsStaticSizesAndJobDataFromTheStation()
        {
            var id = Guid.NewGuid().ToString("N");
            var baseAddress = $"net.pipe://localhost/TubeScan{id}/";
            var folder = Path.Combine(Path.GetTempPath(), "TubeScan.Tests", id);
            var domain = AppDomain.CreateDomain("TubeScan station", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.ExecuteAssembly(new Uri(typeof(Station).Assembly.CodeBase).LocalPath, new[] { folder, baseAddress });

                var read = Task.Run(() =>
                {
                    new nqWcfConfigInfo(Channel<IWcfConfigService>(baseAddress + "Config")).GetStaticSizes(out var references, out var imagesPerLane, out var repeats, out var images);
                    new nqWcfJob(Channel<IWcfJobService>(baseAddress + "Job")).GetAllData(out var state, out var serial, out var lanes, out var user, out var rollId,
                        out var rollDir, out var uniqueId, out var article, out var jobDir, out var rollNumber, out var total, out var defective);

                    Assert.Equal((1000, 4, 2000, 4), (references, imagesPerLane, repeats, images));
                    Assert.Equal((ProductionStateID.MakeReady, "SN-1", "Anna", "R-7", "A-1", 0, 0), (state, serial, user, rollId, article, total, defective));
                    Assert.Equal(Path.Combine(folder, "RENLATIXJobs"), Path.GetDirectoryName(jobDir));
                });
                // Mono's pipe client waits for ever where no host listens.
                Assert.True(read.Wait(TimeSpan.FromSeconds(60)), "TubeScan's hosts did not answer");
            }
            finally
            {
                // As a closed pipe isn't answered here either, no call checks the close.
                domain.DoCallBack(TubeScanServer.Disconnect);
                AppDomain.Unload(domain);
            }
        }
    }
}
