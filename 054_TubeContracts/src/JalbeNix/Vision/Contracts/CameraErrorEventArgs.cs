/*
 * Event data describing one camera error: the camera's serial number, the error type, name and
 * numeric ID, and its severity. All five are set once in the constructor, and the private setters
 * keep them read-only to handlers.
 */
using System;
using JalbeNix.Vision.Enums;

namespace JalbeNix.Vision.Contracts
{
    public class CameraErrorEventArgs : EventArgs
    {
        public CameraErrorEventArgs(string serialNumber, CameraErrorType errorType, string errorName, int errorID, CameraErrorSeverity severity)
        {
            SerialNumber = serialNumber;
            ErrorType = errorType;
            ErrorName = errorName;
            ErrorID = errorID;
            Severity = severity;
        }

        public string SerialNumber { get; private set; }
        public CameraErrorType ErrorType { get; private set; }
        public string ErrorName { get; private set; }
        public int ErrorID { get; private set; }
        public CameraErrorSeverity Severity { get; private set; }
    }
}
