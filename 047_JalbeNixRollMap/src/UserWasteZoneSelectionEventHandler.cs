/*
 * Both parameters are UserWasteZone; the first is the selected zone and the second the unselected
 * one.
 */
using JalbeNix.RollMap;
using TubeSystem.Objects;

namespace JalbeNix.RollMap
{
    public delegate void UserWasteZoneSelectionEventHandler(UserWasteZone selected, UserWasteZone unselected);
}
