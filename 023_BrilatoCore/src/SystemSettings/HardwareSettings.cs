using System.Collections.Generic;
using System.Linq;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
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

        public IEnumerable<SettingsType> Types => new[] { SettingsType.Hardware };
    }
}
