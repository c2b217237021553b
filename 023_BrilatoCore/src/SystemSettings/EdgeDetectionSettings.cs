/*
 * Holds the gray value profile edge detection parameters. Only FilterType and
 * MinimumGradientPerEdgePixel go through SetProperty. ColorChannel and EdgeDetectionMethod are
 * plain auto-properties.
 */
using JalbeNix.ServiceRegistry;
using System.Collections.Generic;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace Brilato.Core.SystemSettings
{
    /// <summary>
    /// Edge detection parameters of the gray value profile; colour channel and precise method are fixed.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class EdgeDetectionSettings : NotifyPropertyChanged, ISettings, IEdgeDetectionSettings
    {
        public IEnumerable<SettingsType> Types => new[] { SettingsType.EdgeDetection };

        /// <summary>
        /// ColorChannel and EdgeDetectionMethod skip SetProperty and start at their enums' zero
        /// values.
        /// </summary>
        public GrayValueProfileChannelIndex ColorChannel { get; set; }
        public GrayValueProfilePreciseEdgeDetectionMethod EdgeDetectionMethod { get; set; }
        private GrayValueProfileFilterType m_FilterType;
        public GrayValueProfileFilterType FilterType { get { return m_FilterType; } set { SetProperty(ref m_FilterType, value); } }
        /// <summary>
        /// This starts at 0, and nothing here checks it, so negative values are stored as given.
        /// </summary>
        private int m_MinimumGradientPerEdgePixel;
        public int MinimumGradientPerEdgePixel { get { return m_MinimumGradientPerEdgePixel; } set { SetProperty(ref m_MinimumGradientPerEdgePixel, value); } }
    }
}
