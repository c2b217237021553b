/*
 * Writable camera settings that can also take their values from another instance of the same
 * contract through Assign.
 */
namespace JalbeNix.Vision.Contracts
{
    public interface IAssignableCameraSettings : IWriteableCameraDeviceSettings
    {
        void Assign(IAssignableCameraSettings other);
    }
}
