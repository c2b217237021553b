/*
 * Binds the seven routed commands from Commands to the confirmation window and decides, for each
 * command, whether it can run and what it does. IsAccepting marks the state in which a result
 * label is shown, either after a first Accept or after a load with no defects. While it is set,
 * navigation, settings and the animation command are disabled, and the next Accept or Cancel
 * either closes the dialog or returns to review. The fade animation is created on first use by
 * RestartAnimation and kept in step with the display mode and the auto-reverse setting.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalbeNix.PdfValidation.Confirmation;
using JalbeNix.PdfValidation.UI.Windows;
using TubeContracts.Configuration;

namespace JalbeNix.PdfValidation.UI
{
	internal class CommandHandler
	{
		private ConfirmationWindow m_confirmationWindow;
		/// <summary>
		/// Shared settings object; the constructor subscribes to its change notifications so that
		/// auto-reverse changes reach the animation.
		/// </summary>
		private readonly PdfConfirmationSettings m_settings = ServiceRegistry.ServiceExtensions.Settings[SettingsType.PDFConfirmation] as PdfConfirmationSettings;
		private DefectFading m_fadingAnimation;

		public CommandHandler(ConfirmationWindow confirmationWindow)
		{
			m_confirmationWindow = confirmationWindow;

			m_confirmationWindow.CommandBindings.Add(new CommandBinding(Commands.OpenSettings, HandleOpenSettingsExecuted, HandleOpenSettingsCanExecute));
			m_confirmationWindow.CommandBindings.Add(new CommandBinding(Commands.Cancel, HandleCancelExecuted, HandleCancelCanExecute));
			m_confirmationWindow.CommandBindings.Add(new CommandBinding(Commands.Accept, HandleAcceptExecuted, HandleAcceptCanExecute));
			m_confirmationWindow.CommandBindings.Add(new CommandBinding(Commands.StartStopAnimation, HandleStartStopAnimationExecuted, HandleStartStopAnimationCanExecute));
			m_confirmationWindow.CommandBindings.Add(new CommandBinding(Commands.Previous, HandlePreviousExecuted, HandlePreviousCanExecute));
			m_confirmationWindow.CommandBindings.Add(new CommandBinding(Commands.Next, HandleNextExecuted, HandleNextCanExecute));
			m_confirmationWindow.CommandBindings.Add(new CommandBinding(Commands.ToggleDefects, HandleToggleDefectsExecuted, HandleToggleDefectsCanExecute));

			m_settings.PropertyChanged += OnSettingsPropertyChanged;
		}

		#region Public Properties

		/// <summary>
		/// Fading runs only in the Fading display mode; every other mode pauses and resets the
		/// animation in CreateAnimation.
		/// </summary>
		public bool FadingEnabled => m_settings.DisplayMode == DisplayModes.Fading;

		/// <summary>
		/// Set by the window when it shows a validation result (red with defects, green without)
		/// and cleared by Accept or Cancel; most CanExecute handlers below are gated on it.
		/// </summary>
		public bool IsAccepting { get; set; }

		#endregion

		#region Public Methods

		public void ResetAnimation()
		{
			m_fadingAnimation?.Reset();
		}

		/// <summary>
		/// Makes sure an animation exists, then applies the current display mode to it; isRunning
		/// tells whether fading mode left it running.
		/// </summary>
		public void RestartAnimation(bool pauseIfNotRunning = false)
		{
			CreateAnimation(out bool isRunning);

			if (pauseIfNotRunning && !isRunning)
				m_fadingAnimation.Pause();
		}

		#endregion

		#region Event Handler

		private void OnSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only auto-reverse is forwarded here; the DefectFading setter restarts its storyboard
			// with the new value and keeps it paused if it was paused.
			if (e.PropertyName == nameof(PdfConfirmationSettings.FadingModeAutoReverse))
				m_fadingAnimation.AutoReverseEnabled = m_settings.FadingModeAutoReverse;
		}

		private void HandleOpenSettingsExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// Toggles the settings panel: a visible panel is hidden, and any other state makes it
			// visible.
			m_confirmationWindow.gridSettings.Visibility = m_confirmationWindow.gridSettings.IsVisible ? Visibility.Hidden : Visibility.Visible;
		}

		private void HandleOpenSettingsCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !IsAccepting;
		}

		private void HandleCancelExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// While a result label is showing, the first Cancel only dismisses it; with defects
			// the window stays open for further review, and without defects the dialog closes as
			// not accepted.
			if (IsAccepting)
			{
				m_confirmationWindow.HideResult();
				IsAccepting = false;

				if (ConfirmationContext.Instance.HasDefects)
					return;
			}

			m_confirmationWindow.IsAccepted = false;
			m_confirmationWindow.DialogResult = false;
		}

		private void HandleCancelCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		/// <summary>
		/// Outside confirmation mode, Accept closes the dialog at once. In confirmation mode it
		/// takes two steps: the first shows the red defect count and sets IsAccepting, the second
		/// hides that label and closes with IsAccepted true.
		/// </summary>
		private void HandleAcceptExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if (!ConfirmationContext.Instance.ConfirmationMode)
			{
				m_confirmationWindow.DialogResult = true;
				IsAccepting = false;
			}
			else
			{
				if (IsAccepting)
				{
					IsAccepting = false;
					m_confirmationWindow.HideResult();
					m_confirmationWindow.IsAccepted = true;
					m_confirmationWindow.DialogResult = true;
				}
				else
				{
					m_confirmationWindow.AcceptWithDefects();
				}
			}
		}

		private void HandleAcceptCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Enabled when the context reports the defects as confirmed, and always when the
			// dialog is not in confirmation mode.
			e.CanExecute = ConfirmationContext.Instance.IsConfirmed || !ConfirmationContext.Instance.ConfirmationMode;
		}

		private void HandleStartStopAnimationExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			RestartAnimation(true);
		}

		/// <summary>
		/// Creates a new animation if necessary.
		/// </summary>
		/// <param name="isRunning"></param>
		private void CreateAnimation(out bool isRunning)
		{
			// The DefectFading constructor begins its storyboard at once, so a new instance runs
			// until the branch below pauses it.
			Image fadeInImage = m_confirmationWindow.defectZoomControl.fadeInImage;
			isRunning = false;

			if (m_fadingAnimation == null)
			{
				m_fadingAnimation = new DefectFading(fadeInImage)
				{
					AutoReverseEnabled = m_settings.FadingModeAutoReverse
				};
			}

			m_confirmationWindow.defectZoomControl.imageBackground.Visibility = Visibility.Visible;
			m_confirmationWindow.defectZoomControl.fadeInImage.Visibility = Visibility.Visible;

			if (FadingEnabled)
			{
				fadeInImage.Visibility = Visibility.Visible;
				m_fadingAnimation.Run();
				isRunning = true;
			}
			else
			{
				// Pause then Reset stops the fade and drops the storyboard, so the next Run builds
				// a new one from the current settings.
				m_fadingAnimation.Pause();
				m_fadingAnimation.Reset();

				// In PDF mode the fade image is hidden and only the background image stays; the
				// remaining non-fading modes keep it visible.
				if (m_settings.DisplayMode == DisplayModes.PDF)
				{
					m_confirmationWindow.defectZoomControl.fadeInImage.Visibility = Visibility.Hidden;
				}
			}
		}

		private void HandleStartStopAnimationCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !IsAccepting;
		}

		private void HandlePreviousExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			m_confirmationWindow.HideSettings();
			// false steps backwards through the defects.
			m_confirmationWindow.ShowNext(false);
		}

		private void HandlePreviousCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Previous and Next are enabled only while no result is shown and the context has a
			// defect in that direction.
			e.CanExecute = !IsAccepting && ConfirmationContext.Instance.HasPreviousDefect;
		}

		private void HandleNextExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			m_confirmationWindow.HideSettings();
			m_confirmationWindow.ShowNext();
		}

		private void HandleNextCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !IsAccepting && ConfirmationContext.Instance.HasNextDefect;
		}

		private void HandleToggleDefectsCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !IsAccepting;
		}

		private void HandleToggleDefectsExecuted(object sender, ExecutedRoutedEventArgs e)
		{
		}

		#endregion
	}
}
