/*
 * Tracks consecutive defective repeats for the whole web and for each of 64 lanes, and turns those
 * counts into WasteState flags. WasteOperationControl.ProcessStates is called once per inspected
 * repeat: it counts web defects and derives the web state with sample marking. It then updates
 * every inspection lane through LaneWasteControl.ProcessState and copies the web's Sample and
 * SampleComing bits onto lanes that are in waste. SkippedRepeat and ProcessNotInspected advance
 * the same counters and states for repeats that were skipped or not inspected, and Reset clears
 * them all.
 */
using JalbeNix.ServiceRegistry;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;

namespace TubeSystem
{
    internal static class WasteStateCalculation
    {
        /// <summary>
        /// The counter is compared with the activation count. Below it, the state is WasteCounting,
        /// or None at zero. At or above it, the state is Waste, with Start only on the repeat that
        /// reaches it. When the counter falls back to zero after a run, the state is Stop.
        /// </summary>
        public static void CalculateWithSample(int aActivationCount, int aSampleDistance, bool aStoreSamples, uint aAccumulatedDefects, ref WasteState aWasteState)
        {
            // The uint counter and int threshold are compared as long. With an activation count of
            // 0 or less, even a zero counter takes this branch, so the Stop and None branches are
            // never reached.
            if (aAccumulatedDefects >= aActivationCount)
            {
                if (aWasteState.HasFlag(WasteState.Waste))
                {
                    // Start lasts only for the repeat that opened the run, and the sample bits are
                    // cleared so that each mark lasts a single repeat.
                    aWasteState &= ~WasteState.Start;
                    aWasteState &= ~(WasteState.Sample | WasteState.SampleComing);
                    if (aStoreSamples)
                    {
                        // Position inside the waste run. Example with activation 3, sample
                        // distance 5: counts 7 and 12 set SampleComing, counts 8 and 13 Sample;
                        // count 3 only opens the waste, as DefectsData would not open a lane
                        // range for a Start that also carries Sample.
                        long segPos = aAccumulatedDefects - aActivationCount;
                        // With StoreSamples set and a sample distance of 0, this modulo throws
                        // DivideByZeroException once the run has started.
                        if (segPos % aSampleDistance == 0)
                        {
                            aWasteState |= WasteState.Sample;
                        }
                        if ((segPos + 1) % aSampleDistance == 0)
                        {
                            aWasteState |= WasteState.SampleComing;
                        }
                    }
                }
                else
                {
                    // Replaces the whole state, which drops WasteCounting. Example: activation 3,
                    // counter going 1, 2, 3 gives WasteCounting, WasteCounting, then Waste|Start.
                    aWasteState = WasteState.Waste | WasteState.Start;
                }
            }
            else if (aAccumulatedDefects > 0)
            {
                // Assigned outright, so any earlier flags are discarded while the run is still
                // building up.
                aWasteState = WasteState.WasteCounting;
            }
            else 
            {
                if (aWasteState.HasFlag(WasteState.Waste))
                {
                    // Because counters only grow by one or reset to zero, the state falls from a
                    // waste run straight to Stop and never passes through WasteCounting.
                    aWasteState = WasteState.Stop;
                }
                else
                {
                    aWasteState = WasteState.None;
                }
            }
        }

        /// <summary>
        /// Follows the same transitions as CalculateWithSample but never sets or clears Sample or
        /// SampleComing. ProcessStates strips and reassigns those bits on each lane after this
        /// call.
        /// </summary>
        public static void CalculateWithoutSample(int aActivationCount, int aSampleDistance, bool aStoreSamples, uint aAccumulatedDefects, ref WasteState aWasteState)
        {
            if (aAccumulatedDefects >= aActivationCount)
            {
                if (aWasteState.HasFlag(WasteState.Waste))
                {
                    aWasteState &= ~WasteState.Start;
                }
                else
                {
                    aWasteState = WasteState.Waste | WasteState.Start;
                }
            }
            else if (aAccumulatedDefects > 0)
            {
                aWasteState = WasteState.WasteCounting;
            }
            else
            {
                if (aWasteState.HasFlag(WasteState.Waste))
                {
                    aWasteState = WasteState.Stop;
                }
                else
                {
                    aWasteState = WasteState.None;
                }
            }
        }
    }

    /// <summary>
    /// Keeps the consecutive-defect counter and current WasteState for one lane index.
    /// </summary>
    public class LaneWasteControl
    {
        public readonly int Lane;
        public WasteState WasteState;
        uint AccumulatedDefects;
        public LaneWasteControl(int aLane)
        {
            Lane = aLane;
        }

        public void Reset()
        {
            AccumulatedDefects = 0;
            WasteState = WasteState.None;
        }
        public void ProcessState(int aActivationCount, int aSampleDistance, bool aStoreSamples, int laneID, RecurringDefectsInfo repeatInfo)
        {
            // A single clean repeat resets the run. Example: defective, defective, clean,
            // defective gives 1, 2, 0, 1.
            AccumulatedDefects = repeatInfo.DefectiveLanes.IsSet(laneID)? AccumulatedDefects + 1 : 0; //consecutive defective lanes
            WasteStateCalculation.CalculateWithoutSample(aActivationCount, aSampleDistance, aStoreSamples, AccumulatedDefects, ref WasteState);
        }

        /// <summary>
        /// Keeps counting defects, but it ends an active waste run over two calls: the first adds
        /// Stop (clearing Start), and the second sets None. Example: Waste goes to Waste|Stop, then
        /// to None. States without the Waste flag are left unchanged.
        /// </summary>
        internal void ProcessNotInspected(int lane, RecurringDefectsInfo repeatInfo)
        {
            AccumulatedDefects = repeatInfo.DefectiveLanes.IsSet(lane) ? AccumulatedDefects + 1 : 0; //consecutive defective lanes
            if (WasteState.HasFlag(WasteState.Waste))
            {
                if (WasteState.HasFlag(WasteState.Stop))
                    WasteState = WasteState.None;
                else
                {
                    if (WasteState.HasFlag(WasteState.Start))
                        WasteState &= ~WasteState.Start;
                    WasteState |= WasteState.Stop;
                }
            }
        }
    }

    /// <summary>
    /// Carries the inspection result of one repeat: the web-level defect flag and the bit set of
    /// defective lanes.
    /// </summary>
    public class RecurringDefectsInfo
    {
        public TubeContracts.Inspection.LaneType DefectiveLanes;
        public bool RepeatHasDefect;
        public void Reset()
        {
            RepeatHasDefect = false;
            DefectiveLanes = default(LaneType);
        }
    }

    /// <summary>
    /// Owns one LaneWasteControl per lane plus the web-level counter and state. AllLanesWasteState
    /// mirrors the web state only when every enabled lane is in waste.
    /// </summary>
    public class WasteOperationControl
    {
        List<LaneWasteControl> LaneWaste = new List<LaneWasteControl>();

        uint WebAccumulatedDefects;
        public WasteState WebWasteState;
        public WasteState AllLanesWasteState;

        /// <summary>
        /// Both lookups run once per instance in the field initialisers, so later settings changes
        /// are read through the same object on each call.
        /// </summary>
        IAutoWasteSettings m_AutoWasteSettings = ServiceExtensions.Settings[SettingsType.AutoWaste] as IAutoWasteSettings;
        ILaneService m_LaneService = ServiceExtensions.Services[ServiceType.Lane] as ILaneService;
        public WasteOperationControl()
        {
            // A fixed set of 64 lanes, so every lane index used by the callers must be between 0
            // and 63.
            for(int i = 0; i<64; i++)
                LaneWaste.Add(new LaneWasteControl(i));
        }
        public WasteState this[int index] { get { return LaneWaste[index].WasteState; } }

        /// <summary>
        /// The result has lanes.Length entries but is indexed by each lane's Index, so every Index
        /// must be below lanes.Length. Slots whose index is not in the array keep the default
        /// value.
        /// </summary>
        public WasteState[] GetWasteStateSnapshot(TubeContracts.Inspection.ILane[] lanes)
        {
            WasteState[] eReturnValue = new WasteState[lanes.Length];
            for (int i = 0; i < lanes.Length; i++)
                eReturnValue[lanes[i].Index] = LaneWaste[lanes[i].Index].WasteState;
            return eReturnValue;
        }

        /// <summary>
        /// The range is inclusive. A lane carrying Sample counts as not in waste, so a sample
        /// repeat breaks the waste mode. If laneMin is greater than laneMax, the loop is skipped
        /// and the result is true.
        /// </summary>
        public bool InWasteMode(int laneMin, int laneMax)
        {
            for (int i = laneMin; i <= laneMax; i++)
            {
                WasteState lws = this[i];
                if (!lws.HasFlag(WasteState.Waste) || lws.HasFlag(WasteState.Sample))
                    return false;
            }
            return true;
        }

        public uint WasteMask
        {
            get
            {
                uint mask = 0;
                // Lanes beyond the 32 bits of the mask are never marked.
                for (int i = 0, iCnt = System.Math.Min(LaneWaste.Count, 32); i < iCnt; ++i)
                {
                    // This is an exact comparison, so lanes with Start, Stop, Sample or
                    // SampleComing also set are left out. Example: a lane at Waste|Start on its
                    // opening repeat is not marked, but it is marked on the next repeat, when only
                    // Waste remains.
                    if (LaneWaste[i].WasteState == WasteState.Waste)
                    {
                        // 1 << i is an int shift, so lane 31 gives the sign bit, which the cast
                        // keeps as bit 31.
                        mask |= (uint)(1 << i);
                    }
                }
                return mask;
            }
        }

        public int Count { get {return LaneWaste.Count; }}

        public void Reset()
        {
            foreach (var eLaneWaste in LaneWaste)
                eLaneWaste.Reset();
            WebAccumulatedDefects = 0;
            WebWasteState         = WasteState.None;
        }

        /// <summary>
        /// A skipped repeat counts as defective for the web counter only. Lane counters and states
        /// are not touched.
        /// </summary>
        public void SkippedRepeat()
        {
            WebAccumulatedDefects++;

            int activationCount = m_AutoWasteSettings.ActivationCount;
            int sampleDistance  = m_AutoWasteSettings.SampleDistance;
            bool storeSamples   = m_AutoWasteSettings.StoreSamples;

            WasteStateCalculation.CalculateWithSample(activationCount, sampleDistance, storeSamples, WebAccumulatedDefects, ref WebWasteState);
        }

        /// <summary>
        /// Updates the web counter from RepeatHasDefect, derives the web state with sample marking,
        /// and updates each inspection lane's counter and state. It then recomputes
        /// AllLanesWasteState and returns the web state.
        /// </summary>
        public WasteState ProcessStates(RecurringDefectsInfo laneMask, ILane[] inspectionLanes)
        {
            int enabledLaneCount = inspectionLanes.Length;

            int activationCount = m_AutoWasteSettings.ActivationCount;
            int sampleDistance = m_AutoWasteSettings.SampleDistance;
            bool storeSamples = m_AutoWasteSettings.StoreSamples;

            if (laneMask.RepeatHasDefect)
            {
                WebAccumulatedDefects ++;
            }
            else
            {
                WebAccumulatedDefects = 0;
            }

            WasteStateCalculation.CalculateWithSample(activationCount, sampleDistance, storeSamples, WebAccumulatedDefects, ref WebWasteState);

            // Sample positions come from the web counter alone, so every lane in waste gets its
            // sample on the same repeat.
            var globalWasteState = WebWasteState & (WasteState.Sample | WasteState.SampleComing);

            bool allInWaste = true;
            for (int i = 0; i < enabledLaneCount; i++)
            {
                ILane eLane = inspectionLanes[i];
                int iLaneIdx = eLane.Index;

                var laneWaste = LaneWaste[iLaneIdx];
                laneWaste.ProcessState(activationCount, sampleDistance, storeSamples, iLaneIdx, laneMask);

                // Bits from the previous repeat are stripped first, so a lane that has left waste
                // carries no sample marks.
                laneWaste.WasteState &= ~(WasteState.Sample | WasteState.SampleComing);
                if ((laneWaste.WasteState & WasteState.Waste) != 0)
                {
                    laneWaste.WasteState |= globalWasteState;
                }

                // Disabled lanes are still processed but do not count toward allInWaste. With no
                // enabled lanes, allInWaste stays true and AllLanesWasteState takes the web state.
                if (eLane.Enabled)
                {
                    allInWaste &= (laneWaste.WasteState & WasteState.Waste) != 0;
                }
            }

            AllLanesWasteState = allInWaste ? WebWasteState : WasteState.None;
            return WebWasteState;
        }

        public WasteState ProcessNotInspected(RecurringDefectsInfo laneMask)
        {
            // LaneCount must not exceed the 64 lanes created in the constructor.
            for (int i = 0, c = m_LaneService.LaneCount; i < c; ++i)
                LaneWaste[i].ProcessNotInspected(i, laneMask);
            if (WebWasteState.HasFlag(WasteState.Waste))
            {
                if (WebWasteState.HasFlag(WasteState.Stop))
                    return (WebWasteState = (AllLanesWasteState = WasteState.None));
                else
                {
                    if (WebWasteState.HasFlag(WasteState.Start))
                        WebWasteState &= ~WasteState.Start;
                    WebWasteState |= WasteState.Stop;
                }
            }
            AllLanesWasteState = WasteState.None;
            return WebWasteState;
        }
    }
}
