/*
 * Delegate type for handlers that receive an unmanaged thread id as an unsigned integer.
 */
namespace AuxiliaryFunctions
{
    public delegate void ThreadCloseEvent(uint unmanagedId);
}
