using System;
using System.Diagnostics;
using System.Linq;

namespace JalbeNix.AuxiliaryInspection
{
    /// <summary>
    /// Calculates whether or not there is a defect in the given web lane.
    /// There are two settings determining the result:<br/>
    /// 1. <code>DefectAreaHeight</code> - this setting defines the length of the area.<br/>
    /// 2. <code>MaxAcceptableDefects</code> - this setting defines the maximum number of defects toleranted in the defect area.<br/>
    /// 
    /// First, the setting <code>DefectAreaHeight</code> is converted to the number of repeats. All defects in one repeat are counted.
    /// If the number of defects in one repeat is greater than 0 and the sum of the defects in the consecutive repeats in defect area is 
    /// greater than the setting <code>MaxAcceptableDefects</code>, then the defect area is defect.
    /// </summary>
    public class LaneDefects
    {
        /// <summary>
        /// Stores the parameters for the given web lane.
        /// </summary>
        public struct Lane
        {
            /// <summary>
            /// Defines the area, where defects can be detected.
            /// </summary>
            public int defectAreaHeight;

            /// <summary>
            /// Defines how many repeats the defect area takes.
            /// </summary>
            public int defectAreaNumberOfRepeats;

            /// <summary>
            /// Defines the maximum number of acceptable defects inside the defect area. 
            /// </summary>
            public int maxAcceptableDefects;

            /// <summary>
            /// Stores the number of defects for each repeat. Its length is <code>defectAreaNumberOfRepeats</code>.
            /// </summary>
            public int[] defectQueue;

            /// <summary>
            /// The index of the defect queue denoting the current repeat.
            /// </summary>
            public int defectQueueIdx;

            /// <summary>
            /// Advances to the next repeat and resets the defects for this repeat by setting 
            /// the number of defects for the current repeat to 0.
            /// </summary>
            public void NextRepeat()
            {
                // Ring buffer: the oldest repeat's slot is reused and cleared for the new repeat.
                defectQueueIdx = (defectQueueIdx + 1) % defectQueue.Length;
                defectQueue[defectQueueIdx] = 0;
            }

            /// <summary>
            /// Resets the defects in all repeats to 0.
            /// </summary>
            public void ResetDefects()
            {
                Array.Clear(defectQueue, 0, defectQueue.Length);
                defectQueueIdx = 0;
            }

            /// <summary>
            /// Determines whether this web lane is defect.
            /// </summary>
            /// <returns><code>true</code> if the web lane is defect, <code>false</code> otherwise.</returns>
            public bool IsLaneDefect()
            {
                // A lane is reported only while the current repeat has a defect and the whole
                // window's total exceeds the limit.
                if (defectQueue[defectQueueIdx] == 0 || defectQueue.Sum() <= maxAcceptableDefects)
                {
                    return false;
                }
                else return true;
            }
	
            /// <summary>
            /// Adds defects to the number of defects for the current repeat.
            /// </summary>
            /// <param name="no">The number of defects to add to the number of defects for the current repeat.</param>
            public void AddDefect(int no)
            {
                defectQueue[defectQueueIdx] += no;
            }

            /// <summary>
            /// Calculates the number of defects 
            /// in preceding repeats in defect area
            ///  beginning from the current repeat.
            /// </summary>
            /// <returns>
            /// The number of defects in preceding repeats.</returns>
            public int SumPreviousConsecutiveDefectRepeats()
            {
                // Walks back from the current slot, stopping at the first repeat with no defects.
                int r = 0;
                bool b = true;
                for (int k = defectQueueIdx; k >= 0; k--)
                {
                    if (this.defectQueue[k] < 1)
                    {
                        b = false;
                        break;
                    }
                    r += this.defectQueue[k];
                }

                // Only when the walk reached slot 0 without a gap does it wrap to the end of the
                // ring, continuing while repeats have defects and stopping before the current
                // slot.
                if (b)
                    for (int i = defectQueue.Length - 1; i > defectQueueIdx && this.defectQueue[i] > 0; i--)
                        r += this.defectQueue[i];

                return r;
            }
        }

        /// <summary>
        /// Maximum number of web lanes.
        /// </summary>
        public int m_maxNumberLanes;//for performance

        /// <summary>
        /// The length of the repeat
        /// </summary>
        private int m_repeatHeight;

        /// <summary>
        /// Stores the web lane definitions.
        /// </summary>
        public Lane[] m_lanes;

        /// <summary>
        /// Array of length <code>MaxNumberLanes</code> to store the number of defects per repeat.
        /// </summary>
        public int[] CurrentRepeatLaneDefectBlobCount { get; set; }

        /// <summary>
        /// Creates a new instance of LaneDefects.
        /// </summary>
        /// <param name="repeatHeight">the height of the repeat</param>

        public LaneDefects(int repeatHeight, int maxNumberLanes = 10)
        {
            // Every lane up to maxNumberLanes gets a one-repeat window with a limit of 1 until
            // SetLaneInfo overrides it.
            this.m_maxNumberLanes = maxNumberLanes;
            this.m_repeatHeight = repeatHeight;

            this.m_lanes = new Lane[this.m_maxNumberLanes];
            for (int i = 0; i < this.m_maxNumberLanes; i++)
            {
                SetLaneInfo(i, this.m_repeatHeight, 1);
            }

            this.CurrentRepeatLaneDefectBlobCount = new int[this.m_maxNumberLanes];
        }
        /// <summary>
        /// Populates the information about the given web lane.
        /// </summary>
        /// <param name="laneNo">The number of the web lane.</param>
        /// <param name="defectAreaHeight">The defect area height.</param>
        /// <param name="maxAcceptableDefects">The maximum acceptable defects.</param>
        public void SetLaneInfo(int laneNo, int defectAreaHeight, int maxAcceptableDefects)
        {
            ref Lane l = ref this.m_lanes[laneNo];
            l.defectAreaHeight = defectAreaHeight;
            // Rounded to whole repeats and never below 1. Example: area 250 rows with 100-row
            // repeats gives 3 repeats; 40 rows gives 1.
            l.defectAreaNumberOfRepeats = (int)Math.Round((double)l.defectAreaHeight / this.m_repeatHeight);
            if (l.defectAreaNumberOfRepeats == 0) l.defectAreaNumberOfRepeats = 1;
            l.maxAcceptableDefects = maxAcceptableDefects;
            // Replacing the queue discards that lane's earlier counts.
            l.defectQueue = new int[l.defectAreaNumberOfRepeats];
            l.ResetDefects();
        }

        /// <summary>
        /// Advances all lanes to the next repeat.
        /// </summary>
        public void NextRepeat()
        {
            for (int i = 0; i < this.m_maxNumberLanes; i++)
            {
                this.m_lanes[i].NextRepeat();
            }
        }
        /// <summary>
        /// Adds defects to each lane's number of defects for the current repeat.
        /// </summary>
        public void AddLaneDefect()
        {
            for (int i = 0; i < this.m_maxNumberLanes; i++)
            {
                this.m_lanes[i].AddDefect(this.CurrentRepeatLaneDefectBlobCount[i]);
            }
        }
        /// <summary>
        /// Uses Trace.Write to debug the data.
        /// </summary>
        /// <param name="repeatID">The repeat ID.</param>
        public void PrintCurrentRepeatLaneDefectBlobCount(int repeatID)
        {

            Trace.Write(String.Format("repeatID={0} Lanes[n to 1]-> ", repeatID));
            for (int i = this.m_maxNumberLanes - 1; i >= 0; i--)
            {
                Trace.Write(String.Format("{0} ", this.CurrentRepeatLaneDefectBlobCount[i]));
            }
            Trace.WriteLine("");
            // Passes false so that tracing never resets lane counts.
            uint laneMask = GetLaneDefectMaskAndReset(false);
            if (laneMask > 0)
                Trace.WriteLine($"laneMask={laneMask} [0b" + Convert.ToString(laneMask, 2) + "] <===");

        }
        /// <summary>
        /// Calculates the bit mask of the defect lanes.
        /// </summary>
        /// <param name="resetDefects"><code>true</code> to reset the defects of each defect lane, <code>false</code> otherwise</param>
        /// <returns>The result as described above.</returns>
        public uint GetLaneDefectMaskAndReset(bool resetDefects = false)
        {
            uint laneMask = 0;
            for (int k = 0; k < this.m_maxNumberLanes; k++)
            {
                if (this.m_lanes[k].IsLaneDefect())
                {
                    // Bit k stands for lane k, so lanes beyond 31 cannot be represented.
                    laneMask |= (uint)1 << k;
                    if (resetDefects)
                    {
                        this.m_lanes[k].ResetDefects();
                    }
                }
            }
            return laneMask;
        }
    }
}
