/*
 * Void callback taking a bool; it is not assignable to FreezeChangedEventHandler despite the
 * identical signature.
 */
namespace JalbeNix.RollMap
{
    public delegate void FreezeEventHandler(bool isFrozen);
}
