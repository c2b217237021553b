/*
 * Calls the config, job, roll ticket and workflow services directly through their nq* clients,
 * with no host in between. The station's side is played by handlers on each service's event. The
 * config and job handlers write binary data and return the stream without rewinding it. The roll
 * ticket and net counters handlers capture what arrives instead. Each test then compares the
 * fields the client decoded, or the handler received, with the values sent.
 */
using System.IO;
using System.Text;
using RemotableObjects.WcfClient;
using RemotableObjects.WcfService.Implementation;
using TubeContracts.Enums.QLink;
using TubeContracts.QLink;
using TubeStorage.Binary;
using TubeSystem.Objects;
using TubeSystem.Objects.Orders;
using TubeSystem.Workflow.NetCounters;
using Xunit;

namespace RemotableObjects.Tests
{
    /// <summary>
    /// Config, job, roll ticket and workflow services with their nq* clients, called directly.
    /// The station's handlers hand back streams left at their end, as TubeScanServer writes them.
    /// </summary>
    public class ServiceTests
    {
        [Fact]
        public void ConfigClientReadsTheFourStaticSizesOfTheStation()
        {
            var service = new WcfConfigService();
            service.GetStaticSizesEvt += () =>
            {
                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);
                // Four Int32 values, read back as references, images per lane, repeats and current
                // images.
                writer.Write(1000); writer.Write(4); writer.Write(5000); writer.Write(3);
                return stream;
            };

            new nqWcfConfigInfo(service).GetStaticSizes(out var references, out var imagesPerLane, out var repeats, out var currentImages);

            Assert.Equal((1000, 4, 5000, 3), (references, imagesPerLane, repeats, currentImages));
        }

        [Fact]
        public void JobClientReadsStateTicketAndCountersOfTheStation()
        {
            var service = new WcfJobService();
            service.GetAllJobDataEvt += () =>
            {
                var stream = new MemoryStream();
                // leaveOpen keeps the stream usable after the writer is disposed, so it can still
                // be returned.
                using (var writer = new BinaryWriter(stream, Encoding.Default, true))
                {
                    // The production state goes first as an int, then the remaining fields in the
                    // order GetAllData hands them out.
                    writer.Write((int)ProductionStateID.InProduction);
                    foreach (var part in new object[] { "SN7", 3, "Anna", "R1", "/data/R1", "U1", "ART7", "/jobs/J1", 12, 500, 20 })
                    {
                        // Strings go out length-prefixed, and every other part is cast to int, so
                        // each non-string part must be an int.
                        if (part is string text) writer.Write(text); else writer.Write((int)part);
                    }
                }
                return stream;
            };

            new nqWcfJob(service).GetAllData(out var state, out var serial, out var lanes, out var user, out var roll, out var orderDir,
                out var unique, out var job, out var jobDir, out var rollCounter, out var repeats, out var defects);

            Assert.Equal((ProductionStateID.InProduction, "SN7", 3, "Anna", "R1", "/data/R1"), (state, serial, lanes, user, roll, orderDir));
            Assert.Equal(("U1", "ART7", "/jobs/J1", 12, 500, 20), (unique, job, jobDir, rollCounter, repeats, defects));
        }

        [Fact]
        public void EditedRollTicketReachesTheStationsHandler()
        {
            IRollTicket received = null;
            // ChangeRollTicket is a static event, so the handler is removed in finally to keep it
            // from firing in other tests.
            ChangeRollTicket handler = t => received = t;
            WcfRollTicketChangeService.ChangeRollTicket += handler;
            try
            {
                new nqWcfRollTicketChange(new WcfRollTicketChangeService())
                    .UpdateRollTicket(new RollTicket { RollID = "R5", OrderID = "O2", ArticleID = "ART9", RollUniqueID = "SN1_R5", RelativeDirectory = "" });
            }
            finally
            {
                WcfRollTicketChangeService.ChangeRollTicket -= handler;
            }

            Assert.Equal(("R5", "O2", "ART9", "SN1_R5"), (received.RollID, received.OrderID, received.ArticleID, received.RollUniqueID));
        }

        [Fact]
        public void NetCountersSentByTheEditorArriveAsTypedStream()
        {
            var service = new WcfWorkflowService();
            var read = new WebNetCountersSupport();
            service.UpdateNetCountersEvt += data =>
            {
                // The stream is read with the tube scan known-type registry: ReadStart first, then
                // ReadObject fills the existing read instance.
                var io = new BinaryTypeIO(RegisterKnownBinaryTubeScanTypes.Instance);
                using (var reader = new BinaryReader(data))
                {
                    io.ReadStart(reader);
                    io.ReadObject(reader, read);
                }
            };
            // After the call, the handler's read instance must carry these flags and the roll
            // description.
            var counters = new WebNetCountersSupport { HasLaneInformations = true, ActiveLanesState = 5, NumberOfActivelanes = 3 };
            // The three arguments arrive as RollInfo's ArticleID, RollNumber and RollUniqueID.
            counters.SetRollDescription("ART9", 4, "U9");

            new nqWcfWorkflow(service).UpdateNetCounters(counters);

            Assert.Equal((true, 5u, 3), (read.HasLaneInformations, read.ActiveLanesState, read.NumberOfActivelanes));
            Assert.Equal(("ART9", 4, "U9"), (read.RollInfo.ArticleID, read.RollInfo.RollNumber, read.RollInfo.RollUniqueID));
        }
    }
}
