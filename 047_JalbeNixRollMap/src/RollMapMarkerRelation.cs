/*
 * Relates marker placement two ways; Relative is value 0 and therefore the default.
 */
namespace JalbeNix.RollMap
{
    public enum RollMapMarkerRelation
    {
        Relative,
        Absolute
    }
}
