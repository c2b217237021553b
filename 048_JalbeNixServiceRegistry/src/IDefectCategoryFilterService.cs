/*
 * Contract for defect category filtering: SetNewFilter replaces the filter, and FilterChanged
 * gives listeners an observable collection of filter items.
 */
using System.Collections.ObjectModel;

using TubeContracts.Inspection;

namespace JalbeNix.ServiceRegistry
{
  using System;
  using System.Collections.Generic;

  public interface IDefectCategoryFilterService
  {
      event Action<ObservableCollection<IDefectCategoryFilterItem>> FilterChanged;
      ObservableCollection<IDefectCategoryFilterItem> AvailableFilter { get; }
      void SetNewFilter(IEnumerable<IDefectCategoryFilterItem> newFilter);
  }
}
