/*
 * Void callback taking a bool; its signature matches FreezeEventHandler, but the two are distinct
 * delegate types.
 */
namespace JalbeNix.RollMap
{
    public delegate void FreezeChangedEventHandler(bool isFrozen);
}
