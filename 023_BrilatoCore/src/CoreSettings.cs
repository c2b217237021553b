using System.Collections.Generic;
using Brilato.Core.InspectionConfig;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace Brilato.Core
{
    /// <summary>
    /// The web viewing settings of the system by name; a new instance holds the NORMAL setting.
    /// Written as WebViewingSystemSettings.xml.
    /// </summary>
    public class WebViewingSystemSettings
    {
        public nqWebViewingSettings Settings { get; set; } = new nqWebViewingSettings { { "NORMAL", new nqWebViewingSetting() } };
    }

    /// <summary>
    /// The illumination settings by name (formerly TubeBase.nqIlluminationSettings).
    /// </summary>
    public class nqIlluminationSettings : Dictionary<string, nqIlluminationSetting>
    {
    }

    /// <summary>
    /// The snapshot recording settings (formerly nqSystemSettingSnapshotRecording).
    /// </summary>
    public class SnapshotRecordingSettings
    {
    }

    /// <summary>
    /// The stripe camera settings (formerly nqSystemSettingStripeCamera).
    /// </summary>
    public class StripeCameraSettings
    {
    }

    /// <summary>
    /// The traversing camera system setting; its parts now are the EagleView settings.
    /// </summary>
    public class nqSystemSettingTraversingCamera
    {
    }

    /// <summary>
    /// A zone shape (formerly TubeBase.nqShape).
    /// </summary>
    public class nqShape
    {
    }

    /// <summary>
    /// The cylinder settings (formerly TubeBase.nqCylinderSettings).
    /// </summary>
    public class CylindersSettings
    {
    }

    /// <summary>
    /// One cylinder of the cylinder settings.
    /// </summary>
    public class nqCylinderSetting
    {
    }

    /// <summary>
    /// The calibration positions of the traversing camera.
    /// </summary>
    public class TraversingCameraCalibrationPositions
    {
    }

    /// <summary>
    /// One calibration position of the traversing camera.
    /// </summary>
    public class nqTraversingCameraCalibrationPosition
    {
    }

    /// <summary>
    /// The automatic matrix detection settings of the zone processing.
    /// </summary>
    public class AutoMatrixDetectionSettings
    {
    }

    /// <summary>
    /// The magic wand tool settings of the zone processing: how far a filled area is widened and
    /// up to which size enclosed holes are filled, in pixels.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class AutoMatrixMagicWandToolSettings : NotifyPropertyChanged, ISettings
    {
        private int m_ExpansionSizeInPixel;
        private int m_FillingHoleSizeInPixel;

        public int ExpansionSizeInPixel { get { return m_ExpansionSizeInPixel; } set { SetProperty(ref m_ExpansionSizeInPixel, value); } }
        public int FillingHoleSizeInPixel { get { return m_FillingHoleSizeInPixel; } set { SetProperty(ref m_FillingHoleSizeInPixel, value); } }

        public IEnumerable<SettingsType> Types => new[] { SettingsType.AutoMatrixMagicWandTool };
    }
}
