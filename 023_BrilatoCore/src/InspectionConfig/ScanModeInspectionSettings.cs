using System.Collections.Generic;
using System.ComponentModel;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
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

        public int GetStripeOffset(int camIndex)
        {
            return StripeOffsets[camIndex];
        }
    }

    /// <summary>
    /// The scan modes by name, written as ScanModeInspectionSettings.xml in the system settings.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class ScanModeInspectionSettings : Dictionary<string, nqScanModeInspectionSetting>, ISettings, IAssignableSetting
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

        public double HeightCompensationFactor { get { return this[SelectedSettingsKey].HeightCompensationFactor; } set { this[SelectedSettingsKey].HeightCompensationFactor = value; } }

        public int StripeCamera_EncoderStripeOffset_pulses { get { return this[SelectedSettingsKey].StripeCamera_EncoderStripeOffset_pulses; } set { this[SelectedSettingsKey].StripeCamera_EncoderStripeOffset_pulses = value; } }

        public int GlobalStripeOffset { get { return this[SelectedSettingsKey].GlobalStripeOffset; } set { this[SelectedSettingsKey].GlobalStripeOffset = value; } }

        /// <summary>
        /// The stored content is the set of entries, so a load replaces the entries by those of
        /// src.
        /// </summary>
        public void AssignAs(object src, StoreIn destinationType)
        {
            Clear();
            foreach (var entry in (ScanModeInspectionSettings)src)
            {
                Add(entry.Key, entry.Value);
            }
        }
    }

    /// <summary>
    /// Display texts by language code ("en", "de", ...).
    /// </summary>
    public class nqLocalization : Dictionary<string, string>
    {
    }
}
