namespace Brilato.Core.DistanceMonitoring
{
    /// <summary>
    /// One distance measurement zone (formerly DomainObjects.Inspection.MeasurementData).
    /// </summary>
    public class MeasurementData
    {
    }

    /// <summary>
    /// One reticle of a measurement (formerly DomainObjects.Inspection.ReticleData).
    /// </summary>
    public class ReticleData
    {
    }

    /// <summary>
    /// The distance measurement settings (formerly TubeBase.nqMeasurementSettings).
    /// </summary>
    public class MeasurementSettings
    {
    }
}
