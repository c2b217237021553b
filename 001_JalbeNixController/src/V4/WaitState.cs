/*
 * Flags: both waits may be set together, giving 3, and READY is 0.
 */
using System;

namespace JalbeNix.Controller.V4
{
    [Flags]
    public enum WaitState
    {
        READY = 0,
        WAITING_FOR_ACK = 1, ACK_REQUESTED = 2
    }
}
