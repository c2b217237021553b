/*
 * Event data recording that one lane's processing state moved from Old to New; all three values
 * are read-only after construction.
 */
using System;

namespace TubeContracts.QLink
{
    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(int lane, LaneProcessingState old, LaneProcessingState @new)
        {
            Lane = lane;
            Old = old;
            New = @new;
        }

        public int Lane { get; }

        public LaneProcessingState Old { get; }

        public LaneProcessingState New { get; }
    }
}
