/*
 * Implements IWaitScreen with empty members; WaitScreenService uses it when the NoSplash
 * command-line argument is set.
 */
using System.Windows;
using TubeContracts.Infrastructure;

namespace JalbeNix.WaitScreen.Facades
{
    internal class SplashScreenFake : IWaitScreen
    {
        public void Close() { }

        public void ReportProgress(string message) { }

        public void ShowAttentionMessage(string message) { }
    }
}
