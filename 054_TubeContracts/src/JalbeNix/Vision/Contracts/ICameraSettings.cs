using System.Drawing;
using JalbeNix.Vision.Data;
using JalbeNix.Vision.Settings;

namespace JalbeNix.Vision.Contracts
{
    /// <summary>
    /// Full camera settings: writable device values plus file persistence and sensor geometry.
    /// </summary>
    public interface ICameraSettings : IWriteableCameraDeviceSettings
    {
        #region Properties

        Size SensorSize { get; }

        Point SensorShift { get; }

        string SettingsFileExtension { get; }
        int ShutterModeIndex { get; }

        /// <summary>
        /// Gets the aoi calculator.
        /// </summary>
        /// <value>The aoi calculator.</value>
        AoiCalculator AoiCalculator { get; }

        /// <summary>
        /// Gets the default name of the file.
        /// </summary>
        /// <value>
        /// The default name of the file.
        /// </value>
        string DefaultFileName { get; }

        /// <summary>
        /// Gets the current name of the settings file in use.
        /// </summary>
        /// <value>
        /// The current name of the settings file in use.
        /// </value>
        string CurrentSettingsFileInUse { get; }

        string FileSuffix { get; set; }

        #endregion

        #region Public Methods

        void Save();
        void Save(string fileName);
        void Load(string fileName);
        void Reload();
        /// <summary>
        /// realHeight returns the height actually applied, which may differ from desiredHeight.
        /// </summary>
        void ApplyAoi(int desiredHeight, int verticalOffset, out int realHeight);

        #endregion

        IAoiSettings AoiSettings { get; set; }

        /// <summary>
        /// Gets the parameter status.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        ParameterInfo<double> GetParameterStatus(string parameterName);
        /// <summary>
        /// A copy of the settings that other settings objects can Assign from.
        /// </summary>
        IAssignableCameraSettings Proxy { get; }


    }
}
