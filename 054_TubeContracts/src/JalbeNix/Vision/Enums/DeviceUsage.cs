/*
 * Tells LoadDevice whether a device is loaded for Stripe or for Traversing use.
 */
namespace JalbeNix.Vision.Enums
{
    public enum DeviceUsage
    {
        Stripe,
        Traversing
    }
}
