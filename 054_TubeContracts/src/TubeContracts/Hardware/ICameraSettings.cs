using System.ComponentModel;
using System.Threading;

namespace TubeContracts.Hardware
{
    /// <summary>
    /// Changes raise PropertyChanged so that listeners can apply the camera settings again.
    /// </summary>
    public interface ICameraSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the fine tune for the black level (value that is subtracted each pixel)
        /// </summary>
        int BlackLevelOffset { get; set; }

        /// <summary>
        /// Gets or sets the auto-black-level-mode of the camera.
        /// </summary>
        bool BlackLevelModeAuto { get; set; }

        /// <summary>
        /// Gets or sets whether mirroring of images should be performed on the camera.
        /// </summary>
        bool ApplyMirroringOnCamera { get; set; }

        /// <summary>
        /// Gets or sets whether we will try to acquire images via Vision (GenApI based) or via
        /// dalsa framegrabber (message based interface) protocol.
        /// </summary>
        bool VisionInterfaceEnabled { get; set; }

        /// <summary>
        /// Gets whether we use Vision or not.
        /// </summary>
        bool UseVision { get; }

        /// <summary>
        /// Gets or sets whether the missing trigger detection should be enabled.
        /// </summary>
        bool EnableStripeCamerasMissingTriggerDetection { get; set; }

        /// <summary>
        /// Gets or sets the number of missing stripe camera triggers after which an emeergency error is raised.
        /// </summary>
        int NumberOfMissingTriggerAsEmergencyError { get; set; }

        /// <summary>
        /// Gets or sets the thread priority for camera acquisition.
        /// </summary>
        ThreadPriority CameraThreadPriority { get; set; }

        /// <summary>
        /// Gets or sets the stripe copy thread priority.
        /// </summary>
        ThreadPriority StripeCopyThreadPriority { get; set; }

        /// <summary>
        /// Gets or sets the data processing thread priority.
        /// </summary>
        ThreadPriority DataProcessingThreadPriority { get; set; }

        ///<summary>
        /// When true the raw bayer images from a color camera will be interpreted as single image and
        /// it is expected that the caller will handle color interpretation, otherwise bayer images are 
        /// interpreted by the API and a color image will be returned.
        ///</summary>
        bool CombineStripes{ get; set; }

        /// <summary>
        /// Gets or sets the Bayer Filter Mode.
        /// Please refer to the GenICam GenTL standard for supported modes.
        /// RGGB = 0, GBRG = 1, GRBG = 2, BGGR = 3
        /// </summary>
        string BayerFilter { get; set; }

        /// <summary>
        /// Gets or sets the number of camera copy threads used per camera.
        /// </summary>
        int CopyThreadCount { get; set; }
    }
}
