using System;
using System.IO;
using System.Runtime.InteropServices;

namespace AuxiliaryFunctions
{
    /// <summary>
    /// Gives a windowed program a console for help and version output (kernel32).
    /// </summary>
    internal static class ConsoleHelper
    {
        private const int ATTACH_PARENT_PROCESS = -1;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AllocConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(int processId);

        /// <param name="newConsole">true opens a console of its own, false attaches to the parent's console.</param>
        public static void Initialize(bool newConsole)
        {
            if (newConsole ? AllocConsole() : AttachConsole(ATTACH_PARENT_PROCESS))
            {
                Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            }
        }
    }
}
