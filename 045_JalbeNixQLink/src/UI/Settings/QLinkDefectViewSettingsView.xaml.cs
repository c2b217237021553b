#region Usings

using System.Windows;
using System.Windows.Controls;

using JalbeNix.ServiceRegistry;
using JalbeNix.UI.Settings.Colors;
using TubeContracts.Configuration;
using TubeContracts.QLink;
using TubeContracts.MVVM;

#endregion // End of Using

namespace JalbeNix.QLink.UI.Settings
{
    /// <summary>
    /// Interaction logic for QLinkDefectViewSettingsView.xaml
    /// </summary>
    public partial class QLinkDefectViewSettingsView : UserControl, IViewBase
    {
        /// <summary>
        /// The QLinkDefectViewSettingsView constructor
        /// </summary>
        public QLinkDefectViewSettingsView()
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
                // give the viewmodel a chance to provide the title.
                var self = this.DataContext as IViewModelBase;
                // With no view model set as the DataContext, a fixed title is used instead.
                if (self == null)
                {
                    return "Defect View";
                }

                return self.Title;
            }
        }
    }
}
