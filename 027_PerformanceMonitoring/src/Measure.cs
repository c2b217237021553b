/*
 * Writes to one counter of the application's own category. The constructor opens it as writable on
 * the local machine and resets its raw value, and AddMeasure adds to it. GetTicks reads the
 * high-resolution tick count that MeasureTime uses to time operations, and subclasses reuse
 * m_counter and the static tick helper.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace PerformanceMonitoring
{
    public class Measure : IMeasure
    {
        protected PerformanceCounter m_counter;

        [DllImport("Kernel32.dll", EntryPoint = "QueryPerformanceCounter")]
        private static extern void QueryPerformanceCounterNative(ref long ticks);

        /// <summary>
        /// Kernel32 is only there on Windows; elsewhere Stopwatch gives the same high-resolution ticks.
        /// </summary>
        protected static void QueryPerformanceCounter(ref long ticks)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                ticks = Stopwatch.GetTimestamp();
            else
                QueryPerformanceCounterNative(ref ticks);
        }

        public Measure(string name)
        {
            // A name that is not installed in MeasureCreation.Category throws here, before any
            // counter object is created.
            if (!PerformanceCounterCategory.CounterExists(name, MeasureCreation.Category))
            {
                throw new ArgumentException("Unknown counter requested");
            }

            m_counter = new PerformanceCounter();
            m_counter.CategoryName = MeasureCreation.Category;
            m_counter.CounterName = name;
            m_counter.MachineName = ".";
            m_counter.ReadOnly = false;
            // Opening a Measure sets the shared counter back to 0, which also affects any other
            // writer of the same name.
            m_counter.RawValue = 0;
        }

        public virtual void AddMeasure(long val)
        {
            m_counter.IncrementBy(val);
        }

        public virtual void AddMeasure()
        {
            m_counter.Increment();
        }

        /// <summary>
        /// The result is in performance-frequency ticks, not milliseconds.
        /// </summary>
        public long GetTicks()
        {
            long ticks = 0;
            QueryPerformanceCounter(ref ticks);
            return ticks;
        }

        /// <summary>
        /// MeasureTime overrides this pair; on a plain Measure or a MeasureAverage, both calls
        /// throw.
        /// </summary>
        public virtual void StartMeasure()
        {
            throw new NotImplementedException();
        }

        public virtual void StopMeasure()
        {
            throw new NotImplementedException();
        }

        public virtual void Dispose()
        {
            m_counter.Dispose();
        }
    }
}
