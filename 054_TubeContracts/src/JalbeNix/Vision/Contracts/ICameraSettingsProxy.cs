/*
 * Pairs a serial number with assignable camera settings, and offers an Assign that accepts any
 * object.
 */
namespace JalbeNix.Vision.Contracts
{
    public interface ICameraSettingsProxy
    {
        string SerialNumber { get; }
        IAssignableCameraSettings CameraSettings { get; }
        void Assign(object other);
    }
}
