/*
 * Holds one lane bit mask for each of four images, so a defect can be recorded per lane and per
 * image at once. It converts from a LaneImageMask, which pairs one lane mask with a set of images,
 * and back again. Queries test by lane, by image or by both, each with an overload that also
 * filters by an enabled-lanes mask. The bitwise operators act on the four image masks
 * independently, either against another DefectMask or against one lane mask applied to all four.
 * Equality compares all four masks.
 */
using System;
using System.Collections.Generic;

namespace TubeContracts.Inspection
{
    /// <summary>
    /// Precalculated struct of masked data
    /// </summary>
    public struct DefectMask
    {
        /// <summary>
        /// Lane bits for image 0. Image1 to Image3 hold the same for images 1 to 3, and zero means
        /// no lane is flagged for that image.
        /// </summary>
        public LaneType Image0;
        public LaneType Image1;
        public LaneType Image2;
        public LaneType Image3;

        /// <summary>
        /// Copies the single lane mask into each image i for which ImageMask.IsSet(i) is true and
        /// zeroes the rest. Example: images 0 and 2 with lane mask 0b101 give Image0 = Image2 =
        /// 0b101 and Image1 = Image3 = 0.
        /// </summary>
        public DefectMask(LaneImageMask mask)
        {
            Image0 = mask.ImageMask.IsSet(0) ? mask.LaneMask : (LaneType)0;
            Image1 = mask.ImageMask.IsSet(1) ? mask.LaneMask : (LaneType)0;
            Image2 = mask.ImageMask.IsSet(2) ? mask.LaneMask : (LaneType)0;
            Image3 = mask.ImageMask.IsSet(3) ? mask.LaneMask : (LaneType)0;
        }

        /// <summary>
        /// Calls Set for each image whose lane mask is non-zero and ORs all four lane masks into
        /// one. Distinct per-image masks therefore merge. Example: Image0 = 0b01 and Image1 = 0b10
        /// yield lanes 0b11 for both images, and building a DefectMask from that sets both images
        /// to 0b11.
        /// </summary>
        public LaneImageMask LaneImageMask
        {
            get
            {
                ImageType imageMask = 0;
                for (int i = 0; i < 4; ++i)
                {
                    if (this[i] != 0)
                    {
                        imageMask.Set(i);
                    }
                }
                return new LaneImageMask { ImageMask = imageMask, LaneMask = Image0 | Image1 | Image2 | Image3 };
            }
        }

        /// <summary>
        /// Maps indexes 0 to 3 to the four fields. Any other index throws IndexOutOfRangeException,
        /// which the IsSetImage and IsSet(lane, image) overloads pass on to their callers.
        /// </summary>
        public LaneType this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return Image0;
                    case 1: return Image1;
                    case 2: return Image2;
                    case 3: return Image3;
                    default: throw new IndexOutOfRangeException($"Index {index} out of range 0 to 3");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: Image0 = value; break;
                    case 1: Image1 = value; break;
                    case 2: Image2 = value; break;
                    case 3: Image3 = value; break;
                    default: throw new IndexOutOfRangeException($"Index {index} out of range 0 to 3");
                }
            }
        }

        /// <summary>
        /// Number of images with at least one lane flagged, from 0 to 4.
        /// </summary>
        public int MaskCount
        {
            get
            {
                int cnt = 0;
                if (Image0 != 0) { ++cnt; }
                if (Image1 != 0) { ++cnt; }
                if (Image2 != 0) { ++cnt; }
                if (Image3 != 0) { ++cnt; }
                return cnt;
            }
        }

        /// <summary>
        /// Yields an (image index, lane mask) pair only for images whose mask is non-zero, in image
        /// order 0 to 3.
        /// </summary>
        public IEnumerable<(byte, LaneType)> Masks
        {
            get
            {
                if (Image0 != 0)
                {
                    yield return (0, Image0);
                }

                if (Image1 != 0)
                {
                    yield return (1, Image1);
                }

                if (Image2 != 0)
                {
                    yield return (2, Image2);
                }

                if (Image3 != 0)
                {
                    yield return (3, Image3);
                }
            }
        }

        /// <summary>
        /// Union of the lanes flagged in any image.
        /// </summary>
        public LaneType LaneMask
        {
            get
            {
                return Image0 | Image1 | Image2 | Image3;
            }
        }

        /// <summary>
        /// Builds the lane bit with 1UL &lt;&lt; lane. C# uses only the low six bits of a ulong
        /// shift count, so lane 64 tests lane 0 again. Example: lane 3 tests bit 0b1000 against the
        /// union of all images.
        /// </summary>
        public bool IsSetLane(int lane)
        {
            return (LaneType)0 != ((Image0 | Image1 | Image2 | Image3) & (LaneType)(1UL << lane));
        }

        /// <summary>
        /// Same test, also requiring the lane in enabledLanesMask, so a disabled lane reports false
        /// even when it is flagged.
        /// </summary>
        public bool IsSetLane(int lane, LaneType enabledLanesMask)
        {
            return (LaneType)0 != ((Image0 | Image1 | Image2 | Image3) & (LaneType)(1UL << lane) & enabledLanesMask);
        }

        /// <summary>
        /// True when the given image has any lane flagged; the index must be 0 to 3.
        /// </summary>
        public bool IsSetImage(int image)
        {
            return (LaneType)0 != (this[image]);
        }

        public bool IsSetImage(int image, LaneType enabledLanesMask)
        {
            return (LaneType)0 != (this[image] & enabledLanesMask);
        }

        /// <summary>
        /// Tests one lane of one image. Example: with Image2 = 0b110, lane 1 of image 2 gives true
        /// and lane 0 gives false.
        /// </summary>
        public bool IsSet(int lane, int image)
        {
            return (LaneType)0 != (this[image] & (LaneType)(1UL << lane));
        }

        public bool IsSet(int lane, int image, LaneType enabledLanesMask)
        {
            return (LaneType)0 != (this[image] & (LaneType)(1UL << lane) & enabledLanesMask);
        }

        /// <summary>
        /// True when any image has any lane flagged.
        /// </summary>
        public bool IsSet()
        {
            return (LaneType)0 != (Image0 | Image1 | Image2 | Image3);
        }

        public bool IsSet(LaneType enabledLanesMask)
        {
            return (LaneType)0 != ((Image0 | Image1 | Image2 | Image3) & enabledLanesMask);
        }

        /// <summary>
        /// ORs m2's lane mask into each image that m2 selects and leaves the others unchanged. The
        /// struct m1 arrives as a copy, so the caller's value changes only when the result is
        /// assigned back.
        /// </summary>
        public static DefectMask operator |(DefectMask m1, LaneImageMask m2)
        {
            if (m2.ImageMask.IsSet(0)) { m1.Image0 |= m2.LaneMask; }
            if (m2.ImageMask.IsSet(1)) { m1.Image1 |= m2.LaneMask; }
            if (m2.ImageMask.IsSet(2)) { m1.Image2 |= m2.LaneMask; }
            if (m2.ImageMask.IsSet(3)) { m1.Image3 |= m2.LaneMask; }
            return m1;
        }

        //===================================================================================
        // operator ==
        //===================================================================================
        public static bool operator ==(DefectMask l, DefectMask r)
        {
            // Compares the four image masks bit for bit as unsigned 64-bit values.
            return
                (UInt64)l.Image0 == (UInt64)r.Image0 &&
                (UInt64)l.Image1 == (UInt64)r.Image1 &&
                (UInt64)l.Image2 == (UInt64)r.Image2 &&
                (UInt64)l.Image3 == (UInt64)r.Image3;
        }

        //===================================================================================
        // operator !
        //===================================================================================
        public static bool operator !=(DefectMask l, DefectMask r)
        {
            return !(l == r);
        }

        //===================================================================================
        // Equals
        //===================================================================================
        public override bool Equals(object obj)//overrided for operator==
        {
            // A boxed DefectMask is compared by value through operator ==; any other type,
            // including null, is unequal.
            if (obj is DefectMask)
            {
                var mask = (DefectMask)obj;
                return mask == this;
            }
            return false;
        }

        //===================================================================================
        // GetHashCode
        //===================================================================================
        public override int GetHashCode() //overrided for operator== test
        {
            // Hashes only the union of lanes. Equal masks therefore hash alike, but masks that
            // differ only in which image holds a lane share a hash, for example Image0 = 1 and
            // Image1 = 1.
            return (Image0 | Image1 | Image2 | Image3).GetHashCode();
        }

        //===================================================================================
        // operator &
        //===================================================================================
        public static DefectMask operator &(DefectMask m1, LaneType m2)
        {
            // Keeps in every image only the lanes that are also in m2.
            return new DefectMask
            {
                Image0 = m1.Image0 & m2,
                Image1 = m1.Image1 & m2,
                Image2 = m1.Image2 & m2,
                Image3 = m1.Image3 & m2,
            };
        }

        //===================================================================================
        // operator &
        //===================================================================================
        public static DefectMask operator &(DefectMask m1, DefectMask m2)
        {
            // Intersects the two masks image by image.
            return new DefectMask
            {
                Image0 = m1.Image0 & m2.Image0,
                Image1 = m1.Image1 & m2.Image1,
                Image2 = m1.Image2 & m2.Image2,
                Image3 = m1.Image3 & m2.Image3,
            };
        }

        //===================================================================================
        // operator |
        //===================================================================================
        public static DefectMask operator |(DefectMask m1, LaneType m2)
        {
            // Adds m2's lanes to all four images, empty ones included, so an empty DefectMask |
            // 0b1 flags lane 0 in every image.
            return new DefectMask
            {
                Image0 = m1.Image0 | m2,
                Image1 = m1.Image1 | m2,
                Image2 = m1.Image2 | m2,
                Image3 = m1.Image3 | m2,
            };
        }

        //===================================================================================
        // operator |
        //===================================================================================
        public static DefectMask operator |(DefectMask m1, DefectMask m2)
        {
            return new DefectMask
            {
                Image0 = m1.Image0 | m2.Image0,
                Image1 = m1.Image1 | m2.Image1,
                Image2 = m1.Image2 | m2.Image2,
                Image3 = m1.Image3 | m2.Image3,
            };
        }


        //===================================================================================
        // operator ^
        //===================================================================================
        public static DefectMask operator ^(DefectMask m1, LaneType m2)
        {
            // Toggles m2's lanes in each image through unsigned 64-bit values.
            return new DefectMask
            {
                Image0 = (LaneType)((UInt64)m1.Image0 ^ (UInt64)m2),
                Image1 = (LaneType)((UInt64)m1.Image1 ^ (UInt64)m2),
                Image2 = (LaneType)((UInt64)m1.Image2 ^ (UInt64)m2),
                Image3 = (LaneType)((UInt64)m1.Image3 ^ (UInt64)m2)
            };
        }

        //===================================================================================
        // operator ^
        //===================================================================================
        public static DefectMask operator ^(DefectMask m1, DefectMask m2)
        {
            // Toggles image by image, leaving set only the lanes that differ between the two masks
            // for that image.
            return new DefectMask
            {
                Image0 = (LaneType)((UInt64)m1.Image0 ^ (UInt64)m2.Image0),
                Image1 = (LaneType)((UInt64)m1.Image1 ^ (UInt64)m2.Image1),
                Image2 = (LaneType)((UInt64)m1.Image2 ^ (UInt64)m2.Image2),
                Image3 = (LaneType)((UInt64)m1.Image3 ^ (UInt64)m2.Image3)
            };
        }

        //===================================================================================
        // operator ~
        //===================================================================================
        public static DefectMask operator ~(DefectMask m2)
        {
            // Inverts all 64 bits of each image, so inverting an empty mask sets every bit,
            // including bits beyond the lanes in use.
            return new DefectMask
            {
                Image0 = (LaneType)~(UInt64)m2.Image0,
                Image1 = (LaneType)~(UInt64)m2.Image1,
                Image2 = (LaneType)~(UInt64)m2.Image2,
                Image3 = (LaneType)~(UInt64)m2.Image3
            };
        }
    }
}
