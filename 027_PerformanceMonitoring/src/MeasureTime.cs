/*
 * Times an operation with raw ticks: StartMeasure stores the tick count, and StopMeasure adds the
 * elapsed ticks to the average counter and one to its base, so the counter shows the mean duration
 * per start/stop pair.
 */
namespace PerformanceMonitoring
{
    public class MeasureTime : MeasureAverage
    {
        long m_lastStart;
        long m_lastStop;

        public MeasureTime(string name)
            : base(name)
        {

        }

        public override void StartMeasure()
        {
            QueryPerformanceCounter(ref m_lastStart);
        }

        public override void StopMeasure()
        {
            // Without an earlier StartMeasure, m_lastStart is still 0 and the whole current tick
            // count is added.
            QueryPerformanceCounter(ref  m_lastStop);
            m_counter.IncrementBy(m_lastStop - m_lastStart);
            m_base.Increment();
        }
    }
}
