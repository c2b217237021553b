/*
 * Tests CoarseInspection, which compares the live cell averages of a registered repeat with a
 * per-cell reference band and reports cells outside the band as lane-image defects. Scene wires
 * fake settings, lanes, buffers and a recording storage fake around one CoarseInspection. Each
 * Inspect call feeds it a 9x9 live image, optionally with one bright pixel. The tests check the
 * returned step, the result mask, the live-average event, emergency backups and saved debug
 * images.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using AuxiliaryFunctions.CommandLineParser;
using AuxiliaryFunctions.IO;
using JalbeNix.AuxiliaryInspection;
using Native;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Inspection;
using TubeContracts.Inspection.ReferenceImage;
using TubeContracts.IO;
using Xunit;
using Native.Tests;

namespace CoarseInspection.Tests
{
    public unsafe class CoarseInspectionTests
    {
        /// <summary>
        /// Debug images go below a temporary program base folder.
        /// </summary>
        static CoarseInspectionTests()
        {
            // Arguments.Instance is shared, and a static constructor runs once, so the /path
            // switch is set before any test reads Directories.
            Arguments.Instance.AddArgument("path", 1);
            Arguments.Instance.EvaluateArguments(new[] { "/path", Path.Combine(Path.GetTempPath(), "CoarseInspection.Tests", Guid.NewGuid().ToString("N")) });
            // The folder must exist before the catch test counts files in it, since
            // Directory.GetFiles throws on a missing folder.
            Directory.CreateDirectory(Directories.PathDebug);
        }

        /// <summary>
        /// The 8x8 buffers match the 8x8 cells of the scene; Scene fills the reference band into
        /// MinRefGrRGB and MaxRefGrRGB.
        /// </summary>
        private sealed class Buffers : ICoarseInspectionBuffers
        {
            public ExclusiveNativeBufferRGBTuple AvgLiveGrRGB { get; } = new ExclusiveNativeBufferRGBTuple("avg", 8, 8);
            public ExclusiveNativeBufferRGBTuple MaxRefGrRGB { get; } = new ExclusiveNativeBufferRGBTuple("max", 8, 8);
            public ExclusiveNativeBufferRGBTuple MinLiveGrRGB { get; } = new ExclusiveNativeBufferRGBTuple("min", 8, 8);
            public ExclusiveNativeBufferRGBTuple MinRefGrRGB { get; } = new ExclusiveNativeBufferRGBTuple("minref", 8, 8);
            public InspectionZonesInfo ZoneInfo { get; set; }
        }

        /// <summary>
        /// One repeat at grid 1 without subsampling: a 9x9 live image of grey 150 gives 8x8
        /// cells, the reference band is 100..160, lane 0 covers columns 0..3 and lane 1 columns
        /// 4..7, two images per lane. A bright pixel at (6, 2) lifts the averages of the cells
        /// around it above the band.
        /// </summary>
        private sealed class Scene
        {
            public readonly Buffers Buffers = new Buffers();
            /// <summary>
            /// Receives every call the storage fake gets, written as "Name(arg, ...)", so tests can
            /// see which backups were requested.
            /// </summary>
            public readonly List<string> StorageCalls = new List<string>();
            public readonly ExclusiveNativeBuffer Mask = new ExclusiveNativeBuffer("mask", 8, 8, 1);
            public readonly CoarseInspection Inspection;
            private readonly ExclusiveNativeBuffer m_Live = new ExclusiveNativeBuffer("live", 9, 9);
            private readonly IRepeatSettings m_Settings;

            public Scene(int repeatsInLiveView = 1)
            {
                var lanes = new[]
                {
                    Fake.Of<IWebLane>(new { Index = 0, LeftCam = 0, RightCam = 4, Enabled = true, WidthMM = 100.0 }),
                    Fake.Of<IWebLane>(new { Index = 1, LeftCam = 4, RightCam = 8, Enabled = true, WidthMM = 100.0 })
                };
                // Settings are looked up by type through the repeat settings' indexer, which the
                // fake answers from this dictionary.
                var settings = new Dictionary<SettingsType, ISettings>
                {
                    // The class the program registers under this type.
                    [SettingsType.HRDefectInspection] = new Brilato.Core.InspectionConfig.HRDefectInspectionSettings { GridX = 1, GridY = 1, SearchRadius = 0, DefectsInRadius = 1 },
                    [SettingsType.DefectView] = Fake.Of<ISettings>(new { ShowLiveAverageImage = true, NumberOfRepeatsToShowInLiveView = repeatsInLiveView }),
                    [SettingsType.Roll] = Fake.Of<ISettings>(new { ImagesPerLane = 2 }),
                    [SettingsType.Inspection] = Fake.Of<ISettings>(new { UseCoarseInspection = true, SubsamplingHorizontal = 1, SubsamplingVertical = 1 }),
                    [SettingsType.TextureInspection] = Fake.Of<ISettings>(new { LanesArea = new[] { 8.0, 8.0 }, MaximumNumberOfFilledHolesPerLane = new[] { 1, 1 } }),
                    [SettingsType.ScanModeInspection] = Fake.Of<ISettings>(new { CorrectedStripeCameraResolutionMM = 1.0 })
                };
                m_Settings = Fake.Of<IRepeatSettings>(new
                {
                    Item = settings,
                    ReferenceImageInfo = Fake.Of<IReferenceRepeatInfo>(new { RowsInUse = 8, CurrentSelection = new ExclusiveNativeBuffer("selection", 8, 8) }),
                    Lanes = (ILane[])lanes,
                    WebLanes = lanes
                });
                Buffers.ZoneInfo = new InspectionZonesInfo(m_Settings, new ExclusiveNativeBuffer("zones", 8, 8));
                // Every cell gets 100 as lower and 160 as upper reference on each channel; these
                // form the band the live averages are held against.
                Fill(Buffers.MinRefGrRGB, 100);
                Fill(Buffers.MaxRefGrRGB, 160);
                Inspection = new CoarseInspection(Buffers, Fake.Of<IStorageService>(new { }, StorageCalls));
            }

            /// <summary>
            /// Writes the value as an int into each of the 64 cells of the R, G and B buffers.
            /// </summary>
            private static void Fill(ExclusiveNativeBufferRGBTuple tuple, int value)
            {
                foreach (var buffer in new[] { tuple.R, tuple.G, tuple.B })
                    for (int y = 0; y < 8; y++)
                        for (int x = 0; x < 8; x++)
                            *(int*)buffer.GetPointer(x, y) = value;
            }

            public IInspectionStep Inspect(bool brightPixel)
            {
                // The whole image is rewritten on each call, so a bright pixel from an earlier
                // call does not leak into a clean repeat.
                for (int y = 0; y < 9; y++)
                    for (int x = 0; x < 9; x++)
                        *(int*)m_Live.GetPointer(x, y) = 0x969696;
                if (brightPixel)
                    *(int*)m_Live.GetPointer(6, 2) = 0xFAFAFA;
                // RepeatIndex 7 reappears in the names of saved live-average images.
                var repeat = Fake.Of<IRegisteredRepeat>(new { RepeatSettings = m_Settings, RepeatIndex = 7, Snapshot = m_Live.CreateSnapShot(0, 9) });
                return Inspection.Inspect(Fake.Of<IInspectionResult>(new { RegisteredRepeat = repeat, SubSampledResultMask = Mask }));
            }
        }

        [Fact]
        public void RegistersAsSurfaceInspectionWithoutPrerequisites()
        {
            var inspection = new CoarseInspection(null, null);

            Assert.True(inspection.Initialize(new HashSet<InspectionDefectType>()));
            Assert.Equal(InspectionDefectType.InspectionDefect, inspection.InspectionType);
        }

        [BufferFact]
        public void FailingInspectionIsReturnedAsStepErrorNotThrown()
        {
            // The empty dictionary makes every settings lookup read null, as a non-generic
            // IDictionary indexer on a Dictionary does for a missing key, and the buffers are null
            // too. The resulting NullReferenceException is expected inside the step, not thrown.
            var repeat = Fake.Of<IRegisteredRepeat>(new { RepeatSettings = Fake.Of<IRepeatSettings>(new { Item = new Dictionary<SettingsType, ISettings>() }) });

            var step = new CoarseInspection(null, null).Inspect(Fake.Of<IInspectionResult>(new { RegisteredRepeat = repeat }));

            Assert.IsType<NullReferenceException>(step.InspectionError);
            Assert.False(step.IsDefective);
            Assert.Empty(step.GetTypedDefectAreas());
        }

        [BufferFact]
        public void CellsOutsideTheReferenceBandAreReportedAsLaneImageDefects()
        {
            var scene = new Scene();

            var step = scene.Inspect(true);

            Assert.Null(step.InspectionError);
            Assert.True(step.IsDefective);
            Assert.Equal(InspectionDefectType.InspectionDefect, step.DefectType);
            var area = Assert.Single(step.GetTypedDefectAreas());
            // Lane 1 covers columns 4..7, and the 8 rows in use split into two images of 4 rows.
            // The defects around (6, 2) therefore fall into lane image (1, 0), the rectangle at x
            // 4, y 0, 4 wide and 4 high.
            Assert.Equal(new Rectangle(4, 0, 4, 4), area.Rect);
            Assert.True(area.LaneImageMask.IsSet(1, 0));
            Assert.True(step.DefectMatrix.IsSet(1, 0));
            Assert.False(step.DefectMatrix.IsSet(0, 0) || step.DefectMatrix.IsSet(1, 1));
            Assert.True(((FlagedMasks<nqDefectBlobFlags>)step.FlaggedDefectMatrix).IsSet(nqDefectBlobFlags.dbfBlobDefectTypePrimary, 1, 0));
            Assert.Equal((uint)nqDefectBlobFlags.dbfBlobDefectTypePrimary, step.RepeatFlags);
            // The subsampled result mask is 255 at the defective cells next to the bright pixel
            // and stays 0 at (2, 5), away from it.
            Assert.Equal(new byte[] { 255, 255, 0 }, new[] { *scene.Mask.GetPointer(6, 2), *scene.Mask.GetPointer(7, 3), *scene.Mask.GetPointer(2, 5) });
        }

        [BufferFact]
        public void CleanRepeatAfterADefectiveOneIsCleanAndOnlyTheBudgetedDefectIsBackedUp()
        {
            var scene = new Scene();
            // Allows one emergency backup, which the first defective repeat uses up, so the third,
            // also defective, repeat is not backed up.
            scene.Inspection.EmergencySaveImages = 1;

            var results = new[] { scene.Inspect(true), scene.Inspect(false), scene.Inspect(true) };

            Assert.Equal(new[] { true, false, true }, results.Select(s => s.IsDefective));
            Assert.Equal(0, results[1].DefectCount);
            Assert.Equal(0u, results[1].RepeatFlags);
            Assert.True(((FlagedMasks<nqDefectBlobFlags>)results[1].FlaggedDefectMatrix).IsReadOnly);
            Assert.Equal(0, scene.Inspection.EmergencySaveImages);
            var backup = Assert.Single(scene.StorageCalls);
            // The recorded call reads "Backup(folder, DEFAULT_JOB, )", so the folder is the text
            // between "Backup(" and the first ", ".
            var folder = backup.Substring("Backup(".Length, backup.IndexOf(", ", StringComparison.Ordinal) - "Backup(".Length);
            Assert.StartsWith(Directories.PathDebug, folder);
            Assert.True(File.Exists(Path.Combine(folder, "Info.txt")));
            Assert.EndsWith(", DEFAULT_JOB, )", backup);
        }

        [BufferFact]
        public void LiveAverageRedChannelIsShownOnlyForASingleRepeatView()
        {
            var shown = new List<int[]>();
            foreach (var repeats in new[] { 1, 2 })
            {
                var scene = new Scene(repeats);
                scene.Inspection.ShowLiveAverage += (buffer, columns, rows) => shown.Add(new[] { *(int*)buffer.GetPointer(6, 2), columns, rows });
                scene.Inspect(true);
            }

            // Only the run with one repeat in live view raises the event; 161 lies just above the
            // band's top of 160, and 8 by 8 is the cell grid.
            Assert.Equal(new[] { 161, 8, 8 }, Assert.Single(shown));
        }

        [BufferFact]
        public void CatchRequestSavesTheNextLiveAverageOnce()
        {
            var scene = new Scene();
            scene.Inspection.CatchNextLiveAverageImage = true;
            // Earlier files are counted first, since all tests of the class share the debug
            // folder.
            var before = Directory.GetFiles(Directories.PathDebug, "live_Red_7_*").Length;

            scene.Inspect(false);
            scene.Inspect(false);

            Assert.False(scene.Inspection.CatchNextLiveAverageImage);
            // The second inspection must not save again, because the first one cleared the request
            // flag.
            Assert.Equal(before + 1, Directory.GetFiles(Directories.PathDebug, "live_Red_7_*").Length);
        }
    }
}
