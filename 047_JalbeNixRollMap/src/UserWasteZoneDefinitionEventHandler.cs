/*
 * Void callback receiving one UserWasteZoneDefinitionEventArgs, with no sender argument.
 */
using TubeSystem.Objects;

namespace JalbeNix.RollMap
{
    public delegate void UserWasteZoneDefinitionEventHandler(UserWasteZoneDefinitionEventArgs e);
}
