/*
 * Runs the main form's window and workflow handling: releasing a dragged lane divider, opening or
 * reusing secondary windows (visual settings, inspection settings, reports, jobs, traversing
 * camera, camera errors), and starting, reactivating or stopping the external workflow editor
 * process. The editor is controlled by posting window messages to a message-only window found by
 * its title, not by calling into the process. Most secondary windows are held in fields that are
 * created on first use; their FormClosed or Closed handlers unsubscribe and clear the field so the
 * next request builds a fresh window. TubeScanMain_Shown creates the zoom tools and sets m_Shown,
 * and only after that does TubeScanMain_Layout reposition the reference-image controls and refresh
 * the lanes. The service and settings properties look up the shared registries on every access.
 */
#define OPTIMIZATION

using Brilato.Core.InspectionConfig;
using TubeForms;
using TubeRecorder;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Resources;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Management;
using NLog;

using JalbeNix.Vision.Contracts;

using Brilato.Core;

using JalbeNix.Lanes;
using JalbeNix.RollMap;
using Brilato.Licensing;

using JalbeNix.Serialization;
using JalbeNix.Barcode;
using JalbeNix.NumberRecognition;
using JalbeNix.DeltaE;


using TubeScan.Zooming;

using AuxiliaryFunctions;
using AuxiliaryFunctions.IO;

using TubeResources;



using AuxiliaryFunctions.CommandLineParser;


using nqCrossSplineResult = System.Collections.Generic.List<long>;
using TubeScan.Services;
using System.ServiceModel;
using System.Net.NetworkInformation;
using JalbeNix.CameraLogic;
using System.Windows;
using System.Windows.Interop;
using System.Text.RegularExpressions;

using JalbeNix.ServiceRegistry;

using JalbeNix.RollCounter;
using System.Diagnostics.CodeAnalysis;
using TubeContracts.Enums;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using System.Security.Cryptography;
using TubeUpdate;
using System.CodeDom.Compiler;
using TubeStorage;
using TubeContracts.Inspection.ReferenceImage;
using TubeContracts.Attributes;

using System.ServiceModel.Description;
using System.Windows.Controls;

namespace TubeScan {
	public partial class TubeScanMain : Form, ITSDebug {
		/// <summary>
		/// Finishes a lane-divider drag that began on laneButton. It applies the final position,
		/// releases mouse capture and commits the lane change. Then, if LaneButtonDidMove returns
		/// false and a reference image exists, it opens the lane zoom tool at the divider's screen
		/// X.
		/// </summary>
		private void OnLaneDividerMouseUp(System.Windows.Forms.Button laneButton, int dividerIndex, MouseEventArgs e)
		{
			// Only the button recorded at mouse-down handles the release; a mouse-up on any other
			// button does nothing.
			if (laneMouseDownOwner == laneButton)
			{
				// Replays a move with the release position so the divider ends exactly where the
				// pointer was released, before capture is dropped.
				OnLaneDividerMouseMove(dividerIndex, e);
				laneMouseDownOwner.Capture = false;
				laneMouseDownOwner = null;
				// The lane change is committed before the zoom decision, so the new divider
				// position holds whether or not the zoom tool opens.
				OnLanesChanged(null, false);
				if (laneZoomTool.LaneButtonDidMove(laneButton))
					return;

				if (!m_ReferenceImageService.ReferenceImagePresent)
					return;

				// Screen X for the zoom anchor, built from form, panel and button offsets. For
				// example, with form Left 100, panel Left 0, button Left 240 and Width 20, an
				// inner divider gives 100+0+240+10 = 350, the right boundary gives 360 and the
				// left boundary stays at 340.
				int left = this.Left + panel_LaneButtons.Left + laneButton.Left;
				if (butRightLaneBoundary == laneButton)
				{
					left += laneButton.Width;
				}
				else if (butLeftLaneBoundary != laneButton)
				{
					left += laneButton.Width / 2;
				}
				
				IReferenceRepeatInfo repeatInfo = m_ReferenceImageService.ReferenceImageInfo;

				if (!repeatInfo.IsEmpty)
				{
					// The bitmap covers only the columns and rows in use. It is rotated 180
					// degrees when the live image is shown rotated, so the zoom matches what is on
					// screen.
					var bmp = repeatInfo.CurrentSelection.ToBitmap(repeatInfo.ColumnsInUse, repeatInfo.RowsInUse, false);
					if (m_WebViewingSetting.RotateLiveImage)
					{
						bmp.RotateFlip(RotateFlipType.Rotate180FlipNone);
					}

					laneZoomTool.Show(bmp,
						m_LaneService.GetViewLaneDivider(dividerIndex),
						left,
						panel_LaneButtons.Top);

				}
			}
		}

		private void button_VisualSettings_Click(object sender, EventArgs e) {
			CreateVisualSettingsWindow(true);
		}

		/// <summary>
		/// Keeps a single visual settings window. An existing one is reloaded instead of being
		/// rebuilt, and it is shown only when doShow is true.
		/// </summary>
		private void CreateVisualSettingsWindow(bool doShow = false) {
			if (visualSettingsWindow == null) {
				visualSettingsWindow = new nqVisualSettingsWindow();
				visualSettingsWindow.FormClosed += visualSettingsWindow_FormClosed;
			}
			else {
				visualSettingsWindow.Reload();
			}
			if (doShow) {
				visualSettingsWindow.Show();
			}
			// With a debugger attached the window stays non-topmost unless the Topmost argument is
			// given.
			visualSettingsWindow.TopMost = !Debugger.IsAttached || Arguments.Instance["Topmost"].IsSet;
			visualSettingsWindow.BringToFront();
		}

		private void visualSettingsWindow_FormClosed(object sender, FormClosedEventArgs e) {
			// Unsubscribing and clearing the field makes the next CreateVisualSettingsWindow call
			// build a new window.
			visualSettingsWindow.FormClosed -= visualSettingsWindow_FormClosed;
			visualSettingsWindow = null;
		}

		private void button_InspectionSettings_Click(object sender, EventArgs e) {
			if (inspectionSettingsWindow == null) {
				CreateInspectionSettingsWindow();
			}
			// The inspection settings window is created once and then re-shown on later clicks.
			ShowInspectionSettings();
		}

		/// <summary>
		/// Requires inspectionSettingsWindow to already exist. Other dynamic windows are minimized
		/// before this one is brought to front, so it ends up on top.
		/// </summary>
		internal void ShowInspectionSettings() {
			inspectionSettingsWindow.Show();
			MinimizeDynamicWindows();
			inspectionSettingsWindow.BringToFront();
		}

		/// <summary>
		/// Disposes any previous instance before replacing it, then routes the window's four editor
		/// requests to this form's handlers.
		/// </summary>
		private void CreateInspectionSettingsWindow() {
			if (inspectionSettingsWindow != null) {
				inspectionSettingsWindow.Dispose();
			}
			inspectionSettingsWindow = new nqInspectionSettingsWindow();
			inspectionSettingsWindow.PdfComparisonRequested += OnPdfComparisonRequested;
			inspectionSettingsWindow.OpenDeltaEEditorRequested += OnOpenDeltaEEditorRequested;
			inspectionSettingsWindow.OpenBarcodeEditorRequested += OnOpenBarcodeEditorRequested;
			inspectionSettingsWindow.OpenNumberRecognitionEditorRequested += OpenNumberRecognitionEditorRequested;
		}

		private void button_Reports_Click(object sender, EventArgs e) {
			// The report window is created and shown only on the first click; later clicks just
			// minimize the others and bring it forward until its FormClosed handler clears the
			// field.
			if (reportManagementWindow == null) {
				reportManagementWindow = new nqReportManagementWindow();
				reportManagementWindow.FormClosed += reportManagementWindow_FormClosed;
				reportManagementWindow.Show();
			}
			MinimizeDynamicWindows();
			reportManagementWindow.BringToFront();
		}

		/// <summary>
		/// True when a process with the editor's name, or failing that its debug-host name, is
		/// running.
		/// </summary>
		private bool IsTubeWorkflowEditorProcessRunning {
			get {
				Process[] processes = Process.GetProcessesByName("QLinkEditor");
				if (processes.Length == 0) {
					processes = Process.GetProcessesByName("QLinkEditor.vshost");
				}
				return processes.Length != 0;
			}
		}

		/// <summary>
		/// Launches the editor executable from the application's directory, with arguments built
		/// from the command line and the current settings.
		/// </summary>
		private void StartWorkflowApplication(bool visible) {
			var workflowEditorAssemblyName = "QLinkEditor.exe";
			var workflowEditorPath = Path.Combine(Directories.PathAssembly, workflowEditorAssemblyName);
			var processStartInfo = new ProcessStartInfo(workflowEditorPath);
			processStartInfo.Arguments = GetQLinkEditorStartArgumentString(visible);
			log.Info("Try to start qlink editor from {0} with arguments {1}", workflowEditorPath, processStartInfo.Arguments);
			Process.Start(processStartInfo);
		}

		/// <summary>
		/// Each option is appended as " /name value" using argfm. For example, an existing path
		/// directory C:\Data adds " /path C:\Data". The path and configpath options are passed on
		/// only when their directory exists, and the configpath value is wrapped in quotes.
		/// </summary>
		private string GetQLinkEditorStartArgumentString(bool visible) {
			string argfm = " /{0} {1}";
			StringBuilder arguments = new StringBuilder();

			var iarg = Arguments.Instance["path"];
			if (iarg.IsSet && Directory.Exists(iarg.Values[0])) {
				arguments.AppendFormat(argfm, "path", iarg.Values[0]);
			}

			iarg = Arguments.Instance["configpath"];
			if (iarg.IsSet && Directory.Exists(iarg.Values[0])) {
				arguments.AppendFormat(argfm, "configpath", "\"" + iarg.Values[0] + "\"");
			}

			var usesim = Arguments.Instance["usesim *(\\S+) *(\\d*) *(\\d*)"];
			var simser = Arguments.Instance["simser"];
			// The simulation options are forwarded only when both are set: the pattern-keyed
			// option with an empty value and simser with its first value.
			if (usesim.IsSet && simser.IsSet) {
				arguments.AppendFormat(argfm, "usesim *(\\S+) *(\\d*) *(\\d*)", "");
				arguments.AppendFormat(argfm, "simser", simser.Values[0]);
			}

			// StartInvisible is added only when the license check is false, visible is false and
			// no debugger is attached.
			if (!s_licenseService.IsQLinkArchiver() && !visible && !Debugger.IsAttached) {
				arguments.AppendFormat(argfm, "StartInvisible", string.Empty);
			}
			arguments.AppendFormat(argfm, "NoSplash", string.Empty);
			// Passes the current culture name, for example " /L:de-DE".
			arguments.AppendFormat(@" /L:{0}", System.Globalization.CultureInfo.CurrentCulture);
			arguments.AppendFormat(argfm, "Metric", m_UserIOSettings.SystemOfMeasurement);
			// Full screen is requested unless a debugger is attached or the main window is set to
			// be movable.
			if (!(Debugger.IsAttached) &&
				!m_UISettings.MovableMainWindow) {
				arguments.AppendFormat(argfm, "StartFullScreen", string.Empty);
			}
			return arguments.ToString();
		}

		/// <summary>
		/// Static, so it can run without a form instance. It posts the shutdown message to the
		/// editor's message-only window and returns without waiting for the process to exit.
		/// </summary>
		protected internal static void ShutdownWorkflowApplication() {
			var processByName = Process.GetProcessesByName("QLinkEditor");
			if (processByName.Length == 0) {
				processByName = Process.GetProcessesByName("QLinkEditor.vshost");
			}
			if (processByName.Length != 0) {
				var toolWnd = IntPtr.Zero;
				if (toolWnd == IntPtr.Zero) {
					toolWnd = TubeInterop.User32.FindWindowEx(
						TubeInterop.User32.HWND_MESSAGE, IntPtr.Zero, null, "nqWpfMessageOnlyWindow");
				}
				TubeInterop.User32.PostMessage(toolWnd, workflowEditorIdProcessShutdown, IntPtr.Zero, IntPtr.Zero);
			}
		}

		/// <summary>
		/// Posts the shutdown message, then kills the first process with the editor's name right
		/// away and waits up to 10000 ms for it to exit. On timeout the user is told to end it
		/// manually; otherwise a warning is logged. Only the plain process name is searched here,
		/// not the debug-host name.
		/// </summary>
		protected internal static void StopHangingWorkflowEditor() {
			var processesByName = System.Diagnostics.Process.GetProcessesByName("QLinkEditor");
			if (processesByName.Length != 0) {
				var toolWnd = IntPtr.Zero;
				if (toolWnd == IntPtr.Zero) {
					toolWnd = TubeInterop.User32.FindWindowEx(
						TubeInterop.User32.HWND_MESSAGE, IntPtr.Zero, null, "nqWpfMessageOnlyWindow");
				}
				TubeInterop.User32.PostMessage(toolWnd, workflowEditorIdProcessShutdown, IntPtr.Zero, IntPtr.Zero);
				processesByName[0].Kill();
				if(!processesByName[0].WaitForExit(10000)) {
					Brilato.Core.nqMessageBox.Show("Tube Workflow Editor process is found, but can't be killed within 10 seconds, please use Windows Task Manager for it.", Brilato.Core.nqMessageBox.nqMessageBoxButton.OK, true);
					return;
				}
				else {
					log.Warn("Pending Tube Workflow Editor process was found and killed.");
				}
			}
		}
		/// <summary>
		/// Asks a running editor to bring its main window forward by posting the activate message,
		/// instead of starting a second instance.
		/// </summary>
		private void ReactivateWorkflowApplication() {
			var processByName = Process.GetProcessesByName("QLinkEditor");
			if (processByName.Length == 0) {
				processByName = Process.GetProcessesByName("QLinkEditor.vshost");
			}
			if (processByName.Length != 0) {
				var toolWnd = IntPtr.Zero;
				if (toolWnd == IntPtr.Zero) {
					toolWnd = TubeInterop.User32.FindWindowEx(
						TubeInterop.User32.HWND_MESSAGE, IntPtr.Zero, null, "nqWpfMessageOnlyWindow");
				}
				TubeInterop.User32.PostMessage(toolWnd, workflowEditorIdActivateMainWindow, IntPtr.Zero, IntPtr.Zero);
			}
		}

		/// <summary>
		/// Starts the editor when no instance is running; otherwise reactivates the existing one.
		/// </summary>
		private void StartOrReactivateWorkflowApplication(bool visible) {
			if (!IsTubeWorkflowEditorProcessRunning) {
				StartWorkflowApplication(visible);
			}
			else {
				ReactivateWorkflowApplication();
			}
		}

		/// <summary>
		/// Left empty; the button's behavior is in button_Workflow_MouseUp, which distinguishes the
		/// left and right mouse buttons.
		/// </summary>
		private void button_Workflow_Click(object sender, EventArgs e) {

		}

		private void button_Workflow_MouseUp(object sender, MouseEventArgs e) {
			switch (e.Button) {
				case System.Windows.Forms.MouseButtons.Left: {

						// On a left click, the license decides whether the rewinder or the
						// workflow editor is opened. The editor is started visible or reactivated.
						if (s_licenseService.IsQLinkRewinder()) {
							CreateOrStartQLinkRewinder();
						}
						else {
							StartOrReactivateWorkflowApplication(true);
						}
						MinimizeDynamicWindows();
						break;
					}
				case System.Windows.Forms.MouseButtons.Right: {

						// A right click offers to end the editor only when the configuration
						// allows users to kill its process.
						if (!m_QLinkConfig.AllowUserToKillEditorProcess) {
							break;
						}

						// The kill runs only if the user confirms. Any exception is logged, so a
						// failed kill does not propagate out of the confirmation action.
						var w = new TubeWpfControls.Utilities.InteractionWindow("Do You really want to shutdown qlink editor? Unsaved data may be lost.", () => {
							try {
								log.Info("Try to shutdown qlink editor process by user");
								StopHangingWorkflowEditor();
							}
							catch (Exception ex) {
								log.Warn(ex, "Could not shutdown qlink editor process.");
							}
						}, TubeContracts.Enums.InteractionWindowStatus.Active);
						w.Show();
						break;
					}
			}
		}

		private void reportManagementWindow_FormClosed(object sender, FormClosedEventArgs e) {
			reportManagementWindow.FormClosed -= reportManagementWindow_FormClosed;
			reportManagementWindow = null;
		}

		private void showJobsManagementWindow() {

			// A new window is built when none exists or the old one was disposed. Operator
			// presence is recorded when any of the three license features is enabled.
			if (jobManagementWindow == null || jobManagementWindow.IsDisposed) {
				bool operatorPresenceRecorded = s_licenseService.IsLicenseFeatureEnabled(Licenses.LicenceFeature_LaneOperators) ||
												s_licenseService.IsLicenseFeatureEnabled(Licenses.LicenceFeature_J2PORTAL) ||
												s_licenseService.IsLicenseFeatureEnabled(Licenses.LicenseFeature_Maescorta);
				jobManagementWindow = new nqJobManagementWindow(operatorPresenceRecorded);
				// On a job reset, repeat counts are reset first and then the form returns to the
				// no-job state.
				jobManagementWindow.ResetJob += () => {
					RepeatCountResetEventHandler(false, false);
					ResetToNoJob();
				};
			}
			// The job window takes the main form's width before it is shown.
			jobManagementWindow.Width = Width;
			jobManagementWindow.Show();
			MinimizeDynamicWindows();
			jobManagementWindow.BringToFront();
		}

		private void button_TraversingCamera_Click(object sender, System.EventArgs e) {
			ShowTCControlWindow();
		}


		/// <summary>
		/// Does nothing until TubeScanMain_Shown has created the control window. When the main
		/// window is movable, the control window copies its location, size and border so it covers
		/// the form.
		/// </summary>
		private void ShowTCControlWindow() {

			if (traversingCameraControlWindow == null) {
				return;
			}
			if (m_UISettings.MovableMainWindow) {
				traversingCameraControlWindow.Location = Location;
				traversingCameraControlWindow.ClientSize = ClientSize;
				traversingCameraControlWindow.FormBorderStyle = FormBorderStyle;
				traversingCameraControlWindow.ControlBox = ControlBox;
				traversingCameraControlWindow.MaximizeBox = MaximizeBox;
			}
			// The handler is removed and re-added on every call, so it is attached only once; the
			// FormClosed handler removes it and clears the field.
			traversingCameraControlWindow.FormClosed -= traversingCameraControlWindow_FormClosed;
			traversingCameraControlWindow.FormClosed += traversingCameraControlWindow_FormClosed;
			traversingCameraControlWindow.Show();
			traversingCameraControlWindow.BringToFront();
		}

		/// <summary>
		/// Clears the field so ShowTCControlWindow becomes a no-op until a new window is assigned.
		/// </summary>
		private void traversingCameraControlWindow_FormClosed(object sender, FormClosedEventArgs e) {
			traversingCameraControlWindow.FormClosed -= traversingCameraControlWindow_FormClosed;
			traversingCameraControlWindow = null;
		}

		private void traversingCameraWindowWPF_Closed(object sender, EventArgs e) {

			// Detaches the handler and drops the WPF window, so TubeScanMain_Shown creates a new
			// one if it runs again.
			traversingCameraWindowWPF.Closed -= traversingCameraWindowWPF_Closed;
			traversingCameraWindowWPF = null;
		}

		/// <summary>
		/// Two clicks on the boundary buttons within 500 ms toggle divider move mode. Both buttons
		/// share one timestamp, so a left click followed quickly by a right click also counts.
		/// </summary>
		private void butLeftLaneBoundary_Click(object sender, EventArgs e)
		{
			if (DoubleClickOccured())
			{
				ToggleLaneDividersMoveMode();
			}
		}

		private void butRightLaneBoundary_Click(object sender, EventArgs e)
		{
			if (DoubleClickOccured())
			{
				ToggleLaneDividersMoveMode();
			}
		}

		/// <summary>
		/// Leaving one boundary button keeps move mode on when focus went to the other boundary
		/// button.
		/// </summary>
		private void butLeftLaneBoundary_Leave(object sender, EventArgs e)
		{
			if (!butRightLaneBoundary.Focused)
				DeactivateLaneDividersMoveMode();
		}

		private void butRightLaneBoundary_Leave(object sender, EventArgs e)
		{
			if (!butLeftLaneBoundary.Focused)
				DeactivateLaneDividersMoveMode();
		}

		/// <summary>
		/// Records every click time and reports whether the previous click was less than 500 ms
		/// earlier. For clicks at 0, 320 and 900 ms: the second gives 320 &lt; 500, so true; the
		/// third gives 580, so false.
		/// </summary>
		private bool DoubleClickOccured()
		{
			var now = DateTime.UtcNow;
			var diff = now - lastTimeOfLaneButtonClick;
			bool lessThanAHalfSecond = diff < new TimeSpan(0, 0, 0, 0, 500);
			lastTimeOfLaneButtonClick = now;
			return lessThanAHalfSecond;
		}

		/// <summary>
		/// RefreshRepeatZone repaints, so the red frame drawn in panel_LaneButtons_Paint follows
		/// the new state.
		/// </summary>
		private void ToggleLaneDividersMoveMode()
		{
			ReInitLaneDividersMoveMode = !ReInitLaneDividersMoveMode;
			RefreshRepeatZone();
		}

		private void DeactivateLaneDividersMoveMode()
		{
			ReInitLaneDividersMoveMode = false;
			RefreshRepeatZone();
		}

		private void panel_LaneButtons_Paint(object sender, PaintEventArgs e)
		{
			if (ReInitLaneDividersMoveMode)
			{
				// Two nested one-pixel rectangles form a 2-pixel red frame. Width-1 and Width-3
				// keep it inside the panel, because DrawRectangle draws one pixel beyond the given
				// width and height.
				e.Graphics.DrawRectangle(Pens.Red, 0, 0, panel_LaneButtons.Width - 1, panel_LaneButtons.Height - 1);
				e.Graphics.DrawRectangle(Pens.Red, 1, 1, panel_LaneButtons.Width - 3, panel_LaneButtons.Height - 3);
			}
		}

		private void pictureBox_ReferenceImageOverlay_Paint(object sender, PaintEventArgs e)
		{
			// While the mouse is held down only the lanes are redrawn; shapes and zone overlays
			// are skipped.
			if (mouseDown)
			{
				DrawLanesOnGraphics(e.Graphics);
				return;
			}
			else
		{
				//zone shift is measured after the conversion 
				int zoneShift = GetVerticalZoneShift();

				// The zone shift is computed once and applied to the shapes and to every zone
				// drawer, so all overlays move by the same vertical amount.
				nqShapeManager1.RecalculateVerticalShapePosition(zoneShift);

				DrawLanesOnGraphics(e.Graphics);

				DrawMeasurementData(e.Graphics, zoneShift);

				DrawDeltaEZones(e.Graphics, zoneShift);

				DrawBarcodeZones(e.Graphics, zoneShift);

				DrawNumberRecognitionZones(e.Graphics, zoneShift);
				ArrangeHistogramZone();
			}
		}

		private void panel_LaneButtonsExtended_Paint(object sender, PaintEventArgs e) {
			// Refreshes the repeat zone before drawing the lanes over this panel.
			panel_RepeatZone.Refresh();
			DrawLanesOnGraphics(e.Graphics);
		}

		private void butLiveViewBlinkingTimer_Tick(object sender, EventArgs e) {
			// Each tick swaps the image between none and the start image, which makes the button
			// blink.
			butLiveView.Image = butLiveView.Image != null ? (butLiveView.Image = null) : Properties.Resources.button_Start;
			butLiveView.Refresh();
		}

		private void AdvertisementSnapshotRecordingOn() {
			// Off the UI thread, the call is queued with BeginInvoke and returns without waiting;
			// the re-invoked call finds InvokeRequired false and sets the label.
			if (this.InvokeRequired) {
				this.BeginInvoke((Action)(() => {
					AdvertisementSnapshotRecordingOn();
				}));
				return;
			}
			label_SnapshotRecording.Visible = true;
		}

		private void AdvertisementSnapshotRecordingOff() {
			if (this.InvokeRequired) {
				this.BeginInvoke((Action)(() => {
					AdvertisementSnapshotRecordingOff();
				}));
				return;
			}
			label_SnapshotRecording.Visible = false;
		}

		private void label_TraversingCameraErrors_Click(object sender, EventArgs e) {
			// Opens only when traversing-camera error data exists. A previous error form is closed
			// first, and I2C errors are passed only when the camera object exists, otherwise null.
			if (mEyeThreadClassObject != null && mEyeThreadClassObject.CameraErrors != null && mEyeThreadClassObject.CameraErrors.TraversingCamera != null) {
				if (traversingCameraErrors != null) {
					traversingCameraErrors.Close();
					traversingCameraErrors = null;
				}
				traversingCameraErrors = new nqCameraErrorsForm(mEyeThreadClassObject.CameraErrors.TraversingCamera,
					mEyeThreadClassObject.TraversingCamera != null ? mEyeThreadClassObject.TraversingCamera.I2CErrors : null);
				traversingCameraErrors.Text = "Traversing Camera Errors";
				traversingCameraErrors.FormClosed += traversingCameraErrors_FormClosed;
				traversingCameraErrors.Show();
			}
		}

		private void traversingCameraErrors_FormClosed(object sender, FormClosedEventArgs e) {
			traversingCameraErrors = null;
		}

		private void label_StripeCamerasErrors_Click(object sender, EventArgs e) {
			// Same as the traversing case, for the stripe cameras, taking I2C errors from the
			// master camera.
			if (mEyeThreadClassObject != null && mEyeThreadClassObject.CameraErrors != null && mEyeThreadClassObject.CameraErrors.StripeCameras != null) {
				if (stripeCameraErrors != null) {
					stripeCameraErrors.Close();
					stripeCameraErrors = null;
				}
				stripeCameraErrors = new nqCameraErrorsForm(mEyeThreadClassObject.CameraErrors.StripeCameras,
					mEyeThreadClassObject.MasterCamera != null ? mEyeThreadClassObject.MasterCamera.I2CErrors : null);
				stripeCameraErrors.Text = "Stripe Camera(s) Errors";
				stripeCameraErrors.FormClosed += stripeCameraErrors_FormClosed;
				stripeCameraErrors.Show();
			}
		}

		private void stripeCameraErrors_FormClosed(object sender, FormClosedEventArgs e) {
			stripeCameraErrors = null;
		}

		private void TubeScanMain_Shown(object sender, EventArgs e) {

			// The WPF window is created once and reused, while a new control window wrapping it is
			// built each time this handler runs, when a traversing camera is expected or
			// simulated.
			if (m_HardwareSettings.TraversingCameraExpected || Arguments.Instance["TcGuiSimulation"].IsSet) {
				if (traversingCameraWindowWPF == null) {
					traversingCameraWindowWPF = new TraversingCameraWindowWPF();
					traversingCameraWindowWPF.Closed += traversingCameraWindowWPF_Closed;
				}
				traversingCameraControlWindow = new TraversingCameraControlWindow(traversingCameraWindowWPF, this);
				ShowTCControlWindow();
			}

			// The user-control height is the repeat zone's span, between the defect count buttons
			// and the lane buttons.
			m_UserControlScaleService.UserControlWindowHeight = RepeatZoneBottom - RepeatZoneTop;
			HandleBackgroundImage();

			//init LaneZoomTool here to ensure TubeScanMain is realized before Controls are added to parent Window
			laneZoomTool = new LaneZoomTool(this);
			registrationZoneZoomTool = new RegistrationZoneZoomTool(OnRegistrationZoneLocationChangedByZoomWindow);

			m_featureControl.OnAfterMainWindowShown();

			// From here on TubeScanMain_Layout is allowed to refresh; the explicit call right
			// after catches any resize that happened earlier.
			m_Shown = true;

			//refresh reference image if maximize or restore happened before TubeScanMain was shown
			this.TubeScanMain_Layout(this, null);

		}

		/// <summary>
		/// The repeat zone starts 5 pixels below the first defect count button and ends at the top
		/// of the lane buttons. For example, a button bottom of 60 and a lanes top of 700 give 65
		/// to 700, a height of 635.
		/// </summary>
		private int RepeatZoneTop {
			get {
				return defectCountButtons[0].Bottom + 5;
			}
		}
		private int RepeatZoneBottom {
			get {
				return panel_LaneButtons.Top;
			}
		}

		private void TubeScanMain_FormClosed(object sender, FormClosedEventArgs e) {

			// Detaches from the shared SystemProvider events so the singleton stops calling into
			// the closed form.
			SystemProvider.Instance.DialogShownEvent -= SystemProvider_BeforeDialogShownEvent;
			SystemProvider.Instance.DialogClosedEvent -= SystemProvider_AfterDialogClosedEvent;
			SystemProvider.Instance.MeasurementZoneSettingsChangedEvent -= SystemProvider_MeasurementZoneSettingsChangedEvent;
		}

		/// <summary>
		/// The FormWindow does not redirect all touch events to controls - only if the native .Net controls are used. 
		/// To support touch on the 'xxx_Click' events of an "Buton_wrapper" object are nested in a normal button with image.
		/// </summary>
		private void RegisterGenericMouseDownHandler(System.Windows.Forms.Control.ControlCollection controls) {
			if (controls == null) { return; }
			foreach (var item in controls) {
				System.Windows.Forms.Control c = item as System.Windows.Forms.Control;
				// Only controls with a non-empty name get the handler.
				if (!string.IsNullOrEmpty(c.Name)) {
					c.MouseDown += GenericMouseDownHandler;
				}
				// Recurses into panels and picture boxes so that nested controls are registered
				// too.
				System.Windows.Forms.Panel p = item as System.Windows.Forms.Panel;
				if (p != null) {
					RegisterGenericMouseDownHandler(p.Controls);
				}
				else {
					PictureBox pictureBox = item as PictureBox;
					if (pictureBox != null) {
						RegisterGenericMouseDownHandler(pictureBox.Controls);
					}
				}
			}
		}

		private void button_WorkflowLabels_Click(object sender, System.EventArgs e) {

			// Creation may leave the field null, in which case nothing is shown. The window is
			// topmost unless a debugger is attached, and it is focused only once visible.
			CreateQLinkNetCounterWindow();
			if (m_QLinkNetCounterWindow != null) {
				m_QLinkNetCounterWindow.Show();
				if (!Debugger.IsAttached) {
					m_QLinkNetCounterWindow.Topmost = true;
				}
				if (m_QLinkNetCounterWindow.IsVisible) {
					m_QLinkNetCounterWindow.Focus();
				}
			}
		}

		private void panel_RegistrationSampleZone_MouseClick(object sender, MouseEventArgs e) {
			// A set flag swallows exactly one click: the flag is cleared and the zoom window stays
			// closed.
			if (prohibitRegistrationZoneZoomWindow) {
				prohibitRegistrationZoneZoomWindow = false;
				return;
			}

			IReferenceRepeatInfo repeatInfo = m_ReferenceImageService.ReferenceImageInfo;

			if (!repeatInfo.IsEmpty) {
				// Builds the same rotated reference bitmap as the lane zoom and shows it in the
				// registration zone zoom tool.
				var bmp = repeatInfo.CurrentSelection.ToBitmap(repeatInfo.ColumnsInUse, repeatInfo.RowsInUse,
																  false);
				if (m_WebViewingSetting.RotateLiveImage) {
					bmp.RotateFlip(RotateFlipType.Rotate180FlipNone);
				}
				registrationZoneZoomTool.Show(bmp);
			}
		}

		private void GenericMouseDownHandler(object sender, MouseEventArgs e) {
			// A mouse-down on any registered control other than the images-per-lane button or its
			// list hides the list.
			if (sender != butImagesPerLane && sender != lbxImagesPerLane) {
				lbxImagesPerLane.Hide();
			}
		}

		private void pictureBoxStripeCameraErrorsVision_Click(object sender, EventArgs e) {
			CameraStatusService.ToggleCameraStatusWindow();
		}

		private void labelStripeCameraErrorsVision_Click(object sender, EventArgs e) {
			CameraStatusService.ToggleCameraStatusWindow();
		}

		private void lblDefectsInQueue_SizeChanged(object sender, EventArgs e) {
			// Keeps the label's right edge fixed at m_QueueCounterRight as its width changes. For
			// example, a right edge of 500 and a width of 80 give Left 420.
			lblDefectsInQueue.Left = m_QueueCounterRight - lblDefectsInQueue.Width;
		}

		/// <summary>
		/// These properties query the registries on every access and use a cast that yields null
		/// when the entry is missing or of another type.
		/// </summary>
		private ZoneSettings ZoneSettings {
			get { return ServiceExtensions.Settings[SettingsType.Zone] as ZoneSettings; }
		}

		private static ILicenseService s_licenseService {
			get { return ServiceExtensions.Services[ServiceType.License] as ILicenseService; }
		}

		private static IDeviceLoader CameraService {
			get { return ServiceExtensions.Services[ServiceType.DeviceLoader] as IDeviceLoader; }
		}

		private static ICameraStatusService CameraStatusService {
			get { return ServiceExtensions.Services[ServiceType.CameraStatus] as ICameraStatusService; }
		}

		public static IEnhancedZoneInspectionService TextInspectionService {
			get { return ServiceExtensions.Services[ServiceType.EnhancedZoneInspection] as IEnhancedZoneInspectionService; }
		}

		private static TubeHardware.IDSCameraSettings IDSCameraSettings {
			get { return ServiceExtensions.Settings[SettingsType.IDSCamera] as TubeHardware.IDSCameraSettings; }
		}

		private static JobService JobService {
			get { return ServiceExtensions.Services[ServiceType.Job] as JobService; }
		}
		
		private static ApplicationService ApplicationService {
			get { return ServiceExtensions.Services[ServiceType.Application] as ApplicationService; }
		}

		private static PerformanceMonitoring.IPerformanceMonitoringService PerfMonService {
			get { return ServiceExtensions.Services[ServiceType.PerformanceMonitoring] as PerformanceMonitoring.IPerformanceMonitoringService; }
		}

		private void TubeScanMain_Layout(object sender, LayoutEventArgs e) {
			// Skipped before the form is shown, while refresh is suppressed and while a lane is
			// moving. Controls are placed first, so the image and lane refreshes use the new
			// sizes.
			if (m_Shown && !m_suppressRefreshReference && !IsLaneMoving) {
				UpdateReferenceImageControls();
				RefreshReferenceImageInTubeScanMain();
				RefreshLaneDividers();
				RefreshLaneCounters();
				ArrangeHistogramZone();
				AdjustRepeatZone();
			}
		}

		private void UpdateReferenceImageControls() {

			// Centers the control panel at the bottom of the client area. For example, a 1920x1080
			// client with an 800x100 panel gives Left 560 and Top 980.
			panel_Control.Left = (ClientSize.Width - panel_Control.Width) / 2;
			panel_Control.Top = ClientSize.Height - panel_Control.Height;

			// With the control panel visible, the lane buttons sit directly above it. Otherwise
			// their bottom lines up with the control panel's bottom, so they take its place.
			if (panel_Control.Visible) {
				panel_LaneButtons.Top = panel_Control.Top - panel_LaneButtons.Height;
			}
			else {
				panel_LaneButtons.Top = panel_Control.Bottom - panel_LaneButtons.Height;
			}

			// The five image and lane layers are stacked at the left edge across the full client
			// width, so their coordinates line up.
			panel_LaneButtons.Left = panel_LaneButtonsExtended.Left = panel_RepeatZone.Left = pictureBox_ReferenceImage.Left = pictureBox_ReferenceImageOverlay.Left = 0;
			panel_LaneButtons.Width = panel_LaneButtonsExtended.Width = panel_RepeatZone.Width = pictureBox_ReferenceImage.Width = pictureBox_ReferenceImageOverlay.Width = ClientSize.Width;
			panel_LaneButtonsExtended.Top = 0;
			// The extended lane panel covers everything from the top down to the lane buttons.
			panel_LaneButtonsExtended.Height = RepeatZoneBottom;

			m_UserControlScaleService.UserControlWindowWidth = ClientSize.Width;
			m_UserControlScaleService.UserControlWindowHeight = RepeatZoneBottom - RepeatZoneTop;

		}

		/// <summary>
		/// Disposes the designer component container, if present, before the base form cleans up.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

	}
}
