/*
 * Contract for a cached IOPins value, with set and per-mask pull operations that return bool.
 */
namespace JalbeNix.Controller.Contracts
{
    public interface IPinCache
    {
        IOPins Pins { get; }

        bool Set(IOPins pins);

        bool PullDown(IOPins mask);

        bool PullUp(IOPins mask);

        bool Pull(IOPins mask, bool up);
    }
}
