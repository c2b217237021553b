/*
 * Converts Stopwatch tick counts, or start and stop tick pairs, into seconds, milliseconds or
 * microseconds by dividing by Stopwatch.Frequency.
 */
using System;

namespace AuxiliaryFunctions.Convert
{
    public static class Time
    {
        /// <summary>
        /// Ticks per second of the high-resolution timer, read once. It applies to
        /// Stopwatch.GetTimestamp and ElapsedTicks, not to TimeSpan or DateTime ticks. At
        /// 10,000,000 per second, 5,000,000 ticks are 0.5 s.
        /// </summary>
        private static readonly double stopwatchFrequency = System.Diagnostics.Stopwatch.Frequency;
        public static double FromTicksToSeconds(double timeInterval_ticks) => timeInterval_ticks / stopwatchFrequency;
        /// <summary>
        /// Computes stop minus start, so swapped arguments give a negative interval.
        /// </summary>
        public static double FromTicksToSeconds(double startTime_ticks, double stopTime_ticks) => FromTicksToSeconds(stopTime_ticks - startTime_ticks);

        public static double FromTicksToMilliseconds(double timeInterval_ticks) => FromTicksToSeconds(timeInterval_ticks) * 1000.0;
        public static double FromTicksToMilliseconds(double startTime_ticks, double stopTime_ticks) => FromTicksToMilliseconds(stopTime_ticks - startTime_ticks);

        public static double FromTicksToMicroseconds(double timeInterval_ticks) => FromTicksToSeconds(timeInterval_ticks) * 1000000.0;
        public static double FromTicksToMicroseconds(double startTime_ticks, double stopTime_ticks) => FromTicksToMicroseconds(stopTime_ticks - startTime_ticks);
    }
}
