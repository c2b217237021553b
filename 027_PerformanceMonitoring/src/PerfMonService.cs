using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;

namespace PerformanceMonitoring
{
    /// <summary>
    /// Measures for field initializers: taken from the registered performance monitoring service,
    /// or a <see cref="NullMeasure"/> while none is registered.
    /// </summary>
    public static class PerfMonService
    {
        public static IMeasure GetMeasure(MeasureType type, string name, string unit, double division = 1, string help = null, string parent = null)
        {
            if (ServiceExtensions.Services.TryGet(ServiceType.PerformanceMonitoring, out var service) && service is IPerformanceMonitoringService monitoring)
            {
                return monitoring.GetMeasure(type, name, unit, division, help, parent);
            }
            return new NullMeasure();
        }
    }
}
