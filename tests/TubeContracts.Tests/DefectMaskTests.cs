/*
 * Covers the defect lane masks: LaneType as a 64-bit set of lanes, LaneImageMask pairing lanes
 * with images, DefectMask holding one LaneType per image with bitwise operators applied image by
 * image, and FlagedMasks keeping a DefectMask per single flag of a [Flags] enum. The tests also
 * convert between them: a DefectMask built from a LaneImageMask and back, and FlagedMasks
 * compressed into a flags-per-mask dictionary and rebuilt.
 */
using System;
using TubeContracts.Inspection;
using Xunit;

namespace TubeContracts.Tests
{
    public class DefectMaskTests
    {
        [Fact]
        public void LaneImageMaskFillsOnlyTheSelectedImagesAndMergesBack()
        {
            // The first argument is the lane, the second the image; the union holds lanes {3, 5}
            // and images {0, 2}, so both images get 0b101000 and IsSet(5, 2) holds although lane 5
            // was only given for image 0.
            var area = new LaneImageMask(3, 2) | new LaneImageMask(5, 0);
            var mask = new DefectMask(area);

            Assert.Equal((LaneType)0b101000UL, mask.Image0);
            Assert.Equal(LaneType.None, mask.Image1);
            Assert.Equal((LaneType)0b101000UL, mask.Image2);
            // 2 matches the two images that hold lanes.
            Assert.Equal(2, mask.MaskCount);
            Assert.True(mask.IsSet(5, 2));
            Assert.False(mask.IsSet(5, 1));
            Assert.False(mask.IsSetLane(3, (LaneType)0b100000UL));

            // Converting back gives the images {0, 2} and the same union of lanes.
            var back = mask.LaneImageMask;
            Assert.True(back.ImageMask.IsSet(0) && back.ImageMask.IsSet(2) && !back.ImageMask.IsSet(1));
            Assert.Equal(mask.LaneMask, back.LaneMask);
        }

        [Fact]
        public void OperatorsWorkImageByImage()
        {
            // Image0 to Image3 take plain ulong values, which convert to LaneType.
            var a = new DefectMask { Image0 = 0b0011UL, Image3 = 0b1000UL };
            var b = new DefectMask { Image0 = 0b0110UL };

            Assert.Equal((LaneType)0b0010UL, (a & b).Image0);
            Assert.Equal((LaneType)0b0111UL, (a | b).Image0);
            Assert.Equal((LaneType)0b0101UL, (a ^ b).Image0);
            // ~ inverts all 64 bits of every image, including images that were empty.
            Assert.Equal((LaneType)~0b1000UL, (~a).Image3);
            // ANDing with one LaneType applies it to each image.
            Assert.Equal((LaneType)0b1000UL, (a & (LaneType)0b1100UL).Image3);
            // Same lanes on another image are a different mask.
            Assert.NotEqual(a, new DefectMask { Image1 = 0b0011UL, Image3 = 0b1000UL });
            // The indexer covers images 0 to 3 only.
            Assert.Throws<IndexOutOfRangeException>(() => a[4]);
        }

        [Fact]
        public void LaneTypeSetsClearsAndListsLanes()
        {
            // LaneType is an 8-byte struct, so Set and Clear change this local variable in place.
            LaneType lanes = LaneType.NO_LANES;
            lanes.Set(1);
            lanes.Set(63);
            lanes.Set(4);
            lanes.Clear(4);

            // SetLanes lists lanes in ascending order; setting and clearing 4 leaves 1 and 63, the
            // top bit of the 64-bit value.
            Assert.Equal(new[] { 1, 63 }, lanes.SetLanes);
            Assert.Equal(LaneType.Get(1) | LaneType.Get(63), lanes);
            Assert.True(lanes.IsSet(63));
            Assert.False(lanes.IsEmpty);
            Assert.Equal(8, System.Runtime.InteropServices.Marshal.SizeOf<LaneType>());
        }

        /// <summary>
        /// Three single-bit flags for the FlagedMasks tests.
        /// </summary>
        [Flags]
        private enum TestFlags
        {
            A = 1,
            B = 2,
            C = 4,
        }

        [Fact]
        public void FlagedMasksSplitCombinedFlagsIntoSingleBits()
        {
            var masks = new FlagedMasks<TestFlags>();
            // A | C is split into single flags: the pair lane 2, image 1 is stored under A and
            // again under C, so a query for C alone finds it.
            masks.Or(TestFlags.A | TestFlags.C, new LaneImageMask(2, 1));
            masks.Or(TestFlags.A, new LaneImageMask(4, 1));

            // Count is 2 for the two flags with masks, A and C; B never got one.
            Assert.Equal(2, masks.Count);
            Assert.True(masks.IsSet(TestFlags.C, 2, 1));
            Assert.False(masks.IsSet(TestFlags.C, 4, 1));
            Assert.True(masks.IsSetLane(TestFlags.A, 4));
            Assert.False(masks.IsSet(TestFlags.B));
            // GetFlagMask ORs together each flag whose mask covers the lane and image; with only a
            // lane (next line) any image counts.
            Assert.Equal(TestFlags.A | TestFlags.C, masks.GetFlagMask(2, 1));
            Assert.Equal(TestFlags.A, masks.GetFlagMask(4));
            // Indexing with A | C ORs both flags' masks: lanes 2 and 4 on image 1 give 0b10100.
            Assert.Equal((LaneType)0b10100UL, masks[TestFlags.A | TestFlags.C].Image1);
            Assert.Equal((LaneType)0b10100UL, masks.LaneMask);
        }

        [Fact]
        public void FlagedMasksCompressionMergesFlagsWithEqualMasks()
        {
            var masks = new FlagedMasks<TestFlags>();
            masks.Or(TestFlags.A | TestFlags.B, new LaneImageMask(0, 0));
            masks.Or(TestFlags.C, new LaneImageMask(1, 0));

            // Compression groups flags with equal masks: A and B both hold lane 0 of image 0, so
            // they become one entry A | B, next to C.
            var compressed = masks.GetCompressedMasks();
            // Rebuilding splits the combined entry, so B alone is set again.
            var restored = new FlagedMasks<TestFlags>(compressed);

            Assert.Equal(2, compressed.Count);
            Assert.Contains(TestFlags.A | TestFlags.B, compressed.Values);
            Assert.True(restored.IsSet(TestFlags.B, 0, 0));
            Assert.True(restored.IsSet(TestFlags.C, 1, 0));
        }

        [Fact]
        public void SharedEmptyFlagedMasksRejectsWrites()
        {
            // Empty is one shared static instance, and Or on it throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => FlagedMasks<TestFlags>.Empty.Or(TestFlags.A, new LaneImageMask(0, 0)));
        }

        [Fact]
        public void FlagedMasksRejectsEnumsWithoutFlags()
        {
            // DayOfWeek has no [Flags]; the check fails in the static initializer of
            // FlagedMasks<DayOfWeek>, so it surfaces wrapped in TypeInitializationException.
            Assert.Throws<TypeInitializationException>(() => new FlagedMasks<DayOfWeek>());
        }
    }
}
