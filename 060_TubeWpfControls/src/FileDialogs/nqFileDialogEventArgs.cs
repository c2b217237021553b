/*
 * Carries the settings a file dialog is opened with: caption, owner window, start position and
 * directory, and flags for which root folders (network, favorites, libraries, local tube storage)
 * to show.
 */
using System;
using System.Windows;


namespace TubeWpfControls.FileDialogs
{
    /// <summary>
    /// Event arguments describing the settings of the file dialog.
    /// </summary>
    public class nqFileDialogEventArgs : EventArgs
    {
        public string Caption { get; set; }
        public Window Owner { get; set; }
        public WindowStartupLocation StartupLocation { get; set; }
        public string StartupDirectory { get; set; }

        public bool ShowNetwork { get; set; }
        public bool ShowFavorites { get; set; }
        public bool ShowLibraries { get; set; }
        public bool ShowLocalTubeStorage { get; set; }
    }
}
