/*
 * Delegate type for handlers that receive a ThreadInfo.
 */
using AuxiliaryFunctions.Thread;

namespace AuxiliaryFunctions
{
    public delegate void NewThreadEvent(ThreadInfo TempProcess);
}
