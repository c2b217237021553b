/*
 * Gray value profile channels; implicit values run from Gray at 0 to Blue at 3.
 */
namespace TubeContracts.Enums
{
    public enum GrayValueProfileChannelIndex
    {
        Gray,
        Red,
        Green,
        Blue
    }
}
