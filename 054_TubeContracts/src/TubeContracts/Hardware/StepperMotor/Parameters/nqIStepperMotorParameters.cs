/*
 * Bundles the motor and stall parameter sets with traverse length and resolution in millimetres, a
 * safety distance in steps and MaxPositionX; the length is read-only.
 */
namespace TubeContracts.Hardware.StepperMotor.Parameters
{
    public interface nqIStepperMotorParameters
    {
        double LengthOfTraverse_mm { get; }
        nqIMotorParameters MotorParameters { get; }
        int SafetyDistanceFromLimitsInSteps { get; set; }
        double TraverseResolution_mm { get; set; }
        short MaxPositionX { get; set; }
        nqIStallParameters StallParameters { get; }
    }
}
