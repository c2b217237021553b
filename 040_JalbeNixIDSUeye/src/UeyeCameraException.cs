/*
 * Exception for uEye driver failures. The status-based constructors build their message with
 * GetErrorText, which gives the numeric code, the status name and the camera serial. Camera also
 * calls GetErrorText to log wait failures.
 */
using System;
using System.Linq;
using uEye.Defines;

namespace JalbeNix.IDS.Ueye
{
    public class UeyeCameraException : Exception
    {
        public UeyeCameraException(string message, Exception innerException = null)
            : base(message, innerException)
        {

        }

        /// <summary>
        /// The caller's message follows the error text on a new line.
        /// </summary>
        public UeyeCameraException(Status status, string serialNumber, string message)
            : base(GetErrorText(status, serialNumber) + "\n" + message)
        {

        }

        public UeyeCameraException(Status status, string serialNumber)
            : base(GetErrorText(status, serialNumber))
        {

        }

        public static string GetErrorText(Status status, string serialNumber)
        {
            // The status shows twice, as its integer value and as its enum name.
            return string.Format("Received error code {0} ({1}) from camera '{2}'!)", (int)status, status.ToString(), serialNumber);
        }
    }
}
