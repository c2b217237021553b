/*
 * Shows the result of the settings update in a dialog. The constructor picks a user message from
 * the compatibility state, puts it in the label and logs it. Once the form is shown, the title
 * gets the configuration path. Messages are resource format strings filled with the initial
 * settings version and the running program version.
 */
using NLog;
using System;
using System.Windows.Forms;
using AuxiliaryFunctions;
using TubeUpdate.Properties;
using static AuxiliaryFunctions.FunctionReturnCode;
using AuxiliaryFunctions.IO;

namespace TubeUpdate
{
    /// <summary>
    /// Informs the user if an upgrade of settings was successful or not.
    /// </summary>
    internal partial class UpdateStateInfoForm : Form
    {
        static private Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Unknown and Ignore both fall to the default branch, so both show the corrupted-settings
        /// message.
        /// </summary>
        internal UpdateStateInfoForm(CompatibilityInfo info)
        {
            this.InitializeComponent();
            
            switch (info.State)
            {
                case SettingsCompatibilityState.Compatible:
                    Success(info);
                    break;

                case SettingsCompatibilityState.Incompatible:
                    Failed(info);
                    break;

                default:
                    UnknownOrCorruptedState(info);
                    break;       
            }                               
        }

        #region Result

        private void UnknownOrCorruptedState(CompatibilityInfo info)
        {
            labelInfo.Text = GetFormattedText(TubeResources.UserMessages.SETTINGS_UPDATE_CORRUPTED, info);

            // The log names VersionCurrent, while the text shown to the user uses
            // VersionInitially.
            log.Error(
                string.Format("Failed to update configuration files from version {0} to version {1}.", info.VersionCurrent,
                nqTubeScanVersion.TubeScanVersion));
        }
        
        private void Success(CompatibilityInfo info)
        {             
            // The same text is logged at Info level and shown in the label.
            string infoText = GetFormattedText(TubeResources.UserMessages.SETTINGS_UPDATE_SUCCESS, info);
                        
            log.Info(String.Format("TubeUpdate: {0}", infoText));
            
            labelInfo.Text = infoText;
        }
        
        private void Failed(CompatibilityInfo info)
        {
            log.Error(
                    string.Format("Failed to update configuration files from version {0} to version {1}.", info.VersionCurrent, 
                    nqTubeScanVersion.TubeScanVersion));

            labelInfo.Text = GetFormattedText(TubeResources.UserMessages.SETTINGS_UPDATE_FAILED, info);
        }

        private string GetFormattedText(string userMessage, CompatibilityInfo info)
        {
            // {0} gets VersionInitially, or an empty string when it is null; the cast to object
            // lets ?? pair it with a string. {1} gets the running version.
            return string.Format(userMessage, (object)info.VersionInitially ?? "", nqTubeScanVersion.TubeScanVersion);
        }

        private void TubeUpdateForm_Shown(object sender, EventArgs e)
        {
            // Appends the configuration directory, in brackets after five spaces, to the title
            // that was set from resources.
            Text += string.Format("     [{0}]", Directories.PathConfig);
        }

        #endregion
    }

}
