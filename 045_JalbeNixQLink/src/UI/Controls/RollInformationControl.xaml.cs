using JalbeNix.QLink.UI.Controls;
using System.Windows;

namespace JalbeNix.QLink.UI.Controls
{
    /// <summary>
    /// Interaction logic for RollInformationControl.xaml
    /// </summary>
    public partial class RollInformationControl : TubeWpfControls.NotifyingUserControl
    {
        public RollInformationControl()
        {
            InitializeComponent();
            
            DataContextChanged += RollInformationControl_DataContextChanged;
        }

        /// <summary>
        /// When the DataContext is an IProvideRollInformation it is replaced by a view model
        /// wrapping it; that assignment raises this event again, but the wrapper is not a provider,
        /// so the swap happens once. A view model that is replaced is disposed.
        /// </summary>
        private void RollInformationControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (e.OldValue as RollInformationViewModel)?.Dispose();
            if(DataContext is IProvideRollInformation rip)
                DataContext = new RollInformationViewModel(rip);

        }

    }
}
