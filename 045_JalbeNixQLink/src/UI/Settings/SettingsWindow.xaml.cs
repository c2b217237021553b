using System.ComponentModel;
using TubeWpfControls;
using JalbeNix.QLink.UI.Settings;

namespace JalbeNix.QLink.UI.Settings
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : CleanWindow
    {
        #region Constructors

        public SettingsWindow(bool saveOnClose)
        {
            // DataContext is set before InitializeComponent so that the bindings resolve when the
            // XAML loads.
            this.DataContext = new SettingsWindowViewModel(saveOnClose);
            InitializeComponent();
            this.Topmost = true;
        }
        #endregion // End of constructors

        /// <summary>
        /// To prevent this window from being closed we just hide it.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Closing is always cancelled and the window is hidden instead, so the same instance
            // and its view model can be shown again.
            this.Hide();
            e.Cancel = true;
        }
    }
}
