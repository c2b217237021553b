/*
 * Defines settings classes kept with the system configuration, plus the zone shape geometry and
 * the traversing camera calibration math they carry. Each value property goes through SetProperty
 * of NotifyPropertyChanged. Computed values such as the stripe sensor width sum read the Hardware
 * settings from the settings service on each access instead of storing them. Classes marked
 * StoreIn(StoreIn.System) are reloaded in place by Core.ReInitFromDirectory only when the default
 * configuration changed or the setting is splitable. nqShape turns a zone outline into a
 * subsampled mask by testing sample points. TraversingCameraCalibrationPositions maps stepper
 * positions to image X along lines through its sorted supporting points.
 */
using System;
using System.Collections.Generic;
using Brilato.Core.InspectionConfig;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Pattern;
using Brilato.Core.SystemSettings;
using System.ComponentModel;
using System.Linq;
using TubeContracts.Enums;

namespace Brilato.Core
{
    /// <summary>
    /// The web viewing settings of the system by name; a new instance holds the NORMAL setting.
    /// Written as WebViewingSystemSettings.xml.
    /// </summary>
    public class WebViewingSystemSettings
    {
        /// <summary>
        /// The initializer runs on each construction, so every instance has its own NORMAL entry.
        /// Assigning Settings replaces the whole collection rather than merging into it.
        /// </summary>
        public nqWebViewingSettings Settings { get; set; } = new nqWebViewingSettings { { "NORMAL", new nqWebViewingSetting() } };
    }

    /// <summary>
    /// The illumination settings by name (formerly TubeBase.nqIlluminationSettings).
    /// </summary>
    public class nqIlluminationSettings : Dictionary<string, nqIlluminationSetting>
    {
    }

    /// <summary>
    /// The snapshot recording settings (formerly nqSystemSettingSnapshotRecording).
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class SnapshotRecordingSettings : NotifyPropertyChanged, ISettings
    {
        /// <summary>
        /// This class has no stored properties apart from its type list.
        /// </summary>
        public IEnumerable<SettingsType> Types => new[] { SettingsType.SnapshotRecording };
    }

    /// <summary>
    /// The stripe camera settings (formerly nqSystemSettingStripeCamera).
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class StripeCameraSettings : NotifyPropertyChanged, ISettings, IStripeCameraSettings
    {
        public IEnumerable<SettingsType> Types => new[] { SettingsType.StripeCamera };

        /// <summary>
        /// Each pair below is a backing field and a property whose setter goes through SetProperty.
        /// Nothing here checks ranges, so zero or negative sizes and timeouts are accepted as
        /// given.
        /// </summary>
        private int m_AoiExpansionSize;
        public int AoiExpansionSize { get { return m_AoiExpansionSize; } set { SetProperty(ref m_AoiExpansionSize, value); } }
        private int m_AoiStartOffset;
        public int AoiStartOffset { get { return m_AoiStartOffset; } set { SetProperty(ref m_AoiStartOffset, value); } }
        private int m_CameraHShift;
        public int CameraHShift { get { return m_CameraHShift; } set { SetProperty(ref m_CameraHShift, value); } }
        /// <summary>
        /// The cameras in the order their stripes are copied side by side: camera 0 first.
        /// </summary>
        public int[] CameraIDSequenceForCopyStripe => System.Linq.Enumerable.Range(0, ((HardwareSettings)ServiceExtensions.Settings[SettingsType.Hardware]).ExpectedCameraCount).ToArray();
        private int m_CameraVShift;
        public int CameraVShift { get { return m_CameraVShift; } set { SetProperty(ref m_CameraVShift, value); } }
        private int m_ColorSaturationU;
        public int ColorSaturationU { get { return m_ColorSaturationU; } set { SetProperty(ref m_ColorSaturationU, value); } }
        private int m_ColorSaturationV;
        public int ColorSaturationV { get { return m_ColorSaturationV; } set { SetProperty(ref m_ColorSaturationV, value); } }
        private int m_HiddenCameraAoiExtensionBottom;
        public int HiddenCameraAoiExtensionBottom { get { return m_HiddenCameraAoiExtensionBottom; } set { SetProperty(ref m_HiddenCameraAoiExtensionBottom, value); } }
        private int m_NumberOfStripeBuffers;
        public int NumberOfStripeBuffers { get { return m_NumberOfStripeBuffers; } set { SetProperty(ref m_NumberOfStripeBuffers, value); } }
        private int m_ReconnectTimeout_ms;
        public int ReconnectTimeout_ms { get { return m_ReconnectTimeout_ms; } set { SetProperty(ref m_ReconnectTimeout_ms, value); } }
        private int m_StripeCameraSensorHeightPX;
        public int StripeCameraSensorHeightPX { get { return m_StripeCameraSensorHeightPX; } set { SetProperty(ref m_StripeCameraSensorHeightPX, value); } }
        private int m_StripeCameraSensorWidthPX;
        public int StripeCameraSensorWidthPX { get { return m_StripeCameraSensorWidthPX; } set { SetProperty(ref m_StripeCameraSensorWidthPX, value); } }
        /// <summary>
        /// For example, a 2048 px sensor with 3 expected cameras gives 6144. Changing
        /// StripeCameraSensorWidthPX raises a change only for that property, not for this sum. The
        /// cast throws InvalidCastException if the service returns another type for
        /// SettingsType.Hardware.
        /// </summary>
        public int StripeCameraSensorWidthSumPX => StripeCameraSensorWidthPX * ((HardwareSettings)ServiceExtensions.Settings[SettingsType.Hardware]).ExpectedCameraCount;
        /// <summary>
        /// The array is held by reference. Changing its elements in place does not pass through
        /// SetProperty; only assigning an array does.
        /// </summary>
        private int[] m_StripeOffsets;
        public int[] StripeOffsets { get { return m_StripeOffsets; } set { SetProperty(ref m_StripeOffsets, value); } }
        private bool m_UnlockAllBuffersOnAPINoDestMem;
        public bool UnlockAllBuffersOnAPINoDestMem { get { return m_UnlockAllBuffersOnAPINoDestMem; } set { SetProperty(ref m_UnlockAllBuffersOnAPINoDestMem, value); } }
        private bool m_UseWhiteBalance;
        public bool UseWhiteBalance { get { return m_UseWhiteBalance; } set { SetProperty(ref m_UseWhiteBalance, value); } }
        private int m_WaitForNextImageMasterCameraTimeout_ms;
        public int WaitForNextImageMasterCameraTimeout_ms { get { return m_WaitForNextImageMasterCameraTimeout_ms; } set { SetProperty(ref m_WaitForNextImageMasterCameraTimeout_ms, value); } }
        private int m_WhiteBalBlueAverage;
        public int WhiteBalBlueAverage { get { return m_WhiteBalBlueAverage; } set { SetProperty(ref m_WhiteBalBlueAverage, value); } }
        private int m_WhiteBalGreenAverage;
        public int WhiteBalGreenAverage { get { return m_WhiteBalGreenAverage; } set { SetProperty(ref m_WhiteBalGreenAverage, value); } }
        private int m_WhiteBalRedAverage;
        public int WhiteBalRedAverage { get { return m_WhiteBalRedAverage; } set { SetProperty(ref m_WhiteBalRedAverage, value); } }
        private bool m_UseDirectDebayering;
        public bool UseDirectDebayering { get { return m_UseDirectDebayering; } set { SetProperty(ref m_UseDirectDebayering, value); } }
        private bool m_PauseResumeCameraAfterTimeout;
        public bool PauseResumeCameraAfterTimeout { get { return m_PauseResumeCameraAfterTimeout; } set { SetProperty(ref m_PauseResumeCameraAfterTimeout, value); } }
        private int m_WhiteBalanceShiftDivider;
        public int WhiteBalanceShiftDivider { get { return m_WhiteBalanceShiftDivider; } set { SetProperty(ref m_WhiteBalanceShiftDivider, value); } }
        private int m_CameraStripeHeight_lines;
        public int CameraStripeHeight_lines { get { return m_CameraStripeHeight_lines; } set { SetProperty(ref m_CameraStripeHeight_lines, value); } }
    }

    /// <summary>
    /// The traversing camera system setting; its parts now are the EagleView settings.
    /// </summary>
    public class nqSystemSettingTraversingCamera
    {
    }

    /// <summary>
    /// A zone shape (formerly TubeBase.nqShape).
    /// </summary>
    public class nqShape
    {
        /// <summary>
        /// Defaults to RECTANGLE, the first enum value, which Contains treats as the whole bounding
        /// box.
        /// </summary>
        public nqShapeType ShapeType { get; set; }

        /// <summary>
        /// Top left corner and size of the shape (its bounding box for ellipses and polygons).
        /// </summary>
        public System.Drawing.Point Location { get; set; }

        /// <summary>
        /// Size also bounds the area that GetMaskDownsampled samples. For a polygon, only the part
        /// inside Location and Size can appear in the mask, whatever PolygonPoints hold.
        /// </summary>
        public System.Drawing.Size Size { get; set; }

        /// <summary>
        /// Corners of a polygon shape.
        /// </summary>
        public List<System.Drawing.Point> PolygonPoints { get; set; } = new List<System.Drawing.Point>();

        /// <summary>
        /// A copy turned by 180 degrees within an image of the given size.
        /// </summary>
        public nqShape Rotate(int width, int height)
        {
            // The box is mirrored on both axes by its far corner. For example, width 100,
            // Location.X 10 and Size.Width 20 give a new X of 70, so the box covers 70..90, the
            // mirror of 10..30. Polygon corners are mirrored as points, without the size term.
            return new nqShape
            {
                ShapeType = ShapeType,
                Location = new System.Drawing.Point(width - Location.X - Size.Width, height - Location.Y - Size.Height),
                Size = Size,
                PolygonPoints = PolygonPoints.Select(p => new System.Drawing.Point(width - p.X, height - p.Y)).ToList()
            };
        }

        /// <summary>
        /// The pixels of the shape in the subsampled inspection buffer.
        /// </summary>
        public nqMaskBuffer GetMaskDownsampled(IInspectionSettings inspection)
        {
            // Both factors must be at least 1; a 0 throws DivideByZeroException in the divisions
            // below.
            int sx = inspection.SubsamplingHorizontal, sy = inspection.SubsamplingVertical;
            // For example, a 10x7 shape with factors 2 and 3 gives a 5x2 array. A shape smaller
            // than one subsampling step still gets one cell, so the mask is never empty.
            var pixels = new bool[Math.Max(1, Size.Width / sx), Math.Max(1, Size.Height / sy)];
            // Cell (x, y) is tested at its top left full-resolution point: Location plus x*sx and
            // y*sy. The array is indexed [x, y], not [row, column].
            for (var y = 0; y < pixels.GetLength(1); y++)
                for (var x = 0; x < pixels.GetLength(0); x++)
                    pixels[x, y] = Contains(Location.X + x * sx, Location.Y + y * sy);
            // Integer division truncates the origin. For example, Location.X 5 with sx 2 puts the
            // mask at column 2.
            return new nqMaskBuffer(new System.Drawing.Point(Location.X / sx, Location.Y / sy), pixels);
        }

        /// <summary>
        /// Takes full-resolution image coordinates, the same frame as Location and PolygonPoints.
        /// </summary>
        private bool Contains(int x, int y)
        {
            switch (ShapeType)
            {
                case nqShapeType.ELLIPSE:
                    double rx = Size.Width / 2.0, ry = Size.Height / 2.0;
                    // The point is normalized so that the ellipse becomes the unit circle. For
                    // example, with Location (0,0) and Size 10x6, rx is 5 and ry is 3. Point
                    // (10,3) gives dx 1 and dy 0, so the sum is 1 and the point counts as inside,
                    // since the test uses <=.
                    double dx = (x - Location.X - rx) / rx, dy = (y - Location.Y - ry) / ry;
                    return dx * dx + dy * dy <= 1;
                case nqShapeType.POLYGON:
                    var inside = false;
                    // j trails i and starts at the last corner, so the closing edge from the last
                    // corner back to the first is tested too. With no corners the loop does not
                    // run and the point is outside.
                    for (int i = 0, j = PolygonPoints.Count - 1; i < PolygonPoints.Count; j = i++)
                    {
                        System.Drawing.Point a = PolygonPoints[i], b = PolygonPoints[j];
                        // Even-odd ray casting. The Y test keeps only edges that cross the
                        // horizontal line through y, which also rules out horizontal edges, so the
                        // division never has b.Y equal to a.Y. The rest finds the edge's X at that
                        // line and toggles when it lies right of the point. For example, edge
                        // (0,0)-(0,10) and point (5,5) cross at X 0, which is not right of 5, so
                        // there is no toggle.
                        if ((a.Y > y) != (b.Y > y) && x < (double)(b.X - a.X) * (y - a.Y) / (b.Y - a.Y) + a.X)
                            inside = !inside;
                    }
                    // With two corners the same edge is tested twice in both directions, so its
                    // toggles cancel and nothing is inside.
                    return inside;
                default:
                    // RECTANGLE, and any value not listed, is inside everywhere.
                    // GetMaskDownsampled only samples points within the box, so the whole
                    // rectangle mask is set.
                    return true;
            }
        }
    }

    /// <summary>
    /// The outline kinds of a zone shape.
    /// </summary>
    public enum nqShapeType
    {
        RECTANGLE,
        ELLIPSE,
        POLYGON
    }

    /// <summary>
    /// The cylinder settings (formerly TubeBase.nqCylinderSettings).
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class CylindersSettings : NotifyPropertyChanged, ISettings
    {
        public IEnumerable<SettingsType> Types => new[] { SettingsType.Cylinders };

        /// <summary>
        /// Not watched for changes: adding or removing cylinders raises no event, and only
        /// assigning a new list goes through the property.
        /// </summary>
        public List<nqCylinderSetting> Cylinders { get; set; } = new List<nqCylinderSetting>();

        private string m_SelectedSettingsKey;
        /// <summary>
        /// Name of the cylinder in use; null when the repeat length is not taken from a cylinder.
        /// </summary>
        public string SelectedSettingsKey { get { return m_SelectedSettingsKey; } set { SetProperty(ref m_SelectedSettingsKey, value); } }

        /// <summary>
        /// Both null and an empty name mean no cylinder. A name that matches no entry still counts
        /// as in use here.
        /// </summary>
        public bool UseCylinder => !string.IsNullOrEmpty(SelectedSettingsKey);

        public nqCylinderSetting ElementFromName(string name)
        {
            // Case-sensitive, exact comparison. With duplicate names the first entry wins; with no
            // match the result is null.
            return Cylinders.FirstOrDefault(c => c.Name == name);
        }

        public List<nqCylinderSetting> ToSortedList()
        {
            // Returns a new list, leaving Cylinders in their stored order. Names are compared with
            // the default string comparer, and equal names keep their relative order.
            return Cylinders.OrderBy(c => c.Name).ToList();
        }

        // The length values are those of the selected cylinder.
        public double RealLengthMM => ElementFromName(SelectedSettingsKey).RealLengthMM;

        /// <summary>
        /// Like RealLengthMM, this throws NullReferenceException when SelectedSettingsKey names no
        /// entry in Cylinders. Check UseCylinder and the name first.
        /// </summary>
        public double UserEnteredLengthMM => ElementFromName(SelectedSettingsKey).UserEnteredLengthMM;

        /// <summary>
        /// 0 while no cylinder is selected (as after the first start), when setting it does nothing.
        /// </summary>
        public double TrackingLengthOffsetMM
        {
            // When no cylinder is selected, or the name is unknown, the null-conditional falls
            // back to 0.
            get { return ElementFromName(SelectedSettingsKey)?.TrackingLengthOffsetMM ?? 0; }
            set
            {
                // Changes the entry inside Cylinders itself, so every holder of that
                // nqCylinderSetting sees the new offset.
                if (ElementFromName(SelectedSettingsKey) is nqCylinderSetting cylinder)
                {
                    cylinder.TrackingLengthOffsetMM = value;
                    // nqCylinderSetting raises no events, so the change is announced on this
                    // settings object instead.
                    NotifyPropertyChange(nameof(TrackingLengthOffsetMM));
                }
            }
        }
    }

    /// <summary>
    /// One cylinder of the cylinder settings.
    /// </summary>
    public class nqCylinderSetting
    {
        /// <summary>
        /// The value that SelectedSettingsKey and ElementFromName match against.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Circumference of the cylinder as measured.
        /// </summary>
        public double RealLengthMM { get; set; }

        /// <summary>
        /// Circumference as the operator entered it.
        /// </summary>
        public double UserEnteredLengthMM { get; set; }

        /// <summary>
        /// Offset of the traversing camera tracking on this cylinder.
        /// </summary>
        public double TrackingLengthOffsetMM { get; set; }
    }

    /// <summary>
    /// The calibration positions of the traversing camera.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class TraversingCameraCalibrationPositions : NotifyPropertyChanged, ISettings
    {
        public IEnumerable<SettingsType> Types => new[] { SettingsType.TraversingCameraCalibrationPositions };

        private List<nqTraversingCameraCalibrationPosition> m_SupportingPoints = new List<nqTraversingCameraCalibrationPosition>();
        /// <summary>
        /// Calibrated pairs of stepper motor position and image X of the traversing camera.
        /// </summary>
        public List<nqTraversingCameraCalibrationPosition> SupportingPoints { get { return m_SupportingPoints; } set { SetProperty(ref m_SupportingPoints, value); } }

        private double m_StepperMotorEndPointToleranceInMillimeter;
        public double StepperMotorEndPointToleranceInMillimeter { get { return m_StepperMotorEndPointToleranceInMillimeter; } set { SetProperty(ref m_StepperMotorEndPointToleranceInMillimeter, value); } }

        /// <summary>
        /// Mean vertical offset of the supporting points.
        /// </summary>
        public int YOffset => SupportingPoints.Count == 0 ? 0 : (int)Math.Round(SupportingPoints.Average(p => p.YOffset));

        /// <summary>
        /// YOffset is recomputed from SupportingPoints on each call. It includes empty points,
        /// unlike GetLine. Math.Round rounds halves to even: offsets 1 and 2 average 1.5 and give
        /// 2, while 2 and 3 average 2.5 and also give 2.
        /// </summary>
        public int CalculateYPosition(int y)
        {
            return y + YOffset;
        }

        /// <summary>
        /// Image X of a stepper position: linear between the two nearest supporting points (the
        /// outer segments are extended); with a single point the slope follows from the motor and
        /// camera resolutions.
        /// </summary>
        public int ImagePositionFromStepperPosition(double stepperPosition, ITraversingCameraConfiguration configuration)
        {
            // No image X is passed, so the segment search in GetLine stays at index 0. Every
            // stepper position uses the line through the two lowest-step usable points.
            GetLine(configuration, out var steps0, out var x0, out var pixelsPerStep);
            // For example, a single point at step 1000 and X 500 with a slope of 0.5 maps stepper
            // 1200 to 500 + 200 * 0.5 = 600.
            var x = x0 + (stepperPosition - steps0) * pixelsPerStep;
            // With SwapXPosition and a reference width of 2000, the 600 above becomes 1400.
            // Math.Round rounds halves to even.
            return (int)Math.Round(configuration.SwapXPosition ? configuration.ReferenceImageWidth - x : x);
        }

        /// <summary>
        /// The inverse of <see cref="ImagePositionFromStepperPosition"/>.
        /// </summary>
        public double StepperPositionFromImagePosition(int imagePosition, ITraversingCameraConfiguration configuration)
        {
            // Mirroring first puts the image X into the same frame as the supporting points, so
            // both the segment search and the line work on unmirrored values.
            double x = configuration.SwapXPosition ? configuration.ReferenceImageWidth - imagePosition : imagePosition;
            // Passing x lets GetLine pick the segment by image X, unlike the stepper-to-image
            // direction.
            GetLine(configuration, out var steps0, out var x0, out var pixelsPerStep, x);
            // Solves the same line for steps. In the single-point example, X 600 gives 1000 + (600
            // - 500) / 0.5 = 1200, the stepper value it came from.
            return steps0 + (x - x0) / pixelsPerStep;
        }

        private void GetLine(ITraversingCameraConfiguration configuration, out double steps0, out double x0, out double pixelsPerStep, double? imageX = null)
        {
            // All-zero points are dropped as unset. The segment search walks this step order while
            // comparing image X, so it finds the segment holding imageX only when X grows with the
            // steps.
            var points = SupportingPoints.Where(p => !p.IsEmpty).OrderBy(p => p.XTraverse_steps).ToList();
            // This is the slope from the configured resolutions. It is kept with zero or one
            // usable point and replaced by the measured slope when there are two or more.
            pixelsPerStep = configuration.StepperMotorResolution * configuration.StepperMotorCorrectionFactor / configuration.TraversingCameraResolution;
            steps0 = 0;
            // With no usable points the line passes through step 0 at image X 0.
            x0 = 0;
            if (points.Count == 1)
            {
                steps0 = points[0].XTraverse_steps;
                x0 = points[0].CorrectedXPosition;
            }
            else if (points.Count > 1)
            {
                var i = 0;
                // i stops at Count - 2 so that i + 1 is always valid; positions beyond the last
                // point extend the last segment. For example, with point X values 100, 300 and
                // 500, imageX 400 moves i to 1, and imageX 250 keeps i at 0.
                while (i < points.Count - 2 && (imageX.HasValue ? points[i + 1].CorrectedXPosition < imageX.Value : false))
                {
                    i++;
                }
                steps0 = points[i].XTraverse_steps;
                x0 = points[i].CorrectedXPosition;
                // The double cast keeps the slope fractional. For example, X 100 to 300 over steps
                // 0 to 1000 gives 0.2 pixels per step.
                pixelsPerStep = (double)(points[i + 1].CorrectedXPosition - x0) / (points[i + 1].XTraverse_steps - steps0);
            }
        }
    }

    /// <summary>
    /// One calibration position of the traversing camera.
    /// </summary>
    public class nqTraversingCameraCalibrationPosition
    {
        /// <summary>
        /// Stepper motor position of the traversing camera.
        /// </summary>
        public int XTraverse_steps { get; set; }

        /// <summary>
        /// Image centre in the reference image, and the correction found by calibration.
        /// </summary>
        public int XPosition { get; set; }

        public int YPosition { get; set; }

        public int XOffset { get; set; }

        public int YOffset { get; set; }

        /// <summary>
        /// This is the X that all line calculations use; XPosition alone is never read by GetLine.
        /// </summary>
        public int CorrectedXPosition => XPosition + XOffset;

        /// <summary>
        /// A point with every value 0 counts as unset. GetLine skips it, but YOffset still averages
        /// it in.
        /// </summary>
        public bool IsEmpty => XTraverse_steps == 0 && XPosition == 0 && YPosition == 0 && XOffset == 0 && YOffset == 0;

        public bool HasEqualValues(nqTraversingCameraCalibrationPosition other)
        {
            // Null gives false; otherwise all five stored values must match.
            return other != null && other.XTraverse_steps == XTraverse_steps && other.XPosition == XPosition && other.YPosition == YPosition
                && other.XOffset == XOffset && other.YOffset == YOffset;
        }

        public object Copy()
        {
            // Every field is an int, so this shallow copy is fully independent of the source. The
            // caller must cast the returned object.
            return MemberwiseClone();
        }

        public void CopyFromOther(nqTraversingCameraCalibrationPosition other)
        {
            // A null other throws NullReferenceException before any value is copied.
            XTraverse_steps = other.XTraverse_steps;
            XPosition = other.XPosition;
            YPosition = other.YPosition;
            XOffset = other.XOffset;
            YOffset = other.YOffset;
        }
    }

    /// <summary>
    /// The automatic matrix detection settings of the zone processing.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class AutoMatrixDetectionSettings : NotifyPropertyChanged, ISettings, IZoneProcessingAutoMatrixDetectionSystemSettings
    {
        public IEnumerable<SettingsType> Types => new[] { SettingsType.AutoMatrixDetection };

        private bool m_LabelExtractionBlobExclusionCriterionWidthOrHeight;
        public bool LabelExtractionBlobExclusionCriterionWidthOrHeight { get { return m_LabelExtractionBlobExclusionCriterionWidthOrHeight; } set { SetProperty(ref m_LabelExtractionBlobExclusionCriterionWidthOrHeight, value); } }
        private int m_LabelExtractionBlobMinimumSize;
        public int LabelExtractionBlobMinimumSize { get { return m_LabelExtractionBlobMinimumSize; } set { SetProperty(ref m_LabelExtractionBlobMinimumSize, value); } }
        private bool m_Enabled;
        public bool Enabled { get { return m_Enabled; } set { SetProperty(ref m_Enabled, value); } }
        private double m_ContinuousLineQualityPercentage;
        public double ContinuousLineQualityPercentage { get { return m_ContinuousLineQualityPercentage; } set { SetProperty(ref m_ContinuousLineQualityPercentage, value); } }
        /// <summary>
        /// A byte, so 0 to 255 like the two matrix detection thresholds below.
        /// </summary>
        private byte m_ThresholdAsGrayValue;
        public byte ThresholdAsGrayValue { get { return m_ThresholdAsGrayValue; } set { SetProperty(ref m_ThresholdAsGrayValue, value); } }
        private int m_MinimumLabelWidthInPixel;
        public int MinimumLabelWidthInPixel { get { return m_MinimumLabelWidthInPixel; } set { SetProperty(ref m_MinimumLabelWidthInPixel, value); } }
        private int m_LabelTopShiftInPixel;
        public int LabelTopShiftInPixel { get { return m_LabelTopShiftInPixel; } set { SetProperty(ref m_LabelTopShiftInPixel, value); } }
        private int m_LabelTopCorrectionMinimumVerticalShiftInPixel;
        public int LabelTopCorrectionMinimumVerticalShiftInPixel { get { return m_LabelTopCorrectionMinimumVerticalShiftInPixel; } set { SetProperty(ref m_LabelTopCorrectionMinimumVerticalShiftInPixel, value); } }
        private bool m_LabelTopCorrectionEnabled;
        public bool LabelTopCorrectionEnabled { get { return m_LabelTopCorrectionEnabled; } set { SetProperty(ref m_LabelTopCorrectionEnabled, value); } }
        private bool m_LaneDetectionEnabled;
        public bool LaneDetectionEnabled { get { return m_LaneDetectionEnabled; } set { SetProperty(ref m_LaneDetectionEnabled, value); } }
        private int m_ExpansionSizeInPixel;
        public int ExpansionSizeInPixel { get { return m_ExpansionSizeInPixel; } set { SetProperty(ref m_ExpansionSizeInPixel, value); } }
        private int m_FillingHoleSizeInPixel;
        public int FillingHoleSizeInPixel { get { return m_FillingHoleSizeInPixel; } set { SetProperty(ref m_FillingHoleSizeInPixel, value); } }
        private int m_ContourNeighbourhoodDetectionMaximumDistanceInPixel;
        public int ContourNeighbourhoodDetectionMaximumDistanceInPixel { get { return m_ContourNeighbourhoodDetectionMaximumDistanceInPixel; } set { SetProperty(ref m_ContourNeighbourhoodDetectionMaximumDistanceInPixel, value); } }
        private byte m_MinimumMatrixDetectionThresholdInGrayValues;
        public byte MinimumMatrixDetectionThresholdInGrayValues { get { return m_MinimumMatrixDetectionThresholdInGrayValues; } set { SetProperty(ref m_MinimumMatrixDetectionThresholdInGrayValues, value); } }
        private byte m_MaximumMatrixDetectionThresholdInGrayValues;
        public byte MaximumMatrixDetectionThresholdInGrayValues { get { return m_MaximumMatrixDetectionThresholdInGrayValues; } set { SetProperty(ref m_MaximumMatrixDetectionThresholdInGrayValues, value); } }
        private double m_EquidistanceLaneTolerance;
        public double EquidistanceLaneTolerance { get { return m_EquidistanceLaneTolerance; } set { SetProperty(ref m_EquidistanceLaneTolerance, value); } }
        private bool m_BoundaryDetectionEnabled;
        public bool BoundaryDetectionEnabled { get { return m_BoundaryDetectionEnabled; } set { SetProperty(ref m_BoundaryDetectionEnabled, value); } }
        private bool m_WebDetectionEnabled;
        public bool WebDetectionEnabled { get { return m_WebDetectionEnabled; } set { SetProperty(ref m_WebDetectionEnabled, value); } }
        private ZoneType m_ZoneType;
        public ZoneType ZoneType { get { return m_ZoneType; } set { SetProperty(ref m_ZoneType, value); } }
        private int m_UpdateDelay_ms;
        public int UpdateDelay_ms { get { return m_UpdateDelay_ms; } set { SetProperty(ref m_UpdateDelay_ms, value); } }
    }

    /// <summary>
    /// The magic wand tool settings of the zone processing: how far a filled area is widened and
    /// up to which size enclosed holes are filled, in pixels.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class AutoMatrixMagicWandToolSettings : NotifyPropertyChanged, ISettings
    {
        /// <summary>
        /// These are kept separately from the properties of the same names in
        /// AutoMatrixDetectionSettings, so changing one class does not change the other.
        /// </summary>
        private int m_ExpansionSizeInPixel;
        private int m_FillingHoleSizeInPixel;

        public int ExpansionSizeInPixel { get { return m_ExpansionSizeInPixel; } set { SetProperty(ref m_ExpansionSizeInPixel, value); } }
        public int FillingHoleSizeInPixel { get { return m_FillingHoleSizeInPixel; } set { SetProperty(ref m_FillingHoleSizeInPixel, value); } }

        public IEnumerable<SettingsType> Types => new[] { SettingsType.AutoMatrixMagicWandTool };
    }
}
