/*
 * Delegate type for handlers that receive a ThreadInfo, the same shape as NewThreadEvent.
 */
using AuxiliaryFunctions.Thread;

namespace AuxiliaryFunctions
{
    public delegate void ThreadUpdateEvent(ThreadInfo TempProcess);
}
