/*
 * Decides repeat by repeat whether the web is in waste, and raises start and stop events only when
 * that state changes. Initialize must run before DetectWaste, because DetectWaste reads
 * m_Settings, which is null until then. InWaste carries the state from one call to the next, so
 * the first repeat of a waste run can be told apart from the ones after it. The constructor
 * registers the instance in the service registry.
 */
using System;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;

namespace TubeScan.Services
{
    /// <summary>
    /// Detects waste on the web (splices, unprinted or black material) from each repeat: a repeat
    /// is waste when its registration is poorer than the minimum precision or its mean gray value
    /// lies below the black threshold of the flash-off detection settings.
    /// </summary>
    public class WasteRemovalDetection : IWasteRemovalDetection
    {
        /// <summary>
        /// Null until Initialize has run; Initialized reports exactly this.
        /// </summary>
        private IFlashOffDetectionSettings m_Settings;
        private bool m_Enabled;

        public WasteRemovalDetection()
        {
            this.Register();
        }

        public ServiceType ServiceType => ServiceType.WasteRemovalDetection;

        public bool Initialized => m_Settings != null;

        public void Initialize()
        {
            m_Settings = ServiceExtensions.Settings[SettingsType.FlashOffDetection] as IFlashOffDetectionSettings;
        }

        public event Action<bool> EnabledChanged = delegate { };
        public event Action<long> OnWasteStart = delegate { };
        public event Action<long> OnWasteStop = delegate { };
        public event Action<int> OnWasteThresholdMeasurement = delegate { };

        public bool Enabled
        {
            get { return m_Enabled; }
            set
            {
                // Setting the same value again raises no EnabledChanged event.
                if (m_Enabled != value)
                {
                    m_Enabled = value;
                    EnabledChanged(value);
                }
            }
        }

        public bool InWaste { get; private set; }

        public bool IsFirstWasteRepeat { get; private set; }

        public bool IsReferenceBrightEnough { get; private set; } = true;

        /// <summary>
        /// Returns true on the first repeat of waste.
        /// </summary>
        public bool DetectWaste(long processedLines, double registrationPrecision, int[] histogram, int repeatHeight)
        {
            // Each histogram index is a gray value and each entry is its pixel count, so the sum
            // divided by the count is the mean. For example, 2 pixels at 0 and 2 at 10 give sum 20
            // and 4 pixels, so the mean is 5. The integer division truncates, and an empty or
            // all-zero histogram gives a mean of 0.
            long pixels = 0, sum = 0;
            for (var gray = 0; gray < histogram.Length; gray++)
            {
                pixels += histogram[gray];
                sum += (long)gray * histogram[gray];
            }
            var meanGray = pixels == 0 ? 0 : (int)(sum / pixels);
            // Raised on every call while measuring, even when detection is disabled, so the
            // threshold can be set up before it is enabled.
            if (m_Settings.MeasureThreshold)
            {
                OnWasteThresholdMeasurement(meanGray);
            }
            IsReferenceBrightEnough = meanGray >= m_Settings.BlackThreshold;

            // While disabled, waste is always false, so an ongoing waste run ends with OnWasteStop
            // on the next call. With a mean of 5 and a BlackThreshold of 20, the repeat counts as
            // waste whatever its precision.
            var waste = Enabled && (registrationPrecision < m_Settings.MinRegistrationPrecision || !IsReferenceBrightEnough);
            IsFirstWasteRepeat = waste && !InWaste;
            // The events fire only on a change of state; processedLines marks where on the web the
            // change happened.
            if (waste != InWaste)
            {
                InWaste = waste;
                if (waste)
                {
                    OnWasteStart(processedLines);
                }
                else
                {
                    OnWasteStop(processedLines);
                }
            }
            return IsFirstWasteRepeat;
        }
    }
}
