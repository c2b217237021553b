/*
 * Code-behind of the modal dialog in which the defects of a PDF image, measured against a
 * reference image, are reviewed. ShowDialog stores the PDF, the merge context and the mode in the
 * shared ConfirmationContext. Becoming visible and the first render both rebuild the view through
 * ReInitialize, which builds the grid and then shows either the first defect or the no-defect
 * result. A DispatcherTimer blinks the defect overlay, and setting changes restart the animation,
 * update the blinking or rebuild the grid. Closing only hides the window, so the same instance can
 * be shown again.
 */
using System;
using System.ComponentModel;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Brilato.Core.ImageProcessing;
using JalbeNix.PdfValidation.BitmapMerge;
using JalbeNix.PdfValidation.Confirmation;
using JalbeNix.PdfValidation.Resources;
using TubeContracts.Configuration;

namespace JalbeNix.PdfValidation.UI.Windows
{
	public partial class ConfirmationWindow
	{
		private readonly CommandHandler m_commandHandler;
		private readonly ConfirmationContext m_confirmation = ConfirmationContext.Instance;
		private readonly PdfConfirmationSettings m_settings = ServiceRegistry.ServiceExtensions.Settings[SettingsType.PDFConfirmation] as PdfConfirmationSettings;
		private readonly DispatcherTimer m_dispatcherTimer = new DispatcherTimer();
		/// <summary>
		/// Blink period in milliseconds, set by ShowDialog; it is 0 until then, which keeps the
		/// timer off.
		/// </summary>
		private int m_blinkInterval;

		#region Constructor

		public ConfirmationWindow()
		{
			InitializeComponent();

			m_commandHandler = new CommandHandler(this);
			// Bindings in the window resolve against the settings object.
			DataContext = m_settings;

			// Runs before any ShowDialog call, while m_blinkInterval is still 0, so the timer
			// starts disabled.
			HandleBlinkSettings();

			m_dispatcherTimer.Tick += OnDefectTimerTick;
			m_settings.PropertyChanged += OnSettingsPropertyChanged;
			referenceImageControl.ControlTouchedAction = HideSettings;
			defectZoomControl.ControlTouchedAction = HideSettings;
			Topmost = true;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Set true by the confirming Accept and false by a closing Cancel; ShowDialog returns its
		/// value once the dialog ends.
		/// </summary>
		public bool IsAccepted { get; internal set; }

		#endregion

		#region Public Methods

		public bool ShowDialog(Window owner, BitmapMergeContext mergeContext, Brilato.Core.ImageProcessing.Image pdf, int blinkInterval, bool confirmationMode)
		{
			m_confirmation.PDFImage = pdf;
			m_confirmation.MergeContext = mergeContext;
			m_confirmation.ConfirmationMode = confirmationMode;
			m_blinkInterval = blinkInterval;

			// Cancel is offered only in confirmation mode.
			buttonCancel.Visibility = confirmationMode ? Visibility.Visible : Visibility.Hidden;

			HandleBlinkSettings();
			FillGridElementSizeComboBox();
			m_commandHandler.RestartAnimation();

			Owner = owner;
			ShowDialog();

			return IsAccepted;
		}

		public void ShowNext(bool upwards = true)
		{
			// upwards true moves to the next defect and false to the previous one; when no defect
			// exists in that direction, the view is left unchanged.
			var isSuccess = m_confirmation.FindNextDefect(upwards, out WpfImage bitmapSourceFadeImage, out WpfImage bitmapSourceImage, out WpfImage bitmapSourceDefectMask);
			if (!isSuccess)
				return;

			defectZoomControl.Source = bitmapSourceImage.Writeable;
			defectZoomControl.FadeInImageSource = bitmapSourceFadeImage.Writeable;
			defectZoomControl.DefectMaskSource = bitmapSourceDefectMask.Writeable;
			defectZoomControl.ZoomFull();

			// Each newly shown defect gets its fade restarted, which also reapplies the display
			// mode.
			m_commandHandler.RestartAnimation();
		}

		public void HideSettings()
		{
			gridSettings.Visibility = Visibility.Hidden;
		}

		public void AcceptWithDefects()
		{
			labelValidationResult.Visibility = Visibility.Visible;
			labelValidationResult.Background = Brushes.DarkRed;
			// The count is placed in front of the translated text; for example, 3 defective
			// elements give "3" followed by the RESULT_WITH_DEFECTS string.
			textBlockValidationResult.Text = $"{m_confirmation.NumberOfDefectiveElements}{new ResourceManager(typeof(Translations)).GetString("RESULT_WITH_DEFECTS")}";
			m_commandHandler.IsAccepting = true;
		}

		public void HideResult()
		{
			labelValidationResult.Visibility = Visibility.Hidden;
		}

		#endregion

		protected override void OnClosing(CancelEventArgs e)
		{
			// Closing is cancelled and the window is hidden, so the instance and its subscriptions
			// remain for the next ShowDialog.
			e.Cancel = true;
			Hide();
		}

		#region Private Methods

		private void OnDefectTimerTick(object sender, EventArgs e)
		{
			// Each tick inverts the overlay, so one visible-and-hidden cycle takes two intervals,
			// for example 1 s at 500 ms.
			defectZoomControl.IsOverlayVisible = !defectZoomControl.IsOverlayVisible;
		}

		#region Event Handler

		private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(PdfConfirmationSettings.DisplayMode):
					m_commandHandler.RestartAnimation(true);
					break;

				case nameof(PdfConfirmationSettings.DefectMarkerHidden):
					HandleBlinkSettings();
					break;

				case nameof(PdfConfirmationSettings.GridElementExpansionPercentageIndex):
				case nameof(PdfConfirmationSettings.GridElementSize_mm):
					ReInitialize();
					break;

				case nameof(PdfConfirmationSettings.SelectedGridElementSizeIndex):
					// A negative index means nothing is selected and is skipped; a valid index
					// copies that size into GridElementSize_mm.
					if (m_settings.SelectedGridElementSizeIndex >= 0)
						m_settings.GridElementSize_mm = m_confirmation.GridElementSizes_mm[m_settings.SelectedGridElementSizeIndex];
					break;
			}
		}

		private void FillGridElementSizeComboBox()
		{
			m_confirmation.CalculateGridElementSizes();
			comboBoxGridElementSize.Items.Clear();
			// Entries are formatted with one decimal, so 2.5 becomes "2.5 mm" in a culture that
			// uses a point separator; the index returned by FindClosestGridElementSizeIndex is
			// preselected.
			m_confirmation.GridElementSizes_mm.ForEach(x => comboBoxGridElementSize.Items.Add(x.ToString("N1") + " mm"));
			comboBoxGridElementSize.SelectedIndex = m_confirmation.FindClosestGridElementSizeIndex();
		}

		private void HandleBlinkSettings()
		{
			bool toggleDefektMarkerBlinkEnabled = m_settings.DefectMarkerHidden;
			defectZoomControl.defectMaskImage.Visibility = toggleDefektMarkerBlinkEnabled ? Visibility.Hidden : Visibility.Visible;
			m_dispatcherTimer.Interval = TimeSpan.FromMilliseconds(m_blinkInterval);
			// Blinking runs only when markers are not hidden and the interval is positive; hidden
			// markers also hide the mask image.
			m_dispatcherTimer.IsEnabled = !toggleDefektMarkerBlinkEnabled && m_blinkInterval > 0;
		}

		/// <summary>
		/// Takes images from the merge context and
		/// prepares the controls.
		/// </summary>
		private void ReInitialize()
		{
			ResetAll();

			// transfer images to control
			var bitmapImage = new WpfImage(m_confirmation.MergeContext.ReferenceImage);
			referenceImageControl.Source = bitmapImage.Writeable;

			// build grid
			m_confirmation.BuildGrid(referenceImageControl.Canvas);
			referenceImageControl.UpdateLayout(); // needed to show the red rectangles when opened the first time.

			// With defects, the first one is shown. Otherwise the green result is shown and
			// IsAccepting is set, which disables navigation and settings until Accept or Cancel.
			if (m_confirmation.HasDefects)
				ShowNext();  // shows first defect and creates measuring information
			else
				AcceptWithoutDefects();
		}

		/// <summary>
		/// Resets all controls and the confirmation context.
		/// </summary>
		private void ResetAll()
		{
			// reset all
			HideResult();
			defectZoomControl.Clear();
			m_confirmation.Reset();
			// Drops the storyboard, so the next RestartAnimation builds one for the new defect
			// images.
			m_commandHandler.ResetAnimation(); // reset defect animation
		}

		/// <summary>
		/// When there are no defects, show according message and
		/// accept immediately.
		/// </summary>
		private void AcceptWithoutDefects()
		{
			labelValidationResult.Visibility = Visibility.Visible;
			labelValidationResult.Background = Brushes.Green;
			textBlockValidationResult.Text = new ResourceManager(typeof(Translations)).GetString("RESULT_NO_DEFECTS");
			m_commandHandler.IsAccepting = true;
		}
		#endregion

		private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (IsVisible)
			{
				// Resize zoomControl when switching back from the other monitor.
				// Must be done when the window is shown because the visibility 
				// of the user control is false until then.
				ReInitialize();
				// Reapplied so that the timer restarts with the stored interval after hiding
				// stopped it.
				HandleBlinkSettings();
			}
			else
			{
				m_dispatcherTimer.Stop();
				HideSettings();
			}
		}

		private void StackPanelSettings_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Clicks inside the settings panel are marked as handled, so they are not treated as
			// window clicks that would hide the panel.
			e.Handled = true;
		}

		private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			HideSettings();
		}

		private void Window_ContentRendered(object sender, EventArgs e)
		{
			// The controls are redrawn before ReInitialize runs here; ReInitialize also runs when
			// the window becomes visible.
			defectZoomControl.Redraw();
			referenceImageControl.Redraw();
			ReInitialize();
		}

		#endregion
	}
}
