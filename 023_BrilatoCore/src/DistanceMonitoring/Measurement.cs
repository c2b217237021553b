using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Inspection.Features.Measurement;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace Brilato.Core.DistanceMonitoring
{
    /// <summary>
    /// One distance measurement zone (formerly DomainObjects.Inspection.MeasurementData): the
    /// distance between its reticles is measured and held against the tolerances.
    /// </summary>
    public class MeasurementData : IMeasurementData
    {
        public int Id { get; set; }

        public int ParentId { get; set; }

        public List<ReticleData> Reticles { get; set; } = new List<ReticleData>();

        public IList<IReticleData> ReticlesGeneric => Reticles.Cast<IReticleData>().ToList();

        public double NegativeToleranceInMillimeter { get; set; }

        public double PositiveToleranceInMillimeter { get; set; }

        public MeasurementOrientation Orientation { get; set; }

        public GrayValueProfileEvaluationMode EvaluationMode { get; set; }

        public DistanceMonitoringProcessingMethod ProcessingMethod { get; set; }

        public int EdgeThreshold { get; set; }

        /// <summary>
        /// Size of the area searched around each reticle when registering by icon.
        /// </summary>
        public double IconBasedRegistrationSearchSizeXInMillimeter { get; set; }

        public double IconBasedRegistrationSearchSizeYInMillimeter { get; set; }

        public bool ReferenceFailed { get; set; }

        public bool Failed { get; private set; }

        /// <summary>
        /// The result as shown to the operator.
        /// </summary>
        public string DisplayResult { get; private set; }

        public int IconBasedRegistrationSearchSizeXInPixel(double resolution) => (int)System.Math.Round(IconBasedRegistrationSearchSizeXInMillimeter / resolution);

        public int IconBasedRegistrationSearchSizeYInPixel(double resolution) => (int)System.Math.Round(IconBasedRegistrationSearchSizeYInMillimeter / resolution);

        public void SetResult(bool failed, string displayResult)
        {
            Failed = failed;
            DisplayResult = displayResult;
        }
    }

    /// <summary>
    /// One reticle of a measurement (formerly DomainObjects.Inspection.ReticleData): where the
    /// edge is searched and how large the processed area is, in reference image pixels.
    /// </summary>
    public class ReticleData : IReticleData
    {
        public int Id { get; set; }

        public int ParentId { get; set; }

        public Point Location { get; set; }

        public int ProcessingAreaWidth { get; set; }

        public int ProcessingAreaHeight { get; set; }
    }

    /// <summary>
    /// The distance measurement zones of the job (formerly TubeBase.nqMeasurementSettings).
    /// </summary>
    [StoreIn(StoreIn.Job)]
    public class MeasurementSettings : NotifyPropertyChanged, ISettings
    {
        public IEnumerable<SettingsType> Types => new[] { SettingsType.Measurement };

        public List<MeasurementData> MeasurementZones { get; set; } = new List<MeasurementData>();

        /// <summary>
        /// Turns the reticle positions by 180 degrees within an image of the given size, for a
        /// live image shown rotated.
        /// </summary>
        public void Rotate(int rows, int columns)
        {
            foreach (var reticle in MeasurementZones.SelectMany(z => z.Reticles))
            {
                reticle.Location = new Point(columns - reticle.Location.X, rows - reticle.Location.Y);
            }
        }
    }
}
