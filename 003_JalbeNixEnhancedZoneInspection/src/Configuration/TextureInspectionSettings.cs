/*
 * Holds the texture-inspection parameters of a zone inspection as change-notifying properties.
 * These cover preprocessing switches, blob thresholds, blur radius, per-lane limits for filled
 * holes and lane areas, and a debug overlay choice. Each setter compares the incoming value with
 * the stored one and raises a property-change notification only when they differ. The light
 * tolerance percentage is clamped to 0..100, and the two per-lane arrays are padded or cut to 64
 * entries and stored as copies. Clone builds a nested plain settings object and fills it from this
 * instance through a reflection helper; that object's array setters store clones of what they
 * receive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using JalbeNix.InspectionFeatureLogic.Configuration;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Enums.Inspection;
using AuxiliaryFunctions;
using TubeContracts.Configuration.Inspection;
using DataClasses = TubeContracts.DataClasses;
using InspectionTolerance = TubeContracts.DataClasses.InspectionTolerance;
namespace JalbeNix.EnhancedZoneInspection.Configuration
{
    /// <summary>
    /// Besides the base zone settings, the class implements ICloneable. Clone returns the nested
    /// CloneableTextureSettings type rather than a TextureInspectionSettings, so callers can only
    /// use the copy through ITextureInspectionSettings.
    /// </summary>
    [StoreIn(TubeContracts.IO.StoreIn.System)]
    public class TextureInspectionSettings : ZoneInspectionSettingsGeneration0, ISettings, INotifyPropertyChanged, ITextureInspectionSettings, IZoneInspectionSettingsGeneration0, ICloneable
    {
        /// <summary>
        /// By default the foreground is treated as darker than the background.
        /// </summary>
        private bool m_IsForegroundDarkOnBright = true;

        /// <summary>
        /// Reports only the TextureInspection settings type, building a new one-element array on
        /// each read.
        /// </summary>
        public override IEnumerable<SettingsType> Types
        {
            get { return new[] { SettingsType.TextureInspection }; }
        }
        
        #region Defect Threshold Settings

        /// <summary>
        /// Defaults: registration runs on the preprocessed image, the radius is 15 pixels,
        /// background defects are suppressed, and the light tolerance is 8 percent. Blob boxes run
        /// from 10x10 to 100x100 pixels, each with a 90 percent area value.
        /// </summary>
        private bool m_ApplyRegistrationAfterPreprocessing = true;
        private int m_PreprocessingErosionDilationRadius = 15;
        private bool m_SuppressBackgroundDefects = true;
        private double m_BlobsLightTolerancePercentage = 8.0;
        private Size m_BlobSizeMin = new Size(10.0, 10.0);
        private int m_BlobMinAreaInPercent = 90;
        private Size m_BlobSizeMax = new  Size(100, 100);
        private int m_BlobMaxAreaInPercent = 90;

        [Description("If set, defines that the foreground color is darker than the background color.")]
        public bool IsForegroundDarkOnBright
        {
            get { return m_IsForegroundDarkOnBright; }
            set
            {
                // The equality check keeps a repeated assignment from raising a notification. The
                // other scalar setters in this class follow the same pattern.
                if (value != m_IsForegroundDarkOnBright)
                {
                    m_IsForegroundDarkOnBright = value;
                    NotifyPropertyChange("IsForegroundDarkOnBright");
                }
            }
        }
        
        [Description("If set, the preprocessed image will be used for registration of the grids. " + 
                     "Otherwise, the original camera image will be used.")]
        public bool ApplyRegistrationAfterPreprocessing
        {
            get { return m_ApplyRegistrationAfterPreprocessing; }
            set
            {
                if (value != m_ApplyRegistrationAfterPreprocessing)
                {
                    m_ApplyRegistrationAfterPreprocessing = value;
                    NotifyPropertyChange("ApplyRegistrationAfterPreprocessing");
                }
            }
        }

        [Description("Defines radius in terms of pixels for erosion/dilation of the referance/live images" + 
                     " in preprocessing step.")]
        public int PreprocessingErosionDilationRadius
        {
            get { return m_PreprocessingErosionDilationRadius; }
            set
            {
                if (value != m_PreprocessingErosionDilationRadius)
                {
                    m_PreprocessingErosionDilationRadius = value;
                    NotifyPropertyChange("PreprocessingErosionDilationRadius");
                }
            }
        }

        [Description("If set, the background defects will be discarded.")]
        public bool SuppressBackgroundDefects
        {
            get { return m_SuppressBackgroundDefects; }
            set
            {
                if (value != m_SuppressBackgroundDefects)
                {
                    m_SuppressBackgroundDefects = value;
                    NotifyPropertyChange("SuppressBackgroundDefects");
                }
            }
        }

        [Description("Defines percentage value of the light tolerance in terms of gray color values for " +
                     "extraction of edges in the reference/live images in preprocessing step.")]
        public double BlobsLightTolerancePercentage
        {
            get { return m_BlobsLightTolerancePercentage; }
            set
            {
                // Out-of-range input is clamped before comparing: 120 is stored as 100 and -5 as
                // 0. Setting 150 while 100 is already stored therefore raises no notification.
                var corrected = Math.Max(0, Math.Min(100.0, value));
                if (corrected != m_BlobsLightTolerancePercentage)
                {
                    m_BlobsLightTolerancePercentage = corrected;
                    NotifyPropertyChange("BlobsLightTolerancePercentage");
                }
            }
        }
        /// <summary>
        /// Derived gray-level tolerance on a 0..255 scale, truncated toward zero by the int cast.
        /// The default 8.0 gives 8 * 255 / 100 = 20.4, so 20, and 100 gives 255. No notification of
        /// its own is raised when the percentage changes.
        /// </summary>
        public int BlobsLightTolerance
        {
            get { return (int)(BlobsLightTolerancePercentage * 255 / 100); }
        }

        [Description("Defines a minimum blob bounding box in terms of pixels for the referance/live images " + 
                     "in preprocessing step. Blob smaller than defined size will be discarded.")]
        public Size BlobSizeMin
        {
            get { return m_BlobSizeMin; }
            set
            {
                // System.Windows.Size is a struct, so this compares Width and Height by value.
                if (value != m_BlobSizeMin)
                {
                    m_BlobSizeMin = value;
                    NotifyPropertyChange("BlobSizeMin");
                }
            }
        }

        /// <summary>
        /// Not range-checked; any int is stored as given.
        /// </summary>
        [Description("Defines minimum percentage of foreground pixels for the " + nameof(BlobSizeMin) + ".")]
        public int BlobMinAreaInPercent
        {
            get { return m_BlobMinAreaInPercent; }
            set
            {
                if (value != m_BlobMinAreaInPercent)
                {
                    m_BlobMinAreaInPercent = value;
                    NotifyPropertyChange("BlobMinAreaInPercent");
                }
            }
        }

        [Description("Defines a maximum blob bounding box in terms of pixels for the referance/live images " + 
                     "in preprocessing step. Blob larger than defined size will be discarded.")]
        public Size BlobSizeMax
        {
            get { return m_BlobSizeMax; }
            set
            {
                if (value != m_BlobSizeMax)
                {
                    m_BlobSizeMax = value;
                    NotifyPropertyChange("BlobSizeMax");
                }
            }
        }

        /// <summary>
        /// Like the minimum counterpart, any int is accepted without clamping.
        /// </summary>
        [Description("Defines minimum percentage of foreground pixels for the " + nameof(BlobSizeMax) + ".")]
        public int BlobMaxAreaInPercent
        {
            get { return m_BlobMaxAreaInPercent; }
            set
            {
                if (value != m_BlobMaxAreaInPercent)
                {
                    m_BlobMaxAreaInPercent = value;
                    NotifyPropertyChange("BlobMaxAreaInPercent");
                }
            }
        }

        /// <summary>
        /// Starts at 0 until set.
        /// </summary>
        private int m_BlurRadius;

        [Description("Defines blurring radius in terms of pixels. Note: this parameter does not need to be set " + 
                     "if the global blurring of reference/live images are enabled.")]
        public int BlurRadius
        {
            get { return m_BlurRadius; }
            set
            {
                if (value != m_BlurRadius)
                {
                    m_BlurRadius = value;
                    NotifyPropertyChange("BlurRadius");
                }
            }
        }

        private const int DEFAULT_FILLED_HOLES = 10;
        /// <summary>
        /// One entry per lane for 64 lanes, each starting at 10 filled holes.
        /// </summary>
        private int[] m_MaximumNumberOfFilledHolesPerLane = Enumerable.Repeat(DEFAULT_FILLED_HOLES, 64).ToArray();
        
        [Description("Any lane containing higher number of 'filled holes' than defined by this parameter " + 
                     "will be marked as defect.")]
        public int[] MaximumNumberOfFilledHolesPerLane
        {
            get { return m_MaximumNumberOfFilledHolesPerLane; }
            set
            {
                // Compares element by element up to value.Length. The || below only reaches it
                // after the lengths are known to be equal, so the stored array is never indexed
                // past its end.
                bool ArraysDifferent()
                {
                    for (var i = 0; i < value.Length; i++)
                    {
                        if (value[i] != m_MaximumNumberOfFilledHolesPerLane[i])
                        {
                            return true;
                        }
                    }
                    return false;
                }

                // A null assignment is ignored and the previous array is kept.
                if (value != null)
                {
                    // The comparison uses the array as passed, before padding. For example, three
                    // tens assigned over the default 64 tens differ in length, so they are padded
                    // back to 64 tens, stored, and a notification is raised even though the
                    // content ends up the same.
                    if (m_MaximumNumberOfFilledHolesPerLane == null || 
                        value.Length != m_MaximumNumberOfFilledHolesPerLane.Length || ArraysDifferent())
                    {
                        // Normalizes to exactly 64 lanes. A 3-element input keeps its 3 values and
                        // gains 61 defaults of 10, while a 70-element input loses its last 6
                        // entries.
                        if (value.Length != 64)
                        {
                            var newArray = new List<int>(value);
                            while (newArray.Count < 64)
                            {
                                newArray.Add(DEFAULT_FILLED_HOLES);
                            }
                            while (newArray.Count > 64)
                            {
                                newArray.RemoveAt(newArray.Count - 1);
                            }
                            value = newArray.ToArray();
                        }
                        // Stores a copy, so later edits to the caller's array do not reach the
                        // setting. The getter, however, returns the stored array itself, so
                        // element writes through it bypass this setter and raise no notification.
                        m_MaximumNumberOfFilledHolesPerLane = (int[])value.Clone();
                        NotifyPropertyChange("MaximumNumberOfFilledHolesPerLane");
                    }
                }
            }
        }

        private const double DEFAULT_LANE_AREA = 10.0;
        /// <summary>
        /// One area per lane for 64 lanes, each defaulting to 10.0 square centimeters.
        /// </summary>
        private double[] m_LanesArea = Enumerable.Repeat(DEFAULT_LANE_AREA, 64).ToArray();

        [Description("Defines each lane area in 'Squared Centimeter'.")]
        public double[] LanesArea
        {
            get
            {
                return m_LanesArea;
            }
            set
            {
                bool ArraysDifferent()
                {
                    for (var i = 0; i < value.Length; i++)
                    {
                        if (value[i] != m_LanesArea[i])
                        {
                            return true;
                        }
                    }
                    return false;
                }

                // Same rules as MaximumNumberOfFilledHolesPerLane: null is ignored, the input is
                // compared before normalization, and it is padded with 10.0 or cut to 64 entries.
                // The result is then stored as a copy.
                if (value != null)
                {
                    if (m_LanesArea == null ||
                        value.Length != m_LanesArea.Length || ArraysDifferent())
                    {
                        if (value.Length != 64)
                        {
                            var newArray = new List<double>(value);
                            while (newArray.Count < 64)
                            {
                                newArray.Add(DEFAULT_LANE_AREA);
                            }
                            while (newArray.Count > 64)
                            {
                                newArray.RemoveAt(newArray.Count - 1);
                            }
                            value = newArray.ToArray();
                        }
                        m_LanesArea = (double[])value.Clone();
                        NotifyPropertyChange("LanesArea");
                    }
                }
            }
        }

        /// <summary>
        /// By default no intermediate image is superimposed.
        /// </summary>
        private SelectedTextureInspectionOverlayImage m_SelectedOverlayImage =
            SelectedTextureInspectionOverlayImage.None;

        [Description("Selection of an intermediate image to be superimposed (for debugging) on the" +
                     " referenced image during job setup.")]
        public SelectedTextureInspectionOverlayImage SelectedOverlayImage
        {
            get { return m_SelectedOverlayImage; }
            set
            {
                if (value != m_SelectedOverlayImage)
                {
                    m_SelectedOverlayImage = value;
                    NotifyPropertyChange("SelectedOverlayImage");
                }
            }
        }
        #endregion

        #region Cloneable

        /// <summary>
        /// Fills the copy from this instance through Reflection.AssignFromOther. The copy is a
        /// separate nested type, so casting the result back to TextureInspectionSettings fails.
        /// </summary>
        public object Clone()
        {
            var c = new CloneableTextureSettings();
            Reflection.AssignFromOther(this, c);
            return c;
        }
        #endregion // Cloneable

        /// <summary>
        /// Plain data holder used only as the result of Clone. Its properties raise no
        /// notifications and apply none of the clamping or 64-lane normalization of the outer
        /// class.
        /// </summary>
        class CloneableTextureSettings : BaseSettingsClone, ITextureInspectionSettings
        {
            #region Generation 0 - a.k.a. Zone-only settings
            public bool IsForegroundDarkOnBright { get; set; }

            public bool ApplyRegistrationAfterPreprocessing { get; set; }

            public int PreprocessingErosionDilationRadius { get; set; }

            public bool SuppressBackgroundDefects { get; set; }

            public double BlobsLightTolerancePercentage { get; set; }
            /// <summary>
            /// Unlike the outer class, this is a settable stored value and is not derived from
            /// BlobsLightTolerancePercentage.
            /// </summary>
            public int BlobsLightTolerance { get; set; }

            public Size BlobSizeMin { get; set; }

            public int BlobMinAreaInPercent { get; set; }

            public Size BlobSizeMax { get; set; }

            public int BlobMaxAreaInPercent { get; set; }

            public int BlurRadius { get; set; }

            
            /// <summary>
            /// Starts empty. The setter keeps a clone of whatever array it receives, whatever its
            /// length, and a null value throws a NullReferenceException at the Clone call.
            /// </summary>
            private int[] m_MaximumNumberOfFilledHolesPerLane = Array.Empty<int>();

            public int[] MaximumNumberOfFilledHolesPerLane
            {
                get { return m_MaximumNumberOfFilledHolesPerLane; }
                set
                {
                    m_MaximumNumberOfFilledHolesPerLane = (int[])value.Clone();
                }
            }

            /// <summary>
            /// Same as the filled-holes array: empty until assigned, then a clone of the assigned
            /// array, and null throws.
            /// </summary>
            private double[] m_LanesArea = Array.Empty<double>();

            public double[] LanesArea
            {
                get
                {
                    return m_LanesArea;
                }
                set
                {
                    m_LanesArea = (double[])value.Clone();
                }
            }

            public SelectedTextureInspectionOverlayImage SelectedOverlayImage { get; set; }

            #endregion
            
            #region Generation 1  - a.k.a. Any class that implements IZoneInspectionSettingsGeneration1


            /// <summary>
            /// Settings of the generation-1 zone interface, which this holder must also carry to
            /// satisfy ITextureInspectionSettings.
            /// </summary>
            public bool IsEnabled { get; set; }
            /// <summary>
            /// Starts at 0.08 for each of the red, green and blue channels.
            /// </summary>
            private InspectionTolerance m_lightTolerances = new InspectionTolerance()
                {Red = 0.08, Green = 0.08, Blue = 0.08};

            public InspectionTolerance LightTolerances
            {
                get { return m_lightTolerances; }
                // The value is handed to Assign on the held instance instead of replacing the
                // reference, so the getter keeps returning the same object.
                set { m_lightTolerances.Assign(value); }
            }

            /// <summary>
            /// Starts at 0.04 per channel, half the light tolerance default, and is set through
            /// Assign like LightTolerances.
            /// </summary>
            private InspectionTolerance m_colorTolerances = new InspectionTolerance()
                {Red = 0.04, Green = 0.04, Blue = 0.04};

            public InspectionTolerance ColorTolerances
            {
                get { return m_colorTolerances; }
                set { m_colorTolerances.Assign(value); }
            }

            /// <summary>
            /// Created through DataClasses.Size.GetSize with 150 and 30. Its setter and those of
            /// the following sizes pass values to Assign on the held object rather than swapping
            /// it.
            /// </summary>
            private DataClasses.Size m_gridSize = DataClasses.Size.GetSize(150, 30);

            public DataClasses.Size GridSize
            {
                get { return m_gridSize; }
                set { m_gridSize.Assign(value); }
            }

            /// <summary>
            /// Created through GetSize with the single argument 32.
            /// </summary>
            private DataClasses.Size m_registrationBoxSize = DataClasses.Size.GetSize(32);

            public DataClasses.Size RegistrationBoxSize
            {
                get { return m_registrationBoxSize; }
                set { m_registrationBoxSize.Assign(value); }
            }

            /// <summary>
            /// Created through GetSize with the single argument 7.
            /// </summary>
            private DataClasses.Size m_registrationSearchRadius = DataClasses.Size.GetSize(7);

            public DataClasses.Size RegistrationSearchRadius
            {
                get { return m_registrationSearchRadius; }
                set { m_registrationSearchRadius.Assign(value); }
            }

            /// <summary>
            /// Created through GetSize with the single argument 1.
            /// </summary>
            private DataClasses.Size m_votingWindowRadiusSize = DataClasses.Size.GetSize(1);

            public DataClasses.Size VotingWindowRadiusSize
            {
                get { return m_votingWindowRadiusSize; }
                set { m_votingWindowRadiusSize.Assign(value); }
            }

            /// <summary>
            /// These auto-properties start at the type defaults (0, 0.0 or false) until Clone's
            /// reflection helper assigns them.
            /// </summary>
            public int ErosionSize { get; set; }
            public int DilationSize { get; set; }
            public bool ApplyBlurring { get; set; }
            public bool EnableBadRegistrationSuppressionExtreme { get; set; }
            public bool EnableBadRegistrationSuppressionVoting { get; set; }
            public bool EnableDefectSuppressionOnGridLines { get; set; }
            public int MinimumVotesAcceptanceThreshold { get; set; }
            public int MaximumAcceptableRegOffsetDifferenceForGrids { get; set; }
            public int ZoneOpacity { get; set; }
            public bool EnableDownSamplingRegistration { get; set; }
            public bool UseSSD { get; set; }
            public int CornersMaxNumber { get; set; }
            public double CornersQualityLevel { get; set; }
            public double CornersMinDistance { get; set; }
            public int CornersAverageBlockSize { get; set; }
            public bool CornersUseHarrisDetector { get; set; }
            public double CornersFreeParameterHarrisDetector { get; set; }
            #endregion
        }
    }
}
