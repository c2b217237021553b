/*
 * Adds the ILogCollectionItemsChangesOnly marker to NotifyingCollection and also requires items to
 * implement ILogable. All behavior is inherited.
 */
using System;
using System.ComponentModel;

namespace TubeContracts.Infrastructure.Observables.Collection
{
    public class ObservableCollectionLogItemChange<T> 
        : NotifyingCollection<T>, ILogCollectionItemsChangesOnly
        where T : INotifyPropertyChanged, ILogable
    {
        [Obsolete("Only for serialization")]
        public ObservableCollectionLogItemChange() { }

        public ObservableCollectionLogItemChange(bool subscribe) : base(subscribe) { }
    }
}
