namespace JalbeNix.QLink.UI.Settings.MVVM
{
    using System.Windows.Controls;

    using TubeContracts.MVVM;

    /// <summary>
    /// Interaction logic for ManualSyncPositionView.xaml
    /// </summary>
    public partial class ManualSyncPositionView : UserControl, IViewBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ManualSyncPositionView"/> class.
        /// </summary>
        public ManualSyncPositionView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets the title of the view.
        /// </summary>
        public string Title
        {
            get
            {
                // The view model's title is used when one is bound; otherwise the translated
                // default title is shown.
                var dc = this.DataContext as IViewModelBase;
                if (dc != null)
                    return dc.Title;
                return JalbeNix.QLink.Resources.Translations.MANUALSYNCPOSITION;
            }
        }
    }
}
