/*
 * Rewinder kinds; None is 0, so an unset field reads as None.
 */
namespace TubeContracts.Hardware
{
    public enum RewinderType
    {
        None,
        Horizontal,
        Vertical,
    }
}
