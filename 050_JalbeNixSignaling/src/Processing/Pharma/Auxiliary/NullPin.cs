/*
 * Reset and Set do nothing and StrategyType reports None, so a state can call this pin without
 * driving any output.
 */
using JalbeNix.Signaling.Interface;
using JalbeNix.Signaling.IO;

namespace JalbeNix.Signaling.Processing.Pharma.Auxiliary
{
    class NullPin : IIOStrategy
    {
        public void Reset()
        {
        }

        public void Set(double percentDone, ISignal signal)
        {
        }

        public IOStrategies StrategyType
        {
            get { return IOStrategies.None; }
        }
    }
}
