/*
 * II2CWriter for a camera that writes through the I2CxCP serial port type to device address 0x42
 * at a fixed register, unlike the settings-driven register of I2CWriter. Reads always fail with a
 * null response and Reset does nothing.
 */
using System;
using JalbeNix.Controller.Contracts;

namespace TubeHardware
{
    public class TraversingI2CWriter : II2CWriter
    {
        private InqEye m_Cam;
        public const int RegisterAddressForI2COnTraversingCamera = 0x20000000;
        public const byte IOExpanderOfCamera4Address = 0x42;

        public TraversingI2CWriter(InqEye cam)
        {
            m_Cam = cam;
        }

        public void Reset()
        {
        }

        public void Write(byte[] data)
        {
            var n = m_Cam.WriteOverSerialBus(SerialPortType.sptI2CxCP, IOExpanderOfCamera4Address, RegisterAddressForI2COnTraversingCamera, false, data, 0, false);
            // Any return value other than Success throws, carrying the raw number.
            if (CompletionCode.Success != (CompletionCode) n)
                throw new Exception(string.Format("Error writing to I2C: {0}", n));
        }

        public bool Read(byte[] request, out byte[] response)
        {
            response = null;
            return false;
        }

        public bool Read(out byte[] response, int len = 2)
        {
            response = null;
            return false;
        }

        public int MaxPackageLen { get { return 32; } }
        /// <summary>
        /// Each instance has its own lock object, separate from any I2CWriter's.
        /// </summary>
        public object SyncObject { get; } = new object();
    }
}
