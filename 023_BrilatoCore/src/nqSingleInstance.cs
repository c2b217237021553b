using System;
using System.Threading;
using NLog;

namespace Brilato.Core
{
    /// <summary>
    /// Keeps a second copy of the program from running: the first copy holds a named mutex for
    /// its lifetime; a copy that cannot get it ends at once.
    /// </summary>
    public static class nqSingleInstance
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private static Mutex s_Mutex;

        public static void EnsureSingleInstance()
        {
            s_Mutex = new Mutex(true, "TubeScanSingleInstance", out var createdNew);
            if (!createdNew)
            {
                log.Warn("Another instance is already running; this one ends.");
                Environment.Exit(0);
            }
        }
    }
}
