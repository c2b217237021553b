/*
 * Formats a message with string.Format and writes it to the trace listeners, optionally prefixed
 * by an integer and a colon.
 */
using System.Diagnostics;

namespace TubeHardware
{
    public static class Tracer
    {
        public static void WriteError(string format, params object [] args)
        {
            Trace.WriteLine(string.Format(format, args));
        }

        public static void WriteError(int x, string format, params object[] args)
        {
            Trace.WriteLine(x + " : " + string.Format(format, args));
        }
    }
}
