namespace JalbeNix.QLink.UI.Settings.MVVM
{
    using System.Windows.Controls;

    using TubeContracts.MVVM;

    /// <summary>
    /// Interaction logic for SyncOptionsView.xaml
    /// </summary>
    public partial class SyncOptionsView : UserControl, IViewBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SyncOptionsView"/> class.
        /// </summary>
        public SyncOptionsView()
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
                var dc = DataContext as IViewModelBase;
                if (dc != null)
                    return dc.Title;
                return JalbeNix.QLink.Resources.Translations.SYNC_OPTIONS;
            }
        }
    }
}
