using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using AuxiliaryFunctions.CommandLineParser;
using Brilato.Core;
using Brilato.Core.InspectionConfig;
using Brilato.Core.Services;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using Xunit;

namespace TubeScan.Tests
{
    /// <summary>
    /// The repeat readers (RepeatInspection, InspectionZonesInfo, the coarse inspection) read the
    /// settings logger's snapshot of the registered inspection settings.
    /// </summary>
    public class InspectionSettingsTests
    {
        static InspectionSettingsTests()
        {
            if (!Arguments.Instance["path"].IsSet)
            {
                var dir = Path.Combine(Path.GetTempPath(), "TubeScan.Tests", Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                Arguments.Instance.AddArgument("path", 1);
                Arguments.Instance.EvaluateArguments(new[] { "/path", dir });
            }
        }

        [Fact]
        public void SettingsLogger_SnapshotsTheRegisteredInspectionSettings_AsTheRepeatReadersCastThem()
        {
            Exception error = null;
            // The registry and the settings service are per thread under tests.
            var thread = new Thread(() =>
            {
                try
                {
                    var hrDefect = new HRDefectInspectionSettings { GridX = 4, MinWidth = 5 };
                    SettingsService.Register();
                    new StorageService();
                    foreach (var settings in new ISettings[] { hrDefect, new CoatingQualityInspectionSettings(), new SizeInspectionSettings() })
                        ISettingsExtensions.Register(settings);
                    // The logger finds the settings service; the roll counter and Q-Link services it
                    // also waits for are not needed for snapshots.
                    var logger = new SettingsLogger();
                    ServiceExtensions.Services.Initialize();

                    var snapshot = logger.GetSnapshot(SettingsType.HRDefectInspection);
                    Assert.NotSame(hrDefect, snapshot);
                    Assert.Equal((4, 5), (((IDefectInspectionSetting)snapshot).GridX, ((IHRDefectInspectionRecipe)snapshot).MinWidth));
                    Assert.NotNull(logger.GetSnapshot(SettingsType.CoatingQualityInspection));
                    Assert.NotNull(logger.GetSnapshot(SettingsType.SizeInspection));
                }
                catch (Exception e) { error = e; }
            });
            thread.Start();
            thread.Join();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
