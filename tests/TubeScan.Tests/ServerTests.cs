using System;
using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;
using AuxiliaryFunctions.CommandLineParser;
using AuxiliaryFunctions.IO;
using Brilato.Core.SystemSettings;
using JalbeNix.CameraLogic;
using JalbeNix.PdfReport.Settings;
using JalbeNix.QLink;
using JalbeNix.QLink.Services.ProductionState;
using JalbeNix.RollCounter;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.NullServices;
using RemotableObjects.WcfClient;
using RemotableObjects.WcfService.Interface;
using TubeContracts.Configuration;
using TubeContracts.Enums.QLink;
using TubeContracts.Infrastructure;
using TubeContracts.QLink;
using TubeRecorder;
using TubeSystem.Objects.Orders;
using Xunit;

namespace TubeScan.Tests
{
    /// <summary>
    /// The station as TubeScan starts it, run as the program of an AppDomain of its own (under the
    /// xunit runner the registry is per thread, and WCF answers on other threads): the start's
    /// services that run under Mono, with the program's NullInspectionService, and those the hosts
    /// read (defect file, orders; the real licence, a minute here); then TubeScanServer opens its
    /// hosts on named pipes of this machine.
    /// </summary>
    public static class Station
    {
        /// <summary>args: the base folder, the base address, and "production" to run Q-Link production (WPF).</summary>
        private static void Main(string[] args)
        {
            Arguments.Instance.AddArgument("path", 1).EvaluateArguments(new[] { "/path", args[0] });
            StartTests.StartOnEmptyConfig();
            Directory.CreateDirectory(Directories.PathTemp);
            GC.KeepAlive(new object[] { new NullInspectionService(), new CameraInfoService(), new RollCounterService(), new PharmaService(), new DefectFileService(), new OrderService() });
            if (args.Length > 2) StartProduction();
            Assert.True(ServiceExtensions.Services.Initialize(), ServiceExtensions.Services.UninitializedServices);
            var roll = (RollSettings)ServiceExtensions.Settings[SettingsType.Roll];
            (roll.ImagesPerLane, roll.MaxRepeatsPerRoll) = (4, 500);
            ((PdfReportSettings)ServiceExtensions.Settings[SettingsType.PdfReport]).RecentOperators.Add("Anna");
            var orders = (OrderService)ServiceExtensions.Services[ServiceType.Order];
            orders.CurrentRollTicket = new RollTicket { RollID = "R-7", ArticleID = "A-1" };
            // A roll of another order in work, as another station sees it.
            orders.Change("O-2");
            orders.FindOrder("O-2").AddPosition("A-2", "");
            orders.FindOrder("O-2").CurrentPosition.AddRoll(new RollTicket { RollID = "R-8", OrderID = "O-2", ArticleID = "A-2", RollUniqueID = "SN1_R-8" }, false);

            TubeScanServer.Connect(args[1]);
        }

        private static void StartProduction() => new QLinkProductionService();

        internal static void ReadRollState() => AppDomain.CurrentDomain.SetData("state",
            ((OrderService)ServiceExtensions.Services[ServiceType.Order]).FindOrder("O-2").OrderPositions[0].RollCounters[0].Roll.State);
    }

    public class ServerTests
    {
        private static T Channel<T>(string address) => new ChannelFactory<T>(
            new NetNamedPipeBinding(NetNamedPipeSecurityMode.None) { TransferMode = TransferMode.Streamed, MaxReceivedMessageSize = long.MaxValue },
            new EndpointAddress(address)).CreateChannel();

        private static void OnStation(bool production, Action<string, string> read, Action<AppDomain> check = null)
        {
            var id = Guid.NewGuid().ToString("N");
            var baseAddress = $"net.pipe://localhost/TubeScan{id}/";
            var folder = Path.Combine(Path.GetTempPath(), "TubeScan.Tests", id);
            var domain = AppDomain.CreateDomain("TubeScan station", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.ExecuteAssembly(new Uri(typeof(Station).Assembly.CodeBase).LocalPath, production ? new[] { folder, baseAddress, "production" } : new[] { folder, baseAddress });
                // Mono's pipe client waits for ever where no host listens.
                Assert.True(Task.Run(() => read(folder, baseAddress)).Wait(TimeSpan.FromSeconds(60)), "TubeScan's hosts did not answer");
                check?.Invoke(domain);
            }
            finally
            {
                // As a closed pipe isn't answered here either, no call checks the close.
                domain.DoCallBack(TubeScanServer.Disconnect);
                // Not unloaded: after an unload Mono crashed (SIGSEGV) in the next station's domain.
            }
        }

        [Fact]
        public void EditorReadsStaticSizesFromTheStation() => OnStation(false, (folder, baseAddress) =>
        {
            new nqWcfConfigInfo(Channel<IWcfConfigService>(baseAddress + "Config")).GetStaticSizes(out var references, out var imagesPerLane, out var repeats, out var images);

            Assert.Equal((1000, 4, 2000, 4), (references, imagesPerLane, repeats, images));
        });

        [Fact]
        public void RollTicketSentByTheEditorReachesTheStationsRoll() => OnStation(false, (folder, baseAddress) =>
        {
            var ticket = new RollTicket { RollID = "R-8", OrderID = "O-2", ArticleID = "A-2", RollUniqueID = "SN1_R-8" };
            ticket.ChangeState(RollState.Sealed);
            new nqWcfRollTicketChange(Channel<IWcfRollTicketChangeService>(baseAddress + "RollTicketChange")).UpdateRollTicket(ticket);
        }, domain =>
        {
            domain.DoCallBack(Station.ReadRollState);
            Assert.Equal(RollState.Sealed, domain.GetData("state"));
        });

        /// <summary>The job data start with Q-Link production's state, so they need WPF.</summary>
        [MainFormTests.WpfFact]
        public void EditorReadsJobDataFromTheStation() => OnStation(true, (folder, baseAddress) =>
        {
            new nqWcfJob(Channel<IWcfJobService>(baseAddress + "Job")).GetAllData(out var state, out var serial, out var lanes, out var user, out var rollId,
                out var rollDir, out var uniqueId, out var article, out var jobDir, out var rollNumber, out var total, out var defective);

            // Without a licence the serial is empty.
            Assert.Equal((ProductionStateID.NoWorkflow, "", "Anna", "R-7", "A-1", 0, 0), (state, serial, user, rollId, article, total, defective));
            Assert.Equal(Path.Combine(folder, "RENLATIXJobs"), Path.GetDirectoryName(jobDir));
        });
    }
}
