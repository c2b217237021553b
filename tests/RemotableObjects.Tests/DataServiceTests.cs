/*
 * Checks that nqWcfDefectsData mirrors a station's DefectsData when it reads through a
 * WcfDataService that is called directly. Each test builds a station inside Station.Run and adds
 * defects, waste, lane off/on positions, track events, feature defects or bookmarks to it. The
 * test then connects a client with Connect and pulls data with UpdateAllDataOpt or
 * GetAllMachineCountersAndMasks. The masks passed to the pull decide which lanes and kinds are
 * fetched: AllInspection and AllFeature set every bit, and the last test sets only one.
 */
using System.Linq;
using RemotableObjects.WcfClient;
using RemotableObjects.WcfService.Implementation;
using TubeContracts.Enums;
using TubeContracts.Enums.Inspection;
using TubeContracts.Enums.QLink;
using TubeContracts.Inspection;
using TubeContracts.QLink;
using TubeSystem.Objects;
using TubeSystem.Objects.RollMap;
using Xunit;

namespace RemotableObjects.Tests
{
    /// <summary>
    /// The station's DefectsData behind a WcfDataService, read by an nqWcfDefectsData client that
    /// calls the service directly (unit calls, no host).
    /// </summary>
    public class DataServiceTests
    {
        /// <summary>
        /// -1 has every bit set. The masks carry one bit per lane, so for example Small = 1
        /// &lt;&lt; 1 selects only lane 1 in the last test.
        /// </summary>
        private static readonly InspectionDefectsUpdateMasks AllInspection = new InspectionDefectsUpdateMasks { Small = -1, Medium = -1, Large = -1 };
        private static readonly FeatureDefectsUpdateMasks AllFeature = new FeatureDefectsUpdateMasks { DistanceMonitoring = -1, DeltaE = -1, Barcode = -1, OCR = -1 };

        private static nqWcfDefectsData Connect(DefectsData station)
        {
            var service = new WcfDataService();
            ((IBaseWcfService)service).SetupParameters(station);
            // The service is set up over the station first, so the client's calls read that
            // station's data.
            return new nqWcfDefectsData(service, new DefectPresentersRegistrar());
        }

        /// <summary>
        /// The defect is added at the station's current position, so Position is set first;
        /// Defect(station, 10, ...) gives a DefectPosition of 10.0.
        /// </summary>
        private static void Defect(DefectsData station, double position, int lane, LaneDefectSize size, WasteState waste = WasteState.None)
        {
            station.Position = position;
            station.AddInspectionDefectOnCurrentPosition(InspectionDefectType.InspectionDefect, lane, 0, waste, size, null);
        }

        private static void SyncAll(nqWcfDefectsData client)
        {
            // uint.MaxValue sets every bit of the track, waste and off/on lane masks.
            client.UpdateAllDataOpt(AllInspection, AllFeature, uint.MaxValue, uint.MaxValue, uint.MaxValue, false);
        }

        [Fact]
        public void ClientMirrorsDefectsWasteLaneOffOnTracksAndBookmarksOfTheStation()
        {
            Station.Run(() =>
            {
                var station = new DefectsData();
                Defect(station, 10, 2, LaneDefectSize.Medium);
                Defect(station, 11, 3, LaneDefectSize.Large);
                // Waste | Start on lane 1 opens a waste range at 12 with no stop, which the client
                // reports as (12, double.MaxValue).
                Defect(station, 12, 1, LaneDefectSize.Small, WasteState.Waste | WasteState.Start);
                station.AddWebWasteStartPosition(12);
                station.AddLaneInspectionOffPosition(4, 20);
                // The values checked later are the third and fifth constructor arguments, position
                // 11 and storage index 7, on track 1.
                station.TrackEvents[1].Add(new LaneError(0, 1, 11, null, 7, 8));
                station.FeatureDefects.Add(new LaneError(5, -1, 13, NullLaneImageDefectMatrix.Instance, 9, 0) { DefectType = InspectionDefectType.BarcodeDefect });
                // An inspection-on entry at 5 with no earlier off reaches the client as an off/on
                // pair (0, 5).
                station.Bookmarks.AddNewInspectionOnEntry(5);

                var client = Connect(station);
                SyncAll(client);

                Assert.Equal(new[] { 10.0 }, client.Defects.GetAllDefectsFromLaneByDefectSize(2, LaneDefectSize.Medium).Select(d => d.DefectPosition));
                Assert.Equal(new[] { 11.0 }, client.Defects.GetAllDefectsFromLaneByDefectSize(3, LaneDefectSize.Large).Select(d => d.DefectPosition));
                Assert.Equal(new[] { (12.0, double.MaxValue) }, client.LaneWaste[1].Select(w => (w.Start, w.Stop)));
                Assert.Equal(new[] { 12.0 }, client.WebWaste.Select(w => w.Start));
                Assert.Equal(new[] { 20.0 }, client.LaneOffOn[4].Select(o => o.Start));
                Assert.Equal(new[] { (11.0, 7) }, client.TrackEvents[1].Select(e => (e.DefectPosition, e.DefectStorageIndex)));
                Assert.Equal(1, client.FeatureDefects.GetDefectCount(DefectCategory.Barcode));
                Assert.Equal(new[] { (0.0, 5.0) }, client.Bookmarks.InspectionOffOnCollection.Select(b => (b.Off, b.On)));
            });
        }

        [Fact]
        public void MachineCountersAndMasksArriveInTheOrderTheStationGaveThem()
        {
            Station.Run(() =>
            {
                var station = new DefectsData();
                // The station fills its machine counters through this out-parameter handler; the
                // client must receive each value in the same slot.
                station.ReadAllMachineCounters += (out bool stopped, out ProductionStateID state, out int repeats, out int labels, out int goodLabels,
                    out int badLabels, out int goodRepeats, out int badRepeats, out LaneProcessingState[] lanes) =>
                {
                    stopped = true; state = ProductionStateID.InProduction; repeats = 100; labels = 200; goodLabels = 190;
                    badLabels = 10; goodRepeats = 97; badRepeats = 3; lanes = new[] { LaneProcessingState.OK, LaneProcessingState.Defective };
                };
                Defect(station, 10, 2, LaneDefectSize.Medium);
                Defect(station, 12, 1, LaneDefectSize.Small, WasteState.Waste | WasteState.Start);
                station.AddLaneInspectionOffPosition(4, 20);
                // Set after the defects, so 42 is the position the client reads, not the last
                // defect position.
                station.Position = 42;

                var client = Connect(station);
                client.GetAllMachineCountersAndMasks(out var stoppedRead, out var stateRead, out var clear, out var position, out var repeatsRead,
                    out var labelsRead, out var goodLabelsRead, out var badLabelsRead, out var goodRepeatsRead, out var badRepeatsRead,
                    out var inspection, out var feature, out var trackMask, out var wasteMask, out var offOnMask, out var laneStates);

                // clear comes back as 0 next to the stopped flag, state and position.
                Assert.Equal((true, ProductionStateID.InProduction, 0, 42.0), (stoppedRead, stateRead, clear, position));
                Assert.Equal((100, 200, 190, 10, 97, 3), (repeatsRead, labelsRead, goodLabelsRead, badLabelsRead, goodRepeatsRead, badRepeatsRead));
                Assert.Equal(new[] { LaneProcessingState.OK, LaneProcessingState.Defective }, laneStates);
                // Lane 2 has a medium defect, so Medium is 1 << 2 = 4. The small defect on lane 1
                // carries a waste state and leaves Small at 0.
                Assert.Equal((0L, 1L << 2, 0L), (inspection.Small, inspection.Medium, inspection.Large));
                // The waste start on lane 1 gives a waste mask of 1 << 1 = 2. The off position on
                // lane 4 gives an off/on mask of 1 << 4 = 16. No track event was added, so the
                // track mask is 0.
                Assert.Equal((0u, 1u << 1, 1u << 4), (trackMask, wasteMask, offOnMask));
                Assert.Equal(0L, feature.Barcode);
            });
        }

        [Fact]
        public void SecondSyncFetchesOnlyWhatIsNewForLaneOffOnAndWebWaste()
        {
            Station.Run(() =>
            {
                var station = new DefectsData();
                // Lane 4 and the web each get a closed range before the first sync.
                station.AddLaneInspectionOffPosition(4, 20);
                station.AddLaneInspectionOnPosition(4, 25);
                station.AddWebWasteStartPosition(12);
                station.AddWebWasteStopPosition(14);
                var client = Connect(station);
                SyncAll(client);

                // One new off position and one new web waste start come after the first sync. Two
                // more syncs follow, so a pull that re-fetched earlier entries would show up as
                // duplicates in the lists below.
                station.AddLaneInspectionOffPosition(4, 30);
                station.AddWebWasteStartPosition(40);
                SyncAll(client);
                SyncAll(client);

                Assert.Equal(new[] { 20.0, 30.0 }, client.LaneOffOn[4].Select(o => o.Start));
                Assert.Equal(new[] { 12.0, 40.0 }, client.WebWaste.Select(w => w.Start));
            });
        }

        [Fact]
        public void LaneWithoutItsMaskBitIsNotFetched()
        {
            Station.Run(() =>
            {
                var station = new DefectsData();
                Defect(station, 10, 0, LaneDefectSize.Small);
                Defect(station, 11, 1, LaneDefectSize.Small);
                var client = Connect(station);

                // Only bit 1 of Small is set and the track, waste and off/on masks are 0, so only
                // lane 1's small defect is pulled.
                client.UpdateAllDataOpt(new InspectionDefectsUpdateMasks { Small = 1L << 1 }, AllFeature, 0, 0, 0, false);

                Assert.Empty(client.Defects.GetAllDefectsFromLaneByDefectSize(0, LaneDefectSize.Small));
                Assert.Single(client.Defects.GetAllDefectsFromLaneByDefectSize(1, LaneDefectSize.Small));
            });
        }
    }
}
