namespace Brilato.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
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
            Counters = new CamLineCounter[numberOfStripeCameras];
            for (int i = 0; i < Counters.Length; i++)
            {
                Counters[i] = new CamLineCounter(0, 0, null);
            }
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
            // The stripe a camera delivers follows the lines of its missed triggers.
            Counters = new CamLineCounter[previous.Counters.Length];
            for (int i = 0; i < Counters.Length; i++)
            {
                var copyStart = previous.Counters[i].Counter + stripeHeight * missedTriggers[i];
                Counters[i] = new CamLineCounter(copyStart + stripeHeight, copyStart, stripes[i]);
            }
            MissedTriggers = missedTriggers[0];
            StripeLines = stripeHeight;
            Start = previous.Stop;
            Stop = Start + stripeHeight * (MissedTriggers + 1);
            m_Missing = MissedTriggers > 0 ? new MissingLines(Start, Stop - stripeHeight, previous.m_Missing) : previous.m_Missing;
            m_Stripes = (ISimpleCameraStripe[])stripes.Clone();
            // The caller clears its list after each cycle, so the cycle keeps its own copy.
            StripeInfos = stripeInfos.ToArray();
            TimeStamp = timeStamp;
        }

        /// <summary>
        /// The lines from the end of <paramref name="lastSent"/> up to the start of
        /// <paramref name="next"/> (or its end, if inclusive): the camera lines one inspection task
        /// hands on. It keeps the missed lines of the cycles it covers, no stripes.
        /// </summary>
        public CamLineCounters(CamLineCounters lastSent, CamLineCounters next, bool inclusive)
        {
            Counters = next.Counters;
            StripeLines = next.StripeLines;
            TimeStamp = next.TimeStamp;
            StripeInfos = new StripeInfo[0];
            Start = lastSent.Stop;
            Stop = inclusive ? next.Stop : next.Start;
            // Gathered newest first, then chained from the oldest, so the chain stays newest first.
            var kept = new List<MissingLines>();
            for (var missing = next.m_Missing; missing != null && missing.Stop > Start; missing = missing.Older)
            {
                if (missing.Start < Stop)
                {
                    kept.Add(missing);
                }
            }
            for (var i = kept.Count - 1; i >= 0; i--)
            {
                m_Missing = new MissingLines(Math.Max(kept[i].Start, Start), Math.Min(kept[i].Stop, Stop), m_Missing);
            }
        }

        /// <summary>
        /// Orders the cycles by their first camera line.
        /// </summary>
        public static readonly IComparer<CamLineCounters> DefaultComparer = Comparer<CamLineCounters>.Create((a, b) => a.Start.CompareTo(b.Start));

        private readonly ISimpleCameraStripe[] m_Stripes = new ISimpleCameraStripe[0];

        /// <summary>
        /// Camera lines lost to missed triggers (Start up to Stop), newest first.
        /// </summary>
        private readonly MissingLines m_Missing;

        public CamLineCounter[] Counters { get; }

        public long Start { get; }

        public long Stop { get; }

        public long Length => Stop - Start;

        public int StripeLines { get; }

        public int MissedTriggers { get; }

        public StripeInfo[] StripeInfos { get; }

        public long TimeStamp { get; }

        public bool HasMissedTriggers => IntersectMissing(Start, Stop);

        /// <summary>
        /// A cycle that carries pause, stop or error records is stored and inspected at once, so
        /// the lines before the event are done before it is handled.
        /// </summary>
        public bool SendImmediate => StripeInfos.Length > 0;

        /// <summary>
        /// True if lines from startLine up to (not including) stop were lost to missed triggers.
        /// </summary>
        public bool IntersectMissing(long startLine, long stop)
        {
            for (var missing = m_Missing; missing != null && missing.Stop > startLine; missing = missing.Older)
            {
                if (missing.Start < stop)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The ring buffer line each camera's stripe is copied to.
        /// </summary>
        public long[] GetCopyLines()
        {
            return Counters.Select(c => c.CopyStart).ToArray();
        }

        /// <summary>
        /// Hands the stripes of this cycle back to their cameras.
        /// </summary>
        public void Unlock(string reason)
        {
            foreach (var stripe in m_Stripes)
            {
                stripe?.Unlock(reason);
            }
        }

        /// <summary>
        /// The stripes of this cycle by camera; an entry is null where the camera delivered none.
        /// </summary>
        public ISimpleCameraStripe[] GetStripes()
        {
            return m_Stripes;
        }

        private class MissingLines
        {
            public MissingLines(long start, long stop, MissingLines older)
            {
                Start = start;
                Stop = stop;
                Older = older;
            }

            public long Start { get; }

            public long Stop { get; }

            public MissingLines Older { get; }
        }
    }

    /// <summary>
    /// One stripe camera in a grab cycle: its own line counter after the cycle, the line its
    /// stripe starts at (where it is copied to) and the stripe itself (null if none came).
    /// </summary>
    public class CamLineCounter
    {
        public CamLineCounter(long counter, long copyStart, ISimpleCameraStripe stripe)
        {
            Counter = counter;
            CopyStart = copyStart;
            Stripe = stripe;
        }

        public long Counter { get; }

        public long CopyStart { get; }

        public ISimpleCameraStripe Stripe { get; }
    }
}
