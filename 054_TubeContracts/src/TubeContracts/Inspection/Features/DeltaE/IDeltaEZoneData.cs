/*
 * Describes a calibratable DeltaE zone whose center is held as a System.Windows.Point in plain,
 * millimetre and calibrated form.
 */
using System.Windows;

namespace TubeContracts.Inspection.Features.DeltaE
{
    public interface IDeltaEZoneData : ICalibratableZone
    {
        string ProcessingColorOnReferenceImage { get; set; }
        Point Center { get; set; }
        Point Center_mm { get; set; }
        Point CenterCalibrated { get; set; }
    }
}
