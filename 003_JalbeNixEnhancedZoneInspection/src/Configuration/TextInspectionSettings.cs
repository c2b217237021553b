/*
 * Holds system-stored settings for text inspection zones, adding two switches on top of the
 * ZoneInspectionSettingsGeneration0 base. One switch chooses whether images are blurred before or
 * after registration correction; the other chooses whether candidate corners are shown on the
 * reference image. Both setters raise a change notification only when the value actually changes.
 * Clone builds a private snapshot class that implements ITextInspectionSettings with plain
 * properties and its own tolerance and size instances, then fills it from this object through
 * Reflection.AssignFromOther.
 */
using System.Collections.Generic;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Configuration.Inspection;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TubeContracts.DataClasses;
using TubeContracts.IO;
using AuxiliaryFunctions;
using JalbeNix.InspectionFeatureLogic.Configuration;

namespace JalbeNix.EnhancedZoneInspection.Configuration
{
    [StoreIn(StoreIn.System)]
    public class TextInspectionSettings : ZoneInspectionSettingsGeneration0, ITextInspectionSettings
    {
        /// <summary>
        /// Overrides the base category list so this object reports only the text inspection
        /// category; a new array is built on each read.
        /// </summary>
        public override IEnumerable<SettingsType> Types
        {
            get
            {
                return new[] { SettingsType.TextInspection };
            }
        }

        public TextInspectionSettings()
        { }

        #region Properties

        /// <summary>
        /// If set, an image is blurred before registration correction, 
        /// otherwise after registration correction.
        /// </summary>
        [Description("If set for text inspection zones, the images will be blurred " + 
                     "first before registration correction. Otherwise the image will " +
                     "be blurred after registration correction.")]
        public bool BlurFirst
        {
            get { return m_blurFirst; }
            set
            {
                // Same-value assignments are ignored so bindings are not refreshed needlessly.
                // NotifyPropertyChange comes from the base class.
                if (value != m_blurFirst)
                {
                    m_blurFirst = value;
                    NotifyPropertyChange();
                }
            }
        }

        /// <summary>
        /// If set, display all corners on reference image for each grid position.
        /// </summary>
        [Description("If set for text inspection zones, all candidate corners" +
                     "(to be used for finding the best registration positions) " +
                     "will be displayed for each grid on the reference image during the job setup.")]
        public bool ShowCorners
        {
            get { return m_showCorners; }
            set
            {
                if (value != m_showCorners)
                {
                    m_showCorners = value;
                    NotifyPropertyChange();
                }
            }
        }

        #endregion

        #region Cloneable TextSettings
        /// <summary>
        /// Snapshot type returned by Clone. Each tolerance and size property keeps one instance for
        /// the object's lifetime, because its setter calls Assign on that instance rather than
        /// replacing it. A reference obtained from a getter therefore keeps reflecting later
        /// assignments.
        /// </summary>
        private class CloneableTextSettings : BaseSettingsClone, ITextInspectionSettings
        {
            #region ITextInspectionSettings
            /// <summary>
            /// Defaults apply until a value is assigned: 0.08 per channel for light tolerances and
            /// 0.04 per channel for colour tolerances. InspectionToleranceToStringConverter would
            /// show a channel value of 0.08 as "8".
            /// </summary>
            private InspectionTolerance m_lightTolerances = new InspectionTolerance()
            {
                Red = 0.08,
                Green = 0.08,
                Blue = 0.08
            };

            public InspectionTolerance LightTolerances
            {
                get { return m_lightTolerances; }
                set { m_lightTolerances.Assign(value); }
            }

            private InspectionTolerance m_colorTolerances = new InspectionTolerance() 
            { 
                Red = 0.04, 
                Green = 0.04,
                Blue = 0.04
            };
            public InspectionTolerance ColorTolerances
            {
                get { return m_colorTolerances; }
                set { m_colorTolerances.Assign(value); }
            }

            /// <summary>
            /// The default grid is 150 by 30 pixels before rotation. The registration box, search
            /// radius and voting window defaults below are each built with Size.GetSize from a
            /// single number.
            /// </summary>
            private Size m_gridSize = Size.GetSize(150, 30);
            /// <summary>
            /// Gets or sets the size in pixels that a grid covers before rotation.
            /// This will be the zone size relative to the center of the zone.
            /// </summary>
            public Size GridSize
            {
                get { return m_gridSize; }
                set { m_gridSize.Assign(value); }
            }

            private Size m_registrationBoxSize = Size.GetSize(32);
            public Size RegistrationBoxSize
            {
                get { return m_registrationBoxSize; }
                set { m_registrationBoxSize.Assign(value); }
            }

            private Size m_registrationSearchRadius = Size.GetSize(7);
            public Size RegistrationSearchRadius
            {
                get { return m_registrationSearchRadius; }
                set { m_registrationSearchRadius.Assign(value); }
            }

            private Size m_votingWindowRadiusSize = Size.GetSize(1);
            public Size VotingWindowRadiusSize
            {
                get { return m_votingWindowRadiusSize; }
                set { m_votingWindowRadiusSize.Assign(value); }
            }

            /// <summary>
            /// These auto-properties start at false or zero. In a clone, their values come from the
            /// Reflection.AssignFromOther call in Clone.
            /// </summary>
            public bool ShowCorners { get; set; }
            public bool BlurFirst { get; set; }

            //pixels
            public bool IsEnabled { get; set; }
            public int ErosionSize { get; set; }
            public int DilationSize { get; set; }
            public bool ApplyBlurring { get; set; }

            public bool EnableBadRegistrationSuppressionExtreme { get; set; }
            public bool EnableBadRegistrationSuppressionVoting { get; set; }
            public bool EnableDefectSuppressionOnGridLines { get; set; }
            public int MinimumVotesAcceptanceThreshold { get; set; }
            public int MaximumAcceptableRegOffsetDifferenceForGrids { get; set; }
            public int ZoneOpacity { get; set; }

            /// <summary>
            /// If set, down sampling registration will be ennabled.
            /// </summary>
            public bool EnableDownSamplingRegistration { get; set; }

            /// <summary>
            /// Set to true if we want to use SSD.
            /// </summary>
            public bool UseSSD { get; set; }
            public int CornersMaxNumber { get; set; }
            public double CornersQualityLevel { get; set; }
            public double CornersMinDistance { get; set; }
            public int CornersAverageBlockSize { get; set; }
            public bool CornersUseHarrisDetector { get; set; }
            public double CornersFreeParameterHarrisDetector { get; set; }
            #endregion
        }
        #endregion

        /// <summary>
        /// Passes this object as the source and the new snapshot as the target to
        /// Reflection.AssignFromOther. The result is typed object, and because
        /// CloneableTextSettings is private, callers can use it only through its public bases and
        /// interfaces such as ITextInspectionSettings.
        /// </summary>
        public object Clone()
        {
            var clone = new CloneableTextSettings();
            Reflection.AssignFromOther(this, clone);
            return clone;
        }

        #region Private Fields
        /// <summary>
        /// Both switches default to false, so images are blurred after registration correction and
        /// corners are hidden.
        /// </summary>
        private bool m_blurFirst;
        private bool m_showCorners;
        #endregion
    }
}
