/*
 * Exposes the QLink rewinder settings contract with fixed, minimal behaviour. Only
 * LoadRollInverted, Types and PropertyChanged can be used safely. LoadRollInverted always reads
 * false. Types reports the single QLinkRewinder category, and PropertyChanged starts with an empty
 * handler, so raising it needs no null check. Every other property accessor and Assign throws
 * NotImplementedException, so code handed this object must not touch those members.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using TubeContracts.Configuration;

namespace TubeWorkflowEditor
{
    /// <summary>
    /// Implements both the rewinder-specific interface and the general ISettings interface, so it
    /// can be passed wherever either is expected.
    /// </summary>
    internal class QlinkRewinderSettingsFake : IQLinkRewinderSettings, ISettings
    {
        /// <inheritdoc />
        public bool LoadRollInverted
        {
            // The getter returns a constant, so whatever callers set, they always read back false.
            get { return false; }
            // The setter discards the value and raises no PropertyChanged, so bindings never see a
            // change.
            set { }
        }

        /// <inheritdoc />
        public int RetroSpectRatio
        {
            // Both accessors throw, so reading or writing this property fails at once with
            // NotImplementedException; the same holds for each property below except Types.
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <inheritdoc />
        public List<IRollTicketSourceInfo> SourceInfos => throw new NotImplementedException();

        /// <inheritdoc />
        public long SynchronizationOffset
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <inheritdoc />
        public long SynchronizationOffset_lines => throw new NotImplementedException();

        /// <inheritdoc />
        public double SynchronizationOffset_repeats => throw new NotImplementedException();

        /// <inheritdoc />
        public long WorkflowToWasteOffset
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <inheritdoc />
        public long WorkflowToWasteOffset_lines => throw new NotImplementedException();

        /// <inheritdoc />
        public int WorkflowToWasteOffset_Repeats => throw new NotImplementedException();

        /// <inheritdoc />
        public double AdditionalSignalEnqueuingOffset => throw new NotImplementedException();

        /// <inheritdoc />
        public bool ShowWastePosition
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <inheritdoc />
        public bool StopForNotInspected
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <inheritdoc />
        public bool WasteRewinderEnabled => throw new NotImplementedException();

        /// <inheritdoc />
        public bool SteadyWasteSignal
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <inheritdoc />
        public bool CreateAutoWasteSignals
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <inheritdoc />
        public Rect DefectImageWindowBounds
        {
            // Window-placement code that restores or saves bounds through this object will throw
            // here and at QLinkRewinderWindowBounds.
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <inheritdoc />
        public long WorkflowDefectOffset => throw new NotImplementedException();

        /// <inheritdoc />
        public long WorkflowDefectOffset_lines => throw new NotImplementedException();

        /// <inheritdoc />
        public Rect QLinkRewinderWindowBounds
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <inheritdoc />
        public bool HighlightNotLoadedLanes => throw new NotImplementedException();

        /// <inheritdoc />
        public bool DisableNotLoadedLanes => throw new NotImplementedException();

        /// <inheritdoc />
        public void Assign(object source)
        {
            // Copying settings into this object always throws, whatever the source, including
            // null.
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public IEnumerable<SettingsType> Types { get; } = new[] { SettingsType.QLinkRewinder };

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged = (d, e) => { };
    }
}
