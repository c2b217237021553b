/*
 * Unit systems; Metric is 0, so it is the default value.
 */
namespace TubeContracts.Enums
{
    public enum SystemOfMeasurement
    {
        Metric,
        Imperial
    };
}
