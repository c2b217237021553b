/*
 * Exposes the available defect category filters as an observable collection that logs item
 * changes; the collection has a setter, and PropertyChanged is available to report when it is
 * replaced.
 */
using System.ComponentModel;
using TubeContracts.Infrastructure.Observables.Collection;
using TubeContracts.Inspection;

namespace TubeContracts.Configuration
{
    public interface IDefectCategoryFilterSettings : INotifyPropertyChanged
    {
        ObservableCollectionLogItemChange<IDefectCategoryFilterItem> AvailableFilter { get; set; }
    }
}
