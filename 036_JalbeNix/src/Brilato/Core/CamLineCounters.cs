namespace Brilato.Core
{
    using System;
    using System.Collections.Generic;
    using JalbeNix.Vision.Contracts;
    using TubeContracts.Hardware;

    /// <summary>
    /// Line counters of one grab cycle of the stripe cameras: the camera lines the cycle covers
    /// (Start up to, not including, Stop), each camera's own line counter, and what the cycle
    /// delivered. A missed trigger still advances the lines by a full stripe.
    /// </summary>
    public class CamLineCounters
    {
        /// <summary>
        /// Before the first cycle: all counters at zero.
        /// </summary>
        public CamLineCounters(int numberOfStripeCameras)
        {
            Counters = new long[numberOfStripeCameras];
            StripeInfos = new StripeInfo[0];
        }

        /// <summary>
        /// After a pause: the cameras restart their own counters, the camera lines go on from
        /// where the last cycle stopped.
        /// </summary>
        public CamLineCounters(int numberOfStripeCameras, CamLineCounters previous) : this(numberOfStripeCameras)
        {
            Start = Stop = previous.Stop;
        }

        /// <summary>
        /// The next cycle: camera i advances by stripeHeight lines for its stripe and for each of
        /// its missed triggers; the camera lines follow the master (camera 0).
        /// </summary>
        public CamLineCounters(CamLineCounters previous, int[] missedTriggers, ISimpleCameraStripe[] stripes, List<StripeInfo> stripeInfos, int stripeHeight, long timeStamp)
        {
            Counters = new long[previous.Counters.Length];
            for (int i = 0; i < Counters.Length; i++)
            {
                Counters[i] = previous.Counters[i] + stripeHeight * (missedTriggers[i] + 1);
            }
            MissedTriggers = missedTriggers[0];
            StripeLines = stripeHeight;
            Start = previous.Stop;
            Stop = Start + stripeHeight * (MissedTriggers + 1);
            m_Stripes = (ISimpleCameraStripe[])stripes.Clone();
            // The caller clears its list after each cycle, so the cycle keeps its own copy.
            StripeInfos = stripeInfos.ToArray();
            TimeStamp = timeStamp;
        }

        private readonly ISimpleCameraStripe[] m_Stripes = new ISimpleCameraStripe[0];

        public long[] Counters { get; }

        public long Start { get; }

        public long Stop { get; }

        public long Length => Stop - Start;

        public int StripeLines { get; }

        public int MissedTriggers { get; }

        public StripeInfo[] StripeInfos { get; }

        public long TimeStamp { get; }

        /// <summary>
        /// The stripes of this cycle by camera; an entry is null where the camera delivered none.
        /// </summary>
        public ISimpleCameraStripe[] GetStripes()
        {
            return m_Stripes;
        }
    }
}
