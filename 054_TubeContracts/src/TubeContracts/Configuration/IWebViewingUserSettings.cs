/*
 * Mirror, rotation, encoder direction and orientation flags for live and traversing camera images.
 * Each flag is settable, and change notification lets bound views update.
 */
using System.ComponentModel;

namespace TubeContracts.Configuration
{
    public interface IWebViewingUserSettings : INotifyPropertyChanged
    {
        bool InvertEncoderDirection { get; set; }

        bool MirrorLeftRight { get; set; }

        bool MirrorUpDown { get; set; }

        bool RotateLiveImage { get; set; }

        bool TraversingCameraMirrorLeftRight { get; set; }

        bool TraversingCameraMirrorUpDown { get; set; }

        bool TraversingCameraOppositeXOrientations { get; set; }

        bool TraversingCameraOppositeYOrientations { get; set; }
    }
}
