/*
 * Drives the text of TubeScanMain's StatusLabel. SetText shows a temporary message and arms a
 * DispatcherTimer for its duration. When the timer ticks, Reset(true) replaces the message with a
 * machine-state message. A Reset without force leaves the text alone while a temporary message's
 * timer is running. Activity status restyles a small label for recording or saving, and all UI
 * work is marshalled onto the base class's dispatcher.
 */
using Brilato.Core.Services;
using AuxiliaryFunctions;
using Brilato.Core;
using JalbeNix.ServiceRegistry;
using NLog;
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Threading;

namespace TubeScan
{
	internal class TubeScanStatusMessageService : PopupMessageService
	{
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Created with the dispatcher of the constructing thread, and that is where Tick fires.
        /// </summary>
        DispatcherTimer m_timer = new DispatcherTimer();

		public TubeScanStatusMessageService()
		{
			m_timer.Tick += OnTimer;
		}

		private void OnTimer(object sender, EventArgs e)
		{
			m_timer.Stop();
			Reset(true);
		}

		public override void SetText(string s, int durationSeconds)
		{
			// Stopping before restarting gives each new message its full duration. A new message
			// therefore cuts short the previous one's countdown.
			m_timer.Stop();
			m_timer.Interval = TimeSpan.FromSeconds(durationSeconds);
			m_timer.Start();

			m_dispatcher.Invoke(() => Text = s);
		}

		public override void Reset(bool force)
		{
			if (force || !m_timer.IsEnabled)
			{
				m_dispatcher.Invoke(() =>
				{
					string value;
					// Priority: a paused camera wins over a stopped machine, and a stopped machine
					// wins over the sync-correction state.
					if(!tsProductionData.Instance.CameraAcquisitionEnabled)
					{
						value = TubeResources.UserMessages.CAMERA_PAUSED;
					}
					else if(tsProductionData.Instance.MachineStopped)
					{
						value = TubeResources.UserMessages.SYSTEM_STOPPED;
					}
					else
					{
						value = TubeScanMain.Instance.m_RepeatRegistration.SyncCorrectionEnabled ?
							TubeResources.UserMessages.SYSTEM_RUNNING_SYNC_OK : TubeResources.UserMessages.SYSTEM_RUNNING_NO_SYNC;
					}

					// Writes and logs only on a real change, so repeated resets make no log lines.
					if (Text != value)
					{
						log.Info("Machine status changed to: " + value);
					  Text = value;
					}

				});
			}
		}

		public override String Text
		{
			// Reads empty text while the main form or its label is absent, and the setter then
			// does nothing.
			get => TubeScanMain.Instance?.StatusLabel?.Text ?? String.Empty;
			protected set
			{
				if (TubeScanMain.Instance?.StatusLabel != null)
				{
					TubeScanMain.Instance.StatusLabel.Text = value;
				}
			}
		}

		public override void SetActivityStatus(ActivityStatus activity)
		{
			DoThreadSafe(() =>
			{
				switch (activity)
				{
					case ActivityStatus.Recording:
						SetActivityStatusRecording();
						break;
					case ActivityStatus.Saving:
						SetActivityStatusSaving();
						break;
					case ActivityStatus.None:
					default:
						if (TubeScanMain.Instance?.ActivityStatusLabel != null)
							TubeScanMain.Instance.ActivityStatusLabel.Visible = false;
						break;
				}
			});
		}

		public override void ResetActivityStatus()
		{
			SetActivityStatus(ActivityStatus.None);
		}

		private void SetActivityStatusRecording()
		{
			if (TubeScanMain.Instance?.ActivityStatusLabel != null)
			{
				var label = TubeScanMain.Instance.ActivityStatusLabel;
				label.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold);

				label.BackColor = Color.Red;
				label.BorderStyle = BorderStyle.FixedSingle;
				label.Text = "R";
				label.Location = new Point(564, 243);
				label.Size = new Size(19, 18);
				label.TextAlign = ContentAlignment.TopLeft;
				label.Visible = true;
			}
		}

		private void SetActivityStatusSaving()
		{
			if (TubeScanMain.Instance?.ActivityStatusLabel != null)
			{
				// Also shows the saving text for two seconds, after which the timer restores the
				// machine status.
				SetText(TubeResources.UserMessages.SAVING, 2);

				var label = TubeScanMain.Instance.ActivityStatusLabel;
				label.Font = new System.Drawing.Font("Wingdings", 15.75F, FontStyle.Bold);

				label.BackColor = Color.Transparent;
				label.BorderStyle = BorderStyle.None;
				label.Text = "<";
				label.Location = new Point(559, 242);
				label.Size = new Size(32, 26);
				label.TextAlign = ContentAlignment.MiddleLeft;

				label.Visible = true;
			}
		}

		private void DoThreadSafe(Action action)
		{
			// Runs inline on the dispatcher thread and otherwise blocks on a synchronous Invoke.
			if (m_dispatcher.CheckAccess())
			{
				action();
			}
			else
			{
				m_dispatcher.Invoke(() => action());
			}
		}
	}
}
