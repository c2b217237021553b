/*
 * Describes a named roll collection that can toggle its events and test whether it contains a
 * roll.
 */
namespace TubeContracts.QLink
{
    public interface INamedCollection
    {
        bool EventsEnabled { get; set; }

        string Name { get; }
        bool Contains(IRollTicket roll);
    }
}
