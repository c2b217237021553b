/*
 * Extends the controller contract with a pin cache and a Flush operation.
 */
namespace JalbeNix.Controller.Contracts
{
    public interface ICachedFPGACommunication : IFPGACommunication
    {
        IPinCache PinCache { get; }

        void Flush();
    }
}
