/*
 * Exercises the duplicate-skipping worker, the priority thread pool, the countdown event and the
 * single-shot timer through their public calls. Items log their Name under a lock and may set an
 * event or throw. Most tests wait on an event with a 5 s limit and then compare the log, the
 * thread names or a count; the timer tests rely on sleeps instead.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AuxiliaryFunctions;
using Xunit;

namespace AuxiliaryFunctionsTests
{
    public class ThreadingTests
    {
        /// <summary>
        /// Queue item that records each run; every item in a test shares one log, hence the lock.
        /// </summary>
        private class Item : IDuplicateSkippableQueueItem
        {
            public string Key, Name;
            public List<string> Log;
            public ManualResetEventSlim Done;
            public bool Fail;

            /// <summary>
            /// True only when next has the same Key, so a3 may stand in for a1 and a2, while b1
            /// breaks the run.
            /// </summary>
            public bool CanGotoNext(IDuplicateSkippableQueueItem next) => ((Item)next).Key == Key;

            public void Execute()
            {
                lock (Log) Log.Add(Name);
                // Set before the throw, so a waiting test wakes even when this item fails.
                Done?.Set();
                if (Fail) throw new InvalidOperationException(Name);
            }
        }

        [Fact]
        public void DuplicateSkippingWorkerRunsLastOfARunAndKeepsTheBreakingItem()
        {
            var log = new List<string>();
            var done = new ManualResetEventSlim();
            var worker = new DuplicateSkippingWorker("test");
            foreach (var name in new[] { "a1", "a2", "a3" })
                worker.Add(new Item { Key = "a", Name = name, Log = log });
            // Only b1 carries the event, so the wait ends once the last added item has run.
            worker.Add(new Item { Key = "b", Name = "b1", Log = log, Done = done });

            worker.Start();
            Assert.True(done.Wait(5000));
            worker.Stop();

            // The log is read after Stop and holds one entry per executed item.
            Assert.Equal(new[] { "a3", "b1" }, log);
        }

        [Fact]
        public void DuplicateSkippingWorkerRunsTheBreakingItemAfterAFailingItem()
        {
            var log = new List<string>();
            var done = new ManualResetEventSlim();
            var worker = new DuplicateSkippingWorker("test");
            // No item with key a follows a1, so a1 runs, and its exception is expected not to stop
            // b1.
            worker.Add(new Item { Key = "a", Name = "a1", Log = log, Fail = true });
            worker.Add(new Item { Key = "b", Name = "b1", Log = log, Done = done });

            worker.Start();
            Assert.True(done.Wait(5000));
            worker.Stop();

            Assert.Equal(new[] { "a1", "b1" }, log);
        }

        [Fact]
        public void PrioThreadPoolRunsActionsOnItsOwnThreads()
        {
            var names = new ConcurrentBag<string>();
            // Five actions share at most two threads, and the countdown reaches zero only after
            // all five have signalled.
            var finished = new CountdownEvent(5);
            using (var pool = new PrioThreadPool(ThreadPriority.BelowNormal, "prio", maxThreadCount: 2))
            {
                for (int i = 0; i < 5; i++)
                    pool.Run(() => { names.Add(Thread.CurrentThread.Name); finished.Signal(); });
                Assert.True(finished.Wait(5000));
            }
            Assert.All(names, n => Assert.StartsWith("prio_", n));
        }

        [Fact]
        public void PrioThreadPoolWithoutThreadsRunsInline()
        {
            // -1 is never a managed thread id, so the assert fails if the action never ran.
            int threadId = -1;
            using (var pool = new PrioThreadPool(ThreadPriority.BelowNormal, "inline", maxThreadCount: 0))
                pool.Run(() => threadId = Thread.CurrentThread.ManagedThreadId);
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, threadId);
        }

        [Fact]
        public async Task CountDownEventOpensAfterLastRelease()
        {
            var ev = new CountDownEvent(2);
            var waiter = Task.Run(() => ev.WaitOne());
            ev.Release();
            // After one of two releases the waiter is expected to stay blocked; the test gives it
            // 100 ms to return early.
            Assert.NotSame(waiter, await Task.WhenAny(waiter, Task.Delay(100)));
            ev.Release();
            Assert.Same(waiter, await Task.WhenAny(waiter, Task.Delay(5000)));
        }

        [Fact]
        public void CountDownEventReleasedPastZeroThrows()
        {
            var ev = new CountDownEvent(1);
            ev.Release();
            // A count of 1 reaches zero after one release, so a second release is expected to
            // throw.
            Assert.Throws<InvalidOperationException>(() => ev.Release());
        }

        [Fact]
        public void SingleShotTimerFiresOnce()
        {
            int count = 0;
            var timer = new SingleShotTimer();
            timer.Elapsed += (s, e) => Interlocked.Increment(ref count);

            timer.Fire(TimeSpan.FromMilliseconds(50));
            Thread.Sleep(500);

            Assert.Equal(1, count);
        }

        [Fact]
        public void SingleShotTimerFireAgainRestartsCountdown()
        {
            int count = 0;
            var timer = new SingleShotTimer();
            timer.Elapsed += (s, e) => Interlocked.Increment(ref count);

            // The first Fire at 0 ms would elapse at 1000 ms. Refiring at 500 ms moves that to
            // 1500 ms, so the count is 0 at 1200 ms and 1 at 2500 ms, which shows the first
            // countdown was dropped.
            timer.Fire(TimeSpan.FromMilliseconds(1000));
            Thread.Sleep(500);
            timer.Fire(TimeSpan.FromMilliseconds(1000));
            Thread.Sleep(700);
            Assert.Equal(0, count);
            Thread.Sleep(1300);
            Assert.Equal(1, count);
        }
    }
}
