/*
 * Pairs a lane bit mask with an image bit mask, and a lane and image pair is covered only when
 * both of its bits are set. Because the masks are kept apart, ORing two masks can also cover pairs
 * that neither covered alone.
 */
namespace TubeContracts.Inspection
{
    /// <summary>
    /// The lanes and the images of those lanes that an area covers.
    /// </summary>
    public struct LaneImageMask
    {
        public LaneType LaneMask;
        public ImageType ImageMask;

        /// <summary>
        /// The lanes on every image.
        /// </summary>
        public LaneImageMask(LaneType laneMask) : this(laneMask, byte.MaxValue)
        {
        }

        public LaneImageMask(LaneType laneMask, ImageType imageMask)
        {
            LaneMask = laneMask;
            ImageMask = imageMask;
        }

        public LaneImageMask(int lane, int image)
        {
            LaneMask = LaneType.Get(lane);
            // The image mask is assigned as empty first, so that Set can then add the single image
            // bit.
            ImageMask = default(ImageType);
            ImageMask.Set(image);
        }

        public bool IsLaneSet(int lane)
        {
            return LaneMask.IsSet(lane);
        }

        public bool IsSet(int lane, int image)
        {
            return LaneMask.IsSet(lane) && ImageMask.IsSet(image);
        }

        public static LaneImageMask operator |(LaneImageMask l, LaneImageMask r)
        {
            // Example: lane 0 on image 0 ORed with lane 1 on image 1 also reports lane 0 on image
            // 1 as set.
            return new LaneImageMask(l.LaneMask | r.LaneMask, l.ImageMask | r.ImageMask);
        }
    }
}
