using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using TubeContracts.Configuration;
using JalbeNix.ServiceRegistry;

namespace JalbeNix.Vision
{
    /// <summary>
    /// Passes each write to the wrapped action, first spinning on the performance counter until at
    /// least m_MinDelay counter ticks have passed since the last timed write.
    /// </summary>
    public class DelayedWriter
    {
        private readonly Action<byte[]> m_DoWrite;
        private long m_PreviousCallTicks;
        private long m_MinDelay;
        private readonly IPlacementSettings m_PlacementSettings = ServiceExtensions.Settings[SettingsType.Hardware] as IPlacementSettings;

        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern bool QueryPerformanceCounter(ref long ticks);

        public DelayedWriter(Action<byte[]> writer)
        {
            WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler(m_PlacementSettings, nameof(m_PlacementSettings.PropertyChanged), OnPlacementSettingsChanged);
            // The configured microseconds are scaled by ten, e.g. 50 micros gives a minimum gap of
            // 500 counter ticks.
            m_MinDelay = m_PlacementSettings.MinSignalLengthMicros * 10;
            m_DoWrite = writer;
        }

        private void OnPlacementSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(m_PlacementSettings.MinSignalLengthMicros))
            {
                m_MinDelay = m_PlacementSettings.MinSignalLengthMicros * 10;
            }
        }

        public void Write(byte[] data)
        {
            if (m_MinDelay > 0)
            {
                var currentTicks = 0L;
                bool counterRead;
                // Busy-waits, without sleeping, so the gap is kept to counter resolution at the
                // cost of a spinning thread.
                do
                {
                    counterRead = QueryPerformanceCounter(ref currentTicks);
                } while (counterRead && (currentTicks - m_PreviousCallTicks < m_MinDelay));

                // If the counter could not be read the loop exits at once and the timestamp is
                // left as it was, so the write goes out unspaced.
                if (counterRead)
                {
                    m_PreviousCallTicks = currentTicks;
                }
            }

            // Writes are passed on even when m_MinDelay is zero or negative, just without any
            // spacing.
            m_DoWrite(data);
        }
    }
}
