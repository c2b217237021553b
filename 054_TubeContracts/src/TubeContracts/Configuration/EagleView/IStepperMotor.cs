using TubeContracts.Hardware.StepperMotor.Parameters;

namespace TubeContracts.Configuration.EagleView
{
    /// <summary>
    /// Settings of the traversing camera's stepper motor; TubeScan hands them on as its
    /// IStepperMotorConfiguration.
    /// </summary>
    public interface IStepperMotor : IStepperMotorConfiguration
    {
        double TraverseResolution_mm { get; }
        short MaxPositionX { get; }
        nqIStallParameters StallParameters { get; }
        nqIMotorParameters MotorParameters { get; }
    }
}
