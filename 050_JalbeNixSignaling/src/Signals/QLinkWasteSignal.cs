using System.Runtime.CompilerServices;
using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Inspection;

namespace JalbeNix.Signaling.Signals
{
    /// <summary>
    /// Signal used when QLink defect found during project inspection
    /// QLink signals are lane specific. Several lane enabling combinations are possible
    /// 1. The defect camera mounted on lane reporting the QLink defect is disabled for the lane
    /// 2. Lane is part of the waste group that is excluded by a different context signal (forclosing, bed expansion, etc.)
    /// 3. And is part of waste.
    /// QLink signals are sent to inspection when the defect is seen on the camera strip.
    /// </summary>
    internal class QLinkWasteSignal : QLinkDefectSignal
    {
        public QLinkWasteSignal(int repeat, int image) : base(repeat, image)
        {
            // Added after the QLinkDefect offsets from the base constructor, so a waste signal
            // stops WasteOffsetRepeats later than a defect signal at the same position.
            StopPosition += Settings.WasteOffsetRepeats;
        }
    }
}
