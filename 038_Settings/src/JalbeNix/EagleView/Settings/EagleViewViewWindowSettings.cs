/*
 * Keeps the system-stored state of the EagleView window: its position and enabled flag, the zoom
 * rectangle and zoom centre, the view and area-of-interest zoom factors, and a frame-rate limit.
 * Every setter compares with the stored value and notifies only when it changes. The two zoom
 * factors are coupled, because ViewVsAoiZoom and CanZoomOut are derived from both. Changing either
 * factor therefore announces the ratio again, and also CanZoomOut when its value flips.
 */
using System.Collections.Generic;
using System.ComponentModel;

using TubeContracts.Configuration;
using TubeContracts.Pattern;
using TubeContracts.Configuration.EagleView;
using JalbeNix.ServiceRegistry;
using TubeContracts.IO;

namespace JalbeNix.EagleView.Settings
{
    /// <summary>
    /// EagleView view window settings
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class EagleViewViewWindowSettings : NotifyPropertyChanged, ISettings, IViewWindow
    {
        #region Site

        private int m_ViewLocationX;
        private int m_ViewLocationY;
        /// <summary>
        /// The window starts enabled with both zoom factors at 1, so the ratio is initially 1 and
        /// CanZoomOut is false.
        /// </summary>
        private bool m_ViewEnabled = true;
        private double m_AoiZoom = 1;
        /// <summary>
        /// Default frame-rate limit of 2.
        /// </summary>
        private int m_MaxFps = 2;
        private double m_ViewZoom = 1;
        /// <summary>
        /// The zoom rectangle starts as an empty 0 by 0 area at the origin; nothing in this class
        /// links it to the zoom centre or the zoom factors.
        /// </summary>
        private int m_ZoomHeight;
        private int m_ZoomLeft;
        private int m_ZoomTop;
        private int m_ZoomWidth;
        /// <summary>
        /// The centre defaults to 0.5 in both directions, the middle of the image according to the
        /// ranges in the Description attributes.
        /// </summary>
        private double m_ZoomCenterX = 0.5;
        private double m_ZoomCenterY = 0.5;

        [Description("EagleView window enabled.")]
        public bool ViewEnabled
        {
            get { return m_ViewEnabled; }
            set
            {
                if (value != m_ViewEnabled)
                {
                    m_ViewEnabled = value;
                    NotifyPropertyChange("ViewEnabled");
                }
            }
        }

        [Description("X coordinate of EagleView window.")]
        public int ViewLocationX
        {
            get { return m_ViewLocationX; }
            set
            {
                if (value != m_ViewLocationX)
                {
                    m_ViewLocationX = value;
                    NotifyPropertyChange("ViewLocationX");
                }
            }
        }

        [Description("Y coordinate of EagleView window.")]
        public int ViewLocationY
        {
            get { return m_ViewLocationY; }
            set
            {
                if (value != m_ViewLocationY)
                {
                    m_ViewLocationY = value;
                    NotifyPropertyChange("ViewLocationY");
                }
            }
        }

        [Description("0: Left; 0.5: Center; 1: Right")]
        public double ZoomCenterX
        {
            get { return m_ZoomCenterX; }
            set
            {
                if (value != m_ZoomCenterX)
                {
                    m_ZoomCenterX = value;
                    NotifyPropertyChange("ZoomCenterX");
                }
            }
        }

        [Description("0: Top; 0.5: Middle; 1: Bottom")]
        public double ZoomCenterY
        {
            get { return m_ZoomCenterY; }
            set
            {
                if (value != m_ZoomCenterY)
                {
                    m_ZoomCenterY = value;
                    NotifyPropertyChange("ZoomCenterY");
                }
            }
        }

        [Description("Zoom factor for EagleView")]
        public double ViewZoom
        {
            get { return m_ViewZoom; }
            set
            {
                if (value != m_ViewZoom)
                {
                    // CanZoomOut is read before and after the change, so its notification is
                    // raised only when it actually flips.
                    var prevCanZoomOut = CanZoomOut;
                    m_ViewZoom = value;
                    NotifyPropertyChange("ViewZoom");
                    NotifyPropertyChange("ViewVsAoiZoom");
                    if (prevCanZoomOut != CanZoomOut) NotifyPropertyChange("CanZoomOut");
                }
            }
        }

        public int ZoomLeft
        {
            get { return m_ZoomLeft; }
            set
            {
                if (value != m_ZoomLeft)
                {
                    m_ZoomLeft = value;
                    NotifyPropertyChange("ZoomLeft");
                }
            }
        }

        public int ZoomTop
        {
            get { return m_ZoomTop; }
            set
            {
                if (value != m_ZoomTop)
                {
                    m_ZoomTop = value;
                    NotifyPropertyChange("ZoomTop");
                }
            }
        }

        public int ZoomWidth
        {
            get { return m_ZoomWidth; }
            set
            {
                if (value != m_ZoomWidth)
                {
                    m_ZoomWidth = value;
                    NotifyPropertyChange("ZoomWidth");
                }
            }
        }

        public int ZoomHeight
        {
            get { return m_ZoomHeight; }
            set
            {
                if (value != m_ZoomHeight)
                {
                    m_ZoomHeight = value;
                    NotifyPropertyChange("ZoomHeight");
                }
            }
        }

        /// <summary>
        /// Ratio of view zoom to area-of-interest zoom; for example, ViewZoom 2 with AoiZoom 4
        /// gives 0.5.
        /// </summary>
        public double ViewVsAoiZoom => ViewZoom / AoiZoom;

        public double AoiZoom
        {
            get { return m_AoiZoom; }
            set
            {
                if (value != m_AoiZoom)
                {
                    // Same before-and-after check as in ViewZoom, because CanZoomOut depends on
                    // both factors.
                    var prevCanZoomOut = CanZoomOut;
                    m_AoiZoom = value;
                    NotifyPropertyChange("AoiZoom");
                    NotifyPropertyChange("ViewVsAoiZoom");
                    if (prevCanZoomOut != CanZoomOut) NotifyPropertyChange("CanZoomOut");
                }
            }
        }

        /// <summary>
        /// True while the area-of-interest zoom is larger than the view zoom; with both at 1 it is
        /// false, and raising AoiZoom to 4 makes it true.
        /// </summary>
        public bool CanZoomOut => AoiZoom > ViewZoom;

        public int MaxFps
        {
            get { return m_MaxFps; }
            set
            {
                if (value != m_MaxFps)
                {
                    m_MaxFps = value;
                    NotifyPropertyChange("MaxFps");
                }
            }
        }

        #endregion // Site

        #region ISettings Members

        public IEnumerable<SettingsType> Types
        {
            // Registers under the single settings type EagleViewViewWindow.
            get { yield return SettingsType.EagleViewViewWindow; }
        }

        #endregion // ISettings Members
    }
}
