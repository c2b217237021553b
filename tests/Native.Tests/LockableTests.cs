/*
 * Checks Lockable.LockMultiple against FakeLock, which refuses TryLock a set number of times and
 * counts its Unlocks. In the first test, any locks already taken are released before each retry,
 * until all of them are held. In the second test, a lock that never yields makes the call throw
 * and leaves nothing locked.
 */
using System;
using TubeUtilities;
using Xunit;

namespace Native.Tests
{
    public class LockableTests
    {
        private class FakeLock : ILockable
        {
            public int RefusalsLeft;
            public bool Locked;
            public int Unlocks;

            public bool IsLockedByCurrentThread => Locked;
            public bool IsLockedByAnotherThread => false;
            public void Lock() => Locked = true;
            public void Unlock() { Locked = false; Unlocks++; }

            public bool TryLock(int waitMillis)
            {
                if (RefusalsLeft > 0)
                {
                    RefusalsLeft--;
                    return false;
                }
                Locked = true;
                return true;
            }
        }

        [Fact]
        public void LockMultipleReleasesPartialSetAndRetriesUntilAllAreHeld()
        {
            var first = new FakeLock();
            var second = new FakeLock { RefusalsLeft = 2 };

            Lockable.LockMultiple(first, second);

            Assert.True(first.Locked && second.Locked);
            // second refuses twice, so first is taken and released twice before the third round
            // holds both; second is never held until then, so its count stays at 0.
            Assert.Equal(2, first.Unlocks);
            Assert.Equal(0, second.Unlocks);
        }

        [Fact]
        public void LockMultipleGivesUpAfterThreeSecondsHoldingNothing()
        {
            var first = new FakeLock();
            var never = new FakeLock { RefusalsLeft = int.MaxValue };

            // Assert.Throws needs the exact type Exception, not a subclass.
            Assert.Throws<Exception>(() => Lockable.LockMultiple(first, never));
            Assert.False(first.Locked);
        }
    }
}
