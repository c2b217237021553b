/*
 * Declares a callback contract that receives text through Notify, one string per call.
 */
namespace RemotableObjects
{
    public interface IObserver
    {
        void Notify(string text);
    }
}
