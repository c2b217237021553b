/*
 * Acquires several locks as a group. It tries each lock with a short timeout and, if any attempt
 * fails, releases the locks already taken and retries after a pause. ILockable is the contract the
 * group works on, and LockMultiple only calls TryLock and Unlock on it. Repeated failures are
 * logged now and then, and they become an exception once retrying has gone on long enough.
 */
using System;
using System.Diagnostics;
using TubeContracts.Inspection;
using System.Threading;
using NLog;

namespace TubeUtilities
{
    public interface ILockable
    {
        bool IsLockedByCurrentThread { get; }
        bool IsLockedByAnotherThread { get; }
        void Lock();
        void Unlock();
        bool TryLock(int waitMillis);
    }

    public static class Lockable
    {
        public static void LockMultiple(params ILockable[] lockables)
        {
            const int waitMillis = 30;
            int loopers = 0;
            Stopwatch exceptionTimeout = null;
            while (true)
            {
                // Records which locks this pass took, so that only those are released on failure.
                bool[] are = new bool[lockables.Length];
                bool allLocked = true;
                for (int idx = 0; idx < lockables.Length; idx++)
                    if (lockables[idx].TryLock(waitMillis))
                        are[idx] = true;
                    else
                    {
                        allLocked = false;
                        break;
                    }
                if (allLocked)
                    break;
                else
                {
                    // Releases in reverse order of acquisition, so no partial set of locks is held
                    // while sleeping.
                    for (int idx = lockables.Length - 1; idx >= 0; idx--)
                        if (are[idx])
                            lockables[idx].Unlock();
                    if (exceptionTimeout == null)
                    {
                        exceptionTimeout = new Stopwatch();
                        exceptionTimeout.Start();
                    }
                    // This check runs before loopers is incremented. With 30 ms it first passes at
                    // loopers 17 (510 > 500), after which loopers starts again from 0. The
                    // exception is rethrown only if more than 3000 ms have passed since the first
                    // failure; otherwise it is only logged.
                    if (loopers * waitMillis > 500)
                    {
                        loopers = 0;
                        try
                        {
                            throw new Exception(String.Format("Didn't get lock within {0} seconds", 
                                (int) exceptionTimeout.Elapsed.TotalSeconds));
                        }
                        catch (Exception e)
                        {
                            log.Error(e, e.Message);
                            if (exceptionTimeout.ElapsedMilliseconds > 3000)
                                throw;
                        }
                    }
                    loopers++;
                    Thread.Sleep(waitMillis);
                }
            }
        }

        private static Logger log = LogManager.GetCurrentClassLogger();
    }
}
