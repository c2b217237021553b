/*
 * Wraps another controller and keeps a copy of the output pins it was last given. SetIO records
 * the pins in the cache and forwards them. Changes made directly on PinCache stay local until
 * Flush writes the cached set, and Refresh flushes before refreshing the wrapped controller. The
 * wrapped IOChanged event is re-raised from this adapter, and every other member forwards
 * unchanged.
 */
using JalbeNix.Controller.Contracts;
using System;

namespace JalbeNix.Controller.impl
{
    class CachedFPGAAdapter : ICachedFPGACommunication
    {
        private IFPGACommunication m_Fpga;

        /// <summary>
        /// Starts with an empty handler, so raising the event needs no null check even when there
        /// are no subscribers.
        /// </summary>
        public event Action<IOPins> IOChanged = (c) => { }; 

        public CachedFPGAAdapter(IFPGACommunication fpga)
        {
            if (fpga == null)
            {
                throw new ArgumentNullException("fpga");
            }

            m_Fpga = fpga;
            PinCache = new PinCache();
            // Subscribes once here and never unsubscribes, so the wrapped controller keeps this
            // adapter reachable for as long as it lives.
            m_Fpga.IOChanged += OnIOChanged;
        }


        public IPinCache PinCache { get; }


        public bool ReadSupported => m_Fpga.ReadSupported;


        public ITimingsCalculator TimingsCalculator => m_Fpga.TimingsCalculator;


        public void Flush()
        {
            // Sends the cached pins whether or not they changed since the last send.
            m_Fpga.SetIO(PinCache.Pins);
        }

        public void SendTestData(byte d0, byte d1)
        {
            m_Fpga.SendTestData(d0, d1);
        }

        public void Refresh()
        {
            // Flush runs first so that pending PinCache edits reach the controller before its
            // refresh.
            Flush();
            m_Fpga.Refresh();
        }

        public void SetEncoderDirection(bool forward)
        {
            m_Fpga.SetEncoderDirection(forward);
        }

        public void SetBidirectionalMode(bool bidi)
        {
            m_Fpga.SetBidirectionalMode(bidi);
        }

        public void SetCPMode(bool cp)
        {
            m_Fpga.SetCPMode(cp);
        }

        public void SetEVMode(bool ev)
        {
            m_Fpga.SetEVMode(ev);
        }

        public void SetIsoGnd(bool enabled)
        {
            m_Fpga.SetIsoGnd(enabled);
        }

        public void SetIsoV24(bool enabled)
        {
            m_Fpga.SetIsoV24(enabled);
        }

        public void SetEncoderMultiplier(int multiplier)
        {
            m_Fpga.SetEncoderMultiplier(multiplier);
        }

        public void SetDuration(TimeRegister address, bool eagleView, TimeSpan duration)
        {
            m_Fpga.SetDuration(address, eagleView, duration);
        }

        public double SetTriggerFrequency(double frequency)
        {
            return m_Fpga.SetTriggerFrequency(frequency);
        }

        public void SetGlobalTrigger(bool enabled)
        {
            m_Fpga.SetGlobalTrigger(enabled);
        }

        public void SetIO(IOPins register)
        {
            // The cache's changed flag is ignored, and the pins are forwarded even when they equal
            // the cached set.
            PinCache.Set(register);
            m_Fpga.SetIO(register);
        }

        public int SetStripeHeight(int encoderPulses)
        {
            return m_Fpga.SetStripeHeight(encoderPulses);
        }

        private void OnIOChanged(IOPins obj)
        {
            IOChanged(obj);
        }

        public void StopController()
        {
            m_Fpga.StopController();
        }

        public int ReadRegister(V3.AddressNames address)
        {
            return m_Fpga.ReadRegister(address);
        }

        public bool StopFlash()
        {
            return m_Fpga.StopFlash();
        }

        public bool FlashData(byte[] data, out int value)
        {
            return m_Fpga.FlashData(data, out value);
        }

        public void Reset(bool bootloaderMode)
        {
            m_Fpga.Reset(bootloaderMode);
        }
    }
}
