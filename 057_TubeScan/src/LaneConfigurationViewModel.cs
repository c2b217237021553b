/*
 * Backs a lane settings dialog. It loads lane count, lane width, web offset and auto-matrix
 * detection values from shared settings and the lane service, and writes edits back through
 * ApplySettings. Changes made elsewhere arrive through PropertyChanged handlers on the settings
 * objects and the reference image service, and through the lane service's LanesChanged event. Lane
 * count and width edits are clamped to the lane service's limits and then call UpdateLanes, which
 * deactivates inspection, applies settings and sets the lanes again. Threshold edits, and
 * switching AutoLane on, are debounced instead: they mark a request and start a 100 ms timer,
 * whose tick runs the update with auto-matrix detection once the configured delay has passed since
 * the last request.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Threading;

using JalbeNix.ServiceRegistry;
using Brilato;
using Brilato.Core;
using Brilato.Core.SystemSettings;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.MVVM;
using TubeResources;
using TubeWpfControls.Commands;

namespace TubeScan
{
   public class LaneConfigurationViewModel : INotifyPropertyChanged, IViewModelBase, IHideChildWindows
   {
      /// <summary>
      /// Both services are resolved once, when the instance is created; the LaneService property
      /// further down resolves the lane service again on every access.
      /// </summary>
      private ILaneService m_LaneService = ServiceExtensions.Services[TubeContracts.Infrastructure.ServiceType.Lane] as ILaneService;
      private IDistortionService m_DistortionService = ServiceExtensions.Services[TubeContracts.Infrastructure.ServiceType.Distortion] as IDistortionService;

      private int m_LaneCount;
      private double m_LaneWidth;
      private double m_WebOffset;
      private double m_Threshold;
      /// <summary>
      /// The starting value of 100 is replaced straight away, because the constructor calls Reload
      /// and Reload reads the configured maximum.
      /// </summary>
      private double m_MaxThreshold = 100;
      private bool m_AutoMatrix;
      private bool m_AutoLane;
      private double m_MinThreshold;

      /// <summary>
      /// While this is true, UpdateLanes returns at once, and the WebOffset setter stores values
      /// locally without pushing them into DistortionOffsetSettings.
      /// </summary>
      private bool m_Restoring = false;
      /// <summary>
      /// Makes DeactivateInspection act once; Reload clears it, so the first edit after a reload
      /// deactivates inspection again.
      /// </summary>
      private bool m_InspectionDeactivated = false;

      /// <summary>
      /// Starts with an empty handler, so the event can be raised without a null check.
      /// </summary>
      public event System.Action RequestClose = () => { };
      public string Title { get { return UserMessages.LANE_SETTINGS; } }

      public ICommand Ok { get; private set; }
      public ICommand Cancel { get; private set; }
      public ICommand ExecuteAutoMatrix { get; private set; }
      public ICommand ExecuteReferenceImage { get; private set; }
      public ICommand ClearAutoMatrix { get; private set; }

      /// <summary>
      /// Set to false while auto-matrix detection runs. It is recomputed as UseFineInspection and
      /// ReferenceImagePresent when the reference image service reports a change.
      /// </summary>
      public bool ControlsEnabled
      {
         get { return m_ControlsEnabled; }
         set
         {
            if (value != m_ControlsEnabled)
            {
               m_ControlsEnabled = value;
               OnPropertyChanged("ControlsEnabled");
            }
         }
      }

      /// <summary>
      /// Starts with a no-op handler, so OnPropertyChanged and the empty-name raises in Reload and
      /// OnLanesChanged can invoke it without a null check.
      /// </summary>
      public event PropertyChangedEventHandler PropertyChanged = (a, b) => { };
      /// <summary>
      /// UpdateLanes only sets m_Updated when it is called while this flag is true; after an
      /// update, a set m_Updated triggers one more UpdateLanes(false, false).
      /// </summary>
      private bool m_Updating = false;
      /// <summary>
      /// Set while the WebOffset setter writes into DistortionOffsetSettings, so the echoed change
      /// coming back through OnDistortionOffsetSettingsChange is ignored by the setter.
      /// </summary>
      private bool m_UpdatingOffset = false;
      private volatile bool m_Updated = false;
      private bool m_ControlsEnabled;
      /// <summary>
      /// Holds the time of the last RequestUpdate or the last finished UpdateLanes; the timer tick
      /// measures UpdateDelay_ms from this value.
      /// </summary>
      private DateTime m_lastUpdateRequestTime = DateTime.Now;
      private readonly DispatcherTimer m_delayedAutoMatrixTimer = new DispatcherTimer();
      private bool m_laneUpdateRequested;
      /// <summary>
      /// The tick sets this while a request is pending. During that time RequestUpdate only
      /// refreshes the time, because the request flag is already set.
      /// </summary>
      private bool m_suppressAutoMatrixUpdateRequests;
      /// <summary>
      /// The dispatcher of the thread that builds the view model; OnReferenceImageServiceChanged
      /// runs its assignment on it.
      /// </summary>
      private Dispatcher m_Dispatcher = Dispatcher.CurrentDispatcher;

      public LaneConfigurationViewModel()
      {
         Cancel = new ActionCommand(p => Canceled(), p => true);
         Ok = new ActionCommand(p => Confirmed(), p => true);
         ExecuteAutoMatrix = new ActionCommand(p => RunAutoMatrix(), p => true);
         ExecuteReferenceImage = new ActionCommand(p => TakeNewReference(), p => true);
         ClearAutoMatrix = new ActionCommand(p => ClearAutoMatrixZone(), p => true);

         // These subscriptions let settings, lane and reference-image changes made elsewhere flow
         // into the properties below.
         AutoMatrixDetectionSettings.PropertyChanged += OnAutoMatrixDetectionSettingsChanged;
         m_LaneService.LanesChanged += OnLanesChanged;
         DistortionOffsetSettings.PropertyChanged += OnDistortionOffsetSettingsChange;
         m_delayedAutoMatrixTimer.Tick += OnDelayedAutoMatrixTimerTick;

         // The timer only polls. The actual debounce length is
         // AutoMatrixDetectionSettings.UpdateDelay_ms, which the tick checks.
         m_delayedAutoMatrixTimer.Interval = TimeSpan.FromMilliseconds(100);
         ReferenceImageService.AutoMatrixChanged += OnAutoMatrixChanged;
         ReferenceImageService.PropertyChanged += OnReferenceImageServiceChanged;
         InspectionSettings.PropertyChanged += OnInspectionSettingsChanged;
         // Runs last, so the fields hold the current settings and lane geometry before any binding
         // reads them.
         Reload();
      }

      public void HideChildWindows()
      {
      }

      /// <summary>
      /// Settings are written before the grab is queued. InvokeAsync runs the grab later on the
      /// current dispatcher, not inside the command handler.
      /// </summary>
      private void TakeNewReference()
      {
         ApplySettings();
         Dispatcher.CurrentDispatcher.InvokeAsync(() => TubeScanMain.Instance.GrabNewReferenceImage());
      }

      /// <summary>
      /// On Started, the controls are disabled and the dispatcher is pumped so the disabled state
      /// can render before detection goes on; every other state enables them again.
      /// </summary>
      private void OnAutoMatrixChanged(AutoMatrixState state)
      {
         switch (state)
         {
            case AutoMatrixState.Started:
               {
                  ControlsEnabled = false;
                  AllowUIToUpdate();
               }
               break;
            default:
               ControlsEnabled = true;
               break;
         }
      }

		/// <summary>
		/// Pushes a nested dispatcher frame that ends when a Render-priority callback runs, so
		/// queued work at Render priority and above is processed first. The following synchronous
		/// Invoke at Background priority then drains queued items down to Background priority.
		/// </summary>
		void AllowUIToUpdate()
		{
			DispatcherFrame frame = new DispatcherFrame();
			Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render, new DispatcherOperationCallback(delegate (object parameter)
			{
				frame.Continue = false;
				return null;
			}
				), null);

			Dispatcher.PushFrame(frame);
			// Force the dispatcher to run any background operations now
			Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
		}

		/// <summary>
		/// Debounce step: nothing happens until a request is pending. For example, with
		/// UpdateDelay_ms at 500 and a threshold change at time 0, ticks at about 100 to 500 ms do
		/// nothing and the first tick after 500 ms runs the update. Any further change in between
		/// moves the start point forward.
		/// </summary>
		private void OnDelayedAutoMatrixTimerTick(object sender, EventArgs e)
      {
         if (m_laneUpdateRequested)
         {
            m_suppressAutoMatrixUpdateRequests = true;

            if ((DateTime.Now - m_lastUpdateRequestTime).TotalMilliseconds > AutoMatrixDetectionSettings.UpdateDelay_ms)
            {
               m_laneUpdateRequested = false;
               // Renews the lanes and also runs auto-matrix detection; only then is the request
               // window closed and the timer stopped.
               UpdateLanes(true, true);
               m_suppressAutoMatrixUpdateRequests = false;

               m_delayedAutoMatrixTimer.Stop();
            }
         }
      }

      /// <summary>
      /// Clears the auto-matrix flag on the reference info, resets the zone processing auto-matrix
      /// data and shows the reference again.
      /// </summary>
      private void ClearAutoMatrixZone()
      {
         ReferenceImageService.ReferenceImageInfo.HasAutoMatrix = false;
         Brilato.Core.tsProductionData.Instance.ZoneProcessing.ResetAutoMatrixData();
         TubeScanMain.Instance.ShowNewReference();
      }

      /// <summary>
      /// Does nothing without a reference image. The detection rectangle spans from the left to the
      /// right inspection lane boundary and from row 0 to RowsInUse; with boundaries 120 and 880
      /// and 400 rows, it is 760 by 400 at (120, 0).
      /// </summary>
      private void RunAutoMatrix()
      {
         var referenceImageInfo = ReferenceImageService.ReferenceImageInfo;

         if (!referenceImageInfo.IsEmpty)
         {
            var inspectionLanes = this.LaneService.GetInspectionLanes();

            var expandedMatrixDetectionRectangle =
                System.Drawing.Rectangle.FromLTRB(
                    inspectionLanes.GetLeftInspectionLaneBoundary(),
                    0,
                    inspectionLanes.GetRightInspectionLaneBoundary(),
                    referenceImageInfo.RowsInUse);

            ReferenceImageService.RunAutoMatrix(referenceImageInfo, expandedMatrixDetectionRectangle, AutoLane, true, true);
         }
      }

      private void OnDistortionOffsetSettingsChange(object sender, PropertyChangedEventArgs e)
      {
         switch (e.PropertyName)
         {
            // Goes through the WebOffset setter, which skips the value while that setter is itself
            // writing the setting.
            case nameof(DistortionOffsetSettings.WebOffsetMM):
               WebOffset = DistortionOffsetSettings.WebOffsetMM;
               break;
            case nameof(DistortionOffsetSettings.AllowWebMovement):
               OnPropertyChanged(nameof(WebOffsetVisible));
               break;
         }
      }

      /// <summary>
      /// Mirrors setting changes into the public properties, so their side effects apply. A
      /// threshold change starts the debounced lane update, and turning lane detection off updates
      /// at once.
      /// </summary>
      private void OnAutoMatrixDetectionSettingsChanged(object sender, PropertyChangedEventArgs e)
      {
         switch (e.PropertyName)
         {
            case nameof(AutoMatrixDetectionSettings.ThresholdAsGrayValue):
               Threshold = AutoMatrixDetectionSettings.ThresholdAsGrayValue;
               break;
            case nameof(AutoMatrixDetectionSettings.MinimumMatrixDetectionThresholdInGrayValues):
               MinThreshold = (double)AutoMatrixDetectionSettings.MinimumMatrixDetectionThresholdInGrayValues;
               break;
            case nameof(AutoMatrixDetectionSettings.MaximumMatrixDetectionThresholdInGrayValues):
               MaxThreshold = (double)AutoMatrixDetectionSettings.MaximumMatrixDetectionThresholdInGrayValues;
               break;
            case nameof(AutoMatrixDetectionSettings.LaneDetectionEnabled):
               AutoLane = AutoMatrixDetectionSettings.LaneDetectionEnabled;
               break;
            case nameof(AutoMatrixDetectionSettings.WebDetectionEnabled):
               AutoWeb = AutoMatrixDetectionSettings.WebDetectionEnabled;
               break;
            case nameof(AutoMatrixDetectionSettings.LabelTopCorrectionEnabled):
               LabelTop = AutoMatrixDetectionSettings.LabelTopCorrectionEnabled;
               break;
         }
      }

      private void OnInspectionSettingsChanged(object sender, PropertyChangedEventArgs e)
      {
         if (e.PropertyName == nameof(InspectionSettings.UseFineInspection))
         {
            // Only the flag is copied here; the AutoMatrix setter starts no lane update.
            AutoMatrix = InspectionSettings.UseFineInspection;
         }
      }

      private void OnReferenceImageServiceChanged(object sender, PropertyChangedEventArgs e)
      {
         switch (e.PropertyName)
         {
            case nameof(ReferenceImageService.CameraRepeatY):
            case nameof(ReferenceImageService.ReferenceImagePresent):
               // The assignment runs synchronously on the dispatcher captured at construction,
               // whatever thread raised the event.
               m_Dispatcher.Invoke(
                  () => ControlsEnabled = InspectionSettings.UseFineInspection && ReferenceImageService.ReferenceImagePresent);
               break;
         }
      }

      public bool LanesVisible { get; set; } = true;

      /// <summary>
      /// Refreshes the cached count and width from the lane service, then raises a change with an
      /// empty name so every binding reads again.
      /// </summary>
      private void OnLanesChanged(object sender, bool e)
      {
         if (m_LaneCount != m_LaneService.LaneCount) 
         { 
            m_LaneCount = m_LaneService.LaneCount;
         }

         double laneWidth = m_LaneService.GetWebLanes().GetLaneWidth();
         if (m_LaneWidth != laneWidth)
         {
            // NaN is never equal to itself, so the comparison above is true when both widths are
            // NaN; this test skips the copy only in that case.
            if ((!Double.IsNaN(m_LaneWidth)) || (!Double.IsNaN(laneWidth)))
            { 
               m_LaneWidth = laneWidth;
            }
         }

         PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
      }

      /// <summary>
      /// Writes the backing fields directly instead of using the setters, so a reload starts no
      /// lane update, no timer and no deactivation.
      /// </summary>
      public void Reload(bool topDetectionVisible = false, bool lanesVisible = true)
      {
         m_LaneCount = m_LaneService.LaneCount;
         m_LaneWidth = m_LaneService.GetWebLanes().GetLaneWidth();

         m_Threshold = AutoMatrixDetectionSettings.ThresholdAsGrayValue;
         m_MinThreshold = AutoMatrixDetectionSettings.MinimumMatrixDetectionThresholdInGrayValues;
         m_MaxThreshold = AutoMatrixDetectionSettings.MaximumMatrixDetectionThresholdInGrayValues;
         m_AutoMatrix = InspectionSettings.UseFineInspection;
         m_AutoLane = AutoMatrixDetectionSettings.LaneDetectionEnabled;
         m_WebOffset = DistortionOffsetSettings.WebOffsetMM;
         m_ControlsEnabled = InspectionSettings.UseFineInspection && ReferenceImageService.ReferenceImagePresent;
         TopDetectionVisible = topDetectionVisible;
         LanesVisible = lanesVisible;
         m_InspectionDeactivated = false;

         PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
      }

      /// <summary>
      /// Pushes only the threshold, lane detection and web offset; lane geometry goes to the lane
      /// service through SetLanes. The byte cast drops the fraction, so 127.8 becomes 127.
      /// </summary>
      public void ApplySettings()
      {
         AutoMatrixDetectionSettings.ThresholdAsGrayValue = (byte)this.Threshold;
         AutoMatrixDetectionSettings.LaneDetectionEnabled = this.AutoLane;
         DistortionOffsetSettings.WebOffsetMM = this.WebOffset;
      }

      /// <summary>
      /// Clamps the count to between 1 and MaximumNumberOfLanes, then derives an even width from
      /// the current span. For example, with MaxWidth 300, a minimum of 40, a span of 200 and value
      /// 8, the width is 25, raised to 40; 320 exceeds 300, so the count becomes 7 and the width
      /// 300/7, about 42.857.
      /// </summary>
      public int LaneCount
      {
         get { return m_LaneCount; }
         set
         {
            if (value > MaximumNumberOfLanes)  
            { 
               value = MaximumNumberOfLanes; 
            }
            if (value < 1)
            { 
               value = 1;
            }
            double newLaneWidth = Width / value;
            // A NaN span, from unset dividers, falls back to the full available width.
            if (Double.IsNaN(newLaneWidth))
            { 
               newLaneWidth = MaxWidth;
            }
            if (newLaneWidth < m_LaneService.MinLaneWidthMM)
            {
               // Set the new minimum lane width, but don't exceed the available range
               newLaneWidth = m_LaneService.MinLaneWidthMM;
            }
            // Rounding to 5 decimals keeps floating-point noise from counting as an overflow.
            if (Math.Round(newLaneWidth * value, 5) > Math.Round(MaxWidth, 5))
            {
               value = (int)(MaxWidth / newLaneWidth);
               newLaneWidth = MaxWidth / value;
            }
            // Commits when the count changed or when the width is still unknown; LaneWidth is
            // announced only if it actually changed.
            if ((m_LaneCount != value) || (Double.IsNaN(m_LaneWidth)))
            {
               m_LaneCount = value;
               if (newLaneWidth != m_LaneWidth) 
               { 
                  m_LaneWidth = newLaneWidth;
                  OnPropertyChanged("LaneWidth"); 
               }
               OnPropertyChanged("LaneCount");
               // Renews the lanes without running auto-matrix detection.
               UpdateLanes(true, false);
            }
         }
      }

      /// <summary>
      /// In the lane-output modes the count is capped at 4, 6 or 10, but never above
      /// LaneDividerSettings.MaxNumberOfLanes; Regular and any other mode use that setting alone.
      /// </summary>
      private int MaximumNumberOfLanes
      {
         get
         {
            switch (IOControlSettings.DefectControlMethod)
            {
               case DefectSignalOutputMethod.LaneOutput4:
                  {
                     return Math.Min(4, LaneDividerSettings.MaxNumberOfLanes);
                  }
               case DefectSignalOutputMethod.LaneOutput6:
                  {
                     return Math.Min(6, LaneDividerSettings.MaxNumberOfLanes);
                  }
               case DefectSignalOutputMethod.LaneOutput10:
                  {
                     return Math.Min(10, LaneDividerSettings.MaxNumberOfLanes);
                  }
               default:
               case DefectSignalOutputMethod.Regular:
                  {
                     return LaneDividerSettings.MaxNumberOfLanes;
                  }
            }
         }
      }

      /// <summary>
      /// Raises the width to the lane service minimum, then reduces the count if the lanes no
      /// longer fit. With MaxWidth 300, a count of 4 and a width of 90, 360 exceeds 300, so the
      /// count becomes 3; it never drops below 1.
      /// </summary>
      public double LaneWidth
      {
         get { return m_LaneWidth; }
         set
         {
            if (value < m_LaneService.MinLaneWidthMM)
            {
               // Set the new minimum lane width, but don't exceed the available range
               value = m_LaneService.MinLaneWidthMM;
               // Raised even when the stored width turns out unchanged, so a binding that shows
               // the rejected smaller value is refreshed.
               OnPropertyChanged("LaneWidth");
            }
            if (m_LaneWidth != value)
            {
               m_LaneWidth = value;
               if (m_LaneCount * value > MaxWidth)
               {
                  m_LaneCount = Math.Max(1, (int)(MaxWidth / value));
                  OnPropertyChanged("LaneCount");
               }
               OnPropertyChanged("LaneWidth");
               UpdateLanes(true, false);
            }
         }
      }

      public bool WebOffsetVisible
      {
         get { return DistortionOffsetSettings.AllowWebMovement; }
      }

      public bool TopDetectionVisible { get; set; }

      /// <summary>
      /// Outside restore, the value is written into DistortionOffsetSettings and read back, so
      /// whatever value that setting keeps is what this property shows.
      /// </summary>
      public double WebOffset
      {
         get { return m_WebOffset; }
         set
         {
            if ((!m_UpdatingOffset) && (value != m_WebOffset))
            {
               if (m_Restoring)
               {
                  m_WebOffset = value;
                  OnPropertyChanged("WebOffset");
               }
               else
               {
                  //This is called to limit the offset to the maximum value.
                  if (DistortionOffsetSettings.WebOffsetMM != value)
                  {
                     m_UpdatingOffset = true;
                     DistortionOffsetSettings.WebOffsetMM = value;
                     m_UpdatingOffset = false;

                     value = DistortionOffsetSettings.WebOffsetMM;
                  }

                  if (m_WebOffset != value)
                  {
                     m_WebOffset = value;
                     OnPropertyChanged("WebOffset");
                  }
               }
            }
         }
      }

      /// <summary>
      /// Starts the debounce timer and marks a request; the lane update with auto-matrix detection
      /// happens later in OnDelayedAutoMatrixTimerTick.
      /// </summary>
      public double Threshold
      {
         get { return m_Threshold; }
         set
         {
            if (m_Threshold != value)
            {
               m_delayedAutoMatrixTimer.Start();
               m_Threshold = value;
               RequestUpdate();
               OnPropertyChanged("Threshold");
            }
         }
      }

      public double MinThreshold
      {
         get { return m_MinThreshold; }
         set
         {
            if (m_MinThreshold != value)
            {
               m_MinThreshold = value;
               OnPropertyChanged("MinThreshold");
            }
         }
      }

      public double MaxThreshold
      {
         get { return m_MaxThreshold; }
         set
         {
            if (m_MaxThreshold != value)
            {
               m_MaxThreshold = value;
               OnPropertyChanged("MaxThreshold");
            }
         }
      }

      public bool AutoMatrix
      {
         get { return m_AutoMatrix; }
         set
         {
            if (m_AutoMatrix != value)
            {
               m_AutoMatrix = value;
               OnPropertyChanged("AutoMatrix");
               // No need for update
            }
         }
      }

      public bool LaneDetectionPossible
      {
         // True only while exactly one lane is configured.
         get { return LaneCount == 1; }
      }
      /// <summary>
      /// Switching on schedules the debounced update with auto-matrix detection. Switching off
      /// calls UpdateLanes at once without renewing lanes, which still deactivates inspection and
      /// writes the flag through ApplySettings.
      /// </summary>
      public bool AutoLane
      {
         get { return m_AutoLane; }
         set
         {
            if (m_AutoLane != value)
            {
               m_AutoLane = value;
               OnPropertyChanged("AutoLane");
               if (m_AutoLane)
               {
                  m_delayedAutoMatrixTimer.Start();
                  RequestUpdate();
               }
               else
               {
                  UpdateLanes(false, false);
               }
            }
         }
      }

      public bool LabelTop
      {
         get { return AutoMatrixDetectionSettings.LabelTopCorrectionEnabled; }
         set
         {
            if (AutoMatrixDetectionSettings.LabelTopCorrectionEnabled != value)
            {
               AutoMatrixDetectionSettings.LabelTopCorrectionEnabled = value;
               OnPropertyChanged("LabelTop");
               // No need for update
            }
         }
      }

      public bool AutoWeb
      {
         get { return AutoMatrixDetectionSettings.WebDetectionEnabled; }
         set
         {
            if (AutoMatrixDetectionSettings.WebDetectionEnabled != value)
            {
               AutoMatrixDetectionSettings.WebDetectionEnabled = value;
               OnPropertyChanged("AutoWeb");
               // No need for update
            }
         }
      }

      /// <summary>
      /// Resets the repeat count, enables the lane count button on the main form again, then writes
      /// the edited settings.
      /// </summary>
      private void Confirmed()
      {
         TubeScanMain.Instance.RepeatCountResetEventHandler(false, false);
         TubeScanMain.Instance.butSetNoOfLanes.Enabled = true;
         ApplySettings();
      }

      private void Canceled()
      {
      }

      /// <summary>
      /// Every caller here passes the name explicitly; CallerMemberName only supplies a default.
      /// </summary>
      private void OnPropertyChanged([CallerMemberName] string propertyName = "")
      {
         PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }

      /// <summary>
      /// Lane update: deactivates inspection, applies settings and, when renewLanes is set,
      /// optionally runs detection and hands the count and width to the lane service.
      /// </summary>
      private void UpdateLanes(bool renewLanes, bool executeAutoMatrixDetection)
      {
         if (m_Restoring) { return; }

         if (m_Updating)
         {
            m_Updated = true;
         }
         else
         {
            DeactivateInspection();

            ApplySettings();

            if (renewLanes)
            {
               if (executeAutoMatrixDetection)
               {
                  RunAutoMatrix();
               }

               // If the width is unknown, or the lanes exactly fill the current span to 5
               // decimals, the service divides the span evenly. With dividers at 10 and 210, 4
               // lanes of 50 take this path, while 4 lanes of 40 (160 against 200) take the
               // anchored path below.
               if (Double.IsNaN(LaneWidth) || Double.IsNaN(Width) || Math.Round(LaneCount * LaneWidth, 5) == Math.Round(Width, 5))
               {
                  m_LaneService.SetLanes(LaneCount);
               }
               else
               {
                  double left = m_LaneService.GetViewLaneDivider(0).MM;
                  double right = m_LaneService.GetViewLaneDivider(m_LaneService.LaneDividerCount - 1).MM;
                  // Unset dividers fall back to the full range limits MinLeftMM and MaxRightMM.
                  if (Double.IsNaN(left))
                  {
                     left = m_LaneService.MinLeftMM;
                  }
                  if (Double.IsNaN(right))
                  {
                     right = m_LaneService.MaxRightMM;
                  }

                  // The lanes are configured depending on their current position.
                  // If left < right, the LaneWidth is configured relative to the left boundary.
                  // In the other case, the boundaries are switched up...
                  if (left < right)
                  {
                     m_LaneService.SetLanes(m_LaneCount, left, m_LaneWidth);
                  }
                  else
                  {
                     m_LaneService.SetLanes(m_LaneCount, right, m_LaneWidth);
                  }
               }

               // Reads back what the service actually set, so the fields and bindings match its
               // lanes.
               m_LaneCount = m_LaneService.LaneCount;
               m_LaneWidth = m_LaneService.GetWebLanes().GetLaneWidth();

               OnPropertyChanged("LaneCount");
               OnPropertyChanged("LaneWidth");
            }

            m_Updating = true;
            m_Updated = false;
            m_Updating = false;

            if (m_Updated) { UpdateLanes(false, false); }

            // Moves the debounce start to now, so a pending request waits a full delay after this
            // update.
            SetLastUpdateTime();
         }
      }

      private void SetLastUpdateTime()
      {
         m_lastUpdateRequestTime = DateTime.Now;
      }

      private double Left
      {
         get
         {
            return m_LaneService.GetViewLaneDivider(0).MM;
         }
      }

      /// <summary>
      /// The outermost view divider. Left uses the first divider and this uses the last; Width
      /// takes their absolute difference, so their order does not matter.
      /// </summary>
      private double Right
      {
         get
         {
            var laneDividerCount = m_LaneService.LaneDividerCount;
            return m_LaneService.GetViewLaneDivider(laneDividerCount - 1).MM;
         }
      }

      private double Width
      {
         get
         {
            return Math.Abs(Left - Right);
         }
      }

      /// <summary>
      /// The full usable range; with MinLeftMM 0 and MaxRightMM 300, it is 300.
      /// </summary>
      private double MaxWidth
      {
         get
         {
            return m_LaneService.MaxRightMM - m_LaneService.MinLeftMM;
         }
      }

      /// <summary>
      /// Always refreshes the time; the flag is set only when the tick is not already holding a
      /// pending request.
      /// </summary>
      private void RequestUpdate()
      {
         SetLastUpdateTime();

         if (!m_suppressAutoMatrixUpdateRequests)
         {
            m_laneUpdateRequested = true;
         }
      }

      private void DeactivateInspection()
      {
         // Inspection is deactivated once per reload, however many edits follow.
         if (m_InspectionDeactivated) { return; }

         m_InspectionDeactivated = true;

         TubeScanMain.Instance.DeactivateInspection("Lane configuration changed", false);
      }

      /// <summary>
      /// These accessors look up the registry on every access rather than caching the instance.
      /// </summary>
      private static ZoneProcessingSettings ZoneProcessingSettings => ServiceExtensions.Settings[SettingsType.ZoneProcessing] as ZoneProcessingSettings;
      private static AutoMatrixDetectionSettings AutoMatrixDetectionSettings => ServiceExtensions.Settings[SettingsType.AutoMatrixDetection] as AutoMatrixDetectionSettings;
      private static IInspectionSettings InspectionSettings => ServiceExtensions.Settings[SettingsType.Inspection] as IInspectionSettings;
      private static DistortionOffsetSettings DistortionOffsetSettings => ServiceExtensions.Settings[SettingsType.DistortionOffset] as DistortionOffsetSettings;
      private ILaneDividerSettings LaneDividerSettings => ServiceExtensions.Settings[SettingsType.LaneDivider] as ILaneDividerSettings;
      private IIOControlSettings IOControlSettings => ServiceExtensions.Settings[SettingsType.IOControl] as IIOControlSettings;

      private IReferenceImageService ReferenceImageService => ServiceExtensions.Services[ServiceType.ReferenceImage] as IReferenceImageService;
      private ILaneService LaneService => ServiceExtensions.Services[ServiceType.Lane] as ILaneService;

      public bool Topmost
      {
         get { return true; }
      }
   }
}
