/*
 * Lists usage levels with distinct bit values; None is zero and the default.
 */
namespace TubeContracts.QLink
{
    public enum RollTicketUsage
    {
        None = 0x0,
        Viewable = 0x01,
        Editable = 0x02
    }
}
