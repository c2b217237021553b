
/*
 * Reacts to events and Windows messages for the main inspection form: settings PropertyChanged
 * notifications, camera, production and system-state requests, external rewinder tool windows, and
 * the two-pass shutdown. Most handlers compare the changed property name with nameof(...) and call
 * one update method. Several handlers are raised off the UI thread, so they re-enter themselves
 * through Invoke or queue work on m_Dispatcher. Shutdown runs in two passes of
 * TubeScanMain_FormClosing. The first pass cancels the close and tears down services in a fixed
 * order on the UI thread. It then sets shouldOnlyClose and calls Close again, and the second pass
 * lets the window close.
 */
using JalbeNix.ServiceRegistry.ServiceContracts;
using Brilato.Core.SystemSettings;
using AuxiliaryFunctions;
using AuxiliaryFunctions.IO;

using CoarseInspection;

using CsvHelper;




using Native;

using NLog;


using Brilato;
using Brilato.Core;
using Brilato.Licensing;

using JalbeNix;
using JalbeNix.Controller.Contracts;
using JalbeNix.PdfValidation.HorizontalDistortion;
using JalbeNix.QLink.Services;
using JalbeNix.RollCounter;
using JalbeNix.ServiceRegistry;
using JalbeNix.Vision;
using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.Enums;
using JalbeNix.Vision.Services;







using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;


using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Buffers;
using TubeContracts.QLink;
using TubeContracts.QLink.Production;


using Microsoft.Win32;

using JalbeNix.Utils;
using static TubeScan.TubeScanConfiguration;
using CommandLineParser = AuxiliaryFunctions.CommandLineParser;



namespace TubeScan {
  public partial class TubeScanMain : Form, TubeForms.ITSDebug {
    /// <summary>
    /// Chooses the image laid over the strobe view. Reference returns the reference buffer itself.
    /// The three averaging modes ask the averaging creator for an overlay limited to the
    /// reference's used columns and rows, or to no region when there is no reference. Average sets
    /// both trailing flags, AverageMin clears the third and AverageMax clears the second. Unlisted
    /// modes return null.
    /// </summary>
    private IExclusiveNativeBuffer GetOverlay(IExclusiveNativeBuffer reference, StrobeOverlay overlay) {
      Rectangle? effectiveRegion = null;
      if (reference != null) {
        effectiveRegion = new Rectangle(0, 0, reference.ColumnsInUse, reference.RowsInUse);
      }

      IExclusiveNativeBuffer maskImage = null;

      switch (overlay) {
        case StrobeOverlay.Reference:
          maskImage = reference;
          break;
        case StrobeOverlay.Average:
          maskImage = AveragingMinMaxCreator.Instance.DrawAveragingOverlay(true, true, true, effectiveRegion);
          break;
        case StrobeOverlay.AverageMin:
          maskImage = AveragingMinMaxCreator.Instance.DrawAveragingOverlay(true, true, false, effectiveRegion);
          break;
        case StrobeOverlay.AverageMax:
          maskImage = AveragingMinMaxCreator.Instance.DrawAveragingOverlay(true, false, true, effectiveRegion);
          break;
        case StrobeOverlay.FeatureMap:
          var tgtImage = m_RepeatReferenceHandling.CreateUpsampledFeatureMap();
          // The feature map is used only when its height matches the reference; otherwise no
          // overlay is returned. Without a reference no overlay is returned either.
          if (tgtImage != null && reference != null && reference.RowsInUse == tgtImage.RowsInUse) {
            // The feature map is rendered to a grayscale bitmap and loaded back into the same
            // buffer, and only that buffer is returned. The bitmap is disposed as soon as the
            // using block ends.
            using (var bmp = tgtImage.AsGrayscaleToBitmap(false)) {
              tgtImage.FromBitmap(bmp, false);
              maskImage = tgtImage;
            }
          }

          break;
        default:
          break;
      }

      return maskImage;
    }

    /// <summary>
    /// Only the switch to disabled inspection is handled, by collapsing the dynamic roll map;
    /// enabling inspection does nothing here.
    /// </summary>
    private void OnInspectionChanged(object arg1, InspectionChangedEventArgs arg2) {
      if (!m_InspectionService.InspectionEnabled) {
        MinimizeDynamicRollMapWindow();
      }
    }

    /// <summary>
    /// Each time a system storage is loaded, the QLink signal service is emptied.
    /// </summary>
    private void OnSystemLoad(TubeContracts.IO.IStorage obj) {
      m_QLinkSignalService.Clear();
    }

    #region [PC POWER LINE REMOVED HANDLING]

    /// <summary>
    /// The custom close message starts shutdown only when WParam and LParam both carry the expected
    /// values. It sets PowerLineDown and ShouldShutdownSystem first, so the closing sequence can
    /// see them. Neither the custom message nor WM_QUERYENDSESSION is forwarded to base.WndProc;
    /// all other messages are.
    /// </summary>
    protected override void WndProc(ref Message m) {
      if (m.Msg == WM_MY_TUBESCANCLOSE) {
        if (m.WParam.ToInt32() == 0xAA00)
          if (m.LParam.ToInt32() == 0xCCEE) {
            PowerLineDown = true;
            ShouldShutdownSystem = true;
            TubeScanMain_FormClosing(this, new FormClosingEventArgs(CloseReason.ApplicationExitCall, false));
          }
      }
      else if (m.Msg == WM_QUERYENDSESSION) {
        // The closing handler is called directly instead of Close(). Its first pass cancels the
        // close and starts the asynchronous shutdown sequence.
        TubeScanMain_FormClosing(this, new FormClosingEventArgs(CloseReason.WindowsShutDown, false));
      }
      else {
        base.WndProc(ref m);
      }
    }

    #endregion [PC POWER LINE REMOVED HANDLING]

    #region [WINDOW HANDLING]

    /// <summary>
    /// A form that cannot take focus is pushed behind other windows. Otherwise the external
    /// rewinder tool, if it was ever opened, is minimized so the main window stays in front.
    /// </summary>
    private void TubeScanMain_Activated(object sender, EventArgs e) {
      if (CanFocus == false) {
        SendToBack();
      }
      else {
        m_TableRewinderController?.Minimize();
      }
    }

    public static void SetPrimaryMonitorFormSize(Form form) {
      form.Size = AuxiliaryFunctions.nqConst.PrimaryMonitorRectangle.Size;
    }

    /// <summary>
    /// Without a second monitor, the traversing camera WPF window is hidden. The main form is then
    /// brought to the front, and a visible settings window is raised after it so that it ends up on
    /// top of the main form.
    /// </summary>
    public void AfterTraversingCameraControlWindowHide() {
      if (Brilato.Core.nqPresentation.SecondMonitorAvailable == false) {
        traversingCameraWindowWPF.Visibility = System.Windows.Visibility.Hidden;
      }

      BringToFront();

      if (settingsWindow == null) {
        return;
      }

      if (settingsWindow.Visible) {
        settingsWindow.BringToFront();
      }
    }

    #endregion [WINDOW HANDLING]

    /// <summary>
    /// Every key WinForms treats as a dialog key (Tab, arrows, Enter and so on) is first passed to
    /// OnKeyDown and CheckKey and then to the default handling, so the form's key logic also sees
    /// those keys.
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    protected override bool ProcessDialogKey(Keys keyData) {
      OnKeyDown(new KeyEventArgs(keyData));
      CheckKey(keyData);
      return base.ProcessDialogKey(keyData);
    }

    /// <summary>
    /// Copies the ready flag onto the configured output pin. IOPins.None means no pin is
    /// configured, so no IO call is made.
    /// </summary>
    private void HandleInspectionReadyOutputPin(object arg1, ReadyForInspectionEventArgs arg2) {
      if (m_IOControlSettings.InspectionReadyOutput != IOPins.None) {
        m_IOControlService.SetIO(m_IOControlSettings.InspectionReadyOutput, arg2.Ready, true);
      }
    }

    /// <summary>
    /// Counts warnings and errors in separate factory counters; any other severity is ignored.
    /// </summary>
    private void OnCameraError(object sender, CameraErrorEventArgs e) {
      switch (e.Severity) {
        case CameraErrorSeverity.Warning:
          m_FactoryService[FactoryData.CameraWarnings]++;
          break;
        case CameraErrorSeverity.Error:
          m_FactoryService[FactoryData.CameraErrors]++;
          break;
      }
    }

    /// <summary>
    /// The full flag is cleared first, so it stays false whenever the check is skipped (debugger
    /// attached, no press or archiver license, or the free-space query fails). Both thresholds are
    /// in GB and are disabled by a value of zero or less. The full flag is checked only inside the
    /// warning branch, so it can be set only when the warning popup is also shown.
    /// </summary>
    private void CheckNASSpace() {
      m_OrderDirectoryFull = false;

      if (!Debugger.IsAttached && s_licenseService.IsQLinkPressOrArchiver() && AuxiliaryFunctions.IO.Directories.GetDirectoryFree(AuxiliaryFunctions.IO.Directories.PathOrders, out string path, out long free, out long size)) {
        int disableJobAt = m_QLinkSettings.MinOrdersSpaceGB;
        int warnAt = m_QLinkSettings.WarnOrdersSpaceGB;
        // 1073741824 is 2^30 bytes per GB. Example: warnAt 20 gives 21474836480 bytes. With
        // disableJobAt 5 and 3 GB free, the popup appears and m_OrderDirectoryFull becomes true.
        if (warnAt > 0 && free < 1073741824L * warnAt) {
          string virtualDirectory = AuxiliaryFunctions.IO.Directories.PathOrders;

          // When the resolved path differs from the configured orders path (case-insensitive), the
          // message shows both paths joined by " -> ".
          if (!virtualDirectory.Equals(path, StringComparison.InvariantCultureIgnoreCase)) {
            virtualDirectory += " -> " + path;
          }

          (double freeSize, SizeUnit freeUnit) = AuxiliaryFunctions.AuxMath.BytesToSize(free);
          (double totalSize, SizeUnit sizeUnit) = AuxiliaryFunctions.AuxMath.BytesToSize(size);

          m_StatusMessageService.PopupMessage(string.Format(TubeResources.UserMessages.NAS_GETTING_FULL_WARNING, virtualDirectory, freeSize, freeUnit, totalSize, sizeUnit, disableJobAt));

          if (disableJobAt > 0 && free < 1073741824L * disableJobAt) {
            m_OrderDirectoryFull = true;
          }
        }
      }
    }

    /// <summary>
    /// A null or empty property name means all properties changed, so it is handled like a change
    /// of the tracked height. The old and new values are written to crash diagnostics, and the new
    /// value is kept as the "old" value for the next change.
    /// </summary>
    private void OnImageAcquisitionSettingsChanged(object sender, PropertyChangedEventArgs e) {
      switch (e.PropertyName) {
        case null:
        case "":
        case nameof(m_ImageAcquisitionSettings.CameraRepeatHeightCorrected_lines):
          CrashDiagnostic.Add("CameraRepeatHeightLinesChanged", $"CameraRepeatHeightCorrected_lines: {m_OldCameraRepeatHeightCorrected_lines} => {m_ImageAcquisitionSettings.CameraRepeatHeightCorrected_lines}");
          m_OldCameraRepeatHeightCorrected_lines = m_ImageAcquisitionSettings.CameraRepeatHeightCorrected_lines;
          break;
      }
    }

    /// <summary>
    /// Same pattern as the acquisition handler, for the stripe height.
    /// </summary>
    private void OnScanModeInspectionSettingsChanged(object sender, PropertyChangedEventArgs e) {
      switch (e.PropertyName) {
        case null:
        case "":
        case nameof(m_ScanModeInspectionSettings.CameraStripeHeight_lines):
          CrashDiagnostic.Add("CameraStripeHeightChanged", $"CameraStripeHeight_lines: {m_OldCameraStripeHeight_lines} => {m_ScanModeInspectionSettings.CameraStripeHeight_lines}");
          m_OldCameraStripeHeight_lines = m_ScanModeInspectionSettings.CameraStripeHeight_lines;
          break;
      }
    }

    /// <summary>
    /// The rewinder button is shown with the matching image for horizontal or vertical rewinders,
    /// and hidden for None and for any other value.
    /// </summary>
    private void UpdateRewinderType() {
      switch (m_HardwareSettings.RewinderType) {
        case RewinderType.None:
          btnTableRewinderControl.Visible = false;
          break;
        case RewinderType.Horizontal:
          btnTableRewinderControl.Image = Properties.Resources.butRewinderHorizontal;
          btnTableRewinderControl.Visible = true;
          break;
        case RewinderType.Vertical:
          btnTableRewinderControl.Image = Properties.Resources.butRewinderVertical;
          btnTableRewinderControl.Visible = true;
          break;
        default:
          btnTableRewinderControl.Visible = false;
          break;
      }
    }

    /// <summary>
    /// A null or empty name means all properties changed, which also refreshes the rewinder button.
    /// </summary>
    private void OnHardwareSettingsChanged(object sender, PropertyChangedEventArgs e) {
      switch (e.PropertyName) {
        case null:
        case "":
        case nameof(HardwareSettings.RewinderType):
          UpdateRewinderType();
          break;
      }
    }

    /// <summary>
    /// Reacts to a null name or to either sample-zone coordinate. It flags the registration
    /// position for update and queues AdjustRepeatZone on the dispatcher, so the handler returns
    /// without waiting.
    /// </summary>
    private void OnRegistrationChanged(object sender, PropertyChangedEventArgs e) {
      switch (e.PropertyName) {
        case null:
        case nameof(DefectDetectionSettings.RegistrationSampleZoneX):
        case nameof(DefectDetectionSettings.RegistrationSampleZoneY):
          m_RepeatRegistration.UpdateRegistrationPosition = true;
          m_Dispatcher.InvokeAsync(AdjustRepeatZone);
          break;
      }
    }

    /// <summary>
    /// The external tool wrapper is created once and reused. Keyboard handlers are attached only at
    /// creation, so changing ShowNumPadForRewinderTool afterwards does not affect an existing
    /// wrapper. The flag passed is true unless a debugger is attached without the Topmost
    /// command-line argument.
    /// </summary>
    private void btnTableRewinderControl_Click(object sender, EventArgs e) {
      if (m_HardwareSettings.RewinderType != RewinderType.None) {
        if (m_TableRewinderController == null) {
          m_TableRewinderController = new AuxiliaryFunctions.ExternalApplication(m_HardwareSettings.RewinderToolPath,null, !Debugger.IsAttached || CommandLineParser.Arguments.Instance["Topmost"].IsSet);
          if (m_HardwareSettings.ShowNumPadForRewinderTool == true) {
            m_TableRewinderController.OnHideKeyboard += OnHideTableRewinderKeyboard;
            m_TableRewinderController.OnShowKeyboard += OnShowTableRewinderKeyboard;
          }
        }

        m_TableRewinderController.Show();
      }
    }


    /// <summary>
    /// Any open keyboard is closed and its position remembered before a new number pad is opened
    /// for the given window handle. Once a position has been stored, the new pad reopens there, so
    /// a pad the user moved keeps its place.
    /// </summary>
    private void OnShowTableRewinderKeyboard(IntPtr obj) {
      if (m_TableRewinderKeyboard != null) {
        m_TableRewinderKeyboardLocation = m_TableRewinderKeyboard.Location;
        m_TableRewinderKeyboard.Close();
      }

      m_TableRewinderKeyboard = TubeControls.nqNumKeyboard.OpenNumBlock(obj);

      if (!m_TableRewinderKeyboardLocation.IsEmpty) {
        m_TableRewinderKeyboard.Location = m_TableRewinderKeyboardLocation;
      }
    }

    /// <summary>
    /// Stores the position, closes the pad and clears the field, so a later show or hide does not
    /// touch the closed pad.
    /// </summary>
    private void OnHideTableRewinderKeyboard(IntPtr obj) {
      if (m_TableRewinderKeyboard != null) {
        m_TableRewinderKeyboardLocation = m_TableRewinderKeyboard.Location;
        m_TableRewinderKeyboard.Close();
        m_TableRewinderKeyboard = null;
      }
    }

    private void OnUISettingsChanged(object sender, PropertyChangedEventArgs e) {
      if (e.PropertyName == nameof(m_UISettings.MovableMainWindow)) {
        ChangeWindowStyle();
      }
    }

    /// <summary>
    /// Movable mode makes a sizable window with a 1024x768 client area. It is placed at the stored
    /// position, clamped so its right and bottom edges stay inside the working area of the screen
    /// containing that position. If no screen contains it, the window goes to (0,0). Example:
    /// working area right 1920, stored X 1500, Width 1040 gives 1500+1040&gt;1920, so X becomes
    /// 880. Fixed mode pins the window borderless and maximized on the primary monitor. Lane
    /// dividers are refreshed in both cases.
    /// </summary>
    private void ChangeWindowStyle() {
      if (m_UISettings.MovableMainWindow) {
        ControlBox = false;
        WindowState = FormWindowState.Normal;
        FormBorderStyle = FormBorderStyle.Sizable;
        ClientSize = new System.Drawing.Size(1024, 768);
        System.Drawing.Point newMainWindowLocation = new System.Drawing.Point(0, 0);
        System.Drawing.Point mainWindowPosition = m_UISettings.MainWindowPosition;

        foreach (Screen screen in Screen.AllScreens) {
          if (screen.Bounds.Contains(mainWindowPosition)) {
            int right = screen.WorkingArea.Right;
            int bottom = screen.WorkingArea.Bottom;
            newMainWindowLocation.X = mainWindowPosition.X + Width > right ? right - Width : mainWindowPosition.X;
            newMainWindowLocation.Y = mainWindowPosition.Y + Height > bottom ? bottom - Height : mainWindowPosition.Y;
            break;
          }
        }

        // The handler is attached before Location is set, so the clamped position is written back
        // to the settings.
        LocationChanged += OnLocationChanged;
        Location = newMainWindowLocation;
      }
      else {
        LocationChanged -= OnLocationChanged;
        Left = AuxiliaryFunctions.nqConst.PrimaryMonitorRectangle.Left;
        Top = AuxiliaryFunctions.nqConst.PrimaryMonitorRectangle.Top;
        FormBorderStyle = FormBorderStyle.None;
        WindowState = FormWindowState.Maximized;
      }
      RefreshLaneDividers();
    }

    private void OnLocationChanged(object sender, EventArgs e) {
      m_UISettings.MainWindowPosition = Location;
    }

    /// <summary>
    /// On Done, a worker task re-enables the control panel and then shows the new reference on the
    /// UI thread, logging display errors as warnings. The outer catch covers only scheduling the
    /// task. Every other state sets the overrun suppression flag, and this handler never clears it.
    /// </summary>
    private void OnAutoMatrixChanged(AutoMatrixState obj) {
      if (obj == AutoMatrixState.Done) {
        try {
          Task.Run(() => {
            _inv_SetControlPanelEnabledState(true);
            Invoke(new Action(() => {
              try {
                ShowNewReference();
              } catch (Exception ex) {
                log.Warn(ex, "Error showing new reference image");
              }
            }));
          });
        } catch (Exception ex) {
          log.Warn(ex, "Error invoking ShowNewReference");
        }
      }
      else {
        m_suppressDataOverrunHandling = true;
      }
    }

    /// <summary>
    /// Changing whether the defect queue is shown stops offline mode of the feature control.
    /// </summary>
    private void OnDefectQueueSettingsPropertyChanged(object sender, PropertyChangedEventArgs e) {
      if (e.PropertyName == nameof(m_DefectQueueSettings.Show)) {
        m_featureControl.StopOffline();
      }
    }

    /// <summary>
    /// Switching the dynamic roll map on or off also stops offline mode.
    /// </summary>
    private void OnRollMapSettingsPropertyChanged(object sender, PropertyChangedEventArgs e) {
      if (e.PropertyName == nameof(m_RollMapSettings.UseDynamicRollMap)) {
        m_featureControl.StopOffline();
      }
    }

    private void OnVDPZonesAccepted() {
      m_InspectionService.InvalidateMinMaxImages();
    }

    /// <summary>
    /// The reference image info is written into the saved job's directory. An empty info is
    /// skipped, so no reference file is written.
    /// </summary>
    private void OnJobSave(TubeContracts.IO.IStorage obj) {
      var refInfo = m_ReferenceImageService.ReferenceImageInfo;

      if (!refInfo.IsEmpty) {
        refInfo.Save(Path.Combine(obj.Info.Directory, Files.ReferenceFileName));
      }
    }

    /// <summary>
    /// Changing the number of enhanced blobs deactivates inspection, giving the reason string.
    /// </summary>
    private void OnDefectViewEnhancementSettingsChanged(object sender, PropertyChangedEventArgs e) {
      if (e.PropertyName == nameof(m_DefectViewEnhancementSettings.NumberOfBlobsToEnhancePerBlobFilter)) {
        DeactivateInspection("Blob filter enhancement changed");
      }
    }

    /// <summary>
    /// Pause and resume both clear the defect and rewinder control queues; only the second argument
    /// differs, false here and true on resume.
    /// </summary>
    private void OnCameraPaused(object sender, CameraStripeEventArgs args) {
      ClearDefectAndRewinderControlQueuesAndInformI2C(false, false);
    }

    private void OnCameraResumed(object sender, CameraStripeEventArgs args) {
      ClearDefectAndRewinderControlQueuesAndInformI2C(false, true);
    }

    /// <summary>
    /// Acts only when clear-label inspection is switched on. It removes matrix and secondary zones,
    /// sets the auto-matrix zone type to None, invalidates the min/max images and refreshes the
    /// reference image.
    /// </summary>
    private void OnClearLabelInspectionSettingsPropertyChanged(object sender, PropertyChangedEventArgs e) {
      if (e.PropertyName == nameof(m_ClearLabelInspectionSettings.IsEnabled) && m_ClearLabelInspectionSettings.IsEnabled) {
        ZoneSettings.ClearMatrixAndSecondaryZones();
        m_AutoMatrixDetectionSettings.ZoneType = ZoneType.None;
        m_InspectionService.InvalidateMinMaxImages();
        m_ReferenceImageService.RefreshReferenceImage();
      }
    }

    /// <summary>
    /// Ignored while storage is deserializing, so loading a job does not clear its zones. Rotation
    /// clears zone data with true, and either mirror setting clears it with false.
    /// </summary>
    private void OnWebViewingSettingsChanged(object sender, PropertyChangedEventArgs e) {
      if (m_StorageService.IsDeserializing == TubeContracts.IO.SerializationState.No) {
        switch (e.PropertyName) {
          case nameof(WebViewingSetting.RotateLiveImage):
            ClearAllZoneData(true);
            break;
          case nameof(WebViewingSetting.MirrorUpDown):
          case nameof(WebViewingSetting.MirrorLeftRight):
            ClearAllZoneData(false);
            break;
        }
      }
    }

    /// <summary>
    /// With a traversing camera, both panels are shown. The Vision panel moves 200 pixels right and
    /// shrinks by 200 so its right edge stays put. Example: Left 100, Width 600 becomes Left 300,
    /// Width 400, with the right edge at 700 both times. Its label and icon are anchored right and
    /// top to stay with that edge.
    /// </summary>
    private void HandleCameraErrorStatusVisibility() {
      if (VISION) {
        panelCameraErrorsVision.Visible = true;

        if (m_HardwareSettings.TraversingCameraExpected) {
          panelCameraErrorsIDS.Visible = true;

          labelStripeCameraErrorsVision.Anchor = AnchorStyles.Right | AnchorStyles.Top;
          pictureBoxStripeCameraErrorsVision.Anchor = AnchorStyles.Right | AnchorStyles.Top;

          // shift panel right
          panelCameraErrorsVision.Left += 200;
          panelCameraErrorsVision.Width -= 200;
        }
        else {
          panelCameraErrorsIDS.Visible = false;
        }
      }
      else {
        panelCameraErrorsIDS.Visible = true;
        panelCameraErrorsVision.Visible = false;
      }
    }

    /// <summary>
    /// Queued on the dispatcher: result windows are unfrozen first, then offline mode is stopped.
    /// </summary>
    private void OnDefectQueueServiceReleased() {
      m_Dispatcher.InvokeAsync(() => {
        UnfreezeResultWindows();
        StopOffline();
      });
    }

    /// <summary>
    /// Any change to the feature zone settings invalidates the repeat zone.
    /// </summary>
    private void OnFeatureZoneSettingsChanged(object sender, PropertyChangedEventArgs e) {
      InvalidateRepeatZone();
    }

    /// <summary>
    /// A repeat height change goes through OnRepeatLengthChanged. An images-per-lane change closes
    /// the selection list and shows the new value on its button. Other properties are ignored.
    /// </summary>
    private void OnRollSettingsChanged(object sender, PropertyChangedEventArgs e) {
      switch (e.PropertyName) {
        case nameof(m_RollSettings.PhysicalRepeatHeight_mm):
          OnRepeatLengthChanged();
          break;
        case nameof(m_RollSettings.ImagesPerLane):
          lbxImagesPerLane.Visible = false;
          butImagesPerLane.Text = m_RollSettings.ImagesPerLane.ToString();
          break;
      }
    }

    /// <summary>
    /// Camera acquisition is started first if it is off, then a new reference image is grabbed.
    /// </summary>
    private void LaneService_ReferenceImageRequested() {
      if (tsProductionData.Instance.CameraAcquisitionEnabled == false) {
        ToggleCameraAcquisition();
      }

      GrabNewReferenceImage();
    }

    /// <summary>
    /// When called off the UI thread, the method re-runs itself there with a synchronous Invoke and
    /// returns. Lane controls are enabled only while a reference image is present.
    /// </summary>
    private void OnReferenceImagePresentChanged() {
      if (InvokeRequired) {
        Invoke(new Action(() => OnReferenceImagePresentChanged()));
        return;
      }

      LaneControlsSetEnabledState(m_ReferenceImageService.ReferenceImagePresent);
    }

    /// <summary>
    /// A splice resets the repeat count.
    /// </summary>
    private void OnSpliceRequested() {
      RepeatCountResetEventHandler();
    }

    /// <summary>
    /// Each part of the request is skipped when it is DontChange. Camera and inspection are toggled
    /// through their button handlers, so they are clicked only when the requested On/Off differs
    /// from the current state. For reference, On grabs only when none is present, ForceReference
    /// always grabs, and any other value discards it.
    /// </summary>
    internal void OnSystemStateChangeRequested(SystemStates requestedState) {
      if (requestedState.Camera != SystemState.DontChange && (requestedState.Camera == SystemState.On) != tsProductionData.Instance.CameraAcquisitionEnabled) {
        butLiveView_Click(null, null);
      }

      if (requestedState.Reference != SystemState.DontChange) {
        if (requestedState.Reference == SystemState.On || requestedState.Reference == SystemState.ForceReference) {
          if (!m_ReferenceImageService.ReferenceImagePresent || requestedState.Reference == SystemState.ForceReference) {
            GrabNewReferenceImage();
          }
        }
        else {
          DiscardReferenceImage(false);
        }
      }

      if (requestedState.Inspection != SystemState.DontChange && (requestedState.Inspection == SystemState.On) != m_InspectionService.InspectionEnabled) {
        // The inspection click is queued through a worker task and Invoke, so it runs on the UI
        // thread after this method, not inside it.
        _ = Task.Run(() => {
          return Invoke(new Action(() => {
            button_Inspection_Click(null, null);
          }));
        });
      }

      // A production mismatch raises a change request and returns. Example: Off requested while in
      // production raises the event and skips the reset. When the state already matches and Off is
      // requested, the repeat count and job are reset. This block comes last, so the return skips
      // no other part.
      if (requestedState.Production != SystemState.DontChange) {
        var val = requestedState.Production == SystemState.On;

        if (val != m_QLinkProductionService.IsInProduction) {
          SystemProvider.Instance.RaiseRequestProductionStateChangeEvent(false);
          return;
        }

        if (val == false) {
          RepeatCountResetEventHandler();
          ResetToNoJob();
        }
      }
    }

    /// <summary>
    /// imagesPerLane is clamped to 1..4, so 0 becomes 1 and 7 becomes 4. It is assigned only when
    /// it differs from the stored value.
    /// </summary>
    private void OnRepeatConfigurationChangeRequest(double repeatHeightMM, int imagesPerLane, double leftLaneOffset, double webWidth, double[] lanes) {
      if (imagesPerLane < 1) {
        imagesPerLane = 1;
      }
      else if (imagesPerLane > 4) {
        imagesPerLane = 4;
      }
      if (imagesPerLane != m_RollSettings.ImagesPerLane) {
        m_RollSettings.ImagesPerLane = imagesPerLane;
      }

      // The lane snapshot is taken before SetLanes so the old and new layouts can be compared. A
      // moved lane deactivates inspection and resets the repeat count.
      var oldLanes = m_SnapshotLaneService.SnapshotWebLanes;
      m_LaneService.SetLanes(leftLaneOffset, lanes);

      if (oldLanes.Moved(m_SnapshotLaneService.SnapshotWebLanes)) {
        DeactivateInspection("Repeat configuration changed");
        RepeatCountResetEventHandler();
      }
      // The repeat height is applied last, and only when it differs exactly from the stored value.
      if (m_RollSettings.PhysicalRepeatHeight_mm != repeatHeightMM) {
        SetNewRepeatHeight_mm(repeatHeightMM);
      }
    }

    /// <summary>
    /// A calibration image requested by the distortion UI is handled by grabbing a new reference
    /// image.
    /// </summary>
    private void AttachServiceUIHandler() {
      (ServiceExtensions.Services[ServiceType.DistortionUI] as DistortionUIService).NewCalibrationImageRequested += (JalbeNix.Utils.Invoker)(() => {
        GrabNewReferenceImage();
      });
    }

    /// <summary>
    /// Despite its name, `active` is true when the state is not InProduction. Repeat, lane and job
    /// buttons are disabled while in production.
    /// </summary>
    private void ProductionStateManager_StateChanged(IProductionState state, IRollTicketInfo prev) {
      bool active = state != JalbeNix.QLink.Services.ProductionState.ProductionStates.InProduction;

      butSetRepeatLength.Enabled = active;
      butImagesPerLane.Enabled = active;
      butSetNoOfLanes.Enabled = active;
      button_Jobs.Enabled = active;
    }

    /// <summary>
    /// Only the transition to stopped is handled: the stop is counted, the feature control is
    /// notified and all defect files are updated to maximum. A restart does nothing.
    /// </summary>
    private void Production_MachineStoppedStateChanged(bool machineStopped) {
      if (machineStopped) {
        m_FactoryService[FactoryData.MachineStops]++;

        m_featureControl.OnMachineStopped();

        m_DefectFileService.UpdateAllToMaximum();
      }
    }

    /// <summary>
    /// Re-enters on the UI thread when needed, then minimizes the dynamic windows before any dialog
    /// appears.
    /// </summary>
    private void SystemProvider_BeforeDialogShownEvent() {
      if (InvokeRequired) {
        Invoke(new Action(() => SystemProvider_BeforeDialogShownEvent()));

        return;
      }

      MinimizeDynamicWindows();
    }

    /// <summary>
    /// Acts only for the repeat overflow dialog. The roll map is restored through its own WPF
    /// dispatcher. The measurement results window is shown again only when distance monitoring has
    /// visible content, inspection is on and the window exists.
    /// </summary>
    private void SystemProvider_AfterDialogClosedEvent(string name) {
      if (!string.IsNullOrWhiteSpace(name) && name == "RepeatOverflowWindow") {
        if (this.InvokeRequired) {
          Invoke(new Action(() => SystemProvider_AfterDialogClosedEvent(name)));
          return;
        }

        if (dynamicRollMapWindow != null) {
          dynamicRollMapWindow.Window.Dispatcher.InvokeAsync(() => {
            dynamicRollMapWindow.Window.VisualRestore();
          });
        }

        TubeForms.nqMeasurementResults resultsWindow = m_featureControl.DistanceMonitoring.ResultsWindow;
        if (Brilato.Core.DistanceMonitoring.DistanceMonitoring.Instance.HasVisibleContent && m_InspectionService.InspectionEnabled && resultsWindow != null) {
          resultsWindow.Show();
        }
      }
    }

    /// <summary>
    /// Distance monitoring zones are rebuilt from the measurement and web viewing settings, then
    /// the min/max images are invalidated.
    /// </summary>
    private void SystemProvider_MeasurementZoneSettingsChangedEvent() {
      m_RepeatReferenceHandling.CreateDistanceMonitoringZones(m_MeasurementSettings, m_WebViewingSetting);
      m_InspectionService.InvalidateMinMaxImages();
    }

    void TubeForms.ITSDebug.GenerateDebugDefects(int count) {
      mEyeThreadClassObject.SetEmergencyGenerateDefects(count);
      DebugOutput.tbxBestMatch.AppendText($"Activate emergency defect generation for {count} errors.\r\n");
    }

    /// <summary>
    /// The count is set both on the repeat inspection and on its coarse inspection.
    /// </summary>
    void TubeForms.ITSDebug.SaveDebugImages(int count) {
      m_RepeatInspection.EmergencySaveImages = count;
      m_RepeatInspection.m_CoarseInspection.EmergencySaveImages = count;
      DebugOutput.tbxBestMatch.AppendText($"Activate emergency image save for {count} errors.\r\n");
    }

    /// <summary>
    /// First pass (shouldOnlyClose false): the close is cancelled and shutdown runs. With unsaved
    /// settings, auto-save and a loaded job, a popup asks to save the job. OK saves, the other
    /// choice validates the job settings, and both then exit through exitWindow_CloseProgram. That
    /// path returns before the teardown below. Without a loaded job, the settings are saved at
    /// once.
    /// </summary>
    private void TubeScanMain_FormClosing(object sender, FormClosingEventArgs e) {
      if (!shouldOnlyClose) {
        log.Info("Exiting TubeScan");

        if (ServiceExtensions.Settings.IsModified && m_UISettings.AutoSaveOnExit) {
          if (m_StorageService.JobIsLoaded) {
            m_StatusMessageService.PopupMessage(string.Format(TubeResources.UserMessages.SAVE_JOB, m_StorageService.CurrentReportJobName), () => {
              m_StorageService.Save();

              exitWindow_CloseProgram();
            },   () => {
              ServiceExtensions.Settings.Validate(TubeContracts.IO.StoreIn.Job);

              exitWindow_CloseProgram();
            }, null, MessageButtons.OkCancel);
            
            e.Cancel = true;
            return;
          }
          else {
            m_StorageService.Save();
          }
        }


        // The GUI timer is stopped and the exit watchdog started before teardown begins.
        GuiUpdateTimer.Stop();
        StartExitWatchdog();


        // The UI dispatcher is captured here, on the UI thread. The worker task runs each step on
        // it with a synchronous Invoke, so steps run in order while the message loop keeps pumping
        // between them.
        var disp = Dispatcher.CurrentDispatcher;
        Task.Run(()=> {
          disp.Invoke(() => {
            if (m_QLinkRewinder != null) {
              m_QLinkRewinder.UnloadRoll();
              m_QLinkRewinder.ForceClose();
            }
          }); // Unload current roll
          disp.Invoke(() => {
            DestroyDynamicRollMapWindow();
            TerminateSystemThreads();
          }); // Stop services 
          disp.Invoke(() => {
            if (m_QLinkProductionService.IsInProduction) {
              m_OrderService.FinishRoll();
            }

            // Order management is reset only with the database license, on a non-rewinder system,
            // while in production. The log is flushed first, so the entry before Reset is written
            // out.
            if (s_licenseService.IsLicenseFeatureEnabled(Licenses.QLinkOrderMgmDB) && !s_licenseService.IsQLinkRewinder() && m_QLinkProductionService.IsInProduction) {
              log.Info("Resetting OrderManagement");
              LogManager.Flush();
              m_OrderService.Reset();
              log.Info("Resetted OrderManagement");
            }
          });
          disp.Invoke(() => {
            QLinkManager.Instance.ShutDownQLinkNAS();
          });
          disp.Invoke(() => {
            (ServiceExtensions.Services[ServiceType.AsyncEventQueue] as IAsyncEventQueueService)?.Stop();
          });
          disp.Invoke(() => {
            (ServiceExtensions.Services[ServiceType.TicketArchiver] as ITicketArchiver)?.Stop();
          });
          disp.Invoke(UninitializeExtensionsAndServices);

          // This overwrites ShouldShutdownSystem, including a true value set by the power-line
          // message. The PC is shut down only when allowed, when not exiting to the OS, and when
          // no debugger is attached.
          if (tsProductionData.Instance.PCShutdownAllowed && !tsProductionData.Instance.GotoOSOnExit && !Debugger.IsAttached) {
            ShouldShutdownSystem = true;
          }
          else {
            ShouldShutdownSystem = false;
          }

          // Setting shouldOnlyClose before the idle-priority Close makes the next FormClosing take
          // the second branch and let the window close.
          shouldOnlyClose = true;

          disp.InvokeAsync(() => {
            Close();
          }, DispatcherPriority.ApplicationIdle);
        });
                
        e.Cancel = true;
      }
      else {
        // Second pass: only logs and flushes, so the last log line is written before the window
        // goes.
        log.Info("Good bye TubeScan main window.");
        LogManager.Flush();
      }
    }

    /// <summary>
    /// Detaches from the settings window and stops registration updates once the settings window is
    /// closed.
    /// </summary>
    private void OnSettingsWindowClosed(object sender, FormClosedEventArgs e) {
      settingsWindow.FormClosed -= OnSettingsWindowClosed;
      settingsWindow.VisibleChanged -= OnSettingsVisibilityChanged;

      m_RepeatRegistration.RegistrationUpdated -= OnRegistrationUpdated;
    }

    private void OnRegistrationUpdated(object sender, RegistrationUpdatedEventArgs e) {
      _inv_UpdateRegistrationText(e.Registration, e.FineTuningDelta, e.FineRegistrationPrecision);
    }

    /// <summary>
    /// The handler is always removed first and re-added only while the settings window is visible.
    /// It is never attached twice, and registration text updates only while settings are shown.
    /// </summary>
    private void OnSettingsVisibilityChanged(object sender, EventArgs e) {
      m_RepeatRegistration.RegistrationUpdated -= OnRegistrationUpdated;

      if (settingsWindow.Visible) {
        m_RepeatRegistration.RegistrationUpdated += OnRegistrationUpdated;
      }
    }

    /// <summary>
    /// Only a null or blank property name, meaning all zone settings changed, refreshes the
    /// reference image.
    /// </summary>
    private void OnZoneSettingsChanged(object sender, PropertyChangedEventArgs e) {
      if (string.IsNullOrWhiteSpace(e.PropertyName)) {
        RefreshReferenceImageInTubeScanMain();
      }
    }
  }
}
