/*
 * Holds the stripe camera acquisition settings, each with a backing field and a setter that goes
 * through SetProperty. The three thread priorities start at Normal and CopyThreadCount starts at
 * 1. Every other field starts at its type's default, which is false, 0 or null. UseVision has no
 * field of its own and only mirrors VisionInterfaceEnabled.
 */
using JalbeNix.ServiceRegistry;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using TubeContracts.Configuration;
using TubeContracts.Hardware;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace Brilato.Core.SystemSettings
{
    /// <summary>
    /// Acquisition settings of the stripe cameras: black level, mirroring, threads and Bayer filter. The vision interface is used when enabled.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class CameraSettings : NotifyPropertyChanged, ISettings, ICameraSettings
    {
        /// <summary>
        /// A fresh one-element array is returned on each read.
        /// </summary>
        public IEnumerable<SettingsType> Types => new[] { SettingsType.Camera };

        private int m_BlackLevelOffset;
        public int BlackLevelOffset { get { return m_BlackLevelOffset; } set { SetProperty(ref m_BlackLevelOffset, value); } }
        private bool m_BlackLevelModeAuto;
        public bool BlackLevelModeAuto { get { return m_BlackLevelModeAuto; } set { SetProperty(ref m_BlackLevelModeAuto, value); } }
        private bool m_ApplyMirroringOnCamera;
        public bool ApplyMirroringOnCamera { get { return m_ApplyMirroringOnCamera; } set { SetProperty(ref m_ApplyMirroringOnCamera, value); } }
        private bool m_VisionInterfaceEnabled;
        public bool VisionInterfaceEnabled { get { return m_VisionInterfaceEnabled; } set { SetProperty(ref m_VisionInterfaceEnabled, value); } }
        /// <summary>
        /// UseVision is a read-only alias with no backing field. Setting VisionInterfaceEnabled is
        /// the only way to change it, and it always equals that property.
        /// </summary>
        public bool UseVision => VisionInterfaceEnabled;
        private bool m_EnableStripeCamerasMissingTriggerDetection;
        public bool EnableStripeCamerasMissingTriggerDetection { get { return m_EnableStripeCamerasMissingTriggerDetection; } set { SetProperty(ref m_EnableStripeCamerasMissingTriggerDetection, value); } }
        /// <summary>
        /// This is a plain int with no range check here, so zero or negative values are stored as
        /// given.
        /// </summary>
        private int m_NumberOfMissingTriggerAsEmergencyError;
        public int NumberOfMissingTriggerAsEmergencyError { get { return m_NumberOfMissingTriggerAsEmergencyError; } set { SetProperty(ref m_NumberOfMissingTriggerAsEmergencyError, value); } }
        /// <summary>
        /// The default is Normal instead of the enum's zero value, Lowest. An object built without
        /// loaded values therefore runs at normal priority, and the next two fields do the same.
        /// </summary>
        private ThreadPriority m_CameraThreadPriority = ThreadPriority.Normal;
        public ThreadPriority CameraThreadPriority { get { return m_CameraThreadPriority; } set { SetProperty(ref m_CameraThreadPriority, value); } }
        private ThreadPriority m_StripeCopyThreadPriority = ThreadPriority.Normal;
        public ThreadPriority StripeCopyThreadPriority { get { return m_StripeCopyThreadPriority; } set { SetProperty(ref m_StripeCopyThreadPriority, value); } }
        private ThreadPriority m_DataProcessingThreadPriority = ThreadPriority.Normal;
        public ThreadPriority DataProcessingThreadPriority { get { return m_DataProcessingThreadPriority; } set { SetProperty(ref m_DataProcessingThreadPriority, value); } }
        private bool m_CombineStripes;
        public bool CombineStripes { get { return m_CombineStripes; } set { SetProperty(ref m_CombineStripes, value); } }
        /// <summary>
        /// This starts as null, and no default pattern is set here, so readers must handle null
        /// until a value is assigned.
        /// </summary>
        private string m_BayerFilter;
        public string BayerFilter { get { return m_BayerFilter; } set { SetProperty(ref m_BayerFilter, value); } }
        /// <summary>
        /// This starts at 1, so there is one copy thread unless the value is set. Zero or negative
        /// values are not rejected here.
        /// </summary>
        private int m_CopyThreadCount = 1;
        public int CopyThreadCount { get { return m_CopyThreadCount; } set { SetProperty(ref m_CopyThreadCount, value); } }
    }
}
