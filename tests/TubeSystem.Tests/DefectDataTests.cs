/*
 * Checks that defect data comes back from its files. DefectsData covers lane and web waste, lane
 * inspection off and on, inspection bookmarks and user waste zones, while BinaryTypeIO and
 * FileStream carry lane error lists. It also pins the lane mask for a lane above 32 and the
 * measurement flag of offline roll tracks. Tests that build DefectsData register RollMap settings
 * through Fake first and run on their own thread through Isolated.Run.
 */
using System.IO;
using System.Linq;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Inspection;
using TubeStorage.Binary;
using TubeSystem.Objects;
using Xunit;

namespace TubeSystem.Tests
{
    public class DefectDataTests
    {
        [Fact]
        public void WasteLaneOffOnAndBookmarks_SavedNextToTheRoll_LoadBack()
        {
            Isolated.Run(() =>
            {
                var ticket = RollTicketTests.NewTicket(Isolated.NewFolder("defects"), "D1");
                Directory.CreateDirectory(ticket.AbsoluteDirectory);
                Fake.Settings(SettingsType.RollMap, typeof(IRollMapSettings));
                var data = new DefectsData();
                data.Position = 10;
                // Lane 2 enters waste at 10 through the Start flag and leaves at 15 through Stop.
                data.AddInspectionDefectOnCurrentPosition(InspectionDefectType.InspectionDefect, 2, 0, WasteState.Waste | WasteState.Start, LaneDefectSize.Small, null);
                data.Position = 15;
                data.AddInspectionDefectOnCurrentPosition(InspectionDefectType.InspectionDefect, 2, 0, WasteState.Stop, LaneDefectSize.Small, null);
                data.AddWebWasteStartPosition(12);
                data.AddWebWasteStopPosition(14);
                data.AddLaneInspectionOffPosition(1, 20);
                data.AddLaneInspectionOnPosition(1, 30);
                // Inspection counts as off from the start until it is switched on.
                data.Bookmarks.AddNewInspectionOnEntry(5);
                data.Bookmarks.AddNewInspectionOffEntry(40);
                data.Bookmarks.AddNewInspectionOnEntry(45);
                data.Workflow.AddUserWasteZone(false, 50, 60, 0, 1);
                // Waste and bookmarks go into rollmap.tbp in the roll folder and the workflow
                // through SaveWorkflow; both are loaded back from the ticket alone.
                using (var fs = File.Create(Path.Combine(ticket.AbsoluteDirectory, "rollmap.tbp")))
                    data.SaveData(fs);
                Assert.True(data.SaveWorkflow(ticket));

                var read = new DefectsData();
                read.LoadWasteAndBookmarks(ticket);
                read.LoadWorkflow(ticket);

                // The lane waste ends one repeat before the first good repeat.
                Assert.Equal(new[] { (10.0, 14.0) }, read.LaneWaste[2].Select(w => (w.Start, w.Stop)));
                Assert.Equal(new[] { (12.0, 14.0) }, read.WebWaste.Select(w => (w.Start, w.Stop)));
                // GetWasteMask gives lane 2's bit at 13 and 0 at 11, before the web waste starts
                // at 12.
                Assert.Equal(1u << 2, read.GetWasteMask(13));
                Assert.Equal(0u, read.GetWasteMask(11));
                // Lane 1 is off from 20 to 30, so its bit 1 is set at 25 and clear at 31.
                Assert.Equal(1u << 1, read.GetDisabledLanesMask(25, 4));
                Assert.Equal(0u, read.GetDisabledLanesMask(31, 4));
                Assert.Equal(new[] { (0.0, 5.0), (40.0, 45.0) }, read.Bookmarks.InspectionOffOnCollection.Select(b => (b.Off, b.On)));
                Assert.Equal(new[] { (50.0, 60.0, 0, 1) }, read.Workflow.UserWasteZoneCollection.Select(z => (z.Start, z.Stop, z.LaneStart, z.LaneStop)));
            });
        }

        [Fact]
        public void LaneErrorList_WrittenToAFile_ReadsBackThroughFileStream()
        {
            Isolated.Run(() =>
            {
                var list = new ListLaneError(10, 3);
                // The second error sets neither size nor type and reads back with Small and
                // NoDefect.
                list.Add(new LaneError(1, -1, 5.5, null, 7, 8) { DefectSize = LaneDefectSize.Large, DefectType = InspectionDefectType.BarcodeDefect });
                list.Add(new LaneError(3, -1, 9, null, 9, 10));
                string file = Path.Combine(Isolated.NewFolder("lanes"), "track.bin");
                using (var fs = File.Create(file))
                {
                    var io = new BinaryTypeIO(RegisterKnownBinaryTubeScanTypes.Instance);
                    var writer = new BinaryWriter(fs);
                    // The stream header is written first, then the list.
                    io.WriteStart(writer);
                    io.BinaryWrite(writer, list);
                }

                var read = FileStream<ListLaneError>.ReadFile(file);

                Assert.Equal(new[] { (1, 5.5, 7, 8, LaneDefectSize.Large, InspectionDefectType.BarcodeDefect), (3, 9.0, 9, 10, LaneDefectSize.Small, InspectionDefectType.NoDefect) },
                    read.Select(e => (e.Lane, e.DefectPosition, e.DefectStorageIndex, e.EventStorageIndex, e.DefectSize, e.DefectType)));
                // A missing file reads back as null instead of throwing.
                Assert.Null(FileStream<ListLaneError>.ReadFile(file + ".missing"));
            });
        }

        [Fact]
        public void DisabledLaneAbove32_DoesNotMarkALowLane()
        {
            Isolated.Run(() =>
            {
                Fake.Settings(SettingsType.RollMap, typeof(IRollMapSettings));
                var data = new DefectsData();
                // In C# 1u << 33 shifts by 33 mod 32 = 1 and would set lane 1's bit; the mask has
                // to stay 0 instead.
                data.AddLaneInspectionOffPosition(33, 20);

                Assert.Equal(0u, data.GetDisabledLanesMask(25, 40));
            });
        }

        [Fact]
        public void OfflineRollTracks_ShowTheMeasurementTrackOnlyForMeasurementDefects()
        {
            // Of the two types, only the measurement defect type turns the measurement track on.
            Assert.False(new TubeSystem.Objects.RollMap.RollMapTracks.RollmapTracksSettings(InspectionDefectType.InspectionDefect).Measurement);
            Assert.True(new TubeSystem.Objects.RollMap.RollMapTracks.RollmapTracksSettings(InspectionDefectType.MeasurementDefect).Measurement);
        }
    }
}
