/*
 * Waits for a thread to end while pumping the calling thread's WPF dispatcher, so a UI thread
 * keeps handling its queued work during the wait.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using TubeContracts.Inspection;

namespace TubeSystem
{
    public static class ThreadEx
    {
        /// <summary>
        /// Queues a Background-priority callback that ends a nested dispatcher frame, then pushes
        /// that frame. Higher-priority queued work runs before PushFrame returns.
        /// </summary>
        static private void DoEvents()
        {
            var f = new DispatcherFrame(true);
            Dispatcher.CurrentDispatcher.BeginInvoke(
                DispatcherPriority.Background,
                new SendOrPostCallback(arg =>
                {
                    var fr = arg as DispatcherFrame;
                    fr.Continue = false;
                }),
                f);
            Dispatcher.PushFrame(f);
        }

        static public bool JoinWithPumping(this Thread task, int millisecondsTimeout)
        {
            if (task == null)
            {
                throw new ArgumentNullException("thread");
            }
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            bool eReturnValue;
            // Polls with a 1 ms join between pumps. The timeout is only checked after a pump, so
            // the wait can run past it by one pump cycle. The result is false on timeout.
            while(!(eReturnValue = task.Join(1)))
            {
                DoEvents();
                if (stopwatch.ElapsedMilliseconds > millisecondsTimeout)
                {
                    break;
                }
            }
            return eReturnValue;
        }
    }

}
