/*
 * Declares a timer started with a duration that reports through an Elapsed event.
 */
using System;
using System.Timers;

namespace AuxiliaryFunctions
{
    public interface ISingleShotTimer
    {
        event ElapsedEventHandler Elapsed;

        void Fire(TimeSpan duration);
    }
}
