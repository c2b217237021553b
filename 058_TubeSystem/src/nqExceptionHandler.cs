/*
 * Both methods record the failure before the modal message box, which blocks the calling thread
 * until the user closes it, so the log and diagnostic entries exist even while the box waits.
 */
namespace TubeSystem
{
    using System;
    using System.Windows.Forms;
    using JalbeNix.ServiceRegistry;

    /// <summary>
    /// Reports an exception that ended a thread: it is logged, kept for the crash diagnostic and
    /// shown to the user.
    /// </summary>
    public static class nqExceptionHandler
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Adds threadID to the log text and the diagnostic entry ("name (id): message"); the
        /// message box shows no ID.
        /// </summary>
        public static void HandleExceptionWithID(string threadName, Exception ex, int threadID)
        {
            log.Error(ex, "Thread '{0}' with sequency ID {1} ended with an exception.", threadName, threadID);
            CrashDiagnostic.Add("ThreadException:", string.Format("{0} ({1}): {2}", threadName, threadID, ex.Message));
            MessageBox.Show(string.Format("The thread '{0}' ended with an error:\n{1}", threadName, ex.Message), threadName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void HandleException(string threadName, Exception ex)
        {
            // Only the log receives the whole exception; the diagnostic entry and the box get just
            // ex.Message.
            log.Error(ex, "Thread '{0}' ended with an exception.", threadName);
            CrashDiagnostic.Add("ThreadException:", string.Format("{0}: {1}", threadName, ex.Message));
            MessageBox.Show(string.Format("The thread '{0}' ended with an error:\n{1}", threadName, ex.Message), threadName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
