using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Brilato.Core.Inspection;
using Brilato.Core.SystemSettings;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Buffers;
using TubeContracts.Inspection.Features;
using TubeContracts.Inspection.Features.Measurement;

namespace Brilato.Core.DistanceMonitoring
{
    /// <summary>
    /// Distance monitoring: in every inspected repeat the edge under each of the first two
    /// reticles of a zone is located (strongest gray value step across the orientation in the
    /// reticle's processing area, moved by the registration) and their distance is held against
    /// the distance of the reticles set in the job, with the zone's tolerances.
    /// </summary>
    public class DistanceMonitoring
    {
        public static DistanceMonitoring Instance { get; } = new DistanceMonitoring();

        private List<MeasurementData> m_Zones = new List<MeasurementData>();
        private bool m_Rotated;
        private CsvFileWriter m_CsvWriter;

        public bool Enabled => ServiceExtensions.Settings[SettingsType.DistanceMonitoring] is IDistanceMonitoringSettings settings && settings.Enabled;

        public bool HasZones => m_Zones.Count > 0;

        public bool HasVisibleContent => HasZones;

        public bool IsActive => Enabled && HasZones;

        /// <summary>
        /// Takes the zones with two reticles or more; with rotated set the reticles are turned by
        /// 180 degrees within the live image when measuring.
        /// </summary>
        public void CreateZones(MeasurementSettings measurement, bool rotated)
        {
            m_Zones = measurement.MeasurementZones.Where(z => z.Reticles.Count >= 2).ToList();
            m_Rotated = rotated;
        }

        public void Stop()
        {
            m_Zones = new List<MeasurementData>();
        }

        /// <summary>
        /// Opens a new CSV file: the fixed columns, then the dynamic columns once per zone.
        /// </summary>
        public void Start(List<string> fixedColumns, List<string> dynamicColumns)
        {
            m_CsvWriter?.Dispose();
            m_CsvWriter = new CsvFileWriter(DistanceMonitoringCsvWriterSettings.Instance, fixedColumns, dynamicColumns, m_Zones.Count);
        }

        /// <summary>
        /// Starts a new CSV file (e.g. for a new roll) if one is open.
        /// </summary>
        public void ResetCsvFile(List<string> fixedColumns, List<string> dynamicColumns)
        {
            if (m_CsvWriter != null)
                Start(fixedColumns, dynamicColumns);
        }

        /// <summary>
        /// Closes the CSV file; a file without entries is deleted.
        /// </summary>
        public void RemoveCsvFile()
        {
            m_CsvWriter?.Dispose();
            m_CsvWriter = null;
            CsvFileWriter.CleanUpDirectory(System.IO.Path.Combine(CsvFileWriter.ResultsDirectory, DistanceMonitoringCsvWriterSettings.Instance.CsvTag));
        }

        /// <summary>
        /// Measures all zones in the live image and writes the results and the defect mask into
        /// featureResults.Measurement; returns the defect mask.
        /// </summary>
        public FlagedMasks<MeasurementFailure> DoMeasure(IExclusiveNativeSnapshotBuffer liveImage, int repeatIndex, int registrationX,
                                                         bool isInspectionDefect, IFeatureInspectionResults featureResults)
        {
            var resolution = ((IScanModeInspectionSetting)ServiceExtensions.Settings[SettingsType.ScanModeInspection]).CorrectedStripeCameraResolutionMM;
            var lanes = (ServiceExtensions.Services[ServiceType.SnapshotLane] as ISnapshotLaneService)?.SnapshotInspectionLanes ?? new ILane[0];
            var mask = new FlagedMasks<MeasurementFailure>();
            var results = new List<IMeasurementResult>();
            foreach (var zone in m_Zones)
            {
                var horizontal = zone.Orientation == MeasurementOrientation.Horizontal;
                var result = new MeasurementResult { ID = zone.Id };
                var positions = new double?[2];
                for (var r = 0; r < 2; r++)
                {
                    var reticle = zone.Reticles[r];
                    var location = m_Rotated ? new Point(liveImage.ColumnsInUse - reticle.Location.X, liveImage.RowsInUse - reticle.Location.Y) : reticle.Location;
                    var area = new Rectangle(location.X + registrationX - reticle.ProcessingAreaWidth / 2, location.Y - reticle.ProcessingAreaHeight / 2,
                                             reticle.ProcessingAreaWidth, reticle.ProcessingAreaHeight);
                    area.Intersect(new Rectangle(0, 0, liveImage.ColumnsInUse, liveImage.RowsInUse));
                    result.Rects.Add(area);
                    positions[r] = FindEdge(liveImage, area, horizontal, zone.EdgeThreshold);
                }
                var nominal = horizontal ? Math.Abs(zone.Reticles[1].Location.X - zone.Reticles[0].Location.X)
                                         : Math.Abs(zone.Reticles[1].Location.Y - zone.Reticles[0].Location.Y);
                if (positions[0] == null && positions[1] == null)
                    result.MeasurementError = MeasurementFailure.EdgesNotFound;
                else if (positions[0] == null || positions[1] == null)
                    result.MeasurementError = MeasurementFailure.PartnerEdgesNotFound;
                else
                {
                    result.MeasuredDistance = Math.Abs(positions[1].Value - positions[0].Value) * resolution;
                    result.SetDifferenceInMillimeter(result.MeasuredDistance - nominal * resolution);
                    if (result.DifferenceInMillimeter < -zone.NegativeToleranceInMillimeter || result.DifferenceInMillimeter > zone.PositiveToleranceInMillimeter)
                        result.MeasurementError = MeasurementFailure.OutOfTolerance;
                }
                var span = result.Rects.Aggregate(Rectangle.Union);
                result.LaneMask = new LaneImageMask(lanes.GetLaneMask(span.Left, span.Right));
                result.CreateCsvString(zone.Id);
                zone.SetResult(result.Failed, result.ToDisplayString());
                if (result.Failed)
                    mask.Or(result.MeasurementError, result.LaneMask);
                results.Add(result);
            }
            m_CsvWriter?.WriteEntry(string.Join(";", new[] { repeatIndex.ToString(CultureInfo.InvariantCulture), isInspectionDefect.ToString() }
                                               .Concat(results.Select(r => r.CsvString))), mask.IsSet());
            featureResults.Measurement.Results = results.ToArray();
            featureResults.Measurement.ActiveZones = m_Zones.Count;
            featureResults.Measurement.DefectMask = mask;
            return mask;
        }

        // Position (pixels, along the orientation) of the strongest step of the gray value
        // profile averaged across the area, or null when no step reaches the threshold.
        private static unsafe double? FindEdge(IExclusiveNativeBuffer image, Rectangle area, bool horizontal, int threshold)
        {
            var length = horizontal ? area.Width : area.Height;
            if (length < 2 || area.Width < 1 || area.Height < 1)
                return null;
            var profile = new double[length];
            for (var y = area.Top; y < area.Bottom; y++)
            {
                var row = (byte*)image.GetRowPtr(y);
                for (var x = area.Left; x < area.Right; x++)
                {
                    var p = row + x * image.BytesPerPixel;
                    var gray = image.BytesPerPixel < 3 ? p[0] : (p[0] + p[1] + p[2]) / 3.0;
                    profile[horizontal ? x - area.Left : y - area.Top] += gray / (horizontal ? area.Height : area.Width);
                }
            }
            double best = threshold;
            double? position = null;
            for (var i = 1; i < length; i++)
            {
                var step = Math.Abs(profile[i] - profile[i - 1]);
                if (step >= best)
                {
                    best = step;
                    position = (horizontal ? area.Left : area.Top) + i - 0.5;
                }
            }
            return position;
        }
    }

    /// <summary>
    /// The result of one distance measurement zone in one repeat.
    /// </summary>
    public class MeasurementResult : IMeasurementResult
    {
        internal List<Rectangle> Rects { get; } = new List<Rectangle>();

        public string CsvString { get; private set; }
        public int ID { get; set; }
        public double DifferenceInMillimeter { get; private set; }
        public bool Failed => MeasurementError != MeasurementFailure.Success;
        public IIconBasedMeasurementResult IconBasedMeasurementResult { get; set; }
        public IIconBasedMeasurementResult IconBasedMeasurementResultOfPartner { get; set; }
        public double MeasuredDistance { get; set; }
        public MeasurementFailure MeasurementError { get; set; }
        public bool Succeeded => !Failed;
        public IEnumerable<Rectangle> InspectedRects => Rects;
        public LaneImageMask LaneMask { get; set; }

        /// <summary>
        /// Zone id, error number and difference (with isAbsolute the distance) in millimetres.
        /// </summary>
        public void CreateCsvString(int zoneId, bool isAbsolute = false)
        {
            var distance = isAbsolute ? MeasuredDistance : DifferenceInMillimeter;
            CsvString = string.Join(";", zoneId.ToString(CultureInfo.InvariantCulture), ((int)MeasurementError).ToString(CultureInfo.InvariantCulture),
                                    distance.ToString("F3", CultureInfo.InvariantCulture));
        }

        public void SetDifferenceInMillimeter(double differenceInMillimeter, double evaluationDelta = 0)
        {
            DifferenceInMillimeter = differenceInMillimeter + evaluationDelta;
        }

        public string ToDisplayString(bool isAbsolute = false)
        {
            if (Failed && MeasurementError != MeasurementFailure.OutOfTolerance)
                return MeasurementError.ToString();
            return isAbsolute ? $"{MeasuredDistance:F2} mm" : $"{DifferenceInMillimeter:+0.00;-0.00;0.00} mm";
        }
    }
}
