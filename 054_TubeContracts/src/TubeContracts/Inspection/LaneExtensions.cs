using System;
using System.Drawing;
using System.Linq;

namespace TubeContracts.Inspection
{
    /// <summary>
    /// Bounds, masks and ranges of a set of lanes. A lane covers LeftCam up to, not including,
    /// RightCam; a rotated lane may give its edges the other way round. Lanes with a negative
    /// index (disabled by the camera) cover nothing.
    /// </summary>
    public static class LaneExtensions
    {
        public static int GetLeftInspectionLaneBoundary(this ILane[] lanes)
        {
            return lanes.Min(l => Math.Min(l.LeftCam, l.RightCam));
        }

        public static int GetRightInspectionLaneBoundary(this ILane[] lanes)
        {
            return lanes.Max(l => Math.Max(l.LeftCam, l.RightCam));
        }

        public static int GetLeftScreenLaneBoundary(this ILane[] lanes)
        {
            return lanes.Min(l => Math.Min(l.LeftScreen, l.RightScreen));
        }

        public static int GetRightScreenLaneBoundary(this ILane[] lanes)
        {
            return lanes.Max(l => Math.Max(l.LeftScreen, l.RightScreen));
        }

        /// <summary>
        /// Bit n is set for lane index n when the lane overlaps the camera columns left to right.
        /// </summary>
        public static uint GetLaneMask(this ILane[] lanes, int left, int right)
        {
            uint mask = 0;
            foreach (var lane in lanes)
            {
                if (lane.Index >= 0 && Math.Min(lane.LeftCam, lane.RightCam) <= right && Math.Max(lane.LeftCam, lane.RightCam) > left)
                {
                    mask |= 1u << lane.Index;
                }
            }
            return mask;
        }

        /// <summary>
        /// Indices of the lanes under the columns left and right. A column beside all lanes counts
        /// for the nearest outer lane; the range is swapped if it comes out reversed.
        /// </summary>
        public static void GetLaneRange(this ILane[] lanes, int left, int right, out int firstLane, out int lastLane)
        {
            firstLane = GetLaneAt(lanes, left);
            lastLane = GetLaneAt(lanes, right);

            if (lastLane < firstLane)
            {
                var tmp = firstLane;
                firstLane = lastLane;
                lastLane = tmp;
            }
        }

        /// <summary>
        /// The lane whose Index is the given index, or null when there is none.
        /// </summary>
        public static ILane GetIndexLane(this ILane[] lanes, int index)
        {
            return lanes.FirstOrDefault(l => l.Index == index);
        }

        public static string GetText(this ILane[] lanes)
        {
            return string.Join(", ", lanes.Select(l => $"{l.Index}:{l.LeftCam}-{l.RightCam}{(l.Enabled ? "" : " off")}"));
        }

        /// <summary>
        /// Camera columns of one lane between the rows top and bottom.
        /// </summary>
        public static Rectangle GetRect(this ILane lane, int top, int bottom)
        {
            return Rectangle.FromLTRB(Math.Min(lane.LeftCam, lane.RightCam), top, Math.Max(lane.LeftCam, lane.RightCam), bottom);
        }

        public static int GetLeftEnabledInspectionLaneBoundary(this ILane[] lanes)
        {
            return lanes.Where(l => l.Enabled).ToArray().GetLeftInspectionLaneBoundary();
        }

        public static int GetRightEnabledInspectionLaneBoundary(this ILane[] lanes)
        {
            return lanes.Where(l => l.Enabled).ToArray().GetRightInspectionLaneBoundary();
        }

        /// <summary>
        /// Bit n is set for lane index n when that lane is disabled.
        /// </summary>
        public static uint GetDisabledLanesMask(this ILane[] lanes)
        {
            return lanes.Where(l => l.Index >= 0 && l.Index < 32 && !l.Enabled).Aggregate(0u, (mask, l) => mask | 1u << l.Index);
        }

        /// <summary>
        /// The width shared by all lanes in millimetres; NaN when there are none or their widths
        /// differ.
        /// </summary>
        public static double GetLaneWidth(this IWebLane[] lanes)
        {
            if (lanes.Length == 0 || lanes.Any(l => Math.Abs(l.WidthMM - lanes[0].WidthMM) > 0.001))
                return double.NaN;
            return lanes[0].WidthMM;
        }

        /// <summary>
        /// True when the lanes differ in number or in their place on the web.
        /// </summary>
        public static bool Moved(this IWebLane[] lanes, IWebLane[] other)
        {
            return lanes.Length != other.Length || lanes.Zip(other, (a, b) => Math.Abs(a.LeftMM - b.LeftMM) > 0.001 || Math.Abs(a.RightMM - b.RightMM) > 0.001).Any(m => m);
        }

        /// <summary>
        /// True when the outer camera columns of the enabled lanes differ.
        /// </summary>
        public static bool InspectionBoundariesChanged(this ILane[] lanes, ILane[] other)
        {
            return lanes.Any(l => l.Enabled) != other.Any(l => l.Enabled)
                || lanes.Any(l => l.Enabled) && (lanes.GetLeftEnabledInspectionLaneBoundary() != other.GetLeftEnabledInspectionLaneBoundary()
                                                || lanes.GetRightEnabledInspectionLaneBoundary() != other.GetRightEnabledInspectionLaneBoundary());
        }

        /// <summary>
        /// True when the lanes differ in number or in their camera columns.
        /// </summary>
        public static bool InspectionMoved(this ILane[] lanes, ILane[] other)
        {
            return lanes.Length != other.Length || lanes.Zip(other, (a, b) => a.LeftCam != b.LeftCam || a.RightCam != b.RightCam).Any(m => m);
        }

        /// <summary>
        /// True when all lanes moved by the same number of camera columns (and at all).
        /// </summary>
        public static bool InspectionMovedTogether(this ILane[] lanes, ILane[] other)
        {
            if (lanes.Length == 0 || lanes.Length != other.Length)
                return false;
            var shift = lanes[0].LeftCam - other[0].LeftCam;
            return shift != 0 && lanes.Zip(other, (a, b) => a.LeftCam - b.LeftCam == shift && a.RightCam - b.RightCam == shift).All(m => m);
        }

        private static int GetLaneAt(ILane[] lanes, int column)
        {
            var sorted = lanes.Where(l => l.Index >= 0).OrderBy(l => Math.Min(l.LeftCam, l.RightCam)).ToArray();
            foreach (var lane in sorted)
            {
                if (column < Math.Max(lane.LeftCam, lane.RightCam))
                {
                    return lane.Index;
                }
            }
            return sorted.Length > 0 ? sorted[sorted.Length - 1].Index : 0;
        }
    }
}
