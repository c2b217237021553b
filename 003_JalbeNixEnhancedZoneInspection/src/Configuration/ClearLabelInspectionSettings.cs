/*
 * Holds the system-stored settings for clear label (missing label) inspection. These are an on/off
 * switch plus horizontal and vertical dilation and erosion radii, kept separately for the live
 * image and the reference image. Every setter stores a new value only when it differs from the
 * current one and then raises PropertyChanged with the property's own name, so bound views refresh
 * only on real changes. Each radius setter first passes the value through
 * LimitErosionDilationRadius, so both the comparison and the stored field use the limited value.
 * All eight radii start at 10, and detection starts disabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using AuxiliaryFunctions;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Configuration.Inspection;
using TubeContracts.IO;

namespace JalbeNix.EnhancedZoneInspection.Configuration
{
    /// <summary>
    /// Clear label inspection settings.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class ClearLabelInspectionSettings : ISettings, IClearLabelInspectionSettings
    {
        /// <summary>
        /// Reports the single settings category this object belongs to; a new one-element array is
        /// built on each read.
        /// </summary>
        public IEnumerable<SettingsType> Types
        {
            get
            {
                return new[] { SettingsType.ClearLabelInspection };
            }
        }

        /// <summary>
        /// If set, missing labels are automatically detected.
        /// </summary>
        [Description("If set, missing label detection is enabled.")]
        public bool IsEnabled
        {
            get { return m_isEnabled; }
            set
            {
                // Assigning the current value returns early, so no PropertyChanged is raised for
                // it.
                if (value != m_isEnabled)
                {
                    m_isEnabled = value;
                    NotifyPropertyChange();
                }
            }
        }

        /// <summary>
        /// Horizontal dilation radius for live image.
        /// </summary>
        [Description("Horizontal dilation radius for live image.")]
        public int LiveImageDilationRadiusX
        {
            get
            {
                return m_LiveImageDilationRadiusX;
            }
            set
            {
                // The value is limited before the comparison, so the field never holds the raw
                // input. An input whose limited form equals the stored radius raises no
                // notification.
                value = LimitErosionDilationRadius(value);
                if (m_LiveImageDilationRadiusX != value)
                {
                    m_LiveImageDilationRadiusX = value;
                    NotifyPropertyChange();
                }
            }
        }

        /// <summary>
        /// Vertical dilation radius for live image.
        /// </summary>
        [Description("Vertical dilation radius for live image.")]
        public int LiveImageDilationRadiusY
        {
            get
            {
                return m_LiveImageDilationRadiusY;
            }
            set
            {
                value = LimitErosionDilationRadius(value);
                if (m_LiveImageDilationRadiusY != value)
                {
                    m_LiveImageDilationRadiusY = value;
                    NotifyPropertyChange();
                }
            }
        }

        /// <summary>
        /// Horizontal erosion radius for live image.
        /// </summary>
        [Description("Horizontal erosion size for live image.")]
        public int LiveImageErosionRadiusX
        {
            get
            {
                return m_LiveImageErosionRadiusX;
            }
            set
            {
                value = LimitErosionDilationRadius(value);
                if (m_LiveImageErosionRadiusX != value)
                {
                    m_LiveImageErosionRadiusX = value;
                    NotifyPropertyChange();
                }
            }
        }

        /// <summary>
        /// Vertical erosion radius for live image.
        /// </summary>
        [Description("Vertical erosion size for live image.")]
        public int LiveImageErosionRadiusY
        {
            get
            {
                return m_LiveImageErosionRadiusY;
            }
            set
            {
                value = LimitErosionDilationRadius(value);
                if (m_LiveImageErosionRadiusY != value)
                {
                    m_LiveImageErosionRadiusY = value;
                    NotifyPropertyChange();
                }
            }
        }

        #region Reference Settings

        /// <summary>
        /// Horizontal dilation radius for reference image.
        /// </summary>
        [Description("Horizontal dilation size for reference image.")]
        public int ReferenceImageDilationRadiusX
        {
            // Reference image radii follow the same limit-then-compare pattern as the live image
            // radii but use their own fields, so the two sets can hold different values.
            get
            {
                return m_ReferenceImageDilationRadiusX;
            }
            set
            {
                value = LimitErosionDilationRadius(value);
                if (m_ReferenceImageDilationRadiusX != value)
                {
                    m_ReferenceImageDilationRadiusX = value;
                    NotifyPropertyChange();
                }
            }
        }

        /// <summary>
        /// Vertical dilation radius for reference image.
        /// </summary>
        [Description("Vertical dilation size for reference image.")]
        public int ReferenceImageDilationRadiusY
        {
            get
            {
                return m_ReferenceImageDilationRadiusY;
            }
            set
            {
                value = LimitErosionDilationRadius(value);
                if (m_ReferenceImageDilationRadiusY != value)
                {
                    m_ReferenceImageDilationRadiusY = value;
                    NotifyPropertyChange();
                }
            }
        }

        /// <summary>
        /// Horizontal erosion radius for reference image.
        /// </summary>
        [Description("Horizontal erosion size for reference image.")]
        public int ReferenceImageErosionRadiusX
        {
            get
            {
                return m_ReferenceImageErosionRadiusX;
            }
            set
            {
                value = LimitErosionDilationRadius(value);
                if (value != m_ReferenceImageErosionRadiusX)
                {
                    m_ReferenceImageErosionRadiusX = value;
                    NotifyPropertyChange();
                }
            }
        }

        /// <summary>
        /// Vertical erosion radius for reference image.
        /// </summary>
        [Description("Vertical erosion size for reference image.")]
        public int ReferenceImageErosionRadiusY
        {
            get
            {
                return m_ReferenceImageErosionRadiusY;
            }
            set
            {
                value = LimitErosionDilationRadius(value);
                if (value != m_ReferenceImageErosionRadiusY)
                {
                    m_ReferenceImageErosionRadiusY = value;
                    NotifyPropertyChange();
                }
            }
        }
        #endregion
        /// <summary>
        /// Shared by all eight radius setters: it hands the radius to AuxMath.LimitValue with 0 as
        /// the lower bound and 20 as the upper bound.
        /// </summary>
        private static int LimitErosionDilationRadius(int radius)
        {
            // The upper bound is defined only here, so changing it changes the allowed range of
            // all eight radius properties at once.
            const int maxErosionDilationRadius = 20;
            return AuxMath.LimitValue(radius, 0, maxErosionDilationRadius);
        }

        #region INotifyPropertyChanged
        /// <summary>
        /// Initialising the event with an empty delegate gives it a handler from construction, so
        /// raising it works even before anyone subscribes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// CallerMemberName fills propertyName with the calling member's name. A call from the
        /// LiveImageErosionRadiusY setter therefore reports "LiveImageErosionRadiusY", and a call
        /// from any other member without an argument would report that member's name.
        /// </summary>
        protected void NotifyPropertyChange([CallerMemberName] String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Defaults to false, so missing label detection is off until it is enabled.
        /// </summary>
        private bool m_isEnabled;

        /// <summary>
        /// The default of 10 lies inside the 0 to 20 bounds. Field initialisers bypass the setters,
        /// so these defaults are never passed through LimitErosionDilationRadius.
        /// </summary>
        private int m_ReferenceImageDilationRadiusX = 10;
        private int m_ReferenceImageDilationRadiusY = 10;
        private int m_ReferenceImageErosionRadiusX = 10;
        private int m_ReferenceImageErosionRadiusY = 10;

        /// <summary>
        /// Live image radii start at the same defaults as the reference image radii.
        /// </summary>
        private int m_LiveImageDilationRadiusX = 10;
        private int m_LiveImageDilationRadiusY = 10;
        private int m_LiveImageErosionRadiusX = 10;
        private int m_LiveImageErosionRadiusY = 10;
    }
}
