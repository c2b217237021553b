/*
 * Tick placement choices; Top is value 0 and therefore the default.
 */
namespace JalbeNix.RollMap
{
    public enum nqWPFTicksPlacement
    {
        Top,
        Bottom,
        Both,
        None
    }
}
