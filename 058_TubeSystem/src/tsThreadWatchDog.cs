/*
 * Reports whether any thread created by the shared stripe camera or traverse camera factory
 * instance is currently executing its body, going by each factory's running count.
 */
using TubeContracts.Enums;
using JalbeNix.ServiceRegistry;
using NLog;
using TubeContracts.Inspection;

namespace TubeSystem
{
    public static class tsThreadWatchDog
    {
        #region Properties
        public static bool IsStripeCameraThreadRunning
        {
            get
            {
                // Counts only threads from Instance; a thread that is created but not yet started
                // counts as not running.
                return nqStripeCameraThreadFactory.Instance.RunningThreadsCount > 0;
            }
        }

        public static bool IsTraverseCameraThreadRunning
        {
            get
            {
                return nqTraverseCameraThreadFactory.Instance.RunningThreadsCount > 0;
            }
        }
        #endregion
    }
}
