/*
 * Checks native buffer routines used by the auxiliary inspection: zone masks, min and max
 * tolerance bands, live averages, defect marking, morphology, channel splitting and raw file
 * loading. The Get and Set helpers read and write 32-bit values through buffer pointers, so each
 * test builds its input pixels directly. The Zones helper builds an InspectionZonesInfo from a
 * fake repeat with two lanes on an 8x8 grid. Tests that need these zones call it before running a
 * routine. Every buffer is disposed through using blocks.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Native;
using TubeContracts.Configuration;
using TubeContracts.Configuration.Inspection;
using TubeContracts.Inspection;
using TubeContracts.Inspection.ReferenceImage;
using Xunit;
using Native.Tests;

namespace JalbeNix.AuxiliaryInspection.Tests
{
    public unsafe class BufferJobTests
    {
        private static int Get(ExclusiveNativeBuffer buffer, int x, int y)
        {
            // Reads the pixel at column x, row y as a 32-bit int.
            return *(int*)buffer.GetPointer(x, y);
        }

        private static void Set(ExclusiveNativeBuffer buffer, int value)
        {
            // Fills the whole allocated Width by Height area, not just the rows and columns in
            // use.
            for (int y = 0; y < buffer.Height; y++)
                for (int x = 0; x < buffer.Width; x++)
                    *(int*)buffer.GetPointer(x, y) = value;
        }

        /// <summary>
        /// 8x8 coarse area (grid 1, no subsampling), lane 0 on columns 0..3, lane 1 on 4..7,
        /// two images per lane; lane 0's defect area is 16 rows (two repeats).
        /// </summary>
        private static InspectionZonesInfo Zones(ExclusiveNativeBuffer zones, ExclusiveNativeBuffer selection, bool secondLaneEnabled)
        {
            // Lane 0 spans cameras 0 to 4 and lane 1 spans 4 to 8; whether lane 1 is enabled comes
            // from the caller.
            var lanes = new[]
            {
                Fake.Of<IWebLane>(new { Index = 0, LeftCam = 0, RightCam = 4, Enabled = true, WidthMM = 100.0 }),
                Fake.Of<IWebLane>(new { Index = 1, LeftCam = 4, RightCam = 8, Enabled = secondLaneEnabled, WidthMM = 100.0 })
            };
            var settings = new Dictionary<SettingsType, ISettings>
            {
                // The settings classes the program registers under these types.
                [SettingsType.HRDefectInspection] = new Brilato.Core.InspectionConfig.HRDefectInspectionSettings { GridX = 1 },
                [SettingsType.CoatingQualityInspection] = new Brilato.Core.InspectionConfig.CoatingQualityInspectionSettings(),
                [SettingsType.SizeInspection] = new Brilato.Core.InspectionConfig.SizeInspectionSettings(),
                [SettingsType.Roll] = Fake.Of<ISettings>(new { ImagesPerLane = 2 }),
                [SettingsType.Inspection] = Fake.Of<ISettings>(new { UseCoarseInspection = true, SubsamplingHorizontal = 1, SubsamplingVertical = 1, LaneIntersectionExclusionRegionRadius = 1 }),
                [SettingsType.TextureInspection] = Fake.Of<ISettings>(new { LanesArea = new[] { 16.0, 8.0 }, MaximumNumberOfFilledHolesPerLane = new[] { 3, 1 } }),
                [SettingsType.ScanModeInspection] = Fake.Of<ISettings>(new { CorrectedStripeCameraResolutionMM = 1.0 })
            };
            var repeat = Fake.Of<IRepeatSettings>(new
            {
                Item = settings,
                ReferenceImageInfo = Fake.Of<IReferenceRepeatInfo>(new { RowsInUse = 8, CurrentSelection = selection }),
                Lanes = (ILane[])lanes,
                WebLanes = lanes
            });
            // Building the info also writes the zones buffer, which the first test reads right
            // after this call.
            return new InspectionZonesInfo(repeat, zones);
        }

        [BufferFact]
        public void ZonesMarkEnabledLaneCellsAndMapColumnsToLanes()
        {
            using (var zones = new ExclusiveNativeBuffer("zones", 8, 8))
            using (var selection = new ExclusiveNativeBuffer("selection", 8, 8))
            {
                var info = Zones(zones, selection, false);

                // Cell (3, 7) lies in enabled lane 0 and is marked 255, while (4, 0) lies in
                // disabled lane 1 and stays 0.
                Assert.Equal(255, Get(zones, 3, 7));
                Assert.Equal(0, Get(zones, 4, 0));
                // Only lane 0 is enabled, so the used columns run from 0 to 3.
                Assert.Equal(new[] { 0, 3 }, new[] { info.LeftMost, info.RightMost });
                Assert.Equal(new[] { 0, 4, 8 }, info.Images);
                // Inner columns 1 and 2 map to lane 0, while its outer columns 0 and 3 map to -1.
                Assert.Equal(new[] { -1, 0, 0, -1 }, new[] { info.LanesColumn2IndexMask[0], info.LanesColumn2IndexMask[1], info.LanesColumn2IndexMask[2], info.LanesColumn2IndexMask[3] });
                Assert.Equal(2, info.LaneDefects.m_lanes[0].defectAreaNumberOfRepeats);
                Assert.Equal(3, info.LaneDefects.m_lanes[0].maxAcceptableDefects);
                Assert.Null(info.RecurringDefects);
            }
        }

        [BufferFact]
        public void MinMaxBandsUseColourAndGridScaledLightTolerancesAroundTheLiveAverages()
        {
            using (var image = new ExclusiveNativeBuffer("image", 5, 6))
            using (var min = new ExclusiveNativeBufferGrRGBTuple("min", 2, 2))
            using (var max = new ExclusiveNativeBufferGrRGBTuple("max", 2, 2))
            using (var live = new ExclusiveNativeBufferRGBTuple("live", 2, 2))
            {
                Set(image, 0x00302010); // 2x2 cell sums: red 192, green 128, blue 64
                // The used areas start at zero, so the asserts that follow show that the two calls
                // set them to 2 by 2.
                min.RowsInUse = max.RowsInUse = live.RowsInUse = 0;

                MinMaxCalculation.CalculateMinMaxOnCurrentBufferChannels(image, min, max, 2, 2, 0.1, 0, 0, true, 0, 0.25, 0.5);
                MinMaxCalculation.CalculateLiveAverageChannels(0, 0, image, live, 2, 2);

                Assert.Equal(new[] { 2, 2 }, new[] { min.RowsInUse, max.ColumnsInUse });
                // Around the cell sums the bands are 192 ± 102 for red, 128 ± 32 for green and 64
                // ± 32 for blue.
                Assert.Equal(new[] { 90, 294, 96, 160, 32, 96 }, new[] { Get(min.R, 1, 1), Get(max.R, 1, 1), Get(min.G, 1, 1), Get(max.G, 1, 1), Get(min.B, 1, 1), Get(max.B, 1, 1) });
                // The live values equal the 2x2 cell sums themselves: 192, 128 and 64.
                Assert.Equal(new[] { 192, 128, 64 }, new[] { Get(live.R, 1, 1), Get(live.G, 1, 1), Get(live.B, 0, 0) });
                Assert.Equal(new[] { 2, 2 }, new[] { live.RowsInUse, live.ColumnsInUse });
            }
        }

        [BufferFact]
        public void DefectIsMarkedOutsideTheBandAndCountedPerImageAndLane()
        {
            using (var zones = new ExclusiveNativeBuffer("zones", 8, 8))
            using (var selection = new ExclusiveNativeBuffer("selection", 8, 8))
            using (var defects = new ExclusiveNativeBuffer("defects", 8, 8, 1))
            using (var live = new ExclusiveNativeBufferRGBTuple("live", 8, 8))
            using (var min = new ExclusiveNativeBufferRGBTuple("min", 8, 8))
            using (var max = new ExclusiveNativeBufferRGBTuple("max", 8, 8))
            {
                var info = Zones(zones, selection, true);
                foreach (var tuple in new[] { live, min, max })
                {
                    // Every channel gets a band of 100 to 200 and a live value of 150, so only the
                    // two pixels changed below fall outside.
                    Set(tuple.R, tuple == min ? 100 : tuple == max ? 200 : 150);
                    Set(tuple.G, tuple == min ? 100 : tuple == max ? 200 : 150);
                    Set(tuple.B, tuple == min ? 100 : tuple == max ? 200 : 150);
                }
                *(int*)live.R.GetPointer(6, 1) = 250; // lane 1, image 0
                *(int*)live.B.GetPointer(2, 5) = 50;  // lane 0, image 1
                var results = new int[2, 2];

                // The count returned is the number of live pixels outside the band.
                int found = DefectDetection.CalculateDefectImageChannels(results, defects, live, info, min, max, 0, 1, 0, 1, 1);

                Assert.Equal(2, found);
                // The red value 250 above the band and the blue value 50 below it are both marked;
                // an in-band pixel on the same row stays 0.
                Assert.Equal(new[] { 255, 255, 0 }, new int[] { *defects.GetPointer(6, 1), *defects.GetPointer(2, 5), *defects.GetPointer(5, 1) });
                // Each defect adds one to the cell of its image and lane, so two separate cells
                // hold 1 and the rest stay 0.
                Assert.Equal(new[,] { { 0, 1 }, { 1, 0 } }, results);
            }
        }

        [BufferFact]
        public void DilateSpreadsABrightPixelOverItsNeighboursAndErodeShrinksItBack()
        {
            using (var input = new ExclusiveNativeBufferRGBTuple("in", 4, 4))
            using (var dilated = new ExclusiveNativeBufferRGBTuple("dilated", 4, 4))
            using (var closed = new ExclusiveNativeBufferRGBTuple("closed", 4, 4))
            {
                Set(input.R, 1);
                Set(input.B, 1);
                *(int*)input.R.GetPointer(0, 0) = 9;
                *(int*)input.B.GetPointer(3, 3) = 9;

                // Dilating first and then eroding the result checks that the spread made by
                // dilation is taken back.
                nqMorph.DilateRawRGBChannels(input, dilated);
                nqMorph.ErodeRawRGBChannels(dilated, closed);

                // Each 9 spreads to its diagonal neighbour, (1, 1) for red and (2, 2) for blue,
                // but no further.
                Assert.Equal(new[] { 9, 1, 9, 1 }, new[] { Get(dilated.R, 1, 1), Get(dilated.R, 2, 2), Get(dilated.B, 2, 2), Get(dilated.B, 1, 1) });
                // After erosion the 9s remain only at their starting pixels and the neighbours are
                // back to 1.
                Assert.Equal(new[] { 9, 1, 9, 1 }, new[] { Get(closed.R, 0, 0), Get(closed.R, 1, 1), Get(closed.B, 3, 3), Get(closed.B, 2, 2) });
            }
        }

        [BufferFact]
        public void SplitChannelsRebuildTheBitmapOfTheUsedArea()
        {
            using (var image = new ExclusiveNativeBuffer("image", 4, 2))
            using (var rgb = new ExclusiveNativeBufferRGBTuple("rgb", 4, 2))
            {
                *(int*)image.GetPointer(2, 1) = 0x00AABBCC;
                // The bitmap is built only over the used columns, 3 of 4, and the test pixel at
                // column 2 is inside them.
                image.ColumnsInUse = 3;

                nqUtilities.SplitToChannels(image, rgb.R, rgb.G, rgb.B);

                // The packed value splits into 0xAA red, 0xBB green and 0xCC blue.
                Assert.Equal(new[] { 0xAA, 0xBB, 0xCC }, new[] { Get(rgb.R, 2, 1), Get(rgb.G, 2, 1), Get(rgb.B, 2, 1) });
                using (var bitmap = nqUtilities.CreateBitmapFromChannels(0, 0, 0, rgb.R, rgb.G, rgb.B, 1))
                {
                    Assert.Equal(new Size(3, 2), bitmap.Size);
                    // The alpha byte is masked off, so only the RGB value is compared.
                    Assert.Equal(0xAABBCC, bitmap.GetPixel(2, 1).ToArgb() & 0xFFFFFF);
                }
            }
        }

        [BufferFact]
        public void RawFileLoadsWholeRowsOfPixels()
        {
            var path = Path.GetTempFileName();
            // The file holds four little-endian ints, 1 to 4, followed by two spare bytes.
            File.WriteAllBytes(path, new byte[] { 1, 0, 0, 0, 2, 0, 0, 0, 3, 0, 0, 0, 4, 0, 0, 0, 9, 9 });
            try
            {
                // The four ints fill 2 rows of 2 pixels, the last one being 4 at (1, 1); the two
                // spare bytes do not make another row.
                using (var buffer = nqUtilities.FromFile(path, 2))
                    Assert.Equal(new[] { 2, 2, 4 }, new[] { buffer.RowsInUse, buffer.ColumnsInUse, Get(buffer, 1, 1) });
            }
            finally
            {
                // The temporary file is deleted even when an assert fails.
                File.Delete(path);
            }
        }
    }
}
