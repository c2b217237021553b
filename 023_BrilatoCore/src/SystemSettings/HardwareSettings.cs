/*
 * Holds the hardware description as properties whose setters go through SetProperty. From those
 * values it derives camera counts, serial lookups and the encoder pulse limit.
 * NumberOfStripeCamerasExpected subtracts the traversing camera from ExpectedCameraCount, and that
 * count then indexes the traversing camera's serial in CameraSerialNumbers. MasterIndex picks the
 * master's serial from the same array. Clone uses Reflection.AssignFromOther and then gives the
 * copy its own serial array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AuxiliaryFunctions;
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
    public class HardwareSettings : NotifyPropertyChanged, ISettings, IHardwareSettings, ICloneable
    {
        /// <summary>
        /// This starts at 0, and the class does not check it against any other value.
        /// </summary>
        private int m_RelaysCount;
        private double m_StripeCameraResolutionMM;
        /// <summary>
        /// ControllerVersion and RewinderToolPath start as empty strings, not null.
        /// </summary>
        private string m_ControllerVersion = string.Empty;
        /// <summary>
        /// This starts at 1, so the derived counts below see one camera before any value is loaded.
        /// </summary>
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
        /// <summary>
        /// This starts at 0 and is used directly as an index into CameraSerialNumbers by
        /// CameraSerialNumberOfMaster.
        /// </summary>
        private int m_MasterIndex;

        public int RelaysCount { get { return m_RelaysCount; } set { SetProperty(ref m_RelaysCount, value); } }
        public double StripeCameraResolutionMM { get { return m_StripeCameraResolutionMM; } set { SetProperty(ref m_StripeCameraResolutionMM, value); } }
        public string ControllerVersion { get { return m_ControllerVersion; } set { SetProperty(ref m_ControllerVersion, value); } }
        public int ExpectedCameraCount { get { return m_ExpectedCameraCount; } set { SetProperty(ref m_ExpectedCameraCount, value); } }
        /// <summary>
        /// The setter stores the array reference as given, without enforcing its length of 16.
        /// Changing an element in place does not go through SetProperty.
        /// </summary>
        public string[] CameraSerialNumbers { get { return m_CameraSerialNumbers; } set { SetProperty(ref m_CameraSerialNumbers, value); } }
        public bool HasMainBackLight { get { return m_HasMainBackLight; } set { SetProperty(ref m_HasMainBackLight, value); } }
        public bool HasMainBackLight2 { get { return m_HasMainBackLight2; } set { SetProperty(ref m_HasMainBackLight2, value); } }
        public bool HasMainUVLight { get { return m_HasMainUVLight; } set { SetProperty(ref m_HasMainUVLight, value); } }
        public bool HasMirror { get { return m_HasMirror; } set { SetProperty(ref m_HasMirror, value); } }
        public double EncoderResolution_mm { get { return m_EncoderResolution_mm; } set { SetProperty(ref m_EncoderResolution_mm, value); } }
        public bool IsoGnd { get { return m_IsoGnd; } set { SetProperty(ref m_IsoGnd, value); } }
        public bool IsoV24 { get { return m_IsoV24; } set { SetProperty(ref m_IsoV24, value); } }
        public int MasterIndex { get { return m_MasterIndex; } set { SetProperty(ref m_MasterIndex, value); } }

        /// <summary>
        /// This flag decides whether NumberOfStripeCamerasExpected takes one camera off
        /// ExpectedCameraCount.
        /// </summary>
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

        /// <summary>
        /// The I2C frequency starts at 60, the only non-zero default among these fields apart from
        /// the multiplier below.
        /// </summary>
        private int m_I2CFrequencyKHz = 60;
        private int m_TraversingCameraWaitForNextImageTimeout_ms;
        private bool m_UseDefaultScreenPixelDensity;
        /// <summary>
        /// The multiplier starts at 1, so it has no effect until it is set.
        /// </summary>
        private double m_StripeCamera_EncoderResolution_multiplier = 1;
        private int m_I2CRegisterAddress;
        private bool m_HasMainFrontLight;
        private double m_SoftwareTriggerSpeed;
        private bool m_SoftwareTrigger;
        private bool m_IsCPCamera;
        private int m_ControllerMultiplier;

        public int I2CFrequencyKHz { get { return m_I2CFrequencyKHz; } set { SetProperty(ref m_I2CFrequencyKHz, value); } }
        public int TraversingCameraWaitForNextImageTimeout_ms { get { return m_TraversingCameraWaitForNextImageTimeout_ms; } set { SetProperty(ref m_TraversingCameraWaitForNextImageTimeout_ms, value); } }
        public bool UseDefaultScreenPixelDensity { get { return m_UseDefaultScreenPixelDensity; } set { SetProperty(ref m_UseDefaultScreenPixelDensity, value); } }
        public double StripeCamera_EncoderResolution_multiplier { get { return m_StripeCamera_EncoderResolution_multiplier; } set { SetProperty(ref m_StripeCamera_EncoderResolution_multiplier, value); } }
        public int I2CRegisterAddress { get { return m_I2CRegisterAddress; } set { SetProperty(ref m_I2CRegisterAddress, value); } }
        public bool HasMainFrontLight { get { return m_HasMainFrontLight; } set { SetProperty(ref m_HasMainFrontLight, value); } }
        public double SoftwareTriggerSpeed { get { return m_SoftwareTriggerSpeed; } set { SetProperty(ref m_SoftwareTriggerSpeed, value); } }
        public bool SoftwareTrigger { get { return m_SoftwareTrigger; } set { SetProperty(ref m_SoftwareTrigger, value); } }
        public bool IsCPCamera { get { return m_IsCPCamera; } set { SetProperty(ref m_IsCPCamera, value); } }
        public int ControllerMultiplier { get { return m_ControllerMultiplier; } set { SetProperty(ref m_ControllerMultiplier, value); } }

        /// <summary>
        /// ExpectedCameraCount counts all cameras, the traversing camera included; it has the
        /// highest camera ID and its serial follows those of the stripe cameras.
        /// </summary>
        public int FullNumberOfCamerasExpected => ExpectedCameraCount;
        /// <summary>
        /// With an ExpectedCameraCount of 5 and a traversing camera, this gives 4; without one it
        /// gives 5. A count of 0 with a traversing camera gives -1, because nothing here guards
        /// against it.
        /// </summary>
        public int NumberOfStripeCamerasExpected => ExpectedCameraCount - (TraversingCameraExpected ? 1 : 0);
        /// <summary>
        /// This looks up the slot right after the stripe cameras, so 4 stripe cameras give index 4,
        /// the fifth serial, which may still be "0000000000". Because ElementAtOrDefault is used,
        /// an index that is negative or past the array end returns null instead of throwing.
        /// </summary>
        public string CameraSerialNumberOfTraversingCamera => CameraSerialNumbers.ElementAtOrDefault(NumberOfStripeCamerasExpected);
        /// <summary>
        /// Unlike the line above, this indexes the array directly, so a MasterIndex outside the
        /// array throws IndexOutOfRangeException.
        /// </summary>
        public string CameraSerialNumberOfMaster => CameraSerialNumbers[MasterIndex];

        /// <summary>
        /// The stripe height register holds 10 bits on controllers from firmware revision 3 on
        /// (FPGA V3), 8 bits before.
        /// </summary>
        public int MaxEncoderPulses => FirmwareRevision >= 3 ? 0x3FF : 0xFF;

        /// <summary>
        /// A fresh one-element array is returned on each read.
        /// </summary>
        public IEnumerable<SettingsType> Types => new[] { SettingsType.Hardware };

        /// <summary>
        /// After Reflection.AssignFromOther, CameraSerialNumbers is replaced by a shallow copy made
        /// with Array.Clone. Changing an element on the clone therefore leaves this instance's
        /// array untouched. The strings can be shared because strings are immutable.
        /// </summary>
        public object Clone()
        {
            var clone = new HardwareSettings();
            Reflection.AssignFromOther(this, clone);
            clone.CameraSerialNumbers = (string[])CameraSerialNumbers.Clone();
            return clone;
        }
    }
}
