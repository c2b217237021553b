/*
 * Stores defect pixel counts for (image, lane) pairs in a dictionary that is created on the first
 * write, so reads on an untouched instance return 0 without allocating. `LaneCount` and
 * `ImageCount` are only recorded; they do not limit the indexes.
 */
using System.Collections.Generic;

namespace TubeContracts.Inspection
{
    public class DefectPixelCounts
    {
        private Dictionary<int, int> m_Defects;

        public int LaneCount { get;  }
        public int ImageCount { get; }

        private static int CalcKey(int lane, int img)
        {
            // The image takes the low 8 bits and the lane the bits above them. Lane 2 and image 5
            // give 517. Images must stay below 256 for `DefectivePixelCounts` to split the key
            // back.
            return img | (lane << 8);
        }

        public DefectPixelCounts(int laneCount, int imageCount)
        {
            LaneCount = laneCount;
            ImageCount = imageCount;
        }

        public int this[int img, int lane]
        {
            get
            {
                if (m_Defects == null || !m_Defects.TryGetValue(CalcKey(lane, img), out var pixelCount))
                    return 0;
                return pixelCount;

            }
            set
            {
                if (m_Defects == null)
                    m_Defects = new Dictionary<int, int>();
                // `Dictionary.Add` throws if the same image and lane are set twice; a count cannot
                // be overwritten.
                m_Defects.Add(CalcKey(lane, img), value);
            }
        }

        public IEnumerable<(int, int, int)> DefectivePixelCounts
        {
            get
            {
                if (m_Defects != null)
                {
                    foreach (KeyValuePair<int, int> pair in m_Defects)
                    {
                        int key = pair.Key;
                        // The tuple order is (lane, image, count), while the indexer takes image
                        // first.
                        yield return (key >> 8, key & 0xff, pair.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Counts the (image, lane) entries that were set, including entries set to 0.
        /// </summary>
        public int DefectiveImageCount => m_Defects==null ? 0 : m_Defects.Count;

        public static readonly DefectPixelCounts Empty = new DefectPixelCounts(0, 0);
    }
}
