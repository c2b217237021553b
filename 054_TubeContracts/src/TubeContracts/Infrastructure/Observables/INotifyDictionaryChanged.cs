/*
 * Lets a dictionary-like source raise DictionaryChanged events to its subscribers.
 */
namespace TubeContracts.Infrastructure.Observables
{
    public interface INotifyDictionaryChanged
    {
        event NotifyDictionaryChangedEventHandler DictionaryChanged;
    }
}
