/*
 * Secondary dialog for the registered text inspection settings. It binds the window to them and
 * the voting radius control to their VotingWindowRadiusSize, and limits that control to 0 through
 * 10 once loaded. It hides instead of closing, so the owning settings window can show the same
 * instance again.
 */
using System.Windows;
using JalbeNix.EnhancedZoneInspection.Configuration;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace JalbeNix.EnhancedZoneInspection.UI
{
    public partial class AdvancedSettingsWindow : Window
    {
        #region Constructors and Destructors
        public AdvancedSettingsWindow()
        {
            InitializeComponent();
            m_settings = Settings[SettingsType.TextInspection] as TextInspectionSettings;
            DataContext = m_settings;
            controlVotingWindowRadiusSize.DataContext = m_settings.VotingWindowRadiusSize;
        }
        #endregion

        #region Event Handlers
        private void buttonAccept_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            controlVotingWindowRadiusSize.Minimum = 0;
            controlVotingWindowRadiusSize.Maximum = 10;
        }

        private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close keeps the instance alive, so the settings window's Advanced
            // button can show it again.
            e.Cancel = true;
            Hide();
        }
        private void OnWindowIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each time the window appears, this refreshes the title and which checkboxes show,
            // against whichever settings object is current.
            if (IsVisible)
            {
                EnhancedZoneInspectionSettingsWindow.HandleControlsVisibility(this);
            }
        }
        #endregion

        #region Fields
        #region PrivateFields
        private readonly TextInspectionSettings m_settings;
        #endregion
        #endregion
    }
}
