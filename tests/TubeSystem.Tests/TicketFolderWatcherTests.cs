/*
 * Tests FileSystemWatcherItems on a queue folder that does not exist at first. It reports the
 * folder appearing and disappearing through StateChanged and raises Created and Deleted for
 * matching "*.item" files only. ForceUpdate returns false while the folder is missing and true
 * once it exists, and it never repeats a file the watcher has already reported. The events arrive
 * on other threads, so they are collected in concurrent queues and polled with WaitFor.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using TubeStorage.Persistence;
using TubeSystem.Workflow.Archiving;
using Xunit;

namespace TubeSystem.Tests
{
    /// <summary>
    /// The watcher under the ticket queues (WatchingDirectoryQueue watches "*.item" with it). The
    /// queue itself hands every change to its creator's WPF dispatcher, which Mono lacks.
    /// </summary>
    public class TicketFolderWatcherTests
    {
        /// <summary>
        /// Checks up to 300 times, 100 ms apart (about 30 s), and returns the last result so the
        /// caller can assert on it.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        [Fact]
        public void Watcher_ReportsItemFilesOnceTheFolderExists_ThenNewAndDeletedOnes()
        {
            Isolated.Run(() =>
            {
                string folder = Path.Combine(Isolated.NewFolder("queue"), "Pending");
                var events = new ConcurrentQueue<string>();
                var states = new ConcurrentQueue<bool>();
                var watcher = new FileSystemWatcherItems(folder, "*.item", false);
                watcher.Created += (s, e) => events.Enqueue("+" + e.Name);
                watcher.Deleted += (s, e) => events.Enqueue("-" + e.Name);
                // StateChanged passes true when the folder becomes watchable and false when it
                // goes away.
                watcher.StateChanged += states.Enqueue;
                watcher.EnableRaisingEvents = true;
                try
                {
                    // The folder has not been created yet, so a forced update finds nothing to
                    // read.
                    Assert.False(watcher.ForceUpdate());

                    Directory.CreateDirectory(folder);
                    RollTicketTests.NewTicket(folder, "Q1").StoreTicket(Path.Combine(folder, "Q1.item"));
                    // A file that does not match "*.item" must never show up among the events.
                    File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a ticket");
                    // On failure, the message lists the events and states seen so far.
                    Assert.True(WaitFor(() => events.Contains("+Q1.item")), string.Join(",", events) + " | " + string.Join(",", states));
                    // Creating the folder must give exactly one state change.
                    Assert.Equal(new[] { true }, states);

                    RollTicketTests.NewTicket(folder, "Q2").StoreTicket(Path.Combine(folder, "Q2.item"));
                    File.Delete(Path.Combine(folder, "Q1.item"));
                    Assert.True(WaitFor(() => events.Contains("+Q2.item") && events.Contains("-Q1.item")), string.Join(",", events) + " | " + string.Join(",", states));
                    Assert.True(watcher.ForceUpdate());
                    // Each file is reported once, whether the watcher or a forced update saw it first.
                    Assert.Equal(new[] { "+Q1.item", "+Q2.item", "-Q1.item" }, events.OrderBy(e => e, StringComparer.Ordinal));

                    // Deleting the folder is expected to give a second state change, to false.
                    Directory.Delete(folder, true);
                    Assert.True(WaitFor(() => states.Count == 2), string.Join(",", events) + " | " + string.Join(",", states));
                    Assert.Equal(new[] { true, false }, states);
                }
                finally
                {
                    // Turning events off in finally stops the watcher even when an assertion has
                    // failed.
                    watcher.EnableRaisingEvents = false;
                }
            });
        }
    }
}
