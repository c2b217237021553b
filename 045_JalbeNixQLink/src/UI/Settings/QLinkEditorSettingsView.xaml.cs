/*
 * Code-behind for the editor settings view. Its Title comes from an IViewModelBase DataContext
 * when one is set and from a fixed default otherwise. Double-clicking the license ID text box
 * copies its text to the clipboard and shows an info popup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TubeContracts.Configuration;
using TubeContracts.MVVM;
using TubeWpfControls.Utilities;

namespace JalbeNix.QLink.UI.Settings
{
    /// <summary>
    /// Interaction logic for QLinkEditorSettingsView.xaml
    /// </summary>
    public partial class QLinkEditorSettingsView : UserControl, IViewBase
    {
        #region Constructors

        /// <summary>
        /// The QLinkEditorSettingsView constructor
        /// </summary>
        public QLinkEditorSettingsView()
        {
            InitializeComponent();
        }

        #endregion


        /// <summary>
        /// Title for the view
        /// </summary>
        public string Title
        {
            get
            {
                // give the view model a chance to provide the title.
                var self = this.DataContext as IViewModelBase;
                // Covers a DataContext that is unset or not an IViewModelBase.
                if (self == null)
                {
                    return "QLink Editor Settings";
                }

                return self.Title;
            }
        }

        private void LicenseID_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var licenseIdTextBox = sender as TextBox;
            // Blank or whitespace-only text is neither copied nor announced.
            if (licenseIdTextBox != null && !string.IsNullOrWhiteSpace(licenseIdTextBox.Text))
            {
                // Any exception from setting the clipboard or showing the popup is swallowed, so a
                // failed copy shows nothing and the handler never throws.
                try
                {
                    Clipboard.SetText(licenseIdTextBox.Text);
                    InteractionWindow message = new InteractionWindow($"License ID '{licenseIdTextBox.Text}' copied to clipboard.", TubeContracts.Enums.InteractionWindowStatus.Info);
                    message.Show();
                }
                catch
                {
                }
            }
        }
    }
}
