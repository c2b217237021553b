/*
 * Shows the number-recognition results for each zone and a history grid, by handing this window's
 * XAML controls and settings to the shared InspectionResultsWindow base. OnWindowLoaded builds
 * three per-zone lists (live, transfer and offline), subscribes to zone settings, system settings
 * and the service's Inspected event, and then attaches the timer tick. The SetOfflineData
 * overloads write into the offline list, set the offline, item-source and new-data flags, and show
 * the window. StopOffline clears only the offline flag. Any change to the zone settings rebuilds
 * the lists, so their length always follows Zones.Count.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using JalbeNix.NumberRecognition.Configuration;
using JalbeNix.NumberRecognition.Data;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Inspection.VariableData;
using JalbeNix.InspectionFeatureLogic.Configuration;
using JalbeNix.InspectionFeatureLogic.UI;

namespace JalbeNix.NumberRecognition.UI
{
    /// <summary>
    /// Interaction logic for NumberRecognitionResultsWindow.xaml
    /// </summary>
    public partial class NumberRecognitionResultsWindow : InspectionResultsWindow
    {
        /// <summary>
        /// Both settings objects are looked up once, when the window is built. The constructor
        /// reads ResultsWindowUpdateTimerInterval_ms from m_settings, so the registry entry must be
        /// a NumberRecognitionSystemSettings.
        /// </summary>
        private readonly NumberRecognitionSystemSettings m_settings = ServiceExtensions.Settings[SettingsType.NumberRecognition] as NumberRecognitionSystemSettings;
        private readonly NumberRecognitionZoneSettings m_zoneSettings = ServiceExtensions.Settings[SettingsType.NumberRecognitionZones] as NumberRecognitionZoneSettings;
        protected override InspectionFeatureSettingsBase Settings => m_settings;
        protected override int IconLeftPositionIndex => 2;

        /// <summary>
        /// Initializes a new instance of the <see cref="NumberRecognitionResultsWindow"/> class.
        /// </summary>
        public NumberRecognitionResultsWindow()
        {
            InitializeComponent();
            // The timer starts enabled, but OnTimerTick is only attached in OnWindowLoaded, so
            // ticks before the window loads do nothing here.
            m_timer = new DispatcherTimer { IsEnabled = true, Interval = TimeSpan.FromMilliseconds(m_settings.ResultsWindowUpdateTimerInterval_ms) };
            m_empty = new ViewableInspectionResult();
            // Copies the named XAML controls into the m_ fields that the window logic works with;
            // each one must be assigned before the window loads.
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

        // Offline

        public void SetOfflineData((string Data, int Error)[] offlineResults, int repeatIndex)
        {
            // m_offlineData stays null until InitializeResultList runs in OnWindowLoaded, so a
            // call made before load is dropped without any effect.
            if (null == m_offlineData || null == offlineResults)
            {
                return;
            }
            // Stops at the shorter of the zone count and the input: zones beyond the input keep
            // their previous data, and extra entries are ignored.
            for (int i = 0, count = Math.Min(m_offlineData.Count, offlineResults.Length); i < count; i++)
            {
                (string data, int errorCode) r = offlineResults[i];
                // The entry is replaced by a new object rather than updated. ID is the one-based
                // zone index and Repeat is repeatIndex + 1; for example, i = 0 and repeatIndex = 4
                // give ID 1 and Repeat 5. The error code is cast straight to
                // NumberRecognitionErrorId.
                m_offlineData[i] = new ViewableInspectionResult
                {
                    ID = i + 1,
                    Data = r.data ?? string.Empty,
                    Repeat = repeatIndex + 1,
                    DefectCode = (NumberRecognitionErrorId)r.errorCode,
                };
            }
            m_isOffline = true;
            m_changeResultsItemSource = true;
            m_newDataAvailable = true;
            m_repeat = repeatIndex + 1;
            // Runs on the window's dispatcher and blocks the caller until it finishes. The label
            // shows repeatIndex as given, while m_repeat and each Repeat are one-based.
            Dispatcher.Invoke(() =>
            {
                m_labelRepeatValue.Content = repeatIndex.ToString();
                SetWindowState(ResultWindowState.Visible);
            });
        }

        public void SetOfflineData(TubeContracts.Inspection.IInspectionResult res, int repeatIndex)
        {
            // Returns when res, Features, OCR or Results is null, as well as before the window has
            // loaded.
            if (null == m_offlineData || null == res?.Features?.OCR?.Results)
            {
                return;
            }
            int i = 0;
            // Results that do not implement IViewableVariableDataInspectionResult arrive here as
            // null and are passed to Assign as null. Results beyond the zone count are ignored.
            foreach (var newResult in res.Features.OCR.Results.Select(r => r as IViewableVariableDataInspectionResult).Take(m_offlineData.Count))
            {
                // Calls Assign on the existing zone entry, where the tuple overload replaces it
                // with a new object.
                m_offlineData[i++].Assign(newResult);
            }
            m_isOffline = true;
            m_changeResultsItemSource = true;
            m_newDataAvailable = true;
            m_repeat = repeatIndex + 1;
            Dispatcher.Invoke(() =>
            {
                m_labelRepeatValue.Content = repeatIndex.ToString();
                SetWindowState(ResultWindowState.Visible);
            });
        }

        /// <summary>
        /// Only the flags change here; the offline entries keep their last values, and no control
        /// is touched.
        /// </summary>
        public void StopOffline()
        {
            m_isOffline = false;
            m_changeResultsItemSource = true;
        }

        /// <summary>
        /// dst is passed by ref but never reassigned, so only the object it already refers to is
        /// updated.
        /// </summary>
        protected override void ResolveDefectResult(IViewableVariableDataInspectionResult src, ref IViewableVariableDataInspectionResult dst)
        {
            // The defect code was set by the zone's evaluation strategy during inspection.
            dst.Assign(src);
        }

        // Events

        [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Requierd to maintan timer code.")]
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // The lists are built before the Inspected subscription, so they exist by the time
            // results can arrive.
            InitializeResultList();

            m_zoneSettings.PropertyChanged += OnNumberRecognitionZoneSettingsPropertyChanged;
            m_settings.PropertyChanged += OnNumberRecognitionSettingsPropertyChanged;
            (ServiceAccess.NumberRecognitionService as NumberRecognitionService).Inspected += OnInspected;
            Topmost = true;
            InitializeHistory();
            textBlockIconified.Foreground = new SolidColorBrush(m_settings.NumberRecognitionZoneColor);
            m_timer.Tick += OnTimerTick;
        }

        private void InitializeHistory()
        {
            // The history always starts with 12 blank entries bound to dataGridHistory.
            m_numberOfHistoryItems = 12;
            for (int i = 0; i < m_numberOfHistoryItems; i++)
            {
                m_history.Add(new ViewableInspectionResult());
            }
            dataGridHistory.ItemsSource = m_history;
            dataGridHistory.Items.Refresh();
        }

        private void InitializeResultList()
        {
            List<IViewableVariableDataInspectionResult> dataList = new List<IViewableVariableDataInspectionResult>();
            List<IViewableVariableDataInspectionResult> xferList = new List<IViewableVariableDataInspectionResult>();
            List<IViewableVariableDataInspectionResult> offlineList = new List<IViewableVariableDataInspectionResult>();
            // Builds three lists of the same length with IDs from 1 to Count; for example, 3 zones
            // give IDs 1, 2 and 3 in each list. New lists replace the old ones, so any offline
            // data held before is dropped.
            for (int i = 0, count = m_zoneSettings.Zones.Count; i < count; i++)
            {
                dataList.Add(new ViewableInspectionResult { ID = i + 1 });
                xferList.Add(new ViewableInspectionResult { ID = i + 1 });
                offlineList.Add(new ViewableInspectionResult { ID = i + 1 });
            }
            m_data = dataList;
            m_xfer = xferList;
            m_offlineData = offlineList;
            // Only the live list is bound here; the transfer and offline lists are not bound to a
            // control in this method.
            dataGridResults.ItemsSource = m_data;
        }

        private void OnNumberRecognitionZoneSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on the zone settings, whatever its name, rebuilds all three
            // lists.
            InitializeResultList();
        }

        private void OnNumberRecognitionSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // ShowProcessingTime is the only system setting this window reacts to.
            if (e.PropertyName == nameof(NumberRecognitionSystemSettings.ShowProcessingTime))
            {
                SetShowProcessingTime(Settings);
            }
        }
    }
}
