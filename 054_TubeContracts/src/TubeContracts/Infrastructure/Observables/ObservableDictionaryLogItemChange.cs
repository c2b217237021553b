/*
 * Adds the ILogDictionaryItemsChangesOnly marker to ObservableDictionary and requires values to
 * implement INotifyPropertyChanged.
 */
using System.ComponentModel;

namespace TubeContracts.Infrastructure.Observables
{
    public class ObservableDictionaryLogItemChange<TKey, TValue>
        : ObservableDictionary<TKey, TValue>, ILogDictionaryItemsChangesOnly
        where TValue : INotifyPropertyChanged
    {
    }
}
