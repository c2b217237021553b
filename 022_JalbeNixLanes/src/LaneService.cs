/*
 * Keeps the current lanes across the web in millimetres and keeps them in step with the lane
 * divider settings. Every setter builds a new list of Lane objects and passes it to
 * SubscribeLanes. SubscribeLanes replaces m_Lanes only when the count, a left edge, a width or an
 * enabled flag differs, then hooks each lane's LaneChanged, rebuilds the enabled mask and calls
 * FireLaneChange. FireLaneChange writes the lanes into the settings, reloads them if linked
 * settings moved them, and raises LanesChanged. Initialize must succeed before most members are
 * used, because they dereference the dependencies it fetches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using AuxiliaryFunctions;
using AuxiliaryFunctions.Extensions;
using JalbeNix.ServiceRegistry;
using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;

namespace JalbeNix.Lanes
{
	public class LaneService : IInitializableService, ILaneService
	{
		/// <summary>
		/// Replaced as a whole by SubscribeLanes, never edited in place. In the setters below, the
		/// first lane is built from a left edge and each later one from its predecessor.
		/// </summary>
		internal List<Lane> m_Lanes = new List<Lane>();
		/// <summary>
		/// Cached effective orientation, so a settings toggle that leaves it unchanged fires
		/// nothing.
		/// </summary>
		internal bool m_Rotated;

		private IDistortionService m_DistortionService;
		private IWebViewingSettings m_SelectedWebViewingSettings;
		private ILaneDividerSettings m_LaneDividerSettings;
		private IDistortionOffsetSettings m_DistortionOffsetSettings;
		private IStatusMessageService m_StatusMessageService;
		private IUserIOConversionService m_UserIOConversionService;
		private IZoneProcessingAutoMatrixDetectionSystemSettings m_AutoMatrixDetectionSettings;
		private IScanModeInspectionSetting m_ScanModeInspectionSettings;
		/// <summary>
		/// Bit i is set when lane i is enabled. It is rebuilt after every list replacement and
		/// after every single-lane change.
		/// </summary>
		private uint m_EnabledLanesMask;

		public LaneService()
		{
			// Dependencies are not fetched here but in Initialize, so members that read them throw
			// NullReferenceException until Initialize has succeeded.
			ServiceExtensions.
				Register(this);
		}

		internal ILaneDividerSettings LaneDividerSettings
		{
			get { return m_LaneDividerSettings; }
		}

		public ILane[] GetInspectionLanes()
		{
			// Sorted by camera position, whereas GetWebLanes keeps list order.
			var lanes = m_Lanes.OrderBy(x => x.LeftCam).ToArray();

			return lanes;
		}

		public IWebLane[] GetWebLanes()
		{
			var lanes = m_Lanes.ToArray();

			return lanes;
		}

		public ILane[] GetViewLanes()
		{
			var rotate = m_SelectedWebViewingSettings.RotateLiveImage;
			// Each lane is wrapped with the current rotation flag and the wrappers are sorted by
			// their own LeftCam, so the order follows the displayed orientation.
			var lanes = m_Lanes.Select(l => new RotatingLane(l, rotate)).OrderBy(r => r.LeftCam).ToArray();

			return lanes;
		}

		public int LaneCount
		{
			get { return m_Lanes.Count; }
		}

		public double MinLeftMM
		{
			get
			{
				// Both mapped ends are compared, so the result is the left web edge whichever
				// direction the distortion mapping runs; MaxRightMM does the same with Max.
				return Math.Min(m_DistortionService.GetAbsolutePositionOutsideMM(0),
					m_DistortionService.GetAbsolutePositionOutsideMM(m_LaneDividerSettings.
						StripeWidthTotalNumberOfUsedPixels));
			}
		}

		public double MaxRightMM
		{
			get
			{
				return Math.Max(m_DistortionService.GetAbsolutePositionOutsideMM(0),
					m_DistortionService.GetAbsolutePositionOutsideMM(m_LaneDividerSettings.
						StripeWidthTotalNumberOfUsedPixels));
			}
		}

		public double LeftMM
		{
			// First and Last throw on an empty list, and they give the outer edges only while the
			// list is ordered left to right.
			get { return m_Lanes.First().LeftMM; }
		}

		public double RightMM
		{
			get { return m_Lanes.Last().RightMM; }
		}

		public int MinLeftCam
		{
			get { return 0; }
		}

		public int MaxRightCam
		{
			get { return m_LaneDividerSettings.StripeWidthTotalNumberOfUsedPixels; }
		}

		public double LeftCam
		{
			get
			{
				var lanes = GetWebLanes();

				return lanes.GetLeftInspectionLaneBoundary();
			}
		}

		public double RightCam
		{
			get
			{
				var lanes = GetWebLanes();

				return lanes.GetRightInspectionLaneBoundary();
			}
		}

		public int MinLeftScreen
		{
			get { return 0; }
		}

		public int MaxRightScreen
		{
			get { return m_LaneDividerSettings.UserControlWindowWidth; }
		}

		public double LeftScreen
		{
			get
			{
				var lanes = GetWebLanes();

				return lanes.GetLeftScreenLaneBoundary();
			}
		}

		public double RightScreen
		{
			get
			{
				var lanes = GetWebLanes();

				return lanes.GetRightScreenLaneBoundary();
			}
		}

		public int LaneDividerCount
		{
			// There is one divider to the left of each lane plus a closing one: 3 lanes give 4
			// dividers, indices 0 to 3.
			get { return m_Lanes.Count + 1; }
		}

		internal Lane this[int index]
		{
			get { return m_Lanes[index]; }
		}

		public ILaneDivider GetViewLaneDivider(int index)
		{
			var rotate = m_SelectedWebViewingSettings.RotateLiveImage;
			// The local function reruns the query on each call, so each call sees the current
			// rotation-ordered lanes.
			IEnumerable<RotatingLane> Get() => m_Lanes.Select(l => new RotatingLane(l, rotate)).OrderBy(r => r.LeftCam);
			// An index equal to the lane count gives the closing divider, built from the last view
			// lane with the final argument true; lower indices walk to that lane; a negative index
			// or one above the count returns null.
			if (index == m_Lanes.Count)
			{
				return new LaneDivider(index, Get().Last(), true, m_LaneDividerSettings.UserControlScale);
			}

			var i = 0;
			foreach (var lane in Get())
			{
				if (i == index)
					return new LaneDivider(index, lane, false, m_LaneDividerSettings.UserControlScale);

				i++;
			}

			return null;
		}

		/// <summary>
		/// The empty delegates let both events be raised without a null check.
		/// </summary>
		public event EventHandler<bool> LanesChanged = delegate { };
		public event Action LanesChangeFinalized = delegate { };

		/// <summary>
		/// Nothing in this class raises LanesChangeFinalized except this method, so callers must
		/// signal the end of a change sequence themselves.
		/// </summary>
		public void FireLanesChangeFinalized() => LanesChangeFinalized();

		public double MinLaneWidthMM
		{
			get { return m_LaneDividerSettings.MinLaneWidthMM; }
			set { m_LaneDividerSettings.MinLaneWidthMM = value; }
		}

		public bool Initialized
		{
			get
			{
				// Initialize checks this both before and after its lookups. It is true only when
				// all eight registry lookups resolved to the expected types.
				return m_DistortionService != null && m_SelectedWebViewingSettings != null
															&& m_AutoMatrixDetectionSettings != null && m_LaneDividerSettings != null
															&& m_DistortionOffsetSettings != null && m_StatusMessageService != null
															&& m_UserIOConversionService != null && m_ScanModeInspectionSettings != null;
			}
		}

		public ServiceType ServiceType
		{
			get { return ServiceType.Lane; }
		}

		public uint EnabledLanesMask
		{
			get { return m_EnabledLanesMask; }
		}

		public void SetLanes(int count)
		{
			// With no lanes, the full web width is divided; otherwise the current outer span is
			// kept and redivided. Example: lanes covering 100 to 400 mm with count 3 give three
			// 100 mm lanes.
			if (m_Lanes.Count == 0)
			{
				var left = m_DistortionService.GetAbsolutePositionOutsideMM(0);
				var right = m_DistortionService.GetAbsolutePositionOutsideMM(
					m_LaneDividerSettings.StripeWidthTotalNumberOfUsedPixels);

				CreateLanes(count, left, right);
				return;
			}

			var minLeft = m_Lanes[0].LeftMM;
			var maxRight = m_Lanes[m_Lanes.Count - 1].RightMM;

			CreateLanes(count, minLeft, maxRight);
		}

		public void SetLanes(int count, double widthMM)
		{
			// The span starts at the web's left edge or the current first lane and is widthMM
			// times count long; CreateLanes shifts it left if it overruns. Example: 4 lanes of 50
			// mm from 20 mm span 20 to 220 mm.
			if (m_Lanes.Count == 0)
			{
				var left = Math.Min(m_DistortionService.GetAbsolutePositionOutsideMM(0),
					m_DistortionService.GetAbsolutePositionOutsideMM(
						m_LaneDividerSettings.StripeWidthTotalNumberOfUsedPixels));

				CreateLanes(count, left, left + widthMM * count);
				return;
			}

			var minLeft = m_Lanes[0].LeftMM;

			CreateLanes(count, minLeft, minLeft + widthMM * count);
		}

		public void SetLanes(int count, double leftMM, double widthMM)
		{
			CreateLanes(count, leftMM, leftMM + widthMM * count);
		}

		/// <summary>
		/// Left is clamped to the web. If the widths add up to more than the web width, only the
		/// leading widths that fit are kept; if not even the first fits, a single lane of the whole
		/// sum is used. The span is then shifted left to end at MaxRightMM. Example: web 0 to 300,
		/// widths 100, 150, 100 and left 80 keep 100 and 150; 80 plus 250 overruns, so left becomes
		/// 50.
		/// </summary>
		public void SetLanes(double left, IEnumerable<double> widths)
		{
			var newLanes = new List<Lane>();

			if (left < MinLeftMM)
				left = MinLeftMM;

			var maxWidth = MaxRightMM - MinLeftMM;
			var width = widths.Sum();

			if (width > maxWidth)
			{
				var l = new List<double>();
				double w = 0;
				foreach (var d in widths)
				{
					if (w + d > maxWidth)
						break;

					l.Add(d);
					w += d;
				}

				if (l.Count == 0)
				{
					l.Add(width);
					w = width;
				}

				width = w;
				widths = l;
			}

			if (left + width > MaxRightMM)
				left = MaxRightMM - width;

			var first = true;
			foreach (var width1 in widths)
			{
				if (first)
				{
					newLanes.Add(new Lane(this, left, width1, true));
					first = false;
					continue;
				}

				newLanes.Add(new Lane(this, newLanes.Last(), width1, true));
			}

			SubscribeLanes(newLanes);
		}

		/// <summary>
		/// Unlike the public overload, this applies no clamping and keeps each lane's enabled flag.
		/// </summary>
		internal void SetLanes(double left, IEnumerable<(double lane, bool enabled)> widths)
		{
			var newLanes = new List<Lane>();

			var first = true;
			foreach (var width1 in widths)
			{
				if (first)
				{
					newLanes.Add(new Lane(this, left, width1.lane, width1.enabled));
					first = false;
					continue;
				}

				newLanes.Add(new Lane(this, newLanes.Last(), width1.lane, width1.enabled));
			}

			SubscribeLanes(newLanes);
		}

		/// <summary>
		/// Only the first input lane's LeftMM is read. Each later lane is built from the preceding
		/// new lane and its own width.
		/// </summary>
		public void SetLanes(IWebLane[] lanes)
		{
			if (lanes == null)
				throw new ArgumentNullException("lanes");

			var newLanes = new List<Lane>();

			var first = true;
			foreach (var l in lanes)
			{
				if (first)
				{
					newLanes.Add(new Lane(this, l.LeftMM, l.WidthMM, l.Enabled));
					first = false;
					continue;
				}

				newLanes.Add(new Lane(this, newLanes.Last(), l.WidthMM, l.Enabled));
			}

			SubscribeLanes(newLanes);
		}

		/// <summary>
		/// Resets to a single lane over the whole web.
		/// </summary>
		public void ClearLanes()
		{
			var left = m_DistortionService.GetAbsolutePositionOutsideMM(0);
			var right = m_DistortionService.GetAbsolutePositionOutsideMM(
				m_LaneDividerSettings.StripeWidthTotalNumberOfUsedPixels);
			CreateLanes(1, left, right);
		}

		public void SetLanes(IEnumerable<int> positionsView, bool rotated, int webLeft, int webRight)
		{
			// When rotated, a view pixel is mirrored against the used stripe width before mapping.
			// Example: width 4096 and view pixel 1000 map camera pixel 3096.
			var positions = positionsView.Select(p => m_DistortionService.GetAbsolutePositionOutsideMM(
				rotated ? m_LaneDividerSettings.StripeWidthTotalNumberOfUsedPixels - p : p));

			var left = m_DistortionService.GetAbsolutePositionOutsideMM(webLeft);
			var right = m_DistortionService.GetAbsolutePositionOutsideMM(webRight);

			CreateLanesEquidistant(positions.OrderBy(x => x), Math.Min(left, right), Math.Max(left, right));
		}

		/// <summary>
		/// The first successful call subscribes and loads lanes; a call where any lookup failed
		/// leaves the service uninitialized so that a later call retries.
		/// </summary>
		public void Initialize()
		{
			if (Initialized)
				return;

			m_DistortionService = ServiceExtensions.Services[ServiceType.Distortion] as IDistortionService;
			m_SelectedWebViewingSettings = ServiceExtensions.Settings[SettingsType.WebViewing] as IWebViewingSettings;
			m_AutoMatrixDetectionSettings = ServiceExtensions.Settings[SettingsType.AutoMatrixDetection] as IZoneProcessingAutoMatrixDetectionSystemSettings;
			m_LaneDividerSettings = ServiceExtensions.Settings[SettingsType.LaneDivider] as ILaneDividerSettings;
			m_DistortionOffsetSettings = ServiceExtensions.Settings[SettingsType.DistortionOffset] as IDistortionOffsetSettings;
			m_StatusMessageService = ServiceExtensions.Services[ServiceType.StatusMessage] as IStatusMessageService;
			m_UserIOConversionService = ServiceExtensions.Services[ServiceType.UserIOConversion] as IUserIOConversionService;
			m_ScanModeInspectionSettings = ServiceExtensions.Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;

			if (Initialized)
			{
				m_SelectedWebViewingSettings.PropertyChanged += OnWebViewingSettingsChanged;
				m_LaneDividerSettings.PropertyChanged += OnLaneDividerSettingsChanged;
				m_DistortionOffsetSettings.PropertyChanged += OnDistortionOffsetSettingsChanged;
				m_ScanModeInspectionSettings.PropertyChanged += OnScanModeInspectionSettingsChanged;

				var settingsLanes = m_LaneDividerSettings.GetLanes(this);
				SubscribeLanes(settingsLanes);
			}
		}

		private void OnScanModeInspectionSettingsChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// A null or empty property name means all properties changed. The listed
				// properties only re-broadcast the existing lanes; the lanes are not rebuilt.
				case null:
				case "":
				case nameof(m_ScanModeInspectionSettings.StripeWidthTotalNumberOfUsedPixels):
				case nameof(m_ScanModeInspectionSettings.LeftPaddings):
				case nameof(m_ScanModeInspectionSettings.StripeWidthNumberOfUsedPixels):
					FireLaneChange(true);
					break;
			}
		}

		private void OnDistortionOffsetSettingsChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "WebOffsetMM")
			{
				// The settings reload lanes shifted back inside the web. If they come back
				// unchanged, the change is still broadcast so that listeners see the new offset.
				var offset = GetLaneOffset();

				var settingsLanes = m_LaneDividerSettings.GetLanes(this, offset);
				if (!SubscribeLanes(settingsLanes))
					FireLaneChange(true);

				var new_offset_mm = m_UserIOConversionService.MMToUser(m_DistortionOffsetSettings.WebOffsetMM);
				var unitMM = m_UserIOConversionService.UserUnitMM;
				m_StatusMessageService.SetText($"{Resources.WEB_OFFSET}: {new_offset_mm} {unitMM}", 3);
			}
		}

		/// <summary>
		/// Returns the shift that brings the lanes back inside the web, checking the left edge
		/// first. Example: for a web of 10 to 500, lanes at 5 to 300 give +5 and lanes at 20 to 510
		/// give -10.
		/// </summary>
		private double GetLaneOffset()
		{
			var left = MinLeftMM;
			var right = MaxRightMM;

			var laneLeft = LeftMM;
			var laneRight = RightMM;

			if (laneLeft < left)
			{
				var leftOffset = left - laneLeft;

				return leftOffset;
			}

			if (laneRight > right)
			{
				var rightOffset = right - laneRight;

				return rightOffset;
			}

			return 0;
		}

		private void OnLaneDividerSettingsChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only whole-object notifications reload lanes; notifications for named properties are
			// ignored here.
			switch (e.PropertyName)
			{
				case null:
				case "":
					UpdateLanes();
					break;
			}
		}

		/// <summary>
		/// FireLaneChange passes false so reloading does not call FireLaneChange again.
		/// </summary>
		private void UpdateLanes(bool fire = true)
		{
			var settingsLanes = m_LaneDividerSettings.GetLanes(this);
			SubscribeLanes(settingsLanes, fire);
		}

		/// <summary>
		/// The first and last lanes are excluded. At least three lanes and a positive tolerance are
		/// needed. Example: tolerance 0.05 with inner widths 100 and 104 gives 105 &gt; 104, so
		/// true; inner widths 100 and 106 give false.
		/// </summary>
		private bool HasIdenticalLanesWithoutBounds(List<Lane> lanes)
		{
			if (lanes.Count < 3 || m_AutoMatrixDetectionSettings.EquidistanceLaneTolerance <= 0.0)
				return false;

			var minWidth = double.MaxValue;
			var maxWidth = double.MinValue;

			for (var i = 1; i < lanes.Count - 1; i++)
			{
				var width = lanes[i].WidthMM;

				if (width < minWidth)
					minWidth = width;

				if (width > maxWidth)
					maxWidth = width;
			}

			return minWidth * (1 + m_AutoMatrixDetectionSettings.EquidistanceLaneTolerance) > maxWidth;
		}

		/// <summary>
		/// The count is clamped to 1 through MaxNumberOfLanes, and left and right may come in
		/// either order. A single lane is not clamped to the web. More lanes are shifted to end at
		/// MaxRightMM and, if that passes the left edge, span the whole web. Example: 0 to 300 with
		/// count 3 gives 100 mm each.
		/// </summary>
		private void CreateLanes(int count, double left, double right)
		{
			if (count > m_LaneDividerSettings.MaxNumberOfLanes)
				count = m_LaneDividerSettings.MaxNumberOfLanes;

			if (count < 1)
				count = 1;

			var newLanes = new List<Lane>();

			var width = Math.Abs(right - left);
			if (count == 1)
				newLanes.Add(new Lane(this, Math.Min(left, right), width, true));
			else
			{
				var newLeft = Math.Min(left, right);
				if (newLeft + width > MaxRightMM)
					newLeft -= newLeft + width - MaxRightMM;

				if (newLeft < MinLeftMM)
				{
					newLeft = MinLeftMM;
					width = (MaxRightMM - MinLeftMM);
				}

				var lstep = width / count;

				newLanes.Add(new Lane(this, newLeft, lstep, true));
				for (var i = 1; i < count; i++)
					newLanes.Add(new Lane(this, newLanes.Last(), lstep, true));
			}

			SubscribeLanes(newLanes);
		}

		private void CreateLanesEquidistant(IEnumerable<double> positionsMM, double minLeft, double maxRight)
		{
			var ar = positionsMM.ToArray();

			//===== erase lines outside of web bounds =======
			if (ar.Length > 1)
			{
				// With two or more positions, only the outermost two are clamped to the web
				// bounds.
				if (ar[0] < minLeft)
					ar[0] = minLeft;

				if (ar[ar.Length - 1] > maxRight)
					ar[ar.Length - 1] = maxRight;
			}

			var lanes = m_LaneDividerSettings.GetLanes(ar, this);

			if (m_AutoMatrixDetectionSettings.BoundaryDetectionEnabled)
			{
				// Two detected lanes become two equal lanes, each as wide as the first. Example: a
				// first lane of 100 to 180 gives lanes of 100 to 180 and 180 to 260.
				if (lanes.Count == 2)
				{
					CreateLanes(2, lanes[0].LeftMM, lanes[0].RightMM + lanes[0].WidthMM);
					return;
				}

				if (HasIdenticalLanesWithoutBounds(lanes))
				{
					// All lanes are rebuilt at the average inner width, the outer ones included.
					// Example: 5 lanes, first ending at 100 and last starting at 400, give a width
					// of 100 and a span of 0 to 500.
					var newWidth = (lanes[lanes.Count - 1].LeftMM - lanes[0].RightMM) / (lanes.Count - 2);
					var newLeft = lanes[0].RightMM - newWidth;

					CreateLanes(lanes.Count, newLeft, newLeft + (newWidth * lanes.Count));
					return;
				}

				SubscribeLanes(lanes);
				return;
			}

			if (HasIdenticalLanesWithoutBounds(lanes))
			{
				// Without boundary detection the outer lanes keep their widths and only the inner
				// ones take the average; the clamping SetLanes overload then places them.
				var newWidth = (lanes[lanes.Count - 1].LeftMM - lanes[0].RightMM) / (lanes.Count - 2);

				var newWidths = new List<double> { lanes[0].WidthMM };
				newWidths.AddRange(Enumerable.Repeat(newWidth, lanes.Count - 2));
				newWidths.Add(lanes[lanes.Count - 1].WidthMM);

				SetLanes(lanes[0].LeftMM, newWidths);
				return;
			}

			SubscribeLanes(lanes);
		}

		private bool SubscribeLanes(List<Lane> lanes, bool fire = true)
		{
			if (lanes == null)
				throw new ArgumentNullException(nameof(lanes));

			var change = false;
			if (lanes.Count == m_Lanes.Count)
			{
				// The comparison is index by index with exact double equality, so any difference
				// counts as a change. When nothing differs, the new list is dropped and nothing
				// fires.
				for (var i = (lanes.Count - 1); i >= 0; i--)
				{
					var newLane = lanes[i];
					var currentLane = m_Lanes[i];

					if (newLane.LeftMM != currentLane.LeftMM || newLane.WidthMM != currentLane.WidthMM
																					 || newLane.Enabled != currentLane.Enabled)
					{
						change = true;
						break;
					}
				}
			}
			else
				change = true;

			if (change)
			{
				foreach (var lane in lanes)
					lane.LaneChanged += OnLaneChanged;

				m_Lanes = lanes;
				// This runs before the mask is built, so the mask of a non-empty list always has a
				// bit set.
				AssertOneEnabledLane();
				m_EnabledLanesMask = GetEnabledMask();

				if (fire)
					FireLaneChange(true);
			}

			return change;
		}

		/// <summary>
		/// A proposed shift is clamped so the lanes stay within the web: a negative shift to the
		/// room on the left, a positive one to the room on the right. Example: web 0 to 500 and
		/// lanes 50 to 450 turn -80 into -50 and 70 into 50. The method throws if the lanes already
		/// lie outside the web.
		/// </summary>
		public double LimitMoveDistanceMM(double dist)
		{
			var left = MinLeftMM;
			var right = MaxRightMM;

			var laneLeft = LeftMM;
			var laneRight = RightMM;

			if (laneLeft < left || laneRight > right)
				throw new InvalidOperationException("bad lane configuration detected.");

			if (dist < 0)
			{
				var leftOffset = left - laneLeft;

				if (dist < leftOffset)
					dist = leftOffset;

				return dist;
			}

			if (dist != 0)
			{
				var rightOffset = right - laneRight;
				if (dist > rightOffset)
					dist = rightOffset;
			}

			return dist;
		}

		private void FireLaneChange(bool allChanged)
		{
			// update settings, linked settings may change the lanes
			//
			var settingsPositions = m_LaneDividerSettings.PositionsMM;
			m_LaneDividerSettings.SetLanes(m_Lanes);

			// read positions after linked settings may have changed lanes
			//
			var newSettingsPositions = m_LaneDividerSettings.PositionsMM;

			// If the settings moved the lanes, they are reloaded without firing again and the
			// change is reported as total.
			if (!settingsPositions.SequenceEqual(newSettingsPositions))
			{
				UpdateLanes(false);
				allChanged = true;
			}

			LanesChanged(this, allChanged);
		}

		/// <summary>
		/// A single lane changed in place, so the change is reported as partial unless the settings
		/// moved the lanes.
		/// </summary>
		private void OnLaneChanged()
		{
			AssertOneEnabledLane();
			m_EnabledLanesMask = GetEnabledMask();
			FireLaneChange(false);
		}

		/// <summary>
		/// If no lane is enabled, the first lane is enabled through its field.
		/// </summary>
		private void AssertOneEnabledLane()
		{
			for (var i = 0; i < m_Lanes.Count; i++)
			{
				if (m_Lanes[i].m_Enabled)
					return;
			}

			m_Lanes[0].m_Enabled = true;
		}

		private void OnWebViewingSettingsChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "MirrorLeftRight":
				case "RotateLiveImage":
					HandleMirrorRotate();
					break;
			}
		}

		internal bool HandleMirrorRotate()
		{
			// Rotating and mirroring together cancel out, hence the XOR.
			var rotate = m_SelectedWebViewingSettings.RotateLiveImage ^
									 m_SelectedWebViewingSettings.MirrorLeftRight;

			if (rotate != m_Rotated)
			{
				m_Rotated = rotate;
				FireLaneChange(true);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Example: with lanes 0 and 2 enabled, the mask is binary 101, which is 5.
		/// </summary>
		private uint GetEnabledMask()
		{
			uint mask = 0;

			for (int i = 0, cnt = m_Lanes.Count; i < cnt; i++)
			{
				if (m_Lanes[i].Enabled)
					mask |= (uint) (1 << i);
			}

			return mask;
		}
	}
}
