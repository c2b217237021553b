/*
 * Hosts the barcode zone editor: a drawing control where zones are created, moved and resized, and
 * a floating settings window for the selected zone. Most control events end in
 * HandleZoneSettingsVisibility, so the settings window shows only when exactly one zone is
 * selected and no move or resize is in progress. Zones are loaded from settings on the first
 * Loaded event and again each time the hidden window becomes visible. On mouse down the zone boxes
 * and selection flags are snapshotted, and on mouse up the snapshot is compared so that
 * ShapeControl reprocesses the selection only if something changed.
 */
using AuxiliaryFunctions;
using JalbeNix.Barcode.Configuration;
using JalbeNix.Barcode.Logic;
using JalbeNix.InspectionFeatureLogic.Configuration;
using JalbeNix.InspectionFeatureLogic.UI;
using JalbeNix.ServiceRegistry;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using TubeContracts.Configuration;
using TubeWpfControls;

namespace JalbeNix.Barcode.UI
{
	/// <summary>
	/// Interaction logic for BarcodeEditor.xaml
	/// </summary>
	public partial class BarcodeEditor : EditorWindowBase
	{
		private readonly ViewModel m_viewModel = ViewModel.Instance;
		private readonly BarcodeZoneSettingsWindow m_barcodeZoneSettingsWindow = new BarcodeZoneSettingsWindow();
		/// <summary>
		/// The `as` cast yields null if the registry holds another type; the result is the binding
		/// source of the settings panel.
		/// </summary>
		private readonly BarcodeSystemSettings m_barcodeSystemSettings = ServiceExtensions.Settings[SettingsType.Barcode] as BarcodeSystemSettings;
		private bool m_fullSize;
		/// <summary>
		/// Read once in the constructor so the full-size toggle can restore the original row
		/// height.
		/// </summary>
		private readonly GridLength m_rowControlDefaultHeight;
		private readonly CommandHandler m_commandHandler = null;
		private bool m_loaded = false;
		private ZonesChangedChecker m_zoneChangedChecker;

		public override WriteableBitmap Source { get => barcodeControl.displayImage.Source as WriteableBitmap; set => barcodeControl.displayImage.Source = value; }

		public BarcodeEditor()
			: base()
		{
			InitializeComponent();
			m_commandHandler = new CommandHandler(this);
			// The checker is handed GetZoneLocations as a delegate, so it can read the current
			// zones on both SaveState and CheckChanged.
			m_zoneChangedChecker = new ZonesChangedChecker(GetZoneLocations);
			// Must come after InitializeComponent, because RowControl is created by the XAML.
			m_rowControlDefaultHeight = RowControl.Height;
			barcodeControl.ToggleSize += OnBarcodeControlToggleSize;
			barcodeControl.BarcodeZoneCreated += OnBarcodeZoneCreated;
			barcodeControl.ShapeMoving += OnBarcodeZoneMoving;
			barcodeControl.ShapeStoppedMoving += OnBarcodeZoneStoppedMoving;
			barcodeControl.ShapeResized += OnBarcodeZoneResized;
			barcodeControl.GripReleasedAction = OnGripReleasedAction;
			ShapeControl.Instance.OnSelectedZonesChanged += HandleZoneSelection;
			stackPanelSettings.DataContext = m_barcodeSystemSettings;
			DataContext = m_viewModel;
			// With no debugger attached the window is always topmost; under a debugger it is
			// topmost only when the "Topmost" command-line argument is set.
			if (!System.Diagnostics.Debugger.IsAttached || AuxiliaryFunctions.CommandLineParser.Arguments.Instance["Topmost"].IsSet)
			{
				Topmost = true;
			}
		}

		public void HandleZoneSettingsVisibility(bool isVisible = false)
		{
			// The default of false hides the window; Hidden keeps its instance so it can be shown
			// again.
			m_barcodeZoneSettingsWindow.Visibility = isVisible ? Visibility.Visible : Visibility.Hidden;
		}
		public void HandleSettingsVisibility(bool isVisible = false)
		{
			stackPanelSettings.Visibility = isVisible ? Visibility.Visible : Visibility.Hidden;
		}
		/// <summary>
		/// Cancelling the close and hiding keeps this instance reusable; ClearSettings first
		/// detaches the zone data from the settings window.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			ClearSettings();
			e.Cancel = true;
			Hide();
		}
		private void OnBarcodeControlToggleSize()
		{
			m_fullSize = !m_fullSize;
			if (m_fullSize)
			{
				// Full size collapses the control row to zero height so the drawing area takes the
				// space.
				RowControl.Height = new GridLength(0);
			}
			else
			{
				RowControl.Height = m_rowControlDefaultHeight;
			}
		}
		private void OnBarcodeZoneCreated(BarcodeZone zone)
		{
			// A null zone leaves the add-zone toggle checked, so the add mode stays active.
			if (zone == null)
				return;
			toggleButtonAddZone.IsChecked = false;
		}
		private void OnBarcodeZoneMoving()
		{
			HandleZoneSettingsVisibility();
		}
		private void OnBarcodeZoneStoppedMoving(Point obj)
		{
			HandleZoneSettingsVisibility(ShapeControl.Instance.IsSingleZoneSelected);
		}
		private void OnBarcodeZoneResized()
		{
			HandleZoneSettingsVisibility();
		}
		private void OnGripReleasedAction()
		{
			HandleZoneSettingsVisibility(ShapeControl.Instance.IsSingleZoneSelected);
			ShapeControl.Instance.ProcessSelected();
		}
		private void HandleZoneSelection(bool hasOneSelected)
		{
			// The settings window is suppressed in move-all mode even when exactly one zone is
			// selected.
			bool showWindow = !barcodeControl.MoveAllShapes && hasOneSelected;
			HandleZoneSettingsVisibility(showWindow);
			if (showWindow)
			{
				var selectedZone = ShapeControl.Instance.Selected;
				// CheckIsDefault runs before the zone data is handed to the window; a null
				// ZoneData is passed through as null.
				selectedZone.ZoneData?.CheckIsDefault();
				m_barcodeZoneSettingsWindow.SetZoneData(selectedZone.ZoneData);
			}
		}
		internal void ClearSettings()
		{
			m_barcodeZoneSettingsWindow.SetZoneData(null);
		}
		private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// m_loaded skips the visibility change that comes before Loaded, because Window_Loaded
			// does the first load; later showings reload zones so changes made while hidden
			// appear.
			if (m_loaded && IsVisible)
			{
				ShapeControl.Instance.ZonesFromSettings(barcodeControl);
			}
			stackPanelSettings.Visibility = Visibility.Collapsed;
			HandleZoneSettingsVisibility();
		}
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			ShapeControl.Instance.ZonesFromSettings(barcodeControl);
			m_loaded = true;
		}
		private void StackPanelSettings_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Marking the click handled keeps it from bubbling to ancestor elements.
			e.Handled = true;
		}

		private void Window_ContentRendered(object sender, EventArgs e)
		{
			barcodeControl.Redraw();
		}
        private void Grid_LostFocus(object sender, RoutedEventArgs e)
        {
			HandleZoneSettingsVisibility();
		}
		private void OnControlMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// The snapshot taken here is what CheckChanged compares against on mouse up.
			m_zoneChangedChecker.SaveState();
			HandleSettingsVisibility();
		}

		private System.Collections.Generic.List<(Rect selectionArea, bool isselected)> GetZoneLocations()
		{
			var locations = new System.Collections.Generic.List<(Rect selectionArea, bool isselected)>();
			// Zones without a bounding box are left out, so they never count toward a detected
			// change.
			ShapeControl.Instance.Zones.ForEach(z =>
			{
				if (z.UIZone.BoundingBox.HasValue)
					locations.Add((z.UIZone.BoundingBox.Value, z.UIZone.IsSelected));
			});
			return locations;
		}

		private void OnControlMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Marking the event handled keeps it from bubbling to ancestor handlers.
			e.Handled = true;
			HandleZoneSelection(ShapeControl.Instance.HasOneSelectedZone);
			// ProcessSelected runs only when a zone box or selection flag differs from the
			// mouse-down snapshot.
			if (m_zoneChangedChecker.CheckChanged())
				ShapeControl.Instance.ProcessSelected();
			// Re-activating brings the settings window back in front after the click gave focus to
			// the editor.
			if (m_barcodeZoneSettingsWindow.IsVisible)
				m_barcodeZoneSettingsWindow.Activate();
		}
        private void OnWindowMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
			stackPanelSettings.Visibility = Visibility.Collapsed;
			ShapeControl.Instance.UnselectZones();
			HandleZoneSettingsVisibility();
		}

		public void UnselectZones()
		{
			ShapeControl.Instance.UnselectZones();
			HandleZoneSettingsVisibility();
		}
    }
}
