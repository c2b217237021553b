using TubeContracts.Enums;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Signals;

namespace JalbeNix.QLink.Services
{
    internal class QLinkSignal : IQLinkSignal
    {
        #region Properties

        public int Lane { get; internal set; } = -1;
        /// <summary>
        /// A mask with every bit set means all lanes.
        /// </summary>
        public LaneType LaneMask { get; internal set; } = ulong.MaxValue;

        #endregion Properties

        #region Constructor

        public QLinkSignal(int repeatIndex, LaneType laneMask, SignalTypes signalType)
        {
            Repeat = repeatIndex;
            LaneMask = laneMask;
            // QLink is always added, so every queued signal carries it whatever type was requested.
            SignalType = signalType | SignalTypes.QLink;
        }

        #endregion Constructor

        #region IQLinkSignal

        public int Repeat { get; private set; }
        public SignalTypes SignalType { get; internal set; }

        /// <summary>
        /// Set and Skipped persist until the next sync replaces all signals.
        /// </summary>
        public bool Set { get; set; }
        public bool Skipped { get; set; }

        #endregion IQLinkSignal

        #region Methods

        /// <summary>
        /// Override for log.
        /// </summary>
        /// <returns>The signal descriptors out of this object.</returns>
        public override string ToString()
        {
            return $"Repeat: {Repeat}, LaneMask: {string.Join(",", LaneMask.SetLanes)}, SignalType: {SignalType}";
        }

        #endregion Methods
    }
}
