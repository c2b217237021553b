/*
 * Sends one pin call to several IIOStrategy instances. Reset or Set is called on each in
 * constructor order, with the same percentDone and signal.
 */
using JalbeNix.Signaling.Interface;
using JalbeNix.Signaling.IO;
using JalbeNix.Signaling.Signals;

namespace JalbeNix.Signaling.Processing.Pharma.Auxiliary
{
    class PinComposit : IIOStrategy
    {
        private IIOStrategy[] m_pins;

        public PinComposit(params IIOStrategy[] pins)
        {
            m_pins = pins;
        }

        public void Reset()
        {
            foreach (var p in m_pins)
                p.Reset();
        }

        public void Set(double percentDone, ISignal signal)
        {
            foreach (var p in m_pins)
                p.Set(percentDone, signal);
        }

        public IOStrategies StrategyType
        {
            get { return IOStrategies.None; }
        }
    }
}
