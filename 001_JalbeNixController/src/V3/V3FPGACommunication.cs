/*
 * Drives the V3 board over I2C with 16-bit words, sent low byte first. Each word holds an address
 * field (Addresses.MASK), a value, a global-trigger-disable bit and a strobe bit. Every word goes
 * through ForceWrite, which applies the CP-camera adjustments, remembers the word in m_LastValue
 * and logs it; Write skips a word equal to m_LastValue. Register writes send the word, then the
 * same word strobed, then may restore the earlier word that had no address bits. Reads send a
 * request with bit 0x8000 and retry until the reply echoes the address. Flashing streams 32-byte
 * blocks, each announced with its CRC-8 and acknowledged by the board.
 */
using JalbeNix.Controller.Contracts;
using JalbeNix.Controller.Timing;
using NLog;
using System;
using System.Threading;

namespace JalbeNix.Controller.V3
{
    public class V3FpgaCommunication
    {
        private const int FLASH_BLOCK_SIZE = 32;
        /// <summary>
        /// Equal to MAX_SW_TRIGGER_FREQUENCY / 255, so the divisor computed in SetTriggerFrequency
        /// always falls between 1 and 255 and fits in a byte.
        /// </summary>
        public const double MIN_SW_TRIGGER_FREQUENCY = 9.411764720941177;
        public const double MAX_SW_TRIGGER_FREQUENCY = 2400.00000384;

        private static Logger log = LogManager.GetCurrentClassLogger();

        private bool m_CanRead = true;
        private II2CWriter m_Writer;
        private byte[] m_Data = new byte[2];
        /// <summary>
        /// Last word handed to the writer, after CP adjustment. Write compares against it, and
        /// Refresh and the restore in WriteRegister resend it.
        /// </summary>
        private int m_LastValue;
        private GlobalTrigger m_GlobalTrigger;
        /// <summary>
        /// Scales microseconds to the board's duration units: 100 µs becomes 125.
        /// </summary>
        private const double FPGA_TIMING_FACTOR = 5.0 / 4;
        /// <summary>
        /// Copied from the last control-register-0 write; HandleCPMode applies its adjustments only
        /// while it is set.
        /// </summary>
        private bool m_CPMode;

        public ITimingsCalculator TimingsCalculator { get; private set; }

        public V3FpgaCommunication(II2CWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            m_Writer = writer;
            // Puts a known IO word on the bus and resends it before probing for read support.
            SetIO(0);
            Refresh();
            int value;
            // m_CanRead is still true at this point, so the probe really reaches the board. A
            // board that answers gets an 80-tick (8 µs) minimum duration; otherwise the minimum is
            // zero.
            m_CanRead = ReadRegister(Addresses.DirectIO, out value);
            if (m_CanRead)
            {
                TimingsCalculator = new IlluminationTimingsCalculator(8, new TimeSpan(80));
            }
            else
            {
                TimingsCalculator = new IlluminationTimingsCalculator(8, TimeSpan.Zero);
            }
        }

        public bool ReadSupported
        {
            get { return m_CanRead; }
        }

        public void SetGlobalTrigger(GlobalTrigger value)
        {
            lock (m_Data)
            {
                if (m_GlobalTrigger != value)
                {
                    // Only a change is written. The last word is resent with the disable bit set
                    // or cleared and the strobe cleared, so the current address and value stay on
                    // the bus.
                    if (value == GlobalTrigger.Disabled)
                    {
                        Write((m_LastValue | (int)GlobalTrigger.Disabled) & ~(int)Strobe.Enabled);
                    }
                    else
                    {
                        Write((m_LastValue & ~(int)GlobalTrigger.Disabled) & ~(int)Strobe.Enabled);
                    }
                    m_GlobalTrigger = value;
                }
            }
        }

        public void SetIO(IORegister register)
        {
            //Set IO to the respective pin using bit masks
            int value = ((int)Addresses.DirectIO) | (int)register | (int)m_GlobalTrigger;
            // Includes the current trigger state; Write sends nothing if the word equals the last
            // one.
            lock (m_Data)
            {
                Write(value);
            }
        }

        public void SetDuration(TimeRegisterAddress adress, TimeSpan duration)
        {
            Addresses address = (Addresses)adress;
            Duration durationForController = GetFlashDurationForFpga(duration);
            // The scaled duration keeps only its low 8 bits: the calculator's 198 µs cap gives
            // 247, while 300 µs would wrap to 119.
            WriteRegister(address, (int)durationForController, true);
        }

        public double SetTriggerFrequency(double frequency)
        {
            // Zero switches the software trigger off and returns 0 without clamping.
            if (frequency == 0.0)
            {
                WriteRegister(Addresses.DurationSoftwareTrigger, 0, true);
                return 0.0;
            }

            frequency = Math.Max(MIN_SW_TRIGGER_FREQUENCY, Math.Min(MAX_SW_TRIGGER_FREQUENCY, frequency));
            // The byte is a divisor of the maximum rate. 100 Hz gives 24; 1000 Hz gives round(2.4)
            // = 2, which is 1200 Hz on the board, yet the clamped request of 1000 is what is
            // returned.
            byte value = (byte)Math.Round(MAX_SW_TRIGGER_FREQUENCY / frequency);
            WriteRegister(Addresses.DurationSoftwareTrigger, value, true);
            return frequency;
        }

        public int SetStripeHeight(int stripeHeightInEncoderPulses)
        {
            int adjustedStripeHeight = stripeHeightInEncoderPulses;
            int value = (int)GetStripeHeight(stripeHeightInEncoderPulses);
            // In CP mode a low byte of 1 (heights 1 or 257) would make HandleCPMode throw, so the
            // register value and the returned height both go up by one.
            if (m_CPMode && (byte)value == 1)
            {
                ++value;    // stripe height 1 is not allowed so round up by 1 for CP mode
                ++adjustedStripeHeight;
            }
            WriteRegister(Addresses.A0, value, true);
            return adjustedStripeHeight;
        }

        public void SetControlRegister(ControlRegister reg, int resolutionMultiplier)
        {
            // Recorded before the write, so HandleCPMode already treats this register write, and
            // all later ones, under the new mode.
            m_CPMode = reg.HasFlag(ControlRegister.EnableCP);
            WriteRegister(Addresses.A1, (int)reg | (int)GetMultiplier(resolutionMultiplier), true);
        }

        public void SetControlRegister(ControlRegister1 reg)
        {
            WriteRegister(Addresses.ControlReg1, (int)reg, true);
        }

        public void Reset(bool bootloaderMode)
        {
            ControlRegister1 reg = 0;
            if (bootloaderMode)
            {
                reg = ControlRegister1.BootLoaderMode;
            }
            // Written without restoring the earlier word. The 500 ms pause blocks the caller
            // before the same value is sent again with bit 0 set.
            WriteRegister(Addresses.ControlReg1, (int)reg, false);
            Thread.Sleep(500);
            WriteRegister(Addresses.ControlReg1, (int)reg | 1, false);
        }

        public void Clear()
        {
            lock (m_Data)
            {
                // ForceWrite sends zero even if it matches the last word; the trigger state is
                // then treated as enabled for later writes.
                ForceWrite(0);
                m_GlobalTrigger = GlobalTrigger.Enabled;
            }
        }

        public void Refresh()
        {
            lock (m_Data)
            {
                // Resends the last word even when it is unchanged, with bit 0x8000 cleared; that
                // is the bit ReadRegister sets in its request.
                ForceWrite((m_LastValue & ~0x8000));
            }
        }

        private void WriteRegister(Addresses adr, int value, bool restore = true)
        {
            // value is not masked, so callers must keep it inside the field for adr. The trigger
            // bit is added to every register word.
            int writeValue = (int)adr | value | (int)m_GlobalTrigger;

            lock (m_Data)
            {
                int lastValue = m_LastValue;
                Write(writeValue);
                Write(writeValue | (int)Strobe.Enabled);
                // The earlier word is replayed only when it had no address bits and no strobe;
                // otherwise the strobed word stays in m_LastValue.
                if (restore && (lastValue & (int)Addresses.MASK) == 0 &&
                                    (lastValue & (int)Strobe.Enabled) == 0)
                {
                    Write(lastValue);
                }
            }
        }

        public static string ControllerValueToText(int value)
        {
            // Decodes a word for display without touching any state; unknown addresses give the
            // "no content" text.
            AddressNames address = (AddressNames)(value & (int)Addresses.MASK);
            GlobalTrigger global = (GlobalTrigger)(value & (int)GlobalTrigger.Disabled);
            object content = null;
            object additionalContent = null;
            switch (address)
            {
                case AddressNames.DirectIO:
                    content = (IORegister)(value & 0x3FF);
                    break;
                case AddressNames.StripeHeight:
                case AddressNames.Revision:
                    content = value & 0x3FF;
                    break;
                case AddressNames.ControlReg0:
                case AddressNames.ControlReg1:
                    content = (JalbeNix.Controller.V3.ControlRegister)(value & 0xBC);
                    // The multiplier is the low two bits, the same field GetMultiplier fills.
                    additionalContent = (EncoderMultiplier)(value & ((1 << 2) - 1));
                    break;
                case AddressNames.DurationFront:
                case AddressNames.DurationUV:
                case AddressNames.DurationBack1:
                case AddressNames.DurationBack2:
                case AddressNames.DurationFrontEV:
                case AddressNames.DurationUVEV:
                case AddressNames.DurationBack1EV:
                case AddressNames.DurationBack2EV:
                case AddressNames.DurationSoftwareTrigger:
                    content = value & 0xFF;
                    break;
            }

            if (content == null)
            {
                return string.Format("{0}: no content; GlobalTrigger.{1}", address, global);
            }

            if (additionalContent != null)
            {
                return string.Format("{0}: {1}, {2}; GlobalTrigger.{3}", address, content, additionalContent, global);
            }
            else
            {
                return string.Format("{0}: {1}; GlobalTrigger.{2}", address, content, global);
            }
        }

        public bool ReadRegister(Addresses adr, out int value)
        {
            if (m_CanRead)
            {
                // Shift binds tighter than |, so the address is moved down into the low byte
                // before the read bit and trigger are added.
                int toRead = 0x8000 | (int)adr >> 8 | (int)m_GlobalTrigger;
                // Up to three replies are checked, 100 ms apart; a failed Read ends the loop at
                // once and yields -1.
                for (int tries = 0; tries < 3; ++tries)
                {
                    byte[] read;
                    //if controller read command already has been finished, it directly sends back requested register, otherwise it sends the encoder data
                    if (!m_Writer.Read(ToData(toRead), out read))
                    {
                        break; 
                    }
                    value = FromData(read);
                    // Accepted only when the reply carries the requested address and no strobe;
                    // any other reply is retried.
                    if ((value & (int)Addresses.MASK) == (int)adr && ((value & (int)Strobe.Enabled) == 0))
                    {
                        return true;
                    }
                    Thread.Sleep(100);
                }
            }
            value = -1;
            return false;
        }

        public void StopFlash()
        {
            // Written with restore, unlike the write-data commands in FlashData.
            WriteRegister(Addresses.WriteData, 0, true);
        }

        public bool WaitForResponse(WriteFailures expected, int retries, out int value)
        {
            for (int i = 0; i < retries; ++i)
            {
                byte[] read;
                if (m_Writer.Read(out read, 2))
                {
                    value = FromData(read);
                    // A reply for another address, or one with the strobe set, is waited out. This
                    // path sleeps here and again after the if, so each such retry takes 200 ms.
                    if ((value & (int)Addresses.MASK) != (int)Addresses.WriteData || (value & (int)Strobe.Enabled) != 0)
                    {
                        Thread.Sleep(100);
                    }
                    else if ((value & ((1 << 7) - 1)) == (int)expected)
                    {
                        return true;
                    }
                    else
                    {
                        // Any other WriteData reply fails at once, with value holding the full
                        // word; only its low seven bits were compared with expected.
                        return false;
                    }
                    Thread.Sleep(100);
                }
                else
                {
                    // 64 marks a failed read or no answer; FlashData checks for it before trying
                    // TryControllerReset.
                    value = 64;
                    return false;
                }
            }
            value = 64;
            return false;
        }

        private bool TryControllerReset()
        {
            // Sends up to 32 single 0xFF requests, each followed by at most three checks of the
            // reply.
            for( int i = 0; i < FLASH_BLOCK_SIZE; i++ ) {
                //if controller is still busy writing last block, read request will not be directly finished, but send controller some bytes because it is in encoder mode for reading/writing data via I2C
                byte[] read;
                if (!m_Writer.Read(new byte[] { 0xFF }, out read))
                {
                    return false;
                }
                for (int j = 0; j < 3; ++j)
                {
                    int value = FromData(read);

                    // A non-WriteData or strobed reply causes a 100 ms wait and a fresh two-byte
                    // read; any Read failure returns false.
                    if ((value & (int)Addresses.MASK) != (int)Addresses.WriteData || (value & (int)Strobe.Enabled) != 0)
                    {
                        Thread.Sleep(100);
                        //if last read request was sent controller encoder data instead of the requested registry, the read request has to be resent
                        if (!m_Writer.Read(out read, 2))
                        {
                            return false;
                        }
                        continue; // read has been retried without success, so it is tried a bit longer
                    }
                    // read has successful returned the requested data from controller register
                    WriteRegister(Addresses.WriteData, 0, false);    // set the controller back in encoder mode
                    return true;
                }
            }
            return false; // tried reading on I2C until all blocks have been written, but no requested registry has been sent back
        }

        public bool FlashData(byte[] data, out int value)
        {
            value = -1;
            // Without read support nothing is sent except the final WriteData 0, and the result is
            // false.
            if (m_CanRead)
            {
                int index = 0;
                byte[] dataBuffer = new byte[FLASH_BLOCK_SIZE];
                while (index < data.Length)
                {
                    for (int i = 0; i < FLASH_BLOCK_SIZE; ++i)
                    {
                        //The response area of the buffer will contain encoder data being read. Until the loop has finished, this data overrides the flash block, but should be ok as it will be identical
                        if (index >= data.Length)
                        {
                            // The last block is padded with 0xFF: 70 bytes go out as 32, 32, then
                            // 6 data bytes plus 26 padding bytes.
                            dataBuffer[i] = 0xFF;
                        }
                        else
                        {
                            dataBuffer[i] = data[index++];  
                        }
                    }

                    // CRC-8 over the full padded block, with 0 as the final argument.
                    byte crcOfFlashData = Crc8.crc_8(dataBuffer, 0, FLASH_BLOCK_SIZE, 0);

                    //set value to corresponding write command
                    WriteRegister(Addresses.WriteData, 0x100 + (crcOfFlashData & 0xFF), false);
                    
                    // The block has just been announced with bit 8 set plus its CRC, without
                    // restore. The board must answer ReadyForTransfer before the data is sent.
                    if (!WaitForResponse(WriteFailures.ReadyForTransfer, 10, out value))
                    {
                        return false;
                    }
                    if (m_Writer.Read(dataBuffer, out byte[] read)) // resend flash block without checking adress, because adress was checked beforehand
                    {
                        if (WaitForResponse(WriteFailures.SuccessfullyWritten, 10, out value))
                        {
                            continue;
                        }
                        else
                        {
                            // Even when the reset check succeeds, the method returns false, with
                            // value set to 1 instead of 64.
                            if (value == 64 && TryControllerReset())
                            {
                                value = 1;    //retry worked and sent back that it already had written it finally, so it shouldn't be written again
                            }
                            return false;
                        }
                    }
                    else
                    {
                        value = 64;
                        return false;
                    }
                }
            }
            // Reached after all blocks succeed, or without read support. It ends the write-data
            // exchange without restoring the earlier word; early failures return before this
            // write.
            WriteRegister(Addresses.WriteData, 0, false);
            return m_CanRead;
        }

        private static byte[] ToData(int val)
        {
            // Low byte first: 0x8012 becomes { 0x12, 0x80 }, and FromData reverses it.
            return new byte[] { (byte)val, (byte)((val >> 8) & 0xFF) };
        }

        private static int FromData(byte[] data)
        {
            return (data[0] & 0xFF) | ((data[1] & 0xFF) << 8);
        }

        private void Write(int val)
        {
            if (m_LastValue != val)
            {
                ForceWrite(val);
            }
        }

        public void SendTestData(byte d0, byte d1)
        {
            // d0 is the low byte and d1 the high one, and the word is sent even if unchanged; the
            // V2 board sends these bytes in the opposite order.
            int val = (d0) | (d1 << 8);
            ForceWrite(val);
        }

        private void ForceWrite(int val)
        {
            // CP adjustment comes first, so m_LastValue and the log show the word as actually
            // sent.
            val = HandleCPMode(val);

            m_LastValue = val;

            // Fills the shared buffer, which is why most callers hold the lock on m_Data around
            // this call.
            m_Data[0] = (byte)val;
            m_Data[1] = (byte)(val >> 8);

            LogMessage(val);
            m_Writer.Write(m_Data);
        }

        private int HandleCPMode(int val)
        {
            if (m_CPMode)
            {
                Addresses type = (Addresses)(val & (int)Addresses.MASK);

                switch (type)
                {
                    case Addresses.DirectIO:
                        if ((val & 0x1) != 0)
                        {
                            // enable defect found and signal 7 together
                            val |= 1 << 7;
                            log.Info("Asserting Signal 7 together with DefectFound for compatibility reasons with CP camera");
                        }
                        else
                        {
                            // disable signal 7
                            val &= ~(1 << 7);
                        }
                        break;
                    case Addresses.A0:
                        // Checks the low byte of the 10-bit stripe field. SetStripeHeight bumps
                        // such values beforehand, so its writes never reach the throw.
                        if ((byte)(val & ((1 << 10) - 1)) == 1)
                        {
                            log.Error("Invalid stripe height for CP camera.");
                            throw new ArgumentException("Invalid stripe height for CP Camera");
                        }
                        break;
                    case Addresses.A1:
                        if ((val & 0x1) != 0)
                        {
                            // enable CP mode and CP mode reserved together
                            val |= 1 << 7;
                            log.Info("Asserting CPModeReserved for compatibility reasons with CP camera");
                        }
                        else
                        {
                            // disable CP mode reserved
                            val &= ~(1 << 7);
                        }
                        break;
                    case Addresses.A2:
                    case Addresses.DurationUV:
                    case Addresses.DurationBack1:
                    case Addresses.DurationBack2:
                    case Addresses.A3:
                    case Addresses.DurationUVEV:
                    case Addresses.DurationBack1EV:
                    case Addresses.DurationBack2EV:
                    case Addresses.DurationSoftwareTrigger:
                        // A duration byte of 1 is sent as 2; other values pass unchanged.
                        if ((val & ((1 << 8) - 1)) == 1)
                        {
                            val &= ~((1 << 8) - 1);
                            val |= 2;
                            log.Info("Increasing duration for compatibility reasons with CP camera");
                        }
                        break;
                    default:
                        break;
                }
            }
            return val;
        }

        private static void LogMessage(int val)
        {
            // Formatting is skipped entirely when Info logging is off.
            if (!log.IsEnabled(LogLevel.Info))
            {
                return;
            }

            string message;
            Addresses adr = (Addresses)(val & (int)Addresses.MASK);
            bool strobed = (val & (int)Strobe.Enabled) != 0;
            bool disabledSWTrigger = (val & (int)GlobalTrigger.Disabled) != 0;

            switch (adr)
            {
                case Addresses.DirectIO:
                    message = ((IORegister)(val & 0x3FF)).ToString();
                    break;
                case Addresses.A0:
                    message = (val & 0x3FF).ToString();
                    break;
                case Addresses.A1:
                    message = ((V3.ControlRegister)(val & 0xBC)).ToString();
                    break;
                case Addresses.A2:
                case Addresses.DurationUV:
                case Addresses.DurationBack1:
                case Addresses.DurationBack2:
                case Addresses.A3:
                case Addresses.DurationUVEV:
                case Addresses.DurationBack1EV:
                case Addresses.DurationBack2EV:
                case Addresses.DurationSoftwareTrigger:
                    message = (val & ((1 << 8) - 1)).ToString();
                    break;
                default:
                    message = "-";
                    break;
            }

            if (strobed || disabledSWTrigger)
            {
                string strobeMessage = strobed ? "Strobed" : "";
                if (disabledSWTrigger)
                {
                    if (strobeMessage.Length > 0)
                    {
                        strobeMessage += ", ";
                    }
                    strobeMessage += "TriggerDisabled";
                }
                message += " (" + strobeMessage + ")";
            }
            // Logs the low and high bytes in hex, the address name, and the decoded payload with
            // its strobe and trigger flags.
            log.Info("Sent {0:x}, {1:x}: {2} = {3}", (byte)val, (byte)(val >> 8), (AddressNames)adr, message);
        }

        private static StripeHeight GetStripeHeight(int stripeHeightInEncoderPulses)
        {
            // Values below 1 become 1, and only 10 bits are kept: 1500 becomes 476 and 1024
            // becomes 0.
            int value = (stripeHeightInEncoderPulses < 1) ? 1 : stripeHeightInEncoderPulses;
            return (StripeHeight)(value & 0x3FF);
        }

        private static EncoderMultiplier GetMultiplier(int multiplier)
        {
            // Clamped to 0–3, so 5 gives 3 and -2 gives 0.
            multiplier = Math.Max(0, Math.Min(3, multiplier));
            int value = multiplier < 0 ? 0 : multiplier;
            return (EncoderMultiplier)(value & 3);
        }

        private Duration GetFlashDurationForFpga(TimeSpan flashDuration)
        {
            // Truncates after scaling and keeps 8 bits: the 8 µs minimum of a readable board gives
            // 10.
            return (Duration)(((int)(flashDuration.ToMicrons() * FPGA_TIMING_FACTOR)) & 0xFF);
        }
    }
}
