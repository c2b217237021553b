using System.Collections.Generic;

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

    public class nqSharpenVisualSetting
    {
    }

    public class SharpenVisualSettings : Dictionary<string, nqSharpenVisualSetting>
    {
    }

    public class nqIlluminationSetting
    {
        public System.TimeSpan FrontLightFlashDuration { get; set; }
    }
}
