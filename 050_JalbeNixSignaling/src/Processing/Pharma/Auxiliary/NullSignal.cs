using JalbeNix.Signaling.Interface;
using TubeContracts.Enums;
using TubeContracts.Inspection;

namespace JalbeNix.Signaling.Processing.Pharma.Auxiliary
{
    /// <summary>
    /// Placeholder signal used to raise a pin outside any real defect. Everything is at position
    /// zero and no lanes are set.
    /// </summary>
    class NullSignal : ISignal
    {
        public uint EventMask {
            get;
            set;
        } 

        /// <summary>
        /// Unique identifier
        /// </summary>
        public int ID { get { return 0; } }

        /// <summary>
        /// Top trigging point in repeat-lengths
        /// </summary>
        public double SignalPosition { get { return 0.0; } }

        /// <summary>
        /// Repeat for this signal
        /// </summary>
        public int Repeat { get { return 0; } }

        /// <summary>
        /// True if the signal is created within the retreat distance but is to be skipped
        /// </summary>
        public bool Skipped { get; set; }

        /// <summary>
        /// True if the signal is disabled for debugging purposes. Probably true if created by GUI
        /// </summary>
        public bool Disabled { get { return false; } }

        /// <summary>
        /// The move command position. This is also top trig pos + retreat distance, also having any overshoot compensation
        /// </summary>
        public double StopPosition { get { return 0.0; } }

        public SignalTypes Types
        {
            get;
            set;
        }

        /// <summary>
        /// With no lane bits, a lane-mapping IO strategy drives all its lane outputs low.
        /// </summary>
        public LaneType LaneMask { get; set; } = LaneType.None;
    }
}
