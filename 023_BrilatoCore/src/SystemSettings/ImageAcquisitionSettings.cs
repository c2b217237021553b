/*
 * Holds the image acquisition settings of the stripe cameras and the traversing camera. Only a few
 * values are stored; the line values are computed on each read from other registered settings: the
 * roll's physical repeat height in pixels, the inspection's extra visible lines, the stripe
 * camera's AOI values, and the hardware's encoder and stripe camera resolutions. Because nothing
 * derived is cached, a change in those settings shows at the next read. Each derived getter casts
 * the registered setting to its type, so those settings must be registered before any derived
 * value is read.
 */
using System;
using JalbeNix.ServiceRegistry;
using JalbeNix.Vision.Contracts;
using System.Collections.Generic;
using System.ComponentModel;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace Brilato.Core.SystemSettings
{
    /// <summary>
    /// Image acquisition of the stripe cameras and of the traversing camera. Line values follow from
    /// the repeat height of the roll and the camera and encoder resolutions of the hardware.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class ImageAcquisitionSettings : NotifyPropertyChanged, ISettings, IImageAcquisitionSettings, IAoiSettings
    {
        /// <summary>
        /// Lists the single settings type this object serves.
        /// </summary>
        public IEnumerable<SettingsType> Types => new[] { SettingsType.ImageAcquisition };

        /// <summary>
        /// Read from the roll settings on each access; the traversing camera's corrected repeat
        /// height returns this same value.
        /// </summary>
        public int CameraRepeatHeightCorrected_lines => ((IRollSettings)ServiceExtensions.Settings[SettingsType.Roll]).PhysicalRepeatHeight_px;
        public int TraversingCamera_CorrectedLabelRepeatHeight_Lines => CameraRepeatHeightCorrected_lines;
        public int TraversingCamera_NumberOfLabelsOnCylinder { get; set; } = 1;
        public int TraversingCamera_MaxDistanceBetweenImages_EncoderImpulses { get; set; }
        /// <summary>
        /// Turns encoder impulses into millimetres, then into stripe camera lines, rounded with
        /// Math.Round's default to-even rule. Example: 1000 impulses at 0.05 mm per impulse is 50
        /// mm, and at 0.1 mm per line that gives 500 lines.
        /// </summary>
        public int TraversingCamera_MaxDistanceBetweenImages_StripeCameraLines => (int)Math.Round(TraversingCamera_MaxDistanceBetweenImages_mm / Hardware.StripeCameraResolutionMM);
        public double TraversingCamera_MaxDistanceBetweenImages_mm => TraversingCamera_MaxDistanceBetweenImages_EncoderImpulses * Hardware.EncoderResolution_mm;
        public double TraversingCamera_DistanceBetweenImages_mm => TraversingCamera_DistanceBetweenImages_EncoderImpulses * Hardware.EncoderResolution_mm;
        public int TraversingCamera_DistanceBetweenImages_EncoderImpulses { get; set; }
        /// <summary>
        /// Uses the same impulse-to-millimetre-to-line path as the maximum distance, but starts
        /// from the set distance between images.
        /// </summary>
        public int TraversingCamera_CorrectedDistanceBetweenImages_StripeCameraLines => (int)Math.Round(TraversingCamera_DistanceBetweenImages_mm / Hardware.StripeCameraResolutionMM);
        public bool TraversingCamera_IsHardwareFullResolutionMode { get; set; }
        /// <summary>
        /// One repeat plus the extra lines both before and after it. Example: a 2000-line repeat
        /// with 50 extra lines gives 2000 + 2 × 50 = 2100 lines.
        /// </summary>
        public int LiveSnapshotHeight => CameraRepeatHeightCorrected_lines + 2 * ((IInspectionSettings)ServiceExtensions.Settings[SettingsType.Inspection]).NumberOfVisibleExtraLinesBeforeAndAfterRepeat;

        /// <summary>
        /// Unlike the plain auto-properties above, these two flags raise change notifications
        /// through SetProperty.
        /// </summary>
        private bool m_AllowBacklog;
        public bool AllowBacklog { get { return m_AllowBacklog; } set { SetProperty(ref m_AllowBacklog, value); } }
        private bool m_WriteImagesInSeparateThread;
        public bool WriteImagesInSeparateThread { get { return m_WriteImagesInSeparateThread; } set { SetProperty(ref m_WriteImagesInSeparateThread, value); } }

        /// <summary>
        /// The stripe cameras' AOI start offset and expansion, as set in the stripe camera settings.
        /// </summary>
        public int StartOffset => ((IStripeCameraSettings)ServiceExtensions.Settings[SettingsType.StripeCamera]).AoiStartOffset;
        public int ExpansionSize => ((IStripeCameraSettings)ServiceExtensions.Settings[SettingsType.StripeCamera]).AoiExpansionSize;

        /// <summary>
        /// Looked up on each read and cast to the concrete HardwareSettings class, so the
        /// registered hardware setting must be of that class.
        /// </summary>
        private static HardwareSettings Hardware => (HardwareSettings)ServiceExtensions.Settings[SettingsType.Hardware];
    }
}
