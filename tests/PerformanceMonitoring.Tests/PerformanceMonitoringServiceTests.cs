/*
 * Tests PerformanceMonitoringService against real performance counters in a category name unique
 * to each test instance. The constructor loads preset measure infos, registers the settings, a
 * null storage service and the service, initializes the registry, and then installs the category
 * through MeasureCreation. Each test reads raw counter values to check what each kind of measure
 * writes, and Dispose unregisters the service and its settings. One WPF-only test drives the
 * reader's private timer handler by reflection.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using JalbeNix.ServiceRegistry;
using Xunit;

namespace PerformanceMonitoring.Tests
{
    public class PerformanceMonitoringServiceTests : IDisposable
    {
        /// <summary>
        /// Static and incremented atomically, so every instance gets a distinct category name, even
        /// when instances are created concurrently.
        /// </summary>
        private static int s_run;
        // Mono keeps a category whose counters were opened until the process ends, so each test
        // builds its own.
        private readonly string m_category = "PerformanceMonitoringTests" + Interlocked.Increment(ref s_run);
        private readonly PerformanceMonitoringSettings m_settings = new PerformanceMonitoringSettings();
        private readonly PerformanceMonitoringService m_service;

        /// <summary>
        /// MeasureReader holds a System.Windows.Media.Color, so it only loads where WPF is there.
        /// </summary>
        public sealed class WpfFactAttribute : FactAttribute
        {
            public WpfFactAttribute()
            {
                if (Type.GetType("System.Windows.Media.Color, PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") == null)
                    Skip = "MeasureReader needs WPF (PresentationCore)";
            }
        }

        public PerformanceMonitoringServiceTests()
        {
            // Counters as a previous start left them in the settings; no rebuild on Initialize.
            m_settings.MeasureInfos = new[]
            {
                new MeasureInfo { Type = MeasureType.NumberOfItems, Name = "Items", Unit = "", Scaling = 1 },
                new MeasureInfo { Type = MeasureType.RateOfCountsPerSecond, Name = "Rate", Unit = "1/s", Scaling = 1 },
                new MeasureInfo { Type = MeasureType.AverageTimer, Name = "Time", Unit = "µs", Scaling = 1e6 },
                new MeasureInfo { Type = MeasureType.AverageCount, Name = "Average", Unit = "px", Scaling = 1 },
            };
            m_settings.Recreate = false;
            // As the program's InstallPerformanceCounters joins them (registry and settings are
            // per thread under tests, so the first two may already be there).
            SettingsService.Register();
            new NullStorageService().Register();
            m_settings.Register();
            m_service = new PerformanceMonitoringService(m_category);
            // Initialize must succeed before the category is installed below.
            Assert.True(ServiceExtensions.Services.Initialize());
            // What the service's Recreate does with the settings.
            new MeasureCreation().Install();
        }

        public void Dispose()
        {
            m_service.Unregister();
            m_settings.UnRegister();
        }

        private long Raw(string name)
        {
            // Opened read-only and disposed after each read, so checking a value leaves the
            // counter as it was.
            using (var counter = new PerformanceCounter(m_category, name, true))
                return counter.RawValue;
        }

        [Theory]
        [InlineData(MeasureType.NumberOfItems, "Items", "")]
        [InlineData(MeasureType.RateOfCountsPerSecond, "Rate", "1/s")]
        public void CountMeasuresAddUpTheirCounts(MeasureType type, string name, string unit)
        {
            using (var measure = m_service.GetMeasure(type, name, unit, 1))
            {
                Assert.IsType<Measure>(measure);
                measure.AddMeasure(5);
                measure.AddMeasure();
            }
            // AddMeasure(5) plus AddMeasure() makes 6, so the call without an argument counts 1.
            Assert.Equal(6, Raw(name));
        }

        [Fact]
        public void TimeMeasureRecordsStartStopIntervalInTicksAndCountsIt()
        {
            var measure = m_service.GetMeasure(MeasureType.AverageTimer, "Time", "µs", 1e6);
            Assert.IsType<MeasureTime>(measure);

            var before = measure.GetTicks();
            measure.StartMeasure();
            Thread.Sleep(50);
            measure.StopMeasure();
            var elapsed = measure.GetTicks() - before;

            // The 50 ms sleep, measured in Stopwatch ticks, must show up between 45 ms (5 ms of
            // slack) and the ticks that passed around start and stop.
            Assert.InRange(Raw("Time"), 45 * Stopwatch.Frequency / 1000, elapsed);
            // The base counter counts one sample per start/stop pair.
            Assert.Equal(1, Raw("Time" + MeasureCreation.BASE_SUFFIX));
        }

        [Fact]
        public void AverageMeasureSumsValuesAndCountsSamplesInItsBase()
        {
            var measure = m_service.GetMeasure(MeasureType.AverageCount, "Average", "px", 1);
            Assert.IsType<MeasureAverage>(measure);

            measure.AddMeasure(4);
            measure.AddMeasure(8);

            // 4 + 8 = 12 on the value counter, and two samples on its base.
            Assert.Equal(12, Raw("Average"));
            Assert.Equal(2, Raw("Average" + MeasureCreation.BASE_SUFFIX));
        }

        [Fact]
        public void NewMeasureIsANullMeasureUntilTheCategoryIsRebuilt()
        {
            // "New" is not among the installed measure infos, so the call hands out a NullMeasure
            // and records the new info for a later rebuild.
            var measure = m_service.GetMeasure(MeasureType.AverageTimer, "New", "ms", 1e3, parent: "Time");

            Assert.IsType<NullMeasure>(measure);
            measure.StartMeasure();
            measure.StopMeasure();
            // A NullMeasure reports 0 ticks no matter what it was asked to time.
            Assert.Equal(0, measure.GetTicks());
            Assert.True(m_settings.Recreate);
            Assert.Equal("Time", m_settings.GetMeasureInfo("New").Parent);
        }

        [WpfFact]
        public void MeasureReaderReadsBackTheScaledValue()
        {
            var info = m_settings.GetMeasureInfo("Items");
            // Scaling 0.5 turns the counter's 6 into a read value of 3.
            info.Scaling = 0.5;
            var measure = m_service.GetMeasure(MeasureType.NumberOfItems, "Items", "", 0.5);
            var reader = m_service.GetMeasureReader(new MeasureItem(info));
            measure.AddMeasure(6);

            // What the reader's 2 s timer runs.
            typeof(PerformanceMonitoringService).Assembly.GetType("PerformanceMonitoring.MeasureReader")
                .GetMethod("ReadMeasurements", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { null, EventArgs.Empty });

            Assert.Equal(3, reader.CurrentValue);
            Assert.Equal(new[] { 3.0 }, reader.History);
        }

        [Fact]
        public void NullServiceTakesThePlaceOfTheRealOneAndGivesNullMeasures()
        {
            // The real service is removed first, so the null service can take its place in the
            // registry.
            m_service.Unregister();
            var nullService = new NullPerformanceMonitoringService();

            Assert.Same(nullService, ServiceExtensions.Services[TubeContracts.Infrastructure.ServiceType.PerformanceMonitoring]);
            Assert.IsType<NullMeasure>(nullService.GetMeasure(MeasureType.AverageTimer, "Time", "µs", 1e6));
            // With the null service registered, the static entry point also returns a NullMeasure.
            Assert.IsType<NullMeasure>(PerformanceMonitoringService.GetMeasureForNative(MeasureType.NumberOfItems, "Items", "", 1));
        }
    }
}
