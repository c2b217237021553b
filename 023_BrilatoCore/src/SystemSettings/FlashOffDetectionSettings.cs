/*
 * Holds the flash-off detection settings: a black threshold, a flag and a minimum registration
 * precision. Each setter goes through SetProperty.
 */
using JalbeNix.ServiceRegistry;
using System.Collections.Generic;
using System.ComponentModel;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Inspection.Features;
using TubeContracts.Pattern;

namespace Brilato.Core.SystemSettings
{
    /// <summary>
    /// Detection of repeats taken without flash (black repeats).
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class FlashOffDetectionSettings : NotifyPropertyChanged, ISettings, IFlashOffDetectionSettings
    {
        public IEnumerable<SettingsType> Types => new[] { SettingsType.FlashOffDetection };

        /// <summary>
        /// This starts at 0, and no range is enforced here.
        /// </summary>
        private int m_BlackThreshold;
        public int BlackThreshold { get { return m_BlackThreshold; } set { SetProperty(ref m_BlackThreshold, value); } }
        private bool m_MeasureThreshold;
        public bool MeasureThreshold { get { return m_MeasureThreshold; } set { SetProperty(ref m_MeasureThreshold, value); } }
        /// <summary>
        /// This double starts at 0.0 and is not clamped in this class.
        /// </summary>
        private double m_MinRegistrationPrecision;
        public double MinRegistrationPrecision { get { return m_MinRegistrationPrecision; } set { SetProperty(ref m_MinRegistrationPrecision, value); } }
    }
}
