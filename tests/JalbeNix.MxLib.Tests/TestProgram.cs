using System;
using System.Reflection;

namespace JalbeNix.MxLib.Tests
{
    /// <summary>
    /// AssemblyLoader looks for *Lib.dll in the folder of the entry assembly (the program). The test
    /// host runs the tests in an AppDomain without one, so this test exe is started once in that domain
    /// as the program; its folder holds JalbeNix.MxLib.dll as a real install does.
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
