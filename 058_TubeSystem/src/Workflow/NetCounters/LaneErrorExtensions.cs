/*
 * Turns waste-zone and defect data into label counts and label positions for defect lanes.
 * GetCount gives how many labels one defect's waste covers. GetStartPosition and GetStopPosition
 * widen a position across a lane range to the edges of the surrounding waste. All three index
 * DefectsData.LaneWaste by lane and find neighbouring defects of the same lane through the private
 * helpers, which wrap the Defects lookups and add an inclusive bound.
 */
using TubeSystem.Objects;

namespace TubeSystem.Workflow.NetCounters
{
    public static class LaneErrorExtensions
    {
        /// <summary>
        /// Counts labels from the defect to the end of its waste zone, or up to the next defect of
        /// the same lane inside that zone. A defect outside any zone counts as one label. Example:
        /// a defect at 10 in zone [10, 14] gives 14 - 10 + 1 = 5, while a next defect at 12 gives
        /// 12 - 10 = 2.
        /// </summary>
        public static int GetCount(this LaneError me, DefectsData defectsData)
        {
            // A negative lane never indexes LaneWaste and counts as a single label.
            if (me.Lane < 0)
            {
                return 1;
            }

            var zone = defectsData.LaneWaste[me.Lane].IsWaste(me.DefectPosition);
            if (zone == null)
            {
                // A defect just before a zone is still matched through the following position. For
                // example, a defect at 9 with zone [10, 14] gives 14 - 9 + 1 = 6.
                zone = defectsData.LaneWaste[me.Lane].IsWaste(me.DefectPosition + 1.0);
                if (zone == null)
                {
                    return 1;
                }
            }

            var nextError = defectsData.GetNextDefect(me);
            if (nextError != null && nextError.IsInAutoWasteZone(zone))
            {
                // The distance is truncated toward zero, so positions 10.0 and 12.7 give 2.
                return (int)(nextError.DefectPosition - me.DefectPosition);
            }

            // double.MaxValue marks a zone without an end, so the count runs to
            // defectsData.Maximum and is clamped to at least 1. For example, Maximum 20 and a
            // defect at 12 give 9, and a defect beyond Maximum gives 1.
            if (zone.Stop == double.MaxValue)
            {
                var returner = (int)(defectsData.Maximum - me.DefectPosition + 1);
                if (returner < 1)
                {
                    return 1;
                }
                else
                {
                    return returner;
                }
            }

            return (int)(zone.Stop - me.DefectPosition + 1);
        }

        /// <summary>
        /// Takes the lowest start over the lanes whose waste covers position. Each such lane offers
        /// the latest defect at or before position that still lies inside the waste, or else
        /// waste.Start - 1. Example: position 50, lane 0 waste [40, 60] with a defect at 45 gives
        /// 45; lane 1 waste [30, 70] with no defect from 30 to 50 gives 29, so 29 wins. The result
        /// never drops below 0.
        /// </summary>
        public static double GetStartPosition(this DefectsData me, double position, int laneMin, int laneMax)
        {
            double result = position;

            for (int i = laneMin; i <= laneMax; i++)
            {
                var waste = me.LaneWaste[i].IsWaste(position);
                if (waste != null)
                {
                    LaneError err_before_waste = GetPreviousOrCurrentDefectAfterIncl(me, i, position, waste.Start);
                    if (err_before_waste != null)
                    {
                        result = result > err_before_waste.DefectPosition ? err_before_waste.DefectPosition : result;
                    }
                    else
                    {
                        result = result > waste.Start - 1 ? waste.Start - 1 : result;
                    }
                }
            }

            if (result < 0) result = 0;

            return result;
        }

        /// <summary>
        /// Takes the highest stop over the lanes whose waste covers position or position + 1. In a
        /// bounded zone the stop is one before the lane's next defect up to the zone's Stop, or
        /// else Stop itself; for example, position 50 in [48, 60] with a defect at 55 gives 54.
        /// Open-ended zones search up to Maximum. When no defect is found there, offline mode jumps
        /// to Maximum and online mode records waste.Start - 1 instead.
        /// </summary>
        public static bool GetStopPosition(this DefectsData me, double position, int laneMin, int laneMax, out double result, bool isOnline)
        {
            double defaultResult = position;
            // This starts at position - 1 and only decreases, while defaultResult starts at
            // position and only increases. So once isWaste is set, the method returns false with
            // result set to the lowest waste.Start - 1.
            double defaultWasteResult = defaultResult - 1;
            bool isWaste = false;

            for (int i = laneMin; i <= laneMax; i++)
            {
                WasteStartStop waste = me.LaneWaste[i].IsWaste(position);
                if (waste == null)
                {
                    waste = me.LaneWaste[i].IsWaste(position + 1);
                }
                if (waste != null)
                {
                    if (waste.Stop == double.MaxValue)
                    {
                        if (isOnline)
                        {
                            LaneError err_after_waste = GetNextDefectBeforeIncl(me, i, position, me.Maximum);
                            if (err_after_waste != null)
                            {
                                if (err_after_waste.DefectPosition - 1 > defaultResult)
                                {
                                    defaultResult = err_after_waste.DefectPosition - 1;
                                }
                            }
                            else
                            {
                                if (waste.Start - 1 < defaultWasteResult)
                                {
                                    isWaste = true;
                                    defaultWasteResult = waste.Start - 1;
                                }
                            }
                        }
                        else
                        {
                            LaneError err_after_waste = GetNextDefectBeforeIncl(me, i, position, me.Maximum);
                            if (err_after_waste != null)
                            {
                                if (err_after_waste.DefectPosition - 1 > defaultResult)
                                {
                                    defaultResult = err_after_waste.DefectPosition - 1;
                                }
                            }
                            else
                            {
                                defaultResult = me.Maximum;
                            }
                        }
                    }
                    else
                    {
                        var err_after_waste = GetNextDefectBeforeIncl(me, i, position, waste.Stop);
                        var nextPos = err_after_waste != null ? err_after_waste.DefectPosition - 1: waste.Stop;
                        if (nextPos > defaultResult)
                        {
                            defaultResult = nextPos;
                        }
                    }
                }
            }

            result = defaultResult;
            if (isWaste)
            {
                result = defaultWasteResult;
                return defaultWasteResult >= defaultResult;
            }
            else
            {
                return true;
            }
        }

        private static LaneError GetNextDefect(this DefectsData me, LaneError err)
        {
            return me.GetNextDefect(err.Lane, err.DefectPosition);
        }

        private static LaneError GetNextDefect(this DefectsData defectsData, int lane, double position)
        {
            return defectsData.Defects.GetNextDefect(lane, position);
        }

        /// <summary>
        /// Keeps the lane's next defect after position only when it lies at or before beforeIncl;
        /// otherwise returns null.
        /// </summary>
        private static LaneError GetNextDefectBeforeIncl(this DefectsData defectsData, int lane, double position, double beforeIncl)
        {
            var def = defectsData.GetNextDefect(lane, position);
            if (def != null && def.DefectPosition <= beforeIncl)
            {
                return def;
            }

            return null;
        }

        private static LaneError GetPreviousOrCurrentDefect(this DefectsData defectsData, int lane, double position)
        {
            return defectsData.Defects.GetPreviousOrCurrentDefectOfLane(lane, position);
        }

        /// <summary>
        /// Keeps the lane's previous or current defect only when it lies at or after afterIncl.
        /// </summary>
        private static LaneError GetPreviousOrCurrentDefectAfterIncl(this DefectsData defectsData, int lane, double position,double afterIncl)
        {
            var def = defectsData.GetPreviousOrCurrentDefect(lane, position);
            if (def != null && def.DefectPosition >= afterIncl)
            {
                return def;
            }

            return null;
        }

        private static bool IsInAutoWasteZone(this LaneError me, WasteStartStop waste)
        {
            return IsInAutoWasteZone(me.DefectPosition, waste);
        }

        private static bool IsInAutoWasteZone(double position, WasteStartStop waste)
        {
            return waste.Start <= position && position <= waste.Stop;
        }
    }
}
