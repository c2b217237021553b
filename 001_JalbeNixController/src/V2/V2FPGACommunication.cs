/*
 * Talks to the V2 board with two-byte I2C writes. The first byte carries the stripe height, or a
 * device select during a flash-duration write, and the second carries the IO flag bits.
 * I2C_byte2_current shadows those flags. The global-trigger and encoder-direction setters write at
 * once, while the defect, slow-down, final-stop and inspection setters only edit the shadow until
 * RefreshIO runs. Every normal write resends the last stripe height with the shadow flags, so both
 * bytes stay in step.
 */
using JalbeNix.Controller.Contracts;
using JalbeNix.Controller.Timing;
using System;
using NLog;

namespace JalbeNix.Controller.V2
{
	internal class V2FpgaCommunication
	{
        private static Logger log = LogManager.GetCurrentClassLogger();

        private II2CWriter m_Writer;

		public ITimingsCalculator TimingsCalculator { get; } = new IlluminationTimingsCalculator(64, TimeSpan.Zero);

		int I2C_byte2_current = 0;

		/// <summary>
		/// Last flag byte actually written; RefreshIO compares against it to skip unchanged writes.
		/// </summary>
		int I2C_byte2_recently_sent = 0;

		private const int NQ_GLOBALTRIGGERDISABLE_IO_SET = 0x20;

		private const int NQ_DEFECT_IO_SET = 0x01;

		private const int NQ_SLOWDOWN_IO_SET = 0x02;

		private const int NQ_FINALSTOP_IO_SET = 0x04;

		private const int NQ_INVERTDIR_IO_SET = 0x08;

		private const int NQ_INSPECTIONACTIVE_IO_SET = 0x10;

        /// <summary>
        /// Stays -1 until a height is set; the value is stored raw but sent as 1 when it is zero or
        /// negative.
        /// </summary>
        private int lastPhysicalStripeHeight = -1;

		public V2FpgaCommunication(II2CWriter writer)
		{
			m_Writer = writer;
		}

		public void SetGlobalTriggerDisableIO()
		{
			I2C_byte2_current |= NQ_GLOBALTRIGGERDISABLE_IO_SET;

			RefreshIO();
		}

		public void ResetGlobalTriggerDisableIO()
		{
			I2C_byte2_current &= ~NQ_GLOBALTRIGGERDISABLE_IO_SET;

			RefreshIO();
		}

		public void SetEncoderInvertDirIO()
		{
			I2C_byte2_current |= NQ_INVERTDIR_IO_SET;

			RefreshIO();
		}

		public void ResetEncoderInvertDirIO()
		{
			I2C_byte2_current &= ~NQ_INVERTDIR_IO_SET;

			RefreshIO();
		}

		public void SetDefectIO()
		{
			I2C_byte2_current |= NQ_DEFECT_IO_SET;
		}

		public void ResetDefectIO()
		{
			I2C_byte2_current &= ~NQ_DEFECT_IO_SET;
		}

		public void SetSlowDownIO()
		{
			I2C_byte2_current |= NQ_SLOWDOWN_IO_SET;
		}

		public void ResetSlowDownIO()
		{
			I2C_byte2_current &= ~NQ_SLOWDOWN_IO_SET;
		}

		public void SetFinalStopIO()
		{
			I2C_byte2_current |= NQ_FINALSTOP_IO_SET;
		}

		public void ResetFinalStopIO()
		{
			I2C_byte2_current &= ~NQ_FINALSTOP_IO_SET;
		}

		public void SetInspectionActiveIO()
		{
			I2C_byte2_current |= NQ_INSPECTIONACTIVE_IO_SET;
		}

		public void ResetInspectionActiveIO()
		{
			I2C_byte2_current &= ~NQ_INSPECTIONACTIVE_IO_SET;
		}

		public void SendTestData(byte d0, byte d1)
		{
			// The byte order is swapped here: d1 goes out first.
			SendBusData(d1, d0);
		}

		public void SetStripeHeight(int encoderPulses)
		{
			updateBusData(encoderPulses, I2C_byte2_current);
		}

		/// <summary>
		/// The bus gets zeros, but the shadow flags and the remembered stripe height are untouched,
		/// so the next RefreshIO or stripe write sends them again.
		/// </summary>
		public void ClearController()
		{
			// clear shadow register
			// set physical stripe height to 0
			SendBusData(0, 0);
		}

		public void SendFlashDuration(IlluminationDevice device, TimeSpan duration, bool isEagleView)
		{
			// E.g. 100 µs gives 125, masked to 0x78. Bits 0-2 are left for the strobe and the mode
			// flag: bit 1 for normal, bit 2 for EagleView.
			uint flashDurationMicros = (uint)(duration.ToMicrons() * 1.25);
			// Continuing that example, normal mode gives 0x7A and EagleView gives 0x7C; only bits
			// 3 to 7 of the scaled value survive.
			byte special1 = isEagleView ? (byte)(1 << 2) : (byte)(1 << 1);
			special1 |= (byte)(flashDurationMicros & 0xF8);
			
			RefreshIOSpecialStrobed_5M570(device, special1);
		}

		private void RefreshIOSpecialStrobed_5M570( IlluminationDevice device, byte special1 )
		{
			byte I2C_byte1 = (byte)((int)device << 1);
			special1 &= 0xFE; // make sure last bit is 0
			
			// Written once with bit 0 clear, then again with it set; after that the normal
			// stripe-height and IO bytes are restored.
			SendBusData(I2C_byte1, special1);
			SendBusData(I2C_byte1, (byte)(special1 | 0x1));

			updateBusData(lastPhysicalStripeHeight, I2C_byte2_current);
		}

		public void RefreshIO(bool noCheck = false)
		{
			if (noCheck || I2C_byte2_current != I2C_byte2_recently_sent)
			{
				updateBusData(lastPhysicalStripeHeight, I2C_byte2_current);
			}
		}

		private void updateBusData(int PhysicalStripeHeight_FullEncoderPulses, int I2C_byte2)
		{
			lastPhysicalStripeHeight = PhysicalStripeHeight_FullEncoderPulses;
			byte[] I2C_data = new byte[2];
			if (PhysicalStripeHeight_FullEncoderPulses <= 0)
			{
				PhysicalStripeHeight_FullEncoderPulses = 1;
			}
			// The cast keeps only the low byte, so 300 pulses is sent as 44.
			I2C_data[0] = (byte)PhysicalStripeHeight_FullEncoderPulses;

			I2C_data[1] = (byte)I2C_byte2;

			m_Writer.Write(I2C_data);

			I2C_byte2_recently_sent = I2C_byte2_current = I2C_byte2;
		}

		private void SendBusData(byte I2C_byte1, byte I2C_byte2)
		{
			byte[] I2C_data = new byte[2];

			I2C_data[0] = I2C_byte1;
			I2C_data[1] = I2C_byte2;

			m_Writer.Write(I2C_data);
		}
	}
}
