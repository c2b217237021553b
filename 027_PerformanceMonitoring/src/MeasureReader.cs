/*
 * Reads one performance counter and keeps a rolling window of its last s_historyLength raw
 * samples, together with their running average, minimum and maximum. Every reader registers a weak
 * reference in a static list, and one shared DispatcherTimer polls each live reader every two
 * seconds. The timer runs on the dispatcher of the thread that first uses the type, drops
 * collected readers and then raises the static ReadersUpdated. Values are stored unscaled and
 * multiplied by m_scaling only when read, and each change is announced through PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using AuxiliaryFunctions.Extensions;
using JalbeNix.ServiceRegistry;

namespace PerformanceMonitoring
{
    class MeasureReader : IMeasureReader
    {
        private System.Diagnostics.PerformanceCounter m_counter;
        private double m_currentValue;
        private double m_avgValue;
        private double m_scaling = 1;
        /// <summary>
        /// These sentinels mean that no sample has been taken yet; in that case the getters report
        /// 0.
        /// </summary>
        private double m_minValue = double.MaxValue;
        private double m_maxValue = double.MinValue;
        /// <summary>
        /// Shared by all readers and by NullMeasureReader; a change affects every reader's window
        /// from its next sample.
        /// </summary>
        internal static int s_historyLength = 100;
        private LinkedList<double> m_values = new LinkedList<double>();
        /// <summary>
        /// Weak references let readers that nobody else holds be collected; ReadMeasurements then
        /// removes their entries.
        /// </summary>
        private static List<WeakReference<MeasureReader>> s_instances = new List<WeakReference<MeasureReader>>();
        /// <summary>
        /// This constructor overload starts the timer at once. SystemIdle priority makes the reads
        /// wait until the dispatcher has nothing more urgent to do.
        /// </summary>
        private static DispatcherTimer s_timer = new DispatcherTimer(TimeSpan.FromSeconds(2.0), DispatcherPriority.SystemIdle, ReadMeasurements, Dispatcher.CurrentDispatcher);
        private Color m_graphColor = Colors.Red;
        private string m_unit = string.Empty;
        private string m_displayName = null;
        private bool m_firstRead = true;


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = delegate { };
        public double CurrentValue => m_currentValue * m_scaling;

        public double MinValue => m_minValue != double.MaxValue ? m_minValue * m_scaling : 0;

        public double MaxValue => m_maxValue != double.MinValue ? m_maxValue * m_scaling : 0;

        public double AvgValue => m_avgValue * m_scaling;

        public int MaxHistoryLength => s_historyLength;

        public double[] History => m_values.Select(val => val * m_scaling).ToArray();

        public Color GraphColor
        {
            get
            {
                return m_graphColor;
            }
            // A changed colour is also written, as a GDI colour, into the matching MeasureInfo so
            // that the settings keep it.
            set
            {
                if (value != m_graphColor)
                {
                    m_graphColor = value;
                    var measureInfo = GetMeasureInfoFromDisplayName();
                    if (measureInfo != null)
                    {
                        measureInfo.Color = m_graphColor.ToGdiColor();
                    }
                    NotifyPropertyChanged("GraphColor");
                }
            }
        }

        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Looks first in the settings by display name and then in the view model's list of
        /// available readers; returns null if neither has the name.
        /// </summary>
        private MeasureInfo GetMeasureInfoFromDisplayName()
        {
            var result = Settings.GetMeasureInfo(this.DisplayName);
            if (result == null)
            {
                var item = PerformanceMonitoringViewModel.AvailableReaders.Items.Where(x => x.DisplayName == this.DisplayName).FirstOrDefault();
                if (item != null)
                {
                    result = item.MeasureInfo;
                }
            }
            return result;
        }

        public string Parent { get; private set; }
        public string Name => m_counter.CounterName;

        public string Help => m_counter.CounterHelp;

        public string Category => m_counter.CategoryName;

        public string DisplayName => m_displayName ?? Name;

        public string Unit
        {
            get => m_unit;
            set
            {
                if (value != m_unit)
                {
                    m_unit = value;
                    NotifyPropertyChanged("Unit");
                }
            }
        }

        /// <summary>
        /// Counters of the application's own category take their unit, scaling and colour from the
        /// settings by counter name; counters of other categories take them from the item. Without
        /// info, the reader still works with no unit, a scaling of 1 and a red graph.
        /// </summary>
        public MeasureReader(MeasureItem item)
        {
            m_displayName = item.DisplayName;
            m_counter = new System.Diagnostics.PerformanceCounter()
            {
                CategoryName = item.Category ?? MeasureCreation.Category,
                InstanceName = item.InstanceName,
                CounterName = item.Name,
                MachineName = ".",
                ReadOnly = true
            };

            MeasureInfo info = null;
            if (item.Category == null || item.Category == MeasureCreation.Category)
            {
                info = Settings.GetMeasureInfo(item.Name);
            }
            else
            {
                info = item.MeasureInfo;
            }
            if (info != null)
            {
                Unit = info.Unit;
                m_scaling = info.Scaling;
                this.GraphColor = info.Color.ToWpfColor();
                Parent = info.Parent;
            }
            else
            {
                log.Warn("Unknown Performance Counter {0}/{1}", item.Category ?? MeasureCreation.Category, item.Name);
            }

            s_instances.Add(new WeakReference<MeasureReader>(this));
        }

        public override string ToString()
        {
            return this.DisplayName;
        }

        private void ReadNextValue()
        {
            var val = m_counter.NextValue();
            // Rate counters return 0 on their first NextValue because they need two samples.
            // Leading zeros are therefore skipped, so they neither start the history nor pull the
            // minimum to 0. A counter that really reads 0 stays out of the history until it first
            // reports another value.
            if (m_firstRead && val == 0)
                return;
            m_firstRead = false;

            m_currentValue = val;
            NotifyPropertyChanged("CurrentValue");

            // The new sample is added, and min/max are updated with it, before the oldest value is
            // removed, so the window briefly holds s_historyLength + 1 values.
            m_values.AddLast(m_currentValue);

            //check min/max
            if (m_currentValue > m_maxValue)
            {
                m_maxValue = m_currentValue;
                NotifyPropertyChanged("MaxValue");
            }
            if (m_currentValue < m_minValue)
            {
                m_minValue = m_currentValue;
                NotifyPropertyChanged("MinValue");
            }

            //check min/max of rest and average
            if (m_values.Count > s_historyLength)
            {
                // Count is back at s_historyLength here, and the average swaps the evicted value
                // for the new one. With 100 values averaging 10, evicting 5 and adding 15 gives
                // (1000 - 5 + 15) / 100 = 10.1.
                var lastVal = m_values.First();
                m_values.RemoveFirst();

                var newAvg = (m_avgValue * m_values.Count - lastVal + m_currentValue) / m_values.Count;
                if (newAvg != m_avgValue)
                {
                    m_avgValue = newAvg;
                    NotifyPropertyChanged("AvgValue");
                }

                // Only an evicted value at or beyond the current extreme can have been that
                // extreme, so the full rescan runs only in that case.
                if (lastVal <= m_minValue)
                {
                    RecalculateMinValue();
                }

                if (lastVal >= m_maxValue)
                {
                    RecalculateMaxValue();
                }
            }
            else
            {
                // While the window fills, the average grows one sample at a time: an average of 4
                // over 3 values plus a new 8 gives (4 * 3 + 8) / 4 = 5.
                var newAvg = (m_avgValue * (m_values.Count - 1) + m_currentValue) / m_values.Count;
                if (newAvg != m_avgValue)
                {
                    m_avgValue = newAvg;
                    NotifyPropertyChanged("AvgValue");
                }
            }
            NotifyPropertyChanged("History");
        }

        /// <summary>
        /// Scans the remaining window and raises an event only if the minimum actually changed.
        /// </summary>
        private void RecalculateMinValue()
        {
            double min = double.MaxValue;
            foreach (var val in m_values)
            {
                if (val < min)
                    min = val;
            }
            if (m_minValue != min)
            {
                m_minValue = min;
                NotifyPropertyChanged("MinValue");
            }
        }

        private void RecalculateMaxValue()
        {
            double max = double.MinValue;
            foreach (var val in m_values)
            {
                if (val > max)
                    max = val;
            }
            if (m_maxValue != max)
            {
                m_maxValue = max;
                NotifyPropertyChanged("MaxValue");
            }
        }

        public void Dispose()
        {
            m_counter.Dispose();
        }

        public static event Action ReadersUpdated = delegate { };

        private static void ReadMeasurements(object sender, EventArgs e)
        {
            bool receiverUpdated = false;
            // Walking backwards keeps the remaining indices valid while dead entries are removed.
            for (int i = s_instances.Count - 1; i >= 0; i--)
            {
                MeasureReader target;
                if (s_instances[i].TryGetTarget(out target))
                {
                    target.ReadNextValue();
                    receiverUpdated = true;
                }
                else
                {
                    s_instances.RemoveAt(i);
                }

            }
            // Raised only when at least one live reader was read; PerformanceMonitoringService
            // forwards it as its own event.
            if (receiverUpdated)
                ReadersUpdated();

        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        private PerformanceMonitoringSettings Settings => ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.PerformanceMonitoring] as PerformanceMonitoringSettings;
    }


}
