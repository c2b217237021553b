/*
 * Two device states, NotReady (0) and Ready (1), carried by the DeviceStatusChanged event.
 */
namespace JalbeNix.Vision.Enums
{
    public enum DeviceStatus
    {
        NotReady=0,
        Ready=1
    }
}
