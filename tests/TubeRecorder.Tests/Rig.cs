/*
 * Registers the real settings, storage and performance monitoring services along with fakes for
 * licence, lane, pharma, async event queue and three settings types, then initializes the
 * registry. The licence fake answers each feature query against the features passed in, so each
 * test picks the licences the recorder sees.
 */
using System;
using System.IO;
using System.Linq;
using AuxiliaryFunctions.IO;
using Brilato.Licensing;
using JalbeNix.ServiceRegistry;
using PerformanceMonitoring;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using Xunit;

namespace TubeRecorder.Tests
{
    /// <summary>
    /// The services and settings the recorder asks for, as the program registers them: a roll of
    /// 3 lanes, no asynchronous writing, and the given licence features.
    /// </summary>
    public static class Rig
    {
        public static void Register(params Licenses[] features)
        {
            Directory.CreateDirectory(Directories.PathTemp);
            SettingsService.Register();
            new NullStorageService().Register();
            new PerformanceMonitoringSettings { Recreate = false }.Register();
            new PerformanceMonitoringService("TubeRecorderTests");
            // The answer is a Func, so each IsLicenseFeatureEnabled call is checked against
            // features using its first argument.
            Fake.Service(ServiceType.License, typeof(ILicenseService))
                .Returns("IsLicenseFeatureEnabled", new Func<object[], object>(a => features.Contains((Licenses)a[0])));
            Fake.Service(ServiceType.Lane, typeof(ILaneService)).Answer("LaneCount", 3);
            Fake.Service(ServiceType.Pharma, typeof(IPharmaService));
            Fake.Service(ServiceType.AsyncEventQueue, typeof(IAsyncEventQueueService));
            Fake.Settings(SettingsType.Roll, typeof(IRollSettings)).Answer("MaxDefectStorageEntriesPerRoll", 100);
            Fake.Settings(SettingsType.RollMap, typeof(IRollMapSettings));
            // The absolute blob size thresholds in pixels: below 50 is small, from 200 up is
            // large.
            Fake.Settings(SettingsType.Inspection, typeof(IInspectionSettings)).Answer("MediumSizeAbsolutePX", 50).Answer("LargeSizeAbsolutePX", 200);
            // If any registered service fails to initialize, the assertion message lists the ones
            // still uninitialized.
            Assert.True(ServiceExtensions.Services.Initialize(), ServiceExtensions.Services.UninitializedServices);
        }
    }
}
