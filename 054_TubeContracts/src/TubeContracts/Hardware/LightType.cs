/*
 * Same members in the same order as IlluminationDevice, so their values match.
 */
namespace TubeContracts.Hardware
{
    public enum LightType
    {
        FrontLight,
        UVLight,
        BackLight1,
        BackLight2,
    }
}
