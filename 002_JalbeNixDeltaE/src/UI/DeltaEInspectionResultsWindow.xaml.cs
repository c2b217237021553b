/*
 * Shows the deltaE of each zone in a grid and keeps a twelve-row history of defective zones. The
 * window has three per-zone lists: m_data is the live list bound to the results grid, m_xfer is
 * the transfer list, and m_offlineData holds the roll counter's data. These lists are built on
 * load and rebuilt whenever the zone settings change. SetOfflineData fills the offline rows and
 * raises flags, and the base class's timer tick then swaps the grid's item source; StopOffline
 * raises the flags again to switch back. Live results arrive through the DeltaE service's
 * Inspected event, which the window subscribes to on load.
 */
using JalbeNix.DeltaE.Configuration;
using JalbeNix.DeltaE.Data;
using JalbeNix.InspectionFeatureLogic.Configuration;
using JalbeNix.InspectionFeatureLogic.UI;
using JalbeNix.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.Enums;
using TubeContracts.Inspection;
using TubeContracts.Inspection.VariableData;

namespace JalbeNix.DeltaE.UI
{
    /// <summary>
    /// Results window of the deltaE zones: the deltaE of each zone of the last repeat and a
    /// history of defective zones.
    /// </summary>
    public partial class DeltaEInspectionResultsWindow : InspectionResultsWindow
    {
        protected override int IconLeftPositionIndex => 2;
        protected override InspectionFeatureSettingsBase Settings => m_settings;
        private DeltaESystemSettings m_settings = ServiceExtensions.Settings[SettingsType.DeltaE] as DeltaESystemSettings;
        private DeltaEZoneSettings m_zoneSettings = ServiceExtensions.Settings[SettingsType.DeltaEZones] as DeltaEZoneSettings;

        public DeltaEInspectionResultsWindow() : base()
        {
            InitializeComponent();
            // IsEnabled starts the timer at once, but OnTimerTick is attached only in
            // OnWindowLoaded, so ticks before load do nothing here.
            m_timer = new System.Windows.Threading.DispatcherTimer()
            {
                IsEnabled = true,
                Interval = TimeSpan.FromMilliseconds(m_settings.ResultsWindowUpdateTimerInterval_ms)
            };

            m_empty = new ViewableInspectionResult();
            // The base class works on the window's controls through these fields, so every one is
            // assigned right after InitializeComponent.
            m_mainGrid = mainGrid;
            m_leftColumn = leftColumn;
            m_gridHistory = gridHistory;
            m_stackPanelRepeat = stackPanelRepeat;
            m_labelRepeat = labelRepeat;
            m_borderRepeat = borderRepeat;
            m_labelRepeatValue = labelRepeatValue;
            m_stackPanelDefectCount = stackPanelDefectCount;
            m_labelDefectCount = labelDefectCount;
            m_borderDefectCount = borderDefectCount;
            m_labelDefectCountValue = labelDefectCountValue;
            m_checkBoxHistory = checkBoxHistory;
            m_dataGridHistory = dataGridHistory;
            m_textColumnHistoryRepeat = textColumnHistoryRepeat;
            m_textColumnHistoryID = textColumnHistoryID;
            m_textColumnHistoryData = textColumnHistoryData;
            m_gridButtonsColumn0 = gridButtonsColumn0;
            m_gridButtonsColumn1 = gridButtonsColumn1;
            m_buttonReset = buttonReset;
            m_buttonIconify = buttonIconify;
            m_dataGridResults = dataGridResults;
            m_textColumnResultsID = textColumnResultsID;
            m_textColumnResultsData = textColumnResultsData;
            m_gridOverlayIconified = gridOverlayIconified;
            m_labelProcessingTime = labelProcessingTime;
        }

        /// <summary>
        /// Shows the roll counter's (deltaE, defect code) pairs of one repeat, one per zone.
        /// </summary>
        public void SetOfflineData((double deltaE, int status)[] offlineResults, int repeatIndex)
        {
            // Returns without effect when the offline list has not been built yet or no results
            // are given.
            if (m_offlineData == null || offlineResults == null)
            {
                return;
            }
            // Stops at the shorter of the two lists; with 5 zones and 3 results, rows 4 and 5 keep
            // their previous values.
            for (var i = 0; i < m_offlineData.Count && i < offlineResults.Length; i++)
            {
                // The status int is cast straight to DeltaEDefectType, so the caller's codes must
                // match that enum.
                var (deltaE, status) = offlineResults[i];
                m_offlineData[i] = new ViewableInspectionResult()
                {
                    ID = i + 1,
                    DeltaE = deltaE,
                    Repeat = repeatIndex + 1,
                    DefectCode = (DeltaEDefectType)status
                };
            }
            ShowOffline(repeatIndex);
        }

        public void SetOfflineData(IInspectionResult res, int repeatIndex)
        {
            if (m_offlineData == null || res?.Features?.DeltaE?.Results == null)
            {
                return;
            }
            int i = 0;
            // Take caps the results at the zone count, and rows are overwritten in place in zone
            // order.
            foreach (var r in res.Features.DeltaE.Results.Select(r => r as IViewableVariableDataInspectionResult).Take(m_offlineData.Count))
            {
                m_offlineData[i++].Assign(r);
            }
            ShowOffline(repeatIndex);
        }

        public void StopOffline()
        {
            m_isOffline = false;
            // Together with the cleared offline flag, this makes the next timer tick put the live
            // list back on the grid.
            m_changeResultsItemSource = true;
        }

        protected override void ResolveDefectResult(IViewableVariableDataInspectionResult src, ref IViewableVariableDataInspectionResult dst)
        {
            // The defect code was set against the threshold during inspection.
            dst.Assign(src);
        }

        private void ShowOffline(int repeatIndex)
        {
            // The timer tick swaps the item source and refreshes the grid.
            m_isOffline = true;
            m_changeResultsItemSource = true;
            m_newDataAvailable = true;
            // repeatIndex is zero-based and the label is one-based: an index of 0 shows as repeat
            // 1.
            m_repeat = repeatIndex + 1;

            // Dispatcher.Invoke lets callers on other threads use this method and blocks them
            // until the label and the icon state are set on the UI thread.
            Dispatcher.Invoke(() =>
            {
                m_labelRepeatValue.Content = m_repeat.ToString();
                SetWindowState(ResultWindowState.Icon);
            });
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            InitializeResultList();
            m_zoneSettings.PropertyChanged += OnZoneSettingsPropertyChanged;
            m_settings.PropertyChanged += OnSettingsPropertyChanged;
            (ServiceExtensions.Services[ServiceType.DeltaE] as DeltaEService).Inspected += OnInspected;
            Topmost = true;
            InitializeHistory();
            textBlockIconified.Foreground = new SolidColorBrush(m_settings.DeltaEZoneColor);
            m_timer.Tick += OnTimerTick;
        }

        private void InitializeHistory()
        {
            // Twelve empty rows are created up front, so the history grid has a fixed size from
            // the start.
            m_numberOfHistoryItems = 12;
            for (var i = 0; i < m_numberOfHistoryItems; i++)
            {
                m_history.Add(new ViewableInspectionResult());
            }
            dataGridHistory.ItemsSource = m_history;
            dataGridHistory.Items.Refresh();
        }

        private void InitializeResultList()
        {
            // Live, transfer and offline lists each hold one row per zone with one-based IDs.
            var data = new List<IViewableVariableDataInspectionResult>();
            var xferData = new List<IViewableVariableDataInspectionResult>();
            var offlineData = new List<IViewableVariableDataInspectionResult>();
            // There is one row per configured zone; with no zones, all three lists stay empty.
            for (var i = 0; i < m_zoneSettings.Zones.Count; i++)
            {
                data.Add(new ViewableInspectionResult() { ID = i + 1 });
                xferData.Add(new ViewableInspectionResult() { ID = i + 1 });
                offlineData.Add(new ViewableInspectionResult() { ID = i + 1 });
            }
            // New lists replace the old ones, so after a zone change the offline rows match the
            // new zone count.
            m_data = data;
            m_xfer = xferData;
            m_offlineData = offlineData;
            dataGridResults.ItemsSource = m_data;
        }

        private void OnZoneSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any zone settings change rebuilds the lists, which drops the values shown until the
            // next result arrives.
            InitializeResultList();
        }

        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Of the system settings, only ShowProcessingTime affects this window.
            if (e.PropertyName == "ShowProcessingTime")
            {
                SetShowProcessingTime(Settings);
            }
        }
    }
}
