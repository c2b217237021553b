/*
 * Renders the reference repeat image and overlays zone labels for measurement, DeltaE, barcode and
 * number-recognition zones. It maps image coordinates onto the scaled, and optionally rotated,
 * screen view. The _inv_ methods check InvokeRequired and, when called off the UI thread, re-enter
 * themselves through Invoke with the same arguments. The two overrun handlers compare acquired and
 * processed line counts. From that lag they set the sync LED, reset averaging and deactivate
 * inspection. They share showDataOverrunMessage, so an overrun message appears once per episode
 * and is re-armed only after the lag falls back into range. The handlers only store the LED state
 * in a field. UpdateSyncLed shows it later by swapping the LED picture when it has changed.
 */
using TubeTraverse;
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using Brilato.Core.ImageProcessing;
using Brilato.Core;
using static Brilato.Core.SequentialTasks;
using Brilato.Core.Inspection;
using JalbeNix.Lanes;
using JalbeNix.Vision;
using JalbeNix.InspectionFeatureLogic;
using JalbeNix.AuxiliaryInspection;
using JalbeNix.QLink;
using JalbeNix.QLink.UI;
using JalbeNix.ServiceRegistry;
using System.Linq;
using System.Windows.Media;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Threading.Tasks;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeControls;
using TubeForms;
using TubeLog;
using TubeRecorder;
using TubeResources;
using TubeSpeedAlgorithms;
using TubeUtilities;
using TubeContracts;
using AuxiliaryFunctions.Convert;
using JalbeNix.Barcode.Configuration;
using JalbeNix.DeltaE.Configuration;
using JalbeNix.NumberRecognition.Configuration;
using JalbeNix.Signaling.Interface;
using TubeScan.Zones;
using AuxiliaryFunctions;
using ImageUI.WpfControls;
using Brilato.Core.DistanceMonitoring;
using TubeContracts.Inspection.Features;
using TubeContracts.Inspection.Features.Barcode;
using TubeContracts.Inspection.Features.DeltaE;
using TubeContracts.Inspection.Features.OCR;
using Convert = System.Convert;
using Native;
using TubeContracts.Inspection.ReferenceImage;
using TubeScan.Zooming;
using TubeContracts.Inspection.Buffers;

namespace TubeScan
{
    public partial class TubeScanMain : System.Windows.Forms.Form, ITSDebug
    {
        /// <summary>
        /// Builds a bitmap of the master repeat. With fine inspection it draws the mask into that
        /// bitmap and rebuilds the overlay shape panels; otherwise it removes every shape panel.
        /// The result becomes ReferenceImage.
        /// </summary>
        private void UpdateReferenceImage(IReferenceRepeatInfo info)
        {
            // Passes ToBitmap the row window from n to n + rowCount. It then crops to the master
            // width and rowCount rows, intersected with the real bitmap bounds so Clone is never
            // asked for pixels outside the bitmap. Example: RowsInUse 500 and n 20 give rows 20 to
            // 1020. If the bitmap is only 900 high, the crop becomes 0,0,width,900.
            Brilato.Core.ImageProcessing.Image CreateReferenceMaster(IReferenceRepeatInfo l)
            {
                IExclusiveNativeBuffer master = l.Master;

                int n = m_InspectionSettings.NumberOfVisibleExtraLinesBeforeAndAfterRepeat;
                int rowCount = 2 * l.RowsInUse;
                var bmp = master.ToBitmap(false, n, n + rowCount, false, true);

                Rectangle aBoundingRect = new Rectangle(0, 0, master.Width, rowCount);
                aBoundingRect.Intersect(new Rectangle(0, 0, bmp.Width, bmp.Height));
                return new Brilato.Core.ImageProcessing.Image(bmp.Clone(aBoundingRect, System.Drawing.Imaging.PixelFormat.Format32bppArgb), "temp");
            }

            // An empty repeat returns before anything is drawn, so ReferenceImage keeps its
            // previous bitmap and the shape panels stay as they are.
            if (info.IsEmpty)
                return;

            var image = CreateReferenceMaster(info);

            if (m_InspectionSettings.UseFineInspection)
            {
                // The mask is drawn into the same image whose bitmap is assigned to ReferenceImage
                // at the end, so the displayed reference includes it.
                Brilato.Core.tsProductionData.Instance.ZoneProcessing.DrawMask(image, info);  // Mask zeichnen
                // Zeichnen der Shapes (FineInspectionShapes)
                List<List<nqShape>> shapeLists = new List<List<nqShape>>();   
                // shapeLists and penColors are parallel lists: index 0 pairs no-inspection zones
                // with MaskColor, so both lists must be extended in the same order.
                shapeLists.Add(new List<nqShape>(m_ZoneSettings.NoInspectionZones));
                List<System.Drawing.Color> penColors = new List<System.Drawing.Color>() { m_ZoneProcessingSettings.MaskColor };

                if (m_InspectionSettings.UseFineInspection)
                {
                    // Matrix zones and secondary zones take indices 1 and 2, matching MatrixColor
                    // and SecondaryZoneColor added just below.
                    shapeLists.Add(new List<nqShape>(m_ZoneSettings.MatrixZones));
                    shapeLists.Add(new List<nqShape>(m_ZoneSettings.SecondaryZones));
                    penColors.Add(m_ZoneProcessingSettings.MatrixColor);
                    penColors.Add(m_ZoneProcessingSettings.SecondaryZoneColor);
                }

                // ImageToScreenTransformation is handed over as the mapping from image coordinates
                // to the scaled panel coordinates.
                nqShapeManager1.FromShapeList(shapeLists, penColors, ImageToScreenTransformation);
            }
            else
            {
                nqShapeManager1.DeleteAllShapePanels();
            }

            // Assigned last, so the bitmap already carries the mask when the property receives it.
            ReferenceImage = image.Bitmap;
        }

        /// <summary>
        /// Optionally rotates the shape, then multiplies location, size and polygon points by the
        /// user-control scale factors. When rotation is off, sShape is the same object as s, so the
        /// passed shape itself is overwritten.
        /// </summary>
        private nqShape ImageToScreenTransformation(nqShape s)
        {
            nqShape sShape = s;

            if (m_WebViewingSetting.RotateLiveImage)
            {
                // The rotation extents are the total used stripe width and twice the corrected
                // repeat height minus the extra visible lines.
                sShape = s.Rotate(
                    m_ScanModeInspectionSettings.StripeWidthTotalNumberOfUsedPixels,
                    2 * m_ImageAcquisitionSettings.CameraRepeatHeightCorrected_lines - m_InspectionSettings.NumberOfVisibleExtraLinesBeforeAndAfterRepeat
                    );
            }

            // The int casts truncate toward zero, e.g. X 101 at scale 0.5 becomes 50.
            sShape.Location = new Point(
                (int)(sShape.Location.X * m_UserControlScaleService.UserControlWindowScaleWidth),
                (int)(sShape.Location.Y * m_UserControlScaleService.UserControlWindowScaleHeight)
                );

            sShape.Size = new Size(
                (int)(sShape.Size.Width * m_UserControlScaleService.UserControlWindowScaleWidth),
                (int)(sShape.Size.Height * m_UserControlScaleService.UserControlWindowScaleHeight)
                );

            if (sShape.ShapeType == nqShapeType.POLYGON)
            {
                // Polygon vertices are scaled one by one, because setting Location and Size does
                // not touch them.
                for (int i = 0, n = sShape.PolygonPoints.Count; i < n; i++)
                {
                    sShape.PolygonPoints[i] = new Point(
                        (int)(sShape.PolygonPoints[i].X * m_UserControlScaleService.UserControlWindowScaleWidth),
                        (int)(sShape.PolygonPoints[i].Y * m_UserControlScaleService.UserControlWindowScaleHeight)
                    );
                }
            }

            return sShape;
        }

        /// <summary>
        /// Runs only when a reference image exists, distance monitoring is enabled and zones is not
        /// null. Each zone is labelled by its Id. The label is 20 pixels wide for a one-character
        /// id and 28 otherwise. ReferenceFailed is passed in the isDeleted slot, and no source
        /// outline is given.
        /// </summary>
        private void DrawMeasurementData(Graphics g, int yShift)
        {
            if (!m_ReferenceImageService.ReferenceImagePresent)
                return;

            if (!DistanceMonitoring.Instance.Enabled)
                return;

            var zones = m_MeasurementSettings.MeasurementZones;
            if (zones == null)
                return;

            List<(Rectangle rect, bool isDeleted, string label, Rectangle? source)> zoneTuples = [];

            foreach (MeasurementData data in zones)
            {
                string label = data.Id.ToString();

                Rectangle rowRectangle;
                // Zones with a ParentId above zero are placed relative to their sibling group.
                // Both helpers also draw a connector line onto g as a side effect.
                if (data.ParentId > 0)
                    rowRectangle = GetMultiZoneLabelRectangle(zones, data, g, yShift, label.Length == 1 ? 20 : 28);
                else
                    rowRectangle = GetMeasurementLabelRectangle(data, g, yShift, label.Length == 1 ? 20 : 28);

                zoneTuples.Add(new(rowRectangle, data.ReferenceFailed, label, null));
            }

            ZonePainter.Instance.Draw(zoneTuples, g, ZoneLayoutMeasurement.Instance);
        }

        /// <summary>
        /// Labels are numbered from 1 in list order and centred on each zone's Center. The mapping
        /// skips the extra-line offset, and no source outline is passed.
        /// </summary>
        private void DrawDeltaEZones(Graphics g, int yShift)
        {
            if (!m_ReferenceImageService.ReferenceImagePresent)
                return;

            if (!ServiceAccess.DeltaEService.Enabled)
            {
                return;
            }

            var zones = DeltaEZoneSettings.Zones;
            if (zones is null)
            {
                return;
            }

            var id = 0;
            List<(Rectangle rect, bool isDeleted, string label, Rectangle? source)> zoneTuples = [];

            foreach (var zone in zones)
            {
                // The pre-increment makes the first label "1". The wider 28-pixel label starts
                // with "10".
                var label = (++id).ToString();
                var rect = GetLabelRectangle(zone.Center.ToGdiPoint(), yShift, label.Length == 1 ? 20 : 28);

                zoneTuples.Add(new(rect, false, label, null));
            }

            ZonePainter.Instance.Draw(zoneTuples, g, ZoneLayoutDeltaE.Instance);
        }

        /// <summary>
        /// Same guards as the DeltaE overlay, then the shared DrawZones path, which also outlines
        /// each zone.
        /// </summary>
        private void DrawBarcodeZones(Graphics g, int yShift)
        {
            if (!m_ReferenceImageService.ReferenceImagePresent)
                return;

            if (!ServiceAccess.BarcodeService.Enabled)
            {
                return;
            }

            var zones = BarcodeZoneSettings.Zones;
            if (zones is null)
            {
                return;
            }
            DrawZones(zones, ZoneLayoutBarcode.Instance, g, yShift);
        }

        private void DrawNumberRecognitionZones(Graphics g, int yShift)
        {
            if (!m_ReferenceImageService.ReferenceImagePresent)
                return;

            if (!ServiceAccess.NumberRecognitionService.Enabled)
            {
                return;
            }

            var zones = NumberRecognitionZoneSettings.Zones;
            if (zones is null)
            {
                return;
            }

            DrawZones(zones, ZoneLayoutNumberRecognition.Instance, g, yShift);
        }

        /// <summary>
        /// Every element must implement IVariableDataZoneData, because kz is dereferenced without a
        /// null check. Labels are numbered from 1, and each tuple carries both the label and the
        /// zone outline.
        /// </summary>
        private void DrawZones<T>(List<T> zones, ZoneLayout layout, Graphics g, int yShift)
        {
            var id = 0;
            List<(Rectangle rect, bool isDeleted, string label, Rectangle? source)> zoneTuples = [];
            foreach (var zone in zones)
            {
                var kz = zone as IVariableDataZoneData;
                var label = (++id).ToString();
                Rectangle? source = null;
                // The outline is mapped corner by corner. The label is centred on the zone's
                // top-left corner.
                source = GetZoneRectangle(kz.ZoneRectangle.ToGdiRectangle(), yShift);
                var rect = GetLabelRectangle(kz.ZoneRectangle.Location.ToGdiPoint(), yShift, label.Length == 1 ? 20 : 28);
                // Clamps labels for zones at the top edge. Example: a mapped corner at y 0 gives a
                // 22-high label at y -11, which is moved to 0 so it stays visible.
                if (rect.Y < 0)
                    rect.Y = 0;

                zoneTuples.Add(new(rect, false, label, source));
            }
            ZonePainter.Instance.Draw(zoneTuples, g, layout);
        }

        /// <summary>
        /// Without rotation the shift is the negated picture-box Top, e.g. Top -150 gives +150.
        /// With rotation: height 1200, panel 400 and Top -300 give -(800 - 300) = -500.
        /// </summary>
        private int GetVerticalZoneShift()
        {
            if (m_WebViewingSetting.RotateLiveImage)
                return -(Math.Abs(-(pictureBox_ReferenceImage.Height - panel_RepeatZone.Height)) - Math.Abs(pictureBox_ReferenceImage.Top));

            return (-pictureBox_ReferenceImage.Top);
        }

        #region RefreshData (MeasurementData + DeltaE)
        /// <summary>
        /// Forwards to RefreshRepeatZone, which repaints the overlays.
        /// </summary>
        private void RefreshMeasurementData()
        {
            RefreshRepeatZone();
        }

        /// <summary>
        /// Collects all reticle locations of zones sharing this ParentId, including this zone, and
        /// picks the most frequent as the shared point. The label goes on this zone's first reticle
        /// elsewhere, or on the shared point if none exists. First throws if the group has no
        /// reticles. On a tie the location seen first wins. Example: A has (10,10),(50,10) and B
        /// has (10,10),(10,80), so (10,10) is shared and A's label sits at (50,10).
        /// </summary>
        private Rectangle GetMultiZoneLabelRectangle(List<MeasurementData> zones, MeasurementData zone, Graphics g, int yShift, int labelWidth = 20, int labelHeight = 22)
        {
            var zoneParentTop = zones.Where(x => x.ParentId == zone.ParentId).ToList();
            var mostFrequentReticleLocation = zoneParentTop.SelectMany(x => x.Reticles).Select(x => x.Location).Select(s => s).GroupBy(s => s).OrderByDescending(s => s.Count()).First().Key;

            // find one that doesn't belong to either the IST(SOLL) reticles
            var labelReticle = zone.Reticles.FirstOrDefault(r => r.Location != mostFrequentReticleLocation);

            var labelCenter = labelReticle == null ? mostFrequentReticleLocation : labelReticle.Location;

            var center = ImageToScreenMapping(labelCenter);
            center.Y += yShift;

            var center2 = ImageToScreenMapping(mostFrequentReticleLocation);
            center2.Y += yShift;

            // g may be null, so the rectangle can be computed without drawing the connector.
            if (g != null)
                g.DrawLine(penMeasurementZone, center, center2);

            return new Rectangle(center.X - labelWidth / 2, center.Y - labelHeight / 2, labelWidth, labelHeight);
        }

        /// <summary>
        /// Reticles[0] must exist. With exactly two reticles, a line joins them and the label is
        /// centred at their midpoint. Otherwise the label sits on the first reticle. Example:
        /// (100,40) and (200,80) give a centre of (150,60); odd sums round down from the smaller
        /// coordinate.
        /// </summary>
        private Rectangle GetMeasurementLabelRectangle(MeasurementData zone, Graphics g, int yShift, int labelWidth = 20, int labelHeight = 22)
        {
            // first and last reticle (SOLL + IST)
            var firstZone = ImageToScreenMapping(zone.Reticles[0].Location);
            firstZone.Y += yShift;

            var center = firstZone;
            if (zone.Reticles.Count == 2)
            {
                var lastZone = ImageToScreenMapping(zone.Reticles[1].Location);
                lastZone.Y += yShift;

                if (g != null)
                    g.DrawLine(penMeasurementZone, firstZone, lastZone);

                // calculate center
                var minX = firstZone.X < lastZone.X ? firstZone.X : lastZone.X;
                var maxX = firstZone.X < lastZone.X ? lastZone.X : firstZone.X;
                var minY = firstZone.Y < lastZone.Y ? firstZone.Y : lastZone.Y;
                var maxY = firstZone.Y < lastZone.Y ? lastZone.Y : firstZone.Y;

                center = new Point(minX + (maxX - minX) / 2, minY + (maxY - minY) / 2);
            }

            return new Rectangle(center.X - labelWidth / 2, center.Y - labelHeight / 2, labelWidth, labelHeight);
        }

        /// <summary>
        /// Get label rectangle for Zones without padding
        /// </summary>
        /// <param name="center"></param>
        /// <param name="yShift"></param>
        /// <param name="labelWidth"></param>
        /// <param name="labelHeight"></param>
        /// <returns></returns>
        private Rectangle GetLabelRectangle(Point center, int yShift, int labelWidth = 20, int labelHeight = 22)
        {
            //Transform the picture center coordinates on screen
            var zone = ImageToScreenMappingForCoordinatesWithoutPadding(center);

            // yShift is added after scaling, so it is in screen pixels, not image lines.
            zone.Y += yShift;

            var centerPoint = zone;

            // Centres the label on the point, e.g. (60,30) with 20×22 gives
            // Rectangle(50,19,20,22).
            return new Rectangle(centerPoint.X - labelWidth / 2, centerPoint.Y - labelHeight / 2, labelWidth,
                labelHeight);
        }

        /// <summary>
        /// Get zone rectangle for Zones without padding
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="yShift"></param>
        /// <returns></returns>
        private Rectangle GetZoneRectangle(Rectangle rect, int yShift)
        {
            // Maps the top-left and bottom-right corners separately and rebuilds with FromLTRB, so
            // truncation is applied per corner rather than to width and height.
            var firstZone = ImageToScreenMappingForCoordinatesWithoutPadding(rect.Location);
            var lastZone = ImageToScreenMappingForCoordinatesWithoutPadding(new Point(rect.Right, rect.Bottom));
            firstZone.Y += yShift;
            lastZone.Y += yShift;
            return Rectangle.FromLTRB(firstZone.X, firstZone.Y, lastZone.X, lastZone.Y);
        }

        /// <summary>
        /// Mapping mit Coordinaten ohne Padding
        /// </summary>
        /// <param name="imagePoint"></param>
        /// <returns></returns>
        private Point ImageToScreenMappingForCoordinatesWithoutPadding(Point imagePoint)
        {
            // Unlike ImageToScreenMapping, this subtracts neither the extra visible lines nor the
            // unused stripe pixels. When rotated it only adds the repeat height before scaling,
            // e.g. Y 100, repeat 1000 and scale 0.5 give 550.
            var cameraRepeatHeightCorrected =
                m_WebViewingSetting.RotateLiveImage ? m_ImageAcquisitionSettings.CameraRepeatHeightCorrected_lines : 0;

            var xNeu = (int)(imagePoint.X * m_UserControlScaleService.UserControlWindowScaleWidth);
            var yNeu = (int)((imagePoint.Y + cameraRepeatHeightCorrected) * m_UserControlScaleService.UserControlWindowScaleHeight);

            return new Point(xNeu, yNeu);
        }

        /// <summary>
        /// The extra visible lines are always subtracted from Y. The unused stripe pixels and the
        /// added repeat height apply only when rotated. Example, unrotated: (300,120) with 20 extra
        /// lines and scales 0.5 gives (150,50).
        /// </summary>
        private Point ImageToScreenMapping(Point imagePoint)
        {
            var cameraRepeatHeightCorrected =
                m_WebViewingSetting.RotateLiveImage ? m_ImageAcquisitionSettings.CameraRepeatHeightCorrected_lines : 0;

            var stripeWidthTotalUnused = m_WebViewingSetting.RotateLiveImage ? m_ScanModeInspectionSettings.StripeWidthTotalNumberOfUnusedPixels : 0;

            var xNeu = (int)((imagePoint.X - stripeWidthTotalUnused) * m_UserControlScaleService.UserControlWindowScaleWidth);
            var yNeu = (int)((imagePoint.Y - m_InspectionSettings.NumberOfVisibleExtraLinesBeforeAndAfterRepeat + cameraRepeatHeightCorrected) * m_UserControlScaleService.UserControlWindowScaleHeight);

            return new Point(xNeu, yNeu);
        }
        #endregion RefreshData (MeasurementData + DeltaE + BarCodeZones + NumberRecognitionZones)

        # region ITSDebug interface
        /// <summary>
        /// The ITSDebug members expose the form's status labels so debug code can write to them
        /// directly.
        /// </summary>
        public Label StatusLabel
        {
            get { return lblMachineStatus; }
        }

        public Label ActivityStatusLabel
        {
            get { return labelActivityStatus; }
        }

        #endregion ITSDebug interface

        #region EventHandling: Sync Led, Count overrun

        /// <summary>
        /// Each flag is derived from whether the related window or object currently exists.
        /// </summary>
        internal bool IsDynamicRollMap => dynamicRollMapWindow != null;
        bool IsSnapshotRecording => snapshotRecordingClassObject != null;
        bool IsQLinkClient => m_QLinkRewinder != null;

        /// <summary>
        /// Invoke is synchronous, so a background caller blocks until the WPF average window has
        /// shown the buffer.
        /// </summary>
        private void _inv_WPFShowAverageImage(Native.ExclusiveNativeBuffer aBuffer,int aColumnsInUse,int aRowsInUse)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate { _inv_WPFShowAverageImage(aBuffer, aColumnsInUse, aRowsInUse); }));
            }
            else
            {
                liveAverageWindowWPF.ShowWPFImage(aBuffer, aColumnsInUse, aRowsInUse, System.Windows.Media.PixelFormats.Bgr32);
            }
        }

        private void _inv_ShowDefectQueue(bool navigateToLastRollMapPosition)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => _inv_ShowDefectQueue(navigateToLastRollMapPosition)));
            }
            else
            {
                ShowDefectQueue(navigateToLastRollMapPosition);
            }
        }

        /// <summary>
        /// Make defect queue visible
        /// </summary>
        internal void ShowDefectQueue(bool navigateToLastRollMapPosition)
        {
            // When a dynamic roll map exists, CreateDynamicRollMapWindow is called first. The
            // window then navigates to the last defect only if the queue setting Show is false and
            // navigation was requested. That navigation is queued on the WPF dispatcher without
            // waiting. Finally the defect queue is always shown with the machine-stopped and
            // inspection-enabled states.
            if (IsDynamicRollMap)
            {
                CreateDynamicRollMapWindow();
                if (!m_DefectQueueSettings.Show && dynamicRollMapWindow != null && navigateToLastRollMapPosition)
                {
                    dynamicRollMapWindow.Window.Dispatcher.InvokeAsync(
                        () => dynamicRollMapWindow.Window.NavigateToLastPosition(m_DefectFileService.GetLastError()));
                }
            }

            m_DefectQueueService.Show(Brilato.Core.tsProductionData.Instance.MachineStopped, m_InspectionService.InspectionEnabled);
        }

        private void _inv_HideDefectQueue()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => _inv_HideDefectQueue()));
            }
            else
            {
                HideDefectQueue();
            }
        }

        internal void HideDefectQueue()
        {
            // Release is posted to the roll map's own dispatcher. The queue service is called
            // through ?. so a missing service is skipped.
            if (IsDynamicRollMap && dynamicRollMapWindow != null)
            {
                dynamicRollMapWindow.Window.Dispatcher.InvokeAsync(
                    () => dynamicRollMapWindow.Window.Release());
            }

            m_DefectQueueService?.Hide();
        }

        /// <summary>
        /// Marshals onto the UI thread before ShowTotalCountWindow runs.
        /// </summary>
        private void _inv_ShowTotalCountWindow()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => _inv_ShowTotalCountWindow()));
            }
            else
            {
                ShowTotalCountWindow();
            }
        }

        /// <summary>
        /// DiagnosisUpdateable is checked before marshalling and again after re-entry on the UI
        /// thread. When it is false, nothing is marshalled or written.
        /// </summary>
        private void _inv_UpdateRegistrationText(TubeContracts.Structs.sRegistration aRegistrationXY, TubeContracts.Structs.sRegistration registrationFineTuningDeltaXY, double fineRegistrationPrecision)
        {
            if (settingsWindow.DiagnosisUpdateable)
            {
                if (this.InvokeRequired)
                {
                    Invoke(
                        new MethodInvoker(() =>
                            _inv_UpdateRegistrationText(aRegistrationXY, registrationFineTuningDeltaXY, fineRegistrationPrecision)));
                }
                else
                {
                    settingsWindow.tbxRegistrationX.Text = aRegistrationXY.RegX.ToString();
                    settingsWindow.tbxRegistrationY.Text = aRegistrationXY.RegY.ToString();
                    settingsWindow.textBox_RegistrationFineTuningX.Text =
                        registrationFineTuningDeltaXY.RegX.ToString();
                    settingsWindow.textBox_RegistrationFineTuningY.Text =
                        registrationFineTuningDeltaXY.RegY.ToString();
                    // Fixed three decimals, e.g. 0.12345 shows as "0.123" with the current
                    // culture's separator.
                    settingsWindow.textBox_FineRegistrationPrecision.Text =
                        fineRegistrationPrecision.ToString("0.000");
                }
            }
        }

        /// <summary>
        /// A lag outside the range 0 to aMaxPendingLines-1 logs an error on every call. The message
        /// box appears only while showDataOverrunMessage is armed, which it clears, and an in-range
        /// call re-arms it. Example: max 1000, acquired 5000 and processed 3900 give a lag of 1100,
        /// which is an error.
        /// </summary>
        private void _inv_Statistic_NewDataProcessedEvt(int aAcquiredLines, int aProcessedLines, int aMaxPendingLines)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(
                    new MethodInvoker(delegate { _inv_Statistic_NewDataProcessedEvt(aAcquiredLines, aProcessedLines, aMaxPendingLines); }));
            }
            else
            {
                // Gleiche Fehlerbehandlung wie in Statistic_NewDataOverrunEvt()

                var lineLag = aAcquiredLines - aProcessedLines;
                if (lineLag < 0 || lineLag >= aMaxPendingLines)
                {
                    log.Error("New data: Difference between accumulated and processed lines grows to {0} and becomes greater than the maximum value of {1}",
                        lineLag, aMaxPendingLines);

                    if (showDataOverrunMessage)
                    {
                        nqLogMessageBox.Show("Error:\r\n" +
                            string.Format("New data: Difference between accumulated and processed lines grows to {0} and becomes greater than the maximum value of {1}",
                            lineLag, aMaxPendingLines), nqLogMessageBox.nqMessageBoxButtons.OK);
                    }
                    showDataOverrunMessage = false;
                }
                else
                {
                    showDataOverrunMessage = true;
                }
            }
        }

        /// <summary>
        /// A negative lag or one at the critical threshold marks the LED red; otherwise the warn
        /// threshold marks it gray. Both set LEDSet. Green is restored only by ResetStatusLedEvent.
        /// The checks that follow run independently of the LED outcome.
        /// </summary>
        private void Statistic_NewDataOverrunEvt(long aAcquiredLines, long aProcessedLines, long aMaxPendingLinesWarn, long aMaxPendingLinesCritical, long aMaxPendingLinesMessage)
        {
            var lineLag = aAcquiredLines - aProcessedLines;  // Anzahl Zeilen, die noch bearbeitet werden müssen

            // Die Differenz kann negativ werden, wenn in der Hardwaredatenverarbeitung noch Zeilen aufgelaufen sind, die nachher alle zusammen verarbeitet werden.
            // Der Wert wird über einen gewissen Wert (1 kline) nicht wachsen.

            // Kritische Anzahl an Zeilen in der Warteschlange
            if (lineLag < 0 || lineLag >= aMaxPendingLinesCritical)
            {
                SyncLed = SyncLed.Red;
                m_StatisticsService.LEDSet = true;
            }
            // Summen-Warnschwelle überschritten
            else if (lineLag < 0 || lineLag >= aMaxPendingLinesWarn)
            {
                SyncLed = SyncLed.Gray;
                m_StatisticsService.LEDSet = true;
            }

            // The emergency stop fires at 80% of the ring-buffer lines, e.g. a lag of 8000 with
            // 10000 lines. With repeat averaging active, the partial average is reset, with a
            // popup if images had already been collected. Deactivation runs on the thread pool, so
            // this handler does not wait for it.
            if (lineLag < 0 || lineLag >= 0.8 * m_InspectionSettings.StripedBitmapRingBufferLines)
            {
                var avgSettings = ((ISettingsService)ServiceAccess.SettingsService)[SettingsType.Averaging] as AveragingSettings;
                if (avgSettings.RepeatCount > 1)
                {
                    if (mAveragingMinMaxCreator.CurImageCount > 0)
                    {
                        m_StatusMessageService.PopupMessage(
                            string.Format(UserMessages.TOO_FAST_FOR_AVERAGING, avgSettings.RepeatCount), null, null, null,
                            MessageButtons.None, InteractionWindowStatus.Passive);   
                    }
                    mAveragingMinMaxCreator.Reset(true);
                }

                log.Error("Emergency Inspection Stop: Difference between accumulated and processed lines grows to {0} and becomes greater than the maximum value of {1}\r\nMessages in queue: {2}",
                    lineLag, 0.8 * m_InspectionSettings.StripedBitmapRingBufferLines, ConcurrentTasks.Count);

                Task.Run(() => { m_InspectionService.DeactivateInspection("Emergency Inspection Stop"); });
            }

            // Popup and deactivation happen only while the message is armed, handling is not
            // suppressed and inspection is enabled. The flag is then disarmed even when nothing
            // was shown. An in-range lag clears the suppression and re-arms the message.
            if (lineLag < 0 || lineLag >= aMaxPendingLinesMessage)
            {
                int count = ConcurrentTasks.Count;
                if (showDataOverrunMessage && !m_suppressDataOverrunHandling && m_InspectionService.InspectionEnabled)
                {
                    log.Error("Data overrun: Difference between accumulated and processed lines grows to {0} and becomes greater than the maximum value of {1}\r\nMessages in queue: {2}",
                        lineLag, aMaxPendingLinesMessage, count);

                    m_StatusMessageService.PopupMessage(
                        "Data processing too slow. Deactivating inspection!", null, null, null,
                        MessageButtons.Ok, InteractionWindowStatus.Passive);

                    Task.Run(() => { m_InspectionService.DeactivateInspection("Data overrun"); });
                }
                showDataOverrunMessage = false;
            }
            else
            {
                m_suppressDataOverrunHandling = false;
                showDataOverrunMessage = true;
            }
        }

        /// <summary>
        /// Returns the LED to green and clears LEDSet. The picture changes on the next
        /// UpdateSyncLed.
        /// </summary>
        private void ResetStatusLedEvent()
        {
            SyncLed = SyncLed.Green;
            m_StatisticsService.LEDSet = false;
        }

        /// <summary>
        /// The panel is disabled whatever value is passed. The requested state is only stored in
        /// m_CurrentControlEnabledState for later use.
        /// </summary>
        internal void _inv_SetControlPanelEnabledState(bool enabled)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new System.Action(() =>
                {
                    _inv_SetControlPanelEnabledState(enabled);
                }));
            }
            else
            {
                pnlMainControl.Enabled = false; // disable all - reenable if no window open
                m_CurrentControlEnabledState = enabled;
            }
        }

        private SyncLed SyncLed
        {
            get { return m_SyncLed; }
            set { m_SyncLed = value; }
        }

        /// <summary>
        /// Reads the field once, so the comparison and the switch use the same value. The image is
        /// replaced only on change, and any unlisted state shows green.
        /// </summary>
        private void UpdateSyncLed()
        {
            SyncLed actSyncLed = m_SyncLed;

            if (actSyncLed != m_LastSyncLed)
            {
                switch (actSyncLed)
                {
                    case SyncLed.Red: pbxSyncLED.Image = TubeScan.Properties.Resources.LED_red; break;
                    case SyncLed.Gray: pbxSyncLED.Image = TubeScan.Properties.Resources.LED_gray; break;
                    case SyncLed.Green: pbxSyncLED.Image = TubeScan.Properties.Resources.LED_green; break;
                    default: pbxSyncLED.Image = TubeScan.Properties.Resources.LED_green; break;
                }
                m_LastSyncLed = actSyncLed;
            }
        }
        #endregion

        #region Accessors for Vision, SignalQueues and Debugging output

        /// <summary>
        /// A direct cast, so it throws InvalidCastException if the global vision instance is
        /// another type.
        /// </summary>
        private static TubeHardware.uEyeThreadClass MyVision => (TubeHardware.uEyeThreadClass)Brilato.Core.Vision.Instance;

        /// <summary>
        /// Both lookups use as, so they yield null when the registered service does not implement
        /// the interface.
        /// </summary>
        private ISignalQueue SignalQueue
            => ServiceExtensions.Services[ServiceType.SignalQueue] as ISignalQueue;

        private ISignalOutput SignalOutput
            => ServiceExtensions.Services[ServiceType.SignalOutput] as ISignalOutput;

        private TubeForms.nqUCDebug DebugOutput
            => settingsWindow.UCDebug;

        /// <summary>
        /// Computed from the running totals, so a negative value means more lines were reported
        /// processed than acquired.
        /// </summary>
        public long LineLag => totalAccumulatedLines - totalProcessedLines;

        #endregion Accessors for Vision, SignalQueues and Debugging output

        /// <summary>
        /// True while a mouse-down lane drag owner exists or the zoom tool reports a lane move.
        /// </summary>
        bool IsLaneMoving => laneMouseDownOwner != null || laneZoomTool.IsLaneMoving;
    }
}
