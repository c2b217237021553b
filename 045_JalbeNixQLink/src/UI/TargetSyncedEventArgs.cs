using System;
using TubeContracts.QLink;
using TubeSystem.Objects;

namespace JalbeNix.QLink.UI
{
    /// <summary>
    /// Event arguments for the TargetSynced event.
    /// </summary>
    public class TargetSyncedEventArgs : EventArgs
    {
        /// <summary>
        /// The defects detected.
        /// </summary>
        public RewinderDefectsData DefectsData;

        /// <summary>
        /// The Target/TraceroId ticket for this roll.
        /// </summary>
        public IRollTicket Roll;

        /// <summary>
        /// The position of the target sync
        /// </summary>
        public int SyncPos;

        /// <summary>
        /// The flag for a manually rotated roll.
        /// </summary>
        public bool ManuallyRotated;

        /// <summary>
        /// The flag for an inverted view.
        /// </summary>
        public bool Inverted;

        /// <summary>
        /// The Single Lane Mode flag.
        /// </summary>
        public bool SingleLaneMode;
    }
}
