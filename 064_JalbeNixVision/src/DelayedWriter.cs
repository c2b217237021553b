/*
 * Wraps a write callback so that consecutive writes are at least a minimum number of counter units
 * apart, by spinning on the high-resolution counter before each write. The minimum is the
 * placement settings' MinSignalLengthMicros multiplied by ten, and it is recomputed whenever that
 * property changes. Every Write still reaches the callback; the wait is skipped when the minimum
 * is zero or less, or when the counter cannot be read.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using TubeContracts.Configuration;
using JalbeNix.ServiceRegistry;

namespace JalbeNix.Vision
{
    public class DelayedWriter
    {
        private readonly Action<byte[]> m_DoWrite;
        private long m_PreviousCallTicks;
        private long m_MinDelay;
        /// <summary>
        /// This is read in the constructor, so the placement settings must already be registered
        /// when a writer is created.
        /// </summary>
        private readonly IPlacementSettings m_PlacementSettings = ServiceExtensions.Settings[SettingsType.Placement] as IPlacementSettings;

        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern bool QueryPerformanceCounter(ref long ticks);

        // Off Windows there is no kernel32; Stopwatch reads the same high-resolution counter.
        private static bool ReadCounter(ref long ticks)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                ticks = Stopwatch.GetTimestamp();
                return true;
            }
            return QueryPerformanceCounter(ref ticks);
        }

        public DelayedWriter(Action<byte[]> writer)
        {
            // Mono's WindowsBase has no WeakEventManager<,>, so off Windows the handler is attached directly.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // A weak subscription keeps the settings object's event from holding the writer
                // reachable.
                AddWeakHandler();
            }
            else
            {
                m_PlacementSettings.PropertyChanged += OnPlacementSettingsChanged;
            }
            // For example, a MinSignalLengthMicros of 50 gives a minimum of 500 counter units.
            m_MinDelay = m_PlacementSettings.MinSignalLengthMicros * 10;
            m_DoWrite = writer;
        }

        private void AddWeakHandler()
        {
            WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler(m_PlacementSettings, nameof(m_PlacementSettings.PropertyChanged), OnPlacementSettingsChanged);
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
                // With a previous mark of 1000 and a minimum of 500, readings of 1200 and 1400
                // keep spinning, and 1500 ends the loop and becomes the new mark. On the first
                // call the mark is zero, so the loop ends once the counter reaches the minimum.
                do
                {
                    counterRead = ReadCounter(ref currentTicks);
                } while (counterRead && (currentTicks - m_PreviousCallTicks < m_MinDelay));

                if (counterRead)
                {
                    m_PreviousCallTicks = currentTicks;
                }
            }

            m_DoWrite(data);
        }
    }
}
