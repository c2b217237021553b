/*
 * Hands out counter writers and readers for the application's category and keeps that category
 * installed. The constructor can change MeasureCreation.Category and registers the service, after
 * which Initialize must load the settings that GetMeasure depends on. GetMeasure records the
 * measure in the settings and returns the writer class that fits its type or a NullMeasure, and
 * GetMeasureReader returns a MeasureReader or a NullMeasureReader. On Windows, the static
 * MeasureReader.ReadersUpdated is forwarded as this instance's ReadersUpdated event.
 */
using System;
using System.Linq;
using System.Diagnostics;
using JalbeNix.ServiceRegistry;
using TubeContracts.IO;
using TubeContracts.Infrastructure;
using TubeContracts.Configuration;
using System.Security.Principal;
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel;
using NLog;
using System.Reflection;

namespace PerformanceMonitoring
{
    public class PerformanceMonitoringService : IInitializableService, IPerformanceMonitoringService
    {
        /// <summary>
        /// Static, so at most two repair runs happen per process, however many calls fail.
        /// </summary>
        static int s_PerformanceCounterRepairCount = 0;
        private PerformanceMonitoringSettings m_settings;
        private static Logger log = NLog.LogManager.GetCurrentClassLogger();

        public event EventHandler<EventArgs> ReadersUpdated = delegate { };

        public PerformanceMonitoringService(String category = null)
        {
            if (category != null)
            {
                MeasureCreation.Category = category;
            }

            this.Register();
        }

        public bool Initialized => m_settings != null;

        public ServiceType ServiceType => ServiceType.PerformanceMonitoring;

        public IMeasure GetMeasure(MeasureType type, string name, string unit, double scaling, string help = null, string parent = null)
        {
            try
            {
                // Runs before the existence checks, and its return value is not used. Before
                // Initialize, m_settings is null; the resulting NullReferenceException lands in
                // the general catch below and yields a NullMeasure.
                m_settings.GetCounter(type, name, unit, scaling, help, parent);
                // A name recorded in the settings but not yet installed as a counter gets a
                // NullMeasure.
                if (!PerformanceCounterCategory.Exists(MeasureCreation.Category) ||
                    !PerformanceCounterCategory.CounterExists(name, MeasureCreation.Category))
                {
                    return new NullMeasure();
                }

                // NumberOfItems and RateOfCountsPerSecond add to a single counter. AverageTimer
                // and AverageCount also need the base counter, and AverageTimer adds start/stop
                // timing on top.
                switch (type)
                {
                    case MeasureType.NumberOfItems:
                    case MeasureType.RateOfCountsPerSecond:
                        return new Measure(name);
                    case MeasureType.AverageTimer:
                        return new MeasureTime(name);
                    case MeasureType.AverageCount:
                        return new MeasureAverage(name);
                    default:
                        log.Warn("Unknown measurement type {0} for {1}/{2}", type, MeasureCreation.Category, name);
                        return new NullMeasure();
                }
            }
            catch (InvalidOperationException exc) // WMI performance counters might be out of sync. Try rebuilding.
            {
                // Counts 0 and 1 allow a repair. The call that triggers a repair still returns the
                // NullMeasure at the end, and later calls may then succeed.
                if (s_PerformanceCounterRepairCount <= 1)
                {
                    log.Info(exc, "Try fixing performance counters for measurement {0}/{1}", MeasureCreation.Category, name);
                    s_PerformanceCounterRepairCount++;
                    FixPerformanceCounters();
                }
                else
                {
                    log.Warn(exc, "Couldn't fix performance counters for measurement {0}/{1}", MeasureCreation.Category, name);
                    return new NullMeasure();
                }
            }
            catch (Exception exc)
            {
                log.Warn(exc, "Couldn't open measurement {0}/{1}", MeasureCreation.Category, name);
                return new NullMeasure();
            }
            return new NullMeasure();
        }

        /// <summary>
        /// Runs lodctr /R from the 64-bit and the 32-bit system directories, which rebuilds the
        /// Windows performance counter settings. Non-zero exit codes are logged, and exceptions are
        /// logged and swallowed so the caller continues.
        /// </summary>
        public static void FixPerformanceCounters()
        {
            try
            {
                int result = AuxiliaryFunctions.Processes.RunAndWait(@"c:\Windows\System32\lodctr.exe", new string[] { "/R" }, true);
                if (result != 0)
                {
                    log.Warn("system32/lodctr returned exit code {0}", result);
                }
                result = AuxiliaryFunctions.Processes.RunAndWait(@"c:\Windows\sysWOW64\lodctr.exe", new string[] { "/R" }, true);
                if (result != 0)
                {
                    log.Warn("sysWow64/lodctr returned exit code {0}", result);
                }
            }
            catch (Exception exc)
            {
                log.Warn(exc, "Couldn't fix performance counters. Ignoring and try to continue.");
            }
        }

        public IMeasureReader GetMeasureReader(MeasureItem measureItem)
        {

            // The outer test catches a null category or a missing category or counter. With a null
            // category, the inner test looks in the application's category instead, so an item
            // with no category reaches MeasureReader when its name is installed there. With an
            // explicit category, the inner test repeats the outer one, so any miss returns a
            // NullMeasureReader.
            if (measureItem.Category == null || !PerformanceCounterCategory.Exists(measureItem.Category) || !PerformanceCounterCategory.CounterExists(measureItem.Name, measureItem.Category))
            {

                if ((measureItem.Category == null && (!PerformanceCounterCategory.Exists(MeasureCreation.Category) || !PerformanceCounterCategory.CounterExists(measureItem.Name, MeasureCreation.Category))) ||
                    (measureItem.Category != null && (!PerformanceCounterCategory.Exists(measureItem.Category) || !PerformanceCounterCategory.CounterExists(measureItem.Name, measureItem.Category))))
                {
                    var result = new NullMeasureReader(measureItem.Name, measureItem.Category);
                    log.Warn("Performance counter not existing {0}/{1}", result.Category, result.Name);
                    return result;
                }
            }

            try
            {
                // Any exception thrown during construction is logged and also gives a
                // NullMeasureReader.
                return new MeasureReader(measureItem);
            }
            catch (Exception exc)
            {
                var result = new NullMeasureReader(measureItem.Name, measureItem.Category);
                log.Warn(exc, "Couldn't open measurement reader {0}/{1}", result.Category, result.Name);
                return result;
            }
        }

        /// <summary>
        /// Uninstall comes first because creating a category that already exists fails.
        /// </summary>
        private void Recreate()
        {
            MeasureCreation creator = new MeasureCreation();
            creator.Uninstall();
            creator.Install();
        }
        /// <summary>
        /// Once the settings are loaded, further calls return at once; if no settings are found,
        /// the service stays uninitialized and a later call tries again.
        /// </summary>
        public void Initialize()
        {
            if (Initialized)
                return;
            m_settings = ServiceExtensions.Settings?[SettingsType.PerformanceMonitoring] as PerformanceMonitoringSettings;
            if (Initialized)
            {
                // The readers (MeasureReader) are WPF, which only Windows has; measuring goes on
                // without them.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    SubscribeReaders();
                // Recreation needs the settings flag, at least one measure and no
                // SuppressPerformanceCounters switch on the command line.
                if (m_settings.Recreate && m_settings.MeasureInfos.Length > 0 && !AuxiliaryFunctions.CommandLineParser.Arguments.Instance["SuppressPerformanceCounters"].IsSet)
                {
                    if (new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
                    {
                        // Delayed creation
                        System.Threading.Thread.Sleep(20000);
                        // After the 20 second wait on the calling thread, the category is rebuilt
                        // and the cleared flag is saved, so the next start skips this step.
                        Recreate();
                        m_settings.Recreate = false;
                        Storage.SystemStorage.Save(m_settings);
                    }
                    else
                    {
                        // Start another application with elevated rights
                        var args = new List<String>(AuxiliaryFunctions.CommandLineParser.Arguments.Instance.Args);
                        args.Add("/InstallPerformanceCounters");

                        // The entry executable is run again with the same arguments plus
                        // /InstallPerformanceCounters, and its exit is awaited. Only exit code 0
                        // clears and saves the flag, so after a failure the next start tries
                        // again.
                        int result = AuxiliaryFunctions.Processes.RunAndWait(Assembly.GetEntryAssembly().Location, args.ToArray(), true);
                        if (result != 0)
                        {
                            log.Warn("Creation of performance counters returned error code {0}", result);
                        }
                        else
                        {
                            m_settings.Recreate = false;
                            Storage.SystemStorage.Save(m_settings);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Kept apart so Initialize can be JIT-compiled where MeasureReader's WPF types can't be loaded.
        /// </summary>
        private void SubscribeReaders()
        {
            MeasureReader.ReadersUpdated += UpdateReaders;
        }

        /// <summary>
        /// Re-raises the static reader event with this service as the sender.
        /// </summary>
        private void UpdateReaders()
        {
            ReadersUpdated(this, EventArgs.Empty);
        }

        private IStorageService Storage => ServiceExtensions.Services[ServiceType.Storage] as IStorageService;
        /// <summary>
        /// Looks up the registered service; when none is registered, or the registered one is
        /// another class such as NullPerformanceMonitoringService, the cast gives null and a
        /// NullMeasure is returned.
        /// </summary>
        public static IMeasure GetMeasureForNative(MeasureType type, string name, string unit, double scaling, string help = null, string parent = null)
        {
            var service = ServiceExtensions.Services[ServiceType.PerformanceMonitoring] as PerformanceMonitoringService;
            if (service != null)
                return service.GetMeasure(type, name, unit, scaling, help, parent);
            return new NullMeasure();
        }
    }
}
