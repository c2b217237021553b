/*
 * Writes an average counter. Such a counter needs a paired base counter, named with the " base"
 * suffix that MeasureCreation installs. Each AddMeasure also raises the base by one, so the shown
 * value is sum over count: adding 4 and then 8 gives (4 + 8) / 2 = 6.
 */
using System;
using System.Diagnostics;

namespace PerformanceMonitoring
{
    public class MeasureAverage : Measure
    {
        protected PerformanceCounter m_base;

        public MeasureAverage(string name)
            : base(name)
        {
            string baseName = name + " base";
            // Throws when the base counter is absent, even though the main counter has already
            // been opened by the base constructor.
            if (!PerformanceCounterCategory.CounterExists(baseName, MeasureCreation.Category))
            {
                throw new ArgumentException("Unknown counter requested");
            }

            m_base = new PerformanceCounter();
            m_base.CategoryName = MeasureCreation.Category;
            m_base.CounterName = baseName;
            m_base.MachineName = ".";
            m_base.ReadOnly = false;
        }

        public override void AddMeasure(long val)
        {
            m_counter.IncrementBy(val);
            m_base.Increment();
        }

        public override void AddMeasure()
        {
            m_counter.Increment();
            m_base.Increment();
        }

        public override void Dispose()
        {
            m_base.Dispose();
            base.Dispose();
        }
    }
}
