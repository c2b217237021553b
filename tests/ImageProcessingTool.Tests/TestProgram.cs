using System;
using System.Reflection;

namespace ImageProcessingTool.Tests
{
    /// <summary>
    /// The tool's services read the name of the program (the entry assembly); the test host runs
    /// the tests without one, so this test exe is started once in that domain as the program.
    /// </summary>
    internal static class TestProgram
    {
        private static readonly object s_lock = new object();

        private static void Main()
        {
        }

        internal static void StartAsEntryAssembly()
        {
            lock (s_lock)
            {
                if (Assembly.GetEntryAssembly() == null)
                {
                    AppDomain.CurrentDomain.ExecuteAssembly(new Uri(typeof(TestProgram).Assembly.CodeBase).LocalPath);
                }
            }
        }
    }
}
