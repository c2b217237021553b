/*
 * Checks that DelayedWriter spaces consecutive writes by at least the placement setting
 * MinSignalLengthMicros, and that it reads the setting again on each write. The test body runs on
 * a thread of its own with a fresh temporary config folder. It registers the settings, storage and
 * settings services, initializes the registry, and then records a Stopwatch timestamp inside the
 * writer's callback for every write. Any exception on that thread is stored and rethrown on the
 * test thread after Join.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using AuxiliaryFunctions.IO;
using Brilato.Core.Services;
using Brilato.Core.SystemSettings;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using Xunit;

namespace JalbeNix.Vision.Tests
{
    public class DelayedWriterTests
    {
        [Fact]
        public void WritesKeepTheConfiguredMinimumGapAndFollowSettingChanges()
        {
            // xUnit only sees exceptions thrown on the test thread, so a failure on the worker
            // thread is carried back through this variable.
            Exception error = null;
            // A thread of its own gets a registry of its own, with TubeScan's placement settings loaded from an empty config folder.
            var thread = new Thread(() =>
            {
                try
                {
                    Directories.SetConfigPath(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName);
                    new PlacementSettings().Register();
                    new StorageService();
                    SettingsService.Register();
                    ServiceExtensions.Services.Initialize();
                    var settings = (PlacementSettings)ServiceExtensions.Settings[SettingsType.Placement];
                    // 1,000,000 µs is a one-second gap that the writer has to keep between writes.
                    settings.MinSignalLengthMicros = 1000000;
                    var written = new List<byte[]>();
                    var times = new List<long>();
                    var writer = new DelayedWriter(data => { written.Add(data); times.Add(Stopwatch.GetTimestamp()); });
                    // The gap is kept between the writer's own counter reads; 1 ms is left for the calls around it.
                    var minGap = 999 * Stopwatch.Frequency / 1000;

                    writer.Write(new byte[] { 1 });
                    writer.Write(new byte[] { 2 });
                    writer.Write(new byte[] { 3 });

                    Assert.Equal(new byte[] { 1, 2, 3 }, written.ConvertAll(d => d[0]));
                    // Both gaps must reach 0.999 s in Stopwatch ticks; with a Frequency of
                    // 10,000,000, for example, minGap is 9,990,000.
                    Assert.True(times[1] - times[0] >= minGap && times[2] - times[1] >= minGap);

                    // The value changes only after the writer was built, so a short fourth gap
                    // shows that the setting is read at write time.
                    settings.MinSignalLengthMicros = 0;
                    writer.Write(new byte[] { 4 });
                    Assert.True(times[3] - times[2] < minGap);
                }
                catch (Exception e) { error = e; }
            });
            thread.Start();
            thread.Join();
            // ExceptionDispatchInfo rethrows the captured failure with the stack trace it had on
            // the worker thread.
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
