using System.Windows.Forms;

namespace TubeContracts.Infrastructure
{
    /// <summary>
    /// Application-wide operations such as exit, restart and the command server.
    /// </summary>
    public interface IApplicationService
    {
        /// <summary>
        /// True after StartCommandServer has worked.
        /// </summary>
        bool CommandServerRunning { get; }

        /// <summary>
        /// exitWindows also shuts down Windows.
        /// </summary>
        void Exit(bool exitWindows = false);

        void ShowSettingsBackupRestoreWindow();

        /// <summary>
        /// Saves the settings first, then restarts the application.
        /// </summary>
        void SaveSettingsAndRestart();

        /// <summary>
        /// Tries to change the scan mode or orientation after confirmation.
        /// </summary>
        /// <param name="window">The window showing this option.</param>
        /// <param name="comboBox">The respective combobox.</param>
        /// <param name="selectedIndexChangedHandler">
        /// The value change handler.
        /// It will be temporarily removed internally to prevent a recursion.
        /// </param>
        /// <returns>
        /// True if the change was ok, else false.
        /// </returns>
        bool ChangeScanMode(Form window, ComboBox comboBox, System.EventHandler selectedIndexChangedHandler);

        /// <summary>
        /// -1 means the port comes from the configuration; returns whether the server started.
        /// </summary>
        bool StartCommandServer(int commandPort = -1, int telnetPort = -1);
    }
}
