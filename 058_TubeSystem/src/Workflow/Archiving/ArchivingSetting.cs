/*
 * Holds the archiving choice for one roll state: a mode, a delay in seconds counted from the
 * ticket's state time, and a destination folder. Each property setter raises a change notification
 * only when the value actually differs, so listeners such as the owning settings collection see
 * only real edits. IMMEDIATE and NEVER mark the two ends of the delay range, and NEVER is the
 * starting delay.
 */
using TubeContracts.Pattern;
using System.IO;
using System;
using TubeContracts.Infrastructure;

namespace TubeSystem.Workflow.Archiving
{
    /// <summary>
    /// Configuration for a certain <see cref="TubeContracts.QLink.RollState">RollState.</see> value.
    /// </summary>
    public class ArchivingSetting : NotifyPropertyChanged, ICloneable, IHumanReadable
    {
        /// <summary>
        /// A delay of zero lets a ticket qualify once any time has passed since its state change;
        /// NEVER, the largest uint, means no timed archiving to HasDestination and to the extension
        /// checks.
        /// </summary>
        public const uint IMMEDIATE = 0;
        public const uint NEVER = uint.MaxValue;

        /// <summary>
        /// Builds a fresh instance with the same three values; handlers attached to PropertyChanged
        /// on this object are not carried over to the copy.
        /// </summary>
        public object Clone()
        {
            return new ArchivingSetting()
            {
                ArchiveAfterSeconds = ArchiveAfterSeconds,
                DestinationFolder = (string)DestinationFolder.Clone(),
                Mode = Mode
            };
        }

        ArchivingMode m_Mode;
        /// <summary>
        /// Defines archiving behavior when ticket has this RollState.
        /// </summary>
        public ArchivingMode Mode
        {
            get { return m_Mode; }
            set
            {
                if (value != this.m_Mode)
                {
                    this.m_Mode = value;
                    NotifyPropertyChange(nameof(Mode));
                }
            }
        }

        uint m_ArchiveAfterSeconds = NEVER;
        /// <summary>
        /// Ticket is archived after specified amount of time.
        /// The timer starts with <see cref="TubeContracts.QLink.IRollTicketInfo.StateTime"/>,
        /// i.e. when the ticket changes state.
        /// </summary>
        public uint ArchiveAfterSeconds
        {
            get { return m_ArchiveAfterSeconds; }
            set
            {
                if (value != this.m_ArchiveAfterSeconds)
                {
                    this.m_ArchiveAfterSeconds = value;
                    NotifyPropertyChange(nameof(ArchiveAfterSeconds));
                }
            }
        }

        string m_DestinationFolder = string.Empty;
        /// <summary>
        /// Destination folder where to copy or move the files.
        /// </summary>
        public string DestinationFolder
        {
            get { return m_DestinationFolder; }
            set
            {
                if (value != this.m_DestinationFolder)
                {
                    this.m_DestinationFolder = value;
                    NotifyPropertyChange(nameof(DestinationFolder));
                }
            }
        }

        /// <summary>
        /// True only for Move, Export or Enqueue, when the folder exists at the moment of the call
        /// and the delay is not NEVER; Delete and None always give false, and an empty folder
        /// string fails Directory.Exists.
        /// </summary>
        public bool HasDestination
        {
            get
            {
                if ((Mode == ArchivingMode.Move ||
                    Mode == ArchivingMode.Export ||
                    Mode == ArchivingMode.Enqueue) &&
                    Directory.Exists(DestinationFolder) &&
                    ArchiveAfterSeconds != NEVER)
                { return true; }
                else
                { return false; }
            }
        }

        public override string ToString()
        {
            // For Move with 3600 seconds and an empty folder this gives "Mode: Move; Time: 3600;
            // Destination: ".
            return String.Format("Mode: {0}; Time: {1}; Destination: {2}", Mode, m_ArchiveAfterSeconds, m_DestinationFolder);
        }

        public string ToHumanReadableText()
        {
            return ToString();
        }
    }
}
