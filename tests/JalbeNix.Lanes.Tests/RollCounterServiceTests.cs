/*
 * Checks the roll counter's totals, its per-lane and per-size defect counts, repeat removal and
 * restoration, roll swaps with their reset events, and which results are kept without a label
 * inspection licence. Each test runs a Rig inside Isolated.Run. The Rig registers fakes for the
 * roll, lane, inspection, storage and licence services and settings, sets up three lanes of two
 * images, and then initializes the registry. Rig.Add marks each given lane and image as failed in
 * an 8 × 64 result grid, sets that lane's size, and passes the grid to AddInspectedRepeat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brilato.Licensing;
using JalbeNix.RollCounter;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Features.Barcode;
using TubeContracts.Inspection.Features.Measurement;
using TubeContracts.Inspection.RollCounter;
using TubeContracts.IO;
using Xunit;

namespace JalbeNix.Lanes.Tests
{
    public class RollCounterServiceTests
    {
        /// <summary>
        /// The counter with 3 lanes of 2 images each, counting Small defects and above, behind a
        /// licence service that holds no licence.
        /// </summary>
        private class Rig
        {
            public RollCounterService Counter = new RollCounterService();
            /// <summary>
            /// Each fake lane answers its own index and reports itself enabled.
            /// </summary>
            public ILane[] Lanes = Enumerable.Range(0, 3).Select(i => (ILane)Fake.Of(typeof(ILane), typeof(ILane)).Answer("Index", i).Answer("Enabled", true).Proxy).ToArray();

            public Rig()
            {
                // Two images per lane drive the image counts: every repeat adds 3 lanes × 2 images
                // = 6.
                Fake.Settings(SettingsType.Roll, typeof(IRollSettings)).Answer("MaxRepeatsPerRoll", 100).Answer("ImagesPerLane", 2);
                Fake.Settings(SettingsType.LaneDivider, typeof(ILaneDividerSettings));
                Fake.Settings(SettingsType.DistanceMonitoring, typeof(IDistanceMonitoringSettings)).Answer("MaximumNumberOfZonesAllowed", 2);
                // The filter is Small, the lowest size the tests count.
                Fake.Settings(SettingsType.RollCounter, typeof(IRollCounterSettings)).Answer("TubeScanCounterFilter", LaneDefectSize.Small);
                Fake.Service(ServiceType.Lane, typeof(ILaneService)).Answer("LaneCount", 3);
                Fake.Service(ServiceType.Inspection, typeof(IInspectionService));
                Fake.Service(ServiceType.Storage, typeof(IStorageService));
                Fake.Service(ServiceType.QLinkProduction, typeof(IQLinkProductionService));
                // IsValid is false, so the counter runs without the label inspection licence.
                Fake.Service(ServiceType.License, typeof(ILicenseService)).Answer("IsValid", false);
                SettingsService.Register();
                Assert.True(ServiceExtensions.Services.Initialize(), ServiceExtensions.Services.UninitializedServices);
            }

            /// <summary>
            /// Adds an inspected repeat with the given (lane, image, size) defects.
            /// </summary>
            public bool Add(params (int Lane, int Image, LaneDefectSize Size)[] defects)
            {
                // The grid is indexed [image, lane], and a nonzero entry marks that image of that
                // lane as failed.
                var results = new int[8, 64];
                var sizes = new LaneDefectSize[64];
                foreach (var d in defects)
                {
                    results[d.Image, d.Lane] = 10;
                    // Sizes are kept per lane, so two defects in the same lane leave the size of
                    // the last one.
                    sizes[d.Lane] = d.Size;
                }
                // The mask is passed by ref and AddInspectedRepeat narrows it, as the first test
                // shows.
                LaneType mask = LaneType.All;
                return Counter.AddInspectedRepeat(results, Lanes, ref mask, new bool[4], sizes);
            }
        }

        [Fact]
        public void Counter_CountsRepeatsImagesAndDefectiveLabels_PerLaneAndPerDefectSize()
        {
            Isolated.Run(() =>
            {
                var rig = new Rig();
                var results = new int[8, 64];
                // Image 1 of lane 2 fails with a Large defect.
                results[1, 2] = 5;
                var sizes = new LaneDefectSize[64];
                sizes[2] = LaneDefectSize.Large;
                LaneType mask = LaneType.All;
                var lines = new bool[4];

                Assert.True(rig.Counter.AddInspectedRepeat(results, rig.Lanes, ref mask, lines, sizes));
                // Only lane 2 is left in the mask, as bit 2.
                Assert.Equal(0b100UL, (ulong)mask);
                // lines marks image 1, the image that failed.
                Assert.Equal(new[] { false, true, false, false }, lines);
                Assert.True(rig.Add((0, 0, LaneDefectSize.Small)));
                // A repeat with no defects returns false.
                Assert.False(rig.Add());
                Assert.False(rig.Counter.AddNotInspectedRepeat(rig.Lanes));

                var c = rig.Counter;
                // There are 4 repeats, 3 inspected and 1 not, and 24 images = 4 × 6. There are 2
                // defective repeats and 2 defective images. The 6 images not inspected come from
                // the one repeat of 3 lanes × 2 images.
                Assert.Equal((4, 24, 2, 2, 1, 6), (c.RepeatCount, c.ImageCount, c.DefectiveRepeatCount, c.DefectiveImageCount, c.NotInspectedRepeats, c.NotInspectedImageCount));
                // The last argument in these calls is the current repeat count, 4, and the labels
                // are 4 repeats × 3 lanes = 12.
                Assert.Equal(12, c.GetLabelCount(4));
                // From Small up, both lane 2 and lane 0 count; from Medium up, only the Large one
                // does. With true, the 5 equals the 2 defective labels plus the 3 labels of the
                // repeat that was not inspected.
                Assert.Equal((2, 1, 5), (c.GetDefectiveLabelCount(false, LaneDefectSize.Small, 4), c.GetDefectiveLabelCount(false, LaneDefectSize.Medium, 4), c.GetDefectiveLabelCount(true, LaneDefectSize.Small, 4)));
                // Lane 0's Small defect is below Medium, so it gives 0. Lane 0 has 4 × 2 = 8
                // images with one defective, which leaves 7 good.
                Assert.Equal((1, 1, 0, 7), (c.GetDefectiveImageCountOfLane(2, false, LaneDefectSize.Small, 4), c.GetDefectiveImageCountOfLane(2, false, LaneDefectSize.Medium, 4),
                    c.GetDefectiveImageCountOfLane(0, false, LaneDefectSize.Medium, 4), c.GetGoodImageCountOfLane(0, false, LaneDefectSize.Small, 4)));
                // The OfSize counts match one size only: Large finds lane 2, Small finds lane 0,
                // and lane 0 has no Large defect.
                Assert.Equal((1, 1, 0), (c.GetDefectiveImageCountOfSize(LaneDefectSize.Large, 4), c.GetDefectiveImageCountOfSize(LaneDefectSize.Small, 4), c.GetDefectiveImageCountOfLaneOfSize(0, LaneDefectSize.Large, 4)));
                // Each defect is (lane, repeat counted from 1, size), listed in repeat order.
                Assert.Equal(new[] { (2, 1, LaneDefectSize.Large), (0, 2, LaneDefectSize.Small) }, c.GetDefects(null, 4));
                Assert.Equal(new[] { (2, 1, LaneDefectSize.Large) }, c.GetDefects(LaneDefectSize.Medium, 4));
                // The 4th repeat, which was not inspected, covers images 6 and 7 at two images per
                // repeat.
                Assert.Equal(new[] { (6, 7) }, c.GetNotInspectedIntervals(4).Select(i => (i.Start, i.Stop)));
            });
        }

        [Fact]
        public void RemovedRepeat_LeavesTheTotals_AndCanBeRestoredOnce()
        {
            Isolated.Run(() =>
            {
                var rig = new Rig();
                rig.Add((1, 0, LaneDefectSize.Medium));
                rig.Counter.AddNotInspectedRepeat(rig.Lanes);

                // RemoveRepeat takes the last added repeat, here the one that was not inspected.
                Assert.False(rig.Counter.RemoveRepeat().Inspected);
                // The totals drop back to the one inspected repeat: 6 images, 1 defective repeat
                // and none not inspected.
                Assert.Equal((1, 6, 1, 0), (rig.Counter.RepeatCount, rig.Counter.ImageCount, rig.Counter.DefectiveRepeatCount, rig.Counter.NotInspectedRepeats));
                Assert.False(rig.Counter.RestoreRepeat());
                // The restored repeat returns to the totals, again as not inspected.
                Assert.Equal((2, 12, 1, 1), (rig.Counter.RepeatCount, rig.Counter.ImageCount, rig.Counter.DefectiveRepeatCount, rig.Counter.NotInspectedRepeats));
                Assert.False(rig.Counter.RestoreRepeat());
                // A second restore adds nothing, so the count stays at 2.
                Assert.Equal(2, rig.Counter.RepeatCount);
            });
        }

        [Fact]
        public void Swap_RaisesTheResetEvents_AndKeepsTheClosedRollAsThePreviousOne()
        {
            Isolated.Run(() =>
            {
                var rig = new Rig();
                rig.Add((0, 1, LaneDefectSize.Large));
                rig.Add();
                var events = new List<string>();
                rig.Counter.BeforeReset += () => events.Add("before " + rig.Counter.RepeatCount);
                rig.Counter.AfterReset += n => events.Add("after " + n + " " + rig.Counter.RepeatCount);

                rig.Counter.Swap(true);

                // BeforeReset still sees the 2 repeats, while AfterReset gets 2 as its argument
                // and the counter already reads 0.
                Assert.Equal(new[] { "before 2", "after 2 0" }, events);
                // The new roll is empty and numbered 1.
                Assert.Equal((0, 0, 1), (rig.Counter.ImageCount, rig.Counter.DefectiveRepeatCount, rig.Counter.GetRollNumber(true)));
                // GetCounter(false) holds the closed roll: 2 repeats, with the one Large defect
                // counted from Small up.
                Assert.Equal((2, 1), (rig.Counter.GetCounter(false).GetRepeatCount(), rig.Counter.GetCounter(false).GetDefectiveLabelCount(false, LaneDefectSize.Small, 2)));
                rig.Counter.Swap();
                Assert.Equal(2, rig.Counter.GetRollNumber(true));
                // The second swap closes the empty roll, so the previous counter now holds 0
                // repeats and the roll number is 2.
                Assert.Equal(0, rig.Counter.GetCounter(false).GetRepeatCount());
            });
        }

        [Fact]
        public void WithoutLabelInspectionLicence_LabelsAreCounted_ButOnlyMeasurementResultsAreKept()
        {
            Isolated.Run(() =>
            {
                var rig = new Rig();
                rig.Add();
                // The MeasurementError value one past Success is a value other than Success, and
                // the deviation is 0.5 mm.
                var measurement = Fake.Of(typeof(IMeasurementResult), typeof(IMeasurementResult)).Answer("DifferenceInMillimeter", 0.5).Answer("MeasurementError", MeasurementFailure.Success + 1).Proxy;
                var barcode = Fake.Of(typeof(IBarcodeInspectionResult), typeof(IBarcodeInspectionResult)).Answer("Data", "4711").Proxy;

                rig.Counter.AddMeasurementResults(new[] { (IMeasurementResult)measurement }, 0);

                // Labels are still counted, 3 lanes for one repeat, and the measurement result
                // counts as one defect.
                Assert.Equal((3, 1), (rig.Counter.GetLabelCount(1), rig.Counter.MeasurementDefectCount));
                // The defect at index 0 reads back as (0.5, 1).
                Assert.Equal((0.5, 1), rig.Counter.GetMeasurementDefects(0)[0]);
                // Without the licence, both adding and reading barcode results throw.
                Assert.ThrowsAny<Exception>(() => rig.Counter.AddBarcodeResults(new[] { (IBarcodeInspectionResult)barcode }, 0));
                Assert.ThrowsAny<Exception>(() => rig.Counter.GetBarcodeDefects(0));
            });
        }
    }
}
