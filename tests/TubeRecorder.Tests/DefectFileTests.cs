/*
 * Writes and reads the defect film and the structures feeding it. One test stores a reference
 * entry and a defect entry (image, blob bytes from a ring buffer, defect areas, lane defect
 * matrix) and reads all of them back; the others check how a blob header that wraps around the
 * ring decodes into defective pixels, the ring's refusal to become exactly full, lane size
 * classification, and the absolute blob size thresholds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using Brilato.Licensing;
using Native;
using TubeContracts.Enums;
using TubeContracts.Inspection;
using TubeRecorder.DefectFile;
using Xunit;
using Native.Tests;

namespace TubeRecorder.Tests
{
    public class DefectFileTests
    {
        /// <summary>
        /// A fake lane that answers only its Index; every other member gives its default.
        /// </summary>
        private static ILane Lane(int index) => (ILane)Fake.Of(typeof(ILane), typeof(ILane)).Answer("Index", index).Proxy;

        [BufferFact]
        public unsafe void DefectFilm_ReferenceAndDefectEntry_ReadBackWithImagesAreasAndDefectMatrix()
        {
            // Isolated.Run runs the body on a new thread, since the registry and settings service
            // are per thread.
            Isolated.Run(() =>
            {
                Rig.Register(Licenses.RollmapLicense);
                string dir = Isolated.NewFolder("film");
                // An 8 by 4 image filled with the value 7, so any pixel read back from either
                // entry should be 7.
                var image = new ExclusiveNativeBuffer("image", 8, 4) { ColumnsInUse = 8, RowsInUse = 4 };
                image.Fill(7);
                var ring = new ByteRingBuffer(1024, null);
                byte[] blobs = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
                long start;
                fixed (byte* b = blobs)
                    start = ring.Append((IntPtr)b, blobs.Length);
                var counts = new DefectPixelCounts(3, 1);
                counts[0, 1] = 5;
                var stream = new DefectStreamInfo(start, 0, ring) { Size = blobs.Length, WrittenBlobs = 1, DefectAreas = new List<DefectArea>(), m_DefectivePixelsPerImage = counts };
                var matrix = new LaneImageDefectMatrix
                {
                    Inspection = new FlagedMasks<nqDefectBlobFlags>(),
                    DeltaE = new FlagedMasks<DeltaEDefectType>(),
                    Barcode = new FlagedMasks<BarcodeDetectionErrorId>(),
                    NumberRecognition = new FlagedMasks<NumberRecognitionErrorId>(),
                    Measurement = new FlagedMasks<MeasurementFailure>(),
                };
                // The streak flag is set for lane 1, image 0, and is checked there after the read.
                matrix.Inspection.Or(nqDefectBlobFlags.dbfStreak, new LaneImageMask(1, 0));
                // Three waste states, one per lane, all left at their default.
                var result = (IInspectionResult)Fake.Of(typeof(IInspectionResult), typeof(IInspectionResult)).Answer("WasteStates", new WasteState[3]).Proxy;
                var area = new DefectAreaHeaderV3(new Rectangle(2, 1, 3, 2), 0, new DefectHeaderV3());

                using (var film = new nqDefectFile(dir, "roll", 10, 3, 8, 4))
                {
                    Assert.True(film.DefectFileCreateReferenceEntry(100, 1, 0.9, image, 100, 1, 8));
                    Assert.True(film.DefectFileCreateInspectionEntry(200, 2, 0, 0, 0, 0.8, image.CreateSnapShot(0, 4), new LaneDefectSizeClassification(),
                        new[] { area }, InspectionDefectType.InspectionDefect, stream, result, matrix) > 0);
                }

                // The film was created as "roll" and is reopened as "roll.tdf".
                using (var film = new nqDefectFile(dir, "roll.tdf"))
                {
                    Assert.Equal((2, 1ul, 1ul), (film.TotalNumberOfEntries, film.NumberOfReferenceEntries, film.NumberOfDefectEntries));
                    Assert.True(film.ReadReferenceEntry(1));
                    // Offset 127 is 8*4*4-1, so the reference data covers at least 128 bytes for
                    // the 8 by 4 image, and the fill value 7 reaches its end.
                    Assert.Equal(7, Marshal.ReadByte(film.CurrentEntry.ReferenceData.Ptr, 8 * 4 * 4 - 1));
                    var dest = new ExclusiveNativeBuffer("dest", 8, 4);
                    // ReadDefectEntry copies the stored pixels into dest; point (4, 2) lies inside
                    // the area at x 2 to 4 and y 1 to 2, so it holds 7.
                    Assert.True(film.ReadDefectEntry(1, dest, out var areas));
                    Assert.Equal(new Rectangle(2, 1, 3, 2), areas.Single().Rect);
                    Assert.Equal(7, *dest.GetPointer(4, 2));
                    // Byte 2 of the stored blobs is 3, the third byte of the 1 to 16 sequence
                    // appended to the ring.
                    Assert.Equal(3, Marshal.ReadByte(film.CurrentEntry.BlobsData.Ptr, 2));
                    Assert.Equal(LaneType.Get(1), film.CurrentEntry.DefectiveLanes);
                    Assert.True(film.CurrentEntry.DefectMatrix.Inspection.IsSet(nqDefectBlobFlags.dbfStreak, 1, 0));
                }
            });
        }

        [Fact]
        public unsafe void DefectStream_BlobHeaderAcrossTheRingEnd_DecodesItsDefectivePixels()
        {
            var ring = new ByteRingBuffer(64, null);
            byte* filler = stackalloc byte[40];
            // 40 bytes are written and then read, so the ring is empty but its next write starts
            // at offset 40 of 64, and the header plus RLE data runs past the end and wraps around.
            ring.Append((IntPtr)filler, 40);
            ((ByteRingBufferReader)ring.DefaultReader).Empty();
            var header = new DefectHeaderV3 { DefectFlags = nqDefectBlobFlags.dbfHeaderNotV0 | nqDefectBlobFlags.dbfStreak, x1 = 10, y1 = 5, x2 = 13, y2 = 7, NumberOfRLEBlocks = 2, NumberOfDefectPixels = 3 };
            header.Version = DefectHeaderV3.VERSION;
            header.HeaderSize = Marshal.SizeOf<DefectHeaderV3>();
            header.RLESize = 4;
            // 1 good pixel, 2 defective, 1 good, 1 defective, over a blob 3 pixels wide
            byte* rle = stackalloc byte[] { 1, 2, 1, 1 };
            var stream = new DefectStreamInfo(-1, 0, ring);
            stream.BlobHeaderOffsets.Add(ring.Append((IntPtr)(&header), header.HeaderSize));
            ring.Append((IntPtr)rle, 4);

            // Trace over columns 10 to 12: row 5 has 10 good and 11 and 12 defective, then row 6
            // has 10 good and 11 defective, three pixels as NumberOfDefectPixels says, each with
            // the header's flags.
            Assert.Equal(new[] { (new Point(11, 5), header.DefectFlags), (new Point(12, 5), header.DefectFlags), (new Point(11, 6), header.DefectFlags) },
                stream.GetDefectivePixels().ToArray());
        }

        [Fact]
        public unsafe void RingBuffer_AppendThatWouldFillTheRingExactly_IsRefusedAndKeepsTheUnreadData()
        {
            var ring = new ByteRingBuffer(64, null);
            byte* data = stackalloc byte[64];
            // The first append lands at offset 0; another 24 bytes would fill the 64-byte ring
            // exactly, so it is refused with -1 and the 40 unread bytes stay.
            Assert.Equal(0, ring.Append((IntPtr)data, 40));

            Assert.Equal(-1, ring.Append((IntPtr)data, 24));
            Assert.Equal(40, ((ByteRingBufferReader)ring.DefaultReader).Count);
        }

        [Fact]
        public void LaneClassification_MarksEachLaneInTheMaskOfEverySizeSeen_AndKeepsItsLargestSize()
        {
            Isolated.Run(() =>
            {
                Rig.Register();
                var sizes = new LaneDefectSizeClassification();

                // Lane 1 gets marked Medium and then Small: it goes into both masks, while its
                // per-lane size stays the larger Medium.
                sizes.SetLaneMask(1, LaneDefectSize.Medium);
                sizes.SetLaneMask(1, LaneDefectSize.Small);
                var results = new int[2, 4];
                results[1, 3] = 9;
                // The coarse result 9 at [1, 3] makes lane 3 Large; lane 0 has no result and stays
                // None.
                sizes.ClassificateCoarse(results, new[] { Lane(0), Lane(3) }, 2);

                Assert.Equal((LaneType.Get(1), LaneType.Get(1), LaneType.Get(3)), (sizes.NormalDefectLanesMask, sizes.MediumDefectLanesMask, sizes.LargeDefectLanesMask));
                Assert.Equal(new[] { LaneDefectSize.None, LaneDefectSize.Medium, LaneDefectSize.None, LaneDefectSize.Large }, sizes.Lanes.Take(4).ToArray());
            });
        }

        [Fact]
        public void BlobSize_AbsoluteThresholds_AreExclusiveUpperBounds()
        {
            Isolated.Run(() =>
            {
                Rig.Register();
                // With the rig's thresholds of 50 for medium and 200 for large: 49 is small, 50
                // and 199 are medium, 200 is large.
                Assert.Equal(new[] { nqDefectBlobFlags.dbfBlobDefectSmall, nqDefectBlobFlags.dbfBlobDefectMedium, nqDefectBlobFlags.dbfBlobDefectMedium, nqDefectBlobFlags.dbfBlobDefectLarge },
                    new[] { 49, 50, 199, 200 }.Select(pixels => LaneErrorSizeCalculator.GetDefectSize(null, pixels, 1)).ToArray());
            });
        }
    }
}
