/*
 * Backs a dialog that shows the defect category filter list from the settings and lets the user
 * reorder it. The list is read straight from the settings object, so each move changes the stored
 * order directly. MoveUpCommand and MoveDownCommand take the selected index and swap that item
 * with its neighbour. Each command is enabled only when such a neighbour exists.
 */
namespace JalbeNix.RollMap.UI.Settings.Filter {
    using System;
    using System.ComponentModel;
    using System.Windows.Input;
    using ServiceRegistry;
    using TubeContracts.Configuration;
    using TubeContracts.Inspection;
    using TubeContracts.MVVM;
    using TubeContracts.Pattern;
    using TubeWpfControls.Commands;
    
    public class DefectCategoryFilterViewModel : NotifyPropertyChanged, IViewModelBase {
        #region "IViewModelBase"
        public event Action RequestClose = delegate { };
        #endregion "IViewModelBase"

        private IDefectCategoryFilterSettings m_DefectCategoryFilterSettings = ServiceExtensions.Settings[SettingsType.DefectCategoryFilter] as IDefectCategoryFilterSettings;

        public DefectCategoryFilterViewModel() {
            MoveUpCommand = new RelayCommand<int>(p => MoveUp(p), p => CanMoveUp(p));
            MoveDownCommand = new RelayCommand<int>(p => MoveDown(p), p => CanMoveDown(p));
            m_DefectCategoryFilterSettings.PropertyChanged += OnDefectCategoryFilterSettingsChanged;
        }

        private void OnDefectCategoryFilterSettingsChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "AvailableFilter") {
            }
        }

        public TubeContracts.Infrastructure.Observables.Collection.NotifyingCollection<IDefectCategoryFilterItem> AvailableFilter {
            get {
                return m_DefectCategoryFilterSettings.AvailableFilter;
            }
        }

        public System.Windows.Input.ICommand MoveUpCommand { get; private set; }
        public System.Windows.Input.ICommand MoveDownCommand { get; private set; }

        #region "IViewModelBase"
        public System.Windows.Input.ICommand Ok {
            get {
                return null;
            }
        }

        public System.Windows.Input.ICommand Cancel {
            get {
                return null;
            }
        }

        public string Title {
            get {
                return "Defect Category Filter";
            }
        }

        public bool Topmost {
            get {
                return false;
            }
        }
        #endregion "IViewModelBase"

        #region "IHideChildWindows"
        public void HideChildWindows() {
        }
        #endregion "IHideChildWindows"

        /// <summary>
        /// Removes the higher index first so the lower index is still valid, then inserts both
        /// items at selectedIndex - 1 so the moved item ends up in front. For example, with [A, B,
        /// C] and index 2, the removals leave [A], inserting B at 1 gives [A, B], and inserting C
        /// at 1 gives [A, C, B].
        /// </summary>
        private void MoveUp(int selectedIndex) {
            IDefectCategoryFilterItem itemToMove = AvailableFilter[selectedIndex];
            IDefectCategoryFilterItem itemDeclining = AvailableFilter[selectedIndex - 1];

            // Each removal and insertion is a separate collection change, so a settings object
            // built with subscribe unhooks and rehooks both items and reports AvailableFilter
            // changed on each insert.
            AvailableFilter.RemoveAt(selectedIndex); 
            AvailableFilter.RemoveAt(selectedIndex - 1);

            AvailableFilter.Insert(selectedIndex - 1, itemDeclining); 
            AvailableFilter.Insert(selectedIndex - 1, itemToMove); 
        }
       
       /// <summary>
       /// After the first removal the next item slides down to selectedIndex, so the same index is
       /// removed twice. Inserting the moved item and then the advancing one at that index swaps
       /// them: MoveDown(0) on [A, B, C] gives [B, A, C].
       /// </summary>
       private void MoveDown(int selectedIndex) {
            IDefectCategoryFilterItem itemToMove = AvailableFilter[selectedIndex];
            IDefectCategoryFilterItem itemAdvancing = AvailableFilter[selectedIndex + 1];

            AvailableFilter.RemoveAt(selectedIndex);
            AvailableFilter.RemoveAt(selectedIndex);

            AvailableFilter.Insert(selectedIndex, itemToMove); 
            AvailableFilter.Insert(selectedIndex, itemAdvancing); 
        }

        /// <summary>
        /// Allowed for indices 0 to Count - 2; a negative index or the last item disables moving
        /// down.
        /// </summary>
        private bool CanMoveDown(int selectedIndex) {
            return selectedIndex >= 0 && selectedIndex < AvailableFilter.Count - 1;
        }

        /// <summary>
        /// Allowed for indices 1 to Count - 1, so the first item and any out-of-range index disable
        /// moving up.
        /// </summary>
        private bool CanMoveUp(int selectedIndex) {
            return selectedIndex >= 1 && selectedIndex < AvailableFilter.Count;
        }

    }
}
