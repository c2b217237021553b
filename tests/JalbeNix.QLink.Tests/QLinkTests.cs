/*
 * Tests the roll naming, production state, ticket sources, roll filter, editor settings, signing,
 * net counter, lane selection and rewinder signal logic of QLink. Each test runs inside
 * Isolated.Run with its own Fake services and settings. Isolated.Ticket writes a roll ticket into
 * a fresh folder. RollListFilter.HasMatch and the QLinkSignalQueue type are reached by reflection,
 * so renaming them breaks the tests only at run time. The rewinder tests share Roll, which places
 * defects at repeats 40 and 60 on lane 0 and 70 on lane 1, and SignalsFor, which fakes settings
 * and the signal queue, builds a queue from that data and returns the recorded fake.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AuxiliaryFunctions.IO;
using Brilato.Core.SystemSettings;
using Brilato.Licensing;
using JalbeNix.QLink.RollManagement;
using JalbeNix.QLink.Services;
using JalbeNix.QLink.Services.ProductionState;
using JalbeNix.QLink.Settings;
using JalbeNix.QLink.UI;
using JalbeNix.QLink.UI.Controls;
using JalbeNix.QLink.UI.NetCounter.Slitter;
using JalbeNix.Serialization;
using JalbeNix.Serialization.Xml;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using JalbeNix.Signaling.Interface;
using TubeContracts.Configuration;
using TubeContracts.Configuration.QLink;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Signals;
using TubeContracts.IO;
using TubeContracts.QLink;
using TubeSystem.Objects;
using TubeSystem.Objects.Orders;
using TubeSystem.Objects.RollMap;
using TubeSystem.Workflow.NetCounters;
using Xunit;

namespace JalbeNix.QLink.Tests
{
    public class QLinkTests
    {
        [Fact]
        public void NextRollID_CountsOnFromTheLastRoll_UntilAnExternalNameIsGivenForOneRoll()
        {
            Isolated.Run(() =>
            {
                string dir = Isolated.NewFolder("naming");
                var next = new NextRollTicketService();

                // The number after the last separator is counted on: LINE_41 gives LINE_42.
                next.UpdateNextRollInfo(Isolated.Ticket(dir, "LINE_41"));
                Assert.Equal("LINE_42", next.RollID);
                // Without a separator before the number the ID can't be counted on, so the name is cleared.
                next.UpdateNextRollInfo(Isolated.Ticket(dir, "LINE41"));
                Assert.False(next.IsSet);

                // A name given from outside stops automatic naming; CanAutoSet turns false until a
                // ticket with that ID arrives.
                next.Set(new NameRollRequest { RollID = "EXT-7", RollDescription = "from MES", InspectionMachineName = "M2" });
                Assert.Equal(("EXT-7", "from MES", "M2", false), (next.RollID, next.RollDescription, next.InspectionMachineName, next.CanAutoSet));
                // The arriving ticket uses the external name up: it is cleared, and automatic
                // naming is allowed again.
                next.UpdateNextRollInfo(Isolated.Ticket(dir, "EXT-7"));
                Assert.Equal((false, true), (next.IsSet, next.CanAutoSet));
            });
        }

        [WpfFact]
        public void Production_RunsMakeReadyAndProductionInTurn_AndMakeReadyClearsTheNextRollName()
        {
            Isolated.Run(() =>
            {
                var production = new QLinkProductionService();
                new ExtensionSettings().Register();
                var next = new NextRollTicketService();
                next.Initialize();
                Assert.True(next.Initialized);
                // Production starts without a workflow; the first ChangeState leads into
                // MakeReady.
                Assert.Same(ProductionStates.NoWorkflow, production.CurrentState);

                next.Set("R-5");
                // Entering MakeReady clears R-5, the name set before it.
                Assert.True(production.ChangeState(null));
                Assert.Same(ProductionStates.MakeReady, production.CurrentState);
                Assert.False(next.IsSet);

                // A name set during MakeReady survives the step into production, and the next
                // change returns to MakeReady, so the two states alternate.
                next.Set("R-6");
                production.ChangeState(null);
                Assert.True(production.IsInProduction);
                Assert.Equal("R-6", next.RollID);
                production.ChangeState(null);
                Assert.Same(ProductionStates.MakeReady, production.CurrentState);
            });
        }

        [Fact]
        public void TicketSources_HaveUniqueNamesAndPaths_AndOneLocalPress()
        {
            Isolated.Run(() =>
            {
                string a = Isolated.NewFolder("pressA"), b = Isolated.NewFolder("pressB"), c = Isolated.NewFolder("rewinder");
                var sources = new RollTicketSourceInfoService();
                var press = new RollTicketSourceInfo("Local Press", a, SourceKind.Press, true);

                Assert.True(sources.Add(press));
                Assert.True(sources.HasLocalPress);
                // Only one local press may be listed.
                Assert.False(sources.Add(new RollTicketSourceInfo("Second Press", b, SourceKind.Press, true)));
                // Names are compared without case, so LOCAL PRESS clashes with Local Press.
                Assert.False(sources.Add(new RollTicketSourceInfo("LOCAL PRESS", c, SourceKind.Rewinder, false)));
                // Paths are compared without case as well.
                Assert.False(sources.CanAdd(a.ToUpperInvariant(), "Other", SourceKind.Archive, false));
                Assert.True(sources.Add(new RollTicketSourceInfo("Rewinder", c, SourceKind.Rewinder, false)));
                // An edit may keep the name, path and local press of the source it replaces, not take another's.
                Assert.True(sources.Edit(press, new RollTicketSourceInfo("Local Press", a, SourceKind.Press, true)));
                // Renaming to the name of another source, Rewinder, is refused.
                Assert.False(sources.Edit(press, new RollTicketSourceInfo("Rewinder", a, SourceKind.Press, true)));

                // Removing the only local press clears HasLocalPress.
                sources.Remove(press);
                Assert.False(sources.HasLocalPress);
                Assert.Equal(new[] { "Rewinder" }, sources.GetAllSourceInfos().Select(s => s.Name));
            });
        }

        [Fact]
        public void RollListFilter_WithOnlyAnArticle_ShowsTheRollsOfThatArticle()
        {
            Isolated.Run(() =>
            {
                string dir = Isolated.NewFolder("filter");
                var art7 = Isolated.Ticket(dir, "R_1");
                var other = Isolated.Ticket(dir, "R_2");
                other.ArticleID = "ART9";
                // HasMatch is non-public and is invoked by reflection.
                var hasMatch = typeof(RollListFilter).GetMethod("HasMatch", BindingFlags.NonPublic | BindingFlags.Instance);

                // With only ArticleID set, both combine modes must give the same answer: the
                // ticket with ART9 is excluded.
                foreach (var mode in new[] { ConditionCombineMode.And, ConditionCombineMode.Or })
                {
                    // The lower-case "art7" must still match the first ticket, so the article
                    // comparison ignores case.
                    var filter = new RollListFilter { ArticleID = "art7", CombineMode = mode };
                    Assert.Equal(new object[] { true, false }, new[] { art7, other }.Select(r => hasMatch.Invoke(filter, new object[] { r })));
                }
            });
        }

        [Fact]
        public void EditorSettings_FromTheSettingsFile_ReplaceTheSourcesAndKeepForceShutdown()
        {
            Isolated.Run(() =>
            {
                var sources = new RollTicketSourceInfoService();
                Fake.Service(ServiceType.License, typeof(ILicenseService));
                Fake.Settings(SettingsType.UserIO, typeof(IUserIOSettings));
                string dir = Isolated.NewFolder("settings"), press = Isolated.NewFolder("press");

                var saved = new QLinkEditorSettings { ForceShutdown = true, AutoUpdateInterval_ms = 250 };
                saved.RollTicketSourceInfos.Add(new RollTicketSourceInfo("Press A", press, SourceKind.Press, true));
                string file = Path.Combine(dir, "QLinkEditorSettings.xml");
                // The settings go through the XML serializer and back, as from the settings file,
                // before being assigned.
                CustomXmlSerializer.SerializeToFile(saved, file, 0, nameof(QLinkEditorSettings), FileOptions.None, MemberSerializationOptions.MemberStoreAsSystem);
                var read = CustomXmlDeserializer.DeserializeTypeFile<QLinkEditorSettings>(file, int.MaxValue, dir);

                var live = new QLinkEditorSettings();
                live.Initialize();
                // Assigning as System storage to a live, initialized instance replaces the
                // registered ticket sources with those read from the file.
                live.AssignAs(read, StoreIn.System);

                Assert.Equal((true, 250), (live.ForceShutdown, live.AutoUpdateInterval_ms));
                Assert.Equal(new[] { ("Press A", SourceKind.Press) }, sources.GetAllSourceInfos().Select(s => (s.Name, s.SourceKind)));
                Assert.True(sources.HasLocalPress);
            });
        }

        [Fact]
        public void Signing_StoresTheTicketWithTheLicensedUsage_ButNotWhileTheRollIsInProduction()
        {
            Isolated.Run(() =>
            {
                // The license fake enables only AdherenceServerManualModification.
                Fake.Service(ServiceType.License, typeof(ILicenseService))
                    .Returns("IsLicenseFeatureEnabled", a => (Licenses)a[0] == Licenses.AdherenceServerManualModification);
                string pending = Path.Combine(Isolated.NewFolder("TicketSystem"), "Pending");
                Directory.CreateDirectory(pending);
                var roll = Isolated.Ticket(pending, "S1");
                var running = Isolated.Ticket(pending, "S2");
                // S2 is put into production and must be skipped when signing.
                running.ChangeState(RollState.InProduction);
                var service = new QLinkRollService();

                service.Sign(new IRollTicket[] { roll, running }, RollTicketUsage.Editable);

                // Only S1 is written as an .item file in Pending, with Editable usage and marked
                // valid; S2 keeps usage None.
                string file = Assert.Single(Directory.GetFiles(pending, "*.item"));
                var stored = CustomXmlDeserializer.DeserializeTypeFile<RollTicket>(file, 1, pending);
                Assert.Equal(("S1", RollTicketUsage.Editable, true), (stored.RollID, stored.AllowedUsage, stored.IsValid));
                Assert.Equal(RollTicketUsage.None, running.AllowedUsage);
            });
        }

        [Fact]
        public void NetCounter_LaneStateFollowsTheDefectLimits()
        {
            Isolated.Run(() =>
            {
                Fake.Service(ServiceType.RollCounter, typeof(IRollCounterReadService));
                var roll = Isolated.Ticket(Isolated.NewFolder("net"), "N1");
                var counter = new LaneLabelCounter(0);
                var lane = new LaneNetCounterViewModel(counter, 0, roll);
                // In absolute mode the good limit is 2 and the waste limit 10.
                var limits = (ISlitterNetCounterSettings)Fake.Of(typeof(ISlitterNetCounterSettings), typeof(ISlitterNetCounterSettings))
                    .Answer("CountMode", NetCounterMode.Absolute).Answer("GoodLimitAbsolute", 2.0).Answer("WasteLimitAbsolute", 10.0).Proxy;

                var states = new List<LaneProcessingState>();
                // Against a total of 100, the nets 99, 95 and 90 leave 1, 5 and 10 labels missing,
                // giving OK, Defective and Waste; so 10, equal to the waste limit, already counts
                // as waste.
                foreach (long net in new long[] { 99, 95, 90 })
                {
                    counter.NettoLabelCount = net;
                    lane.EvaluateCounter(100, limits);
                    states.Add(roll.GetLaneState(0));
                }

                Assert.Equal(new[] { LaneProcessingState.OK, LaneProcessingState.Defective, LaneProcessingState.Waste }.Select(x => (int)x), states.Select(x => (int)x));
                // The lane ID is the roll ID plus "_" and the lane number counted from 1: lane 0
                // gives N1_1.
                Assert.Equal("N1_1", roll.GetLaneID(0));
            });
        }

        [Fact]
        public void LaneSelection_PreselectsUnratedLanes_AndLeavesWasteLanesOut()
        {
            Isolated.Run(() =>
            {
                // Loading several lanes has to be allowed, or only one lane could be preselected.
                Fake.Settings(SettingsType.RollManagement, typeof(IRollManagementSettings)).Answer("AllowLoadingMultipleLanes", true);
                var roll = Isolated.Ticket(Isolated.NewFolder("lanes"), "L1");
                roll.ChangeLaneState(1, LaneProcessingState.Waste);

                var selection = new QLinkLaneSelectionViewModel(roll);

                // Of the ticket's three lanes, the waste lane 1 is left out; LanesToLoad holds one
                // bit per lane, so 0b101 means lanes 0 and 2.
                Assert.Equal(new[] { true, false, true }, selection.Lanes.Select(l => l.Load));
                Assert.Equal(0b101u, selection.LanesToLoad);
            });
        }

        [Fact]
        public void RollInformation_DisposedViewModel_NoLongerFollowsRollChanges()
        {
            Isolated.Run(() =>
            {
                Fake.Settings(SettingsType.RollManagement, typeof(IRollManagementSettings));
                var roll = Isolated.Ticket(Isolated.NewFolder("info"), "I1");
                var provider = Fake.Of(typeof(IProvideRollInformation), typeof(IProvideRollInformation)).Answer("CurrentRoll", roll);
                var model = new RollInformationViewModel((IProvideRollInformation)provider.Proxy);
                int changes = 0;
                model.PropertyChanged += (s, e) => changes++;

                // After Dispose, a lane change on the roll must raise no PropertyChanged.
                model.Dispose();
                roll.ChangeLaneState(1, LaneProcessingState.Waste);

                Assert.Equal(0, changes);
            });
        }

        private static (IEnumerable<IQLinkSignal> Queue, Fake SignalQueue) SignalsFor(RewinderDefectsData data, int lanes, bool stopForNotInspected, bool steadyWaste = false)
        {
            Fake.Settings(SettingsType.QLinkRewinder, typeof(IQLinkRewinderSettings)).Answer("StopForNotInspected", stopForNotInspected).Answer("SteadyWasteSignal", steadyWaste);
            Fake.Settings(SettingsType.Roll, typeof(IRollSettings)).Answer("ImagesPerLane", 1);
            Fake.Settings(SettingsType.IOControl, typeof(IIOControlSettings)).Answer("RewinderControlForCurrentModeEnabled", true);
            Fake.Settings(SettingsType.Placement, typeof(IPlacementSettings));
            // Each faked CreateSignal returns a signal whose Repeat is the first argument and
            // whose Types is the third, so the test can read back what was sent.
            var signalQueue = Fake.Service(ServiceType.SignalQueue, typeof(ISignalQueue))
                .Returns("CreateSignal", a => Fake.Of(typeof(ISignal), typeof(ISignal)).Answer("Repeat", a[0]).Answer("Types", a[2]).Proxy);

            var type = typeof(QLinkRollService).Assembly.GetType("JalbeNix.QLink.Services.QLinkSignalQueue");
            // QLinkSignalQueue is not public and is created by reflection; the queue object itself
            // enumerates the IQLinkSignal entries.
            object queue = Activator.CreateInstance(type, 1000);
            type.GetMethod("PopulateQueue").Invoke(queue, new object[] { data, lanes });
            return ((IEnumerable<IQLinkSignal>)queue, signalQueue);
        }

        private static RewinderDefectsData Roll(int position)
        {
            Fake.Settings(SettingsType.RollMap, typeof(IRollMapSettings));
            // Maximum 200 leaves room for every defect and zone repeat used by the tests.
            var data = new RewinderDefectsData(new DefectPresentersRegistrar()) { Maximum = 200 };
            foreach (var (repeat, lane) in new[] { (40, 0), (60, 0), (70, 1) })
            {
                data.Position = repeat;
                data.AddInspectionDefectOnCurrentPosition(InspectionDefectType.InspectionDefect, lane, 0, WasteState.None, LaneDefectSize.Small, null);
            }
            // The position set last is the synced position; signals behind it are not sent.
            data.Position = position;
            return data;
        }

        [Fact]
        public void RewinderSignals_StopAtDefectsAndUserWaste_AndOnlyAheadOfTheSyncPosition()
        {
            Isolated.Run(() =>
            {
                var data = Roll(50);
                // The user waste zone spans repeats 65 to 75 and covers the defect at 70.
                data.Workflow.AddUserWasteZone(false, 65, 75, 0, 1);

                var (queue, signalQueue) = SignalsFor(data, 2, false);

                // The defect at 70 lies in the user waste zone and gets no stop of its own.
                Assert.Equal(new[] { (40, SignalTypes.QLink), (60, SignalTypes.QLink), (65, SignalTypes.QLinkWasteStart), (75, SignalTypes.QLinkWasteStop) },
                    queue.Select(s => (s.Repeat, s.SignalType)));
                // The stop at 60 is for lane 0, so its mask is bit 0, value 1.
                Assert.Equal((LaneType)1UL, queue.First(s => s.Repeat == 60).LaneMask);
                // The defect at 40 lies behind the synced position and is not sent to the rewinder.
                Assert.Equal(new object[] { 60, 65, 75 }, signalQueue.Calls.Where(c => c.Name == "CreateSignal").Select(c => c.Args[0]));
                // The three CreateSignal calls are each followed by an Add to the signal queue.
                Assert.Equal(3, signalQueue.Calls.Count(c => c.Name == "Add"));
            });
        }

        [Fact]
        public void RewinderSignals_WithSteadyWaste_StopAgainAtDefectsAfterTheUserWaste()
        {
            Isolated.Run(() =>
            {
                var data = Roll(10);
                data.Workflow.AddUserWasteZone(false, 50, 53, 0, 1);

                var (queue, _) = SignalsFor(data, 2, false, steadyWaste: true);

                // With a steady waste signal, the zone from 50 to 53 gives one signal per repeat,
                // 50, 51 and 52, in place of a start and a stop; the defects at 60 and 70 still
                // give stops.
                Assert.Equal(new[] { 40, 50, 51, 52, 60, 70 }, queue.Select(s => s.Repeat));
                // The last stop, at 70, is on lane 1, so the mask is bit 1, value 2.
                Assert.Equal((LaneType)2UL, queue.Last().LaneMask);
            });
        }

        [Fact]
        public void RewinderSignals_DefectsInsideAnInspectionOffStretch_GiveNoStop()
        {
            Isolated.Run(() =>
            {
                var data = Roll(10);
                // A new roll starts as not inspected until inspection is switched on at its start.
                data.Bookmarks.AddNewInspectionOnEntry(0);
                data.Bookmarks.AddNewInspectionOffEntry(55);
                data.Bookmarks.AddNewInspectionOnEntry(65);

                // StopForNotInspected is on, so the off stretch from 55 to 65 becomes a waste
                // start and stop, and the defect at 60 inside it gives no stop.
                var (queue, _) = SignalsFor(data, 2, true);

                Assert.Equal(new[] { (40, SignalTypes.QLink), (55, SignalTypes.QLinkWasteStart), (65, SignalTypes.QLinkWasteStop), (70, SignalTypes.QLink) },
                    queue.Select(s => (s.Repeat, s.SignalType)));
            });
        }

        [Fact]
        public void PressQueues_WithNegativeFlushInterval_SetCrashedProductionTicketsAside()
        {
            Isolated.Run(() =>
            {
                // A negative flush interval makes the queues set tickets left in the production
                // queue aside as .error on start.
                Fake.Settings(SettingsType.RollMap, typeof(IRollMapSettings)).Answer("FlushIntervalSeconds", -1);
                string production = Path.Combine(Directories.PathOrders, Directories.PathTicketQueueProduction);
                Directory.CreateDirectory(production);
                File.WriteAllText(Path.Combine(production, "CRASHED.item"), "<RollTicket />");

                var queues = new PressRollTicketQueues(false);

                // The rename is waited for with WaitFor rather than checked at once.
                Assert.True(Isolated.WaitFor(() => File.Exists(Path.Combine(production, "CRASHED.error"))));
                Assert.False(File.Exists(Path.Combine(production, "CRASHED.item")));
            });
        }
    }
}
