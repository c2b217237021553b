/*
 * The settings view turns the flash-off MeasureThreshold flag on while it is active and off when
 * it closes. OnActivated sets the flag only if rewind handling is configured. OnClosing clears it
 * whatever the rewind mode.
 */
using System.Windows.Controls;
using JalbeNix.DefectQueue.Resources;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.MVVM;
using TubeWpfControls;

namespace JalbeNix.DefectQueue.Settings
{
    /// <summary>
    ///   Interaction logic for DefectQueueSettingsView.xaml.
    /// </summary>
    public partial class DefectQueueSettingsView : NotifyingUserControl, IViewBase, IViewEvents
    {
        public DefectQueueSettingsView()
        {
            InitializeComponent();
        }

        public string Title
        {
            get { return Translations.SETTINGSVIEWTITLE; }
        }

        /// <summary>
        ///   Called when [activated].
        /// </summary>
        public void OnActivated()
        {
            // If either settings lookup does not cast to the expected interface, the result is
            // null and nothing is changed.
            var ioControlSettings = ServiceExtensions.Settings[SettingsType.IOControl] as IIOControlSettings;
            if (ioControlSettings != null)
            {
                var flashOffSettings = ServiceExtensions.Settings[SettingsType.FlashOffDetection] as IFlashOffDetectionSettings;
                if (flashOffSettings != null)
                {
                    // With RewindHandling.None the flag is left as it was, not forced to false.
                    if (ioControlSettings.RewindHandling != RewindHandling.None)
                    {
                        flashOffSettings.MeasureThreshold = true;
                    }
                }
            }
        }

        public void OnClosing()
        {
            // The flag is cleared without checking rewind handling, so a flag set in OnActivated
            // is reset on close.
            var flashOffSettings = ServiceExtensions.Settings[SettingsType.FlashOffDetection] as IFlashOffDetectionSettings;
            if (flashOffSettings != null)
            {
                // Disable
                flashOffSettings.MeasureThreshold = false;
            }
        }
    }
}
