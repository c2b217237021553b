/*
 * Stores the settings of the QLink rewinder and the defect image view. Offsets are held in camera
 * lines, and repeat values are derived by dividing them by the roll's physical repeat height in
 * pixels, read from the settings registry on each access. Types lists both QLinkRewinder and
 * QLinkDefectImageView, so one object serves both. Setting SynchronizationOffset also raises a
 * notification for its repeats value, while the lines properties just return the stored offsets.
 */
using System;
using JalbeNix.ServiceRegistry;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Xml.Serialization;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.IO;
using TubeContracts.Pattern;
using TubeContracts.QLink;

namespace Brilato.Core.SystemSettings
{
    /// <summary>
    /// Settings of the QLink rewinder (qlinkRewinder.xml). Offsets are kept in camera lines; repeat
    /// values follow from the repeat height of the roll.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class QLinkRewinderSettings : NotifyPropertyChanged, ISettings, IQLinkRewinderSettings
    {
        public IEnumerable<SettingsType> Types => new[] { SettingsType.QLinkRewinder, SettingsType.QLinkDefectImageView };

        private bool m_LoadRollInverted;
        public bool LoadRollInverted { get { return m_LoadRollInverted; } set { SetProperty(ref m_LoadRollInverted, value); } }
        private int m_RetroSpectRatio;
        public int RetroSpectRatio { get { return m_RetroSpectRatio; } set { SetProperty(ref m_RetroSpectRatio, value); } }
        /// <summary>
        /// Starts as an empty list; replacing it or adding to it raises no notification.
        /// </summary>
        public List<IRollTicketSourceInfo> SourceInfos { get; set; } = new List<IRollTicketSourceInfo>();
        private long m_SynchronizationOffset;
        /// <summary>
        /// SetProperty is given an onChanged callback that also raises the repeats name, since that
        /// value follows from this offset.
        /// </summary>
        public long SynchronizationOffset { get { return m_SynchronizationOffset; } set { SetProperty(ref m_SynchronizationOffset, value, onChanged: () => NotifyPropertyChange(nameof(SynchronizationOffset_repeats))); } }
        /// <summary>
        /// A plain auto-property: setting it raises no notification, unlike the synchronisation
        /// offset.
        /// </summary>
        public long WorkflowDefectOffset { get; set; }
        public long WorkflowDefectOffset_lines => WorkflowDefectOffset;
        public long SynchronizationOffset_lines => SynchronizationOffset;
        /// <summary>
        /// Cast to double so the division keeps fractions. Example: 3000 lines with a 2000-line
        /// repeat give 1.5 repeats.
        /// </summary>
        public double SynchronizationOffset_repeats => (double)SynchronizationOffset / RepeatHeight_lines;
        private long m_WorkflowToWasteOffset;
        public long WorkflowToWasteOffset { get { return m_WorkflowToWasteOffset; } set { SetProperty(ref m_WorkflowToWasteOffset, value); } }
        public long WorkflowToWasteOffset_lines => WorkflowToWasteOffset;
        /// <summary>
        /// Rounded to a whole repeat with the to-even rule. Example: 5000 lines over 2000 give 2.5,
        /// which rounds to 2.
        /// </summary>
        public int WorkflowToWasteOffset_Repeats => (int)Math.Round((double)WorkflowToWasteOffset / RepeatHeight_lines);
        public double AdditionalSignalEnqueuingOffset { get; set; }
        private bool m_ShowWastePosition;
        public bool ShowWastePosition { get { return m_ShowWastePosition; } set { SetProperty(ref m_ShowWastePosition, value); } }
        private bool m_StopForNotInspected;
        public bool StopForNotInspected { get { return m_StopForNotInspected; } set { SetProperty(ref m_StopForNotInspected, value); } }
        /// <summary>
        /// Any positive waste offset turns the waste rewinder on; zero or a negative offset leaves
        /// it off.
        /// </summary>
        public bool WasteRewinderEnabled => WorkflowToWasteOffset > 0;
        private bool m_SteadyWasteSignal;
        public bool SteadyWasteSignal { get { return m_SteadyWasteSignal; } set { SetProperty(ref m_SteadyWasteSignal, value); } }
        private bool m_CreateAutoWasteSignals;
        public bool CreateAutoWasteSignals { get { return m_CreateAutoWasteSignals; } set { SetProperty(ref m_CreateAutoWasteSignals, value); } }
        private Rect m_QLinkRewinderWindowBounds;
        public Rect QLinkRewinderWindowBounds { get { return m_QLinkRewinderWindowBounds; } set { SetProperty(ref m_QLinkRewinderWindowBounds, value); } }
        /// <summary>
        /// These two flags are auto-properties and raise no change notification.
        /// </summary>
        public bool HighlightNotLoadedLanes { get; set; }
        public bool DisableNotLoadedLanes { get; set; }
        private Rect m_DefectImageWindowBounds;
        public Rect DefectImageWindowBounds { get { return m_DefectImageWindowBounds; } set { SetProperty(ref m_DefectImageWindowBounds, value); } }

        /// <summary>
        /// Read on each access; a repeat height of zero makes the repeat values infinite, or NaN
        /// for a zero offset.
        /// </summary>
        private static int RepeatHeight_lines => ((IRollSettings)ServiceExtensions.Settings[SettingsType.Roll]).PhysicalRepeatHeight_px;
    }
}
