/*
 * Empties the Windows recycle bin and wipes a caller-supplied list of folders, after the user
 * confirms. v_OnLoad receives the folders, shows them in the list box and keeps them for later.
 * The clean button leads to b_CleaupSystem, which runs each checked task and records its outcome
 * in a matching result check box. Comparing the result boxes with the selection boxes picks the
 * message. A full success disables the clean button, which sets the dialog result on close.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace TS_Factory_Settings
{
    /// <summary>
    /// Interaction logic for frmCleanSystem.xaml
    /// </summary>
    public partial class frmCleanSystem : Window
    {
        /// <summary>
        /// Stays empty until v_OnLoad replaces it, and an empty list makes folder cleanup report
        /// success.
        /// </summary>
        public List<string> l_FoldersToCleanup = new List<string>();
        /// <summary>
        /// The int this returns is discarded below, so only an exception counts as failure.
        /// </summary>
        [DllImport("Shell32.dll")]
        private static extern int SHEmptyRecycleBin(IntPtr hwnd, string pszRootPath, RecycleFlag dwFlags);


        private enum RecycleFlag : int
        {
            SHERB_NOCONFIRMATION = 0x00000001,
            SHERB_NOPROGRESSUI = 0x00000001,
            SHERB_NOSOUND = 0x00000004
        }

        /// <summary>
        /// Inital form
        /// </summary>
        public frmCleanSystem()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Onload
        /// </summary>
        public void v_OnLoad(List<string> l_Folders)
        {
            // Stores a reference to the caller's list, not a copy.
            l_FoldersToCleanup = l_Folders;

            foreach (string s_Folder in l_FoldersToCleanup)
            {
                lbFoldersToClean.Items.Add(s_Folder);
            }
        }
         
        /// <summary>
        /// Cleanup folders
        /// </summary>
        private bool b_CleaupFolders()
        {
            bool b_ReturnValue = false;

            if (chkFolders.IsChecked == true)
            {
                try
                { 
                    // A failed folder sets this false, but the loop goes on with the rest.
                    bool b_AllCleaned = true;
                    foreach (string s_Folder in l_FoldersToCleanup)
                    {
                        try
                        {
                            var Folder = new System.IO.DirectoryInfo(s_Folder);
                            // Folders that do not exist are skipped and still count as cleaned.
                            if (System.IO.Directory.Exists(s_Folder))
                            {
                                // Recursive delete then recreate leaves an empty folder at the
                                // same path. If CreateDirectory throws after the delete, the
                                // folder stays missing and the result is false.
                                System.IO.Directory.Delete(s_Folder, true);
                                System.IO.Directory.CreateDirectory(s_Folder);
                            }
                        }
                        catch { b_AllCleaned = false; }
                    }

                    b_ReturnValue = b_AllCleaned;
                }
                catch { }
            }


            return b_ReturnValue;
        }

        /// <summary>
        /// Cleanup recycle bin
        /// </summary>
        private bool b_CleanupRecycleBin()
        {
            bool b_ReturnValue = false;

            if (chkRecycleBin.IsChecked == true)
            { 
                try
                { 
                    // A null root path targets the bin on all drives.
                    SHEmptyRecycleBin(IntPtr.Zero, null, RecycleFlag.SHERB_NOCONFIRMATION | RecycleFlag.SHERB_NOSOUND); 
                    b_ReturnValue = true;
                }
                catch { } 
            }  
            return b_ReturnValue;
        }

        /// <summary>
        /// Cleanup system
        /// </summary>
        public bool b_CleaupSystem()
        {
            // Only a No answer returns false. Every other path returns true, even when a task
            // failed.
            if (MessageBox.Show("Do you want to clean up system?", "", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                return false;

            if (chkRecycleBin.IsChecked == true)
                chkRecycleBinCleaned.IsChecked = b_CleanupRecycleBin();

            if (chkFolders.IsChecked == true)
                chkFoldersCleaned.IsChecked = b_CleaupFolders();
              
            // Each result box must equal its selection box, and at least one task must be
            // selected. Example: both are selected, the bin is emptied and one folder fails.
            // chkFoldersCleaned is false against a true chkFolders, so the error message shows.
            if (chkRecycleBinCleaned.IsChecked == chkRecycleBin.IsChecked && chkFoldersCleaned.IsChecked == chkFolders.IsChecked && !(chkRecycleBin.IsChecked == false && chkFolders.IsChecked == false))
            {
                Methods_WinHandle.msgBoxSuccesfully("System was cleaned!");

                btnClean.IsEnabled = false;
            }
            else if (!(chkRecycleBin.IsChecked == false && chkFolders.IsChecked == false))
            {
                Methods_WinHandle.msgBoxSuccesfully("There are some errors during the cleanup process! Please clean up manually");
            }
   
            return true;
        }
        
        /// <summary>
        /// Select all
        /// </summary>
        private void v_SelectAll()
        {
            chkFolders.IsChecked = true;
            chkRecycleBin.IsChecked = true;
        }


        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            v_SelectAll();
            // Re-enables cleaning after a full success disabled it.
            btnClean.IsEnabled = true;
        }

        private void btnClean_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, no prompt is shown and nothing runs.
            if (chkRecycleBin.IsChecked == false && chkFolders.IsChecked == false)
                return;


            b_CleaupSystem();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // After a full success the button is disabled, so the result is false. While the
            // button stays enabled, the result is true.
            DialogResult = btnClean.IsEnabled;
           
            Close();
        }


 
    }
}
