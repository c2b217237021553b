/*
 * Stores distances, durations and speeds that place defects and the rewinder target behind the
 * camera and drive the machine's signals and braking. Line and repeat values are derived from
 * these on each read. Millimetres are divided by the hardware's stripe camera resolution (mm per
 * line) to get lines, and by the roll's physical repeat height in mm to get repeats; both are read
 * from the settings registry, which must hold them first. Stored values raise change notifications
 * through SetProperty, while derived ones do not, except QLinkRewinderSyncOffset once
 * SubscribeToRewinder has run.
 */
using System;
using JalbeNix.ServiceRegistry;
using System.Collections.Generic;
using System.ComponentModel;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.IO;
using TubeContracts.Pattern;
using TubeContracts.QLink;

namespace Brilato.Core.SystemSettings
{
    /// <summary>
    /// Where defects and the rewinder target lie behind the camera (in millimetres of web), and the
    /// signal and braking values of the machine. Line and repeat values follow from the stripe camera
    /// resolution and the repeat height of the roll.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class PlacementSettings : NotifyPropertyChanged, ISettings, IPlacementSettings
    {
        public IEnumerable<SettingsType> Types => new[] { SettingsType.Placement };

        /// <summary>
        /// Stored in whole millimetres of web; its line and repeat forms are computed from it on
        /// each read.
        /// </summary>
        private int m_CameraToDefect;
        public int CameraToDefect { get { return m_CameraToDefect; } set { SetProperty(ref m_CameraToDefect, value); } }
        /// <summary>
        /// Rounded to the nearest line. Example: 1500 mm at 0.1 mm per line gives 15000 lines.
        /// </summary>
        public long CameraToDefectLines => (long)Math.Round(CameraToDefect / LineHeight);
        /// <summary>
        /// Not rounded. Example: 1500 mm with a 400 mm repeat gives 3.75 repeats. A repeat height
        /// of zero yields infinity, or NaN for a zero distance.
        /// </summary>
        public double CameraToDefectRepeats => CameraToDefect / RepeatHeight;
        private int m_CameraToTarget;
        public int CameraToTarget { get { return m_CameraToTarget; } set { SetProperty(ref m_CameraToTarget, value); } }
        /// <summary>
        /// Converted the same way as the defect distance: divided by the line height and rounded to
        /// the nearest line.
        /// </summary>
        public long CameraToTarget_lines => (long)Math.Round(CameraToTarget / LineHeight);
        public double CameraToTarget_repeats => CameraToTarget / RepeatHeight;
        /// <summary>
        /// Read from the rewinder settings on each access; it raises its own change notification
        /// only after SubscribeToRewinder has hooked those settings.
        /// </summary>
        public double QLinkRewinderSyncOffset => ((IQLinkRewinderSettings)ServiceExtensions.Settings[SettingsType.QLinkRewinder]).SynchronizationOffset_repeats;
        public double RepeatHeight => ((IRollSettings)ServiceExtensions.Settings[SettingsType.Roll]).PhysicalRepeatHeight_mm;
        private int m_HoldBeforeStop_mm;
        public int HoldBeforeStop_mm { get { return m_HoldBeforeStop_mm; } set { SetProperty(ref m_HoldBeforeStop_mm, value); } }
        private int m_ResumeAfterStart_mm;
        public int ResumeAfterStart_mm { get { return m_ResumeAfterStart_mm; } set { SetProperty(ref m_ResumeAfterStart_mm, value); } }
        /// <summary>
        /// Rounded up to whole repeats. Example: 900 mm with a 400 mm repeat gives 2.25, so 3
        /// repeats.
        /// </summary>
        public int ResumeAfterStart_repeats => (int)Math.Ceiling(ResumeAfterStart_mm / RepeatHeight);
        private int m_DefectSignalDuration_stripes;
        public int DefectSignalDuration_stripes { get { return m_DefectSignalDuration_stripes; } set { SetProperty(ref m_DefectSignalDuration_stripes, value); } }
        /// <summary>
        /// Millimetres per stripe camera line, read from the concrete HardwareSettings class; every
        /// millimetre-to-line conversion here divides by it.
        /// </summary>
        public double LineHeight => ((HardwareSettings)ServiceExtensions.Settings[SettingsType.Hardware]).StripeCameraResolutionMM;
        /// <summary>
        /// Example: 3 s gives 3000 ms.
        /// </summary>
        public int AlarmSignalDuration_ms => AlarmSignalDuration_s * 1000;
        private int m_AlarmSignalDuration_s;
        public int AlarmSignalDuration_s { get { return m_AlarmSignalDuration_s; } set { SetProperty(ref m_AlarmSignalDuration_s, value); } }
        /// <summary>
        /// A signal lasts a number of camera stripes, and each stripe's height in lines comes from
        /// the stripe camera settings, cast to the concrete class. Example: 4 stripes of 512 lines
        /// give 2048 lines.
        /// </summary>
        public int SignalDurationLines => DefectSignalDuration_stripes * ((StripeCameraSettings)ServiceExtensions.Settings[SettingsType.StripeCamera]).CameraStripeHeight_lines;
        private int m_MinSignalLengthMicros;
        public int MinSignalLengthMicros { get { return m_MinSignalLengthMicros; } set { SetProperty(ref m_MinSignalLengthMicros, value); } }
        private int m_MaxSpeed_mpmin;
        public int MaxSpeed_mpmin { get { return m_MaxSpeed_mpmin; } set { SetProperty(ref m_MaxSpeed_mpmin, value); } }
        private int m_DecelTime_s;
        /// <summary>
        /// DecelTime_s and MaxSpeed_mpmin give the braking distance below. Example: 120 m/min is 2
        /// m/s, and braking evenly over 6 s runs out 2 × 6 / 2 = 6 m, that is 6000 mm.
        /// </summary>
        public int DecelTime_s { get { return m_DecelTime_s; } set { SetProperty(ref m_DecelTime_s, value); } }
        /// <summary>
        /// Web run out while braking evenly from the maximum speed to stand still.
        /// </summary>
        public double DecelerationDistance_mm => MaxSpeed_mpmin / 60.0 * DecelTime_s / 2 * 1000;
        private double m_SlowDownSpeed_mpmin;
        public double SlowDownSpeed_mpmin { get { return m_SlowDownSpeed_mpmin; } set { SetProperty(ref m_SlowDownSpeed_mpmin, value); } }
        private int m_SlowDownDistance_mm;
        public int SlowDownDistance_mm { get { return m_SlowDownDistance_mm; } set { SetProperty(ref m_SlowDownDistance_mm, value); } }
        private int m_StartSlowDownDistance_mm;
        public int StartSlowDownDistance_mm { get { return m_StartSlowDownDistance_mm; } set { SetProperty(ref m_StartSlowDownDistance_mm, value); } }
        private int m_StartReinspectionBeforeDefect_repeats;
        public int StartReinspectionBeforeDefect_repeats { get { return m_StartReinspectionBeforeDefect_repeats; } set { SetProperty(ref m_StartReinspectionBeforeDefect_repeats, value); } }
        private bool m_PharmaSlowDownAtFirstDefect;
        public bool PharmaSlowDownAtFirstDefect { get { return m_PharmaSlowDownAtFirstDefect; } set { SetProperty(ref m_PharmaSlowDownAtFirstDefect, value); } }
        private bool m_PharmaStopInspectionAtFirstDefect;
        public bool PharmaStopInspectionAtFirstDefect { get { return m_PharmaStopInspectionAtFirstDefect; } set { SetProperty(ref m_PharmaStopInspectionAtFirstDefect, value); } }
        private bool m_PharmaAccelerateOnReverse;
        public bool PharmaAccelerateOnReverse { get { return m_PharmaAccelerateOnReverse; } set { SetProperty(ref m_PharmaAccelerateOnReverse, value); } }
        private int m_DefectRepeatAccumulation;
        public int DefectRepeatAccumulation { get { return m_DefectRepeatAccumulation; } set { SetProperty(ref m_DefectRepeatAccumulation, value); } }
        private double m_QLinkDefectOffsetRepeats;
        public double QLinkDefectOffsetRepeats { get { return m_QLinkDefectOffsetRepeats; } set { SetProperty(ref m_QLinkDefectOffsetRepeats, value); } }
        private int m_NewStopSignalOnlyAfterMachineStopDistanceLimit_mm;
        public int NewStopSignalOnlyAfterMachineStopDistanceLimit_mm { get { return m_NewStopSignalOnlyAfterMachineStopDistanceLimit_mm; } set { SetProperty(ref m_NewStopSignalOnlyAfterMachineStopDistanceLimit_mm, value); } }
        private bool m_NewStopSignalOnlyAfterMachineStop;
        public bool NewStopSignalOnlyAfterMachineStop { get { return m_NewStopSignalOnlyAfterMachineStop; } set { SetProperty(ref m_NewStopSignalOnlyAfterMachineStop, value); } }
        private bool m_UseBrakingCurve;
        public bool UseBrakingCurve { get { return m_UseBrakingCurve; } set { SetProperty(ref m_UseBrakingCurve, value); } }
        private int m_PharmaForwardReverseRepeats;
        public int PharmaForwardReverseRepeats { get { return m_PharmaForwardReverseRepeats; } set { SetProperty(ref m_PharmaForwardReverseRepeats, value); } }
        /// <summary>
        /// Fixed to true, with no setter.
        /// </summary>
        public bool ClearSlowDownOnRisingFinalStop => true;
        /// <summary>
        /// Passes changes of the rewinder synchronisation offset on as changes of
        /// <see cref="QLinkRewinderSyncOffset"/>.
        /// </summary>
        public void SubscribeToRewinder()
        {
            ((IQLinkRewinderSettings)ServiceExtensions.Settings[SettingsType.QLinkRewinder]).PropertyChanged += (sender, e) =>
            {
                // Either name passes the check. When the registered rewinder settings are
                // QLinkRewinderSettings, a change of the raw offset also raises the repeats name,
                // so one change can notify twice here. Each call of SubscribeToRewinder adds one
                // more handler.
                if (e.PropertyName == nameof(IQLinkRewinderSettings.SynchronizationOffset_repeats) || e.PropertyName == nameof(IQLinkRewinderSettings.SynchronizationOffset))
                {
                    // Raises the change for the derived name on this object, so its listeners read
                    // the new repeat value.
                    NotifyPropertyChange(nameof(QLinkRewinderSyncOffset));
                }
            };
        }
    }
}
