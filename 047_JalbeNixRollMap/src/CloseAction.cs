/*
 * Enumerates three close behaviours; ReallyClose is value 0, so it is the default.
 */
namespace JalbeNix.RollMap
{
    public enum CloseAction
    {
        ReallyClose,
        DrawIconized,
        OnlyHide,
    }
}
