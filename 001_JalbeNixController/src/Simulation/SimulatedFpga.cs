/*
 * Stands in for a controller without touching any hardware. Setters do nothing, methods that
 * return an adjusted value hand back their input unchanged, and reads and flashes report failure.
 * The only state kept is the last pin set, so IOChanged fires only when SetIO receives a different
 * value.
 */
using JalbeNix.Controller.Contracts;
using JalbeNix.Controller.Timing;
using JalbeNix.Controller.V3;
using System;

namespace JalbeNix.Controller.Simulation
{
    class SimulatedFpga : IFPGACommunication
    {
        /// <summary>
        /// Uses 8-tick (0.8 µs) duration steps and a zero minimum, the same calculator a V3
        /// controller gets when it cannot be read, so durations validate alike.
        /// </summary>
        public ITimingsCalculator TimingsCalculator { get; } = new IlluminationTimingsCalculator(8, TimeSpan.Zero);

        /// <summary>
        /// Starts with an empty handler, so it can be invoked without a null check.
        /// </summary>
        public event Action<IOPins> IOChanged = c => { };

        public SimulatedFpga()
        {
        }

        public bool ReadSupported
        {
            get { return false; }
        }

        public void Refresh()
        {
        }

        public void SendTestData(ushort data)
        {
        }

        public void SendTestData(byte d0, byte d1)
        {
        }

        public void SetBidirectionalMode(bool bidi)
        {
        }

        public void SetCPMode(bool cp)
        {
        }

        public void SetDuration(TimeRegister adress, bool eagleView, TimeSpan duration)
        {
        }

        public double SetTriggerFrequency(double frequency)
        {
            // Returns the request as given, without the clamping the V3 board applies.
            return frequency;
        }

        public void SetEncoderDirection(bool forward)
        {
           
        }

        public void SetEncoderMultiplier(int multiplier)
        {
        }

        public void SetEVMode(bool ev)
        {
        }

        public void SetGlobalTrigger(bool enabled)
        {
        }

        IOPins m_Pins;

        public void SetIO(IOPins register)
        {
            if (m_Pins != register)
            {
                m_Pins = register;
                IOChanged(register);
            }
        }

        public int SetStripeHeight(int encoderPulses)
        {
            return encoderPulses;
        }

        public void StopController()
        {
        }

        public int ReadRegister(AddressNames address)
        {
            // -1 is the same failure value the V2 and V3 adapters return.
            return -1;
        }

        public bool StopFlash()
        {
            return false;
        }

        public bool FlashData(byte[] data, out int value)
        {
            value = -1;
            return false;
        }

        public void Reset(bool bootloaderMode)
        {
        }

        public void SetIsoV24(bool enabled)
        {
        }

        public void SetIsoGnd(bool enabled)
        {
        }
    }
}
