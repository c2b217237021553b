/*
 * Holds the image stabilization parameters of the camera image settings that own it, with defaults
 * for registration quality, averaging and search window ratios. Stored values are plain
 * properties. The regions marked XmlIgnore are computed on each read from the parent's ImageWidth
 * and ImageHeight, so they follow size changes made by Initialize. The nested skip margin and
 * search area objects are created once and keep their identity, because their setters copy values
 * in rather than replacing the objects.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Xml.Serialization;
using AuxiliaryFunctions;
using TubeContracts.Configuration.EagleView;

namespace JalbeNix.EagleView.Settings.CameraImage
{
    public class nqImageStabilization : IImageStabilization
    {

        /// <summary>
        /// Null on instances made by the private constructor, so the parent-dependent properties
        /// below work only on the parent-owned instance.
        /// </summary>
        private EagleViewCameraImageSettings parent;

        [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
        [SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
        public double MinRegistrationQuality { get; set; } = 0.999;
        [SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
        public int NumberOfRegistrationQualityFailsBeforeTakingANewReferenceImage { get; set; } = 2;
        public int NumberOfColumns { get; set; } = 256;
        [SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
        public bool AllowDynamicCalculationOfYRegistrationZone { get; set; } = true;
        [SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
        public bool DynamicXOffsetCalculationMethodAveragingEnabled { get; set; } = true;
        [SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
        public int AveragingGridElementWidth { get; set; } = 20;
        [SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
        public int AveragingGridElementHeight { get; set; } = 20;
        [SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
        public bool AveragingOptimizeXPosition { get; set; } = true;
        [SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
        public double AveragingOptimizeXPositionMaximumAllowedQualityLossPercentage { get; set; } = 0.15;
        [SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
        public double AveragingSimilarityThreshold { get; set; } = 0.85;
        [SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
        public double SearchWindowHeightToImageHeightRatio { get; set; } = 1;
        [SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
        public double ReferencePatternHeightToSearchWindowHeightRatio { get; set; } = 0.75;

        /// <summary>
        /// int.MinValue means no dynamic column has been set; it is not stored in XML.
        /// </summary>
        [XmlIgnore]
        public int FirstDynamicColumn { get; set; } = int.MinValue;

        private byte partialLineAverageThreshold = byte.MaxValue;
        private const int partialLineAverageThresholdMaximum = byte.MaxValue;
        private ISearchAreaParameters m_SearchAreaParameters = new nqSearchAreaParameters();
        private ISkipMargin m_SkipMargin = new nqSkipMargin();
        private double verticalRegistrationOffsetProportionalPart = 0.3;

        protected internal nqImageStabilization(EagleViewCameraImageSettings aCameraImageParent)
        {
            parent = aCameraImageParent;
        }

        /// <summary>
        /// For the XML deserializer: a stored copy, without parent, whose values the parent's
        /// Stabilization setter copies into its own instance.
        /// </summary>
        private nqImageStabilization()
        {
        }

        public int CenterXOffset { get; set; }


        public byte PartialLineAverageThreshold
        {
            get => partialLineAverageThreshold;
            set => partialLineAverageThreshold = (byte) AuxMath.LimitValue
                (value, 0, partialLineAverageThresholdMaximum);
        }

        public double VerticalRegistrationOffsetProportionalPart
        {
            get => verticalRegistrationOffsetProportionalPart;
            // Limited to the range 0 to 3, so 4.2 is stored as 3 and −1 as 0.
            set => verticalRegistrationOffsetProportionalPart = AuxMath.LimitValue(value, 0, 3);
        }

        public bool UseSensor { get; set; }
        public bool UseHardwareSignal { get; set; }

        /// <summary>
        /// Truncated to whole pixels: a height of 1200 with ratio 1 gives 1200, and
        /// ReferencePatternHeight is then 1200 × 0.75 = 900.
        /// </summary>
        [XmlIgnore]
        public int SearchWindowHeight => (int) (parent.ImageHeight * SearchWindowHeightToImageHeightRatio);

        [XmlIgnore]
        public int ReferencePatternHeight => (int) (SearchWindowHeight * ReferencePatternHeightToSearchWindowHeightRatio);

        /// <summary>
        /// A strip NumberOfColumns wide that starts at FirstColumn and covers the full image
        /// height.
        /// </summary>
        [XmlIgnore]
        public Rectangle RegistrationArea => new Rectangle(FirstColumn, 0, NumberOfColumns, parent.ImageHeight);

        [XmlIgnore]
        public int FirstColumn
        {
            get
            {
                int calculatedResult;
                int imageWidthSubtractNumberOfColumns = parent.ImageWidth - NumberOfColumns;
                // The centred position is used when dynamic calculation is switched off or no
                // dynamic column has been set.
                if (!AllowDynamicCalculationOfYRegistrationZone || FirstDynamicColumn == int.MinValue)
                {
                    // Example: width 1600 and 256 columns give 1344 / 2 = 672; a CenterXOffset of
                    // 10 moves it left to 662.
                    calculatedResult = imageWidthSubtractNumberOfColumns/2 - CenterXOffset;
                }
                else
                {
                    calculatedResult = FirstDynamicColumn;
                }

                // Limits the start so the strip stays within the image, from column 0 up to the
                // width minus the column count.
                calculatedResult = AuxMath.LimitValue(calculatedResult, 0, imageWidthSubtractNumberOfColumns);
                // For non-negative values this rounds down to a multiple of 32: 662 becomes 640,
                // while 672 stays 672.
                calculatedResult = (calculatedResult >> 5) << 5;
                return calculatedResult;
            }
        }

        [XmlIgnore]
        public ISkipMargin SkipMargin
        {
            get => m_SkipMargin;
            set
            {
                // Null is ignored; otherwise the values are copied into the existing margin, which
                // is not written to XML.
                if (value != null)
                {
                    AuxiliaryFunctions.Reflection.AssignFromOther(value, m_SkipMargin);
                }
            }
        }

        public ISearchAreaParameters SearchAreaParameters
        {
            get => m_SearchAreaParameters;
            set
            {
                // As with SkipMargin, values are copied into the existing object, but this
                // property is serialized.
                if (value != null)
                {
                    AuxiliaryFunctions.Reflection.AssignFromOther(value, m_SearchAreaParameters);
                }
            }
        }

    }
}
