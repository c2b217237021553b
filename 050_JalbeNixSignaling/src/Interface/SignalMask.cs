/*
 * AllLanes sets all 32 bits, so it selects every lane.
 */
namespace JalbeNix.Signaling.Interface
{
    public enum SignalMask:uint
    {
        AllLanes = 0xffffffff,
    }
}
