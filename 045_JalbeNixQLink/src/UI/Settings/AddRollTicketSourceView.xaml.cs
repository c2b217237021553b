/*
 * Code-behind for the dialog view that adds a roll ticket source. Its window title comes from the
 * bound view model, with a fixed fallback text when no view model is bound.
 */
using System.Windows.Controls;
using TubeContracts.MVVM;
namespace JalbeNix.QLink.UI.Settings
{
    /// <summary>
    /// Interaction logic for AddRollTicketSourceView.xaml
    /// </summary>
    public partial class AddRollTicketSourceView : TubeWpfControls.NotifyingUserControl, IViewBase
    {
        public AddRollTicketSourceView()
        {
            InitializeComponent();
        }

        public string Title
        {
            get
            {
                var viewModel = this.DataContext as IViewModelBase;
                return viewModel == null ? "Connect to QLinkNAS / Fileserver" : viewModel.Title;
            }
        }
    }
}
