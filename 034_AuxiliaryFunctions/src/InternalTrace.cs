using System;

namespace AuxiliaryFunctions
{
    /// <summary>
    /// Timing and diagnostic lines written to the console.
    /// </summary>
    public static class InternalTrace
    {
        public static void WriteLine(string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }
    }
}
