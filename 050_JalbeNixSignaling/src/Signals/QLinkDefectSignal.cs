using System.Runtime.CompilerServices;
using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Inspection;

namespace JalbeNix.Signaling.Signals
{
    /// <summary>
    /// Signal used when QLink defect found during project inspection
    /// QLink signals are lane specific. Disabling occurs if the defect camera reporting the QLink defect is disabled for the lane.
    /// QLink signals are sent to inspection when the defect is seen on the camera strip.
    /// </summary>
    internal class QLinkDefectSignal : InspectionSignal
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QLinkDefectSignal" /> class.
        /// </summary>
        /// <param name="repeat">The repeat.</param>
        /// <param name="image">The image.</param>
        public QLinkDefectSignal(int repeat, int image) : base(repeat, image)
        {
            // Only StopPosition moves; SignalPosition keeps the camera-strip position, so the stop
            // is delayed until the lane reaches the defect cameras. The offsets are in repeats,
            // e.g. 2 + 1 − 3 adds 0, leaving StopPosition equal to SignalPosition.
            StopPosition += Settings.RewinderSyncOffsetRepeats - Settings.DistanceToTargetRepeats + Settings.QLinkDefectOffsetRepeats;
        }

        /// <summary>
        /// A signal with no lane bits set is always disabled, since the AND gives None.
        /// </summary>
        public override bool Disabled => (LaneMask & (LaneType) Settings.EnabledQLinkSignalLanes) == LaneType.None;
    }
}
