/*
 * Code-behind for a WPF window whose layout is defined in XAML. The constructor must call the
 * generated InitializeComponent before any named control is used. The class declares click
 * handlers for adding a backup folder, opening a selected backup and opening a backup in Explorer.
 */
using System.Windows;
using System.Windows.Controls;

namespace TS_Factory_Settings
{
    /// <summary>
    /// Interaction logic for frmLoadProjectFromBackup.xaml
    /// </summary>
    public partial class frmLoadProjectFromBackup : Window
    {
        public frmLoadProjectFromBackup()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        #region AddBackupFolder
        private void btnAddBackupFolder_Click(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        #region OpenSelectedBackup
        private void btnOpenSelectedBackup_Click(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        #region OpenBackupInExplorer
        private void btnOpenBackupInExplorer_Click(object sender, RoutedEventArgs e)
        {

        }
        #endregion
    }
}
