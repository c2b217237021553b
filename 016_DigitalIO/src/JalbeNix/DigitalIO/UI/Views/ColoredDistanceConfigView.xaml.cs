/*
 * Code-behind for the coloured distance config view: it loads the XAML component, optionally takes
 * a data context, and has an empty title.
 */
using System.Windows;
using System.Windows.Controls;
using TubeContracts.MVVM;
using TubeWpfControls;

namespace JalbeNix.DigitalIO.UI.Views
{
    /// <summary>
    /// Interaction logic for ColoredDistanceConfigView.xaml
    /// </summary>
    public partial class ColoredDistanceConfigView
        : NotifyingUserControl, IViewBase
    {
        public ColoredDistanceConfigView()
        {
            InitializeComponent();
        }

        public ColoredDistanceConfigView(object context) : this()
        {
            // A null context leaves the DataContext the control inherits from its parent in place.
            if (context != null)
                DataContext = context;
        }

        public string Title => string.Empty;
    }
}
