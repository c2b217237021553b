/*
 * Installs and removes the application's counter category. Install turns each MeasureInfo from the
 * performance monitoring settings into creation data, inserting a base counter after each average
 * type, and creates the whole category in one call. Category defaults to the entry assembly's name
 * and is shared by every measure and reader.
 */
using System;
using JalbeNix.ServiceRegistry;
using System.Diagnostics;
using TubeContracts.Configuration;
using System.Reflection;

namespace PerformanceMonitoring
{
    public class MeasureCreation
    {
        public const string BASE_SUFFIX = " base";
        public static string Category { get; internal set; } = Assembly.GetEntryAssembly().GetName().Name;

        private PerformanceMonitoringSettings m_settings => ServiceExtensions.Settings[SettingsType.PerformanceMonitoring] as PerformanceMonitoringSettings;
        private CounterCreationDataCollection m_counters = new CounterCreationDataCollection();
        public void Install()
        {
            foreach (var item in m_settings.MeasureInfos)
                AddMeasure(item.Type, item.Name, item.Help);
            // PerformanceCounterCategory.Create fails when the category already exists, so
            // Recreate calls Uninstall first.
            PerformanceCounterCategory.Create(Category, string.Empty, PerformanceCounterCategoryType.SingleInstance, m_counters);
        }

        public void Uninstall()
        {
            if (PerformanceCounterCategory.Exists(Category))
            {
                PerformanceCounterCategory.Delete(Category);
            }
        }

        private void AddMeasure(MeasureType type, string name, string help)
        {
            help = help ?? name;
            CounterCreationData counter = new CounterCreationData();
            counter.CounterName = name;
            counter.CounterHelp = help;
            // MeasureType values are cast directly, so they must equal the matching
            // PerformanceCounterType values.
            counter.CounterType = (PerformanceCounterType)type;
            m_counters.Add(counter);
            // Windows expects an AverageBase counter to follow directly after the average counter
            // it belongs to, so it is added right here.
            if (type == MeasureType.AverageTimer || type == MeasureType.AverageCount)
            {
                counter = new CounterCreationData();
                counter.CounterName = name + BASE_SUFFIX;
                counter.CounterHelp = help + BASE_SUFFIX;
                counter.CounterType = PerformanceCounterType.AverageBase;
                m_counters.Add(counter);
            }
        }
    }
}
