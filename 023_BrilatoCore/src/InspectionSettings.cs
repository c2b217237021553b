/*
 * Holds the job's inspection parameters, stored with the job and listed under
 * SettingsType.Inspection. Most settable values keep a backing field and are written through
 * SetProperty of the base class. The read-only members are worked out again on each read:
 * subsampling and recurring-defect switches, grayscale channel weights, and pixel sizes for the
 * absolute defect thresholds. The pixel sizes take the stripe camera resolution from the hardware
 * settings in the service registry, so they follow whatever hardware settings are current at the
 * time of the read.
 */
using System;
using Brilato.Core.SystemSettings;
using JalbeNix.ServiceRegistry;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Xml.Serialization;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.IO;
using TubeContracts.Inspection;
using TubeContracts.Pattern;

namespace Brilato.Core
{
    /// <summary>
    /// Inspection parameters of the job. Absolute defect sizes are given in square millimetres and
    /// taken to pixels by the stripe camera resolution.
    /// </summary>
    [StoreIn(StoreIn.Job)]
    public class InspectionSettings : NotifyPropertyChanged, ISettings, IInspectionSettings
    {
        public IEnumerable<SettingsType> Types => new[] { SettingsType.Inspection };

        public int NumberOfVisibleExtraLinesBeforeAndAfterRepeat { get; set; }
        /// <summary>
        /// Defaults to 1 &lt;&lt; 16 = 65536 lines, and FitsInBuffer compares against it. Unlike
        /// most properties here, its setter is a plain auto-property and does not go through
        /// SetProperty.
        /// </summary>
        public long StripedBitmapRingBufferLines { get; set; } = 1 << 16;
        private CannyImplementation m_CannyImplementationUsed;
        public CannyImplementation CannyImplementationUsed { get { return m_CannyImplementationUsed; } set { SetProperty(ref m_CannyImplementationUsed, value); } }
        private bool m_Use24V8Erosion;
        public bool Use24V8Erosion { get { return m_Use24V8Erosion; } set { SetProperty(ref m_Use24V8Erosion, value); } }
        private int m_RepeatsInReferenceImage;
        public int RepeatsInReferenceImage { get { return m_RepeatsInReferenceImage; } set { SetProperty(ref m_RepeatsInReferenceImage, value); } }
        private int m_CameraIntersectionExclusionRegionRadius;
        public int CameraIntersectionExclusionRegionRadius { get { return m_CameraIntersectionExclusionRegionRadius; } set { SetProperty(ref m_CameraIntersectionExclusionRegionRadius, value); } }
        private int m_LaneIntersectionExclusionRegionRadius;
        public int LaneIntersectionExclusionRegionRadius { get { return m_LaneIntersectionExclusionRegionRadius; } set { SetProperty(ref m_LaneIntersectionExclusionRegionRadius, value); } }
        private bool m_AssertLaneDefectAreaSignalForStartingRepeat;
        public bool AssertLaneDefectAreaSignalForStartingRepeat { get { return m_AssertLaneDefectAreaSignalForStartingRepeat; } set { SetProperty(ref m_AssertLaneDefectAreaSignalForStartingRepeat, value); } }
        /// <summary>
        /// Derived on each read. When RepeatsInReferenceImage is 0, this gives -1.
        /// </summary>
        public int RepeatsInReferenceImageMinus1 => RepeatsInReferenceImage - 1;
        private bool m_UseCoarseInspection;
        public bool UseCoarseInspection { get { return m_UseCoarseInspection; } set { SetProperty(ref m_UseCoarseInspection, value); } }
        private bool m_UseFineInspection;
        public bool UseFineInspection { get { return m_UseFineInspection; } set { SetProperty(ref m_UseFineInspection, value); } }
        private bool m_EdgeTolerantMode;
        public bool EdgeTolerantMode { get { return m_EdgeTolerantMode; } set { SetProperty(ref m_EdgeTolerantMode, value); } }
        private int m_NumberOfParallelFeedsInAlgorithms;
        public int NumberOfParallelFeedsInAlgorithms { get { return m_NumberOfParallelFeedsInAlgorithms; } set { SetProperty(ref m_NumberOfParallelFeedsInAlgorithms, value); } }
        /// <summary>
        /// True when either factor is above 1. Factors of 0 and 1 both count as no subsampling, so
        /// both must be at most 1 for this to be false.
        /// </summary>
        public bool SubsamplingIsEnabled => SubsamplingHorizontal > 1 || SubsamplingVertical > 1;
        private int m_SubsamplingHorizontal;
        public int SubsamplingHorizontal { get { return m_SubsamplingHorizontal; } set { SetProperty(ref m_SubsamplingHorizontal, value); } }
        private int m_SubsamplingVertical;
        public int SubsamplingVertical { get { return m_SubsamplingVertical; } set { SetProperty(ref m_SubsamplingVertical, value); } }
        /// <summary>
        /// With weighted averaging on, the red, green and blue weights are 0.299, 0.587 and 0.114,
        /// the luma weights of ITU-R BT.601. With it off, each weight is 1/3, a plain mean. In both
        /// cases the three weights add up to 1, so a gray value stays within the range of the input
        /// channels.
        /// </summary>
        public double RGB_to_Grayscale_WeightForRedChannel => EnableRGBtoGrayWeightedAveraging ? 0.299 : 1.0 / 3;
        public double RGB_to_Grayscale_WeightForGreenChannel => EnableRGBtoGrayWeightedAveraging ? 0.587 : 1.0 / 3;
        public double RGB_to_Grayscale_WeightForBlueChannel => EnableRGBtoGrayWeightedAveraging ? 0.114 : 1.0 / 3;
        private bool m_EnableRGBtoGrayWeightedAveraging;
        public bool EnableRGBtoGrayWeightedAveraging { get { return m_EnableRGBtoGrayWeightedAveraging; } set { SetProperty(ref m_EnableRGBtoGrayWeightedAveraging, value); } }
        private bool m_EnableBlurring;
        public bool EnableBlurring { get { return m_EnableBlurring; } set { SetProperty(ref m_EnableBlurring, value); } }
        private int m_NumberOfCylinderRepeats;
        public int NumberOfCylinderRepeats { get { return m_NumberOfCylinderRepeats; } set { SetProperty(ref m_NumberOfCylinderRepeats, value); } }
        private int m_RecurringDefectsGridSizeWidth;
        public int RecurringDefectsGridSizeWidth { get { return m_RecurringDefectsGridSizeWidth; } set { SetProperty(ref m_RecurringDefectsGridSizeWidth, value); } }
        private int m_RecurringDefectsGridSizeHeight;
        public int RecurringDefectsGridSizeHeight { get { return m_RecurringDefectsGridSizeHeight; } set { SetProperty(ref m_RecurringDefectsGridSizeHeight, value); } }
        /// <summary>
        /// Needs both a history length and a minimum count above 0. Setting either one to 0 (or a
        /// negative value) turns detection off.
        /// </summary>
        public bool RecurringDefectsDetectionEnabled => RecurringDefectsHistory > 0 && MinNoRecurringDefectsInHistory > 0;
        private int m_RecurringDefectsHistory;
        public int RecurringDefectsHistory { get { return m_RecurringDefectsHistory; } set { SetProperty(ref m_RecurringDefectsHistory, value); } }
        private int m_MinNoRecurringDefectsInHistory;
        public int MinNoRecurringDefectsInHistory { get { return m_MinNoRecurringDefectsInHistory; } set { SetProperty(ref m_MinNoRecurringDefectsInHistory, value); } }
        private bool m_GenerateDebugInspectionFeatureImages;
        public bool GenerateDebugInspectionFeatureImages { get { return m_GenerateDebugInspectionFeatureImages; } set { SetProperty(ref m_GenerateDebugInspectionFeatureImages, value); } }
        private bool m_GenerateDebugTeachingImages;
        public bool GenerateDebugTeachingImages { get { return m_GenerateDebugTeachingImages; } set { SetProperty(ref m_GenerateDebugTeachingImages, value); } }
        private bool m_GenerateDebugImages;
        public bool GenerateDebugImages { get { return m_GenerateDebugImages; } set { SetProperty(ref m_GenerateDebugImages, value); } }
        private int m_NumberOfBlobFilterThreads;
        public int NumberOfBlobFilterThreads { get { return m_NumberOfBlobFilterThreads; } set { SetProperty(ref m_NumberOfBlobFilterThreads, value); } }
        private int m_LargeSizeFactor;
        public int LargeSizeFactor { get { return m_LargeSizeFactor; } set { SetProperty(ref m_LargeSizeFactor, value); } }
        private int m_MediumSizeFactor;
        public int MediumSizeFactor { get { return m_MediumSizeFactor; } set { SetProperty(ref m_MediumSizeFactor, value); } }
        private bool m_UseRelativeDefectSizeClassification;
        public bool UseRelativeDefectSizeClassification { get { return m_UseRelativeDefectSizeClassification; } set { SetProperty(ref m_UseRelativeDefectSizeClassification, value); } }
        private int m_MediumSizeAbsoluteMM2;
        public int MediumSizeAbsoluteMM2 { get { return m_MediumSizeAbsoluteMM2; } set { SetProperty(ref m_MediumSizeAbsoluteMM2, value); } }
        private int m_LargeSizeAbsoluteMM2;
        public int LargeSizeAbsoluteMM2 { get { return m_LargeSizeAbsoluteMM2; } set { SetProperty(ref m_LargeSizeAbsoluteMM2, value); } }
        /// <summary>
        /// Converts square millimetres to pixels and rounds to the nearest whole pixel. For
        /// example, a resolution of 0.1 mm per pixel gives 0.01 mm² per pixel, so
        /// MediumSizeAbsoluteMM2 = 2 becomes 200 pixels. The result changes whenever the hardware
        /// resolution changes, with no new value stored here.
        /// </summary>
        public int MediumSizeAbsolutePX => (int)Math.Round(MediumSizeAbsoluteMM2 / SquareMillimetresPerPixel);
        public int LargeSizeAbsolutePX => (int)Math.Round(LargeSizeAbsoluteMM2 / SquareMillimetresPerPixel);
        /// <summary>
        /// The limit is inclusive, so a request of exactly StripedBitmapRingBufferLines lines fits.
        /// </summary>
        public bool FitsInBuffer(long lines)
        {
            return lines <= StripedBitmapRingBufferLines;
        }

        /// <summary>
        /// The area of one pixel, taken as a square whose side is the stripe camera resolution in
        /// millimetres. It is read from the service registry on each access, so both pixel
        /// thresholds depend on those hardware settings being registered.
        /// </summary>
        private static double SquareMillimetresPerPixel
        {
            get
            {
                // The registry entry is cast to the concrete HardwareSettings class, not to an
                // interface.
                var resolution = ((HardwareSettings)ServiceExtensions.Settings[SettingsType.Hardware]).StripeCameraResolutionMM;
                return resolution * resolution;
            }
        }
    }
}
