/*
 * Drives an endless opacity fade of one image from 0 to 1, using a storyboard built from the
 * current fading duration and auto-reverse settings. Each storyboard runs once; its Completed
 * handler drops it and builds a new one, and this is what repeats the fade. Pause, Run and Reset
 * act on the current storyboard. Reset discards it, so the next Run starts fresh from opacity 0.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using JalbeNix.PdfValidation.Confirmation;
using TubeContracts.Configuration;

namespace JalbeNix.PdfValidation.UI
{
	internal class DefectFading
	{
		#region Private Members

		private Storyboard m_story;
		private readonly PdfConfirmationSettings m_settings = ServiceRegistry.ServiceExtensions.Settings[SettingsType.PDFConfirmation] as PdfConfirmationSettings;
		private readonly System.Windows.Controls.Image m_fadeInImage;

		#endregion

		public DefectFading(System.Windows.Controls.Image fadeInImage)
		{
			m_fadeInImage = fadeInImage;
			Create();
		}

		#region Public Properties

		public bool AutoReverseEnabled
		{
			// Reads the flag from the single DoubleAnimation in the storyboard; returns false when
			// no storyboard exists.
			get => m_story != null && m_story.Children[0].AutoReverse;
			set
			{
				if (m_story == null)
					return;

				// The storyboard is stopped, changed and begun again, then paused again if it was
				// paused before, so the new value applies without changing the paused state.
				bool wasPaused = m_story.GetIsPaused(m_fadeInImage);
				m_story.Stop(m_fadeInImage);
				m_story.Children[0].AutoReverse = value;
				m_story.Begin(m_fadeInImage, true);

				if (wasPaused)
					m_story.Pause(m_fadeInImage);
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Stops the animation and frees memory.
		/// </summary>
		public void Reset()
		{
			m_story?.Stop(m_fadeInImage);
			m_story = null;
		}

		public void Run()
		{
			if (m_story == null)
			{
				Create();
			}
			else
			{
				// An existing storyboard resumes from where Pause left it; after Reset, a new one
				// is built and starts from opacity 0.
				m_story.Resume(m_fadeInImage);
			}
		}

		public void Pause()
		{
			m_story?.Pause(m_fadeInImage);
		}

		#endregion

		#region Private Methods

		private void Create()
		{
			var animationIn = new DoubleAnimation()
			{
				From = 0.0,
				To = 1.0,
				Duration = new Duration(TimeSpan.FromMilliseconds(m_settings.CurrentFadingDuration_ms)),
				AutoReverse = m_settings.FadingModeAutoReverse
			};
			animationIn.SetValue(Storyboard.TargetProperty, m_fadeInImage);

			m_story = new Storyboard();
			Storyboard.SetTarget(animationIn, m_fadeInImage);
			Storyboard.SetTargetProperty(animationIn, new PropertyPath("(Image.Opacity)"));
			m_story.Children.Add(animationIn);
			m_story.Completed += OnFadeInCompleted;  // needed to produces endless repetition
			m_story.Begin(m_fadeInImage, true);  // needed to manually stop later
		}

		#region Event Handler

		private void OnFadeInCompleted(object sender, EventArgs e)
		{
			m_story = null;  // needed to produces endless repetition
			Create();
		}

		#endregion

		#endregion
	}
}
