/*
 * Keeps a shared list of defects found during inspection and shows it in one of two windows: a
 * list window, or a graphical window that runs on its own dispatcher thread. Initialize pulls
 * every dependency from the service registry. Only when all of them resolve and the license
 * feature is enabled does it create the windows and subscribe to settings, inspection, roll
 * counter, Q-Link and camera events. Inspection results and Q-Link signals add entries under
 * m_DefectsLock, and each new inspection result first trims or flags entries that have left the
 * ring buffer range. Selections from either window are filtered before they are forwarded through
 * DefectSelected.
 */
using AuxiliaryFunctions;
using Brilato.Licensing;
using JalbeNix.DefectQueue.Graphical;
using JalbeNix.ServiceRegistry;
using JalbeNix.Signaling.Interface;
using JalbeNix.Utils;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Signals;
using CommandLineParser = AuxiliaryFunctions.CommandLineParser;

namespace JalbeNix.DefectQueue
{
	public class DefectQueueService : IDefectQueueService, IInitializableService
	{
		private static Logger log = LogManager.GetCurrentClassLogger();

		public event Action<IDefect, DefectSelectionAction> DefectSelected = delegate { };
		public event Action Released = delegate { };
		public event Action Hidden = delegate { };
		public event Action ClearDefectAndRewinderControlQueuesRequested = delegate { };

		public event Action<bool> CanSelectDefectChanged = delegate { };

		private DispatcherWindowThread<GraphicalDefectQueueWindow> m_GraphicalQueue;
		private DefectQueueWindow m_ListQueue;
		/// <summary>
		/// Both windows receive this same list instance, so every add or remove here is what they
		/// display; mutations are made under m_DefectsLock, and the list stays null unless
		/// Initialize ran with the license enabled.
		/// </summary>
		private List<IDefect> m_Defects;
		/// <summary>
		/// Cached copy of the IO setting; any value other than None makes EnsureMaxDistance flag
		/// entries instead of deleting them.
		/// </summary>
		private RewindHandling m_RewindHandling = RewindHandling.None;

		private IDefectQueueSettings m_DefectQueueSettings;
		private IIOControlSettings m_IOControlSettings;

		private IImageAcquisitionSettings m_ImageAcquisitionSettings;
		private IScanModeInspectionSetting m_ScanModeInspectionSettings;

		private IHardwareSettings m_HardwareSettings;
		private ICameraInfoService m_CameraInfo;

		private IInspectionService m_InspectionInfoService;
		private ILicenseService m_LicenseService;
		private IQLinkSignalService m_QLinkSignalService;
		private ISignalOutput m_SignalOutput;
		private ISignalQueue m_SignalQueue;
		private IRollCounterReadService m_RollCounter;

		private bool m_CanSelectDefect = true;
		/// <summary>
		/// Makes the first ResetQueue call after start a no-op.
		/// </summary>
		private bool m_FirstCallAfterStart = true;
		private object m_DefectsLock = new object();

		public DefectQueueService()
		{
			this.Register();
		}

		public bool CanSelectDefect
		{
			get
			{
				return m_CanSelectDefect;
			}
			set
			{
				// The event is raised only on an actual change, so setting the same value twice
				// notifies once.
				if (value != m_CanSelectDefect)
				{
					m_CanSelectDefect = value;
					CanSelectDefectChanged(value);
				}
			}
		}

		public bool IsLicensed
		{
			get
			{
				// Queries the license service on every access rather than caching the result.
				return m_LicenseService.IsLicenseFeatureEnabled(Licenses.DefectQueue);
			}
		}

		private void OnClearDefectAndRewinderControlQueuesRequested()
		{
			ClearDefectAndRewinderControlQueuesRequested();
		}

		private void OnDefectSelected(IDefect defect, DefectSelectionAction selectionAction)
		{
			// Q-Link entries are never forwarded as selections, and other defects are forwarded
			// only while IsInbuffer still places them inside the ring buffer range.
			if (defect.InspectionDefectType == InspectionDefectType.QLink) // Ignore Q-Link signals
				return;

			if (IsInbuffer(defect))
				DefectSelected(defect, selectionAction);
		}

		private void OnDefectQueueSettingsChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(IDefectQueueSettings.Show):
					// Passing false for machineStopped means a switch to the list queue does not
					// open the list window here.
					if (m_DefectQueueSettings.Show)
						Show(false, m_DefectQueueSettings.InspectionEnabled);
					else
						DisableQueues();

					break;

				case nameof(IDefectQueueSettings.UsedQueue):
					if (m_DefectQueueSettings.UsedQueue == UsedDefectQueue.Graphical)
					{
						// The graphical window belongs to its own dispatcher thread, so it is
						// touched only through Invoke, which blocks until the lambda finishes.
						m_GraphicalQueue.Window.Dispatcher.Invoke(() =>
						{
							if (!m_GraphicalQueue.Window.IsVisible)
								ShowGraphicalQueue();

							if (m_DefectQueueSettings.InspectionEnabled)
								m_GraphicalQueue.Window.VisualRestore(false);
							else
								m_GraphicalQueue.Window.VisualMinimize();
						});
					}
					else
						HideGraphicalQueue();
					break;
			}
		}

		public ServiceType ServiceType
		{
			get { return ServiceType.DefectQueue; }
		}

		public bool Initialized
		{
			get
			{
				// True only when all twelve references are set; each is obtained with an as cast,
				// so a missing service or one of the wrong type leaves its field null.
				return m_ImageAcquisitionSettings != null &&
					m_DefectQueueSettings != null &&
					m_InspectionInfoService != null &&
					m_CameraInfo != null &&
					m_RollCounter != null &&
					m_LicenseService != null &&
					m_IOControlSettings != null &&
					m_QLinkSignalService != null &&
					m_SignalQueue != null &&
					m_ScanModeInspectionSettings != null &&
					m_SignalOutput != null &&
					m_HardwareSettings != null;
			}
		}

		public void Initialize()
		{
			// Makes repeated calls harmless once every dependency has been resolved.
			if (Initialized)
				return;

			m_CameraInfo = ServiceExtensions.Services[ServiceType.CameraInfo] as ICameraInfoService;
			m_DefectQueueSettings = ServiceExtensions.Settings[SettingsType.DefectQueue] as IDefectQueueSettings;
			m_IOControlSettings = ServiceExtensions.Settings[SettingsType.IOControl] as IIOControlSettings;
			m_InspectionInfoService = ServiceExtensions.Services[ServiceType.Inspection] as IInspectionService;
			m_ImageAcquisitionSettings = ServiceExtensions.Settings[SettingsType.ImageAcquisition] as IImageAcquisitionSettings;
			m_RollCounter = ServiceExtensions.Services[ServiceType.RollCounter] as IRollCounterReadService;
			m_LicenseService = ServiceExtensions.Services[ServiceType.License] as ILicenseService;
			m_QLinkSignalService = ServiceExtensions.Services[ServiceType.QLinkSignals] as IQLinkSignalService;
			m_SignalQueue = ServiceExtensions.Services[ServiceType.SignalQueue] as ISignalQueue;
			m_ScanModeInspectionSettings = ServiceExtensions.Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;
			m_SignalOutput = ServiceExtensions.Services[ServiceType.SignalOutput] as ISignalOutput;
			m_HardwareSettings = ServiceExtensions.Settings[SettingsType.Hardware] as IHardwareSettings;

			// If any dependency is still missing, nothing is subscribed and a later call retries.
			// If the license is off, Initialized is still true, so later calls return early and
			// the windows are never created.
			if (Initialized)
			{
				if (!IsLicensed)
					return;

				m_Defects = new List<IDefect>(10000);
				m_ListQueue = new DefectQueueWindow(m_Defects);
				m_GraphicalQueue = new DispatcherWindowThread<GraphicalDefectQueueWindow>("GraphicalDefectQueue",
																						  x => x.DefectQueueControl.DefectList = m_Defects);
				// The graphical window starts hidden; Show or a UsedQueue change reveals it.
				HideGraphicalQueue();

				m_ListQueue.EvtPositionSelected += OnDefectSelected;
				m_ListQueue.ClearDefectAndRewinderControlQueuesEvent += OnClearDefectAndRewinderControlQueuesRequested;
				m_GraphicalQueue.Window.DefectSelected += OnDefectSelected;

				m_GraphicalQueue.Window.Released += () => Released();
				m_GraphicalQueue.Window.ClearDefectAndRewinderControlQueuesRequested += OnClearDefectAndRewinderControlQueuesRequested;
				m_DefectQueueSettings.PropertyChanged += OnDefectQueueSettingsChanged;
				m_IOControlSettings.PropertyChanged += OnIOControlSettingsChanged;
				// Seeds the cached value, because the change handler only reacts to later changes.
				m_RewindHandling = m_IOControlSettings.RewindHandling;
				m_InspectionInfoService.RepeatInspected += OnRepeatInspected;
				// A roll counter reset clears defects, signals and outputs, except for the first
				// reset after start, which ResetQueue ignores.
				m_RollCounter.AfterReset += (Invoker<int>)(p => this.ResetQueue(true));
				m_QLinkSignalService.SignalsCreatedAfterSync += OnQLinkSignalService_SignalsCreatedAfterSync;
				m_CameraInfo.CameraPaused += OnCameraPaused;
				m_CameraInfo.CameraResumed += OnCameraResumed;
			}
		}

		private void OnCameraResumed(object arg1, CameraStripeEventArgs arg2)
		{
			m_GraphicalQueue.Window.Dispatcher.Invoke(() =>
			{
				m_GraphicalQueue.Window.StartUpdateTimer();
			});
		}

		private void OnCameraPaused(object arg1, CameraStripeEventArgs arg2)
		{
			m_GraphicalQueue.Window.Dispatcher.Invoke(() =>
			{
				m_GraphicalQueue.Window.StopUpdateTimer();
			});
		}

		private void OnQLinkSignalService_SignalsCreatedAfterSync(IQLinkSignal[] signals, int syncPos, IRepeatConfig repeatConfig)
		{
			// Q-Link positions are projected forward from the last camera stripe's signal line.
			long lastStopCameraLine = m_CameraInfo.LastCameraStripe.SignalLine;

			IPlacementSettings placementSettings = ServiceExtensions.Settings[SettingsType.Placement] as IPlacementSettings;

			double cameraResolutionMM = m_HardwareSettings.StripeCameraResolutionMM;
			long cameraToTargetLines = placementSettings.CameraToTarget_lines;

			// Example: RepeatHeightMM 500 at 0.2 mm per line gives 2500 lines; a signal at repeat
			// 12 with syncPos 10 lands at lastStopCameraLine + 5000 - cameraToTargetLines, while
			// signals at or before syncPos are skipped.
			int repeatHeight = (int)Math.Floor(repeatConfig.RepeatHeightMM / cameraResolutionMM);
			foreach (var signal in signals)
			{
				int repeatDif = signal.Repeat - syncPos;

				if (repeatDif > 0)
				{
					var pos = lastStopCameraLine + repeatDif * (long)repeatHeight - cameraToTargetLines;
					lock (m_DefectsLock)
					{
						// Q-Link entries are appended without checking for duplicates and use the
						// same value for both positions.
						m_Defects.Add(new Defect(signal.Repeat, pos, pos, InspectionDefectType.QLink));
					}
				}
			}
		}

		private void OnIOControlSettingsChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(IIOControlSettings.RewindHandling))
			{
				m_RewindHandling = m_IOControlSettings.RewindHandling;
				// Strong rewind handling forces the graphical queue, because the list queue is not
				// switched to here.
				if (m_RewindHandling == RewindHandling.Strong)
					m_DefectQueueSettings.UsedQueue = UsedDefectQueue.Graphical;
			}
		}

		private void OnRepeatInspected(IRegisteredRepeat registeredRepeat, IInspectionResult inspectionResult)
		{
			// Trimming happens before the new result is added, so the new defect is never removed
			// in the same call.
			if (m_Defects.Count > 0)
			{
				EnsureMaxDistance();
			}

			var type = inspectionResult.DefectType;

			if (type != InspectionDefectType.NoDefect)
			{
				int repeat = registeredRepeat.RepeatIndex;
				Defect defect = new Defect(registeredRepeat,
										   inspectionResult,
										   m_CameraInfo.QuerySignalLine(registeredRepeat.Line),
										   type);
				lock (m_DefectsLock)
				{
					// An earlier entry with the same RepeatID is replaced, so re-inspecting a
					// repeat keeps only its latest result.
					IDefect entry = m_Defects.FirstOrDefault(i => i.RepeatID == repeat);
					if (entry != null)
						m_Defects.Remove(entry);

					m_Defects.Add(defect);
				}
			}
		}

		/// <summary>
		/// Returns true if line given is in ringbuffer space
		/// </summary>
		/// <param name="processedLines"></param>
		/// <returns></returns>
		public bool InDefectQueue
			(long processedLines)
		{
			// Unlike IsInbuffer, this uses the absolute distance to StopCameraLine without the
			// stripe height. Example: lineDif 10000 and RepeatLines 1000.4 give an offset of 2001,
			// so the test is 7999 against the ring buffer size.
			long lastCameraLine = m_CameraInfo.LastCameraStripe.StopCameraLine;
			long lineDif = Math.Abs(processedLines - lastCameraLine);
			int offset = (int)Math.Round(2 * m_InspectionInfoService.RepeatLines);

			return lineDif - offset < m_DefectQueueSettings.StripedBitmapRingBufferLines;
		}

		/// <summary>
		/// restrict the list to inspected repeats of the pipe and remaining in
		/// the maximum distance of the ringbuffer, consider overlap
		/// </summary>
		private void EnsureMaxDistance()
		{
			// Example: a StopCameraLine of 50000, a stripe of 1000, a ring buffer of 20000 and
			// RepeatLines of 1500 give a threshold of 51000 - 20000 + 3000 = 34000, and defects at
			// or below 34000 are out of range.
			long lastCameraLine = m_CameraInfo.LastCameraStripe.StopCameraLine + m_ScanModeInspectionSettings.CameraStripeHeight_lines;
			int rbHeight = (int)m_DefectQueueSettings.StripedBitmapRingBufferLines;
			lastCameraLine = lastCameraLine - rbHeight;

			int offset = (int)Math.Round(2 * m_InspectionInfoService.RepeatLines);
			lastCameraLine = lastCameraLine + offset;

			lock (m_DefectsLock)
			{
				// With rewind handling on, nothing is deleted; entries only have InRingbuffer set,
				// so they stay listed.
				if (m_RewindHandling != RewindHandling.None)
				{
					for (int i = m_Defects.Count - 1; i >= 0; i--)
					{
						IDefect d = m_Defects.ElementAt(i);
						d.InRingbuffer = d.ProcessedLines > lastCameraLine;
					}
				}
				else
				{
					// Iterates backwards so that removing an element does not shift the entries
					// still to be visited; entries marked Remove go as well, whatever their
					// position.
					for (int i = m_Defects.Count - 1; i >= 0; i--)
					{
						IDefect d = m_Defects.ElementAt(i);
						if (d.Remove || d.ProcessedLines <= lastCameraLine)
							m_Defects.Remove(d);
					}
				}
			}
		}

		private bool IsInbuffer(IDefect defect)
		{
			// Uses the same threshold formula as EnsureMaxDistance; changing one without the other
			// would let selection and trimming disagree.
			long lastCameraLine = m_CameraInfo.LastCameraStripe.StopCameraLine + m_ScanModeInspectionSettings.CameraStripeHeight_lines;
			int rbHeight = (int)m_DefectQueueSettings.StripedBitmapRingBufferLines;
			lastCameraLine = lastCameraLine - rbHeight;

			int offset = (int)Math.Round(2 * m_InspectionInfoService.RepeatLines);
			lastCameraLine = lastCameraLine + offset;

			return defect.ProcessedLines > lastCameraLine;
		}

		private void Clear()
		{
			if (!IsLicensed)
				return;

			lock (m_DefectsLock)
			{
				IService rewinder;
				// While a synced Q-Link rewinder is registered, Q-Link entries survive and only
				// the other defects are removed.
				if (ServiceExtensions.Services.TryGet(ServiceType.QLinkRewinder, out rewinder))
				{
					IQLinkRewinder qLinkRewinder = rewinder as IQLinkRewinder;
					if (qLinkRewinder != null && qLinkRewinder.Synced)
					{
						m_Defects.RemoveAll(d => !d.InspectionDefectType.HasFlag(InspectionDefectType.QLink));
						return;
					}
				}

				m_Defects.Clear();
			}
		}

		public void Show(bool machineStopped, bool inspectionEnabled)
		{
			if (!IsLicensed)
				return;

			// Nothing is shown while the Show setting is off.
			if (m_DefectQueueSettings.Show)
				switch (m_DefectQueueSettings.UsedQueue)
				{
					case UsedDefectQueue.List:
						{
							// The list queue has not the capabilities to update while inspecting
							// It will be displayed if the machine was stopped
							if (machineStopped)
							{
								// The list window is opened only when the machine is stopped, but
								// the graphical window is hidden in either case.
								m_ListQueue.ShowQueue();
							}
							//When changeover the graphicalQueue should be hidden - otherwise errors when using e.g. into head
							HideGraphicalQueue();

							break;
						}
					case UsedDefectQueue.Graphical:
						{
							m_GraphicalQueue.Window.Dispatcher.Invoke(new Action(() =>
							{
								// A newly shown window is minimized first; it is then restored if
								// inspection is enabled, or stays minimized otherwise.
								if (!m_GraphicalQueue.Window.IsVisible)
								{
									ShowGraphicalQueue();
									m_GraphicalQueue.Window.VisualMinimize();
								}

								if (inspectionEnabled == false)
								{
									// The NoAutoHide command line switch only suppresses the
									// minimize; it does not restore the window.
									if (!CommandLineParser.Arguments.Instance["NoAutoHide"].IsSet)
									{
										m_GraphicalQueue.Window.VisualMinimize();
									}
								}

								else
									m_GraphicalQueue.Window.VisualRestore(true);

							}));
						}
						break;
				}
		}

		public void Hide()
		{
			if (!IsLicensed)
				return;

			switch (m_DefectQueueSettings.UsedQueue)
			{
				case UsedDefectQueue.List:
					{
						HideGraphicalQueue();
					}

					break;

				case UsedDefectQueue.Graphical:
					{
						// InvokeAsync does not wait, so Hidden can be raised before the window has
						// actually changed state.
						m_GraphicalQueue.Window.Dispatcher.InvokeAsync(new Action(() =>
						{
							if (!m_DefectQueueSettings.InspectionEnabled)
							{
								// Check that arguments .EXE-file (if there) contain F.ex. "-noautohide". Set in Autostart generator.
								if (!CommandLineParser.Arguments.Instance["NoAutoHide"].IsSet)
								{
									m_GraphicalQueue.Window.VisualMinimize();
								}
							}

							else
							{
								m_GraphicalQueue.Window.VisualRestore(true);
							}
						}));

						// The list window is hidden directly from the calling thread, without
						// going through the graphical dispatcher.
						m_ListQueue.Hide();
					}

					break;
			}

			// Raised for every UsedQueue value, including values neither case handles.
			Hidden();
		}

		public void DisableQueues()
		{
			if (!IsLicensed)
				return;

			m_ListQueue.Hide();
			HideGraphicalQueue();
		}

		public void HideGraphicalQueue()
		{
			if (!IsLicensed)
				return;

			m_GraphicalQueue.Window.Dispatcher.Invoke(new Action(() =>
			{
				m_GraphicalQueue.Window.StopUpdateTimer();
				m_GraphicalQueue.Window.Hide();
			}));
		}

		private void ShowGraphicalQueue()
		{
			if (!IsLicensed)
				return;

			// Calls the window without a dispatcher; the callers in this class run it inside
			// Dispatcher.Invoke.
			m_GraphicalQueue.Window.StartUpdateTimer();
			m_GraphicalQueue.Window.Show();

		}

		public void Minimize()
		{
			if (!IsLicensed)
				return;

			m_GraphicalQueue.Window.Dispatcher.InvokeAsync(
				new Action(() => m_GraphicalQueue.Window.VisualMinimize()));
		}

		public void Reset()
		{
			if (!IsLicensed)
				return;

			// Only the graphical window is cleaned; the shared defect list is left as it is.
			m_GraphicalQueue.Window.Dispatcher.InvokeAsync(new Action(() => m_GraphicalQueue.Window.Clean(true)));
		}

		public IDefect[] GetDefects()
		{
			try
			{
				lock (m_DefectsLock)
				{
					// Returns a copy so callers can enumerate it without holding the lock. When
					// the list was never created, the resulting exception is logged and an empty
					// array is returned.
					return m_Defects.ToArray();
				}
			}
			catch (Exception ex)
			{
				log.Warn(ex, "Could not return the defects collection");
				return new IDefect[] { };
			}
		}

		public void SkipNextDefectToBePlaced()
		{
			if (!IsLicensed)
				return;

			m_GraphicalQueue.Window.SkipNextDefectToBePlaced();
		}

		public void ResetQueue(bool removeDefects)
		{
			if (m_FirstCallAfterStart)
			{
				// The first call only clears the flag, so no defects, signals or outputs are
				// touched.
				m_FirstCallAfterStart = false;
				return;
			}

			if (removeDefects)
				Clear();

			// The signal queue and outputs are reset even when removeDefects is false.
			m_SignalQueue.RemoveAll();
			m_SignalOutput.ResetAllOutputs();
		}

		public void RemoveDefects()
		{
			// Goes through the same license check and Q-Link exception as Clear, but does not
			// touch the signal queue or outputs.
			Clear();
		}
	}
}
