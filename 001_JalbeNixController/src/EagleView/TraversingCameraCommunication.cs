/*
 * Packs traversing-camera settings into 16-bit instructions and writes them through an II2CWriter.
 * Each public setter passes an instruction kind for bits 13–14 and a payload to one sender. The
 * sender rejects payloads that touch bits 13–15; otherwise it writes the word twice, first plain
 * and then with bit 15 set. ConfigureSpecialModes builds its payload from the flag arguments and
 * records it in SpecialModes only after both writes return.
 */
using NLog;
using JalbeNix.Controller.Contracts;
using System;
using System.Text;

namespace JalbeNix.Controller.EagleView
{
    class TraversingCameraCommunication : ITraversingCameraCommunication
    {
        /// <summary>
        /// 0b1110_0000_0000_0000
        /// </summary>
        public const ushort InstructionValidationPattern = (ushort)7 << 13;

        /// <summary>
        /// 0b1000_0000_0000_0000
        /// </summary>
        public const ushort InstructionFlagClockSignal = (ushort)1 << 15;

        /// <summary>
        /// 0b0000_0000_0000_0000
        /// </summary>
        public const ushort InstructionFlag_TraversingCameraDistanceBetweenImages = 0 << 13;

        /// <summary>
        /// 0b0010_0000_0000_0000
        /// </summary>
        public const ushort InstructionFlag_TraversingCameraTriggerOffset = 1 << 13;

        /// <summary>
        /// 0b0100_0000_0000_0000
        /// </summary>
        public const ushort InstructionFlag_SpecialModes = 2 << 13;


        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private II2CWriter m_Writer;


        /// <summary>
        /// Stays 0 until ConfigureSpecialModes succeeds; a throw during sending leaves the previous
        /// value in place.
        /// </summary>
        public ushort SpecialModes { get; private set; }


        public TraversingCameraCommunication(II2CWriter writer)
        {
            m_Writer = writer;
        }


        public void ConfigureSpecialModes(bool locateLedsLive, bool calibrationMode, bool fullResolutionMode, bool hardwareStabilization, TimeRegister enabledFlashes)
        {
            ushort specialModes = GetSpecialModes(locateLedsLive, calibrationMode, fullResolutionMode, hardwareStabilization, enabledFlashes);

            SendIOExpanderOfCamera4InstructionWithClockSignal(InstructionFlag_SpecialModes, specialModes);

            SpecialModes = specialModes;
        }

        public void SetDistanceBetweenImages(int encoderPulses)
        {
            // The cast keeps only the low 16 bits, so out-of-range ints wrap before the 13-bit
            // check. For example, 8191 is accepted and 8192 throws.
            SendIOExpanderOfCamera4InstructionWithClockSignal(InstructionFlag_TraversingCameraDistanceBetweenImages, (ushort)encoderPulses);
        }

        public void SetTriggerOffset(int encoderPulses)
        {
            // An offset of 100 is sent as 0x2064, then as 0xA064.
            SendIOExpanderOfCamera4InstructionWithClockSignal(InstructionFlag_TraversingCameraTriggerOffset, (ushort)encoderPulses);
        }


        private void SendIOExpanderOfCamera4InstructionWithClockSignal(ushort instructionFlag, ushort instruction)
        {
            // Bits 13–15 carry the kind and the clock, so a payload must fit in 13 bits. For
            // example, 0x1FFF passes and 0x2000 is rejected before any write.
            if ((instruction & InstructionValidationPattern) == 0)
            {
                ushort i = (ushort)(instructionFlag | instruction);
                SendIOExpanderOfCamera4InstructionAsIs(i);
                // Only bit 15 differs from the previous write, so the clock bit rises while the
                // other bits stay as just sent.
                ushort iWithClock = (ushort)(InstructionFlagClockSignal | i);
                SendIOExpanderOfCamera4InstructionAsIs(iWithClock);
            }
            else
            {
                log.Error("I2C.SendIOExpanderOfCamera4InstructionWithClockSignal: \"instruction = {0}\" is invalid.", instruction);
                throw new Exception(string.Format("I2C.SendIOExpanderOfCamera4InstructionWithClockSignal: \"instruction = {0}\" is invalid.", instruction));
            }
        }

        private void SendIOExpanderOfCamera4InstructionAsIs(ushort instruction)
        {
            byte[] data;
            // BitConverter uses the host byte order; on little-endian hosts 0x2064 goes out as
            // 0x64, then 0x20.
            data = BitConverter.GetBytes(instruction);
            m_Writer.Write(data);
        }

        /// <summary>
        /// The result is at most 0x7F, so it always passes the sender's check. Calibration counts
        /// only when locateLedsLive is false, and BackLight2 has no bit. Example: calibration, full
        /// resolution, FrontLight and UVLight give 0x1E, which is sent as 0x401E and then 0xC01E.
        /// </summary>
        private ushort GetSpecialModes(bool locateLedsLive, bool calibrationMode, bool fullResolutionMode, bool hardwareStabilization, TimeRegister enabledFlashes)
        {
            int liveOrFastTriggerLeds_bit0 = locateLedsLive ? 1 : 0;
            ushort calibrationMode_bit1 = (locateLedsLive == false) && calibrationMode ? (ushort)0x0002 : (ushort)0x0000;
            ushort fullResolutionMode_bit2 = fullResolutionMode ? (ushort)0x0004 : (ushort)0x0000;
            ushort uvLight_bit3 = enabledFlashes.HasFlag(TimeRegister.UVLight) ? (ushort)0x0008 : (ushort)0x0000;
            ushort frontLight_bit4 = enabledFlashes.HasFlag(TimeRegister.FrontLight) ? (ushort)0x0010 : (ushort)0x0000;
            ushort backLight1_bit5 = enabledFlashes.HasFlag(TimeRegister.BackLight1) ? (ushort)0x0020 : (ushort)0x0000;
            ushort hardwareStabilization_bit6 = hardwareStabilization ? (ushort)0x0040 : (ushort)0x0000; //bit 6

            return (ushort)(liveOrFastTriggerLeds_bit0 | calibrationMode_bit1 | fullResolutionMode_bit2 | uvLight_bit3 | frontLight_bit4 | backLight1_bit5 | hardwareStabilization_bit6);
        }

    }
}
