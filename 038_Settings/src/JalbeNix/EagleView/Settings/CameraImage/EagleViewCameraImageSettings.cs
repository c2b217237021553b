/*
 * Holds the settings for the traversing camera's image: colour, gain, buffer counts, pixel
 * resolution and an image stabilization object. Each property raises a change notification only
 * when its value actually changes, except Stabilization. The image size is not stored: Initialize
 * looks up the serial number service and hardware settings, then sets ImageWidth and ImageHeight
 * from the camera's sensor, or to 1600 by 1200 when the TcGuiSimulation argument is set. The
 * field-of-view values are computed from the size and Resolution_mm, so the setters of those
 * inputs also announce the dependent field-of-view properties. The stabilization object is created
 * with this instance as its parent and reads the image size back from it.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;
using JalbeNix.Serialization.Xml;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Configuration.EagleView;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace JalbeNix.EagleView.Settings.CameraImage
{
    [StoreIn(StoreIn.System)]
    public class EagleViewCameraImageSettings : NotifyPropertyChanged, IInitializableSettings, TubeContracts.Configuration.EagleView.IEagleViewCameraImage
    {
        #region Properties
        private string m_BayerFilter;
        [System.ComponentModel.DefaultValue(null)]
        public string BayerFilter
        {
            get
            {
                return this.m_BayerFilter;
            }
            set
            {
                // Null by default; strings compare by value here, so assigning an equal string
                // raises no notification.
                if (value != this.m_BayerFilter)
                {
                    m_BayerFilter = value;
                    NotifyPropertyChange("BayerFilter");
                }
            }
        }

        /// <summary>
        /// Defaults are 100 for U and 130 for V; as with the other properties, notification fires
        /// only on a real change.
        /// </summary>
        private int m_ColorSaturationU = 100;
        public int ColorSaturationU
        {
            get
            {
                return m_ColorSaturationU;
            }
            set
            {
                if (value != m_ColorSaturationU)
                {
                    m_ColorSaturationU = value;
                    NotifyPropertyChange("ColorSaturationU");
                }
            }
        }

        private int m_ColorSaturationV = 130;
        public int ColorSaturationV
        {
            get
            {
                return m_ColorSaturationV;
            }
            set
            {
                if (value != m_ColorSaturationV)
                {
                    m_ColorSaturationV = value;
                    NotifyPropertyChange("ColorSaturationV");
                }
            }
        }

        private string m_EdgeEnhancement;
        [System.ComponentModel.DefaultValue(null)]
        public string EdgeEnhancement
        {
            get
            {
                return this.m_EdgeEnhancement;
            }
            set
            {
                if (value != this.m_EdgeEnhancement)
                {
                    m_EdgeEnhancement = value;
                    NotifyPropertyChange("EdgeEnhancement");
                }
            }
        }

        /// <summary>
        /// Computed on each read as pixel count times Resolution_mm, e.g. 1200 px × 0.024 mm = 28.8
        /// mm; it is 0 until Initialize has set the height.
        /// </summary>
        public double FieldOfViewHeight_mm
        {
            get
            {
                return this.ImageHeight * this.Resolution_mm;
            }
        }

        /// <summary>
        /// Example: 1600 px × 0.024 mm = 38.4 mm.
        /// </summary>
        public double FieldOfViewWidth_mm
        {
            get
            {
                return this.ImageWidth * this.Resolution_mm;
            }
        }

        private int m_ImageHeight;

        /// <summary>
        /// Render image height (in pixels).  For presented image use HardwareSettings.ExpectedFocusVerticalSizeInPixels.
        /// </summary>
        [XmlIgnore]
        public int ImageHeight
        {
            get
            {
                return this.m_ImageHeight;
            }
            // Private and not serialized because the height comes only from Initialize;
            // FieldOfViewHeight_mm is announced too because it depends on this value.
            private set
            {
                if (value != this.m_ImageHeight)
                {
                    m_ImageHeight = value;
                    NotifyPropertyChange("ImageHeight");
                    NotifyPropertyChange("FieldOfViewHeight_mm");
                }
            }
        }

        private int m_ImagePositionCenterX;
        /// <summary>
        /// ImagePositionCenterX and MasterGainFactor carry StoreAsUser, unlike the other properties
        /// of this system-stored class.
        /// </summary>
        [StoreAsUser]
        public int ImagePositionCenterX
        {
            get
            {
                return this.m_ImagePositionCenterX;
            }
            set
            {
                if (value != this.m_ImagePositionCenterX)
                {
                    m_ImagePositionCenterX = value;
                    NotifyPropertyChange("ImagePositionCenterX");
                }
            }
        }

        private int m_ImageWidth;

        /// <summary>
        /// Image width (in pixels).  For presented image use HardwareSettings.ExpectedFocusVerticalSizeInPixels.
        /// </summary>
        [XmlIgnore]
        public int ImageWidth
        {
            get
            {
                return this.m_ImageWidth;
            }
            // Like ImageHeight, set only by Initialize, and it also announces FieldOfViewWidth_mm.
            private set
            {
                if (value != this.m_ImageWidth)
                {
                    m_ImageWidth = value;
                    NotifyPropertyChange("ImageWidth");
                    NotifyPropertyChange("FieldOfViewWidth_mm");
                }
            }
        }
        private int m_MasterGainFactor = 50;

        /// <summary>
        /// Used to control the brightness of the traversing camera, which should belong to user settings.
        /// </summary>
        [System.ComponentModel.Description("Used to control the brightness of the traversing camera, which should belong to user settings.")]
        [StoreAsUser]
        public int MasterGainFactor
        {
            get
            {
                return this.m_MasterGainFactor;
            }
            set
            {
                if (value != this.m_MasterGainFactor)
                {
                    m_MasterGainFactor = value;
                    NotifyPropertyChange("MasterGainFactor");
                }
            }
        }

        /// <summary>
        /// Default buffer counts are 16 for the driver and 4 for tube scan.
        /// </summary>
        private int m_NumberOfDriverImageBuffers = 16;
        public int NumberOfDriverImageBuffers
        {
            get
            {
                return this.m_NumberOfDriverImageBuffers;
            }
            set
            {
                if (value != this.m_NumberOfDriverImageBuffers)
                {
                    m_NumberOfDriverImageBuffers = value;
                    NotifyPropertyChange("NumberOfDriverImageBuffers");
                }
            }
        }

        private int m_NumberOfTubeScanImageBuffers = 4;
        public int NumberOfTubeScanImageBuffers
        {
            get
            {
                return this.m_NumberOfTubeScanImageBuffers;
            }
            set
            {
                if (value != this.m_NumberOfTubeScanImageBuffers)
                {
                    m_NumberOfTubeScanImageBuffers = value;
                    NotifyPropertyChange("NumberOfTubeScanImageBuffers");
                }
            }
        }

        /// <summary>
        /// Set only by Initialize; a non-null value is one of the two conditions checked by
        /// Initialized.
        /// </summary>
        private ISerialNumberService m_SerialNumberService;

        private double m_Resolution_mm = 0.024;
        public double Resolution_mm
        {
            get
            {
                return this.m_Resolution_mm;
            }
            set
            {
                if (value != this.m_Resolution_mm)
                {
                    m_Resolution_mm = value;
                    NotifyPropertyChange("Resolution_mm");
                    // A new resolution changes both field-of-view values, so both are announced
                    // along with Resolution_mm.
                    NotifyPropertyChange("FieldOfViewHeight_mm");
                    NotifyPropertyChange("FieldOfViewWidth_mm");
                }
            }
        }

        /// <summary>
        /// Created in the constructor and never replaced; the setter only copies values into it.
        /// </summary>
        private IImageStabilization m_Stabilization;

        public IImageStabilization Stabilization
        {
            get
            {
                return this.m_Stabilization;
            }
            set
            {
                // Null is ignored; otherwise the given object's values, for example from a
                // deserialized copy, are copied into the existing instance so its parent link is
                // kept, and the notification is raised whether or not any value changed.
                if (value != null)
                {
                    AuxiliaryFunctions.Reflection.AssignFromOther(value, m_Stabilization);
                    NotifyPropertyChange("Stabilization");
                }
            }
        }

        public IEnumerable<TubeContracts.Configuration.SettingsType> Types
        {
            // Builds a new one-element array on each read, naming the single settings type this
            // class provides.
            get { return new TubeContracts.Configuration.SettingsType[] 
            {
                TubeContracts.Configuration.SettingsType.EagleViewCameraImage,
            };
            }
        }

        #endregion // Properties

        #region Public methods

        public EagleViewCameraImageSettings()
        {
            // Passing this lets the stabilization object read ImageWidth and ImageHeight for its
            // derived regions.
            m_Stabilization = new nqImageStabilization(this);
        }
        /// <summary>
        /// Looked up at construction and again in Initialize; the "as" cast yields null if the
        /// registered setting is not an IHardwareSettings.
        /// </summary>
        private IHardwareSettings m_HardwareSettings = ServiceExtensions.Settings[SettingsType.Hardware] as IHardwareSettings;

        public bool Initialized
        {
            // True only when both lookups have produced objects of the expected types.
            get { return m_SerialNumberService != null && m_HardwareSettings != null; 
            }
        }

        public void Initialize()
        {
            m_SerialNumberService = ServiceExtensions.Services[ServiceType.SerialNumber] 
                as ISerialNumberService;
            m_HardwareSettings = ServiceExtensions.Settings[SettingsType.Hardware] as IHardwareSettings;

            // When no traversing camera is expected, or a lookup failed, the image size stays as
            // it was, 0 on a fresh instance.
            if (Initialized && m_HardwareSettings.TraversingCameraExpected)
            {
                // If we're simulating with the GUI, just use the default size.
                Size imageSize;
                if (AuxiliaryFunctions.CommandLineParser.Arguments.Instance["TcGuiSimulation"].IsSet)
                {
                    imageSize = new Size(1600, 1200);
                }
                else
                {
                    // The sensor size is looked up by the traversing camera's serial number from
                    // the hardware settings.
                    imageSize = m_SerialNumberService.GetSensorDimensions(
                        m_HardwareSettings.CameraSerialNumberOfTraversingCamera
                        );
                }
                // Width and height notify separately; a value equal to the current one raises
                // nothing.
                ImageWidth = imageSize.Width;
                ImageHeight = imageSize.Height;
            }
        }

        #endregion // Public Methods

    }
}
