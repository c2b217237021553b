/*
 * Plain containers for black level, gain and full camera settings, each able to take its values
 * from another instance. AssignableCameraSettings.Assign passes Reflection.AssignFromOther the
 * names of its two nested settings, then assigns those nested objects into the instances it
 * already owns. This keeps references to BlackLevelSettings and GainSettings the same across an
 * assign.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using AuxiliaryFunctions;
using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.Data;

namespace JalbeNix.Vision.Settings
{
    public class AssignableBlackLevelSettings : AssignableSettingsBase, IBlackLevelSettings
    {
        public bool AutoModeEnabled { get; set; }
        public double Offset { get; set; }
    }

    public class AssignableGainSettings : AssignableSettingsBase, IGainSettings
    {
        public int MasterGain { get; set; }
        public bool BoostEnabled { get; set; }
        public int RedGain { get; set; }
        public int GreenGain { get; set; }
        public int BlueGain { get; set; }
    }

    public class AssignableCameraSettings : IAssignableCameraSettings, IWriteableCameraDeviceSettings
    {
        /// <summary>
        /// Only this constructor sets the nested objects, which keeps the casts to the concrete
        /// types in Assign valid.
        /// </summary>
        public AssignableCameraSettings()
        {
            BlackLevelSettings = new AssignableBlackLevelSettings();
            GainSettings = new AssignableGainSettings();
        }

        public double ColorSaturationByMatrixCalculation { get; set; } = 2;

        #region ICameraSettings
        public Rectangle Aoi { get; set; }

        public bool MirrorUpDown { get; set; }
        public bool MirrorLeftRight { get; set; }
        /// <summary>
        /// XmlSerializer skips the TimeSpan and writes ExposureTimeTicks instead; for example, 10
        /// ms is stored as 100000 ticks.
        /// </summary>
        [XmlIgnore]
        public TimeSpan ExposureTime
        {
            get { return TimeSpan.FromTicks(ExposureTimeTicks); }
            set { ExposureTimeTicks = value.Ticks; }
        }
        public long ExposureTimeTicks { get; set; }
        public IBlackLevelSettings BlackLevelSettings { get; private set; }
        public IGainSettings GainSettings { get; private set; }
        public bool ExternalTriggerIsEnabled { get; set; }
        public HardwareDefinitionEntry ShutterMode { get; set; }
        public ColorSaturationUVParameter ColorSaturationUVChannelBased { get; set; }
        public double FrameRate { get; set; }
        public HardwareDefinitionEntry BayerDefinition { get; set; }
        public bool ApplyMirroringOnCamera { get; set; }
        public double DigitalGain { get; set; }
        public HardwareDefinitionEntry ColorProcessingMode { get; set; }

        #endregion

        #region IAssignable

        /// <summary>
        /// other must also implement IWriteableCameraDeviceSettings, or the cast throws
        /// InvalidCastException.
        /// </summary>
        public void Assign(IAssignableCameraSettings other)
        {
            Reflection.AssignFromOther(other, this, nameof(BlackLevelSettings), nameof(GainSettings));
            (BlackLevelSettings as AssignableBlackLevelSettings).Assign(((IWriteableCameraDeviceSettings)other).BlackLevelSettings);
            (GainSettings as AssignableGainSettings).Assign(((IWriteableCameraDeviceSettings)other).GainSettings);
        }

        #endregion
    }
}
