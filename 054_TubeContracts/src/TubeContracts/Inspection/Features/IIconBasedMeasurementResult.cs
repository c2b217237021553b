/*
 * Icon-based registration measurement for one ROI: direction, offsets in millimetres with pass
 * flags, registration quality, and a clone method.
 */
using System.Drawing;

namespace TubeContracts.Inspection.Features
{
    public interface IIconBasedMeasurementResult
    {
        bool InUse { get; set; }
        bool IsVertical { get; set; }

        /// <summary>
        /// Offsets are doubles in millimetres, while Roi is an integer Rectangle.
        /// </summary>
        double RegistrationOffsetInMillimeter { get; set; }
        bool RegistrationOffsetOK { get; set; }
        double RegistrationQuality { get; set; }
        bool RegistrationQualityOK { get; set; }

        Rectangle Roi { get; set; }
        string StringDirection { get; }
        double TotalOffsetInMillimeter { get; set; }
        double UpsamplingOffsetInMillimeter { get; set; }

        string ToString();
        IIconBasedMeasurementResult CloneResult();
    }
}
