/*
 * Exposes a single get-only integer: a safety distance from the limits, in steps.
 */
namespace TubeContracts.Configuration
{
    public interface IStepperMotorConfiguration
    {
        int SafetyDistanceFromLimitsInSteps
        {
            get;
        }
    }
}
