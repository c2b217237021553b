using System.Collections.Generic;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace Brilato.Core.SystemSettings
{
    /// <summary>
    /// Geometry of the inspected width (DistortionOffsetSettings.xml): the TubeScan width and the
    /// side the distances are measured from, the offsets between the sled and the web, and per
    /// stripe camera its serial number and the part of the calibration bar it covers.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class DistortionOffsetSettings : NotifyPropertyChanged, ISettings, IDistortionOffsetSettings
    {
        private double m_TubeScanWidthMM;
        private bool m_MeasureFromFront;
        private double m_SledWallThicknessMM;
        private double m_InstallationOffsetMM;
        private double m_WebOffsetMM;
        private bool m_AllowWebMovement;
        private double m_StripePosOnCalibrationBarMM;
        private double m_HShift;
        private double m_CompensationFactor = 1;
        private (string sn, int calibrationLeft, int calibrationRight)[] m_CameraInfo = new (string, int, int)[0];

        public double TubeScanWidthMM { get { return m_TubeScanWidthMM; } set { SetProperty(ref m_TubeScanWidthMM, value); } }
        public bool MeasureFromFront { get { return m_MeasureFromFront; } set { SetProperty(ref m_MeasureFromFront, value); } }
        public double SledWallThicknessMM { get { return m_SledWallThicknessMM; } set { SetProperty(ref m_SledWallThicknessMM, value); } }
        public double InstallationOffsetMM { get { return m_InstallationOffsetMM; } set { SetProperty(ref m_InstallationOffsetMM, value); } }
        public double WebOffsetMM { get { return m_WebOffsetMM; } set { SetProperty(ref m_WebOffsetMM, value); } }
        public bool AllowWebMovement { get { return m_AllowWebMovement; } set { SetProperty(ref m_AllowWebMovement, value); } }
        public double StripePosOnCalibrationBarMM { get { return m_StripePosOnCalibrationBarMM; } set { SetProperty(ref m_StripePosOnCalibrationBarMM, value); } }

        /// <summary>
        /// Pixels added to a position before it is looked up in the distortion table.
        /// </summary>
        public double HShift { get { return m_HShift; } set { SetProperty(ref m_HShift, value); } }

        /// <summary>
        /// Factor applied to the millimetres the distortion table gives; 1 leaves them as they are.
        /// </summary>
        public double CompensationFactor { get { return m_CompensationFactor; } set { SetProperty(ref m_CompensationFactor, value); } }

        /// <summary>
        /// Per stripe camera, left to right: serial number and the first pixel and pixel count of
        /// its part of the calibration image.
        /// </summary>
        public (string sn, int calibrationLeft, int calibrationRight)[] CameraInfo { get { return m_CameraInfo; } set { SetProperty(ref m_CameraInfo, value); } }

        public int CameraCount => CameraInfo.Length;

        public IEnumerable<SettingsType> Types => new[] { SettingsType.DistortionOffset };
    }
}
