/*
 * Exposes one roll state's entry in a shared ArchivingSettings object as bindable properties for a
 * grid row. GetList builds one adapter per state, and every adapter points at the same settings
 * instance, so each edit writes straight into it. The archive delay is held as a
 * TimeMultiplierResult seeded from the stored seconds. Changes to its value or multiplier are
 * stored back as seconds.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TubeContracts.QLink;
using TubeSystem.Workflow.Archiving;

namespace JalbeNix.QLink.UI.Settings
{
    public class ArchivingSettingAdapter : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared with every adapter from the same GetList call; each adapter touches only the
        /// entry indexed by its own roll state.
        /// </summary>
        private ArchivingSettings m_settings;

        private readonly RollState m_rollState;

        /// <summary>
        /// After construction this is the source for ArchiveTime and ArchiveMultiplier, and its
        /// Seconds are written back on each change.
        /// </summary>
        private TimeMultiplierResult m_multiplier;

        private ArchivingSettingAdapter(RollState state, ArchivingSettings settings)
        {
            m_settings = settings;
            m_rollState = state;
            m_multiplier = TimeMultiplierResult.Create(m_settings[m_rollState].ArchiveAfterSeconds);
        }

        /// <summary>
        /// Rows follow the enumeration order of states; an empty sequence gives an empty
        /// collection.
        /// </summary>
        public static ObservableCollection<ArchivingSettingAdapter> GetList(ArchivingSettings settings, IEnumerable<RollState> states)
        {
            ObservableCollection<ArchivingSettingAdapter> result = new ObservableCollection<ArchivingSettingAdapter>();
            foreach (RollState state in states)
            {
                result.Add(new ArchivingSettingAdapter(state, settings));
            }
            return result;
        }

        public RollState RollState => m_rollState;

        public ArchivingMode Mode
        {
            get
            {
                return m_settings[m_rollState].Mode;
            }
            set
            {
                m_settings[m_rollState].Mode = value;
                FirePropertyChanged();
            }
        }

        public string DestinationFolder
        {
            get
            {
                return m_settings[m_rollState].DestinationFolder;
            }
            set
            {
                m_settings[m_rollState].DestinationFolder = value;
                FirePropertyChanged();
            }
        }

        public uint? ArchiveTime
        {
            get
            {
                // Both 0 and uint.MaxValue are shown as a blank field.
                return (m_multiplier.Value == uint.MaxValue || m_multiplier.Value == 0) ? (uint?)null : m_multiplier.Value;
            }
            set
            {
                // A null from a cleared field is ignored, leaving the stored seconds unchanged.
                if (value.HasValue)
                {
                    // With a nonzero multiplier, a typed 0 is raised to 1, storing one unit of
                    // that multiplier instead.
                    if (value == 0 && m_multiplier.Multiplier != 0)
                    {
                        value = 1;
                    }

                    m_multiplier.Value = value.Value;
                    m_settings[m_rollState].ArchiveAfterSeconds = m_multiplier.Seconds;
                    FirePropertyChanged();
                }
            }
        }

        public Multipliers ArchiveMultiplier
        {
            get
            {
                return m_multiplier.Multiplier;
            }
            set
            {
                m_multiplier.Multiplier = value;
                m_settings[m_rollState].ArchiveAfterSeconds = m_multiplier.Seconds;
                FirePropertyChanged();
                // ArchiveTime reads from the same multiplier object, so it is also announced for
                // the view to re-read.
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(ArchiveTime)));
            }
        }

        /// <summary>
        /// The empty default handler lets PropertyChanged be invoked without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (d, e) =>
        {
        };

        private void FirePropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
