using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Hardware;
using TubeContracts.IO;

namespace Brilato.Core.InspectionConfig
{
    /// <summary>
    /// The stripe settings of one scan mode (NORMAL, REFLECTIVE, REFLECTIVE_BRIGHTFIELD, ...).
    /// </summary>
    public class nqScanModeInspectionSetting
    {
        public double PhysicalStripeHeight_mm { get; set; }

        public double HeightCompensationFactor { get; set; }

        public int GlobalStripeOffset { get; set; }

        public int StripeCamera_EncoderStripeOffset_pulses { get; set; }

        public bool BackingBarIsAngled { get; set; }

        /// <summary>
        /// With Localizable the mode is shown under its name in Localization for the current
        /// language.
        /// </summary>
        public bool Localizable { get; set; }

        public nqLocalization Localization { get; set; }

        /// <summary>
        /// Per camera, indexed by camera number from 0.
        /// </summary>
        public int[] StripeOffsets { get; set; } = new int[0];

        public int[] LeftPaddings { get; set; } = new int[0];

        public int[] StripeWidthNumberOfUsedPixels { get; set; } = new int[0];

        public int PlacementOffset_mm { get; set; }

        /// <summary>
        /// Digital gain per camera, separated by ';' ("0.5;0;1.2").
        /// </summary>
        public string StripeCameraDigitalGains { get; set; } = string.Empty;

        public bool MinimizeStripeWidth { get; set; }

        /// <summary>
        /// Pixel positions of the four EagleView sync LEDs in the master stripe; 0 means not set.
        /// </summary>
        public int[] TraversingCameraSyncLedOffsetX { get; set; } = new int[4];

        public int[] TraversingCameraSyncLedOffsetY { get; set; } = new int[4];

        public int GetStripeOffset(int camIndex)
        {
            return StripeOffsets[camIndex];
        }

        /// <summary>
        /// A copy whose per camera arrays are copies too.
        /// </summary>
        public nqScanModeInspectionSetting Clone()
        {
            var clone = (nqScanModeInspectionSetting)MemberwiseClone();
            clone.StripeOffsets = (int[])StripeOffsets.Clone();
            clone.LeftPaddings = (int[])LeftPaddings.Clone();
            clone.StripeWidthNumberOfUsedPixels = (int[])StripeWidthNumberOfUsedPixels.Clone();
            clone.TraversingCameraSyncLedOffsetX = (int[])TraversingCameraSyncLedOffsetX.Clone();
            clone.TraversingCameraSyncLedOffsetY = (int[])TraversingCameraSyncLedOffsetY.Clone();
            return clone;
        }
    }

    /// <summary>
    /// The scan modes by name, written as ScanModeInspectionSettings.xml in the system settings.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class ScanModeInspectionSettings : Dictionary<string, nqScanModeInspectionSetting>, ISettings, IAssignableSetting, IScanModeInspectionSetting, ICloneable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public IEnumerable<SettingsType> Types => new[] { SettingsType.ScanModeInspection };

        private string m_SelectedSettingsKey = "NORMAL";

        /// <summary>
        /// The scan mode in use; HeightCompensationFactor, StripeCamera_EncoderStripeOffset_pulses
        /// and GlobalStripeOffset read and write the set of this name.
        /// </summary>
        public string SelectedSettingsKey
        {
            get { return m_SelectedSettingsKey; }
            set
            {
                m_SelectedSettingsKey = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedSettingsKey)));
            }
        }

        public double HeightCompensationFactor { get { return Selected.HeightCompensationFactor; } set { Selected.HeightCompensationFactor = value; } }

        public int StripeCamera_EncoderStripeOffset_pulses { get { return Selected.StripeCamera_EncoderStripeOffset_pulses; } set { Selected.StripeCamera_EncoderStripeOffset_pulses = value; } }

        public int GlobalStripeOffset { get { return Selected.GlobalStripeOffset; } set { Selected.GlobalStripeOffset = value; } }

        /// <summary>
        /// The set of the selected mode; a set of that name is made when missing (no settings file
        /// yet, or a copy taking the key before the values).
        /// </summary>
        private nqScanModeInspectionSetting Selected => TryGetValue(SelectedSettingsKey, out var selected) ? selected : this[SelectedSettingsKey] = new nqScanModeInspectionSetting();

        private static IHardwareSettings Hardware => (IHardwareSettings)ServiceExtensions.Settings[SettingsType.Hardware];

        private void Changed(params string[] names)
        {
            foreach (var name in names)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        public bool BackingBarIsAngled { get { return Selected.BackingBarIsAngled; } set { Selected.BackingBarIsAngled = value; } }

        public double PhysicalStripeHeight_mm
        {
            get { return Selected.PhysicalStripeHeight_mm; }
            set
            {
                Selected.PhysicalStripeHeight_mm = value;
                Changed(nameof(PhysicalStripeHeight_mm), nameof(CameraStripeHeight_lines), nameof(CameraPhysicalStripeHeight_mm));
            }
        }

        public int PlacementOffset_mm { get { return Selected.PlacementOffset_mm; } set { Selected.PlacementOffset_mm = value; Changed(nameof(PlacementOffset_mm)); } }

        public string StripeCameraDigitalGains { get { return Selected.StripeCameraDigitalGains; } set { Selected.StripeCameraDigitalGains = value; } }

        /// <summary>
        /// The per camera offsets of the selected mode as text, separated by ';'.
        /// </summary>
        public string StripeOffsets
        {
            get { return string.Join(";", Selected.StripeOffsets); }
            set { Selected.StripeOffsets = value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray(); }
        }

        public int[] StripeOffsetsToProcess => Selected.StripeOffsets;

        public int[] TraversingCameraSyncLedOffsetX => Selected.TraversingCameraSyncLedOffsetX;

        public int[] TraversingCameraSyncLedOffsetY => Selected.TraversingCameraSyncLedOffsetY;

        public bool MinimizeStripeWidth => Selected.MinimizeStripeWidth;

        public int[] LeftPaddings => Selected.LeftPaddings;

        public int[] StripeWidthNumberOfUsedPixels => Selected.StripeWidthNumberOfUsedPixels;

        /// <summary>
        /// The used pixels of all cameras side by side, as CopyStripe lays them into a line.
        /// </summary>
        public int StripeWidthTotalNumberOfUsedPixels => StripeWidthNumberOfUsedPixels.Sum();

        /// <summary>
        /// The image line width: the used pixels rounded up to whole blocks of 16 pixels.
        /// </summary>
        public int AlignedStripeWidthTotalNumberOfUsedPixels => (StripeWidthTotalNumberOfUsedPixels + 15) & ~15;

        /// <summary>
        /// The pixels of an image line past the used ones (the zones take imageWidth minus these).
        /// </summary>
        public int StripeWidthTotalNumberOfUnusedPixels => AlignedStripeWidthTotalNumberOfUsedPixels - StripeWidthTotalNumberOfUsedPixels;

        /// <summary>
        /// Grows the arrays of the selected mode when cameraIndex lies past their end.
        /// </summary>
        public void SetPadding(int cameraIndex, int padding, int usedWidth)
        {
            var mode = Selected;
            int[] paddings = mode.LeftPaddings, used = mode.StripeWidthNumberOfUsedPixels;
            Array.Resize(ref paddings, Math.Max(paddings.Length, cameraIndex + 1));
            Array.Resize(ref used, Math.Max(used.Length, cameraIndex + 1));
            paddings[cameraIndex] = padding;
            used[cameraIndex] = usedWidth;
            mode.LeftPaddings = paddings;
            mode.StripeWidthNumberOfUsedPixels = used;
            Changed(nameof(LeftPaddings), nameof(StripeWidthNumberOfUsedPixels), nameof(StripeWidthTotalNumberOfUsedPixels),
                nameof(AlignedStripeWidthTotalNumberOfUsedPixels), nameof(StripeWidthTotalNumberOfUnusedPixels));
        }

        /// <summary>
        /// The gain the entry of the camera in StripeCameraDigitalGains gives; 0 (no gain) when
        /// the camera has no entry.
        /// </summary>
        public double GetDigitalGain(int cameraIndex)
        {
            var gains = StripeCameraDigitalGains.Split(';');
            return cameraIndex < gains.Length && double.TryParse(gains[cameraIndex], NumberStyles.Float, CultureInfo.InvariantCulture, out double gain) ? gain : 0;
        }

        public double StripeCameraResolution_mm => Hardware.StripeCameraResolutionMM;

        /// <summary>
        /// The resolution in scan direction: a stripe of x mm takes x * HeightCompensationFactor /
        /// StripeCameraResolutionMM lines.
        /// </summary>
        public double CorrectedStripeCameraResolutionMM => StripeCameraResolution_mm / HeightCompensationFactor;

        public double EncoderHighResolution_mm => Hardware.EncoderResolution_mm;

        public double StripeCamera_EncoderResolution_mm => Hardware.EncoderResolution_mm * Hardware.StripeCamera_EncoderResolution_multiplier;

        public int StripeCamera_EncoderStripeHeight_pulses => (int)Math.Round(PhysicalStripeHeight_mm / StripeCamera_EncoderResolution_mm);

        /// <summary>
        /// The encoder distance between two stripe triggers.
        /// </summary>
        public int StripeCamera_EncoderStripeHeightWithOffset_pulses => StripeCamera_EncoderStripeHeight_pulses + StripeCamera_EncoderStripeOffset_pulses;

        public double StripeCamera_EncoderStripeHeightWithOffset_mm_per_stripe => StripeCamera_EncoderStripeHeightWithOffset_pulses * StripeCamera_EncoderResolution_mm;

        /// <summary>
        /// The web length one stripe stands for (the web moves this far between two triggers).
        /// </summary>
        public double CameraPhysicalStripeHeight_mm => StripeCamera_EncoderStripeHeightWithOffset_mm_per_stripe;

        public int CameraStripeHeight_lines => (int)Math.Round(PhysicalStripeHeight_mm / CorrectedStripeCameraResolutionMM);

        public double CameraCorrectedStripeHeight_mm => CameraStripeHeight_lines * CorrectedStripeCameraResolutionMM;

        /// <summary>
        /// Lines per millimetre of web, in units of 1 / StripeCameraResolutionMM: a web distance
        /// of x mm is x / StripeCameraResolutionMM * this factor stripe lines.
        /// </summary>
        public double StripeCamera_StaticStripeCorrectionFactor => CameraStripeHeight_lines * StripeCameraResolution_mm / CameraPhysicalStripeHeight_mm;

        /// <summary>
        /// Keeps the encoder stripe height with offset between 1 and MaxEncoderPulses.
        /// </summary>
        public int LimitEncoderOffsetPulses(int newScanModeInspectionSetting_StripeCamera_EncoderStripeOffset_pulses)
        {
            int height = StripeCamera_EncoderStripeHeight_pulses;
            return Math.Max(1 - height, Math.Min(Hardware.MaxEncoderPulses - height, newScanModeInspectionSetting_StripeCamera_EncoderStripeOffset_pulses));
        }

        /// <summary>
        /// Keeps the stripe height at 1 encoder pulse at least, and with the offset at
        /// MaxEncoderPulses at most.
        /// </summary>
        public double LimitPhysicalStripeHeight(double newScanModeInspectionSetting_PhysicalStripeHeight_mm)
        {
            double resolution = StripeCamera_EncoderResolution_mm;
            int offset = StripeCamera_EncoderStripeOffset_pulses;
            return Math.Max(Math.Max(1, 1 - offset) * resolution, Math.Min((Hardware.MaxEncoderPulses - offset) * resolution, newScanModeInspectionSetting_PhysicalStripeHeight_mm));
        }

        /// <summary>
        /// The stored content is the set of entries and the selected mode, so a load replaces
        /// them by those of src.
        /// </summary>
        public void AssignAs(object src, StoreIn destinationType)
        {
            Clear();
            foreach (var entry in (ScanModeInspectionSettings)src)
            {
                Add(entry.Key, entry.Value);
            }
            SelectedSettingsKey = ((ScanModeInspectionSettings)src).SelectedSettingsKey;
        }

        public object Clone()
        {
            var clone = new ScanModeInspectionSettings { m_SelectedSettingsKey = m_SelectedSettingsKey };
            foreach (var entry in this)
            {
                clone.Add(entry.Key, entry.Value.Clone());
            }
            return clone;
        }
    }

    /// <summary>
    /// Display texts by language code ("en", "de", ...).
    /// </summary>
    public class nqLocalization : Dictionary<string, string>
    {
    }
}
