/*
 * Holds the current IOPins, starting at None, and reports whether each update changed them. Pull
 * ORs the mask in when up is true and clears its bits otherwise. For example, from Out1|Out2
 * (0x11), PullDown(Out1) gives 0x10 and returns true, and repeating it returns false.
 */
using JalbeNix.Controller.Contracts;

namespace JalbeNix.Controller.impl
{
    class PinCache : IPinCache
    {
        public IOPins Pins
        {
            get;
            private set;
        }

        public bool Set(IOPins pins)
        {
            if (pins != Pins)
            {
                Pins = pins;
                return true;
            }
            return false;
        }

        public bool PullUp(IOPins mask)
        {
            return Pull(mask, true);
        }

        public bool PullDown(IOPins mask)
        {
            return Pull(mask, false);
        }

        public bool Pull(IOPins mask, bool up)
        {
            IOPins next = up ? (Pins | mask) : (Pins & ~mask);
            if (next == Pins)
            {
                return false;
            }
            Pins = next;
            return true;
        }

        public PinCache() { }
    }
}
