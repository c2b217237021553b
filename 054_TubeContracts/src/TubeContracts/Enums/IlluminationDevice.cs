/*
 * Four light devices in the same member order as LightType, so their ordinals match.
 */
namespace TubeContracts.Enums
{
    public enum IlluminationDevice
    {
        FrontLight,
        UVLight,
        BackLight1,
        BackLight2,
    }
}
