/*
 * Keeps an ordered list of defect category filter items for other code and announces each
 * replacement of its contents through FilterChanged. On Initialize it looks up the defect category
 * filter settings and, when they are present, copies their AvailableFilter list in. SetNewFilter
 * later replaces the list with any given sequence. Both paths go through ChangeFilterCollection,
 * so the exposed collection instance stays the same and only its contents change.
 */
namespace JalbeNix.RollMap.Services {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using JalbeNix.RollMap.Settings;
    using ServiceRegistry;
    using TubeContracts.Configuration;
    using TubeContracts.Infrastructure;
    using TubeContracts.Inspection;
    using TubeContracts.Infrastructure.Observables.Collection;


    public class DefectCategoryFilterService : IInitializableService, IDefectCategoryFilterService {
        #region "IDefectCategoryFilterService"
        /// <summary>
        /// Starts with an empty handler, so raising it needs no null check when nothing has
        /// subscribed.
        /// </summary>
        public event Action<ObservableCollection<IDefectCategoryFilterItem>> FilterChanged = b => { /* Nothing */ };
        public ObservableCollection<IDefectCategoryFilterItem> AvailableFilter { get; private set; } = new ObservableCollection<IDefectCategoryFilterItem>();
        #endregion "IDefectCategoryFilterService"

        DefectCategoryFilterSettings m_DefectCategoryFilterSettings = ServiceExtensions.Settings[SettingsType.DefectCategoryFilter] as DefectCategoryFilterSettings;
        public DefectCategoryFilterService() {
            ServiceExtensions.Register(this);
        }
        #region "IDefectCategoryFilterService"
        public void SetNewFilter(IEnumerable<IDefectCategoryFilterItem> newFilter) {
            ChangeFilterCollection(newFilter);
        }
        #endregion "IDefectCategoryFilterService"

        #region "IService"
        public ServiceType ServiceType { get { return ServiceType.DefectCategoryFilter; } }
        #endregion "IService"

        #region "IInitializableService"
        public bool Initialized {
            get {
                return m_DefectCategoryFilterSettings != null;
            }
        }

        public void Initialize() {
            // The settings are looked up again here, so a settings object registered after
            // construction is still found; Initialized stays false until this lookup yields
            // DefectCategoryFilterSettings.
            m_DefectCategoryFilterSettings = ServiceExtensions.Settings[SettingsType.DefectCategoryFilter] as DefectCategoryFilterSettings;
            if (Initialized) {
                ObservableCollectionLogItemChange<IDefectCategoryFilterItem> defectCategoryFilter = m_DefectCategoryFilterSettings.AvailableFilter;
                ChangeFilterCollection(defectCategoryFilter);
            }
        }
        #endregion "IInitializableService"

        /// <summary>
        /// Clears and refills the same collection, so bound views see a reset followed by one add
        /// per item, and FilterChanged then fires once with that collection. Items are taken as
        /// given: no duplicate or null item check is made. A null sequence throws at the loop after
        /// the collection has already been cleared.
        /// </summary>
        private void ChangeFilterCollection(IEnumerable<IDefectCategoryFilterItem> filter) {
            AvailableFilter.Clear();
                foreach (IDefectCategoryFilterItem newItem in filter) {
                    AvailableFilter.Add(newItem);
                }
                FilterChanged(AvailableFilter);
        }
    }
}
