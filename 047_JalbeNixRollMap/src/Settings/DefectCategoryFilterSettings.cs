/*
 * Stores the list of defect category filter items and fills in the categories the current licenses
 * allow. Initialize looks up the license service and offers the eight known categories in a fixed
 * order. AddFilterItem drops null items, categories whose license feature is off, and categories
 * already in the list, so loaded entries keep their position and values and only missing ones are
 * appended. When built with subscribe set, the object watches the list and its items and raises a
 * change of AvailableFilter on additions and on item property changes other than IsSelected.
 */
namespace JalbeNix.RollMap.Settings {
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using Brilato.Licensing;
    using JalbeNix.RollMap.UI.Settings.Filter;
    using JalbeNix.Serialization.Xml;
    using ServiceRegistry;
    using TubeContracts;
    using TubeContracts.Configuration;
    using TubeContracts.Inspection;
    using TubeContracts.Pattern;
    using TubeContracts.Infrastructure;
    using TubeContracts.Enums.Inspection;
    using TubeContracts.Infrastructure.Observables.Collection;

    [StoreIn(TubeContracts.IO.StoreIn.System)]
    public class DefectCategoryFilterSettings : NotifyPropertyChanged, IInitializableSettings, IDefectCategoryFilterSettings {
        /// <summary>
        /// Registers the concrete item type for the interface, so the XML deserializer can create
        /// list entries typed as IDefectCategoryFilterItem.
        /// </summary>
        static DefectCategoryFilterSettings() {
            CustomXmlDeserializer.AddTypeMapping<DefectCategoryFilterItem>(typeof(IDefectCategoryFilterItem));
        }

        private ILicenseService m_LicenseService = ServiceExtensions.Services[ServiceType.License] as ILicenseService;
        /// <summary>
        /// This constructor hooks no collection or item changes; only the subscribe overload does.
        /// </summary>
        public DefectCategoryFilterSettings() {
            m_DefectCategoryFilter = new ObservableCollectionLogItemChange<IDefectCategoryFilterItem>();
        }
        public DefectCategoryFilterSettings(bool subscribe) {
            m_DefectCategoryFilter = new ObservableCollectionLogItemChange<IDefectCategoryFilterItem>(subscribe);
            if (subscribe) {
                AvailableFilter.CollectionChanged += OnAvailableFilterCollectionChanged;
            }
        }

        public IEnumerable<SettingsType> Types => new SettingsType[] { SettingsType.DefectCategoryFilter };

        ObservableCollectionLogItemChange<IDefectCategoryFilterItem> m_DefectCategoryFilter;
        [Description("The list of filter settings for each defect category")]
        public ObservableCollectionLogItemChange<IDefectCategoryFilterItem> AvailableFilter {
            get {
                return m_DefectCategoryFilter;
            }
            set {
                // The setter does not assign the field itself; it passes the current and the
                // incoming collection to AssignCollection and then reports the property as
                // changed.
                if(value != m_DefectCategoryFilter) {
                    this.AssignCollection(m_DefectCategoryFilter, value);
                    NotifyPropertyChange("AvailableFilter");
                }
            }
        }

        public bool Initialized {
            get {
                // True once the license service lookup has succeeded; until then AddFilterItem
                // adds nothing.
                return m_LicenseService != null;
            }
        }
        private void AddFilterItem(IDefectCategoryFilterItem item) {
            if (!Initialized) {
                return;
            }

            // Lot needs any one of these four features, while each of the other gated categories
            // needs its own single feature. Defects, Cuts and Thickness need none.
            bool showPlausibiltyFilter = m_LicenseService.IsLicenseFeatureEnabled(Licenses.LogmanPlausibility) ||
                m_LicenseService.IsLicenseFeatureEnabled(Licenses.LightShockAnalysis) ||
                m_LicenseService.IsLicenseFeatureEnabled(Licenses.LightShockDefectDetection) ||
                m_LicenseService.IsLicenseFeatureEnabled(Licenses.LogmanDL400);

            // For example, without the length measurement feature a Length item is refused, and a
            // second Defects item is refused because the list already holds that category.
            if (item == null ||
                (item.DefectCategory == DefectCategory.Lot && !showPlausibiltyFilter) ||
                (item.DefectCategory == DefectCategory.Schriftzug && !m_LicenseService.IsLicenseFeatureEnabled(Licenses.SchriftzugqualitätAnzeige)) ||
                (item.DefectCategory == DefectCategory.Inkjet && !m_LicenseService.IsLicenseFeatureEnabled(Licenses.InkjetQualityDisplay)) ||
                (item.DefectCategory == DefectCategory.Length && !m_LicenseService.IsLicenseFeatureEnabled(Licenses.LengthMeasurement)) ||
                (item.DefectCategory == DefectCategory.Splice && !m_LicenseService.IsLicenseFeatureEnabled(Licenses.KlebestellenAnalyse)) ||
                AvailableFilter.Any(p => p.DefectCategory == item.DefectCategory)) {
                return;
            }
            AvailableFilter.Add(item);
        }

        public void Initialize() {
            // Looked up again here, so a license service registered after this object was
            // constructed is still found.
            m_LicenseService = ServiceExtensions.Services[ServiceType.License] as ILicenseService;
            if (Initialized) {
                AddFilterItem(new DefectCategoryFilterItem(DefectCategory.Defects));
                AddFilterItem(new DefectCategoryFilterItem(DefectCategory.Cuts));
                AddFilterItem(new DefectCategoryFilterItem(DefectCategory.Thickness));
                AddFilterItem(new DefectCategoryFilterItem(DefectCategory.Lot));
                AddFilterItem(new DefectCategoryFilterItem(DefectCategory.Schriftzug));
                AddFilterItem(new DefectCategoryFilterItem(DefectCategory.Inkjet));
                AddFilterItem(new DefectCategoryFilterItem(DefectCategory.Length));
                AddFilterItem(new DefectCategoryFilterItem(DefectCategory.Splice));
            }
        }

        private void OnAvailableFilterCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            switch (e.Action) {
                // Each added item gets a PropertyChanged handler so later edits to it reach
                // OnFilterItemChanged. Removal takes the handler off again, but only additions
                // report AvailableFilter as changed.
                case NotifyCollectionChangedAction.Add: {
                        foreach (object newItem in e.NewItems) {
                            IDefectCategoryFilterItem filterItem = newItem as IDefectCategoryFilterItem;
                            if (filterItem != null) {
                                filterItem.PropertyChanged += OnFilterItemChanged;
                            }
                        }
                        NotifyPropertyChange("AvailableFilter");
                        break;
                    }
                case NotifyCollectionChangedAction.Remove: {
                        foreach (object oldItem in e.OldItems) {
                            IDefectCategoryFilterItem filterItem = oldItem as IDefectCategoryFilterItem;
                            if (filterItem != null) {
                                filterItem.PropertyChanged -= OnFilterItemChanged;
                            }
                        }
                        break;
                    }
                // A reset, such as one raised by Clear, does not list the removed items, so their
                // handlers could not be taken off; it is rejected instead.
                case NotifyCollectionChangedAction.Reset:
                    throw new NotSupportedException("Resetting the collection is not allowed! Each item has a subscription that must be removed first.");
                // Replace and Move change no subscriptions and raise nothing.
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                default: {
                        break;
                    }
            }
        }

        private void OnFilterItemChanged(object sender, PropertyChangedEventArgs e) {
            // A change of IsSelected does not count as a settings change. Any other item property,
            // including a null property name, reports AvailableFilter as changed.
            if (e.PropertyName != "IsSelected") {
                NotifyPropertyChange("AvailableFilter");
            }
        }
    }
}
