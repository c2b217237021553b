/*
 * Converts between TimeSpan and microsecond doubles: a tick is 100 ns, so ten ticks make one
 * microsecond. FromMicrons truncates toward zero, so 4.87 µs becomes 48 ticks.
 */
using System;
using NLog;
using JalbeNix.Controller.Timing;

namespace JalbeNix.Controller.Timing
{
    public static class TimeSpanExtensions
    {
        private const long TicksToMicronsDivider = 10;

        public static double ToMicrons(this TimeSpan span)
        {
            return ((double)span.Ticks) / TicksToMicronsDivider;
        }

        public static TimeSpan FromMicrons(this double microns)
        {
            return new TimeSpan((long)(microns * TicksToMicronsDivider));
        }

        public static int ToRoundedMicrons(this TimeSpan t)
        {
            return (int)Math.Round(ToMicrons(t));
        }
    }
}
