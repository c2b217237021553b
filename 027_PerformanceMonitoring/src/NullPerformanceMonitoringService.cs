/*
 * Registers itself under the performance monitoring service type as soon as it is constructed and
 * answers every request with NullMeasure writers and NullMeasureReader readers that keep the
 * requested name and category.
 */
using System;
using TubeContracts.Infrastructure;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using AuxiliaryFunctions;

namespace PerformanceMonitoring
{
    public class NullPerformanceMonitoringService : IPerformanceMonitoringService, IService
    {
        public event EventHandler<EventArgs> ReadersUpdated = delegate { };

        public NullPerformanceMonitoringService()
        {
            this.Register();
        }

        public ServiceType ServiceType => ServiceType.PerformanceMonitoring;

        public IMeasure GetMeasure(MeasureType type, string name, string unit, double scaling, string help = null, string parent = null)
        {
            return new NullMeasure();
        }

        public IMeasureReader GetMeasureReader(MeasureItem measureItem)
        {
            return new NullMeasureReader(measureItem.Name, measureItem.Category);
        }
    }
}
