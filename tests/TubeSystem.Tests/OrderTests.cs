/*
 * Checks order and net counter bookkeeping against faked inspection services and settings. The
 * first test adds a roll to an order and reads its netto repeats and labels from the roll counter.
 * It then applies a user waste zone through the workflow counters and refreshes the roll counters
 * again, in that order, so the waste is subtracted. Further tests cover a lane at index 32 keeping
 * its own active state, pixel scaling of a repeat configuration and the good length of a slitter
 * roll.
 */
using System.IO;
using System.Linq;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection.RollCounter;
using JalbeNix.ServiceRegistry;
using TubeSystem.Objects;
using TubeSystem.Workflow.NetCounters;
using Xunit;

namespace TubeSystem.Tests
{
    public class OrderTests
    {
        [Fact]
        public void NetCounters_TakeTheInspectionCountsMinusWhatUserWasteZonesCost()
        {
            Isolated.Run(() =>
            {
                // With 180 good images on each of three lanes, the 90 good repeats give the 540
                // netto labels first expected below.
                Fake.Service(ServiceType.RollCounter, typeof(IRollCounterReadService))
                    .Answer("RepeatCount", 100).Returns("GetGoodRepeatCount", 90).Returns("GetGoodImageCountOfLane", 180);
                Fake.Settings(SettingsType.RollCounter, typeof(IRollCounterSettings)).Answer("TubeScanCounterFilter", LaneDefectSize.Small);
                Fake.Settings(SettingsType.RollManagement, typeof(IRollManagementSettings));
                Fake.Settings(SettingsType.RollMap, typeof(IRollMapSettings));
                var roll = RollTicketTests.NewTicket(Isolated.NewFolder("order"), "O1");
                var order = new Order("ORDER-" + Path.GetFileName(Isolated.NewFolder("id")));
                order.AddPosition("ART7", "template");
                order.AddRollToCurrentPosition(roll, false);
                Assert.True(File.Exists(Path.Combine(order.Directory, "Order.xml")));

                order.UpdateRollCounters(roll);
                Assert.Equal((90L, 540L), (order.TotalNettoRepeats, order.TotalNettoLabels));

                // Repeats 10..19 put to waste over the whole web: 10 repeats, 10 labels per lane.
                var defects = new DefectsData();
                defects.Bookmarks.AddNewInspectionOnEntry(0);
                defects.Workflow.AddUserWasteZone(true, 10, 19, 0, 0);
                var web = new WebNetCountersSupport();
                web.SetRollDescription(roll);
                web.calculateNetCounters(defects, 3);
                // Workflow counters go in before the roll counters are refreshed, so the second
                // refresh subtracts the waste: 90 - 10 = 80 repeats and 3 × (180 - 10) = 510
                // labels.
                order.UpdateWorkflowCounters(web);
                order.UpdateRollCounters(roll);

                Assert.Equal((80L, 510L), (order.TotalNettoRepeats, order.TotalNettoLabels));
                var rollCounter = order.RollCounters.Single();
                // Only the netto figure drops; the total of 100 and the inspection-good 90 still
                // come straight from the faked service.
                Assert.Equal((100L, 90L, 80L), (rollCounter.TotalRepeatCounter, rollCounter.InspectionGoodRepeatCounter, rollCounter.NettoRepeatCounter));
                Assert.Equal(new[] { 170L, 170L, 170L }, rollCounter.CountersPerLane.Select(l => l.NettoLabelCount));
                Assert.Equal(1, order.GetRollCount("ART7"));
            });
        }

        [Fact]
        public void LaneBeyondTheActiveLanesState_DoesNotTakeTheStateOfAnotherLane()
        {
            // Isolated: making the counters builds an empty roll ticket, which fixes the base folder.
            Isolated.Run(() =>
            {
                var web = new WebNetCountersSupport { HasLaneInformations = true, NumberOfActivelanes = 40 };
                var states = new LaneState[40];
                states[0] = LaneState.UserDisabled;
                web.SetActiveLaneState(states);

                // Lane 0 is the only disabled entry, so lane 32 must read as active rather than
                // pick up lane 0's state.
                Assert.Equal((false, true), (web.IsLaneActive(0), web.IsLaneActive(32)));
            });
        }

        [Fact]
        public void ScalePixels_ToAQuarterOfTheWidth_GivesFourTimesTheMillimetresPerPixel()
        {
            var config = new TubeSystem.Objects.Orders.RepeatConfig(300, 3000, 0, 200, 2000, 0.1, 0, 1, false, null, 100, 90, true);

            // Scaling the 2000-pixel width to 500 takes a quarter of it, so 0.1 mm per pixel
            // becomes 0.4, while the millimetre middles 100 and 90 pass through unchanged.
            var scaled = config.ScalePixels(500);

            Assert.Equal(0.4, scaled.Resolution, 9);
            Assert.Equal((500, 100.0, 90.0), (scaled.RepeatWidthPX, scaled.DeviceMiddleMM, scaled.CameraMiddleMM));
        }

        [Fact]
        public void SlitterGoodLength_CountsEachRepeatOnceAcrossLanesAndImages()
        {
            Isolated.Run(() =>
            {
                // 3 lanes with 2 images each: 100 good repeats of 250 mm are 600 labels and 25 m.
                var counter = new SlitterRollNetCounter(RollTicketTests.NewTicket(Isolated.NewFolder("slitter"), "S1"), false);
                counter.SetNettoLabelCounter(600);

                Assert.Equal(25.0, counter.GoodLength_m, 6);
            });
        }
    }
}
