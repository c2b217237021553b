/*
 * Lane geometry in camera, undistorted camera and screen coordinates, with an enabled switch and
 * an orientation flag.
 */
namespace TubeContracts.Inspection
{
    public interface ILane
    {
        int Index { get; }
        int LeftCam { get; }
        int RightCam { get; }
        int WidthCam { get; }
        int UndistortedLeftCam { get; }
        int UndistortedRightCam { get; }
        int UndistortedWidthCam { get; }
        int LeftScreen { get; }
        int RightScreen { get; }
        int WidthScreen { get; }
        /// <summary>
        /// Enabled is the only settable member.
        /// </summary>
        bool Enabled { get; set; }
        bool EquallyOriented { get; }
    }
}
