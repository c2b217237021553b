/*
 * Zone that can be calibrated, with its state, a correction calculator and a millimetre coordinate
 * update.
 */
using TubeContracts.Inspection.Features;

namespace TubeContracts.Inspection
{
    public interface ICalibratableZone
    {
        bool IsCalibrated { get; }
        ICalibrationCalculator ImageCorrection { get; }
        void SetMillimeterCoordinates();
    }
}
