using System.IO.Packaging;
using System.Windows;
using TubeWpfControls.FileDialogs;

namespace TubeWpfControls.FileDialogs
{
    /// <summary>
    /// An all .Net Implementation of a Microsoft Windows 7 explorer file dialog.  Data for this dialog is taken
    /// from the actual OS structure at any given time.
    /// </summary>
    public static class nqFileExplorer
    {
        /// <summary>
        /// String-Based all .Net implementation of Get Open File Name.
        /// </summary>
        /// <param name="favorites">If true the dialog will load Favorites</param>
        /// <param name="libraries">If true the dialog will load Libraries</param>
        /// <param name="network">If true the dialog will load Network</param>
        /// <param name="localtubestorage">If True the dialog will load LocalTubeStorage</param>
        /// <returns>Strng of the file selected</returns>
        public static string WpfStyleGetOpenFileName(bool favorites, bool libraries, bool network, bool localtubestorage)
        {
            // The local storage flag is passed as false here. The root is added later when
            // LocalTubeStorageMapPath is set, so it is not added twice.
            nqFileDialogView FD1 = new nqFileDialogView(favorites,
                                libraries, 
                                network,
                                false);

            // Assumes the view creates an nqFileDialogViewModel as its DataContext; any other type
            // makes this cast throw.
            nqFileDialogViewModel ViewModel = (nqFileDialogViewModel) FD1.DataContext;

            ViewModel.ShowFavorites = true;
            ViewModel.ShowLocalTubeStorage = localtubestorage;
            // Setting this property adds a LocalTubeStorage root to Items on every assignment.
            if (localtubestorage)
                ViewModel.LocalTubeStorageMapPath = "C:\\RENLATIXStorage"; //Map LocalTubeStorage Here to open dialog to a mapped directory

            
            //Add Additional File dialog Filters here if needed
            ViewModel.AddFileFilterExtension("Workflow Files (*.tswf)|*.tswf");
            FD1.FontSize = 28;
            FD1.FontWeight = FontWeights.Bold;
            ViewModel.StartupLocation = WindowStartupLocation.CenterScreen;


            //Startup Root Object
            if (localtubestorage)
                ViewModel.StartupRootObject = nqNavigationObject.LocalTubeStorage;


            //Startup Directory
            ViewModel.StartupDirectory = "$:\\S2\\S22\\S221";


            //Code go Tell the Child Window to display
            if (ViewModel.Show() == true)
            {
                // Returns the unmapped path, not the mapped display path.
                return ViewModel.SelectedUnMappedFilePath;
            }
            else
            {
                return null;
            }
        }

        public static string GetSaveFileName(string defaultExtension, string filter)
        {
            Microsoft.Win32.SaveFileDialog saveDlg = new Microsoft.Win32.SaveFileDialog();

            saveDlg.DefaultExt = defaultExtension;
            saveDlg.Filter = filter;
            // OverwritePrompt asks the user before an existing file is replaced.
            saveDlg.OverwritePrompt = true;

            // ShowDialog returns bool?, so a cancelled or closed dialog (false or null) returns
            // null.
            if (saveDlg.ShowDialog() == true)
                return saveDlg.FileName;

            return null;
        }

        public static string GetFileName(string rootDir, string defaultExtension, string filter)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.InitialDirectory = rootDir;
            dlg.DefaultExt = defaultExtension;
            dlg.Filter = filter;

            if (dlg.ShowDialog() == true)
                return dlg.FileName;

            return null;
        }
    }
}
