/*
 * Code-behind for the distance config view: it loads the XAML component, optionally takes a data
 * context, and has an empty title.
 */
using System.Windows;
using System.Windows.Controls;
using TubeContracts.MVVM;
using TubeWpfControls;

namespace JalbeNix.DigitalIO.UI.Views
{
    /// <summary>
    /// Interaction logic for DistanceConfigView.xaml
    /// </summary>
    public partial class DistanceConfigView
        : NotifyingUserControl, IViewBase
    {
        public DistanceConfigView()
        {
            InitializeComponent();
        }

        public DistanceConfigView(object context) : this()
        {
            // A null context leaves the inherited DataContext untouched.
            if (context != null)
                DataContext = context;
        }

        public string Title => string.Empty;
    }
}
