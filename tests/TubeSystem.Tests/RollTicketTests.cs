/*
 * Tests that a roll ticket survives being stored and read back, and that its signature depends on
 * a licence. NewTicket builds a ticket with counters, one defective lane, a renamed lane and the
 * Pending state, and the other test classes reuse it. One test stores the ticket as an XML item
 * file and reads it back with the custom deserializer. Another writes and reads it through the
 * binary type IO, and a third shows that hashing only works once TestLicence has registered a
 * licence. Each test that touches files runs inside Isolated.Run and uses folders from
 * Isolated.NewFolder.
 */
using System;
using System.IO;
using Brilato.Licensing;
using JalbeNix.Serialization.Xml;
using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.IO;
using TubeContracts.QLink;
using TubeStorage.Binary;
using TubeSystem.Objects;
using TubeSystem.Objects.Orders;
using TubeSystem.Workflow.Archiving;
using Xunit;

namespace TubeSystem.Tests
{
    public class RollTicketTests
    {
        /// <summary>
        /// Internal so that RollUserListTests and TicketFolderWatcherTests can build the same
        /// ticket. RollUniqueID is "SN1_" plus rollId, which gives the lock file name SN1_U1.json
        /// that RollUserListTests expects.
        /// </summary>
        internal static RollTicket NewTicket(string ticketDir, string rollId, string order = "ORDER1")
        {
            // RelativeDirectory points to ../Data/rollId beside the ticket folder; both round-trip
            // tests compare it, or the AbsoluteDirectory derived from it, with the value read
            // back.
            var ticket = new RollTicket(ticketDir)
            {
                RollID = rollId,
                OrderID = order,
                ArticleID = "ART7",
                RollUniqueID = "SN1_" + rollId,
                RelativeDirectory = Path.Combine("..", "Data", rollId),
                RepeatConfig = new RepeatConfig(250, 2500, 0, 300, 3000, 0.1, 3, 2, false, new IWebLane[0], 0, 0, true),
            };
            // In the XML test these three values come back as RepeatCounter 100, DefectCounter 7
            // and InspectionOffCounter 3, in that order.
            ticket.UpdateCounter(100, 7, 3);
            // The XML test then expects three lane states with only index 1 Defective, so lanes
            // count from zero and lanes left untouched read back as NoDefect.
            ticket.ChangeLaneState(1, LaneProcessingState.Defective);
            ticket.ChangeLaneID(2, "lane-C");
            // The read-back StateTime is expected to equal this ticket's PendingTime, so the state
            // stored is Pending together with its time.
            ticket.ChangeState(RollState.Pending);
            return ticket;
        }

        [Fact]
        public void Ticket_StoredAsItemFile_ReadsBackWithStateCountersAndLanes()
        {
            Isolated.Run(() =>
            {
                string dir = Isolated.NewFolder("xml");
                var ticket = NewTicket(dir, "R1");
                string file = Path.Combine(dir, "R1.item");

                ticket.StoreTicket(file);
                // Reads the file with the generic type deserializer rather than a ticket-specific
                // loader, passing the folder the ticket was built with.
                var read = CustomXmlDeserializer.DeserializeTypeFile<RollTicket>(file, 1, dir);

                // Tuples let one assertion compare several fields, and a failure shows every value
                // at once.
                Assert.Equal(("R1", "ORDER1", "ART7", "SN1_R1"), (read.RollID, read.OrderID, read.ArticleID, read.RollUniqueID));
                Assert.Equal((RollState.Pending, 100, 7, 3), (read.State, read.RepeatCounter, read.DefectCounter, read.InspectionOffCounter));
                Assert.Equal(ticket.PendingTime, read.StateTime);
                Assert.Equal(new[] { LaneProcessingState.NoDefect, LaneProcessingState.Defective, LaneProcessingState.NoDefect }, read.GetLaneStates());
                Assert.Equal("lane-C", read.GetLaneID(2));
                Assert.Equal(ticket.RelativeDirectory, read.RelativeDirectory);
            });
        }

        [Fact]
        public void Ticket_WrittenThroughBinaryTypeIO_ReadsBackAsTicket()
        {
            Isolated.Run(() =>
            {
                var ticket = NewTicket(Isolated.NewFolder("bin"), "R2");
                var stream = new MemoryStream();
                // The IO is built over the registry of known binary types; WriteStart must come
                // before BinaryWrite, and ReadStart before BinaryRead.
                var io = new BinaryTypeIO(RegisterKnownBinaryTubeScanTypes.Instance);
                var writer = new BinaryWriter(stream);
                io.WriteStart(writer);
                io.BinaryWrite(writer, ticket);

                // Rewinds the stream so that reading begins at the header WriteStart put down.
                stream.Position = 0;
                var reader = new BinaryReader(stream);
                io.ReadStart(reader);
                RollTicket read = io.BinaryRead(reader);

                Assert.True(read.IsSameRollAs(ticket));
                Assert.Equal((RollState.Pending, 100, LaneProcessingState.Defective), (read.State, read.RepeatCounter, read.GetLaneState(1)));
                Assert.Equal(ticket.AbsoluteDirectory, read.AbsoluteDirectory);
                // NewTicket never assigns TotalLength_m, so the expected 25.0 has to come from the
                // other values carried through the binary round trip.
                Assert.Equal(25.0, read.TotalLength_m);
            });
        }

        [Fact]
        public void Signing_NeedsAQLinkLicence_AndTheHashBreaksWhenTheTicketChanges()
        {
            Isolated.Run(() =>
            {
                var ticket = NewTicket(Isolated.NewFolder("sign"), "R3");

                // With no licence registered, hashing fails and leaves the usage at None and the
                // hash null.
                Assert.False(ticket.TryUpdateHash());
                Assert.Equal((RollTicketUsage.None, null), (ticket.AllowedUsage, ticket.RollHash));

                // Registers a licence holding only the AdherenceServerView feature.
                TestLicence.Register(Licenses.AdherenceServerView);
                Assert.True(ticket.TryUpdateHash());
                Assert.Equal(RollTicketUsage.Viewable, ticket.AllowedUsage);
                Assert.True(ticket.IsValid);
                // Only viewing is licensed, so an explicit request for editing signs nothing.
                Assert.False(ticket.TryUpdateHash(RollTicketUsage.Editable));

                // Any change to a hashed value such as the repeat counter makes the stored hash
                // stop matching, so IsValid turns false.
                ticket.UpdateCounter(101, 7, 3);
                Assert.False(ticket.IsValid);
            });
        }

        [Fact]
        public void RollSource_GivenARelativePath_KeepsThePath()
        {
            // A relative path is kept exactly as given, and its location kind stays Unknown.
            var node = new NetworkNode(@"rolls\R1");

            Assert.Equal((@"rolls\R1", LocationKind.Unknown), (node.UNCIPPath, node.LocationKind));
        }
    }

    /// <summary>
    /// The licence service as registered in the program, over a licence made with the licensing
    /// part's own API and a key pair made for the test.
    /// </summary>
    public class TestLicence : IInitializableService, ILicenseService
    {
        /// <summary>
        /// The wrapped service that every member below forwards to.
        /// </summary>
        private readonly ILicenseService m_Licence;

        private TestLicence(ILicenseService licence) { m_Licence = licence; }

        /// <summary>
        /// Lazy, so one key pair is made on first use and then shared by every Register call in the
        /// test run.
        /// </summary>
        private static readonly Lazy<(string Private, string Public)> s_Keys = new Lazy<(string, string)>(() =>
        {
            string dir = Isolated.NewFolder("keys");
            var keys = (Path.Combine(dir, "test.private"), Path.Combine(dir, "test.public"));
            LicenseFactory.CreateKeys(keys.Item1, keys.Item2);
            return keys;
        });

        /// <summary>
        /// Each call writes a new licence file in a fresh folder and signs it with the private key.
        /// Every feature gets the expiry DateTime.MaxValue. The file is then read back with the
        /// public key and wrapped in a new TestLicence that is registered as the service.
        /// </summary>
        public static void Register(params Licenses[] features)
        {
            string dir = Isolated.NewFolder("lic");
            string priv = s_Keys.Value.Private, pub = s_Keys.Value.Public;
            string file = Path.Combine(dir, "SN1_TubeScanLicense.txt");
            var creation = LicenseFactory.CreateLicense(file, priv);
            foreach (var feature in features)
                creation.AddLicense(feature, DateTime.MaxValue, "tester", "P-1");
            creation.Store();
            System.Threading.Thread.Sleep(20);
            // Registering a new instance replaces the licence service seen by tickets, so later
            // TryUpdateHash calls use these features.
            new TestLicence(new LicenseServiceImpl(LicenseFactory.ReadLicense(file, pub))).Register();
        }

        public ServiceType ServiceType => ServiceType.License;
        public bool Initialized => true;
        /// <summary>
        /// The wrapped service is complete once it has been read, so Initialized is always true and
        /// Initialize does nothing.
        /// </summary>
        public void Initialize() { }
        public ILicense License => m_Licence.License;
        /// <summary>
        /// Writes to FileName are ignored, so the service always reports the file it was read from.
        /// </summary>
        public string FileName { get => m_Licence.FileName; set { } }
        public string LicenseCustomer => m_Licence.LicenseCustomer;
        public string LicenseProject => m_Licence.LicenseProject;
        public string LicenseSystemSN => m_Licence.LicenseSystemSN;
        public string SystemType => m_Licence.SystemType;
        public string LicenseID => m_Licence.LicenseID;
        public bool IsValid => m_Licence.IsValid;
        public System.Collections.Generic.IEnumerable<(Licenses lic, DateTime validity)> AvailableLicenses => m_Licence.AvailableLicenses;
        public DateTime ProductionDate => m_Licence.ProductionDate;
        public DateTime ModificationDate => m_Licence.ModificationDate;
        public LicenseType GetLicenseType(Licenses feature) => m_Licence.GetLicenseType(feature);
        public bool IsLicenseFeatureEnabled(Licenses feature) => m_Licence.IsLicenseFeatureEnabled(feature);
        public int LicenseFeatureDaysAvailable(Licenses feature) => m_Licence.LicenseFeatureDaysAvailable(feature);
    }
}
