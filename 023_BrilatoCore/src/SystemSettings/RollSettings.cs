/*
 * Holds the job's roll geometry in the Job store: repeat height and its maximum in millimetres,
 * images per lane, repeats per roll, a tracking offset and an overflow autoreset time. Line
 * counts, storage capacity and repeat lengths are computed on every read, never stored, and each
 * millimetre setter passes an onChanged callback that also announces its computed counterpart.
 */
using System;
using JalbeNix.ServiceRegistry;
using System.Collections.Generic;
using System.ComponentModel;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace Brilato.Core.SystemSettings
{
    /// <summary>
    /// The roll of the job: repeat height and how many repeats and images a roll holds. Pixel and
    /// line values follow from the millimetre values by the stripe camera resolution.
    /// </summary>
    [StoreIn(StoreIn.Job)]
    public class RollSettings : NotifyPropertyChanged, ISettings, IRollSettings
    {
        public IEnumerable<SettingsType> Types => new[] { SettingsType.Roll };

        private double m_PhysicalRepeatHeight_mm;
        public double PhysicalRepeatHeight_mm { get { return m_PhysicalRepeatHeight_mm; } set { SetProperty(ref m_PhysicalRepeatHeight_mm, value, onChanged: () => NotifyPropertyChange(nameof(PhysicalRepeatHeight_px))); } }
        /// <summary>
        /// Uses Math.Round's default to-even rule: at 1 mm per line, 100.5 mm gives 100, not 101.
        /// </summary>
        public int PhysicalRepeatHeight_px => (int)Math.Round(PhysicalRepeatHeight_mm / MillimetresPerLine);
        private double m_MaxPhysicalRepeatHeight_mm;
        public double MaxPhysicalRepeatHeight_mm { get { return m_MaxPhysicalRepeatHeight_mm; } set { SetProperty(ref m_MaxPhysicalRepeatHeight_mm, value, onChanged: () => NotifyPropertyChange(nameof(MaxCameraRepeatHeight_lines))); } }
        private int m_ImagesPerLane;
        public int ImagesPerLane { get { return m_ImagesPerLane; } set { SetProperty(ref m_ImagesPerLane, value); } }
        /// <summary>
        /// An int product with no stored copy: 1000 repeats times 4 images gives 4000 entries;
        /// products past int range wrap in an unchecked context.
        /// </summary>
        public int MaxDefectStorageEntriesPerRoll => MaxRepeatsPerRoll * ImagesPerLane;
        private int m_MaxRepeatsPerRoll;
        public int MaxRepeatsPerRoll { get { return m_MaxRepeatsPerRoll; } set { SetProperty(ref m_MaxRepeatsPerRoll, value); } }
        private double m_EagleViewTrackingOffsetMM;
        public double EagleViewTrackingOffsetMM { get { return m_EagleViewTrackingOffsetMM; } set { SetProperty(ref m_EagleViewTrackingOffsetMM, value); } }
        public int MaxCameraRepeatHeight_lines => (int)Math.Round(MaxPhysicalRepeatHeight_mm / MillimetresPerLine);
        private int m_MaximumNumberOfRepeatsOverflowAutoresetSecondes;
        public int MaximumNumberOfRepeatsOverflowAutoresetSecondes { get { return m_MaximumNumberOfRepeatsOverflowAutoresetSecondes; } set { SetProperty(ref m_MaximumNumberOfRepeatsOverflowAutoresetSecondes, value); } }
        /// <summary>
        /// Length of the repeats in metres.
        /// </summary>
        public double RepeatCountToRepeatLength(long repeatCount)
        {
            // The long count is widened to double before multiplying: 2000 repeats of 450 mm give
            // 900000 mm, or 900 m.
            return repeatCount * PhysicalRepeatHeight_mm / 1000.0;
        }

        /// <summary>
        /// Looked up on every use, so a changed resolution shows in the next computed value; the
        /// Hardware entry must be a HardwareSettings or the cast throws, and the resolution must be
        /// non-zero.
        /// </summary>
        private static double MillimetresPerLine => ((HardwareSettings)ServiceExtensions.Settings[SettingsType.Hardware]).StripeCameraResolutionMM;
    }
}
