using System;
using System.Timers;

namespace AuxiliaryFunctions
{
    /// <summary>
    /// System.Timers one-shot: each Fire (re)starts the countdown, Elapsed is raised once when it runs out.
    /// </summary>
    public class SingleShotTimer : ISingleShotTimer
    {
        private readonly Timer m_Timer = new Timer { AutoReset = false };

        public event ElapsedEventHandler Elapsed
        {
            add { m_Timer.Elapsed += value; }
            remove { m_Timer.Elapsed -= value; }
        }

        public void Fire(TimeSpan duration)
        {
            m_Timer.Stop();
            m_Timer.Interval = duration.TotalMilliseconds;
            m_Timer.Start();
        }
    }
}
