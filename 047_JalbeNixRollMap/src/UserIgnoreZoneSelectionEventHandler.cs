/*
 * Both parameters share one type, so argument order separates the selected and unselected zone.
 */
using TubeSystem.Objects;

namespace JalbeNix.RollMap
{
    public delegate void UserIgnoreZoneSelectionEventHandler(nqUserIgnoreZone selected, nqUserIgnoreZone unselected);
}
