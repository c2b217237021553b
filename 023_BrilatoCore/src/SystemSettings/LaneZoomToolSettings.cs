/*
 * Holds three stored values of the lane zoom tool window: the initial zoom size in pixels, the
 * window size and the lane separator opacity. Each is set through SetProperty so that it raises a
 * change notification, and nothing is derived from them.
 */
using JalbeNix.ServiceRegistry;
using System.Collections.Generic;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace Brilato.Core.SystemSettings
{
    /// <summary>
    /// Settings of the lane zoom tool window.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class LaneZoomToolSettings : NotifyPropertyChanged, ISettings, ILaneZoomToolConfiguration
    {
        /// <summary>
        /// Names the one settings type this object serves.
        /// </summary>
        public IEnumerable<SettingsType> Types => new[] { SettingsType.LaneZoomTool };

        private int m_InitialZoomSizeInPixel;
        public int InitialZoomSizeInPixel { get { return m_InitialZoomSizeInPixel; } set { SetProperty(ref m_InitialZoomSizeInPixel, value); } }
        private int m_WindowSize;
        public int WindowSize { get { return m_WindowSize; } set { SetProperty(ref m_WindowSize, value); } }
        private double m_LaneSeparatorOpacity;
        public double LaneSeparatorOpacity { get { return m_LaneSeparatorOpacity; } set { SetProperty(ref m_LaneSeparatorOpacity, value); } }
    }
}
