/*
 * Builds averaged reference images from a series of repeat images: each AddImage call folds one
 * captured image, shifted by an offset, into running per-channel minimum and maximum buffers and a
 * Canny edge feature map, then counts it. When the count reaches the configured RepeatCount,
 * CalculateBuffers derives an average from min and max, blurs and splits all three into signed
 * Gr/RGB plane buffers through the fine inspection, and ProcessFinished is raised. Reset clears
 * the count and raises ProcessReset; size changes, some settings changes and a lost counter race
 * force it. CalculateMinDiff, CalculateMaxDiff and DrawAveragingOverlay compare the result with
 * the reference buffers in tsMemory and render the differences as colored alpha overlays for the
 * UI. All state lives in one lazily created instance.
 */
namespace TubeScan
{
	using Brilato.Core;
	using Brilato.Core.TextInspection;
	using Brilato.Core.TextureInspection;
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Threading;
	using System.Threading.Tasks;
	using AuxiliaryFunctions.IO;
	using Native;
	using JalbeNix.AuxiliaryInspection;
	using JalbeNix.ServiceRegistry;
	using TubeResources;
	using TubeContracts.Configuration;
	using TubeContracts.Configuration.Inspection;
	using TubeContracts.Enums;
	using TubeContracts.Infrastructure;
	using TubeContracts.Inspection;
	using TubeContracts.Inspection.Buffers;
	using NLog;

	/// <summary>
	/// The twelve native buffer fields are allocated, resized and disposed together in InitBuffers,
	/// so a non-null m_MinBuffer means all of them are present; the public getters rely on that.
	/// </summary>
	public class AveragingMinMaxCreator
	{
		/// <summary>
		/// Raised after the last image of a run has been folded in and CalculateBuffers has
		/// finished; it starts with an empty handler so it can be invoked without a null check.
		/// </summary>
		public event Action ProcessFinished = () => { };

		/// <summary>
		/// Raised at the end of every Reset that gets past its first check, forced or not; it also
		/// starts with an empty handler.
		/// </summary>
		public event Action ProcessReset = () => { };

		/// <summary>
		/// Combines one 32-bit source pixel with the current output pixel; Min and Max match this
		/// shape, and PixelOperation passes the new value first.
		/// </summary>
		private delegate uint PixelOp(uint nextValue, uint oldValue);

		private static Logger log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Services and settings below are looked up from the registry on every access rather than
		/// cached, so the current registry entry is always used.
		/// </summary>
		private static IStatusMessageService StatusMessageService
		{
			get { return ServiceExtensions.Services[ServiceType.StatusMessage] as IStatusMessageService; }
		}

		private static IInspectionService InspectionService
		{
			get { return ServiceExtensions.Services[ServiceType.Inspection] as IInspectionService; }
		}

		/// <summary>
		/// Global inspection settings, used only by Upsample; AddImage and CalculateBuffers read
		/// inspection settings from the repeat settings they are given instead.
		/// </summary>
		private static IInspectionSettings m_InspectionSettings
		{
			get { return ServiceExtensions.Settings[SettingsType.Inspection] as IInspectionSettings; }
		}

		private static IReferenceImageService ReferenceImageService
		{
			get
			{
				return ServiceExtensions.Services[ServiceType.ReferenceImage] as IReferenceImageService;
			}
		}

		/// <summary>
		/// Read for RepeatIndex at the first and latest image of a run, only to log which repeats
		/// the average spans and to name the debug folder.
		/// </summary>
		private IRollCounterReadService m_RollCounter = ServiceExtensions.Services[ServiceType.RollCounter] as IRollCounterReadService;

		/// <summary>
		/// Accumulates the time spent inside AddImage across a run; CalculateBuffers logs and
		/// restarts it, and Reset clears it.
		/// </summary>
		private Stopwatch m_Stopwatch = new Stopwatch();

		/// <summary>
		/// Captured once at construction; the constructor subscribes to its PropertyChanged, and
		/// RepeatCount, Active, Enabled and the overlay colors are read from this instance.
		/// </summary>
		private AveragingSettings m_AveragingSettings = (ServiceExtensions.Services[ServiceType.Settings] as ISettingsService)[SettingsType.Averaging] as AveragingSettings;

		private static AveragingMinMaxCreator s_instance = null;

		/// <summary>
		/// Scratch buffer shared by CalculateBuffers, which puts a blurred copy here for the fine
		/// inspection, and by the diff methods, which collect per-pixel difference bytes here, so a
		/// diff call overwrites what CalculateBuffers left.
		/// </summary>
		private ExclusiveNativeBuffer m_Tmp = null;

		/// <summary>
		/// Working planes passed to the fine inspection min/max creation; their content is not read
		/// in this class.
		/// </summary>
		private ExclusiveNativeBufferGrRGBTuple m_GrRGBTempMin = null;

		private ExclusiveNativeBufferGrRGBTuple m_GrRGBTempMax = null;

		/// <summary>
		/// Running per-pixel minimum and maximum over all images of the current run, as 32-bit
		/// pixels with alpha forced to 0xff by Min and Max.
		/// </summary>
		private ExclusiveNativeBuffer m_MinBuffer = null;
		private ExclusiveNativeBuffer m_MaxBuffer = null;
		/// <summary>
		/// Per-channel floor average of m_MinBuffer and m_MaxBuffer, rebuilt by Avg in
		/// CalculateBuffers; it is the midpoint of the extremes, not the mean of all images.
		/// </summary>
		private ExclusiveNativeBuffer m_AvgBuffer = null;

		/// <summary>
		/// Signed Gr/RGB plane results of CalculateBuffers, exposed through MinGrRGB, MaxGrRGB and
		/// AvgGrRGB.
		/// </summary>
		private ExclusiveNativeBufferGrRGBTuple m_GrRGBMin = null;
		private ExclusiveNativeBufferGrRGBTuple m_GrRGBMax = null;
		private ExclusiveNativeBufferGrRGBTuple m_GrRGBAvg = null;

		/// <summary>
		/// Edge feature map: the byte map is filled with 0xff per run and handed to the Canny
		/// detector together with the other two; CalculateBuffers widens it to 32-bit gray in
		/// m_FeatureMapDWord, which goes to the blur in non edge-tolerant mode.
		/// </summary>
		private ExclusiveNativeBuffer m_FeatureMapDWord = null;
		private ExclusiveNativeBuffer m_FeatureMapByte = null;
		private ExclusiveNativeBuffer m_FeatureMapBuffer = null;
		/// <summary>
		/// Size of the input before subsampling, taken from the caller's buffer; Upsample scales
		/// the overlay back to it.
		/// </summary>
		private Size m_OriginalSize;

		/// <summary>
		/// Value of m_imageCount at the last CalculateBuffers run; while it is below m_imageCount
		/// there are images not yet turned into plane buffers.
		/// </summary>
		private int m_CalculationCount;
		/// <summary>
		/// Number of images folded into the current run; only the compare-exchange in AddImage
		/// advances it and only Reset zeroes it.
		/// </summary>
		private int m_imageCount;

		/// <summary>
		/// Edge-tolerant mode used by the last CalculateBuffers run; it decides which planes the
		/// diff methods compare and forces a recalculation when the setting changes.
		/// </summary>
		private bool m_edgeTolerantBuffers;

		/// <summary>
		/// RepeatIndex of the roll counter at the first and at the latest added image; used for the
		/// log message and the debug folder name.
		/// </summary>
		private int m_RepeatCounterStart;
		private int m_RepeatCounterStop;

		/// <summary>
		/// Counts non-forced resets while averaging is active and inspection is enabled; going past
		/// 10 deactivates inspection. Only a forced reset or that trip sets it back to 0.
		/// </summary>
		private int m_ResetCounter;

		/// <summary>
		/// Lazily creates the single instance on first access, which also subscribes it to the
		/// averaging settings.
		/// </summary>
		public static AveragingMinMaxCreator Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new AveragingMinMaxCreator();
				}

				return s_instance;
			}
		}

		private AveragingMinMaxCreator()
		{
			// Ties setting changes to this instance for as long as it lives; with a single
			// instance, only one handler is attached.
			this.m_AveragingSettings.PropertyChanged += SettingsChanged;
		}

		/// <summary>
		///     Sends events to <see cref="InspectionService" /> if min and max images have to be recreated or resettings the
		///     averaging process itself.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
		private void SettingsChanged(object sender, PropertyChangedEventArgs e)
		{
			// RepeatCount and AveragingMapAll change what a run contains, so they restart it;
			// erosion and dilation only change how min/max images are derived from a run, so they
			// just invalidate those images.
			switch (e.PropertyName)
			{
				case nameof(this.m_AveragingSettings.RepeatCount):
				case nameof(this.m_AveragingSettings.AveragingMapAll):
					this.Reset(true);
					break;

				case nameof(this.m_AveragingSettings.ErosionSize):
				case nameof(this.m_AveragingSettings.DilationSize):
					// Erosion and dilation changes matter only while averaging is enabled;
					// toggling Enabled itself always invalidates.
					if (this.m_AveragingSettings.Enabled)
						InspectionService.InvalidateMinMaxImages();
					break;

				case nameof(this.m_AveragingSettings.Enabled):
					InspectionService.InvalidateMinMaxImages();
					break;
			}
		}

		public int CurImageCount => this.m_imageCount;

        /// <summary>
        /// True once the run holds RepeatCount images, after which AddImage adds nothing more; with
        /// RepeatCount 0 this is true from the start.
        /// </summary>
        public bool Ready => m_imageCount >= this.m_AveragingSettings.RepeatCount;

        /// <summary>
        /// Each getter returns null until InitBuffers has allocated the buffers, testing
        /// m_MinBuffer because all buffers are created together.
        /// </summary>
        public ExclusiveNativeBufferGrRGBTuple MinGrRGB
        {
	        get
	        {
		        return this.m_MinBuffer == null ? null : this.m_GrRGBMin;
			}
        }

        public ExclusiveNativeBufferGrRGBTuple MaxGrRGB
        {
	        get
	        {
		        return this.m_MinBuffer == null ? null : this.m_GrRGBMax;
			}
        }

        public ExclusiveNativeBufferGrRGBTuple AvgGrRGB
        {
	        get
	        {
		        return this.m_MinBuffer == null ? null : this.m_GrRGBAvg;
			}
        }

        public ExclusiveNativeBuffer FeatureMapDWord
        {
	        get
	        {
		        return this.m_MinBuffer == null ? null : this.m_FeatureMapDWord;
			}
        }

        public ExclusiveNativeBuffer FeatureMapByte
        {
	        get
	        {
		        return this.m_MinBuffer == null ? null : this.m_FeatureMapByte;
			}
        }

        /// <summary>
        /// Restarts the run. Without force it does nothing once the run is complete, so a finished
        /// average survives non-forced resets; with force it always clears.
        /// </summary>
        public void Reset(bool force = false)
		{
                       // Example: with RepeatCount 5 and m_imageCount 5, Reset() returns without
                       // effect, while Reset(true) zeroes the count and raises ProcessReset.
                       if (force || m_imageCount < this.m_AveragingSettings.RepeatCount)
			{
				if (m_AveragingSettings.Active)
				{
					// The user is told, and the reset counter moves, only when averaging is active
					// and inspection is running; the buffer state is cleared either way.
					if (InspectionService.InspectionEnabled)
					{
						StatusMessageService.SetText(UserMessages.AVERAGING_RESET_REQUIRED, 3);

                       if (force)
                       {
                               // Force is used by configuration changes - do not let these resets
                               // increase the counter that triggers an automatic inspection
                               // deactivation.
                               this.m_ResetCounter = 0;
                       }
                       else
                       {
                               // Since the check is against 10, the eleventh non-forced reset
                               // after the counter was last zeroed pops up a message, deactivates
                               // inspection and starts counting from 0 again.
                               this.m_ResetCounter++;
                               if (this.m_ResetCounter > 10)
                               {
                                       // something seems to be wrong on our averaging implementation! 
                                       // disable inspection and reset counter
                                       this.m_ResetCounter = 0;
                                       StatusMessageService.PopupMessage(UserMessages.AVERAGING_STOPPED);
                                       TubeScanMain.Instance.DeactivateInspection("Averaging not possible");
                               }
                       }
					}
				}

				// reset averaging buffer
				this.m_imageCount = 0;
                               // Clearing m_CalculationCount along with the image count means the
                               // next CalculateBuffers runs only after new images arrive or the
                               // edge mode differs.
                               this.m_CalculationCount = 0;
                               this.m_Stopwatch.Reset();
                               this.m_RepeatCounterStart = 0;
                               this.m_RepeatCounterStop = 0;

				// Raised for every reset that passes the first check, even before any buffers
				// exist.
				ProcessReset();
			}
		}

		/// <summary>
		/// Folds one image into the run. It returns true only when the run was already complete on
		/// entry; the call that completes the run returns false after raising ProcessFinished.
		/// Exceptions are logged with buffer geometry and rethrown.
		/// </summary>
		public bool AddImage(TubeContracts.Inspection.IRepeatSettings repeatSettings, ExclusiveNativeBuffer aaInBuffer,
			Point offsetVector)
		{
                       var inspSettings = repeatSettings[SettingsType.Inspection] as IInspectionSettings;

                       // With subsampling on, the image is first reduced into a shared tsMemory
                       // buffer by the horizontal and vertical factors, and every later step works
                       // on that reduced copy.
                       var bufferToInspect
                               = inspSettings.SubsamplingIsEnabled ? tsMemory.Instance.mReferenceAveragingCloneDownsampled : aaInBuffer;

                       if (inspSettings.SubsamplingIsEnabled)
                               ExclusiveNativeBuffer.CloneData(aaInBuffer, bufferToInspect, inspSettings.SubsamplingHorizontal, inspSettings.SubsamplingVertical);

                       // restart averaging if dimension changes
                       if (BufferSizeChanged(bufferToInspect))
                               Reset(true);

                       // Started before the try so the finally stops it on every exit, the early
                       // returns included.
                       this.m_Stopwatch.Start();
			try
			{
                               // Snapshot of the count; the compare-exchange at the end only
                               // commits if nothing reset or advanced the count while this image
                               // was being processed.
                               var imageCount = this.m_imageCount;

                               if (imageCount >= this.m_AveragingSettings.RepeatCount)
                                       return true;

                               // Allocates buffers on the first call or after a size change; the
                               // original size comes from the caller's buffer, not the subsampled
                               // one.
                               InitBuffers(bufferToInspect, new Size(aaInBuffer.ColumnsInUse, aaInBuffer.RowsInUse));

                               // The first image of a run records the starting repeat and seeds
                               // the min, max and feature buffers before anything is combined into
                               // them.
                               if (imageCount == 0)
                               {
                                       m_RepeatCounterStart = this.m_RollCounter.RepeatIndex;
                                       PrefillBuffers();
                               }

                               if (imageCount >= this.m_AveragingSettings.RepeatCount)
                                       return false;

                               // Debug mode saves each input into a folder named after the
                               // starting repeat; the first image of a run deletes a folder left
                               // by an earlier run with the same start, ignoring failures.
                               if (this.m_AveragingSettings.GenerateAveragingDebugImages)
				{
                                       string dstRollMapFolder = Path.Combine(Directories.PathDebug, $"Averaging_{m_RepeatCounterStart}");
                                       if (imageCount == 0 && Directory.Exists(dstRollMapFolder))
                                       {
                                               try
                                               {
                                                       Directory.Delete(dstRollMapFolder, true);
                                               }
                                               catch
                                               {
                                                       // best effort to get rid of old debug images
                                               }
                                       }

                                       Directory.CreateDirectory(dstRollMapFolder);

                                       bufferToInspect
                                               .ToBitmap()
                                               .Save(Path.Combine(dstRollMapFolder, $"Input_{imageCount}.bmp"));
                               }

                               // The progress message gets the 1-based number of this image
                               // (imageCount + 1) and RepeatCount.
                               StatusMessageService.SetText(string.Format(UserMessages.AVERAGING_COUNT, imageCount + 1, this.m_AveragingSettings.RepeatCount), 5);

                               // Updated for every image, so the log names the last repeat that
                               // went into the average.
                               this.m_RepeatCounterStop = this.m_RollCounter.RepeatIndex;
                                       
                               // Calculate minimum buffers
                               PixelOperation(bufferToInspect, m_MinBuffer, offsetVector, Min);

                               // Calculate maximum buffers
                               PixelOperation(bufferToInspect, m_MaxBuffer, offsetVector, Max);
                                       
                               // Mapping the feature map used for splitcolor minmax detection
                               if (this.m_AveragingSettings.AveragingMapAll 
                                       || imageCount == 0)
                               {
                                       // Edges are added from every image when AveragingMapAll is
                                       // set, otherwise only from the first image of the run.
                                       tsProductionData.Instance.CannyFeatureDetector.AddDetectedCannyEdges(
                                               bufferToInspect,
                                               m_FeatureMapByte, m_FeatureMapDWord, m_FeatureMapBuffer, offsetVector);
                               }

                               // Atomic increment that applies only if the count still equals the
                               // snapshot; if a reset from a settings change or another caller
                               // changed it meanwhile, this image went into buffers whose run was
                               // restarted, so the run is reset again instead of counted.
                               if (imageCount != Interlocked.CompareExchange(ref this.m_imageCount, imageCount + 1, imageCount))
                               {
                                       Reset(true);
                               }
                               else if (imageCount + 1 >= this.m_AveragingSettings.RepeatCount)
                               {
                                       // Example: with RepeatCount 5 and snapshot 4 the count
                                       // becomes 5, so the buffers are calculated here and
                                       // ProcessFinished is raised, while this call still returns
                                       // false.
                                       StatusMessageService.SetText(UserMessages.AVERAGING_DONE, 3);
                                       log.Info("Averaging was done from repeat {0} to repeat {1}", m_RepeatCounterStart, m_RepeatCounterStop);
                                       CalculateBuffers(repeatSettings);
                                       ProcessFinished();
                               }
			}
			catch (Exception e)
			{
				// Logs the circular geometry of the input (row count as mask + 1), the feature map
				// layout and the offset so row or column access problems can be traced, then
				// rethrows.
				log.Error(e, "Averaging Exception: InBuffer: Stride=" + bufferToInspect.Stride + " TopLine=" + bufferToInspect.TopLine + 
				          ", Rows=" + (bufferToInspect.CircularRowsMask + 1) + ", " + bufferToInspect.ToString() + 
				          "; FeatureMap: Stride=" + m_FeatureMapByte.Stride + ", " + m_FeatureMapByte.ToString() +
				          ", Offset=(" + offsetVector.X + "," + offsetVector.Y + ")");
				throw;
			}
			finally
			{
				this.m_Stopwatch.Stop();
			}

			return false;
		}

		/// <summary>
		/// Reallocates all twelve buffers when width or height differs and resyncs their in-use
		/// area when the input's used columns or rows differ; either case forces a reset because
		/// the existing content no longer matches.
		/// </summary>
		private void InitBuffers(ExclusiveNativeBuffer templateBuffer, Size origSize)
		{
			var width = templateBuffer.Width;
			var height = templateBuffer.Height;
			var reset = false;

			// The null test covers the first call; because the buffers are created together, a
			// non-null m_MinBuffer means all twelve exist and can be disposed.
			if (m_MinBuffer == null || m_MinBuffer.Width != width || m_MinBuffer.Height != height)
			{
				if (m_MinBuffer != null)
				{
					m_MinBuffer.Dispose();
					m_MaxBuffer.Dispose();
					m_GrRGBMin.Dispose();
					m_GrRGBMax.Dispose();
					m_Tmp.Dispose();
					m_FeatureMapByte.Dispose();
					m_FeatureMapDWord.Dispose();
					m_FeatureMapBuffer.Dispose();
					m_AvgBuffer.Dispose();
					m_GrRGBAvg.Dispose();
					m_GrRGBTempMax.Dispose();
					m_GrRGBTempMin.Dispose();
				}

				this.m_Tmp = new ExclusiveNativeBuffer("m_Tmp", width, height);
				m_GrRGBTempMax = new ExclusiveNativeBufferGrRGBTuple("m_GrRGBTempMax", width, height);
				m_GrRGBTempMin = new ExclusiveNativeBufferGrRGBTuple("m_GrRGBTempMin", width, height);
				this.m_AvgBuffer = new ExclusiveNativeBuffer("m_AvgBuffer", width, height);

				this.m_MinBuffer = new ExclusiveNativeBuffer("m_MinBuffer", width, height);
				this.m_MaxBuffer = new ExclusiveNativeBuffer("m_MaxBuffer", width, height);

				this.m_FeatureMapByte = new ExclusiveNativeBuffer("m_FeatureMapByte", width, height);
				this.m_FeatureMapDWord = new ExclusiveNativeBuffer("m_FeatureMapDWord", width, height);
				this.m_FeatureMapBuffer = new ExclusiveNativeBuffer("m_FeatureMapBuffer", width, height);

				m_GrRGBMin = new ExclusiveNativeBufferGrRGBTuple("m_GrRGBMin", width, height);
				m_GrRGBMax = new ExclusiveNativeBufferGrRGBTuple("m_GrRGBMax", width, height);
				m_GrRGBAvg = new ExclusiveNativeBufferGrRGBTuple("m_GrRGBAvg", width, height);

				// Recorded on both reallocation and in-use change, so Upsample always scales to
				// the latest input size.
				m_OriginalSize = origSize;

				reset = true;
			}

			// Every buffer, the Gr/RGB tuples included, takes the template's in-use region, so the
			// per-plane and 32-bit loops all cover the same pixels.
			if (m_MinBuffer.ColumnsInUse != templateBuffer.ColumnsInUse || m_MinBuffer.RowsInUse != templateBuffer.RowsInUse)
			{
				m_GrRGBMin.ColumnsInUse = m_GrRGBMax.ColumnsInUse =
				m_MaxBuffer.ColumnsInUse = m_MinBuffer.ColumnsInUse = m_Tmp.ColumnsInUse =
				m_FeatureMapByte.ColumnsInUse = m_FeatureMapDWord.ColumnsInUse = m_FeatureMapBuffer.ColumnsInUse =
				m_GrRGBAvg.ColumnsInUse = m_AvgBuffer.ColumnsInUse = 
				m_GrRGBTempMin.ColumnsInUse = m_GrRGBTempMax.ColumnsInUse = templateBuffer.ColumnsInUse;

				m_GrRGBMin.RowsInUse = m_GrRGBMax.RowsInUse =
				m_MaxBuffer.RowsInUse = m_MinBuffer.RowsInUse = m_Tmp.RowsInUse =
				m_FeatureMapByte.RowsInUse = m_FeatureMapDWord.RowsInUse = m_FeatureMapBuffer.RowsInUse =
				m_GrRGBAvg.RowsInUse = m_AvgBuffer.RowsInUse =
				m_GrRGBTempMin.RowsInUse = m_GrRGBTempMax.RowsInUse = templateBuffer.RowsInUse;

				m_OriginalSize = origSize;

				reset = true;
			}

			// Reset(true) clears the count and raises ProcessReset; in AddImage the same size
			// change has already caused a reset through BufferSizeChanged, so the count is 0 both
			// before and after.
			if (reset)
				Reset(true);
		}


                /// <summary>
                /// True when no buffers exist or the input differs in allocated size or in-use
                /// area; it checks the same four dimensions InitBuffers reacts to.
                /// </summary>
                private bool BufferSizeChanged(ExclusiveNativeBuffer buf)
        {
                return m_MinBuffer == null
                        || m_MinBuffer.Width != buf.Width
                        || m_MinBuffer.Height != buf.Height
                        || m_MinBuffer.ColumnsInUse != buf.ColumnsInUse
                        || m_MinBuffer.RowsInUse != buf.RowsInUse;
        }

        /// <summary>
        /// Seeds a run: min at 0xff and max at 0x00 as the starting values the first Min and Max
        /// pass compares against, and the byte feature map at 0xff before edges are added.
        /// </summary>
        private void PrefillBuffers()
		{
			this.m_MinBuffer.Fill(0xff);
			this.m_MaxBuffer.Fill(0x00);
			this.m_FeatureMapByte.Fill(0xff);
		}

                /// <summary>
                /// Public entry that rebuilds the derived buffers; it does nothing unless averaging
                /// is enabled in the given repeat settings and the run is complete.
                /// </summary>
                public void GenerateMinMaxImages(TubeContracts.Inspection.IRepeatSettings repeatSettings)
                {
                        if ((repeatSettings[SettingsType.Averaging] as IAveragingSettings).Enabled)
                        {
                                if (this.Ready)
                                {
                                        CalculateBuffers(repeatSettings);
                                }
                        }
                }

                /// <summary>
                /// Recalculates min and max reference buffers if there is a new image which is not already added.
                /// </summary>
                private void CalculateBuffers(TubeContracts.Inspection.IRepeatSettings repeatSettings)
                {
                        // settings
                        IInspectionSettings inspSet = repeatSettings[SettingsType.Inspection] as IInspectionSettings;
                        ILightInspectionSetting lightSet = repeatSettings[SettingsType.HRLightInspection] as ILightInspectionSetting;
                        IColorInspectionSetting colorSet = repeatSettings[SettingsType.HRColorInspection] as IColorInspectionSetting;
                        IAveragingSettings avgSet = repeatSettings[SettingsType.Averaging] as IAveragingSettings;

                // Recalculation needs either images not yet processed or a change of edge-tolerant
                // mode, which alters the plane layout; otherwise the existing results stay as they
                // are.
                bool edgeTolerantBuffers = inspSet.EdgeTolerantMode;

                //recalculate min and max buffers if there is a new image which is not already processed
                if ((this.m_imageCount > 0 && this.m_CalculationCount < this.m_imageCount)
                    || m_edgeTolerantBuffers != edgeTolerantBuffers)
                {
                        // Logs the time accumulated in AddImage, then restarts the stopwatch so
                        // the later trace measures only the splitting below.
                        log.Trace("Averaging over {1} images took {0}ms", this.m_Stopwatch.ElapsedMilliseconds, m_imageCount);
                        this.m_Stopwatch.Restart();

                        this.m_edgeTolerantBuffers = edgeTolerantBuffers;

                        // The average comes from the running extremes, and the byte feature map is
                        // widened to 32-bit gray so the non edge-tolerant blur can take it.
                        Avg(this.m_MinBuffer, this.m_MaxBuffer, this.m_AvgBuffer);
                        m_FeatureMapByte.CopyTo32Gray(m_FeatureMapDWord);

                        // Edge-tolerant mode builds only gray and green planes; the other branch
                        // builds gray, red, green and blue.
                        if (m_edgeTolerantBuffers)
                        {
                                // Fine match calculation with dilation and erosion split color
                                if (inspSet.EnableBlurring)
                                {
                                        // Each source is blurred 3x3 into m_Tmp, or copied there
                                        // unblurred, so the running min, max and average buffers
                                        // stay unchanged for the diffs and later recalculations.
                                        TubeSpeedAlgorithms.nqAlgorithms.fastBlur3x3BGRA(m_MinBuffer, m_Tmp);
                                }
                                else
                                {
                                        ExclusiveNativeBuffer.CloneData(m_MinBuffer, m_Tmp);
                                }
                                // Min pass: m_Tmp holding the running minimum goes in with
                                // m_GrRGBMin in the first result position and m_GrRGBAvg in the
                                // second; the max pass below swaps them, so m_GrRGBAvg gets its
                                // final content from the split that follows both.
                                TubeScanMain.Instance.m_RepeatInspection.FineInspection.ProfiledGrGCreateMinMaxSigned(
                                        repeatSettings,
                                        null,
                                        m_Tmp,
                                        m_GrRGBMin,
                                        m_GrRGBAvg,
                                        m_GrRGBTempMin,
                                        m_GrRGBTempMax,
                                        avgSet.ErosionSize, avgSet.ErosionSize,
                                        avgSet.DilationSize, avgSet.DilationSize,
                                        lightSet.LightToleranceRed,
                                        lightSet.LightToleranceGreen,
                                        colorSet.ColorToleranceRed,
                                        colorSet.ColorToleranceGreen
                                        );

                                if (inspSet.EnableBlurring)
                                {
                                        TubeSpeedAlgorithms.nqAlgorithms.fastBlur3x3BGRA(m_MaxBuffer, m_Tmp);
                                }
                                else
                                {
                                        ExclusiveNativeBuffer.CloneData(m_MaxBuffer, m_Tmp);
                                }
                                TubeScanMain.Instance.m_RepeatInspection.FineInspection.ProfiledGrGCreateMinMaxSigned(
                                        repeatSettings,
                                        null,
                                        m_Tmp,
                                        m_GrRGBAvg,
                                        m_GrRGBMax,
                                        m_GrRGBTempMin,
                                        m_GrRGBTempMax,
                                        avgSet.ErosionSize, avgSet.ErosionSize,
                                        avgSet.DilationSize, avgSet.DilationSize,
                                        lightSet.LightToleranceRed,
                                        lightSet.LightToleranceGreen,
                                        colorSet.ColorToleranceRed,
                                        colorSet.ColorToleranceGreen
                                        );

                                if (inspSet.EnableBlurring)
                                {
                                        TubeSpeedAlgorithms.nqAlgorithms.fastBlur3x3BGRA(m_AvgBuffer, m_Tmp);
                                }
                                else
                                {
                                        ExclusiveNativeBuffer.CloneData(m_AvgBuffer, m_Tmp);
                                }
                                // Splits the blurred or copied average into signed gray and green
                                // planes using the configured RGB-to-gray weights; it must run
                                // after both min/max calls because they also receive m_GrRGBAvg.
                                TubeSpeedAlgorithms.nqAlgorithms.fastBGRASplitToGrGSignedByte(
                                        m_Tmp,
                                        m_GrRGBAvg,
                                        inspSet.RGB_to_Grayscale_WeightForRedChannel,
                                        inspSet.RGB_to_Grayscale_WeightForGreenChannel,
                                        inspSet.RGB_to_Grayscale_WeightForBlueChannel);

                                // these buffers are not needed, set empty to render them unusable
                                m_GrRGBAvg.B.ColumnsInUse = m_GrRGBMax.B.ColumnsInUse = m_GrRGBMin.B.ColumnsInUse =
                                m_GrRGBAvg.R.ColumnsInUse = m_GrRGBMax.R.ColumnsInUse = m_GrRGBMin.R.ColumnsInUse = 0;
                                // Zeroing the in-use size of the red and blue planes, which this
                                // mode does not build, makes loops over them cover no pixels;
                                // CalculateMinDiff and CalculateMaxDiff compare only G and Gray in
                                // this mode.
                                m_GrRGBAvg.B.RowsInUse = m_GrRGBMax.B.RowsInUse = m_GrRGBMin.B.RowsInUse =
                                m_GrRGBAvg.R.RowsInUse = m_GrRGBMax.R.RowsInUse = m_GrRGBMin.R.RowsInUse = 0;
                        }
                        else
                        {
                                // Fine match calculation with dilation and erosion BGR
                                if (inspSet.EnableBlurring)
                                {
                                        // Here the widened feature map is passed to the blur
                                        // together with the source; without blurring the source is
                                        // copied as in the other branch.
                                        TubeSpeedAlgorithms.nqAlgorithms.fastBlur3x3BGRAWithAndMap(m_FeatureMapDWord, m_MinBuffer, m_Tmp);
                                }
                                else
                                {
                                        ExclusiveNativeBuffer.CloneData(m_MinBuffer, m_Tmp);
                                }
                                // Same min-then-max order as the edge-tolerant branch, with four
                                // tolerances each for light and color (gray, red, green, blue).
                                TubeScanMain.Instance.m_RepeatInspection.FineInspection.ProfiledGrRGBCreateMinMaxSigned(
                                        repeatSettings,
                                        null,
                                        m_Tmp,
                                        m_GrRGBMin,
                                        m_GrRGBAvg,
                                        m_GrRGBTempMin,
                                        m_GrRGBTempMax,
                                        avgSet.ErosionSize, avgSet.ErosionSize,
                                        avgSet.DilationSize, avgSet.DilationSize,
                                        lightSet.LightToleranceGray,
                                        lightSet.LightToleranceRed,
                                        lightSet.LightToleranceGreen,
                                        lightSet.LightToleranceBlue,
                                        colorSet.ColorToleranceGray,
                                        colorSet.ColorToleranceRed,
                                        colorSet.ColorToleranceGreen,
                                        colorSet.ColorToleranceBlue
                                        );

                                if (inspSet.EnableBlurring)
                                {
                                        TubeSpeedAlgorithms.nqAlgorithms.fastBlur3x3BGRAWithAndMap(m_FeatureMapDWord, m_MaxBuffer, m_Tmp);
                                }
                                else
                                {
                                        ExclusiveNativeBuffer.CloneData(m_MaxBuffer, m_Tmp);
                                }
                                TubeScanMain.Instance.m_RepeatInspection.FineInspection.ProfiledGrRGBCreateMinMaxSigned(
                                        repeatSettings,
                                        null,
                                        m_Tmp,
                                        m_GrRGBAvg,
                                        m_GrRGBMax,
                                        m_GrRGBTempMin,
                                        m_GrRGBTempMax,
                                        avgSet.ErosionSize, avgSet.ErosionSize,
                                        avgSet.DilationSize, avgSet.DilationSize,
                                        lightSet.LightToleranceGray,
                                        lightSet.LightToleranceRed,
                                        lightSet.LightToleranceGreen,
                                        lightSet.LightToleranceBlue,
                                        colorSet.ColorToleranceGray,
                                        colorSet.ColorToleranceRed,
                                        colorSet.ColorToleranceGreen,
                                        colorSet.ColorToleranceBlue
                                        );

                                if (inspSet.EnableBlurring)
                                {
                                        TubeSpeedAlgorithms.nqAlgorithms.fastBlur3x3BGRAWithAndMap(m_FeatureMapDWord, m_AvgBuffer, m_Tmp);
                                }
                                else
                                {
                                        ExclusiveNativeBuffer.CloneData(m_AvgBuffer, m_Tmp);
                                }
                                // Splits the average into all four signed planes.
                                TubeSpeedAlgorithms.nqAlgorithms.fastBGRASplitToGrBGRSignedByte(
                                        m_Tmp,
                                        m_GrRGBAvg,
                                        inspSet.RGB_to_Grayscale_WeightForRedChannel,
                                        inspSet.RGB_to_Grayscale_WeightForGreenChannel,
                                        inspSet.RGB_to_Grayscale_WeightForBlueChannel);
                        }

                        // When text inspection is active, its own tolerances rebuild m_GrRGBMin
                        // and m_GrRGBMax from a tsMemory reference clone, blurred copy or not as
                        // the text settings choose, overwriting the averaging results computed
                        // above.
                        TextInspectionControl inspectTxt = TextInspectionControl.Instance;

                        if (inspectTxt.IsActive)
                        {
                                var tmpTextMin = inspectTxt.ApplyBlurring ? tsMemory.Instance.mReferenceCloneCopy : tsMemory.Instance.mReferenceClone;
                                if (m_edgeTolerantBuffers)
                                {
                                        TubeScanMain.Instance.m_RepeatInspection.FineInspection.ProfiledGrGCreateMinMaxSigned(
                                                repeatSettings,
                                                null,
                                                tmpTextMin,
                                                m_GrRGBMin,
                                                m_GrRGBMax,
                                                tsMemory.Instance.mMinRefGrRGBTmp,
                                                tsMemory.Instance.mMaxRefGrRGBTmp,
                                                inspectTxt.Settings.LightTolerances.Red,
                                                inspectTxt.Settings.LightTolerances.Green,
                                                inspectTxt.Settings.ColorTolerances.Red,
                                                inspectTxt.Settings.ColorTolerances.Green);
                                }
                                else
                                {
                                        TubeScanMain.Instance.m_RepeatInspection.FineInspection.ProfiledGrRGBCreateMinMaxSigned(
                                                repeatSettings,
                                                null,
                                                tmpTextMin,
                                                m_GrRGBMin,
                                                m_GrRGBMax,
                                                tsMemory.Instance.mMinRefGrRGBTmp,
                                                tsMemory.Instance.mMaxRefGrRGBTmp,
                                                inspectTxt.Settings.LightTolerances.Gray,
                                                inspectTxt.Settings.LightTolerances.Red,
                                                inspectTxt.Settings.LightTolerances.Green,
                                                inspectTxt.Settings.LightTolerances.Blue,
                                                inspectTxt.Settings.ColorTolerances.Gray,
                                                inspectTxt.Settings.ColorTolerances.Red,
                                                inspectTxt.Settings.ColorTolerances.Green,
                                                inspectTxt.Settings.ColorTolerances.Blue);
                                }
                        }

                        // Texture inspection does the same with its settings and passes itself
                        // along; if both are active, texture runs last and its min/max planes
                        // remain.
                        TextureInspectionControl inspectTex = TextureInspectionControl.Instance;
                        if (inspectTex.IsActive)
                        {
                                var tmpTextureMin = inspectTex.ApplyBlurring ? tsMemory.Instance.mReferenceCloneCopy : tsMemory.Instance.mReferenceClone;
                                if (m_edgeTolerantBuffers)
                                {
                                        TubeScanMain.Instance.m_RepeatInspection.FineInspection.ProfiledGrGCreateMinMaxSigned(
                                                repeatSettings,
                                                inspectTex,
                                                null,
                                                tmpTextureMin,
                                                m_GrRGBMin,
                                                m_GrRGBMax,
                                                tsMemory.Instance.mMinRefGrRGBTmp,
                                                tsMemory.Instance.mMaxRefGrRGBTmp,
                                                inspectTex.Settings.LightTolerances.Red,
                                                inspectTex.Settings.LightTolerances.Green,
                                                inspectTex.Settings.ColorTolerances.Red,
                                                inspectTex.Settings.ColorTolerances.Green);
                                }
                                else
                                {
                                        TubeScanMain.Instance.m_RepeatInspection.FineInspection.ProfiledGrRGBCreateMinMaxSigned(
                                                repeatSettings,
                                                inspectTex,
                                                null,
                                                tmpTextureMin,
                                                m_GrRGBMin,
                                                m_GrRGBMax,
                                                tsMemory.Instance.mMinRefGrRGBTmp,
                                                tsMemory.Instance.mMaxRefGrRGBTmp,
                                                inspectTex.Settings.LightTolerances.Gray,
                                                inspectTex.Settings.LightTolerances.Red,
                                                inspectTex.Settings.LightTolerances.Green,
                                                inspectTex.Settings.LightTolerances.Blue,
                                                inspectTex.Settings.ColorTolerances.Gray,
                                                inspectTex.Settings.ColorTolerances.Red,
                                                inspectTex.Settings.ColorTolerances.Green,
                                                inspectTex.Settings.ColorTolerances.Blue);
                                }
                        }

                        // Marks every current image as processed, so GenerateMinMaxImages skips
                        // the work until new images arrive or the mode flips.
                        this.m_CalculationCount = this.m_imageCount;

                        log.Trace("Buffer splitting took {0}ms", m_Stopwatch.ElapsedMilliseconds);

                        // Debug mode writes the Gr/RGB planes, both feature maps and, when
                        // present, the current reference selection next to the input images saved
                        // by AddImage.
                        if (avgSet.GenerateAveragingDebugImages)
                                {
                                        var tempPath = Path.Combine(Directories.PathDebug, $"Averaging_{m_RepeatCounterStart}");
                                        Directory.CreateDirectory(tempPath);

                                        nqUtilities.SaveMultichannelColorBuffers(m_GrRGBMax, tempPath, @"AveragingMaxRef{0}.bmp");
                                        nqUtilities.SaveMultichannelColorBuffers(m_GrRGBMin, tempPath, @"AveragingMinRef{0}.bmp");
                                        nqUtilities.SaveMultichannelColorBuffers(m_GrRGBAvg, tempPath, @"AveragingAvgRef{0}.bmp");

                                        this.m_FeatureMapDWord.ToBitmap().Save(Path.Combine(tempPath, "AveragingFeatureMapDWord.bmp"));
                                        this.m_FeatureMapByte.AsGrayscaleToBitmap().Save(Path.Combine(tempPath, "AveragingFeatureMapByte.bmp"));

                                        var referenceSelectionInfo = ReferenceImageService.ReferenceImageInfo;
                                        if (!referenceSelectionInfo.IsEmpty)
                                        {
                                                referenceSelectionInfo.CurrentSelection
                                                        .ToBitmap(referenceSelectionInfo.ColumnsInUse, referenceSelectionInfo.RowsInUse)
                                                        .Save(Path.Combine(tempPath, "Reference.bmp"));
                                        }
                                }
                        }
        }

        /// <summary>
        /// Builds an overlay of pixels where the averaged minimum lies below tsMemory's minimum
        /// reference: per-plane differences keep their per-pixel maximum in m_Tmp, then get colored
        /// and scaled back to full size.
        /// </summary>
        public Bitmap CalculateMinDiff()
		{
			this.m_Tmp.Fill(0);
			// Only the planes built in the current mode are compared; red and blue were emptied in
			// edge-tolerant mode.
			if (m_edgeTolerantBuffers)
			{
				GetMaxDefectDiff(m_GrRGBMin.G, tsMemory.Instance.MinRefGrRGB.G, this.m_Tmp);
				GetMaxDefectDiff(m_GrRGBMin.Gray, tsMemory.Instance.MinRefGrRGB.Gray, this.m_Tmp);
			}
			else
			{
				GetMaxDefectDiff(m_GrRGBMin.R, tsMemory.Instance.MinRefGrRGB.R, this.m_Tmp);
				GetMaxDefectDiff(m_GrRGBMin.G, tsMemory.Instance.MinRefGrRGB.G, this.m_Tmp);
				GetMaxDefectDiff(m_GrRGBMin.B, tsMemory.Instance.MinRefGrRGB.B, this.m_Tmp);
				GetMaxDefectDiff(m_GrRGBMin.Gray, tsMemory.Instance.MinRefGrRGB.Gray, this.m_Tmp);
			}
			// Colorize works on a clone of m_Tmp, so the difference bytes stay in m_Tmp until the
			// next diff call.
			var retStruktur = this.Upsample(this.Colorize(this.m_AveragingSettings.MinOverlayColor.ToArgb()));

			return retStruktur;
		}

		/// <summary>
		/// Mirror of CalculateMinDiff with the arguments swapped, so it marks pixels where the
		/// averaged maximum exceeds the reference maximum.
		/// </summary>
		public Bitmap CalculateMaxDiff()
		{
			this.m_Tmp.Fill(0);
			if (m_edgeTolerantBuffers)
			{
				GetMaxDefectDiff(tsMemory.Instance.MaxRefGrRGB.G, m_GrRGBMax.G, this.m_Tmp);
				GetMaxDefectDiff(tsMemory.Instance.MaxRefGrRGB.Gray, m_GrRGBMax.Gray, this.m_Tmp);
			}
			else
			{
				GetMaxDefectDiff(tsMemory.Instance.MaxRefGrRGB.R, m_GrRGBMax.R, this.m_Tmp);
				GetMaxDefectDiff(tsMemory.Instance.MaxRefGrRGB.G, m_GrRGBMax.G, this.m_Tmp);
				GetMaxDefectDiff(tsMemory.Instance.MaxRefGrRGB.B, m_GrRGBMax.B, this.m_Tmp);
				GetMaxDefectDiff(tsMemory.Instance.MaxRefGrRGB.Gray, m_GrRGBMax.Gray, this.m_Tmp);
			}
			var retStruktur = this.Upsample(this.Colorize(this.m_AveragingSettings.MaxOverlayColor.ToArgb()));

			return retStruktur;
		}

		/// <summary>
		/// Gets the min and/or max averaging difference as an image for the UI.
		/// </summary>
		/// <param name="drawBackground">if set to <c>true</c> [draw background].</param>
		/// <param name="min">if set to <c>true</c> [minimum].</param>
		/// <param name="max">if set to <c>true</c> [maximum].</param>
		/// <returns>Returns an image with differences for minimum, maximum or both on the background color.</returns>
		public ExclusiveNativeBuffer DrawAveragingOverlay(bool drawBackground, bool min, bool max, Rectangle? area = null)
		{
			// Returns null unless a reference image exists, the run is complete and averaging is
			// active, and also when drawing fails.
			var referenceImage = ReferenceImageService.ReferenceImage;

			if (referenceImage != null && this.Ready && this.m_AveragingSettings.Active)
			{
				// Overlays are clipped to the in-use area of the reference image, which is also
				// where they are drawn and where the background is filled.
				var rect = new Rectangle(0, 0, referenceImage.ColumnsInUse, referenceImage.RowsInUse);
				try
				{
					var bmp = referenceImage.ToBitmap();
					using (Graphics graph = Graphics.FromImage(bmp))
					{
						// The background only replaces the image when at least one overlay is
						// requested.
						if (drawBackground && (min || max))
						{
							graph.FillRectangle(new SolidBrush(this.m_AveragingSettings.BackgroundColor), rect);
						}
						// Max is drawn before min, so where both mark a pixel the min color is
						// blended on top.
						if (max)
						{
							using (var diffMax = this.CalculateMaxDiff())
							using (var bmpMax = diffMax.Clone(rect, PixelFormat.Format32bppArgb))
							{
								graph.DrawImage(bmpMax, rect.Location);
							}
						}
                                               if (min)
                                               {
                                                       using (var diffMin = this.CalculateMinDiff())
                                                       using (var bmpMin = diffMin.Clone(rect, PixelFormat.Format32bppArgb))
                                                       {
                                                               graph.DrawImage(bmpMin, rect.Location);
                                                       }
                                               }
                                       }
                                       // Optional crop to the requested area; the uncropped bitmap
                                       // is disposed after cloning.
                                       if (area.HasValue)
                                       {
                                               var oldBmp = bmp;
                                               bmp = oldBmp.Clone(area.Value, oldBmp.PixelFormat);
                                               oldBmp.Dispose();
                                       }
                                       // The bitmap is turned into a native buffer and disposed;
                                       // the caller receives the new buffer.
                                       var result = ExclusiveNativeBuffer.CreateFromBitmap(bmp);
                                       bmp.Dispose();
                                       return result;
                               }
                               catch (Exception ex)
				{
					// Drawing errors are logged with the rectangle size and swallowed, so the UI
					// gets null instead of an exception.
					log.Warn(ex, "Issue #665 catched here, since not reproducible. Width={0}, Height={1}", rect.Width, rect.Height);
				}
			}

			return null;
		}

		/// <summary>
		/// Scales the colored overlay back to the pre-subsampling size by nearest-neighbour
		/// replication with the global inspection settings' factors; without subsampling it
		/// converts directly.
		/// </summary>
		private Bitmap Upsample(ExclusiveNativeBuffer buf)
		{
                       if(m_InspectionSettings.SubsamplingIsEnabled)
                       {
                               var upscaledBuffer = new ExclusiveNativeBuffer("Upsample", m_OriginalSize.Width, m_OriginalSize.Height);
                               upscaledBuffer.UpsampleNN(buf, 0, m_InspectionSettings.SubsamplingHorizontal, m_InspectionSettings.SubsamplingVertical);
                               upscaledBuffer.ColumnsInUse = m_OriginalSize.Width;
                               upscaledBuffer.RowsInUse = m_OriginalSize.Height;
                               return upscaledBuffer.ToBitmap(false, null, null, true);
                       }
                       else
                       {
                               return buf.ToBitmap(false, null, null, true);
                       }
               }

		/// <summary>
		/// Turns m_Tmp's per-pixel difference bytes into an ARGB overlay: the given color's RGB
		/// with the scaled difference as alpha, and fully transparent where the difference is zero.
		/// </summary>
		public unsafe ExclusiveNativeBuffer Colorize(int color)
		{
			// Strip the alpha channel of the color, it is replaced by the difference
			color &= 0x00ffffff;

			// Clone, to preserve m_Tmp for overlay requests, and then map the difference to the alpha channel
			var cData = this.m_Tmp.CloneEmpty();
			this.m_Tmp.CopyTo32Gray(cData);

			int width = this.m_Tmp.ColumnsInUse;
			int height = this.m_Tmp.RowsInUse;

			double factor = this.m_AveragingSettings.DifferenceAmplificationFactor;

			var ptr = cData.MemoryPtr;
			unsafe
			{
				// Row step in uint units comes from m_Tmp and is used to walk cData, which
				// CloneEmpty made from m_Tmp; the outer loop, named w, walks rows and the inner
				// one, named h, walks columns.
				var iStrideIn = this.m_Tmp.Stride / sizeof(uint);

				for (int w = 0; w < height; w++)
				{
					var GoldenLine = iStrideIn * w;
					uint* linePtr = ((uint*)(ptr.ToPointer()) + GoldenLine);
					
					for (int h = 0; h < width; h++)
					{
						// Only the low byte of the widened gray pixel carries the difference.
						var difference = (uint)(linePtr[h] & 0xff);
						if (difference > 0)
						{
							// Example: difference 40 with factor 3.0 gives alpha 120; difference
							// 100 gives 300, clamped to 255. A factor below 1 can round a small
							// difference down to alpha 0 while the color is still written.
							var maxDef = (double)difference * factor;
							if (maxDef > 0xff)
								difference = 0xff;
							else
								difference = (uint)maxDef;

							// Color, Alpha
							linePtr[h] = ((uint)color) | (difference << 24);
						}
						else
						{
							linePtr[h] = 0;
						}
					}
				}
			}

			return cData;
		}

		/// <summary>
		/// Find the maximum difference between two grayscale-buffers
		/// 
		/// Provides the overlay with the maximum difference per pixel
		/// 
		/// </summary>
		public unsafe byte GetMaxDefectDiff(ExclusiveNativeBuffer aMin, ExclusiveNativeBuffer aMax, ExclusiveNativeBuffer aDest)
		{
			// All three buffers are addressed with aMin's in-use size and stride, so they must
			// share that layout.
			var width = aMin.ColumnsInUse;
			var height = aMin.RowsInUse;

			byte maxDiff = 0;

			IntPtr pMinMax = aMin.MemoryPtr;
			IntPtr pMaxMax = aMax.MemoryPtr;
			IntPtr pDest = aDest.MemoryPtr;

			var iStride = aMin.Stride;

			for (int h = 0; h < height; h++)
			{
				long line = iStride * h;
				byte* pLineMin = ((byte*)pMinMax.ToPointer() + line);
				byte* pLineMax = ((byte*)pMaxMax.ToPointer() + line);

				byte* pLineDest = ((byte*)pDest.ToPointer() + line);

				for (int w = 0; w < width; w++)
				{
					// Adding 128 modulo 256 maps signed bytes -128..127 onto 0..255 in the same
					// order. Example: min -10 (0xF6) becomes 118 and max 10 becomes 138, a
					// difference of 20.
					var min = (pLineMin[w] + 128) & 0xff;
					var max = (pLineMax[w] + 128) & 0xff;

					// Pixels where max is not above min leave aDest unchanged, so the destination
					// keeps the largest difference from earlier calls on the same buffer.
					if(max > min)
					{
						// 128 is the base value for min and max, since signed bytes range from -128..127 and are adapted to 0..255
						byte diff = (byte)(max - min);
					
						// store the maximum per pixel
						if (pLineDest[w] < diff)
							pLineDest[w] = diff;

						// if maximum is greater than current maximum, update
						if (pLineDest[w] > maxDiff)
						{
							maxDiff = pLineDest[w];
						}
					}
				}
			}

			// The result is the largest aDest value met at pixels with a positive difference in
			// this call, which can be a larger value left by an earlier call.
			return maxDiff;
		}

		/// <summary>
		/// Per-channel minimum of the three low bytes, each taken from whichever pixel holds the
		/// smaller byte, with alpha forced to 0xff. Example: src 0xFF102030 and dest 0xFF201015
		/// give 0xFF101015.
		/// </summary>
		private static uint Min(uint src, uint dest)
		{
			return (uint)((255 & ((255 & src) < (255 & dest) ? src : dest)) |
						  (65280 & ((65280 & src) < (65280 & dest) ? src : dest)) |
						  (16711680 & ((16711680 & src) < (16711680 & dest) ? src : dest)) |
						  0xff000000U);
		}

		/// <summary>
		/// Per-channel maximum with the same layout; for the same pair the result is 0xFF202030.
		/// </summary>
		private static uint Max(uint src, uint dest)
		{
			return (uint)((255 & ((255 & src) > (255 & dest) ? src : dest)) |
						  (65280 & ((65280 & src) > (65280 & dest) ? src : dest)) |
						  (16711680 & ((16711680 & src) > (16711680 & dest) ? src : dest)) |
						  0xff000000U);
		}

		/// <summary>
		/// Combines the input, shifted by offsetVector, into the output pixel by pixel; rows run in
		/// parallel and each iteration writes only its own output row.
		/// </summary>
		private unsafe void PixelOperation(ExclusiveNativeBuffer aInBuffer, ExclusiveNativeBuffer aOutBuffer, Point offsetVector, PixelOp operation)
		{
			var pDataIn = aInBuffer.MemoryPtr;
			var pDataOut = aOutBuffer.MemoryPtr;

			uint* ptrLineStartDst = (uint*)pDataOut.ToPointer();
			uint* ptrLineStartSrc = (uint*)pDataIn.ToPointer();
			
			// Source rows wrap in a circular buffer: the row index is (TopLine + y + offset Y)
			// masked by CircularRowsMask, which wraps correctly only for a power-of-two row count.
			// Example: TopLine 1020, y 10, offset 0, mask 1023 gives row 6.
			Parallel.For(0, aInBuffer.RowsInUse, y =>
			{
				// row pointer and offset
				var ptrLineSrc = ptrLineStartSrc + 
				                 ((aInBuffer.Width * 
				                   ((aInBuffer.TopLine + y + offsetVector.Y) & aInBuffer.CircularRowsMask)));

				// Output rows are not circular: row y starts at y times Width pixels.
				var rowOffsetDst = y * aOutBuffer.Width;
				var ptrLineDst = ptrLineStartDst + rowOffsetDst;
				
				// uncovered space left and right shifted due to offsetVector
				int padLeftDest = (offsetVector.X < 0 ? -offsetVector.X : 0);
				
				// Columns the shift leaves uncovered keep their previous value. Example: X = -3
				// skips output columns 0..2; X = 3 with 100 used columns stops before output
				// column 97.
				for (int w = padLeftDest; w < aInBuffer.ColumnsInUse; w++)
				{
					var wFiltered = w + offsetVector.X;
					if (wFiltered >= aInBuffer.ColumnsInUse)
					{
						break;
					}
					
					uint* pValNew = ptrLineSrc + wFiltered;
					uint* pValCur = ptrLineDst + w;

					var valNew = *pValNew;
					var valOld = *pValCur;

					*pValCur = operation(valNew, valOld);
				}
			});
		}

		/// <summary>
		/// Per-channel floor mean of min and max in each of the three low bytes, alpha 0xff; +
		/// binds tighter than &gt;&gt;, so each lane is (a + b) &gt;&gt; 1, and the bit shifted
		/// below the lane is masked off. Example: 0x10 and 0x31 in a lane give 0x20.
		/// </summary>
		private unsafe void Avg(ExclusiveNativeBuffer aInMin, ExclusiveNativeBuffer aInMax, ExclusiveNativeBuffer aOutAvg)
		{
			var pDataInMin = aInMin.MemoryPtr;
			var pDataInMax = aInMax.MemoryPtr;
			var pDataOutAvg = aOutAvg.MemoryPtr;

			uint* avgLineStart = (uint*)pDataOutAvg.ToPointer();
			uint* minLineStart = (uint*)pDataInMin.ToPointer();
			uint* maxLineStart = (uint*)pDataInMax.ToPointer();

			Parallel.For(0, aInMin.RowsInUse, (y, state) =>
			{
				// Row pitch is Width pixels for all three buffers, the same layout PixelOperation
				// uses for its output.
				var goldenLine = aInMin.Width * y;
				uint* ptrLineMin = minLineStart + goldenLine;
				uint* ptrLineMax = maxLineStart + goldenLine;

				uint* ptrLineAvg = avgLineStart + goldenLine;

				for (int w = 0; w < aInMin.ColumnsInUse; w++)
				{
					uint* pMin = ptrLineMin + w;
					uint* pMax = ptrLineMax + w;

					uint* pAvg = ptrLineAvg + w;

					var min = *pMin;
					var max = *pMax;

					*pAvg = (uint)((255 & ((255 & min) + (255 & max) >> 1)) |
						(65280 & ((65280 & min) + (65280 & max) >> 1)) |
						(16711680 & ((16711680 & min) + (16711680 & max) >> 1)) |
						0xff000000U);
				}
			});
		}
	}
}
