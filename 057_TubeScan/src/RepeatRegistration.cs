/*
 * Aligns each captured repeat with a reference tube image and decides whether the repeat is
 * processed, shown or flagged as flash-off. When UpdateRegistrationPosition is set and a reference
 * exists, UpdateRegistrationPos builds the reference projection profiles and sets up the fine
 * matchers; otherwise InitWebMove only grows the profile buffers. The private RegisterRepeat then
 * matches live profiles against the reference for a coarse offset, optionally refines it by NCC,
 * feeds waste detection and raises RegistrationUpdated. Reference profiles, ready flags, top line
 * and X queue persist between repeats, and job load and some roll or hardware setting changes
 * rebuild the X queue.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Brilato.Core;
using Brilato.Core.SystemSettings;
using JalbeNix.ServiceRegistry;
using PerformanceMonitoring;
using TubeContracts.Configuration;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Buffers;
using TubeContracts.IO;
using TubeContracts.Structs;
using static TubeSpeedBaseAlgorithms.nqBaseAlgorithms;
using CrashDiagnostic = JalbeNix.ServiceRegistry.CrashDiagnostic;
using NLog;
using IStorage = TubeContracts.IO.IStorage;
using ISettings = TubeContracts.Configuration.ISettings;
using ImagingCore.Contracts;
using ImagingCore;

namespace TubeScan
{
	internal partial class RepeatRegistration
	{
		/// <summary>
		/// The empty delegate means the event always has a target, so RegisterRepeat can raise it
		/// without a null check.
		/// </summary>
		public event RegistrationUpdatedEventHandler RegistrationUpdated = delegate { };

		/// <summary>
		/// Set from outside and consumed by the public RegisterRepeat, which clears it once the
		/// snapshot carries a reference; with an empty reference it stays set until one arrives.
		/// </summary>
		public bool UpdateRegistrationPosition;
		/// <summary>
		/// The last registration that was not MayBeWrong and passed the precision test in
		/// RegisterRepeat.
		/// </summary>
		public sRegistration PreviousGoodRegistration;

		/// <summary>
		/// Set only at the end of UpdateRegistrationPos and cleared when InitWebMove reallocates
		/// the profile arrays; while false, RegisterRepeat returns a zero registration without
		/// matching.
		/// </summary>
		private bool m_RegistrationReady;
		/// <summary>
		/// True only when the reference grid is taller than the fine window, so the NCC template
		/// exists; fine tuning is skipped otherwise.
		/// </summary>
		private bool m_RegistrationInitialized;
		/// <summary>
		/// Reference profiles: per column (X) and per row (Y) sums of R, G and B over the histogram
		/// region.
		/// </summary>
		private int[] m_HistogramRefXData;
		private int[] m_HistogramRefYData;
		/// <summary>
		/// Live profiles of the current snapshot, filled during coarse registration and compared
		/// with the reference profiles.
		/// </summary>
		private int[] HistogramActXData;
		private int[] HistogramActYData;
		/// <summary>
		/// One difference sum per candidate offset; the index of the smallest sum gives the coarse
		/// offset.
		/// </summary>
		private long[] HistogramDif2XData;
		private long[] HistogramDif2YData;
		private sRegistration m_RegistrationXY;

		public bool RegistrationPositionInvalidated { get; set; }

		public sRegistration Registration => m_RegistrationXY;

		/// <summary>
		/// Needs the reference profiles built, a reference present and at least one axis with
		/// synchronisation not disabled; reads the live settings rather than a repeat snapshot.
		/// </summary>
		public bool SyncCorrectionEnabled
		{
			get
			{
				return m_RegistrationReady &&
				       (!m_ReferenceImageService.ReferenceImageInfo.IsEmpty) &&
				       (!m_RegistrationSettings.DisableYSynchronisation ||
				        !m_RegistrationSettings.DisableXSynchronisation);
			}
		}

		public MissedTriggerList MissedTriggerList => m_MissedTriggerList;
		/// <summary>
		/// A current top line of at least zero marks that a good registration has been seen, which
		/// switches the coarse Y search to the narrowed window from the settings; job load resets
		/// both to -1.
		/// </summary>
		public long PreviousTopLine = -1;
		private long currentTopLine = -1;
		/// <summary>
		/// A value of -1 means fine registration did not run or gave NaN.
		/// </summary>
		public double LastFineRegistrationPrecision = -1;
		public double CurrentFineRegistrationPrecision = -1;

		/// <summary>
		/// A fine result counts as good only above this value; with no fine result, the coarse
		/// result alone decides.
		/// </summary>
		public const double FINE_REGISTRATION_PRECISION_THRESHOLD = 0.85;

		/// <summary>
		/// Replaced by ResetDynamicQueues with values from the registration settings before
		/// registration is ready.
		/// </summary>
		private nqToleranceWeightedIntQueue m_DynBestMatchX =
			new nqToleranceWeightedIntQueue(5, 0, -2, 2, 1, 5, 40, false, false);

		private nqFastNcc64x64 m_FastNcc64x64 = new nqFastNcc64x64();

		private IRegistration m_RegistrationSSD = new SumOfSquaredDifferencesAvx2();
		private IRegistration m_RegistrationSAD = new SumOfAbsoluteDifferencesAvx2();

		private readonly MissedTriggerList m_MissedTriggerList = new MissedTriggerList();

		private ICameraInfoService m_CameraInfoService =
			ServiceExtensions.Services[ServiceType.CameraInfo] as ICameraInfoService;

		private readonly InspectionService m_InspectionService =
			ServiceExtensions.Services[ServiceType.Inspection] as InspectionService;

		private readonly IReferenceImageProvider m_ReferenceImageService =
			ServiceExtensions.Services[ServiceType.ReferenceImage] as IReferenceImageProvider;

		/// <summary>
		/// The as cast yields null when the registry entry is not an IWasteRemovalDetection, and
		/// RegisterRepeat then reports no flash-off.
		/// </summary>
		private readonly IWasteRemovalDetection m_WasteRemovalService =
			ServiceExtensions.Services[ServiceType.WasteRemovalDetection] as
				IWasteRemovalDetection;

		private readonly IStorageService m_StorageService =
			ServiceExtensions.Services[ServiceType.Storage] as IStorageService;

		/// <summary>
		/// Live settings, used where no repeat snapshot is at hand: sync state, sample zone
		/// clamping and the X queue rebuilds from event handlers.
		/// </summary>
		private readonly RegistrationSettings m_RegistrationSettings =
			ServiceExtensions.Settings[SettingsType.Registration] as RegistrationSettings;

		private readonly IImageAcquisitionSettings m_AcquisitionSettings =
			ServiceExtensions.Settings[SettingsType.ImageAcquisition] as IImageAcquisitionSettings;

		private readonly IRollSettings m_RollSettings =
			ServiceExtensions.Settings[SettingsType.Roll] as IRollSettings;

		private readonly IHardwareSettings m_HardwareSettings =
			ServiceExtensions.Settings[SettingsType.Hardware] as IHardwareSettings;

		private readonly IMeasure m_CoarseRegistrationProcessing =
			PerfMonService.GetMeasure(MeasureType.AverageTimer, "Coarse Registration Processing", "µs",
				1000000.0, null, "Repeat Processing");

		private readonly IMeasure m_FineRegistrationProcessing =
			PerfMonService.GetMeasure(MeasureType.AverageTimer, "Fine Registration Processing", "µs",
				1000000.0, null, "Repeat Processing");

		/// <summary>
		/// These subscriptions rebuild the X queue whenever a job loads or the repeat height or
		/// camera resolution changes.
		/// </summary>
		public RepeatRegistration()
		{
			m_StorageService.JobLoad += OnJobLoad;
			m_RollSettings.PropertyChanged += OnRollSettingsChanged;
			m_HardwareSettings.PropertyChanged += OnHardwareSettingsChanged;
		}

		/// <param name="repeatSettings"> the snapshot settings</param>
		public void RegisterRepeat(ref long processedLines, int repeatCounterTotal,
		                           Native.ExclusiveNativeSnapshotBuffer stripedBitmapRingBufferSnapshot,
		                           RepeatSettings repeatSettings,
		                           out bool flashOff,
		                           out bool processThisRepeat,
		                           out bool viewThisRepeat)
		{
			// The reference profiles and fine matchers are rebuilt only on request; otherwise
			// InitWebMove just checks buffer sizes, which may still clear the ready state.
			if (UpdateRegistrationPosition && !repeatSettings.ReferenceImageInfo.IsEmpty)
			{
				CrashDiagnostic.Add("RegistrationPositionChanged", $"RepeatCounter: {repeatCounterTotal}");
				UpdateRegistrationPosition = false;
				RegistrationPositionInvalidated = false;
				UpdateRegistrationPos(repeatSettings);
			}
			else
			{
				InitWebMove(repeatSettings);
			}

			(flashOff, processThisRepeat, viewThisRepeat) = RegisterRepeat(ref processedLines,
				stripedBitmapRingBufferSnapshot,
				repeatSettings, repeatCounterTotal);
		}

		/// <summary>
		/// Coarse registration from the projection profiles, refined at the sample zone by NCC when
		/// fine tuning is on and set up. Until the reference side is ready the repeat is shown but
		/// not processed. A repeat with missed triggers is not processed; a flash-off is the waste
		/// state the waste detection reports for the repeat; a possibly wrong registration is not
		/// shown.
		/// </summary>
		private (bool flashOff, bool processThisRepeat, bool viewThisRepeat) RegisterRepeat(ref long processedLines,
			Native.ExclusiveNativeSnapshotBuffer snapshot, RepeatSettings repeatSettings, int repeatCounterTotal)
		{
			// Without reference profiles or a reference image the repeat is shown but not
			// processed, and flash-off stays false.
			if (!m_RegistrationReady || repeatSettings.ReferenceImageInfo.IsEmpty)
			{
				m_RegistrationXY = sRegistration.Zero;
				return (false, false, true);
			}

			var registrationSettings = (IRegistrationSettings) repeatSettings[SettingsType.Registration];
			var acquisitionSettings = (IImageAcquisitionSettings) repeatSettings[SettingsType.ImageAcquisition];

			// A good registration sets the top line, which narrows the next Y search.
			m_CoarseRegistrationProcessing.StartMeasure();
			var registration = CalculateHistogramForSnapshotLong4(currentTopLine >= 0, snapshot, repeatSettings);
			m_CoarseRegistrationProcessing.StopMeasure();

			var fineDelta = sRegistration.Zero;
			double precision = -1;
			// Fine tuning needs both the setting and a set-up template, so an enabled setting
			// alone does not run it.
			if (registrationSettings.EnableRegistrationFineTuning && m_RegistrationInitialized)
			{
				m_FineRegistrationProcessing.StartMeasure();
				// Shifting by the coarse Y lets the NCC window see the live image already aligned
				// vertically. The shift back restores the snapshot for the later top line and
				// missed-trigger checks. The fine delta is therefore relative to the coarse
				// result.
				snapshot.Shift(registration.RegY);
				precision = fastNCCRegistration(snapshot, repeatSettings, registration.RegX, out fineDelta.RegX,
					out fineDelta.RegY);
				snapshot.Shift(-registration.RegY);
				m_FineRegistrationProcessing.StopMeasure();
				// A NaN score counts as no fine result: the coarse offset stands unchanged and
				// precision -1 passes the test below.
				if (double.IsNaN(precision))
				{
					precision = -1;
					fineDelta = sRegistration.Zero;
				}
				registration.RegX += fineDelta.RegX;
				registration.RegY += fineDelta.RegY;
			}

			// Keeps the previous precision so that consumers can compare consecutive repeats.
			LastFineRegistrationPrecision = CurrentFineRegistrationPrecision;
			CurrentFineRegistrationPrecision = precision;
			m_RegistrationXY = registration;

			// Example: coarse not flagged and precision 0.9 counts as good and advances the top
			// line; precision 0.8 leaves it, and the Y search window, unchanged.
			if (!registration.MayBeWrong && (precision < 0 || precision > FINE_REGISTRATION_PRECISION_THRESHOLD))
			{
				PreviousGoodRegistration = registration;
				PreviousTopLine = currentTopLine;
				currentTopLine = snapshot.TopLine;
			}

			// The waste detection gets the gray distribution of the row profile: each row's mean
			// of R, G and B over the histogram width, counted once per column.
			var repeatHeight = acquisitionSettings.CameraRepeatHeightCorrected_lines;
			// Example: HistogramWidth 100 gives rowWidth 300; a row sum of 60000 lands in bin 200
			// and adds 100 counts. A rowWidth of zero stops the loop, which leaves all bins zero
			// and avoids division by zero.
			var histogram = new int[256];
			var rowWidth = 3 * registrationSettings.HistogramWidth;
			for (var y = 0; y < repeatHeight && y < HistogramActYData.Length && rowWidth > 0; y++)
			{
				histogram[Math.Min(255, HistogramActYData[y] / rowWidth)] += registrationSettings.HistogramWidth;
			}
			var flashOff = false;
			if (m_WasteRemovalService != null)
			{
				// Waste detection gets the fine precision too, so -1 reaches it when no fine
				// result exists.
				m_WasteRemovalService.DetectWaste(processedLines, precision, histogram, repeatHeight);
				flashOff = m_WasteRemovalService.InWaste;
			}

			// The repeat is processed only when the missed-trigger list reports no overlap for the
			// lines from processedLines over the snapshot's rows in use.
			var processThisRepeat = !m_MissedTriggerList.IntersectMissing(processedLines, snapshot.RowsInUse);

			RegistrationUpdated(this, new RegistrationUpdatedEventArgs
			{
				Registration = registration,
				FineTuningDelta = fineDelta,
				FineRegistrationPrecision = precision
			});

			// Before the first good registration the coarse Y step flags MayBeWrong, so such
			// repeats are not shown.
			return (flashOff, processThisRepeat, !registration.MayBeWrong);
		}

		private void UpdateRegistrationPos(IRepeatSettings repeatSettings)
		{
			var rii = repeatSettings.ReferenceImageInfo;

			var refMaster = rii.Master;
			// The reference grid spans two repeat heights, matching the two repeats profiled in
			// CalculateHistogramOnReference.
			int RefGridH = rii.RowsInUse * 2;

			// Clamps the live sample zone so the fine window fits in the grid; with a grid of 2000
			// and a window of 64, a zone Y of 1980 becomes 1936, and Max keeps it at zero when the
			// window is taller.
			if (m_RegistrationSettings.RegistrationSampleZoneY +
			    m_RegistrationSettings.RegistrationFineTuningWindowSizeHeight > RefGridH)
			{
				m_RegistrationSettings.RegistrationSampleZoneY = Math.Max(0,
					RefGridH - m_RegistrationSettings.RegistrationFineTuningWindowSizeHeight);
			}
			// initialize moveWeb buffers
			InitWebMove(repeatSettings);

			var registrationSettings = (IRegistrationSettings) repeatSettings[SettingsType.Registration];
			var inspectionSettings = (IInspectionSettings) repeatSettings[SettingsType.Inspection];
			var acquisitionSettings = (IImageAcquisitionSettings) repeatSettings[SettingsType.ImageAcquisition];

			// Drops X values accepted against the old reference.
			ResetDynamicQueues(registrationSettings, acquisitionSettings);
			// calculate histograms on ref tube
			CalculateHistogramOnReference(refMaster, registrationSettings.HistogramLeft,
				registrationSettings.HistogramWidth,
				rii.RowsInUse, 2, 0xFF,
				m_HistogramRefXData, m_HistogramRefYData,
				inspectionSettings.NumberOfVisibleExtraLinesBeforeAndAfterRepeat);

			// The service gets copies so that later recalculation into these arrays does not
			// change what it holds.
			m_ReferenceImageService.HistogramRefXData =
				(int[])m_HistogramRefXData.Clone();
			m_ReferenceImageService.HistogramRefYData =
				(int[])m_HistogramRefYData.Clone();

			m_RegistrationInitialized = false;

			// With a grid no taller than the fine window, no fine matcher is set up and
			// RegisterRepeat uses coarse results only.
			if (RefGridH > m_RegistrationSettings.RegistrationFineTuningWindowSizeHeight)
			{
				m_RegistrationSSD.InitDownSampling(refMaster.MemoryPtr, refMaster.Stride,
					new Size(refMaster.Width, refMaster.Height), new Rectangle(
						registrationSettings.RegistrationSampleZoneX,
						registrationSettings.RegistrationSampleZoneY,
						registrationSettings.RegistrationFineTuningWindowSizeWidth,
						registrationSettings.RegistrationFineTuningWindowSizeHeight),
					registrationSettings.RegistrationFineTuningSearchRadius, false,
					registrationSettings.EnableRegistrationFineTuningDownsampling_SSD_SAD);

				m_RegistrationSAD.InitDownSampling(refMaster.MemoryPtr, refMaster.Stride,
					new Size(refMaster.Width, refMaster.Height), new Rectangle(
						registrationSettings.RegistrationSampleZoneX,
						registrationSettings.RegistrationSampleZoneY,
						registrationSettings.RegistrationFineTuningWindowSizeWidth,
						registrationSettings.RegistrationFineTuningWindowSizeHeight),
					registrationSettings.RegistrationFineTuningSearchRadius, false,
					registrationSettings.EnableRegistrationFineTuningDownsampling_SSD_SAD);

				m_FastNcc64x64.SetupTemplateImage(refMaster, registrationSettings.RegistrationSampleZoneX,
					registrationSettings.RegistrationSampleZoneY,
					registrationSettings.RegistrationFineTuningWindowSizeWidth,
					registrationSettings.RegistrationFineTuningWindowSizeHeight,
					registrationSettings.EnableRegistrationFineTuningNCCWeightedAveraging);

				m_RegistrationInitialized = true;
			}


			// Ready is set even without fine matchers, since coarse registration needs only the
			// profiles.
			m_RegistrationReady = true;
		}

		/// <summary>
		/// Reads pixels as 32-bit values with B in the low byte, then G, then R; rows are Width
		/// values apart and start aGridSizeY rows down. Example pixel 0x00102030 with mask 0xFF
		/// adds 48 + 32 + 16 = 96. The buffer must hold aGridSizeY plus two repeat heights of rows
		/// and aHistogramX plus aHistogramW columns, as no index is checked.
		/// </summary>
		private static unsafe void CalculateHistogramOnReference(
			IExclusiveNativeBuffer aBuffer, int aHistogramX, int aHistogramW,
			int aCameraRepeatHeight,
			int repeatCount, int aHistogramColorMask,
			int[] aHistogramRefXData, int[] aHistogramRefYData, int aGridSizeY)
		{
			var bitmapCopyIntPtr = aBuffer.MemoryPtr;

			var bitmapCopyPtr = (int*)(bitmapCopyIntPtr.ToPointer());

			// Calculate X direction histogram
			for (int X = 0; X < aHistogramW; X++)
			{
				int hRef = 0;

				for (int sourceY = 0;
				     sourceY < 2 * aCameraRepeatHeight;
				     sourceY++)
				{
					int ind = ((sourceY + aGridSizeY) * aBuffer.Width) + X + aHistogramX;
					int cor = bitmapCopyPtr[ind];

					int b = (cor >> 0) & aHistogramColorMask;
					int g = (cor >> 8) & aHistogramColorMask;
					int r = (cor >> 16) & aHistogramColorMask;
					hRef = (hRef + r) + (g + b);
				}

				aHistogramRefXData[X] = hRef;
			}

			// Calculate Y direction histogram
			for (int sourceY = 0, E = repeatCount * aCameraRepeatHeight; sourceY < E; sourceY++)
			{
				int hRef = 0;
				for (int X = 0; X < aHistogramW; X++)
				{
					int ind = ((sourceY + aGridSizeY) * aBuffer.Width) + X + aHistogramX;
					int cor = bitmapCopyPtr[ind];

					int b = (cor >> 0) & aHistogramColorMask;
					int g = (cor >> 8) & aHistogramColorMask;
					int r = (cor >> 16) & aHistogramColorMask;
					hRef = (hRef + r) + (g + b);
				}

				aHistogramRefYData[sourceY] = hRef;
			}
		}

		private void InitWebMove(IRepeatSettings repeatSettings)
		{
			var registrationSettings = (IRegistrationSettings) repeatSettings[SettingsType.Registration];
			var rollSettings = (IRollSettings) repeatSettings[SettingsType.Roll];

			// Example: WebMovementXMax 50 and HistogramWidth 200 need 308 entries;
			// MaxCameraRepeatHeight_lines 1000 needs (2110 * 1.25 + 1) truncated, that is 2638.
			var requiredHistogramXLength = 2 * registrationSettings.WebMovementXMax +
			                               registrationSettings.HistogramWidth + 8;
			var requiredHistogramYLength = (int)((2 * rollSettings.MaxCameraRepeatHeight_lines +
			                                      102 +
			                                      8) * 1.25 + 1);

			var needInitialization = false;

			// The arrays only grow, so a smaller setting keeps the larger arrays.
			if (HistogramActXData == null ||
			    requiredHistogramXLength > HistogramActXData.Length)
			{
				HistogramActXData = new int[requiredHistogramXLength];
				m_HistogramRefXData = new int[requiredHistogramXLength];
				HistogramDif2XData = new long[requiredHistogramXLength];
				needInitialization = true;
			}

			if (HistogramActYData == null ||
			    requiredHistogramYLength > HistogramActYData.Length
			)
			{
				HistogramActYData = new int[requiredHistogramYLength];
				m_HistogramRefYData = new int[requiredHistogramYLength];
				HistogramDif2YData = new long[requiredHistogramYLength];
				needInitialization = true;
			}

			// Reallocation replaces the reference arrays with zeros, so ready is cleared until
			// UpdateRegistrationPos rebuilds them.
			if (needInitialization)
			{
				var registrationSettings2 = (IRegistrationSettings) repeatSettings[SettingsType.Registration];
				var acquisitionSettings = (IImageAcquisitionSettings) repeatSettings[SettingsType.ImageAcquisition];

				ResetDynamicQueues(registrationSettings2, acquisitionSettings);
				m_RegistrationReady = false;
			}
		}

		private void ResetDynamicQueues(IRegistrationSettings registrationSettings,
		                                IImageAcquisitionSettings acquisitionSettings)
		{
			// A new queue discards all accepted X history.
			m_DynBestMatchX = new nqToleranceWeightedIntQueue(registrationSettings.XTQCapacity,
				registrationSettings.WebMovementXMax,
				registrationSettings.WebMovementXStart, registrationSettings.WebMovementXStop,
				registrationSettings.XTQSwitchCount,
				registrationSettings.XTQMedianAcceptableTolerance, registrationSettings.WebMovementXMax,
				false, false);
		}

		private double fastNCCRegistration(Native.ExclusiveNativeSnapshotBuffer aBuffer, IRepeatSettings repeatSettings,
		                                   int aShiftX, out int aRelX, out int aRelY)
		{
			var registrationSettings = (IRegistrationSettings) repeatSettings[SettingsType.Registration];

			// The coarse X moves the live window onto the template; Y is not added here because
			// the caller has already shifted the buffer.
			int shiftedRegistrationSampleZoneX = registrationSettings.RegistrationSampleZoneX + aShiftX;
			m_FastNcc64x64.SetupLiveImage(aBuffer, shiftedRegistrationSampleZoneX,
				registrationSettings.RegistrationSampleZoneY);

			return m_FastNcc64x64.Registration(registrationSettings.DisableXSynchronisation,
				registrationSettings.DisableYSynchronisation, 0,
				out aRelX, out aRelY);
		}

		private sRegistration CalculateHistogramForSnapshotLong4(bool aFirstGoodRegistrationFound,
		                                                         Native.ExclusiveNativeSnapshotBuffer aBuffer,
		                                                         IRepeatSettings repeatSettings)
		{
			var acquisitionSettings = (IImageAcquisitionSettings) repeatSettings[SettingsType.ImageAcquisition];
			var registrationSettings = (IRegistrationSettings) repeatSettings[SettingsType.Registration];
			var inspectionSettings = (IInspectionSettings) repeatSettings[SettingsType.Inspection];

			var histogramX = registrationSettings.HistogramLeft;
			var histogramW = registrationSettings.HistogramWidth;

			bool useSquaresForX = registrationSettings.HistogramUseSquaresForX;
			bool useSquaresForY = registrationSettings.HistogramUseSquaresForY;

			int searchRange = registrationSettings.WebMovementXMax;

			int numVisibleExtraLines = inspectionSettings.NumberOfVisibleExtraLinesBeforeAndAfterRepeat;

			int spyYLength = acquisitionSettings.CameraRepeatHeightCorrected_lines;

			double searchFactor = 1.25;
			// Example: a repeat height of 1000 gives a search length of 1250.
			var searchLength = (int)Math.Ceiling(spyYLength * searchFactor);

			int Y1Start = 0;
			int Y1End = searchLength;
			// Once a good registration is known, the difference sums cover only the settings
			// window instead of 0 to searchLength.
			if (aFirstGoodRegistrationFound)
			{
				Y1Start = registrationSettings.HistoYRegStart;
				Y1End = registrationSettings.HistoYRegStop;
			}

			bool tMayBeWrong = false;

			// coarse x registration
			int XPos = 0;
			if (!registrationSettings.DisableXCoarseRegistration)
			{
				fastCalculateXHistogram(aBuffer, histogramX, histogramW, searchRange,
					numVisibleExtraLines, 2 * spyYLength, HistogramActXData);

				// Candidate index i stands for offset i - searchRange; with range 50, best index
				// 53 gives XPos 3.
				var candidateCount = (2 * searchRange);

				var minimalEnergyDensity = long.MaxValue;
				var minimalEnergyDensityX = 0;

				if (useSquaresForX)
				{
					fastCalculateSumOfSquareDiffFromI32ToI64(m_HistogramRefXData, HistogramActXData, candidateCount, 0,
						histogramW, HistogramDif2XData);
				}
				else
				{
					fastCalculateSumOfAbsDiffFromI32ToI64(m_HistogramRefXData, HistogramActXData, candidateCount, 0,
						histogramW, HistogramDif2XData);
				}

				for (int tSearchPos = 0; tSearchPos < candidateCount; tSearchPos++)
				{
					var energyDensityS = HistogramDif2XData[tSearchPos];

					// The strict comparison keeps the first of equal minima.
					if (minimalEnergyDensity > energyDensityS)
					{
						minimalEnergyDensity = energyDensityS;
						minimalEnergyDensityX = tSearchPos;
					}
				}

				// A rejected candidate is replaced by the queue's last accepted value, which damps
				// jumps in X.
				if (!m_DynBestMatchX.Push(minimalEnergyDensityX, minimalEnergyDensity))
				{
					minimalEnergyDensityX = ((nqToleranceQueue<int, double>)m_DynBestMatchX).LastAcceptedValue;
				}

				XPos = minimalEnergyDensityX - searchRange;
			}

			// coarse y registration
			int YPos = 0;
			if (!registrationSettings.DisableYCoarseRegistration)
			{
				int deltaY = 0;

				// if we do not have a reference position, we look at the complete range of 200%
				double sizeYFactor = searchFactor * 2;
				// Example: height 1000 gives size2o 2500 and tSize 2500; height 1001 gives 2503
				// and 2504.
				int size2o = (int)Math.Ceiling(spyYLength * sizeYFactor);

				var tSize = searchLength * 2;
				if (!aFirstGoodRegistrationFound)
				{
					fastCalculateYHistogram(aBuffer, histogramX, histogramW, XPos, numVisibleExtraLines, tSize,
						HistogramActYData);
				}
				else
				{
					// Shifting up by a quarter repeat lets the narrowed search find negative
					// offsets; with height 1000, deltaY is 250.
					deltaY = (int)Math.Round(spyYLength * 0.25);
					aBuffer.Shift(-deltaY);

					fastCalculateYHistogram(aBuffer, histogramX, histogramW, XPos, numVisibleExtraLines, tSize,
						HistogramActYData);
				}

				try
				{
					if (useSquaresForY)
					{
						fastCalculateSumOfSquareDiffFromI32ToI64(m_HistogramRefYData, HistogramActYData, size2o,
							Y1Start, Y1End, HistogramDif2YData);
					}
					else
					{
						fastCalculateSumOfAbsDiffFromI32ToI64(m_HistogramRefYData, HistogramActYData, size2o,
							Y1Start, Y1End, HistogramDif2YData);
					}
				}
				catch (IndexOutOfRangeException tException)
				{
					// The logged message and the rethrown exception both carry the array lengths
					// and the repeat height; the original exception is kept as inner.
					var errorInfo =
						$"\r\naHistogramRefYData {m_HistogramRefYData.Length}\r\naHistogramActYData{HistogramActYData.Length}\r\n,useRepeatHeight {spyYLength}\r\n,useRepeatHeight * 4 {spyYLength * 4}\r\n,HistogramDif2YData {HistogramDif2YData.Length}";

					log.Error(tException, errorInfo);
					throw new Exception(tException.Message + errorInfo, tException);
				}

				if (aFirstGoodRegistrationFound)
				{
					// Restores the snapshot position, and the subtraction maps the peak back to a
					// signed offset: index 260 gives 10 and index 240 gives -10.
					aBuffer.Shift(deltaY);

					int tFrom = 0;
					int tTo = (int)Math.Round(spyYLength * 0.5);
					if (registrationSettings.ConsiderHistoYReg)
					{
						tFrom = Y1Start;
						tTo = Y1End;
					}

					YPos = FindPeakY(HistogramDif2YData, tFrom, tTo, out _);
					YPos -= deltaY;
				}
				else
				{
					// Without a good registration the peak search spans 1.1 repeat heights, and
					// the result is flagged as possibly wrong.
					int tTo = (int)Math.Round(spyYLength * 1.1);
					tMayBeWrong = true;

					YPos = FindPeakY(HistogramDif2YData, 0, tTo, out _);
				}

				int dy = Math.Abs(YPos);
				// Offsets of at least 90 percent of a repeat are taken as the neighbouring repeat:
				// with height 1000, 950 becomes -50 and -960 becomes 40.
				if (Math.Abs(YPos) >= spyYLength * 0.9 - 0)
				{
					int sign = Math.Sign(YPos);
					dy -= spyYLength;
					YPos = sign * dy;
				}
			}

			return new sRegistration()
			{
				RegX = XPos,
				RegY = YPos,
				MayBeWrong = tMayBeWrong
			};
		}


		/// <summary>
		/// Returns the index of the smallest value in [from, to), the first of equal minima; an
		/// empty range returns 0 with the peak left at long.MaxValue. The caller must keep to
		/// within the array length.
		/// </summary>
		private static int FindPeakY(long[] aEnergyDensityYSAD, int from, int to, out long YMinimumSAD_Peak)
		{
			// find y
			YMinimumSAD_Peak = long.MaxValue;
			int resY = 0;

			// find best math in direction y
			for (int hi = from; hi < to; hi++)
			{
				if (YMinimumSAD_Peak > aEnergyDensityYSAD[hi])
				{
					YMinimumSAD_Peak = aEnergyDensityYSAD[hi];
					resY = hi;
				}
			}

			return resY;
		}

		private void OnRollSettingsChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
			default: return;
			// A null or empty property name is the usual signal that all properties changed, so it
			// also rebuilds the queue.
			case null:
			case "":
			case nameof(m_RollSettings.PhysicalRepeatHeight_mm):
				ResetDynamicQueues(m_RegistrationSettings, m_AcquisitionSettings);
				return;
			}
		}

		private void OnHardwareSettingsChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
			default: return;
			case null:
			case "":
			case nameof(m_HardwareSettings.StripeCameraResolutionMM):
				ResetDynamicQueues(m_RegistrationSettings, m_AcquisitionSettings);
				return;
			}
		}

		/// <summary>
		/// Resetting the top lines sends the next coarse Y search back to the full range, flagged
		/// MayBeWrong until a good registration.
		/// </summary>
		private void OnJobLoad(IStorage obj)
		{
			ResetDynamicQueues(m_RegistrationSettings, m_AcquisitionSettings);
			PreviousTopLine = -1;
			currentTopLine = -1;
		}

		/// <summary>
		/// Looked up on each access; the measure fields use it during construction.
		/// </summary>
		private static IPerformanceMonitoringService PerfMonService =>
			ServiceExtensions.Services[ServiceType.PerformanceMonitoring] as
				IPerformanceMonitoringService;

		private static Logger log = LogManager.GetCurrentClassLogger();
	}

	/// <summary>
	/// FineTuningDelta is zero and FineRegistrationPrecision is -1 when no fine result exists.
	/// </summary>
	public class RegistrationUpdatedEventArgs : EventArgs
	{
		public sRegistration Registration;
		public sRegistration FineTuningDelta;
		public double FineRegistrationPrecision;
	}
}
