/*
 * Tests AsyncHelpers.RunSync, which runs an async delegate to completion on the calling thread.
 * Code after an await resumes on that same thread. A failure comes back as an AggregateException
 * that wraps the original exception, and SynchronizationContext.Current is the same after the call
 * as before it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using RemoteCore.WCF.ClientServer;
using Xunit;

namespace QLinkEditor.Tests
{
    /// <summary>
    /// The roll management button and the switch to online run the first server update
    /// synchronously on the UI thread through AsyncHelpers.RunSync.
    /// </summary>
    public class AsyncHelpersTests
    {
        [Fact]
        public void RunSyncFinishesTheUpdateOnTheCallingThread()
        {
            int caller = Thread.CurrentThread.ManagedThreadId;
            int afterAwait = -1;

            AsyncHelpers.RunSync(async () =>
            {
                // A real delay means the rest runs as a continuation, which would normally resume
                // on a pool thread.
                await Task.Delay(20);
                afterAwait = Thread.CurrentThread.ManagedThreadId;
            });

            Assert.Equal(caller, afterAwait);
        }

        [Fact]
        public void RunSyncRethrowsAFailedUpdateAndRestoresTheContext()
        {
            var before = SynchronizationContext.Current;

            var e = Assert.Throws<AggregateException>(() => AsyncHelpers.RunSync(async () =>
            {
                // Yielding first makes the exception come from a continuation instead of being
                // thrown synchronously.
                await Task.Yield();
                throw new TimeoutException();
            }));

            Assert.IsType<TimeoutException>(e.InnerException);
            // The context must be the same one as before, including when it was null.
            Assert.Same(before, SynchronizationContext.Current);
        }
    }
}
