/*
 * Shows barcode inspection results in a topmost window, one row per configured zone plus a
 * fixed-length history. The constructor hands the named XAML elements to base-class fields, so the
 * shared InspectionResultsWindow logic drives them. Three parallel per-zone lists exist: live
 * data, transfer data and offline data. All three are rebuilt when any zone setting changes. The
 * SetOfflineData overloads fill the offline list from raw tuples or from an inspection result, and
 * both set flags that switch the window into offline mode. StopOffline clears that mode, and the
 * base class reads these flags.
 */
using JalbeNix.Barcode.Configuration;
using JalbeNix.Barcode.Data;
using JalbeNix.Barcode.Logic;
using JalbeNix.InspectionFeatureLogic.Configuration;
using JalbeNix.InspectionFeatureLogic.UI;
using JalbeNix.ServiceRegistry;
using JalbeNix.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Features.Barcode;
using TubeContracts.Inspection.VariableData;

namespace JalbeNix.Barcode.UI
{
    /// <summary>
    /// Interaction logic for BarcodeInspectionResultsWindow.xaml
    /// </summary>
    public partial class BarcodeInspectionResultsWindow : InspectionResultsWindow
    {
        protected override int IconLeftPositionIndex => 1;
        protected override InspectionFeatureSettingsBase Settings => m_settings;
        /// <summary>
        /// Both settings objects are fetched with `as` casts from the shared settings registry.
        /// </summary>
        private BarcodeSystemSettings m_settings = ServiceExtensions.Settings[SettingsType.Barcode] as BarcodeSystemSettings;
        private BarcodeZoneSettings m_zoneSettings = (ServiceExtensions.Settings[SettingsType.BarcodeZones] as BarcodeZoneSettings);

        public BarcodeInspectionResultsWindow() : base()
        {
            InitializeComponent();
            // The timer is enabled here, but its Tick handler is attached only in OnWindowLoaded,
            // so ticks before loading do nothing.
            m_timer = new System.Windows.Threading.DispatcherTimer()
            {
                IsEnabled = true,
                Interval = TimeSpan.FromMilliseconds(m_settings.ResultsWindowUpdateTimerInterval_ms)
            };

            m_empty = new ViewableInspectionResult();
            // These assignments must follow InitializeComponent, because the named elements are
            // null before it runs.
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

        // Set the offline data.
        public void SetOfflineData((string data, string result, int status)[] offlineResults, int repeatIndex)
        {
            // m_offlineData stays null until InitializeResultList runs on load, so calls made
            // before the window has loaded are dropped.
            if (m_offlineData == null || offlineResults == null)
            {
                return;
            }
            // The loop stops at the shorter of the zone count and the array: zones beyond the array
            // keep their previous data, and extra entries are ignored.
            for (var i = 0; i < m_offlineData.Count && i < offlineResults.Length; i++)
            {
                var (data, result, status) = offlineResults[i];
                // For example, at i = 0 with repeatIndex 2 and status 0, the entry gets ID 1,
                // Repeat 3 and an empty GradingResult; any nonzero status keeps the result text
                // and becomes the defect code.
                m_offlineData[i] = new ViewableInspectionResult()
                {
                    ID = i + 1,
                    Data = data ?? string.Empty,
                    GradingResult = status == 0 ? "" : result,
                    Repeat = repeatIndex + 1,
                    DefectCode = (BarcodeDetectionErrorId)status
                };
            }
            // These three flags tell the base class to use offline data, to swap the results grid
            // source and to refresh.
            m_isOffline = true;
            m_changeResultsItemSource = true;
            m_newDataAvailable = true;
            m_repeat = repeatIndex + 1;

            // Dispatcher.Invoke runs synchronously on the UI thread, so a caller on a worker
            // thread waits until the label is updated and the window is iconified.
            Dispatcher.Invoke(() =>
            {
                m_labelRepeatValue.Content = m_repeat.ToString();
                SetWindowState(ResultWindowState.Icon);
            });
        }

        // Set the offline data.
        public void SetOfflineData(IInspectionResult res, int repeatIndex)
        {
            // Each link of the chain is null-checked, so a result without barcode features is
            // ignored.
            if (m_offlineData == null || res?.Features?.Barcode?.Results == null)
            {
                return;
            }
            int i = 0;
            // Entries that are not IViewableVariableDataInspectionResult arrive as null in Assign.
            // Results beyond the zone count are ignored.
            foreach (var r in res.Features.Barcode.Results.Select(r => r as IViewableVariableDataInspectionResult))
            {
                if (i >= m_offlineData.Count)
                {
                    break;
                }
                // Assign overwrites the existing entry in place, so the grid keeps the same
                // objects.
                m_offlineData[i++].Assign(r);
            }
            m_isOffline = true;
            m_changeResultsItemSource = true;
            m_newDataAvailable = true;
            m_repeat = repeatIndex + 1;

            Dispatcher.Invoke(() =>
            {
                m_labelRepeatValue.Content = m_repeat.ToString();
                SetWindowState(ResultWindowState.Icon);
            });
        }
        
        /// <summary>
        /// The offline entries are left as they are; only the mode flag and the source-switch flag
        /// change.
        /// </summary>
        public void StopOffline()
        {
            m_isOffline = false;
            m_changeResultsItemSource = true;
        }

        protected override void ResolveDefectResult(IViewableVariableDataInspectionResult src, ref IViewableVariableDataInspectionResult dst)
        {
            // The defect code was already set by the zone's evaluation during inspection.
            dst.Assign(src);
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // The result lists are built before the handlers are subscribed, so the handlers
            // always find the lists in place.
            InitializeResultList();
            // Any property change on the zone settings rebuilds every per-zone list, which
            // discards all results currently shown.
            m_zoneSettings.PropertyChanged += ((Invoker<object, PropertyChangedEventArgs>)new Action<object, PropertyChangedEventArgs>(OnBarcodeZoneSettingsPropertyChanged)).As<PropertyChangedEventHandler>();
            m_settings.PropertyChanged += ((Invoker<object, PropertyChangedEventArgs>)new Action<object, PropertyChangedEventArgs>(OnBarcodeSettingsPropertyChanged)).As<PropertyChangedEventHandler>();
            ((ServiceAccess.BarcodeService as BarcodeService)).Inspected += OnInspected;
            Topmost = true;
            InitializeHistory();
            // The iconified text uses the zone colour from the system settings.
            textBlockIconified.Foreground = new SolidColorBrush(m_settings.BarcodeZoneColor);
            m_timer.Tick += OnTimerTick;
        }

        private void InitializeHistory()
        {
            // The history always has 12 rows, filled with empty placeholder entries until results
            // arrive.
            m_numberOfHistoryItems = 12;
            for (var i = 0; i < m_numberOfHistoryItems; i++)
            {
                m_history.Add(new ViewableInspectionResult());
            }
            dataGridHistory.ItemsSource = m_history;
            // Items.Refresh makes the grid redraw after the source is set.
            dataGridHistory.Items.Refresh();
        }

        private void InitializeResultList()
        {
            var data = new List<IViewableVariableDataInspectionResult>();
            var xferData = new List<IViewableVariableDataInspectionResult>();
            var offlineData = new List<IViewableVariableDataInspectionResult>();
            // With three zones, each list holds entries with IDs 1, 2 and 3; with zero zones all
            // lists are empty and the SetOfflineData loops do nothing.
            for (var i = 0; i < m_zoneSettings.Zones.Count; i++)
            {
                data.Add(new ViewableInspectionResult()
                {
                    ID = i + 1
                });
                xferData.Add(new ViewableInspectionResult()
                {
                    ID = i + 1
                });
                offlineData.Add(new ViewableInspectionResult()
                {
                    ID = i + 1
                });
            }
            m_data = data;
            m_xfer = xferData;
            m_offlineData = offlineData;
            // Only the live list is bound here; the transfer and offline lists are swapped into
            // the grid by base-class logic.
            dataGridResults.ItemsSource = m_data;
        }

        private void OnBarcodeZoneSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            InitializeResultList();
        }
        private void OnBarcodeSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only ShowProcessingTime is acted on, so this string must match that property name
            // exactly.
            if (e.PropertyName == "ShowProcessingTime")
            {
                SetShowProcessingTime(Settings);
            }
        }
    }
}
