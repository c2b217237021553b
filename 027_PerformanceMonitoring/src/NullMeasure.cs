/*
 * Implements IMeasure with methods that do nothing and a GetTicks that returns 0, so callers can
 * record measures unconditionally when no counter could be opened.
 */
namespace PerformanceMonitoring
{
    public class NullMeasure : IMeasure
    {
        public void AddMeasure(long val)
        {

        }

        public void AddMeasure()
        {

        }

        public long GetTicks()
        {
            return 0;
        }

        public void StartMeasure()
        {

        }

        public void StopMeasure()
        {

        }

        public void Dispose()
        {
        }
    }
}
