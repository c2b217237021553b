using System.Collections.Generic;
using System.ComponentModel;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.IO;

namespace Brilato.Core.InspectionConfig
{
    // Each group is one setting and its container, which holds the settings by name (the stored
    // entries are string-keyed pairs, see StandardXMLTypeMapping).

    /// <summary>
    /// The user settings of a job (init file); formerly TubeBase.nqUserSettings.
    /// </summary>
    public class nqUserSettings
    {
        /// <summary>
        /// Name of the web viewing setting of WebViewingSystemSettings the job uses.
        /// </summary>
        public string WebViewingSettingKeyName { get; set; }
    }

    /// <summary>
    /// How the live image of the web is shown.
    /// </summary>
    public class nqWebViewingSetting
    {
        public bool MirrorLeftRight { get; set; }

        public bool MirrorUpDown { get; set; }

        public bool RotateLiveImage { get; set; }

        public bool InvertEncoderDirection { get; set; }
    }

    public class nqWebViewingSettings : Dictionary<string, nqWebViewingSetting>
    {
    }

    public class nqLightInspectionSetting
    {
    }

    public class nqLightInspectionSettings : Dictionary<string, nqLightInspectionSetting>
    {
    }

    public class nqColorInspectionSetting
    {
    }

    public class nqColorInspectionSettings : Dictionary<string, nqColorInspectionSetting>
    {
    }

    public class nqDefectInspectionSetting
    {
    }

    public class nqDefectInspectionSettings : Dictionary<string, nqDefectInspectionSetting>
    {
    }

    public class nqHRDefectInspectionSetting
    {
    }

    public class nqHRDefectInspectionSettings : Dictionary<string, nqHRDefectInspectionSetting>
    {
    }

    /// <summary>
    /// Sharpening of the strobe view: strength and filter width.
    /// </summary>
    public class nqSharpenVisualSetting
    {
        public double Amount { get; set; }

        public double Width { get; set; }
    }

    /// <summary>
    /// The sharpening sets by name; Amount and Width are those of the selected set.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class SharpenVisualSettings : Dictionary<string, nqSharpenVisualSetting>, ISettings
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public IEnumerable<SettingsType> Types => new[] { SettingsType.SharpenVisual };

        private string m_SelectedSettingsKey = "NORMAL";

        public string SelectedSettingsKey
        {
            get { return m_SelectedSettingsKey; }
            set
            {
                m_SelectedSettingsKey = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedSettingsKey)));
            }
        }

        public double Amount => this[SelectedSettingsKey].Amount;

        public double Width => this[SelectedSettingsKey].Width;
    }

    public class nqIlluminationSetting : TubeContracts.Hardware.IIlluminationSettings
    {
        public bool FrontLightEnabled { get; set; }
        public System.TimeSpan FrontLightFlashDelay { get; set; }
        public System.TimeSpan FrontLightFlashDuration { get; set; }

        /// <summary>
        /// The longest flash the front light may be given.
        /// </summary>
        public System.TimeSpan FrontLightMaxDuration { get; set; }
        public bool UVLightEnabled { get; set; }
        public System.TimeSpan UVLightFlashDelay { get; set; }
        public System.TimeSpan UVLightFlashDuration { get; set; }
        public bool BackLight1Enabled { get; set; }
        public System.TimeSpan BackLight1FlashDelay { get; set; }
        public System.TimeSpan BackLight1FlashDuration { get; set; }
        public bool BackLight2Enabled { get; set; }
        public System.TimeSpan BackLight2FlashDelay { get; set; }
        public System.TimeSpan BackLight2FlashDuration { get; set; }
        public System.TimeSpan ExposureTimeOffset { get; set; }
    }
}
