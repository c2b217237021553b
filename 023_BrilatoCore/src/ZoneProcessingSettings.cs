using System.Collections.Generic;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace Brilato.Core
{
    /// <summary>
    /// System settings of zone processing (SettingsType.ZoneProcessing).
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class ZoneProcessingSettings : NotifyPropertyChanged, ISettings
    {
        public IEnumerable<SettingsType> Types => new SettingsType[] { SettingsType.ZoneProcessing };

        private System.Drawing.Color m_MaskColor = System.Drawing.Color.Red;
        private System.Drawing.Color m_MatrixColor = System.Drawing.Color.Blue;
        private System.Drawing.Color m_SecondaryZoneColor = System.Drawing.Color.Green;

        /// <summary>
        /// Outline colours of the no-inspection, matrix and secondary zones on the reference image.
        /// </summary>
        public System.Drawing.Color MaskColor { get { return m_MaskColor; } set { SetProperty(ref m_MaskColor, value); } }
        public System.Drawing.Color MatrixColor { get { return m_MatrixColor; } set { SetProperty(ref m_MatrixColor, value); } }
        public System.Drawing.Color SecondaryZoneColor { get { return m_SecondaryZoneColor; } set { SetProperty(ref m_SecondaryZoneColor, value); } }

        private bool m_TeachingEnabled;
        /// <summary>
        /// Whether a selected defect may be taught out from the roll map.
        /// </summary>
        public bool TeachingEnabled
        {
            get { return m_TeachingEnabled; }
            set
            {
                if (value != m_TeachingEnabled)
                {
                    m_TeachingEnabled = value;
                    NotifyPropertyChange(nameof(TeachingEnabled));
                }
            }
        }
    }
}
