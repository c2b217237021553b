/*
 * Maps the controller interface onto the V2 board, which can only write. Settings the V2 has no
 * register for are accepted and ignored, reads return -1 and flashing reports failure. IO pins,
 * encoder direction and the global trigger become bits in the V2 shadow byte, flash durations go
 * to the strobed per-device write, and stripe height is passed straight through. The adapter keeps
 * its own copy of the last reported pins, so IOChanged is raised only when a reported pin changes.
 */
using JalbeNix.Controller.Contracts;
using JalbeNix.Controller.V3;
using System;

namespace JalbeNix.Controller.V2
{
	internal class V2FPGAAdapter : IFPGACommunication
	{
		public event Action<IOPins> IOChanged = c => { };

		public V2FPGAAdapter(V2FpgaCommunication comms)
		{
			m_Fpga = comms;
		}

	    /// <summary>
	    /// V2 Il cant read
	    /// </summary>
	    public bool ReadSupported
	    {
	        get { return false; }
	    }

	    public ITimingsCalculator TimingsCalculator
	    {
			get { return m_Fpga.TimingsCalculator; }
	    }

		public void Refresh()
		{
			// Forces a resend of the stripe height and the IO byte even if nothing changed.
			m_Fpga.RefreshIO(true);
		}

		public void SetEncoderDirection(bool forward)
		{
			// Forward clears the invert bit and reverse sets it; either is written at once.
			if (forward)
			{
				m_Fpga.ResetEncoderInvertDirIO();
			}
			else
			{
				m_Fpga.SetEncoderInvertDirIO();
			}
		}

		public void SetBidirectionalMode(bool bidi)
		{
            // V2 does not support this
		}

		public void SetCPMode(bool cp)
		{
            //V2 does not support this
		}

		public void SetEVMode(bool ev)
		{
            //V2 does not support this
		}

		public void SetEncoderMultiplier(int multiplier)
		{
			//V2 does not support this
		}

		public double SetTriggerFrequency(double frequency)
		{
			//can not set freq. in V2
			return frequency;
		}

		public void SetDuration(TimeRegister adress, bool eagleView, TimeSpan duration)
		{
            IlluminationDevice device;
            // Front and UV together, and any unlisted value, fall back to the front light.
            switch (adress)
            {
                case TimeRegister.FrontLight:
                    device = IlluminationDevice.FrontLight;
                    break;
                case TimeRegister.UVLight:
                    device = IlluminationDevice.UVLight;
                    break;
                case TimeRegister.FrontLight | TimeRegister.UVLight:
                    device = IlluminationDevice.FrontLight;
                    break;
                case TimeRegister.BackLight1:
                    device = IlluminationDevice.BackLight1;
                    break;
                case TimeRegister.BackLight2:
                    device = IlluminationDevice.BackLight2;
                    break;
                default:
                    device = IlluminationDevice.FrontLight;
			        break;
            }

            m_Fpga.SendFlashDuration(device, duration, eagleView);
		}

		public void SetGlobalTrigger(bool enabled)
		{
			if (enabled)
			{
				m_Fpga.ResetGlobalTriggerDisableIO();
			}
			else
			{
				m_Fpga.SetGlobalTriggerDisableIO();
			}
		}

		public void SetIO(IOPins register)
		{
            // The four output pins only change the shadow byte here. RefreshIO(false) below then
            // sends one write, and only if the byte differs from the last one sent.
            if ((register & IOPins.Out1) != 0)
            {
                m_Fpga.SetDefectIO();
            }
            else
            {
                m_Fpga.ResetDefectIO();
            }

			if ((register & IOPins.Out4) != 0)
			{
				m_Fpga.SetFinalStopIO();
			}
			else
			{
				m_Fpga.ResetFinalStopIO();
			}

			if ((register & IOPins.Out3) != 0)
			{
				m_Fpga.SetSlowDownIO();
			}
			else
			{
				m_Fpga.ResetSlowDownIO();
			}

			if ((register & IOPins.Out2) != 0)
			{
				m_Fpga.SetInspectionActiveIO();
			}
			else
			{
				m_Fpga.ResetInspectionActiveIO();
			}

			m_Fpga.RefreshIO(false);

			CurrentPins = register;
		}

		public void SendTestData(byte d0, byte d1)
		{
			m_Fpga.SendTestData(d0, d1);
		}

		public int SetStripeHeight(int encoderPulses)
		{
			m_Fpga.SetStripeHeight(encoderPulses);
			// Returns the request unchanged, although the V2 layer sends 1 for zero or negative
			// heights and sends only the low byte.
			return encoderPulses;
		}

		public void StopController()
		{
			m_Fpga.ClearController();
		}

		public int ReadRegister(AddressNames address)
		{
			return -1;
		}

		public bool StopFlash()
		{
            //V2 does not support this
			return false;
		}

		public bool FlashData(byte[] data, out int value)
		{
            //V2 does not support this
			value = -1;
			return false;
		}

		public void Reset(bool bootloaderMode)
		{
			// V2 does not support this
        }

		public void SetIsoV24(bool enabled)
		{
			// V2 does not support this
		}

		public void SetIsoGnd(bool enabled)
		{
			// V2 does not support this
		}

		private IOPins CurrentPins
		{
			set
			{
                // Bits 0x28 are cleared before the comparison, so a change only in those bits
                // neither updates the stored pins nor raises IOChanged.
                value &= ~(IOPins)0x28;
				if (value != m_currentPins)
				{
					m_currentPins = value;
					IOChanged(m_currentPins);
				}
			}
		}

		private IOPins m_currentPins;
		private V2FpgaCommunication m_Fpga;
	}
}
