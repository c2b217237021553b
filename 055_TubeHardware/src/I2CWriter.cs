/*
 * Implements II2CWriter over a camera, sending each write on the I2C serial bus to device address
 * 0x40, at the register taken from the hardware settings in the service registry. The Read
 * overloads always fail with a null response and Reset does nothing, so only Write reaches the
 * device.
 */
using System;
using JalbeNix.Controller.Contracts;
using TubeContracts.Hardware;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;

namespace TubeHardware
{
    public class I2CWriter : II2CWriter
    {
        private InqEye m_Cam;
        private const byte IOExpanderOfCamera1Address = 0x40;

        public I2CWriter(InqEye cam)
        {
            m_Cam = cam;
        }

        /// <summary>
        /// Looked up on every access, so a settings change applies to the next Write; the as-cast
        /// gives null if the registered object is not IHardwareSettings.
        /// </summary>
        private static IHardwareSettings HardwareSettings
        {
            get
            {
                return JalbeNix.ServiceRegistry.ServiceExtensions.Settings[SettingsType.Hardware] as IHardwareSettings;
            }
        }

        public void Write(byte[] data)
        {
            var n = m_Cam.WriteOverSerialBus(SerialPortType.sptI2C, I2CWriter.IOExpanderOfCamera1Address, HardwareSettings.I2CRegisterAddress, false, data, 0, false);
            // The raw return value is cast to CompletionCode; anything but Success throws, with
            // the numeric value in the message.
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

        public void Reset()
        {
        }

        public int MaxPackageLen
        {
            get { return 32; }
        }

        /// <summary>
        /// One lock object per instance, for callers to synchronize their use of this writer.
        /// </summary>
        public object SyncObject
        {
            get;
        } = new object();
    }
}
