/*
 * Describes one recorded camera error by code, type and severity, with a mutable Count beside
 * them; IDeviceLoader keeps lists of these keyed by a string.
 */
using JalbeNix.Vision.Enums;

namespace JalbeNix.Vision.Contracts
{
    public interface ICameraError
    {
        string ErrorCode { get; set; }
        CameraErrorType ErrorType { get; set; }
        int Count { get; set; }
        CameraErrorSeverity Severity { get; set; }
    }
}
