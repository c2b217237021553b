/*
 * Message-only exception types that separate camera settings failures, device load failures and
 * requests for unsupported properties.
 */
using System;

namespace JalbeNix.Vision.Exceptions
{
    public class CameraSettingsException : Exception
    {
        public CameraSettingsException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// CameraService.LoadDevice throws this when no loader lists the requested device.
    /// </summary>
    public class DeviceLoadFailedException : Exception
    {
        public DeviceLoadFailedException(string message) : base(message) { }
    }

    public class UnsupportedPropertyException : Exception
    {
        public UnsupportedPropertyException() { }
        public UnsupportedPropertyException(string message) : base(message) { }
    }
}
