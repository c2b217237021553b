/*
 * Repeat models one repeat shown in a graphical defect queue: defect, rewound, skipped and
 * selected flags plus screen coordinates. Changes raise property notifications only when a value
 * actually differs. BeginTransaction snapshots the defect, rewound and skipped flags and mutes
 * their notifications. CommitTransaction then reports only the net changes, so the two calls must
 * be paired. TranslationOffsets turns placement, defect-queue and IO settings from the service
 * registry into target, camera and signal positions in millimetres. Each position also converts
 * its millimetres into repeats and camera lines.
 */
using System;
using System.Diagnostics;

using JalbeNix;
using JalbeNix.ServiceRegistry;
using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Pattern;

namespace JalbeNix.DefectQueue.Graphical
{
    public interface IRepeat
    {
        /// <summary>Current Distance to Target</summary>
        Int64 DistanceToTarget { get; set; }
        /// <summary>Repeat Client (visible)ID</summary>
        Int32 ID { get; set; }
        /// <summary>Repeat internal ID</summary>
        Int32 InternalID { get; }
        /// <summary>Repeat is defect</summary>
        Boolean IsDefect { get; set; }
        /// <summary>Repeat Selected</summary>
        Boolean IsSelected { get; set; }
        /// <summary>Repeat needs rewinding</summary>
        Boolean Rewound { get; set; }
        /// <summary>Repeat is skipped</summary>
        Boolean Skipped { get; }
        /// <summary>X-coord on screen</summary>
        Double X { get; }
        /// <summary>Y-coord on screen</summary>
        Double Y { get; }
        /// <summary>Skip/Resume repeat</summary>
        void Skip(bool skipped, double refHeight);
    }

    public sealed class Repeat : NotifyPropertyChanged, IRepeat
    {
        private int id; //id of the repeat.

        private bool isDefect;

        private bool m_Rewound;

        private bool isSelected;

        private bool m_Skipped;

        /// <summary>
        /// While true, the IsDefect, Rewound and Skip setters update state silently; the three
        /// snapshot fields below hold the values from BeginTransaction.
        /// </summary>
        private bool m_TransactionRunning;

        private bool m_oldIsDefect;

        private bool m_oldRewound;

        private bool m_oldSkipped;

        /// <summary>
        /// Only InternalID and X are set here; Y starts at 0, all flags false and ID 0 until
        /// assigned.
        /// </summary>
        public Repeat(int id, double x)
        {
            InternalID = id;
            X = x;
        }

        public bool IsDefect
        {
            get
            {
                return isDefect;
            }

            set
            {
                // Equality guard: assigning the current value raises no notification, even outside
                // a transaction.
                if (value != isDefect)
                {
                    isDefect = value;
                    // Inside a transaction the change is only stored; CommitTransaction compares
                    // against the snapshot and raises it then.
                    if (!m_TransactionRunning) NotifyPropertyChange(nameof(IsDefect));
                }
            }
        }

        public bool Rewound
        {
            get
            {
                return m_Rewound;
            }

            set
            {
                if (value != m_Rewound)
                {
                    m_Rewound = value;
                    if (!m_TransactionRunning) NotifyPropertyChange(nameof(Rewound));
                }
            }
        }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                if (value != isSelected)
                {
                    isSelected = value;
                    // Selection is not part of the transaction snapshot, so it always notifies
                    // immediately.
                    NotifyPropertyChange(nameof(IsSelected));
                }
            }
        }

        public int ID
        {
            get
            {
                return id;
            }

            set
            {
                // ID is stored without any property notification.
                if (value != id)
                {
                    id = value;
                }
            }
        }

        public int InternalID { get; }

        public double X { get; private set; }

        public double Y { get; private set; }

        public long DistanceToTarget { get; set; }

        public bool Skipped
        {
            get { return m_Skipped; }
        }

        public void Skip(bool skipped, double refHeight)
        {
            // Repeating the current state leaves Y and notifications untouched, even if refHeight
            // differs from the earlier call.
            if (m_Skipped != skipped)
            {
                m_Skipped = skipped;

                var refaux = refHeight / 2;

                // Skipped repeats sit at a quarter of refHeight, otherwise at 0; e.g. refHeight 40
                // gives refaux 20 and Y = 20 - 10 = 10.
                Y = Skipped ? refaux - refaux / 2 : 0;

                if (!m_TransactionRunning)
                {
                    NotifyPropertyChange(nameof(Skipped));
                    // Y is announced together with Skipped because the vertical position follows
                    // from the skipped state.
                    NotifyPropertyChange(nameof(Y));
                }
            }
        }

        public void UpdateCoordinates(double newXCoord)
        {
            X = newXCoord;
            // Notifies on every call, even with an unchanged value, and ignores any running
            // transaction.
            NotifyPropertyChange(nameof(X));
        }

        public override string ToString()
        {
            return $"ID: {id}, isDefect: {isDefect}, Rewound: {m_Rewound}, Selected: {isSelected}, Skipped: {m_Skipped}";
        }

        public void BeginTransaction()
        {
            // Calling this again before commit overwrites the snapshot with the current, possibly
            // already changed, values.
            m_TransactionRunning = true;
            m_oldIsDefect = IsDefect;
            m_oldRewound = Rewound;
            m_oldSkipped = Skipped;
        }

        public void CommitTransaction()
        {
            // Flags toggled and toggled back during the transaction match the snapshot and produce
            // no event; without a prior BeginTransaction the comparison uses the last snapshot or
            // the default false values.
            m_TransactionRunning = false;

            if (IsDefect != m_oldIsDefect) NotifyPropertyChange(nameof(IsDefect));
            if (Rewound != m_oldRewound) NotifyPropertyChange(nameof(Rewound));
            if (Skipped != m_oldSkipped)
            {
                NotifyPropertyChange(nameof(Skipped));
                NotifyPropertyChange(nameof(Y));
            }
        }
    }

    /// <summary>
    /// Positions are recomputed only by Reconfigure, which the constructor calls once; later
    /// settings changes need another Reconfigure call.
    /// </summary>
    internal class TranslationOffsets
    {
        [DebuggerDisplay("{nameof(MM)}: {MM}, {nameof(Repeats)}: {Repeats}, {nameof(Lines)}: {Lines}, {nameof(Visible)}: {Visible}, ")]
        internal class Distances
        {
            /// <summary>
            /// Expression-bodied, so the registry is queried on each access; the as-cast yields
            /// null if the entry has another type.
            /// </summary>
            private static IScanModeInspectionSetting m_ScanModeInspectionSettings => JalbeNix.ServiceRegistry.ServiceExtensions.Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;

            private static TubeContracts.Hardware.IHardwareSettings m_HardwareSettings => JalbeNix.ServiceRegistry.ServiceExtensions.Settings[SettingsType.Hardware] as TubeContracts.Hardware.IHardwareSettings;

            private static IImageAcquisitionSettings m_ImageAcquisitionSettings => JalbeNix.ServiceRegistry.ServiceExtensions.Settings[SettingsType.ImageAcquisition] as IImageAcquisitionSettings;

            private static IRollSettings m_RollSettings => JalbeNix.ServiceRegistry.ServiceExtensions.Settings[SettingsType.Roll] as IRollSettings;

            public double MM { get; private set; }
            public double Repeats { get; private set; }
            public long Lines { get; private set; }
            public bool Visible { get; private set; }

            /// <summary>
            /// Repeats = mm / repeat height, e.g. 700 mm with a 200 mm repeat gives 3.5.
            /// </summary>
            internal void UpdateValues(double mm, bool visible = true)
            {
                MM = mm;
                Repeats = mm / m_RollSettings.PhysicalRepeatHeight_mm;
                Lines = (long)Math.Ceiling(Repeats * m_ImageAcquisitionSettings.CameraRepeatHeightCorrected_lines);
                Lines = MMToLines((int)mm);
                Visible = visible;
            }

            private long MMToLines(int millimeters)
            {
                // Lines = round(mm × height compensation / stripe resolution), with halves rounded
                // away from zero; e.g. 100 mm, factor 1.0, 0.5 mm resolution gives 200. The caller
                // truncates mm to int first, so 100.7 counts as 100.
                return (long)Math.Round(millimeters * m_ScanModeInspectionSettings.HeightCompensationFactor / m_HardwareSettings.StripeCameraResolutionMM, MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>
        /// These three are read once at construction, unlike the placement, image and roll settings
        /// below, which are re-read on each access.
        /// </summary>
        private IDefectQueueSettings m_DefectQueueSettings = ServiceExtensions.Settings[SettingsType.DefectQueue] as IDefectQueueSettings;
        private IScanModeInspectionSetting m_ScanModeInspectionSettings = ServiceExtensions.Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;
        private IIOControlSettings m_IOControlSettings = ServiceExtensions.Settings[SettingsType.IOControl] as IIOControlSettings;

        public Distances SignalPosition { get; } = new Distances();
        public Distances TargetPosition { get; } = new Distances();
        public Distances CameraPosition { get; } = new Distances();

        /// <summary>
        /// Field initializers run first, so the settings must already be registered when this
        /// object is created.
        /// </summary>
        public TranslationOffsets()
        {
            Reconfigure();
        }

        internal void Reconfigure()
        {
            double target, camera;
            switch (m_IOControlSettings.RewindHandling)
            {
                // The point farther down the web is pushed beyond the visible range. With range
                // 500 and CameraToTarget 200: target 700, camera 500. With -200: target 500,
                // camera 700. At 0 both equal 500.
                case RewindHandling.None:
                    target = m_PlacementSettings.CameraToTarget > 0 ? m_DefectQueueSettings.VisibleWebRangeBeforeCamera + m_PlacementSettings.CameraToTarget : m_DefectQueueSettings.VisibleWebRangeBeforeCamera;
                    camera = m_PlacementSettings.CameraToTarget > 0 ? m_DefectQueueSettings.VisibleWebRangeBeforeCamera : m_DefectQueueSettings.VisibleWebRangeBeforeCamera + Math.Abs(m_PlacementSettings.CameraToTarget);
                    break;

                case RewindHandling.Rewind:
                    if (m_PlacementSettings.CameraToTarget < 0)
                    {
                        // Target lies midway over the distance; e.g. CameraToTarget -400 with
                        // offset 10 gives target 200, camera 400 + 200 + 10 = 610.
                        target = Math.Abs(m_PlacementSettings.CameraToTarget) * 0.5;
                        camera = Math.Abs(m_PlacementSettings.CameraToTarget) + target + m_ScanModeInspectionSettings.PlacementOffset_mm;
                    }
                    else
                    {
                        // Camera sits at the larger of the visible range and the forward/reverse
                        // repeat length; e.g. max(500, 3 × 200) = 600, and CameraToTarget 100 puts
                        // target at 700.
                        var invalidRegion = Math.Max(m_DefectQueueSettings.VisibleWebRangeBeforeCamera, m_PlacementSettings.PharmaForwardReverseRepeats * m_RollSettings.PhysicalRepeatHeight_mm);
                        target = invalidRegion + m_PlacementSettings.CameraToTarget;
                        camera = invalidRegion;
                    }
                    break;

                default:
                    // In any other rewind mode, the camera is the origin and the target lies at
                    // the absolute distance plus the placement offset.
                    target = Math.Abs(m_PlacementSettings.CameraToTarget) + m_ScanModeInspectionSettings.PlacementOffset_mm;
                    camera = 0;
                    break;
            }
            TargetPosition.UpdateValues(target);
            CameraPosition.UpdateValues(camera);
            // Signal is measured from the camera position and is visible only when defect control
            // is enabled for the current mode; target and camera are always marked visible.
            SignalPosition.UpdateValues(Math.Abs(m_PlacementSettings.CameraToDefect + camera), m_IOControlSettings.DefectControlForCurrentModeEnabled);
        }

        private IPlacementSettings m_PlacementSettings => ServiceExtensions.Settings[SettingsType.Placement] as IPlacementSettings;
        private IImageAcquisitionSettings m_ImageAcquisitionSettings => ServiceExtensions.Settings[SettingsType.ImageAcquisition] as IImageAcquisitionSettings;
        private IRollSettings m_RollSettings => ServiceExtensions.Settings[SettingsType.Roll] as IRollSettings;
    }
}
