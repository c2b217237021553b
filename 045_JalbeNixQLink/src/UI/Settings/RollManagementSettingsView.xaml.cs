using System.Windows.Controls;
using TubeContracts.MVVM;

namespace JalbeNix.QLink.UI.Settings
{
    /// <summary>
    /// Interaction logic for RollManagementSettingsView.xaml
    /// </summary>
    public partial class RollManagementSettingsView : UserControl, IViewBase
    {
        #region constructors

        /// <summary>
        /// The RollManagementSettingsView constructor
        /// </summary>
        public RollManagementSettingsView()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Title for the view
        /// </summary>
        public string Title
        {
            get
            {
                // Give the view model a chance to provide the title.
                var self = this.DataContext as IViewModelBase;
                // With no view model set as the DataContext, a fixed title is used instead.
                if (self == null)
                {
                    return "Roll Management Settings";
                }

                return self.Title;
            }
        }

        #endregion //Constructors
    }
}
