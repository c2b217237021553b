/*
 * Holds the camera buffer overload settings as four properties whose setters all go through
 * SetProperty of the NotifyPropertyChanged base, and reports one settings type through Types.
 */
using JalbeNix.ServiceRegistry;
using JalbeNix.Vision.Contracts;
using System.Collections.Generic;
using System.ComponentModel;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace Brilato.Core.SystemSettings
{
    /// <summary>
    /// How camera buffer overloads are handled.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class CameraBufferOverloadHandlerSettings : NotifyPropertyChanged, ISettings, IOverloadHandlerSettings
    {
        /// <summary>
        /// A new one-element array is built on every read, so no caller can change a list that
        /// another caller holds.
        /// </summary>
        public IEnumerable<SettingsType> Types => new[] { SettingsType.CameraBufferOverloadHandler };

        private bool m_DriverSkipOverloadFramesEnabled;
        public bool DriverSkipOverloadFramesEnabled { get { return m_DriverSkipOverloadFramesEnabled; } set { SetProperty(ref m_DriverSkipOverloadFramesEnabled, value); } }
        /// <summary>
        /// The value is stored as given, and nothing here checks its range, so zero or negative
        /// counts reach the readers unchanged.
        /// </summary>
        private int m_CheckOverloadStatusEverySoManyStripes;
        public int CheckOverloadStatusEverySoManyStripes { get { return m_CheckOverloadStatusEverySoManyStripes; } set { SetProperty(ref m_CheckOverloadStatusEverySoManyStripes, value); } }
        /// <summary>
        /// The value is not clamped here, so any double, including one outside 0 to 100, is kept.
        /// </summary>
        private double m_MaximumCameraBufferFillStatusPercentageBeforeStopProcessingImages;
        public double MaximumCameraBufferFillStatusPercentageBeforeStopProcessingImages { get { return m_MaximumCameraBufferFillStatusPercentageBeforeStopProcessingImages; } set { SetProperty(ref m_MaximumCameraBufferFillStatusPercentageBeforeStopProcessingImages, value); } }
        private int m_MaximumNumberOfRequestsInUseBeforeStartProcessingImagesAgain;
        public int MaximumNumberOfRequestsInUseBeforeStartProcessingImagesAgain { get { return m_MaximumNumberOfRequestsInUseBeforeStartProcessingImagesAgain; } set { SetProperty(ref m_MaximumNumberOfRequestsInUseBeforeStartProcessingImagesAgain, value); } }
    }
}
