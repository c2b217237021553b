/*
 * Maps an IOStrategies value to an output implementation. The lane-count values give lane
 * strategies, the pin values give single-pin strategies, and None gives a NullPin. Every call
 * constructs a new instance, so nothing is shared between callers.
 */
using System;
using JalbeNix.Signaling.Interface;
using JalbeNix.Signaling.Processing.Pharma.Auxiliary;

namespace JalbeNix.Signaling.IO
{
    static class IOStrategyFactory
    {
        public static IIOStrategy Create(IOStrategies type)
        {
            switch (type)
            {
                case IOStrategies.FourLanes:
                    return new IO4LanesStrategy();
                case IOStrategies.SixLanes:
                    return new IO6LanesStrategy();
                case IOStrategies.TenLanes:
                    return new IO10LanesStrategy();
                case IOStrategies.DefectPin:
                    return new IODefectStrategy();
                case IOStrategies.FinalStopPin:
                    return new IOFinalStopStrategy();
                case IOStrategies.SlowDownPin:
                    return new IOSlowDownStrategy();
                case IOStrategies.ReversePin:
                    return new IODefectStrategy();
                case IOStrategies.None:
                    return new NullPin();
                // Reached only by values outside the named members, for example (IOStrategies)42
                // cast from an integer; the message includes that value.
                default:
                    throw new ArgumentException(string.Format("Unknow output type {0}", type));
            }
        }
    }

}
