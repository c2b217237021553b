/*
 * Defines one factory per thread role, each fixing the thread name, priority and background flag.
 * Each role's shared Instance is exposed as the base type, so callers and tsThreadWatchDog count
 * threads through that single object. Foreground threads keep the process alive until they end,
 * while background threads are stopped when the process exits.
 */
using System.Threading;

namespace TubeSystem
{
    public sealed class nqDataProcessingThreadFactory : nqThreadFactory
    {
        /// <summary>
        /// The private constructor leaves Instance as the only object of this factory.
        /// </summary>
        private nqDataProcessingThreadFactory()
        {
            threadName = "Data processing thread";
            threadPriority = ThreadPriority.Highest;
            threadIsBackground = false;
        }
        public static readonly nqThreadFactory Instance = new nqDataProcessingThreadFactory();
    }

    public sealed class nqStripeCameraThreadFactory : nqThreadFactory
    {
        private nqStripeCameraThreadFactory()
        {
            threadName = "uEye Camera Thread";
            threadPriority = ThreadPriority.Highest;
            threadIsBackground = false;
        }
        public static readonly nqThreadFactory Instance = new nqStripeCameraThreadFactory();
    }

    public sealed class nqTraverseCameraThreadFactory : nqThreadFactory
    {
        /// <summary>
        /// The constructor is public, so further instances can be made, each with its own sequence
        /// and running count apart from Instance.
        /// </summary>
        public nqTraverseCameraThreadFactory()
        {
            threadName = "Traversing Camera Thread";
            // The priority is not set, so threads from this factory run at the default,
            // ThreadPriority.Lowest.
            threadIsBackground = false;
        }
        public static readonly nqThreadFactory Instance = new nqTraverseCameraThreadFactory();
    }

    public sealed class nqDynamicRollMapUIProcessingThreadFactory : nqThreadFactory
    {
        public nqDynamicRollMapUIProcessingThreadFactory()
        {
            threadName = "Dynamic Roll Map UI handling thread";
            threadPriority = ThreadPriority.Lowest;
            threadIsBackground = false;
        }
        public static readonly nqThreadFactory Instance = new nqDynamicRollMapUIProcessingThreadFactory();
    }

    public sealed class nqQLinkRollMapUIProcessingThreadFactory : nqThreadFactory
    {
        public nqQLinkRollMapUIProcessingThreadFactory()
        {
            threadName = "QLink Roll Map UI handling thread";
            threadPriority = ThreadPriority.BelowNormal;
            // Background, so a roll map thread still running does not keep the process from
            // exiting.
            threadIsBackground = true;
        }
        public static readonly nqThreadFactory Instance = new nqQLinkRollMapUIProcessingThreadFactory();
    }

    public sealed class nqSnapshotRecordingThreadFactory : nqThreadFactory
    {
        public nqSnapshotRecordingThreadFactory()
        {
            threadName = "Snapshot Recording thread";
            threadPriority = ThreadPriority.Lowest;
            threadIsBackground = true;
        }
        public static readonly nqThreadFactory Instance = new nqSnapshotRecordingThreadFactory();
    }

    public sealed class nqSystemThreadsTerminationThreadFactory : nqThreadFactory
    {
        public nqSystemThreadsTerminationThreadFactory()
        {
            // Runs at Lowest priority in the background.
            threadName = "System Threads Termination thread";
            threadPriority = ThreadPriority.Lowest;
            threadIsBackground = true;
        }
        public static readonly nqThreadFactory Instance = new nqSystemThreadsTerminationThreadFactory();
    }

    public sealed class nqSystemResetThreadFactory : nqThreadFactory
    {
        public nqSystemResetThreadFactory()
        {
            threadName = "System Reset thread";
            // AboveNormal priority lets reset work run ahead of normal-priority threads.
            threadPriority = ThreadPriority.AboveNormal;
            threadIsBackground = true;
        }
        public static readonly nqThreadFactory Instance = new nqSystemResetThreadFactory();
    }
}
