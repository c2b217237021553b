/*
 * Defines a measurement shape that holds a list of reticle shapes, millimetre tolerances,
 * orientation and evaluation settings. Failed has only a getter here, so through this contract the
 * outcome is written by SetResult together with a display text.
 */
using System.Collections.Generic;
using TubeContracts.Enums;

namespace TubeContracts.Inspection.Features.Measurement
{
    public interface IMeasurementData : IShapeData
    {
        IList<IReticleData> ReticlesGeneric { get; }
        double NegativeToleranceInMillimeter { get; set; }
        double PositiveToleranceInMillimeter { get; set; }
        MeasurementOrientation Orientation { get; set; }
        GrayValueProfileEvaluationMode EvaluationMode { get; set; }

        DistanceMonitoringProcessingMethod ProcessingMethod { get; set; }

        bool Failed { get; }
        bool ReferenceFailed { get; set; }

        int EdgeThreshold { get; }

        /// <summary>
        /// Both search sizes take the image resolution, so the caller gets a pixel count for that
        /// resolution rather than a stored pixel value.
        /// </summary>
        int IconBasedRegistrationSearchSizeXInPixel(double resolution);
        int IconBasedRegistrationSearchSizeYInPixel(double resolution);
        void SetResult(bool failed, string displayResult);
    }
}
