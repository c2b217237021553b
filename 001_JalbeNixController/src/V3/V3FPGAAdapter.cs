/*
 * Implements the controller interface for the V3 board by forwarding calls to V3FpgaCommunication.
 * It holds the register contents the board needs rewritten as a whole: the control-register-0
 * flags together with the encoder multiplier, the control-register-1 flags, and whether a flash
 * has been started. Each mode setter edits one flag in its copy and resends the whole register, so
 * earlier settings are kept whatever order the setters run in.
 */
using JalbeNix.Controller.Contracts;
using System;

namespace JalbeNix.Controller.V3
{
    internal class V3FPGAAdapter : IFPGACommunication
    {
        private V3FpgaCommunication m_Fpga;
        /// <summary>
        /// Shadow of control register 0. It starts with no flags set and is always sent together
        /// with m_Multiplier.
        /// </summary>
        private ControlRegister m_ControlRegister;
        private ControlRegister1 m_ControlRegister1;
        private int m_Multiplier;
        /// <summary>
        /// Set by FlashData and cleared by StopFlash, which uses it to report whether a flash was
        /// in progress.
        /// </summary>
        private bool m_FlashMode;

        public event Action<IOPins> IOChanged = c => { };

        public V3FPGAAdapter(V3FpgaCommunication fpga)
        {
            if (fpga == null)
            {
                throw new ArgumentNullException("fpga");
            }
            m_Fpga = fpga;
        }

        public bool ReadSupported
        {
            get { return m_Fpga.ReadSupported; }
        }

        public void Refresh()
        {
            m_Fpga.Refresh();
        }

        public void SendTestData(byte d0, byte d1)
        {
            m_Fpga.SendTestData(d0, d1);
        }

        public int ReadRegister(AddressNames address)
        {
            int value;
            // The AddressNames value is cast to Addresses, so the same number must name the same
            // register in both enums.
            if (m_Fpga.ReadRegister((Addresses)address, out value))
            {
                return value;
            }
            return -1;
        }

        public void SetBidirectionalMode(bool bidi)
        {
            SetMode(ControlRegister.EnableBiDi, bidi);
        }

        public void SetCPMode(bool cp)
        {
            SetMode(ControlRegister.EnableCP, cp);
        }

        public void SetEncoderDirection(bool forward)
        {
            // Forward clears EncDir; reverse sets it.
            SetMode(ControlRegister.EncDir, !forward);
        }

        public void SetEVMode(bool ev)
        {
            SetMode(ControlRegister.EnableEV, ev);
        }

        public void SetIsoGnd(bool enabled)
        {
            SetMode(ControlRegister1.IsoGND, enabled);
        }

        public void SetIsoV24(bool enabled)
        {
            SetMode(ControlRegister1.Iso24V, enabled);
        }

        public void SetEncoderMultiplier(int multiplier)
        {
            m_Multiplier = multiplier;
            // Written with the current register-0 flags, because both share one register write.
            m_Fpga.SetControlRegister(m_ControlRegister, multiplier);
        }

        public void SetDuration(TimeRegister adress, bool eagleView, TimeSpan duration)
        {
            TimeRegisterAddress address = adress.ToAddress(eagleView);
            m_Fpga.SetDuration(address, duration);
        }

        public double SetTriggerFrequency(double frequency)
        {
            return m_Fpga.SetTriggerFrequency(frequency);
        }

        public void SetGlobalTrigger(bool enabled)
        {
            m_Fpga.SetGlobalTrigger(enabled ? GlobalTrigger.Enabled : GlobalTrigger.Disabled);
        }

        public void SetIO(IOPins pins)
        {
            IORegister register = pins.ToRegister();
            m_Fpga.SetIO(register);
            // Raised on every call, even when the pins did not change, with the pins converted
            // back from the register.
            IOChanged(register.ToPins());
        }

        public int SetStripeHeight(int encoderPulses)
        {
            return m_Fpga.SetStripeHeight(encoderPulses);
        }

        private void SetMode(ControlRegister flag, bool enabled)
        {
            if (enabled)
            {
                m_ControlRegister |= flag;
            }
            else
            {
                m_ControlRegister &= ~flag;
            }

            m_Fpga.SetControlRegister(m_ControlRegister, m_Multiplier);
        }

        private void SetMode(ControlRegister1 flag, bool enabled)
        {
            if (enabled)
            {
                m_ControlRegister1 |= flag;
            }
            else
            {
                m_ControlRegister1 &= ~flag;
            }

            m_Fpga.SetControlRegister(m_ControlRegister1);
        }

        public void StopController()
        {
            // Stops the software trigger, disables the global trigger, drops all IO outputs, then
            // resends the last word.
            m_Fpga.SetTriggerFrequency(0);
            m_Fpga.SetGlobalTrigger(GlobalTrigger.Disabled);
            m_Fpga.SetIO(0);
            m_Fpga.Refresh();
        }

        public bool StopFlash()
        {
            // The stop command is sent whether or not a flash was started; only the return value
            // depends on m_FlashMode.
            m_Fpga.StopFlash();
            if (m_FlashMode)
            {
                m_FlashMode = false;
                return true;
            }
            return false;
        }

        public bool FlashData(byte[] data, out int value)
        {
            // Set before the attempt, so the next StopFlash returns true even when the flash
            // failed.
            m_FlashMode = true;
            return m_Fpga.FlashData(data, out value);
        }

        public void Reset(bool bootloaderMode)
        {
            m_Fpga.Reset(bootloaderMode);
        }

        public ITimingsCalculator TimingsCalculator { get { return m_Fpga.TimingsCalculator; } }
    }
}
