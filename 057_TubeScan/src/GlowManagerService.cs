/*
 * Decides which strobe image the defect view shows. The candidates are the latest online image per
 * source, an offline or frozen image, a defect image held until a manual confirmation, and a
 * pharma freeze image. SetOnlineImage is called for each incoming image. When the image carries a
 * foreground from the selected source, it becomes current and is held for the afterglow time.
 * After that, later views are merged from the held view and the latest camera image. The nested
 * StrobeView snapshots the buffers with fresh IDs and computes zoom rectangles; it reaches this
 * service's settings, manual zoom and reference image through a static back reference. Initialize
 * fetches settings and services from the registry and subscribes to their change events, which
 * refresh the cached afterglow, padding, source and gallery size.
 */
using ImageUI.WpfControls;
using Brilato.Core;
using Brilato.Core.InspectionConfig;
using Brilato.Licensing;
using JalbeNix.ServiceRegistry;
using System;
using System.ComponentModel;
using System.Windows;
using TubeContracts.Configuration;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Buffers;
using TubeContracts.Pattern;
using TubeContracts.Pharma;

namespace TubeScan {
	internal class GlowManagerService : IGlowManagerService, IService {
		#region Fields

		/// <summary>
		/// While true, the first defect view that arrives is kept in m_ManualOnlineImage and takes
		/// priority in CurrentView.
		/// </summary>
		private bool m_WaitForManualDefectConfirmation;
		private DefectViewSettings m_DefectViewSettings;
		private IIOControlSettings m_IOControlSettings;
		private IDefectQueueSettings m_DefectQueueSettings;
		private IDefectViewEnhancementSettings m_DefectViewEnhancementSettings;
		private Brilato.Core.InspectionConfig.LRDefectInspectionSettings m_LRDefectSettings;
		private IInspectionSettings m_InspectionSettings;
		private Brilato.Licensing.ILicenseService m_LicenseService;
		private IReferenceImageService m_ReferenceImageService;
		private IHardwareSettings m_HardwareSettings;
		/// <summary>
		/// When this is None, SetOnlineImage turns pharma freeze off on every image.
		/// </summary>
		private RewindHandling m_RewindHandling;
		/// <summary>
		/// Number of rows hidden at the top of each view's unzoomed rect. It is GridY only when
		/// coarse inspection is both enabled and licensed, otherwise 0.
		/// </summary>
		private int m_VPadding;
		/// <summary>
		/// Counter shared by all instances. NextID hands out the current value and then increments
		/// it, so IDs start at 1 and 0 can mean "no reference image".
		/// </summary>
		private static int s_NextID = 1;
		private long m_GlowMillis;
		private bool m_Freeze;
		private bool m_KeepBackground;
		private Rect? m_ManualZoom;
		private IExclusiveNativeBuffer m_LastReferenceImage;
		private int m_LastReferenceImageID;
		private StrobeView m_LastOfflineImage;
		private StrobeView m_PharmaImage;
		private StrobeView m_ManualOnlineImage;
		private StrobeView m_LastCameraImage;
		private StrobeView m_LastTargetImage;
		private StrobeView m_CurrentOnlineImage;
		private bool m_Offline;
		/// <summary>
		/// Marks an offline state that FreezeLiveImage entered, so UnfreezeLiveImage leaves offline
		/// mode only in that case and not after StartOfflineImage.
		/// </summary>
		private bool m_Frozen;
		private bool m_KeepForeground;

		#endregion
		#region Properties

		/// <summary>
		/// Each read uses up an ID from the shared counter.
		/// </summary>
		public int NextViewID => NextID;
		public bool WaitForManualDefectConfirmation {
			get => m_WaitForManualDefectConfirmation;
			set {
				// The request event fires only on a change from false to true.
				if (value != m_WaitForManualDefectConfirmation) {
					m_WaitForManualDefectConfirmation = value;
					if (value) ManualDefectConfirmationRequested();
				}
			}
		}

		/// <summary>
		/// Priority: offline image, then manual hold, then pharma freeze, then the live online
		/// image.
		/// </summary>
		public IStrobeView CurrentView {
			get {
				if (m_Offline) return m_LastOfflineImage;
				if (m_ManualOnlineImage != null) return m_ManualOnlineImage;
				if (m_PharmaImage != null) return m_PharmaImage;
				return m_CurrentOnlineImage;
			}
		}

		public IStrobeView LastDefectView { get; private set; }

		public bool PharmaFreeze {
			get => m_PharmaImage != null;
			set {
				// Setting true again keeps the first captured image rather than recapturing.
				if (value) {
					if (m_PharmaImage == null) m_PharmaImage = m_CurrentOnlineImage;
				} else m_PharmaImage = null;
			}
		}

		public OnlineSource OnlineSource { get; set; }

		public event ZoomChangedEventHandler ManualZoomChanged = delegate { };

		public event Action ManualDefectConfirmationRequested = delegate { };

		#endregion Properties

		/// <summary>
		/// MinValue makes the afterglow check fail until a first defect has been recorded.
		/// </summary>
		private DateTime m_LastDefect = DateTime.MinValue;

		/// <summary>
		/// The static back reference must be set before any StrobeView is built without a reference
		/// buffer, because that constructor reads ReferenceImage through it; the last constructed
		/// service wins.
		/// </summary>
		public GlowManagerService() {
			ServiceExtensions.Register(this);
			StrobeView.s_GlowManagerService = this;
		}

		/// <summary>
		/// Guards the reference buffer and its ID together, so readers always get a matching pair.
		/// </summary>
		private object m_RefLock = new object();

		public Rect? ManualZoom {
			get => m_ManualZoom;
			set {
				// If both values are null or both are equal, the event is not raised.
				if ((!value.HasValue && !m_ManualZoom.HasValue) || (value.HasValue && m_ManualZoom.HasValue && value.Value == m_ManualZoom.Value)) return;
				m_ManualZoom = value;
				ManualZoomChanged(this, new TubeContracts.Pattern.TypedEventArgs<Rect?>(value));
			}
		}

		/// <summary>
		/// Uses the given reference buffer instead of the service's current one. The view stays
		/// offline until StopOfflineImage or ResetOnlineImage.
		/// </summary>
		public void StartOfflineImage(IExclusiveNativeBuffer background, IExclusiveNativeBuffer foreground, int regX, IWasteInfo defectInfo, IExclusiveNativeBuffer reference, long processedLine) {
			m_LastOfflineImage = new StrobeView(background, foreground, m_VPadding, reference) { RegX = regX, DefectInfo = defectInfo, ProcessedLine = processedLine };
			m_Offline = true;
		}

		public void FreezeLiveImage() {
			// If an offline image is already showing, the freeze does nothing and m_Frozen stays
			// false.
			if (!m_Offline) {
				m_LastOfflineImage = GetOnlineImage(OnlineSource);
				m_Offline = true;
				m_Frozen = true;
			}
		}

		public void UnfreezeLiveImage() {
			if (m_Frozen) {
				m_Frozen = false;
				StopOfflineImage();
			}
		}

		public void StopOfflineImage() => m_Offline = false;

		/// <summary>
		/// Leaves offline and pharma freeze, and ends any afterglow, so the next image without a
		/// foreground replaces the current view.
		/// </summary>
		public void ResetOnlineImage() {
			m_Offline = false;
			PharmaFreeze = false;
			m_LastDefect = DateTime.MinValue;
			m_KeepBackground = true;
			m_KeepForeground = false;
		}

		private void SetOnlineImage(OnlineSource source, StrobeView view) {
			// Any source other than Target is stored and read as the camera image.
			switch (source) {
			case OnlineSource.Camera:
			default:
				m_LastCameraImage = view;
				break;
			case OnlineSource.Target:
				m_LastTargetImage = view;
				break;
			}
		}

		private StrobeView GetOnlineImage(OnlineSource source) {
			switch (source) {
			case OnlineSource.Camera:
			default:
				return m_LastCameraImage;
			case OnlineSource.Target:
				return m_LastTargetImage;
			}
		}

		/// <summary>
		/// A null repeat first switches to the stored image of the selected source and drops both
		/// the manual and pharma holds. The new image is then stored per source, and the
		/// defect/afterglow logic picks the current view.
		/// </summary>
		public void SetOnlineImage(OnlineSource source, IInspectionResult repeat, IExclusiveNativeBuffer background, IExclusiveNativeBuffer foreground, int regX, IWasteInfo defectInfo) {
			try {
				LastDefectView = null;
				if (repeat == null) {
					m_CurrentOnlineImage = GetOnlineImage(OnlineSource);
					m_PharmaImage = m_ManualOnlineImage = null;
					m_Offline = false;
				}
				// The manual hold is released once confirmation is no longer awaited.
				if (m_ManualOnlineImage != null && !WaitForManualDefectConfirmation) m_ManualOnlineImage = null;
				// ProcessedLine is long.MaxValue when no repeat is given, so it never wins the
				// smaller-line choice in the merge constructor.
				SetOnlineImage(source, new StrobeView(background, foreground, m_VPadding) { RegX = regX, DefectInfo = defectInfo, ProcessedLine = repeat?.RegisteredRepeat.Line ?? long.MaxValue });
				if (foreground != null) {
					if (OnlineSource == source) {
						// LastDefectView is a second StrobeView built from the same buffers, so
						// its buffer IDs differ from those of the stored view.
						LastDefectView = new StrobeView(background, foreground, m_VPadding) { RegX = regX, DefectInfo = defectInfo, ProcessedLine = repeat?.RegisteredRepeat.Line ?? long.MaxValue };
						m_LastDefect = DateTime.Now;
						m_CurrentOnlineImage = GetOnlineImage(source);
						m_KeepForeground = true;
						m_KeepBackground = m_Freeze;
						// Only the first defect while waiting is captured; later defects do not
						// replace the held view.
						if (WaitForManualDefectConfirmation && m_ManualOnlineImage == null) m_ManualOnlineImage = m_CurrentOnlineImage;
					}
				} else {
					if (m_KeepForeground) {
						// Example: afterglow 2000 ms and a defect at time t. An image at t+1500
						// keeps the foreground; one at t+2500 ends the afterglow and the
						// background hold with it.
						m_KeepForeground = m_LastDefect.AddMilliseconds(m_GlowMillis) > DateTime.Now;
						if (m_KeepForeground) m_KeepBackground = m_Freeze;
						else m_KeepBackground = false;
					} else m_KeepBackground = false;
					// When both parts are kept, the current view stays as is. Otherwise a merged
					// view takes each part from the held view or the latest camera image; for
					// example, keep foreground with freeze off gives the old defect over the new
					// camera background.
					if (!m_KeepForeground || !m_KeepBackground) {
						m_CurrentOnlineImage = new StrobeView(m_CurrentOnlineImage, GetOnlineImage(OnlineSource.Camera), m_KeepForeground, m_KeepBackground);
					}
				}
				// Without rewind handling, pharma freeze is always off. Otherwise the repeat's
				// pharma state decides, and a null repeat leaves the freeze unchanged.
				if (m_RewindHandling == RewindHandling.None) PharmaFreeze = false;
				else if (repeat != null) {
					PharmaFreeze = IsFreezeState(repeat.PharmaState);
				}
			} catch (Exception e) {
				log.Warn(e, "Couldn't show image for repeat {0}", defectInfo?.RepeatIndex);
			}
		}

		private class StrobeView : IStrobeView {

			private readonly int m_VPadding;

			/// <summary>
			/// Foreground fields and background fields are chosen independently, and a null prev
			/// falls back to next. ProcessedLine ends as the smaller line of the chosen parts: a
			/// kept foreground at 500 with a background at 700 gives 500.
			/// </summary>
			public StrobeView(StrobeView prev, StrobeView next, bool keepForeground, bool keepBackground) {
				if (keepForeground && prev != null) {
					DefectInfo = prev.DefectInfo;
					Foreground = prev.Foreground;
					ForegroundID = prev.ForegroundID;
					Reference = prev.Reference;
					ReferenceID = prev.ReferenceID;
					ProcessedLine = prev.ProcessedLine;
				} else {
					DefectInfo = next.DefectInfo;
					Foreground = next.Foreground;
					ForegroundID = next.ForegroundID;
					Reference = next.Reference;
					ReferenceID = next.ReferenceID;
					ProcessedLine = next.ProcessedLine;
				}
				if (keepBackground && prev != null) {
					RegX = prev.RegX;
					Background = prev.Background;
					BackgroundID = prev.BackgroundID;
					m_VPadding = prev.m_VPadding;
					if (prev.ProcessedLine < ProcessedLine) ProcessedLine = prev.ProcessedLine;
				} else {
					RegX = next.RegX;
					Background = next.Background;
					BackgroundID = next.BackgroundID;
					m_VPadding = next.m_VPadding;
					if (next.ProcessedLine < ProcessedLine) ProcessedLine = next.ProcessedLine;
				}
			}

			/// <summary>
			/// Each buffer given gets a fresh ID from the shared counter. Without a reference
			/// argument, the service's current reference image and its ID are used, and that ID is
			/// 0 when there is none.
			/// </summary>
			public StrobeView(IExclusiveNativeBuffer back, IExclusiveNativeBuffer fore, int vPadding, IExclusiveNativeBuffer reference = null) {
				m_VPadding = vPadding;
				if (back != null) {
					Background = back.CloneIfCircular();
					BackgroundID = NextID;
				}
				if (fore != null) {
					Foreground = fore.CloneIfCircular();
					ForegroundID = NextID;
				}
				if (reference != null) {
					Reference = reference;
					ReferenceID = NextID;
				} else (ReferenceID, Reference) = s_GlowManagerService.ReferenceImage;
			}

			internal static GlowManagerService s_GlowManagerService;

			public bool IsDefective => Foreground != null;

			public IExclusiveNativeBuffer Background { get; }

			public IExclusiveNativeBuffer Foreground { get; }

			public IExclusiveNativeBuffer Reference { get; }

			public int RegX { get; set; }

			public IWasteInfo DefectInfo { get; set; }

			public int BackgroundID { get; }

			public int ForegroundID { get; }

			public int ReferenceID { get; }

			public long ProcessedLine { get; set; } = long.MaxValue;

			/// <summary>
			/// Example: padding 40, 1000 rows in use and repeat width 1200 over 1500 columns give x
			/// 0, y 40, width 1200, height 960.
			/// </summary>
			public Rect UnzoomedRect => new Rect(0, m_VPadding, Math.Min(DefectInfo.RepeatConfig.RepeatWidthPX, Background.ColumnsInUse), Background.RowsInUse - m_VPadding);

			/// <summary>
			/// Starts from the unzoomed rect and optionally narrows it to the enabled lanes. It
			/// then builds a defect-centred zoom, fits it to the view's aspect ratio, lets a manual
			/// zoom override it and clips the result to the overall rect. An empty result falls
			/// back to the overall rect.
			/// </summary>
			public Rect GetZoomedRect(Size viewSize, ZoomMode mode) {
				if (mode == ZoomMode.None) return UnzoomedRect;
				Rect overallZoomRect = UnzoomedRect;
				if (mode.HasFlag(ZoomMode.EnabledLanesArea)) {
					int left = DefectInfo.RepeatConfig.WebLanes.GetLeftEnabledInspectionLaneBoundary();
					int right = DefectInfo.RepeatConfig.WebLanes.GetRightEnabledInspectionLaneBoundary();
					overallZoomRect.X = left;
					overallZoomRect.Width = right - left;
				} else if (mode.HasFlag(ZoomMode.EnabledLanesArea)) {
					int left = DefectInfo.RepeatConfig.WebLanes.GetLeftInspectionLaneBoundary();
					int right = DefectInfo.RepeatConfig.WebLanes.GetRightInspectionLaneBoundary();
					overallZoomRect.X = left;
					overallZoomRect.Width = right - left;
				}
				Rect? singleZoomRect = null;
				Rect? zoomedRect = null;
				// SmallDefects starts from the single zoom rectangle the defect areas provide, if
				// any.
				if (mode.HasFlag(ZoomMode.SmallDefects) && DefectInfo?.RepeatConfig != null) {
					System.Drawing.Rectangle? zoom = DefectInfo.DefectAreas.GetSingleZoomRect();
					if (zoom.HasValue) {
						singleZoomRect = zoom.Value.ToWpfRectangle();
					}
				}
				// AllDefects adds the defect bounding box. If the fixed-size area centred on it
				// cannot contain the defects, the defect rect itself is used, padded towards the
				// view's aspect ratio when that stays within the overall size.
				if (mode.HasFlag(ZoomMode.AllDefects) && DefectInfo.BoundingBox.HasValue) {
					if (singleZoomRect.HasValue) singleZoomRect = Rect.Union(DefectInfo.BoundingBox.Value.ToWpfRectangle(), singleZoomRect.Value);
					else singleZoomRect = DefectInfo.BoundingBox.Value.ToWpfRectangle();
					if (singleZoomRect.HasValue && overallZoomRect.Width > 0 && overallZoomRect.Height > 0) {
						zoomedRect = ZoomArea(overallZoomRect.Size, s_GlowManagerService.m_DefectViewSettings.DefectZoomFactor, singleZoomRect.Value);
						if (!zoomedRect.Value.Contains(singleZoomRect.Value)) {
							double viewRatio = viewSize.Width / viewSize.Height;
							Rect tmp = singleZoomRect.Value;
							double newHeight = tmp.Width / viewRatio;
							// Example: view 800x400 gives ratio 2, and a defect rect of 100x30
							// needs height 50, so it grows by 10 above and below.
							if (newHeight > tmp.Height && newHeight < overallZoomRect.Size.Height) tmp.Inflate(0, (newHeight - tmp.Height) / 2);
							else {
								double newWidth = tmp.Height * viewRatio;
								if (newWidth > tmp.Width && newWidth < overallZoomRect.Size.Width) tmp.Inflate((newWidth - tmp.Width) / 2, 0);
							}
							zoomedRect = tmp;
						}
					}
				} else if (singleZoomRect.HasValue && overallZoomRect.Width > 0 && overallZoomRect.Height > 0) zoomedRect = ZoomArea(overallZoomRect.Size, s_GlowManagerService.m_DefectViewSettings.DefectZoomFactor, singleZoomRect.Value);
				// OptimizeZoom widens or heightens the rect to the view's aspect ratio and shifts
				// it back inside the overall rect.
				if (zoomedRect.HasValue) zoomedRect = s_GlowManagerService.OptimizeZoom(overallZoomRect, viewSize, zoomedRect.Value);
				Rect? manualZoom = s_GlowManagerService.ManualZoom;
				// A manual zoom replaces the computed one only when the mode includes ManualZoom.
				if (manualZoom.HasValue && mode.HasFlag(ZoomMode.ManualZoom)) zoomedRect = manualZoom;
				if (zoomedRect.HasValue) {
					zoomedRect = Rect.Intersect(overallZoomRect, zoomedRect.Value);
					if (zoomedRect.Value.Width > 0 && zoomedRect.Value.Height > 0) return zoomedRect.Value;
				}
				return overallZoomRect;
			}

			/// <summary>
			/// Builds a rect at 1/zoomFactor of the background size, centred on the area. Example:
			/// 2000x1000 with factor 4 gives 500x250; centre (300,200) puts it at x 50, y 75,
			/// possibly outside the background until the caller clips it.
			/// </summary>
			private static Rect ZoomArea(Size background, double zoomFactor, Rect area) {
				int width = (int)Math.Round(background.Width / zoomFactor);
				int height = (int)Math.Round(background.Height / zoomFactor);
				System.Drawing.Point center = area.ToGdiRectangle().GetCenter();
				return new Rect(center.X - width / 2, center.Y - height / 2, width, height);
			}
		}

		internal static int NextID => s_NextID++;

		/// <summary>
		/// Grows the shorter side of zoomedRect to match the view's aspect ratio, capped at
		/// refRect's size, then shifts and clips it into refRect. A zero-sized view or zoom gives
		/// NaN or Infinity ratios and returns refRect.
		/// </summary>
		public Rect OptimizeZoom(Rect refRect, Size viewSize, Rect zoomedRect) {
			double viewRatio = viewSize.Width / viewSize.Height;
			double defectRatio = zoomedRect.Width / zoomedRect.Height;
			if (double.IsNaN(viewRatio) || double.IsNaN(defectRatio) || double.IsInfinity(viewRatio) || double.IsInfinity(defectRatio)) return refRect;
			// Example: view 1600x900 has ratio about 1.78 and a 200x200 zoom has ratio 1, so the
			// else branch makes the width about 356 and keeps the height.
			if (viewRatio <= defectRatio) {
				double height = zoomedRect.Width / viewRatio;
				if (height > refRect.Height) height = refRect.Height;
				zoomedRect.Height = height;
			} else {
				double width = zoomedRect.Height * viewRatio;
				if (width > refRect.Width) width = refRect.Width;
				zoomedRect.Width = width;
			}
			// Top is fixed before bottom, and left before right, so a rect larger than refRect
			// ends aligned to the bottom or right and is then trimmed by the intersection.
			if (zoomedRect.Top < refRect.Top) zoomedRect.Offset(0, refRect.Top - zoomedRect.Top);
			if (zoomedRect.Bottom > refRect.Bottom) zoomedRect.Offset(0, refRect.Bottom - zoomedRect.Bottom);
			if (zoomedRect.Left < refRect.Left) zoomedRect.Offset(refRect.Left - zoomedRect.Left, 0);
			if (zoomedRect.Right > refRect.Right) zoomedRect.Offset(refRect.Right - zoomedRect.Right, 0);
			zoomedRect.Intersect(refRect);
			return zoomedRect;
		}

		#region IService Implementation

		public ServiceType ServiceType => ServiceType.GlowManager;

		/// <summary>
		/// True only when all nine settings and services were found with the expected types; the
		/// as-casts leave null otherwise.
		/// </summary>
		public bool Initialized =>
			m_DefectViewSettings != null
			&& m_IOControlSettings != null
			&& m_DefectQueueSettings != null
			&& m_DefectViewEnhancementSettings != null
			&& m_LRDefectSettings != null && m_InspectionSettings != null && m_LicenseService != null && m_ReferenceImageService != null && m_HardwareSettings != null;

		public Size ViewSize { get; set; }

		public Size GalleryImageSize { get; private set; }

		/// <summary>
		/// Repeated calls do nothing once initialized. If any lookup fails, nothing is subscribed
		/// and a later call retries every lookup.
		/// </summary>
		public void Initialize() {
			if (Initialized) return;
			m_DefectViewSettings = ServiceExtensions.Settings[SettingsType.DefectView] as DefectViewSettings;
			m_IOControlSettings = ServiceExtensions.Settings[SettingsType.IOControl] as IIOControlSettings;
			m_DefectQueueSettings = ServiceExtensions.Settings[SettingsType.DefectQueue] as IDefectQueueSettings;
			m_DefectViewEnhancementSettings = ServiceExtensions.Settings[SettingsType.DefectViewEnhancement] as IDefectViewEnhancementSettings;
			m_LRDefectSettings = ServiceExtensions.Settings[SettingsType.LRDefectInspection] as Brilato.Core.InspectionConfig.LRDefectInspectionSettings;
			m_InspectionSettings = ServiceExtensions.Settings[SettingsType.Inspection] as IInspectionSettings;
			m_LicenseService = ServiceExtensions.Services[ServiceType.License] as ILicenseService;
			m_ReferenceImageService = ServiceExtensions.Services[ServiceType.ReferenceImage] as IReferenceImageService;
			m_HardwareSettings = ServiceExtensions.Settings[SettingsType.Hardware] as IHardwareSettings;
			if (Initialized) {
				m_DefectViewSettings.PropertyChanged += OnDefectViewSettingsChanged;
				m_IOControlSettings.PropertyChanged += OnIOControlSettingsChanged;
				m_DefectQueueSettings.PropertyChanged += OnDefectQueueSettingsChanged;
				m_LRDefectSettings.PropertyChanged += OnLRDefectSettingsChanged;
				m_InspectionSettings.PropertyChanged += OnInspectionSettingsChanged;
				m_ReferenceImageService.ReferenceImageChanged += OnReferenceImageChanged;
				m_HardwareSettings.PropertyChanged += OnHardwareSettingsChanged;
				Init();
			}
		}

		private void OnHardwareSettingsChanged(object sender, PropertyChangedEventArgs e) {
			// A null or empty property name counts as all properties changed.
			switch (e.PropertyName) {
			case nameof(IHardwareSettings.StripeCameraResolutionMM):
			case null:
			case "":
				SetGalleryImageSize();
				break;
			}
		}

		/// <summary>
		/// The ID is 0 when the service has no reference image, otherwise a fresh one, so views can
		/// tell a new reference apart.
		/// </summary>
		private void OnReferenceImageChanged(bool referenceImagePresent, ulong repeatNumber) {
			lock (m_RefLock) {
				m_LastReferenceImage = m_ReferenceImageService.ReferenceImage;
				if (m_LastReferenceImage == null) m_LastReferenceImageID = 0;
				else m_LastReferenceImageID = NextID;
			}
		}

		internal (int id, IExclusiveNativeBuffer buffer) ReferenceImage {
			get {
				lock (m_RefLock) {
					return (m_LastReferenceImageID, m_LastReferenceImage);
				}
			}
		}

		/// <summary>
		/// m_VPadding is first set to GridY here and then recomputed by SetVPadding with the coarse
		/// inspection and license check.
		/// </summary>
		private void Init() {
			m_GlowMillis = m_DefectViewSettings.DefectsAfterGlowTime;
			m_Freeze = m_DefectViewSettings.FreezeLiveViewDuringDefectsAfterGlowTime;
			m_RewindHandling = m_IOControlSettings.RewindHandling;
			m_VPadding = m_LRDefectSettings.GridY;
			OnlineSource = m_DefectQueueSettings.ShowDefectOnTarget ? OnlineSource.Target : OnlineSource.Camera;
			SetGalleryImageSize();
			SetVPadding();
		}

		private void OnIOControlSettingsChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName == nameof(IIOControlSettings.RewindHandling) || e.IsWildcard()) {
				m_RewindHandling = m_IOControlSettings.RewindHandling;
			}
		}

		/// <summary>
		/// Gallery size comes from dividing the millimetre dimensions by the camera resolution; for
		/// example, 50 by 0.1 gives 500.
		/// </summary>
		private void SetGalleryImageSize() {
			GalleryImageSize = new Size(m_DefectViewSettings.GalleryImageDimensionsMM.Width / m_HardwareSettings.StripeCameraResolutionMM, m_DefectViewSettings.GalleryImageDimensionsMM.Height / m_HardwareSettings.StripeCameraResolutionMM);
		}

		/// <summary>
		/// Relies on enum ordering: every state above InRewindMode freezes, except Missing.
		/// </summary>
		private bool IsFreezeState(PharmaState state) => state > PharmaState.InRewindMode && state != PharmaState.Missing;

		private void OnDefectViewSettingsChanged(object sender, PropertyChangedEventArgs e) {
			switch (e.PropertyName) {
			case nameof(DefectViewSettings.DefectsAfterGlowTime):
				m_GlowMillis = m_DefectViewSettings.DefectsAfterGlowTime;
				break;
			case nameof(DefectViewSettings.FreezeLiveViewDuringDefectsAfterGlowTime):
				m_Freeze = m_DefectViewSettings.FreezeLiveViewDuringDefectsAfterGlowTime;
				break;
			case nameof(DefectViewSettings.GalleryImageDimensionsMM):
				SetGalleryImageSize();
				break;
			default:
				// A null or empty property name reloads all cached values through Init.
				if (e.PropertyName == null || e.PropertyName == "") Init();
				break;
			}
		}

		private void OnDefectQueueSettingsChanged(object sender, PropertyChangedEventArgs e) {
			switch (e.PropertyName) {
			case nameof(IDefectQueueSettings.ShowDefectOnTarget):
				// Changing the display source also leaves any offline image, so the view follows
				// the new source.
				StopOfflineImage();
				OnlineSource = m_DefectQueueSettings.ShowDefectOnTarget ? OnlineSource.Target : OnlineSource.Camera;
				break;
			case "ShowNextDefectToBePlaced":
				StopOfflineImage();
				break;
			default:
				if (e.PropertyName == null || e.PropertyName == "") Init();
				break;
			}
		}

		private void OnInspectionSettingsChanged(object sender, PropertyChangedEventArgs e) {
			switch (e.PropertyName) {
			case nameof(IInspectionSettings.UseCoarseInspection) :
			case null:
			case "":
				SetVPadding();
				break;
			}
		}

		private void OnLRDefectSettingsChanged(object sender, PropertyChangedEventArgs e) {
			switch (e.PropertyName) {
			case "GridY":
			case null:
			case "":
				SetVPadding();
				break;
			}
		}

		private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

		private void SetVPadding() {
			// Padding is applied only when coarse inspection is enabled and licensed; in every
			// other case it is 0.
			if (m_InspectionSettings.UseCoarseInspection && m_LicenseService.IsLicenseFeatureEnabled(Licenses.CoarseInspection)) {
				m_VPadding = m_LRDefectSettings.GridY;
			}
			else m_VPadding = 0;
		}
		#endregion

	}
}
