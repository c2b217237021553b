using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.Enums;

namespace JalbeNix.Vision.Extensions
{
    public static class CameraExtensions
    {
        /// <summary>
        /// True only for simulated devices; a null camera gives false.
        /// </summary>
        public static bool CanSaveSettingsWhenCameraIsRunning(this IAcquisitionDevice camera)
        {
            return camera?.DeviceType == DeviceType.Simulation;
        }
    }
}
