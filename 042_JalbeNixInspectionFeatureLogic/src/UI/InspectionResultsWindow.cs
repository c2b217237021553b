using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

using AuxiliaryFunctions;
using AuxiliaryFunctions.Hardware;
using NLog;
using JalbeNix.InspectionFeatureLogic.Configuration;
using TubeContracts;
using TubeContracts.Enums;
using TubeContracts.Inspection.VariableData;
using TubeWpfControls.Extensions;

namespace JalbeNix.InspectionFeatureLogic.UI
{
	/// <summary>
	/// Base for variable-data result windows; m_data, m_xfer, m_history, m_empty and
	/// m_numberOfHistoryItems are set by the subclass before data or ticks arrive.
	/// </summary>
	public abstract class InspectionResultsWindow : Window
	{
		/// <summary>
		/// Icon slots indexed by IconLeftPositionIndex, so that index must stay in 0..2.
		/// </summary>
		private static readonly int[] IconLeftPositions = new int[] { 527, 583, 647 };
		private static NLog.Logger log = LogManager.GetCurrentClassLogger();

		private readonly ResourceDictionary m_ommonResources = new ResourceDictionary()
		{
			Source = new Uri("/TubeWpfControls;component/Resources/Resources.xaml", UriKind.RelativeOrAbsolute)
		};
		/// <summary>
		/// Holds each control attribute as it was before the first iconify, keyed
		/// "control.Property"; one value for sizes and fonts, four for a Thickness.
		/// </summary>
		private Dictionary<string, List<double>> m_RestoreValues = new Dictionary<string, List<double>>();
		protected IViewableVariableDataInspectionResult m_empty;
		protected List<IViewableVariableDataInspectionResult> m_data;
		protected List<IViewableVariableDataInspectionResult> m_history = new List<IViewableVariableDataInspectionResult>();
		protected List<IViewableVariableDataInspectionResult> m_offlineData;
		protected List<IViewableVariableDataInspectionResult> m_xfer = new List<IViewableVariableDataInspectionResult>();
		protected int m_numberOfHistoryItems;
		protected int m_numberOfDefectiveRepeats = 0;
		protected double m_accumulatedProcessingTime = 0.0;
		protected DispatcherTimer m_timer;
		protected bool m_newDataAvailable = false;
		protected Iconifier m_iconifier;
		protected bool m_isOffline;
		protected bool m_changeResultsItemSource;
		protected object m_lock = new object();
		protected IconifiedSettings m_iconifiedSettings = new IconifiedSettings();
		protected Grid m_mainGrid;
		protected ColumnDefinition m_leftColumn;
		protected Grid m_gridHistory;
		protected StackPanel m_stackPanelRepeat;
		protected Label m_labelRepeat;
		protected Border m_borderRepeat;
		protected Label m_labelRepeatValue;
		protected StackPanel m_stackPanelDefectCount;
		protected Label m_labelDefectCount;
		protected Border m_borderDefectCount;
		protected Label m_labelDefectCountValue;
		protected CheckBox m_checkBoxHistory;
		protected DataGrid m_dataGridHistory;
		protected DataGridTextColumn m_textColumnHistoryRepeat;
		protected DataGridTextColumn m_textColumnHistoryID;
		protected DataGridTextColumn m_textColumnHistoryData;
		protected ColumnDefinition m_gridButtonsColumn0;
		protected ColumnDefinition m_gridButtonsColumn1;
		protected Button m_buttonReset;
		protected Button m_buttonIconify;
		protected DataGrid m_dataGridResults;
		protected DataGridTextColumn m_textColumnResultsID;
		protected DataGridTextColumn m_textColumnResultsData;
		protected Grid m_gridOverlayIconified;
		protected Label m_labelProcessingTime;
		protected int m_repeat;
		protected bool m_wasHistoryVisible = false;
		private bool m_IconifiedOnce;
		protected bool m_isRendered;
		protected bool m_suppressSaveLocation;
		protected Size m_restoreSize;
		protected Binding m_dataGridHistoryBinding;

		protected abstract InspectionFeatureSettingsBase Settings { get; }
		protected abstract int IconLeftPositionIndex { get; }
		private double IconHeight { get { return 64; } }
		private double IconLeft { get { return IconLeftPositions[IconLeftPositionIndex]; } }
		private double IconTop { get { return nqConst.MinimizedWindowIconTop; } }

		/// <summary>
		/// Called internally to resolve threshold-based defect settings and make final assignment,
		/// should exist in derived class
		/// </summary>
		/// <param name="src"></param>
		/// <param name="dst"></param>
		protected abstract void ResolveDefectResult(IViewableVariableDataInspectionResult src, ref IViewableVariableDataInspectionResult dst);

		/// <summary>
		/// public method to immediately iconify this window
		/// </summary>
		public void Iconify()
		{
			try
			{
				// Iconifying moves the window, so saving the location is switched off here and
				// only switched back on in RestoreFromIcon.
				m_suppressSaveLocation = true;
				this.DoIconify();
			}
			catch (Exception ex)
			{
				log.Warn(ex, $"Error in Iconify in object of type {GetType()}");
			}
		}

		/// <summary>
		/// Called when the checkbox indicating that the history should be shown
		/// is checked.  Come here only if the window is already displayed (IsRendered)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void CheckBoxHistory_Checked(object sender, RoutedEventArgs e)
		{
			if (m_isRendered)
			{
				Settings.ShowHistory = true;
			}
		}

		/// <summary>
		/// Called when the checkbox indicating that the history should not be shown
		/// is checked.  Come here only if the window is already displayed (IsRendered)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void CheckBoxHistory_Unchecked(object sender, RoutedEventArgs e)
		{
			if (m_isRendered)
			{
				Settings.ShowHistory = false;
			}
		}

		/// <summary>
		/// Called as a result of Window content being rendered, and mapped to the WPF model
		/// This is the official indication of when it's safe to iteract with the ui
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void OnWindowContentRendered(object sender, EventArgs e)
		{
			m_labelProcessingTime.Content = "";
			if (Settings.AutoSetWindowLocation)
			{
				// we are in default zone
				Point p = Settings.ResultWindowLocation;
				UpdateLayout();
				// calculate the new iconified position before adjusting for main monitor
				// We need the setting to remain the actual position on the selected monitor!
				double x = p.X;
				double y = p.Y;
				double w = ActualWidth;
				double h = ActualHeight;
				// A location saved on a monitor that is no longer attached fails this check, and
				// the window falls back to a per-index offset, e.g. index 2 gives (40, 40).
				if (ValidateWindowPosition(x, y, w, h))
				{
					m_iconifiedSettings.WindowPositionForRestore = new Rect(p.X, p.Y, w, h);
				}
				else
				{
					m_iconifiedSettings.WindowPositionForRestore =
						new Rect(IconLeftPositionIndex * 20, IconLeftPositionIndex * 20, w, h);
				}
			}

			// initialize the restored size, so we can recover after icon restoration
			m_restoreSize = new Size(ActualWidth, ActualHeight);

			// turn back into a usable state, where we can check/uncheck the history box and it won't be a mistake
			m_checkBoxHistory.IsChecked = Settings.ShowHistory;
			// The history checkbox handlers ignore changes until this flag is set, so the
			// IsChecked assignment above does not write back into Settings.
			m_isRendered = true;
			if (Settings.AutoSetWindowLocation)
			{
				// we are in default zone
				RestoreWindow();
			}
		}

		/// <summary>
		/// The window location is now being changed, we can folow it while we know our coords are correct.
		/// Warning:  This can be a dangerous state to enter in, since it can be pretty easy to loss a window off screen
		/// Also, a screen resolution change can instantly move a were-on-screen window off the screen, so we must
		/// be careful
		/// Come here only if the window is already displayed (IsRendered)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void OnWindowLocationChanged(object sender, EventArgs e)
		{
			if (m_isRendered && !m_suppressSaveLocation)
			{
				// we are changing locations, so its not a result of iconification
				Settings.ResultWindowLocation = new Point(Left, Top);
				// And it'll be updated in iconified and not iconified states
				m_iconifiedSettings.WindowPositionForRestore.X = Left;
				m_iconifiedSettings.WindowPositionForRestore.Y = Top;
			}
		}

		/// <summary>
		/// Determines if the window position is still valid, or if the screens
		/// have been reconfigured and it might have gone missing
		/// if it is not valid, we should move it somewhere valid
		/// </summary>
		/// <param name="X"></param>
		/// <param name="Y"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <returns></returns>
		private bool ValidateWindowPosition(double x, double y, double width, double height)
		{
			// The window counts as visible if any screen shows at least 32 pixels of it.
			return Screen.AllScreens.ToList()
				.Exists(s => ValidateWindowPosition(x, y, width, height, s.Bounds, 32));
		}

		// validate that a window is inside the specified screen bounds at least at
		// some minimum degree
		private bool ValidateWindowPosition(double x, double y, double width, double height, Rect screenBounds, int minDistance)
		{
			// ensure the left/top corner is actually usable, after allowing some
			// minimal visibility
			return (x < screenBounds.Right - minDistance)
				&& (y < screenBounds.Bottom - minDistance)
				&& (x + width > screenBounds.Left + minDistance)
				&& (y + height > screenBounds.Top + minDistance);
		}

		/// <summary>
		/// Shrinks every control by IconHeight / ActualHeight; for a 320 high window the scale is
		/// 0.2, so a 20 pt font becomes 4 pt.
		/// </summary>
		private void DoIconify()
		{
			// ignore if already iconified or not rendered
			if (m_iconifiedSettings.IsIconified
				|| ActualWidth == 0d
				|| ActualHeight == 0d)
			{
				return;
			}

			// revert modifications to settings when UI source is bound to the configuration object
			m_dataGridHistoryBinding = BindingOperations.GetBinding(m_dataGridHistory, VisibilityProperty);

			// calculate scale
			if (m_iconifier == null)
			{
				// The iconifier keeps the scale from its first creation; the scale used below is
				// recomputed from the current height.
				m_iconifier = new Iconifier(IconHeight / ActualHeight);
			}

			// remember the visibility for the history
			m_wasHistoryVisible = m_checkBoxHistory.IsChecked.Value;
			// The history grid must stay visible while iconified, so the checkbox is forced on and
			// the user's choice kept in m_wasHistoryVisible.
			if (!m_wasHistoryVisible)
			{
				// because we will directly tie the history to visible
				m_checkBoxHistory.IsChecked = true;
				Settings.ShowHistory = false;
			}

			// remove border and titlebar
			WindowStyle = WindowStyle.None;
			// no auto sizing as we use specific locations
			SizeToContent = SizeToContent.Manual;
			// no resize (only MoveTo)
			ResizeMode = ResizeMode.NoResize;
			Visibility = Visibility.Visible;
			m_iconifier.WasIconifiedOnce = true;
			double scale = IconHeight / ActualHeight;

			// Uses m_restoreSize rather than ActualWidth/ActualHeight so the restored size is the
			// one captured when content was first rendered.
			m_iconifiedSettings.WindowPositionForRestore = new Rect(Left,
				Top, m_restoreSize.Width, m_restoreSize.Height);
			// Defect list and history grids need to be styled down so as not to contribute
			// to vertivcal size (only label row and icon*2 + 2
			// icon scaling takes the most space
			m_dataGridHistory.RowStyle = m_ommonResources["HistoryRowStyleMinimized"] as Style;
			m_dataGridResults.RowStyle = m_ommonResources["ResultRowStyleMinimized"] as Style;
			m_dataGridHistory.HeadersVisibility = DataGridHeadersVisibility.None;
			m_dataGridResults.HeadersVisibility = DataGridHeadersVisibility.None;

			SetWindowPosition(IconLeft, IconTop, ActualWidth * scale, IconHeight);
			// Each value is saved before it is scaled; swapping a pair would store the scaled
			// value as the one to restore.
			SaveForRestore("leftColumn.Width", m_leftColumn.ActualWidth);
			m_leftColumn.Width = new GridLength(m_leftColumn.ActualWidth * scale);
			SaveForRestore("dataGridHistory.Height", m_dataGridHistory.Height);
			m_dataGridHistory.Height = 16;
			SaveForRestore("dataGridResults.Margin", ThicknessToList(m_dataGridResults.Margin));
			m_dataGridResults.Margin = ScaledThickness(m_dataGridResults.Margin, scale);
			SaveForRestore("gridHistory.Margin", ThicknessToList(m_gridHistory.Margin));
			m_gridHistory.Margin = ScaledThickness(m_gridHistory.Margin, scale);
			SaveForRestore("buttonReset.Height", m_buttonReset.ActualHeight);
			m_buttonReset.Height = m_buttonReset.ActualHeight * scale;
			SaveForRestore("buttonReset.Width", m_buttonReset.ActualWidth);
			m_buttonReset.Width = m_buttonReset.ActualWidth * scale;
			SaveForRestore("buttonIconify.Height", m_buttonIconify.ActualHeight);
			m_buttonIconify.Height = m_buttonIconify.ActualHeight * scale;
			SaveForRestore("buttonIconify.Width", m_buttonIconify.ActualWidth);
			m_buttonIconify.Width = m_buttonIconify.ActualWidth * scale;
			SaveForRestore("buttonIconify.Margin", ThicknessToList(m_buttonIconify.Margin));
			m_buttonIconify.Margin = new Thickness(
				m_buttonIconify.Margin.Left * scale,
				m_buttonIconify.Margin.Top * scale,
				m_buttonIconify.Margin.Right * scale,
				m_buttonIconify.Margin.Bottom * scale);
			// Reads Width.Value, so these columns are expected to have fixed, non-star widths.
			SaveForRestore("gridButtonsColumn0.Width", m_gridButtonsColumn0.Width.Value);
			m_gridButtonsColumn0.Width = new GridLength(m_gridButtonsColumn0.Width.Value * scale);
			SaveForRestore("gridButtonsColumn1.Width", m_gridButtonsColumn1.Width.Value);
			m_gridButtonsColumn1.Width = new GridLength(m_gridButtonsColumn1.Width.Value * scale);
			SaveForRestore("stackPanelRepeat.Width", m_stackPanelRepeat.ActualWidth);
			m_stackPanelRepeat.Width = m_stackPanelRepeat.ActualWidth * scale;
			SaveForRestore("stackPanelRepeat.Height", m_stackPanelRepeat.ActualHeight);
			m_stackPanelRepeat.Height = m_stackPanelRepeat.ActualHeight * scale;
			SaveForRestore("labelRepeatValue.FontSize", m_labelRepeatValue.FontSize);
			m_labelRepeatValue.FontSize = m_labelRepeatValue.FontSize * scale;
			SaveForRestore("labelRepeatValue.Width", m_labelRepeatValue.ActualWidth);
			m_labelRepeatValue.Width = m_labelRepeatValue.ActualWidth * scale;
			SaveForRestore("labelRepeat.FontSize", m_labelRepeat.FontSize);
			m_labelRepeat.FontSize = m_labelRepeat.FontSize * scale;
			SaveForRestore("labelRepeat.Margin", ThicknessToList(m_labelRepeat.Margin));
			m_labelRepeat.Margin = ScaledThickness(m_labelRepeat.Margin, scale);
			SaveForRestore("labelRepeat.Width", m_labelRepeat.ActualWidth);
			m_labelRepeat.Width = m_labelRepeat.ActualWidth * scale;
			SaveForRestore("borderRepeat.Height", m_borderRepeat.ActualHeight);
			m_borderRepeat.Height = m_borderRepeat.ActualHeight * scale;
			SaveForRestore("borderRepeat.BorderThickness", ThicknessToList(m_borderRepeat.BorderThickness));
			m_borderRepeat.BorderThickness = ScaledThickness(m_borderRepeat.BorderThickness, scale);
			SaveForRestore("borderRepeat.Margin", ThicknessToList(m_borderRepeat.Margin));
			m_borderRepeat.Margin = ScaledThickness(m_borderRepeat.Margin, scale);
			SaveForRestore("stackPanelDefectCount.Width", m_stackPanelDefectCount.ActualWidth);
			m_stackPanelDefectCount.Width = m_stackPanelDefectCount.ActualWidth * scale;
			SaveForRestore("stackPanelDefectCount.Height", m_stackPanelDefectCount.ActualHeight);
			m_stackPanelDefectCount.Height = m_stackPanelDefectCount.ActualHeight * scale;
			SaveForRestore("labelDefectCountValue.FontSize", m_labelDefectCountValue.FontSize);
			m_labelDefectCountValue.FontSize = m_labelDefectCountValue.FontSize * scale;
			SaveForRestore("labelDefectCount.FontSize", m_labelDefectCount.FontSize);
			m_labelDefectCount.FontSize = m_labelDefectCount.FontSize * scale;
			SaveForRestore("labelDefectCount.Width", m_labelDefectCount.ActualWidth);
			m_labelDefectCount.Width = m_labelDefectCount.ActualWidth * scale;
			SaveForRestore("labelDefectCount.Margin", ThicknessToList(m_labelDefectCount.Margin));
			m_labelDefectCount.Margin = ScaledThickness(m_labelDefectCount.Margin, scale);
			SaveForRestore("borderDefectCount.Height", m_borderDefectCount.ActualHeight);
			m_borderDefectCount.Height = m_borderDefectCount.ActualHeight * scale;
			SaveForRestore("borderDefectCount.BorderThickness", ThicknessToList(m_borderDefectCount.BorderThickness));
			m_borderDefectCount.BorderThickness = ScaledThickness(m_borderDefectCount.BorderThickness, scale);
			SaveForRestore("borderDefectCount.Margin", ThicknessToList(m_borderDefectCount.Margin));
			m_borderDefectCount.Margin = ScaledThickness(m_borderDefectCount.Margin, scale);
			SaveForRestore("dataGridResults.FontSize", m_dataGridResults.FontSize);
			m_dataGridResults.FontSize = m_dataGridResults.FontSize * scale;
			SaveForRestore("textColumnResultsData.Width", m_textColumnResultsData.ActualWidth);
			m_textColumnResultsData.Width = m_textColumnResultsData.ActualWidth * scale;
			SaveForRestore("textColumnResultsID.Width", m_textColumnResultsID.ActualWidth);
			m_textColumnResultsID.Width = m_textColumnResultsID.ActualWidth * scale;
			SaveForRestore("textColumnHistoryData.Width", m_textColumnHistoryData.ActualWidth);
			m_textColumnHistoryData.Width = m_textColumnHistoryData.ActualWidth * scale;
			SaveForRestore("textColumnHistoryID.Width", m_textColumnHistoryID.ActualWidth);
			m_textColumnHistoryID.Width = m_textColumnHistoryID.ActualWidth * scale;
			SaveForRestore("textColumnHistoryRepeat.Width", m_textColumnHistoryRepeat.ActualWidth);
			m_textColumnHistoryRepeat.Width = m_textColumnHistoryRepeat.ActualWidth * scale;
			SaveForRestore("dataGridHistory.FontSize", m_dataGridHistory.FontSize);
			m_dataGridHistory.FontSize = m_dataGridHistory.FontSize * scale;

			// first thing is the icon, this puts it on top
			m_checkBoxHistory.Visibility = Visibility.Collapsed;
			m_gridOverlayIconified.Visibility = Visibility.Visible;

			// After this the first set of saved values is frozen, so a later iconify cannot
			// overwrite the restore data with already scaled sizes.
			m_iconifiedSettings.IsIconified = true;
			m_IconifiedOnce = true;
		}

		/// <summary>
		/// Called to set the window state to either show or iconified.
		/// Iconifying occurs for any pass failing inspection and an indication that there
		/// are viewable results
		/// </summary>
		/// <param name="state"></param>
		public void SetWindowState(ResultWindowState state)
		{
			switch (state)
			{
				case ResultWindowState.Icon:
					Iconify();
					break;
				case ResultWindowState.Visible:
					if (m_iconifiedSettings.IsIconified)
					{
						// Undo the icon layout before Show so the window appears at full size.
						RestoreFromIcon();
					}
					Show();
					// This call is necessary to position the window, if previously
					// sized (visible)
					RestoreWindow();
					WindowExtensions.SetTopPos(this);
					break;
				case ResultWindowState.Hidden:
				default:
					Visibility = Visibility.Collapsed;
					break;
			}
		}

		public void ClearHistory()
		{
			lock (m_lock)
			{
				// History slots are reused, not removed; clearing overwrites each with the empty
				// result so the grid keeps its row count.
				m_history.ForEach(x => x.Assign(m_empty));
			}
		}

		#region UI events

		/// <summary>
		/// Called when the icon on the lower right (iconify indication) is clicked.
		/// Not enabled internally, only here for diagnostics
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void OnButtonIconify(object sender, RoutedEventArgs e)
		{
			Iconify();
		}

		/// <summary>
		/// Called when the icon button on the lower left (reset indication) is clicked.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void OnButtonReset(object sender, RoutedEventArgs e)
		{
			ClearHistory();
		}

		/// <summary>
		/// To be called when the user clicks on the minimized window
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void OnGridOverlayIconifiedMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// restore it 'as is'
			RestoreFromIcon();
		}

		#endregion // UI events

		protected void OnInspected(IViewableVariableDataInspectionResult[] results,
			int numberOfDefectiveRepeats, double accumulatedProcessingTime)
		{
			// Results arrive off the UI thread, so copying into m_xfer shares m_lock with the
			// timer-driven refresh.
			lock (m_lock)
			{
				// start putting them into the list
				Xfer(results);
				m_numberOfDefectiveRepeats = numberOfDefectiveRepeats;
				m_accumulatedProcessingTime = accumulatedProcessingTime;
			}
		}

		protected void Xfer(IViewableVariableDataInspectionResult[] results)
		{
			int i = 0;
			// Reads results by m_xfer's length, so results must hold at least that many items.
			int count = m_xfer.Count;
			// m_xfer contains details on valid in-stream defects per window
			for (; i < count; i++)
			{
				// get the index defect and copy it
				var copyFrom = results[i];
				var copyTo = m_xfer[i];
				// Until the next refresh a defect already waiting in a slot is kept; only another
				// defect may replace it, so a later pass cannot hide a defect.
				if (!copyTo.IsDefect || copyFrom.IsDefect)
				{
					copyTo.Assign(copyFrom);
				}
			}

			m_newDataAvailable = true;
		}

		protected void OnTimerTick(object sender, EventArgs e)
		{
			UpdateUI();
		}

		protected void RefreshResultList()
		{
			lock (m_lock)
			{
				// m_data must be at least as long as m_xfer; slots are matched by index.
				for (int i = 0, count = m_xfer.Count; i < count; ++i)
				{
					var xfer = m_xfer[i];
					var data = m_data[i];

					ResolveDefectResult(xfer, ref data);
					// only defects show to history
					// may as well put it into the history list
					if (data.IsDefect)
					{
						AddToHistory(data);
					}

					// Offline the repeat label keeps its last value, as results may span several
					// repeats.
					if (!m_isOffline)
					{
						// offline use case shows data from multiple repeats
						//repeat should always be the same across multiple variable results
						m_repeat = xfer.Repeat;
					}
				}
				// Clearing under the lock means a defect arriving between refresh and clear cannot
				// be lost.
				ClearXferData();
			}

			m_dataGridHistory.Items.Refresh();

			// The results grid source is swapped only when a subclass asks, outside the lock since
			// it touches the UI.
			if (m_changeResultsItemSource)
			{
				m_dataGridResults.ItemsSource = m_isOffline ? m_offlineData : m_data;
				m_changeResultsItemSource = false;
			}

			m_dataGridResults.Items.Refresh();
		}

		/// <summary>
		/// Exposes a method for subclasses to use in order to apply the settings except 'show'
		/// </summary>
		/// <param name="settings">The settings to configure</param>
		protected void SetShowProcessingTime(InspectionFeatureSettingsBase settings)
		{
			// "ShowProcessingTime" is applied as binding source, but does not update the UI
			m_labelProcessingTime.Visibility = settings.ShowProcessingTime ?
				Visibility.Visible : Visibility.Hidden;
		}

		/// <summary>
		/// Adds an entry to the top of the history, shifting older entries down
		/// </summary>
		/// <param name="entry">Entry details</param>
		private void AddToHistory(IViewableVariableDataInspectionResult entry)
		{
			// Shifts from the bottom up so each slot is copied before it is overwritten; the
			// oldest entry drops off.
			for (int i = m_numberOfHistoryItems - 1; i > 0; i--)
			{
				m_history[i].Assign(m_history[i - 1]);
			}
			m_history[0].Assign(entry);
		}

		private void UpdateUI()
		{
			// Ticks with nothing new leave the labels and grids untouched.
			if (!m_newDataAvailable)
			{
				return;
			}

			RefreshResultList();
			m_labelDefectCountValue.Content = m_numberOfDefectiveRepeats.ToString();
			m_labelRepeatValue.Content = m_repeat.ToString();
			if (Settings.ShowProcessingTime)
			{
				m_labelProcessingTime.Content =
					m_accumulatedProcessingTime.ToString("N2") + " ms";
			}
		}

		/// <summary>
		/// Clear the transfer list
		/// </summary>
		private void ClearXferData()
		{
			m_xfer.ForEach(x => x.Assign(m_empty));
			m_newDataAvailable = false;
		}

		private Thickness ScaledThickness(Thickness t, double scale)
		{
			return new Thickness
			{
				Left = t.Left * scale,
				Top = t.Top * scale,
				Right = t.Right * scale,
				Bottom = t.Bottom * scale
			};
		}

		private List<double> ThicknessToList(Thickness t)
		{
			return new List<double>
			{
				t.Left, t.Top, t.Right, t.Bottom
			};
		}

		private void SaveForRestore(string controlInfo, double value)
		{
			SaveForRestore(controlInfo, new List<double> { value });
		}

		private void SaveForRestore(string controlInfo, List<double> values)
		{
			// Remember how to restore each iconified attribute
			// only the first iconification is recorded
			if (m_IconifiedOnce)
			{
				return;
			}
			m_RestoreValues.Add(controlInfo, values);
		}

		private void RestoreFromIcon()
		{
			// Nothing to restore unless iconified and laid out.
			if (!m_iconifiedSettings.IsIconified
				|| ActualWidth == 0d
				|| ActualHeight == 0d)
			{
				return;
			}

			// resize the standard way
			SizeToContent = SizeToContent.Height;
			// turn the border and titlebar back on
			WindowStyle = WindowStyle.ToolWindow;
			m_dataGridHistory.HeadersVisibility = DataGridHeadersVisibility.Column;
			m_dataGridResults.HeadersVisibility = DataGridHeadersVisibility.Column;

			foreach (var entry in m_RestoreValues)
			{
				// Keys must be "field.Property" where field matches an x:Name inside m_mainGrid;
				// the m_ prefix is not part of the key.
				var childAttribute = entry.Key.Split('.');
				object control = this;
				if (childAttribute.Length > 1)
				{
					control = m_mainGrid.FindName(childAttribute[0]);
				}
				var prop = control.GetType().GetProperty(childAttribute[1]);
				// One stored value is a size or font; four values are rebuilt into a Thickness.
				if (entry.Value.Count == 1)
				{
					var value = entry.Value[0];
					switch (prop.Name)
					{
						case "Width":
						case "Height":
							// The same saved double is turned into the property's own type, e.g. a
							// column Width becomes a DataGridLength.
							if (prop.PropertyType == typeof(double))
							{
								prop.SetValue(control, value);
							}
							else if (prop.PropertyType == typeof(GridLength))
							{
								prop.SetValue(control, new GridLength(value));
							}
							else if (prop.PropertyType == typeof(DataGridLength))
							{
								prop.SetValue(control, new DataGridLength(value));
							}
							break;
						default:
							prop.SetValue(control, value);
							break;
					}

				}
				else
				{
					var value = new Thickness(entry.Value[0],
						entry.Value[1], entry.Value[2], entry.Value[3]);
					prop.SetValue(control, value);
				}
			}

			// history and results row styles need to be restored
			m_dataGridHistory.RowStyle = m_ommonResources["HistoryRowStyle"] as Style;
			m_dataGridResults.RowStyle = m_ommonResources["ResultRowStyle"] as Style;

			// hide the restoration icon
			m_gridOverlayIconified.Visibility = Visibility.Hidden;
			m_buttonReset.Visibility = Visibility.Visible;
			m_checkBoxHistory.Visibility = Visibility.Visible;
			// restore location and positions
			RestoreWindow();
			// set GUI
			m_iconifiedSettings.IsIconified = false;

			// reset user display state previous to iconification
			if (!m_wasHistoryVisible)
			{
				// we want it off, we hid it specifically
				m_checkBoxHistory.IsChecked = false;
			}
			// apply settings binding (so that the UI can change them)
			BindingOperations.SetBinding(m_dataGridHistory, VisibilityProperty, m_dataGridHistoryBinding);
			// Location saving resumes only after RestoreWindow has moved the window back.
			m_suppressSaveLocation = false;
		}

		private void RestoreWindow()
		{
			SetWindowPosition(m_iconifiedSettings.WindowPositionForRestore);
		}

		/// <summary>
		/// Move and resize the window, non-animated
		/// </summary>
		/// <param name="pos"></param>
		private void SetWindowPosition(Rect pos)
		{
			SetWindowPosition(pos.Left, pos.Top, pos.Width, pos.Height);
		}

		/// <summary>
		/// Move and resize the window, non-animated
		/// </summary>
		/// <param name="left"></param>
		/// <param name="top"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		private void SetWindowPosition(double left, double top, double width, double height)
		{
			// Positions requested before first render are dropped; OnWindowContentRendered applies
			// the saved position then.
			if (m_isRendered)
			{
				// Do not set position until the window gets rendered
				this.SetWindowPos((int)left, (int)top, (int)width, (int)height);
			}
		}

		protected class IconifiedSettings
		{
			public bool IsIconified;
			public Rect WindowPositionForRestore;
		}
	}
}
