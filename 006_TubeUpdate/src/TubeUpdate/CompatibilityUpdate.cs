/*
 * Static entry point for settings migration. Check builds a CompatibilityInfo, stores it in a
 * shared static field and turns its state into an intention. Incompatible asks the user through a
 * dialog; Unknown shows an info dialog and rejects; Compatible and Ignore give NotRequired.
 * ApplyUpdates and UpdatePath read the stored field, so Check must run first. The QuietUpdate
 * command-line switch suppresses both dialogs and accepts updates automatically.
 */
using AuxiliaryFunctions;
using AuxiliaryFunctions.IO;
using NLog;
using Brilato.Core;
using JalbeNix.Serialization;
using JalbeNix.Serialization.Xml;
using System.Xml.Serialization;

namespace TubeUpdate
{
    public static class CompatibilityUpdate
	{
		static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Null until Check runs; each call to Check replaces it.
        /// </summary>
        private static CompatibilityInfo Info;
        
        public static UpdateIntention Check(string newJobName, string jobName)
        {
            Info = new CompatibilityInfo(newJobName, jobName);                

            var intention = UpdateIntention.NotRequired;

            if (Info.State == SettingsCompatibilityState.Incompatible)
            {
                intention = UserInteraction();
            }
            else if (Info.State == SettingsCompatibilityState.Unknown)
            {
                ShowUpdateStateInfo();

                intention = UpdateIntention.Rejected;
            }

            return intention;
        }
        
        public static void ApplyUpdates()
        {
            // The state shown afterwards has been re-evaluated, because UpdatePool calls
            // CheckSettingsState after applying.
            UpdatePool.ApplyUpdates(Info);

            ShowUpdateStateInfo();
        }

        private static UpdateIntention UserInteraction()
        {
            using (var form = new IncompatibleForm(Info))
            {
                log.Info("TubeScan configuration is not compatible with this version. Update required.");

                // Quiet mode accepts without showing the dialog, although the form is still
                // constructed and then disposed.
                if (AuxiliaryFunctions.CommandLineParser.Arguments.Instance["QuietUpdate"].IsSet)
                {
                    return UpdateIntention.Required;
                }

                // OK comes only from the upgrade button; Cancel or closing the window rejects the
                // update.
                return (form.ShowDialog() == System.Windows.Forms.DialogResult.OK) ? UpdateIntention.Required : UpdateIntention.Rejected;
            }
        }

        private static void ShowUpdateStateInfo()
        {
            using (var form = new UpdateStateInfoForm(Info))
            {
                if (!AuxiliaryFunctions.CommandLineParser.Arguments.Instance["QuietUpdate"].IsSet)
                {
                    form.ShowDialog();
                }
            }
        }        

        public static string UpdatePath
        {
            get
            {
                return Info.DirectoryPath;
            }
        }
    }    
}
