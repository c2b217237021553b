/*
 * Holds the current reference repeat and swaps it out in four ways: taking a new one from a
 * snapshot, loading one from file, resetting it, or shifting its camera Y offset. Every swap goes
 * through the private RefInfo setter, which raises the presence and change events and the property
 * notifications. Initialize has to resolve the inspection, statistics and settings services before
 * a reference is taken or the default rectangle is asked for. Auto-matrix detection runs on a copy
 * of the current selection and writes its lane, web and matrix results back into the info object.
 * It is wrapped in Started/Done notifications, which run on the dispatcher captured at
 * construction.
 */
using AuxiliaryFunctions;
using AuxiliaryFunctions.IO;
using Native;
using Brilato.Core;
using JalbeNix.AuxiliaryInspection;
using JalbeNix.ServiceRegistry;
using NLog;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Threading;
using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Buffers;
using TubeContracts.Inspection.ReferenceImage;
using TubeContracts.IO;
using TubeContracts.Pattern;
using TubeContracts.Structs;
using TubeRecorder;
using TubeResources;

namespace TubeScan
{
	public class ReferenceImageService : NotifyPropertyChanged, IReferenceImageProvider, IReferenceImageService, IInitializableService
	{
		#region Private Members
		private bool m_TakeNewReference;
		private AutoMatrixDetectionSettings m_AutoMatrixDetectionSettings = null;
		private IInspectionService m_InspectionService = null;
		private IImageAcquisitionSettings m_ImageAcquisitionSettings = null;
		private IStatisticsService m_StatisticsService = null;
		private Dispatcher m_Sync = null; //capture the dispatcher of the calling threads

		/// <summary>
		/// Starts as ReferenceRepeatInfo.Empty, so IsEmpty checks work before any reference exists.
		/// </summary>
		private ReferenceRepeatInfo m_ReferenceRepeat = ReferenceRepeatInfo.Empty;
		#endregion //Private Members

		#region Public Members

		public sRegistration ReferenceRegistrationXY
		{
			get
			{
				return RefInfo.Registration;
			}
		}

		public IExclusiveNativeBuffer ReferenceImage
		{
			get
			{
				return RefInfo.CurrentSelection;
			}
		}

		public IExclusiveNativeBuffer ReferenceComplete
		{
			get
			{
				return RefInfo.Master;
			}
		}

		public event Action ReferenceImagePresentChanged = () => { };
		public event ReferenceImageChangedEventHandler ReferenceImageChanged = (a, b) => { };
		public event Action ReferenceImageRequested = () => { };
		public event Action<AutoMatrixState> AutoMatrixChanged = (a) => { };
		public int[] HistogramRefXData { get; set; } = Array.Empty<int>();
		public int[] HistogramRefYData { get; set; } = Array.Empty<int>();
		#endregion //Public Members

		#region Constructor

		/// <summary>
		/// The dispatcher captured here belongs to the thread that builds the service, and
		/// FireAutoMatrixChange always raises AutoMatrixChanged on it.
		/// </summary>
		public ReferenceImageService()
		{
			ServiceExtensions.Register(this);
			m_Sync = Dispatcher.CurrentDispatcher;
		}

		#endregion //Constructors
		#region Private Method

		/// <summary>
		/// The four lookups in Initialize use "as" casts, so a missing or differently typed
		/// registry entry leaves the field null and the service uninitialized. Initialize can then
		/// be called again.
		/// </summary>
		public bool Initialized => m_StatisticsService != null && m_InspectionService != null && m_ImageAcquisitionSettings != null && m_AutoMatrixDetectionSettings != null;

		public void Initialize()
		{
			if (Initialized) return;

			m_ImageAcquisitionSettings = ServiceExtensions.Settings[SettingsType.ImageAcquisition] as IImageAcquisitionSettings;
			m_AutoMatrixDetectionSettings = ServiceExtensions.Settings[SettingsType.AutoMatrixDetection] as AutoMatrixDetectionSettings;
			m_InspectionService = ServiceExtensions.Services[ServiceType.Inspection] as InspectionService;
			m_StatisticsService = ServiceExtensions.Services[ServiceType.Statistics] as IStatisticsService;

			// The early return above means a fully initialized instance never reaches this line
			// twice, so the handler is attached once.
			if (Initialized)
				m_AutoMatrixDetectionSettings.PropertyChanged += OnAutoMatrixSettingsChanged;
		}

		/// <summary>
		/// Reacts only to a feature being switched on, and does nothing while no reference is held.
		/// Enabling label-top correction marks the label top as detected, while enabling lane or
		/// web detection clears the matching flag on the held info.
		/// </summary>
		private void OnAutoMatrixSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			var info = ReferenceImageInfo;
			if (!info.IsEmpty)
				switch (e.PropertyName)
				{
					// The when guards make a switch to disabled fall through the switch with no
					// change.
					case nameof(m_AutoMatrixDetectionSettings.LabelTopCorrectionEnabled) when m_AutoMatrixDetectionSettings.LabelTopCorrectionEnabled: info.LabelTopDetected = true; break;
					case nameof(m_AutoMatrixDetectionSettings.LaneDetectionEnabled) when m_AutoMatrixDetectionSettings.LaneDetectionEnabled: info.LanesDetected = false; break;
					case nameof(m_AutoMatrixDetectionSettings.WebDetectionEnabled) when m_AutoMatrixDetectionSettings.WebDetectionEnabled: info.WebDetected = false; break;
				}
		}

		public ServiceType ServiceType => ServiceType.ReferenceImage;

		public IReferenceRepeatInfo ReferenceImageInfo => m_ReferenceRepeat;

		/// <summary>
		/// Invoke is synchronous, so the caller waits until every handler has run on the captured
		/// dispatcher thread.
		/// </summary>
		public void FireAutoMatrixChange(AutoMatrixState newState)
		{
			m_Sync.Invoke(() => this.AutoMatrixChanged(newState));
		}

		public int CameraRepeatY
		{
			get
			{
				return this.RefInfo.CameraRepeatY;
			}
			// Builds a shifted copy with CreateForYOffset and clears its label-top flag. If the
			// copy has a stored auto-matrix ROI, it reruns matrix detection (no lanes, notify
			// false) on it, so Started/Done are raised here. Only then is the copy published, so
			// listeners see it with detection results already applied.
			set
			{
				if (this.RefInfo.CameraRepeatY != value)
				{
					var updatedInfo = this.RefInfo.CreateForYOffset(value);
					updatedInfo.LabelTopDetected = false;
					if (updatedInfo.HasAutoMatrix && !updatedInfo.AutoMatrixRoi.IsEmpty)
					{
						this.FireAutoMatrixChange(AutoMatrixState.Started);
						try
						{
							this.RunAutoMatrix(updatedInfo, Rectangle.Empty, false, true, false);
						}
						catch (Exception ex)
						{
							// A detection failure is only logged, and the new offset is still
							// published below.
							log.Warn(ex, "Auto matrix detection failed for the new camera repeat offset");
						}
					}

					this.RefInfo = updatedInfo;

					AveragingMinMaxCreator.Instance.Reset(true);
					// Done is raised even when detection was never started for this change.
					this.FireAutoMatrixChange(AutoMatrixState.Done);
					if (!StorageService.UsingDefaultJob)
					{
						// Job settings are marked dirty only when a non-default job is loaded.
						ServiceExtensions.Settings.Invalidate(StoreIn.Job);
					}

				}
			}
		}


		/// <summary>
		/// Copies the current selection into a new buffer of the same width and rows in use, then
		/// runs the zone processor on that copy. The results are written straight into the passed
		/// info object rather than into a new one. With notify false the caller is expected to
		/// raise Started/Done itself, as the CameraRepeatY setter does.
		/// </summary>
		public void RunAutoMatrix(IReferenceRepeatInfo info, Rectangle roi, bool lane, bool matrix, bool notify = true)
		{
			if (notify) FireAutoMatrixChange(AutoMatrixState.Started);

			try
			{
				var repeat = new ExclusiveNativeBuffer("RunAutoMatrix", info.CurrentSelection.Width, info.CurrentSelection.RowsInUse, 4, false, false, true);
				RepeatReferenceHandling.FillBuffer(info.CurrentSelection, repeat);

				var args = new nqZoneProcessing.AutoMatrixDetectionArguments
				{
					DoLabelTopCorrection = false,
					DoLaneDetection = lane,
					DoAutoMatrix = matrix,
					SingleRepeat = repeat,
					Roi = roi.IsEmpty ? info.AutoMatrixRoi : roi,
					Rotated = WebViewingSettings.RotateLiveImage
				};

				var result = tsProductionData.Instance.ZoneProcessing.AutoMatrixDetectionCore(args);

				// Lanes change only when lane detection was requested and the result is explicitly
				// true. A null or false result leaves the lane dividers and LanesDetected as they
				// were. SetLanes is marshalled through TubeScanMain.Invoke.
				if (lane && result.LaneDetectionSucceeded.HasValue && result.LaneDetectionSucceeded.Value)
				{
					TubeScanMain.Instance.Invoke(new Action(() => LaneService.SetLanes(result.LaneDividerPositions, false, args.Roi.Left, args.Roi.Right)));
					info.LanesDetected = true;
				}

				info.HasAutoMatrix = result.HasAutoMatrix;
				// Set after every detection call that returns, whatever the lane and matrix
				// outcomes.
				info.WebDetected = true;
				info.AutoMatrixRoi = args.Roi;
			}
			finally
			{
				// The finally raises Done even when detection throws, while the exception still
				// propagates to the caller.
				if (notify) this.FireAutoMatrixChange(AutoMatrixState.Done);
			}
		}

		public double FineRegistrationPrecision => RefInfo.FineRegistrationPrecision;

		public bool ReferenceImagePresent => !m_ReferenceRepeat.IsEmpty;

		private bool m_VeryFirstReferenceImageHasBeenTaken;

		public bool VeryFirstReferenceImageHasBeenTaken
		{
			get => m_VeryFirstReferenceImageHasBeenTaken;
			set
			{
				if (value != m_VeryFirstReferenceImageHasBeenTaken)
				{
					m_VeryFirstReferenceImageHasBeenTaken = value;
					NotifyPropertyChange(nameof(VeryFirstReferenceImageHasBeenTaken));
				}
			}
		}

		public bool TakeNewReference
		{
			get { return m_TakeNewReference; }
			// Every assignment of true raises ReferenceImageRequested, even if the flag was
			// already true. Assigning false only stores the value.
			set
			{
				m_TakeNewReference = value;
				if (value)
					ReferenceImageRequested(); 
			}
		}

		public bool NeedsSecondGrab { get; set; }

		public void RefreshReferenceImage()
		{
			TubeScanMain.Instance.RefreshReferenceImageInTubeScanMain();
		}

        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Builds the new reference from the snapshot and publishes it. It then clamps the
        /// registration sample zone into the new image and clears the min/max images. Any
        /// exception, including one rethrown by the RefInfo setter after the field was already
        /// replaced, makes it return false. In that case it sets TakeNewReference again, which
        /// raises ReferenceImageRequested once more.
        /// </summary>
        public bool TakeNewReferenceImage(IRepeatSettings repeatSettings, sRegistration reg, double precision, int repeatCounterTotal, IExclusiveNativeSnapshotBuffer snapshot)
		{
            bool succeeded;
            try
            {
                var registration = RegistrationSettings;
                var scanSettings = ScanModeInspectionSettings;
                var inspectionSettings = repeatSettings[SettingsType.Inspection] as IInspectionSettings;
                int repeatsInReference = inspectionSettings.RepeatsInReferenceImage;
                var snapshotBuffer = (ExclusiveNativeSnapshotBuffer)snapshot;

                AveragingMinMaxCreator.Instance.Reset(true);
                // Cleared before RefInfo is assigned, so handlers fired by that assignment already
                // see no pending request.
                this.TakeNewReference = false;
                succeeded = true;
                this.RefInfo = new ReferenceRepeatInfo(repeatCounterTotal, reg, precision, this.m_StatisticsService.ProcessedLines, repeatsInReference, snapshotBuffer, scanSettings.StripeWidthTotalNumberOfUsedPixels, inspectionSettings.NumberOfVisibleExtraLinesBeforeAndAfterRepeat);

                if (inspectionSettings.GenerateDebugImages)
                    nqUtilities.SaveBuffer(this.m_ReferenceRepeat.Master, Directories.PathDebug, Files.ReferenceFileName, 0, this.m_ReferenceRepeat.Master.Height);

                // Keeps the fine-tuning window inside the stripe. For example, with 2000 used
                // pixels and a window width of 200, X is limited to 0..1800.
                registration.RegistrationSampleZoneX = AuxMath.LimitValue(registration.RegistrationSampleZoneX, 0, scanSettings.StripeWidthTotalNumberOfUsedPixels - registration.RegistrationFineTuningWindowSizeWidth);
                // The Y bound leaves at least REGISTRATION_SAMPLE_ZONE_MIN_VISIBLE_Y_PART of the
                // window height inside the snapshot. For example, with 1000 rows, a window height
                // of 100 and a factor of 0.5, the bound is 950.
                int maxSampleZoneY = snapshot.RowsInUse - (int)(TubeScanMain.REGISTRATION_SAMPLE_ZONE_MIN_VISIBLE_Y_PART * registration.RegistrationFineTuningWindowSizeHeight);
                // The Y value is first shifted by the camera repeat Y from repeatSettings, then
                // limited.
                registration.RegistrationSampleZoneY = AuxMath.LimitValue(registration.RegistrationSampleZoneY - repeatSettings.ReferenceImageInfo.CameraRepeatY, 0, maxSampleZoneY);

                tsProductionData.Instance.SimulationXOffset = 0;
                this.CheckReferenceHistogramForRewinder();
                this.m_InspectionService.InvalidateMinMaxImages();
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Error while taking reference image");
                succeeded = false;
                this.TakeNewReference = true;
            }
            return succeeded;
        }

		private void CheckReferenceHistogramForRewinder()
		{
			// The brightness check runs only on a rewinder license with a negative
			// workflow-to-waste offset.
			if (LicenseService.IsQLinkRewinder())
			{
				if (QLinkRewinderSettings.WorkflowToWasteOffset < 0)
				{
					if (!WasteRemovalDetection.IsReferenceBrightEnough)
					{
						//If the reference image is too dark, the waste roll side diameter measurement will not be accurate.
						StatusMessageService.PopupMessage(UserMessages.REGISTRATION_NOT_BRIGHT_ENOUGH, null, null);
					}
				}
			}
		}

		/// <summary>
		/// When a reference is held, the rectangle drops VisibleExtraLines at the top and at the
		/// bottom. For example, 1200 rows with 100 extra lines gives Rect(0, 100, cols, 1000), and
		/// Math.Max keeps the height from going negative.
		/// </summary>
		public (IExclusiveNativeBuffer referenceImage, Rectangle roi) GetReferenceImageWithRect()
		{
			var info = this.RefInfo;
			if (!info.IsEmpty)
			{
				return (info.CurrentSelection, new Rectangle(0, info.VisibleExtraLines, info.ColumnsInUse, Math.Max(0, info.RowsInUse - 2 * info.VisibleExtraLines)));
			}
			else
			{
				// Without a reference it returns no image and centres the repeat height in the
				// live snapshot. For example, a 3000-line snapshot with a 2000-line repeat gives
				// yStart 500.
				var imageAcquisition = m_ImageAcquisitionSettings;
				var yStart = (imageAcquisition.LiveSnapshotHeight - imageAcquisition.CameraRepeatHeightCorrected_lines) / 2;
				return (null, new Rectangle(0, yStart, ScanModeInspectionSettings.StripeWidthTotalNumberOfUsedPixels, imageAcquisition.CameraRepeatHeightCorrected_lines));
			}
		}

		/// <summary>
		/// Replaces the held reference with the one loaded from file. If that reference carries an
		/// auto-matrix ROI, it reruns matrix detection with notifications, and any exception from
		/// that propagates. The result reports whether a non-empty reference is now held.
		/// </summary>
		public bool LoadReferenceImage(string fileName)
		{
			this.RefInfo = ReferenceRepeatInfo.Load(fileName);
			if (!this.RefInfo.IsEmpty && this.RefInfo.HasAutoMatrix && !this.RefInfo.AutoMatrixRoi.IsEmpty)
			{
				this.RunAutoMatrix(this.RefInfo, Rectangle.Empty, false, this.RefInfo.HasAutoMatrix);
			}
			return this.ReferenceImagePresent;
		}

		public void ResetReferenceRepeat()
		{
			// When nothing is held, the setter's guard makes this a no-op with no events.
			this.RefInfo = ReferenceRepeatInfo.Empty;
		}

		
		/// <summary>
		/// Each of these accessors looks up the registry on every read and yields null if the entry
		/// is missing or of another type.
		/// </summary>
		private static DefectFileService DefectFileService => ServiceExtensions.Services[ServiceType.DefectFile] as DefectFileService;

		private static StripeCameraSettings StripeCameraSettings => ServiceExtensions.Settings[SettingsType.StripeCamera] as StripeCameraSettings;

		private static IScanModeInspectionSetting ScanModeInspectionSettings => ServiceExtensions.Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;

		private static Brilato.Core.SystemSettings.RegistrationSettings RegistrationSettings => ServiceExtensions.Settings[SettingsType.Registration] as Brilato.Core.SystemSettings.RegistrationSettings;

		private static Brilato.Licensing.ILicenseService LicenseService => ServiceExtensions.Services[ServiceType.License] as Brilato.Licensing.ILicenseService;

		private static IQLinkRewinderSettings QLinkRewinderSettings => ServiceExtensions.Settings[SettingsType.QLinkRewinder] as IQLinkRewinderSettings;

		private static IWasteRemovalDetection WasteRemovalDetection => ServiceExtensions.Services[ServiceType.WasteRemovalDetection] as IWasteRemovalDetection;

		private static IStatusMessageService StatusMessageService => ServiceExtensions.Services[ServiceType.StatusMessage] as IStatusMessageService;

		private static IWebViewingSettings WebViewingSettings => ServiceExtensions.Settings[SettingsType.WebViewing] as IWebViewingSettings;

		private static IStorageService StorageService => ServiceExtensions.Services[ServiceType.Storage] as IStorageService;

		private ILaneService LaneService => ServiceExtensions.Services[ServiceType.Lane] as ILaneService;

		public void DiscardReferenceImage()
		{
			TubeScanMain.Instance.DiscardReferenceImage(false);
			TubeScanMain.Instance.DeactivateInspection("Reference image discarded", true);
		}
		
		/// <summary>
		/// The field is replaced before any event fires, so handlers read the new value.
		/// VeryFirstReferenceImageHasBeenTaken is only ever set here, never cleared.
		/// ReferenceImagePresentChanged is raised on every accepted assignment, but the
		/// ReferenceImagePresent notification only fires when emptiness flips.
		/// </summary>
		private ReferenceRepeatInfo RefInfo
		{
			get
			{
				return m_ReferenceRepeat;
			}
			set
			{
				// An empty-to-empty assignment returns before any event fires.
				if (value.IsEmpty && m_ReferenceRepeat.IsEmpty)
					return; //avoid the chatter

				var old = m_ReferenceRepeat;
				m_ReferenceRepeat = value;
				if (ReferenceImagePresent && !VeryFirstReferenceImageHasBeenTaken)
				{
					VeryFirstReferenceImageHasBeenTaken = true;
				}

				// An exception from ReferenceImagePresentChanged is held back, so the remaining
				// notifications still run.
				Exception fireException = null;
				try
				{
					this.ReferenceImagePresentChanged.Invoke();
				}
				catch (Exception e)
				{
					fireException = e;
				}

				if (old.IsEmpty != m_ReferenceRepeat.IsEmpty)
					NotifyPropertyChange(nameof(ReferenceImagePresent));
				// Passes the presence flag and the repeat number, cast to ulong.
				ReferenceImageChanged?.Invoke(ReferenceImagePresent, (ulong)m_ReferenceRepeat.RepeatNumber);
				NotifyPropertyChange(nameof(ReferenceImageInfo));
				if (old.FineRegistrationPrecision != m_ReferenceRepeat.FineRegistrationPrecision)
					NotifyPropertyChange(nameof(FineRegistrationPrecision));
				if (old.CameraRepeatY != m_ReferenceRepeat.CameraRepeatY)
					NotifyPropertyChange(nameof(CameraRepeatY));
				if (!old.Registration.Equals(m_ReferenceRepeat.Registration))
					NotifyPropertyChange(nameof(ReferenceRegistrationXY));
				NotifyPropertyChange(nameof(ReferenceImage));

				if (fireException != null)
				{
					// Rethrown last, wrapped, once every notification has gone out.
					throw new Exception("Event handler ReferenceImagePresentChanged thrown an exception.", fireException);
				}
			}
		}


		#endregion //Private Method
	}
}
