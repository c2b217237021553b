/*
 * Classifies a camera error as a driver, capture or device status error.
 */
namespace JalbeNix.Vision.Enums
{
    public enum CameraErrorType
    {
        DriverError = 0,
        CaptureError = 1,
        DeviceStatusError = 2
    }
}
