/*
 * Places, sizes and draws a draggable registration sample zone over the reference image, and
 * converts between its registration coordinates (image pixels held in m_RegistrationSettings) and
 * panel positions on screen, honoring the window scale and the rotated live image setting.
 * Dragging runs MouseDown, MouseMove and MouseUp: each move clamps the panel through
 * panel_RegistrationSampleZone_SetLocation, and release writes the position back to the settings
 * through ScreenToRegistrationPos and snaps the panel through RegistrationPosToScreen. The
 * histogram zone panel follows the sample zone, centered horizontally and sized vertically by
 * ArrangeHistogramZone. The file also holds shutdown helpers, including a watchdog that ends the
 * process after 15 seconds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using AuxiliaryFunctions;
using Brilato.Core;
using JalbeNix.ServiceRegistry;
using TubeContracts.Inspection.ReferenceImage;
using TubeForms;
using TubeInterop;

namespace TubeScan
{
    // This is the application's main window
    public partial class TubeScanMain : Form, ITSDebug
    {
        /// <summary>
        /// Starts as null and can only be set inside the class, so readers must allow for null.
        /// </summary>
        public static TubeScanMain Instance { get; private set; }= null;

        /// <summary>
        /// Same value as the Win32 message sent when the user session is ending.
        /// </summary>
        private static int WM_QUERYENDSESSION = 0x11;
        /// <summary>
        /// RegisterWindowMessage returns the same identifier to every process that registers this
        /// string, so other processes can post it to this window.
        /// </summary>
        private static readonly uint WM_MY_TUBESCANCLOSE = User32.RegisterWindowMessage("WM_MY_TUBESCANCLOSE");
        private static uint workflowEditorIdActivateMainWindow = 0x500;
        private static uint workflowEditorIdProcessShutdown = 0x501;
        /// <summary>
        /// An alpha of 12 out of 255 gives an almost transparent tint; the brush is static and
        /// shared by every paint.
        /// </summary>
        private static readonly Brush innerBrush = new SolidBrush(Color.FromArgb(alpha: 12, Color.SteelBlue));

        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        private static NLog.Logger fiTimingsLogger = NLog.LogManager.GetLogger("FITimingsLogger");
        /// <summary>
        /// The German culture formats numbers with a comma as the decimal separator in the timings
        /// log.
        /// </summary>
        private static CultureInfo fiTimingsLogCulture = CultureInfo.CreateSpecificCulture("de");

        private void OnRepeatCountReset(bool x, bool y)
        {
            RepeatCountResetEventHandler(x, y);
        }

        private void OnCheckNASSpace()
        {
            CheckNASSpace();
        }
        /// <summary>
        /// The task argument is not read; only the ticket archiver's space check runs.
        /// </summary>
        private void OnCheckTicketArchiveSpace(System.Threading.Tasks.Task x)
        {
            m_TicketArchiver.CheckSpace();
        }
        /// <summary>
        /// Always passes true as the third argument to CreateReport.
        /// </summary>
        private void OnCreateReport(string name, int number, bool wasInProduction)
        {
            CreateReport(name, number, true, wasInProduction);
        }

        /// <summary>
        /// Runs in this order: extensions, then services, then libraries; the null-conditional
        /// skips the extension step when no manager exists.
        /// </summary>
        private void UninitializeExtensionsAndServices()
        {
            extensionManager?.Uninitialize();

            ServiceExtensions.Services.DisposeServices();
            ServiceAccess.LibraryService.UnloadLibraries();
        }

        /// <summary>
        /// Whatever happens, the process ends: after a 15 second sleep, FailFast terminates it, and
        /// if logging or sleeping throws, FailFast runs with that exception. It blocks the calling
        /// thread for the whole wait.
        /// </summary>
        internal static void ExitWatchdog()
        {
            try
            {
                log.Info("Started ExitWatchdog. TubeScan will be terminated in {0} seconds.", 15);
                Thread.Sleep(TimeSpan.FromSeconds(15));
                log.Warn("TubeScan will be killed by ExitWatchdog now.");
                // FailFast skips normal shutdown, so buffered log entries are flushed first or
                // they would be lost.
                NLog.LogManager.Flush();
            }
            catch (Exception ex)
            {
                Environment.FailFast(string.Format("TubeScan has not yet exited after {0} seconds and got an exception in exit watchdog!", 15), ex);
            }
            Environment.FailFast(string.Format("TubeScan has not yet exited after {0} seconds. Probably deadlock. Killing TubeScan now!", 15));
        }

        /// <summary>
        /// Plain holder for the three flat-button styling values used per view state.
        /// </summary>
        protected class MyFlatButtonAppearance
        {
            public Color BackColor { get; set; }
            public Color BorderColor { get; set; }
            public int BorderSize { get; set; }
        }

        private delegate void AttachBlobFilter(TubeSpeedAlgorithms.nqBlobFilter aBlobFilter);

        private delegate void DetachBlobFilter(TubeSpeedAlgorithms.nqBlobFilter aBlobFilter);

        private enum DefectCountButtonClickAction
        {
            Activate,
            Deactivate,
            Nothing
        }

        private enum WorkflowNetCounterButtonViewState
        {
            ShowDifferenceCount,
            ShowNetCounter,
            Nothing
        }

        /// <summary>
        /// Toggles between the two view states; Nothing has no entry and so has no successor.
        /// </summary>
        private static Dictionary<WorkflowNetCounterButtonViewState, WorkflowNetCounterButtonViewState> workflowNetCounterButtonViewStateTransitions
            = new Dictionary<WorkflowNetCounterButtonViewState, WorkflowNetCounterButtonViewState>()
            {
                {WorkflowNetCounterButtonViewState.ShowDifferenceCount, WorkflowNetCounterButtonViewState.ShowNetCounter},
                {WorkflowNetCounterButtonViewState.ShowNetCounter, WorkflowNetCounterButtonViewState.ShowDifferenceCount},
            };

        /// <summary>
        /// Both states share a blue border of size 1 and differ only in BackColor; Nothing has no
        /// appearance.
        /// </summary>
        private static Dictionary<WorkflowNetCounterButtonViewState, MyFlatButtonAppearance> workflowNetCounterButtonViewStateAppearances
            = new Dictionary<WorkflowNetCounterButtonViewState, MyFlatButtonAppearance>()
            {
                {
                    WorkflowNetCounterButtonViewState.ShowDifferenceCount,
                    new MyFlatButtonAppearance
                    {
                        BackColor = Color.LightSteelBlue, BorderColor = Color.Blue, BorderSize = 1
                    }
                },
                {
                    WorkflowNetCounterButtonViewState.ShowNetCounter,
                    new MyFlatButtonAppearance
                    {
                        BackColor = Color.LightGoldenrodYellow, BorderColor = Color.Blue, BorderSize = 1
                    }
                },
            };

        private static TubeContracts.Structs.sRegistration zeroRegistration = TubeContracts.Structs.sRegistration.Zero;

        /// <summary>
        /// Created during static initialization, so it captures the SynchronizationContext of
        /// whichever thread first touches the type; work posted through it runs on that context.
        /// </summary>
        private static AsyncOperation asyncOp = AsyncOperationManager.CreateOperation(null);

        /// <summary>
        /// Invalidate(true) only queues a repaint of the panel and its children; it draws nothing
        /// now.
        /// </summary>
        private void InvalidateRepeatZone()
        {
            panel_LaneButtonsExtended.Invalidate(true);
        }

        private void RefreshRepeatZone()
        {
            panel_LaneButtonsExtended.Invalidate(true);
        }

        private void panel_RegistrationSampleZone_LocationChanged(object sender, EventArgs e)
        {
            Place_panel_HistogramZone();
        }

        private void panel_RegistrationSampleZone_SizeChanged(object sender, EventArgs e)
        {
            Place_panel_HistogramZone();
        }

        private void Place_panel_HistogramZone()
        {
            // Centers the histogram zone over the sample zone: Left 100, Width 80 and histogram
            // Width 20 give 100 + 30 = 130.
            panel_HistogramZone.Left = panel_RegistrationSampleZone.Left + (panel_RegistrationSampleZone.Width - panel_HistogramZone.Width) / 2;
            RefreshRepeatZone();
        }

        private void AdjustRepeatZone()
        {
            IReferenceRepeatInfo referenceRepeat = m_ReferenceImageService.ReferenceImageInfo;

            // With no reference repeat the panels keep their current visibility and position.
            if (referenceRepeat.IsEmpty) return;
            try
            {
                panel_RegistrationSampleZone.Location = RegistrationPosToScreen(m_RegistrationSettings.RegistrationSampleZoneX, m_RegistrationSettings.RegistrationSampleZoneY);
                panel_RegistrationSampleZone.Visible = true;
                panel_HistogramZone.Visible = true;
                // Example: RowsInUse 400 at a scale of 0.5 gives a height of 200; with a window
                // height of 300 the top becomes RepeatZoneTop + 50.
                panel_RepeatZone.Height = (int)(referenceRepeat.RowsInUse * m_UserControlScaleService.UserControlWindowScaleHeight);
                panel_RepeatZone.Top = RepeatZoneTop + (int)Math.Round((m_UserControlScaleService.UserControlWindowHeight - panel_RepeatZone.Height) / 2.0);
                int cameraRepeatYOnScreen = (int)Math.Round(referenceRepeat.CameraRepeatY * m_UserControlScaleService.UserControlWindowScaleHeight);

                if (m_WebViewingSetting.RotateLiveImage)
                {
                    // For the rotated image the row is counted from the bottom: picture height
                    // 1000, zone height 200 and an offset of 100 give Top -700.
                    pictureBox_ReferenceImage.Top = -pictureBox_ReferenceImage.Height + panel_RepeatZone.Height + cameraRepeatYOnScreen;
                }
                else
                {
                    // Shifts the image up so that the row at CameraRepeatY lands at the top of its
                    // container.
                    pictureBox_ReferenceImage.Top = -cameraRepeatYOnScreen;
                }
            }
            catch (Exception exc)
            {
                // Any failure in this block is rethrown as an ArithmeticException with the
                // original exception as the inner one.
                throw new ArithmeticException(string.Format("Arithmetic problem detected inside AdjustRepeatZone - Block 3.", new object[0]), exc);
            }
        }

        private void panel_RegistrationSampleZone_MouseDown(object sender, MouseEventArgs e)
        {
            mouseDown = true;
            // Uses screen coordinates from Cursor.Position rather than e.Location, because
            // e.Location is relative to the panel, which moves during the drag.
            mouseDownPositionX = Cursor.Position.X;
            mouseDownPositionY = Cursor.Position.Y;
        }

        private void panel_RegistrationSampleZone_MouseMove(object sender, MouseEventArgs e)
        {
            if (mouseDown)
            {
                // Set on any drag movement and not cleared in this file.
                prohibitRegistrationZoneZoomWindow = true;

                var cursorX = Cursor.Position.X;
                var cursorY = Cursor.Position.Y;
                // The delta is added to the current position: Left 50 with the cursor moving from
                // 300 to 310 gives 60.
                var left = panel_RegistrationSampleZone.Left + cursorX - mouseDownPositionX;
                var top = panel_RegistrationSampleZone.Top + cursorY - mouseDownPositionY;

                panel_RegistrationSampleZone_SetLocation(left, top);

                // update reference mouse position
                mouseDownPositionX = cursorX;
                mouseDownPositionY = cursorY;

                // Refresh paints at once, unlike Invalidate, so the lane buttons keep up with the
                // drag.
                panel_LaneButtonsExtended.Refresh();
            }
        }

        private void panel_RegistrationSampleZone_MouseUp(object sender, MouseEventArgs e)
        {
            mouseDown = false;
            // On release the screen position becomes registration coordinates and the panel snaps
            // to the rounded, clamped result.
            RecomputeRegistrationSampleZoneXAndRegistrationSampleZoneYAfter_panel_RegistrationSampleZone_LocationHasChanged();
            RefreshRepeatZone();
        }

        private void panel_RegistrationSampleZone_SetLocation(int left, int top)
        {
            // Named halves, but these are the full scaled border sizes, which may hang outside the
            // image so the inner red window can reach the edges.
            var halfWidthBorder = (int)Math.Round(this.RegistrationSampleZoneBorderWidthUIScaled);
            var halfHeightBorder = (int)Math.Round(this.RegistrationSampleZoneBorderHeightUIScaled);

            // Example: border 5, picture width 500 and panel width 60 limit Left to the range -5
            // to 445.
            panel_RegistrationSampleZone.Left = AuxMath.LimitValue(left, -halfWidthBorder, pictureBox_ReferenceImage.Width + halfWidthBorder - panel_RegistrationSampleZone.Width);

            // -pictureBox_ReferenceImage.Top is the top of the visible repeat zone in panel
            // coordinates; the range is then widened by a fraction of the panel height and by the
            // border.
            var topMinimum = -pictureBox_ReferenceImage.Top;
            var topMaximumMinusZoneHeight = -pictureBox_ReferenceImage.Top + panel_RepeatZone.Height - panel_RegistrationSampleZone.Height;

            topMaximumMinusZoneHeight += (int)(REGISTRATION_SAMPLE_ZONE_MAX_INVISIBLE_Y_PART * panel_RegistrationSampleZone.Height);
            topMinimum -= (int)(REGISTRATION_SAMPLE_ZONE_MAX_INVISIBLE_Y_PART * panel_RegistrationSampleZone.Height);

            topMinimum -= halfHeightBorder;
            topMaximumMinusZoneHeight += halfHeightBorder;

            panel_RegistrationSampleZone.Top = AuxMath.LimitValue(top, topMinimum, topMaximumMinusZoneHeight);
            RefreshRepeatZone();
        }

        private void panel_RegistrationSampleZone_Paint(object sender, PaintEventArgs e)
        {
            // re-arrange sizes (it might have changed since last invocation)
            panel_RegistrationSampleZone.Width = (int)RegistrationSampleZoneOnScreenWidthUIScaled;
            // Sizes can change between paints, so they are set here; each change triggers another
            // paint, and the sizes settle once they are stable.
            panel_RegistrationSampleZone.Height = (int)RegistrationSampleZoneOnScreenHeightUIScaled;
            this.ArrangeHistogramZone();

            var windowBez = (float)RegistrationSampleZoneBorderWidthUIScaled;
            var HeightBez = (float)RegistrationSampleZoneBorderHeightUIScaled;
            var width = (float)RegistrationSampleZoneWidthUIScaled;
            var height = (float)RegistrationSampleZoneHeightUIScaled;

            // light blue background
            e.Graphics.FillRectangle(innerBrush, 0, 0, panel_RegistrationSampleZone.Width, panel_RegistrationSampleZone.Height);

            // blue border
            e.Graphics.DrawRectangle(Pens.DarkCyan, 0, 0, panel_RegistrationSampleZone.Width - 1, panel_RegistrationSampleZone.Height - 1);

            // inner red rectangle
            e.Graphics.DrawRectangle(Pens.Red, windowBez, HeightBez, width - 1, height - 1);

            // inner red rectangle thicker
            e.Graphics.DrawRectangle(Pens.Red, windowBez + 1, HeightBez + 1, width - 3, height - 3);
        }

        private void ArrangeHistogramZone()
        {
            panel_HistogramZone.Width = (int)(m_RegistrationSettings.HistogramWidth * m_UserControlScaleService.UserControlWindowScaleWidth);

            if (m_RegistrationSettings.IsHistoYFullHeight)
            {
                ////uses full picture height
                panel_HistogramZone.Top = 0;
                panel_HistogramZone.Height = pictureBox_ReferenceImageOverlay.Height;
                return;
            }

            var heightFactor = m_UserControlScaleService.UserControlWindowScaleHeight;
            var beyondZoneTop = 0.0;
            var beyondZoneBottom = 0.0;     ////can be used for displaying the calculated halves of the edge histogram

            if (m_RegistrationSettings.CoarseRegistrationEnabled)
            {
                // The extra margins apply only with coarse registration enabled; otherwise the
                // histogram matches the inner window height exactly.
                beyondZoneTop = m_RegistrationSettings.HistoYLimitTop_px * heightFactor;
                beyondZoneBottom = m_RegistrationSettings.HistoYLimitBottom_px * heightFactor;
            }

            // Example: zone Top 40, border 6, factor 0.5 and HistoYLimitTop_px 10 give a top of 40
            // + 3 - 5 = 38.
            panel_HistogramZone.Top = (int)(this.panel_RegistrationSampleZone.Top + RegistrationSampleZoneBorderHeight * heightFactor - beyondZoneTop);
            panel_HistogramZone.Height = (int)(RegistrationSampleZoneHeightUIScaled + beyondZoneTop + beyondZoneBottom);
            RefreshRepeatZone();
        }

        /// <summary>
        /// When referenceInfo is given, its registration offset is added to the stored position.
        /// </summary>
        private void RecomputeRegistrationSampleZoneXAndRegistrationSampleZoneYAfter_panel_RegistrationSampleZone_LocationHasChanged(IReferenceRepeatInfo referenceInfo = null)
        {
            // re-compute registrationSampleZoneX and registrationSampleZoneY ...
            var newRegistrationSampleZone = this.ScreenToRegistrationPos(panel_RegistrationSampleZone.Location, referenceInfo);

            m_RegistrationSettings.RegistrationSampleZoneX = newRegistrationSampleZone.X;
            m_RegistrationSettings.RegistrationSampleZoneY = newRegistrationSampleZone.Y;

            // Converting back to the screen normalizes the panel to the rounded and clamped
            // settings.
            var normalizedRegistrationSampleZonePosition = this.RegistrationPosToScreen(m_RegistrationSettings.RegistrationSampleZoneX, m_RegistrationSettings.RegistrationSampleZoneY);

            panel_RegistrationSampleZone.Left = normalizedRegistrationSampleZonePosition.X;
            panel_RegistrationSampleZone.Top = normalizedRegistrationSampleZonePosition.Y;
        }

        private void OnRegistrationZoneLocationChangedByZoomWindow(System.Drawing.Point newLocation)
        {
            var reference = m_ReferenceImageService.ReferenceImageInfo;

            // In the rotated view the repeat row is counted from the bottom of the rows in use.
            var adaptedRepeatY = m_WebViewingSetting.RotateLiveImage ? reference.RowsInUse - reference.CameraRepeatY : reference.CameraRepeatY;

            panel_RegistrationSampleZone.Location = new System.Drawing.Point(
                (int)((newLocation.X - this.RegistrationSampleZoneBorderWidth) * m_UserControlScaleService.UserControlWindowScaleWidth),
                (int)((adaptedRepeatY + newLocation.Y - this.RegistrationSampleZoneBorderHeight) * m_UserControlScaleService.UserControlWindowScaleHeight));

            this.RecomputeRegistrationSampleZoneXAndRegistrationSampleZoneYAfter_panel_RegistrationSampleZone_LocationHasChanged();
            RefreshRepeatZone();
        }

        private int RegistrationSampleZoneBorderWidth
        {
            get
            {
                // Converts the zone's size in millimeters into image pixels: 20 mm at 4 px/mm is
                // 80 screen pixels, or 160 image pixels at a scale of 0.5.
                var overAllPix = m_RegistrationSettings.RegistrationSampleZoneUIWidth_mm * nqPresentation.RealPrimaryMonitor_X_px_mm / m_UserControlScaleService.UserControlWindowScaleWidth;
                var bezel = overAllPix - m_RegistrationSettings.RegistrationFineTuningWindowSizeWidth;

                // A window of 100 leaves a bezel of 60, which gives 30 per side; a window of 170
                // gives -5, which is raised to 0.
                return Math.Max(0, (int)Math.Ceiling(bezel / 2.0));
            }
        }

        private int RegistrationSampleZoneBorderHeight
        {
            get
            {
                var overAllPix = m_RegistrationSettings.RegistrationSampleZoneUIHeight_mm * nqPresentation.RealPrimaryMonitor_Y_px_mm / m_UserControlScaleService.UserControlWindowScaleHeight;
                var bezel = overAllPix - m_RegistrationSettings.RegistrationFineTuningWindowSizeHeight;

                return Math.Max(0, (int)Math.Ceiling(bezel / 2.0));
            }
        }

        private System.Drawing.Point RegistrationPosToScreen(int x, int y)
        {
            // The border is subtracted so that x and y refer to the inner red window: x 100,
            // border 30 and scale 0.5 give 35. X is truncated but Y is rounded.
            var result = new System.Drawing.Point(
                (int)((x - this.RegistrationSampleZoneBorderWidth) * m_UserControlScaleService.UserControlWindowScaleWidth),
                (int)Math.Round((y - this.RegistrationSampleZoneBorderHeight) * m_UserControlScaleService.UserControlWindowScaleHeight));

            if (m_WebViewingSetting.RotateLiveImage)
            {
                // The rotated view mirrors both axes, so the panel's far corner maps to the same
                // point.
                result = new System.Drawing.Point(
                    pictureBox_ReferenceImage.Width - panel_RegistrationSampleZone.Width - result.X,
                    pictureBox_ReferenceImage.Height - panel_RegistrationSampleZone.Height - result.Y);
            }

            return result;
        }

        /// <summary>
        /// Inverse of RegistrationPosToScreen: it mirrors when rotated, unscales with only Y
        /// rounded, adds the border and optionally the registration offset, then clamps.
        /// </summary>
        private System.Drawing.Point ScreenToRegistrationPos(System.Drawing.Point pt, IReferenceRepeatInfo reference = null)
        {
            var result = new System.Windows.Point(pt.X, pt.Y);

            if (m_WebViewingSetting.RotateLiveImage)
            {
                result = new System.Windows.Point(pictureBox_ReferenceImage.Width - (result.X + this.RegistrationSampleZoneOnScreenWidthUIScaled),
                    pictureBox_ReferenceImage.Height - (result.Y + this.RegistrationSampleZoneOnScreenHeightUIScaled));
            }

            result = new System.Windows.Point(result.X / m_UserControlScaleService.UserControlWindowScaleWidth, Math.Round(result.Y / m_UserControlScaleService.UserControlWindowScaleHeight));

            var border = new System.Windows.Point(this.RegistrationSampleZoneBorderWidth, this.RegistrationSampleZoneBorderHeight);

            result.Offset(border.X, border.Y);

            if (reference != null)
            {
                // RegY is negated in the rotated view because the image's vertical axis is
                // flipped.
                result.Offset(reference.Registration.RegX, m_WebViewingSetting.RotateLiveImage ? -reference.Registration.RegY : reference.Registration.RegY);
            }

            var yHeight = m_ReferenceImageService.CameraRepeatY;
            // The lower bound of X is the UI-scaled border, and the upper bound keeps the window
            // inside the used stripe pixels.
            var x = AuxMath.LimitValue((int)Math.Round(result.X), (int)(-this.RegistrationSampleZoneBorderWidthUIScaled), m_ScanModeInspectionSettings.StripeWidthTotalNumberOfUsedPixels - m_RegistrationSettings.RegistrationFineTuningWindowSizeWidth);
            // Y must not go lower than MAX_INVISIBLE_Y_PART of the window above the repeat row,
            // never below 0, and must stay under both twice the repeat height less the window and
            // the repeat end less MIN_VISIBLE_Y_PART of the window.
            var y = AuxMath.LimitValue(
                (int)Math.Round(result.Y),
                Math.Max(0, yHeight - (int)(REGISTRATION_SAMPLE_ZONE_MAX_INVISIBLE_Y_PART * m_RegistrationSettings.RegistrationFineTuningWindowSizeHeight)),
                Math.Min(
                    2 * m_ImageAcquisitionSettings.CameraRepeatHeightCorrected_lines - m_RegistrationSettings.RegistrationFineTuningWindowSizeHeight,
                    yHeight + m_ImageAcquisitionSettings.CameraRepeatHeightCorrected_lines - (int)(REGISTRATION_SAMPLE_ZONE_MIN_VISIBLE_Y_PART * m_RegistrationSettings.RegistrationFineTuningWindowSizeHeight)));

            return new System.Drawing.Point(x, y);
        }

        private double RegistrationSampleZoneBorderWidthUIScaled
        {
            get
            {
                return this.RegistrationSampleZoneBorderWidth * m_UserControlScaleService.UserControlWindowScaleWidth;
            }
        }

        private double RegistrationSampleZoneBorderHeightUIScaled
        {
            get
            {
                return this.RegistrationSampleZoneBorderHeight * m_UserControlScaleService.UserControlWindowScaleHeight;
            }
        }

        private double RegistrationSampleZoneWidthUIScaled
        {
            get
            {
                return m_RegistrationSettings.RegistrationFineTuningWindowSizeWidth * m_UserControlScaleService.UserControlWindowScaleWidth;
            }
        }

        private double RegistrationSampleZoneHeightUIScaled
        {
            get
            {
                return m_RegistrationSettings.RegistrationFineTuningWindowSizeHeight * m_UserControlScaleService.UserControlWindowScaleHeight;
            }
        }

        private double RegistrationSampleZoneOnScreenWidthUIScaled
        {
            get
            {
                // The whole panel is the window plus a border on each side: window 100, border 30
                // and scale 0.5 give 80.
                return (m_RegistrationSettings.RegistrationFineTuningWindowSizeWidth + 2 * this.RegistrationSampleZoneBorderWidth) * m_UserControlScaleService.UserControlWindowScaleWidth;
            }
        }

        private double RegistrationSampleZoneOnScreenHeightUIScaled
        {
            get
            {
                return (m_RegistrationSettings.RegistrationFineTuningWindowSizeHeight + 2 * this.RegistrationSampleZoneBorderHeight) * m_UserControlScaleService.UserControlWindowScaleHeight;
            }
        }
    }
}
