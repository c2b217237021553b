/*
 * Code-behind for the roll map settings view, whose Title follows the bound view model.
 */
using System.Windows;
using JalbeNix.RollMap;
using TubeContracts.MVVM;
using TubeWpfControls;
using TubeContracts.Configuration;
using JalbeNix.UI.Settings.Colors;
using JalbeNix.ServiceRegistry;

namespace JalbeNix.RollMap.UI.Settings
{
    /// <summary>
    /// Interaction logic for RollMapSettingsView.xaml
    /// </summary>
    public partial class RollMapSettingsView : NotifyingUserControl, IViewBase
    {
        #region Constructors

        public RollMapSettingsView()
        {
            InitializeComponent();
        }
        #endregion

        #region Properties

        public string Title
        {
            get
            {
                IViewModelBase viewModel = DataContext as IViewModelBase;

                // With no IViewModelBase DataContext, the view uses the translated settings window
                // title, which is the same text RollMapSettingsViewModel.Title returns.
                return viewModel == null
                            ? RollMap.Resources.Translations.SETTINGSWINDOWTITLE
                            : viewModel.Title;
            }
        }
        #endregion




    }
}
