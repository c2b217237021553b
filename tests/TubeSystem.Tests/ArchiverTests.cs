/*
 * Runs the ticket archiver against real folders under the base folder set up by Isolated, with
 * QLink settings and a status-message service supplied through Fake. Each test builds a Rig, which
 * registers those, catches the ArchivingSettings instance when it is registered and initializes
 * the archiver. The test then drops roll tickets into the queue folders of their states and sets
 * each state's mode and destination. Finally it checks which files and folders remain. Each body
 * runs through Isolated.Run on its own thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using AuxiliaryFunctions.IO;
using JalbeNix.Serialization.Xml;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.QLink;
using TubeSystem.Objects.Orders;
using TubeSystem.Workflow.Archiving;
using Xunit;

namespace TubeSystem.Tests
{
    /// <summary>
    /// The archiver scans the program's fixed ticket folder (Orders\TicketSystem), so all its tests
    /// live in this one class and run one after the other.
    /// </summary>
    public class ArchiverTests
    {
        private class Rig
        {
            /// <summary>
            /// A fresh, empty folder for each rig.
            /// </summary>
            public readonly string Destination = Isolated.NewFolder("archive");
            public readonly TicketArchiver Archiver;
            public ArchivingSettings Settings;
            /// <summary>
            /// Records every call made on it, so the space test can count PopupMessage calls.
            /// </summary>
            public readonly Fake Messages = Fake.Service(ServiceType.StatusMessage, typeof(IStatusMessageService));

            public Rig(bool allowOverwrite = false)
            {
                TestLicence.Register();
                Fake.Settings(SettingsType.QLink, typeof(IQLinkSettings))
                    .Answer("AllowOverwriteArchivedRolls", allowOverwrite).Answer("MoveRollNextLevelPath", "");
                // The handler is attached before the archiver is created, so an ArchivingSettings
                // registered while it is built or initialized is caught here; Set and the tests
                // then change that instance in place.
                ServiceExtensions.Settings.RegisteredEvent += s => { if (s is ArchivingSettings a) Settings = a; };
                Archiver = new TicketArchiver();
                Archiver.Initialize();
                Assert.True(Archiver.Initialized);
            }

            /// <summary>
            /// A ticket in the queue folder of its state, with its roll folder under the order.
            /// </summary>
            public (string Ticket, string RollDir) AddRoll(string rollId, RollState state)
            {
                // Each state has its own queue subfolder below the orders folder.
                string queue = Path.Combine(Directories.PathOrders, state.GetTicketSubfolder());
                Directory.CreateDirectory(queue);
                var ticket = RollTicketTests.NewTicket(queue, rollId);
                // Leads from the ticket's folder to ORDER1\<ticket name>; a moved roll keeps that
                // ORDER1 level at its destination.
                ticket.RelativeDirectory = Path.Combine("..", "..", "ORDER1", ticket.CorrectedFileNameWithoutExt);
                // The state is set before the roll folder is made and the ticket stored, so the
                // stored file carries it.
                ticket.ChangeState(state);
                Directory.CreateDirectory(ticket.AbsoluteDirectory);
                File.WriteAllText(Path.Combine(ticket.AbsoluteDirectory, "rollmap.tdf"), "roll data");
                string file = Path.Combine(queue, ticket.CorrectedFileNameWithoutExt + ".item");
                ticket.StoreTicket(file);
                return (file, ticket.AbsoluteDirectory);
            }

            public void Set(RollState state, ArchivingMode mode, string destination)
            {
                Settings[state].Mode = mode;
                Settings[state].DestinationFolder = destination ?? "";
                // IMMEDIATE makes a ticket due as soon as the archiver sees it, so WaitFor does
                // not have to sit out a delay.
                Settings[state].ArchiveAfterSeconds = ArchivingSetting.IMMEDIATE;
            }
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // Polls up to 100 times at 100 ms, about 10 seconds, and returns a fresh check of the
            // condition, so a success on the last wait still passes.
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        [Fact]
        public void Archiver_MovesDeletesAndExportsRollsByTheirStateSettings()
        {
            Isolated.Run(() =>
            {
                var rig = new Rig(allowOverwrite: true);
                string exportTo = Isolated.NewFolder("export");
                rig.Set(RollState.Pending, ArchivingMode.Move, rig.Destination);
                rig.Set(RollState.Sealed, ArchivingMode.Delete, null);
                rig.Set(RollState.Finished, ArchivingMode.Export, exportTo);
                var moved = rig.AddRoll("M1", RollState.Pending);
                var deleted = rig.AddRoll("D1", RollState.Sealed);
                var exported = rig.AddRoll("E1", RollState.Finished);
                var kept = rig.AddRoll("K1", RollState.Skipped);

                // Stop sits in finally so the archiver stops even when the wait fails.
                rig.Archiver.Start();
                try
                {
                    // Only the three archived tickets are awaited; the Skipped one has to remain.
                    Assert.True(WaitFor(() => !File.Exists(moved.Ticket) && !File.Exists(deleted.Ticket) && !File.Exists(exported.Ticket)));
                }
                finally
                {
                    rig.Archiver.Stop();
                }

                string name = Path.GetFileName(moved.RollDir);
                string movedTo = Path.Combine(rig.Destination, "ORDER1", name);
                Assert.False(Directory.Exists(moved.RollDir));
                Assert.Equal("roll data", File.ReadAllText(Path.Combine(movedTo, "rollmap.tdf")));
                // The moved roll carries its own ticket, marked archived and pointing at its folder.
                var archived = CustomXmlDeserializer.DeserializeTypeFile<RollTicket>(Path.Combine(movedTo, name + ".item"), 1, movedTo);
                Assert.Equal((RollState.Archived, "."), (archived.State, archived.RelativeDirectory));

                Assert.False(Directory.Exists(deleted.RollDir));

                Assert.True(Directory.Exists(exported.RollDir));
                Assert.True(File.Exists(Path.Combine(exportTo, "ORDER1", Path.GetFileName(exported.RollDir), "rollmap.tdf")));

                // Skipped rolls keep the default setting: never archived.
                Assert.True(File.Exists(kept.Ticket) && Directory.Exists(kept.RollDir));
                // The ticket folder is fixed and shared by this class's tests, so the left-over
                // ticket is removed to keep it out of later scans.
                File.Delete(kept.Ticket);
            });
        }

        [Fact]
        public void SpaceCheck_WarnsWhenAnArchiveDestinationRunsShortOfTheConfiguredSpace()
        {
            Isolated.Run(() =>
            {
                var rig = new Rig();
                rig.Set(RollState.Pending, ArchivingMode.Move, rig.Destination);
                // Pending points at an existing folder, Finished at a subfolder that does not
                // exist.
                rig.Set(RollState.Finished, ArchivingMode.Move, Path.Combine(rig.Destination, "missing"));

                // The test expects 10 GB to be free on the disk, so no popup may appear.
                rig.Settings.WarnArchiverDestinationSpaceGB = 10;
                rig.Archiver.CheckSpace();
                Assert.DoesNotContain(rig.Messages.Calls, c => c.Name == "PopupMessage");

                // No disk here has a petabyte free; only the existing destination is checked.
                rig.Settings.WarnArchiverDestinationSpaceGB = 1000 * 1000;
                rig.Archiver.CheckSpace();
                Assert.Single(rig.Messages.Calls, c => c.Name == "PopupMessage");
            });
        }

        [Fact]
        public void ListedTicket_ArchivesOnRequest_WithoutWaitingForItsTime()
        {
            Isolated.Run(() =>
            {
                var rig = new Rig();
                rig.Set(RollState.Sealed, ArchivingMode.Delete, null);
                // An hour replaces Set's IMMEDIATE, so the ticket is listed but not yet due.
                rig.Settings[RollState.Sealed].ArchiveAfterSeconds = 3600;
                var roll = rig.AddRoll("L1", RollState.Sealed);

                var listed = rig.Archiver.ListArchiveTickets().Cast<TicketArchiver.ArchivingInfo>().Single();
                Assert.Equal((ArchivingMode.Delete, TimeSpan.FromHours(1)), (listed.ArchiveMode, listed.ArchiveAfter.Value));
                // The ticket was just created, so between 59 and 60 minutes remain.
                Assert.InRange(listed.ArchiveIn.Value.TotalMinutes, 59, 60);

                // Archive applies the Delete mode at once, removing both the ticket and its roll
                // folder.
                Assert.True(listed.Archive());
                Assert.False(File.Exists(roll.Ticket) || Directory.Exists(roll.RollDir));
            });
        }
    }
}
