namespace AuxiliaryFunctions.Thread
{
    /// <summary>
    /// A thread known to the thread monitor, handed out by NewThreadEvent and ThreadUpdateEvent.
    /// </summary>
    public class ThreadInfo
    {
    }
}
