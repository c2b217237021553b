/*
 * Holds the tuning values for one kind of inspection zone and reports every change through
 * PropertyChanged. The values cover tolerances, grid and registration sizes, morphology, voting
 * rules and corner detection. Plain values live in fields and raise a change only when the new
 * value differs from the stored one. The setters never replace the six object-valued settings:
 * they hand the incoming value to Assign on the held instance. AssignHandler subscribes to each
 * held instance's own change event, so edits inside it surface as a change of the owning property.
 * Derived classes supply the settings types this object answers for.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TubeContracts.Configuration;
using TubeContracts.Configuration.Inspection;
using TubeContracts.DataClasses;
using TubeContracts.Pattern;

namespace JalbeNix.InspectionFeatureLogic.Configuration
{
    /// <summary>
    /// Abstract, so derived classes must supply Types. Whoever builds an instance has to call
    /// AssignHandler before changes inside the nested tolerance and size objects are reported.
    /// </summary>
    public abstract class ZoneInspectionSettingsGeneration0 : ISettings, INotifyPropertyChanged, IZoneInspectionSettingsGeneration0
    {
        /// <summary>
        /// Default light tolerance of 0.08 per RGB channel, twice the color tolerance set below.
        /// </summary>
        protected InspectionTolerance m_lightTolerances = new InspectionTolerance()
        {
            Red = 0.08d,
            Green = 0.08d,
            Blue = 0.08d
        };
        protected InspectionTolerance m_colorTolerances = new InspectionTolerance()
        {
            Red = 0.04d,
            Green = 0.04d,
            Blue = 0.04d
        };
        /// <summary>
        /// These Size instances are the ones the matching setters pass values into and that
        /// AssignHandler subscribes to.
        /// </summary>
        protected Size m_gridSize = Size.GetSize(150, 30);
        protected Size m_registrationBoxSize = Size.GetSize(32);
        protected Size m_registrationSearchRadius = Size.GetSize(7);
        /// <summary>
        /// Starts false, so zones of this type are off until enabled.
        /// </summary>
        protected bool m_isEnabled;
        protected int m_erosionSize = 1;
        protected int m_dilationSize = 1;
        protected bool m_applyBlurring = true;
        /// <summary>
        /// Both bad-registration checks start on.
        /// </summary>
        protected bool m_enableBadRegistrationSuppressionExtreme = true;
        protected bool m_enableBadRegistrationSuppressionVoting = true;
        /// <summary>
        /// Voting defaults: a threshold of 1, an allowed offset difference of 1 and a window radius
        /// built from GetSize(1).
        /// </summary>
        protected int m_minimumVotesAcceptanceThreshold = 1;
        protected int m_maximumAcceptableRegOffsetDifferenceForGrids = 1;
        protected Size m_votingWindowRadiusSize = Size.GetSize(1);
        protected bool m_enableDefectSuppressionOnGridLines;
        protected int m_zoneOpacity = 30;
        /// <summary>
        /// Downsampled registration starts off and SSD starts on, so by default each grid is
        /// matched by SSD without 2x2 downsampling.
        /// </summary>
        protected bool m_enableDownSamplingRegistration;
        protected bool m_useSSD = true;
        protected int m_cornersMaxNumber = 10000;
        protected double m_cornersQualityLevel = 0.05;
        protected double m_cornersMinDistance = 10d;
        protected int m_cornersAverageBlockSize = 3;
        /// <summary>
        /// Harris detection starts off; the 0.04 below only matters once it is switched on, per
        /// that property's description.
        /// </summary>
        protected bool m_cornersUseHarrisDetector;
        protected double m_cornersFreeParameterHarrisDetector = 0.04;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate {};

        /// <summary>
        /// Each derived class states here which settings types this object serves.
        /// </summary>
        public abstract IEnumerable<SettingsType> Types { get; }

        /// <summary>
        /// Changes made inside the nested objects before this call are not forwarded. Each call
        /// adds another subscription, so calling it twice makes every nested change raise the
        /// owning property's event twice.
        /// </summary>
        public void AssignHandler()
        {
            m_lightTolerances.PropertyChanged += OnLightTolerancesPropertyChanged;
            m_colorTolerances.PropertyChanged += OnColorTolerancesPropertyChanged;
            m_gridSize.PropertyChanged += OnGridSizePropertyChanged;
            m_registrationBoxSize.PropertyChanged += OnRegistrationBoxSizePropertyChanged;
            m_registrationSearchRadius.PropertyChanged += OnRegistrationSearchRadiusPropertyChanged;
            m_votingWindowRadiusSize.PropertyChanged += OnVotingWindowRadiusSizePropertyChanged;
        }

        /// <summary>
        /// Forwards any change inside the held light tolerance as a change of LightTolerances. The
        /// inner property name is dropped, so listeners only learn that the whole tolerance object
        /// changed.
        /// </summary>
        private void OnLightTolerancesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChange(nameof(LightTolerances));
        }

        private void OnColorTolerancesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChange(nameof(ColorTolerances));
        }

        /// <summary>
        /// Same forwarding as above, for GridSize; the other nested handlers differ only in the
        /// property name they pass on.
        /// </summary>
        private void OnGridSizePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChange(nameof(GridSize));
        }

        private void OnRegistrationBoxSizePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChange(nameof(RegistrationBoxSize));
        }

        private void OnRegistrationSearchRadiusPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChange(nameof(RegistrationSearchRadius));
        }

        private void OnVotingWindowRadiusSizePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChange(nameof(VotingWindowRadiusSize));
        }

        [Description("If set, enables this type of inspection zones.")]
        public bool IsEnabled
        {
            get => m_isEnabled;
            set
            {
                // Setting the current value returns early, so a no-op assignment raises no event.
                if (value == m_isEnabled) return;
                m_isEnabled = value;
                // No argument is passed, so CallerMemberName fills in IsEnabled.
                NotifyPropertyChange();
            }
        }

        [Description("Defines light telerance for each RGB channels.")]
        public InspectionTolerance LightTolerances
        {
            get => m_lightTolerances;
            set
            {
                // A null value is ignored, so the property never turns null; passing the held
                // instance itself is ignored as well.
                if (value == null || value == m_lightTolerances) return;
                // The field keeps pointing at the same instance, so the handler attached in
                // AssignHandler stays attached. This setter raises no event itself; any notice
                // comes only through that forwarded inner event.
                m_lightTolerances.Assign(value);
            }
        }

        [Description("Defines color telerance for each RGB channels.")]
        public InspectionTolerance ColorTolerances
        {
            get => m_colorTolerances;
            set
            {
                if (value == null || value == m_colorTolerances) return;
                m_colorTolerances.Assign(value);
            }
        }

        [Description("Defines width and height of grid rectangles for inspection zones. Each inspection zone will be divided into grids(like a chess board) and one registration zone will be assigned to each grid.")]
        public Size GridSize
        {
            get => m_gridSize;
            set
            {
                if (value == null || value == m_gridSize) return;
                // Callers that kept a reference from the getter still hold the same object after
                // this setter, since the field is not replaced.
                m_gridSize.Assign(value);
            }
        }

        [Description("Defines width and height for each registration rectangle of each grid of a text inspection zone.")]
        public Size RegistrationBoxSize
        {
            get => m_registrationBoxSize;
            set
            {
                if (value == null || value == m_registrationBoxSize) return;
                m_registrationBoxSize.Assign(value);
            }
        }

        [Description("Defines the search radius for each registration rectangle of each grid of a text inspection zone.")]
        public Size RegistrationSearchRadius
        {
            get => m_registrationSearchRadius;
            set
            {
                if (value == null || value == m_registrationSearchRadius) return;
                m_registrationSearchRadius.Assign(value);
            }
        }

        [Description("Defines horizontal and vertical erosion radius in terms of pixels for a text inspection zone.")]
        public int ErosionSize
        {
            get => m_erosionSize;
            set
            {
                if (value == m_erosionSize) return;
                m_erosionSize = value;
                NotifyPropertyChange();
            }
        }

        [Description("Defines horizontal and vertical dilation radius in terms of pixels for a text inspection zone.")]
        public int DilationSize
        {
            get => m_dilationSize;
            set
            {
                if (value == m_dilationSize) return;
                m_dilationSize = value;
                NotifyPropertyChange();
            }
        }

        [Description("If set, the reference and live images will be blurred by using a 3x3 window for a text inspection zone.")]
        public bool ApplyBlurring
        {
            get => m_applyBlurring;
            set
            {
                if (value == m_applyBlurring) return;
                m_applyBlurring = value;
                NotifyPropertyChange();
            }
        }

        [Description("Quality check for accepting/discarding calculated registration offsets for each grid. Calculated horizontal and vertical registration offsets will be discarded if both are equal to the parameter 'RegistrationSearchRadius'.")]
        public bool EnableBadRegistrationSuppressionExtreme
        {
            get => m_enableBadRegistrationSuppressionExtreme;
            set
            {
                if (value == m_enableBadRegistrationSuppressionExtreme) return;
                m_enableBadRegistrationSuppressionExtreme = value;
                NotifyPropertyChange();
            }
        }

        [Description("Quality check for accepting/discarding calculated registration offsets for each grid. If set for text inspection zones, calculated registration offsets will be discarded if they do have enough votes.\nThe area around each grid within radius of VotingWindowRadiusSize will be considered. Each neighboring grid with the calculated offset within the MaximumAcceptableRegOffsetDifferenceForGrids adds one vote.\nif the final number of collected votes for current grid is less than MinimumVotesAcceptanceThreshold, then the calculated registration offset for this grid will be discarded.")]
        public bool EnableBadRegistrationSuppressionVoting
        {
            get => m_enableBadRegistrationSuppressionVoting;
            set
            {
                if (value == m_enableBadRegistrationSuppressionVoting) return;
                m_enableBadRegistrationSuppressionVoting = value;
                NotifyPropertyChange();
            }
        }

        [Description("See discription for EnableBadRegistrationSuppressionVoting.")]
        public Size VotingWindowRadiusSize
        {
            get => m_votingWindowRadiusSize;
            set
            {
                if (value == null || value == m_votingWindowRadiusSize) return;
                // This window, MinimumVotesAcceptanceThreshold and
                // MaximumAcceptableRegOffsetDifferenceForGrids work together under
                // EnableBadRegistrationSuppressionVoting, as its description lays out.
                m_votingWindowRadiusSize.Assign(value);
            }
        }

        [Description("See discription for EnableBadRegistrationSuppressionVoting.")]
        public int MinimumVotesAcceptanceThreshold
        {
            get => m_minimumVotesAcceptanceThreshold;
            set
            {
                // There is no range check, so zero or negative thresholds are stored and announced
                // like any other value.
                if (value == m_minimumVotesAcceptanceThreshold) return;
                m_minimumVotesAcceptanceThreshold = value;
                NotifyPropertyChange();
            }
        }

        [Description("See discription for EnableBadRegistrationSuppressionVoting.")]
        public int MaximumAcceptableRegOffsetDifferenceForGrids
        {
            get => m_maximumAcceptableRegOffsetDifferenceForGrids;
            set
            {
                if (value == m_maximumAcceptableRegOffsetDifferenceForGrids) return;
                m_maximumAcceptableRegOffsetDifferenceForGrids = value;
                NotifyPropertyChange();
            }
        }

        [Description("If enabled, found defects(on the grid lines) by the inspection module will be discarded.")]
        public bool EnableDefectSuppressionOnGridLines
        {
            get => m_enableDefectSuppressionOnGridLines;
            set
            {
                if (value == m_enableDefectSuppressionOnGridLines) return;
                m_enableDefectSuppressionOnGridLines = value;
                NotifyPropertyChange();
            }
        }

        [Description("Allows to adjust the percentage of opacity for this type of zone.")]
        public int ZoneOpacity
        {
            get => m_zoneOpacity;
            set
            {
                // No clamp is applied, so any int is stored and announced.
                if (value == m_zoneOpacity) return;
                m_zoneOpacity = value;
                NotifyPropertyChange();
            }
        }

        [Description("If enabled, 2x2 downsampling registration will be activated for each grid.")]
        public bool EnableDownSamplingRegistration
        {
            get => m_enableDownSamplingRegistration;
            set
            {
                if (value == m_enableDownSamplingRegistration) return;
                m_enableDownSamplingRegistration = value;
                NotifyPropertyChange();
            }
        }

        [Description("If enabled, Sum of Squared Differences(SSD) as a registration method for each grid. Otherwise Sum of Absolute Differences(SAD) will be used.")]
        public bool UseSSD
        {
            get => m_useSSD;
            set
            {
                if (value == m_useSSD) return;
                m_useSSD = value;
                NotifyPropertyChange();
            }
        }

        [Description("Maximum number of candidate corners to be found for grid registration.")]
        public int CornersMaxNumber
        {
            get => m_cornersMaxNumber;
            set
            {
                if (value == m_cornersMaxNumber) return;
                m_cornersMaxNumber = value;
                NotifyPropertyChange();
            }
        }

        [Description("A value between 0-1, which denotes the minimum quality of corner below which everyone is rejected.")]
        public double CornersQualityLevel
        {
            get => m_cornersQualityLevel;
            set
            {
                // Doubles are compared with exact equality, so any difference, however small,
                // counts as a change and raises the event.
                if (value == m_cornersQualityLevel) return;
                m_cornersQualityLevel = value;
                NotifyPropertyChange();
            }
        }

        [Description("Minimum euclidean distance between corners detected.")]
        public double CornersMinDistance
        {
            get => m_cornersMinDistance;
            set
            {
                if (value == m_cornersMinDistance) return;
                m_cornersMinDistance = value;
                NotifyPropertyChange();
            }
        }

        [Description("Size of an average block for computing a derivative covariation matrix over each pixel neighborhood.")]
        public int CornersAverageBlockSize
        {
            get => m_cornersAverageBlockSize;
            set
            {
                if (value == m_cornersAverageBlockSize) return;
                m_cornersAverageBlockSize = value;
                NotifyPropertyChange();
            }
        }

        [Description("If enabled, a Harris detector will be used for corner detection. Otherwise 'Good Feature to Track detector'")]
        public bool CornersUseHarrisDetector
        {
            get => m_cornersUseHarrisDetector;
            set
            {
                if (value == m_cornersUseHarrisDetector) return;
                m_cornersUseHarrisDetector = value;
                NotifyPropertyChange();
            }
        }

        [Description("Free parameter used by the Harris detector if CornersUseHarrisDetector is set to true. ")]
        public double CornersFreeParameterHarrisDetector
        {
            get => m_cornersFreeParameterHarrisDetector;
            set
            {
                if (value == m_cornersFreeParameterHarrisDetector) return;
                m_cornersFreeParameterHarrisDetector = value;
                NotifyPropertyChange();
            }
        }

        /// <summary>
        /// Setters call this with no argument, so CallerMemberName supplies their own name. The
        /// forwarding handlers pass nameof explicitly, because their own member name is not the
        /// property's name.
        /// </summary>
        protected void NotifyPropertyChange([CallerMemberName] string propertyName = "")
        {
            // PropertyChanged starts as an empty delegate, so this invocation runs even with no
            // outside subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
