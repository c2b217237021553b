/*
 * Describes one digital-input pin: channel, enable flag, edge trigger, debounce time, and the
 * function it runs with that function's parameters. The function data lives in a FunctionConfig
 * that is rebuilt from text whenever Function or FunctionConfigText changes. CanTrigger combines
 * the enable flag with a debounce window measured from LastTriggeredTicks.
 */
using AuxiliaryFunctions;
using System;
using System.Xml.Serialization;
using TubeContracts.Configuration;
using TubeContracts.Pattern;

namespace JalbeNix.DigitalIO
{
    public class PinConfig : NotifyPropertyChanged, IPinConfig
    {
        bool m_Enabled;
        int m_Channel;
        Triggers m_Trigger;
        long m_LastTriggeredTicks;
        /// <summary>
        /// Each pin starts as a StartNewRoll distance config with distance 0.
        /// </summary>
        FunctionConfig m_FunctionConfig = JalbeNix.DigitalIO.FunctionConfig.FromText(Functions.StartNewRoll.ToString());

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; this one leaves the channel at
        /// 0.
        /// </summary>
        public PinConfig()
        {
        }

        public PinConfig(int channel)
        {
            m_Channel = channel;
        }

        public bool Enabled
        {
            get => m_Enabled;
            set
            {
                if (value != m_Enabled)
                {
                    m_Enabled = value;
                    NotifyPropertyChange();
                }
            }
        }

        /// <summary>
        /// Not stored itself; the function is persisted as the first field of FunctionConfigText.
        /// </summary>
        [XmlIgnore]
        public Functions Function
        {
            get => m_FunctionConfig.Function;
            set
            {
                if (value != Function)
                {
                    var oldConfig = m_FunctionConfig;
                    // The name alone gives default parameters, e.g. switching to InsertRedFlag
                    // builds a red config at 0 mm before AssignFromOther is given the old one.
                    m_FunctionConfig = JalbeNix.DigitalIO.FunctionConfig.FromText(value.ToString());
                    Reflection.AssignFromOther(oldConfig, m_FunctionConfig);

                    // Function, FunctionConfig and FunctionConfigText all reflect the new object,
                    // so all three are raised.
                    NotifyPropertyChange(nameof(Function));
                    NotifyPropertyChange(nameof(FunctionConfig));
                    NotifyPropertyChange(nameof(FunctionConfigText));
                }
            }
        }

        /// <summary>
        /// Runtime state only: it is not serialized and its setter raises no notification, so
        /// updates reach no listener.
        /// </summary>
        [XmlIgnore]
        public long LastTriggeredTicks
        {
            get => m_LastTriggeredTicks;
            set => m_LastTriggeredTicks = value;
        }

        public int Channel
        {
            get => m_Channel;
            set
            {
                if (value != m_Channel)
                {
                    m_Channel = value;
                    NotifyPropertyChange();
                }
            }
        }

        public Triggers Trigger
        {
            get => m_Trigger;
            set
            {
                if (value != m_Trigger)
                {
                    m_Trigger = value;
                    NotifyPropertyChange();
                }
            }
        }

        public string FunctionConfigText
        {
            get => m_FunctionConfig.ToText();
            set
            {
                // Matching text is ignored. Otherwise the config is rebuilt, e.g.
                // "InsertGreenFlag;300" gives a green config at 300 mm, and Function is raised
                // only if the name differs.
                if (value != FunctionConfigText)
                {
                    var oldFunc = Function;

                    m_FunctionConfig = JalbeNix.DigitalIO.FunctionConfig.FromText(value);

                    if (Function != oldFunc) NotifyPropertyChange(nameof(Function));
                    NotifyPropertyChange(nameof(FunctionConfig));
                    NotifyPropertyChange(nameof(FunctionConfigText));
                }
            }
        }

        int m_DebouncingTimeout_ms;
        long m_DebouncingTimeout_ticks;
        public int DebouncingTimeoutMS
        {
            get => m_DebouncingTimeout_ms;
            set
            {
                // The value passes through LimitValue with bounds 0 and 2000 before comparison,
                // and the tick equivalent is cached for CanTrigger; 50 ms gives 500000 ticks.
                value = AuxMath.LimitValue(value, 0, 2000);
                if (value != m_DebouncingTimeout_ms)
                {
                    m_DebouncingTimeout_ms = value;
                    m_DebouncingTimeout_ticks = TimeSpan.FromMilliseconds(value).Ticks;
                    NotifyPropertyChange();
                }
            }
        }
        public IFunctionConfig FunctionConfig => m_FunctionConfig;

        public override bool Equals(object obj)
        {
            // The debounce time and LastTriggeredTicks take no part in equality.
            return obj is PinConfig other &&
                Channel == other.Channel &&
                Enabled == other.Enabled &&
                FunctionConfig.Equals(other.FunctionConfig) &&
                Trigger == other.Trigger;
        }

        public override int GetHashCode()
        {
            // The channel is also compared in Equals, so equal pins always share a hash.
            return m_Channel;
        }
        public bool CanTrigger(long ticks)
        {
            // With a 500000-tick debounce and the last trigger at 1000000, ticks 1400000 are
            // rejected and 1500000 accepted; a zero debounce accepts any ticks not before the last
            // trigger.
            return m_Enabled && 
                (ticks - m_LastTriggeredTicks >= m_DebouncingTimeout_ticks);
        }
    }
}
