/*
 * Checks the lane service and its snapshot on a 1000 mm web. Lanes are split by count, by count
 * and width, by left edge and widths, and by view positions. Dividers are then moved and removed,
 * rectangles are turned into lane and image masks, and lanes are frozen in a snapshot. Each test
 * builds a Rig inside Isolated.Run, which registers fakes and real services on a fresh thread,
 * initializes the registry and then records each LanesChanged argument. Edges lists each lane's
 * left edge followed by the right edge of the last lane, so n lanes give n + 1 values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.IO;
using Xunit;

namespace JalbeNix.Lanes.Tests
{
    public class LaneServiceTests
    {
        /// <summary>
        /// The lane services as the program joins them, on a web of 1000 camera pixels where one
        /// pixel is one mm (NullDistortionService) and a 500 pixel wide view (screen = cam / 2).
        /// </summary>
        private class Rig
        {
            public LaneService Lanes = new LaneService();
            public SnapshotLaneService Snapshot = new SnapshotLaneService();
            public LaneDividerSettings Settings = new LaneDividerSettings();
            public List<bool> Changes = new List<bool>();

            public Rig(bool rotateView = false)
            {
                new NullDistortionService();
                new NullStatusMessageService();
                new NullUserIOConversionService();
                // A 500 pixel window against 1000 camera pixels gives the halved screen positions
                // that the divider test checks.
                Fake.Service(ServiceType.UserControlScale, typeof(IUserControlScaleService)).Answer("UserControlWindowWidth", 500);
                Fake.Service(ServiceType.Storage, typeof(IStorageService)).Answer("JobStorage", Fake.Of(typeof(IStorage), typeof(IStorage)).Proxy);
                // 1000 used pixels at one mm per pixel make the web run from 0 to 1000 mm.
                Fake.Settings(SettingsType.ScanModeInspection, typeof(IScanModeInspectionSetting)).Answer("StripeWidthTotalNumberOfUsedPixels", 1000);
                Fake.Settings(SettingsType.WebViewing, typeof(IWebViewingSettings)).Answer("RotateLiveImage", rotateView);
                Fake.Settings(SettingsType.AutoMatrixDetection, typeof(IZoneProcessingAutoMatrixDetectionSystemSettings));
                Fake.Settings(SettingsType.DistortionOffset, typeof(IDistortionOffsetSettings));
                // An 800 pixel repeat with 4 images per lane makes each image 200 pixels high,
                // which is what the image masks are built on.
                Fake.Settings(SettingsType.Roll, typeof(IRollSettings)).Answer("PhysicalRepeatHeight_px", 800).Answer("ImagesPerLane", 4);
                Settings.Register();
                SettingsService.Register();
                Assert.True(ServiceExtensions.Services.Initialize(), ServiceExtensions.Services.UninitializedServices);
                // The handler is added after Initialize, so Changes records only what the tests
                // change.
                Lanes.LanesChanged += (s, all) => Changes.Add(all);
            }

            public double[] Edges => Lanes.GetWebLanes().Select(l => l.LeftMM).Concat(new[] { Lanes.RightMM }).ToArray();
        }

        [Fact]
        public void SetLanesByCount_SplitsTheLaneSpanEvenly_UpToTheMaximumCount_AndStoresTheDividers()
        {
            Isolated.Run(() =>
            {
                var rig = new Rig();
                // Before any SetLanes, the web is one lane from 0 to 1000.
                Assert.Equal(new double[] { 0, 1000 }, rig.Edges);

                rig.Lanes.SetLanes(4);

                // 1000 mm split into 4 gives 250 mm lanes.
                Assert.Equal(new double[] { 0, 250, 500, 750, 1000 }, rig.Edges);
                Assert.Equal(rig.Edges, rig.Settings.PositionsMM);
                // One split raises LanesChanged once, with true as its argument.
                Assert.Equal(new[] { true }, rig.Changes);
                // Each lane has one enabled bit, with lane 0 in the lowest bit.
                Assert.Equal(0b1111u, rig.Lanes.EnabledLanesMask);

                rig.Lanes.SetLanes(30);
                // 30 is cut to the maximum of 20 lanes, each 1000 / 20 = 50 mm wide.
                Assert.Equal(20, rig.Lanes.LaneCount);
                Assert.All(rig.Lanes.GetWebLanes(), l => Assert.Equal(50, l.WidthMM));
            });
        }

        [Fact]
        public void SetLanesByCountAndWidth_StartsAtTheFirstLane_AndShiftsABlockBackInsideTheWeb()
        {
            Isolated.Run(() =>
            {
                var rig = new Rig();

                rig.Lanes.SetLanes(3, 100.0);
                // Three 100 mm lanes are laid from the web's left edge.
                Assert.Equal(new double[] { 0, 100, 200, 300 }, rig.Edges);

                rig.Lanes.SetLanes(2, 600, 300);
                // Two 300 mm lanes from 600 would end at 1200, so the block is shifted left by 200
                // to end at the web's right edge.
                Assert.Equal(new double[] { 400, 700, 1000 }, rig.Edges);
            });
        }

        [Fact]
        public void SetLanesByLeftAndWidths_ClampsTheLeftEdge_AndDropsWidthsBeyondTheWeb()
        {
            Isolated.Run(() =>
            {
                var rig = new Rig();

                // -50 is clamped to 0. The widths 300 and 400 end at 700, and 500 would reach
                // 1200, so that width is dropped.
                rig.Lanes.SetLanes(-50, new double[] { 300, 400, 500 });

                Assert.Equal(new double[] { 0, 300, 700 }, rig.Edges);
                Assert.Equal(new double[] { 0, 300, 700 }, rig.Settings.PositionsMM);
            });
        }

        [Fact]
        public void SetLanesFromViewPositions_MirrorsRotatedViews_AndTheDividersMoveLanesWithinTheWeb()
        {
            Isolated.Run(() =>
            {
                var rig = new Rig();

                // Unsorted positions become sorted edges.
                rig.Lanes.SetLanes(new[] { 900, 300, 100, 600 }, false, 0, 1000);
                Assert.Equal(new double[] { 100, 300, 600, 900 }, rig.Edges);

                // With rotation each position p becomes 1000 − p, giving 900, 700, 400 and 100,
                // which sort to 100, 400, 700 and 900.
                rig.Lanes.SetLanes(new[] { 100, 300, 600, 900 }, true, 0, 1000);
                Assert.Equal(new double[] { 100, 400, 700, 900 }, rig.Edges);
                // Screen is half the mm edge: 100 becomes 50 and 900 becomes 450.
                Assert.Equal((50, 450), (rig.Lanes.GetViewLaneDivider(0).Screen, rig.Lanes.GetViewLaneDivider(3).Screen));
                // Four edges give dividers 0 to 3, and an index past them returns null.
                Assert.Null(rig.Lanes.GetViewLaneDivider(4));

                // One divider moves the edge between its two lanes.
                rig.Changes.Clear();
                rig.Lanes.GetViewLaneDivider(1).Reference = 450;
                Assert.Equal(new double[] { 100, 450, 700, 900 }, rig.Edges);
                Assert.Equal(new[] { true }, rig.Changes);

                // Moving all lanes stops at the web edge.
                Assert.Equal((-100, 100, 50), (rig.Lanes.LimitMoveDistanceMM(-300), rig.Lanes.LimitMoveDistanceMM(250), rig.Lanes.LimitMoveDistanceMM(50)));
                var divider = rig.Lanes.GetViewLaneDivider(0);
                divider.MoveTogether = true;
                // Moving edge 100 to 400 asks for +300, which is cut to +100, so every edge moves
                // by 100.
                divider.Reference = 400;
                Assert.Equal(new double[] { 200, 550, 800, 1000 }, rig.Edges);

                // Removing an inner divider joins its lanes.
                rig.Lanes.GetViewLaneDivider(2).Remove();
                // Edge 800 is dropped, so the lanes 550–800 and 800–1000 become one.
                Assert.Equal(new double[] { 200, 550, 1000 }, rig.Edges);
            });
        }

        [Fact]
        public void MasksOfARectangle_HoldTheLanesAndImagesItCovers()
        {
            Isolated.Run(() =>
            {
                var rig = new Rig();
                rig.Lanes.SetLanes(4);
                // The snapshot is taken after SetLanes, so it holds the four lanes the masks below
                // are checked against.
                rig.Snapshot.TakeLaneSnapshot();

                var mask = MaskExtensions.ImageMaskFromRectangle(Rectangle.FromLTRB(300, 250, 600, 450));

                // X from 300 to 600 crosses lanes 250–500 and 500–750, which are bits 1 and 2. Y
                // from 250 to 450 crosses images 200–400 and 400–600, also bits 1 and 2.
                Assert.Equal(0b0110UL, (ulong)mask.LaneMask);
                Assert.Equal(0b0110, (byte)mask.ImageMask);
                var defects = MaskExtensions.DefectMaskFromRectangle(Rectangle.FromLTRB(-20, 700, 100, 900));
                // The defect mask holds one lane mask per image. X from −20 to 100 touches only
                // lane 0, and only image 3 (rows 600–800) gets its bit.
                Assert.Equal(new ulong[] { 0, 0, 0, 1 }, Enumerable.Range(0, 4).Select(i => (ulong)defects[i]));
            });
        }

        [Fact]
        public void Snapshot_KeepsTheLanesOfItsTime_AndMasksTheEnabledOnes()
        {
            Isolated.Run(() =>
            {
                var rig = new Rig();
                rig.Lanes.SetLanes(3);
                ((Lane)rig.Lanes.GetWebLanes()[1]).Enabled = false;
                rig.Snapshot.TakeLaneSnapshot();

                // Changing the lanes after the snapshot leaves the snapshot's three lanes in
                // place.
                rig.Lanes.SetLanes(5);

                // Lane 1 was disabled before the snapshot, so only bits 0 and 2 remain.
                Assert.Equal(0b101UL, (ulong)rig.Snapshot.EnabledLanesMask);
                Assert.Equal(new[] { true, false, true }, rig.Snapshot.SnapshotLanesEnabled);
                Assert.Equal(3, rig.Snapshot.SnapshotInspectionLanes.Length);
                // Snapshot lanes refuse changes, so setting Enabled throws.
                Assert.Throws<NotSupportedException>(() => rig.Snapshot.SnapshotWebLanes[0].Enabled = false);
            });
        }
    }
}
