// Stand-in for the IDS uEye .NET SDK (uEyeDotNet): the camera list. No uEye camera is attached
// here, so the list is always empty.
using uEye.Defines;
using uEye.Types;

namespace uEye.Info
{
    public static class Camera
    {
        public static Status GetCameraList(out CameraInformation[] cameraList)
        {
            cameraList = new CameraInformation[0];
            return Status.Success;
        }
    }
}
