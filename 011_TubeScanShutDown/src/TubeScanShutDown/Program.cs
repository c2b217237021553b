/*
 * Chooses between asking a running TubeScan process to close and shutting the machine down. Main
 * first looks for processes named TubeScan and falls back to the TubeScan.vshost name. If any are
 * found, it broadcasts a registered window message to top-level windows; otherwise it starts a
 * forced, immediate system shutdown.
 */
namespace TubeScanShutDown
{
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;

    internal class Program
    {
        private const int HWND_BROADCAST = 0xffff;
        /// <summary>
        /// RegisterWindowMessage returns the same id for the same string in every process, so a
        /// receiver that registers this name gets a matching id.
        /// </summary>
        private static readonly int WM_MY_TUBESCANCLOSE = RegisterWindowMessage("WM_MY_TUBESCANCLOSE");

        [DllImport("user32")]
        private static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        [DllImport("user32")]
        private static extern int RegisterWindowMessage(string message);

        private static void Main(string[] args)
        {
            ////Obtener todos los proceos Tubescan
            var tubescanProcesses = Process.GetProcessesByName("TubeScan");

            ////Si no existe ninguno intenta cogerlos proceso tubescan.vshost
            if (tubescanProcesses.Length == 0)
                tubescanProcesses = Process.GetProcessesByName("TubeScan.vshost");

            if (tubescanProcesses.Length != 0)
                PostMessage(new IntPtr(HWND_BROADCAST), WM_MY_TUBESCANCLOSE, new IntPtr(43520), new IntPtr(52462));
            else
                Process.Start("shutdown", "-s -f -t 00");
        }
        
    }
}
