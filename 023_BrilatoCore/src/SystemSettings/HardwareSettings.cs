using System.Collections.Generic;
using System.Linq;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Hardware;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace Brilato.Core.SystemSettings
{
    /// <summary>
    /// Hardware of a TubeScan system (HardwareSettings.xml): cameras, lights, relays and the
    /// controller, as the factory tool reads and sets them.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class HardwareSettings : NotifyPropertyChanged, ISettings
    {
        private int m_RelaysCount;
        private double m_StripeCameraResolutionMM;
        private string m_ControllerVersion = string.Empty;
        private int m_ExpectedCameraCount = 1;
        // 16 camera slots; "0000000000" marks an unused slot.
        private string[] m_CameraSerialNumbers = Enumerable.Repeat("0000000000", 16).ToArray();
        private bool m_HasMainBackLight;
        private bool m_HasMainBackLight2;
        private bool m_HasMainUVLight;
        private bool m_HasMirror;
        private double m_EncoderResolution_mm;
        private bool m_IsoGnd;
        private bool m_IsoV24;
        private int m_MasterIndex;

        public int RelaysCount { get { return m_RelaysCount; } set { SetProperty(ref m_RelaysCount, value); } }
        public double StripeCameraResolutionMM { get { return m_StripeCameraResolutionMM; } set { SetProperty(ref m_StripeCameraResolutionMM, value); } }
        public string ControllerVersion { get { return m_ControllerVersion; } set { SetProperty(ref m_ControllerVersion, value); } }
        public int ExpectedCameraCount { get { return m_ExpectedCameraCount; } set { SetProperty(ref m_ExpectedCameraCount, value); } }
        public string[] CameraSerialNumbers { get { return m_CameraSerialNumbers; } set { SetProperty(ref m_CameraSerialNumbers, value); } }
        public bool HasMainBackLight { get { return m_HasMainBackLight; } set { SetProperty(ref m_HasMainBackLight, value); } }
        public bool HasMainBackLight2 { get { return m_HasMainBackLight2; } set { SetProperty(ref m_HasMainBackLight2, value); } }
        public bool HasMainUVLight { get { return m_HasMainUVLight; } set { SetProperty(ref m_HasMainUVLight, value); } }
        public bool HasMirror { get { return m_HasMirror; } set { SetProperty(ref m_HasMirror, value); } }
        public double EncoderResolution_mm { get { return m_EncoderResolution_mm; } set { SetProperty(ref m_EncoderResolution_mm, value); } }
        public bool IsoGnd { get { return m_IsoGnd; } set { SetProperty(ref m_IsoGnd, value); } }
        public bool IsoV24 { get { return m_IsoV24; } set { SetProperty(ref m_IsoV24, value); } }
        public int MasterIndex { get { return m_MasterIndex; } set { SetProperty(ref m_MasterIndex, value); } }

        private bool m_TraversingCameraExpected;
        private RewinderType m_RewinderType;
        private string m_RewinderToolPath = string.Empty;
        private bool m_ShowNumPadForRewinderTool;
        private double m_TraversingCamera_EncoderResolution_mm;
        private double m_TraversingCameraSyncLedsResolution_mm;

        public bool TraversingCameraExpected { get { return m_TraversingCameraExpected; } set { SetProperty(ref m_TraversingCameraExpected, value); } }
        public RewinderType RewinderType { get { return m_RewinderType; } set { SetProperty(ref m_RewinderType, value); } }
        public string RewinderToolPath { get { return m_RewinderToolPath; } set { SetProperty(ref m_RewinderToolPath, value); } }
        public bool ShowNumPadForRewinderTool { get { return m_ShowNumPadForRewinderTool; } set { SetProperty(ref m_ShowNumPadForRewinderTool, value); } }
        public double TraversingCamera_EncoderResolution_mm { get { return m_TraversingCamera_EncoderResolution_mm; } set { SetProperty(ref m_TraversingCamera_EncoderResolution_mm, value); } }
        public double TraversingCameraSyncLedsResolution_mm { get { return m_TraversingCameraSyncLedsResolution_mm; } set { SetProperty(ref m_TraversingCameraSyncLedsResolution_mm, value); } }

        private int m_FirmwareRevision;

        /// <summary>
        /// Revision of the controller firmware; from revision 3 on the controller runs the
        /// software trigger.
        /// </summary>
        public int FirmwareRevision { get { return m_FirmwareRevision; } set { SetProperty(ref m_FirmwareRevision, value); } }

        public IEnumerable<SettingsType> Types => new[] { SettingsType.Hardware };
    }
}
