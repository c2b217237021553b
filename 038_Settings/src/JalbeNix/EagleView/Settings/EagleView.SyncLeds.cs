/*
 * Holds the system-stored settings that locate the four sync LEDs and the stripe search window
 * used to find them, and converts between millimetres and camera pixels. Millimetre values are
 * stored, and pixel values are derived on read by dividing by the hardware's stripe camera
 * resolution. LED X positions come from the per-LED pixel offsets in the scan mode inspection
 * settings. Initialize must run once the settings service holds the hardware, stripe camera and
 * scan mode inspection settings. Until then the search setters skip their limits, and the pixel
 * properties, X_mm and PositionsValid cannot be read. Changes to the hardware resolution or the
 * sensor width are passed on as change notifications for the properties that depend on them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using AuxiliaryFunctions;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Configuration.EagleView;
using TubeContracts.Hardware;
using TubeContracts.IO;
using TubeContracts.Pattern;
using IScanModeInspectionSetting = TubeContracts.Configuration.IScanModeInspectionSetting;

namespace JalbeNix.EagleView.Settings
{
    #region EagleViewSyncLedsSettings

    /// <summary>
    /// Settings for the phase correlation sync led element: determines the location of 
    /// phase correlation stripe signals relative to the illumination (LED) signals.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class EagleViewSyncLedsSettings : NotifyPropertyChanged, IInitializableSettings, ISyncLeds
    {
        /// <summary>
        /// Each event starts with an empty delegate, so the setters can invoke it without a null
        /// check even when nobody has subscribed.
        /// </summary>
        public event Action SearchStart_mm_Changed = delegate { };
        public event Action SearchWidth_mm_Changed = delegate { };
        public event Action BrightnessThresholdChanged = delegate { };
        public event Action SyncLedOffsetAveragingElementCountChanged = delegate { };
        public event Action LedsLocationsChanged = delegate { };

        /// <summary>
        /// Buffer reused by BrightnessThreshold: every read overwrites these four bytes and returns
        /// this same array instance, so a caller holding an earlier result sees it change on the
        /// next read.
        /// </summary>
        private readonly byte[] m_brightnessThreshold = new byte[4];
        private byte m_LedsSearchBrightnessThreshold = 128;
        private double m_SearchStart_mm;
        /// <summary>
        /// Default search window width of 16 mm; it is stored in millimetres, so its pixel count
        /// depends on the camera resolution.
        /// </summary>
        private double m_SearchWidth_mm = 16;
        private int m_StripeShowLeftPosition;
        /// <summary>
        /// The default weight of 0.5 places each threshold halfway between the off and on
        /// brightness of its LED.
        /// </summary>
        private double m_MaxOffVsMinOnBrightnessWeight = 0.5;
        private bool m_SyncLedOrientationInvert;
        private bool m_SyncLedStripeInvert;
        /// <summary>
        /// Starts at 1, the smallest value the setter accepts.
        /// </summary>
        private int m_SyncLedOffsetAveragingElementCount = 1;
        private int[] _ledX = new int[4];
        private int[] _ledY = new int[4];
        /// <summary>
        /// Per-LED defaults are off brightness 60 and on brightness 255 for each of the four LEDs;
        /// BrightnessThreshold reads indices 0 to 3, so replacement arrays need at least four
        /// entries.
        /// </summary>
        private byte[] _ledMaxOffBrightness = new byte[] { 60, 60, 60, 60 };
        private byte[] _ledMinOnBrightness = new byte[] { 255, 255, 255, 255 };

        #region Constructor(s)

        /// <summary>
        /// Public parameterless constructor, as XmlSerializer requires; fields keep their
        /// initializer defaults, and the links to the other settings stay null until Initialize.
        /// </summary>
        public EagleViewSyncLedsSettings()
        {
        }

        #endregion

        #region LED offsets

        /// <summary>
        /// Still a settable array property, but X_mm and PositionsValid read
        /// TraversingCameraSyncLedOffsetX from the scan mode inspection settings instead of this
        /// array.
        /// </summary>
        [Obsolete("Use 'TraversingCameraSyncLedOffsetX' in ScanModeInspectionSettings")]
        public int[] LedX
        {
            get { return _ledX; }
            set { _ledX = value; }
        }

        [Obsolete("Use 'TraversingCameraSyncLedOffsetY' in ScanModeInspectionSettings")]
        public int[] LedY
        {
            get { return _ledY; }
            set { _ledY = value; }
        }

        /// <summary>
        /// List of max brightness of the LEDs when off. These values will be interpolated with 'LedMinOnBrightness' 
        /// to get the actual thresholds when calling 'BrightnessThreshold'
        /// </summary>
        public byte[] LedMaxOffBrightness
        {
            get { return _ledMaxOffBrightness; }
            set { _ledMaxOffBrightness = value; }
        }

        /// <summary>
        /// List of min brightness of the LEDs when on. These values will be interpolated with 'LedMaxOffBrightness' 
        /// to get the actual thresholds when calling 'BrightnessThreshold'
        /// </summary>
        public byte[] LedMinOnBrightness
        {
            get { return _ledMinOnBrightness; }
            set { _ledMinOnBrightness = value; }
        }

        /// <summary>
        /// Derived from the two brightness arrays on each read, so it is excluded from XML
        /// serialization.
        /// </summary>
        [XmlIgnore]
        public byte[] BrightnessThreshold
        {
            get
            {
                // Each LED's threshold is a linear mix (1 - w) * maxOff + w * minOn. With w = 0.5,
                // maxOff 60 and minOn 255 this gives 157.5, which the byte cast truncates to 157;
                // w = 0 yields the off value and w = 1 the on value.
                for (int i = 0; i < 4; i++)
                {
                    var ledMaxOffBrightness = _ledMaxOffBrightness[i];
                    var ledMinOnBrightness = _ledMinOnBrightness[i];
                    var threshold = (byte)((1 - MaxOffVsMinOnBrightnessWeight) * ledMaxOffBrightness + MaxOffVsMinOnBrightnessWeight * ledMinOnBrightness);
                    m_brightnessThreshold[i] = threshold;
                }

                return m_brightnessThreshold;
            }
        }

        #endregion

        #region ISyncLeds

        /// <summary>
        /// Converts the LED's pixel offset from the scan mode inspection settings into millimetres
        /// using the stripe camera resolution; for example, 400 px at 0.05 mm per pixel gives 20
        /// mm. Both settings must have been found by Initialize, and ledIndex indexes the offset
        /// array directly.
        /// </summary>
        public double X_mm(int ledIndex)
        {
            return m_ScanModeInspectionSetting.TraversingCameraSyncLedOffsetX[ledIndex] * m_HardwareSettings.StripeCameraResolutionMM;
        }

        /// <summary>
        /// ISyncLeds.LedsSearchBrightnessThreshold
        /// </summary>
        public byte LedsSearchBrightnessThreshold
        {
            get { return m_LedsSearchBrightnessThreshold; }
            set
            {
                if (value != m_LedsSearchBrightnessThreshold)
                {
                    m_LedsSearchBrightnessThreshold = value;
                    NotifyPropertyChange("LedsSearchBrightnessThreshold");
                }
            }
        }

        /// <summary>
        /// ISyncLeds.SearchStart_mm
        /// </summary>
        public double SearchStart_mm
        {
            get { return m_SearchStart_mm; }
            set
            {
                // The start is clamped only once the hardware and camera settings are present, so values read
                // during deserialization before Initialize are kept unchecked. The upper bound
                // keeps start plus the current width within one camera's stripe.
                if (m_HardwareSettings != null && m_StripeCameraSettings != null) value = value.LimitValue(0, StripeWidthPerCamera_mm - SearchWidth_mm);
                // The notification also covers SearchStart and SearchEnd, the pixel views derived
                // from this value, and then SearchStart_mm_Changed is raised.
                if (value != m_SearchStart_mm)
                {
                    m_SearchStart_mm = value;

                    NotifyPropertyChange("SearchStart_mm");
                    NotifyPropertyChange("SearchStart");
                    NotifyPropertyChange("SearchEnd");
                    SearchStart_mm_Changed();
                }
            }
        }

        /// <summary>
        /// ISyncLeds.SearchWidth_mm
        /// </summary>
        public double SearchWidth_mm
        {
            get { return m_SearchWidth_mm; }
            set
            {
                // Limits the width to between 0 and the stripe width minus the current start, so
                // the window end stays inside one camera's stripe. A 2048 px sensor at 0.05 mm per
                // pixel gives a 102.4 mm stripe, so a start of 90 mm allows a width of at most
                // 12.4 mm.
                if (m_HardwareSettings != null && m_StripeCameraSettings != null) value = value.LimitValue(0, StripeWidthPerCamera_mm - SearchStart_mm);
                if (value != m_SearchWidth_mm)
                {
                    m_SearchWidth_mm = value;

                    NotifyPropertyChange("SearchWidth_mm");
                    NotifyPropertyChange("SearchWidth");
                    NotifyPropertyChange("SearchEnd");
                    SearchWidth_mm_Changed();
                }
            }
        }

        /// <summary>
        /// ISyncLeds.StripeShowLeftPosition
        /// </summary>
        public int StripeShowLeftPosition
        {
            get { return m_StripeShowLeftPosition; }
            set
            {
                if (value != m_StripeShowLeftPosition)
                {
                    m_StripeShowLeftPosition = value;
                    NotifyPropertyChange("StripeShowLeftPosition");
                }
            }
        }

        /// <summary>
        /// True only after Initialize has obtained all three dependent settings as the expected
        /// interfaces; an 'as' cast leaves a field null when the service returns a different type.
        /// </summary>
        public bool Initialized
        {
            get { return m_HardwareSettings != null && m_StripeCameraSettings != null && m_ScanModeInspectionSetting != null; }
        }

        #endregion // ISyncLeds

        #region IInitializableSettings

        public void Initialize()
        {
            // Returning early when already initialized keeps the change handlers from being
            // subscribed twice.
            if (Initialized) return;
            m_HardwareSettings = ServiceExtensions.Settings[SettingsType.Hardware] as IHardwareSettings;
            m_StripeCameraSettings = ServiceExtensions.Settings[SettingsType.StripeCamera] as IStripeCameraSettings;
            m_ScanModeInspectionSetting = ServiceExtensions.Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;
            // If any setting is still missing, no handlers are attached and Initialized stays
            // false, so a later call repeats the lookup.
            if (!Initialized) return;
            // Only the hardware and stripe camera settings are watched; the scan mode inspection
            // settings are read on demand by X_mm and PositionsValid.
            m_HardwareSettings.PropertyChanged += OnHardwareSettingsChanged;
            m_StripeCameraSettings.PropertyChanged += OnStripeCameraSettingsChanged;
        }

        #endregion // IInitializableSettings

        #region event handling

        private void OnStripeCameraSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sensor width sets the stripe width that limits the millimetre search values, so
            // listeners are told to re-read those values.
            if (e.PropertyName == "StripeCameraSensorWidthPX")
            {
                NotifyPropertyChange("SearchStart_mm");
                NotifyPropertyChange("SearchWidth_mm");
            }
        }

        private void OnHardwareSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new resolution changes every millimetre-to-pixel conversion as well as the stripe
            // width, so both the pixel and the millimetre search properties are announced again.
            if (e.PropertyName == "StripeCameraResolutionMM")
            {
                NotifyPropertyChange("SearchStart");
                NotifyPropertyChange("SearchWidth");
                NotifyPropertyChange("SearchEnd");
                NotifyPropertyChange("SearchStart_mm");
                NotifyPropertyChange("SearchWidth_mm");
            }
        }

        #endregion

        #region public properties

        public double MaxOffVsMinOnBrightnessWeight
        {
            get { return m_MaxOffVsMinOnBrightnessWeight; }
            set
            {
                if (value != m_MaxOffVsMinOnBrightnessWeight)
                {
                    m_MaxOffVsMinOnBrightnessWeight = value;
                    NotifyPropertyChange("MaxOffVsMinOnBrightnessWeight");
                    // BrightnessThreshold depends on this weight, so its event is raised together
                    // with the property notification.
                    BrightnessThresholdChanged();
                }
            }
        }

        /// <summary>
        /// Sign multiplier: 1 normally and -1 when SyncLedOrientationInvert is set.
        /// </summary>
        public int SyncLedOrientation => SyncLedOrientationInvert ? -1 : 1;

        /// <summary>
        /// Inverts the search direction of the led sync stripe. Default search direction is left to right for TraversingCamera1 and right to left for TraversingCamera2
        /// </summary>
        public bool SyncLedOrientationInvert
        {
            get { return m_SyncLedOrientationInvert; }
            set
            {
                if (value != m_SyncLedOrientationInvert)
                {
                    m_SyncLedOrientationInvert = value;
                    NotifyPropertyChange("SyncLedOrientationInvert");
                }
            }
        }

        public bool SyncLedStripeInvert
        {
            get { return m_SyncLedStripeInvert; }
            set
            {
                if (value != m_SyncLedStripeInvert)
                {
                    m_SyncLedStripeInvert = value;
                    NotifyPropertyChange("SyncLedStripeInvert");
                }
            }
        }

        /// <summary>
        /// Removes one-pixel disturbances when searching for the sync leds using brightness threshold jump detection.
        /// </summary>
        public int SyncLedOffsetAveragingElementCount
        {
            get { return m_SyncLedOffsetAveragingElementCount; }
            set
            {
                // Values below 1, such as 0 or -5, are raised to 1 before the comparison, so the
                // count is never less than one element.
                value = Math.Max(1, value);

                if (value != m_SyncLedOffsetAveragingElementCount)
                {
                    m_SyncLedOffsetAveragingElementCount = value;
                    NotifyPropertyChange("SyncLedOffsetAveragingElementCount");
                    SyncLedOffsetAveragingElementCountChanged();
                }
            }
        }

        /// <summary>
        /// ISyncLeds.SearchStart
        /// </summary>
        public int SearchStart
        {
            // Pixel value from millimetres, truncated toward zero by the int cast; for example, 16
            // mm at 0.05 mm per pixel gives 320. Reading it before Initialize has found the
            // hardware settings throws, because the resolution comes from them.
            get { return (int)(SearchStart_mm / m_HardwareSettings.StripeCameraResolutionMM); }
        }

        /// <summary>
        /// ISyncLeds.SearchWidth
        /// </summary>
        public int SearchWidth
        {
            get { return (int)(SearchWidth_mm / m_HardwareSettings.StripeCameraResolutionMM); }
        }

        /// <summary>
        /// ISyncLeds.SearchEnd
        /// </summary>
        public int SearchEnd
        {
            // Divides the end in millimetres, so it is truncated only once, instead of adding the
            // already truncated SearchStart and SearchWidth, which can come out one pixel lower.
            get { return (int)(SearchEnd_mm / m_HardwareSettings.StripeCameraResolutionMM); }
        }

        public double LedAverageWidth_mm
        {
            // Mean spacing between neighbouring LEDs over the three gaps from LED 0 to LED 3;
            // positions of 20 mm and 5 mm give (20 - 5) / 3 = 5 mm. The sign follows the order of
            // those two positions.
            get { return (X_mm(0) - X_mm(3)) / 3.0; }
        }

        public bool PositionsValid
        {
            get
            {
                // Returns false if any of the four X offsets is zero; the array needs at least
                // four entries.
                var ledOffsets = m_ScanModeInspectionSetting.TraversingCameraSyncLedOffsetX;
                return ledOffsets[3] != 0 && ledOffsets[2] != 0 && ledOffsets[1] != 0 && ledOffsets[0] != 0;
            }
        }

        #endregion

        #region private properties

        private double SearchEnd_mm
        {
            get { return SearchStart_mm + SearchWidth_mm; }
        }

        private IHardwareSettings m_HardwareSettings;
        private IStripeCameraSettings m_StripeCameraSettings;
        private IScanModeInspectionSetting m_ScanModeInspectionSetting;

        private double StripeWidthPerCamera_mm
        {
            // Width of one camera's stripe in millimetres (sensor pixels times resolution); it is
            // the upper limit used by the search window setters.
            get { return m_StripeCameraSettings.StripeCameraSensorWidthPX * m_HardwareSettings.StripeCameraResolutionMM; }
        }

        #endregion // properties private

        #region ISettings Members

        public IEnumerable<SettingsType> Types
        {
            // Registers this object under the single settings type EagleViewSyncLeds.
            get { yield return SettingsType.EagleViewSyncLeds; }
        }

        #endregion // ISettings Members
    }

    #endregion // class EagleViewSyncLedsSettings
}
