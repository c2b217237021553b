using System.Globalization;
using System.IO;
using AuxiliaryFunctions.IO;

namespace TS_Factory_Settings
{
    /// <summary>
    /// Fixed data of the factory tool: scan modes, installed TubeScan versions and the paths of
    /// the TubeScan configuration files.
    /// </summary>
    public static class Base_Data
    {
        public enum ETubeScanMode
        {
            NORMAL,
            REFLECTIVE,
            REFLECTIVE_BRIGHTFIELD
        }

        public enum EInstalledTubeScanVersion
        {
            VOlder,
            V70,
            V71,
            V72,
            V73
        }

        /// <summary>
        /// Camera groups on the calibration tab (groupCamera1..3).
        /// </summary>
        public const int MaxCameraCount = 3;

        public const string KeyLicenseExpiryDate = "Expiry date:";

        public static string DecSeparator => CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

        public static string PathRENLATIXConfig => Directories.PathConfig;
        public static string PathInitFile => Path.Combine(PathRENLATIXConfig, "init.xml");
        public static string PathSystemSettingsFile => Path.Combine(PathRENLATIXConfig, "SystemSettings.xml");
        public static string PathHardwareSettingsFile => Path.Combine(PathRENLATIXConfig, "HardwareSettings.xml");
        public static string PathScanModeInspectionSettingsFile => Path.Combine(PathRENLATIXConfig, "ScanModeInspectionSettings.xml");
    }
}
