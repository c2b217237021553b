/*
 * Holds the persisted automatic waste options: activation count, sample storing and distance, the
 * waste mode, the number of repeats skipped after an inspected one, and a minimum speed for fast
 * web mode. Each setter limits its value where a range applies, stores it only when it differs,
 * and then raises a property change under the property's name, so writing the current value raises
 * nothing. AutoWasteEnabled is derived from AutoWasteMode and has no field of its own.
 */
namespace JalbeNix.RollMap.Settings {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using AuxiliaryFunctions;
    using ServiceRegistry;
    using TubeContracts.Configuration;
    using TubeContracts.Pattern;
    
    [StoreIn(TubeContracts.IO.StoreIn.System)]
    public class AutoWasteSettings : NotifyPropertyChanged, ISettings, IAutoWasteSettings {
        /// <summary>
        /// A new one-element array is created on each read; it names the single settings type this
        /// object serves.
        /// </summary>
        public IEnumerable<SettingsType> Types => new SettingsType[] { SettingsType.AutoWaste };

        bool? m_Enabled = null;
        /// <summary>
        /// This legacy flag only maps an old stored value onto AutoWasteMode: true becomes Normal
        /// and false becomes Off. The getter always returns null, so the flag is never written
        /// back.
        /// </summary>
        [Obsolete]
        [DefaultValue(null)]
        [Browsable(false)]
        public bool? Enabled {
            get {
                return m_Enabled;
            }
            set {
                if (value.HasValue) {
                    AutoWasteMode = value.Value ? AutoWasteMode.Normal : AutoWasteMode.Off;
                    m_Enabled = null;
                }
            }
        }

        private int m_ActivationCount = 5;
        public int ActivationCount {
            get {
                return m_ActivationCount;
            }
            set {
                // The value is limited to at least 1 before the comparison, so writing 0 or a
                // negative number stores 1. Because the limit comes first, a value that limits to
                // the current count raises no notification.
                value = AuxMath.LimitValue(value, 1, int.MaxValue);
                if (value != m_ActivationCount) {
                    m_ActivationCount = value;
                    NotifyPropertyChange("ActivationCount");
                }
            }
        }

        private bool m_StoreSamples = true;
        public bool StoreSamples {
            get {
                return m_StoreSamples;
            }
            set {
                if (value != m_StoreSamples) {
                    m_StoreSamples = value;
                    NotifyPropertyChange("StoreSamples");
                }
            }
        }

        private int m_SampleDistance = 50;
        public int SampleDistance {
            get {
                return m_SampleDistance;
            }
            set {
                // The lower limit here is 2, so writing 1 stores 2, and raises nothing if 2 is
                // already stored.
                value = AuxMath.LimitValue(value, 2, int.MaxValue);
                if (value != m_SampleDistance) {
                    m_SampleDistance = value;
                    NotifyPropertyChange("SampleDistance");
                }
            }
        }

        /// <summary>
        /// True for every mode except Off; its change notification is raised from the AutoWasteMode
        /// setter.
        /// </summary>
        public bool AutoWasteEnabled => AutoWasteMode != AutoWasteMode.Off;

        private AutoWasteMode m_AutoWasteMode = AutoWasteMode.Normal;
        public AutoWasteMode AutoWasteMode {
            get {
                return m_AutoWasteMode;
            }
            set {
                if (value != m_AutoWasteMode) {
                    // AutoWasteEnabled is derived from the mode. It is notified only when the
                    // change crosses Off, for example Normal to Off, and not for a change between
                    // two non-Off modes.
                    bool oldMode = AutoWasteEnabled;
                    m_AutoWasteMode = value;
                    NotifyPropertyChange("AutoWasteMode");
                    if (oldMode != AutoWasteEnabled) {
                        NotifyPropertyChange("AutoWasteEnabled");
                    }
                }
            }
        }

        private int m_SkipInspectionCount = 1;
        [Description("Skip inspection on as many repeats after each inspected repeat in waste mode")]
        public int SkipInspectionCount {
            get {
                return m_SkipInspectionCount;
            }
            set {
                // Limited to 1..20: writing 0 stores 1 and writing 25 stores 20.
                value = AuxMath.LimitValue(value, 1, 20);
                if (value != m_SkipInspectionCount) {
                    m_SkipInspectionCount = value;
                    NotifyPropertyChange("SkipInspectionCount");
                }
            }
        }

        private int m_MinFastWebModeSpeed_m_per_min = 100;
        public int MinFastWebModeSpeed_m_per_min {
            get {
                return m_MinFastWebModeSpeed_m_per_min;
            }
            set {
                // No range limit is applied, so any int, including zero or a negative value, is
                // stored as given.
                if (value != m_MinFastWebModeSpeed_m_per_min) {
                    m_MinFastWebModeSpeed_m_per_min = value;
                    NotifyPropertyChange("MinFastWebModeSpeed_m_per_min");
                }
            }
        }
    }
}
