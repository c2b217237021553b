/*
 * Holds the job-level averaging settings behind a read-only interface for the repeat processing.
 * Every setter goes through SetProperty, so bound views see changes. Active is derived from
 * Enabled and RepeatCount rather than stored. Because the class is marked StoreIn(StoreIn.Job),
 * Core.ReInitFromDirectory reloads it on every call.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace Brilato.Core
{
    /// <summary>
    /// Averaging of several repeats into the min/max reference, as the repeat processing reads it.
    /// </summary>
    public interface IAveragingSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Not the same as Active: averaging can be enabled while only one repeat is configured,
        /// and then it does not run.
        /// </summary>
        bool Enabled { get; }

        bool Active { get; }

        int ErosionSize { get; }

        int DilationSize { get; }

        bool GenerateAveragingDebugImages { get; }

        bool AutoDiscardReferenceRepeat { get; }

        double RegistrationPrecision { get; }
    }

    /// <summary>
    /// Averaging settings of the job: how many repeats make the min/max reference, how it is
    /// widened (erosion/dilation), which repeats are discarded, and the colors of its overlay.
    /// Averaging is active when enabled over more than one repeat.
    /// </summary>
    [StoreIn(StoreIn.Job)]
    public class AveragingSettings : NotifyPropertyChanged, ISettings, IAveragingSettings
    {
        /// <summary>
        /// Builds a new one-element array on every read.
        /// </summary>
        public IEnumerable<SettingsType> Types => new[] { SettingsType.Averaging };

        private bool m_Enabled;
        /// <summary>
        /// Starts at 1, so a new instance is inactive even after Enabled is set to true.
        /// </summary>
        private int m_RepeatCount = 1;
        private bool m_AveragingMapAll;
        /// <summary>
        /// Erosion and dilation start at 1 and the amplification factor starts at 1; the
        /// registration precision starts at 0.
        /// </summary>
        private int m_ErosionSize = 1;
        private int m_DilationSize = 1;
        private bool m_GenerateAveragingDebugImages;
        private bool m_AutoDiscardReferenceRepeat;
        private double m_RegistrationPrecision;
        private double m_DifferenceAmplificationFactor = 1;
        private Color m_BackgroundColor = Color.Black;
        private Color m_MinOverlayColor = Color.Blue;
        private Color m_MaxOverlayColor = Color.Red;

        /// <summary>
        /// Active has no backing field. These two setters raise a change for Active as well, or
        /// views bound to Active would keep a stale value.
        /// </summary>
        public bool Enabled { get { return m_Enabled; } set { SetProperty(ref m_Enabled, value, onChanged: () => NotifyPropertyChange(nameof(Active))); } }
        public int RepeatCount { get { return m_RepeatCount; } set { SetProperty(ref m_RepeatCount, value, onChanged: () => NotifyPropertyChange(nameof(Active))); } }
        /// <summary>
        /// For example, Enabled true with RepeatCount 1 gives false, and RepeatCount 3 gives true.
        /// A RepeatCount of 0 or below also gives false.
        /// </summary>
        public bool Active => Enabled && RepeatCount > 1;
        public bool AveragingMapAll { get { return m_AveragingMapAll; } set { SetProperty(ref m_AveragingMapAll, value); } }
        public int ErosionSize { get { return m_ErosionSize; } set { SetProperty(ref m_ErosionSize, value); } }
        public int DilationSize { get { return m_DilationSize; } set { SetProperty(ref m_DilationSize, value); } }
        public bool GenerateAveragingDebugImages { get { return m_GenerateAveragingDebugImages; } set { SetProperty(ref m_GenerateAveragingDebugImages, value); } }
        public bool AutoDiscardReferenceRepeat { get { return m_AutoDiscardReferenceRepeat; } set { SetProperty(ref m_AutoDiscardReferenceRepeat, value); } }
        public double RegistrationPrecision { get { return m_RegistrationPrecision; } set { SetProperty(ref m_RegistrationPrecision, value); } }
        public double DifferenceAmplificationFactor { get { return m_DifferenceAmplificationFactor; } set { SetProperty(ref m_DifferenceAmplificationFactor, value); } }
        public Color BackgroundColor { get { return m_BackgroundColor; } set { SetProperty(ref m_BackgroundColor, value); } }
        public Color MinOverlayColor { get { return m_MinOverlayColor; } set { SetProperty(ref m_MinOverlayColor, value); } }
        public Color MaxOverlayColor { get { return m_MaxOverlayColor; } set { SetProperty(ref m_MaxOverlayColor, value); } }
    }
}
